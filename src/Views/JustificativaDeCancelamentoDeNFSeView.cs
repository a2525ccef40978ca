/*
 * Dialog where the user types a cancellation reason for a note. The text box and a character-count
 * label are both bound to the view model. The buttons added by AdicionaBotoes finish through the
 * view model's Finaliza, and callers read the text back through Justificativa.
 */
using System.Windows.Forms;
using GRBase.generico;
using QuateVel.ViewModels;

namespace QuateVel.Views
{
    public class JustificativaDeCancelamentoDeNFSeView : GenericFormChild, IView
    {
        private readonly JustificativaDeCancelamentoDeNFSeViewModel viewModel;

        /// <summary>
        /// Reads from the view model, so it returns whatever the text binding last wrote there.
        /// </summary>
        public string Justificativa => viewModel.Justificativa;

        public JustificativaDeCancelamentoDeNFSeView()
        {
            viewModel = new JustificativaDeCancelamentoDeNFSeViewModel(this);
            Text = "Justificativa de cancelamento";
            ClientSize = new System.Drawing.Size(460, 220);
            var tbJustificativa = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
            var lbCaracteres = new Label { Dock = DockStyle.Bottom, TextAlign = System.Drawing.ContentAlignment.MiddleRight };
            tbJustificativa.Liga(viewModel, "Justificativa");
            lbCaracteres.Liga(viewModel, "NumeroDeCaracteres");
            Controls.Add(tbJustificativa);
            Controls.Add(lbCaracteres);
            AdicionaBotoes(viewModel.Finaliza);
        }
    }
}
