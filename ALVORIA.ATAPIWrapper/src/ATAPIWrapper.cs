/*
 * Connects the host's line-plugin interface to a TAPI telephony line. Initialize opens a
 * TapiManager, monitors the line whose name matches the configured selection, and sends that
 * line's call-state changes through ATAPILine_CallStateChanged. Handlers there turn each TAPI call
 * id into a host call handle and raise state and info events. Only one call is tracked at a time,
 * in _activeCallHandle, _callActive and _myCurrentCall: a handler adopts a call only while the
 * handle is 0, and a matching disconnect, a failed drop or ShutDown clear these fields again. Host
 * commands such as MakeCall, AnswerCall, DropCall, HoldCall and TransferCallBlind act on
 * _myCurrentCall and on the monitored line, so Initialize must have run first, and DropAllCalls
 * resets everything by chaining DropCall, ShutDown and Initialize. The TAPI-facing methods log
 * through Debugger only when debugging is active; some rethrow caught exceptions when
 * Debugger.ThrowOnException is set, while others always return false.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using ALVORIA.Atapi;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.ATAPIWrapper
{
    /// <summary>
    /// Plugin class of the ATAPI plugin.
    /// </summary>
    public class ATAPIWrapper : ILinePlugin
    {

        

        #region Variables

        /// <summary>
        /// Stored and returned through LogFileLocation only; no method in this class writes to or
        /// reads from that location.
        /// </summary>
        private string _logFileLocation = string.Empty;
        /// <summary>
        /// Handle reported to the host for the one tracked call, where 0 means no call is tracked.
        /// The state handlers set it to the reduced TAPI call id plus _minimumCallHandle. It is
        /// reset to 0 by a matching disconnect, by a failed drop, by a host Disconnected in
        /// RaiseCallEvent and by ShutDown. New incoming or outgoing calls are adopted only while it
        /// is 0, so a second call during an active one is logged and ignored.
        /// </summary>
        private int _activeCallHandle;
        /// <summary>
        /// Set together with the handle when a call is adopted and cleared together with it. It is
        /// exposed through CallActive, IsCallActive and LineBusy, and TransferCallBlind refuses to
        /// act while it is false.
        /// </summary>
        private bool _callActive;
        /// <summary>
        /// Upper bound used by CallHandleIsValid. It lies 131071 above the minimum, the same number
        /// used as the modulus when call ids are reduced. So any reduced id from 0 to 131071, plus
        /// the minimum, stays inside the range; for example id 131071 is not reduced and gives
        /// exactly 1703935.
        /// </summary>
        private int _maximumCallHandle = 1703935;
        /// <summary>
        /// Base added to every reduced call id to form a handle, so call id 42 becomes handle
        /// 1572906. The MinimumCallHandleValue setter discards its value, so this base stays fixed
        /// for the life of the instance. RaiseCallEvent uses the base plus one when it needs a
        /// handle and none is tracked.
        /// </summary>
        private int _minimumCallHandle = 1572864;
        /// <summary>
        /// Only stored and returned by ImageListOffset; nothing else in this class reads it.
        /// </summary>
        private int _imageListOffset;
        /// <summary>
        /// Only read and written through IsCallingOut. Neither MakeCall nor the call-state handlers
        /// change it, so its value is whatever the host last assigned.
        /// </summary>
        private bool _isCallingOut;
        private bool _pluginIsDefault;
        private bool _pluginIsDisabled;
        private bool _pluginIsReady;
        /// <summary>
        /// Manager created by Initialize and kept so the monitored line keeps delivering call-state
        /// events. ShutDown shuts it down, and DropAllCalls replaces it by calling Initialize again
        /// after ShutDown. GetATAPILines declares its own local manager of the same name and does
        /// not touch this field.
        /// </summary>
        private TapiManager _myTAPIManager;
        /// <summary>
        /// The line whose name equals the configured selected line, stored by Initialize after
        /// monitoring has started. MakeCall dials through it, so it stays null and dialing fails
        /// until an Initialize run has found that line. A later Initialize that finds no match
        /// leaves the earlier reference in place.
        /// </summary>
        private TapiLine _myTapiLine;
        private string _pluginFailedReason = "unknown";
        private string _pluginLocation = Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// The call that answer, drop, hold, resume and blind transfer act on. MakeCall and the
        /// incoming, outgoing and connected handlers set it, while a matching disconnect, a failed
        /// drop and ShutDown clear it.
        /// </summary>
        private TapiCall _myCurrentCall;
        /// <summary>
        /// Text returned by CurrentState. Only the failure paths of GetATAPILines and Initialize
        /// replace the initial value, and nothing sets it back after a later success.
        /// </summary>
        private string _currentState = "Ready";
        /// <summary>
        /// Resource stream opened on the first read of the image property and kept open, so later
        /// reads rewind it instead of opening the resource again.
        /// </summary>
        private Stream imageStream;
        /// <summary>
        /// Backing field for ATAPIConfigClassInstance, whose getter creates an instance on demand
        /// while this is null.
        /// </summary>
        private ATAPIConfigClass _atapiConfigClassInstance;
        /// <summary>
        /// Backing list for the ATAPILines property. GetATAPILines builds and returns a separate
        /// list and leaves this one unchanged.
        /// </summary>
        private List<string> atapiLines = new List<string>();
        private static readonly object Locker = new object();

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Plugin Constructor.
        /// </summary>
        public ATAPIWrapper() { }

        /// <summary>
        /// Constructor with parameters.
        /// </summary>
        /// <param name="inCallController">Instance of the calling class.</param>
        /// <param name="inLocalCode">String containing the local phone number.</param>
        public ATAPIWrapper(IKDTeleHandler inCallController, string inLocalCode)
        {
            // The controller must be present before Initialize reaches the selected line, because
            // the activation delay is read from it there. The parameterless constructor leaves it
            // null until the host assigns the property; with it still null, Initialize throws when
            // it finds the selected line, and its catch returns false.
            CallController = inCallController;
            // The config object is given this plugin. After the parameterless constructor, the
            // property getter creates one later through the config class's own parameterless
            // constructor instead.
            ATAPIConfigClassInstance = new ATAPIConfigClass(this);
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// This event is raised when this interface / plugin triggers a new call.
        /// </summary>
        /// <param name="handle">Call handle in use / created.</param>
        public event NewCallEventHandler AppNewCall;

        /// <summary>
        /// This event is raised to provide a means to convert target numbers.
        /// </summary>
        /// <param name="plugin">Instance of the plugin issuing the event.</param>
        /// <param name="source">Number to convert.</param>
        /// <returns>Converted number.</returns>
        public event PluginNumberProcessing BeforeDial;

        /// <summary>
        /// This event is raised to signal a connection state change.
        /// </summary>
        /// <param name="callHandle">Active call handle.</param>
        /// <param name="newState">New call state.</param>
        public event CallStateEventHandler OnCallStateEvent;

        /// <summary>
        /// This event is raised to signal a connection with informational details change.
        /// </summary>
        /// <param name="callHandle">Active call handle</param>
        /// <param name="callerNumber">Callers phone number (SIP-URI).</param>
        /// <param name="callerFullName">Callers full name.</param>
        /// <param name="calleeNumber">Called party phone number.</param>
        /// <param name="calleeFullName">Called party name.</param>
        public event CallStateInfoEventHandler OnCallStateInfoEvent;

        /// <summary>
        /// This event is raised when the administrative console signals that this plugin should be default.
        /// </summary>
        /// <param name="isDefault">If set to <c>true</c> [is default].</param>
        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;

        /// <summary>
        /// This event is raised to signal that a non-critical error has occured.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The message to display.</param>
        public event WrapperErrorEventHandler OnError;

        /// <summary>
        /// This event is raised to signal a state change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">The message to display.</param>
        public event LogEventHandler OnLog;

        /// <summary>
        /// This event is raised whenever the state fo the plugin changes.
        /// </summary>
        /// <param name="plugin">This plugin.</param>
        /// <param name="newState">New State text.</param>
        public event PluginStateChangedEventHandler OnPluginStateChanged;

        /// <summary>
        /// This event is raised if a string has to be translated.
        /// </summary>
        public event LocalizedStringRequest OnTranslationRequest;

        /// <summary>
        /// This event is raised to signal a state change.
        /// </summary>
        /// <param name="plugin">Instance of the plugin raising the event.</param>
        /// <param name="message">Notification message to display.</param>
        /// <param name="wasError">True if it is an error message, otherwise informational.</param>
        public event NotifyEventHandler OnUserNotify;

        /// <summary>
        /// Delegate for recording call
        /// </summary>
        public event CallRecordingHandler CallRecordingEndedEvent;

        #endregion Events

        #region Interface Properties

        /// <summary>
        /// Controlling class.
        /// </summary>
        /// <value>The call controller.</value>
        public IKDTeleHandler CallController { get; set; }

        /// <summary>
        /// Gets a value indicating whether call is active.
        /// </summary>
        /// <value><c>true</c> if call active; otherwise, <c>false</c>.</value>
        public bool CallActive => _callActive;

        /// <summary>
        /// Handle of the call being processed.
        /// </summary>
        /// <value>The call handle.</value>
        public int CallHandle
        {
            // The host may overwrite the handle here. RaiseCallEvent and RaiseCallInfoEvent report
            // whatever value is stored, while the TAPI handlers compare incoming call ids against
            // the same value to recognize the tracked call.
            get => _activeCallHandle;
            set => _activeCallHandle = value;
        }

        /// <summary>
        /// Gets current state of the plugin.
        /// </summary>
        /// <value>The state of the current.</value>
        public string CurrentState => _currentState;

        /// <summary>
        /// Enables / disables plugin.
        /// </summary>
        /// <value><c>true</c> if disabled; otherwise, <c>false</c>.</value>
        public bool Disabled
        {
            // Stored and written into PluginSettings as its third field; none of the call methods
            // consult it before acting.
            get => _pluginIsDisabled;
            set => _pluginIsDisabled = value;
        }

        /// <summary>
        /// Display Name of plugin.
        /// Must not be empty.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName => "ATAPI";

        /// <summary>
        /// Icon of plugin.
        /// Suggestion: 16x16 pixels.
        /// </summary>
        /// <value>The icon.</value>
        public Icon Icon
        {
            // The icon is built from the 16x16 image on the first read and cached, so every later
            // read returns the same Icon object.
            [SecurityPermission(SecurityAction.Demand)]
            get => _cachedIcon ?? (_cachedIcon = Icon.FromHandle(new Bitmap(LyncImage).GetHicon()));
        }
        private Icon _cachedIcon;

        /// <summary>
        /// Not used for this plugin.
        /// </summary>
        /// <value>The image list offset.</value>
        public int ImageListOffset
        {
            get => _imageListOffset;
            set => _imageListOffset = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether call is active.
        /// </summary>
        /// <value><c>true</c> if call active; otherwise, <c>false</c>.</value>
        public bool IsCallActive
        {
            get => _callActive;
            set => _callActive = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [call out].
        /// </summary>
        /// <value><c>true</c> if [call out]; otherwise, <c>false</c>.</value>
        public bool IsCallingOut
        {
            get => _isCallingOut;
            set => _isCallingOut = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether is [chat2010 enabled].
        /// </summary>
        /// <value><c>true</c> if [chat2010 enabled]; otherwise, <c>false</c>.</value>
        public bool IsChat2010Enabled
        {
            // Reads always give false and writes are discarded; the other chat and
            // consultative-transfer flags below behave the same way.
            get => false;
            set { }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is [chat2013 enabled].
        /// </summary>
        /// <value><c>true</c> if [chat2013 enabled]; otherwise, <c>false</c>.</value>
        public bool IsChat2013Enabled
        {
            get => false;
            set { }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [consultive transfer call is active].
        /// </summary>
        /// <value><c>true</c> if [consultive transfer call is active]; otherwise, <c>false</c>.</value>
        public bool IsConsultiveTransferCallActive
        {
            get => false;
            set { }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is default interface.
        /// </summary>
        /// <value><c>true</c> if this instance is default interface; otherwise, <c>false</c>.</value>
        public bool IsDefaultInterface
        {
            // Written into PluginSettings as its fourth field and restored from there by the
            // PluginSettings setter.
            get => _pluginIsDefault;
            set => _pluginIsDefault = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ready to execute consultative transfer.
        /// </summary>
        /// <value><c>true</c> if this instance is ready to execute consultative transfer; otherwise, <c>false</c>.</value>
        public bool IsReadyToExecuteConsultativeTransfer
        {
            get => false;
            set { }
        }

        /// <summary>
        /// Gets the log file location.
        /// </summary>
        /// <value>The log file location.</value>
        public string LogFileLocation
        {
            get => _logFileLocation;
            set => _logFileLocation = value;
        }

        /// <summary>
        /// Gets the lync image.
        /// </summary>
        /// <value>The lync image.</value>
        public Image LyncImage
        {
            get
            {
                // The stream is opened only once per instance. GetManifestResourceStream returns
                // null when no resource of that name is embedded, and the position assignment
                // below then throws.
                if (imageStream == null)
                {
                    imageStream = Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream("ALVORIA.ATAPIWrapper.Resources.phonecall.png");
                }

                // The stream is rewound because the previous read left it at its end; without
                // this, the second read of the property could not decode an image from it.
                imageStream.Position = 0;
                // Each read decodes the resource again and returns a new 16x16 Bitmap scaled from
                // it, so callers receive separate objects.
                return new Bitmap(Image.FromStream(imageStream), new Size(16, 16));
            }
        }

        /// <summary>
        /// Gets the maximum call handle value.
        /// </summary>
        /// <value>The maximum call handle value.</value>
        public int MaximumCallHandleValue
        {
            // Unlike the minimum, the host can change the maximum. That moves the upper bound
            // CallHandleIsValid checks, but not the handles the state handlers compute.
            get => _maximumCallHandle;
            set => _maximumCallHandle = value;
        }

        /// <summary>
        /// Gets the minimum call handle value.
        /// </summary>
        /// <value>The minimum call handle value.</value>
        public int MinimumCallHandleValue
        {
            get => _minimumCallHandle;
            // Writes are discarded, so the minimum keeps its initial value; the state handlers
            // read the field directly in any case.
            set { }
        }

        /// <summary>
        /// Gets the name of the plugin action.
        /// Used in dial log.
        /// </summary>
        /// <value>The name of the plugin action.</value>
        public string PluginActionName => "Dial";

        /// <summary>
        /// Gets the plugin failed reason.
        /// </summary>
        /// <value>The plugin failed reason.</value>
        public string PluginFailedReason
        {
            get => _pluginFailedReason;
            set
            {
                if (_pluginFailedReason != value)
                {
                    _pluginFailedReason = value;
                }
            }
        }

        /// <summary>
        /// Gets the plugin location.
        /// </summary>
        /// <value>The plugin location.</value>
        public string PluginLocation
        {
            get
            {
                // The location is recomputed whenever the stored value is null or empty, for
                // example after the setter assigned an empty string, so the getter falls back to
                // this assembly's path.
                if (string.IsNullOrEmpty(_pluginLocation))
                {
                    _pluginLocation = Assembly.GetExecutingAssembly().Location;
                }

                return _pluginLocation;
            }
            set => _pluginLocation = value;
        }

        /// <summary>
        /// Gets the name of the plugin.
        /// </summary>
        /// <value>The name of the plugin.</value>
        public string PluginName => "ATAPI";

        /// <summary>
        /// Gets a value indicating whether [plugin ready] is set
        /// </summary>
        /// <value><c>true</c> if [plugin ready]; otherwise, <c>false</c>.</value>
        public bool PluginReady
        {
            get => _pluginIsReady;
            set => _pluginIsReady = value;
        }

        /// <summary>
        /// Gets or sets the plugin settings.
        /// </summary>
        /// <value>The plugin settings.</value>
        public string PluginSettings
        {
            // Serializes as location|type name|disabled|default, for example
            // "loc|X.ATAPIWrapper|False|True". The flags are written by bool's ToString as True or
            // False, which bool.Parse in the setter reads back.
            get => PluginLocation + "|" + PluginTypeName + "|" + _pluginIsDisabled + "|" + IsDefaultInterface;
            set
            {
                // Empty fields are dropped before indexing, so an empty location shifts the later
                // fields down. For example "|T|False|True" splits into three parts: index 2 then
                // reads True as the disabled flag, and index 3 throws. The location and type name
                // are not read back at all, and fewer than four non-empty parts always make the
                // indexing throw.
                var nameParts = value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // bool.Parse accepts true or false in any letter case and throws FormatException
                // for anything else. If only the last field is malformed, the disabled flag has
                // already been assigned when the exception leaves the setter.
                _pluginIsDisabled = bool.Parse(nameParts[2]);
                _pluginIsDefault = bool.Parse(nameParts[3]);
            }
        }

        /// <summary>
        /// Gets the short name of the plugin.
        /// </summary>
        /// <value>The short name of the plugin.</value>
        public string PluginShortName => "ATAPI";

        /// <summary>
        /// Gets the type of the plugin.
        /// </summary>
        /// <value>The type of the plugin.</value>
        public string PluginTypeName
        {
            // Reports the runtime type's full name, so a derived class reports its own name; this
            // is the second field of PluginSettings, and the setter is ignored.
            get => GetType().FullName;
            set { }
        }

        /// <summary>
        /// Gets the supported transfer modes.
        /// </summary>
        /// <value>The supported transfer modes.</value>
        public SupportedTransferModes SupportedTransferModes =>
            SupportedTransferModes.Blind;

        /// <summary>
        /// Gets a value indicating whether [supports presence information].
        /// </summary>
        /// <value><c>true</c> if [supports presence information]; otherwise, <c>false</c>.</value>
        public bool SupportsPresenceInfo => false;

        /// <summary>
        /// Gets or sets the ATAPI config class instance.
        /// </summary>
        /// <value>The ATAPI config class instance.</value>
        internal ATAPIConfigClass ATAPIConfigClassInstance
        {
            get
            {
                // Creates a config object without a plugin reference when none has been assigned,
                // so reads of this property return an instance rather than null.
                if (_atapiConfigClassInstance == null)
                {
                    _atapiConfigClassInstance = new ATAPIConfigClass();
                }
                return _atapiConfigClassInstance;
            }
            set => _atapiConfigClassInstance = value;
        }

        /// <summary>
        /// ATAPI lines.
        /// </summary>
        public List<string> ATAPILines
        {
            get => atapiLines;
            set => atapiLines = value;
        }

        #endregion Interface Properties

        #region Interface Methods

        #region Interface: Properties (Methods)

        /// <summary>
        /// Gets the ATAPI lines.
        /// </summary>
        /// <returns>Names of the available lines, or <c>null</c> on failure.</returns>
        [MethodName("GetATAPILines")]
        public List<string> GetATAPILines()
        {
            // Debug session: a fresh plugin debugger is started only when debugging is active.
            // Every later log call repeats the activity check together with a null test on the
            // session.
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }

            try
            {
                // Local list holding only the names found by this enumeration; it hides the
                // atapiLines field, which stays unchanged.
                List<string> atapiLines = new List<string>();

                // A separate manager is created for listing and shut down afterwards. This local
                // hides the _myTAPIManager field, so the manager created by Initialize stays active.
                TapiManager _myTAPIManager = new TapiManager("TelephoneIntegration");


                if (_myTAPIManager != null)
                {
                    // Overwritten by the Initialize call below. The catch forces it to false, so a
                    // throwing Initialize is treated the same as one returning false.
                    bool initializeSuccess = true;
                    try
                    {
                        initializeSuccess = _myTAPIManager.Initialize();
                    }
                    catch (Exception e1)
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information($"Warning: Could not initialize TAPIManager: {e1.Message}");
                        }

                        initializeSuccess = false;
                    }
                    if (initializeSuccess)
                    {
                        // Every line the manager reports is listed by name, in the manager's
                        // order, with duplicate names kept.
                        foreach (TapiLine myTapiLine in _myTAPIManager.Lines)
                        {
                            if (Debugger.DebuggingIsActive && debug != null)
                            {
                                debug.Information("line name: " + myTapiLine.Name);
                            }

                            atapiLines.Add(myTapiLine.Name);
                        }

                        // The listing manager is shut down on the success path, so it does not run
                        // alongside the manager that the other Initialize method keeps.
                        _myTAPIManager.Shutdown();

                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information($"found lines: {atapiLines.Count}");
                        }

                        
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Error($"_myTAPIManager not initialized: {_myTAPIManager.LocationInformation}");
                        }

                        // A failed listing also marks the whole plugin as not ready and sets the
                        // text CurrentState reports. The caller then receives null rather than an
                        // empty list.
                        PluginReady = false;
                        _currentState = "TAPI Infrastructure could not be initialized";
                        atapiLines = null;
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Error("_myTAPIManager is null");
                    }
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("finished");
                }

                // An empty list means the manager started but reported no lines; null means
                // initialization failed, or an exception was caught while ThrowOnException is off.
                return atapiLines;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    // Walks the inner exception chain so each nested cause is logged, starting
                    // from the outermost.
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                }

                // With ThrowOnException set, the caught exception leaves this method; otherwise
                // the caller receives null as for a failed initialization.
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("ExceptionHandling returning");
                }

                return null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    // Ends the debug session started at the top, on every exit path, including
                    // early returns and rethrows.
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Answers the current call.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        [MethodName("AnswerCall")]
        public bool AnswerCall()
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                // Logs through the shared user debugger instead of starting a fresh plugin
                // debugger as GetATAPILines does.
                debug = Debugger.UserDebugger.StartMemberDebugging();
            }

            try
            {
                // The call is refused only when feature information exists and denies answering;
                // missing features let the attempt go ahead. With no current call this test is
                // skipped, and the privilege read below throws, which the catch turns into false
                // unless ThrowOnException is set.
                if (_myCurrentCall != null && _myCurrentCall.Features != null &&
                    !_myCurrentCall.Features.CanAnswer)
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("Features.CanAnswer != true => return false");
                    }

                    return false;
                }

                // A call that already has Monitor privilege is answered synchronously, without
                // checking the features again.
                if (_myCurrentCall.Privilege == Privilege.Monitor)
                {
                    _myCurrentCall.Answer();
                }
                else
                {
                    // Otherwise the privilege is switched to Monitor and the features are read
                    // after the switch. Answering is then started asynchronously, and a
                    // TapiException raised on completion is only logged.
                    _myCurrentCall.Privilege = Privilege.Monitor;
                    var features = _myCurrentCall.Features;
                    if (features.CanAnswer)
                    {
                        _myCurrentCall.BeginAnswer(ar =>
                        {
                            try
                            {
                                _myCurrentCall.EndAnswer(ar);
                            }
                            catch (TapiException e)
                            {
                                if (Debugger.DebuggingIsActive && debug != null)
                                {
                                    debug.Error("Error: " + e.Message, e);
                                }
                            }
                        }, null);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Error("Warning: no answering right: CanAnswer=" + features.CanAnswer);
                        }
                    }
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("finished");
                }

                // True means the answer was issued or started, or that it was skipped with only a
                // warning because the features still denied it. The asynchronous completion does
                // not change the result.
                return true;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    // The user is notified of the failure only inside this debugging branch, and
                    // the notification is flagged as not an error.
                    OnUserNotify.Invoke(this, "AnswerCall: " + ex.Message, false);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                }

                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("ExceptionHandling returning");
                }

                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }


        /// <summary>
        /// Determines whether the specified handle is valid.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns><c>true</c> if the specified handle is valid; otherwise, <c>false</c>.</returns>
        public bool CallHandleIsValid(int handle)
        {
            // Both ends are inclusive: 1572864 and 1703935 pass, while 1572863 and 1703936 fail,
            // as long as the host keeps the default maximum.
            return ((handle >= MinimumCallHandleValue) && (handle <= MaximumCallHandleValue));
        }

        /// <summary>
        /// Changes the availability to available.
        /// </summary>
        public void ChangeAvailabilityToAvailable()
        {
        }

        /// <summary>
        /// Changes the availability to busy.
        /// </summary>
        public void ChangeAvailabilityToBusy()
        {
        }

        /// <summary>
        /// Connects the transfer call consultative.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool ConnectTransferCallConsultative()
        {
            return false;
        }

        /// <summary>
        /// Drops the calls.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool DropAllCalls()
        {
            try
            {
                // Order matters. The current call is dropped while the manager still runs; then
                // the manager is shut down, which clears the handle and call state without events;
                // then a fresh manager is created and the selected line is monitored again,
                // including the activation delay. Initialize ignores its argument, so null is
                // passed. The results of DropCall and Initialize are not checked, so only an
                // exception leads to false.
                this.DropCall();
                this.ShutDown();
                this.Initialize(null);
                return true;
            }
            catch (Exception ex)
            {
                // A failed reinitialization is reported to the user as an error, and the caller
                // receives false.
                OnUserNotify.Invoke(this,"Reinitialization failed: " + ex.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Drops the call.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        [MethodName("DropCall")]
        public bool DropCall()
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }

            try
            {
                if (_myCurrentCall != null)
                {
                    if (_myCurrentCall != null && _myCurrentCall.Features != null &&
                        !_myCurrentCall.Features.CanDrop)
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information("Features.CanDrop != true => return false");
                        }

                        return false;
                    }

                    // With Monitor privilege the call is dropped directly. Otherwise the privilege
                    // is switched to Monitor, and dropping is attempted only if the features read
                    // after the switch allow it, with a logged warning in the other case.
                    if (_myCurrentCall.Privilege == Privilege.Monitor)
                    {
                        _myCurrentCall.Drop();
                    }
                    else
                    {
                        _myCurrentCall.Privilege = Privilege.Monitor;
                        if (_myCurrentCall.Features.CanDrop)
                        {
                            _myCurrentCall.Drop();
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive && debug != null)
                            {
                                debug.Error($"Warning: Call can not be dropped");
                            }
                        }
                    }

                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information($"finished");
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Error("_myCurrentCall is null");
                    }
                }


                // True is also returned when there is no current call or when the drop was skipped
                // with a warning. The handle and call fields are not cleared here; that is left to
                // ATAPIHandleDisconnectedEvent when the line reports the call's end.
                return true;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    OnUserNotify.Invoke(this, $"DropCall:{ex.Message}", false);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                    debug.Information("ExceptionHandling returning false");
                }

                // After a failed drop, a tracked call is reported to the host as Disconnected, and
                // the handle, active flag and current call are cleared. Host and plugin thus agree
                // that no call is tracked, and the next call on the line can be adopted.
                if (_activeCallHandle > 0)
                {
                    OnCallStateEvent(_activeCallHandle, LineCallState.Disconnected);
                    _activeCallHandle = 0;
                    _callActive = false;
                    _myCurrentCall = null;
                }

                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Drops the consultative call.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool DropConsultativeCall()
        {
            return false;
        }

        /// <summary>
        /// Gets the configuration control.
        /// </summary>
        /// <returns>IPluginConfiguration</returns>
        public IPluginConfiguration GetConfigControl()
        {
            // A new control bound to this plugin is created on each request. Its translation
            // requests are routed to isp_OnTranslationRequest, and removing the handler before
            // adding it keeps it attached once.
            ucATAPIPlugin configForm = new ucATAPIPlugin(this);
            ((IPluginConfiguration)configForm).OnTranslationRequest -= isp_OnTranslationRequest;
            ((IPluginConfiguration)configForm).OnTranslationRequest += isp_OnTranslationRequest;
            return configForm;
        }

        /// <summary>
        /// Gets the presence information.
        /// </summary>
        /// <param name="inContact">The in contact.</param>
        /// <returns>PresenceInfoState</returns>
        public PresenceInfoState GetPresenceInfo(string inContact)
        {
            return PresenceInfoState.NotSupported;
        }

        /// <summary>
        /// Retrieves the setup control.
        /// </summary>
        /// <returns>
        /// ISetupPlugin
        /// </returns>
        public ISetupPlugin GetSetupPlugin()
        {
            return null;
        }

        /// <summary>
        /// Holds the call.
        /// If the call is currently on hold, call resumes.
        /// </summary>
        /// <returns>Always <c>false</c>.</returns>
        public bool HoldCall()
        {
            if (_myCurrentCall != null)
            {
                // A call that is on hold is resumed instead of being held, so repeated calls
                // toggle between hold and resume.
                if (_myCurrentCall.CallState == CallState.OnHold)
                {
                    _myCurrentCall.Unhold();
                }
                else
                {
                    // A hold is requested asynchronously and ended only if it completed at once.
                    // Hold is called synchronously only when no request could be started. The
                    // method returns false whether or not the hold took effect.
                    var ar = _myCurrentCall.BeginHold(null, null);

                    if (ar != null)
                    {
                        if (ar.IsCompleted)
                        {
                            _myCurrentCall.EndHold(ar);
                        }
                    }

                    if (ar == null)
                    {
                        _myCurrentCall.Hold();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Records the call.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void RecordCall(string filename)
        {
        }

        /// <summary>
        /// Initializes the specified parameters.
        /// </summary>
        /// <param name="param">The parameters.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        [MethodName("InitializeATAPI")]
        public bool Initialize(object[] param)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }

            try
            {
                // Ready is set before any work and cleared only on the failure branches below. An
                // exception caught further down therefore leaves it true even though the method
                // returns false.
                PluginReady = true;
                bool returnValue = true;
                // Replaces the manager reference. Callers that reinitialize, such as DropAllCalls,
                // call ShutDown before this so the previous manager is shut down first.
                _myTAPIManager = new TapiManager("TelephoneIntegrationATAPI");
                if (_myTAPIManager != null)
                {
                    // Starts false so that a throwing Initialize counts as a failure; that
                    // exception is only logged.
                    bool initializeSuccess = false;
                    try
                    {
                        initializeSuccess = _myTAPIManager.Initialize();
                    }
                    catch (Exception e1)
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information($"Warning: TAPIManager Initialize() failed: {e1.Message}");
                        }
                    }
                    
                    if (initializeSuccess)
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information($"proceed to check _myTAPIManger.Lines");
                        }
                        
                        // Every reported line is added to the detected list, but only lines whose
                        // name equals the configured selection are monitored. With duplicate
                        // names, each match is monitored and the last one becomes _myTapiLine.
                        foreach (TapiLine myTapiLine in _myTAPIManager.Lines)
                        {
                            if (Debugger.DebuggingIsActive && debug != null)
                            {
                                debug.Information("TapiLine name: " + myTapiLine.Name);
                            }

                            if (ATAPIConfigClassInstance != null && myTapiLine.Name == ATAPIConfigClassInstance.SelectedATAPILine)
                            {

                                // Removing before adding keeps a single handler on this line
                                // object even if it was attached before.
                                myTapiLine.CallStateChanged -= ATAPILine_CallStateChanged;
                                myTapiLine.CallStateChanged += ATAPILine_CallStateChanged;
                                // Delay in milliseconds is read from the host's local settings.
                                // TryParse leaves 0 on failure, so the fallback restores 5000: a
                                // missing or non-numeric value such as "abc" waits 5000 ms, while
                                // "2000" waits 2000 ms.
                                string delayValue = this.CallController.GetLocalSettingValue("ActivateLineDelay");
                                int delayTime = 5000;
                                if (!int.TryParse(delayValue, out delayTime))
                                {
                                    delayTime = 5000;
                                }
                                // Blocks the calling thread for the whole delay before monitoring
                                // starts, so Initialize and DropAllCalls take at least that long
                                // whenever the selected line is present. A value of -1 makes
                                // Thread.Sleep wait without end, and other negative values make it
                                // throw, which the catch turns into false.
                                Thread.Sleep(delayTime);
                                myTapiLine.Monitor();
                                // Assigned only after Monitor returns; if Monitor throws, the
                                // previous line reference stays and the catch returns false.
                                _myTapiLine = myTapiLine;
                            }


                            // The detected list is created on first use and each name is added
                            // once, so repeated Initialize runs do not duplicate entries.
                            if (ATAPIConfigClassInstance.DetectedTAPILines == null)
                            {
                                ATAPIConfigClassInstance.DetectedTAPILines = new List<string>();
                            }

                            if (!ATAPIConfigClassInstance.DetectedTAPILines.Contains(myTapiLine.Name))
                            {
                                ATAPIConfigClassInstance.DetectedTAPILines.Add(myTapiLine.Name);
                            }
                        }
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information($"Warning: _myTAPIManager Initialize failed");
                        }

                        // Failure marks the plugin not ready and sets the text CurrentState
                        // reports; the manager reference created above stays assigned.
                        this.PluginReady = false;
                        _currentState = "failed to initialize the TAPI infrastructure";
                        returnValue = false;
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("WARNING:  _myTAPIManager is null");
                    }

                    this.PluginReady = false;
                    returnValue = false;
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("finished");
                }

                // True is also returned when no line matched the selection. In that case
                // _myTapiLine keeps its earlier value or stays null, and MakeCall cannot dial
                // through a newly selected line.
                return returnValue;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                }

                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("ExceptionHandling returning");
                    }
                }

                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Handles call state changes of the monitored ATAPI line.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="CallStateEventArgs"/> instance containing the event data.</param>
        [MethodName("ATAPIline_CallStateChanged")]
        private void ATAPILine_CallStateChanged(object sender, CallStateEventArgs e)
        {
            
            
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                // Locking on this instance makes call-state changes from different threads run one
                // at a time, so the handlers below never interleave their reads and writes of the
                // handle, flag and current call.
                lock (this)
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information($"CallId:{e.Call.Id}" +
                                          $" state: {e.OldCallState}->{e.CallState} / {e.Call.CallerId} >> {e.Call.CalledId} / connected with [{e.Call.ConnectedId}]" +
                                          $"; activeCallHandle:{_activeCallHandle}");
                    }

                    // An offering whose caller id equals the local extension is ignored whether or
                    // not the state changed. Both this test and the one below return early for it,
                    // so the incoming handler never sees it.
                    if (e.CallState == e.OldCallState && e.CallState.Equals(CallState.Offering) &&
                        ATAPIConfigClassInstance.localTAPIextension == e.Call.CallerId)
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information("No state change => Ignore");
                        }

                        return;
                    }
                    else if (e.CallState == CallState.Offering)
                    {
                        // Compared with the configured local extension, so calls placed from that
                        // extension are not announced to the host as incoming.
                        var myLocalTAPIextension = ATAPIConfigClassInstance.localTAPIextension;
                        if (e.Call.CallerId == myLocalTAPIextension)
                        {
                            if (Debugger.DebuggingIsActive && debug != null)
                            {
                                debug.Information($"caller is the same as my local extension -> IGNORE");
                            }

                            return;
                        }
                        this.ATAPIHandleIncomingCall(e);
                    }
                    else if (e.CallState == CallState.Ringback ||
                             e.CallState == CallState.Dialing ||
                             e.CallState == CallState.Proceeding)
                    {
                        // Ringback, Dialing and Proceeding all go to the outgoing handler. Only
                        // the first of these for a call adopts it; later ones find a nonzero
                        // handle and are only logged.
                        this.ATAPIHandleOutgoingCall(e);
                    }
                    else if (e.CallState == CallState.Connected)
                    {
                        this.ATAPIHandleConnectedEvent(e);

                    }
                    else if (e.CallState == CallState.Disconnected
                             || e.CallState == CallState.Idle)
                    {
                        // Both Disconnected and Idle end the tracked call. States not listed here,
                        // such as OnHold, change nothing and raise no event.
                        this.ATAPIHandleDisconnectedEvent(e);
                    }
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("finished");
                }
            }
            catch (Exception ex)
            {
                // Exceptions stop here and are only logged, including ones the handlers rethrow
                // when ThrowOnException is set, so they do not propagate back into the line's
                // event.
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    debug.LastException = ex;
                }
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("ExceptionHandling returning");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// ATAPIs the handle disconnected event.
        /// </summary>
        /// <param name="e">The <see cref="CallStateEventArgs" /> instance containing the event data.</param>
        [MethodName("ATAPIHandleDisconnectedEvent")]
        private void ATAPIHandleDisconnectedEvent(CallStateEventArgs e)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information(
                        $"Callid: {e.Call.Id} state:{e.CallState}: {e.Call.CallerId} >> {e.Call.CalledId}; connectedid:{e.Call.ConnectedId}");
                }

                var callId = e.Call.Id;
                var callerNumber = e.Call.CallerId;
                var calledNumber = e.Call.CalledId;
                var connectedNumber = e.Call.ConnectedId;
                // Ids above 131071 are reduced modulo 131071 so the handle stays in range; for
                // example id 300000 becomes 37858 and the handle 1610722. Each handler repeats
                // this reduction, so all of them derive the same handle for a call. Different ids
                // can share a handle, for example 5 and 131076.
                if (callId > 131071)
                {
                    callId = callId % 131071;
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("new shorten call id : " + callId);
                    }
                }

                // Only the tracked call is ended. A disconnect for any other call, such as a
                // second call that was never adopted, is logged as a mismatch and leaves the state
                // untouched.
                if (_activeCallHandle == (callId + _minimumCallHandle))
                {
                    // The host is told first and the fields are cleared afterwards, so the
                    // Disconnected event still carries the handle being closed.
                    OnCallStateEvent(_activeCallHandle, LineCallState.Disconnected);
                    this._activeCallHandle = 0;
                    this._callActive = false;
                    _myCurrentCall = null;
                }
                else
                {

                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information(
                            $"warning: activeCallHandle missmatch  / {_activeCallHandle} : {callId + _minimumCallHandle}");
                    }
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("finished");
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    debug.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("ExceptionHandling returning");
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// ATAPIs the handle connected event.
        /// </summary>
        /// <param name="e">The <see cref="CallStateEventArgs" /> instance containing the event data.</param>
        [MethodName("ATAPIHandleConnectedEvent")]
        private void ATAPIHandleConnectedEvent(CallStateEventArgs e)
        {
            

            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information(
                        $"Callid: {e.Call.Id} state:{e.CallState}: {e.Call.CallerId} >> {e.Call.CalledId}; connectedid:{e.Call.ConnectedId}");
                }

                var callId = e.Call.Id;
                var callerNumber = e.Call.CallerId;
                var callerName = e.Call.CallerName;
                var calledNumber = e.Call.CalledId;
                var calledName = e.Call.CalledName;
                var connectedNumber = e.Call.ConnectedId;
                if (callId > 131071)
                {
                    callId = callId % 131071;
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("new shorten call id : " + callId);
                    }
                }

                if (_activeCallHandle == (callId + _minimumCallHandle))
                {
                    // Extra info is raised only when the connected number is null or empty. After
                    // Ringback it is raised when the called number differs from that value;
                    // otherwise it is raised only for inbound calls whose caller number differs
                    // from it.
                    if (string.IsNullOrEmpty(connectedNumber))
                    {
                        if (e.OldCallState == CallState.Ringback)
                        {
                            if (connectedNumber != calledNumber)
                            {
                                OnCallStateInfoEvent(_activeCallHandle, callerNumber, callerName, calledNumber,
                                    callerName, connectedNumber, null);
                            }
                        }
                        else
                        {
                            if (connectedNumber != callerNumber && e.Call.CallOrigin == CallOrigin.Inbound)
                            {
                                OnCallStateInfoEvent(_activeCallHandle, callerNumber, callerName, calledNumber,
                                    callerName, connectedNumber, null);
                            }
                        }
                    }
                    // Connected is reported for the tracked call whether or not the info event
                    // above was raised.
                    OnCallStateEvent(_activeCallHandle, LineCallState.Connected);
                }
                else
                {
                    // A call that connects while nothing is tracked is adopted if its previous
                    // state was Offering or Connected, for example an offering from the local
                    // extension that was ignored, or one that arrived while another call was
                    // tracked. The host then receives Ringing, the call info and Connected in that
                    // order.
                    if (_activeCallHandle == 0 && (e.OldCallState == CallState.Offering || e.OldCallState == CallState.Connected))
                    {
                        if (callId > 131071)
                        {
                            callId = callId % 131071;
                            if (Debugger.DebuggingIsActive && debug != null)
                            {
                                debug.Information("new shorten call id : " + callId);
                            }
                        }

                        _activeCallHandle = callId + _minimumCallHandle;
                        _callActive = true;
                        OnCallStateEvent(_activeCallHandle, LineCallState.Ringing);
                        OnCallStateInfoEvent(_activeCallHandle, callerNumber, callerName, calledNumber,
                            calledName, connectedNumber, null);
                        OnCallStateEvent(_activeCallHandle, LineCallState.Connected);
                        _myCurrentCall = e.Call;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information(
                                $"warning: activeCallHandle missmatch  / {_activeCallHandle} : {callId + _minimumCallHandle}");
                        }
                    }
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("finished");
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("ExceptionHandling returning");
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// ATAPIs the handle outgoing call.
        /// </summary>
        /// <param name="e">The <see cref="CallStateEventArgs" /> instance containing the event data.</param>
        [MethodName("ATAPIHandleOutgoingCall")]
        private void ATAPIHandleOutgoingCall(CallStateEventArgs e)
        {

            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information(
                        $"Callid: {e.Call.Id} state:{e.CallState}: {e.Call.CallerId} >> {e.Call.CalledId}; connectedid:{e.Call.ConnectedId}");
                }

                var callId = e.Call.Id;
                var callerId = e.Call.CallerId;
                var calledNumber = e.Call.CalledId;
                var callerName = e.Call.CallerName;
                var calledName = e.Call.CalledName;
                // Only the first outgoing state of a call adopts it, and only while nothing is
                // tracked. A later Ringback or Proceeding for the same call, or any other call, is
                // only logged.
                if (_activeCallHandle == 0)
                {
                    if (callId > 131071)
                    {
                        callId = callId % 131071;
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information("new shorten call id : " + callId);
                        }
                    }

                    _activeCallHandle = callId + _minimumCallHandle;
                    // The host is told of the new call before the info and Dialing events. The
                    // called number is also passed in the connected-number position.
                    AppNewCall(_activeCallHandle);
                    _callActive = true;
                    OnCallStateInfoEvent(_activeCallHandle, callerId, callerName, calledNumber,
                        calledName, calledNumber, null);
                    OnCallStateEvent(_activeCallHandle, LineCallState.Dialing);
                    // Stored after the events. For a call started by MakeCall, this replaces the
                    // object MakeCall stored with the one the line event carries.
                    _myCurrentCall = e.Call;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information(
                            $"warning: activeCallHandle is not 0.  / {_activeCallHandle} : {callId + _minimumCallHandle}");
                    }
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("finished");
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("ExceptionHandling returning");
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// ATAPIs the handle incoming call.
        /// </summary>
        /// <param name="e">The <see cref="CallStateEventArgs" /> instance containing the event data.</param>
        [MethodName("ATAPIHandleIncomingCall")]
        private void ATAPIHandleIncomingCall(CallStateEventArgs e)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information(
                        $"Callid: {e.Call.Id} state:{e.CallState}: {e.Call.CallerId} >> {e.Call.CalledId}; connectedid:{e.Call.ConnectedId}");
                }


                var callId = e.Call.Id;
                var callerNumber = e.Call.CallerId;
                var calledNumber = e.Call.CalledId;
                var callerName = e.Call.CallerName;
                var calledName = e.Call.CalledName;
                // An incoming call is adopted only while nothing is tracked; a second offering
                // during a call is logged and not announced to the host.
                if (_activeCallHandle == 0)
                {
                    if (callId > 131071)
                    {
                        callId = callId % 131071;
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Information("new shorten call id : " + callId);
                        }
                    }

                    _activeCallHandle = callId + _minimumCallHandle;
                    _callActive = true;
                    // Ringing is raised before the call info, and the caller number is also passed
                    // in the connected-number position.
                    OnCallStateEvent(_activeCallHandle, LineCallState.Ringing);
                    OnCallStateInfoEvent(_activeCallHandle, callerNumber, callerName, calledNumber,
                        calledName, callerNumber, null);
                    _myCurrentCall = e.Call;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information(
                            $"warning: activeCallHandle is not 0.  / {_activeCallHandle} : {callId + _minimumCallHandle}");
                    }
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("finished");
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("ExceptionHandling returning");
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Lines the busy.
        /// </summary>
        /// <returns><c>true</c> if a call is active; otherwise, <c>false</c>.</returns>
        public bool LineBusy()
        {
            // Reflects only the tracked call; a second call on the line that was not adopted does
            // not make the line busy.
            return _callActive;
        }

        /// <summary>
        /// Sets the DND.
        /// </summary>
        /// <param name="flag">The flag.</param>
        /// <returns>Always <c>false</c>.</returns>
        public bool SetDND(bool flag)
        {
            return false;
        }

        /// <summary>
        /// Gets the DND.
        /// </summary>
        /// <returns>Always <c>false</c>.</returns>
        public bool GetDND()
        {
            return false;
        }

        /// <summary>
        /// Makes the specified call.
        /// </summary>
        /// <param name="targetIdentifier">The target identifier.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        [MethodName("MakeCall")]
        public bool MakeCall(string targetIdentifier)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }

            try
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information(targetIdentifier);
                }

                // A subscriber may rewrite the number before dialing. With several subscribers,
                // the multicast delegate returns the last one's result.
                if (BeforeDial != null)
                {
                    targetIdentifier = BeforeDial(this, targetIdentifier);
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information($"dial {targetIdentifier}");
                }

                // Dials through the line Initialize selected. No handle or state event is raised
                // here; those come from the line's Dialing, Proceeding or Ringback event through
                // ATAPIHandleOutgoingCall. If no line was selected, the resulting
                // NullReferenceException is not a TapiException, so the method returns false
                // without resetting the line.
                _myCurrentCall = _myTapiLine.MakeCall(targetIdentifier);

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information($"finished");
                }

                return true;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error($"General Exception: {ex}");
                    var ex1 = ex.InnerException;
                    while (ex1 != null)
                    {
                        debug.InnerError(ex1);
                        ex1 = ex1.InnerException;
                        debug.Error($"Inner Exception: {ex1}");
                    }

                    debug.LastException = ex;
                }

                // TAPI failures reset the whole line through DropAllCalls, including its
                // activation delay; any other exception only leads to false.
                if (ex is TapiException)
                {
                    this.DropAllCalls();
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("ExceptionHandling returning");
                }

                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }

        }

        /// <summary>
        /// Raises the call event.
        /// </summary>
        /// <param name="lineCallState">State of the line call.</param>
        [MethodName("RaiseCallEvent")]
        public void RaiseCallEvent(LineCallState lineCallState)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }

            try
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information($"param: {lineCallState} // current activeCallHandle: {_activeCallHandle}");
                }

                // A host-driven event with no tracked call gets the minimum plus one as its
                // handle, 1572865 by default, unless the host assigned CallHandle beforehand.
                if (_activeCallHandle == 0)
                {
                    _activeCallHandle = this.MinimumCallHandleValue + 1;
                }

                if (lineCallState == LineCallState.Ringing)
                {
                    _callActive = true;
                }

                if (lineCallState == LineCallState.Disconnected)
                {
                    _callActive = false;
                }

                // Dialtone and Dialing announce a new call through AppNewCall instead of a state
                // event, and mark the call active only when a subscriber exists. Every other
                // state, Ringing and Disconnected included, goes to OnCallStateEvent.
                if (lineCallState == LineCallState.Dialtone ||
                    lineCallState == LineCallState.Dialing)
                {
                    if (AppNewCall != null)
                    {
                        AppNewCall(CallHandle);
                        _callActive = true;
                    }
                }
                else
                {
                    OnCallStateEvent(CallHandle, lineCallState);
                }

                // The handle is cleared after the event, so Disconnected carries the handle it
                // closes; _myCurrentCall is not cleared here.
                if (lineCallState == LineCallState.Disconnected)
                {
                    _activeCallHandle = 0;
                }

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information($"finished");
                }

            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Information("ExceptionHandling returning");
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Raises the call info event.
        /// </summary>
        /// <param name="callerNumber">The caller number.</param>
        /// <param name="callerFullName">Full name of the caller.</param>
        /// <param name="calleeNumber">The callee number.</param>
        /// <param name="calleeFullName">Full name of the callee.</param>
        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber,
            string calleeFullName)
        {
            // Reports the stored handle with null in both trailing positions, so the host receives
            // no connected number from this path.
            this.OnCallStateInfoEvent(this.CallHandle, callerNumber, callerFullName, calleeNumber, calleeFullName,
                null, null);
        }

        

        /// <summary>
        /// Stages the consultive transfer.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool RequestTransferCallConsultative(string target)
        {
            return false;
        }

        

        /// <summary>
        /// Shuts the down plugin instance.
        /// </summary>
        public void ShutDown()
        {
            // The manager is shut down and the call state and handle are cleared.
            if (_myTAPIManager != null) _myTAPIManager.Shutdown();
            // State is cleared without raising any call state event, so the host is not told that
            // a tracked call ended.
            _activeCallHandle = 0;
            _callActive = false;
            _myCurrentCall = null;
        }

        /// <summary>
        /// Transfers the call.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        [MethodName("ATAPI_TransferCallBlind")]
        public bool TransferCallBlind(string target)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information($"param: {target}");
                }

                bool returnValue = true;
                // An empty or null target, a false active flag, or a missing current call each
                // lead to false before any transfer is requested.
                if (!string.IsNullOrEmpty(target))
                {
                    
                    if (CallActive && _myCurrentCall != null)
                    {
                        try
                        {
                            // The privilege is switched to Monitor before the features are read,
                            // as in AnswerCall and DropCall.
                            _myCurrentCall.Privilege = Privilege.Monitor;
                            if (_myCurrentCall.Features.CanBlindTransfer)
                            {
                                // The transfer is started asynchronously. The value this method
                                // returns does not wait for the callback, whose success or
                                // TapiException is only logged.
                                _myCurrentCall.BeginBlindTransfer(target, 0, ar =>
                                {
                                    try
                                    {
                                        _myCurrentCall.EndBlindTransfer(ar);
                                        if (Debugger.DebuggingIsActive && debug != null)
                                        {
                                            debug.Information($"OK");
                                        }

                                        returnValue = true;
                                    }
                                    catch (TapiException e)
                                    {
                                        if (Debugger.DebuggingIsActive && debug != null)
                                        {
                                            debug.Error("failed transfer: " + e.Message, e);
                                        }

                                        returnValue = false;
                                    }
                                }, null);
                            }
                            else
                            {
                                if (Debugger.DebuggingIsActive && debug != null)
                                {
                                    debug.Error($"feature CanBlindTransfer: false");
                                }

                                returnValue = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Debugger.DebuggingIsActive && debug != null)
                            {
                                debug.Error($"Error: {ex.Message}", ex);
                            }

                            returnValue = false;
                        }
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            debug.Error("no active current call");
                        }
                        returnValue = false;
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null)
                    {
                        debug.Error("no target number");
                    }
                    returnValue = false;
                }
                
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information($"finished");
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);
                    Exception innerException = ex.InnerException;
                    while (innerException != null)
                    {
                        debug.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }

                    debug.LastException = ex;
                }
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Information("ExceptionHandling returning false");
                }

                return false;

            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
            
        }

        /// <summary>
        /// Unholds the call.
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> if not.</returns>
        public bool UnHoldCall()
        {
            if (_myCurrentCall != null)
            {
                if (_myCurrentCall.CallState == CallState.OnHold)
                {
                    _myCurrentCall.Unhold();
                }

                // True whenever a current call exists, even when it was not on hold and nothing
                // was sent.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Forwards translation requests of the configuration control.
        /// </summary>
        /// <param name="itemName">Name of the item to translate.</param>
        /// <param name="defaultValue">Default text.</param>
        /// <returns>The translated text, or an empty string if nobody handles the request.</returns>
        private string isp_OnTranslationRequest(string itemName, string defaultValue)
        {
            string result = "";
            if (OnTranslationRequest != null)
            {
                // Forwards the request unchanged; with several subscribers, the last one's result
                // is returned.
                result = OnTranslationRequest(itemName, defaultValue);
            }

            return result;
        }

        #endregion Interface: Properties (Methods)

        #endregion Interface Methods

        #region Public Methods

        public void DialDTMF(string exp)
        {

        }

        #endregion Public Methods

        #region IDisposable

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only records that disposal ran; the TAPI manager is shut down by ShutDown, not here.
            if (!this.disposed)
            {
                this.disposed = true;
            }
        }

        #endregion IDisposable
    }
}
