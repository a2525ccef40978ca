/*
 * Per-client flags for what billing must supply: the note as PDF or XML, an external service
 * request, and a service authorization.
 */
namespace DataTransfer.DTO
{
    public class RequisitosParaFaturamentoDTO
    {
        public int IdCliente { get; set; }
        public string NomeDoCliente { get; set; }
        public bool NotaFiscalEmPdf { get; set; }
        public bool NotaFiscalEmXml { get; set; }
        public bool RequisicaoDeServicoExterno { get; set; }
        public bool AutorizacaoDeServico { get; set; }
    }
}
