using System.Configuration;
using System.Xml.Linq;
using DataTransfer.DTO;

namespace GRNFSe.Gif
{
    /// <summary>
    /// Gif receives the lot asynchronously (protocol and query) and returns the note as a Base64 PDF.
    /// The access key holds the series, zero-padded, at positions 18 to 20.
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
