/*
 * Keeps a master list beside the visible ObservableCollection items. Adds and removes go to both
 * lists. Replace, Search and Sort rebuild the visible items from the master list through
 * Propriedades.Exibe, applying the current search text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Infra.Type;

namespace Presentation.Infra.Collections
{
    /// <summary>
    /// Collection for WPF screens, with search and sorting.
    /// </summary>
    public class ExtendedObservableCollection<T> : ObservableCollection<T>
    {
        // All items, including those the search hides
        private readonly List<T> todos = new List<T>();
        /// <summary>
        /// The last search text; Sort reapplies it and ClearAll resets it.
        /// </summary>
        private string busca;

        /// <summary>
        /// Is -1 when nothing is visible.
        /// </summary>
        public int LastIndex => Count - 1;

        public void AddItem(T item)
        {
            todos.Add(item);
            Add(item);
        }

        public void InsertNewItem(int indice, T item)
        {
            // Maps the visible index onto the master list. The item goes before the item now shown
            // at that position, or at the end when the index is past the last visible item. While
            // a search hides items, the two lists' indexes differ.
            todos.Insert(indice < Count ? todos.IndexOf(this[indice]) : todos.Count, item);
            Insert(indice, item);
        }

        public void RemoveItem(T item)
        {
            todos.Remove(item);
            Remove(item);
        }

        public void Replace(List<T> itens)
        {
            todos.Clear();
            todos.AddRange(itens);
            Search(null);
        }

        public void ClearAll()
        {
            todos.Clear();
            busca = null;
            Clear();
        }

        public void Search(string texto)
        {
            busca = texto;
            Propriedades.Exibe(this, todos, busca, 0);
        }

        public void Sort(string nomeDaPropriedade)
        {
            Propriedades.Ordena(todos, nomeDaPropriedade, ListSortDirection.Ascending, 0);
            Search(busca);
        }
    }
}
