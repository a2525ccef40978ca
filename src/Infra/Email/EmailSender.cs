/*
 * Builds one MailMessage from the parameters and sends it over SMTP, logging in with the account
 * user and password. The message and the client are disposed after the send.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace Infra.Email
{
    /// <summary>
    /// Sends an HTML message through the account's SMTP server; the account user is the sender address.
    /// </summary>
    public class EmailSender
    {
        public void Send(ParametrosParaEMail parametros, List<Attachment> anexos)
        {
            using (var mensagem = new MailMessage())
            using (var cliente = new SmtpClient(parametros.Host, parametros.Porta))
            {
                mensagem.From = new MailAddress(parametros.NomeDoUsuario, parametros.Remetente);
                // Each recipient is trimmed. An invalid address makes To.Add throw before anything
                // is sent.
                parametros.Destinatarios.ForEach(destinatario => mensagem.To.Add(destinatario.Trim()));
                if (!string.IsNullOrWhiteSpace(parametros.EmailsParaResposta))
                {
                    // The collection's Add accepts a comma-separated list, so semicolons are
                    // turned into commas first.
                    mensagem.ReplyToList.Add(parametros.EmailsParaResposta.Replace(';', ','));
                }
                if (parametros.IsSolicitarConfirmacaoDeLeitura)
                {
                    // Read receipts go back to the account user's address.
                    mensagem.Headers.Add("Disposition-Notification-To", parametros.NomeDoUsuario);
                }
                mensagem.Subject = parametros.Assunto;
                mensagem.Body = parametros.Texto;
                mensagem.IsBodyHtml = true;
                // The attachments are added to the message, so disposing it also disposes them.
                anexos.ForEach(mensagem.Attachments.Add);

                cliente.EnableSsl = parametros.IsSslHabilitado;
                cliente.Credentials = new NetworkCredential(parametros.NomeDoUsuario, parametros.Senha);
                cliente.Send(mensagem);
            }
        }
    }
}
