using System;
using System.Windows;
using System.Windows.Input;

namespace CTIWPFControls.Helper
{
    /// <summary>
    ///  A freezable &amp; generic command wrapper/forwarder
    /// </summary>
    public class CommandReference : Freezable, ICommand
    {
        #region Private global members.

        /// <summary>
        /// Used to pass ICommand, need to be DependencyProperty
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command",
                typeof(ICommand), typeof(CommandReference),
                new PropertyMetadata(OnCommandChanged));

        #endregion
        #region Construction and Destruction

        /// <summary>
        /// Create an instance of the CommandReference
        /// </summary>
        public CommandReference()
        {
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// This command property can access the <see cref="ICommand"/> interface
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        #endregion
        #region Public Methods

        /// <summary> 
        /// Defines the method that determines whether the command can execute in its current state. 
        /// </summary> 
        /// <param name="parameter">Used to determine wether Command interface is in defined state.</param>
        /// <returns>True if the wrapped command can execute.</returns>
        public bool CanExecute(object parameter)
        {
            // If there is a command, forward the call, otherwise false
            return Command != null && Command.CanExecute(parameter);
        }

        /// <summary>
        /// The execution routine for this Command.
        /// </summary>
        /// <param name="parameter">A parameter defined by the actual command.</param>
        public void Execute(object parameter)
        {
            // This throws NullReferenceException when Command is unset. Callers should check
            // CanExecute first, since it returns false in that case.
            Command.Execute(parameter);
        }
        #endregion
        #region Events

        /// <summary> 
        /// Definition as per the ICommand interface. 
        /// Local command can subscribe to any commands CanExecuteChanged event
        /// or just use your own.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        #endregion
        #region Internal Methods

        /// <summary>
        /// When a new command is passed, make sure the command reference is registered.
        /// This allows the original sender to receive RequerySuggested events.
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
                {
            // Moving handlers from the old command to the new one keeps a single subscription
            // while the bound command is replaced.
            var commandReference = d as CommandReference;
            var oldICommand = e.OldValue as ICommand;
            var newICommand = e.NewValue as ICommand;

            if (oldICommand != null)
                        {
                // This uses a handler method that raises CanExecuteChanged at notification time,
                // so handlers added to CanExecuteChanged later are also reached.
                oldICommand.CanExecuteChanged -= commandReference.OnWrappedCanExecuteChanged;
                            }

            if (newICommand != null)
                        {
                newICommand.CanExecuteChanged += commandReference.OnWrappedCanExecuteChanged;
        }
    }

        /// <summary>
        /// Raises CanExecuteChanged when the wrapped command reports a change.
        /// </summary>
        private void OnWrappedCanExecuteChanged(object sender, EventArgs e)
        {
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion
        #region Internal - Due to implement Freezable

        /// <summary> 
        /// Implementation of DataContext on Freezable object requires it. (Remember its not an actual control :) ) 
        /// </summary> 
        /// <returns>Command as a generic Freezable object.</returns> 
        protected override Freezable CreateInstanceCore()
                {
            // Freezable needs CreateInstanceCore for clone and freeze. A new, empty instance is
            // enough because the Command value is copied by the property system.
            return new CommandReference();
        }
        #endregion
    }
}
