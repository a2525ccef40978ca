using System.Configuration;
using System.Xml.Linq;
using DataTransfer.DTO;

namespace GRNFSe.Gif
{
    /// <summary>
    /// Gif recebe o lote de forma assíncrona (protocolo e consulta) e devolve a nota em PDF como
    /// Base64. A chave de acesso leva a série, com zeros à esquerda, nas posições 18 a 20.
    /// </summary>
    public static class NFSeGifService
    {
        public static string Endereco { get; set; } = ConfigurationManager.AppSettings["EnderecoGif"];

        public static void EnviaLote(EmpresaDTO empresa, string ufCodigoIBGE, LoteDeRPSDTO lote) =>
            NFSeComum.EnviaLoteAssincrono(Endereco, empresa, lote, new XElement("CodigoUF", ufCodigoIBGE));

        public static string ConsultaLote(EmpresaDTO empresa, LoteDeRPSDTO lote) => NFSeComum.ConsultaLote(Endereco, empresa, lote);

        public static void CancelaNota(EmpresaDTO empresa, NotaFiscalDeServicosDTO nota) => NFSeComum.CancelaNota(Endereco, empresa, nota);

        public static string ObtemNotaEmPdf(EmpresaDTO empresa, int numeroDaNota, string serie) =>
            (string)NFSeComum.Envia(Endereco, NFSeComum.Identificacao("ObterNotaPdfEnvio", empresa, numeroDaNota, serie)).Element("Pdf");
    }
}
