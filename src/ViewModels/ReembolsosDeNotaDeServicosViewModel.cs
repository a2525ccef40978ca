/*
 * Edits a caller-owned list of reimbursement DTOs through an observable collection of row view
 * models, with a SumarioVM totals row appended as the final row. Rows and DTOs are kept in step:
 * adding creates a DTO in both places and places the row ahead of the totals row, and deleting
 * removes it from both. Finaliza checks that every reimbursement has a description. It reports
 * problems through the VmBase error state for Descricao instead of a dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;
using GRBase.Interfaces;
using GRBase.Utils;
using GRBase.viewModel;
using Presentation.Infra.Collections;

namespace QuateVel.ViewModels
{
    public class ReembolsosDeNotaDeServicosViewModel : VmBase
    {
        private readonly IViewServices viewServices;
        /// <summary>
        /// This is the caller's own list instance, so adding and deleting here change it directly.
        /// </summary>
        private readonly List<NotaFiscalDeServicosDTO.Reembolso> reembolsos;
        private bool isModoConsulta;

        public bool IsModoConsulta
        {
            get => isModoConsulta;
            set
            {
                if (isModoConsulta == value)
                    return;
                isModoConsulta = value;
                OnPropertyChanged(nameof(IsModoConsulta));
            }
        }

        /// <summary>
        /// Returns null if the last row is not a SumarioVM. ExcluiReembolso calls NotifyAll on the
        /// result, so the summary row must stay last.
        /// </summary>
        public SumarioVM Sumario => Reembolsos.Last() as SumarioVM;
        public ExtendedObservableCollection<ReembolsoVM> Reembolsos { get; } = new ExtendedObservableCollection<ReembolsoVM>();

        public ReembolsosDeNotaDeServicosViewModel(IViewServices viewServices, List<NotaFiscalDeServicosDTO.Reembolso> reembolsos, bool isModoConsulta)
        {
            this.viewServices = viewServices;
            this.reembolsos = reembolsos;
            IsModoConsulta = isModoConsulta;

            carregaReembolsos();
        }

        public void AdicionaReembolso()
        {
            try
            {
                var reembolso = new NotaFiscalDeServicosDTO.Reembolso();
                reembolsos.Add(reembolso);
                // The row is inserted at LastIndex, the same bound SumarioVM passes to Take to
                // exclude itself, so the new row goes just ahead of the totals row.
                Reembolsos.InsertNewItem(Reembolsos.LastIndex, new ReembolsoVM(reembolso, this));
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
            }
        }

        /// <summary>
        /// Removes the DTO from the caller's list and the row from the collection. The summary then
        /// re-raises its notifications so the totals drop the removed amounts.
        /// </summary>
        public void ExcluiReembolso(ReembolsoVM reembolsoVM)
        {
            reembolsos.Remove(reembolsoVM.Reembolso);
            Reembolsos.RemoveItem(reembolsoVM);
            Sumario.NotifyAll();
        }

        /// <summary>
        /// Returns true only when validation leaves no errors. A missing description does not
        /// throw; it is published as an error on Descricao and yields false.
        /// </summary>
        public bool Finaliza()
        {
            try
            {
                validaFormulario();
                if (HasErrors)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                viewServices.ShowError(ex);
                return false;
            }
            finally
            {
                viewServices.ShowDefaultCursor();
            }
        }

        /// <summary>
        /// Rebuilds the rows in the DTO list's order and appends exactly one SumarioVM at the end.
        /// Sumario and the totals depend on that final position.
        /// </summary>
        private void carregaReembolsos()
        {
            Reembolsos.ClearAll();
            foreach (var reembolso in reembolsos)
                Reembolsos.AddItem(new ReembolsoVM(reembolso, this));
            Reembolsos.AddItem(new SumarioVM(this));
        }

        /// <summary>
        /// Clears all earlier errors before validating again. It then raises ErrorsChanged for
        /// Descricao, so bound controls pick up both new and cleared errors.
        /// </summary>
        private void validaFormulario()
        {
            errors.Clear();
            validaDescricao();
            OnErrorsChanged(nameof(ReembolsoVM.Descricao));
        }

        private void validaDescricao()
        {
            // Checks the DTO list rather than the rows. A null, empty or whitespace-only
            // description all count as missing.
            if (reembolsos.Any(r => string.IsNullOrWhiteSpace(r.Descricao)))
                errors[nameof(ReembolsoVM.Descricao)] = new List<string> { "Informe a descrição de todos os reembolsos!" };
        }

        /// <summary>
        /// Row for one reimbursement DTO. Its members are virtual so SumarioVM can replace them
        /// with totals and a hidden delete button.
        /// </summary>
        public class ReembolsoVM : VmBase
        {
            private readonly ReembolsosDeNotaDeServicosViewModel viewModel;

            public NotaFiscalDeServicosDTO.Reembolso Reembolso { get; }

            public virtual string Descricao => Reembolso.Descricao;
            public virtual decimal ValorDoReembolso => Reembolso.ValorDoReembolso;
            public virtual decimal ValorDoDesconto => Reembolso.ValorDoDesconto;
            public virtual decimal ValorLiquido => Reembolso.ValorLiquido;
            public virtual string VisibilidadeDoBotaoExcluirReembolso => "Visible";

            public ReembolsoVM()
            {
            }

            public ReembolsoVM(NotaFiscalDeServicosDTO.Reembolso reembolso, ReembolsosDeNotaDeServicosViewModel viewModel)
            {
                Reembolso = reembolso;
                this.viewModel = viewModel;
            }
        }

        public class SumarioVM : ReembolsoVM
        {
            private readonly ReembolsosDeNotaDeServicosViewModel viewModel;
            /// <summary>
            /// Takes every row except the final summary, and is recomputed on each read.
            /// </summary>
            private List<ReembolsoVM> reembolsos => viewModel.Reembolsos.Take(viewModel.Reembolsos.LastIndex).ToList();

            public override string Descricao => "TOTAL";
            /// <summary>
            /// Each total is summed again on every read. For example, rows of 100 and 50 show 150,
            /// and deleting the 50 row brings it back to 100 once NotifyAll fires.
            /// </summary>
            public override decimal ValorDoReembolso => reembolsos.Sum(o => o.ValorDoReembolso);
            public override decimal ValorDoDesconto => reembolsos.Sum(o => o.ValorDoDesconto);
            public override decimal ValorLiquido => reembolsos.Sum(o => o.ValorLiquido);
            public override string VisibilidadeDoBotaoExcluirReembolso => "Hidden";

            public SumarioVM(ReembolsosDeNotaDeServicosViewModel viewModel)
            {
                this.viewModel = viewModel;
            }
        }
    }
}
