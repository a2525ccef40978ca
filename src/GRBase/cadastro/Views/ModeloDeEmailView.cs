/*
 * Edits one e-mail template's sending account, subject and body, which are bound to the given
 * template object, and posts that object to the server on Salvar. Double-clicking an entry in the
 * variable list inserts it into whichever of subject or body last had focus. The base Load handler
 * fills the account combo before it sets the bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DataTransfer.DTO;
using GRBase.generico;
using QuateVel.Views;
using WebserviceClients.Rest;

namespace GRBase.cadastro.Views
{
    /// <summary>
    /// Company e-mail template: sending account, subject and body. Double-clicking a variable
    /// inserts it at the cursor of the field being edited. Saved on the server.
    /// </summary>
    public class ModeloDeEmailView : GenericFormChild
    {
        private readonly ModeloDeEmailDTO modelo;
        private readonly List<ContaDeEmailDTO> contasDeEmail;
        private readonly ComboBox cbConta = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox txAssunto = new TextBox();
        private readonly TextBox txTexto = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true };
        private readonly ListBox lbVariaveis = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        /// <summary>
        /// Holds whichever of subject or body last received focus. It starts as the body, so
        /// variables go there until the subject is entered.
        /// </summary>
        private TextBox campoEmEdicao;

        public ModeloDeEmailView(List<ContaDeEmailDTO> contasDeEmail, ModeloDeEmailDTO modelo, List<string> variaveis)
        {
            this.modelo = modelo;
            this.contasDeEmail = contasDeEmail;
            campoEmEdicao = txTexto;

            var campos = Tela.Painel(1);
            campos.Campo("Conta de e-mail", cbConta);
            campos.Campo("Assunto", txAssunto);

            lbVariaveis.Items.AddRange(variaveis.ToArray());
            lbVariaveis.DoubleClick += (s, e) => insereVariavel();
            // Double-clicking the list moves focus to the list, not to a text box, so the
            // remembered field stays the one last edited.
            txAssunto.Enter += (s, e) => campoEmEdicao = txAssunto;
            txTexto.Enter += (s, e) => campoEmEdicao = txTexto;
            var grupo = new GroupBox { Text = "Variáveis (duplo clique insere)", Dock = DockStyle.Right, Width = 200 };
            grupo.Controls.Add(lbVariaveis);

            this.Monta("Modelo de e-mail - " + modelo.Tipo, 680, 420,
                new Control[] { Tela.Botao("Salvar", salva), Tela.Botao("Cancelar", DialogResult.Cancel) }, txTexto, grupo, campos);
            // Avoids the whole body being selected, which an inserted variable would replace
            ActiveControl = cbConta;
            // Runs data sources, then bindings, so the account list is in place when SelectedValue
            // is bound to IdConta.
            Load += CarregaTela;
        }

        public override void AtribuiDataSources()
        {
            cbConta.Lista(contasDeEmail, "Descricao", "Id");
        }

        public override void AtribuiDataBindings()
        {
            cbConta.Liga(modelo, "IdConta", "SelectedValue");
            txAssunto.Liga(modelo, "Assunto");
            txTexto.Liga(modelo, "Texto");
        }

        private void insereVariavel()
        {
            if (lbVariaveis.SelectedItem == null)
            {
                return;
            }
            // Replaces the field's selected text, or inserts at the caret when nothing is
            // selected. Focus then returns to the field so typing continues there.
            campoEmEdicao.SelectedText = (string)lbVariaveis.SelectedItem;
            campoEmEdicao.Focus();
        }

        private void salva()
        {
            try
            {
                showWaitCursor();
                // Posts the bound template object itself. On success the form closes with OK; on
                // failure it stays open and shows the error.
                RestClient.Post("AdministracaoAPI/ModelosDeEmail/Salva", modelo);
                Fecha(true);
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

    }
}
