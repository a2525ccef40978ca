/*
 * Dialogs the contract list offers its view model: editing a contract (optionally read-only),
 * confirmations, change history, ticking auto-filter values, and browsing a document's attached
 * files.
 */
using DataTransfer.DTO;
using Domain.selectable;
using GRBase.generico;

namespace QuateVel.Interfaces
{
    public interface IContratosDeServicosView : IView
    {
        bool EditaContrato(ContratoDeServicosDTO contrato, bool readOnly = false);
        bool Confirma(string mensagem);
        void ApresentaHistoricoDeTransacoes(string nomeDoObjeto, int idDoObjeto, string informacaoAdicional);
        bool SelecionaOpcoesDeAutoFiltro(SelectableList opcoes);
        void ConsultaDocumentosVinculados(string descricao, string tipoDeDocumento, int idDoDocumento);
    }
}
