/*
 * Posts a JSON body to a path under the configured calculator address and wraps the reply text in
 * an ApiResponseDTO. A success carries the response body; an HTTP error reply carries the error
 * body with IsSucesso false.
 */
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using GRIbsCbs.CalculadoraIbsCbs;

namespace WebserviceClients.Rest
{
    /// <summary>
    /// IBS/CBS calculator API client.
    /// </summary>
    public static class CalculadoraRestClient
    {
        public static string Endereco { get; set; } = ConfigurationManager.AppSettings["EnderecoCalculadoraIbsCbs"];

        public static ApiResponseDTO Post(string caminho, string json)
        {
            using (var cliente = new WebClient { Encoding = Encoding.UTF8 })
            {
                cliente.Headers[HttpRequestHeader.ContentType] = "application/json";
                try
                {
                    // Trimming trailing slashes leaves exactly one between address and path:
                    // "base/" plus "x" gives "base/x".
                    return new ApiResponseDTO { IsSucesso = true, Dados = cliente.UploadString(Endereco.TrimEnd('/') + "/" + caminho, json) };
                }
                catch (WebException e) when (e.Response != null)
                {
                    // Only failures with a response get here; timeouts and connection errors still
                    // throw WebException.
                    using (var leitor = new StreamReader(e.Response.GetResponseStream()))
                    {
                        return new ApiResponseDTO { IsSucesso = false, Dados = leitor.ReadToEnd() };
                    }
                }
            }
        }
    }
}
