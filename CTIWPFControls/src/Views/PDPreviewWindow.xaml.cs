/*
 * Hosts the list of preview-dialer lists and opens a PDMainWindow for the list being attached. A
 * double click or mouse press on a row runs the view model's AttachToListCommand. An
 * "AttachPreviewDialerMsqC" message carrying a PDPreviewItem opens the dialer window bound to it
 * and locks the grid. A non-empty message on the adaptive-context token closes that dialer window,
 * and the close-preview value also unlocks the grid. While any list is attached, closing only
 * minimizes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using CTIWPFControls.ViewModel;

using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls.Primitives;

namespace CTIWPFControls.Views
{
    /// <summary>
    /// Interaction logic for PDPreviewWindow.xaml
    /// </summary>
    public partial class PDPreviewWindow : Window
    {

        #region Constructor

        public PDPreviewWindow()
        {
            this.InitializeComponent();

            // Every instance registers, and the registration is removed when the window
            // closes, so this handler runs for every message until then.
            Messenger.Default.Register<string>(this, Constants.SWITCH_TO_ADAPTIVE_CONTEXT, CreatePDWindowHandler);
            Messenger.Default.Unregister<PDPreviewItem>(this, "AttachPreviewDialerMsqC");
            Messenger.Default.Register<PDPreviewItem>(this, "AttachPreviewDialerMsqC", AttachPDListToWindowMessageHandler);

        }

        #endregion


        private bool IsHighlighted()
        {
            return true;
        }


        /// <summary>
        /// The preview event clears the list selection before the right-click is processed. The
        /// sender must be a ListBox.
        /// </summary>
        private void DataGridLogElement_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (sender as ListBox).SelectedItem = null;

        }

        private void DataGridLogElement_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void DataGridCell_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // Only a single click opens a link: the cell's Tag, as text, is passed to
            // iexplore.exe. A single click is marked handled even when the cell has no Tag.
            if (e.ClickCount == 1)
            {
                e.Handled = true;
                var sel = sender as DataGridCell;
                if (sel != null)
                {
                    string URLVal = sel.Tag == null ? null : sel.Tag.ToString();
                    if (string.IsNullOrEmpty(URLVal) == false)
                    {
                        System.Diagnostics.Process.Start("iexplore.exe", URLVal);
                    }
                }
            }
        }

        #region Private Event Handlers

        /// <summary>
        /// A preview window with any list still attached is only minimised, because closing it
        /// would orphan the dialer window. Otherwise it tears down this window's messaging and clears the
        /// client's attached flag.
        /// </summary>
        private void PD_Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // With no DataContext the close goes ahead without unregistering anything.
                if (this.DataContext != null)
                {
                    var vmprev = this.DataContext as PDPreview;
                    // IsAttached is recomputed on every close. It is true if any list reports
                    // IsListAttached and false otherwise.
                    vmprev.IsAttached = false;
                    foreach (var v in vmprev.PDlListCollection)
                    {
                        if (v.IsListAttached == true)
                        {
                            vmprev.IsAttached = true;
                            break;
                        }
                    }
                    if (vmprev != null && vmprev.IsAttached == true)
                    {
                        // Cancelling and minimizing keeps this window and its message handlers
                        // alive while a list is attached.
                        e.Cancel = true;
                        this.WindowState = System.Windows.WindowState.Minimized;
                    }
                    else
                    {
                        try
                        {
                            Messenger.Default.Unregister<PDPreviewItem>(this, "AttachPreviewDialerMsqC");
                            // Removes only this window's registrations, leaving those of the
                            // rest of the application in place.
                            Messenger.Default.Unregister(this);
                        }
                        catch { }
                        // The controller flag is written only when it is set.
                        if (NorreVio.Controller.UIController.Instance.IsAttachedToPDL == true)
                        {
                            NorreVio.Controller.UIController.Instance.IsAttachedToPDL = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is rethrown wrapped, with the original exception as the inner one.
                throw new Exception("PD_Window_Closing function failed: " + ex.Message, ex);
            }
        }

        private void PD_List_Data_SizeChanged(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Runs on a mouse press over the lists. The selected PDPreviewItem is attached
                // through AttachToListCommand when CanExecute allows it, and every failure is
                // ignored.
                var swmpl = sender as ListBox;
                if (swmpl == null)
                {
                    return;
                }

                //event fires Left button mouse down, so that explicit selections are needed
                var item = swmpl.SelectedItem;
                if (item == null)
                {
                    return;
                }
                var cpv = item as PDPreviewItem;
                if (cpv == null)
                {
                    return;
                }
                var vm = this.DataContext as PDPreview;

                if (vm.AttachToListCommand.CanExecute(cpv))
                {
                    vm.AttachToListCommand.Execute(cpv);
                }
            }
            catch
            {
            }
        }
        private void PD_List_Data_Item_Extender(object sender, System.Windows.RoutedEventArgs e)
        {
            // Toggles the row's ItemExtended flag. Buttons bound to anything other than a
            // PDPreviewItem are ignored.
            Button b = sender as Button;
            if (b != null)
            {
                if (b.DataContext != null)
                {
                    var pdli = b.DataContext as PDPreviewItem;
                    if (pdli != null)
                    {
                        if (pdli.ItemExtended == true)
                        {
                            pdli.ItemExtended = false;
                        }
                        else
                        {
                            pdli.ItemExtended = true;
                        }
                    }
                }
            }
        }

        protected void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Opens the link with the shell's default handler. e.Handled is set only after a
                // successful start, and failures are ignored.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
                e.Handled = true;
            }
            catch
            {

            }
        }

        private void PDListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marks the double click handled first, then attaches the selected row the same
                // way the mouse-press handler does.
                e.Handled = true;
                var item = (sender as DataGrid).SelectedItem;
                if (item != null)
                {
                    var cpv = item as PDPreviewItem;
                    if (cpv != null)
                    {
                        var vm = this.DataContext as PDPreview;
                        if (vm != null)
                        {
                            if (vm.AttachToListCommand.CanExecute(cpv))
                            {
                                vm.AttachToListCommand.Execute(cpv);
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }
        #endregion
        #region Private Message Handlers


        private void CreatePDWindowHandler(string propertyName)
        {
            // Null or empty messages are ignored. Every other message closes the open dialer
            // window.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            // Only the message is upper-cased, so this matches only if CLOSE_PREVIEW_WINDOW has no
            // lower-case letters. It undoes the grid lock and the Detach button set by
            // AttachPDListToWindowMessageHandler.
            if (propertyName.ToUpper().Equals(Constants.CLOSE_PREVIEW_WINDOW))
            {

                PreviewGrid.IsEnabled = true;
                AttachButton.IsEnabled = true;
                DetachButton.IsEnabled = false;

            }
            if (TransientPDL != null)
            {
                if (TransientPDL.IsLoaded && TransientPDL != null)
                {
                    // Close raises the dialer window's Closing handler, which can cancel the
                    // close; the reference is cleared either way.
                    TransientPDL.Close();
                    TransientPDL = null;
                }
            }

        }

        /// <summary>
        /// Dialer window opened by the latest attach message; null when none is open.
        /// </summary>
        private PDMainWindow TransientPDL = null;
        private void AttachPDListToWindowMessageHandler(PDPreviewItem item)
        {
            if (item == null)
            {
                return;
            }

            try
            {
                // The grid stays locked while a dialer window is open. Only the close-preview
                // message in CreatePDWindowHandler unlocks it.
                PreviewGrid.IsEnabled = false;
                DetachButton.IsEnabled = true;
                AttachButton.IsEnabled = true;
                // Each attach creates a new dialer window bound to the item, with the list name
                // appended to its title.
                TransientPDL = new PDMainWindow();
                TransientPDL.Title += " - " + item.PdListName;
                TransientPDL.DataContext = item;
                // Wires the close veto: MainPDLWindowClosed answers whether the dialer may close.
                TransientPDL.PDWinClosing += MainPDLWindowClosed;
                TransientPDL.Show();
                TransientPDL.Activate();

            }
            catch (Exception)
            {
                // Any failure while creating or showing the window is reported with this fixed
                // message, whatever its cause.
                MessageBox.Show("Preview Dialer has been stopped by your Campaign Manager, please update your campaign to start.");
            }
        }



        #endregion
    }
}
