/*
 * Service-note list screen seen by its view model. It covers messages and confirmations, a
 * cancellation justification and folder choice. It also covers showing, e-mailing and editing a
 * note with its company, refreshing the tree for one note, and picking billable items by company
 * and preferences. The remaining operations select an item or a company, edit parameters and list
 * lots.
 */
using System.Collections.Generic;
using DataTransfer.DTO;
using Domain.selectable;
using GRBase.generico;

namespace QuateVel.Interfaces
{
    public interface INotasFiscaisDeServicosView : IView
    {
        void showMessage(string mensagem);
        void showInfo(string mensagem);
        bool Confirma(string mensagem);
        string EditaJustificativaDeCancelamentoDeNFSe();
        void ApresentaNota(NotaFiscalDeServicosDTO nota);
        string SelectPath(string defaultPath);
        bool EnviaEmail(EnvioDeNotasFiscaisDeServicosPorEmailDTO envio);
        bool EditaNota(NotaFiscalDeServicosDTO nota, EmpresaDTO empresa, bool isModoConsulta);
        void AtualizaArvore(NotaFiscalDeServicosDTO nota);
        List<FaturavelDTO> SelecionaFaturaveis(int idEmpresa, PreferenciasDeServicosAFaturarDTO preferencias);
        SelectableItem SelecionaItem(string titulo, ExtendedSelectableList itens);
        bool EditaParametros(ParametrosParaNotasFiscaisDeServicosDTO parametros, EmpresaDTO empresa);
        void ListaLotes();
        EmpresaDTO SelecionaEmpresa();
    }
}
