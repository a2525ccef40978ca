/*
 * Single service-note editor: sets data sources and bindings, applies read-only mode, and opens
 * sub-dialogs. These edit Reembolsos, pick one item from a list, and edit IBS/CBS values with
 * calculation parameters. The two edit dialogs take isModoConsulta for view-only use.
 */
using System.Collections.Generic;
using DataTransfer.DTO;
using Domain.selectable;
using GRBase.generico;
using GRIbsCbs.CalculadoraIbsCbs;

namespace QuateVel.Interfaces
{
    public interface INotaFiscalDeServicosView : IView
    {
        void AtribuiDataSources();
        void AtribuiDataBindings();
        void AplicaModoConsulta();
        bool EditaReembolsos(List<NotaFiscalDeServicosDTO.Reembolso> reembolsos, bool isModoConsulta);
        SelectableItem SelecionaItem(string titulo, ExtendedSelectableList itens);
        bool EditaIbsCbs(IbsCbsIsDTO.IbsCbsDTO ibsCbs, ParametrosCalculoDTO parametrosCalculo, bool isModoConsulta);
    }
}
