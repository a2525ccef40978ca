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
            // Formas em que o valor do item é o de cada parcela, gerada a cada período.
            public static List<string> FormasComValorFixo { get; } = new List<string>
            {
                "Mensalidade fixa", "Valor fixo - bimestral", "Valor fixo - trimestral", "Valor fixo - semestral", "Valor fixo - anual"
            };

            public static List<string> FormasComDiaDeVencimento { get; } = FormasComValorFixo.Concat(new[] { "Apuração mensal" }).ToList();

            public static List<string> Formas { get; } = FormasComDiaDeVencimento.Concat(new[] { "Orçamento", "Sem faturamento" }).ToList();
        }

        public static class VariaveisDeNotaFiscalDeServicos
        {
            // Variáveis dos modelos de e-mail e dos modelos de discriminação dos serviços.
            public static List<string> Variaveis { get; } = new List<string>
            {
                "[LinkConsulta]", "[NomeDaEmpresa]", "[NomeDoCliente]", "[NumeroDaNota]", "[DataDeVencimento]",
                "[ValorTotalLiquido]", "[Servicos]", "[DocumentosFaturados]"
            };
        }
    }
}
