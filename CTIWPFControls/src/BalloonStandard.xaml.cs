/*
 * Code-behind for a resizable tray balloon that lists calls, chats, conferences and CRM search
 * results, and turns clicks, keys, tab changes and context-menu choices into commands and state on
 * a BalloonStandardViewModel. The constructor creates that view model, makes it the DataContext,
 * subscribes to its events and binds two visual-state properties to it, so changes in the view
 * model drive VisualStateManager transitions on this control. Tab selection and hover handlers
 * swap coloured and grey icons, matched by tab and image names. Context-menu handlers read the
 * clicked item's DataContext and then open CRM pages through the view model, create CRM records
 * through ControllerHelper, or pass work to small nested state objects that run on tasks or the
 * thread pool. Shared state lives in the view model and in singletons such as UIController,
 * RegistryController and ServerSettingsController.
 */
using CTIWPFControls.Classes;
using CTIWPFControls.Controls;
using CTIWPFControls.Helper;
using CTIWPFControls.ViewModel;
using CTIWPFControls.ViewStates;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.IEHelper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using NorreVio;
using NorreVio.Balloon;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Helper;
using NorreVio.Models;
using NorreVio.ViewModel;

namespace CTIWPFControls
{
    [ComVisible(true)]
    public partial class BalloonStandard : ResizeControl
    {
        /// <summary>
        /// Assigned once, as the constructor's first step, because the DataContext, the bindings
        /// and the event subscriptions set up there all read it. Handlers below read and write its
        /// properties and commands rather than keeping their own copies of call or chat state.
        /// </summary>
        public BalloonStandardViewModel ViewModel;

        #region Constructor

        /// <summary>
        /// Order matters here. The view model exists and its events and bindings are wired before
        /// InitializeComponent, and the named controls (the two balloon tab controls, DialPadPopup,
        /// CrmTabControl, VersionTextBlock) are touched only after it, because those fields are
        /// null until the XAML has been loaded.
        /// </summary>
        public BalloonStandard()
        {
            this.ViewModel = new BalloonStandardViewModel();

            // Setting the apartment state on the dispatcher thread only succeeds before that
            // thread starts. On the running UI thread it throws unless the state is already STA.
            this.Dispatcher.Thread.SetApartmentState(ApartmentState.STA);
            // Setze den ViewModel Datacontext
            this.DataContext = this.ViewModel;
            // PropertyChanged keeps the two split buttons in step with SelectedCallItem and
            // IsCallConnected; _vm_PropertyChanged ignores every other property name.
            ViewModel.PropertyChanged += _vm_PropertyChanged;

            // These three view-model events switch tabs and scroll lists when a call or chat is
            // added or a call ends. Each handler treats the event sender as the affected item, not
            // as the view model.
            ViewModel.OnAddedNewCallItem += _vm_OnAddedNewCallItem;
            ViewModel.OnAddedNewChatItem += _vm_OnAddedNewChatItem;
            ViewModel.ShowMissedTab += _vm_ShowMissedTab;

            //bind balloon content view state to balloon view
            Binding visualStateBalloonContentBinding = new Binding();
            // Source points straight at the view model instead of relying on the inherited
            // DataContext, so the binding does not depend on DataContext inheritance.
            visualStateBalloonContentBinding.Source = this.ViewModel;
            visualStateBalloonContentBinding.Path = new PropertyPath("VisualStateBalloonContent");
            // Bindings to the view model are set before InitializeComponent, so the first state
            // change can call GoToState once the template exists.
            this.SetBinding(VisualStateBalloonContentProperty, visualStateBalloonContentBinding);

            //bind complete call view state to balloon view
            Binding visualStateActiveCallBinding = new Binding();
            // The active-call group gets its own binding to the same view model, so the two
            // visual-state groups change independently of each other.
            visualStateActiveCallBinding.Source = this.ViewModel;
            visualStateActiveCallBinding.Path = new PropertyPath("VisualStateActiveCall");
            this.SetBinding(VisualStateActiveCallProperty, visualStateActiveCallBinding);

            InitializeComponent();

            // The menu tab control starts visible and the find tab control hidden;
            // ToggleFindCrmPopup_Click swaps these two visibilities as the find popup opens and
            // closes.
            this.TabControl_tbxBalloonMenu.Visibility = Visibility.Visible;
            this.TabControl_tbxBalloon.Visibility = Visibility.Collapsed;
            // The dial pad starts closed; ToggleDialPad_MouseDown flips IsOpen on each press.
            this.DialPadPopup.IsOpen = false;
            // Detaching first keeps a single handler attached if this code runs more than once.
            CrmTabControl.SelectionChanged -= TabControl_SelectionChanged;
            CrmTabControl.SelectionChanged += TabControl_SelectionChanged;
            VersionTextBlock.Text = "Lync Mate für Dynamics 365 (Version " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major + "." + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Minor;
            // Restores the balloon size saved earlier; SaveStandardBalloonSize writes it back
            // through the same helper before closeBalloon runs the close command.
            CTIWPFControls.Helper.ResizeHelper.LoadSize(this);
            // IsMouseOver is a read-only property with no changed event, so a descriptor observer
            // is used to mirror it into the view model.
            DependencyPropertyDescriptor.FromProperty(Control.IsMouseOverProperty, typeof(BalloonStandard)).AddValueChanged(this, BalloonStandard_IsMouseOverChanged);
            // Starts false; the border's mouse-down, mouse-up and mouse-enter handlers set it to
            // true once the user interacts with the balloon.
            this.ViewModel.IsMouseCaptureWithin = false;
        }

        #endregion

        #region Visual States

        //Registers VisualStateActiveCallProperty and observes changes
        public static readonly DependencyProperty VisualStateActiveCallProperty =
            DependencyProperty.Register("VisualStateActiveCall", typeof(BalloonStandardViewStates.VisualStateGroupActiveCallEnum)
                , typeof(BalloonStandard), new UIPropertyMetadata(OnVisualStateActiveCallChanged));

        //Registers VisualStateBalloonContentProperty and observes changes
        public static readonly DependencyProperty VisualStateBalloonContentProperty =
            DependencyProperty.Register("VisualStateBalloonContent", typeof(BalloonStandardViewStates.VisualStateGroupBalloonContentEnum)
                , typeof(BalloonStandard), new UIPropertyMetadata(OnVisualStateBalloonContentChanged));

        //Calls OnVisualStateActiveCallChanged
        public BalloonStandardViewStates.VisualStateGroupActiveCallEnum VisualStateActiveCall
        {
            get { return (BalloonStandardViewStates.VisualStateGroupActiveCallEnum)GetValue(VisualStateActiveCallProperty); }
            set { SetValue(VisualStateActiveCallProperty, value); }
        }

        //Change current VisualState to new state
        private static void OnVisualStateActiveCallChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast holds because both visual-state properties are registered with
            // BalloonStandard as owner, so WPF invokes this callback only for this control or a
            // subclass of it.
            BalloonStandard balloonControl = (BalloonStandard)d;
            balloonControl.OnVisualStateActiveCallChanged(e);
        }

        //Change current VisualState to new state
        protected virtual void OnVisualStateActiveCallChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only real changes trigger a transition, and it is immediate with no animation.
            if (e.OldValue != e.NewValue)
            {
                BalloonStandardViewStates.VisualStateGroupActiveCallEnum newValue = (BalloonStandardViewStates.VisualStateGroupActiveCallEnum)e.NewValue;
                // The enum member name is used as the state name, so every enum value must match a
                // VisualState name in the control's XAML. GoToState returns false for an unknown
                // name, and the control then stays in its current state without any error.
                VisualStateManager.GoToState(this, newValue.ToString(), false);
            }
        }

        //Calls OnVisualStateBalloonContentChanged
        public BalloonStandardViewStates.VisualStateGroupBalloonContentEnum VisualStateBalloonContent
        {
            get { return (BalloonStandardViewStates.VisualStateGroupBalloonContentEnum)GetValue(VisualStateBalloonContentProperty); }
            set { SetValue(VisualStateBalloonContentProperty, value); }
        }

        //Change current VisualState to new state
        private static void OnVisualStateBalloonContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BalloonStandard balloonControl = (BalloonStandard)d;
            balloonControl.OnVisualStateBalloonContentChanged(e);
        }

        //Change current VisualState to new state
        protected virtual void OnVisualStateBalloonContentChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                BalloonStandardViewStates.VisualStateGroupBalloonContentEnum newValue = (BalloonStandardViewStates.VisualStateGroupBalloonContentEnum)e.NewValue;
                // The same naming rule holds for the content group: each content enum member must
                // be a state name defined in the template.
                VisualStateManager.GoToState(this, newValue.ToString(), false);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles CrmTabControl selection, attached in the constructor. Each named tab shows a
        /// coloured icon while selected and a grey one otherwise, so the newly selected tab gets
        /// its coloured image and each removed tab gets its grey image. Tabs with any other name,
        /// and tabs whose image cannot be found by name, are left unchanged.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Wichtig: TabItems müssen benannt sein.
            // Zunächst Prüfung, ob es sich um das Events eines TabControls handelt
            TabControl tc = e.Source as TabControl;
            // e.Source is checked because SelectionChanged bubbles: a ListBox or ComboBox inside a
            // tab raises the same event, and for those the source is not a TabControl, so they are
            // skipped.
            if (tc != null)
            {
                // Jetzt suche ich den Entfernten TabItem, dann das aktuell aktiv gesetze Tabitem aus
                TabItem removedItem = null;
                // The added tab is read from the tab control's SelectedItem rather than from
                // e.AddedItems, so it is the tab that is selected now.
                TabItem addedItem = tc.SelectedItem as TabItem;
                // Selected tabs get the coloured icon and deselected ones the grey variant. This
                // depends on the tab and image names matching the XAML.
                if (addedItem?.Name == "tbMissedCalls")
                {
                    Image iconMissedCalls = WPFHelper.FindChild<Image>(addedItem, "iconMissedCalls");
                    if (iconMissedCalls != null)
                    {
                        BitmapImage icon_phone_missed = new BitmapImage();
                        icon_phone_missed.BeginInit();
                        // UriSource is set between BeginInit and EndInit so that the image is
                        // created with its final URI; a BitmapImage accepts no further changes to
                        // these properties once EndInit has run.
                        icon_phone_missed.UriSource = new Uri(@"\Resources/Icons/phone_missed.png", UriKind.Relative);

                        icon_phone_missed.EndInit();
                        iconMissedCalls.Source = icon_phone_missed;
                    }
                }
                else if (addedItem?.Name == "tbAllHistoryCalls")
                {
                    Image iconAllHistoryCalls = WPFHelper.FindChild<Image>(addedItem, "iconAllHistoryCalls");
                    if (iconAllHistoryCalls != null)
                    {
                        BitmapImage icon_phone_state = new BitmapImage();
                        icon_phone_state.BeginInit();
                        icon_phone_state.UriSource = new Uri(@"\Resources/Icons/phone_state.png", UriKind.Relative);

                        icon_phone_state.EndInit();
                        iconAllHistoryCalls.Source = icon_phone_state;
                    }
                }
                else if (addedItem?.Name == "tbResolve")
                {
                    Image iconResolve = WPFHelper.FindChild<Image>(addedItem, "iconResolve");
                    if (iconResolve != null)
                    {
                        BitmapImage icon_crm_black = new BitmapImage();
                        icon_crm_black.BeginInit();
                        icon_crm_black.UriSource = new Uri(@"\Resources/Icons/search.png", UriKind.Relative);

                        icon_crm_black.EndInit();
                        iconResolve.Source = icon_crm_black;
                    }
                }
                else if (addedItem?.Name == "tbMyEntities")
                {
                    Image iconMyEntities = WPFHelper.FindChild<Image>(addedItem, "iconMyEntities");
                    if (iconMyEntities != null)
                    {
                        BitmapImage iconMyEntitiesImage = new BitmapImage();
                        iconMyEntitiesImage.BeginInit();
                        iconMyEntitiesImage.UriSource = new Uri(@"\Resources/Icons/my_entities.png", UriKind.Relative);

                        iconMyEntitiesImage.EndInit();
                        iconMyEntities.Source = iconMyEntitiesImage;
                    }
                }
                else if (addedItem?.Name == "tbConferenceAttributes")
                {
                    Image iconConferenceAttributes = WPFHelper.FindChild<Image>(addedItem, "iconConferenceAttributes");
                    if (iconConferenceAttributes != null)
                    {
                        BitmapImage iconConferenceAttributesImage = new BitmapImage();
                        iconConferenceAttributesImage.BeginInit();
                        iconConferenceAttributesImage.UriSource = new Uri(@"\Resources/Icons/conf16.png", UriKind.Relative);

                        iconConferenceAttributesImage.EndInit();
                        iconConferenceAttributes.Source = iconConferenceAttributesImage;
                    }
                }

                // RemovedItems holds the previously selected tab, which gets its grey icon back.
                foreach (var removedTabItem in e.RemovedItems)
                {
                    removedItem = removedTabItem as TabItem;
                    if (removedItem?.Name == "tbMissedCalls")
                    {
                        Image iconMissedCalls = WPFHelper.FindChild<Image>(removedItem, "iconMissedCalls");
                        if (iconMissedCalls != null)
                        {
                            BitmapImage icon_phone_missed = new BitmapImage();
                            icon_phone_missed.BeginInit();
                            icon_phone_missed.UriSource = new Uri(@"\Resources/Icons/phone_missed_grey.png", UriKind.Relative);

                            icon_phone_missed.EndInit();
                            iconMissedCalls.Source = icon_phone_missed;
                        }
                    }
                    else if (removedItem?.Name == "tbAllHistoryCalls")
                    {
                        Image iconAllHistoryCalls = WPFHelper.FindChild<Image>(removedItem, "iconAllHistoryCalls");
                        if (iconAllHistoryCalls != null)
                        {
                            BitmapImage icon_phone_state = new BitmapImage();
                            icon_phone_state.BeginInit();
                            icon_phone_state.UriSource = new Uri(@"\Resources/Icons/phone_state_grey.png", UriKind.Relative);

                            icon_phone_state.EndInit();
                            iconAllHistoryCalls.Source = icon_phone_state;
                        }
                    }
                    else if (removedItem?.Name == "tbResolve")
                    {
                        Image iconResolve = WPFHelper.FindChild<Image>(removedItem, "iconResolve");
                        if (iconResolve != null)
                        {
                            BitmapImage icon_crm_black = new BitmapImage();
                            icon_crm_black.BeginInit();
                            icon_crm_black.UriSource = new Uri(@"\Resources/Icons/search_grey.png", UriKind.Relative);

                            icon_crm_black.EndInit();
                            iconResolve.Source = icon_crm_black;
                        }
                    }
                    else if (removedItem?.Name == "tbMyEntities")
                    {
                        Image iconMyEntities = WPFHelper.FindChild<Image>(removedItem, "iconMyEntities");
                        if (iconMyEntities != null)
                        {
                            BitmapImage accounts_staple_grey = new BitmapImage();
                            accounts_staple_grey.BeginInit();
                            accounts_staple_grey.UriSource = new Uri(@"\Resources/Icons/my_entities_grey.png", UriKind.Relative);

                            accounts_staple_grey.EndInit();
                            iconMyEntities.Source = accounts_staple_grey;
                        }
                    }
                    else if (removedItem?.Name == "tbConferenceAttributes")
                    {
                        Image iconConferenceAttributes = WPFHelper.FindChild<Image>(removedItem, "iconConferenceAttributes");
                        if (iconConferenceAttributes != null)
                        {
                            BitmapImage iconConferenceAttributesImage = new BitmapImage();
                            iconConferenceAttributesImage.BeginInit();
                            iconConferenceAttributesImage.UriSource = new Uri(@"\Resources/Icons/conf16grey.png", UriKind.Relative);

                            iconConferenceAttributesImage.EndInit();
                            iconConferenceAttributes.Source = iconConferenceAttributesImage;
                        }
                    }
                }
            }
        }

        //neue Nachbehandlung bei neu hinzugefügtem Anrufeintrag aufrunden
        private void _vm_OnAddedNewCallItem(object sender, EventArgs e)
        {
            // The sender is the newly added call, not the view model; a sender of any other type
            // is ignored.
            var sndr = sender as CallModelPluginData;
            if (sndr != null)
            {
                // Both the main tab and the inner CRM tab are selected so the new call is visible
                // before scrolling to it.
                CallsTabItem.IsSelected = true;
                CallsCrmTabItem.IsSelected = true;
                // ScrollIntoView looks the item up in the list's items, so the new call must
                // already be part of CallsListBox's collection; if it is not, nothing scrolls.
                CallsListBox.ScrollIntoView(sndr);
            }
        }

        //neue Nachbehandlung bei neu hinzugefügtem Chateintrag aufrunden
        private void _vm_OnAddedNewChatItem(object sender, EventArgs e)
        {
            // The sender is the newly added chat. The chat history tab is selected first so that
            // the list is shown before it scrolls.
            var sndr = sender as ChatModelBase;
            if (sndr != null)
            {
                ChatHistoryTabItem.IsSelected = true;
                this.ChatHistoryListBox.ScrollIntoView(sndr);
                // Index 0 is taken as the newest chat in the list's order.
                this.ChatHistoryListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Wenn Anruf beendet wird, dann auf Übersicht der Anrufe wechseln
        /// </summary>
        /// <param name="sender"></param>
        private void _vm_ShowMissedTab(CallModelPluginData sender)
        {
            // The conference tab is selected and the ended call is scrolled into view in
            // ConferenceListBox, so the user sees the call that just finished.
            ConferenceTabItem.IsSelected = true;
            this.ConferenceListBox.ScrollIntoView(sender);
            // Clearing the selection lets the default call plugin be restored in the split button
            // through _vm_PropertyChanged.
            ViewModel.SelectedCallItem = null;
        }

        /// <summary>
        /// Leaving the transfer box always returns the balloon content to its default state.
        /// LostFocus fires whatever element takes focus next, including buttons inside the balloon.
        /// </summary>
        private void TransferControl_LostFocus(object sender, RoutedEventArgs e)
        {
            ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;

            // Under OCE restrictions, leaving the transfer box also closes the balloon.
            if (ServerSettingsController.Instance.OCErestrictions)
            {
                // The control itself is passed as the command parameter here, whereas closeBalloon
                // passes null.
                this.ViewModel.CloseBalloonCommand.Execute(this);
            }
        }

        /// <summary>
        /// Mirrors two view-model properties onto the split buttons by key. SetSelectedItemPerKey
        /// picks the item whose Key equals the given text, so the keys used here must match the
        /// keys of the items in those buttons.
        /// </summary>
        private void _vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedCallItem":
                    if (this.ViewModel.SelectedCallItem != null)
                    {
                        // A selected item that is not a plugin call, for example a CRM record,
                        // leaves the plugin split button as it is.
                        var sndr = this.ViewModel.SelectedCallItem as CallModelPluginData;
                        if (sndr != null)
                            this.CallPluginSplitButton.SetSelectedItemPerKey(sndr.CallPluginName);
                    }
                    else
                    {
                        // With no selected call, the split button falls back to the default
                        // plugin.
                        this.CallPluginSplitButton.SetSelectedItemPerKey(this.ViewModel.DefaultCallPlugin);
                        return;
                    }
                    break;
                case "IsCallConnected":
                    // A connected call offers hold-and-answer; otherwise hang-up is shown.
                    if (ViewModel.IsCallConnected) this.ConferenceSplitButton.SetSelectedItemPerKey("alvoriaCallDeclineButtonHoldAndAnser");
                    else this.ConferenceSplitButton.SetSelectedItemPerKey("alvoriaCallDeclineButtonHangUp");
                    break;
            }
        }

        private void BalloonStandard_IsMouseOverChanged(object sender, EventArgs e)
        {
            // The sender is this control, because the constructor registered the value-changed
            // callback with this as the component.
            ViewModel.IsMouseOver = ((BalloonStandard)sender).IsMouseOver;
        }

        #endregion

        #region Ballon Controls

        /// <summary>
        /// The size is saved before the close command runs, so the LoadSize call in the next
        /// constructor restores the size the user left.
        /// </summary>
        private void closeBalloon(object sender, MouseButtonEventArgs e)
        {
            SaveStandardBalloonSize();
            this.ViewModel.CloseBalloonCommand.Execute(null);
        }

        private void OpenRegistrySettingsPage(object sender, MouseButtonEventArgs e)
        {
            // The local settings page opens only when OCE restrictions are disabled; otherwise the
            // click does nothing.
            if (ViewModel != null && ViewModel.IsOCErestrictionDisabled)
            {
                ViewModel.ShowLocalSettingCommand.Execute(null);
            }
        }

        private void Standardballoon_call(object sender, MouseButtonEventArgs e)
        {
            // CanExecute is checked first, and with OCE restrictions on this click never dials. A
            // null parameter is passed, so this handler supplies no number to the command.
            if (this.ViewModel.CallCommand.CanExecute(null) && !ServerSettingsController.Instance.OCErestrictions)
            {
                this.ViewModel.CallCommand.Execute(null);
            }
        }

        private void Border_standardBalloonTab_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The parent must be a Popup; the popup is activated so it can receive keyboard input.
            WinApi.ActivatePopup((Popup)this.Parent);

            // The flag is set on mouse down as well as on mouse up and mouse enter, so the view
            // model knows the user is inside the balloon from the first press.
            this.ViewModel.IsMouseCaptureWithin = true;

            // A manual stop is recorded so the balloon does not auto-close while the user is using
            // it.
            if (this.ViewModel.AutoCloseTimer != null)
            {
                this.ViewModel.AutoCloseTimer.Stop();
                this.ViewModel.AutoCloseTimerIsManualyStopped = true;
            }
        }

        private void borderStandardBalloonTab_MouseUp(object sender, MouseEventArgs e)
        {
            this.ViewModel.IsMouseCaptureWithin = true;
        }

        private void borderStandardBalloonTab_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ViewModel.IsMouseCaptureWithin = true;
        }

        #endregion

        /// <summary>
        /// Public so that an owner can move keyboard focus to the transfer number box. Focus
        /// returns false when the box cannot take focus, and that result is ignored.
        /// </summary>
        public void SetFocusTo_tbxNumberInput()
        {
            this.TransferNumberTextBox.Focus();
        }

        /// <summary>
        /// On unload the selection and the find text are cleared, so a reloaded balloon starts with
        /// no call selected and an empty search. Clearing SelectedCallItem also resets the plugin
        /// split button to the default plugin through _vm_PropertyChanged.
        /// </summary>
        private void BalloonControl_Unloaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.SelectedCallItem = null;
            this.ViewModel.FindNumberTextBoxText = string.Empty;
        }

        /// <summary>
        /// Moves the tray balloon popup by each drag delta. The offsets add up across DragDelta
        /// events, and DragCompleted stores the final result in the registry.
        /// </summary>
        private void borderStandardBalloonTab_DragDelta(object sender, DragDeltaEventArgs e)
        {
            ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.HorizontalOffset += e.HorizontalChange;
            ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.VerticalOffset += e.VerticalChange;
        }

        private void borderStandardBalloonTab_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            double x = 0;
            double y = 0;
            // t is the tray position that serves as the reference point for the offsets stored
            // below.
            var t = ViewModelLocator.MainStatic.TaskbarIconControl.GetPopupTrayPosition();
            // The offset is stored relative to the tray position, minus one pixel on each axis.
            // For example, a tray at X 1900 with offset −300 gives 2199. LoadSize or the popup
            // placement reads these values back.
            x = t.X - 1 - ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.HorizontalOffset;
            y = t.Y - 1 - ViewModelLocator.MainStatic.TaskbarIconControl.CustomBalloon.VerticalOffset;
            // Convert.ToInt32 rounds to the nearest integer, so fractional drag offsets are stored
            // as whole pixels.
            RegistryController.Instance.X_Offset = Convert.ToInt32(x);
            RegistryController.Instance.Y_Offset = Convert.ToInt32(y);
        }

        /// <summary>
        /// Dials the text typed in NumberInputTextBox as it is, with no digit check, unlike the
        /// Return key path, which sends text that is not all digits to the CRM search instead.
        /// </summary>
        private void ButtonCall_CrmFind_Click(object sender, RoutedEventArgs e)
        {
            if (this.ViewModel != null)
            {
                if (ViewModel.CallCommand.CanExecute(null))
                {
                    ViewModel.CallCommand.Execute(NumberInputTextBox.Text);
                }
            }
        }

        #region DigitInput For BalloonCalls

        //Enter means FindCrm, empty Input + Clipboard = call clipboard number
        //otherwise its number it will call
        private void TabControl_tbxBalloon_tbxNumberInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return is handled. When Ctrl alone is held, nothing happens; any other modifier
            // state, including none, goes on to search or dial.
            if (e.Key == Key.Return)
            {
                //no ctrl modifier, call number
                if (Keyboard.Modifiers != ModifierKeys.Control)
                {
                    //if textfiel input is not number search in crm
                    if (!NumberInputTextBox.Text.All(char.IsDigit))
                    {
                        this.FindInCrm();
                        return;
                    }

                    // An empty box passes the digit check above, because All returns true for an
                    // empty sequence, so it reaches this point and falls through to the clipboard
                    // branch. "0301 234" contains a space and goes to FindInCrm instead, while
                    // "0301234" is dialled.
                    if (this.ViewModel.CallCommand.CanExecute(null))
                    {
                        //if inpubox not empty call number
                        if (!string.IsNullOrEmpty(NumberInputTextBox.Text))
                        {
                            // Returns straight after dialling, so the clipboard is never read
                            // while the box has text.
                            this.ViewModel.CallCommand.Execute(NumberInputTextBox.Text);
                            return;
                        }
                        else //if inputbox is empty try use clipboard
                        {
                            // Clipboard text is dialled as is, without a digit check.
                            string text = Clipboard.GetText();

                            // Clipboard.GetText returns an empty string when the clipboard holds
                            // no text, so nothing is dialled in that case.
                            if (!string.IsNullOrEmpty(text))
                            {
                                this.ViewModel.CallCommand.Execute(text);
                            }
                        }
                    }
                }
            }
        }

        private void TabControl_tbxBalloon_tbxNumberInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Search options appear once at least two characters are typed and any of them is not
            // a digit. They are not hidden again here.
            if (!string.IsNullOrEmpty(NumberInputTextBox.Text) && NumberInputTextBox.Text.Length >= 2 && !NumberInputTextBox.Text.All(char.IsDigit))
            {
                // For example "ab" and "1a" show the search options, "12" does not because it is
                // all digits, and "a" is too short.
                SearchOptionsDockPanel.IsEnabled = true;
                SearchOptionsDockPanel.Visibility = Visibility.Visible;
                SearchOptionsStackPanel.Visibility = Visibility.Visible;
            }
        }

        private void CollectionViewSource_Filter(object sender, FilterEventArgs e)
        {
            // Items that are not CallModelPluginData are rejected as well, so the filtered view
            // only ever contains plugin calls.
            var item = e.Item as CallModelPluginData;
            // Only calls not yet archived are listed by this view.
            if (item != null && item.ArchivedCallState == CallModelPluginData.ArchivedCallStatesEnum.Unknown)
            {
                e.Accepted = true;
            }
            else
            {
                e.Accepted = false;
            }
        }

        #endregion

        /// <summary>
        /// Selection handler that first sets the tab-area busy indicator for the resolve tab, then
        /// marks the event handled, then swaps tab icons the same way TabControl_SelectionChanged
        /// does, with RelativeOrAbsolute URIs. It reads sender as a TabControl without a null
        /// check.
        /// </summary>
        private void TabControl_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            // Wichtig: TabItems müssen benannt sein.
            // Zunächst Prüfung, ob es sich um das Events eines TabControls handelt
            TabControl tc = sender as TabControl;

            // The resolve tab shows the info status only while there are no results; every other
            // tab resets the indicator to idle.
            if (tc.SelectedItem != null && (tc.SelectedItem as TabItem).Name == "tbResolve")
            {
                // A null list and an empty list are treated alike. When the resolve tab already
                // has results, the status is left at whatever value it had.
                if (this.ViewModel.CrmFindList == null || this.ViewModel.CrmFindList.Count == 0)
                {
                    this.ViewModel.BusyIndicatorTabAreaStatus = BusyIndicator.StatusEnum.ShowInfo;
                }
            }
            else
            {
                this.ViewModel.BusyIndicatorTabAreaStatus = BusyIndicator.StatusEnum.IsIdle;
            }

            // Marking the event handled stops it bubbling to the outer tab control's
            // SelectionChanged, which would otherwise handle it again.
            e.Handled = true;
            // The icon swap uses e.Source rather than sender, so events that bubble up from a
            // nested selector inside a tab do not swap icons.
            TabControl t = e.Source as TabControl;

            if (t != null)
            {
                // Jetzt suche ich den Entfernten TabItem, dann das aktuell aktiv gesetze Tabitem aus
                TabItem addedItem = t.SelectedItem as TabItem;
                // These tab names, image names and icon files match TabControl_SelectionChanged
                // and the hover handlers below; a tab or image renamed in XAML has to be changed
                // in all three places for the icons to keep working.
                if (addedItem?.Name == "tbMissedCalls")
                {
                    Image iconMissedCalls = WPFHelper.FindChild<Image>(addedItem, "iconMissedCalls");
                    if (iconMissedCalls != null)
                    {
                        BitmapImage icon_phone_missed = new BitmapImage();
                        icon_phone_missed.BeginInit();
                        icon_phone_missed.UriSource = new Uri(@"\Resources/Icons/phone_missed.png", UriKind.RelativeOrAbsolute);

                        icon_phone_missed.EndInit();
                        iconMissedCalls.Source = icon_phone_missed;
                    }
                }
                else if (addedItem?.Name == "tbAllHistoryCalls")
                {
                    Image iconAllHistoryCalls = WPFHelper.FindChild<Image>(addedItem, "iconAllHistoryCalls");
                    if (iconAllHistoryCalls != null)
                    {
                        BitmapImage icon_phone_state = new BitmapImage();
                        icon_phone_state.BeginInit();
                        icon_phone_state.UriSource = new Uri(@"\Resources/Icons/phone_state.png", UriKind.RelativeOrAbsolute);

                        icon_phone_state.EndInit();
                        iconAllHistoryCalls.Source = icon_phone_state;
                    }
                }
                else if (addedItem?.Name == "tbResolve")
                {
                    Image iconResolve = WPFHelper.FindChild<Image>(addedItem, "iconResolve");
                    if (iconResolve != null)
                    {
                        BitmapImage icon_crm_black = new BitmapImage();
                        icon_crm_black.BeginInit();
                        icon_crm_black.UriSource = new Uri(@"\Resources/Icons/search.png", UriKind.RelativeOrAbsolute);

                        icon_crm_black.EndInit();
                        iconResolve.Source = icon_crm_black;
                    }
                }
                else if (addedItem?.Name == "tbMyEntities")
                {
                    Image iconMyEntities = WPFHelper.FindChild<Image>(addedItem, "iconMyEntities");
                    if (iconMyEntities != null)
                    {
                        BitmapImage iconMyEntitiesImage = new BitmapImage();
                        iconMyEntitiesImage.BeginInit();
                        iconMyEntitiesImage.UriSource = new Uri(@"\Resources/Icons/my_entities.png", UriKind.RelativeOrAbsolute);

                        iconMyEntitiesImage.EndInit();
                        iconMyEntities.Source = iconMyEntitiesImage;
                    }
                }
                else if (addedItem?.Name == "tbConferenceAttributes")
                {
                    Image iconConferenceAttributes = WPFHelper.FindChild<Image>(addedItem, "iconConferenceAttributes");
                    if (iconConferenceAttributes != null)
                    {
                        BitmapImage iconConferenceAttributesImage = new BitmapImage();
                        iconConferenceAttributesImage.BeginInit();
                        iconConferenceAttributesImage.UriSource = new Uri(@"\Resources/Icons/conf16.png", UriKind.RelativeOrAbsolute);

                        iconConferenceAttributesImage.EndInit();
                        iconConferenceAttributes.Source = iconConferenceAttributesImage;
                    }
                }

                foreach (var removedTabItem in e.RemovedItems)
                {
                    TabItem removedItem = removedTabItem as TabItem;
                    if (removedItem?.Name == "tbMissedCalls")
                    {
                        Image iconMissedCalls = WPFHelper.FindChild<Image>(removedItem, "iconMissedCalls");
                        if (iconMissedCalls != null)
                        {
                            BitmapImage icon_phone_missed = new BitmapImage();
                            icon_phone_missed.BeginInit();
                            icon_phone_missed.UriSource = new Uri(@"\Resources/Icons/phone_missed_grey.png", UriKind.RelativeOrAbsolute);

                            icon_phone_missed.EndInit();
                            iconMissedCalls.Source = icon_phone_missed;
                        }
                    }
                    else if (removedItem?.Name == "tbAllHistoryCalls")
                    {
                        Image iconAllHistoryCalls = WPFHelper.FindChild<Image>(removedItem, "iconAllHistoryCalls");
                        if (iconAllHistoryCalls != null)
                        {
                            BitmapImage icon_phone_state = new BitmapImage();
                            icon_phone_state.BeginInit();
                            icon_phone_state.UriSource = new Uri(@"\Resources/Icons/phone_state_grey.png", UriKind.RelativeOrAbsolute);

                            icon_phone_state.EndInit();
                            iconAllHistoryCalls.Source = icon_phone_state;
                        }
                    }
                    else if (removedItem?.Name == "tbResolve")
                    {
                        Image iconResolve = WPFHelper.FindChild<Image>(removedItem, "iconResolve");
                        if (iconResolve != null)
                        {
                            BitmapImage icon_crm_black = new BitmapImage();
                            icon_crm_black.BeginInit();
                            icon_crm_black.UriSource = new Uri(@"\Resources/Icons/search_grey.png", UriKind.RelativeOrAbsolute);

                            icon_crm_black.EndInit();
                            iconResolve.Source = icon_crm_black;
                        }
                    }
                    else if (removedItem?.Name == "tbMyEntities")
                    {
                        Image iconMyEntities = WPFHelper.FindChild<Image>(removedItem, "iconMyEntities");
                        if (iconMyEntities != null)
                        {
                            BitmapImage iconMyEntitiesImage = new BitmapImage();
                            iconMyEntitiesImage.BeginInit();
                            iconMyEntitiesImage.UriSource = new Uri(@"\Resources/Icons/my_entities_grey.png", UriKind.RelativeOrAbsolute);

                            iconMyEntitiesImage.EndInit();
                            iconMyEntities.Source = iconMyEntitiesImage;
                        }
                    }
                    else if (removedItem?.Name == "tbConferenceAttributes")
                    {
                        Image iconConferenceAttributes = WPFHelper.FindChild<Image>(removedItem, "iconConferenceAttributes");
                        if (iconConferenceAttributes != null)
                        {
                            BitmapImage iconConferenceAttributesImage = new BitmapImage();
                            iconConferenceAttributesImage.BeginInit();
                            iconConferenceAttributesImage.UriSource = new Uri(@"\Resources/Icons/conf16grey.png", UriKind.RelativeOrAbsolute);

                            iconConferenceAttributesImage.EndInit();
                            iconConferenceAttributes.Source = iconConferenceAttributesImage;
                        }
                    }
                }
            }
        }

        #region Tab Hover

        /// <summary>
        /// Shared by the enter and leave handlers below. Each pair passes the same tab and image
        /// names, with the coloured icon on enter and the grey icon on leave. A sender that is not
        /// a TabItem changes nothing, but the event is still marked handled.
        /// </summary>
        private void SetTabHoverState(object sender, MouseEventArgs e, string tabName, string iconName, string iconUri, bool isMouseOver)
        {
            TabItem tab = sender as TabItem;
            if (tab != null)
            {
                // The icon changes only for unselected tabs, so hover does not overwrite the
                // selected tab's coloured icon. The background changes either way.
                if (tab.Name == tabName && !tab.IsSelected)
                {
                    Image icon = WPFHelper.FindChild<Image>(tab, iconName);
                    if (icon != null)
                    {
                        BitmapImage iconImage = new BitmapImage();
                        iconImage.BeginInit();
                        iconImage.UriSource = new Uri(iconUri, UriKind.RelativeOrAbsolute);
                        iconImage.EndInit();
                        icon.Source = iconImage;
                    }
                }

                // The hover background comes from a resolved colour string parsed by
                // BrushConverter. Leaving sets Transparent rather than restoring any earlier
                // brush.
                if (isMouseOver)
                    tab.Background = (SolidColorBrush)new BrushConverter().ConvertFromString(StringResolver.Resolve(-1265906515));
                else
                    tab.Background = Brushes.Transparent;
            }
            // Handled stops parent tabs from repeating the hover change.
            e.Handled = true;
        }

        /// <summary>
        /// The five enter and leave pairs differ only in names and icon files. Those files must
        /// stay the same as the ones in the selection handlers so that hover and selection show
        /// identical coloured and grey images.
        /// </summary>
        private void MissedCallsTab_MouseEnter(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbMissedCalls", "iconMissedCalls", @"\Resources/Icons/phone_missed.png", true);
        }

        private void MissedCallsTab_MouseLeave(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbMissedCalls", "iconMissedCalls", @"\Resources/Icons/phone_missed_grey.png", false);
        }

        private void AllHistoryCallsTab_MouseEnter(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbAllHistoryCalls", "iconAllHistoryCalls", @"\Resources/Icons/phone_state.png", true);
        }

        private void AllHistoryCallsTab_MouseLeave(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbAllHistoryCalls", "iconAllHistoryCalls", @"\Resources/Icons/phone_state_grey.png", false);
        }

        private void MyEntitiesTab_MouseEnter(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbMyEntities", "iconMyEntities", @"\Resources/Icons/my_entities.png", true);
        }

        private void MyEntitiesTab_MouseLeave(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbMyEntities", "iconMyEntities", @"\Resources/Icons/my_entities_grey.png", false);
        }

        private void ConferenceAttributesTab_MouseEnter(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbConferenceAttributes", "iconConferenceAttributes", @"\Resources/Icons/conf16.png", true);
        }

        private void ConferenceAttributesTab_MouseLeave(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbConferenceAttributes", "iconConferenceAttributes", @"\Resources/Icons/conf16grey.png", false);
        }

        private void ResolveTab_MouseEnter(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbResolve", "iconResolve", @"\Resources/Icons/search.png", true);
        }

        private void ResolveTab_MouseLeave(object sender, MouseEventArgs e)
        {
            SetTabHoverState(sender, e, "tbResolve", "iconResolve", @"\Resources/Icons/search_grey.png", false);
        }

        private void MainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // BusyIndicator is checked for null because SelectionChanged can fire while
            // InitializeComponent is still building the tree, before that field is assigned.
            if (BusyIndicator != null)
            {
                // The busy indicator is shown only for the calls tab and hidden for chat history.
                // Other tabs leave it unchanged.
                if (CallsTabItem.IsSelected)
                {
                    BusyIndicator.Visibility = Visibility.Visible;
                    return;
                }
                if (ChatHistoryTabItem.IsSelected)
                {
                    BusyIndicator.Visibility = Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region CallPlugin Methods

        /// <summary>
        /// Runs the answer command. The partner-selection handlers below call this method directly
        /// with a null event argument, so it must not read e.
        /// </summary>
        private void DeclineCallButton_Click_1(object sender, RoutedEventArgs e)
        {
            ViewModel.AnswerCommand.Execute(null);
        }

        /// <summary>
        /// Declines through the view model; with OCE restrictions on, the balloon also closes
        /// afterwards.
        /// </summary>
        private void DeclineCallButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.DeclineCallCommand.Execute(null);
            if (ServerSettingsController.Instance.OCErestrictions)
            {
                this.ViewModel.CloseBalloonCommand.Execute(null);
            }
        }

        /// <summary>
        /// Select specific defalut call partner
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItemCallPartnerSelect_MouseLeftButtonUpDefaulttWithBinding(object sender, MouseButtonEventArgs e)
        {
            ListBox namenListe = sender as ListBox;

            if (namenListe != null)
            {
                object container = namenListe.SelectedItem;
                int containerIndex = namenListe.SelectedIndex;
            }

            // An offered call and a selected list item are both required. The chosen item becomes
            // the offered call's assigned data, or null if it is not a CallModelBase.
            if (ViewModel.OfferingCallItem != null && ((ListBox)sender).SelectedItem != null)
            {
                ViewModel.OfferingCallItem.AssignedData = ((ListBox)sender).SelectedItem as CallModelBase;

                // Answering automatically after assignment only happens for calls that are already
                // connected.
                if (this.ViewModel.OfferingCallItem.CallState == CallModelPluginData.CallStateEnum.Connected)
                {
                    DeclineCallButton_Click_1(sender, null);
                }

                // Returning to the default content state hides the partner list whether or not the
                // call was answered.
                ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
            }

            // Handled is set even when nothing was assigned, so the mouse-up does not reach other
            // handlers further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Same steps as the mouse-up handler, triggered by a selection change, so picking a
        /// partner with the keyboard also assigns it and may answer the call.
        /// </summary>
        private void ListBoxCallPartnerSelect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox namenListe = sender as ListBox;

            if (namenListe != null)
            {
                object container = namenListe.SelectedItem;
                int containerIndex = namenListe.SelectedIndex;
            }

            if (ViewModel.OfferingCallItem != null && ((ListBox)sender).SelectedItem != null)
            {
                ViewModel.OfferingCallItem.AssignedData = ((ListBox)sender).SelectedItem as CallModelBase;

                if (this.ViewModel.OfferingCallItem.CallState == CallModelPluginData.CallStateEnum.Connected)
                {
                    DeclineCallButton_Click_1(sender, null);
                }

                ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Uses the clicked item's DataContext instead of the list's selection, so it works before
        /// the ListBox updates SelectedItem. Marking the preview mouse-down handled stops the list
        /// from selecting the item. A DataContext that is not a CallModelBase assigns null.
        /// </summary>
        private void ListBoxItemCallPartnerSelect_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = sender as ListBoxItem;
            if (item != null)
            {
                CallModelBase callPartner = item.DataContext as CallModelBase;
                if (ViewModel.OfferingCallItem != null)
                {
                    ViewModel.OfferingCallItem.AssignedData = callPartner;

                    if (this.ViewModel.OfferingCallItem.CallState == CallModelPluginData.CallStateEnum.Connected)
                    {
                        DeclineCallButton_Click_1(sender, null);
                    }

                    ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
                }
            }

            e.Handled = true;
        }

        //then in Callingview you choose wich callpartner is valid
        private void LstOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // CallItemToResolve and a selected item are both required; otherwise nothing happens
            // and the content state stays as it is.
            if (ViewModel.CallItemToResolve != null && ((ListBox)sender).SelectedItem != null)
            {
                ViewModel.CallItemToResolve.AssignedData = ((ListBox)sender).SelectedItem as CallModelBase;

                // Picking a partner calls back only for incoming calls; outgoing ones just record
                // the assignment.
                if (ViewModel.CallItemToResolve.CallDirection == CallModelPluginData.CallDirectionEnum.Incoming)
                {
                    ViewModel.CallCommand.Execute(null);
                }

                ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
            }
        }

        private void lvMyEntities_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a phone number in the my-entities list dials it. Only CrmPhoneNumber
            // entries act; any other selection, or a cleared selection, does nothing.
            CrmPhoneNumber phoneNumber = lvMyEntities.SelectedItem as CrmPhoneNumber;

            if (phoneNumber != null)
            {
                if (this.ViewModel.CallCommand.CanExecute(null))
                {
                    // The dialled item is the record last stored in CallModelFromCrmCallButton,
                    // which the CRM call handlers below set from the record that owns a number.
                    this.ViewModel.DialledCallItem = this.ViewModel.CallModelFromCrmCallButton;
                    UIController.Instance.CallOutNumber = phoneNumber.PhoneNumber;

                    // The dial is skipped while a call is already being placed, but the call-out
                    // number is still updated.
                    if (this.ViewModel.isCalling == false)
                    {
                        this.ViewModel.CallCommand.Execute(phoneNumber.PhoneNumber);
                        ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
                    }
                }
            }
        }

        /// <summary>
        /// Dials a phone number shown as a child item of a record in a tree. Handled is set first
        /// so the tree does not also select the item on this mouse-down; every error on the way is
        /// swallowed, and the click then does nothing further.
        /// </summary>
        private void tbCCC_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            try
            {
                TreeViewItem tbCCC = sender as TreeViewItem;

                // Only CrmPhoneNumber items dial, so a click on a record's own header item returns
                // here. A null sender throws at the DataContext read and is swallowed by the outer
                // catch.
                if (!(tbCCC.DataContext is CrmPhoneNumber))
                    return;

                string tempNumber = (tbCCC.DataContext as CrmPhoneNumber).PhoneNumber;
                // DialledCallItem is not cleared before the lookup below, so the fallback check
                // further down sees any record left there by an earlier dial.
                UIController.Instance.CallOutNumber = tempNumber;

                try
                {
                    // get a reference to the owning tree view item
                    ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(tbCCC);
                    // ItemsControlFromItemContainer returns the control that generated tbCCC. For
                    // a nested item that is the parent TreeViewItem; for a top-level item it is
                    // the TreeView itself, where the as-cast gives null and the Header read throws
                    // into the inner catch.
                    if (owner != null)
                    {
                        // The parent tree item's header carries the CRM record the number belongs
                        // to. It is used as the dialled item and as the call-out type and id.
                        CallModelCrmData m = (owner as TreeViewItem).Header as CallModelCrmData;
                        if (m != null)
                        {
                            ViewModel.DialledCallItem = m;
                            //falls die bindung zum dial button verloren gegangen ist, dann lade von dort nochmal diese information
                            ViewModel.CallModelFromCrmCallButton = m;
                            UIController.Instance.CallOutType = m.EntityObjectTypeName;
                            // CallOutName receives the record's id as text, not a display name,
                            // and CallOutType its logical entity name.
                            UIController.Instance.CallOutName = m.ID.ToString();
                        }
                    }
                }
                catch { }

                // If no parent record was found, the record last bound to the CRM call button is
                // used.
                if (ViewModel.DialledCallItem == null)
                {
                    ViewModel.DialledCallItem = ViewModel.CallModelFromCrmCallButton;
                }

                // The number is dialled even when no owning record was found, and the content then
                // returns to the default state.
                this.ViewModel.CallCommand.Execute(tempNumber);
                ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Button version of the same dial. The button sits in a Grid inside either a TreeViewItem
        /// for a record tree or a ListBoxItem for a flat list, and the two branches differ only in
        /// where the owning record comes from.
        /// </summary>
        private void CallCrmPhoneNumber_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            Button button = sender as Button;
            if (button == null)
                return;

            try
            {
                // The search for the item container starts at the nearest Grid above the button,
                // so the item template must wrap the button in a Grid.
                Grid grid = VisualTreeExtensions.FindVisualParent<Grid>(button);
                TreeViewItem treeViewItem = VisualTreeExtensions.FindVisualAncestor<TreeViewItem>(grid);

                if (treeViewItem != null)
                {
                    // A tree item whose DataContext is not a CrmPhoneNumber throws here, and the
                    // outer catch ends the click without dialling.
                    string tempNumber = (treeViewItem.DataContext as CrmPhoneNumber).PhoneNumber;
                    UIController.Instance.CallOutNumber = tempNumber;

                    try
                    {
                        // get a reference to the owning tree view item
                        ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(treeViewItem);
                        if (owner != null)
                        {
                            CallModelCrmData m = (owner as TreeViewItem).Header as CallModelCrmData;
                            if (m != null)
                            {
                                ViewModel.DialledCallItem = m;
                                ViewModel.CallModelFromCrmCallButton = m;
                                UIController.Instance.CallOutType = m.EntityObjectTypeName;
                                UIController.Instance.CallOutName = m.ID.ToString();
                            }
                        }
                    }
                    catch { }

                    if (ViewModel.DialledCallItem == null)
                    {
                        ViewModel.DialledCallItem = ViewModel.CallModelFromCrmCallButton;
                    }

                    this.ViewModel.CallCommand.Execute(tempNumber);
                    ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
                }
                else
                {
                    // Outside a tree, the list's view model supplies the record through
                    // CallModelFromCrmCallButton.
                    ListBoxItem listBoxItem = VisualTreeExtensions.FindVisualAncestor<ListBoxItem>(grid);
                    // If the button is in neither a tree item nor a list item, listBoxItem is
                    // null, this read throws and the outer catch ends the click without dialling.
                    string tempNumber = (listBoxItem.DataContext as CrmPhoneNumber).PhoneNumber;
                    UIController.Instance.CallOutNumber = tempNumber;

                    try
                    {
                        ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(listBoxItem);
                        if (owner != null)
                        {
                            // The record comes from the owning ListBox's DataContext when that is
                            // a BalloonStandardViewModel, through its CallModelFromCrmCallButton.
                            BalloonStandardViewModel ownerViewModel = (owner as ListBox).DataContext as BalloonStandardViewModel;
                            if (ownerViewModel != null)
                            {
                                CallModelCrmData m = ownerViewModel.CallModelFromCrmCallButton;
                                ViewModel.DialledCallItem = m;
                                ViewModel.CallModelFromCrmCallButton = m;
                                UIController.Instance.CallOutType = m.EntityObjectTypeName;
                                UIController.Instance.CallOutName = m.ID.ToString();
                            }
                        }
                    }
                    catch { }

                    if (ViewModel.DialledCallItem == null)
                    {
                        ViewModel.DialledCallItem = ViewModel.CallModelFromCrmCallButton;
                    }

                    this.ViewModel.CallCommand.Execute(tempNumber);
                    ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Misc contextmenu

        /// <summary>
        /// Evaluates each item's IsEnabled and Visibility converters directly against
        /// ViewModel.SelectedCallItem instead of through the items' own bindings. Runs on every
        /// load of the menu, so the values follow the current selection each time the menu opens.
        /// </summary>
        private void ContextMenu_allCalls_OnLoaded(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)sender;
            foreach (object item in menu.Items)
            {
                MenuItem mi = item as MenuItem;
                if (mi != null)
                {
                    try
                    {
                        if (mi.Tag != null)
                        {
                            // Tag layout: tags[0] holds {converter, parameter} for IsEnabled and
                            // tags[1] the same for Visibility. A slot stays null when the item had
                            // no such binding, and that property is then left alone.
                            object[] tags = mi.Tag as object[];
                            try
                            {
                                // The converter's result is cast straight to bool; a converter
                                // that returns anything else throws into the catch, and IsEnabled
                                // keeps its previous value.
                                if (tags?[0] != null && ((object[])tags[0])[0] != null)
                                    mi.IsEnabled = (bool)((IValueConverter)((object[])tags[0])[0]).Convert(ViewModel.SelectedCallItem, typeof(bool), ((object[])tags[0])[1], System.Globalization.CultureInfo.CurrentCulture);
                            }
                            catch { }
                            try
                            {
                                if (tags?[1] != null && ((object[])tags[1])[0] != null)
                                    mi.Visibility = (Visibility)((IValueConverter)((object[])tags[1])[0]).Convert(ViewModel.SelectedCallItem, typeof(Visibility), ((object[])tags[1])[1], System.Globalization.CultureInfo.CurrentCulture);
                            }
                            catch { }
                        }
                        else if (mi.Tag == null)
                        {
                            try
                            {
                                // On the first load, each item's IsEnabled and Visibility
                                // converters and parameters are saved into Tag as [enabled,
                                // visibility]. From the second opening on, they are evaluated
                                // against the current selection.
                                mi.Tag = new object[2];
                                // GetBindingExpression returns null for a property without a
                                // binding, so an item with no IsEnabled binding keeps a null slot
                                // and is never re-evaluated for it.
                                BindingExpression bindingExpressionEnabled = mi.GetBindingExpression(UIElement.IsEnabledProperty);
                                if (bindingExpressionEnabled != null)
                                {
                                    IValueConverter converter = bindingExpressionEnabled.ParentBinding.Converter;
                                    object parameter = bindingExpressionEnabled.ParentBinding.ConverterParameter;
                                    (mi.Tag as object[])[0] = new object[] { converter, parameter };
                                }
                                bindingExpressionEnabled = mi.GetBindingExpression(UIElement.VisibilityProperty);
                                if (bindingExpressionEnabled != null)
                                {
                                    IValueConverter converterv = mi.GetBindingExpression(UIElement.VisibilityProperty).ParentBinding.Converter;
                                    object parameterv = mi.GetBindingExpression(UIElement.VisibilityProperty).ParentBinding.ConverterParameter;
                                    (mi.Tag as object[])[1] = new object[] { converterv, parameterv };
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Same caching and converter evaluation as ContextMenu_allCalls_OnLoaded, but the
        /// converters receive the selected chat's SelectedPersonItem. With no selected chat, that
        /// read throws inside each try and the item keeps its state.
        /// </summary>
        private void ContextMenu_chatView_OnLoaded(object sender, RoutedEventArgs e)
        {
            ContextMenu menu = (ContextMenu)sender;
            foreach (object item in menu.Items)
            {
                MenuItem mi = item as MenuItem;
                if (mi != null)
                {
                    try
                    {
                        if (mi.Tag != null)
                        {
                            object[] tags = mi.Tag as object[];
                            try
                            {
                                if (tags?[0] != null && ((object[])tags[0])[0] != null)
                                    mi.IsEnabled = (bool)((IValueConverter)((object[])tags[0])[0]).Convert(ViewModel.SelectedChatItem.SelectedPersonItem, typeof(bool), ((object[])tags[0])[1], System.Globalization.CultureInfo.CurrentCulture);
                            }
                            catch { }
                            try
                            {
                                if (tags?[1] != null && ((object[])tags[1])[0] != null)
                                    mi.Visibility = (Visibility)((IValueConverter)((object[])tags[1])[0]).Convert(ViewModel.SelectedChatItem.SelectedPersonItem, typeof(Visibility), ((object[])tags[1])[1], System.Globalization.CultureInfo.CurrentCulture);
                            }
                            catch { }
                        }
                        else if (mi.Tag == null)
                        {
                            try
                            {
                                mi.Tag = new object[2];
                                BindingExpression bindingExpressionEnabled = mi.GetBindingExpression(UIElement.IsEnabledProperty);
                                if (bindingExpressionEnabled != null)
                                {
                                    IValueConverter converter = bindingExpressionEnabled.ParentBinding.Converter;
                                    object parameter = bindingExpressionEnabled.ParentBinding.ConverterParameter;
                                    (mi.Tag as object[])[0] = new object[] { converter, parameter };
                                }
                                bindingExpressionEnabled = mi.GetBindingExpression(UIElement.VisibilityProperty);
                                if (bindingExpressionEnabled != null)
                                {
                                    IValueConverter converterv = mi.GetBindingExpression(UIElement.VisibilityProperty).ParentBinding.Converter;
                                    object parameterv = mi.GetBindingExpression(UIElement.VisibilityProperty).ParentBinding.ConverterParameter;
                                    (mi.Tag as object[])[1] = new object[] { converterv, parameterv };
                                }
                            }
                            catch { }
                        }
                    }
                    catch { }
                }
            }
        }

        #endregion

        #region MyCalls

        /// <summary>
        /// Pins the outer list to the top and routes wheel events from it and from four inner trees
        /// to HandleMouseWheel, which scrolls svMyCalls instead of the element under the mouse.
        /// </summary>
        private void Lync_Scrolled(object sender, RoutedEventArgs e)
        {
            lync.VerticalAlignment = VerticalAlignment.Top;
            // Passing handledEventsToo=true receives wheel events that inner lists already
            // handled, so the outer scroll viewer still scrolls.
            lync.AddHandler(UIElement.MouseWheelEvent, new RoutedEventHandler(HandleMouseWheel), true);

            _tv_watcher.AddHandler(UIElement.MouseWheelEvent, new RoutedEventHandler(HandleMouseWheel), true);
            _tv_all.AddHandler(UIElement.MouseWheelEvent, new RoutedEventHandler(HandleMouseWheel), true);

            _tv_all_watcher.AddHandler(UIElement.MouseWheelEvent, new RoutedEventHandler(HandleMouseWheel), true);
            _tv_all_watcher_keymap.AddHandler(UIElement.MouseWheelEvent, new RoutedEventHandler(HandleMouseWheel), true);
        }

        private void HandleMouseWheel(object sender, RoutedEventArgs arg)
        {
            // The routed arguments are cast to MouseWheelEventArgs, so this handler must only be
            // attached to MouseWheelEvent, as Lync_Scrolled does.
            double delta = ((MouseWheelEventArgs)arg).Delta;
            // The ScrollViewer clamps the requested offset, so at offset 50 a delta of 120 asks
            // for −70 and ends at 0.
            double scrollPos = svMyCalls.VerticalOffset;

            // A positive wheel delta scrolls up, so it is subtracted from the offset. For example,
            // offset 200 with delta 120 gives 80.
            svMyCalls.ScrollToVerticalOffset(scrollPos - delta);
        }

        //Tree
        private void treeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
        }

        //Tree
        private void treeViewItem_selected(object sender, RoutedEventArgs e)
        {
        }

        //Tree
        private void treeViewItem_watcher_selected(object sender, RoutedEventArgs e)
        {
        }

        //Tree
        private void treeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Assigns the record picked from the list to the selected call and returns the balloon to
        /// its default content. A selected item that is not a plugin call is left unassigned, but
        /// the state still resets.
        /// </summary>
        private void lync_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only a non-null selection acts, so clearing the list's selection resets nothing.
            if (((ListBox)(sender)).SelectedItem != null)
            {
                CallModelPluginData t = ViewModel.SelectedCallItem as CallModelPluginData;
                if (t != null)
                {
                    // A selected item that is not a CallModelBase assigns null.
                    t.AssignedData = ((ListBox)(sender)).SelectedItem as CallModelBase;

                    if (UIController.Instance.MaskPhoneNumbers)
                    {
                        // When masking is on, the lookup for the masked phone number record is
                        // copied along with the assignment.
                        t.AssignedData.CF_PhoneNumberLookup = ((((ListBox)(sender)).SelectedItem as CallModelCrmData)).CF_PhoneNumberLookup;
                    }
                }

                ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
            }
        }

        /// <summary>
        /// Chat counterpart: the picked metadata object becomes the assigned object of the selected
        /// chat's selected person, and the content state returns to default.
        /// </summary>
        private void lbChat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ListBox)(sender)).SelectedItem != null)
            {
                // SelectedChatItem must be set here; a null value throws at this read.
                var t = ViewModel.SelectedChatItem.SelectedPersonItem;
                if (t != null)
                {
                    t.AssignedDataObject = ((ListBox)(sender)).SelectedItem as BaseMetaDataObject;
                }
                ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
            }
        }

        //Dropdown Button
        private void BtnOpenSearch_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            // The find popup closes first, then FindInCrm searches for the text in
            // NumberInputTextBox.
            this.Popup_FindCrm.IsOpen = false;
            FindInCrm();
        }

        private void ToggleFindCrmPopup_Click(object sender, RoutedEventArgs e)
        {
            bool isOpen = Popup_FindCrm.IsOpen;
            if (isOpen)
            {
                TabControl_tbxBalloonMenu.Visibility = Visibility.Visible;
                TabControl_tbxBalloon.Visibility = Visibility.Collapsed;
            }
            else
            {
                TabControl_tbxBalloonMenu.Visibility = Visibility.Collapsed;
                TabControl_tbxBalloon.Visibility = Visibility.Visible;
            }
            // The menu tab control is hidden while the find popup is open and shown again when it
            // closes.
            Popup_FindCrm.IsOpen = !isOpen;
        }

        private void TransferFromPopup_Click(object sender, RoutedEventArgs e)
        {
            Popup_FindCrm.IsOpen = false;
            Transfer();
        }

        private void SendDTMFFromPopup_Click(object sender, RoutedEventArgs e)
        {
            Popup_FindCrm.IsOpen = false;
            SendDTMF();
        }

        private void ToggleDialPad_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bool isOpen = DialPadPopup.IsOpen;
            DialPadPopup.IsOpen = !isOpen;
        }

        //CrmSearch Through Crm Engine
        public void FindInCrm()
        {
            // Clearing CrmFindList first makes TabControl_SelectionChanged_1 treat the resolve
            // results as empty until the command fills the list again.
            ViewModel.CrmFindList = null;

            this.ChatsTabItem.IsSelected = true;
            this.ViewModel.FindCrmEntitiesCommand.Execute(NumberInputTextBox.Text);
        }

        // Generic CallButton Handler
        private void alvoriaSplitPhoneButton_Click(object sender, RoutedEventArgs e)
        {
            // The key of the split button's selected item picks the action: the hang-up key runs
            // FindInCrm, the hold-and-answer key sends DTMF and the transfer key runs Transfer.
            // The first two are the same keys _vm_PropertyChanged selects on
            // ConferenceSplitButton. Senders of any other type do nothing.
            if (sender is ALVORIASplitButton)
            {
                // SelectedSplitBoxItem must be set; a key not listed below falls to default and
                // does nothing.
                switch ((sender as ALVORIASplitButton).SelectedSplitBoxItem.Key)
                {
                    case "alvoriaCallDeclineButtonHangUp":
                        FindInCrm();
                        break;
                    case "alvoriaCallDeclineButtonHoldAndAnser":
                        SendDTMF();
                        break;
                    case "triggerCallTransfer":
                        Transfer();
                        break;
                    default:
                        break;
                }
            }
        }

        private void SendDTMF_Click(object sender, RoutedEventArgs e)
        {
            SendDTMF();
        }

        private void SendDTMF()
        {
            // The same typed text is passed to CanExecute and sent as the DTMF digits.
            if (ViewModel.SendDTMFCommand.CanExecute(NumberInputTextBox.Text))
            {
                ViewModel.SendDTMFCommand.Execute(NumberInputTextBox.Text);
                // The input is cleared only when tones were actually sent.
                NumberInputTextBox.Text = string.Empty;
            }
        }

        private void Transfer()
        {
            // An empty box does nothing at all, not even showing the error below.
            if (!string.IsNullOrEmpty(NumberInputTextBox.Text))
            {
                // Transfer needs an active call; without one, an explanatory error is shown and
                // the input is still cleared.
                if (UIController.Instance.LinkedPluginDataManager.ActiveCall != null)
                {
                    // If TransferCommand refuses the text, nothing visible happens, but the box is
                    // still cleared below.
                    if (ViewModel.TransferCommand.CanExecute(NumberInputTextBox.Text))
                    {
                        ViewModel.TransferCommand.Execute(NumberInputTextBox.Text);
                    }
                }
                else
                {
                    Exception transfex = new Exception("Ein bestehender Anruf wird benötigt, um eine Weiterleitung auszuführen! Bitte nutzen Sie die anderen Funktion um einen neuen Anruf zu starten.");
                    ViewModelLocator.MainStatic.ShowException(transfex);
                }

                NumberInputTextBox.Text = string.Empty;
            }
        }
        #endregion

        #region Hyperlinks

        /// <summary>
        /// Opens the link through the shell with its absolute URI; Handled stops the hosting frame
        /// from also navigating to it.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (e != null && e.Uri != null)
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            e.Handled = true;
        }

        private void Hyperlink_for_AfterInsertNumberToPhoneBook(object try_sender, EventArgs e)
        {
            try
            {
                // e must be a ValueChangedArgs whose value is an object array with at least three
                // entries; any other shape throws and is rethrown from the catch below.
                object[] args = (e as ValueChangedArgs).GetValue() as object[];

                CRMSearchDialogWrapper dialog = (CRMSearchDialogWrapper)args[1];
                FrameworkElement origin = (FrameworkElement)args[2];

                // args holds browser, dialog and origin in that order, as packed by the
                // WindowMessageRelay in Keymap_ContextMenuClick.
                var TransferWindowResult = dialog.GetSelectedRecords(args[0]);

                // The number is added only when exactly one record was chosen. Zero or several
                // selections just close the window.
                if (TransferWindowResult != null && TransferWindowResult.Count == 1 && this.ViewModel != null && TransferWindowResult[0] != null)
                {
                    ViewModel.AddNumberToExistingRecordCommand.Execute(TransferWindowResult[0]);
                }

                // The window is found as the browser's direct Parent, which holds for the search
                // window Keymap_ContextMenuClick builds with the browser as its Content.
                WebBrowser wb = args[0] as WebBrowser;

                if (wb != null && wb.Parent != null)
                {
                    Window w = wb.Parent as Window;
                    if (w != null)
                    {
                        w.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //GotoEntity from Balloon Click on Minus-SYMBOL
        private void Hyperlink_RequestNavigatesss(object sender, RoutedEventArgs e)
        {
            // The hyperlink's NavigateUri is opened through the view model's OpenInBrowser,
            // centred. A hyperlink without NavigateUri throws at ToString.
            Hyperlink h = sender as Hyperlink;
            if (h != null)
            {
                this.ViewModel.OpenInBrowser(h.NavigateUri.ToString(), RegistryController.PositionDirection.Center);
            }
        }

        #endregion

        #region Additional Methods

        public void SaveStandardBalloonSize()
        {
            CTIWPFControls.Helper.ResizeHelper.SaveSize(this);
        }

        /// <summary>
        /// Fills CallPluginSplitButton with one item per plugin, keyed by plugin name and showing
        /// the text the localization engine returns for that name.
        /// </summary>
        public void SetRegisterdPlugins(List<CallPluginClass> plugins)
        {
            UIController.Instance.DebugMsgForce("[CTIWPFControls] [BalloonStandard]:SetRegisterdPlugins()");

            try
            {
                // Items are appended, so a second call lists each plugin twice. A null list throws
                // into the catch, which logs the error and leaves the button as it is.
                foreach (CallPluginClass plugin in plugins)
                {
                    UIController.Instance.DebugMsgForce("[CTIWPFControls] [BalloonStandard]:Loaded plugin: " + plugin.PluginName);

                    string dispayText = WPFDynamicLocalization.Engine.LocalizeDictionary.Instance.GetLocalizedObject<string>(plugin.PluginName, plugin.PluginName);

                    // The default plugin is recorded in the view model and preselected in the
                    // split button.
                    if (plugin.IsDefault)
                        UpdateDefaultCallPlugin(plugin.PluginName);

                    // If several plugins are marked as default, the last one becomes the view
                    // model's DefaultCallPlugin, while each of them keeps IsSelected true on its
                    // own item.
                    CallPluginSplitButton.SplitItems.Add(new SplitButtonItem { Key = plugin.PluginName, Content = dispayText, IsSelected = plugin.IsDefault });
                }

                UIController.Instance.DebugMsgForce("[CTIWPFControls] [BalloonStandard]:SetRegisterdPlugins()");
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("[CTIWPFControls] [BalloonStandard]:ERROR SetRegisterdPlugins: " + ex.Message + "  " + ex.StackTrace);
            }
        }

        private void UpdateDefaultCallPlugin(string newDefaultKey)
        {
            ViewModel.DefaultCallPlugin = newDefaultKey;
        }

        #endregion

        #region BalloonContextMenu

        private void ContextButtonClicked(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // The Grid is found by a resolved template-part name starting from the sender; if it
            // or its menu is missing, the click does nothing.
            Grid grid = VisualTreeExtensions.FindNamedTemplateElement(StringResolver.Resolve(-1265904408), sender) as Grid;
            if (grid != null)
            {
                ContextMenu menu = grid.ContextMenu;
                if (menu != null)
                {
                    menu.PlacementTarget = b;
                    menu.Placement = PlacementMode.Bottom;
                    ContextMenuService.SetPlacement(b, PlacementMode.Bottom);
                    // Setting IsOpen opens the menu from code, so a left click shows the same menu
                    // a right click on the grid would.
                    menu.IsOpen = true;
                }
            }
        }

        private void ContextListItemButtonClicked(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // FindVisualParent<ListBoxItem> is dereferenced at once, so the border must sit inside
            // a ListBoxItem; otherwise the click throws.
            Border border = VisualTreeExtensions.FindNamedTemplateElement(StringResolver.Resolve(-1265906497), sender) as Border;
            if (border != null)
            {
                // The context menu belongs to the list item that contains the button's template
                // border.
                ContextMenu menu = VisualTreeExtensions.FindVisualParent<ListBoxItem>(border).ContextMenu;
                if (menu != null)
                {
                    menu.PlacementTarget = b;
                    menu.Placement = PlacementMode.Bottom;
                    ContextMenuService.SetPlacement(b, PlacementMode.Bottom);
                    menu.IsOpen = true;
                }
            }
        }

        private void ContextOpenInActionsClicked(object sender, RoutedEventArgs e)
        {
            try
            {
                Button b = (Button)sender;
                Grid grid = VisualTreeExtensions.FindNamedTemplateElement(StringResolver.Resolve(-1265904408), sender) as Grid;
                if (grid != null)
                {
                    // The grid's DataContext is the call of that row. Any exception here is shown
                    // to the user as a message box with just the exception message.
                    object dtx = grid.DataContext;
                    if (dtx != null && dtx is CallModelPluginData)
                    {
                        CallModelPluginData data = dtx as CallModelPluginData;
                        // Related cases open only for the call that is currently selected.
                        if (data != null && ViewModel.SelectedCallItem == data)
                        {
                            ViewModel.ShowRelatedCasesCommand.Execute(data);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void EnableConMenu(object sender, MouseButtonEventArgs e)
        {
            // The row is the nearest Grid above the clicked element. A row whose DataContext is
            // not a CallModelBase sets SelectedCallItem to null.
            Grid grid = VisualTreeExtensions.FindVisualParent<Grid>(sender as UIElement);
            // Right-clicking a row selects its call first, so context menu actions and converters
            // see that call.
            if (grid != null && this.ViewModel.SelectedCallItem != grid.DataContext)
            {
                this.ViewModel.SelectedCallItem = grid.DataContext as CallModelBase;
            }
        }

        #endregion

        /// <summary>
        /// Comparer for key/value pairs by key. string.CompareTo is culture-sensitive, so non-null
        /// keys sort by the current culture's rules.
        /// </summary>
        private int SortKeys(KeyValuePair<string, string> x, KeyValuePair<string, string> y)
        {
            // Null keys sort before every other key; two nulls compare as equal.
            if (x.Key == null && y.Key == null) return 0;
            else if (x.Key == null) return -1;
            else if (y.Key == null) return 1;
            else return x.Key.CompareTo(y.Key);
        }

        #region BalloonContextMenuActions

        /// <summary>
        /// Returns the assigned record only for a plugin call whose AssignedData is a
        /// CallModelCrmData; anything else, including a null call model, gives null.
        /// </summary>
        private static CallModelCrmData GetAssignedCrmData(CallModelBase callModel)
        {
            CallModelPluginData pluginData = callModel as CallModelPluginData;
            if (pluginData != null && pluginData.AssignedData != null)
                return pluginData.AssignedData as CallModelCrmData;
            return null;
        }

        /// <summary>
        /// params lets callers list the accepted codes inline; a record with code 2 matches the
        /// list 1, 2, 4 but not the list 1, 2 written as 1 only.
        /// </summary>
        private static bool HasEntityTypeCode(CallModelCrmData crmData, params int[] typeCodes)
        {
            // Null data never matches any type code.
            return crmData != null && typeCodes.Contains(crmData.EntityObjectTypeCode);
        }

        // Opens the given crm view and passes the assigned record of the call as target
        private void OpenWithTarget(string viewName, CallModelBase callModel, bool includeRegarding)
        {
            CallModelCrmData crmData = GetAssignedCrmData(callModel);
            // Only type codes 1, 2 and 4 are passed as a target. Any other assigned record, or no
            // record at all, opens the view with no target parameters.
            if (HasEntityTypeCode(crmData, 1, 2, 4))
            {
                // crmData is not null here, because HasEntityTypeCode returned true.
                // PrimaryName.ToString throws when PrimaryName is null.
                var n1 = new KeyValuePair<string, string>("odTargetId", crmData.ID.ToString());
                var n2 = new KeyValuePair<string, string>("odTargetType", crmData.EntityObjectTypeCode.ToString());
                var n3 = new KeyValuePair<string, string>("odTargetName", crmData.PrimaryName.ToString());

                if (includeRegarding)
                {
                    // The three regarding keys come from resolved strings; their values repeat the
                    // target's id, type code and primary name.
                    var m1 = new KeyValuePair<string, string>(StringResolver.Resolve(-1265902408), crmData.ID.ToString());
                    var m2 = new KeyValuePair<string, string>(StringResolver.Resolve(-1265902454), crmData.EntityObjectTypeCode.ToString());
                    var m3 = new KeyValuePair<string, string>(StringResolver.Resolve(-1265902438), crmData.PrimaryName.ToString());
                    // The regarding pairs are passed in the order id, name, type (m1, m3, m2),
                    // which differs from the order in which they are built. The target pairs come
                    // first.
                    ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(viewName), RegistryController.PositionDirection.Center, n1, n2, n3, m1, m3, m2);
                }
                else
                {
                    ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(viewName), RegistryController.PositionDirection.Center, n1, n2, n3);
                }
                return;
            }

            ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(viewName), RegistryController.PositionDirection.Center);
        }

        private static void AddPhoneNumberLookupParameters(List<KeyValuePair<string, string>> parameters, string logicalName, Guid lookupId, string maskedNumber)
        {
            // The masked number and lookup id go into the field pair that belongs to the lookup's
            // entity. Other entities add nothing.
            if (logicalName == StringResolver.Resolve(-1265904967))
            {
                // Each branch adds two pairs: the first carries the masked number and the second
                // the lookup id as a GUID string.
                parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265905080), maskedNumber));
                parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265905097), lookupId.ToString()));
            }
            else if (logicalName == StringResolver.Resolve(-1265904998))
            {
                parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265905142), maskedNumber));
                parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265905175), lookupId.ToString()));
            }
            else if (logicalName == StringResolver.Resolve(-1265905037))
            {
                parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265905204), maskedNumber));
                parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265905234), lookupId.ToString()));
            }
        }

        /// <summary>
        /// Compares the logical name with three resolved names by exact, case-sensitive string
        /// equality; a null name returns false.
        /// </summary>
        private static bool IsContactLeadOrAccount(string logicalName)
        {
            return logicalName == StringResolver.Resolve(-1265902173)
                || logicalName == StringResolver.Resolve(-1265902825)
                || logicalName == StringResolver.Resolve(-1265902843);
        }

        /// <summary>
        /// Dispatches a context-menu choice on a call row by its CommandParameter text. The clicked
        /// MenuItem's DataContext supplies the call model and the number is normalised once; each
        /// branch then opens a CRM page, creates records or starts background work. Any exception
        /// is wrapped with the action name and shown through ShowException.
        /// </summary>
        private void Keymap_ContextMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = e.OriginalSource as MenuItem;
                // Routed clicks from sources that are not MenuItems, and items without a
                // CommandParameter, are ignored.
                if (menuItem == null || menuItem.CommandParameter == null)
                    return;

                // callmodel and dtx read the same DataContext; dtx is non-null only for plugin
                // calls, while callmodel also covers CRM records.
                CallModelBase callmodel = ((FrameworkElement)e.OriginalSource).DataContext as CallModelBase;
                var dtx = ((FrameworkElement)e.OriginalSource).DataContext as CallModelPluginData;

                string PhoneNumber = string.Empty;
                // Direction defaults to incoming when the source is not a plugin call item.
                CallModelPluginData.CallDirectionEnum dir = CallModelPluginData.CallDirectionEnum.Incoming;
                if (dtx != null)
                    dir = dtx.CallDirection;

                if (callmodel != null && callmodel.PhoneNumber != null)
                {
                    // A leading "00" international prefix is swapped for the configured exit code
                    // before the number is used.
                    if (callmodel.PhoneNumber.StartsWith("00"))
                        PhoneNumber = UIController.Instance.ExitCode + callmodel.PhoneNumber.Substring(2);
                    else
                        PhoneNumber = callmodel.PhoneNumber;
                }

                // PhoneNumber stays empty when there is no call model or number. With an exit code
                // of "+", "00441234" would become "+441234", and "0301234" is kept as it is.
                ActionContext context = new ActionContext { Owner = this, CallModel = callmodel, PhoneNumber = PhoneNumber };
                // state bundles what the background actions need, and each branch fills only the
                // fields it uses.
                CallActionState state = new CallActionState { Context = context };

                string action = menuItem.CommandParameter.ToString();

                //Balloon Call Actions
                if (action == ContextMenuAction.OpenInBrowserCallpartner)
                {
                    ViewModel.OpenInBrowser(callmodel, RegistryController.PositionDirection.Center);
                }
                else if (action == ContextMenuAction.TryToIdentify)
                {
                    ViewModel.TryToIdentify(callmodel);
                }
                else if (action == ContextMenuAction.ResolveCrmFounds)
                {
                    ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.CallResolveCrmFoundsState;
                }
                else if (action == StringResolver.Resolve(-1265904453))
                {
                }
                else if (action == ContextMenuAction.ResolveOpenInBrowser)
                {
                    // Opens the object dialog with the assigned record as target when that
                    // record's type code is 1, 2 or 4.
                    OpenWithTarget("OpenInBrowserObjectDialog", callmodel, false);
                }
                else if (action == StringResolver.Resolve(-1265904488))
                {
                    OpenWithTarget(StringResolver.Resolve(-1265904924), callmodel, false);
                }
                else if (action == ContextMenuAction.ResolveNewEmail)
                {
                    // Without a configured external URL, the CRM phone activity form is used.
                    // Otherwise the external page is opened with organisation and user ids.
                    if (String.IsNullOrEmpty(UIController.Instance.KOREurl))
                    {
                        if (dtx != null)
                        {
                            bool createActivity = true;

                            // An activity is only built from the form parameters when the matching
                            // direction's setting is off. When the setting is on, the else branch
                            // creates the phone call record in CRM first and opens it by id.
                            if (dir == CallModelPluginData.CallDirectionEnum.Incoming && RegistryController.Instance.IncomingCallGenerateActivity) createActivity = false;
                            if (dir == CallModelPluginData.CallDirectionEnum.Outgoing && RegistryController.Instance.OutgoingCallGenerateActivity) createActivity = false;
                            if (createActivity)
                            {
                                // The phone activity form's fields are collected as key/value
                                // pairs, with phonenumber added first.
                                List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

                                parameters.Add(new KeyValuePair<string, string>("phonenumber", PhoneNumber));
                                KeyValuePair<string, string> maskingPar = new KeyValuePair<string, string>();

                                // Without masking, AddFromTo is set, and the current CRM user's id
                                // and full name are passed as TargetSID and TargetType.
                                if (!UIController.Instance.MaskPhoneNumbers)
                                {
                                    parameters.Add(new KeyValuePair<string, string>("AddFromTo", "True"));
                                    parameters.Add(new KeyValuePair<string, string>("TargetSID", UIController.Instance.CrmUserObject.ID.ToString()));
                                    parameters.Add(new KeyValuePair<string, string>("TargetType", UIController.Instance.CrmUserObject.FullName));
                                }

                                if (UIController.Instance.MaskPhoneNumbers)
                                {
                                    maskingPar = new KeyValuePair<string, string>("rennevia_phonenumbermaskinfo", WindowsIdentity.GetCurrent().Name);
                                    string maskedNumber = PhoneNumber;
                                    // When masking is on, only the last three digits go into the
                                    // masked field. For example, "0301234567" gives "567". A
                                    // number of three characters or fewer is passed through
                                    // unchanged.
                                    if (PhoneNumber != null && PhoneNumber.Length > 3)
                                        maskedNumber = PhoneNumber.Substring(PhoneNumber.Length - 3);

                                    KeyValuePair<string, string> wildcardparam = new KeyValuePair<string, string>("maskedphone", maskedNumber);
                                    parameters.Add(wildcardparam);
                                    parameters.Add(maskingPar);
                                    parameters.Add(new KeyValuePair<string, string>("rennevia_callingphonenumber", PhoneNumber));

                                    // The assigned record's lookup is preferred over the call's
                                    // own lookup, so at most one pair of lookup fields is added.
                                    if (dtx.AssignedData != null && dtx.AssignedData.CF_PhoneNumberLookup != null)
                                    {
                                        AddPhoneNumberLookupParameters(parameters, dtx.AssignedData.CF_PhoneNumberLookup.LogicalName, dtx.AssignedData.CF_PhoneNumberLookup.Id, maskedNumber);
                                    }
                                    else if (dtx.CF_PhoneNumberLookup != null)
                                    {
                                        AddPhoneNumberLookupParameters(parameters, dtx.CF_PhoneNumberLookup.LogicalName, dtx.CF_PhoneNumberLookup.Id, maskedNumber);
                                    }
                                }

                                // The end time is built by hand as month/day/year hour:minute from
                                // the call's begin time, so it always uses this fixed order
                                // whatever the culture. For example, 5 March 2024 at 14:07 becomes
                                // "3/5/2024 14:7". Minutes are not zero-padded. This line throws
                                // if BeginDateTime has no value.
                                parameters.Add(new KeyValuePair<string, string>("actualend", (dtx.BeginDateTime.Value.Month + "/" + dtx.BeginDateTime.Value.Day + "/" + dtx.BeginDateTime.Value.Year + " " +
                                    dtx.BeginDateTime.Value.Hour + ":" + dtx.BeginDateTime.Value.Minute)));
                                // CRM's directioncode is false for incoming calls and true for
                                // outgoing ones. The check compares the enum name as text.
                                parameters.Add(dtx.CallDirection.ToString() == "Incoming" ? new KeyValuePair<string, string>("directioncode", "False") : new KeyValuePair<string, string>("directioncode", "True"));
                                // Convert.ToInt16 rounds the total minutes to the nearest whole
                                // number, so a 90-second call (1.5 minutes) gives "2". Banker's
                                // rounding applies, so 2.5 minutes gives "2".
                                parameters.Add(new KeyValuePair<string, string>("actualdurationminutes", "" + (Convert.ToInt16(dtx.Duration.TotalMinutes))));

                                // pluginCall is the same object as dtx; it is read as a plugin
                                // call again for its RegardedData below.
                                CallModelPluginData pluginCall = callmodel as CallModelPluginData;
                                CallModelCrmData assigned = GetAssignedCrmData(callmodel);

                                // Only records with type code 1, 2 or 4 add party and regarding
                                // fields; any other call opens the form with the list unsorted.
                                if (HasEntityTypeCode(assigned, 1, 2, 4))
                                {
                                    // Without from/to regarding, the party goes into three
                                    // resolved-key fields: id, type code and primary name.
                                    if (!ServerSettingsController.Instance.UseFromToRegarding)
                                    {
                                        parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265902408), assigned.ID.ToString()));
                                        parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265902454), assigned.EntityObjectTypeCode.ToString()));
                                        parameters.Add(new KeyValuePair<string, string>(StringResolver.Resolve(-1265905296), assigned.PrimaryName.ToString()));
                                    }
                                    else
                                    {
                                        // With from/to regarding on, the party is passed as one
                                        // "id|logical name|primary name" value instead of three
                                        // separate fields. For example, "3f2…|contact|Jane Roe".
                                        string pname = assigned.ID + "|" + assigned.EntityObjectTypeName + "|" + assigned.PrimaryName.ToString();
                                        parameters.Add(new KeyValuePair<string, string>("_to", pname));
                                    }

                                    if (RegistryController.Instance.AutoFillRegarding)
                                    {
                                        // Regarding defaults to the assigned record unless the
                                        // call already has regarded data. Regarded data is cast
                                        // straight to CallModelCrmData, so it must be of that
                                        // type.
                                        if (pluginCall.RegardedData == null)
                                        {
                                            if (!ServerSettingsController.Instance.UseFromToRegarding)
                                            {
                                                parameters.Add(new KeyValuePair<string, string>("odTargetId", assigned.ID.ToString()));
                                                parameters.Add(new KeyValuePair<string, string>("odTargetType", assigned.EntityObjectTypeCode.ToString()));
                                                parameters.Add(new KeyValuePair<string, string>("odTargetName", assigned.PrimaryName.ToString()));
                                            }
                                            else
                                            {
                                                string pname = assigned.ID + "|" + assigned.EntityObjectTypeName + "|" + assigned.PrimaryName.ToString();
                                                parameters.Add(new KeyValuePair<string, string>("_regardingobjectid", pname));
                                            }
                                        }
                                        else
                                        {
                                            CallModelCrmData regarded = (CallModelCrmData)(pluginCall.RegardedData);
                                            if (!ServerSettingsController.Instance.UseFromToRegarding)
                                            {
                                                parameters.Add(new KeyValuePair<string, string>("odTargetId", regarded.ID.ToString()));
                                                parameters.Add(new KeyValuePair<string, string>("odTargetType", regarded.EntityObjectTypeCode.ToString()));
                                                parameters.Add(new KeyValuePair<string, string>("odTargetName", regarded.PrimaryName.ToString()));
                                            }
                                            else
                                            {
                                                string pname = regarded.ID + "|" + regarded.EntityObjectTypeName.ToString() + "|" + regarded.PrimaryName.ToString();
                                                parameters.Add(new KeyValuePair<string, string>("_regardingobjectid", pname));
                                            }
                                        }
                                    }

                                    // When a record is assigned, the parameters are reordered by
                                    // key before the page opens. This puts the regarding and
                                    // target pairs in a stable order next to the phone fields.
                                    // Without a record, the list keeps the order in which the
                                    // values were added.
                                    List<KeyValuePair<string, string>> sortedParameters = new List<KeyValuePair<string, string>>();
                                    foreach (var kvPair in parameters.OrderBy(x => x.Key))
                                    {
                                        sortedParameters.Add(new KeyValuePair<string, string>(kvPair.Key, kvPair.Value));
                                    }

                                    ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl("NewActivityPhone"), sortedParameters, RegistryController.PositionDirection.Center);
                                }
                                else
                                {
                                    ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl("NewActivityPhone"), parameters, RegistryController.PositionDirection.Center);
                                }
                            }
                            else
                            {
                                bool isOutgoingCall = dir == CallModelPluginData.CallDirectionEnum.Outgoing;
                                CallModelPluginData callMD = callmodel as CallModelPluginData;
                                CallModelCrmData crmData = GetAssignedCrmData(callmodel);
                                // The duration is passed in fractional minutes, for example 90
                                // seconds gives 1.5.
                                decimal duration = Convert.ToDecimal(callMD.Duration.TotalMinutes);

                                // The activity is created with the assigned record's id and
                                // logical name, or Guid.Empty and an empty name when there is
                                // none, plus the normalised number and the direction flag; the
                                // remaining text and object arguments stay empty or null.
                                Guid NewActivityPhonecall = ControllerHelper.CreatePhoneCallActivity(string.Empty, string.Empty, crmData != null ? crmData.ID : Guid.Empty,
                                    crmData != null ? crmData.EntityObjectTypeName : string.Empty, string.Empty, string.Empty, PhoneNumber,
                                    isOutgoingCall, null, null, duration);

                                string url = CrmHelper.GetCrmEntityUrl("NewActivityPhone", NewActivityPhonecall);
                                ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Center);
                            }
                        }
                        else
                        {
                            // Without a plugin call there is no call data to fill in, so a blank
                            // phone activity form opens.
                            string url = CrmHelper.GetCrmEntityUrl("NewActivityPhone");
                            ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Center);
                        }
                    }
                    else
                    {
                        // The external URL setting must already contain a query part, because
                        // every parameter below is appended with "&".
                        string url = UIController.Instance.KOREurl;
                        url += "&orgname=" + UIController.Instance.ManagedConnection.InitParameters.OrganisationFriendlyName;
                        url += "&userId=" + UIController.Instance.CrmUserObject.ID.ToString() + "&preview=false";

                        if (dtx != null)
                        {
                            CallModelCrmData userTemp = GetAssignedCrmData(callmodel);
                            // The external page only receives the record when its type code is 1,
                            // 2 or 4 and its logical name is one of the two checked entity names.
                            if (HasEntityTypeCode(userTemp, 1, 2, 4)
                                && (userTemp.EntityObjectTypeName == StringResolver.Resolve(-1265902173) || userTemp.EntityObjectTypeName == StringResolver.Resolve(-1265902843)))
                            {
                                url += "&objectType=" + userTemp.EntityObjectTypeName + "&objectId=" + userTemp.ID + "&preview=false";
                            }
                        }

                        ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Center);
                    }
                }
                else if (action == StringResolver.Resolve(-1265904520))
                {
                    // This entry passes the regarding pairs as well as the target, unlike the
                    // neighbouring entries.
                    OpenWithTarget(StringResolver.Resolve(-1265905393), callmodel, true);
                }
                else if (action == StringResolver.Resolve(-1265904567))
                {
                    OpenWithTarget(StringResolver.Resolve(-1265905389), callmodel, false);
                }
                else if (action == StringResolver.Resolve(-1265904551))
                {
                    CallModelCrmData crmData = GetAssignedCrmData(callmodel);
                    // Case and the following form accept only type codes 1 and 2 as a customer.
                    if (HasEntityTypeCode(crmData, 1, 2))
                    {
                        var n1 = new KeyValuePair<string, string>(StringResolver.Resolve(-1265905434), crmData.EntityObjectTypeCode.ToString());
                        var n2 = new KeyValuePair<string, string>(StringResolver.Resolve(-1265905424), crmData.ID.ToString());

                        // The option set value is read from CRM once and then kept on
                        // UIController. Later cases reuse the cached value without another query.
                        if (!UIController.Instance.OriginCodeOSVValue.HasValue)
                        {
                            UIController.Instance.OriginCodeOSVValue = ControllerHelper.GetOptionSetValue(StringResolver.Resolve(-1265905460), StringResolver.Resolve(-1265905443), StringResolver.Resolve(-1265905496));
                        }

                        // The value is read without a HasValue check, so a lookup that leaves
                        // OriginCodeOSVValue null throws here and the outer catch reports the
                        // action.
                        var n3 = new KeyValuePair<string, string>(StringResolver.Resolve(-1265905443), UIController.Instance.OriginCodeOSVValue.Value.ToString());
                        ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringResolver.Resolve(-1265905460)), RegistryController.PositionDirection.Center, n1, n2, n3);
                    }
                    else
                    {
                        ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringResolver.Resolve(-1265905460)), RegistryController.PositionDirection.Center);
                    }
                }
                else if (action == StringResolver.Resolve(-1265904597))
                {
                    CallModelCrmData crmData = GetAssignedCrmData(callmodel);
                    if (HasEntityTypeCode(crmData, 1, 2))
                    {
                        var n1 = new KeyValuePair<string, string>(StringResolver.Resolve(-1265905434), crmData.EntityObjectTypeCode.ToString());
                        var n2 = new KeyValuePair<string, string>(StringResolver.Resolve(-1265905424), crmData.ID.ToString());
                        // Same customer rule as the case form, without the origin code.
                        ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringResolver.Resolve(-1265905476)), RegistryController.PositionDirection.Center, n1, n2);
                    }
                    else
                    {
                        ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringResolver.Resolve(-1265905476)), RegistryController.PositionDirection.Center);
                    }
                }
                else if (action == StringResolver.Resolve(-1265904634))
                {
                    // CaseCall must be a plugin call; a CRM record or null does nothing.
                    state.CaseCall = callmodel as CallModelPluginData;
                    if (state.CaseCall != null)
                    {
                        try
                        {
                            // NewDemandeB chooses between running ProcessCase directly on the UI
                            // context and the two-step TaskState path.
                            if (UIController.Instance.NewDemandeB)
                            {
                                // ProcessCase runs on the UI synchronization context even when
                                // started as LongRunning, so it can touch WPF objects.
                                Task.Factory.StartNew(new Action<object>(state.ProcessCase), null, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.FromCurrentSynchronizationContext());
                            }
                            else
                            {
                                TaskState taskState = new TaskState();
                                taskState.Transform = new Func<string, string>(state.ProcessCase);
                                taskState.ResultSelector = new Func<string, string>(DelegateCache.Instance.SelectResult);
                                // Start without a scheduler uses TaskScheduler.Current, which in
                                // this UI event handler is the default pool scheduler, so
                                // taskState.Run runs off the UI thread.
                                Task<string> task = new Task<string>(new Func<string>(taskState.Run));
                                // The continuation runs on the UI context after the worker task,
                                // so TaskState can apply ResultSelector to the result on the UI
                                // thread.
                                task.ContinueWith<string>(new Func<Task<string>, string>(taskState.Run), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                                try
                                {
                                    UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265905526));
                                    // Start only schedules the task. Exceptions inside the task do
                                    // not reach this catch; only scheduling failures do.
                                    task.Start();
                                }
                                catch (AggregateException ex)
                                {
                                    UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265902277) + ex.Message + "  " + ex.StackTrace);
                                    foreach (Exception inner in ex.InnerExceptions)
                                    {
                                        UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265905598) + inner.Message + "  " + inner.StackTrace);
                                    }
                                }
                            }
                        }
                        catch (AggregateException)
                        {
                        }
                    }
                }
                else if (action == StringResolver.Resolve(-1265904622))
                {
                    // The configured contact field name is the form key for the number in the
                    // unmasked case below.
                    state.ContactSearchField = UIController.Instance.ContactTop1;
                    if (UIController.Instance.MaskPhoneNumbers)
                    {
                        try
                        {
                            // Masked contacts are searched in the background; an unmasked search
                            // opens the contact form prefilled with the number instead.
                            Task.Factory.StartNew(new Action(state.SearchMaskedContact));
                        }
                        catch (AggregateException)
                        {
                        }
                    }
                    else
                    {
                        ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringResolver.Resolve(-1265902173)), RegistryController.PositionDirection.Center,
                            new KeyValuePair<string, string>(state.ContactSearchField, PhoneNumber));
                    }
                }
                else if (action == StringResolver.Resolve(-1265904671))
                {
                    // Account and lead forms open prefilled: the configured field name is the key
                    // and the normalised number the value.
                    string accountField = UIController.Instance.AccountTop1;
                    ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringResolver.Resolve(-1265902843)), RegistryController.PositionDirection.Center,
                        new KeyValuePair<string, string>(accountField, PhoneNumber));
                }
                else if (action == StringResolver.Resolve(-1265904656))
                {
                    string leadField = UIController.Instance.LeadTop1;
                    ViewModel.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringResolver.Resolve(-1265902825)), RegistryController.PositionDirection.Center,
                        new KeyValuePair<string, string>(leadField, PhoneNumber));
                }
                else if (action == "AddeNumberToPhoneBookToNewExtisingRecord")
                {
                    //open in crm and fill Telephone to choosen entity
                    CallModelPluginData callMD = callmodel as CallModelPluginData;
                    if (callMD != null)
                    {
                        // The raw call number is passed here, not the normalised PhoneNumber built
                        // at the start of this method.
                        ViewModel.AddNumberToPhoneBookCommand.Execute(callMD.PhoneNumber);
                    }
                }
                else if (action == StringResolver.Resolve(-1265904675))
                {
                    // Only plugin calls open the search dialog; for anything else this entry does
                    // nothing.
                    state.SearchDialogCall = callmodel as CallModelPluginData;
                    if (state.SearchDialogCall != null)
                    {
                        try
                        {
                            CrmSearchDialogState dialogState = new CrmSearchDialogState();
                            dialogState.State = state;
                            bool forceIfd = ServerSettingsController.Instance.ForceIFD;
                            string serverName = InitParameterExtensions2.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(ALVORIA.CrmDataProvider.ManagedConnection.Instance.InitParameters, forceIfd);
                            dialogState.Dialog = new CRMSearchDialogWrapper(serverName);
                            dialogState.Browser = new WebBrowser();

                            // The search window is shown non-modally at 650 by 600, so this
                            // handler returns at once and the result arrives later through the
                            // relay.
                            Window searchWindow = new Window();
                            searchWindow.Height = 600d;
                            searchWindow.Width = 650d;
                            searchWindow.Content = dialogState.Browser;

                            dialogState.Parameters = new InitParameters(DPRegistryController.ActiveProfile);
                            // The relay receives browser, dialog and menu item in the order
                            // Hyperlink_for_AfterInsertNumberToPhoneBook unpacks them.
                            dialogState.Relay = new WindowMessageRelay(new object[] { dialogState.Browser, dialogState.Dialog, e.OriginalSource });
                            dialogState.RelayHandler = new EventHandler(dialogState.OnSearchDialogEvent);
                            dialogState.Relay.AddHandler(dialogState.RelayHandler);
                            dialogState.LoadedHandler = new RoutedEventHandler(dialogState.OnSearchDialogEvent);
                            // The dialog state reacts both to window messages and to the browser's
                            // Loaded event through the same handler.
                            dialogState.Browser.Loaded += dialogState.LoadedHandler;

                            searchWindow.Show();
                            searchWindow.Activate();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else if (action == StringResolver.Resolve(-1265904712))
                {
                    if (callmodel != null)
                    {
                        // This action works on CRM records only; a plugin call leaves CrmData null
                        // and nothing happens.
                        state.CrmData = callmodel as CallModelCrmData;
                        if (state.CrmData != null)
                        {
                            state.EntityName = state.CrmData.EntityObjectTypeName;
                            state.EntityTypeCode = state.CrmData.EntityObjectTypeCode;
                            state.EntityId = state.CrmData.ID;
                            // The clipboard text becomes the number to assign. The call's own
                            // number is kept as AssignedPhoneNumber.
                            context.PhoneNumber = Clipboard.GetText();
                            state.AssignedPhoneNumber = callmodel.PhoneNumber;

                            // Only the three names accepted by IsContactLeadOrAccount start the
                            // background assignment; other records do nothing.
                            if (IsContactLeadOrAccount(state.EntityName))
                            {
                                try
                                {
                                    // Assignment runs on a pool thread. Exceptions there are not
                                    // caught by this try block.
                                    Task.Factory.StartNew(new Action(state.AssignClipboardNumber));
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                else if (action == ContextMenuAction.ResolveUnAssignedEntity)
                {
                    // Without masking, the clipboard number is written straight into the first
                    // empty search field of the record. With masking, a separate phone number
                    // record and a phone activity are created instead.
                    if (!UIController.Instance.MaskPhoneNumbers)
                    {
                        try
                        {
                            CrmSaveState saveState = new CrmSaveState();
                            string clipboardNumber = Clipboard.GetText();
                            // callmodel must be a CallModelCrmData; otherwise the as-cast gives
                            // null, the reads below throw, and the catch ends the action without
                            // any message.
                            saveState.EntityId = callmodel.ID;
                            saveState.EntityName = (callmodel as CallModelCrmData).EntityObjectTypeName;
                            saveState.EntityTypeCode = (callmodel as CallModelCrmData).EntityObjectTypeCode;

                            // Only the three entity types checked by IsContactLeadOrAccount can
                            // take the clipboard number.
                            if (!IsContactLeadOrAccount(saveState.EntityName) || String.IsNullOrEmpty(saveState.EntityName))
                                return;

                            // The first search setting for this entity type supplies the candidate
                            // fields, in their configured order.
                            var entitySearchSetting = EntitySearch.Instance.EntitySearchSettingsList.Where(s => s.CrmEntityType == saveState.EntityName).FirstOrDefault();
                            if (entitySearchSetting != null)
                            {
                                List<string> fields = entitySearchSetting.SearchFields.ToList();
                                if (fields != null && fields.Count > 0)
                                {
                                    // Only the configured search fields are retrieved, so a field
                                    // missing from Attributes means it is empty on the record.
                                    var record = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(saveState.EntityName, saveState.EntityId, new ColumnSet(fields.ToArray()));
                                    if (record != null)
                                    {
                                        bool didset = false;
                                        // Only the first search field that is not yet present on
                                        // the record receives the clipboard number. The record is
                                        // updated once and the loop stops. If every field already
                                        // has a value, nothing is written and the message below is
                                        // shown.
                                        foreach (var f in fields)
                                        {
                                            try
                                            {
                                                object value;
                                                if (!record.Attributes.TryGetValue(f, out value))
                                                {
                                                    record.Attributes.Add(f, clipboardNumber);
                                                    UIController.Instance.ManagedConnection.CrmCommunicator.Update(record);
                                                    didset = true;

                                                    var data = new CrmMetaDataObject(record);

                                                    // ... refresh balloon
                                                    foreach (var tempCallModel in ViewModelLocator.MainStatic.CachedCallList)
                                                    {
                                                        // Cached calls are matched by suffix here, so a
                                                        // number ending in the clipboard text is assigned
                                                        // the record. Only calls with no assignment yet are
                                                        // changed.
                                                        if (tempCallModel.AssignedData == null && !String.IsNullOrEmpty(tempCallModel.PhoneNumber) && tempCallModel.PhoneNumber.EndsWith(clipboardNumber))
                                                            tempCallModel.AssignedData = CrmMetaDataHelper.WrappCrmDataObject(data);
                                                    }

                                                    try
                                                    {
                                                        CrmRetrieveState retrieveState = new CrmRetrieveState();
                                                        retrieveState.SaveState = saveState;
                                                        retrieveState.UnassignedCalls = NorreVio.DAL.History.GetUnassignedCalls(clipboardNumber);
                                                        // If the history query returns nothing, the method
                                                        // returns at this point. The remaining search fields
                                                        // are skipped, and no message appears because didset
                                                        // is already true.
                                                        if (retrieveState.UnassignedCalls == null || retrieveState.UnassignedCalls.Entities == null)
                                                            return; // Emptyresult

                                                        // ProcessUnassignedCalls runs on a pool thread with
                                                        // retrieveState, so this handler returns before
                                                        // those calls are updated.
                                                        ThreadPool.QueueUserWorkItem(new WaitCallback(retrieveState.ProcessUnassignedCalls));
                                                    }
                                                    catch { }

                                                    break;
                                                }
                                            }
                                            catch { }
                                        }

                                        // The message is built from resolved text parts around the
                                        // entity name and the clipboard text.
                                        if (!didset)
                                        {
                                            MessageBox.Show(StringResolver.Resolve(-1265905620) + saveState.EntityName.ToUpper() + StringResolver.Resolve(-1265905667) + clipboardNumber + StringResolver.Resolve(-1265905697) + Environment.NewLine + StringResolver.Resolve(-1265905742) + clipboardNumber + StringResolver.Resolve(-1265905882),
                                                StringResolver.Resolve(-1265905867) + saveState.EntityName.ToUpper() + StringResolver.Resolve(-1265905950));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            // The clipboard text is used without any digit check.
                            string lastonlynumberfromcopy = Clipboard.GetText();
                            Guid entityID = callmodel.ID;
                            string tLogicalname = (callmodel as CallModelCrmData).EntityObjectTypeName;

                            if (!IsContactLeadOrAccount(tLogicalname) || String.IsNullOrEmpty(tLogicalname))
                                return;

                            try
                            {
                                // ColumnSet(false) retrieves no attributes; the call only confirms
                                // the record exists and gives an entity to wrap as metadata.
                                var etemp = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(tLogicalname, entityID, new ColumnSet(false));
                                if (etemp != null)
                                {
                                    var data = new CrmMetaDataObject(etemp);

                                    foreach (var tempCallModel in ViewModelLocator.MainStatic.CachedCallList)
                                    {
                                        // In the masked branch, cached calls must equal the
                                        // clipboard text exactly, unlike the suffix match used in
                                        // the unmasked branch.
                                        if (tempCallModel.AssignedData == null && !String.IsNullOrEmpty(tempCallModel.PhoneNumber) && tempCallModel.PhoneNumber.Equals(lastonlynumberfromcopy))
                                            tempCallModel.AssignedData = CrmMetaDataHelper.WrappCrmDataObject(data);
                                    }
                                }
                            }
                            catch
                            {
                            }

                            // The new phone number record is created from the clipboard text and
                            // linked to the record by its id and logical name.
                            Guid newWildcardNumberEntityGuid = ControllerHelper.CreateNewPhoneNumberEntity(lastonlynumberfromcopy, entityID, tLogicalname);
                            // An empty Guid means the phone number record was not created. In that
                            // case no activity is created and no page opens.
                            if (newWildcardNumberEntityGuid != Guid.Empty)
                            {
                                // This keeps the last three characters of the clipboard number, so
                                // "0301234567" gives "567". It throws if the clipboard text is
                                // shorter than three characters; the outer catch then swallows the
                                // error and no activity is created.
                                string ctinamewildcard = lastonlynumberfromcopy.Substring(lastonlynumberfromcopy.Length - 3);

                                // The last three characters are the first argument, the record's
                                // id and logical name are passed twice, the direction flag is
                                // false and the duration is zero.
                                Guid NewActivityPhonecall = ControllerHelper.CreatePhoneCallActivity(ctinamewildcard, string.Empty, entityID,
                                    tLogicalname, entityID.ToString(), tLogicalname, lastonlynumberfromcopy,
                                    false, null, newWildcardNumberEntityGuid.ToString(), decimal.Zero);

                                if (NewActivityPhonecall != Guid.Empty)
                                {
                                    string url = CrmHelper.GetCrmEntityUrl("NewActivityPhone", NewActivityPhonecall);
                                    ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Center);
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                else if (action == ContextMenuAction.ResolveSetClipboard)
                {
                    try
                    {
                        // Clipboard.SetText can fail while another process holds the clipboard, so
                        // one immediate retry is made before the failure is logged.
                        Clipboard.SetText(callmodel.PhoneNumber);
                    }
                    catch
                    {
                        try
                        {
                            Clipboard.SetText(callmodel.PhoneNumber);
                        }
                        catch (Exception cf)
                        {
                            UIController.Instance.DebugMsgForce("Could not wirte number to clipboard: " + callmodel.PhoneNumber, cf.StackTrace);
                        }
                    }
                }
                else if (action == ContextMenuAction.ResolveSyncWindows)
                {
                    try
                    {
                        // UpdateOCEWebResources runs on a pool thread, with the call model
                        // captured by the lambda.
                        Task.Factory.StartNew(() => UpdateOCEWebResources(callmodel));
                    }
                    catch { }
                }
                else if (action == ContextMenuAction.ResolveCallDelete)
                {
                    (callmodel as CallModelPluginData).DeleteCommand.Execute(null);
                }
                else if (action == ContextMenuAction.ResolveCallHold)
                {
                    ViewModel.HoldCommand.Execute(null);
                }
                else if (action == ContextMenuAction.ResolveCallUnHold)
                {
                    // Unhold and blind transfer both read TransferNumberTextBox, not the
                    // NumberInputTextBox that Transfer uses.
                    ViewModel.UnHoldCommand.Execute(TransferNumberTextBox.Text);
                }
                else if (action == ContextMenuAction.ResolveCallTransfer)
                {
                    ViewModel.BlindTransferCommand.Execute(TransferNumberTextBox.Text);
                }
                else if (action == ContextMenuAction.ResolveCallRecord)
                {
                    ViewModel.RecordCommand.Execute(null);
                }
                else
                {
                    // when this method called from allmycallView
                    CallModelPluginData parentOwner = (((FrameworkElement)e.OriginalSource).DataContext as CTIContextMenu).ParentOwner;
                    // In this branch the DataContext is a CTIContextMenu entry, and its
                    // ParentOwner is the call whose menu lists are searched.
                    string entry = menuItem.CommandParameter.ToString();

                    // Entries from the all-my-calls view carry a prefix naming the menu list they
                    // come from. The text after the prefix is matched against EntityName.
                    if (entry.StartsWith("Keymap:"))
                    {
                        // Substring(7) drops the seven-character "Keymap:" prefix, so
                        // "Keymap:task" gives "task", which is then matched against EntityName.
                        entry = entry.Substring(7);

                        CTIContextMenu ctiContextMenuEntry = parentOwner.MyActivitiesMenuItems.Where(c => c.EntityName == entry).FirstOrDefault();
                        if (ctiContextMenuEntry != null)
                        {
                            // The Keymap list asks for parameters with true and the Watcher list
                            // with false; what the flag changes is decided inside CTIContextMenu.
                            List<KeyValuePair<string, string>> parameters = ctiContextMenuEntry.GetKeyValuePairParameters(true);
                            string url = CrmHelper.GetCrmEntityUrl(ctiContextMenuEntry.EntityName);
                            if (parameters != null && parameters.Count > 0)
                            {
                                // With parameters the page opens maximised; without them it opens
                                // centred.
                                this.ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Max, parameters.ToArray());
                            }
                            else
                            {
                                this.ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Center);
                            }
                        }
                    }
                    else if (entry.StartsWith("Watcher:"))
                    {
                        // Substring(8) drops the eight-character "Watcher:" prefix in the same
                        // way.
                        entry = entry.Substring(8);

                        CTIContextMenu ctiContextMenuEntry = parentOwner.MyEntitiesMenuItems.Where(c => c.EntityName == entry).FirstOrDefault();
                        if (ctiContextMenuEntry != null)
                        {
                            List<KeyValuePair<string, string>> parameters = ctiContextMenuEntry.GetKeyValuePairParameters(false);
                            string url = CrmHelper.GetCrmEntityUrl(ctiContextMenuEntry.EntityName);

                            if (parameters != null && parameters.Count > 0)
                            {
                                this.ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Max, parameters.ToArray());
                            }
                            else
                            {
                                this.ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Center);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error names the action in upper case, followed by a resolved suffix; without
                // a menu item, a generic resolved text is used.
                Exception actionException;
                MenuItem menuItem = e.OriginalSource as MenuItem;
                if (menuItem != null && menuItem.CommandParameter != null)
                    actionException = new Exception(menuItem.CommandParameter.ToString().ToUpper() + StringResolver.Resolve(-1265906065), ex);
                else
                    actionException = new Exception(StringResolver.Resolve(-1265906050), ex);

                ViewModelLocator.MainStatic.ShowException(actionException);
            }
        }
        #endregion

        #region Chat Context Menu

        private void ChatPersonContextMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // The person comes from the DataContext of the element that raised Loaded, and the
            // first chat containing that person becomes the selected chat, so the converters in
            // ContextMenu_chatView_OnLoaded see this person.
            MyPersonModel person = ((FrameworkElement)e.OriginalSource).DataContext as MyPersonModel;
            ChatModelBase chat = ViewModel.ChatItems.Where(c => c.MyChatPersons.Count > 0 && c.MyChatPersons.Contains(person)).FirstOrDefault();
            ViewModel.SelectedChatItem = chat;
            // The chat is selected before the person. This throws if no chat contains the person,
            // because SelectedChatItem is then null.
            ViewModel.SelectedChatItem.SelectedPersonItem = person;
        }

        /// <summary>
        /// Dispatches a menu choice for a chat person. The person from the menu item's DataContext
        /// is required, and an unknown action does nothing.
        /// </summary>
        private void ChatPersonContextMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = e.OriginalSource as MenuItem;
                if (menuItem != null && menuItem.CommandParameter != null)
                {
                    MyPersonModel person = ((FrameworkElement)e.OriginalSource).DataContext as MyPersonModel;
                    if (person == null)
                        return;

                    string action = menuItem.CommandParameter.ToString();

                    if (action == ContextMenuAction.OpenInBrowserCallpartner)
                    {
                        // AssignedDataObject must be set; for an unassigned person this throws,
                        // and the outer catch shows the error.
                        ViewModel.OpenInBrowser(person.AssignedDataObject.CrmUrl, RegistryController.PositionDirection.Center);
                    }
                    else if (action == StringResolver.Resolve(-1265906304))
                    {
                        ChatModelBase chat = ViewModel.ChatItems.Where(c => c.MyChatPersons.Count > 0 && c.MyChatPersons.Contains(person)).FirstOrDefault();
                        ViewModel.SelectedChatItem = chat;
                        ViewModel.SelectedChatItem.SelectedPersonItem = person;
                        // lbChat_SelectionChanged assigns a picked object to the
                        // SelectedPersonItem set just above.
                        ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.ChatResolveCrmFoundsState;
                    }
                    else if (action == StringResolver.Resolve(-1265906274))
                    {
                        try
                        {
                            Clipboard.SetText(person.ContactURI);
                        }
                        catch (Exception ex)
                        {
                            UIController.Instance.DebugMsgForce(StringResolver.Resolve(-1265906324) + ex.Message, ex.StackTrace);
                        }
                    }
                    else if (action == StringResolver.Resolve(-1265904622))
                    {
                        try
                        {
                            // The CRM record is created synchronously while the lambda's arguments
                            // are built. Only AssignNewPersonEntity runs later, on the UI context.
                            Task.Factory.StartNew(_ => AssignNewPersonEntity(person, StringResolver.Resolve(-1265902173),
                                ControllerHelper.CreateNewContactEntity(person.ContactURI, RegistryController.Instance.sipContactField)),
                                null, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        catch { }
                    }
                    else if (action == StringResolver.Resolve(-1265904671))
                    {
                        try
                        {
                            // Account variant of the same pattern, using the account entity name
                            // and sipAccountField.
                            Task.Factory.StartNew(_ => AssignNewPersonEntity(person, StringResolver.Resolve(-1265902843),
                                ControllerHelper.CreateNewAccountEntity(person.ContactURI, RegistryController.Instance.sipAccountField)),
                                null, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        catch { }
                    }
                    else if (action == StringResolver.Resolve(-1265904656))
                    {
                        try
                        {
                            // Lead variant of the same pattern, using the lead entity name and
                            // sipLeadField.
                            Task.Factory.StartNew(_ => AssignNewPersonEntity(person, StringResolver.Resolve(-1265902825),
                                ControllerHelper.CreateNewLeadEntity(person.ContactURI, RegistryController.Instance.sipLeadField)),
                                null, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                Exception actionException = new Exception(StringResolver.Resolve(-1265906050), ex);
                ViewModelLocator.MainStatic.ShowException(actionException);
            }
        }

        // Opens the new crm record and assigns it to all unassigned chat persons with the same contact uri
        private void AssignNewPersonEntity(MyPersonModel person, string entityName, Guid entityId)
        {
            // The new record opens first; the chat persons are then linked to it.
            string url = CrmHelper.GetCrmEntityUrl(entityName, entityId);
            ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Center);

            try
            {
                // ColumnSet(false) retrieves only the record's identity, which is enough to wrap
                // it as metadata for the persons.
                Entity entity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(entityName, entityId, new ColumnSet(false));
                if (entity != null)
                {
                    CrmMetaDataObject data = new CrmMetaDataObject(entity);
                    // CachedChatList is walked rather than ChatItems, so matching persons in every
                    // cached chat get the record; within each chat only the first match is set.
                    foreach (ChatModelBase chat in ViewModelLocator.MainStatic.CachedChatList)
                    {
                        // Only persons with the same contact URI and no single or multiple
                        // assignment receive the new record. Persons who already have an
                        // assignment are left as they are.
                        MyPersonModel match = chat.MyChatPersons.Where(c => c.ContactURI == person.ContactURI && c.AssignedDataObject == null && c.MultipleAssignedDataObjects.Count == 0).FirstOrDefault();
                        if (match != null)
                            match.AssignedDataObject = data;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Dispatches chat-level menu choices for the chat in the menu item's DataContext; errors
        /// are wrapped with the action text and shown.
        /// </summary>
        private void ChatContextMenuClick(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem menuItem = e.OriginalSource as MenuItem;
                if (menuItem != null && menuItem.CommandParameter != null)
                {
                    ChatModelBase chat = ((FrameworkElement)e.OriginalSource).DataContext as ChatModelBase;
                    string action = menuItem.CommandParameter.ToString();

                    if (action == StringResolver.Resolve(-1265906427))
                    {
                        // A null chat throws here, and the catch shows the wrapped error.
                        chat.DeleteCommand.Execute(null);
                    }
                    else if (action == StringResolver.Resolve(-1265906412))
                    {
                        if (chat != null)
                        {
                            // The activity is written on the UI context. CreateChatActivity links
                            // every person with an assigned record as regarding.
                            Task.Factory.StartNew(_ => WriteChatActivity(chat), null, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Exception actionException;
                MenuItem menuItem = e.OriginalSource as MenuItem;
                if (menuItem != null && menuItem.CommandParameter != null)
                    actionException = new Exception(menuItem.CommandParameter.ToString() + StringResolver.Resolve(-1265906065), ex);
                else
                    actionException = new Exception(StringResolver.Resolve(-1265906050), ex);

                ViewModelLocator.MainStatic.ShowException(actionException);
            }
        }

        /// <summary>
        /// Title and subject are both the conversation title; the body is the chat's message text.
        /// </summary>
        private static void WriteChatActivity(ChatModelBase chat)
        {
            string title = chat.ConversationTitle;
            string subject = chat.ConversationTitle;
            string messages = chat.Messages;
            List<CrmMetaDataObject> regardingObjects = new List<CrmMetaDataObject>();

            foreach (MyPersonModel person in chat.MyChatPersons)
            {
                if (person.AssignedDataObject != null)
                {
                    // The as-cast adds null for an assigned object that is not a
                    // CrmMetaDataObject.
                    regardingObjects.Add(person.AssignedDataObject as CrmMetaDataObject);
                }
            }

            // An empty id means creation failed, and no browser opens.
            Guid activityId = ControllerHelper.CreateChatActivity(subject, messages, title, regardingObjects, false);
            if (activityId != Guid.Empty)
            {
                ControllerHelper.OpenUrlInInternetExplorer(ControllerHelper.GetChatUrlActivity(activityId.ToString()), RegistryController.PositionDirection.Center, true);
            }
        }

        #endregion

        #region Chat Conversations

        /// <summary>
        /// Double-click and Return both open the conversation of the selected chat without changing
        /// the selection.
        /// </summary>
        private void ChatHistoryListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ListBox listBox = sender as ListBox;
                if (listBox != null)
                {
                    OpenConversation(listBox);
                }
            }
            catch
            {
            }
        }

        private void ChatHistoryListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ListBox listBox = sender as ListBox;
                if (listBox != null)
                {
                    OpenConversation(listBox);
                }
            }
        }

        private void ChatHistoryListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListBox listBox = sender as ListBox;
                if (listBox != null)
                {
                    if (listBox.SelectedItem != null)
                    {
                        // The direct cast throws for an item that is not a chat, and the catch
                        // ignores it.
                        ChatModelBase chat = (ChatModelBase)listBox.SelectedItem;
                        // Selecting a chat clears its attention flag.
                        if (chat.NeedAttention)
                        {
                            chat.NeedAttention = false;
                        }
                    }
                    // Handled is set even when nothing is selected, so the event stops at this
                    // list.
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        private void OpenConversation(ListBox listBox)
        {
            ChatModelBase chat = listBox.SelectedItem as ChatModelBase;
            if (chat != null)
            {
                IntPtr conversationHandle = chat.ConversationHandle;
                string conversationTitle = chat.ConversationTitle;
                // Handle and title are copied before queuing, so the worker thread does not read
                // them from the chat later. The handle list is still read through chat on that
                // thread.
                ThreadPool.QueueUserWorkItem(o => ActivateConversationWindow(conversationHandle, chat.ConversationHandleList, conversationTitle));
            }
        }

        /// <summary>
        /// Runs on a pool thread and uses UI Automation to raise the conversation: first a
        /// container window of a resolved class, then the tab named after the conversation inside
        /// one of the handles, then the conversation window itself. Each step swallows its own
        /// errors, so a missing window leaves focus as it was.
        /// </summary>
        private static void ActivateConversationWindow(IntPtr conversationHandle, List<IntPtr> conversationHandles, string conversationTitle)
        {
            try
            {
                try
                {
                    // This first brings up a top-level window of the given class that has more
                    // than one child of the second class, restoring it if minimized. After that,
                    // the specific conversation tab is selected.
                    foreach (AutomationElement window in AutomationElement.RootElement.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, StringResolver.Resolve(-1265906455))))
                    {
                        try
                        {
                            AutomationElementCollection children = window.FindAll(TreeScope.Children, new PropertyCondition(AutomationElement.ClassNameProperty, StringResolver.Resolve(-1265906473)));
                            if (children != null && children.Count > 1)
                            {
                                try
                                {
                                    // GetCurrentPattern throws when the window has no
                                    // WindowPattern; the catch then skips the restore, but
                                    // SetFocus below still runs.
                                    WindowPattern windowPattern = window.GetCurrentPattern(WindowPattern.Pattern) as WindowPattern;
                                    if (windowPattern.Current.WindowVisualState == WindowVisualState.Minimized)
                                    {
                                        windowPattern.SetWindowVisualState(WindowVisualState.Normal);
                                    }
                                }
                                catch
                                {
                                }
                                window.SetFocus();
                                // Only the first matching container window is raised.
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }

                // FromHandle throws for a handle that no longer refers to a window; the outermost
                // catch absorbs that and skips the tab and focus steps.
                AutomationElement conversationWindow = AutomationElement.FromHandle(conversationHandle);
                if (conversationWindow != null)
                {
                    // conversationHandles is read here on the worker thread; a null list throws
                    // into the outermost catch.
                    foreach (IntPtr handle in conversationHandles)
                    {
                        AutomationElement element = AutomationElement.FromHandle(handle);
                        if (element != null)
                        {
                            try
                            {
                                // The tab is found by its visible name equal to the conversation
                                // title. The first handle whose tree contains a selectable match
                                // wins.
                                AutomationElement conversationTab = element.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.NameProperty, conversationTitle));
                                if (conversationTab != null)
                                {
                                    try
                                    {
                                        SelectionItemPattern selection = conversationTab.GetCurrentPattern(SelectionItemPattern.Pattern) as SelectionItemPattern;
                                        if (selection != null)
                                        {
                                            selection.Select();
                                            break;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    try
                    {
                        WindowPattern windowPattern = conversationWindow.GetCurrentPattern(WindowPattern.Pattern) as WindowPattern;
                        // A minimized window is restored before SetFocus, because focusing alone
                        // does not un-minimize it.
                        if (windowPattern.Current.WindowVisualState == WindowVisualState.Minimized)
                        {
                            windowPattern.SetWindowVisualState(WindowVisualState.Normal);
                        }
                        conversationWindow.SetFocus();
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

        #region Conference

        /// <summary>
        /// Marks the clicked conference value as resolving, then shows the conference resolve list
        /// only if some conference call owns that value. ConferenceResolveList_SelectionChanged
        /// later finds the value by this flag. If no call owns it, IsResolving stays true and no
        /// list is shown.
        /// </summary>
        private void ConferenceResolve_Click(object sender, RoutedEventArgs e)
        {
            ConferenceAttributeValue conferenceValue = (sender as FrameworkElement).DataContext as ConferenceAttributeValue;
            conferenceValue.IsResolving = true;

            if (ViewModel.CallItems.Where(c => c.IsConferenceCall && c.ConferenceValues != null && c.ConferenceValues.Contains(conferenceValue)).FirstOrDefault() != null)
            {
                ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.ConferenceResolveCrmFoundsState;
            }
        }

        private void ConferenceResolveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (((ListBox)sender).SelectedItem != null)
            {
                // The flagged value is looked up on the selected call, so the call that owns it
                // must be SelectedCallItem for the pick to apply.
                CallModelPluginData call = ViewModel.SelectedCallItem as CallModelPluginData;
                if (call != null)
                {
                    // The resolving entry is the one flagged by ConferenceResolve_Click. Only the
                    // first flagged value is updated.
                    ConferenceAttributeValue conferenceValue = call.ConferenceValues.Where(new Func<ConferenceAttributeValue, bool>(DelegateCache.Instance.IsResolvingValue)).FirstOrDefault();
                    if (conferenceValue != null)
                    {
                        // A selected item that is not a CrmMetaDataObject sets Identiy to null,
                        // and the CrmUrl read below then throws.
                        conferenceValue.Identiy = ((ListBox)sender).SelectedItem as CrmMetaDataObject;
                        conferenceValue.HasDuplicates = false;
                        conferenceValue.IsResolving = false;
                        conferenceValue.IsResolved = true;
                        // Url and display value are copied from the chosen CRM object. This is done
                        // after the flags are cleared, so the raise below reports a resolved value.
                        conferenceValue.CrmUrl = conferenceValue.Identiy.CrmUrl;
                        conferenceValue.Value = conferenceValue.Identiy.PrimaryValue;
                        call.RaiseUpdateConfValues(conferenceValue);
                    }
                }
                ViewModel.VisualStateBalloonContent = BalloonStandardViewStates.VisualStateGroupBalloonContentEnum.DefaultState;
            }
        }

        private void ConferenceCreateActivity_Click(object sender, RoutedEventArgs e)
        {
            ConferenceAttributeValue conferenceValue = (sender as FrameworkElement).DataContext as ConferenceAttributeValue;
            if (conferenceValue != null)
            {
                CallModelPluginData call = ViewModel.CallItems.Where(c => c.IsConferenceCall && c.ConferenceValues != null && c.ConferenceValues.Contains(conferenceValue)).FirstOrDefault();
                if (call != null)
                {
                    CrmMetaDataObject identity = conferenceValue.Identiy;
                    // Conference activities record the whole call duration, with the call
                    // direction fixed as incoming.
                    decimal duration = Convert.ToDecimal(call.Duration.TotalMinutes);
                    // An unresolved value passes Guid.Empty and an empty name, so the activity is
                    // created with the participant's number but no linked record.
                    Guid activityId = ControllerHelper.CreatePhoneCallActivity(string.Empty, string.Empty, identity != null ? identity.EntityGuid : Guid.Empty,
                        identity != null ? identity.EntityObjectTypeName : string.Empty, string.Empty, string.Empty, conferenceValue.PhoneNumber,
                        false, null, null, duration);
                    string url = CrmHelper.GetCrmEntityUrl("NewActivityPhone", activityId);
                    ViewModel.OpenInBrowser(url, RegistryController.PositionDirection.Center);
                }
            }
        }

        #endregion

        #region Utilities Method for Balloon WebBrowser Helper
        /// <summary>
        /// Each navigated URL is checked for a known logon page type. Unknown pages keep the
        /// handler attached, so a later redirect to a logon page is still handled.
        /// </summary>
        private void WebBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            LogonPageStructure pageStructure = LogonPageStructure.GetLogonTypeForUrl(e.Uri.ToString());
            if (pageStructure != null)
            {
                // After the logon page is scripted once, the handler detaches so later navigations
                // in the same browser are not processed again.
                pageStructure.ProcessJS(sender, @"GID-8465724414461-07512-PELNELIO-ALVORIA", @"GID-8465724414461-07512-PELNELIO-ALVORIA");
                (sender as WebBrowser).Navigated -= WebBrowser_Navigated;
            }
        }
        #endregion

        #region Action States

        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Single shared instance, whose methods SelectResult and IsResolvingValue are passed
            /// above as Func delegates.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();
        }

        /// <summary>
        /// Carries what every menu action needs: owner control, call model and the normalised
        /// number.
        /// </summary>
        private sealed class ActionContext
        {
            /// <summary>
            /// Holds the normalised number, with a leading "00" replaced by the exit code; the
            /// clipboard assignment action overwrites it with the clipboard text.
            /// </summary>
            public string PhoneNumber;
            public CallModelBase CallModel;
            public BalloonStandard Owner;
        }

        private sealed partial class CallActionState
        {
            /// <summary>
            /// Each action fills its own subset: CaseCall for case creation, ContactSearchField for
            /// the masked contact search, SearchDialogCall for the search dialog, and the entity
            /// fields for the clipboard assignment.
            /// </summary>
            public CallModelPluginData CaseCall;
            public string ContactSearchField;
            public CallModelPluginData SearchDialogCall;
            public string AssignedPhoneNumber;
            public Guid EntityId;
            public int EntityTypeCode;
            public CallModelCrmData CrmData;
            public string EntityName;
            public ActionContext Context;
        }

        private sealed partial class CrmSearchDialogState
        {
            /// <summary>
            /// Holds the search window's browser, dialog wrapper, relay and the handlers attached
            /// to them, so a single object answers both the relay event and the browser's Loaded
            /// event.
            /// </summary>
            public EventHandler RelayHandler;
            public WindowMessageRelay Relay;
            public WebBrowser Browser;
            public CRMSearchDialogWrapper Dialog;
            public InitParameters Parameters;
            public RoutedEventHandler LoadedHandler;
            public CallActionState State;
        }

        private sealed partial class TaskState
        {
            /// <summary>
            /// Both delegates are set before the task starts; TaskState.Run serves as the task body
            /// and as the continuation body.
            /// </summary>
            public Func<string, string> Transform;
            public Func<string, string> ResultSelector;
        }

        private sealed class CrmSaveState
        {
            /// <summary>
            /// Identity of the record that receives the clipboard number, copied from the clicked
            /// CRM row.
            /// </summary>
            public string EntityName;
            public Guid EntityId;
            public int EntityTypeCode;
        }

        private sealed partial class CrmRetrieveState
        {
            /// <summary>
            /// UnassignedCalls is the history query result for the clipboard number, and SaveState
            /// refers back to the record that was just updated.
            /// </summary>
            public EntityCollection UnassignedCalls;
            public CrmSaveState SaveState;
        }

        #endregion
    }
}
