/*
 * Edits the note text held in the DTO passed in at construction and lets the view finish. Editing
 * is enabled by login permission 700, and Salva hands control back to the view.
 */
using Facilities.classes;
using GRBase.generico;
using GRBase.viewModel;
using System;

namespace QuateVel.ViewModels
{
    class ObservacoesDeFaturavelViewModel : VmBase
    {
        readonly IView view;
        readonly DataTransfer.DTO.ObservacoesDeFaturavelDTO observacoes;

        public bool EdicaoHabilitada => Login.PodeAcessar(700);		

        public string Observacoes
        {
            get => observacoes.Texto;
            set
            {
                // An ordinal comparison stops an unchanged value from raising a change
                // notification.
                if (String.Equals(Observacoes, value, StringComparison.Ordinal)) return;
                
                // Empty or whitespace-only input is stored as null, so "  " becomes null, while "a
                // " is kept untrimmed.
                observacoes.Texto = value?.Trim().Length == 0 ? null : value;
                OnPropertyChanged(nameof(Observacoes));
            }
        }


        public ObservacoesDeFaturavelViewModel(IView view, DataTransfer.DTO.ObservacoesDeFaturavelDTO observacoes)
        {
            this.view = view;
            this.observacoes = observacoes;
        }


        public void Salva()
        {
            try
            {
                view.showWaitCursor();
                // Nothing is saved here, because the text already lives in the DTO this class
                // shares with its caller.
                view.Fecha(true);
            }
            catch (Exception e)
            {
                view.showMessage(e);
            }
            finally
            {
                // The cursor is restored even if Fecha throws.
                view.showDefaultCursor();
            }
        }
    }
}
