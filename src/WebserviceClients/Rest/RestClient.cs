using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Facilities.classes;
using Newtonsoft.Json;

namespace WebserviceClients.Rest
{
    /// <summary>
    /// HTTP access to the application server: JSON body, session in the "SessionId" header, and the
    /// server's message as an exception when a call is rejected.
    /// </summary>
    public static class RestClient
    {
        public static string EnderecoDoServidor { get; set; } = ConfigurationManager.AppSettings["EnderecoDoServidor"];

        // Each parameter goes as a JSON path segment
        public static T Get<T>(string caminho, params object[] parametros) =>
            JsonConvert.DeserializeObject<T>(envia(caminho + string.Concat(parametros.Select(p => "/" + Uri.EscapeDataString(JsonConvert.SerializeObject(p)))), null, Login.SessionId));

        public static T Post<T>(string caminho, object corpo) => JsonConvert.DeserializeObject<T>(envia(caminho, corpo, Login.SessionId, true));

        public static void Post(string caminho, object corpo) => envia(caminho, corpo, Login.SessionId, true);

        // Service call: the arguments go in a JSON array
        public static T Chama<T>(string sessionId, string metodo, params object[] argumentos) =>
            JsonConvert.DeserializeObject<T>(envia(metodo, argumentos, sessionId, true));

        private static string envia(string caminho, object corpo, string sessionId, bool post = false)
        {
            using (var cliente = new WebClient { Encoding = Encoding.UTF8 })
            {
                cliente.Headers["SessionId"] = sessionId ?? "";
                cliente.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                try
                {
                    return post
                        ? cliente.UploadString(EnderecoDoServidor + caminho, JsonConvert.SerializeObject(corpo))
                        : cliente.DownloadString(EnderecoDoServidor + caminho);
                }
                catch (WebException e) when (e.Response != null)
                {
                    using (var leitor = new StreamReader(e.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        throw new Exception(leitor.ReadToEnd());
                    }
                }
            }
        }
    }
}
