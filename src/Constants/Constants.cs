/*
 * Fixed option lists for billing methods, service remuneration forms and note template variables.
 * The remuneration lists nest: the six forms with a due day are the five fixed-value forms plus
 * monthly assessment, and the full list has eight.
 */
using System.Collections.Generic;
using System.Linq;

namespace Constants
{
    public static class Constants
    {
        public static class FormasDeCobranca
        {
            public static List<string> Opcoes { get; } = new List<string> { "Boleto", "Depósito em conta", "PIX", "Carteira" };
        }

        public static class FormasDeRemuneracaoDeServicos
        {
            // Forms in which the item value is that of each instalment, one generated per period.
            public static List<string> FormasComValorFixo { get; } = new List<string>
            {
                "Mensalidade fixa", "Valor fixo - bimestral", "Valor fixo - trimestral", "Valor fixo - semestral", "Valor fixo - anual"
            };

            /// <summary>
            /// Static initializers run in declaration order, so FormasComValorFixo must stay above
            /// this line or Concat gets null. ToList makes a copy, so later edits to that list do
            /// not reach this one.
            /// </summary>
            public static List<string> FormasComDiaDeVencimento { get; } = FormasComValorFixo.Concat(new[] { "Apuração mensal" }).ToList();

            public static List<string> Formas { get; } = FormasComDiaDeVencimento.Concat(new[] { "Orçamento", "Sem faturamento" }).ToList();
        }

        public static class VariaveisDeNotaFiscalDeServicos
        {
            // Variables of the e-mail templates and the service description templates.
            public static List<string> Variaveis { get; } = new List<string>
            {
                "[LinkConsulta]", "[NomeDaEmpresa]", "[NomeDoCliente]", "[NumeroDaNota]", "[DataDeVencimento]",
                "[ValorTotalLiquido]", "[Servicos]", "[DocumentosFaturados]"
            };
        }
    }
}
