using System.IO;
using System.Net;
using Facilities.Caches;

namespace GRNFSe.Nacional.Service
{
    public static class DanfsePdfBuilder
    {
        // Baixa a DANFSe do emissor nacional para a pasta indicada (a temporária por padrão) e devolve o caminho do arquivo.
        public static string GeraDanfse(int idEmpresa, string chaveDeAcesso, string pasta = null)
        {
            var arquivo = Path.Combine(pasta ?? Path.GetTempPath(), chaveDeAcesso + ".pdf");

            using (var cliente = new WebClient())
                cliente.DownloadFile(NFSeNacionalService.ConsultaDanfe(Cache.EmpresaCache.Consulta(idEmpresa), chaveDeAcesso), arquivo);

            return arquivo;
        }
    }
}
