using System;

namespace DataTransfer.DTO
{
    /// <summary>
    /// File attached to a system document (contract, note...); the content travels as Base64 in the JSON.
    /// </summary>
    public class DocumentoDTO
    {
        public int Id { get; set; }
        public string TipoDeDocumento { get; set; }
        public int IdDoDocumento { get; set; }
        public string Descricao { get; set; }
        public string NomeDoArquivo { get; set; }
        public byte[] Conteudo { get; set; }
        public DateTime Data { get; set; }
    }
}
