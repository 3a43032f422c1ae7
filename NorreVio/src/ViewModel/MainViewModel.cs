using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using Hardcodet.Wpf.TaskbarNotification;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Interfaces;
using NorreVio.InfoWindow;
using NorreVio.Models;
using NorreVio.SettingsWindow;
using ALVORIA.PluginInterfaces.Interfaces;
using WPFDynamicLocalization.Engine;

namespace NorreVio.ViewModel
{
    public partial class MainViewModel : ViewModelBase
    {
        object lockObject = new object();

        #region Variables

        #region Popups
        private SettingsWindow.TiSettingsForm _settingsForm;
        private IUserInterfaceCommunication _userInterfaceCommunication;
        private Hardcodet.Wpf.TaskbarNotification.TaskbarIcon _taskbarIconControl;
        /// <summary>
        /// Variable saves the status of the showBHalloonAsync.
        /// Possible values are: "true" if busy (balloon is opening now)
        /// else "false".
        /// This variable prevents that more than one balloon opening is processed at the same time
        /// </summary>
        private bool _isBalloonOpening = false;

        /// <summary>
        /// eigene Exception-Behandlungsklasse
        /// </summary>
        private ExceptionHandling _ExceptionHandlingClass;
        #endregion Popups

        /// <summary>
        /// saves the IFD value, 
        /// if IFD == null CRM-IFD information was never filled.
        /// </summary>
        private bool? _isIFDValue = null;

        /// <summary>
        /// this variable gets true if the application is loaded. It saves the bindung for the GUI in any case
        /// that the init functions in the app.xaml.cs are finished.
        /// </summary>
        private bool _isApplicationLoaded = false;
        /// <summary>
        /// Variable contains the current content of the clipboard
        /// </summary>
        private string _clipbordText = "";

        /// <summary>
        /// manages the string that is dialed by clicking
        /// </summary>
        private string _dialWord = null;

        /// <summary>
        /// Visibility-Variable for Opening By Clicking.
        /// </summary>
        private Visibility _IsPowerDialerVisible = Visibility.Hidden;
        /// <summary>
        /// Visibility-Variable for Do Not Disturb.
        /// </summary>
        private Visibility _IsDNDVisible = Visibility.Hidden;
        /// <summary>
        /// Visibility-Variable for Black Background.
        /// </summary>
        private Visibility _IsOpenRootPageBackgroundVisible = Visibility.Hidden;
        /// <summary>
        /// Visibility-Variable for Disable Personal PhoneBook.
        /// </summary>
        private Visibility _DisablePersonalPhoneBookVisible = Visibility.Hidden;
        /// <summary>
        /// Visibility-Variable for the "user state" label to manage user information.
        /// </summary>
        private Visibility _IsUserStateVisible = Visibility.Hidden;

        private List<ChatModelBase> _cachedChatList = new List<ChatModelBase>();
        private List<CallModelPluginData> _cachedCallList = new List<CallModelPluginData>();
        /// <summary>
        /// opening time for the balloon
        /// </summary>
        private DateTime _balloonOpenSince;
        private PreferredHorizontalTab _preferredHorizontalTab;
        private bool _areChatsEnabled = false;
        /// Managing all Commands.
        private RelayCommand _applicationExitCommand;
        private RelayCommand _applicationRestartCommand;
        private RelayCommand<string> _showBalloonCommand;
        private RelayCommand _commandClipartCall;
        private RelayCommand _showHistoryCommand;
        private RelayCommand _showChatCommand;
        private RelayCommand<List<NorreVio.Classes.ModelPDL.PDList>> _showPredictiveDialerCommand;
        private RelayCommand _showPredictiveDialerCommandManual;
        private RelayCommand _OpenRootPage;
        private RelayCommand _OpenRootPageBackground;
        private RelayCommand _OpenRootPageVisible;
        private RelayCommand _ShowSettingsCommand;
        private RelayCommand _resetPluginsCommand;
        private RelayCommand _DNDCommand;
        private RelayCommand _resetAllPluginsCallsCommand;
        private RelayCommand _showInfoWindowCommand;
        private RelayCommand _showPersonalNumberListCommand;
        private RelayCommand<string> _showPersonalNumberListAddNumberCommand;
        private RelayCommand<bool> _setUserStateCommandInVisible;
        private RelayCommand _setUserStateCommand;

        #endregion Variables

        #region Initialization

        /// <summary>
        /// Standard-Konstruktor.
        /// Alle Events und Funktionen, die am Anfang der App geladen werden, stehen im
        /// App.xaml.cs, wo NorreVio.Controller.PlugInManager initialisiert wird.
        /// Alle Bindungen für den GUI-Elemente werden im MainViewModel-Konstruktor ausgeführt.
        /// Wenn wir hier (im Anzeigedesigner) befinden, muss die 
        /// "IsDesignTimeCreatable"-Eigenschaft auf wahr (true) in der App.xaml.cs gesetzt werden.
        /// </summary>
        public MainViewModel()
        {
            ExceptoinHandlingClass = new ExceptionHandling();

            //Exit Command
            ApplicationExitCommand = new RelayCommand(CommandApplicationExitAction);
            ApplicationRestartCommand = new RelayCommand(CommandApplicationRestart);

            //Command For Balloon
            ShowBalloonCommand = new RelayCommand<string>(CommandShowCallMonitorAction, new Func<string, bool>(CommandShowCallMonitorPredicate));

            // History - Calldata
            ShowHistoryCommand = new RelayCommand(CommandShowHistoryAction
                 , new Func<bool>(CommandShowHistoryPredicate)
                 );

            ShowChatCommand = new RelayCommand(CommandShowChatAction
                , new Func<bool>(CommandShowChatPredicate)
                );

            // The action is an overload that takes the list and opens the predictive dialer. It is
            // not the call monitor, despite the name.
            ShowPredictiveDialerCommand = new RelayCommand<List<NorreVio.Classes.ModelPDL.PDList>>(CommandShowCallMonitorAction, new Func<List<NorreVio.Classes.ModelPDL.PDList>, bool>(CommandShowPredictiveDialer));
            ShowPredictiveDialerCommandManual = new RelayCommand(CommandShowPredictiveDialerAction,
                new Func<bool>(() => UIController.Instance.UsePredictiveDialing)
                );

            //Open CRM-WinClient
            OpenRootPage = new RelayCommand(() => UIController.Instance.OpenRootPage(CrmProcessPosition.ShowRegular)
                , () => UIController.Instance.OpenRootPageVisible
                );
            OpenRootPageBackground = new RelayCommand(() => UIController.Instance.OpenRootPage(CrmProcessPosition.ShowBackground)
                , () => UIController.Instance.OpenRootPageBackgroundVisible
                );
            OpenRootPageVisible = new RelayCommand(() => UIController.Instance.OpenRootPage(CrmProcessPosition.ShowOnTop)
                , () => UIController.Instance.ReallyOpenRootPageVisible
                );

            ShowSettingsCommand = new RelayCommand(CommandShowSettingsAction
                , new Func<bool>(CommandShowSettingsPredicate)
                );

            ShowPersonalNumberListCommand = new RelayCommand(CommandShowPersonalNumberListAction
                , new Func<bool>(CommandShowPersonalNumberListPredicate));

            ShowPersonalNumberListAddNumberCommand = new RelayCommand<string>(CommandShowPersonalNumberListPhonebookAction
                , new Func<string, bool>(CommandShowPersonalNumberListPhonebookPredicate));

            SetUserStateCommand = new RelayCommand(CommandShowSetUserStateAction
                , new Func<bool>(CommandShowSetUserStatePredicate));
            SetUserStateCommandInVisible = new RelayCommand<bool>(SetUserState,
                new Func<bool, bool>(CommandSetUserStateCommandInVisiblePredicate));
            //Clipboard dial command
            CommandClipartCall = new RelayCommand(CommandClipboardCallAction,
                new Func<bool>(CommandClipboardCallPredicate));

            ResetPluginsCommand = new RelayCommand(CommandResetPluginAction
                , new Func<bool>(CommandResetPluginPredicate)
                );

            ResetAllPluginsCallsCommand = new RelayCommand(CommandResetAllPluginsCallsAction
                , new Func<bool>(CommandResetAllPluginsCallsPredicate)
                );

            DNDCommand = new RelayCommand(CommandDNDAction
                , new Func<bool>(CommandDNDPredicate)
                );

            //Command For Help
            ShowInfoWindowCommand =
              new RelayCommand(
                  CommandShowInfoWindowAction
                  );
        }

        #endregion Initialization

        #region Show-Popups Functions

        /// <summary>
        /// gets an instance of the settings window.
        /// </summary>
        /// <returns></returns>
        private TiSettingsForm GetSettingsForm()
        {
            return _settingsForm;
        }

        /// <summary>
        /// sets an instance of the settings window
        /// </summary>
        /// <param name="value"></param>
        private void SetSettingsForm(TiSettingsForm value)
        {
            _settingsForm = value;
        }

        /// <summary>
        /// Gets or sets a bool that indicates wheater the balloon is opening.
        /// </summary>
        public bool IsBalloonOpening { get => _isBalloonOpening; set => _isBalloonOpening = value; }

        /// <summary>
        /// gets a reference to the UserInterface-UI-Class
        /// </summary>
        public IUserInterfaceCommunication UserInterfaceCommunication
        {
            get
            {
                return _userInterfaceCommunication;
            }
            set
            {
                _userInterfaceCommunication = value;
            }
        }

        /// <summary>
        /// Gets a reference to the taskbar control.
        /// </summary>
        public TaskbarIcon TaskbarIconControl
        {
            get
            {
                return _taskbarIconControl;
            }
            set
            {
                _taskbarIconControl = value;
            }
        }

        /// <summary>
        /// Eigene Exception-Behandlungsklasse
        /// </summary>
        public ExceptionHandling ExceptoinHandlingClass { get => _ExceptionHandlingClass; private set => _ExceptionHandlingClass = value; }

        #endregion Show-Popups Functions

        #region GUI Elemente-bindungen Variables

        /// <summary>
        /// returns true if dialing from the clipboard is allowed
        /// </summary>
        public bool isOCErestricted()
        {
            // Despite the name, true means clipboard dialing is allowed. Without a CRM connection
            // it is always false, otherwise only when OCE restrictions are off.
            if (!UIController.Instance.CanConnectCRM)
                return false;

            return !ServerSettingsController.Instance.OCErestrictions;
        }

        /// <summary>
        /// Funktion returns visibility of Opening by clicking
        /// </summary>
        public Visibility IsPowerDialerVisible
        {
            get
            {
                // Hidden is used as the value meaning "not set". While it holds, the visibility
                // comes from the controller, Visible or Collapsed; any other assigned value
                // overrides that.
                if (_IsPowerDialerVisible == Visibility.Hidden)
                {
                    if (UIController.Instance.UsePredictiveDialing)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                    return _IsPowerDialerVisible;
            }
            set
            {
                _IsPowerDialerVisible = value;
                RaisePropertyChanged("IsPowerDialerVisible");
            }
        }

        /// <summary>
        /// Funktion returns visibility of Do Not Disturb
        /// </summary>
        public Visibility IsDNDVisible
        {
            get => _IsDNDVisible;
            set
            {
                _IsDNDVisible = value;
                RaisePropertyChanged("IsDNDVisible");
            }
        }

        /// <summary>
        /// Funktion returns visibility of Black Background
        /// </summary>
        public Visibility IsOpenRootPageBackgroundVisible
        {
            get
            {
                if (_IsOpenRootPageBackgroundVisible == Visibility.Hidden)
                {
                    if (UIController.Instance.OpenRootPageBackgroundVisible)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                    return _IsOpenRootPageBackgroundVisible;
            }
            set
            {
                _IsOpenRootPageBackgroundVisible = value;
                RaisePropertyChanged("IsOpenRootPageBackgroundVisible");
            }
        }

        /// <summary>
        /// Funktion returns visibility of Disable Personal PhoneBook
        /// </summary>
        public Visibility DisablePersonalPhoneBookVisible
        {
            get
            {
                try
                {
                    if (_DisablePersonalPhoneBookVisible == Visibility.Hidden)
                    {
                        if (UIController.Instance.DisablePersonalPhoneBook)
                            return Visibility.Visible;
                        else
                            return Visibility.Collapsed;
                    }
                    else
                        return _DisablePersonalPhoneBookVisible;
                }
                catch
                {
                    _DisablePersonalPhoneBookVisible = Visibility.Visible;
                    return Visibility.Visible;
                }
            }
            set
            {
                _DisablePersonalPhoneBookVisible = value;
                RaisePropertyChanged("DisablePersonalPhoneBookVisible");
            }
        }

        /// <summary>
        /// gets if we are in IFD
        /// </summary>
        public bool IsIFD
        {
            get
            {
                // The connection type is read once and cached. A later change of connection type
                // is not seen.
                if (_isIFDValue.HasValue == false)
                {
                    //take value
                    if (UIController.Instance.ManagedConnection.InitParameters.CrmConnectionType == ALVORIA.CrmDataProvider.Helper.Definitions.eCrmConnectionType.IFD)
                        _isIFDValue = true;
                    else
                        _isIFDValue = false;
                }
                return _isIFDValue.Value;
            }
        }

        /// <summary>
        /// hide or show ifd controls
        /// </summary>
        public Visibility IFDVisibility
        {
            get
            {
                if (IsIFD)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// gets or sets whether the application is loaded. If this property is set we refresh
        /// the state of the commands
        /// </summary>
        public bool IsApplicationLoaded
        {
            get { return _isApplicationLoaded; }
            set
            {
                if (_isApplicationLoaded != value)
                {
                    _isApplicationLoaded = value;
                    RaisePropertyChanged("IsApplicationLoaded");
                    // The predicates depend on this flag, so bound controls are told to re-query
                    // them. This happens only on a real change.
                    RaiseCommandsCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Funktion returns visibility of user state
        /// </summary>
        public Visibility IsUserStateVisible
        {
            get
            {
                if (_IsUserStateVisible == Visibility.Hidden)
                {
                    // While nothing has been assigned, a new UserState is created on every read to
                    // check the installation.
                    UserState us = new UserState();
                    if (us.IsUserStateInstalled())
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
                else
                    return _IsUserStateVisible;
            }
            set
            {
                _IsUserStateVisible = value;
                RaisePropertyChanged("IsUserStateVisible");
            }
        }

        /// <summary>
        /// Funktion returns falsch, wenn das Fenster schon offen ist.
        /// </summary>
        /// <returns></returns>
        private bool CommandShowSettingsPredicate()
        {
            // The command is disabled while a settings form is visible. Without a CRM connection
            // it is always enabled, otherwise only when the setup is not hidden.
            if (GetSettingsForm() != null && GetSettingsForm().Visible)
                return false;

            if (UIController.Instance.CanConnectCRM == false)
                return true;

            return !UIController.Instance.HideSetup;
        }

        /// <summary>
        /// gets and sets the value to the clipboard
        /// </summary>
        public string ClipbordText
        {
            get { return _clipbordText; }
            set
            {
                if (_clipbordText != value)
                {
                    // Line breaks are removed before the text is stored, and the change check
                    // compares the raw incoming value. Setting the same text with a line break
                    // again raises the change notification once more.
                    _clipbordText = value.Replace(Environment.NewLine, string.Empty);
                    RaisePropertyChanged("ClipbordText");
                    RaisePropertyChanged("ClipbordTextFormated");
                }
            }
        }

        /// <summary>
        /// gets the localized dial word
        /// </summary>
        public string DialWord
        {
            get
            {
                // The localized dial word is looked up once and cached. A later change of language
                // is not picked up here.
                if (_dialWord == null)
                    _dialWord = LocalizeDictionary.Instance.GetLocalizedObject<string>("Settings_DialWord", "Settings_DialWord");
                return _dialWord;
            }
        }

        /// <summary>
        /// Gets the Formatted String to dial from clipboard
        /// </summary>
        public string ClipbordTextFormated
        {
            get
            {
                string result = this.ClipbordText;

                string dialWords = DialWord;
                if (!string.IsNullOrEmpty(result))
                {
                    // The text is cut to 20 characters. For example, a 25-character number shows
                    // as the dial word, ": ", its first 20 characters and " ...". A text of up to
                    // 20 characters ends with " ?", and an empty one shows as the dial word
                    // followed by ": ...".
                    if (result.Length > 20)

                    {

                        result = dialWords + ": " + _clipbordText.Substring(0, 20) + " ...";

                    }
                    else
                    {
                        result = dialWords + ": " + _clipbordText + " ?";
                    }

                }
                else
                {
                    result = dialWords + ": ...";
                }

                return result;
            }
        }

        /// <summary>
        /// gets and sets a list of last chats
        /// </summary>
        public List<ChatModelBase> CachedChatList
        {
            get { return _cachedChatList; }
        }

        /// <summary>
        /// gets or sets a list of open calls af all plugins
        /// </summary>
        public List<CallModelPluginData> CachedCallList
        {
            get { return _cachedCallList; }
            set { _cachedCallList = value; }
        }

        /// <summary>
        /// gets or sets the time the balloon opened. If this is under 1 sek we
        /// can ignore the do not popup balloon if tray icon clicked in configuration
        /// </summary>
        public DateTime BalloonOpenSince
        {
            get { return _balloonOpenSince; }
            set { _balloonOpenSince = value; }
        }

        /// <summary>
        /// gets the current standard tab
        /// </summary>
        public PreferredHorizontalTab PreferredHorizontalTab
        {
            get { return _preferredHorizontalTab; }
            set { _preferredHorizontalTab = value; }
        }

        /// <summary>
        /// gets or sets the value if the chat is enabled
        /// </summary>
        public bool AreChatsEnabled
        {
            get { return _areChatsEnabled; }
            set
            {
                _areChatsEnabled = value;
                RaisePropertyChanged("AreChatsEnabled");
            }
        }

        /// <summary>
        /// Command: Exit Application
        /// </summary>
        public RelayCommand ApplicationExitCommand { get => _applicationExitCommand; private set => _applicationExitCommand = value; }

        /// <summary>
        /// Command: Restart Application
        /// </summary>
        public RelayCommand ApplicationRestartCommand { get => _applicationRestartCommand; private set => _applicationRestartCommand = value; }

        /// <summary>
        /// Command: Call Monitor
        /// </summary>
        public RelayCommand<string> ShowBalloonCommand { get => _showBalloonCommand; private set => _showBalloonCommand = value; }


        /// <summary>
        /// Command: Clipboard Call
        /// </summary>
        public RelayCommand CommandClipartCall { get => _commandClipartCall; private set => _commandClipartCall = value; }

        /// <summary>
        /// Command: History
        /// </summary>
        public RelayCommand ShowHistoryCommand { get => _showHistoryCommand; private set => _showHistoryCommand = value; }

        /// <summary>
        /// Command: Chat
        /// </summary>
        public RelayCommand ShowChatCommand { get => _showChatCommand; private set => _showChatCommand = value; }

        /// <summary>
        /// Command: Predictive Dialer
        /// </summary>
        public RelayCommand<List<NorreVio.Classes.ModelPDL.PDList>> ShowPredictiveDialerCommand { get => _showPredictiveDialerCommand; private set => _showPredictiveDialerCommand = value; }

        /// <summary>
        /// Command: Open by clicking
        /// </summary>
        public RelayCommand ShowPredictiveDialerCommandManual { get => _showPredictiveDialerCommandManual; private set => _showPredictiveDialerCommandManual = value; }
        
        /// <summary>
        /// Command: Open CRM-WinClient
        /// </summary>
        public RelayCommand OpenRootPage { get => _OpenRootPage; private set => _OpenRootPage = value; }

        /// <summary>
        /// Command: Open Background
        /// </summary>
        public RelayCommand OpenRootPageBackground { get => _OpenRootPageBackground; private set => _OpenRootPageBackground = value; }

        /// <summary>
        /// Command: Open CRM-WinClient in Front
        /// </summary>
        public RelayCommand OpenRootPageVisible { get => _OpenRootPageVisible; private set => _OpenRootPageVisible = value; }

        /// <summary>
        /// Command: Settings
        /// </summary>
        public RelayCommand ShowSettingsCommand { get => _ShowSettingsCommand; private set => _ShowSettingsCommand = value; }

        /// <summary>
        /// Command: Reset Plugins, for non-softphone users a musthaved command
        /// </summary>
        public RelayCommand ResetPluginsCommand { get => _resetPluginsCommand; private set => _resetPluginsCommand = value; }

        /// <summary>
        /// Command: Do Not Disturb
        /// </summary>
        public RelayCommand DNDCommand { get => _DNDCommand; private set => _DNDCommand = value; }

        /// <summary>
        /// Command: Reset All Calls on Plugins
        /// </summary>
        public RelayCommand ResetAllPluginsCallsCommand { get => _resetAllPluginsCallsCommand; private set => _resetAllPluginsCallsCommand = value; }

        /// <summary>
        /// Command: Help
        /// </summary>
        public RelayCommand ShowInfoWindowCommand { get => _showInfoWindowCommand; private set => _showInfoWindowCommand = value; }

        /// <summary>
        /// Command: Personal number list
        /// </summary>
        public RelayCommand ShowPersonalNumberListCommand { get => _showPersonalNumberListCommand; private set => _showPersonalNumberListCommand = value; }

        /// <summary>
        /// Command: Personal number list - Add Number
        /// </summary>
        public RelayCommand<string> ShowPersonalNumberListAddNumberCommand { get => _showPersonalNumberListAddNumberCommand; private set => _showPersonalNumberListAddNumberCommand = value; }

        /// <summary>
        /// Command: User State Command in Visible
        /// </summary>
        public RelayCommand<bool> SetUserStateCommandInVisible { get => _setUserStateCommandInVisible; private set => _setUserStateCommandInVisible = value; }

        /// <summary>
        /// Command: User State
        /// </summary>
        public RelayCommand SetUserStateCommand { get => _setUserStateCommand; private set => _setUserStateCommand = value; }

        #endregion GUI bindings Variables

        #region Predicates for Command Enabled

        /// <summary>
        /// Get the header for DND if available, or if it is not a DND available plugin
        /// </summary>
        public string DNDHeader
        {
            get
            {
                string result = "ON";
                foreach (ILinePlugin pl in UIController.Instance.PluginManager.RegisteredPlugins)
                {
                    // Only ready plugins whose name starts with the OEM prefix are considered,
                    // compared without regard to case. The first one that has DND set gives "OFF".
                    // If there is no such plugin, the result is "ON".
                    if (pl.PluginName.ToLower().StartsWith(ILinePluginExtension.PluginOEMPrefix.ToLower()) && pl.PluginReady)
                    {
                        if (pl.GetDND())
                        {
                            result = "OFF";
                            break;
                        }
                        else
                        {
                            result = "ON";
                        }
                    }
                }

                return "DND (" + result + ")";
            }
        }

        /// <summary>
        /// Command Predicate, only ready check
        /// </summary>
        /// <returns></returns>
        private bool CommandDNDPredicate()
        {
            // Evaluating the predicate also sets IsDNDVisible as a side effect, so the menu entry
            // shows only while a matching plugin is ready.
            foreach (ILinePlugin pl in UIController.Instance.PluginManager.RegisteredPlugins)
            {
                if (pl.PluginName.ToLower().StartsWith(ILinePluginExtension.PluginOEMPrefix.ToLower()) && pl.PluginReady)
                {
                    this.IsDNDVisible = Visibility.Visible;

                    return true;
                }
            }

            this.IsDNDVisible = Visibility.Collapsed;

            return false;
        }

        /// <summary>
        /// Call monitor can be shown when the application is loaded
        /// </summary>
        private bool CommandShowCallMonitorPredicate(string s)
        {
            return IsApplicationLoaded;
        }

        /// <summary>
        /// History can be shown when the application is loaded
        /// </summary>
        private bool CommandShowHistoryPredicate()
        {
            return IsApplicationLoaded;
        }

        /// <summary>
        /// Chat can be shown when the application is loaded
        /// </summary>
        private bool CommandShowChatPredicate()
        {
            return IsApplicationLoaded;
        }

        /// <summary>
        /// PowerDialler can be shown when connected, enabled and there are entries
        /// </summary>
        private bool CommandShowPredictiveDialer(List<NorreVio.Classes.ModelPDL.PDList> a)
        {
            if (!UIController.Instance.CanConnectCRM)
                return false;

            if (!UIController.Instance.UsePredictiveDialing)
                return false;

            // The predictive dialer is allowed only with a CRM connection, predictive dialing
            // turned on, a non-empty list and a loaded application.
            if (a == null || a.Count <= 0)
                return false;

            if (!IsApplicationLoaded)
                return false;

            return true;
        }

        /// <summary>
        /// Personal number list can be shown when the application is loaded
        /// </summary>
        private bool CommandShowPersonalNumberListPredicate()
        {
            return IsApplicationLoaded;
        }

        /// <summary>
        /// Personal number list can be shown when the application is loaded
        /// </summary>
        private bool CommandShowPersonalNumberListPhonebookPredicate(string a)
        {
            return IsApplicationLoaded;
        }

        /// <summary>
        /// User state can be set when the application is loaded
        /// </summary>
        private bool CommandShowSetUserStatePredicate()
        {
            return IsApplicationLoaded;
        }

        /// <summary>
        /// User state can be set when the application is loaded
        /// </summary>
        private bool CommandSetUserStateCommandInVisiblePredicate(bool a)
        {
            return IsApplicationLoaded;
        }

        /// <summary>
        /// Clipboard call is allowed if not restricted
        /// </summary>
        private bool CommandClipboardCallPredicate()
        {
            return isOCErestricted();
        }

        /// <summary>
        /// Reset plugins only when loaded and connected
        /// </summary>
        private bool CommandResetPluginPredicate()
        {
            if (!IsApplicationLoaded)
                return false;

            return UIController.Instance.CanConnectCRM;
        }

        /// <summary>
        /// Reset all plugin calls only when loaded and connected
        /// </summary>
        private bool CommandResetAllPluginsCallsPredicate()
        {
            if (!IsApplicationLoaded)
                return false;

            return UIController.Instance.CanConnectCRM;
        }

        #endregion Predicates for Command Enabled

        #region Commands

        /// <summary>
        /// Perform toggling when DND if available
        /// </summary>
        private void CommandDNDAction()
        {
            bool dndState = false;

            try
            {

                // Only the first ready OEM plugin is toggled. Its current state is read and then
                // inverted.
                foreach (ILinePlugin pl in UIController.Instance.PluginManager.RegisteredPlugins)
                {
                    if (pl.PluginName.ToLower().StartsWith(ILinePluginExtension.PluginOEMPrefix.ToLower()) && pl.PluginReady)
                    {
                        dndState = pl.GetDND();
                        pl.SetDND(!dndState);
                        break;
                    }
                }

                // The header is read before the change notification is raised. The read value
                // itself is not used.
                string _dummy = ViewModelLocator.MainStatic.DNDHeader;
                RaisePropertyChanged("DNDHeader");
            }
            catch (Exception ex)
            {
                // A failed toggle is reported to the user together with the original exception as
                // its inner exception.
                ShowException(new Exception("Wechsel des DND-Status ist fehlgeschlagen. Bitte andere Dienstplugins prüfen.", ex));
            }
        }

        /// <summary>
        /// the command killing the application
        /// </summary>
        private void CommandApplicationExitAction()
        {
            string softwareDeploy = string.Empty;

            try
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Erstelle Command zum Beenden der Anwendung");

                try
                {
                    softwareDeploy = UIController.Instance.LinkedPluginDataManager.GetSettingsValue("SoftwareDeploy");
                }
                catch
                {
                    softwareDeploy = string.Empty;
                }

                //close balloon in any case
                try
                {
                    if (UserInterfaceCommunication.BalloonInterface.Visible)
                    {
                        UserInterfaceCommunication.BalloonInterface.Close();
                    }
                }
                catch { }

                // Close all plugin windows
                foreach (Window projectWindow in Application.Current.Windows)
                {
                    projectWindow.Close();
                }

                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Anwendung zum Schließen mit allen Fenstern durch!(Funktion: CommandApplicationExitAction() )");
            }
            catch { }

            try
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Versuche Anwendung zu beenden");

                //Shut the Shell off as well. must be set if we close a window
                //before application shutdown
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown();

                // Only the setting value "TRUE", in any letter case, turns on the forced exit. An
                // empty value or a failed read leaves a normal shutdown.
                if (!string.IsNullOrEmpty(softwareDeploy) && !string.IsNullOrWhiteSpace(softwareDeploy) && softwareDeploy.ToUpper().Equals("TRUE"))
                {
                    // Software deployment acitve --> Todesst
                    try
                    {
                        UIController.Instance.DebugMsgForce("Force shutdown - versuche Anwendung zu beenden");
                        Process.GetCurrentProcess().CloseMainWindow();
                        Process.GetCurrentProcess().Close();
                        UIController.Instance.DebugMsgForce("Force shutdown - Anwendung beendet");
                    }
                    catch
                    {
                    }
                    //Todesschuss ...
                    Process.GetCurrentProcess().Kill();
                    UIController.Instance.DebugMsgForce("Force shutdown - Anwendung beendet - Kill() (Todesschuss) erfolgt");
                }
            }
            catch (Exception ex)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("ACHTUNG!\n" + ex.Message);
                //Windows beenden erzwingen -> Todesschuss
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Application Restart Command
        /// </summary>
        private void CommandApplicationRestart()
        {
            try
            {
                try
                {
                    // Close all plugin windows
                    foreach (Window projectWindow in Application.Current.Windows)
                    {
                        projectWindow.Close();
                    }
                }
                catch (Exception)
                {
                    // do nothing
                }
                RestartProcess();
            }
            catch (Exception ex)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("ACHTUNG!\n" + ex.Message + "\n" + ex.StackTrace + "\n" + (ex.InnerException == null ? "" : ex.InnerException.Message));
            }
        }

        /// <summary>
        /// Starts a background worker when the CRM connection is not available
        /// </summary>
        private void TaskSipRegistrationStop()
        {
            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.RunWorkerCompleted += WorkerCompleted;
                worker.DoWork += WorkerDoWork;
                worker.RunWorkerAsync();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// closes an open settings window and shows a new one
        /// </summary>
        private void ShowSettingsFormCommand()
        {
            // The lock serializes the task-pool threads started by CommandShowSettingsAction.
            // ShowDialog blocks inside the lock until the form closes, so a second request waits
            // here instead of opening a second form.
            lock (lockObject)
            {
                if (GetSettingsForm() != null)
                {
                    // The old form may belong to another thread. Close is marshalled through
                    // Invoke when InvokeRequired is true.
                    if (GetSettingsForm().InvokeRequired)
                        GetSettingsForm().Invoke(new Action(GetSettingsForm().Close));
                    else
                        GetSettingsForm().Close();
                }

                SetSettingsForm(new TiSettingsForm(UIController.Instance.PluginManager.AllPlugins));
                GetSettingsForm().BringToFront();
                GetSettingsForm().ShowDialog();
            }
        }

        /// <summary>
        /// Show a custom Balloon
        /// </summary>
        public void ShowCustomBalloon(FrameworkElement ui, PopupAnimation animation, int? xoffset = null, int? yoffset = null)
        {
            try
            {
                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("Versuche Balloon anzuzeigen");
                    UIController.Instance.DebugMsg("Element: " + ui.Name);
                    UIController.Instance.DebugMsg("PopupAnimation: " + animation.ToString());
                }
                this.TaskbarIconControl.ShowCustomBalloon(ui, animation, null, xoffset, yoffset);
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Balloon angezeigt");
            }
            catch (Exception ex)
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("   ACHTUNG Interner Fehler(ShowCustomBalloon): " + ex.Message + "\n\n" + ex.StackTrace);
            }
        }

        public void CloseCustomBalloon()
        {
            this.TaskbarIconControl.CloseBalloon();
        }

        /// <summary>
        /// Shows the powerdialler-function.
        /// </summary>
        private void CommandShowPredictiveDialerAction()
        {
            this.UserInterfaceCommunication.ShowPredictiveDialer();
        }

        /// <summary>
        /// Open the PowerDialler window
        /// </summary>
        /// <param name="a"></param>
        private void CommandShowCallMonitorAction(List<NorreVio.Classes.ModelPDL.PDList> a)
        {
            this.UserInterfaceCommunication.ShowPredictiveDialer(a);
        }

        /// <summary>
        /// Open the history window
        /// </summary>
        private void CommandShowHistoryAction()
        {
            this.UserInterfaceCommunication.ShowHistory();
        }

        /// <summary>
        /// Open the chat window
        /// </summary>
        private void CommandShowChatAction()
        {
            this.UserInterfaceCommunication.ShowChat();
        }

        /// <summary>
        /// raise commands can execute
        /// </summary>
        private void RaiseCommandsCanExecuteChanged()
        {
            if (this.CommandClipartCall != null)
            {
                // The clipboard command is refreshed only when restrictions are off. With
                // restrictions on, its state is not re-queried from here.
                if (ServerSettingsController.Instance.OCErestrictions == false)
                    this.CommandClipartCall.RaiseCanExecuteChanged();
            }
            if (this.ShowBalloonCommand != null)
                this.ShowBalloonCommand.RaiseCanExecuteChanged();
            if (this.ShowHistoryCommand != null)
                this.ShowHistoryCommand.RaiseCanExecuteChanged();
            if (this.ShowSettingsCommand != null)
                this.ShowSettingsCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Show trial version dialog
        /// </summary>
        private void CommandShowInfoWindowAction()
        {
            try
            {
                TrialVersion ww = new TrialVersion();
                ww.Show();
            }
            catch (Exception ex)
            {
                ShowException(new Exception("Anzeigen des Hilfefensters ist fehlgeschlagen.", ex));
                return;
            }
        }

        /// <summary>
        /// Drop all calls
        /// </summary>
        private void CommandResetPluginAction()
        {
            try
            {
                // Unlike the action below, an exception from one plugin stops the loop, and the
                // remaining plugins keep their calls.
                foreach (ILinePlugin plObj in UIController.Instance.PluginManager.RegisteredPlugins)
                {
                    UIController.Instance.DebugMsg("GUI>> Drop all calls for plugin: " + plObj.PluginName);
                    plObj.DropCall();
                }
            }
            catch (Exception ex)
            {
                ShowException(new Exception("Drop Call ist fehlgeschlagen", ex));
                return;
            }

        }

        /// <summary>
        /// Drop all calls
        /// </summary>
        private void CommandResetAllPluginsCallsAction()
        {
            try
            {
                ILinePlugin plObj = null;
                // Each plugin is handled in its own try, so one failing plugin does not stop the
                // others from dropping their calls.
                foreach (ILinePlugin plLocal in UIController.Instance.PluginManager.RegisteredPlugins)
                {
                    plObj = plLocal;
                    try
                    {
                        UIController.Instance.DebugMsg("GUI>> Drop all calls for plugin: " + plObj.PluginName);
                        plObj.DropAllCalls();

                        //für Test
                        bool test = plObj.IsCallActive;

                        UIController.Instance.DebugMsg("GUI>> Drop all calls for plugin: " + plObj.PluginName + " done???");
                    }
                    catch (Exception ex)
                    {
                        UIController.Instance.DebugMsg("ACHTUNG>> Drop all calls for plugin: Fehler gefangen! Info: " + ex.Message);
                    }
                }

                //und jetzt noch bei uns aufräumen?!?
                CallModelPluginData newestCachedCall = this.CachedCallList.Count > 0 ? this.CachedCallList[0] : null;
                if (newestCachedCall != null)
                {
                    if (newestCachedCall.ActualCallState == CallModelPluginData.ActualCallStateEnum.IsActive ||
                        newestCachedCall.ActualCallState == CallModelPluginData.ActualCallStateEnum.IsConnecting)
                    {
                        newestCachedCall.CallState = CallModelPluginData.CallStateEnum.Disconnected;

                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(new Exception("Drop Call ist fehlgeschlagen", ex));
                return;
            }

        }

        /// <summary>
        /// Open the personal number list window
        /// </summary>
        private void CommandShowPersonalNumberListPhonebookAction(string a)
        {
            try
            {
                this.UserInterfaceCommunication.ShowPersonalNumberList(a);
            }
            catch (Exception ex)
            {
                ShowException(new Exception("Anzeigen des Persönliches Telefonues ist fehlgeschlagen.", ex));
                return;
            }
        }

        /// <summary>
        /// Open the personal number list window
        /// </summary>
        private void CommandShowPersonalNumberListAction()
        {
            // A null number opens the personal list without a number to add.
            CommandShowPersonalNumberListPhonebookAction(null);
        }

        /// <summary>
        /// Open the Set User State action
        /// </summary>
        private void CommandShowSetUserStateAction()
        {
            SetUserState(true);
        }

        /// <summary>
        /// Set teh user state, if visible it means it is from gui, else from SetUserState
        /// </summary>
        private void SetUserState(bool visible)
        {
            try
            {
                // true means the request comes from the GUI; otherwise it comes from SetUserState.
                this.UserInterfaceCommunication.SetUserState(visible);
            }
            catch (Exception ex)
            {
                ShowException(new Exception("Anzeigen des Set Userstates ist fehlgeschlagen.", ex));
                return;
            }
        }

        /// <summary>
        /// dials the number from the clipboard
        /// </summary>
        private void CommandClipboardCallAction()
        {
            UIController.Instance.CallNumber(ClipbordText);
        }

        /// <summary>
        /// displays the settings window async
        /// </summary>
        private void CommandShowSettingsAction()
        {
            try
            {
                if (UIController.Instance.CanConnectCRM)
                {
                    // The form is shown on a task-pool thread so the tray thread is not blocked by
                    // ShowDialog. A new form is started only if none exists or the old one reports
                    // FormClosed.
                    if (GetSettingsForm() == null)
                    {
                        Task.Factory.StartNew(() => ShowSettingsFormCommand());
                    }
                    else
                    {
                        try
                        {
                            if (GetSettingsForm().FormClosed == true)
                            {
                                SetSettingsForm(null);
                                Task.Factory.StartNew(() => ShowSettingsFormCommand());
                            }
                        }
                        catch
                        {    
                        }
                    }
                }
                else
                {
                    // When the CRM cannot be reached, the settings form is not opened. A
                    // background worker is started instead.
                    TaskSipRegistrationStop();
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// shows the popup window or balloon with the current caller
        /// </summary>
        /// <param name="param">display mode of the call monitor</param>
        private void CommandShowCallMonitorAction(string param)
        {
            try
            {
                IBalloonInterface balloonInterface = UserInterfaceCommunication.BalloonInterface;
                // "hidden" closes a visible balloon first. The condition below can then see it as
                // closed and show it again.
                if (param == "hidden")
                {
                    if (balloonInterface != null && balloonInterface.Visible)
                        balloonInterface.Close();
                }

                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("-----> Call Monitor Aktiv");
                    UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): Main.IsApplicationLoaded=" + this.IsApplicationLoaded.ToString());
                    UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): Main.IsBalloonOpening=" + this.IsBalloonOpening.ToString());
                    if (balloonInterface != null)
                        UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): CallMonitor.Visible=" + balloonInterface.Visible.ToString());
                    else
                        UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): CallMonitor.Visible=NULL");
                    if (this.TaskbarIconControl != null)
                    {
                        UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): TaskbarIconControl.Visible=" + (this.TaskbarIconControl.CustomBalloon == null ? "NULL" : "YES"));
                        if (this.TaskbarIconControl.CustomBalloon != null)
                            UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): TaskbarIconControl.CustomBalloon.IsOpen=" + this.TaskbarIconControl.CustomBalloon.IsOpen.ToString());
                    }
                    else
                        throw new Exception("   ACHTUNG: TasbarIconControl ist NULL !!! Alert !!!");
                }

                // While attached to the predictive dialer list, display requests are dropped. This
                // happens after the debug output, so logging still shows the state.
                if (UIController.Instance.IsAttachedToPDL)
                    return; // PDL anotiert keine Darstellungsanfragen

                // The balloon is (re)shown only after load, and either when no custom balloon
                // exists and no other opening is in progress, or when a custom balloon exists but
                // is closed or its interface reports it not visible. Otherwise nothing is shown
                // and only a debug line is written.
                if ((this.IsApplicationLoaded && this.TaskbarIconControl.CustomBalloon == null && !this.IsBalloonOpening) ||
                    (this.TaskbarIconControl.CustomBalloon != null
                      && IsApplicationLoaded
                      && (!this.TaskbarIconControl.CustomBalloon.IsOpen || (balloonInterface != null && !balloonInterface.Visible)))
                    )
                {
                    // Set before Show so a second call arriving while this one runs fails the
                    // first branch of the condition above. It is reset below once a custom balloon
                    // exists or when there is no balloon interface. If neither happens, it stays
                    // true and later calls can only enter through the second branch.
                    this.IsBalloonOpening = true;
                    if (balloonInterface != null)
                    {
                        // An open balloon is closed first so the following Show builds it again
                        // with the current call data instead of leaving the old content on screen.
                        if ((this.TaskbarIconControl.CustomBalloon != null && this.TaskbarIconControl.CustomBalloon.IsOpen) || balloonInterface.Visible)
                        {
                            // Update old balloon
                            balloonInterface.Close();
                        }
                        // SetFocus is set before Show, so it is already in place while the balloon
                        // opens.
                        if (param == "window")
                        {
                            UIController.Instance.SetFocus = true;
                        }

                        // Both branches call Show(null) the same way.
                        if (param == "tabSelectedCB")
                        {
                            balloonInterface.Show(null);
                        }
                        else
                        {
                            balloonInterface.Show(null);
                        }

                        if (UIController.Instance.DebugMode)
                            UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): Calling CallMonitor.Show()");
                    }
                    else
                    {
                        this.IsBalloonOpening = false;
                    }


                    // CustomBalloon is read again here because Show may have just created it. Only
                    // then can the popup be activated and the opening flag be cleared.
                    if (this.TaskbarIconControl.CustomBalloon != null)
                    {
                        this.IsBalloonOpening = false;
                        // The "hidden" mode closes the balloon that was just shown. The else-if
                        // below repeats "hidden", but that part is reached only for "window",
                        // because "hidden" is taken by this branch.
                        if (param == "hidden")
                        {
                            // Hide balloons
                            if (balloonInterface != null)
                                balloonInterface.Close();
                        }
                        else if (param == "window" || param == "hidden")
                        {
                            WinApi.ActivatePopup(this.TaskbarIconControl.CustomBalloon);
                            if (UIController.Instance.DebugMode)
                                UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): CallMonitor Activated");

                            if (balloonInterface != null)
                                balloonInterface.SetFocusToInput();
                        }
                    }
                }
                else
                {
                    if (UIController.Instance.DebugMode)
                        UIController.Instance.DebugMsg("   CommandShowCallMonitorAction(): IF NOT Entry!");
                }
            }
            catch (Exception ex)
            {
                ShowException(new Exception("Anzeigen des Aktuellen Gesprächsfensters ist fehlgeschlagen.", ex));
            }
        }

        /// <summary>
        /// logs the exception and shows it to the user
        /// </summary>
        public void ShowException(Exception ex)
        {
            // A null exception is ignored. Up to two levels of inner exceptions are written to the
            // log before the user is shown the error.
            if (ex != null)
            {
                try
                {
                    UIController.Instance.DebugMsgForce("Fehler: " + ex.Message + "\n" + ex.StackTrace);
                    if (ex.InnerException != null)
                    {
                        UIController.Instance.DebugMsgForce("Innerer Fehler: " + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace);
                        if (ex.InnerException.InnerException != null)
                            UIController.Instance.DebugMsgForce("Innerer Fehler (2): " + ex.InnerException.InnerException.Message + "\n" + ex.InnerException.InnerException.StackTrace);
                    }

                    ExceptoinHandlingClass.ShowException(ex);
                }
                catch (Exception displayEx)
                {
                    // If the error display itself fails, a plain message box is the fallback so
                    // the error is not lost.
                    MessageBox.Show("Fehler bei der Fehlerbehandlung: " + displayEx.Message + "\n\n" + displayEx.StackTrace);
                    return;
                }
            }
        }

        /// <summary>
        /// sets the icon of the taskbar control
        /// </summary>
        internal void SetTaskbarIcon()
        {
            // The tray icon comes from a resource packed in the application assembly.
            Stream iconStream = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/TrayIcon.ico")).Stream;
            TaskbarIconControl.Icon = new Icon(iconStream);
        }

        /// <summary>
        /// opens the startup window
        /// </summary>
        internal void OpenStartupWindow()
        {
            try
            {
                if (UIController.Instance.DebugMode)
                    UIController.Instance.DebugMsg("Öffne Startfenster");

                // The startup controller is created and not kept. Its constructor does the work of
                // opening the window.
                new StartupController();
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("Fehler beim Öffnen des Startfensters: " + ex.Message + "\n\n" + ex.StackTrace.ToString());
                ShowException(new Exception("Startfenster konnte nicht geöffnet werden: " + ex.Message, ex));
                return;
            }
        }

        /// <summary>
        /// starts a new instance of the application and shuts this one down
        /// </summary>
        internal void RestartProcess()
        {
            UIController.Instance.DebugMsgForce("Anwendung wird neu gestartet");
            UIController.Instance.DebugMsgForce("Neustart: " + Application.ResourceAssembly.Location);
            // The new instance is started before this one shuts down. Both processes exist for a
            // moment, and the new one gets "-r" as its argument.
            Process.Start(Application.ResourceAssembly.Location, "-r");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// shows a notification balloon at the taskbar icon
        /// </summary>
        public void ShowUserNotify(string title, string message, bool isError)
        {
            try
            {
                // Nothing is shown when user notifications are turned off in the controller.
                if (!UIController.Instance.ShowUserNotifications)
                    return;

                if (string.IsNullOrEmpty(title))
                    title = "TI Client";

                // An "error" title in any letter case is shown as "Fehler".
                if (title.ToLower() == "error")
                    title = "Fehler";

                // An empty message replaces the title, but the check below then stops the balloon
                // from showing at all.
                if (string.IsNullOrEmpty(message))
                    title = "Keine Meldung";

                if (TaskbarIconControl != null && !string.IsNullOrEmpty(message))
                {
                    if (!isError)
                        TaskbarIconControl.ShowBalloonTip(title, message, BalloonIcon.Info);
                    else
                        TaskbarIconControl.ShowBalloonTip(title, message, BalloonIcon.Error);
                }
            }
            catch
            {
            }
        }

        #endregion Commands
    }
}
