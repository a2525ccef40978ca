namespace DataTransfer.DTO
{
    public class ModeloDeDocumentoDTO
    {
        public int Id { get; set; }
        public string Descricao { get; set; }
        public string TipoDeDocumento { get; set; }
        // Texto com as variáveis de Constants.VariaveisDeNotaFiscalDeServicos.
        public string Texto { get; set; }
    }
}
