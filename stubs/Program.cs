// Host for stand-ins of the servers the program calls: an HttpListener on 127.0.0.1 that hands
// each request to the stand-in named by the path's first segment ("app" = application server).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

public static class Servidor
{
    static HttpListener ouvinte;
    static Thread escuta;

    // Reloads stubs/dados.json and starts listening on the port; the SMTP stand-in saves each message to the e-mail folder
    public static void Inicia(int porta, int portaSmtp, string pastaDeEmails)
    {
        // CodeBase: the assembly's own folder even when the test runner copies it elsewhere (shadow copy)
        var pasta = Path.GetDirectoryName(new Uri(typeof(Servidor).Assembly.CodeBase).LocalPath);
        Aplicacao.Carrega(File.ReadAllText(Path.Combine(pasta, "dados.json")).Replace("{porta}", porta.ToString()).Replace("{portaSmtp}", portaSmtp.ToString()));
        SmtpSink.Inicia(portaSmtp, pastaDeEmails);
        ouvinte = new HttpListener();
        ouvinte.Prefixes.Add($"http://127.0.0.1:{porta}/");
        ouvinte.Start();
        var atual = ouvinte;
        escuta = new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var contexto = atual.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => trata(contexto));
                }
            }
            catch (Exception)
            {
                // Para() closed the listener
            }
        }) { IsBackground = true };
        escuta.Start();
    }

    // Waits for the listening thread to end, so none is left stuck in GetContext when the process exits
    public static void Para()
    {
        SmtpSink.Para();
        ouvinte?.Close();
        escuta?.Join();
        ouvinte = null;
    }

    static void trata(HttpListenerContext contexto)
    {
        var caminho = contexto.Request.RawUrl.TrimStart('/');
        var segmento = caminho.Split('/', '?').First();
        var resto = caminho.Substring(segmento.Length).TrimStart('/');
        try
        {
            switch (segmento)
            {
                case "app": Aplicacao.Trata(contexto, resto); break;
                case "ibscbs": Calculadora.Trata(contexto, resto); break;
                case "elotech": case "ipm": case "sonner": case "betha": case "gif": PlataformasNFSe.TrataAbrasf(contexto, resto, segmento); break;
                case "nacional": PlataformasNFSe.TrataNacional(contexto, resto); break;
                default: Responde(contexto, 404, "Caminho desconhecido: " + caminho); break;
            }
        }
        catch (Exception e)
        {
            Responde(contexto, 500, e.Message);
        }
    }

    public static string LeCorpo(HttpListenerContext contexto) =>
        new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();

    public static void Responde(HttpListenerContext contexto, int status, string texto, string tipo = "text/plain; charset=utf-8") =>
        Responde(contexto, status, Encoding.UTF8.GetBytes(texto), tipo);

    public static void Responde(HttpListenerContext contexto, int status, byte[] bytes, string tipo)
    {
        contexto.Response.StatusCode = status;
        contexto.Response.ContentType = tipo;
        contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
        contexto.Response.Close();
    }

    static void Main(string[] args)
    {
        var porta = int.Parse(args[0]);
        var portaSmtp = args.Length > 1 ? int.Parse(args[1]) : porta + 1;
        var pastaDeEmails = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "emails");
        Inicia(porta, portaSmtp, pastaDeEmails);
        Console.WriteLine($"Stand-ins em http://127.0.0.1:{porta}/, SMTP em 127.0.0.1:{portaSmtp} gravando em {pastaDeEmails} (Ctrl+C encerra)");
        Thread.Sleep(Timeout.Infinite);
    }
}
