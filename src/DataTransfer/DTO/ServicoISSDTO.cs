/*
 * Holds a municipal service tax item with its codes and its links to an NBS service, tax situation
 * and tax class. It also gives display texts for lists.
 */
using Infra.TypeExtension;

namespace DataTransfer.DTO
{
    public class ServicoISSDTO
    {
        public int Id { get; set; }
        public byte[] TimeStamp { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string CodigoCnae { get; set; }
        public string CodigoMunicipal { get; set; }
        public int? IdServicoNbs { get; set; }
        public int? IdSituacaoTributaria { get; set; }
        public int? IdClasseTributaria { get; set; }

        // Service list item with two digits before the dot ("1.01" -> "01.01"), for sorting.
        public string CodigoFormatado => Codigo?.PadLeft(5, '0');

        public string Descricao80
        {
            get
            {
                // Concatenation turns a null code or description into empty text, so a missing
                // code leaves the line starting with " - ".
                return (CodigoFormatado + " - " + Descricao).Truncate(80);
            }
        }

        /// <summary>
        /// Copies each field into an existing object, so anyone holding destino sees the new
        /// values. TimeStamp ends up as the same array, not a copy.
        /// </summary>
        public static void Copia(ServicoISSDTO origem, ServicoISSDTO destino)
        {
            destino.Id = origem.Id;
            destino.TimeStamp = origem.TimeStamp;
            destino.Codigo = origem.Codigo;
            destino.Descricao = origem.Descricao;
            destino.CodigoCnae = origem.CodigoCnae;
            destino.CodigoMunicipal = origem.CodigoMunicipal;
            destino.IdServicoNbs = origem.IdServicoNbs;
            destino.IdSituacaoTributaria = origem.IdSituacaoTributaria;
            destino.IdClasseTributaria = origem.IdClasseTributaria;
        }
    }
}
