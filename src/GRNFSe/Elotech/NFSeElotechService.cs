using System.Configuration;
using DataTransfer.DTO;

namespace GRNFSe.Elotech
{
    /// <summary>
    /// Elotech recebe o lote de forma assíncrona: o envio devolve um protocolo e a consulta do lote
    /// traz as notas emitidas ou os erros.
    /// </summary>
    public static class NFSeElotechService
    {
        public static string Endereco { get; set; } = ConfigurationManager.AppSettings["EnderecoElotech"];

        public static void EnviaLote(EmpresaDTO empresa, LoteDeRPSDTO lote) => NFSeComum.EnviaLoteAssincrono(Endereco, empresa, lote);

        public static string ConsultaLote(EmpresaDTO empresa, LoteDeRPSDTO lote) => NFSeComum.ConsultaLote(Endereco, empresa, lote);

        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota) => NFSeComum.CancelaNota(Endereco, empresa, nota);
    }
}
