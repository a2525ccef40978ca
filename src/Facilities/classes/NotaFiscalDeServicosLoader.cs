using System.Net;

namespace Facilities.classes
{
    public class NotaFiscalDeServicosLoader
    {
        /// <summary>
        /// Imagem da nota servida pela plataforma no endereço de visualização.
        /// </summary>
        public byte[] LoadImage(string url)
        {
            using (var cliente = new WebClient())
            {
                return cliente.DownloadData(url);
            }
        }
    }
}
