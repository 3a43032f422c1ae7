using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace CTIWPFControls.Helper
{
    /// <summary>
    /// Generic command helper class
    /// </summary>
    /// <typeparam name="T">Anytype (Generic helper-class for easy use).</typeparam>
    public class DelegateCommand<T> : ICommand
    {
        #region Private Members
        private readonly Action<T> _executeMethod;
        private readonly Func<T, bool> _canExecuteMethod;
        private bool _isAutomaticRequeryDisabled;
        private List<WeakReference> _canExecuteChangedHandlers;
        #endregion
        #region Construction and Destruction

        /// <summary>
        /// Delegate command creator, that is a generic interface 
        /// enabling the ICommand interface.
        /// </summary>
        /// <param name="executeMethod">The routine executed on this delegate</param>
        /// <exception cref="ArgumentNullException">Exception when execute keyword is not filled.</exception>
        public DelegateCommand(Action<T> executeMethod) : this(executeMethod, null, false)
                                        {
        }

        /// <summary>
        /// Delegate command creator, that is a generic interface 
        /// enabling the ICommand interface.
        /// </summary>
        /// <param name="executeMethod">The routine executed on this delegate</param>
        /// <param name="canExecuteMethod">The routine to check if command executable.</param>
        /// <exception cref="ArgumentNullException">Exception when execute keyword is not filled.</exception>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : this(executeMethod, canExecuteMethod, false)
                    {
        }

        /// <summary>
        /// Delegate command creator, that is a generic interface 
        /// enabling the ICommand interface.
        /// </summary>
        /// <param name="executeMethod">The routine executed on this delegate</param>
        /// <param name="canExecuteMethod">The routine to check if command executable.</param>
        /// <param name="isAutomaticRequeryDisabled">Disable the automatic requery.</param>
        /// <exception cref="ArgumentNullException">Exception when execute keyword is not filled.</exception>
        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod, bool isAutomaticRequeryDisabled)
        {
            // Only executeMethod is required. A null canExecuteMethod means the command can always
            // run.
            if (executeMethod == null)
                {
                throw new ArgumentNullException(nameof(executeMethod));
                }

            _executeMethod = executeMethod;
                        _canExecuteMethod = canExecuteMethod;
            _isAutomaticRequeryDisabled = isAutomaticRequeryDisabled;
        }
                #endregion
        #region Public Methods

        /// <summary>
        /// Special boolean checking function for buttton enabling.
        /// </summary>
        /// <param name="parameter">The parameter checked for.</param>
        /// <returns>True if executable</returns>
        public bool CanExecute(T parameter)
        {
            // With no predicate this always returns true.
            return _canExecuteMethod == null || _canExecuteMethod(parameter);
        }

        /// <summary>
        /// Real command executer Method (function call).
        /// </summary>
        /// <param name="parameter">teh parameter passed to the executer</param>
        public void Execute(T parameter)
        {
            _executeMethod?.Invoke(parameter);
        }

        /// <summary>
        /// Raises the <see cref="CanExecuteChanged" /> event.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            OnCanExecuteChanged();
        }
        #endregion
        #region Events
        /// <summary>
        /// Raises the <see cref="CanExecuteChanged" /> event.
        /// </summary>
        protected virtual void OnCanExecuteChanged()
        {
            // Only handlers kept through the weak list are raised. RequerySuggested subscribers
            // are triggered by CommandManager on its own.
            WeakEventHelper.RaiseAll(_canExecuteChangedHandlers);
        }

        /// <summary>
        /// Gets or sets a value indicating whether automatic requery is disabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if automatic requery is disabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsAutomaticRequeryDisabled
        {
            get
            {
                return _isAutomaticRequeryDisabled;
            }
            set
            {
                // This only acts on an actual change, so the helper never attaches or detaches
                // twice.
                if (_isAutomaticRequeryDisabled != value)
                    {
                    if (value)
                    {
                        WeakEventHelper.DetachRequerySuggested(_canExecuteChangedHandlers);
                    }
                    else
                    {
                        WeakEventHelper.AttachRequerySuggested(_canExecuteChangedHandlers);
                    }

                    _isAutomaticRequeryDisabled = value;
                }
            }
        }
        /// <summary>
        /// Event handlink to this Delegate.
        /// Monitoring event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Every handler goes into the weak list whatever the flag says. Only the
                // RequerySuggested hookup depends on automatic requery being enabled.
                if (!_isAutomaticRequeryDisabled)
                {
                    CommandManager.RequerySuggested += value;
                }
                // The list is created on demand with an initial capacity of 2.
                WeakEventHelper.AddWeakHandlerWithCapacity(ref _canExecuteChangedHandlers, value, 2);
            }
            remove
            {
                // Removal has to mirror add under the same flag. Toggling the flag between add and
                // remove leaves or misses a RequerySuggested subscription.
                if (!_isAutomaticRequeryDisabled)
                {
                    CommandManager.RequerySuggested -= value;
                }
                WeakEventHelper.RemoveWeakHandler(_canExecuteChangedHandlers, value);
            }
        }
        #endregion
        #region Internal - Dues to standar 'ICommand'

        // This all has to be done because of the abstract ICommand class being used ...

        /// <summary>
        ///     A relay command that is a wrapper for a tangential use of the 'ICommand' interface.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        /// <returns>True if executable</returns>
        bool ICommand.CanExecute(object parameter)
                {
            // WPF passes null when no CommandParameter is set. Casting null to a value type T
            // would throw, so the answer is true only when there is no predicate to call.
            if (parameter == null && typeof(T).IsValueType)
                    {
                return (_canExecuteMethod == null);
            }
            return CanExecute((T)parameter);
        }

        /// <summary>
        ///     A relay command that is a wrapper for a tangential use of the 'ICommand' interface.
        /// </summary>
        /// <param name="parameter">Command parameter.</param>
        void ICommand.Execute(object parameter)
        {
            // The cast can throw here too: a null parameter with a value type T, or a parameter of
            // the wrong type, raises InvalidCastException or NullReferenceException.
            Execute((T)parameter);
        }
        #endregion
    }
}
