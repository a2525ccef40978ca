/*
 * Turns document models into selectable items, one per model, keeping their order.
 */
using System.Collections.Generic;
using System.Linq;
using DataTransfer.DTO;

namespace Domain.selectable
{
    public class ExtendedSelectableListFactory
    {
        public ExtendedSelectableList Create(List<ModeloDeDocumentoDTO> modelos, int? idSelecionado = null)
        {
            var lista = new ExtendedSelectableList();
            // Only the model whose id equals idSelecionado starts selected. With a null id none is
            // selected.
            lista.AddRange(modelos.Select(m => new SelectableItem { Id = m.Id, Descricao = m.Descricao, Selecionado = m.Id == idSelecionado }));
            return lista;
        }
    }
}
