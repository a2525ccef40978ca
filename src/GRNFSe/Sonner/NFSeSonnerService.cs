/*
 * Sends lots synchronously and cancels notes through NFSeComum, at the address read from the
 * EnderecoSonner app setting. Endereco has a setter, so it can be replaced at run time.
 */
using System.Configuration;
using DataTransfer.DTO;

namespace GRNFSe.Sonner
{
    public static class NFSeSonnerService
    {
        public static string Endereco { get; set; } = ConfigurationManager.AppSettings["EnderecoSonner"];

        public static void EnviaLoteSincrono(EmpresaDTO empresa, LoteDeRPSDTO lote) => NFSeComum.EnviaLoteSincrono(Endereco, empresa, lote);

        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota) => NFSeComum.CancelaNota(Endereco, empresa, nota);
    }
}
