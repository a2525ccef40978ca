/*
 * Drives the notes list through TelaDeNotas for each company, whose ids map to NFS-e platforms. It
 * transmits, queries lots, views, cancels, e-mails and saves PDFs, then reads the notes back from
 * the server with TelaDeNotas.Consulta. The messages, warnings, questions and justification
 * requests the list raises are recorded on TelaDeNotas, and the tests assert on them. Ambiente
 * provides the folder where sent e-mails are written, and TelaDeNotas.Email reads a message's
 * attachments from it by recipient. All tests sit in the "Servidor" collection, so xUnit runs them
 * one after another against shared server data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using Facilities.classes;
using Newtonsoft.Json.Linq;
using QuateVel.ViewModels;
using QuateVel.Views;
using WebserviceClients.Rest;
using Xunit;

namespace QuateVel.Tests
{
    /// <summary>
    /// Transmission, query, cancellation, e-mail and PDFs of notes on each platform, via the note
    /// list and the platform stand-ins.
    /// </summary>
    [Collection("Servidor")]
    public class PlataformasNFSeTests
    {
        /// <summary>
        /// Used only for PastaDeEmails, to find the e-mails the sending tests produce.
        /// </summary>
        private readonly Ambiente ambiente;

        /// <summary>
        /// xUnit passes in the instance shared by the "Servidor" collection.
        /// </summary>
        public PlataformasNFSeTests(Ambiente ambiente)
        {
            this.ambiente = ambiente;
        }

        // Transmission, lot consult, viewing and cancellation on each platform: 1 Elotech, 2 IPM, 3 Sonner, 4 Gif, 5 Betha, 6 Nacional
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(5)]
        [InlineData(6)]
        public void TransmiteVisualizaECancela(int idEmpresa)
        {
            var tela = new TelaDeNotas(idEmpresa);
            var i = tela.Inclui();
            var vm = tela.Vm;

            vm.TransmiteNotas(new[] { i });
            // Platforms that process lots asynchronously show lot queries. For them, the note
            // keeps lot situation 2 and number 0 until ListaLotes queries the lot.
            if (vm.IsConsultarLotesVisivel)
            {
                // Async: the lot stays unprocessed until queried
                Assert.Equal(2, tela.Linha(i).Nota.SituacaoDoLoteDeRPS);
                Assert.Equal(0, tela.Linha(i).NumeroDaNota);
                vm.ListaLotes();
            }
            // Read after any lot query, so the number and verification code checked below come
            // from the processed lot.
            var linha = tela.Linha(i);
            Assert.Empty(tela.Mensagens);
            Assert.True(linha.NumeroDaNota > 0);
            Assert.False(string.IsNullOrEmpty(linha.CodigoDeVerificacao));

            // A second transmission of the same note must be refused with exactly one message.
            // This also shows the first one raised none.
            vm.TransmiteNotas(new[] { i });
            Assert.Equal("Entre as notas selecionadas há uma ou mais que já foram transmitidas!", tela.Mensagens.Single());

            vm.VisualizaNota(new[] { i });
            // The space after the number keeps, for example, note 12 from matching a document for
            // note 123.
            Assert.Contains($"NFS-e {linha.NumeroDaNota} ", TelaDeNotas.Documento(tela.Apresentada));

            // Read from the totals row (the last in Notas). Cancelling must take the note's 1000
            // out of the gross total.
            var total = vm.Notas.Last().ValorTotalBruto;
            vm.CancelaNota(new[] { i });
            Assert.Equal("Nota cancelada com sucesso!", tela.Avisos.Last());
            Assert.NotNull(linha.DataDoCancelamento);
            Assert.Equal(total - 1000M, vm.Notas.Last().ValorTotalBruto);
            // Only IPM (2) and Nacional (6) ask for a cancellation justification, once per
            // cancellation.
            Assert.Equal(idEmpresa == 2 || idEmpresa == 6 ? 1 : 0, tela.PedidosDeJustificativa);
            Assert.NotNull(TelaDeNotas.Consulta(linha.Nota.Id).DataDoCancelamento);
            Assert.Contains("CANCELADA", TelaDeNotas.Documento(TelaDeNotas.Consulta(linha.Nota.Id)));
        }

        [Fact]
        public void TransmissaoRecusada()
        {
            // Company 4's December 2026 list contains an already cancelled note, found by its
            // cancellation date.
            var gif = new TelaDeNotas(4, new DateTime(2026, 12, 1));
            var cancelada = gif.Vm.Notas.ToList().FindIndex(n => n.DataDoCancelamento != null);
            gif.Vm.TransmiteNotas(new[] { cancelada });
            var serie1 = gif.Inclui();
            // Notes of series 1 and 2 selected together must be refused as mixed series.
            var serie2 = gif.Inclui(serie: "2");
            gif.Vm.TransmiteNotas(new[] { serie1, serie2 });

            var nacional = new TelaDeNotas(6);
            // Nacional accepts only one note per transmission, so two selected notes are refused.
            var notas = new[] { nacional.Inclui(), nacional.Inclui(2) };
            nacional.Vm.TransmiteNotas(notas);

            Assert.Equal(new[] { "Operação não permitida para notas canceladas!", "Para esta operação selecione apenas notas da mesma série!" }, gif.Mensagens);
            Assert.Equal("Para esta operação, seleciona apenas uma nota!", nacional.Mensagens.Single());
            // A lot id of 0 on the server shows that no refused transmission created a lot.
            Assert.All(new[] { gif.Linha(serie1), gif.Linha(serie2), nacional.Linha(notas[0]), nacional.Linha(notas[1]) },
                linha => Assert.Equal(0, TelaDeNotas.Consulta(linha.Nota.Id).IdLoteDeRPS));
        }

        // The server refuses a note with payments received; giving up on the justification (IPM) cancels nothing
        [Fact]
        public void CancelamentoRecusado()
        {
            // Note 1 in company 1's November 2026 list has an invoice with receipts, so the server
            // must refuse to cancel it.
            var recebida = new TelaDeNotas(1, new DateTime(2026, 11, 1));
            recebida.Vm.CancelaNota(new[] { recebida.Vm.Notas.ToList().FindIndex(n => n.Nota?.Id == 1) });
            // A null justification stands for giving up in the dialog. The request is still
            // counted once, but the note stays uncancelled.
            var ipm = new TelaDeNotas(2) { Justificativa = null };
            var i = ipm.Transmitida();
            ipm.Vm.CancelaNota(new[] { i });

            Assert.Equal("A fatura desta nota já tem recebimentos; estorne-os antes de cancelar a nota!", recebida.Mensagens.Single());
            Assert.Null(TelaDeNotas.Consulta(1).DataDoCancelamento);
            Assert.Equal(1, ipm.PedidosDeJustificativa);
            Assert.Null(TelaDeNotas.Consulta(ipm.Linha(i).Nota.Id).DataDoCancelamento);
            Assert.DoesNotContain("CANCELADA", TelaDeNotas.Documento(TelaDeNotas.Consulta(ipm.Linha(i).Nota.Id)));
        }

        // A transmitted note can only be changed in the query view and is e-mailed with the company's template
        [Fact]
        public void VisualizaEEnviaAConsultaPorEmail()
        {
            var tela = new TelaDeNotas(3);
            var rps = tela.Inclui();
            // An RPS not yet transmitted cannot be viewed as an NFS-e.
            tela.Vm.VisualizaNota(new[] { rps });
            Assert.Equal("DPS ainda não convertida em NFSe!", tela.Mensagens.Single());

            var i = tela.Transmitida();
            // Asking to change a transmitted note opens the editor in query mode.
            tela.Vm.AlteraNota(new[] { i });
            Assert.True(tela.Editores.Last().ModoConsulta);
            tela.Vm.VisualizaNota(new[] { i });
            var consulta = new ConsultaNotaFiscalDeServicosViewModel(tela.Apresentada);
            var numero = tela.Linha(i).NumeroDaNota;
            // The #,### format groups thousands in the subject, for example 1,234.
            Assert.Equal($"Nota fiscal de serviços {numero:#,###} - Londrina Consultoria", consulta.AssuntoDoEmail);
            Assert.Contains($"<a href={consulta.Url}>Nota Fiscal {numero}</a>", consulta.CorpoDoEmail);
            Assert.EndsWith("/sonner/documento/" + tela.Linha(i).CodigoDeVerificacao, consulta.Url);
            Assert.Equal("financeiro@alfa.com.br", consulta.DestinatarioDoEmail);

            // The query view's "Enviar por e-mail" button, to the typed address, attaches the note's PDF
            var para = $"consulta-{Guid.NewGuid():N}@teste.com.br";
            // Respostas records the message boxes the real view shows. Show followed by DoEvents
            // builds the controls before they are searched. The "Para" box is found through the
            // Label kept in its Tag.
            using (var respostas = new Respostas())
            using (var view = new ConsultaNotaFiscalDeServicosView(tela.Apresentada))
            {
                view.Show();
                Application.DoEvents();
                Respostas.Controles(view).OfType<TextBox>().Single(t => ((Label)t.Tag).Text == "Para").Text = para;
                Respostas.Controles(view).OfType<Button>().Single(b => b.Text == "Enviar por e-mail").PerformClick();
                Assert.Equal("E-mail enviado para " + para, respostas.Mensagens.Last());
            }
            // The typed address receives a single attachment, and it must be a PDF.
            Assert.StartsWith("%PDF", TelaDeNotas.Email(ambiente.PastaDeEmails, para).Values.Single());
        }

        // Gif and Nacional: one message per client with the note PDF and chosen files, and the sending logged
        [Theory]
        [InlineData(4)]
        [InlineData(6)]
        public void EnviaNotasPorEmail(int idEmpresa)
        {
            var tela = new TelaDeNotas(idEmpresa);
            // The notes are passed 1 and 2; the dialog shows two client rows for them, indexed 0
            // and 1.
            var notas = new[] { tela.Transmitida(1), tela.Transmitida(2) };
            var anexo = Path.Combine(Path.GetTempPath(), $"anexo-{Guid.NewGuid():N}.txt");
            File.WriteAllText(anexo, "Relatório de atendimento");
            var para = notas.Select(n => $"cliente-{Guid.NewGuid():N}@teste.com.br").ToList();
            TelaDeEnvio envio = null;
            var recusa = new List<string>();
            // The sending dialog is simulated. The first send uses "financeiro@alfa", which must
            // be refused for client 0. Then each client gets a unique valid address, and
            // AnexaArquivos(0) attaches the temp file to the first client only. Returning Fechou
            // reports whether the dialog closed after sending.
            tela.Envio = dto =>
            {
                envio = new TelaDeEnvio { Arquivos = new List<string> { anexo } };
                var vm = new EnvioDeNotasFiscaisDeServicosPorEmailViewModel(envio, dto);
                vm.Clientes[0].Destinatarios = "financeiro@alfa";
                vm.Envia();
                recusa.AddRange(envio.Mensagens);
                vm.Clientes[0].Destinatarios = para[0];
                vm.Clientes[1].Destinatarios = para[1];
                vm.AnexaArquivos(0);
                vm.Envia();
                return envio.Fechou == true;
            };

            tela.Vm.EnviaPorEmail(notas);

            // Trimmed because only the text, not its surrounding whitespace, is compared.
            Assert.Equal("O endereço de e-mail do cliente Alfa Indústria Ltda é inválido!", recusa.Single().Trim());
            // After the valid send, the earlier refusal must remain the dialog's only message.
            Assert.Equal(new[] { recusa.Single() }, envio.Mensagens);
            Assert.Equal("Concluído!", tela.Avisos.Single());
            for (var n = 0; n < 2; n++)
            {
                var anexos = TelaDeNotas.Email(ambiente.PastaDeEmails, para[n]);
                Assert.Contains($"NFS-e {tela.Linha(notas[n]).NumeroDaNota} ", anexos.Values.Single(a => a.StartsWith("%PDF")));
                // The first client gets the PDF plus the attached file, so 2 attachments; the
                // second gets only the PDF.
                Assert.Equal(n == 0 ? 2 : 1, anexos.Count);
                // Each sending is logged as a Transacoes record with operation "Envio por e-mail",
                // keyed on the note id.
                var log = RestClient.Get<List<JObject>>("AdministracaoAPI/Cadastros/Lista", "Transacoes", new { IdDoObjeto = tela.Linha(notas[n]).Nota.Id, Operacao = "Envio por e-mail" });
                Assert.Equal("Enviada para " + para[n], (string)log.Single()["Descricao"]);
            }
            Assert.Equal("Relatório de atendimento", TelaDeNotas.Email(ambiente.PastaDeEmails, para[0])[Path.GetFileName(anexo)]);
        }

        // Once invoiced and transmitted, the note is saved as PDF in the chosen folder
        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        [InlineData(6)]
        public void FaturaESalvaNotasEmPdf(int idEmpresa)
        {
            var tela = new TelaDeNotas(idEmpresa);
            var consultoria = new NotaFiscalDeServicosDTO.Item { Descricao = "Consultoria", Valor = 500M };
            // Two items with the same description, 500 each, for the per-item file case below.
            var i = tela.Transmitida(1, consultoria, consultoria);
            tela.Vm.Fatura(new[] { i });
            // A fresh, uniquely named folder, so files found there come only from this test.
            tela.Pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pdfs-" + Guid.NewGuid().ToString("N"))).FullName;

            tela.Vm.SalvaNotasEmPdf(new[] { i });

            Assert.Equal(new[] { "Confirma o faturamento?" }, tela.Perguntas);
            Assert.Equal("Concluído!", tela.Avisos.Single());
            var nome = $"{tela.Linha(i).NumeroDaNota} - Alfa Indústria Ltda.pdf";
            // Gif builds the path with the Windows separator, which outside Windows ends up in the file name
            var arquivo = new[] { Path.Combine(tela.Pasta, nome), tela.Pasta + "\\" + nome }.First(File.Exists);
            Assert.Contains($"NFS-e {tela.Linha(i).NumeroDaNota} ", File.ReadAllText(arquivo));
            // The chosen folder is kept as a login preference for the next save.
            Assert.Equal(tela.Pasta, Login.GetPreferencia("NotasFiscaisDeServicosNomeDaPasta"));

            // Saved again into the same folder, also one file per item (fleet customisation, two items
            // of the same description): files of the same name are replaced
            tela.Vm.SalvaNotasEmPdf(new[] { i });
            // With the fleet customisation, one file is written per item. Both items share a
            // description, so their files share a name and the second replaces the first. All
            // three saves still end with "Concluído!".
            Ambiente.ComParametro("DORNEVO_CUSTOMIZACAO_COMPRAS", "S", () => tela.Vm.SalvaNotasEmPdf(new[] { i }));
            Assert.Equal(new[] { "Concluído!", "Concluído!", "Concluído!" }, tela.Avisos);
            Assert.Empty(tela.Mensagens);
        }

        [Fact]
        public void SalvaPdfRecusado()
        {
            var elotech = new TelaDeNotas(1);
            // The Elotech company (Cascavel) refuses PDF saving outright, with an error message.
            elotech.Vm.SalvaNotasEmPdf(new[] { elotech.Inclui() });
            var sonner = new TelaDeNotas(3);
            // Sonner accepts the operation but warns when the note is still an untransmitted RPS.
            sonner.Vm.SalvaNotasEmPdf(new[] { sonner.Inclui() });

            Assert.Equal("Operação não disponível para notas fiscais de Cascavel!", elotech.Mensagens.Single());
            Assert.Equal("Para esta operação selecione apenas RPS já convertidos em notas fiscais!", sonner.Avisos.Single());
        }
    }
}
