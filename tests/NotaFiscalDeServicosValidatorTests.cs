/*
 * Checks NotaFiscalDeServicosValidator and DiscriminacaoDeServicosFactory on a note built in
 * memory, with no server calls. NotaValida yields a note the validator accepts. Each Recusas row
 * breaks one field and names a fragment the refusal must contain.
 */
using System;
using System.Collections.Generic;
using DataTransfer.DTO;
using QuateVel.Factory;
using QuateVel.Validators;
using Xunit;

namespace QuateVel.Tests
{
    public class NotaFiscalDeServicosValidatorTests
    {
        /// <summary>
        /// Every field set here is one some Valida check needs; RecusaNotaIncompleta validates this
        /// note untouched first, so a field that is left out shows up there.
        /// </summary>
        private static NotaFiscalDeServicosDTO NotaValida()
        {
            var nota = new NotaFiscalDeServicosDTO
            {
                IdCliente = 1, NomeDoCliente = "Cliente", NomeDaEmpresa = "Empresa", DataDeEmissao = new DateTime(2026, 3, 10),
                DataDeVencimento = new DateTime(2026, 4, 10), IdServicoISS = 1, CodigoDoIbgeDoMunicipioDePrestacao = "4106902",
                NaturezaTributacaoMunicipal = 1, ValorTotalDosServicos = 1000, DiscriminacaoDosServicos = "Consultoria",
                NumeroDaNota = 12, Serie = "1", ServicoNbs = new ServicoNbsDTO(), ValorTotalLiquido = 950
            };
            // Must stay the first revenue: the "conta de receita" case zeroes Receitas[0].
            nota.Receitas.Add(new NotaFiscalDeServicosDTO.Receita { IdContaContabil = 5 });
            nota.Itens.Add(new NotaFiscalDeServicosDTO.Item { Descricao = "Consultoria", Valor = 600 });
            nota.Itens.Add(new NotaFiscalDeServicosDTO.Item { Descricao = "Suporte", Valor = 400 });
            return nota;
        }

        /// <summary>
        /// In the due-date row, 1 March 2026 falls before the 10 March emission date. In the
        /// description row, the value is whitespace only.
        /// </summary>
        public static IEnumerable<object[]> Recusas() => new[]
        {
            new object[] { (Action<NotaFiscalDeServicosDTO>)(n => n.IdCliente = 0), "cliente" },
            new object[] { (Action<NotaFiscalDeServicosDTO>)(n => n.DataDeVencimento = new DateTime(2026, 3, 1)), "vencimento" },
            new object[] { (Action<NotaFiscalDeServicosDTO>)(n => n.IdServicoISS = null), "serviço (ISS)" },
            new object[] { (Action<NotaFiscalDeServicosDTO>)(n => n.ValorTotalDosServicos = 0), "valor total" },
            new object[] { (Action<NotaFiscalDeServicosDTO>)(n => n.DiscriminacaoDosServicos = " "), "discriminação" },
            new object[] { (Action<NotaFiscalDeServicosDTO>)(n => n.Receitas[0].IdContaContabil = 0), "conta de receita" },
        };

        [Theory]
        [MemberData(nameof(Recusas))]
        public void RecusaNotaIncompleta(Action<NotaFiscalDeServicosDTO> altera, string mensagem)
        {
            var nota = NotaValida();
            // The same company object goes to both Valida calls, so only the mutation differs
            // between them.
            var empresa = new EmpresaDTO { MunicipioNFSe = null };
            new NotaFiscalDeServicosValidator().Valida(nota, empresa);

            altera(nota);

            // xUnit's Assert.Throws<Exception> requires exactly Exception, not a subclass.
            var erro = Assert.Throws<Exception>(() => new NotaFiscalDeServicosValidator().Valida(nota, empresa));
            Assert.Contains(mensagem, erro.Message);
        }

        [Fact]
        public void DiscriminacaoPorItensEPorModelo()
        {
            var nota = NotaValida();
            var factory = new DiscriminacaoDeServicosFactory();

            var porItens = factory.CriaDiscriminacao(nota.Itens);
            Assert.Contains("Consultoria", porItens);
            Assert.Contains("Suporte", porItens);

            // Expected replacements: [NumeroDaNota] 12 and [NomeDoCliente] "Cliente". [Servicos]
            // starts with "Consultoria", [DocumentosFaturados] becomes "OS 7" from Origem and Id,
            // and [DataDeVencimento] becomes 10/04/2026. The no-"[" assert catches any placeholder
            // left unreplaced.
            var modelo = new ModeloDeDocumentoDTO { Texto = "Nota [NumeroDaNota] de [NomeDoCliente]: [Servicos]. Docs: [DocumentosFaturados]. Venc. [DataDeVencimento]" };
            var faturaveis = new List<FaturavelDTO> { new FaturavelDTO { Id = 7, Origem = "OS" } };
            var texto = factory.CriaDiscriminacao(nota, null, faturaveis, modelo);

            Assert.StartsWith("Nota 12 de Cliente: Consultoria", texto);
            Assert.Contains("Docs: OS 7.", texto);
            Assert.EndsWith("Venc. 10/04/2026", texto);
            Assert.DoesNotContain("[", texto);
        }
    }
}
