/*
 * Tree of IBS, CBS and selective-tax results: regime-general bases, rates and values, single-phase
 * totals, presumed credits and credit transfers, most of them nullable. Clona hands the whole
 * object to CloneObject, while Copia only moves the two top references.
 */
using DataTransfer.DTO.Util;

namespace DataTransfer.DTO
{
    /// <summary>
    /// A note's IBS, CBS and selective tax as the tax-reform calculator returns them; the rates let
    /// the totals be recomputed when the calculation base changes.
    /// </summary>
    public class IbsCbsIsDTO
    {
        public IbsCbsDTO IbsCbs { get; set; }
        public IsDTO Is { get; set; }

        public IbsCbsIsDTO Clona() => CloneObject<IbsCbsIsDTO>.Clone(this);

        public static void Copia(IbsCbsIsDTO origem, IbsCbsIsDTO destino)
        {
            // Assigns references, so afterwards both objects share the same IbsCbs and Is
            // instances, and a change inside one shows in the other.
            destino.IbsCbs = origem.IbsCbs;
            destino.Is = origem.Is;
        }

        public class IbsCbsDTO
        {
            /// <summary>
            /// Each group is its own object and may be null, so readers have to check every level.
            /// </summary>
            public RegimeGeralDTO IbsCbsRegimeGeral { get; set; }
            public MonofasicoDTO IbsCbsMonofasico { get; set; }
            public CreditoPresumidoOperacaoDTO CreditoPresumidoOperacao { get; set; }
            public CreditoPresumidoIbsZfmDTO CreditoPresumidoIbsZfm { get; set; }
            public TransferenciaDeCreditoDTO TransferenciaDeCredito { get; set; }
        }

        public class IsDTO
        {
            public decimal? ValorIs { get; set; }
        }

        public class RegimeGeralDTO
        {
            /// <summary>
            /// The base is a plain decimal, unlike the nullable values below, so it reads as 0 when
            /// it is absent.
            /// </summary>
            public decimal ValorBcIbsCbs { get; set; }
            // State and municipal IBS; ValorIbs is their sum.
            public TributoDTO IbsUf { get; set; }
            public TributoDTO IbsMun { get; set; }
            public decimal? ValorIbs { get; set; }
            public TributoDTO Cbs { get; set; }
        }

        public class TributoDTO
        {
            /// <summary>
            /// Both are nullable, so a missing rate or value stays null instead of reading as zero.
            /// </summary>
            public decimal? Aliquota { get; set; }
            public decimal? ValorTributo { get; set; }
        }

        public class MonofasicoDTO
        {
            public decimal? TotalIbsMonofasico { get; set; }
            public decimal? TotalCbsMonofasico { get; set; }
        }

        public class CreditoPresumidoOperacaoDTO
        {
            public CreditoPresumidoDTO CreditoPresumidoIbs { get; set; }
            public CreditoPresumidoDTO CreditoPresumidoCbs { get; set; }
        }

        public class CreditoPresumidoDTO
        {
            public decimal? ValorCredito { get; set; }
        }

        public class CreditoPresumidoIbsZfmDTO
        {
            public decimal? Valor { get; set; }
        }

        public class TransferenciaDeCreditoDTO
        {
            public decimal? ValorIbs { get; set; }
            public decimal? ValorCbs { get; set; }
        }
    }
}
