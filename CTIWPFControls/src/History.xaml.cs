using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CTIWPFControls.Classes;
using CTIWPFControls.ViewModel;
using NorreVio;
using NorreVio.Controller;
using NorreVio.Helper;
using NorreVio.ViewModel;
using ALVORIA.CrmDataProvider.PerfectCoding;
using Debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger;
using ViewModelLocator = NorreVio.ViewModel.ViewModelLocator;
// ReSharper disable RedundantNameQualifier
// ReSharper disable EventExceptionNotDocumented

namespace CTIWPFControls
{
    /// <summary>
    /// Notigy History for missed Calls
    /// </summary>
    public partial class History
    {
        #region Controls Setup

        /// <summary>
        /// when requesting a call back from history
        /// </summary>
        public event EventHandler<CallBtnClickEventArgs> CallClick;

        /// <summary>
        /// Our private reference of the call click handler.
        /// </summary>
        public EventHandler<CallBtnClickEventArgs> _CallClickHandler;

        /// <summary>
        /// The View model. Its not a real viewmodel but a helper.
        /// </summary>
        public HistoryViewModel _vm;

        #endregion

        /// <summary>
        /// Create an new History from WPF window
        /// </summary>
        [MethodName("History")]
        public History()
        {
            IDebugger dbg = null;
            if (Debugger.DebuggingIsActive)
            {
                dbg = Debugger.UserDebugger.StartMemberDebugging("HistoryEntity Starting");
            }

            try

            {
                // Initialize underlying ViewModel.
                _vm = new HistoryViewModel();
                // DataContext is set before InitializeComponent, so the bindings in XAML resolve
                // against _vm from the start.
                DataContext = _vm;

                // Initialize the WPF Window.
                InitializeComponent();

                // Checking DebuggingIsActive again covers debugging being switched off between
                // start and now. The null check covers it being switched on after start.
                if (Debugger.DebuggingIsActive && dbg != null)
                {
                    // ReSharper disable once LocalizableElement
                    dbg.Information("CTIWPF.History Constructor: Succeeded");
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && dbg != null)
                {
                    dbg.Error(ex);
                    // Each nested inner exception is logged separately, from the outermost inward.
                    for (var inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        dbg.InnerError(inner);
                    }

                    dbg.LastException = ex;
                }

                // Ignore not, since the error message should be send to server anyways.
                var finalEx = new Exception("Fatal error in History.Construct: An unexpected error occurred!" + Environment.NewLine +
                                    Environment.NewLine + "This error message will be sent to server...", ex);
                // The constructor does not rethrow. A failure leaves a half-built window, which
                // the caller may still show.
                ViewModelLocator.MainStatic.ShowException(finalEx);

                if (Debugger.DebuggingIsActive && dbg != null)
                {
                    dbg.Information("CTIWPF History Constructor: Not finished");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && dbg != null)
                {
                    dbg.StopMemberDebugging();
                }
            }
        }

        #region Buttons

        /// <summary>
        /// Intentionally does nothing.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void OnEscapeButtonClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Button Click close Window.
        /// </summary>
        /// <param name="sender">reference to the actual button.</param>
        /// <param name="e">Eventparameter.</param>
        private void OnCloseBtn(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// open hyperlink
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void DoHyperlink_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            var uri = link?.NavigateUri;
            // Only absolute, non-file, non-UNC URIs are opened. The bound phone number or call id
            // usually gives a relative or no Uri, and then clicking does nothing.
            if (uri != null && uri.IsAbsoluteUri && !uri.IsFile && !uri.IsUnc)
                {
                Process.Start(uri.ToString());
            }
        }

        /// <summary>
        /// Handle user call click. Convert raw notification data to an appropriate
        /// UI representation, which triggers an handler via MVVM
        /// </summary>
        /// <param name="sender">Sending object</param>
        /// <param name="e">Eventargs</param>
        private void OnBtnCallClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens if no subscriber is attached or no row is selected.
            if (CallClick != null && historyGrid.SelectedItem != null)
            {
                // This direct cast throws InvalidCastException if the grid's items are not
                // HistoryItem.
                var item = (NorreVio.Models.HistoryItem)historyGrid.SelectedItem;
                CallClick(this, new CallBtnClickEventArgs
                {
                    CallPluginName = item.PluginCallID,
                    TargedIdenitfier = item.PhoneNumber
                });
            }
        }

        /// <summary>
        /// Open settings page in browser
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void OnBtnSettings_Click(object sender, RoutedEventArgs e)
        {
            // start internet explorer with control-link
            var isIfd = ServerSettingsController.Instance.ForceIFD;

            // The page path is appended straight onto the returned server name, so that value has
            // to end with a slash.
            var uri = ALVORIA.CrmDataProvider.Helper.InitParameterExtensions.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(
                    UIController.Instance.ManagedConnection.InitParameters,
                    isIfd) + @"main.aspx?etc=9742&pagemode=iframe&area=sub_ifpe";

            // open IE in foreground
        ControllerHelper.OpenUrlInInternetExplorer(uri, RegistryController.PositionDirection.XY, true);
        }
        #endregion

        #region Context Menu Events

        /// <summary>
        /// Copy number selected to Clipboard.
        /// </summary>
        /// <param name="sender">Dispatched Event Origin</param>
        /// <param name="e">RadRoutedEventArgs</param>
        private void ContextMenu_OnItemClick(object sender, Telerik.Windows.RadRoutedEventArgs e)
        {
            try
                        {
                var contextMenu = (Telerik.Windows.Controls.RadContextMenu)sender;
                var item = e.OriginalSource as Telerik.Windows.Controls.RadMenuItem;
                var clickedElement = contextMenu.GetClickedElement<Telerik.Windows.Controls.GridView.GridViewRow>();

                if (item != null && clickedElement != null)
                {
                    var actionName = item.Name;
                    // Only the "SendToClipboard" name does anything. Items with any other name are
                    // ignored.
                    switch (actionName) // some RadMenuItem
                    {
                        case "SendToClipboard":
                            // The selected row is used rather than the clicked one. This is
                            // correct because ContextMenu_OnOpened selects the right-clicked row
                            // first.
                            Clipboard.SetText(((NorreVio.Models.HistoryItem)historyGrid.SelectedItem).PhoneNumber);
                            break;
                    }
                }
                    }
            catch (Exception ex)
            {
                // ignore error and explain to user.
                ViewModelLocator.MainStatic.ShowException(ex);
        }
    }

        /// <summary>
        /// update selection state in contextmenu.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
            {
            var contextMenu = (Telerik.Windows.Controls.RadContextMenu)sender;
            Telerik.Windows.Controls.GridView.GridViewRow element = contextMenu.GetClickedElement<Telerik.Windows.Controls.GridView.GridViewRow>(); // Get clicked element

            if (element != null)
                {
                // Selecting the right-clicked row makes the menu act on it and not on an earlier
                // selection.
                element.IsSelected = element.IsCurrent = true; // Select clicked element
                Telerik.Windows.Controls.GridView.GridViewCell cell =
                            contextMenu.GetClickedElement<Telerik.Windows.Controls.GridView.GridViewCell>(); // Get clicked cell
                if (cell != null)
                {
                    cell.IsCurrent = true; // Set clicked cell as current
                }
            }
            else
            {
                // Opening the menu outside a row closes it at once, so the item handler never runs
                // without a row.
                contextMenu.IsOpen = false;
            }
        }
        #endregion

    }
}
