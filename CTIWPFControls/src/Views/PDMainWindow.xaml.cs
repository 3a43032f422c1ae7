/*
 * Runs the dialer window for one attached list, whose DataContext is a PDPreviewItem. The
 * constructor subscribes to Messenger tokens: a scheduling message opens a calendar, an attach
 * message navigates the embedded WebView2 and makes the overlay opaque, and a detach message dims
 * it. When the window loads, each browser-loaded message injects a script. Closing requires the
 * run to be paused or finished, tears down the item and then asks the owner through PDWinClosing
 * whether to close. The expander handlers keep the view model's chosen width and open state in
 * step with the grid column.
 */
using CTIWPFControls.ViewModel;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Threading;
using NorreVio.Classes.ModelPDL;

namespace CTIWPFControls.Views
{
    /// <summary>
    /// Interaction logic for PDMainWindow.xaml
    /// </summary>
    [ComVisible(true)]
    public partial class PDMainWindow : Window
    {
        /// <summary>
        /// Answers whether the window may finish closing. Window_Closing first cancels the close
        /// and lets it go on only when a handler returns true or throws.
        /// </summary>
        public delegate bool PDWinClosingHandler();

        public event PDWinClosingHandler PDWinClosing;
        #region public properties
        /// <summary>
        /// Title-bar hit-test code. move_window passes the literal 2, which is the same value.
        /// </summary>
        public const int HT_CAPTION = 0x2;

        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();
        #region user32
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        #endregion

        public const int WM_NCLBUTTONDOWN = 0xA1;

        public string CurrentPhoneCallUrl { get { return m_currentPhoneCallUrl; } set { m_currentPhoneCallUrl = value; } }

        public string CurrentPhoneCallDocumentTitle { get { return m_currentPhoneCallDocumentTitle; } set { m_currentPhoneCallDocumentTitle = value; } }

        #endregion
        #region private fields
        private Microsoft.Web.WebView2.Wpf.WebView2 _webView;
        private string m_currentPhoneCallUrl = string.Empty;
        private string m_currentPhoneCallDocumentTitle = string.Empty;
        /// <summary>
        /// Column width saved when the expander collapses and put back when it expands. Until the
        /// first collapse it holds the default GridLength.
        /// </summary>
        private GridLength m_glReStore;
        #endregion

        public PDMainWindow()
        {
            this.InitializeComponent();

            this.WindowState = WindowState.Normal;

            // Each token is unregistered before it is registered, so this window keeps one handler
            // per token. The DateTime value is not used: every message opens a new calendar owned
            // by this window.
            Messenger.Default.Unregister<DateTime>(this, "ScheduleCallBack");
            Messenger.Default.Register<DateTime>(this, "ScheduleCallBack", (c) =>
            {
                var window = new PDCalendar();
                window.Owner = this;
                window.UpdateLayout();
                window.Show();
            });

            Messenger.Default.Unregister<bool>(this, "Trackthrough");
            Messenger.Default.Register<bool>(this, "Trackthrough", false, (x) =>
            {
                if (x)
                {
                    this.Topmost = false;
                }
            });

            // This drops the Trackthrough handler registered just above, so only the handler below
            // stays active. A false value turns off Topmost, and true does nothing.
            Messenger.Default.Unregister<bool>(this, "Trackthrough");
            Messenger.Default.Register<bool>(this, "Trackthrough", false, (x) =>
                {
                    if (x == false)
                    {
                        this.Topmost = false;
                    }
                });

            Messenger.Default.Unregister<string>(this, "AttachedMessage");
            // Navigation happens only when the WebView2 is loaded and initialized and the text is
            // not empty. The text must be an absolute URI or the Uri constructor throws. Opacity 1
            // reverses the 0.2 set on detach.
            Messenger.Default.Register<string>(this, "AttachedMessage", (x) =>
            {
                if (_webView != null && _webView.IsLoaded && _webView.IsInitialized)
                {
                    if (!string.IsNullOrEmpty(x))
                    {
                        _webView.Source = new Uri(x);
                        this.OverlayContent.Opacity = 1;
                    }
                }
            });

            Messenger.Default.Unregister<string>(this, "DetachedMessage");
            Messenger.Default.Register<string>(this, "DetachedMessage", (x) =>
                {
                    this.OverlayContent.Opacity = 0.2;
                });
        }

        /// <summary>
        /// Releasing capture and then sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat
        /// the press as a drag on the title bar, so the window follows the mouse.
        /// </summary>
        public void move_window(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ReleaseCapture();
            SendMessage(new WindowInteropHelper(this).Handle, WM_NCLBUTTONDOWN, 2, 0);

        }



        /// <summary>
        /// は元の位置に戻ります
        /// </summary>
        private void Expander_Collapsed(Expander oExpander)
        {
            if (oExpander == null)
            {
                return;
            }
            // One method handles both directions by reading IsExpanded. For example, a 300-pixel
            // column that collapses saves 300px and shrinks to Auto with MinWidth 10. When it
            // expands it returns to 300px, ChosenWidth becomes 300 and MinWidth becomes 50.
            int nColumnIndex = Grid.GetColumn(oExpander);//列番号取得

            ColumnDefinition oColumn = this.ExpanderGrid.ColumnDefinitions[nColumnIndex];
            // With no DataContext the column is left as it is in both directions.
            if (this.DataContext == null)
            {
                return;
            }
            var vm = this.DataContext as PDPreviewItem;
            if (oExpander.IsExpanded == true)
            {
                //展開時:保存している幅を戻す
                oColumn.Width = m_glReStore;
                if (vm != null)
                {
                    vm.ChosenWidth = m_glReStore.Value;
                    vm.ExpanderOpen = true;
                }
                oColumn.MinWidth = 50;
            }
            else
            {
                //閉じた時:幅を調整
                m_glReStore = oColumn.Width;//保存しておく

                oColumn.Width = GridLength.Auto;
                oColumn.MinWidth = 10;
                vm.ExpanderOpen = false;
            }
        }

        /// <summary>
        /// Flags the edit and copies the current text into the view model on every change. Without
        /// a PDPreviewItem context the edit is not recorded.
        /// </summary>
        private void InputTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var txt = sender as TextBox;
            var vm = this.DataContext as PDPreviewItem;
            if (vm != null)
            {
                vm.InputTextBoxChanged = true;
                vm.InputTextBox = txt.Text;
            }
        }

        /// <summary>
        /// Starts the bound item's run once the editor has loaded. Any exception from Start, or
        /// from a DataContext that is not a PDPreviewItem, is swallowed.
        /// </summary>
        private void ExpEditRBox_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext != null)
                {
                    (this.DataContext as PDPreviewItem).Start();
                }
            }
            catch
            {
            }
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // There are three outcomes. A list that is already paused, empty or changed is torn
            // down at once. A running list is paused and the user confirms. A list that is not
            // paused afterwards keeps the window open and shows a warning.
            try
            {
                var vm = this.DataContext as PDPreviewItem;
                if (vm != null)
                {
                    //If a list is paused or stopped:
                    if (vm.IsPaused || vm.DialerState == DialerStateEnum.Empty || vm.DialerState == DialerStateEnum.PDLChanged)
                    {
                        // Teardown order: drop the messaging, free the claimed calls, refresh the
                        // statistics, detach and reset the item, then clear DataContext so the
                        // bindings release it.
                        Messenger.Default.Unregister<DateTime>(this);
                        Messenger.Default.Unregister<WebControlMsq>(this, "BrowserLoaded");

                        vm.FreeClaimedCalls();
                        vm.GetPDListStatisticsAsync();
                        vm.IsListAttached = false;
                        vm.ResetState();
                        this.DataContext = null;
                        // The close is cancelled by default. It goes on only if a PDWinClosing
                        // handler returns true or throws; with no handler the window stays open.
                        e.Cancel = true;
                        if (PDWinClosing != null)
                        {
                            try
                            {
                                if (PDWinClosing() == true)
                                {
                                    e.Cancel = false;
                                }
                            }
                            catch
                            {
                                e.Cancel = false;
                            }
                        }
                        return;
                    }
                    // Pausing may or may not take effect, so IsPaused is read afterwards to choose
                    // between the confirmation dialog and the warning.
                    if (vm.PauseCommand.CanExecute(null))
                    {
                        vm.PauseCommand.Execute(null);
                    }
                    if (vm.IsPaused)//Lets try to pause the run and validate that we can cleanly stop.
                    {
                        MessageBoxResult res = MessageBox.Show(AdaptiveClient_WPFControls.Resources.PDLClosePreview, AdaptiveClient_WPFControls.Resources.CTIDialerTitle, MessageBoxButton.YesNo);
                        if (res == MessageBoxResult.Yes)
                        {
                            Messenger.Default.Unregister<DateTime>(this);
                            Messenger.Default.Unregister<WebControlMsq>(this, "BrowserLoaded");
                            // Full collections and a wait for finalizers run before the same
                            // teardown as the first branch.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            GC.Collect();
                            GC.Collect();

                            Messenger.Default.Unregister<DateTime>(this);
                            vm.FreeClaimedCalls();
                            vm.GetPDListStatisticsAsync();
                            vm.IsListAttached = false;
                            vm.ResetState();
                            this.DataContext = null;
                            e.Cancel = true;
                            if (PDWinClosing != null)
                            {
                                try
                                {
                                    if (PDWinClosing() == true)
                                    {
                                        e.Cancel = false;
                                    }
                                }
                                catch
                                {
                                    e.Cancel = false;
                                }

                            }

                        }
                        else if (res == MessageBoxResult.No)
                        {
                            // The window also stays open here, with the run resumed.
                            vm.PauseCommand.Execute(null);//continue
                            e.Cancel = true;
                        }
                    }
                    else if (vm.IsPaused == false)
                    {//Or cancel the close event
                        e.Cancel = true;
                        MessageBox.Show(AdaptiveClient_WPFControls.Resources.PDLRunning, AdaptiveClient_WPFControls.Resources.CTIDialerTitle);

                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped, with the original message and source in the
                // text and the original exception as the inner one.
                throw new Exception("Preview Dialer Window Closing Event Failed: " + ex.Message + "..." + ex.Source, ex);
            }
        }

        private void ExpEditRBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Focuses the panel and reads its DataContext as a string. A DataContext that is
                // not a string throws, and the catch drops the whole update.
                DockPanel txt = sender as DockPanel;
                string resolvedText = string.Empty;
                if (txt != null)
                {
                    txt.Focusable = true;
                    txt.Focus();
                    resolvedText = (string)txt.DataContext;
                }
                // Returns only when the text is empty and the new context is null. Otherwise
                // ShowWorkItemImage runs, even with empty text.
                if (string.IsNullOrEmpty(resolvedText) && e.NewValue == null)
                {
                    return;
                }
                var staTaskWorkItemThread = new System.Threading.Thread(() => ShowWorkItemImage(resolvedText));

                // The apartment must be set before Start. WPF objects created on that thread need
                // STA.
                staTaskWorkItemThread.SetApartmentState(ApartmentState.STA);
                staTaskWorkItemThread.Start();

            }
            catch
            {
            }

        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void Expander_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Expander s = sender as Expander;

            // Only an expanded expander's width is recorded, so the narrow collapsed width never
            // overwrites ChosenWidth.
            if (s.IsExpanded == true)
            {
                var vm = this.DataContext as PDPreviewItem;
                if (vm != null)
                {
                    vm.ChosenWidth = s.ActualWidth;
                }
            }

        }

        private void ExpEditRBox_DataContextChanged_1(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Shows the claimed call's description when there is one, and focuses the box whether
            // or not text was set.
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {
                if (this.DataContext != null)
                {
                    var vm = this.DataContext as PDPreviewItem;
                    if (vm != null)
                    {
                        if (vm.ClaimedPhoneCall != null)
                        {
                            txtBox.Text = vm.ClaimedPhoneCall.Description;
                        }

                    }
                }

                txtBox.Focusable = true;
                txtBox.Focus();
            }

        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The sender is kept only if it is a WebView2. Otherwise _webView is null, the script
            // below is skipped and attach messages do not navigate.
            _webView = sender as Microsoft.Web.WebView2.Wpf.WebView2;
            // Each BrowserLoaded message with a non-null payload injects the script; the payload
            // text is not read. Window_Closing removes this registration.
            Messenger.Default.Register<WebControlMsq>(this, "BrowserLoaded", false, (x) =>
            {
                if (x == null)
                {
                    return;
                }
                try
                {
                    if (_webView != null)
                    {
                        // The script gathers enabled buttons, paragraphs, edit spans, inputs,
                        // selects and links, minus the listed ids and classes, into elementList in
                        // document order.
                        var script = @"var elementList=(document.querySelectorAll(
                    `button:not(:disabled):not([class='slds-unfurl_close-btn desktop visible']):not([class='onlineNotification slds-grid slds-align_absolute-center slds-grid_align-center']):not([id='sb']),
                    p:not([id='autoSwitchAlert']):not([id='loginErrorMessage']),
                    span[class='sonicEditSpan']:not(:disabled):not([id='overlay']):not([allow-same-origin]),
                    input:not([name='setNotReady']):not([id='ecid']):not(:disabled),
                    select:not(:disabled):not([class='switchTemplate']):not([x-webkit-speech]):not([id='sidebar']),
                    a:not([allow]):not([id='hangupLinkEnd'])
              `
                    ));";
                        // The helper definitions are appended to the selector script above, so
                        // elementList is defined before they run.
                        script += @"var l = elementList.length;
                    console.log('list length = ' + l);

                    function highlight(n){
                        var l = elementList.length;
                        console.log(n);
                        var last2n= (l-n)-1;
                        var next2n= (l-n)+1;

                        elementList[n].focus();
                        console.log(elementList[n].name);
                        console.log(elementList[n].id);
                        console.log(elementList[n].tagName);
                        console.log(elementList[n].className);
                    }
                    ";
                        // The script defines highlight(n), which focuses element n and logs its
                        // details, but never calls it. The returned task is not awaited.
                        _webView.CoreWebView2.ExecuteScriptAsync(script);
                    }
                }
                catch (Exception ex)
                {
                    // Shows the error and then rethrows it wrapped.
                    Exception outerEx = new Exception("onPDDialerNavigated didnt receive a CurrentPhoneCallUrl.", ex);
                    MessageBox.Show("onPDDialerNavigated eventhandler failed! " + Environment.NewLine + ex.Message);
                    throw outerEx;
                }
            });


        }

        private void ExpEditRBox_DataContextChanged_2(object sender, DependencyPropertyChangedEventArgs e)
        {

        }
    }
}
