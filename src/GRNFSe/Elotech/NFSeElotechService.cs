using System.Configuration;
using DataTransfer.DTO;

namespace GRNFSe.Elotech
{
    /// <summary>
    /// Elotech receives the lot asynchronously: sending returns a protocol, and querying the lot
    /// returns the issued notes or the errors.
    /// </summary>
    public static class NFSeElotechService
    {
        public static string Endereco { get; set; } = ConfigurationManager.AppSettings["EnderecoElotech"];

        public static void EnviaLote(EmpresaDTO empresa, LoteDeRPSDTO lote) => NFSeComum.EnviaLoteAssincrono(Endereco, empresa, lote);

        public static string ConsultaLote(EmpresaDTO empresa, LoteDeRPSDTO lote) => NFSeComum.ConsultaLote(Endereco, empresa, lote);

        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota) => NFSeComum.CancelaNota(Endereco, empresa, nota);
    }
}
