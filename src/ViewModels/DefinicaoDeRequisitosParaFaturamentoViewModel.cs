/*
 * Exposes a client name and four billing-requirement flags that read and write straight through to
 * the RequisitosParaFaturamentoDTO supplied by the caller. Salva later sends that same DTO to the
 * server with the current session id. Save failures are shown to the user and reported as a false
 * result instead of being thrown.
 */
using System;
using DataTransfer.DTO;
using Facilities.classes;
using GRBase.Interfaces;
using GRBase.Utils;
using GRBase.viewModel;
using WebserviceClients.Services;

namespace QuateVel.ViewModels
{
    public class DefinicaoDeRequisitosParaFaturamentoViewModel
    {
        private readonly IViewServices viewServices;
        /// <summary>
        /// The flag setters write into this DTO directly, so any code holding the same instance
        /// sees the edits even if Salva is never called.
        /// </summary>
        private readonly RequisitosParaFaturamentoDTO requisitos;
        
        public string NomeDoCliente => requisitos.NomeDoCliente;            
        public bool NotaFiscalEmPdf { get => requisitos.NotaFiscalEmPdf; set => requisitos.NotaFiscalEmPdf = value; }
        public bool NotaFiscalEmXml { get => requisitos.NotaFiscalEmXml; set => requisitos.NotaFiscalEmXml = value; }
        public bool RequisicaoDeServicoExterno { get => requisitos.RequisicaoDeServicoExterno; set => requisitos.RequisicaoDeServicoExterno = value; }
        public bool AutorizacaoDeServico { get => requisitos.AutorizacaoDeServico; set => requisitos.AutorizacaoDeServico = value; }

        /// <summary>
        /// With this constructor both fields stay null, so reading a property or calling Salva on
        /// such an instance fails with a null reference.
        /// </summary>
        public DefinicaoDeRequisitosParaFaturamentoViewModel()
        {
        }
                    
        public DefinicaoDeRequisitosParaFaturamentoViewModel(IViewServices viewServices, RequisitosParaFaturamentoDTO requisitos)
        {
            this.viewServices = viewServices;
            this.requisitos = requisitos;
        }

        /// <summary>
        /// Returns true once the server call completes and false after showing the error if it
        /// throws. The finally block restores the cursor on both paths.
        /// </summary>
        public bool Salva()
        {
            try
            {
                viewServices.ShowWaitCursor();
                Servicos2.SalvaRequisitosParaFaturamento(Login.SessionId, requisitos);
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
    }
}
