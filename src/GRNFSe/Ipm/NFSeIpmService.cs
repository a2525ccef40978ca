using System.Configuration;
using System.Xml.Linq;
using DataTransfer.DTO;
using Facilities.classes;
using WebserviceClients.Services;

namespace GRNFSe.Ipm
{
    /// <summary>
    /// IPM emite uma nota por chamada. O próprio serviço grava o lote no servidor, também quando
    /// uma das notas é recusada, para não perder as que já foram emitidas.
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
