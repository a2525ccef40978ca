using System;

namespace DataTransfer.DTO
{
    /// <summary>
    /// Arquivo anexado a um documento do sistema (contrato, nota...); o conteúdo segue em Base64 no JSON.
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
