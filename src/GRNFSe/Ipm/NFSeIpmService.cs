using System.Configuration;
using System.Xml.Linq;
using DataTransfer.DTO;
using Facilities.classes;
using WebserviceClients.Services;

namespace GRNFSe.Ipm
{
    /// <summary>
    /// IPM issues one note per call. The service itself saves the lot on the server, even when a note
    /// is rejected, so the ones already issued are not lost.
    /// </summary>
    public static class NFSeIpmService
    {
        public static string Endereco { get; set; } = ConfigurationManager.AppSettings["EnderecoIpm"];

        public static void EnviaNFSe(EmpresaDTO empresa, LoteDeRPSDTO lote)
        {
            try
            {
                foreach (var nota in lote.Notas)
                    NFSeComum.Aplica(NFSeComum.Envia(Endereco, new XElement("GerarNfseEnvio", NFSeComum.Cnpj(empresa), NFSeComum.Rps(nota))), lote);
            }
            catch
            {
                lote.Situacao = 3;
                throw;
            }
            finally
            {
                Servicos.AtualizaLoteDeRPS(Login.SessionId, lote);
            }
        }

        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota, string justificativa) =>
            NFSeComum.CancelaNota(Endereco, empresa, nota, new XElement("Justificativa", justificativa));
    }
}
