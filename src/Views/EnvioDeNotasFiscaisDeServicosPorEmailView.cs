/*
 * Shows one grid row per client with its notes and editable recipient addresses, plus the PDF and
 * read-receipt options, and hands sending and attaching to the view model. The view model is built
 * at the end of the constructor, after every control exists. The button lambdas read the viewModel
 * field only when clicked, so by then it is set. AtribuiDataSources and AtribuiDataBindings are
 * overrides of the base form and read from the view model, so they depend on it already existing.
 * The view model receives this form as its interface, which exposes SelectionaArquivos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase.generico;
using QuateVel.Interfaces;
using QuateVel.ViewModels;

namespace QuateVel.Views
{
    /// <summary>
    /// E-mails the notes, one message per client, with each client's addresses and attachments.
    /// </summary>
    public class EnvioDeNotasFiscaisDeServicosPorEmailView : GenericFormChild, IEnvioDeNotasFiscaisDeServicosPorEmailView
    {
        private readonly EnvioDeNotasFiscaisDeServicosPorEmailViewModel viewModel;
        private readonly DataGridView gdClientes = Tela.Grade();
        private readonly CheckBox ckAnexarPdf = new CheckBox { Text = "Anexar as notas em PDF", AutoSize = true };
        private readonly CheckBox ckConfirmacao = new CheckBox { Text = "Solicitar confirmação de leitura", AutoSize = true };
        private readonly Button btEnviar;

        public EnvioDeNotasFiscaisDeServicosPorEmailView(EnvioDeNotasFiscaisDeServicosPorEmailDTO envio)
        {
            // The grid as a whole is editable, and each column the user must not change is locked
            // one by one below. That leaves only the e-mail text and the update checkbox open for
            // editing.
            gdClientes.ReadOnly = false;
            gdClientes.Coluna("Imagem", string.Empty, null, new DataGridViewImageColumn { Width = 24, AutoSizeMode = DataGridViewAutoSizeColumnMode.None }).ReadOnly = true;
            gdClientes.Coluna("NomeDoCliente", "Cliente").ReadOnly = true;
            gdClientes.Coluna("NumerosDasNotas", "Notas").ReadOnly = true;
            gdClientes.Coluna("Destinatarios", "E-mails (separados por ;)");
            // Whether this column is shown is decided by the view model in AtribuiDataBindings.
            gdClientes.Coluna("AtualizarCadastro", "Atualizar cadastro", null, new DataGridViewCheckBoxColumn());

            // viewModel is still null at this point. The lambda reads the field when the button is
            // clicked, after the end of the constructor has assigned it.
            btEnviar = Tela.Botao("Enviar", () => viewModel.Envia());
            var opcoes = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Controls = { ckAnexarPdf, ckConfirmacao } };

            // With no current row the index passed is -1, and the view model decides what that
            // means.
            this.Monta("Envio de notas fiscais de serviços por e-mail", 760, 400,
                new Control[] { Tela.Botao("Anexar arquivos", () => viewModel.AnexaArquivos(gdClientes.CurrentRow?.Index ?? -1)), btEnviar, Tela.Botao("Cancelar", DialogResult.Cancel) },
                gdClientes, opcoes);
            Load += CarregaTela;

            viewModel = new EnvioDeNotasFiscaisDeServicosPorEmailViewModel(this, envio);
        }

        public override void AtribuiDataSources()
        {
            // The BindingSource wraps the view model's list itself, so edits in the e-mail and
            // update columns are written to those client items.
            gdClientes.DataSource = new BindingSource(viewModel.Clientes, null);
        }

        public override void AtribuiDataBindings()
        {
            ckAnexarPdf.Liga(viewModel, "IsAnexarNotasEmPdf", "Checked");
            ckConfirmacao.Liga(viewModel, "IsSolicitarConfirmacaoDeLeitura", "Checked");
            btEnviar.Liga(viewModel, "IsBotoesHabilitados", "Enabled");
            // These two are assigned once rather than bound, so a later change to either flag in
            // the view model does not reach the controls.
            ckAnexarPdf.Visible = viewModel.IsAnexarNotasEmPdfVisivel;
            gdClientes.Columns["AtualizarCadastro"].Visible = viewModel.IsAlteracaoDeEmailsVisivel;
        }

        /// <summary>
        /// Null when the user cancels.
        /// </summary>
        public List<string> SelecionaArquivos()
        {
            using (var dialogo = new OpenFileDialog { Multiselect = true, Title = "Anexar arquivos" })
            {
                // FileNames is copied into a new list while the dialog still exists, before the
                // using block disposes it.
                return dialogo.ShowDialog(this) == DialogResult.OK ? dialogo.FileNames.ToList() : null;
            }
        }

    }
}
