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
    /// Os stand-ins no próprio processo, numa porta livre, com o programa apontado para eles e o
    /// usuário admin logado, como no início do programa.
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

        // Entra com outro usuário; as caches são recarregadas para a nova sessão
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

    /// <summary>Base das telas falsas: guarda as mensagens e o fechamento.</summary>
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
