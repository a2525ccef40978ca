/*
 * Runs NotaFiscalDeServicosCalculator on a fixed service note and checks totals, withholding bases
 * and amounts. CriaNota builds two items split 60/40 of a value and five taxes, each withheld at
 * its own rate, with IR having a minimum of 10. It also adds one revenue line. Calcula runs the
 * calculator steps in the same order the editor uses, since each step reads totals set by the one
 * before it.
 */
using System.Linq;
using Constants.VO;
using DataTransfer.DTO;
using QuateVel.Calculators;
using Xunit;

namespace QuateVel.Tests
{
    public class NotaFiscalDeServicosCalculatorTests
    {
        private readonly NotaFiscalDeServicosCalculator calculator = new NotaFiscalDeServicosCalculator();

        /// <summary>
        /// With the default 1000, the items are 600 and 400.
        /// </summary>
        private static NotaFiscalDeServicosDTO CriaNota(decimal valor = 1000M)
        {
            var nota = new NotaFiscalDeServicosDTO { ClientePessoaJuridica = true, NaturezaTributacaoMunicipal = 1 };
            nota.Itens.Add(new NotaFiscalDeServicosDTO.Item { Descricao = "Consultoria", Valor = valor * 0.6M });
            nota.Itens.Add(new NotaFiscalDeServicosDTO.Item { Descricao = "Suporte", Valor = valor * 0.4M });
            nota.Impostos.Add(Imposto("ISS", 5, 5));
            nota.Impostos.Add(Imposto("PIS", 0.65M, 0.65M));
            nota.Impostos.Add(Imposto("COFINS", 3, 3));
            nota.Impostos.Add(Imposto("CSLL", 1, 1));
            nota.Impostos.Add(Imposto("IR", 1.5M, 1.5M, 10));
            // This single revenue line receives the note total.
            nota.Receitas.Add(new NotaFiscalDeServicosDTO.Receita { IdContaContabil = 1 });
            return nota;
        }

        private static NotaFiscalDeServicosDTO.Imposto Imposto(string nome, decimal aliquota, decimal retencao, decimal minimo = 0) =>
            new NotaFiscalDeServicosDTO.Imposto { NomeDoImposto = nome, Aliquota = aliquota, PercentagemRetencao = retencao, ValorMinimoRetencao = minimo };

        private static NotaFiscalDeServicosDTO.Imposto Imposto(NotaFiscalDeServicosDTO nota, string nome) =>
            nota.Impostos.Single(i => i.NomeDoImposto == nome);

        // As the editor does: services total, withholding bases, then the note.
        private void Calcula(NotaFiscalDeServicosDTO nota, PlataformaNFSeVO plataforma = null, decimal minimoPisCofinsCsll = 215.05M)
        {
            // The Nacional platform is used unless a test passes another one.
            plataforma = plataforma ?? PlataformaNFSeVO.Nacional;
            calculator.CalculaValorTotalDosServicos(nota);
            calculator.CalculaValorTotalDaNota(nota);
            calculator.CalculaBaseDasRetencoes(plataforma, nota, minimoPisCofinsCsll);
            calculator.CalculaNota(plataforma, nota);
        }

        [Fact]
        public void CalculaANotaComoOEditor()
        {
            var nota = CriaNota();
            nota.ValorDescontoIncondicionado = 50;

            Calcula(nota);
            // Recalculating adds no second TOTAL row
            calculator.CalculaNota(PlataformaNFSeVO.Nacional, nota);

            Assert.Equal(1000M, nota.ValorTotalDosServicos);
            // ISS base is 1000 − 50 discount = 950, and 5% of 950 = 47.50; the PIS base stays
            // 1000, so the discount is not taken off it.
            Assert.Equal(950M, Imposto(nota, "ISS").BaseDeCalculoDaRetencao);
            Assert.Equal(47.50M, Imposto(nota, "ISS").ValorRetido);
            Assert.Equal(1000M, Imposto(nota, "PIS").BaseDeCalculoDaRetencao);
            Assert.Equal(6.50M, Imposto(nota, "PIS").ValorRetido);
            Assert.Equal(30M, Imposto(nota, "COFINS").ValorDevido);
            Assert.Equal(15M, Imposto(nota, "IR").ValorRetido);
            Assert.Single(nota.Impostos, i => i.IsTotal);
            // 47.50 ISS + 6.50 PIS + 30 COFINS + 10 CSLL + 15 IR = 109.
            Assert.Equal(109M, nota.ValorImpostosRetidos);
            Assert.Equal(109M, nota.Impostos.Single(i => i.IsTotal).ValorRetido);
            Assert.Equal(950M, nota.ValorTotalDaNota);
            // 950 − 109 withheld = 841.
            Assert.Equal(841M, nota.ValorTotalLiquido);
            Assert.Equal(950M, nota.Receitas.Single().Valor);
        }

        [Fact]
        public void ClienteNaoJuridicoENaturezaNaoTributadaNaoTemRetencao()
        {
            var pessoaFisica = CriaNota();
            pessoaFisica.ClientePessoaJuridica = false;
            // A client that is not a legal entity has nothing withheld, so the net value equals
            // the full 1000.
            Calcula(pessoaFisica);
            Assert.All(pessoaFisica.Impostos, i => Assert.Equal(0M, i.ValorRetido));
            Assert.Equal(1000M, pessoaFisica.ValorTotalLiquido);

            var isenta = CriaNota();
            isenta.NaturezaTributacaoMunicipal = 3;
            // Nature 3 on Ipm zeroes every base and the ISS due, while COFINS is still due at 30.
            Calcula(isenta, PlataformaNFSeVO.Ipm);
            Assert.All(isenta.Impostos.Where(i => !i.IsTotal), i => Assert.Equal(0M, i.BaseDeCalculoDaRetencao));
            Assert.Equal(0M, Imposto(isenta, "ISS").ValorDevido);
            Assert.Equal(30M, Imposto(isenta, "COFINS").ValorDevido);
        }

        [Fact]
        public void MinimosDeRetencao()
        {
            // Total equal to the PIS/COFINS/CSLL minimum: zero base.
            var nota = CriaNota(215.05M);
            Calcula(nota);
            Assert.Equal(0M, Imposto(nota, "PIS").BaseDeCalculoDaRetencao);
            Assert.Equal(0M, Imposto(nota, "CSLL").ValorRetido);
            // IR is not subject to that minimum, so its base stays the full total.
            Assert.Equal(215.05M, Imposto(nota, "IR").BaseDeCalculoDaRetencao);

            // Withheld IR of 9.99, below the minimum of 10: dropped entirely.
            nota = CriaNota(666M);
            Calcula(nota);
            Assert.Equal(0M, Imposto(nota, "IR").ValorRetido);
            // 666 is above the 215.05 minimum: 0.65% of 666 = 4.329, rounded to 4.33.
            Assert.Equal(4.33M, Imposto(nota, "PIS").ValorRetido);
        }

        [Fact]
        public void BasePersonalizadaEhMantida()
        {
            var nota = CriaNota();
            // With a custom base, the bases set by hand are kept: 0.65% of 400 = 2.60. ISS, which
            // was not set, still gets 1000.
            nota.BaseDeCalculoPersonalizada = true;
            Imposto(nota, "PIS").BaseDeCalculoDaRetencao = 400;
            Imposto(nota, "PIS").BaseDeCalculoDoImposto = 400;

            Calcula(nota);

            Assert.Equal(2.60M, Imposto(nota, "PIS").ValorRetido);
            Assert.Equal(2.60M, Imposto(nota, "PIS").ValorDevido);
            Assert.Equal(1000M, Imposto(nota, "ISS").BaseDeCalculoDaRetencao);
        }

        [Fact]
        public void ExcluirItemDeNotaComReembolsoRecalculaOsServicos()
        {
            var nota = CriaNota();
            // The reimbursement is subtracted from services: 1000 − 100 = 900.
            nota.ValorDoReembolso = 100;
            Calcula(nota);
            Assert.Equal(900M, nota.ValorTotalDosServicos);

            nota.Itens.RemoveAt(1);
            // After removing the 400 item: services 600 − 100 = 500, and the note total adds the
            // reimbursement back to give 600.
            Calcula(nota);

            Assert.Equal(500M, nota.ValorTotalDosServicos);
            Assert.Equal(600M, nota.ValorTotalDaNota);
        }
    }
}
