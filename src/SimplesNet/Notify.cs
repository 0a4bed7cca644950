using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace SimplesNet
{
    /// <summary>
    /// Base of the objects that tell a view when one of their properties changes.
    /// </summary>
    public class Notify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while PropertyChanged has a subscriber.
        /// </summary>
        public bool isPropertyChanged => PropertyChanged != null;

        /// <summary>
        /// Raises PropertyChanged for the property named by the expression: OnPropertyChanged(() => Property).
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }
}
