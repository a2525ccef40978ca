using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Facilities.Caches;
using Facilities.classes;
using GRBase.generico;
using GRNFSe.BethaSistemas;
using GRNFSe.Elotech;
using GRNFSe.Gif;
using GRNFSe.Ipm;
using GRNFSe.Nacional.Service;
using GRNFSe.Sonner;
using WebserviceClients.Rest;
using Xunit;

namespace QuateVel.Tests
{
    /// <summary>
    /// The stand-ins in-process on a free port, with the program pointed at them and the admin user
    /// logged in, as at program start.
    /// </summary>
    public class Ambiente : IDisposable
    {
        public string PastaDeEmails { get; } = Path.Combine(Path.GetTempPath(), "emails-" + Guid.NewGuid().ToString("N"));

        public Ambiente()
        {
            var porta = PortaLivre();
            Servidor.Inicia(porta, PortaLivre(), PastaDeEmails);
            var endereco = $"http://127.0.0.1:{porta}/";
            RestClient.EnderecoDoServidor = endereco + "app/";
            CalculadoraRestClient.Endereco = endereco + "ibscbs";
            NFSeElotechService.Endereco = endereco + "elotech";
            NFSeIpmService.Endereco = endereco + "ipm";
            NFSeSonnerService.Endereco = endereco + "sonner";
            NFSeBethaSistemasService.Endereco = endereco + "betha";
            NFSeGifService.Endereco = endereco + "gif";
            NFSeNacionalService.Endereco = endereco + "nacional";
            Entra("admin");
        }

        // Logs in as another user; the caches are reloaded for the new session
        public static void Entra(string usuario)
        {
            Login.Entra(usuario, usuario);
            Cache.Atualiza(new List<CacheBase> { Cache.EmpresaCache, Cache.ParametroDeSistemaCache, Cache.ClienteFornecedorCache, Cache.ModeloDeDocumentoCache });
        }

        private static int PortaLivre()
        {
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            var porta = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return porta;
        }

        public void Dispose() => Servidor.Para();
    }

    [CollectionDefinition("Servidor")]
    public class ColecaoDoServidor : ICollectionFixture<Ambiente>
    {
    }

    /// <summary>Base of the fake screens: records messages and closing.</summary>
    public class TelaFalsa : IView
    {
        public List<string> Mensagens { get; } = new List<string>();
        public bool? Fechou { get; private set; }

        public void showWaitCursor() { }
        public void showDefaultCursor() { }
        public void showMessage(Exception exception) => Mensagens.Add(exception.Message);
        public void Fecha(bool buttonPressed) => Fechou = buttonPressed;
    }
}
