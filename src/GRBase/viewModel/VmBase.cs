/*
 * Base for view models that data binding watches. It raises PropertyChanged from the caller's
 * member name, from an explicit string or from a property lambda. It reports validation messages
 * kept in a name-to-messages dictionary through INotifyDataErrorInfo. The notify and Notify
 * variants all forward to OnPropertyChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace GRBase.viewModel
{
    public class VmBase : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>
        /// Keyed by property name. HasErrors counts keys, so a key left with an empty list still
        /// reports errors. Changing this dictionary raises nothing by itself, so call
        /// OnErrorsChanged after each change so the view reads GetErrors again.
        /// </summary>
        protected Dictionary<string, List<string>> errors { get; } = new Dictionary<string, List<string>>();

        public bool HasErrors => errors.Count > 0;

        // A null or empty name asks for the errors of the whole model
        public IEnumerable GetErrors(string propertyName) => string.IsNullOrEmpty(propertyName) ? errors.Values.SelectMany(e => e)
            : errors.TryGetValue(propertyName, out var erros) ? erros : Enumerable.Empty<string>();

        protected void OnErrorsChanged(string propertyName) => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propriedade)
        {
            // The lambda must be a plain member access such as () => Nome; any other body fails
            // the cast.
            OnPropertyChanged(((MemberExpression)propriedade.Body).Member.Name);
        }

        protected void notify([CallerMemberName] string propertyName = null) => OnPropertyChanged(propertyName);

        protected void notify<T>(Expression<Func<T>> propriedade) => OnPropertyChanged(propriedade);

        protected void Notify(string propertyName) => OnPropertyChanged(propertyName);

        // An empty name tells the view that every property changed.
        public void NotifyAll() => OnPropertyChanged(string.Empty);
    }
}
