/*
 * Main window whose Serviços menu opens the service-note and service-contract forms as modeless
 * windows owned by this form.
 */
using System;
using System.Windows.Forms;

namespace QuateVel.Views
{
    /// <summary>
    /// Main form: the menu opens the module's forms.
    /// </summary>
    public class FormPrincipal : Form
    {
        public FormPrincipal()
        {
            Text = Presentation.Infra.Context.Context.NomeDoAplicativo;
            ClientSize = new System.Drawing.Size(800, 500);
            var menu = new MenuStrip();
            var servicos = new ToolStripMenuItem("Serviços");
            servicos.DropDownItems.Add("Notas fiscais de serviços", null, (s, e) => abre(() => new NotasFiscaisDeServicosView()));
            servicos.DropDownItems.Add("Contratos de serviços", null, (s, e) => abre(() => new ContratosDeServicosView()));
            menu.Items.Add(servicos);
            MainMenuStrip = menu;
            Controls.Add(menu);
        }

        /// <summary>
        /// Takes a factory rather than a finished form, so an exception thrown while constructing
        /// the form is caught as well and shown in an error message box.
        /// </summary>
        private void abre(Func<Form> tela)
        {
            try
            {
                tela().Show(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
