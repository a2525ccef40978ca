using System.Net;

namespace Facilities.classes
{
    public class NotaFiscalDeServicosLoader
    {
        /// <summary>
        /// The note's image, served by the platform at the viewing address.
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
