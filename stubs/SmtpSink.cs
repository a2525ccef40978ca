// Stand-in for the e-mail account's SMTP server (used by Infra.Email.EmailSender): accepts HELO/EHLO,
// AUTH LOGIN, MAIL, RCPT, DATA and QUIT and saves each received message to the folder as an .eml file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public static class SmtpSink
{
    static TcpListener ouvinte;

    public static void Inicia(int porta, string pasta)
    {
        Directory.CreateDirectory(pasta);
        ouvinte = new TcpListener(IPAddress.Loopback, porta);
        ouvinte.Start();
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    var cliente = ouvinte.AcceptTcpClient();
                    new Thread(() => atende(cliente, pasta)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Para() closed the listener
            }
        }) { IsBackground = true }.Start();
    }

    public static void Para()
    {
        ouvinte.Stop();
    }

    static void atende(TcpClient cliente, string pasta)
    {
        using (cliente)
        {
            var leitor = new StreamReader(cliente.GetStream());
            var escritor = new StreamWriter(cliente.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
            escritor.WriteLine("220 localhost SMTP");
            string linha;
            while ((linha = leitor.ReadLine()) != null)
            {
                var comando = linha.ToUpperInvariant();
                if (comando.StartsWith("EHLO"))
                {
                    escritor.WriteLine("250-localhost");
                    escritor.WriteLine("250 AUTH LOGIN");
                }
                else if (comando.StartsWith("AUTH LOGIN"))
                {
                    // The user name may come with the command; any user name and password are accepted
                    if (comando.Split(' ').Length < 3)
                    {
                        escritor.WriteLine("334 VXNlcm5hbWU6");
                        leitor.ReadLine();
                    }
                    escritor.WriteLine("334 UGFzc3dvcmQ6");
                    leitor.ReadLine();
                    escritor.WriteLine("235 Autenticado");
                }
                else if (comando == "DATA")
                {
                    // DATA is accepted even when no MAIL or RCPT came before it, where an RFC 5321
                    // server answers 503 for the wrong sequence.
                    escritor.WriteLine("354 Envie a mensagem terminada por <CRLF>.<CRLF>");
                    var mensagem = new StringBuilder();
                    while ((linha = leitor.ReadLine()) != ".")
                    {
                        mensagem.Append(linha.StartsWith(".") ? linha.Substring(1) : linha).Append("\r\n");
                    }
                    File.WriteAllText(Path.Combine(pasta, Guid.NewGuid() + ".eml"), mensagem.ToString());
                    escritor.WriteLine("250 Mensagem recebida");
                }
                else if (comando == "QUIT")
                {
                    escritor.WriteLine("221 Encerrando");
                    return;
                }
                else
                {
                    // HELO, MAIL, RCPT, RSET, NOOP
                    escritor.WriteLine("250 OK");
                }
            }
        }
    }
}
