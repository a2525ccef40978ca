using System.IO;
using System.Net;
using Facilities.Caches;

namespace GRNFSe.Nacional.Service
{
    public static class DanfsePdfBuilder
    {
        // Downloads the DANFSe from the national issuer to the given folder (temp by default) and returns the file path.
        public static string GeraDanfse(int idEmpresa, string chaveDeAcesso, string pasta = null)
        {
            var arquivo = Path.Combine(pasta ?? Path.GetTempPath(), chaveDeAcesso + ".pdf");

            using (var cliente = new WebClient())
                cliente.DownloadFile(NFSeNacionalService.ConsultaDanfe(Cache.EmpresaCache.Consulta(idEmpresa), chaveDeAcesso), arquivo);

            return arquivo;
        }
    }
}
