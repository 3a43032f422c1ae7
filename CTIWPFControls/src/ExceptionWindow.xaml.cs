using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using NorreVio.Controller;

namespace CTIWPFControls
{
    /// <summary>
    /// dialog to show exceptions for user or administrator
    /// </summary>
    public partial class ExceptionWindow : Window
    {
        /// <summary>
        /// define dependency properties for adjust visibility of inner exception
        /// </summary>
        public static readonly DependencyProperty InnerExceptionVisibilityProperty = DependencyProperty.Register("InnerExceptionVisibility", typeof(Visibility), typeof(ExceptionWindow),
          new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Setting the exception recalculates the inner-exception row visibility through the change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty UnhandledExceptionProperty = DependencyProperty.Register("UnhandledException", 
            typeof(Exception), typeof(ExceptionWindow), new UIPropertyMetadata((d, e) => ((ExceptionWindow)d).OnUnhandledExceptionPropertyChanged(e)));

        /// <summary>
        /// visibility of inner exception
        /// </summary>
        public Visibility InnerExceptionVisibility
        {
            get { return (Visibility)GetValue(InnerExceptionVisibilityProperty); }
            set { SetValue(InnerExceptionVisibilityProperty, value); }
        }

        /// <summary>
        /// exception to show
        /// </summary>
        public Exception UnhandledException
        {
            get { return ((Exception)(GetValue(UnhandledExceptionProperty))); }
            set { SetValue(UnhandledExceptionProperty, value); }
        }

        //constructor
        public ExceptionWindow()
        {
            try
            {
                InitializeComponent();
                // The window is its own data context, so the XAML binds to these properties
                // directly.
                DataContext = this;
                // Appends the client version to the title, for example "Fehler Version:" plus the
                // version.
                this.Title = this.Title + " Version:" + UIController.Instance.CTIVersionMajorMinor;
            }
            catch (Exception ex)
            {
                // Wraps construction failures so the cause stays in InnerException.
                throw new Exception("Wichtiger Fehler in ExceptionWindow", ex);
            }
        }

        /// <summary>
        /// on changed hook to adjust inner exception visibility
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnUnhandledExceptionPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            Exception exception = e.NewValue as Exception;
            // Visibility only switches to Visible; a later exception without an inner exception
            // leaves it visible.
            if (exception != null && exception.InnerException != null)
            {
                InnerExceptionVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// activate url command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnActivateUrlCommand(object sender, RoutedEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            // Opens the link in the default handler; the click does nothing if the sender is not a
            // Hyperlink.
            if (link != null)
                Process.Start(new ProcessStartInfo(link.NavigateUri.ToString()));
        }
    }
}
