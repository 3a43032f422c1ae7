/*
 * Wraps a telephony phone component behind the line-plugin interface, so the host can set up a
 * TAPI line, dial, answer, hold and hang up, and receive call events. The constructor or
 * Initialize creates and configures the phone object and takes an IKDTeleHandler, which supplies
 * settings, logging and popup control; ActivateLine then picks a line by name and records its
 * index in activeLine for later reconnects. Incoming phone events enter HandleKDPhoneEvent, which
 * first drops or parks events for calls other than the active one and then turns the rest into
 * call-state and call-info events through RaiseCallEvent and RaiseCallInfoEvent. Shared state
 * (ActiveCallHandle, waitingState, waitingCalls, the initial caller and called data,
 * callIdentified) is built up across events and cleared by DorroNoEndCTICall or an IDLE event.
 * Setting lookups and line scans run against the handler and phone on each call unless a member
 * caches its result.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Win32;

using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using DorroNo;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.DorroNoWrapper.Controls;
using ALVORIA.DorroNoWrapper.SetupControl;
using ALVORIA.CrmDataProvider.BrimeZa;

namespace ALVORIA.DorroNoWrapper
{
    public partial class DorroNoCtrl : ILinePlugin
    {
        #region defines

        /// <summary>
        /// Delegate types for new-call, log and error notifications. The events declared in this
        /// file use handler types from the plugin interfaces instead.
        /// </summary>
        public delegate void AppNewCallEventHandler();
        public delegate void DorroNoLogEventHandler(string msg);
        public delegate void DorroNoErrorEventHandler(string msg);
        /// <summary>
        /// Static, so it is shared by every instance; WriteEvent raises it with a null sender after
        /// writing the same text to the instance log.
        /// </summary>
        public static event LogEventHandler OnLogMessage;

        /// <summary>
        /// Only the member names matter here: RaiseCallInfoEvent callers prepend the name via
        /// ToString to the display text passed as additionalInfo, so a listener receives, for
        /// example, "CONFERENCE_EVENT_JOINED" followed directly by the stored display info.
        /// </summary>
        internal enum CallEventPrefix
        {
            CONFERENCE_EVENT_JOINED = 1,
            CONFERENCE_EVENT_REMOVED = 2,
            /// <summary>
            /// Used when a parked parallel call is reported as UNKNOWN and is announced as removed
            /// under its negated handle.
            /// </summary>
            PARALLEL_EVENT_REMOVED = 3,
            PARALLEL_PICKEDUP = 4,
        }

        #endregion

        #region Events
        /// <summary>
        /// Raised with the external, range-folded handle when a new call is opened, and with a
        /// negated handle when a parallel call is offered while another call is active.
        /// </summary>
        public event NewCallEventHandler AppNewCall;
        /// <summary>
        /// Raised only through RaiseCallEvent, which sends nothing while Disabled is true.
        /// </summary>
        public event CallStateEventHandler OnCallStateEvent;
        /// <summary>
        /// Raised only through RaiseCallInfoEvent, which swaps the dial replacement text back to
        /// "##" in every field before sending.
        /// </summary>
        public event CallStateInfoEventHandler OnCallStateInfoEvent;
        public event WrapperErrorEventHandler OnError;
        public event LogEventHandler OnLog;
        /// <summary>
        /// Receives user-facing messages, normally translated first in UserMessageHandling;
        /// MakeCall also raises it directly with untranslated text on a first dial failure.
        /// </summary>
        public event NotifyEventHandler OnUserNotify;
        public event CallRecordingHandler CallRecordingEndedEvent;
        public event PluginStateChangedEventHandler OnPluginStateChanged;
        /// <summary>
        /// A handler returns the number to dial, so it can rewrite or replace the number after the
        /// extension part has been cut off.
        /// </summary>
        public event PluginNumberProcessing BeforeDial;
        /// <summary>
        /// Called with a key and a default text and expected to return the text to show; several
        /// properties fall back to the default text when no handler is attached.
        /// </summary>
        public event LocalizedStringRequest OnTranslationRequest;
        /// <summary>
        /// Raised from the IsDefaultInterface setter only on a change from not default to default.
        /// </summary>
        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;
        #endregion

        #region Member Variables
        /// <summary>
        /// The phone component. It stays null if construction fails, and Initialize creates it
        /// again when it is null; many members call it without a null check, so it must exist
        /// before they run.
        /// </summary>
        DorroNo.KDPhone kdPhone;

        /// <summary>
        /// The handler passed to the constructor or to Initialize; most settings come from it, and
        /// log lines, popup prevention and the extension sequence go to it.
        /// </summary>
        private IKDTeleHandler ICT = null;
        /// <summary>
        /// Used only when a number fails the dialing rules, to build the national retry string in
        /// ApplyWindowsCallingRules and ApplyWindowsCallingRulesForced.
        /// </summary>
        private string AreaCode;
        /// <summary>
        /// Data collected for the current call from display, state, connected and negotiated
        /// events. Its CallId ties it to one port or handle, and its OtherCalls holds side and
        /// conference legs. It is cleared when a call ends or goes idle, and taken over when
        /// INITIATED, DIALTONE or INCOMING opens a call.
        /// </summary>
        private PluginCallState waitingState = null;
        /// <summary>
        /// Parked parallel calls keyed by their handle. An OFFERING for a foreign handle adds an
        /// entry; UNKNOWN removes it, and CONNECTED or the recovery step at the top of
        /// HandleKDPhoneEvent promotes it to the active call.
        /// </summary>
        internal Dictionary<int, PluginCallState> waitingCalls = new Dictionary<int, PluginCallState>();

        private bool _disabled = false;
        /// <summary>
        /// Set by SPECIALINFO and cleared by IDLE and DorroNoEndCTICall; while true, caller info is
        /// not raised and INITIATED, DIALTONE and INCOMING do not open a call.
        /// </summary>
        private bool callIdentified = false;
        /// <summary>
        /// Null means the setting has not been read yet; after the first read the cached value is
        /// used for the life of the instance.
        /// </summary>
        private bool? _settingSkipTransMode = null;
        private bool? _settingIgnoreOnConnectedTAPI = null;
        /// <summary>
        /// Zero means no call is active. Depending on the event type it is compared with msgID,
        /// port, handle or param2 to decide whether an event belongs to the active call.
        /// </summary>
        private int activeCallHandle = 0;
        private int ImageOffset = 0;
        /// <summary>
        /// Lazily filled by localTAPIextension; null means not yet read, an empty string means read
        /// but absent or failed.
        /// </summary>
        private string _localTAPIext = null;
        /// <summary>
        /// Lazily filled by RemoveUnwantedTapiValue with the same null and empty-string meaning.
        /// </summary>
        private string _removeUnwantedTapiValue = null;
        /// <summary>
        /// The image resource stream, opened on first use of LyncImage and rewound before every
        /// read.
        /// </summary>
        private Stream icon = null;
        /// <summary>
        /// When a simulation form is attached, MakeCall and AnswerCall notify it after dialing or
        /// answering.
        /// </summary>
        private Form1 sim = null;
        private bool IsDefault = true;

        /// <summary>
        /// Caller text from the last call state event that reached the main switch. A non-empty
        /// value blocks opening a call from a negotiated number, and a connected number equal to it
        /// is skipped.
        /// </summary>
        string ActiveCallId = String.Empty;
        /// <summary>
        /// Index of the line last matched by ActivateLine; it starts at -1 and is reused when the
        /// phone is re-created or reconnected.
        /// </summary>
        int activeLine = -1;
        /// <summary>
        /// First caller text of the current call, first called text and first connected id; all
        /// three are reset to empty when a call ends or goes idle.
        /// </summary>
        string initialCallData_ = String.Empty;
        string initialCalledData_ = String.Empty;
        string acxconnectedCalledID_ = String.Empty;
        /// <summary>
        /// Holds only digits, because the OriginalCalledNumber setter strips every other character.
        /// </summary>
        string originalCalledNumber_ = String.Empty;

        public System.Windows.Forms.Timer hangUpCheckTimer;

        internal PluginCallState WaitingState
        {
            get { return waitingState; }
            set { waitingState = value; }
        }

        public bool IsCallingOut { get; set; }

        public int ImageListOffset
        {
            get { return ImageOffset; }
            set { ImageOffset = value; }
        }

        /// <summary>
        /// Read once from the local settings through the handler; a null value or any exception
        /// gives an empty string, which is cached too, so a failed read is not retried. CS_OFFERING
        /// compares the caller number with it.
        /// </summary>
        public string localTAPIextension
        {
            get
            {
                if (_localTAPIext != null)
                    return _localTAPIext;
                try
                {
                    _localTAPIext = ICT.GetLocalSettingValue("localTAPIextension");
                    if (_localTAPIext == null)
                        _localTAPIext = string.Empty;
                    return _localTAPIext;
                }
                catch
                {
                    _localTAPIext = string.Empty;
                    return _localTAPIext;
                }
            }
        }

        /// <summary>
        /// Follows the same lazy pattern as localTAPIextension, but reads the general settings
        /// rather than the local ones. The ACXCONNECTED case strips this text from called numbers.
        /// </summary>
        public string RemoveUnwantedTapiValue
        {
            get
            {
                if (_removeUnwantedTapiValue != null)
                    return _removeUnwantedTapiValue;
                try
                {
                    _removeUnwantedTapiValue = ICT.GetSettingsValue("RemoveUnwantedTapiValue");
                    if (_removeUnwantedTapiValue == null)
                        _removeUnwantedTapiValue = string.Empty;
                    return _removeUnwantedTapiValue;
                }
                catch
                {
                    _removeUnwantedTapiValue = string.Empty;
                    return _removeUnwantedTapiValue;
                }
            }
        }

        /// <summary>
        /// Written by MakeCall before dialing and read once by the ACXCONNECTED case when TAPI
        /// reports no called number. Regex.Replace throws on a null input, so callers clear it with
        /// string.Empty.
        /// </summary>
        public string OriginalCalledNumber
        {
            get { return originalCalledNumber_; }
            set
            {
                // Every non-digit is removed from the dialled number, so "+49 (30) 12-34" is
                // stored as "493012 34" without the space, that is "49301234".
                Regex rgx = new Regex(@"[^\d]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                originalCalledNumber_ = rgx.Replace(value, string.Empty);
            }
        }

        /// <summary>
        /// Backs the skip-transfer checks in the INITIATED, DIALING and CONNECTED cases; only the
        /// value "true" in any letter case turns it on.
        /// </summary>
        private bool SettingSkipTransferMode()
        {
            if (_settingSkipTransMode.HasValue)
                return _settingSkipTransMode.Value;
            // The setting is read once and cached for the life of the object, so changing it later
            // needs a new instance.
            if (ICT.GetSettingsValue("SkipTransferMode") != null && ICT.GetSettingsValue("SkipTransferMode").ToLower() == "true")
                _settingSkipTransMode = true;
            else
                _settingSkipTransMode = false;
            return _settingSkipTransMode.Value;
        }

        /// <summary>
        /// bool.Parse ignores letter case and surrounding white space, so "True" or " true " enable
        /// it; when enabled, negotiated call parameter events are not handled at all.
        /// </summary>
        public bool SettingIgnoreOnConnectedTAPI
        {
            get
            {
                if (_settingIgnoreOnConnectedTAPI.HasValue)
                    return _settingIgnoreOnConnectedTAPI.Value;
                // A missing or non-boolean value makes bool.Parse throw, which is caught and
                // treated as false. The result is then cached.
                try
                {
                    string val = ICT.GetSettingsValue("IgnoreOnConnectedTAPI");
                    _settingIgnoreOnConnectedTAPI = bool.Parse(val);
                }
                catch
                {
                    _settingIgnoreOnConnectedTAPI = false;
                }
                return _settingIgnoreOnConnectedTAPI.Value;
            }
        }

        /// <summary>
        /// The internal handle of the active call; CallActive and CallHandle derive from it, and
        /// listeners see it through ExternalCallHandle.
        /// </summary>
        public int ActiveCallHandle
        {
            get { return activeCallHandle; }
            set { activeCallHandle = value; }
        }

        /// <summary>
        /// Listeners receive this value whenever RaiseCallEvent gets 0 or RaiseCallInfoEvent gets
        /// null. A handle equal to the maximum is returned unchanged; only larger ones are folded.
        /// </summary>
        public int ExternalCallHandle
        {
            get
            {
                // Handles above the maximum are folded with a modulo, so listeners get a value
                // within range. For example, with the default 131069, a handle of 131070 maps to
                // 1.
                if (activeCallHandle > maxHandles_)
                    return activeCallHandle % maxHandles_;
                return activeCallHandle;
            }
        }

        /// <summary>
        /// Also set by ShowSimulator; while it is non-null, dialing and answering call into the
        /// form.
        /// </summary>
        public Form1 SimulationForm
        {
            get { return sim; }
            set { sim = value; }
        }

        public bool IsDefaultInterface
        {
            get
            { return IsDefault; }
            set
            {
                // Listeners are told only when this plugin changes from not default to default,
                // and they are told before the flag is stored.
                if (IsDefault != value && value == true && OnDefaultPluginChanged != null)
                    OnDefaultPluginChanged(this);
                IsDefault = value;
            }
        }

        private bool consulativeTransferCallActive = false;
        private bool readyToTransferCall = false;
        public bool IsConsultiveTransferCallActive
        {
            get { return consulativeTransferCallActive; }
            set { consulativeTransferCallActive= value; }
        }

        public bool IsReadyToExecuteConsultativeTransfer
        {
            get { return readyToTransferCall; }
            set { readyToTransferCall= value; }
        }
        private bool Chat2013Enabled = false;
        public bool IsChat2013Enabled
        {
            get { return Chat2013Enabled; }
            set { Chat2013Enabled = value; }
        }

        private bool Chat2010Enabled = false;
        public bool IsChat2010Enabled
        {
            get { return Chat2010Enabled; }
            set { Chat2010Enabled = value; }
        }

        #endregion

        #region ILinePlugin interface functions

        #region Settings Controls
        /// <summary>
        /// A new configuration control is built on every call, bound to this instance and the
        /// handler's registry root; its translation requests pass through LocalizeString.
        /// </summary>
        public IPluginConfiguration GetConfigControl()
        {
            ucConfiguration ucConfig = new ucConfiguration(this, ICT.ApplicationRegistryRoot());
            ucConfig.OnTranslationRequest += LocalizeString;
            return ucConfig;
        }
        /// <summary>
        /// Null means readiness has not been decided; once set, PluginReady returns the cached
        /// value without touching the line again.
        /// </summary>
        bool? _pluginReady = null;
        /// <summary>
        /// Reads the stored line name from the handler and tries to activate it. If that fails, a
        /// dialog listing up to 1000 line indices is shown until a line activates or the user
        /// leaves the dialog; the outcome is cached. Any exception caches false and, unless
        /// Disabled, reports the error.
        /// </summary>
        public virtual bool PluginReady
        {
            get
            {
                if (_pluginReady != null)
                    return _pluginReady.Value;
                try
                {
                    // The object created here is not kept and is never assigned to kdPhone.
                    if (kdPhone == null)
                        new DorroNo.KDPhoneClass();

                    if (ICT != null)
                    {
                        string myLineName = ICT.RetrieveTapiLine();
                        bool lineactivated = ActivateLine(myLineName);
                        bool quittapiinputlinewindow = false;
                        // The line-selection dialog keeps coming back until a line activates, or
                        // until the user cancels or confirms without choosing a line.
                        while (lineactivated == false && quittapiinputlinewindow == false)
                        {
                            // GetAvailableLines scans indices 0 to 999 and lists only names
                            // returned without error.
                            TAPILinesForm tapiWindow = new TAPILinesForm(GetAvailableLines(1000), ICT, "Please select the TAPI line");
                            DialogResult res = tapiWindow.ShowDialog();
                            if (res == DialogResult.OK)
                            {
                                myLineName = tapiWindow.ChoosenLineName;
                                if (!string.IsNullOrEmpty(myLineName))
                                {
                                    // The chosen name is stored in the handler before activation,
                                    // so it is saved even if this attempt fails.
                                    ICT.SetTapiLine(myLineName);
                                    lineactivated = ActivateLine(myLineName);
                                    if (lineactivated == true)
                                        DebugMessage("Selected line '" + myLineName + "'");
                                }
                                else
                                    //after pressing abort nothing is selected so break the loop
                                    quittapiinputlinewindow = true; // break while
                            }
                            else
                                quittapiinputlinewindow = true; //break while
                        }

                        DebugMessage("PluginReady result: " + lineactivated.ToString());
                        // The result is cached, so the dialog appears at most once per instance,
                        // unless an exception occurs first.
                        _pluginReady = lineactivated;
                        return lineactivated;
                    }
                    DebugMessage("KD Tele interface not initialized properly");
                    // Without a handler there is no line to activate, yet the plugin is still
                    // reported as ready and the result is not cached.
                    return true;
                }
                catch (Exception ex)
                {
                    // Errors are reported only while the plugin is enabled, but false is cached
                    // either way.
                    if (!Disabled)
                    {
                        WrapperError(ex.Message);
                        UserMessageHandling("DorroNo_TError_ClassLibraryNotFound", true);
                    }
                    _pluginReady = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Translated with the key built from PluginName, that is "KD Tele_PluginFailedReason", and
        /// falls back to the English text when no translator is attached.
        /// </summary>
        public string PluginFailedReason
        {
            get
            {
                string defaultret = "Class library not found";

                if (OnTranslationRequest != null)
                    defaultret = OnTranslationRequest(PluginName + "_PluginFailedReason", defaultret);
                return defaultret;
            }
        }

        /// <summary>
        /// PluginName, DisplayName and PluginShortName all return the same fixed text; PluginName
        /// also prefixes the translation keys used in this class.
        /// </summary>
        public string PluginName
        {
            get
            {
                return "KD Tele";
            }
        }
        public string DisplayName
        {
            get
            {
                return "KD Tele";
            }
        }

        public string PluginShortName
        {
            get
            {
                return "KD Tele";
            }
        }

        /// <summary>
        /// Translated with the key "KD Tele_PluginActionName"; without a translator the default
        /// sentence is returned.
        /// </summary>
        public string PluginActionName
        {
            get
            {
                string defaultret = "You can use this plugin to allow CRM for Outlook to access CTI features";

                if (OnTranslationRequest != null)
                    defaultret = OnTranslationRequest(PluginName + "_PluginActionName", defaultret);
                return defaultret;
            }
        }

        /// <summary>
        /// While true, RaiseCallEvent and RaiseCallInfoEvent send nothing, several branches skip
        /// AppNewCall, and errors from PluginReady and Initialize are not reported.
        /// </summary>
        public bool Disabled
        {
            get { return _disabled; }
            set { _disabled = value; }
        }

        /// <summary>
        /// Always null; call data reaches listeners through events rather than through this
        /// property.
        /// </summary>
        public object CurrentCall { get { return null; } }

        /// <summary>
        /// Reports an active call from the phone's active-call count, with the skip-transfer
        /// setting able to force true. A missing phone gives false, and any exception, such as from
        /// a missing handler, is caught and also gives false.
        /// </summary>
        public bool IsCallActive
        {
            get
            {
                try
                {
                    if (kdPhone == null)
                    {
                        DebugMessage("Kd TAPI not loaded");
                        return false;
                    }

                    if (kdPhone != null)
                    {
                        //skipTransfermode
                        string skipTransferMode = ICT.GetSettingsValue("skip blind/consultative transfer (if transfer already pressed)");
                        // When the skip-transfer setting is "true", a call is always reported as
                        // active, whatever the phone reports.
                        if (!string.IsNullOrEmpty(skipTransferMode))
                        {
                            if (skipTransferMode.ToUpper() == "TRUE")
                                return true;
                        }

                        return kdPhone.NumberOfActiveCalls > 0;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The getter joins location, type name, Disabled and IsDefaultInterface with "|", for
        /// example "location|type|False|True". The setter reads only the third and fourth parts and
        /// ignores the location and type name.
        /// </summary>
        public string PluginSettings
        {
            get { return PluginLocation + "|" + PluginTypeName + "|" + Disabled.ToString() + "|" + IsDefaultInterface.ToString(); }
            set
            {
                // Empty parts are removed, so an empty location or type name shifts the index
                // positions. At least four non-empty parts are required.
                string[] parts = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                Disabled = bool.Parse(parts[2]);
                // Setting this may raise OnDefaultPluginChanged when the value turns from false to
                // true.
                IsDefaultInterface = bool.Parse(parts[3]);
            }
        }

        /// <summary>
        /// An empty value means the executing assembly's location is returned and cached on the
        /// next read.
        /// </summary>
        string pluginLocation = string.Empty;
        public string PluginLocation
        {
            get
            {
                if (string.IsNullOrEmpty(pluginLocation))
                    pluginLocation = Assembly.GetExecutingAssembly().Location;
                return pluginLocation;
            }
            set
            {
                pluginLocation = value;
            }
        }
        /// <summary>
        /// An empty value means the runtime type's full name is returned and cached on the next
        /// read.
        /// </summary>
        string pluginTypeName = string.Empty;
        public string PluginTypeName
        {
            get
            {
                if (string.IsNullOrEmpty(pluginTypeName))
                    pluginTypeName = GetType().FullName;
                return pluginTypeName;
            }
            set
            {
                pluginTypeName = value;
            }
        }
        /// <summary>
        /// Always empty; assignments are ignored.
        /// </summary>
        public string LogFileLocation { get { return string.Empty; } set { } }

        /// <summary>
        /// Built once from a fresh 16x16 bitmap of LyncImage and then reused for every later read.
        /// </summary>
        public System.Drawing.Icon Icon { get { return cachedIcon ?? (cachedIcon = Icon.FromHandle(new Bitmap(LyncImage).GetHicon())); } }
        private System.Drawing.Icon cachedIcon;

        /// <summary>
        /// Opens the embedded image resource on first use; if the resource is not found the stream
        /// stays null and setting its Position throws.
        /// </summary>
        public Image LyncImage
        {
            get
            {
                if (icon == null)
                    icon = Assembly.GetExecutingAssembly().GetManifestResourceStream("DorroNoWrapper.Images.avayaIP.png");
                // The resource stream is opened once and reused. Every call returns a new 16x16
                // bitmap that the caller owns.
                icon.Position = 0;
                using (Image sourceImage = Image.FromStream(icon))
                    return new Bitmap(sourceImage, new Size(16, 16));
            }
        }
        #endregion

        #region Properties and Events

        /// <summary>
        /// True whenever the internal handle is non-zero; CS_INCOMING uses it to avoid opening a
        /// second window for a call.
        /// </summary>
        public bool CallActive
        {
            get { return ActiveCallHandle != 0; }
        }

        /// <summary>
        /// There is actually an active call on the system
        /// </summary>
        public int CallHandle
        {
            get { return ActiveCallHandle; }
        }
        /// <summary>
        /// Upper bound for CallHandleIsValid and the divisor that ExternalCallHandle folds larger
        /// handles with.
        /// </summary>
        int maxHandles_ = 131069;
        public int MaximumCallHandleValue
        {
            get { return maxHandles_; }
            set { maxHandles_ = value; }
        }

        /// <summary>
        /// Lower bound for CallHandleIsValid; with the default 0, the negated handles used for
        /// sub-calls are outside the valid range.
        /// </summary>
        int minHandles_ = 0;
        public int MinimumCallHandleValue
        {
            get { return minHandles_; }
            set { minHandles_ = value; }
        }
        #endregion
        #endregion

        #region constructors and start-up functions

        /// <summary>
        /// Stores the handler and area code, then creates and configures the phone. A creation
        /// failure is reported but not thrown, so the instance exists with a null phone that
        /// Initialize can create later.
        /// </summary>
        public DorroNoCtrl(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            ICT = inCallController;
            AreaCode = inLocalAreaCode;
            try
            {
                kdPhone = new DorroNo.KDPhoneClass();
                kdPhone.LicenseName = "LICENSE_NAME_PLACEHOLDER";
                kdPhone.LicenseKey = "LICENSE_KEY_PLACEHOLDER";
                // These phone settings are repeated at every place the phone is created, so that a
                // re-created instance behaves the same as the first one.
                kdPhone.AutoDisconnect = false;
                kdPhone.LinePrivilege = TxLinePrivilege.LP_CONTROL_ALLOW;
                kdPhone.MediaMode = 0;
            }
            catch (Exception err)
            {
                // No event handlers can be attached while the constructor runs, so here
                // WrapperError only reaches the handler's debug log and UserMessageHandling
                // notifies nobody.
                WrapperError("KdPhoneClass not found:" + err.Message);
                UserMessageHandling("DorroNo_TError_ClassLibraryNotFound", true);
            }
            try
            {
                // A resume from suspend re-initialises the line. Failure to subscribe is ignored.
                SystemEvents.PowerModeChanged +=
                new PowerModeChangedEventHandler(BindingService_PowerModeChanged);
            }
            catch { }
        }

        #endregion

        #region general private or none interface functions

        #region Kd-TelecallIntefrace

        #region power mode resume handling
        /// <summary>
        /// Executes when system is resumed from suspend, as the connection to KDPhone will be automatically lost when PC 
        /// goes in suspend mode, the KDPhone interface is instantiated once more otherwise connection is not possible
        /// to restore and interface would crash
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void BindingService_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only a resume is handled; suspend and other power mode changes are ignored.
            if (e.Mode == PowerModes.Resume)
            {
                // The phone is reconnected after resume only if it is no longer active.
                if (!IsKDPhoneActive())
                {
                    // A first element of the text "re-initialize" sends Initialize down its
                    // reconnect branch.
                    object[] externalCall = new object[1] { "re-initialize" };
                    Initialize(externalCall);
                }
            }

        }

        /// <summary>
        /// Checks if Kdphone interface is active and returns the status
        /// </summary>
        /// <returns>boolean</returns>
        bool IsKDPhoneActive()
        {
            // Return if no interface loaded
            if (kdPhone == null)
                return false;

            return kdPhone.IsActive;
        }
        #endregion

        /// <summary>
        /// Initializes the interface, on "re-initialize" the line is reconnected
        /// </summary>
        /// <symbol_data>object[]</symbol_data>
        [MethodName("DorroNoCtrlInitialize")]
        public bool Initialize(object[] symbol_data)
        {
            // The member-debugging scope is opened only when debugging is active, and every later
            // debugger call checks both the flag and null, so nothing is logged when debugging is
            // off.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging("Initialize");
            string dbg_result = String.Empty;
            bool retvalue = false;
            // The inner catch turns setup failures into a false result with an error report; the
            // outer catch covers anything thrown outside it and logs the full inner-exception
            // chain.
            try
            {
                try
                {
                    #region Valid symbol data
                    try
                    {
                        // A non-string first element means setup data: the handler first and the
                        // area code second. A string first element is a command.
                        if (symbol_data != null && !(symbol_data[0] is string))
                        {
                            // A failing cast or a too-short array is swallowed by the empty catch.
                            // If only the second cast fails, the handler is already replaced while
                            // AreaCode keeps its old value.
                            ICT = (IKDTeleHandler)symbol_data[0];
                            AreaCode = (string)symbol_data[1];
                        }
                    }
                    catch
                    {
                    }
                    #endregion
                    #region Marked for Reconnect
                    try
                    {
                        bool isReconnect = false;
                        // The command is matched case-insensitively, so "Re-Initialize" also
                        // triggers the reconnect; a null array skips both the setup and the
                        // reconnect branch.
                        if (symbol_data != null && symbol_data[0] is string && symbol_data[0].ToString().ToLower() == "re-initialize")
                            isReconnect = true;
                        if (isReconnect)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Restart Kd Tele Service");

                            try
                            {
                                string display = String.Empty;
                                // Reading the display first makes a dead connection throw here,
                                // which skips the rebuild below.
                                kdPhone.ExtPhoneGetDisplay(ref display);
                                // The returned name is kept so the same line can be activated by
                                // name after the phone is rebuilt.
                                string localTAPIext = RetrieveTapiLine();
                                #region Re-initilization when error in default interface
                                // The connection is shut down before the phone is re-created and
                                // the stored line is activated again.
                                ShutDown();
                                // The phone is re-created only when ShutDown has left it null; an
                                // existing instance is reused as it is.
                                if (kdPhone == null)
                                {
                                    kdPhone = new DorroNo.KDPhoneClass();
                                    kdPhone.LicenseName = "LICENSE_NAME_PLACEHOLDER";
                                    kdPhone.LicenseKey = "LICENSE_KEY_PLACEHOLDER";
                                    kdPhone.AutoDisconnect = false;
                                    kdPhone.LinePrivilege = TxLinePrivilege.LP_CONTROL_ALLOW;
                                    kdPhone.MediaMode = 0;
                                }
                                #endregion
                                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Reconnect to '" + localTAPIext + "'");
                                // The activation result is only logged; Initialize still returns
                                // true when the reconnect does not activate a line.
                                bool activated = ActivateLine(localTAPIext);
                                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Reconnect to '" + localTAPIext + "' result=" + activated.ToString());
                            }
                            catch (Exception exinner)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null) debugger.Error("Re-Initialize failed: " + exinner.Message, exinner);
                            }
                        }
                    }
                    catch (Exception exinner)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Error(exinner.Message, exinner);
                    }
                    #endregion

                    // A phone created on this path reactivates the last line index.
                    if (kdPhone == null)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("Init kd phone");

                        kdPhone = new DorroNo.KDPhoneClass();
                        kdPhone.LicenseName = "LICENSE_NAME_PLACEHOLDER";
                        kdPhone.LicenseKey = "LICENSE_KEY_PLACEHOLDER";
                        kdPhone.AutoDisconnect = false;
                        kdPhone.LinePrivilege = TxLinePrivilege.LP_CONTROL_ALLOW;
                        kdPhone.MediaMode = 0;

                        // activeLine may still be -1 when no line has matched before.
                        bool activated = ActivateLine(activeLine);
                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("line '" + activeLine.ToString() + "' result=" + activated.ToString());
                    }

                    // True whenever no exception escapes, even when the reconnect or the line
                    // activation did not succeed.
                    retvalue = true;
                }
                catch (Exception error)
                {
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Error("Class library not found:" + error.Message, error);
                    // Errors are reported only while the plugin is enabled; the result is false
                    // either way.
                    if (!Disabled)
                        WrapperError(error.Message);
                    retvalue = false;
                }

                if (Debugger.DebuggingIsActive && debugger != null) dbg_result = "return " + retvalue.ToString();
                return retvalue;
            }
            catch (Exception e2)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e2);
                    Exception exchecker = e2.InnerException;
                    // Each nested inner exception is logged in turn, innermost last, and the
                    // outermost is kept as the debugger's last exception.
                    while (exchecker != null)
                    {
                        debugger.InnerError(exchecker);
                        exchecker = exchecker.InnerException;
                    }
                    debugger.LastException = e2;
                }
                if (Debugger.DebuggingIsActive && debugger != null) dbg_result = "return False";
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging(dbg_result);
            }
        }

        /// <summary>
        /// Availability is not forwarded to the phone; both availability methods do nothing.
        /// </summary>
        public void ChangeAvailabilityToBusy()
        {
        }

        public void ChangeAvailabilityToAvailable()
        {
        }

        /// <summary>
        /// Both bounds are inclusive: with the defaults 0 and 131069 are valid, while -1 and 131070
        /// are not.
        /// </summary>
        public bool CallHandleIsValid(int handle)
        {
            return (handle >= minHandles_ && handle <= maxHandles_);
        }

        public string CurrentState
        {
            get
            {
                // Disabled is checked first, so PluginReady is never evaluated, and no line dialog
                // can appear, for a disabled plugin.
                if (_disabled)
                {
                    string locstate = "Disabled";

                    if (OnTranslationRequest != null)
                        locstate = OnTranslationRequest(PluginName + "_state_Disabled", locstate);
                    return locstate;
                }

                // The first read of PluginReady may activate the line or show the line-selection
                // dialog.
                if (PluginReady == true)
                {
                    string locstate = "Ready";

                    if (OnTranslationRequest != null)
                        locstate = OnTranslationRequest(PluginName + "_state_Ready", locstate);
                    return locstate;
                }
                else
                    return PluginFailedReason;
            }
        }

        /// <summary>
        /// Check if the KDPhone interface is registered
        /// </summary>
        /// <returns></returns>
        public static bool CheckOCXRegistered()
        {
            try
            {
                DorroNo.KDPhone kd;
                kd = new DorroNo.KDPhoneClass();
                return true;
            }
            catch { return false; }
        }
        #endregion

        #region method to translate number via WIDF
        /// <summary>
        /// Runs the number through the phone's dialing translation; a result of 0 returns the
        /// translated number, any other result returns the input unchanged. The display string is
        /// discarded.
        /// </summary>
        public string TranslateDialNumberWIDF(string number)
        {
            string strConverttoBeDialed = number;
            string strDisplayString = String.Empty;
            if (kdPhone.TranslateDialNumber(ref strConverttoBeDialed, ref strDisplayString) == 0)
            {
                return strConverttoBeDialed;
            }
            return number;
        }
        #endregion

        #region method to translate number via WIDF
        /// <summary>
        /// Same translation and fallback as TranslateDialNumberWIDF: the input comes back unchanged
        /// when the phone reports a non-zero result.
        /// </summary>
        public string TranslateDialNumber(string number)
        {
            string strConverttoBeDialed = number;
            string strDisplayString = String.Empty;
            if (kdPhone.TranslateDialNumber(ref strConverttoBeDialed, ref strDisplayString) == 0)
            {
                return strConverttoBeDialed;
            }
            return number;
        }
        #endregion

        #region apply converting rules like Windows dialing rules
        /// <summary>
        /// Replaces "#" characters, converts the number through IDF when the handler enables it,
        /// and applies the dialing rules, retrying once as a national call. It returns the dialable
        /// string, or null when IDF is off or both attempts fail.
        /// </summary>
        public string ApplyWindowsCallingRules(string number)
        {
            string strDisplayString = String.Empty;
            // convert to IDF
            #region remove unused characters

            // like Communicator
            if (number.IndexOf("##") == 0)
                number = "*2492" + number.Remove(0, 2);
            // The loop ends after one pass, because Replace changes every "#" at once and the
            // replacement contains no "#".
            while (number.IndexOf("#") != -1)
                number = number.Replace("#", "*2492");

            #endregion

            DebugMessage("Calling: '" + number + "'");
            string myConvertString = number;

            // Without IDF this method always returns null, so callers must handle null.
            if (ICT.UseIDF())
            {
                myConvertString = kdPhone.TranslateConvertToIDF(number);
                DebugMessage("Calling IDF: '" + myConvertString + "'");
            }
            else
            {
                DebugMessage("Calling WIDF NEW");
                return null;
            }

            // A result of 0 means the dialing rules accepted the number; the display string is
            // filled but not used here.
            int dialerError = kdPhone.TranslateDialNumber(ref myConvertString, ref strDisplayString);
            DebugMessage("Calling WIDF: '" + myConvertString + "'");
            #region Code to avoid local-dialing (wrong dialing rule association)
            // If the dialing rules reject the number, it is retried once as a national call built
            // from the area code, in the form NATIONAL,"area","0",number.
            if (dialerError != 0)
            {
                WrapperError("Call error (VoIP extension)(Changed WindowsDialingRule?): " + number + " with error: " + dialerError);
                // Set input as intra-country call
                myConvertString = @"NATIONAL,""" + AreaCode + @""",""0""," + number;
                DebugMessage("Calling: '" + myConvertString + "'");
                // convert to IDF
                myConvertString = kdPhone.TranslateConvertToIDF(myConvertString);
                DebugMessage("Calling IDF: '" + myConvertString + "'");
                dialerError = kdPhone.TranslateDialNumber(ref myConvertString, ref strDisplayString);
                DebugMessage("Calling WIDF: '" + myConvertString + "'");
            }
            #endregion
            // Returns null when both attempts fail. The user is notified in that case.
            if (dialerError != 0)
            {
                WrapperError("Widf error: " + kdPhone.GetErrorMsg(dialerError));
                UserMessageHandling("DorroNo.CallError", true);
                return null;
            }
            else
                return myConvertString;
        }
        #endregion

        /// <summary>
        /// This variant always converts via IDF and returns the display string, not the dialable
        /// string.
        /// </summary>
        public string ApplyWindowsCallingRulesForced(string number)
        {
            string strDisplayString = String.Empty;
            // convert to IDF
            #region remove unused characters

            // like Communicator
            if (number.IndexOf("##") == 0)
                number = "*2492" + number.Remove(0, 2);
            while (number.IndexOf("#") != -1)
                number = number.Replace("#", "*2492");
            #endregion

            DebugMessage("Calling: '" + number + "'");
            string myConvertString = number;
            // IDF conversion runs unconditionally here, whatever the handler's UseIDF setting
            // says.
            myConvertString = kdPhone.TranslateConvertToIDF(number);
            DebugMessage("Calling IDF: '" + myConvertString + "'");
            int dialerError = kdPhone.TranslateDialNumber(ref myConvertString, ref strDisplayString);
            DebugMessage("Calling IDF: '" + myConvertString + "'");
            DebugMessage("Calling WIDF: '" + strDisplayString + "'");
            #region Code to avoid local-dialing (wrong dialing rule association)
            if (dialerError != 0)
            {
                WrapperError("Call error (VoIP extension)(Changed WindowsDialingRule?): " + number + " with error: " + kdPhone.GetErrorMsg(dialerError));
                // Set input as intra-country call
                myConvertString = @"NATIONAL,""" + AreaCode + @""",""0""," + number;
                DebugMessage("Calling: '" + myConvertString + "'");
                // convert to IDF
                myConvertString = kdPhone.TranslateConvertToIDF(myConvertString);
                DebugMessage("Calling IDF: '" + myConvertString + "'");
                dialerError = kdPhone.TranslateDialNumber(ref myConvertString, ref strDisplayString);
                DebugMessage("Calling WIDF: '" + strDisplayString + "'");
            }
            #endregion
            // A final failure notifies the user but, unlike ApplyWindowsCallingRules, writes no
            // wrapper error.
            if (dialerError != 0)
            {
                UserMessageHandling("DorroNo.CallError", true);
                return null;
            }
            else
                return strDisplayString;
        }

        #region ActivateLine - DorroNo won't work if QuitWhenLineIsActivated = true
        [MethodName("ActivateLine")]
        public bool ActivateLine(string inLineName)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("ActivateLine");
            try
            {
                bool ret = ActivateLine(inLineName, 10000);
                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("line " + inLineName + ", return state=" + ret.ToString());
                return ret;
            }
            catch (Exception ex)
            {
                if (debugger != null)
                    debugger.Error(ex);
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            }
        }
        #endregion

        /// <summary>
        /// Scans line names from index 0 and stops at the first name that is a prefix of the
        /// requested name or has it as a prefix, then activates the stored index. An exception is
        /// reported to the log and the user and gives false.
        /// </summary>
        public bool ActivateLine(string inLineName, int maxDeviceRange)
        {
            try
            {
                int currLine = 0;
                DebugMessage("will activate '" + inLineName + "'");
                string currLineName = string.Empty;
                // The name of index 0 is read before the loop, and each iteration reads the next
                // index at its end, so every comparison uses the name for the current index.
                kdPhone.GetLineName(currLine, ref currLineName);
                // Lines are scanned up to maxDeviceRange, and the first name that is a prefix of
                // the other wins. Both directions count, so "Line 1" matches "Line 10".
                while (currLine < maxDeviceRange)
                {
                    // Lines without a name are logged and skipped.
                    if (currLineName != null)
                    {
                        #region substring search
                        DebugMessage("will test: '" + inLineName + "' to '" + currLineName + "' in line " + currLine.ToString());
                        // An empty line name is a prefix of every longer request, because IndexOf
                        // with an empty string returns 0.
                        if (inLineName.Length > currLineName.Length)
                        {

                            if (inLineName.IndexOf(currLineName) == 0)
                            {
                                activeLine = currLine;
                                break;
                            }
                        }
                        else
                        {
                            if (currLineName.IndexOf(inLineName) == 0)
                            {
                                activeLine = currLine;
                                break;
                            }
                        }
                        #endregion
                    }
                    else
                        //Debugging purposes
                        DebugMessage("could not activate '" + inLineName + "' line:" + currLine + " line name is empty");
                    ++currLine;
                    kdPhone.GetLineName(currLine, ref currLineName);
                }

                // If nothing matches, the previously active line index is activated again. Its
                // initial value is -1.
                return ActivateLine(activeLine);
            }
            catch (Exception ex)
            {
                WrapperError("An exception occurred. " + ex.Message);
                UserMessageHandling("DorroNo_TError_ActivateLine_Exception", " '" + ex.Message + "'", true);
            }
            return false;
        }

        /// <summary>
        /// removes all non-digit characters
        /// like ABC123D -> 123
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        private string RemoveNonDigits(string number)
        {
            Regex rgx = new Regex(@"[^\d]+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            number = rgx.Replace(number, string.Empty);
            return number;
        }

        /// <summary>
        /// Makes an outbound call.
        /// </summary>
        /// <param name="inNumber">The number to dial.</param>
        /// <returns>True: Success</returns>
        /// <symbol_data>string:inNumber</symbol_data>
        [MethodName("TAPI_MakeCall")]
        public bool MakeCall(string inNumber)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging("MakeCall");
            string dbg_result = string.Empty;
            bool retval = false;
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("called '" + inNumber + "' ");

                // Stored before the extension is cut off, so "0301234,55" is kept as "030123455".
                OriginalCalledNumber = inNumber;
                try
                {
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("callnumbersplitter: '" + inNumber + "' through activeline=" + activeLine.ToString());

                    #region check line switching
                    string extSeperator = string.Empty;
                    if (ICT != null)
                    {
                        extSeperator = ICT.ExtensionSeperator();
                    }

                    string ExtensionCollection = string.Empty;

                    if (!string.IsNullOrEmpty(extSeperator))
                    {
                        // Separators are a ";"-separated list, for example ",;p" gives "," and
                        // "p". The first separator in list order that occurs after the first
                        // character wins, so "123p4,5" with that list dials "123p4" and keeps "5".
                        string[] seperators = extSeperator.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (seperators != null && seperators.Length > 0)
                        {
                            // check if any included
                            foreach (string sepa in seperators)
                            {
                                if (!string.IsNullOrEmpty(sepa))
                                {
                                    // A separator counts only after the first character. The text
                                    // after it is kept as the extension sequence and the number is
                                    // cut before it. For example, "0301234,55" with "," dials
                                    // "0301234" and keeps "55".
                                    if (inNumber.IndexOf(sepa) > 0)
                                    {
                                        ExtensionCollection = inNumber.Substring(inNumber.IndexOf(sepa) + sepa.Length); //  without ','
                                        ICT.ExtensionSequence = ExtensionCollection.Trim();
                                        inNumber = inNumber.Substring(0, inNumber.IndexOf(sepa));
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    // A BeforeDial handler may rewrite the number after the extension has been
                    // split off.
                    if (BeforeDial != null)
                        inNumber = BeforeDial(this, inNumber);

                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("will call '" + inNumber + "' ");

                    // A result of 0 means the dial started; any other value is an error code that
                    // GetErrorMsg can turn into text.
                    int returnvalue = kdPhone.DialNumber(inNumber, 0);

                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("result=" + returnvalue.ToString());

                    // A failed dial triggers one re-initialisation and one retry. The user is told
                    // about the first failure even when the retry succeeds.
                    if (returnvalue != 0)
                    {
                        #region KD-TAPI disconnect, send error to outlook
                        if (OnUserNotify != null)
                            OnUserNotify(this, "Failed to dial number " + inNumber + ". Error: " + returnvalue, true);

                        string[] initArgs = new string[1] { "re-initialize" };
                        // The reconnect shuts the phone down, rebuilds it if needed and
                        // reactivates the stored line before the single retry.
                        Initialize(initArgs);
                        returnvalue = kdPhone.DialNumber(inNumber, 0);
                        #endregion
                    }
                    // The simulation form is told about the call whether or not dialing succeeded.
                    if (SimulationForm != null)
                        SimulationForm.SimOutboundCall();
                    if (returnvalue != 0)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Error("failed calling with error=" + returnvalue.ToString());
                        // The error text for the final code is appended after translation, so only
                        // the key part is localised.
                        UserMessageHandling("DorroNo.CallError", " '" + kdPhone.GetErrorMsg(returnvalue) + "'", true);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("callnumbersplitter: '" + inNumber + "' through activeline=" + activeLine.ToString() + " ready");
                    }
                    #region Execute waitstate
                    // The timer only logs and disposes itself after two seconds; the result does
                    // not depend on it.
                    System.Timers.Timer waitingTimer = new System.Timers.Timer(2000);

                    System.Timers.ElapsedEventHandler waitingTimerElapsed = null;
                    waitingTimerElapsed = (sender, elapsedArgs) =>
                    {
                        DebugMessage("Waiting timer reached, finishing up...");
                        waitingTimer.Enabled = false;
                        waitingTimer.Elapsed -= waitingTimerElapsed;
                        waitingTimer.Dispose();
                    };
                    waitingTimer.Elapsed += waitingTimerElapsed;
                    waitingTimer.Enabled = true;
                    #endregion

                    retval = (returnvalue == 0);
                }
                catch (Exception e1)
                {
                    // An exception in the dialing steps is shown to the user and gives false; the
                    // outer catch only logs to the debugger.
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Error("failed calling " + e1.Message);
                    UserMessageHandling("DorroNo.CallError", e1.Message, true);

                    retval = false;
                }

                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("return " + retval.ToString());
                return retval;
            }
            catch (Exception e2)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e2);
                    Exception exchecker = e2.InnerException;
                    while (exchecker != null)
                    {
                        debugger.InnerError(exchecker);
                        exchecker = exchecker.InnerException;
                    }
                    debugger.LastException = e2;
                }

                retval = false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging(dbg_result);
            }

            return retval;
        }

        /// <summary>
        /// Enquiry to Device for the status of the do not disturb(DND)
        /// </summary>
        /// <returns></returns>
        public bool GetDND()
        {
            return false;
        }

        /// <summary>
        /// Returns the names of all lines which are reported without error
        /// </summary>
        private List<string> GetAvailableLines(int maxLines)
        {
            List<string> lines = new List<string>();
            for (int i = 0; i < maxLines; i++)
            {
                string lineName = string.Empty;
                // Only indices that return 0 are listed, and positions are lost, so a chosen name
                // is later matched by text in ActivateLine.
                if (kdPhone.GetLineName(i, ref lineName) == 0)
                    lines.Add(lineName);
            }
            return lines;
        }

        /// <summary>
        /// Addon to the original function considering delays introduced by destination switching
        /// </summary>
        /// <param name="inNumber">destionation uri</param>
        /// <param name="predial">pre-extension</param>
        public void MakeCall(string inNumber, string predial)
        {
            // The number is reduced to digits before splitting, so the split counts digits only,
            // whatever separators the input had.
            inNumber = RemoveNonDigits(inNumber);
            try
            {
                DebugMessage("KD Tele MakeCall:" + inNumber);
                // The number must start with predial, or Substring throws and the catch reports a
                // call error.
                string extention = inNumber.Substring(predial.Length);
                int dialResult = kdPhone.DialNumber(predial, 0);
                if (dialResult != 0)
                {
                    // If the prefix fails, the line is reactivated and the full number is dialled
                    // instead, followed by the extension as DTMF.
                    ActivateLine(activeLine);
                    dialResult = kdPhone.DialNumber(inNumber, 0);
                }
                // Delay Processing
                DateTime delayTime = DateTime.Now;
                delayTime = delayTime.AddSeconds(2);
                do
                {
                } while (delayTime > DateTime.Now);
                // Send DTMF
                dialResult += kdPhone.GenerateDTMFDigits(extention);
                if (dialResult != 0)
                {
                    DebugMessage("Setup of Call failed with error: " + dialResult);
                    UserMessageHandling("DorroNo.CallError", " '" + kdPhone.GetErrorMsg(dialResult) + "'", true);
                }
                else
                {
                    DebugMessage("Calling: '" + inNumber + "' with delay time");
                }
            }
            catch (Exception e1)
            {
                WrapperError("Setup of Call failed with error: " + e1.Message);
                UserMessageHandling("DorroNo.CallError", " '" + e1.Message + "'", true);
            }
        }

        /// <summary>
        /// Returns whether the phone is connected
        /// </summary>
        /// <returns></returns>
        public bool LineBusy()
        {
            return kdPhone.IsConnected;
        }

        /// <summary>
        /// Resets active call handle to 0 - internal call handle
        /// </summary>
        public void ResetPrevCallHandle()
        {
            // Returning to 0 makes CallActive false and lets the next offering or incoming event
            // take a new handle.
            ActiveCallHandle = 0;
            DebugMessage("KD Tele reset call state: Disconnect()");
            // Clears the extension text that MakeCall stored from the part after a separator.
            ICT.ExtensionSequence = null;
        }

        /// <summary>
        /// Send DTMF control to the target device
        /// </summary>
        /// <param name="sequence"></param>
        public void DialDTMF(string sequence)
        {
            // A null or empty sequence sends nothing and reports nothing; a non-zero result shows
            // the phone's error text to the user.
            if (!string.IsNullOrEmpty(sequence))
            {
                int ret = kdPhone.GenerateDTMFDigits(sequence);
                if (ret != 0)
                {
                    DebugMessage("Call dtmf: " + sequence + " Error: " + ret);
                    UserMessageHandling("DorroNo.CallError", " '" + kdPhone.GetErrorMsg(ret) + "'", true);
                    return;
                }
                DebugMessage("DTMF: " + sequence + "' through activeline=" + activeLine + " ready");
            }
        }

        /// <summary>
        /// Accept Pending call (incomming event) on the current active line connection
        /// </summary>
        public bool AnswerCall()
        {
            DebugMessage("KD Tele pickup on activeline=" + activeLine.ToString());
            // Answers on the current line; 0 means success and is the only case that returns true.
            int ret = kdPhone.Answer(0);

            // The simulation form is notified before the answer result is checked.
            if (SimulationForm != null)
            {
                SimulationForm.SimPickUp();
            }

            if (ret != 0)
            {
                DebugMessage("Pickup failed with error: " + ret);
                UserMessageHandling("DorroNo.CallError", " '" + kdPhone.GetErrorMsg(ret) + "'", true);
            }
            else
                DebugMessage("KD Tele pickup on activeline=" + activeLine.ToString() + " ready");

            return (ret == 0);
        }
        #region Drop as TAPI statement
        /// <summary>
        /// Disconnect/Hangup all calls on current indexed line
        /// </summary>
        /// <symbol_data>
        /// none
        /// </symbol_data>
        [MethodName("TAPI_DropCall")]
        public bool DropCall()
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging("DropCall");
            string dbg_result = string.Empty;

            bool ret = true;
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("hangup activeline=" + activeLine.ToString());

                TxLinePrivilege currPrivilege = kdPhone.CurrentLinePrivilege;

                int returnvalue = kdPhone.Hangup();

                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("result = " + returnvalue.ToString());

                // A failed hangup still raises Disconnected, so listeners close the call.
                if (returnvalue != 0)
                {
                    RaiseCallEvent(LineCallState.Disconnected, 0);
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("hangup activeline=" + activeLine.ToString() + " successfully");
                }
                // The handle is reset only for non-zero results other than 116; after a successful
                // hangup it stays set until later phone events clear it.
                if (returnvalue != 116 && 0 != returnvalue)
                    ResetPrevCallHandle();

                ret = (returnvalue == 0);

                if (Debugger.DebuggingIsActive && debugger != null) dbg_result = "return " + ret.ToString();
                return ret;
            }
            catch (Exception e2)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e2);
                    Exception exchecker = e2.InnerException;
                    while (exchecker != null)
                    {
                        debugger.InnerError(exchecker);
                        exchecker = exchecker.InnerException;
                    }
                    debugger.LastException = e2;
                }

                // When the debugger asks for it, the exception is rethrown instead of being turned
                // into a return value.
                if(Debugger.ThrowOnException)
                    throw e2;

                if (Debugger.DebuggingIsActive && debugger != null) dbg_result = "failed, return " + ret.ToString();
                return ret;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging(dbg_result);
            }
        }
        #endregion
        /// <summary>
        /// Drop/cancel all calls from all lines
        /// </summary>
        public bool DropAllCalls()
        {
            // The call is dropped, then state is cleared, then the phone is reinitialised. A
            // failure in the last two steps makes the result false.
            bool retval = DropCall();
            try
            {
                DorroNoEndCTICall();
                // The string array is passed as object[] through array covariance, and its string
                // first element selects the reconnect branch in Initialize.
                object[] args = new string[1] { "re-initialize" };
                Initialize(args);
            }
            catch
            {
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Places the active call on the current line hold
        /// </summary>
        public bool HoldCall()
        {
            // Without a phone nothing happens and false is returned; a non-zero result is shown to
            // the user.
            if (kdPhone != null)
            {
                int errorcode = kdPhone.Hold();
                if (errorcode == 0)
                    return true;
                else
                    UserMessageHandling("Holding error: " + errorcode.ToString() + ", " + kdPhone.GetErrorMsg(errorcode) + "'", true);
            }
            return false;
        }

        /// <summary>
        /// Take Device out of hold. 
        /// </summary>
        public bool UnHoldCall()
        {
            // Same checks and error display as HoldCall, for taking the call off hold.
            if (kdPhone != null)
            {
                int errorcode = kdPhone.Unhold();
                if (errorcode == 0)
                    return true;
                else
                    UserMessageHandling("Unholding error: " + errorcode.ToString() + ", " + kdPhone.GetErrorMsg(errorcode) + "'", true);
            }
            return false;
        }

        /// <summary>
        /// Recording is not supported
        /// </summary>
        /// <param name="filename"></param>
        public void RecordCall(string filename)
        {
        }

        /// <summary>
        /// Inital data from onCallState event
        /// </summary>
        /// <returns></returns>
        public string GetInitialCallData()
        {
            if (initialCallData_ != null && initialCallData_ != string.Empty)
                return initialCallData_;
            return null;
        }

        /// <summary>
        /// Inital data from onCallState event
        /// </summary>
        /// <returns></returns>
        public string GetInitialCalledData()
        {
            if (initialCalledData_ != null && initialCalledData_ != string.Empty)
                return initialCalledData_;
            return null;
        }


        /// <summary>
        /// Inital data from onCallState event
        /// </summary>
        /// <returns></returns>
        public string GetAcxconnectedCalledID()
        {
            if (acxconnectedCalledID_ != null && acxconnectedCalledID_ != string.Empty)
                return acxconnectedCalledID_;
            return null;
        }

        /// <summary>
        /// Inital data from onCallState event
        /// </summary>
        /// <returns></returns>
        public string GetInitialCallInfo()
        {
            string allinitialdata = string.Empty;
            if (initialCallData_ != null && initialCallData_ != string.Empty)
            {
                allinitialdata += ", caller=" + initialCallData_;
            }
            if (initialCalledData_ != null && initialCalledData_ != string.Empty)
            {
                allinitialdata += ", called=" + initialCalledData_;
            }

            #region prevent popups for parallel and conference calls
            // The check needs a non-empty prevent number; otherwise IndexOf with an empty string
            // would always match.
            if (initialCallData_ != null && initialCallData_.IndexOf(ICT.GetPreventPopupTelephoneNumber()) > -1 && !string.IsNullOrEmpty(ICT.GetPreventPopupTelephoneNumber()))
            {
                DebugMessage("Parallel call popup prevented");
                // When both caller and called data contain the prevent number, SetPopupPrevent is
                // called twice.
                ICT.SetPopupPrevent();
            }
            if (initialCalledData_ != null && initialCalledData_.IndexOf(ICT.GetPreventPopupTelephoneNumber()) > -1 && !string.IsNullOrEmpty(ICT.GetPreventPopupTelephoneNumber()))
            {
                DebugMessage("Conference call popup prevented");
                ICT.SetPopupPrevent();
            }
            #endregion

            DebugMessage("GetInitialCallInfo" + allinitialdata);
            return allinitialdata;
        }

        #region call events
        /// <summary>
        /// Handles every phone event in turn: forced drops first, then drops of some ACD messages,
        /// recovery of a parked call, filtering of events that belong to other calls, and finally
        /// the per-event switch that updates call state and raises events. Events are compared with
        /// the active call by msgID, port, handle or param2 depending on their type.
        /// </summary>
        internal void HandleKDPhoneEvent(int eventID, int msgID, int port, int param2, int handle, string pMsg1, string pMsg2, bool pCancel)
        {
            // When the handler forces event drops, every phone event is ignored before any state
            // changes.
            if (ICT != null && ICT.DoForceEventDrops() == true)
            {
                DebugMessage("Event ignored with force event drops");
                return;
            }

            // Casting an unknown event id to the enum still works and prints the number instead of
            // a name.
            string eventDescription = ((TxKDPhoneEvents)eventID).ToString() + " (" + eventID.ToString() + ") msgId=" + msgID + ", " + port + ", " + param2 + ", " + handle + ", " + pMsg1 + ", " + pMsg2;
            DebugMessage("CTEvent: eventID " + eventDescription + ". ActiveCallHandle: " + ActiveCallHandle);

            // Messages 16 and 17 on an ACD call-info event are dropped outright when multiple
            // calls are ignored, before any waiting-call recovery or filtering runs.
            if (msgID == 16 || msgID == 17)
            {
                if (eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_ACDCALLINFO)
                {
                    if (IgnoreMultipleCalls == true)
                        return;
                }
            }

            #region recover waiting parallel call
            // When no call is active but parallel calls were parked in waitingCalls, the first
            // event naming one of them makes that parked call the active one again.
            if (ActiveCallHandle == 0 && waitingState == null && waitingCalls != null && waitingCalls.Count > 0)
            {
                // The handle argument is the fallback id for event types not listed in the switch.
                int waitingCallid = handle;
                // The call id sits in a different argument for each event type: msgID for CALL,
                // port for state, connected, display and negotiated events, and handle for ACD
                // call info.
                switch ((TxKDPhoneEvents)eventID)
                {
                    case TxKDPhoneEvents.TAPI_PHONE_EVENT_CALL:
                        waitingCallid = msgID;
                        break;
                    case TxKDPhoneEvents.TAPI_PHONE_EVENT_CALL_STATE:
                    case TxKDPhoneEvents.TAPI_PHONE_EVENT_ACXCONNECTED:
                    case TxKDPhoneEvents.TAPI_PHONE_EVENT_NUMBER_DISPLAY:
                    case TxKDPhoneEvents.TAPI_PHONE_EVENT_NEGOTIATED_CALL_PARAMS:
                        waitingCallid = port;
                        break;
                    case TxKDPhoneEvents.TAPI_PHONE_EVENT_ACDCALLINFO:
                        waitingCallid = handle;
                        break;
                }
                // The parked entry is moved, not copied: it becomes waitingState and leaves the
                // dictionary, so it can never be recovered twice.
                if (waitingCalls.ContainsKey(waitingCallid))
                {
                    ActiveCallHandle = waitingCallid;
                    waitingState = waitingCalls[waitingCallid];
                    waitingCalls.Remove(waitingCallid);
                }
            }
            #endregion

            // This filtering block is skipped entirely when the handler asks to keep all events,
            // so every event then reaches the switch below.
            if (ICT != null && !ICT.PreventEventDrops())
            {
                if (eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_CALL ||
                    eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_OPERATOR)
                {
                    if (ActiveCallHandle != 0)
                    {
                        // A CALL or OPERATOR event for another call is dropped while one call is
                        // active; msgID carries the call id for these events.
                        if (ActiveCallHandle != msgID)
                            return;
                        DebugMessage("CTEvent: same active call event TAPI_PHONE_EVENT_CALL");
                    }
                }
                if (eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_CALL_STATE && ActiveCallHandle != 0)
                {
                    // A state event for a different port is treated as a parallel call. Its caller
                    // data goes into waitingState.OtherCalls, and it never reaches the main
                    // switch.
                    if (ActiveCallHandle != port)
                    {
                        // With IgnoreMultipleCalls true this block is skipped and the foreign
                        // event continues to the main switch, where the same setting stops its
                        // caller info from being raised.
                        if (IgnoreMultipleCalls != true)
                        {
                            #region Already a call is active: Newly detected call state event on parallel call id
                            // Without a pending state the event is still dropped, but nothing is
                            // stored for the parallel call.
                            if (waitingState != null)
                            {
                                // An OtherCalls entry is created on first sight of a port and then
                                // filled field by field, so a later event never overwrites data
                                // that is already set.
                                if (!waitingState.OtherCalls.ContainsKey(port))
                                    waitingState.OtherCalls.Add(port, new PluginCallState(port));
                                if (string.IsNullOrEmpty(waitingState.OtherCalls[port].CallerNumber))
                                    waitingState.OtherCalls[port].CallerNumber = pMsg1;
                                if (string.IsNullOrEmpty(waitingState.OtherCalls[port].CallerFullName))
                                {
                                    // If there is no usable name in pMsg2, the caller number
                                    // stands in as the full name, so the name field is never left
                                    // empty once a number is known.
                                    if (!string.IsNullOrWhiteSpace(pMsg2))
                                    {
                                        waitingState.OtherCalls[port].CallerFullName = pMsg2;
                                        return;
                                    }
                                    waitingState.OtherCalls[port].CallerFullName = pMsg1;
                                }
                            }
                            #endregion
                            return;
                        }
                    }
                    DebugMessage("CTEvent: same active call event with port=" + port);
                }
                // The called number for a parallel call is stored the same way as its caller data
                // and is likewise kept away from the active call's state.
                if (eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_ACXCONNECTED && ActiveCallHandle != 0)
                {
                    if (ActiveCallHandle != port)
                    {
                        // As with state events, IgnoreMultipleCalls true lets the foreign event
                        // continue to the main switch instead of being stored.
                        if (IgnoreMultipleCalls != true)
                        {
                            #region Newly detected called number on parallel call id
                            if (waitingState != null)
                            {
                                if (!waitingState.OtherCalls.ContainsKey(port))
                                    waitingState.OtherCalls.Add(port, new PluginCallState(port));
                                if (string.IsNullOrEmpty(waitingState.OtherCalls[port].CalledNumber))
                                    waitingState.OtherCalls[port].CalledNumber = pMsg1;
                                if (string.IsNullOrEmpty(waitingState.OtherCalls[port].CalledFullName))
                                    waitingState.OtherCalls[port].CalledFullName = pMsg2;
                            }
                            #endregion
                            return;
                        }
                    }
                    DebugMessage("CTEvent: same active call event with port=" + port);
                }
                // Only negotiated parameters with msgID 0 are filtered here; other msgIDs for a
                // foreign port fall through to the main switch.
                if (eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_NEGOTIATED_CALL_PARAMS && ActiveCallHandle != 0 && msgID == 0)
                {
                    if (ActiveCallHandle != port)
                    {
                        // Only the first negotiated number seen for a foreign port is kept; later
                        // ones for that port are dropped.
                        if (IgnoreMultipleCalls != true)
                        {
                            if (waitingState != null)
                            {
                                if (!waitingState.OtherCalls.ContainsKey(port))
                                    waitingState.OtherCalls.Add(port, new PluginCallState(port));
                                if (string.IsNullOrEmpty(waitingState.OtherCalls[port].NegotiatedNumber))
                                    waitingState.OtherCalls[port].NegotiatedNumber = pMsg1;
                            }
                            return;
                        }
                    }
                    DebugMessage("CTEvent: same active call event with port=" + port);
                }
                // Display text for any call other than the active one is dropped without being
                // stored.
                if (eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_NUMBER_DISPLAY && ActiveCallHandle != 0)
                {
                    if (ActiveCallHandle != port)
                        return;
                    DebugMessage("CTEvent: same active call event with port=" + port);
                }
                // For OTHER events the call id travels in param2, not in port or handle.
                if (eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_OTHER && ActiveCallHandle != 0)
                {
                    if (ActiveCallHandle != param2)
                        return;
                    DebugMessage("CTEvent: same active call event TAPI_PHONE_EVENT_OTHER");
                }
                // ACD info for a foreign handle drives the parallel-call lifecycle. UNKNOWN
                // removes a parked call, CONNECTED promotes it, and OFFERING parks it.
                if (eventID == (int)TxKDPhoneEvents.TAPI_PHONE_EVENT_ACDCALLINFO && ActiveCallHandle != 0)
                {
                    // With IgnoreMultipleCalls true, foreign ACD events skip this parking logic
                    // and continue to the main switch.
                    if (ActiveCallHandle != handle && IgnoreMultipleCalls != true)
                    {
                        // CONFERENCED and DEPOSIT, and CONNECTED or UNKNOWN for handles that are
                        // not parked, only log here and continue to the main switch, whose cases
                        // then handle the foreign leg.
                        if (msgID == (int)TxCallState.CS_CONNECTED || msgID == (int)TxCallState.CS_UNKNOWN || msgID == (int)TxCallState.CS_CONFERENCED || msgID == (int)TxCallState.CS_DEPOSIT)
                        {
                            // A parked call reported as UNKNOWN has gone. It is announced as
                            // removed under its negated handle and then forgotten.
                            if (msgID == (int)TxCallState.CS_UNKNOWN && waitingCalls.ContainsKey(handle))
                            {
                                PluginCallState removedCall = waitingCalls[handle];
                                // Negative handles mark parallel or conference sub-calls, so
                                // listeners can tell them from the active call's external handle.
                                RaiseCallInfoEvent(removedCall.CallerNumber, removedCall.CallerFullName, removedCall.CalledNumber, removedCall.CalledFullName, removedCall.NegotiatedNumber, CallEventPrefix.PARALLEL_EVENT_REMOVED.ToString() + removedCall.DisplayInfo, handle * -1);
                                waitingCalls.Remove(handle);
                                return;
                            }
                            // When a parked call connects, the current call is closed first and
                            // the parked call then takes over as the active call and waitingState.
                            if (msgID == (int)TxCallState.CS_CONNECTED && waitingCalls.ContainsKey(handle))
                            {
                                // Execution then continues into the main switch, whose
                                // CS_CONNECTED case handles the promoted call.
                                DorroNoEndCTICall();
                                ActiveCallHandle = handle;
                                waitingState = waitingCalls[handle];
                                waitingCalls.Remove(handle);
                            }
                            DebugMessage("CTEvent: parallel call state processed");
                        }
                        else
                        {
                            // An offering parallel call moves from OtherCalls into waitingCalls,
                            // and a new-call notification is raised under its negated handle.
                            if (msgID == (int)TxCallState.CS_OFFERING && !waitingCalls.ContainsKey(handle) && waitingState != null && waitingState.OtherCalls.ContainsKey(handle))
                            {
                                waitingCalls.Add(handle, waitingState.OtherCalls[handle]);
                                waitingState.OtherCalls.Remove(handle);
                                waitingCalls[handle].IsConference = false;
                                AppNewCall(handle * -1);
                                RaiseCallInfoEvent(waitingCalls[handle].CallerNumber, waitingCalls[handle].CallerFullName, null, null, null, null, handle * -1);
                            }
                            // Every other state for a foreign handle, such as DISCONNECTED or
                            // IDLE, is dropped here.
                            return;
                        }
                    }
                    else
                        DebugMessage("CTEvent: same active call event TAPI_PHONE_EVENT_ACDCALLINFO");
                }
            }

            DebugMessage("CTEvent: processing event");
            switch ((TxKDPhoneEvents)eventID)
            {
                #region number display event
                case TxKDPhoneEvents.TAPI_PHONE_EVENT_NUMBER_DISPLAY:
                    {
                        // Empty display text is ignored, so only non-empty text is raised and
                        // stored.
                        if (string.IsNullOrEmpty(pMsg1)) break;
                        DebugMessage("KD-Tele final call <-- number: '" + pMsg1 + "'");
                        // The display text is raised for the active call before it is known
                        // whether it belongs to the stored state.
                        RaiseCallInfoEvent(null, null, null, null, null, pMsg1, null);
                        if (waitingState == null)
                        {
                            DebugMessage("CTEvent: Create new callstate '" + port + "'");
                            // The first display event of a call creates the state for its port.
                            waitingState = new PluginCallState(port);
                        }
                        // Display info is stored only on the state of the call it belongs to. An
                        // event for another port is raised but not kept.
                        if (waitingState.CallId != port) break;
                        DebugMessage("CTEvent: Found assigned callid '" + port + "'");
                        if (string.IsNullOrEmpty(pMsg1)) break;
                        DebugMessage("CTEvent: display info set '" + pMsg1 + "'");
                        waitingState.DisplayInfo = pMsg1;
                        return;
                    }
                #endregion
                #region call state event
                case TxKDPhoneEvents.TAPI_PHONE_EVENT_CALL_STATE:
                    {
                        // A state event with no text and msgID -1 carries nothing and is skipped.
                        if (string.IsNullOrEmpty(pMsg1) && msgID == -1) break; // ignore

                        // Only the first caller text of a call is kept as initial call data. It is
                        // cleared again when the call ends.
                        if (string.IsNullOrEmpty(initialCallData_))
                        {
                            DebugMessage("CTEvent: Set Initial Call Data");
                            initialCallData_ = pMsg1;
                        }

                        if (waitingState == null)
                        {
                            DebugMessage("CTEvent: Create new callstate '" + port + "'");
                            waitingState = new PluginCallState(port);
                        }
                        else
                        {
                            DebugMessage("CTEvent: waiting state already existed " + waitingState.CallId + " ");
                        }
                        // An event with empty caller text can still create the state, but stores
                        // and raises nothing.
                        if (string.IsNullOrEmpty(pMsg1)) break;

                        if (waitingState.CallId == port)
                        {
                            DebugMessage("CTEvent: TAPI_PHONE_EVENT_CALL_STATE own call");
                            // Once a negotiated number is known for the own call, later state
                            // events no longer change its caller data.
                            if (!string.IsNullOrEmpty(waitingState.NegotiatedNumber))
                            {
                                DebugMessage("CTEvent: negotiated number already set '" + waitingState.NegotiatedNumber + "'");
                                return;
                            }
                            DebugMessage("CTEvent: Found assigned callid '" + port + "'");
                            if (!string.IsNullOrEmpty(pMsg1))
                            {
                                DebugMessage("CTEvent: waiting state adding caller number '" + pMsg1 + "'");
                                waitingState.CallerNumber = pMsg1;
                            }
                            // White-space-only name text is treated as missing, so "  " leaves the
                            // caller number in the name field.
                            if (!string.IsNullOrEmpty(pMsg2) && !string.IsNullOrWhiteSpace(pMsg2))
                            {
                                DebugMessage("CTEvent: waiting state adding caller full name '" + pMsg2 + "'");
                                waitingState.CallerFullName = pMsg2;
                            }
                            else
                            {
                                waitingState.CallerFullName = pMsg1;
                            }
                            // FirstCallerNumber is set only once, so it keeps the earliest caller
                            // even when later events replace CallerNumber.
                            if (string.IsNullOrEmpty(waitingState.FirstCallerNumber))
                            {
                                DebugMessage("CTEvent: waiting state adding first number '" + pMsg1 + "'");
                                waitingState.FirstCallerNumber = pMsg1;
                            }
                        }
                        DebugMessage("CTEvent: ActiveCallId=" + pMsg1);
                        // Updated from every non-empty caller text that gets this far, including
                        // events whose port differs from the stored state's CallId.
                        ActiveCallId = pMsg1;
                        // After SPECIALINFO has marked the call as identified, further caller
                        // notifications are suppressed until the call ends or goes idle.
                        if (callIdentified) break;
                        // When multiple calls are ignored, caller info is not raised from state
                        // events at all.
                        if (IgnoreMultipleCalls == true) break;
                        DebugMessage("CTEvent: raise caller '" + pMsg1 + "' name '" + pMsg2 + "'");
                        // A null handle sends the info for the active call under its external
                        // handle.
                        RaiseCallInfoEvent(pMsg1, pMsg2, null, null, null, null, null);
                        return;
                    }
                #endregion
                #region acx connected event
                case TxKDPhoneEvents.TAPI_PHONE_EVENT_ACXCONNECTED:
                    {
                        // Connected-number events for any call but the active one are passed over.
                        if (ActiveCallHandle != 0 && port != ActiveCallHandle) break;
                        if (string.IsNullOrEmpty(pMsg1))
                        {
                            // With no called number from TAPI, the number dialled last can stand
                            // in, but only when UseOriginalCalledNumber parses as true. A
                            // non-boolean value makes bool.Parse throw.
                            string useOriginalNumber = ICT.GetSettingsValue("UseOriginalCalledNumber");
                            if (string.IsNullOrEmpty(useOriginalNumber) || !bool.Parse(useOriginalNumber)) break;
                            pMsg1 = OriginalCalledNumber;
                            // The stored dialled number is used once and then cleared, so a later
                            // call cannot reuse it.
                            OriginalCalledNumber = string.Empty;
                        }
                        else
                        {
                            string unwantedValue = RemoveUnwantedTapiValue;
                            DebugMessage("CTEvent: RemoveUnwantedTapiValue=" + unwantedValue);
                            // Every occurrence of the configured unwanted text is removed from the
                            // called number. For example, with the value "+" the number "+4930"
                            // becomes "4930".
                            if (!string.IsNullOrEmpty(unwantedValue) && pMsg1.Contains(unwantedValue))
                            {
                                DebugMessage("CTEvent: RemoveUnwantedTapiValue=" + unwantedValue + " found");
                                pMsg1 = pMsg1.Replace(unwantedValue, string.Empty);
                                DebugMessage("CTEvent: RemoveUnwantedTapiValue=" + unwantedValue + " result=" + pMsg1);
                            }
                        }

                        // Only the first called number of a call is kept as initial called data.
                        if (string.IsNullOrEmpty(initialCalledData_))
                        {
                            DebugMessage("CTEvent: Set Initial Called Data '" + pMsg1 + "'");
                            initialCalledData_ = pMsg1;
                        }
                        if (waitingState == null)
                        {
                            DebugMessage("CTEvent: Create new callstate '" + port + "'");
                            waitingState = new PluginCallState(port);
                        }
                        // Called data is stored only when the event's port matches the stored
                        // state's CallId.
                        if (waitingState.CallId == port)
                        {
                            DebugMessage("CTEvent: Found assigned callid '" + port + "', caller " + waitingState.CallerNumber + ", called " + waitingState.CalledNumber);
                            if (!string.IsNullOrEmpty(pMsg1))
                            {
                                // A called number equal to the caller number or to the active call
                                // id is an echo of the own side, so it is not recorded or raised.
                                if (waitingState.CallerNumber == pMsg1)
                                {
                                    DebugMessage("CTEvent: called number equals caller number, skip");
                                    return;
                                }
                                if (ActiveCallId == pMsg1)
                                {
                                    DebugMessage("CTEvent: called number equals active call id, skip");
                                    return;
                                }
                                DebugMessage("CTEvent: waiting state adding called number '" + pMsg1 + "'");
                                waitingState.CalledNumber = pMsg1;
                            }
                            if (string.IsNullOrEmpty(waitingState.FirstCalledNumber))
                            {
                                DebugMessage("CTEvent: waiting state adding first called number '" + pMsg1 + "'");
                                waitingState.FirstCalledNumber = pMsg1;
                            }
                            // An empty name leaves any earlier called name in place.
                            if (!string.IsNullOrEmpty(pMsg2))
                            {
                                DebugMessage("CTEvent: waiting state adding called full name '" + pMsg2 + "'");
                                waitingState.CalledFullName = pMsg2;
                            }
                        }
                        //This is for Plantronics Headsets
                        if (string.IsNullOrEmpty(acxconnectedCalledID_))
                        {
                            acxconnectedCalledID_ = pMsg1;
                            DebugMessage("CTEvent: AcxConnectedCalledID=" + acxconnectedCalledID_);
                        }
                        DebugMessage("CTEvent: raise called number '" + pMsg1 + "'");
                        // Raised even when the stored state belongs to another port, as long as
                        // the number was not skipped as an echo.
                        RaiseCallInfoEvent(null, null, pMsg1, pMsg2, null, null, null);
                        return;
                    }
                #endregion
                #region negotiated call params event
                case TxKDPhoneEvents.TAPI_PHONE_EVENT_NEGOTIATED_CALL_PARAMS:
                    {
                        // When IgnoreOnConnectedTAPI is set, negotiated parameter events are not
                        // processed at all.
                        if (SettingIgnoreOnConnectedTAPI) break;
                        DebugMessage("----------------------------------------");
                        DebugMessage("CTEvent: CallHandle=" + CallHandle);
                        DebugMessage("CTEvent: CallActive=" + CallActive.ToString());
                        DebugMessage("CTEvent: ActiveCallHandle=" + ActiveCallHandle);
                        DebugMessage("CTEvent: initialCalledData_=" + initialCalledData_);
                        DebugMessage("CTEvent: initialCallData_=" + initialCallData_);
                        DebugMessage("CTEvent: acxconnectedCalledID_=" + acxconnectedCalledID_);
                        DebugMessage("CTEvent: ActiveCallId=" + ActiveCallId);
                        DebugMessage("CTEvent: ExternalCallHandle=" + ExternalCallHandle);
                        DebugMessage("----------------------------------------");
                        // An event without a number stops after the debug block.
                        if (string.IsNullOrEmpty(pMsg1)) break;
                        if (waitingState == null)
                        {
                            DebugMessage("CTEvent: Create new callstate '" + port + "'");
                            waitingState = new PluginCallState(port);
                        }
                        // A negotiated number for another port is not stored, and the checks below
                        // then use the number already stored for the own call.
                        if (waitingState.CallId == port)
                        {
                            DebugMessage("CTEvent: Found assigned callid '" + port + "'");
                            if (!string.IsNullOrEmpty(pMsg1))
                            {
                                DebugMessage("CTEvent: waiting state adding negotiated number '" + pMsg1 + "'");
                                waitingState.NegotiatedNumber = pMsg1;
                            }
                        }
                        else
                        {
                            DebugMessage("CTEvent: waitingState.CallId(" + waitingState.CallId + ")!=port(" + port + ")");
                        }
                        DebugMessage("CTEvent: negotiated=" + waitingState.NegotiatedNumber + ", " + waitingState.CallId + ", initial data (" + initialCallData_ + ", " + initialCalledData_ + ")");

                        string raiseNegotiated = ICT.GetSettingsValue("RaiseNegotiatedCalls");
                        bool openCall = false;
                        // RaiseNegotiatedCalls defaults to on: only a present value other than
                        // "true" (in any case) disables opening calls from negotiated numbers.
                        if (string.IsNullOrEmpty(raiseNegotiated) || !string.IsNullOrEmpty(raiseNegotiated) && raiseNegotiated.ToUpper() == "TRUE")
                            openCall = true;
                        DebugMessage("CTEvent: open call=" + openCall.ToString());
                        DebugMessage("CTEvent: NegotiatedNumber=" + waitingState.NegotiatedNumber);
                        DebugMessage("CTEvent: initialCallData_=" + initialCallData_);
                        DebugMessage("CTEvent: initialCalledData_=" + initialCalledData_);
                        DebugMessage("CTEvent: ICT.IsCallActive=" + ICT.IsCallActive().ToString());
                        DebugMessage("CTEvent: ActiveCallHandle=" + ActiveCallHandle);
                        DebugMessage("CTEvent: port=" + port);
                        DebugMessage("CTEvent: pMsg1=" + pMsg1);
                        DebugMessage("CTEvent: ActiveCallId=" + ActiveCallId);
                        if (!openCall)
                        {
                            DebugMessage("CTEvent: negotiated call is not opened");
                            return;
                        }

                        bool proceed = true;
                        // Asks the handler whether it has an active call, which is separate from
                        // this class's IsCallActive property.
                        if (ICT.IsCallActive())
                        {
                            var currentCallNumber = ICT.CurrentCallNumber;
                            if (currentCallNumber != null)
                            {
                                DebugMessage("CTEvent: actcall-exists: " + currentCallNumber);
                                // During an active call on the same port, a negotiated number that
                                // differs from the current number is sent as an info update
                                // instead of opening a call.
                                if (ActiveCallHandle == port && currentCallNumber != pMsg1)
                                {
                                    // The negotiated number goes out as the caller number and the
                                    // port as the connected-number text, for the active call.
                                    RaiseCallInfoEvent(pMsg1, null, null, null, port.ToString(), null, null);
                                    proceed = false;
                                }
                            }
                        }
                        if (!proceed) break;

                        // A negotiated number that matches the end of the known caller or called
                        // data adds nothing for the active call. For example, "1234" matches
                        // "+49301234".
                        if (!string.IsNullOrEmpty(waitingState.NegotiatedNumber) && initialCallData_.EndsWith(waitingState.NegotiatedNumber) ||
                            !string.IsNullOrEmpty(waitingState.NegotiatedNumber) && initialCalledData_.EndsWith(waitingState.NegotiatedNumber))
                        {
                            // A match for a call on another port does not end processing; the
                            // later checks still run.
                            if (ActiveCallHandle == port)
                            {
                                DebugMessage("CTEvent: negotiated number already known for this call");
                                return;
                            }
                        }
                        DebugMessage("CTEvent: checking active call");
                        if (ICT.IsCallActive() && ActiveCallHandle == port)
                        {
                            DebugMessage("CTEvent: call is active");
                            DebugMessage("CTEvent: raise for call " + port.ToString() + " negotiated number '" + waitingState.NegotiatedNumber + "'");
                            RaiseCallInfoEvent(waitingState.NegotiatedNumber, null, null, null, port.ToString(), null, null);
                            return;
                        }
                        // A call is opened from a negotiated number only when nothing is active:
                        // no handler call, no handle and no call id. This raises Offering, then
                        // the info, then Connected.
                        if (!ICT.IsCallActive() && ActiveCallHandle == 0 && string.IsNullOrEmpty(ActiveCallId))
                        {
                            DebugMessage("CTEvent: no active call, opening call for negotiated number");
                            // The port becomes the active handle and the negotiated number becomes
                            // the caller number and call id, so later events for this port are
                            // treated as the own call.
                            ActiveCallHandle = port;
                            initialCallData_ = waitingState.NegotiatedNumber;
                            ActiveCallId = waitingState.NegotiatedNumber;
                            waitingState.CallerNumber = waitingState.NegotiatedNumber;
                            waitingState.CallId = ActiveCallHandle;
                            RaiseCallEvent(LineCallState.Offering, 0);
                            RaiseCallInfoEvent(waitingState.NegotiatedNumber, null, null, null, port.ToString(), null, null);
                            RaiseCallEvent(LineCallState.Connected, 0);
                            return;
                        }
                        DebugMessage("CTEvent: negotiated call params ignored");
                        return;
                    }
                #endregion
                #region call line events
                // For ACD call info, msgID carries the call state, and handle carries the call id.
                case TxKDPhoneEvents.TAPI_PHONE_EVENT_ACDCALLINFO:
                    DebugMessage("CTEvent: TAPI_PHONE_EVENT_ACDCALLINFO " + ((TxCallState)msgID).ToString());
                    switch ((TxCallState)msgID)
                    {
                        case TxCallState.CS_INITIATED:
                            {
                                // INITIATED opens an outgoing call only in skip-transfer mode, and
                                // only when no call is active or identified.
                                if (!SettingSkipTransferMode() || callIdentified || ActiveCallHandle != 0) break;
                                // The pending state is taken and cleared before AppNewCall runs,
                                // so handlers start from a fresh state. Its data is replayed only
                                // if it belongs to this handle.
                                PluginCallState savedCall = waitingState;
                                waitingState = null;
                                // The handle is set before Dialtone is raised, so the event and
                                // the new-call notification both use the new call's external
                                // handle.
                                ActiveCallHandle = handle;
                                RaiseCallEvent(LineCallState.Dialtone, 0);
                                if (AppNewCall != null)
                                {
                                    ActiveCallHandle = handle;
                                    if (!Disabled)
                                        AppNewCall(ExternalCallHandle);
                                }
                                DebugMessage("CTEvent: New Call triggered");
                                // The replay sends caller, called and negotiated numbers in one
                                // event, with empty fields as null and the called name left out.
                                if (savedCall != null && savedCall.CallId == ActiveCallHandle)
                                {
                                    DebugMessage("CTEvent: Call event triggered");
                                    string callerNumber = null;
                                    string calledNumber = null;
                                    string negotiatedNumber = null;
                                    if (!string.IsNullOrEmpty(savedCall.CallerNumber))
                                    {
                                        DebugMessage("CTEvent: CallerNumber: " + savedCall.CallerNumber);
                                        callerNumber = savedCall.CallerNumber;
                                    }
                                    if (!string.IsNullOrEmpty(savedCall.CalledNumber))
                                    {
                                        DebugMessage("CTEvent: CalledNumber: " + savedCall.CalledNumber);
                                        calledNumber = savedCall.CalledNumber;
                                    }
                                    if (!string.IsNullOrEmpty(savedCall.NegotiatedNumber))
                                    {
                                        DebugMessage("CTEvent: NegotiatedNumber: " + savedCall.NegotiatedNumber);
                                        negotiatedNumber = savedCall.NegotiatedNumber;
                                    }
                                    RaiseCallInfoEvent(callerNumber, savedCall.CallerFullName, calledNumber, null, negotiatedNumber, null, null);
                                    DebugMessage("CTEvent: CallInfoEvent end");
                                }
                                else if (savedCall == null)
                                    DebugMessage("CTEvent: No waiting for call state event info");
                                else
                                    DebugMessage("CTEvent: savedcall id different, " + savedCall.CallId + " instead of " + ActiveCallHandle);
                                DebugMessage("CTEvent: Call info triggered");
                                return;
                            }
                        case TxCallState.CS_OFFERING:
                            {
                                DebugMessage("CTEvent: CS_OFFERING local extension " + localTAPIextension);
                                // An offering whose caller is the own local extension is our own
                                // outgoing call and raises nothing.
                                if (waitingState != null && waitingState.CallerNumber == localTAPIextension)
                                {
                                    DebugMessage("CTEvent: own outgoing call from " + localTAPIextension);
                                    return;
                                }
                                // The first offering while no call is active takes over the
                                // event's handle.
                                if (ActiveCallHandle == 0)
                                {
                                    ActiveCallHandle = handle;
                                    DebugMessage("CTEvent: activeCallHandle is set to " + handle.ToString());
                                }
                                else if (ActiveCallHandle != 0)
                                {
                                    // A second offering reaches here only when PreventEventDrops
                                    // keeps the filter from parking or dropping it; Offering is
                                    // then raised under the handle that is already active.
                                    if (IgnoreMultipleCalls == true)
                                        break;
                                }
                                RaiseCallEvent(LineCallState.Offering, 0);
                                if (waitingState != null && waitingState.CallId == handle)
                                {
                                    // Marks the call as incoming, which decides how CONFERENCED
                                    // assigns caller and called data to the legs.
                                    waitingState.IsIncoming = true;
                                    string callerNumber = null;
                                    string calledNumber = null;
                                    string negotiatedNumber = null;
                                    if (!string.IsNullOrEmpty(waitingState.CallerNumber))
                                    {
                                        DebugMessage("CTEvent: CallerNumber: " + waitingState.CallerNumber);
                                        callerNumber = waitingState.CallerNumber;
                                    }
                                    if (!string.IsNullOrEmpty(waitingState.CalledNumber))
                                    {
                                        DebugMessage("CTEvent: CalledNumber: " + waitingState.CalledNumber);
                                        calledNumber = waitingState.CalledNumber;
                                    }
                                    if (!string.IsNullOrEmpty(waitingState.NegotiatedNumber))
                                    {
                                        DebugMessage("CTEvent: NegotiatedNumber: " + waitingState.NegotiatedNumber);
                                        negotiatedNumber = waitingState.NegotiatedNumber;
                                    }
                                    RaiseCallInfoEvent(callerNumber, waitingState.CallerFullName, calledNumber, null, negotiatedNumber, null, null);
                                    return;
                                }
                                if (waitingState == null)
                                {
                                    DebugMessage("CTEvent: No waiting for call state event info");
                                    return;
                                }
                                DebugMessage("CTEvent: waiting state id different, " + waitingState.CallId + " instead of " + handle);
                                return;
                            }
                        case TxCallState.CS_DIALING:
                            {
                                // DIALING is used only in skip-transfer mode while the handler has
                                // an active call; it makes this handle the active one and raises
                                // Connected.
                                if (!SettingSkipTransferMode() || !ICT.IsCallActive()) break;
                                ActiveCallHandle = handle;
                                DebugMessage("CTEvent: CS_DIALING on call " + handle.ToString() + " connected");
                                RaiseCallEvent(LineCallState.Connected, 0);
                                return;
                            }
                        case TxCallState.CS_CONNECTED:
                            {
                                // While the handler already has an active call, a CONNECTED event
                                // for another handle is recorded as a waiting side call instead of
                                // replacing the current call.
                                if (ICT.IsCallActive() && waitingState != null)
                                {
                                    // A CONNECTED for the stored call's own id raises Offering and
                                    // then Connected, without replaying the call info.
                                    if (waitingState.CallId == handle)
                                    {
                                        ActiveCallHandle = handle;
                                        DebugMessage("CTEvent: CS_CONNECTED on own call " + handle.ToString());
                                        RaiseCallEvent(LineCallState.Offering, 0);
                                        RaiseCallEvent(LineCallState.Connected, 0);
                                        return;
                                    }
                                    PluginCallState otherCall = new PluginCallState(handle);
                                    // Data saved earlier under the negated id of the current call
                                    // is copied into the new side call.
                                    int previousKey = waitingState.CallId * -1;
                                    if (waitingState.OtherCalls.ContainsKey(previousKey))
                                    {
                                        otherCall.CalledNumber = waitingState.OtherCalls[previousKey].CalledNumber;
                                        otherCall.CalledFullName = waitingState.OtherCalls[previousKey].CalledFullName;
                                        otherCall.CallerNumber = waitingState.OtherCalls[previousKey].CallerNumber;
                                        otherCall.CallerFullName = waitingState.OtherCalls[previousKey].CallerFullName;
                                        otherCall.IsIncoming = waitingState.OtherCalls[previousKey].IsIncoming;
                                    }
                                    if (!waitingState.OtherCalls.ContainsKey(handle))
                                        waitingState.OtherCalls.Add(handle, otherCall);
                                    // The side call is marked as waiting; its data was filled from
                                    // earlier events or copied above.
                                    waitingState.OtherCalls[handle].IsWaiting = true;
                                    return;
                                }
                                ActiveCallHandle = handle;
                                DebugMessage("CTEvent: activeCallHandle is set to " + handle.ToString());
                                // In skip-transfer mode, Connected is not raised here. Offering is
                                // raised only if RaiseOfferingOnConnected is "true".
                                if (SettingSkipTransferMode())
                                {
                                    DebugMessage("CTEvent: CS_CONNECTED in skip transfer mode");
                                    // RaiseOfferingOnConnected is compared after ToUpper, so any
                                    // letter case of "true" enables it.
                                    if (ICT.GetSettingsValue("RaiseOfferingOnConnected") != null && ICT.GetSettingsValue("RaiseOfferingOnConnected").ToUpper().ToString() == "TRUE")
                                        RaiseCallEvent(LineCallState.Offering, 0);
                                }
                                else
                                    RaiseCallEvent(LineCallState.Connected, 0);
                                if (waitingState != null)
                                {
                                    string callerNumber = null;
                                    string calledNumber = null;
                                    string negotiatedNumber = null;
                                    if (!string.IsNullOrEmpty(waitingState.CallerNumber))
                                    {
                                        DebugMessage("CTEvent: CallerNumber: " + waitingState.CallerNumber);
                                        callerNumber = waitingState.CallerNumber;
                                    }
                                    if (!string.IsNullOrEmpty(waitingState.CalledNumber))
                                    {
                                        DebugMessage("CTEvent: CalledNumber: " + waitingState.CalledNumber);
                                        calledNumber = waitingState.CalledNumber;
                                    }
                                    if (!string.IsNullOrEmpty(waitingState.NegotiatedNumber))
                                    {
                                        DebugMessage("CTEvent: NegotiatedNumber: " + waitingState.NegotiatedNumber);
                                        negotiatedNumber = waitingState.NegotiatedNumber;
                                    }
                                    RaiseCallInfoEvent(callerNumber, waitingState.CallerFullName, calledNumber, null, negotiatedNumber, null, null);
                                    // Connected is raised a second time after the info only when
                                    // the handler reports an active call.
                                    if (!ICT.IsCallActive()) break;
                                    RaiseCallEvent(LineCallState.Connected, 0);
                                    return;
                                }
                                DebugMessage("CTEvent: No waiting for call state event info");
                                return;
                            }
                        case TxCallState.CS_CONFERENCED:
                            {
                                // Without stored call data a conference event is ignored.
                                if (waitingState == null) break;
                                waitingState.IsConference = true;
                                PluginCallState ownCall = null;
                                PluginCallState otherCall = null;
                                // The conference members are sorted into this line's own leg and
                                // the other leg. Missing legs are created; the other leg uses a
                                // negated id when it would clash with the own id.
                                foreach (PluginCallState call in waitingState.OtherCalls.Values)
                                {
                                    // If OtherCalls holds several foreign legs, the last one
                                    // enumerated becomes the other leg.
                                    if (call.CallId == waitingState.CallId)
                                        ownCall = call;
                                    else
                                        otherCall = call;
                                }
                                if (ownCall == null)
                                {
                                    ownCall = new PluginCallState(waitingState.CallId);
                                    waitingState.OtherCalls.Add(waitingState.CallId, ownCall);
                                }
                                if (otherCall == null)
                                {
                                    // With a stored CallId of 5 and a handle of 5, the other leg
                                    // is created with id -5 so the two keys stay distinct.
                                    if (waitingState.CallId != handle)
                                        otherCall = new PluginCallState(handle);
                                    else
                                        otherCall = new PluginCallState(handle * -1);
                                    if (!waitingState.OtherCalls.ContainsKey(otherCall.CallId))
                                        waitingState.OtherCalls.Add(otherCall.CallId, otherCall);
                                }
                                // On the own handle, Conferenced is raised and every leg is
                                // announced as joined under the negated handle.
                                if (waitingState.CallId == handle)
                                {
                                    RaiseCallEvent(LineCallState.Conferenced, 0);
                                    // For an incoming call the remote party is the caller, and for
                                    // an outgoing call the remote party is the called side, so the
                                    // caller data is swapped to match.
                                    if (waitingState.IsIncoming)
                                    {
                                        otherCall.CallerNumber = waitingState.CallerNumber;
                                        otherCall.CallerFullName = waitingState.CallerFullName;
                                        ownCall.CallerNumber = waitingState.CalledNumber;
                                        ownCall.CallerFullName = waitingState.CalledFullName;
                                    }
                                    else
                                    {
                                        ownCall.CallerNumber = waitingState.CallerNumber;
                                        ownCall.CallerFullName = waitingState.CallerFullName;
                                        otherCall.CallerNumber = waitingState.CalledNumber;
                                        otherCall.CallerFullName = waitingState.CalledFullName;
                                    }
                                    foreach (PluginCallState call in waitingState.OtherCalls.Values)
                                    {
                                        RaiseCallInfoEvent(call.CallerNumber, call.CallerFullName, call.CalledNumber, call.CalledFullName, call.NegotiatedNumber, CallEventPrefix.CONFERENCE_EVENT_JOINED.ToString() + call.DisplayInfo, handle * -1);
                                    }
                                    break;
                                }
                                // For a foreign handle only a known leg is announced, with its
                                // called data in the caller fields and its caller data in the
                                // called fields.
                                if (!waitingState.OtherCalls.ContainsKey(handle)) break;
                                PluginCallState joinedCall = waitingState.OtherCalls[handle];
                                RaiseCallInfoEvent(joinedCall.CalledNumber, joinedCall.CalledFullName, joinedCall.CallerNumber, joinedCall.CallerFullName, joinedCall.NegotiatedNumber, CallEventPrefix.CONFERENCE_EVENT_JOINED.ToString() + joinedCall.DisplayInfo, handle * -1);
                                return;
                            }
                        case TxCallState.CS_DISCONNECTED:
                            {
                                if (waitingState != null && ActiveCallHandle != 0)
                                {
                                    // A disconnect of a side call, or of any leg in a conference,
                                    // removes only that leg. The whole call ends only when no legs
                                    // remain and skip-transfer is not "true".
                                    if (waitingState.CallId != handle || waitingState.IsConference)
                                    {
                                        //other call has ended, close.
                                        if (waitingState.OtherCalls.ContainsKey(handle))
                                        {
                                            PluginCallState endedCall = waitingState.OtherCalls[handle];
                                            endedCall.IsEnded = true;
                                            RaiseCallInfoEvent(endedCall.CallerNumber, endedCall.CallerFullName, endedCall.CalledNumber, endedCall.CalledFullName, endedCall.NegotiatedNumber, CallEventPrefix.CONFERENCE_EVENT_REMOVED.ToString() + endedCall.DisplayInfo, handle * -1);
                                            if (waitingState.OtherCalls.ContainsKey(handle))
                                            {
                                                waitingState.OtherCalls.Remove(handle);
                                                if (waitingState.OtherCalls.Count == 0)
                                                {
                                                    // no more calls inside
                                                    string endCallOnDisconnect = ICT.GetSettingsValue("skip blind/consultative transfer (if transfer already pressed)");
                                                    if (string.IsNullOrEmpty(endCallOnDisconnect) || string.IsNullOrWhiteSpace(endCallOnDisconnect) || endCallOnDisconnect.ToUpper() != "TRUE")
                                                    {
                                                        DebugMessage("##Disconnect##");
                                                        DorroNoEndCTICall(); // clear here
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // When IgnoreDisconnectedEvent is "true", a disconnect of
                                        // the own call leaves the call open.
                                        if (ICT.GetSettingsValue("IgnoreDisconnectedEvent") != null && ICT.GetSettingsValue("IgnoreDisconnectedEvent").ToLower() == "true")
                                            break;
                                        DorroNoEndCTICall();
                                    }
                                }
                                else if (waitingState == null && ActiveCallHandle == handle)
                                {
                                    DorroNoEndCTICall();
                                }
                                DebugMessage("KD Tele call has ended, and connection is removed");
                                return;
                            }
                        case TxCallState.CS_DEPOSIT:
                            {
                                // A DEPOSIT event ends and removes only a known side leg. It never
                                // ends the own call unless that call is in a conference.
                                if (waitingState == null || (waitingState.CallId == handle && !waitingState.IsConference) || !waitingState.OtherCalls.ContainsKey(handle))
                                    break;
                                // The leg is marked ended and removed, and unlike DISCONNECTED no
                                // removal info is raised.
                                waitingState.OtherCalls[handle].IsEnded = true;
                                if (!waitingState.OtherCalls.ContainsKey(handle)) break;
                                waitingState.OtherCalls.Remove(handle);
                                return;
                            }
                        case TxCallState.CS_ABORT:
                            {
                                bool endOnAbort = false;
                                string abortSetting = ICT.GetSettingsValue("EndCallOnAbort");
                                if (!string.IsNullOrEmpty(abortSetting))
                                    bool.TryParse(abortSetting, out endOnAbort);
                                // An abort ends the call only when EndCallOnAbort parses as true.
                                // With no call known, only Disconnected is raised.
                                if (!endOnAbort) break;
                                if (waitingState != null || ActiveCallHandle != 0)
                                {
                                    DebugMessage("CTEvent: call aborted");
                                    string endCallOnDisconnect = ICT.GetSettingsValue("skip blind/consultative transfer (if transfer already pressed)");
                                    // With the skip-transfer setting "true", the aborted call is
                                    // kept open and nothing is raised.
                                    if (string.IsNullOrEmpty(endCallOnDisconnect) || string.IsNullOrWhiteSpace(endCallOnDisconnect) || endCallOnDisconnect.ToUpper() != "TRUE")
                                    {
                                        DebugMessage("##Disconnect##");
                                        DorroNoEndCTICall();
                                    }
                                    else
                                    {
                                        DebugMessage("CTEvent: call is kept open");
                                        return;
                                    }
                                }
                                else
                                {
                                    RaiseCallEvent(LineCallState.Disconnected, 0);
                                }
                                DebugMessage("CTEvent: abort handled");
                                return;
                            }
                        case TxCallState.CS_UNKNOWN:
                            {
                                // UNKNOWN follows the DISCONNECTED rules for legs, but for the own
                                // call it has no IgnoreDisconnectedEvent check and is governed by
                                // the skip-transfer setting.
                                if (ActiveCallHandle != 0)
                                {
                                    if (waitingState != null)
                                    {
                                        if (waitingState.CallId != handle || waitingState.IsConference)
                                        {
                                            if (waitingState.OtherCalls.ContainsKey(handle))
                                            {
                                                PluginCallState endedCall = waitingState.OtherCalls[handle];
                                                endedCall.IsEnded = true;
                                                RaiseCallInfoEvent(endedCall.CallerNumber, endedCall.CallerFullName, endedCall.CalledNumber, endedCall.CalledFullName, endedCall.NegotiatedNumber, CallEventPrefix.CONFERENCE_EVENT_REMOVED.ToString() + endedCall.DisplayInfo, handle * -1);
                                                if (waitingState.OtherCalls.ContainsKey(handle))
                                                {
                                                    waitingState.OtherCalls.Remove(handle);
                                                    if (waitingState.OtherCalls.Count == 0)
                                                    {
                                                        string endCallOnDisconnect = ICT.GetSettingsValue("skip blind/consultative transfer (if transfer already pressed)");
                                                        if (string.IsNullOrEmpty(endCallOnDisconnect) || string.IsNullOrWhiteSpace(endCallOnDisconnect) || endCallOnDisconnect.ToUpper() != "TRUE")
                                                        {
                                                            DebugMessage("##Disconnect##");
                                                            DorroNoEndCTICall(); // clear here
                                                        }
                                                    }
                                                }
                                            }
                                            else if (waitingState.OtherCalls.Count == 0 && ActiveCallHandle == handle)
                                            {
                                                DorroNoEndCTICall();
                                            }
                                        }
                                        else
                                        {
                                            DebugMessage("CTEvent: call aborted");
                                            string endCallOnDisconnect = ICT.GetSettingsValue("skip blind/consultative transfer (if transfer already pressed)");
                                            if (string.IsNullOrEmpty(endCallOnDisconnect) || string.IsNullOrWhiteSpace(endCallOnDisconnect) || endCallOnDisconnect.ToUpper() != "TRUE")
                                            {
                                                DebugMessage("##Disconnect##");
                                                DorroNoEndCTICall();
                                            }
                                            else
                                            {
                                                DebugMessage("CTEvent: call is kept open");
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        DorroNoEndCTICall();
                                    }
                                }
                                else
                                {
                                    // With no active call, only Disconnected is raised, and it
                                    // goes out under the external handle of 0.
                                    RaiseCallEvent(LineCallState.Disconnected, 0);
                                }
                                DebugMessage("CTEvent: TAPI_PHONE_EVENT_ACDCALLINFO done");
                                return;
                            }
                        case TxCallState.CS_IDLE:
                            {
                                // While multiple calls are ignored, IDLE for a handle other than
                                // the active one is skipped.
                                if (ActiveCallHandle != handle)
                                {
                                    if (IgnoreMultipleCalls == true)
                                        break;
                                }
                                // Idle always clears the identified flag, so the next call can
                                // raise caller info and open a window again.
                                callIdentified = false;
                                RaiseCallEvent(LineCallState.Disconnected, 0);
                                DebugMessage("CTEvent: call is idle");
                                // With ForceEndConnection set to exactly "true", the phone is shut
                                // down and reinitialised after every idle event. DoEvents lets
                                // pending messages run between the two steps.
                                if (ICT.GetSettingsValue("ForceEndConnection") != null && ICT.GetSettingsValue("ForceEndConnection").ToString() == "true")
                                {
                                    DebugMessage("CTEvent: Disconnect started");
                                    ShutDown();
                                    try
                                    {
                                        Application.DoEvents();
                                    }
                                    catch { }
                                    DebugMessage("CTEvent: Connect started");
                                    // A null argument skips both the setup and the reconnect
                                    // branch, so Initialize only creates the phone if ShutDown
                                    // left it null.
                                    Initialize(null);
                                    ActivateLine(activeLine);
                                    DebugMessage("CTEvent: Connect finished");
                                }
                                // The per-call state is cleared last, so the reconnect above still
                                // sees the old active line.
                                waitingState = null;
                                ActiveCallHandle = 0;
                                initialCalledData_ = string.Empty;
                                initialCallData_ = string.Empty;
                                acxconnectedCalledID_ = string.Empty;
                                ActiveCallId = string.Empty;
                                return;
                            }
                        case TxCallState.CS_DIALTONE:
                            {
                                // A dial tone is ignored while a call is already active.
                                if (ActiveCallHandle != 0) break;
                                // Unlike most cases, this one checks the handler for null and
                                // treats missing settings as empty.
                                string dialtoneMode = ICT != null ? ICT.GetSettingsValue("DialtoneMode") : string.Empty;
                                DebugMessage("CTEvent: DialtoneMode=" + dialtoneMode);
                                string skipDialtone = ICT != null ? ICT.GetSettingsValue("SkipDialtone") : string.Empty;
                                // A dial tone opens a call only if SkipDialtone is not "true",
                                // DialtoneMode is empty or "yes", and the call is not yet
                                // identified.
                                if (!string.IsNullOrEmpty(skipDialtone) && skipDialtone.ToUpper() == "TRUE" ||
                                    !string.IsNullOrEmpty(dialtoneMode) && dialtoneMode.ToUpper() != "YES" ||
                                    callIdentified)
                                    break;
                                // Same takeover and replay as INITIATED: the pending state is
                                // taken, the handle is set, Dialtone and AppNewCall are raised,
                                // and matching data is replayed.
                                PluginCallState savedCall = waitingState;
                                waitingState = null;
                                ActiveCallHandle = handle;
                                RaiseCallEvent(LineCallState.Dialtone, 0);
                                if (AppNewCall != null)
                                {
                                    ActiveCallHandle = handle;
                                    if (!Disabled)
                                        AppNewCall(ExternalCallHandle);
                                }
                                DebugMessage("CTEvent: New Call triggered");
                                if (savedCall != null && savedCall.CallId == ActiveCallHandle)
                                {
                                    DebugMessage("CTEvent: Call event triggered");
                                    string callerNumber = null;
                                    string calledNumber = null;
                                    string negotiatedNumber = null;
                                    if (!string.IsNullOrEmpty(savedCall.CallerNumber))
                                    {
                                        DebugMessage("CTEvent: CallerNumber: " + savedCall.CallerNumber);
                                        callerNumber = savedCall.CallerNumber;
                                    }
                                    if (!string.IsNullOrEmpty(savedCall.CalledNumber))
                                    {
                                        DebugMessage("CTEvent: CalledNumber: " + savedCall.CalledNumber);
                                        calledNumber = savedCall.CalledNumber;
                                    }
                                    if (!string.IsNullOrEmpty(savedCall.NegotiatedNumber))
                                    {
                                        DebugMessage("CTEvent: NegotiatedNumber: " + savedCall.NegotiatedNumber);
                                        negotiatedNumber = savedCall.NegotiatedNumber;
                                    }
                                    RaiseCallInfoEvent(callerNumber, savedCall.CallerFullName, calledNumber, null, negotiatedNumber, null, null);
                                    DebugMessage("CTEvent: CallInfoEvent end");
                                }
                                else if (savedCall == null)
                                    DebugMessage("CTEvent: No waiting for call state event info");
                                else
                                    DebugMessage("CTEvent: savedcall id different, " + savedCall.CallId + " instead of " + ActiveCallHandle);
                                DebugMessage("CTEvent: Call info triggered");
                                return;
                            }
                        case TxCallState.CS_RINGBACK:
                            {
                                if (ActiveCallHandle != 0) break;
                                // The handle is taken only when AppNewCall has a subscriber;
                                // otherwise ActiveCallHandle stays 0 and the info below goes out
                                // under handle 0.
                                if (AppNewCall != null)
                                {
                                    ActiveCallHandle = handle;
                                    if (!Disabled)
                                    {
                                        AppNewCall(ExternalCallHandle);
                                        RaiseCallEvent(LineCallState.Dialtone, 0);
                                    }
                                }
                                if (callIdentified) break;
                                // The last caller text is sent as the caller and the first called
                                // number as the called number.
                                RaiseCallInfoEvent(ActiveCallId, null, initialCalledData_, null, null, null, null);
                                return;
                            }
                        case TxCallState.CS_PROCEEDING:
                            {
                                string openOnProceeding = ICT.GetSettingsValue("OpenCallOnProceeding");
                                DebugMessage("CTEvent: OpenCallOnProceeding=" + openOnProceeding);
                                // PROCEEDING opens a call only when OpenCallOnProceeding is
                                // "true".
                                if (string.IsNullOrEmpty(openOnProceeding) || !(openOnProceeding.ToUpper() == "TRUE")) break;
                                // The handle is set before Dialtone and the new-call notification,
                                // as in the other cases that open calls.
                                ActiveCallHandle = handle;
                                RaiseCallEvent(LineCallState.Dialtone, 0);
                                if (AppNewCall != null)
                                {
                                    ActiveCallHandle = handle;
                                    if (!Disabled)
                                        AppNewCall(ExternalCallHandle);
                                }
                                if (callIdentified) break;
                                RaiseCallInfoEvent(ActiveCallId, null, initialCalledData_, null, null, null, null);
                                return;
                            }
                        case TxCallState.CS_INCOMING:
                            {
                                // Incoming calls open a window only when no call is active and the
                                // call is not yet identified.
                                if (callIdentified || ActiveCallHandle != 0) break;
                                DebugMessage("CTEvent: CS_INCOMING an incoming call has been detected");
                                PluginCallState savedCall = waitingState;
                                waitingState = null;
                                // CallActive is checked after the caller has already excluded a
                                // non-zero handle, so the window opens once per call.
                                if (AppNewCall != null && !CallActive)
                                {
                                    ActiveCallHandle = handle;
                                    if (!Disabled)
                                    {
                                        DebugMessage("CTEvent: CS_INCOMING open new window '" + ExternalCallHandle + "'");
                                        AppNewCall(ExternalCallHandle);
                                    }
                                }
                                DebugMessage("CTEvent: New Call triggered");
                                // Unlike the other cases, caller, called and negotiated numbers
                                // are raised as separate info events, one for each non-empty
                                // value.
                                if (savedCall != null && savedCall.CallId == ActiveCallHandle)
                                {
                                    DebugMessage("CTEvent: waiting state caller '" + savedCall.CallerNumber + "' called '" + savedCall.CalledNumber + "' negotiated '" + savedCall.NegotiatedNumber + "'");
                                    if (!string.IsNullOrEmpty(savedCall.CallerNumber))
                                    {
                                        DebugMessage("CTEvent: CallerNumber: " + savedCall.CallerNumber);
                                        RaiseCallInfoEvent(savedCall.CallerNumber, savedCall.CallerFullName, null, null, null, null, null);
                                    }
                                    else
                                        DebugMessage("CTEvent: no caller number");
                                    if (!string.IsNullOrEmpty(savedCall.CalledNumber))
                                    {
                                        DebugMessage("CTEvent: CalledNumber: " + savedCall.CalledNumber);
                                        RaiseCallInfoEvent(null, null, savedCall.CalledNumber, null, null, null, null);
                                    }
                                    else
                                        DebugMessage("CTEvent: no called number");
                                    if (!string.IsNullOrEmpty(savedCall.NegotiatedNumber))
                                    {
                                        DebugMessage("CTEvent: NegotiatedNumber: " + savedCall.NegotiatedNumber);
                                        RaiseCallInfoEvent(null, null, null, null, savedCall.NegotiatedNumber, null, null);
                                    }
                                    else
                                        DebugMessage("CTEvent: no negotiated number");
                                    DebugMessage("CTEvent: CallInfoEvent end");
                                }
                                DebugMessage("CTEvent: Call info triggered");
                                return;
                            }
                        case TxCallState.CS_SPECIALINFO:
                            DebugMessage("CTEvent: call identified");
                            // SPECIALINFO only marks the call as identified. Later caller
                            // notifications are suppressed until the call ends.
                            callIdentified = true;
                            return;
                    }
                    break;
                #endregion
                #region consult events
                case TxKDPhoneEvents.TAPI_PHONE_EVENT_CONSULT_CALL_STATE:
                    // For consult events, msgID carries the consult call state.
                    switch ((TxConsultCallState)msgID)
                    {
                        case TxConsultCallState.CCS_CONFIRMATION:
                            DebugMessage("CTEvent: consult call complete");
                            // The consult call is completed or cancelled as soon as the phone
                            // reports confirmation or null, with no prompt to the user.
                            kdPhone.ConsultCallComplete();
                            return;
                        case TxConsultCallState.CCS_NULL:
                            DebugMessage("CTEvent: consult call cancel");
                            kdPhone.ConsultCallCancel();
                            return;
                        // A consultative wait is only logged.
                        case TxConsultCallState.CCS_CONSULTATIVEWAIT:
                            DebugMessage("CTEvent: consult call waiting");
                            break;
                    }
                    break;
                #endregion
            }
        }


        #region advanced features - not interface functions
        /// <summary>
        /// Ends the current call: clears the pending state and identification, raises Disconnected,
        /// resets the handle and the initial data, and optionally rebuilds the phone connection.
        /// </summary>
        [MethodName("DorroNoEndCTICall")]
        private void DorroNoEndCTICall()
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("DorroNoEndCTICall");
            try
            {
                // State is cleared before Disconnected is raised, so handlers that query the
                // plugin see no pending call data. The handle is still set while the event goes
                // out.
                waitingState = null;
                callIdentified = false;
                RaiseCallEvent(LineCallState.Disconnected, 0);
                ActiveCallHandle = 0;

                initialCalledData_ = string.Empty;
                initialCallData_ = string.Empty;
                acxconnectedCalledID_ = string.Empty;
                ActiveCallId = string.Empty;

                // ForceEndConnection tears down and re-creates the phone connection after each
                // call ended here.
                if (ICT.GetSettingsValue("ForceEndConnection") != null && ICT.GetSettingsValue("ForceEndConnection").ToString() == "true")
                {
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("CTEvent: Disconnect started");
                    ShutDown();
                    try
                    {
                        Application.DoEvents();
                    }
                    catch { }
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("CTEvent: Connect started");
                    // A null argument only creates the phone when ShutDown left it null;
                    // ActivateLine then reuses the stored index.
                    Initialize(null);
                    ActivateLine(activeLine);
                    if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("CTEvent: Connect finished");
                }

                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("CTEvent: Clear Connection finished");
            }
            catch (Exception e2)
            {

                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e2);
                    Exception exchecker = e2.InnerException;
                    while (exchecker != null)
                    {
                        debugger.InnerError(exchecker);
                        exchecker = exchecker.InnerException;
                    }
                    debugger.LastException = e2;
                }

                // When the debugger asks for it, the exception is rethrown; otherwise it is only
                // logged.
                if (Debugger.ThrowOnException)
                    throw e2;

                if (Debugger.DebuggingIsActive && debugger != null) debugger.Information("CTEvent: Clear Connection failed");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null) debugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Each call creates and shows a new simulation form without blocking and replaces the
        /// stored reference, so dialing and answering notify the newest form.
        /// </summary>
        public void ShowSimulator()
        {
            Form1 simulator = new Form1(this);
            sim = simulator;
            simulator.Show();
        }

        #region Raising external callback events

        /// <summary>
        /// Raises call change event
        /// </summary>
        /// <param name="i">Current line state</param>
        /// <param name="activeHandle">The assigned call id for this event - 0 uses the external handle of the active call</param>
        private void RaiseCallEvent(LineCallState i, int activeHandle = 0)
        {
            DebugMessage("CTEvent: Raise+ " + i.ToString() + " " + activeHandle.ToString());
            // When disabled, nothing is raised, but the debug line is still written.
            if (Disabled == true)
                return;

            // Without subscribers nothing is sent, so only the debug line remains.
            if (OnCallStateEvent != null)
            {
                // A zero handle means the active call, sent as its external, range-folded handle.
                if (activeHandle == 0)
                {
                    DebugMessage("CTEvent: Raise Handle " + ExternalCallHandle + " " + i.ToString());
                    OnCallStateEvent(ExternalCallHandle, i);
                }
                else
                {
                    DebugMessage("CTEvent: Raise Handle " + activeHandle + " " + i.ToString());
                    OnCallStateEvent(activeHandle, i);
                }
            }
        }

        /// <summary>
        /// Method RaiseCallInfo
        /// description:Defines the calls attributes from the remote side and local side
        /// </summary>
        /// <param name="callerNumber"></param>
        /// <param name="callerFullName"></param>
        /// <param name="calledNumber"></param>
        /// <param name="CalledFullName"></param>
        /// <param name="connectedNumber"></param>
        /// <param name="additionalInfo"></param>
        /// <param name="callHandle">the call id, null uses the external handle of the active call</param>
        private void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calledNumber, string CalledFullName, string connectedNumber, string additionalInfo, int? callHandle)
        {
            DebugMessage("CTEvent: CallStateInfo-Event with "
                    + "callerNumber='" + callerNumber + "' "
                        + "callerFullName='" + callerFullName + "', '"
                        + calledNumber + "', '"
                        + CalledFullName + "', '"
                        + connectedNumber + "', '"
                        + additionalInfo
                       );

            // While disabled, only the debug line above is written.
            if (Disabled == true)
                return;

            if (OnCallStateInfoEvent != null)
            {
                try
                {
                    // This undoes the "#" replacement made before dialing, so listeners see "##"
                    // instead of "*2492".
                    callerNumber = ReplaceText(callerNumber, "*2492", "##");
                    calledNumber = ReplaceText(calledNumber, "*2492", "##");
                    callerFullName = ReplaceText(callerFullName, "*2492", "##");
                    CalledFullName = ReplaceText(CalledFullName, "*2492", "##");
                    connectedNumber = ReplaceText(connectedNumber, "*2492", "##");
                    additionalInfo = ReplaceText(additionalInfo, "*2492", "##");
                }
                catch (Exception exstring)
                {
                    DebugMessage("Conversion Error: " + exstring.Message + "\r\nStackTrace: \r\n" + exstring.StackTrace);
                }
                DebugMessage("CTEvent: With handle: " + callHandle);
                // A null handle targets the active call. Explicit handles, such as negative
                // sub-call ids, are passed through unchanged.
                OnCallStateInfoEvent(callHandle.HasValue ? callHandle.Value : ExternalCallHandle, callerNumber, callerFullName, calledNumber, CalledFullName, connectedNumber, additionalInfo);
            }
        }

        /// <summary>
        /// Null or empty text is returned unchanged; otherwise every occurrence is replaced, so
        /// "*2492123" becomes "##123".
        /// </summary>
        private static string ReplaceText(string text, string oldValue, string newValue)
        {
            if (!string.IsNullOrEmpty(text) && text.Contains(oldValue))
                text = text.Replace(oldValue, newValue);
            return text;
        }
        #endregion
        #region logging & error-handling
        /// <summary>
        /// Writes to the handler's debug log and raises OnError with false and a null last
        /// argument; either target is skipped when missing.
        /// </summary>
        private void WrapperError(string msg)
        {
            if (ICT != null)
                ICT.DebugMessage("Wrapper error: " + msg);
            if (OnError != null)
                OnError(this, false, "Wrapper error: " + msg, null);

        }
        #endregion

        #endregion

        #endregion

        #endregion

        #region public functions              

        /// <summary>
        /// Without an OnUserNotify subscriber the message is dropped and no translation is
        /// requested.
        /// </summary>
        private void UserMessageHandling(string msg, bool changemode)
        {
            if (OnUserNotify != null)
            {
                // The message key is translated first. Untranslated keys are shown as they are.
                if (OnTranslationRequest != null)
                    msg = OnTranslationRequest(msg, msg);
                OnUserNotify(this, msg, changemode);
            }
        }
        /// <summary>
        /// The appended text is added after translation, so error details stay as they are while
        /// the key part is localised.
        /// </summary>
        private void UserMessageHandling(string msg, string append, bool changemode)
        {
            if (OnUserNotify != null)
            {
                if (OnTranslationRequest != null)
                    msg = OnTranslationRequest(msg, msg);
                OnUserNotify(this, msg + append, changemode);
            }
        }
        /// <summary>
        /// Both the handler log and OnLog receive the same "[KD Tele] "-prefixed text.
        /// </summary>
        private void DebugMessage(string msg)
        {
            if (ICT != null)
                ICT.DebugMessage("[KD Tele] " + msg);
            if (OnLog != null)
                OnLog(this, "[KD Tele] " + msg);
        }

        /// <summary>
        /// List available lines on the system
        /// </summary>
        /// <returns>An array of lines</returns>
        public string[] Lines
        {
            get
            {
                string linelist = string.Empty;

                // Scans the indices the phone reports through NumberOfLines; an exception for one
                // index is swallowed and the scan continues.
                for (int i = 0; i < kdPhone.NumberOfLines; i++)
                {
                    string pLineName = null;

                    try
                    {
                        // Only lines that return 0 are listed. A failing index is logged and
                        // skipped.
                        int pRetVal = kdPhone.GetLineName(i, ref pLineName);
                        if (pRetVal == 0)
                            linelist += pLineName + ";";
                        else
                        {
                            if (OnLog != null)
                                OnLog(this, "tapi[" + i + "] returned unregistered line: " + pRetVal);
                        }
                    }
                    catch
                    {
                    }
                }
                // Names are joined with ";" and split again, so a line name that contains ";"
                // becomes several entries.
                return linelist.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        #region line identifiers in range
        /// <summary>
        /// List available lines on the system
        /// </summary>
        /// <returns>An array of lines</returns>
        public string[] GetLines(int maxSrcRange)
        {
            string linelist = string.Empty;

            for (int i = 0; i < maxSrcRange; i++)
            {
                string pLineName = null;

                kdPhone.GetLineName(i, ref pLineName);
                // Unlike Lines, any non-empty name is kept regardless of the return code.
                if (pLineName != null && pLineName != string.Empty)
                {
                    linelist += pLineName + ";";
                }
            }
            return linelist.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        #region get all Lines
        /// <summary>
        /// Writes to the instance log and then raises the static OnLogMessage with a null sender.
        /// </summary>
        private void WriteEvent(string msg)
        {
            DebugMessage(msg);
            if (DorroNoCtrl.OnLogMessage != null)
            {
                DorroNoCtrl.OnLogMessage(null, msg);
            }
        }

        /// <summary>
        /// Picks a scan range from the TAPI line counts in the machine registry, or 100 when the
        /// key is missing, and returns the name-to-index map from GetLinesD.
        /// </summary>
        public Dictionary<string, int> GetLines()
        {
            WriteEvent("1D of lines...");
            int max_devices = 100;
            // When the TAPI registry key exists, the scan range is the larger of the two line
            // counts plus 410. Otherwise it is 100. For example, 20 and 5 give 430.
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\TAPI Line Information", false);
            if (key != null)
            {
                // Both values are unboxed as int, so each must exist as a DWORD.
                int wavenginemax = (int)key.GetValue("Number of Lines");
                int passivetapimax = (int)key.GetValue("Number of Passive Lines");
                max_devices = Math.Max(wavenginemax, passivetapimax);
                max_devices += 410;
            }
            WriteEvent("1D of lines: " + max_devices);
            return GetLinesD(max_devices);
        }

        /// <summary>
        /// Maps each non-empty line name to its index across the range; any exception for an index
        /// is swallowed and that index is skipped.
        /// </summary>
        public Dictionary<string, int> GetLinesD(int maxSrcRange)
        {
            Dictionary<string, int> strmap = new Dictionary<string, int>();

            for (int i = 0; i < maxSrcRange; i++)
            {
                try
                {
                    string pLineName = null;
                    // A missing phone is re-created once per index before reading the name.
                    if (kdPhone == null)
                        Initialize(null);
                    kdPhone.GetLineName(i, ref pLineName);
                    if (!string.IsNullOrEmpty(pLineName))
                    {
                        // A duplicate line name makes Add throw, which is swallowed, so the first
                        // index for a name wins.
                        strmap.Add(pLineName, i);
                    }
                }
                catch (Exception)
                {

                }
            }
            return strmap;
        }

        /// <summary>
        /// Builds the same name-to-index map as GetLinesD, with the same loop, null-phone handling
        /// and swallowed exceptions.
        /// </summary>
        public Dictionary<string, int> GetLinesIDNew(int maxSrcRange)
        {
            Dictionary<string, int> strmap = new Dictionary<string, int>();

            for (int i = 0; i < maxSrcRange; i++)
            {
                try
                {
                    string pLineName = null;
                    if (kdPhone == null)
                        Initialize(null);
                    kdPhone.GetLineName(i, ref pLineName);
                    if (!string.IsNullOrEmpty(pLineName))
                    {
                        strmap.Add(pLineName, i);
                    }
                }
                catch (Exception)
                {

                }
            }
            return strmap;
        }

        private int retint()
        {
            return 232;
        }

        /// <summary>
        /// Runs retint on a thread-pool task, so the task's result is the fixed value that retint
        /// returns.
        /// </summary>
        public Task<int>   ReturnTaskAync()
        {
               return   System.Threading.Tasks.Task.Factory.StartNew(  () => { return retint(); });

        }
        #endregion

        #region setup control set


        /// <summary>
        /// A new line selector control is built on every call from the plugin location, type name
        /// and registry root, and its translation requests pass through LocalizeString.
        /// </summary>
        public ISetupPlugin GetSetupPlugin()
        {
            ucTapiSelector control = new ucTapiSelector(PluginLocation, 
                                                        PluginTypeName, 
                                                        ICT.ApplicationRegistryRoot());
            control.OnTranslationRequest += LocalizeString;
            return control;
        }
        /// <summary>
        /// Forwards translation requests from the setup and configuration controls to this plugin's
        /// own translator.
        /// </summary>
        private string LocalizeString(string key, string defaulttext)
        {
            string retvalue = String.Empty;

            // Without a translator the result is an empty string, not the default text.
            if (OnTranslationRequest != null)
                retvalue = OnTranslationRequest(key, defaulttext);

            return retvalue;
        }
        #endregion

        #region transfer modes
        /// <summary>
        /// The plugin reports that it offers no transfer mode.
        /// </summary>
        public SupportedTransferModes SupportedTransferModes
        {
            get
            {
                return SupportedTransferModes.NoTransfer;
            }
        }
        #endregion

        #region presence and multiple calls
        /// <summary>
        /// Presence is reported as supported, and GetPresenceInfo answers every contact.
        /// </summary>
        public bool SupportsPresenceInfo
        {
            get
            {
                return true;
            }
        }

        private bool? _IgnoreMultipleCalls = null;
        /// <summary>
        /// Read from the local settings on first use and cached. The getter never returns null;
        /// assigning null clears the cache, so the next read consults the setting again.
        /// </summary>
        public bool? IgnoreMultipleCalls
        {
            get
            {
                if (_IgnoreMultipleCalls != null)
                    return _IgnoreMultipleCalls.Value;
                else
                {
                    try
                    {
                        string val = ICT.GetLocalSettingValue("IgnoreMultipleCalls");
                        // A missing or non-boolean value means false. The result is cached until
                        // it is set explicitly.
                        if (string.IsNullOrEmpty(val))
                        {
                            // default
                            _IgnoreMultipleCalls = false;
                        }
                        else
                        {
                            // TryParse ignores letter case, so "True" and "false" both parse; any
                            // other text falls back to false.
                            bool parsed = true;
                            if (bool.TryParse(val, out parsed))
                                _IgnoreMultipleCalls = parsed;
                            else
                                _IgnoreMultipleCalls = false;   // default
                        }
                        return _IgnoreMultipleCalls.Value;
                    }
                    catch { _IgnoreMultipleCalls = false; }
                    return _IgnoreMultipleCalls.Value;
                }
            }
            set { _IgnoreMultipleCalls = value; }
        }

        /// <summary>
        /// Presence is not queried; every contact, including a null one, is reported as online.
        /// </summary>
        public PresenceInfoState GetPresenceInfo(string inContact)
        {
            return PresenceInfoState.Online;
        }
        #endregion
        #endregion
    }
}
