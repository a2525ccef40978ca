/*
 * Holds a document template: its id, description, the document type it applies to, and its text.
 */
namespace DataTransfer.DTO
{
    public class ModeloDeDocumentoDTO
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string TipoDeDocumento { get; set; }
        // Text using the variables of Constants.VariaveisDeNotaFiscalDeServicos.
        public string Texto { get; set; }
    }
}
