using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace CTIWPFControls.ViewModels
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for the property a lambda names.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
        }
    }
}
