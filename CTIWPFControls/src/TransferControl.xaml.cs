/*
 * A WPF user control that offers blind and consultative call transfer for the active call. Its
 * commands call UIController with either the selected call's number or the number typed into the
 * transfer field. Every transfer goes through the plugin found by the active call's plugin name.
 * Setting ActiveCallItem looks up ActivePlugin and recomputes which transfer buttons are visible.
 * The plugin's consultative-transfer flags gate the commands: a request sets up the consultative
 * call, and the connect command is enabled only while the plugin reports it is ready to execute.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NorreVio.Controller;
using NorreVio.Models;
using Microsoft.Win32;
using CTIWPFControls.Classes;
using ALVORIA.PluginInterfaces.Interfaces;
using NorreVio;
using GalaSoft.MvvmLight.CommandWpf;

namespace CTIWPFControls
{
    public partial class TransferControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {

        #region TransferTime
        /// <summary>
        /// Enabled only when the plugin supports blind transfer and there is a target: a selected
        /// item with a different phone number from the active call, or no selection and a non-blank
        /// typed number.
        /// </summary>
        public RelayCommand TransferBlindCommand { get; private set; }
        /// <summary>
        /// Starts a consultative transfer. It is disabled while the plugin reports a consultative
        /// call active or ready to execute, so it cannot be repeated mid-transfer.
        /// </summary>
        public RelayCommand RequestTransferCallCommand { get; private set; }
        /// <summary>
        /// Completes a consultative transfer. Its enabled state depends on plugin flags, so
        /// OnPropertyChanged asks it to re-query after each notification.
        /// </summary>
        public RelayCommand ConnectTransferCallConsultativeCommand { get; private set; }
        public RelayCommand DropTransferCallCommand { get; private set; }
        /// <summary>
        /// Only OnActiveCallItemPropertyChanged assigns this, from the active call's plugin name;
        /// every command handler dereferences it.
        /// </summary>
        private ILinePlugin activePluginInternal;

        public ILinePlugin ActivePlugin
        {
            get { return activePluginInternal; }
            set { activePluginInternal = value; }
        }

        /// <summary>
        /// Both visibilities start collapsed, so no transfer button shows until
        /// SetTransferVisibilities runs for an active call.
        /// </summary>
        private Visibility transferBlindVisibilityInternal = Visibility.Collapsed;
        private Visibility TransferCallConsultativeVisibilityInternal = Visibility.Collapsed;
        private bool consultativeTransferFlag = false;

        /// <summary>
        /// Raises a change notification only on a real change, so repeated recalculation does not
        /// trigger redundant binding updates.
        /// </summary>
        public Visibility TransferBlindVisibility
        {
            get { return transferBlindVisibilityInternal; }
            set
            {
                if (transferBlindVisibilityInternal != value)
                {
                    transferBlindVisibilityInternal = value;
                    OnPropertyChanged("TransferBlindVisibility");
                }
            }
        }

        public Visibility TransferCallConsultativeVisibility
        {
            get { return TransferCallConsultativeVisibilityInternal; }
            set
            {
                if (TransferCallConsultativeVisibilityInternal != value)
                {
                    TransferCallConsultativeVisibilityInternal = value;
                    OnPropertyChanged("TransferCallConsultativeVisibility");
                }
            }
        }

        /// <summary>
        /// Plain flag with no notification; the constructor sets it to false.
        /// </summary>
        public bool ConsultativeTransferFlag
        {
            get { return consultativeTransferFlag; }
            set { consultativeTransferFlag = value; }
        }

        public TransferControl()
        {
            InitializeComponent();
            //TransferTime commads
            TransferBlindCommand = new RelayCommand(TransferCallAction, bCanTransfer);
            // Each command is paired with a can-execute predicate; MVVM Light's WPF RelayCommand
            // re-evaluates these when WPF suggests a requery, for example after input.
            ConnectTransferCallConsultativeCommand = new RelayCommand(ConnectTransfer, canConnectTransfer);
            RequestTransferCallCommand = new RelayCommand(RequestTransferCallAction, bCanRequestTransferCall);
            ConsultativeTransferFlag = false;
            // Bind datacontext for WPF dependency properties, once the commands the buttons bind
            // to exist.
            this.DataContext = this;


        }
        #endregion



        #region UC

        /// <summary>
        /// The change callback routes to the instance method, which resolves the plugin and
        /// refreshes button visibility.
        /// </summary>
        public static readonly DependencyProperty ActiveCallItemProperty =
           DependencyProperty.Register("ActiveCallItem", typeof(CallModelPluginData), typeof(TransferControl), new PropertyMetadata(OnActiveCallItemPropertyChanged));

        /// <summary>
        /// The selected item, together with FindNumberTextBoxNumber, chooses the transfer target;
        /// its change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty SelectedCallItemProperty =
         DependencyProperty.Register("SelectedCallItem", typeof(NorreVio.Models.CallModelBase), typeof(TransferControl), new PropertyMetadata(OnSelectedCallItemPropertyChanged));

        /// <summary>
        /// Registered without a change callback, so typing into the field does not recompute
        /// visibilities itself.
        /// </summary>
        public static readonly DependencyProperty FindNumberTextBoxNumberProperty =
         DependencyProperty.Register("FindNumberTextBoxNumber", typeof(string), typeof(TransferControl));
        #endregion

        #region Transfer call call operations



        #region DependencyProperties

        public CallModelPluginData ActiveCallItem
        {
            get { return (CallModelPluginData)GetValue(ActiveCallItemProperty); }
            set { SetValue(ActiveCallItemProperty, value); }
        }


        private static void OnActiveCallItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = ((TransferControl)d);
            control.OnActiveCallItemPropertyChanged(e);
        }

        /// <summary>
        /// When the new item is null, ActivePlugin keeps the plugin of the previous call, and the
        /// visibilities are computed against that plugin.
        /// </summary>
        protected virtual void OnActiveCallItemPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != e.NewValue)
            {
                if(ActiveCallItem != null)
                {
                    // The plugin manager resolves the plugin by the name carried on the call, so
                    // each call transfers through its own line plugin.
                    ActivePlugin = UIController.Instance.PluginManager.GetPlugin(ActiveCallItem.CallPluginName);
                }
                // Runs after the plugin lookup so the visibility rules see the new call's plugin.
                SetTransferVisibilities();
            }
        }

        public CallModelBase SelectedCallItem
        {
            get { return (CallModelBase)GetValue(SelectedCallItemProperty); }
            set { SetValue(SelectedCallItemProperty, value); }
        }


        private static void OnSelectedCallItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = ((TransferControl)d);
            control.OnSelectedCallItemPropertyChanged(e);
        }

        protected virtual void OnSelectedCallItemPropertyChanged(DependencyPropertyChangedEventArgs e)
        {

        }


        public string FindNumberTextBoxNumber
        {
            get
            { return (string)GetValue(FindNumberTextBoxNumberProperty); }
            set { SetValue(FindNumberTextBoxNumberProperty, value); }
        }
        #endregion

        /// <summary>
        /// Both branches make the same call, because the connect step needs only the plugin name
        /// and not a target number. The ready flag is cleared even when neither branch matches,
        /// which disables this command again.
        /// </summary>
        private void ConnectTransfer()
        {
            // if user has selected callitem from the list then dial it
            if (SelectedCallItem != null && SelectedCallItem != ActiveCallItem)
            {
                UIController.Instance.ConnectTransferCall(ActiveCallItem.CallPluginName);

            }
            // if no call was selected from list then dial what is written to Transfer-field
            else if (!string.IsNullOrWhiteSpace(FindNumberTextBoxNumber))
            {
                UIController.Instance.ConnectTransferCall(ActiveCallItem.CallPluginName);
            }
            // ActivePlugin is non-null here only because canConnectTransfer requires it before the
            // command can run.
            ActivePlugin.IsReadyToExecuteConsultativeTransfer = false;

        }

        /// <summary>
        /// Both consultative flags are cleared before dialling, so the consultative buttons and
        /// commands leave their in-progress state.
        /// </summary>
        private void TransferCallAction()
        {
            ActivePlugin.IsReadyToExecuteConsultativeTransfer = false;
            ActivePlugin.IsConsultiveTransferCallActive = false;

            // if user has selected callitem from the list then dial it
            if (SelectedCallItem != null && SelectedCallItem != ActiveCallItem)
            {
                UIController.Instance.TransferActiveCall(SelectedCallItem.PhoneNumber, ActiveCallItem.CallPluginName);

            }
            // if no call was selected from list then dial what is written to Transfer-field
            else if (!string.IsNullOrWhiteSpace(FindNumberTextBoxNumber))
            {
                UIController.Instance.TransferActiveCall(FindNumberTextBoxNumber, ActiveCallItem.CallPluginName);
            }
        }

        /// <summary>
        /// Uses the same target choice as TransferCallAction: the selected item first, then the
        /// typed number. It clears the ready flag afterwards, so the connect command stays disabled
        /// until the plugin sets the flag again.
        /// </summary>
        private void RequestTransferCallAction()
        {
            // if user has selected callitem from the list then dial it
            if (SelectedCallItem != null && SelectedCallItem != ActiveCallItem)
            {
                UIController.Instance.RequestTransferCallConsultative(SelectedCallItem.PhoneNumber, ActiveCallItem.CallPluginName);

            }
            // if no call was selected from list then dial what is written to Transfer-field
            else if (!string.IsNullOrWhiteSpace(FindNumberTextBoxNumber))
            {
                UIController.Instance.RequestTransferCallConsultative(FindNumberTextBoxNumber, ActiveCallItem.CallPluginName);
            }
            ActivePlugin.IsReadyToExecuteConsultativeTransfer = false;
        }

        /// <summary>
        /// Example: consultative mode supported, active call not Idle, selected number "200"
        /// against active "100" gives true. If the plugin's consultative call is already active,
        /// the result is false whatever the selection.
        /// </summary>
        private bool bCanRequestTransferCall()
        {
            if(ActivePlugin != null)
            {
                if ((ActivePlugin.IsConsultiveTransferCallActive == true) || (ActivePlugin.IsReadyToExecuteConsultativeTransfer == true))
                {
                    return false;
                }
            }
            // SupportedTransferModes is a flag set, so the mask test passes whenever the
            // consultative bit is among the supported modes.
            if((ActivePlugin != null) && ((ActivePlugin.SupportedTransferModes & SupportedTransferModes.eConsultativeTransfer) == SupportedTransferModes.eConsultativeTransfer))
            {
                // if user has selected callitem from the list then dial it
                if ((SelectedCallItem != null) && (ActiveCallItem != null) 
                        && (ActiveCallItem.CallState != CallModelPluginData.CallStateEnum.Idle) && (SelectedCallItem.PhoneNumber != ActiveCallItem.PhoneNumber))
                {
                    return true;
                }
                // if no call was selected from list then dial what is written to Transfer-field
                else if ((ActivePlugin != null) && (ActiveCallItem != null) && (SelectedCallItem == null) && !string.IsNullOrWhiteSpace(FindNumberTextBoxNumber))
                {
                    return true;
                }
            }
            return false;
        }

        private bool bCanTransfer()
        {
            // Masks the blind bit, so a plugin supporting both modes passes here as well.
            if ((ActivePlugin != null) && ((ActivePlugin.SupportedTransferModes & SupportedTransferModes.Blind) == SupportedTransferModes.Blind))
            {
                // if user has selected callitem from the list then dial it
                if ((SelectedCallItem != null) && (ActiveCallItem != null) && (SelectedCallItem.PhoneNumber != ActiveCallItem.PhoneNumber))
                {
                    return true;
                }
                // if no call was selected from list then dial what is written to Transfer-field
                else if ((ActivePlugin != null) && (ActiveCallItem != null) && (SelectedCallItem == null) && !string.IsNullOrWhiteSpace(FindNumberTextBoxNumber))
                {
                    return true;
                }
            }
            return false;
        }

        private bool canConnectTransfer()
        {
            // All four conditions must hold: a plugin is present, it supports consultative mode,
            // it reports readiness, and there is an active call.
            if ((ActivePlugin != null) && ((ActivePlugin.SupportedTransferModes & SupportedTransferModes.eConsultativeTransfer) == SupportedTransferModes.eConsultativeTransfer) && (ActivePlugin.IsReadyToExecuteConsultativeTransfer == true) && (ActiveCallItem != null))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Visibility rules depend on the plugin name. Plugins with other names leave both
        /// visibilities unchanged, and a null plugin collapses both.
        /// </summary>
        private void SetTransferVisibilities()
        {
            if ((ActivePlugin != null) && (ActivePlugin.PluginName.Equals("Avaya.1CX")))
            {
                // For this plugin, blind transfer is hidden while a consultative call is active,
                // and is shown only when the active number contains the marker text.
                if (((ActivePlugin.SupportedTransferModes & SupportedTransferModes.Blind) == SupportedTransferModes.Blind) && (ActivePlugin.IsConsultiveTransferCallActive == false))
                {
                    if ((ActiveCallItem != null) && (ActiveCallItem.PhoneNumber != null) && (ActiveCallItem.PhoneNumber.Contains("!ID AMBIGUOUS!")))
                    {
                        TransferBlindVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TransferBlindVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    TransferBlindVisibility = Visibility.Collapsed;
                }
                // Consultative transfer is shown whenever it is supported and no consultative call
                // is already active.
                if (((ActivePlugin.SupportedTransferModes & SupportedTransferModes.eConsultativeTransfer) == SupportedTransferModes.eConsultativeTransfer) && (ActivePlugin.IsConsultiveTransferCallActive == false))
                {
                    TransferCallConsultativeVisibility = Visibility.Visible;
                }
                else
                {
                    TransferCallConsultativeVisibility = Visibility.Collapsed;
                }
            }
            // Contact Center Gateway visibilities
            else if ((ActivePlugin != null) && (ActivePlugin.PluginName.Equals("Avaya.CCG")))
            {
                // For this plugin, each button shows when its mode is supported and the active
                // call has a phone number.
                if ((ActivePlugin.SupportedTransferModes & SupportedTransferModes.Blind) == SupportedTransferModes.Blind)
                {
                    if ((ActiveCallItem != null) && (ActiveCallItem.PhoneNumber != null))
                    {
                        TransferBlindVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TransferBlindVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    TransferBlindVisibility = Visibility.Collapsed;
                }
                // When consultative mode is not supported, this branch leaves
                // TransferCallConsultativeVisibility at its previous value.
                if ((ActivePlugin.SupportedTransferModes & SupportedTransferModes.eConsultativeTransfer) == SupportedTransferModes.eConsultativeTransfer)
                {
                    if ((ActiveCallItem != null) && (ActiveCallItem.PhoneNumber != null))
                    {
                        TransferCallConsultativeVisibility = Visibility.Visible;
                    }
                    else
                    {
                        TransferCallConsultativeVisibility = Visibility.Collapsed;
                    }
                }
            }

            // Runs after the name checks, so a missing plugin always ends with both buttons
            // collapsed.
            if (ActivePlugin == null)
            {
                TransferCallConsultativeVisibility = TransferBlindVisibility = Visibility.Collapsed;
            }

        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notification and the connect command's requery happen only when a handler is attached to
        /// PropertyChanged.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                // The connect command's can-execute reads plugin flags that change outside WPF
                // input, so it is re-queried on each visibility notification.
                ConnectTransferCallConsultativeCommand.RaiseCanExecuteChanged();
            }
        }


        #endregion



        #endregion
    }
}
