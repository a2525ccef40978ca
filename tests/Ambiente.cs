using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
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
using WebserviceClients.Services;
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

        // Runs the action with the application server out of reach
        public static T SemServidor<T>(Func<T> acao)
        {
            var endereco = RestClient.EnderecoDoServidor;
            RestClient.EnderecoDoServidor = $"http://127.0.0.1:{PortaLivre()}/";
            try
            {
                return acao();
            }
            finally
            {
                RestClient.EnderecoDoServidor = endereco;
            }
        }

        // Runs the action with a system parameter set on the server, then restores its value
        public static void ComParametro(string nome, string valor, Action acao)
        {
            var parametro = Cache.ParametroDeSistemaCache.Consulta(nome);
            var anterior = parametro.Valor;
            void salva(string novo)
            {
                parametro.Valor = novo;
                Administracao.SalvaParametroDeSistema(Login.SessionId, parametro);
                Cache.ParametroDeSistemaCache.Atualiza();
            }
            salva(valor);
            try
            {
                acao();
            }
            finally
            {
                salva(anterior);
            }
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

    /// <summary>
    /// Answers, from a timer that runs inside their modal loops, the dialogs a real screen opens:
    /// message boxes are recorded and confirmed, any other dialog gets the given answer, and a
    /// dialog still open on the next tick is closed.
    /// </summary>
    public class Respostas : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 200 };
        private readonly HashSet<Form> atendidos = new HashSet<Form>();
        public List<string> Mensagens { get; } = new List<string>();

        public Respostas(Action<Form> resposta = null)
        {
            timer.Tick += (s, e) =>
            {
                var dialogo = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialogo == null)
                    return;
                if (!atendidos.Add(dialogo))
                {
                    dialogo.Close();
                    return;
                }
                // Mono's message box keeps its text in this field
                var texto = dialogo.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (texto == null)
                {
                    resposta(dialogo);
                    return;
                }
                Mensagens.Add((string)texto.GetValue(dialogo));
                dialogo.DialogResult = DialogResult.Yes;
            };
            timer.Start();
        }

        public static IEnumerable<Control> Controles(Control controle) => controle.Controls.Cast<Control>().SelectMany(c => Controles(c).Prepend(c));

        public void Dispose() => timer.Dispose();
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
