using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Infra.Type
{
    /// <summary>
    /// Reads properties by name, to search, sort and filter view model lists.
    /// </summary>
    internal static class Propriedades
    {
        internal static object Valor(object item, string nomeDaPropriedade) => item.GetType().GetProperty(nomeDaPropriedade).GetValue(item);

        // Empty text accepts every item; otherwise some simple property must contain the text
        internal static bool Contem(object item, string texto) => string.IsNullOrEmpty(texto) || item.GetType().GetProperties()
            .Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string))
            .Any(p => (p.GetValue(item)?.ToString() ?? string.Empty).IndexOf(texto, System.StringComparison.OrdinalIgnoreCase) >= 0);

        // The last "fixos" items (the totals row) stay at the end
        internal static void Ordena<T>(List<T> todos, string nomeDaPropriedade, ListSortDirection direcao, int fixos)
        {
            var itens = todos.Take(todos.Count - fixos);
            var ordenados = (direcao == ListSortDirection.Ascending
                ? itens.OrderBy(i => Valor(i, nomeDaPropriedade), Comparer<object>.Default)
                : itens.OrderByDescending(i => Valor(i, nomeDaPropriedade), Comparer<object>.Default)).ToList();
            todos.RemoveRange(0, ordenados.Count);
            todos.InsertRange(0, ordenados);
        }

        internal static void Exibe<T>(IList<T> lista, List<T> todos, string busca, int fixos)
        {
            lista.Clear();
            for (var i = 0; i < todos.Count; i++)
                if (i >= todos.Count - fixos || Contem(todos[i], busca))
                    lista.Add(todos[i]);
        }
    }
}
