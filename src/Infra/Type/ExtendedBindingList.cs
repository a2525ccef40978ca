using System.Collections.Generic;
using System.ComponentModel;

namespace Infra.Type
{
    /// <summary>
    /// Grid list with search and sorting. The last row is the totals row and always stays at the end.
    /// The columns are the properties of T, whatever row comes first.
    /// </summary>
    public class ExtendedBindingList<T> : BindingList<T>, ITypedList
    {
        // All items, including those the search hides
        private readonly List<T> todos = new List<T>();
        private string busca;

        public int LastIndex => Count - 1;

        public void AddItem(T item)
        {
            todos.Add(item);
            Add(item);
        }

        public void InsertNewItem(int indice, T item)
        {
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
            var eventos = RaiseListChangedEvents;
            RaiseListChangedEvents = false;
            Propriedades.Exibe(this, todos, busca, 1);
            RaiseListChangedEvents = eventos;
            if (eventos)
                ResetBindings();
        }

        public void Sort(string nomeDaPropriedade, ListSortDirection direcao = ListSortDirection.Ascending)
        {
            Propriedades.Ordena(todos, nomeDaPropriedade, direcao, 1);
            Search(busca);
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) => TypeDescriptor.GetProperties(typeof(T));

        public string GetListName(PropertyDescriptor[] listAccessors) => typeof(T).Name;
    }
}
