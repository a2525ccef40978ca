/*
 * Shows an issued note with a link and editable e-mail fields taken from
 * ConsultaNotaFiscalDeServicosViewModel. On Load, the platform flags decide whether a PDF file
 * name or the note's URL goes into pdf. Load then fills the e-mail fields and opens pdf when it
 * was set. Sending uses the view model's account with the recipients, subject and body as edited
 * on screen. The pdf field links Load to enviaEmail and decides whether an attachment is added.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase.generico;
using Infra.Email;
using QuateVel.ViewModels;

namespace QuateVel.Views
{
    /// <summary>
    /// Lookup of an issued note: its address on the platform or its PDF, and sending it by e-mail
    /// with the company's template.
    /// </summary>
    public class ConsultaNotaFiscalDeServicosView : GenericFormChild
    {
        private readonly ConsultaNotaFiscalDeServicosViewModel viewModel;
        private readonly LinkLabel lkNota;
        private readonly TextBox txDe, txPara, txAssunto, txTexto;
        /// <summary>
        /// Set in view_Load; null when the platform branch gives none, and then the e-mail goes
        /// without attachment.
        /// </summary>
        private string pdf;

        public ConsultaNotaFiscalDeServicosView(NotaFiscalDeServicosDTO nota)
        {
            viewModel = new ConsultaNotaFiscalDeServicosViewModel(nota);

            var campos = Tela.Painel(1);
            // UseMnemonic off makes an & in a URL display literally instead of underlining the
            // next character.
            lkNota = campos.Campo("Nota", new LinkLabel { AutoSize = true, UseMnemonic = false });
            // The sender comes from the view model and can't be edited here.
            txDe = campos.Campo("De", new TextBox { ReadOnly = true });
            txPara = campos.Campo("Para", new TextBox());
            txAssunto = campos.Campo("Assunto", new TextBox());
            txTexto = campos.Campo("Texto", new TextBox { Multiline = true, Height = 200, ScrollBars = ScrollBars.Vertical });
            // Opens whatever the link shows: the PDF name or the URL.
            lkNota.LinkClicked += (s, e) => abre(lkNota.Text);

            this.Monta("Nota fiscal de serviços " + nota.NumeroDaNota, 640, 380,
                new Control[] { Tela.Botao("Enviar por e-mail", enviaEmail), Tela.Botao("Fechar", DialogResult.Cancel) }, campos);
            // The fields are filled on Load, once the form exists, so view model errors are
            // reported through showMessage on this form.
            Load += view_Load;
        }

        /// <summary>
        /// IPM and Elotech show the note's lookup address; Sonner, Betha, Gif and Nacional deliver
        /// the note as a PDF, which is opened right away.
        /// </summary>
        private void view_Load(object sender, EventArgs e)
        {
            try
            {
                showWaitCursor();
                // The flags are checked in order: Sonner, Betha, Nacional, Gif, and the first true
                // one wins. On Gif the URL itself goes into pdf, so it is opened and also handed
                // to Attachment when e-mailing.
                pdf = viewModel.IsPlataformaNFSeSonner ? viewModel.PdfFileNameSonner
                    : viewModel.IsPlataformaNFSeBethaSistemas ? viewModel.PdfFileNameBethaSistemas
                    : viewModel.IsPlataformaNFSeNacional ? viewModel.PdfFileNameNacional
                    : viewModel.IsPlataformaNFSeGif ? viewModel.Url
                    : null;
                // A platform outside the chain leaves pdf null, so the link shows the URL.
                lkNota.Text = pdf ?? viewModel.Url;
                txDe.Text = viewModel.RemetenteDoEmail;
                txPara.Text = viewModel.DestinatarioDoEmail;
                txAssunto.Text = viewModel.AssuntoDoEmail;
                // Splitting on CRLF or LF handles either line ending. enviaEmail joins the lines
                // back with <br/>, so "A\nB" is sent as "A<br/>B".
                txTexto.Lines = viewModel.CorpoDoEmail.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                if (pdf != null)
                {
                    // abre reports its own failures, so a missing file doesn't abort the rest of
                    // Load.
                    abre(pdf);
                }
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }

        private void abre(string endereco)
        {
            try
            {
                // Process.Start hands the path or URL to the system to open. Failures are shown,
                // not thrown.
                Process.Start(endereco);
            }
            catch (Exception ex)
            {
                showMessage(ex);
            }
        }

        // The body is HTML, as when e-mailing notes
        private void enviaEmail()
        {
            try
            {
                showWaitCursor();
                // Server, port, credentials, token, SSL and reply-to come from the account; only
                // the recipients, subject and body come from the form.
                var conta = viewModel.ContaDeEmail;
                // Recipients are split on ';' exactly as typed, so a space after a ';' stays part
                // of the next address.
                new EmailSender().Send(new ParametrosParaEMail
                {
                    Host = conta.ServidorSMTP,
                    Porta = conta.Porta,
                    NomeDoUsuario = conta.Usuario,
                    Senha = conta.Senha,
                    Token = conta.Token,
                    IsSslHabilitado = conta.IsSslHabilitado,
                    EmailsParaResposta = conta.EmailParaResposta,
                    Remetente = viewModel.RemetenteDoEmail,
                    Destinatarios = txPara.Text.Split(';').ToList(),
                    Assunto = txAssunto.Text,
                    Texto = string.Join("<br/>", txTexto.Lines)
                }, pdf != null ? new List<Attachment> { new Attachment(pdf) } : new List<Attachment>());
                // The cursor is restored before the blocking info box; finally restores it again
                // on every path.
                showDefaultCursor();
                showInfo("E-mail enviado para " + txPara.Text);
            }
            catch (Exception ex)
            {
                // Send errors are shown and the form stays open for another try.
                showMessage(ex);
            }
            finally
            {
                showDefaultCursor();
            }
        }
    }
}
