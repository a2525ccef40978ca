/*
 * Holds the text of a cancellation justification, shows its trimmed length, and checks it before
 * asking the view to close. The setter stores a changed value and calls notify for the text and
 * the count. Finaliza validates, shows any exception through the view, and resets the cursor
 * whether or not validation passed.
 */
using System;
using System.Text;

using GRBase.generico;
using GRBase.viewModel;

namespace QuateVel.ViewModels
{
    public class JustificativaDeCancelamentoDeNFSeViewModel : VmBase
    {
        private readonly IView view;

        private string justificativa;

        public string Justificativa
        {
            get
            {
                return justificativa;
            }

            set
            {
                // An ordinal match with the current value returns early, so no notifications fire
                // when the text is unchanged.
                if (string.Equals(justificativa, value, StringComparison.Ordinal))
                {
                    return;
                }
                justificativa = value;
                // The count is derived from the text, so it has to be notified whenever the text
                // changes.
                notify(() => NumeroDeCaracteres);
                notify(() => Justificativa);
                notify("NumeroDeCaracteres");
            }
        }

        public string NumeroDeCaracteres
        {
            get
            {
                // Counts trimmed characters, so "  abc " gives "3"; values over 999 get the
                // current culture's group separator.
                if (Justificativa != null)
                    return Justificativa.Trim().Length.ToString("#,##0");
                else
                    return "0";
            }
        }

        public JustificativaDeCancelamentoDeNFSeViewModel(IView view)
        {
            this.view = view;
        }

        public void Finaliza()
        {
            try
            {
                // valida throws on any failure, so Fecha(true) is reached only with valid text.
                valida();
                view.Fecha(true);
            }
            catch (Exception err)
            {
                view.showMessage(err);
            }
            finally
            {
                view.showDefaultCursor();
            }
        }

        private void valida()
        {
            StringBuilder mensagemErro = new StringBuilder();

            // Whitespace-only text counts as informed here, but it trims to zero and fails the
            // 15-character minimum.
            bool justificativaFoiInformada = !string.IsNullOrEmpty(Justificativa);
            if (!justificativaFoiInformada)
            {
                mensagemErro.AppendLine("Justificativa não informada!");
            }

            if (justificativaFoiInformada && Justificativa.Trim().Length < 15)
            {
                mensagemErro.AppendLine("A justificativa deve conter pelo menos 15 caracteres!");
            }

            if (justificativaFoiInformada && Justificativa.Trim().Length > 1000)
            {
                mensagemErro.AppendLine("A justificativa deve conter no máximo 1000 caracteres!");
            }

            if (mensagemErro.Length > 0)
            {
                // Every failed rule appears in the message, one per line.
                throw new Exception(mensagemErro.ToString());
            }

        }

    }
}
