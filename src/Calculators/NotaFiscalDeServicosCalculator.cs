/*
 * Computes the money fields of a service invoice DTO in place: the services total, each tax's
 * withholding base, the withheld, owed and pricing amounts, a summary TOTAL tax row, and the gross
 * and net totals. CalculaValorTotalDosServicos has to run first, because every later step reads
 * ValorTotalDosServicos. CalculaBaseDasRetencoes then fills BaseDeCalculoDaRetencao, which
 * CalculaNota multiplies by each tax's withholding percentage. CalculaNota calls
 * CalculaValorTotalDaNota itself. Tax rows are told apart only by their NomeDoImposto strings.
 */
using System;
using System.Linq;
using DataTransfer.DTO;
using Constants.VO;

namespace QuateVel.Calculators
{
    public class NotaFiscalDeServicosCalculator
    {
        /// <summary>
        /// Sums the item values and subtracts the reimbursement, so items of 100 and 50 with a
        /// reimbursement of 20 give 130. Any exception while summing leaves the total at 0.
        /// </summary>
        public void CalculaValorTotalDosServicos(NotaFiscalDeServicosDTO nota)
        {
            try
            {
                nota.ValorTotalDosServicos = nota.Itens.Sum(i => i.Valor) - nota.ValorDoReembolso;
            }
            catch
            {
                nota.ValorTotalDosServicos = 0;
            }
        }

        public void CalculaValorTotalDaNota(NotaFiscalDeServicosDTO nota)
        {
            // The reimbursement was subtracted in the services total and is added back here.
            // Services of 130, discounts of 10 and 5 and a reimbursement of 20 give 135.
            nota.ValorTotalDaNota = nota.ValorTotalDosServicos - nota.ValorDescontoIncondicionado - nota.ValorDescontoCondicionado + nota.ValorDoReembolso;
        }

        /// <summary>
        /// Every tax gets a zero withholding base when the customer is not a legal entity or the
        /// looked-up municipal nature is not taxed.
        /// </summary>
        public void CalculaBaseDasRetencoes(PlataformaNFSeVO plataforma, NotaFiscalDeServicosDTO nota, decimal valorMinimoRetencaoPisCofinsCsll)
        {
            var naturezaTributacaoMunicipal = plataforma?
                .NaturezasDeTributacaoMunicipal?
                .FirstOrDefault(n => n.Codigo == nota.NaturezaTributacaoMunicipal)
                ?? NaturezaTributacaoMunicipalVO.NacionalOperacaoTributavel;
            var isTributada = naturezaTributacaoMunicipal?.IsTributada ?? true;

            foreach (var imposto in nota.Impostos)
            {
                if (!nota.ClientePessoaJuridica)
                {
                    imposto.BaseDeCalculoDaRetencao = 0;
                    continue;
                }

                if (!isTributada)
                {
                    imposto.BaseDeCalculoDaRetencao = 0;
                    continue;
                }

                if (imposto.NomeDoImposto == "ISS")
                {
                    // The ISS base ignores the custom-base flag. For example, 130 minus deductions
                    // of 10 minus an unconditional discount of 5 gives 115.
                    imposto.BaseDeCalculoDaRetencao = nota.ValorTotalDosServicos - nota.ValorDeducoes - nota.ValorDescontoIncondicionado;
                    continue;
                }

                // With a custom base, each non-ISS tax keeps whatever withholding base it already
                // holds.
                if (nota.BaseDeCalculoPersonalizada)
                {
                    continue;
                }

                if (imposto.NomeDoImposto == "PIS")
                {
                    // The comparison is strictly greater-than, so a services total exactly equal
                    // to the minimum gives a zero base.
                    imposto.BaseDeCalculoDaRetencao = nota.ValorTotalDosServicos > valorMinimoRetencaoPisCofinsCsll ? nota.ValorTotalDosServicos : 0;
                }
                else if (imposto.NomeDoImposto == "COFINS")
                {
                    imposto.BaseDeCalculoDaRetencao = nota.ValorTotalDosServicos > valorMinimoRetencaoPisCofinsCsll ? nota.ValorTotalDosServicos : 0;
                }
                else if (imposto.NomeDoImposto == "CSLL")
                {
                    imposto.BaseDeCalculoDaRetencao = nota.ValorTotalDosServicos > valorMinimoRetencaoPisCofinsCsll ? nota.ValorTotalDosServicos : 0;
                }
                else
                {
                    // Any other tax name uses the full services total, with no minimum.
                    imposto.BaseDeCalculoDaRetencao = nota.ValorTotalDosServicos;
                }
            }
        }

        public void CalculaNota(PlataformaNFSeVO plataforma, NotaFiscalDeServicosDTO nota)
        {
            var naturezaTributacaoMunicipal = plataforma?
                .NaturezasDeTributacaoMunicipal?
                .FirstOrDefault(n => n.Codigo == nota.NaturezaTributacaoMunicipal);
            var isTributada = naturezaTributacaoMunicipal?.IsTributada ?? true;

            foreach (var imposto in nota.Impostos)
            {
                // For an ISS that is not taxed, all amounts are zero. The bases are kept only when
                // the note uses a custom base.
                if (imposto.NomeDoImposto == "ISS" && !isTributada)
                {
                    imposto.ValorRetido = 0;
                    imposto.BaseDeCalculoDoImposto = nota.BaseDeCalculoPersonalizada ? imposto.BaseDeCalculoDoImposto : 0;
                    imposto.BaseDeCalculoDaRetencao = nota.BaseDeCalculoPersonalizada ? imposto.BaseDeCalculoDaRetencao : 0;
                    imposto.ValorDevido = 0;
                    imposto.ValorFormacaoDePreco = 0;
                }
                else
                {
                    // A base of 1000 at 1.5% gives 15.00. Banker's rounding turns 0.125 into 0.12.
                    imposto.ValorRetido = Math.Round(imposto.BaseDeCalculoDaRetencao * imposto.PercentagemRetencao / 100, 2, MidpointRounding.ToEven);
                    if (imposto.ValorRetido < imposto.ValorMinimoRetencao)
                    {
                        imposto.ValorRetido = 0;
                    }
                    // The tax base is the custom value when the flag is set. Otherwise ISS is net
                    // of deductions and the unconditional discount, and other taxes use the
                    // services total.
                    imposto.BaseDeCalculoDoImposto = nota.BaseDeCalculoPersonalizada ? imposto.BaseDeCalculoDoImposto : imposto.NomeDoImposto == "ISS" ? nota.ValorTotalDosServicos - nota.ValorDeducoes - nota.ValorDescontoIncondicionado : nota.ValorTotalDosServicos;
                    imposto.ValorDevido = Math.Round(imposto.BaseDeCalculoDoImposto * imposto.Aliquota / 100, 2, MidpointRounding.ToEven);
                    imposto.ValorFormacaoDePreco = Math.Round(imposto.BaseDeCalculoDoImposto * imposto.AliquotaFormacaoDePreco / 100, 2, MidpointRounding.ToEven);
                }
            }

            // Reuses the first row flagged IsTotal, or appends one. The sum skips IsTotal rows, so
            // calling this again does not count the total twice.
            var total = nota
                        .Impostos
                        .Where((imposto) => imposto.IsTotal)
                        .FirstOrDefault();
            if (total == null)
            {
                total = new NotaFiscalDeServicosDTO.Imposto()
                { NomeDoImposto = "TOTAL", IsTotal = true };
                nota.Impostos.Add(total);
            }
            total.ValorRetido = nota
                                .Impostos
                                .Where((imposto) => !imposto.IsTotal)
                                .Select( (imposto) =>  imposto.ValorRetido)
                                .Sum();
            nota.ValorImpostosRetidos = total.ValorRetido;

            CalculaValorTotalDaNota(nota);
            // This is ValorTotalDaNota minus the withheld taxes. A gross of 135 with 15 withheld
            // gives 120.
            nota.ValorTotalLiquido =
                nota.ValorTotalDosServicos
                - nota.ValorDescontoIncondicionado
                - nota.ValorDescontoCondicionado
                + nota.ValorDoReembolso
                - nota.ValorImpostosRetidos;

            // Only a single revenue entry is updated, to net plus withheld. With zero or several
            // entries, none is changed.
            if (nota.Receitas.Count == 1)
            {
                nota.Receitas.First().Valor =
                    nota.ValorTotalLiquido + nota.ValorImpostosRetidos;
            }
        }


    }
}
