using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using CTIWPFControls.Classes;
using NorreVio;
using NorreVio.Controller;
using NorreVio.ViewModel;
using ALVORIA.CrmDataProvider.PerfectCoding;
// ReSharper disable RedundantNameQualifier

namespace CTIWPFControls
{
    /// <summary>
    /// Shows errors to the User with more information and settings links
    /// </summary>
    public partial class ExpectedExceptionWindow
    {
        // disable unused variable warning
#pragma warning disable 414
        #region Internal Members

        /// <summary>
        /// Error Code
        /// </summary>
        private int _ErrorCode;

        /// <summary>
        /// Message to be shown to the user.
        /// </summary>
        private string _UserMessage;

        /// <summary>
        /// Technical details for exception.
        /// </summary>
        private string _Details;

        /// <summary>
        /// Text to be shown in the link/Hyperlink
        /// </summary>
        private string _LinkText;

        /// <summary>
        /// Link or Hyperlink for additional user hint.
        /// </summary>
        private string _LinkUri;

        /// <summary>
        /// Button title for first Button
        /// </summary>
        private string _BtnCloseLabel;

        /// <summary>
        /// Button title for second Button
        /// </summary>
        private string _BtnExitLabel;

        /// <summary>
        /// Button title for third Button
        /// </summary>
        private string _BtnUSDLabel;

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Create an instance of the exception window
        /// ErrorCode 404 for unhandled NetworkException,
        /// ErrorCode 9874642 for Config.
        /// </summary>
        /// <param name="errorCode">
        /// ErrorCode 404 for unhandled NetworkException,
        /// ErrorCode 9874642 for Config.
        /// </param>
        /// <param name="userMessage">Message to show to the User.</param>
        /// <param name="details">Technical details for the problem.</param>
        /// <param name="linkText">Link Text to show to the User.</param>
        /// <param name="linkUri">Link-Adress to show with.</param>
        /// <param name="btnCloseParam">Button 1</param>
        /// <param name="btnExitParam">Button 2</param>
        /// <param name="btnUSDParam">Button 3</param>
        public ExpectedExceptionWindow(
            int errorCode,
            string userMessage,
            string details,
            string linkText = null,
            string linkUri = null,
            string btnCloseParam = "Cancel",
            string btnExitParam = "Shut down",
            string btnUSDParam = null)
                    {
            // InitializeComponent runs before the properties are set and DataContext is assigned
            // last. The bindings therefore read every value once, when DataContext is set, and
            // never see a half-filled window.
            this.InitializeComponent();

            // The properties raise no change notification. Any value changed after DataContext is
            // set will not reach the bindings.
            this.ErrorCode = errorCode;
            this.UserMessage = userMessage;
            this.Details = details;
            this.LinkText = linkText;
            this.LinkUri = linkUri;
            this.BtnCloseLabel = btnCloseParam;
            this.BtnExitLabel = btnExitParam;
            // The field is set directly, skipping the property setter. Passing null or whitespace
            // here keeps the credentials button hidden, because Btn3Exists tests this field.
            this._BtnUSDLabel = btnUSDParam;

            // automatically ref menu-places to viewmodel (see xaml)
            this.DataContext = this;
                            }

        #endregion

        #region Public Properties

        /// <summary>
                /// ErrorCode for source of error and control
        /// </summary>
        public int ErrorCode { get => _ErrorCode; set => _ErrorCode = value; }

        /// <summary>
        /// User message
        /// </summary>
        public string UserMessage { get => _UserMessage;set => _UserMessage = value; }

        /// <summary>
        /// Technical details
        /// </summary>
        public string Details { get => _Details; set => _Details = value; }

        /// <summary>
        /// Link-Text for Website
        /// </summary>
        public string LinkText { get => _LinkText; set => _LinkText = value; }

        /// <summary>
        /// Link-url to Website
        /// </summary>
        public string LinkUri { get => _LinkUri; set => _LinkUri = value; }

        /// <summary>
        /// Button 1 content
        /// </summary>
        public string BtnCloseLabel {get => _BtnCloseLabel;set => _BtnCloseLabel = value; }

        /// <summary>
        /// Flag for wether Button 1 should be visbile
        /// </summary>
        public bool Btn1Exists
        {
            get
            {
                // IsNullOrWhiteSpace already covers null and empty. A label of "   " counts as no
                // label, so the button is collapsed through the converter.
                if (string.IsNullOrEmpty(_BtnCloseLabel) || string.IsNullOrWhiteSpace(_BtnCloseLabel))
                                        {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Flag for wether Button 2 should be visbile
        /// </summary>
        public bool Btn2Exists
        {
            get
            {
                // Passing null or whitespace for btnExitParam hides the second button. The default
                // "Shut down" shows it.
                if (string.IsNullOrEmpty(_BtnExitLabel) || string.IsNullOrWhiteSpace(_BtnExitLabel))
                    {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Flag for wether Button 3 should be visbile
        /// </summary>
        public bool Btn3Exists
        {
            get
            {
                // The third button only shows when the caller passes a label. The default of null
                // leaves it hidden.
                if (string.IsNullOrEmpty(_BtnUSDLabel) || string.IsNullOrWhiteSpace(_BtnUSDLabel))
                    {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Button 2 content
        /// </summary>
        public string BtnExitLabel { get => _BtnExitLabel; set => _BtnExitLabel = value; }

        /// <summary>
        /// Button 3 content
        /// </summary>
        public string BtnUSDLabel { get => _BtnUSDLabel; set => _BtnUSDLabel = value; }
        #endregion
        #region Internal Methods

        /// <summary>
        /// Dispatch Btn1/Btn2/Btn3 Button clicks depending on error code.
        /// </summary>
        /// <param name="sender">Button reference</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnButtonCloseClick(object sender, RoutedEventArgs e)
                {
            // Codes 404 and 9874642 open settings and then close. Codes 1307986 and 9841125
            // restart instead, and every other code simply closes.
            if (ErrorCode == 404 || ErrorCode == 9874642)
            {
                if (ViewModelLocator.MainStatic.ShowSettingsCommand.CanExecute(null))
                {
                                        ViewModelLocator.MainStatic.ShowSettingsCommand.Execute(null);
                                    }

                this.Close();
            }
            else
            {
                if (ErrorCode == 1307986 || ErrorCode == 9841125)
                {
                    // restart connection
                    var connectionCommand = ViewModelLocator.MainStatic.ApplicationRestartCommand;
                    // This branch returns without closing, so the window stays open while the
                    // restart command runs. Unlike ShowSettingsCommand, no CanExecute check guards
                    // it.
                    connectionCommand.Execute(null);
                    return;
                }
                else
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Open URI in browser
        /// </summary>
        /// <param name="sender">The object sending the request.</param>
        /// <param name="e">The event data for the event.</param>
        private void RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // An empty or null LinkUri gives a hyperlink with no target, and this check makes
            // clicking it a no-op.
            if (e.Uri != null && !string.IsNullOrEmpty(e.Uri.OriginalString))
                        {
                // AbsoluteUri throws for a relative Uri, so LinkUri has to be absolute.
                Process.Start(e.Uri.AbsoluteUri);
            }
        }

        /// <summary>
        /// Inform the user, switch off user notifications and close the window.
        /// </summary>
        /// <param name="sender">Button reference</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnButtonUSDClick(object sender, RoutedEventArgs e)
                    {
            // tell the User the restart
            var info = "TelIntegrate Fiori will shut down automativally after 3 seconds. " +
                "You can stop error notifications in the toolbar menu. Please contact your Administrator.";

            MessageBox.Show(info);
            // Notifications are switched off only after the message box is dismissed, because
            // MessageBox.Show blocks until then.
            UIController.Instance.ShowUserNotifications = false;

            this.Close();
        }

        /// <summary>
        /// Shut Down Button clicked
        /// </summary>
        /// <param name="sender">Button reference</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnButtonExitClick(object sender, RoutedEventArgs e)
                                {
            try
            {
                // tell the User the restart

                var info = "TelIntegrate Fiori will shut down automativally after 3 seconds. Please contact your Administrator.";

                // ReSharper disable once LocalizableElement
                MessageBox.Show(info);
                // This is the WinForms Application.Exit, not the WPF one. Any exception it raises
                // is swallowed by the catches below, so the window may stay open.
                System.Windows.Forms.Application.Exit();

                this.Close();
            }
                        catch (System.Security.SecurityException)
            {
                // ignore
            }
            catch (Exception)
                            {
                // ignore
            }
        }

        /// <summary>
        /// Button 3: open the stored credentials manager
        /// </summary>
        /// <param name="sender">Button reference</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnButtonUSDClick2(object sender, RoutedEventArgs e)
                                    {
            try
            {
                // UseShellExecute is false, so rundll32.exe is started directly. A failed start is
                // ignored and the window still closes.
                Process.Start(new ProcessStartInfo("rundll32.exe", @"keymgr.dll,KRShowKeyMgr") { UseShellExecute = false });
            }
                        catch (Exception)
            {
                // ignore error
            }

            // close EE Window
            this.Close();
        }

        /// <summary>
        /// Dispatch Exit/Restart/Connect Button clicks depending on error code.
        /// </summary>
        /// <param name="sender">Button reference</param>
        /// <param name="e">RoutedEventArgs</param>
        private void OnButtonDialogClick(object sender, RoutedEventArgs e)
            {
            // This handler is unlike OnButtonCloseClick: 404 opens settings, but 9874642 runs the
            // exit command here instead.
            if (ErrorCode == 404)
            {

                var settingCommand = ViewModelLocator.MainStatic.ShowSettingsCommand;
                if (settingCommand.CanExecute(null))
                {
                    settingCommand.Execute(null);
                }

                this.Close();
            }
            else
            {
                if (ErrorCode == 1307986 || ErrorCode == 9841125)
                {
                    // restart connection
                    var connectionCommand = ViewModelLocator.MainStatic.ApplicationRestartCommand;
                    connectionCommand.Execute(null);
                    // Returning without Close leaves the window open while the restart happens.
                    return;
                }

                if (ErrorCode == 9874642)
                {
                    // exit application
                    var connectionCommand = ViewModelLocator.MainStatic.ApplicationExitCommand;
                    // This is the exit path for 9874642. The window is not closed here, because
                    // the exit command is expected to end the application.
                    connectionCommand.Execute(null);
                    return;
                }

                this.Close();
            }
        }

        #endregion
    }
}
