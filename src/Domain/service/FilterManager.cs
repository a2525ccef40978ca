/*
 * Filters table rows column by column. GetOptions builds and shares a column's options, the caller
 * toggles Selecionado on them, and ApplyFilters then recomputes FilteredData from the stored rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.selectable;
using Infra.Type;

namespace Domain.service
{
    /// <summary>
    /// Automatic per-column filter: each filtered column keeps its options, one per value.
    /// </summary>
    public class FilterManager<T>
    {
        private List<T> dadosOriginais = new List<T>();
        private readonly Dictionary<string, SelectableList> opcoes = new Dictionary<string, SelectableList>();

        public IEnumerable<T> FilteredData { get; private set; } = new List<T>();

        /// <summary>
        /// Clearing the options drops every column filter, so new rows start unfiltered. The input
        /// is enumerated twice, for Count and then Take, and an empty input yields no rows.
        /// </summary>
        public void ReplaceOriginalData(IEnumerable<T> dados)
        {
            // The last row is the totals row and is left out of the filter
            dadosOriginais = dados.Take(dados.Count() - 1).ToList();
            opcoes.Clear();
            FilteredData = dadosOriginais;
        }

        public SelectableList GetOptions(string nomeDaPropriedade)
        {
            if (!opcoes.TryGetValue(nomeDaPropriedade, out var lista))
            {
                lista = new SelectableList();
                // The options are the sorted distinct texts, all selected, each with its position
                // as Id. A null value becomes empty text through Convert.ToString and shows as an
                // empty option.
                lista.AddRange(dadosOriginais.Select(d => texto(d, nomeDaPropriedade)).Distinct().OrderBy(t => t)
                    .Select((t, i) => new SelectableItem { Id = i, Descricao = t, Selecionado = true }));
                opcoes[nomeDaPropriedade] = lista;
            }
            return lista;
        }

        public void ApplyFilters()
        {
            // A column counts in the filter as soon as its options exist, even if all stay
            // selected. With no options built, every row passes.
            FilteredData = dadosOriginais
                .Where(d => opcoes.All(o => o.Value.Any(i => i.Selecionado && i.Descricao == texto(d, o.Key))))
                .ToList();
        }

        public bool IsFiltered(string nomeDaPropriedade) => opcoes.TryGetValue(nomeDaPropriedade, out var lista) && lista.Any(i => !i.Selecionado);

        private static string texto(T item, string nomeDaPropriedade) => Convert.ToString(Propriedades.Valor(item, nomeDaPropriedade));
    }
}
