/*
 * Bridges a CIC server, reached through IceLib, to a host that drives telephony through the
 * ILinePlugin events and methods. Initialize builds a Session from registry-backed host,
 * authentication and station settings and connects asynchronously. SessionConnectCompleted then
 * starts voicemail watching and watches the user's own interaction queue. The queue's Added,
 * Changed and Removed handlers, together with MakeCall, AnswerCall and DropCall, share one tracked
 * call made of currentCall, IntCallHandle, callActive and calledNumber. RaiseCallEvent and
 * RaiseCallInfoEvent turn that state into AppNewCall, OnCallStateEvent and OnCallStateInfoEvent
 * calls, and most members trace through the BrimeZa debugger and rethrow only when
 * ThrowOnException is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Reflection;
using System.Globalization;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.CrmDataProvider.BrimeZa;
using BrimeZa = ALVORIA.CrmDataProvider.BrimeZa;
using ININ.IceLib;
using ININ.IceLib.Connection;
using ININ.IceLib.Interactions;

namespace ALVORIA.InInWrapper
{
    /// <summary>
    /// Only one call is tracked at a time: a call added while currentCall is set is logged and
    /// otherwise ignored. Every host event carries IntCallHandle, where zero means no call. The
    /// Added and Changed handlers set the handle and currentCall together, and the Changed, Removed
    /// and DropCall paths clear them together.
    /// </summary>
    public class InteractiveIntelligenceWrapper : ILinePlugin
    {
        /// <summary>
        /// BeforeDialEvent and TranslationRequest back the explicit event accessors below. Keeping
        /// them as fields lets MakeCall use the return value of BeforeDial as the number to dial,
        /// and lets translationRequest return a subscriber's translation. Both are null-checked
        /// before use, so an event with no subscribers is skipped.
        /// </summary>
        private PluginNumberProcessing BeforeDialEvent;
        private LocalizedStringRequest TranslationRequest;

        private IKDTeleHandler callController;
        private bool disabled;
        private bool isDefaultInterface;
        /// <summary>
        /// Filled with this assembly's path at construction. PluginLocation refills it on read
        /// whenever it has been set to null or empty.
        /// </summary>
        private string ownLocation = Assembly.GetExecutingAssembly().Location;
        private string logFileLocation = string.Empty;
        private int imageListOffset;
        private System.IO.Stream imageStream;
        /// <summary>
        /// Bounds of the integer call handles. A handle is derived as Minimum + (numeric
        /// interaction id % (Maximum - Minimum)). With the defaults the divisor is 131071, so
        /// offsets run from 0 to 131070 and derived handles from 1310720 to 1441790.
        /// CallHandleIsValid accepts the whole inclusive range. Both bounds have public setters,
        /// and changing them moves every handle derived afterwards.
        /// </summary>
        private int intMinimumCallHandleValue = 1310720;
        private int intMaximumCallHandleValue = 1441791;
        private string calledNumber;
        private bool callActive;
        /// <summary>
        /// Handle of the tracked call, with zero meaning none. Its starting value equals Minimum +
        /// 1, the same value RaiseCallEvent substitutes when it finds the handle at zero.
        /// </summary>
        private int IntCallHandle = 1310721;
        internal AuthSettings authSettings;
        private HostSettings hostSettings;
        private StationSettings stationSettings;
        /// <summary>
        /// Set by Initialize and null until then. MakeCall treats a null session as setup not
        /// having been done.
        /// </summary>
        private Session sessMgr;
        private InteractionsManager interactionMgrRef;
        private ININ.IceLib.UnifiedMessaging.UnifiedMessagingManager unifiedMessageMgrRef;
        private InteractionAlerting interactionMwiChangedAlertRef;
        private InteractionQueue interactionQueueRef;
        /// <summary>
        /// Appended to the attribute list that SessionConnectCompleted asks the queue to watch, so
        /// changes to these attributes also reach interactionQueueInteractionChanged. Of these,
        /// only State has a branch there; changes to the others are only traced.
        /// </summary>
        private string[] WatchedAttributes = new string[] { InteractionAttributeName.Capabilities, InteractionAttributeName.State, InteractionAttributeName.Muted, InteractionAttributeName.Recorders, InteractionAttributeName.SupervisorRecorders, InteractionAttributeName.Monitors, InteractionAttributeName.SupervisorMonitors, InteractionAttributeName.Private };
        /// <summary>
        /// The two flags differ by one letter. voiceMailsCachingDone is set by the completion of
        /// StartWatchingVoicemailWaitingAsync, and voiceMailCachingDone by the completion of
        /// RefreshVoicemailCacheAsync. Both are set without looking at the completion's Error.
        /// </summary>
        private bool voiceMailsCachingDone;
        private bool voiceMailCachingDone;
        /// <summary>
        /// The one interaction the plugin follows. It is set by the Added handler or adopted by the
        /// Changed handler. It is cleared on Disconnected, Finished or Wrapup, on Removed, and by
        /// DropCall. While it is set, changes to any other interaction are ignored.
        /// </summary>
        private InInCallData currentCall;
        private bool isChat2013Enabled;
        private bool isChat2010Enabled;
        private bool isReadyToExecuteConsultativeTransfer;
        private bool isCallingOut;

        /// <summary>
        /// Stores the host controller and resets the flags only. No connection is made and no
        /// settings are read until Initialize runs.
        /// </summary>
        public InteractiveIntelligenceWrapper(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            this.CallController = inCallController;
            this.Disabled = false;
            this.IsDefaultInterface = false;
        }

        public IKDTeleHandler CallController
        {
            get { return callController; }
            set { callController = value; }
        }

        public bool IsDefaultInterface
        {
            get { return this.isDefaultInterface; }
            set { this.isDefaultInterface = value; }
        }

        /// <summary>
        /// The transfer and presence members return fixed values and make no IceLib calls: each
        /// transfer method returns false, and presence reports NotSupported.
        /// </summary>
        public SupportedTransferModes SupportedTransferModes { get { return SupportedTransferModes.BlindTransfer; } }
        public bool RequestTransferCallConsultative(string target) { return false; }
        public bool ConnectTransferCallConsultative() { return false; }
        public bool DropConsultativeCall() { return false; }
        public bool TransferCallBlind(string target) { return false; }
        public bool SupportsPresenceInfo { get { return false; } }
        public PresenceInfoState GetPresenceInfo(string inContact) { return PresenceInfoState.NotSupported; }

        /// <summary>
        /// Delegate.Combine and Delegate.Remove keep the multicast list in BeforeDialEvent. With
        /// several subscribers, MakeCall receives only the last one's return value, as with any
        /// multicast delegate that has a return type.
        /// </summary>
        public event PluginNumberProcessing BeforeDial
        {
            add { BeforeDialEvent = (PluginNumberProcessing)Delegate.Combine(BeforeDialEvent, value); }
            remove { BeforeDialEvent = (PluginNumberProcessing)Delegate.Remove(BeforeDialEvent, value); }
        }
        public event LocalizedStringRequest OnTranslationRequest
        {
            add { TranslationRequest = (LocalizedStringRequest)Delegate.Combine(TranslationRequest, value); }
            remove { TranslationRequest = (LocalizedStringRequest)Delegate.Remove(TranslationRequest, value); }
        }
        /// <summary>
        /// AppNewCall, OnCallStateEvent and OnCallStateInfoEvent are the three events the call
        /// paths raise. RaiseCallEvent checks AppNewCall for null but invokes OnCallStateEvent
        /// directly, and RaiseCallInfoEvent invokes OnCallStateInfoEvent directly. The host
        /// therefore subscribes to these before calls flow; a missing subscriber ends up in the
        /// surrounding catch.
        /// </summary>
        public event NewCallEventHandler AppNewCall;
        public event CallStateEventHandler OnCallStateEvent;
        public event CallStateInfoEventHandler OnCallStateInfoEvent;
        public event WrapperErrorEventHandler OnError;
        public event LogEventHandler OnLog;
        public event NotifyEventHandler OnUserNotify;
        public event PluginStateChangedEventHandler OnPluginStateChanged;
        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;
        public event CallRecordingHandler CallRecordingEndedEvent;
        
        #region ILineInterface Members

        /// <summary>
        /// Readiness and the naming strings are constants. PluginReady reports true whether or not
        /// the session is connected, so it tells the host nothing about the CIC connection.
        /// </summary>
        public bool PluginReady { get { return true; } }
        public string PluginFailedReason { get { return "Plugin Ready"; } }
        public string PluginName { get { return "Recording-PlusTrans"; } }
        public string DisplayName { get { return "With INin Call Rcorder"; } }
        public string PluginShortName { get { return "INin [Rec-Pt]"; } }
        public string PluginActionName { get { return "IceLib"; } }
        public bool Disabled { get { return this.disabled; } set { disabled = value; } }
        public string LogFileLocation { get { return this.logFileLocation; } set { this.logFileLocation = value; } }
        public System.Drawing.Icon Icon
        {
            // The icon is built once and cached. GetHicon hands ownership of the native handle to
            // the caller, and Icon.FromHandle does not take it over.
            get { return this.cachedIcon ?? (this.cachedIcon = System.Drawing.Icon.FromHandle(new System.Drawing.Bitmap(this.LyncImage).GetHicon())); }
        }
        /// <summary>
        /// Built from LyncImage on the first read of Icon. Later reads return this same instance
        /// for the life of the plugin.
        /// </summary>
        private System.Drawing.Icon cachedIcon;
        /// <summary>
        /// Opens the embedded GIF once and keeps the stream for later reads. Position is reset to
        /// zero each time because Image.FromStream reads from the stream's current position. The
        /// result is a new 16 x 16 Bitmap per call, owned by the caller. If the resource name does
        /// not match, GetManifestResourceStream returns null and the Position assignment throws.
        /// </summary>
        public System.Drawing.Image LyncImage
        {
            get
            {
                if (this.imageStream == null)
                {
                    this.imageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("INinWrapper.InInInterface.Resources.INinRecTrans.gif");
                }
                this.imageStream.Position = 0;
                return new System.Drawing.Bitmap(System.Drawing.Image.FromStream(this.imageStream), new System.Drawing.Size(16, 16));
            }
        }
        /// <summary>
        /// Explicit implementation, reachable only through ILinePlugin. It reflects the Disabled
        /// flag, not the state of the connection.
        /// </summary>
        string ILinePlugin.CurrentState
        {
            get { return this.Disabled ? "Disabled" : "Enabled"; }
        }
        /// <summary>
        /// Serialized as location|type|disabled|default, e.g.
        /// "plugin.dll|ALVORIA.InInWrapper.InteractiveIntelligenceWrapper|False|True". The setter
        /// reads only the third and fourth non-empty segments, giving Disabled = false and
        /// IsDefaultInterface = true here; location and type are not read back. bool.Parse accepts
        /// true or false in any letter case and throws on other text. Fewer than four non-empty
        /// segments throw an IndexOutOfRangeException.
        /// </summary>
        public string PluginSettings
        {
            get { return this.PluginLocation + "|" + this.PluginTypeName + "|" + this.Disabled.ToString() + "|" + this.IsDefaultInterface.ToString(); }
            set { string[] pSettings = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries); this.Disabled = bool.Parse(pSettings[2]); this.IsDefaultInterface = bool.Parse(pSettings[3]); }
        }
        public string PluginLocation
        {
            get { if (string.IsNullOrEmpty(this.ownLocation)) { this.ownLocation = Assembly.GetExecutingAssembly().Location; } return this.ownLocation; }
            set { this.ownLocation = value; }
        }
        /// <summary>
        /// Reports the runtime type's full name, so a derived class reports its own. The setter
        /// discards the value.
        /// </summary>
        public string PluginTypeName
        {
            get { return GetType().FullName; }
            set { }
        }
        public int ImageListOffset
        {
            get { return this.imageListOffset; }
            set { this.imageListOffset = value; }
        }

        /// <summary>
        /// CallActive, IsCallActive and LineBusy all read callActive. It is set by Offering, and by
        /// Dialing or Dialtone when AppNewCall has a subscriber, all in RaiseCallEvent. MakeCall,
        /// AnswerCall and ExternalDial also set it. It is cleared by Disconnected, by the Changed
        /// handler's end states and by DropCall.
        /// </summary>
        public bool CallActive { get { return this.callActive; } }
        public int CallHandle { get { return this.IntCallHandle; } }
        public int MinimumCallHandleValue { get { return this.intMinimumCallHandleValue; } set { this.intMinimumCallHandleValue = value; } }
        public int MaximumCallHandleValue { get { return this.intMaximumCallHandleValue; } set { this.intMaximumCallHandleValue = value; } }

        /// <summary>
        /// Built once from the registry on first read and then cached. Later registry changes take
        /// effect only once this field is cleared; it is internal, so other code in the assembly
        /// can clear it. Integrated security selects Windows authentication; otherwise the stored
        /// user name and password go to ICAuthSettings. Initialize reads this property through its
        /// ConnectAsync call.
        /// </summary>
        public AuthSettings AuthSettings
        {
            get
            {
                if (authSettings == null)
                {
                    if (SetupControl.Controller.RegistryController.Instance.IntegratedSecurity)
                    {
                        this.authSettings = new WindowsAuthSettings();
                    }
                    else
                    {
                        this.authSettings = new ICAuthSettings(SetupControl.Controller.RegistryController.Instance.UserName, SetupControl.Controller.RegistryController.Instance.Password);
                    }
                }
                return this.authSettings;
            }
        }

        /// <summary>
        /// Cached like AuthSettings. The server name comes from the registry, and the port is fixed
        /// at 3952 in code rather than read from configuration.
        /// </summary>
        public HostSettings HostSettings
        {
            get
            {
                if (this.hostSettings == null)
                {
                    this.hostSettings = new HostSettings();
                    this.hostSettings.HostEndpoint = new ININ.IceLib.Connection.HostEndpoint(SetupControl.Controller.RegistryController.Instance.Server, 3952);
                }
                return hostSettings;
            }
        }

        /// <summary>
        /// Chosen once from the registry's station type and then cached. Every branch requests
        /// audio, desktop and phone media. ThisComputer uses the parameterless WorkstationSettings
        /// and sets the media afterwards. Workstation passes the configured station name,
        /// RemoteWorkstation passes the station name and number, and RemoteNumber passes only the
        /// number. Any other value falls to StationlessSettings.
        /// </summary>
        public StationSettings StationSettings
        {
            get
            {
                if (this.stationSettings == null)
                {
                    switch (SetupControl.Controller.RegistryController.Instance.StationType)
                    {
                        case SetupControl.ucInInPlugin.StationType.ThisComputer:
                            this.stationSettings = new WorkstationSettings();
                            ((WorkstationSettings)this.stationSettings).SupportedMedia = SupportedMedia.Audio | SupportedMedia.Desktop | SupportedMedia.Phone;
                            break;
                        case SetupControl.ucInInPlugin.StationType.Workstation:
                            this.stationSettings = new WorkstationSettings(SetupControl.Controller.RegistryController.Instance.StationName, SupportedMedia.Audio | SupportedMedia.Desktop | SupportedMedia.Phone);
                            break;
                        case SetupControl.ucInInPlugin.StationType.RemoteWorkstation:
                            this.stationSettings = new RemoteStationSettings(SetupControl.Controller.RegistryController.Instance.StationName, SupportedMedia.Audio | SupportedMedia.Desktop | SupportedMedia.Phone, SetupControl.Controller.RegistryController.Instance.Number);
                            break;
                        case SetupControl.ucInInPlugin.StationType.RemoteNumber:
                            this.stationSettings = new RemoteNumberSettings(SupportedMedia.Audio | SupportedMedia.Desktop | SupportedMedia.Phone, SetupControl.Controller.RegistryController.Instance.Number, true);
                            break;
                        default:
                            this.stationSettings = new StationlessSettings();
                            break;
                    }
                }
                return this.stationSettings;
            }
        }

        /// <summary>
        /// Starts the connection and returns before it completes. True means either ConnectAsync
        /// was issued or the new session already reported Up; it does not mean the server accepted
        /// the login. The outcome arrives in SessionConnectCompleted, which sets up the queue
        /// watch. Each call creates a fresh Session and replaces sessMgr, the two managers and the
        /// state-change subscription, so an earlier session is not reused.
        /// </summary>
        [MethodName("Initialize")]
        public bool Initialize(object[] param)
        {
            IDebugger debugger = null;
            // Each method opens its own trace scope only while debugging is active. Otherwise
            // debugger stays null, which is why every trace call is guarded by both checks.
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.UserDebugger.StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }

            // Summary text handed to StopMemberDebugging in the finally block. It is filled only
            // while debugging is active.
            string debugSummery = string.Empty;
            bool init = false;

            try
            {
                #region InitInIce

                // Failures while creating the session or starting the connection are caught here,
                // traced and turned into a false result. The outer catch only sees exceptions
                // raised outside this block, such as from the tracing calls in this catch.
                try
                {
                    //Create the Session Object
                    this.sessMgr = new Session();
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'this.sessMgr = new Session();' o.k."); }

                    //Intialize InteractionManager
                    this.interactionMgrRef = InteractionsManager.GetInstance(this.sessMgr);
                    // Both managers are bound to the new session. MakeCall uses interactionMgrRef,
                    // and SessionConnectCompleted and ShutDown use unifiedMessageMgrRef, so these
                    // are usable only after Initialize has run.
                    this.unifiedMessageMgrRef = ININ.IceLib.UnifiedMessaging.UnifiedMessagingManager.GetInstance(this.sessMgr);
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'this.interactionMgrRef.GetInstance(this.sessMgr);' o.k."); }

                    // Create event handler to watch for connection state change
                    this.sessMgr.ConnectionStateChanged += new EventHandler<ConnectionStateChangedEventArgs>(SessionConnectionStateChanged);

                    // If the session already reports Up, the method returns before ConnectAsync.
                    // SessionConnectCompleted then does not run for this call, and neither the
                    // queue watch nor the voicemail watch is started by it.
                    if (this.sessMgr.ConnectionState == ConnectionState.Up)
                    {
                        if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.sessMgr.ConnectionState == ConnectionState.Up)' o.k."); }
                        return true;
                    }

                    // Create a new session settings object and specify a reader and communications class of service
                    SessionSettings sessionSettings = new SessionSettings();
                    // The session asks for both Reader and Communications class of service. The
                    // language is fixed to en-US and is not taken from the user's culture.
                    sessionSettings.ClassOfService = ClassOfService.Reader | ClassOfService.Communications;

                    sessionSettings.IsoLanguage = "en-US";

                    // Set the application name the user will see in CIC Administrator when our application
                    // is listed as logged in to the CIC server
                    sessionSettings.ApplicationName = "INinWrapper";
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'sessionSettings.IsoLanguage = ...' o.k."); }

                    // Use ConnectAsync to initiate the connection to the CIC server using the previously provided settings
                    this.sessMgr.ConnectAsync(sessionSettings, this.HostSettings, this.AuthSettings, this.StationSettings, new AsyncCompletedEventHandler(SessionConnectCompleted), null);
                    // Set only after ConnectAsync returned without throwing.
                    init = true;
                }
                catch (Exception e)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        string debinfo = "InInWrapper.Initialize: " + e.Message + Environment.NewLine + e.StackTrace;
                        if (e.InnerException != null)
                        {
                            debinfo += Environment.NewLine + "Inner Exception:" + Environment.NewLine + e.InnerException.Message + "\n" + e.InnerException.StackTrace;
                        }
                        debugger.Error(debinfo, e);
                    }
                    init = false;
                }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugSummery = "return " + init.ToString(); }
                return init;

                #endregion
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = ex;
                }
                // When ThrowOnException is set, the exception leaves the method instead of
                // becoming a false result. Most methods below close with this same pattern.
                if (BrimeZa.Debugger.ThrowOnException) { throw ex; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugSummery = "catch (Exception ex) {'MessageBox'}"; }
                return false;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(debugSummery); }
            }
        }

        /// <summary>
        /// Runs when ConnectAsync finishes. On error it traces and returns without watching
        /// anything, so no queue handler runs until Initialize succeeds later. On success it starts
        /// the voicemail watch and cache refresh, then builds the user queue and starts watching
        /// it. The three queue handlers are attached before StartWatchingAsync is issued. A failure
        /// during this setup is traced by the inner catch and not rethrown, even with
        /// ThrowOnException set.
        /// </summary>
        [MethodName("SessionConnectCompleted")]
        private void SessionConnectCompleted(object sender, AsyncCompletedEventArgs args)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                // Make sure the connect operation completed without error
                if (args.Error != null)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Error("introp1: " + args.Error.Message); }
                    if (args.Error.InnerException != null && BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Error("introp2: " + args.Error.InnerException.Message); }
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                    return;
                }

                try
                {
                    // Create async handler for the starting the watch on the Voicemails
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'SessionConnectCompleted:this.unifiedMessageMgrRef.StartWatchingVoicemailWaitingAsync'"); }
                    // Both voicemail requests are issued without waiting. Their completions only
                    // set the two flags, and the refresh argument -1 is passed through as it is.
                    this.unifiedMessageMgrRef.StartWatchingVoicemailWaitingAsync(new AsyncCompletedEventHandler(startWatchingVoicemailWaitingAsyncCompleted), null);
                    // Create async handler for the refreshing of the voicemails
                    this.unifiedMessageMgrRef.RefreshVoicemailCacheAsync(-1, new AsyncCompletedEventHandler(statusUpdatedVoicemailsReadyCompleted), null);

                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'SessionConnectCompleted:this.interactionQueueRef'"); }
                    // Builds the queue from the session user's own user queue, so only
                    // interactions on that queue produce Added, Changed and Removed events here.
                    this.interactionQueueRef = new InteractionQueue(this.interactionMgrRef, new QueueId(ININ.IceLib.Interactions.QueueType.User, this.sessMgr.UserId));

                    // Add event handler for when interactions are added or removed from the queue
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'SessionConnectCompleted:this.interactionQueueRef folgende'"); }
                    this.interactionQueueRef.InteractionAdded += new EventHandler<InteractionAttributesEventArgs>(this.interactionQueueInteractionAdded);
                    this.interactionQueueRef.InteractionChanged += new EventHandler<InteractionAttributesEventArgs>(this.interactionQueueInteractionChanged);
                    this.interactionQueueRef.InteractionRemoved += new EventHandler<InteractionEventArgs>(this.interactionQueueInteractionRemoved);

                    // Make sure we get these attributes and any that are in the watched attributes
                    List<string> interactionQueueAttributes = new List<string>() { InteractionAttributeName.ConferenceId, InteractionAttributeName.WorkgroupQueueDisplayName, InteractionAttributeName.InitiationTime, InteractionAttributeName.DisconnectionTime, InteractionAttributeName.RemoteName, InteractionAttributeName.InteractionId, InteractionAttributeName.RemoteId, InteractionAttributeName.LineQueueName, InteractionAttributeName.Direction, InteractionAttributeName.LocalName, InteractionAttributeName.LocalId, InteractionAttributeName.InteractionType };
                    // The combined list is what the Changed handler can see. Its switch reacts to
                    // RemoteId, RemoteName, LocalId, LocalName and State, and all of them are
                    // requested here.
                    interactionQueueAttributes.AddRange(WatchedAttributes);

                    // Start watching my interaction queue for interactions that are added, removed, or have changed
                    this.interactionQueueRef.StartWatchingAsync(interactionQueueAttributes.ToArray(), new AsyncCompletedEventHandler(InteractionQueueStartWatchingCompleted), null);
                }
                catch (Exception e)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("'SessionConnectCompleted': Exception: " + e.Message, e);
                        if (e.InnerException != null)
                        {
                            debugger.InnerError(e.InnerException);
                        }
                    }
                }
                
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = ex;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw ex; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Only traces whether the queue watch started. On error nothing is retried and no state is
        /// changed.
        /// </summary>
        [MethodName("InteractionQueueStartWatchingCompleted")]
        private void InteractionQueueStartWatchingCompleted(object sender, AsyncCompletedEventArgs args)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                // Check for errors during operation
                if (args.Error != null)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Error(args.Error); }
                }
                else
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("Interaction queue watching started"); }
                }
                    
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = ex;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw ex; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Traces the new state, message and reason and does nothing else. A dropped connection
        /// leaves currentCall, IntCallHandle and callActive as they were, and this handler does not
        /// reconnect.
        /// </summary>
        [MethodName("SessionConnectionStateChanged")]
        private void SessionConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                // Log that the connection state changed
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("Session Connection State changed to " + e.State + " - " + e.Message + " - " + e.Reason); }
                    
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = ex;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw ex; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        private void startWatchingVoicemailWaitingAsyncCompleted(object sender, AsyncCompletedEventArgs args)
        {
            try
            {
                // Runs when StartWatchingVoicemailWaitingAsync completes. args.Error is not looked
                // at, so the flag is set after a failure too. The catch shows a message box and
                // does not trace.
                this.voiceMailsCachingDone = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.StackTrace, e.Message);
            }
        }

        // When the cache of all voicemails are completed this function is called.
        private void statusUpdatedVoicemailsReadyCompleted(object sender, AsyncCompletedEventArgs args)
        {
            try
            {
                // Set whether or not the refresh succeeded, since args is not inspected.
                this.voiceMailCachingDone = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.StackTrace, e.Message);
            }
        }

        #region Event handling for Incoming Calls

        /// <summary>
        /// Handles a new interaction on the user queue. Only calls are handled, and only when no
        /// call is tracked. The new interaction becomes currentCall, its handle is derived from the
        /// interaction id, and its direction picks the state raised. A call that arrives while
        /// another is tracked is traced and left alone. Non-call interactions fall out of the
        /// switch untouched.
        /// </summary>
        [MethodName("MInteractionQueueInteractionAdded")]
        private void interactionQueueInteractionAdded(object sender, InteractionAttributesEventArgs e)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.UserDebugger.StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }

            try
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    try
                    {
                        debugger.Information("interactionQueueInteractionAdded - Type: " + e.Interaction.InteractionType.ToString());
                        debugger.Information("interactionQueueInteractionAdded (Call Direction): " + e.Interaction.Direction);
                        debugger.Information("interactionQueueInteractionAdded (Local ID): " + e.Interaction.LocalId);
                        debugger.Information("interactionQueueInteractionAdded (Local Name): " + e.Interaction.LocalName);
                        debugger.Information("interactionQueueInteractionAdded (Remote ID): " + e.Interaction.RemoteId);
                        debugger.Information("interactionQueueInteractionAdded (Remote Name): " + e.Interaction.RemoteName);
                    }
                    catch (Exception exDebugProblem)
                    {
                        debugger.Error("Exception at debug from: " + exDebugProblem.Message, exDebugProblem);
                        debugger.Error("Inner Exception of exDebugProblem: " + exDebugProblem.InnerException.Message, exDebugProblem.InnerException);
                    }
                }
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("interactionQueueInteractionAdded: " + e.Interaction.InteractionId.Id); }

                switch (e.Interaction.InteractionType)
                {
                    case InteractionType.Call:

                        // A null currentCall is the only condition for taking the new call. Its
                        // state is not checked here, unlike the adoption in the Changed handler.
                        if (this.currentCall == null)
                        {
                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.currentCall == null)' - New CallHandle '" + this.IntCallHandle + "'"); }

                            // currentCall is assigned before the handle is derived. If the
                            // conversion below throws, the call stays tracked with the previous
                            // IntCallHandle, and no state event is raised for it.
                            this.currentCall = new InInCallData(e.Interaction);

                            // After the newly added call has been selected and validated, generate an integer handle from the string Call-Id
                            // First take the CallId, convert it to a number, then use modulo math on it against the min and max handles when
                            // initializing the integer
                            int handleOffset = Convert.ToInt32(e.Interaction.InteractionId.Id) % (MaximumCallHandleValue - MinimumCallHandleValue);

                            this.IntCallHandle = MinimumCallHandleValue + handleOffset;

                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.currentCall == null)' - CallHandle '" + this.IntCallHandle + "'"); }

                            // On an outgoing call the local party is the caller and the remote
                            // party is the called one; an incoming call swaps them. The info
                            // event's argument order is handle, caller number, caller name, called
                            // number, called name. The two branches therefore pass the same four
                            // values in opposite pairs.
                            if (e.Interaction.Direction == InteractionDirection.Outgoing)
                            {
                                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (e.Interaction.Direction == InteractionDirection.Outgoing)'"); }
                                string lineId = e.Interaction.LocalId;
                                string lineName = e.Interaction.LocalName;
                                string callerNumber = e.Interaction.RemoteId;
                                string callerName = e.Interaction.RemoteName;
                                // Dialing does not reach OnCallStateEvent. RaiseCallEvent turns it
                                // into AppNewCall with the handle and sets callActive, but only if
                                // AppNewCall has a subscriber. The info event is raised after the
                                // handle has been announced.
                                this.RaiseCallEvent(LineCallState.CallStateDialing);
                                this.OnCallStateInfoEvent(this.IntCallHandle, lineId, lineName, callerNumber, callerName, null, null);
                                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (e.Interaction.Direction == InteractionDirection.Outgoing)' - number: " + callerNumber); }
                            }
                            else
                            {
                                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (e.Interaction.Direction == InteractionDirection.Outgoing)' - else"); }
                                string callerNumber = e.Interaction.RemoteId;
                                string callerName = e.Interaction.RemoteName;
                                string lineId = e.Interaction.LocalId;
                                string lineName = e.Interaction.LocalName;
                                // Offering sets callActive and is reported through
                                // OnCallStateEvent. For an incoming call, AppNewCall is raised
                                // later from the Alerting branch of the Changed handler.
                                this.RaiseCallEvent(LineCallState.CallStateOffering);
                                this.OnCallStateInfoEvent(this.IntCallHandle, callerNumber, callerName, lineId, lineName, null, null);
                                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (e.Interaction.Direction == InteractionDirection.Outgoing)' - else - number: " + callerNumber); }
                            }
                        }
                        else
                        {
                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.currentCall == null)' - Existing CallHandle"); }
                        }

                        break;
                }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = ex;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw ex; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Applies attribute changes of the tracked call. Each changed name is resolved by
        /// reflection to a property on the interaction. Its value drives either an info event
        /// (remote or local id and name) or a state transition (State). Each attribute has its own
        /// try/catch, so one failing attribute does not stop the rest, and failures there show a
        /// message box as well as being traced.
        /// </summary>
        [MethodName("InteractionQueueInteractionChanged")]
        private void interactionQueueInteractionChanged(object sender, InteractionAttributesEventArgs e)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.UserDebugger.StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    // Determine what this call handle or call call ID's integer value would be through modulo math before the items are removed from the interactions collection
                    int handleOffset = Convert.ToInt32(e.Interaction.InteractionId.Id) % (MaximumCallHandleValue - MinimumCallHandleValue);
                    int derivedCallHandle = MinimumCallHandleValue + handleOffset;
                    debugger.Information("Interaction Changed Event for ID '" + e.Interaction.InteractionId.Id + "' and generating a new CallHandle '" + derivedCallHandle);
                    debugger.Information(e.InteractionAttributeNames.Count + " entries in 'InteractionAttributeNames' available.");
                }

                // A Changed event can arrive for an interaction that never produced an Added event
                // here. When it is a call that has not ended, it is adopted as the current call,
                // with a handle derived from its id; an ended or non-call interaction is not, so a
                // later incoming call is still taken by the Added handler.
                if (this.currentCall == null && e.Interaction.InteractionType == InteractionType.Call && e.Interaction.State != InteractionState.Disconnected && e.Interaction.State != InteractionState.Finished && e.Interaction.State != InteractionState.Wrapup)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.currentCall == null)' - create new current call."); }
                    // Create new instance of the call data
                    this.currentCall = new InInCallData(e.Interaction);

                    // Init the IntCallHandle based on the initial interaction ID
                    int handleOffset = Convert.ToInt32(e.Interaction.InteractionId.Id) % (MaximumCallHandleValue - MinimumCallHandleValue);

                    this.IntCallHandle = MinimumCallHandleValue + handleOffset;
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.currentCall == null)' - The value of this.IntCallHandle: " + this.IntCallHandle); }
                }

                // Only the interaction held in currentCall is processed. Changes to any other
                // interaction in the user queue, or while no call is tracked, fall through to the
                // else branch and are only logged.
                if (this.currentCall != null && e.Interaction.InteractionId.Id == this.currentCall.Interaction.InteractionId.Id)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (e.Interaction.InteractionId.Id == this.currentCall.Interaction.InteractionId.Id)'"); }
                    foreach (string changedAttribute in e.InteractionAttributeNames)
                    {
                        try
                        {
                            object attributeValue = null;
                            
                            // Looks up a public instance property named exactly like the
                            // attribute. When none exists, the first four characters are dropped
                            // and the lookup is retried. A name shorter than four characters makes
                            // Substring throw, which the per-attribute catch handles. Attributes
                            // that neither lookup resolves leave attributeValue null and are
                            // skipped below.
                            PropertyInfo propertyInfo = e.Interaction.GetType().GetProperty(changedAttribute, BindingFlags.Public | BindingFlags.Instance);
                            if (propertyInfo != null)
                            {
                                attributeValue = propertyInfo.GetValue(e.Interaction, null);
                                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'InteractionQueueInteractionChanged' - Class '" + changedAttribute + "' - property value: '" + attributeValue + "'"); }
                            }
                            else
                            {
                                string newAttributeName = changedAttribute.Substring(4);
                                propertyInfo = e.Interaction.GetType().GetProperty(newAttributeName, BindingFlags.Public | BindingFlags.Instance);
                                if (propertyInfo != null)
                                {
                                    attributeValue = propertyInfo.GetValue(e.Interaction, null);
                                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'InteractionQueueInteractionChanged' - Class '" + changedAttribute + "' - property value: '" + attributeValue + "'"); }
                                }
                                else
                                {
                                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'InteractionQueueInteractionChanged' - Class '" + changedAttribute + "' - failed."); }
                                }
                            }

                            // The switch below matches on the attribute name as received, not on
                            // the property name found by reflection. A null property value also
                            // skips it.
                            if (attributeValue != null)
                            {
                                try
                                {
                                    // These locals shadow the calledNumber field, so the info
                                    // events here never change the number stored by MakeCall or
                                    // ExternalDial. Each branch fills exactly one of the four and
                                    // calls RaiseCallInfoEvent with the other three null.
                                    string callerNumber = null;
                                    string callerName = null;
                                    string calledNumber = null;
                                    string calledName = null;

                                    switch (changedAttribute)
                                    {
                                        // Interaction Remote ID
                                        case ININ.IceLib.Interactions.InteractionAttributeName.RemoteId:
                                            // On an outgoing call the remote id is the number
                                            // dialed; on an incoming call it is the caller's
                                            // number. The LocalId and LocalName branches mirror
                                            // this: the local party is the caller on outgoing
                                            // calls and the called party on incoming ones.
                                            if (this.currentCall.Interaction.Direction == InteractionDirection.Outgoing)
                                            {
                                                calledNumber = attributeValue.ToString();
                                            }
                                            else
                                            {
                                                callerNumber = attributeValue.ToString();
                                            }
                                            this.RaiseCallInfoEvent(callerNumber, callerName, calledNumber, calledName);
                                            break;

                                        // Interaction Remote Name
                                        case ININ.IceLib.Interactions.InteractionAttributeName.RemoteName:
                                            if (this.currentCall.Interaction.Direction == InteractionDirection.Outgoing)
                                            {
                                                calledName = attributeValue.ToString();
                                            }
                                            else
                                            {
                                                callerName = attributeValue.ToString();
                                            }
                                            this.RaiseCallInfoEvent(callerNumber, callerName, calledNumber, calledName);
                                            break;

                                        // Interaction Local ID
                                        case ININ.IceLib.Interactions.InteractionAttributeName.LocalId:
                                            if (this.currentCall.Interaction.Direction == InteractionDirection.Outgoing)
                                            {
                                                callerNumber = attributeValue.ToString();
                                            }
                                            else
                                            {
                                                calledNumber = attributeValue.ToString();
                                            }
                                            this.RaiseCallInfoEvent(callerNumber, callerName, calledNumber, calledName);
                                            break;

                                        // Interaction Local Name
                                        case ININ.IceLib.Interactions.InteractionAttributeName.LocalName:
                                            if (this.currentCall.Interaction.Direction == InteractionDirection.Outgoing)
                                            {
                                                callerName = attributeValue.ToString();
                                            }
                                            else
                                            {
                                                calledName = attributeValue.ToString();
                                            }
                                            this.RaiseCallInfoEvent(callerNumber, callerName, calledNumber, calledName);
                                            break;

                                        // Interaction State
                                        case ININ.IceLib.Interactions.InteractionAttributeName.State:
                                            switch ((InteractionState)attributeValue)
                                            {
                                                // The disconnect event is raised first, while
                                                // IntCallHandle still holds this call's handle, so
                                                // the host receives the right handle. The tracked
                                                // state is cleared afterwards. RaiseCallEvent
                                                // already clears callActive and the handle; these
                                                // lines also drop currentCall and calledNumber so
                                                // that the next Added or Changed event can take a
                                                // new call.
                                                case InteractionState.Disconnected:
                                                case InteractionState.Finished:
                                                case InteractionState.Wrapup:
                                                    this.RaiseCallEvent(LineCallState.CallStateDisconnected);
                                                    this.currentCall = null;
                                                    this.IntCallHandle = 0;
                                                    this.callActive = false;
                                                    this.calledNumber = null;
                                                break;
                                                
                                                // Alerting announces the tracked call to the host
                                                // through AppNewCall with a freshly derived handle;
                                                // without an AppNewCall subscriber nothing happens.
                                                // The identity check here compares InteractionId
                                                // values with ==, while the outer check compares
                                                // their Id strings.
                                                case InteractionState.Alerting:
                                                    if (this.currentCall == null)
                                                    {
                                                        this.currentCall = new InInCallData(e.Interaction);
                                                    }
                                                    if (e.Interaction.InteractionId == this.currentCall.Interaction.InteractionId)
                                                    {
                                                        if (this.AppNewCall != null)
                                                        {
                                                            // On Alerting the handle is derived the same way
                                                            // as on the Added and Changed paths, by modulo
                                                            // over the configured handle range.
                                                            this.IntCallHandle = this.MinimumCallHandleValue + Convert.ToInt32(e.Interaction.InteractionId.Id) % (this.MaximumCallHandleValue - this.MinimumCallHandleValue);
                                                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (e.Interaction.InteractionId == this.currentCall.Interaction.InteractionId)' - AppNewCall invoke - IntCallHandle '" + this.IntCallHandle + "'"); }
                                                            this.AppNewCall(this.IntCallHandle);
                                                        }
                                                    }
                                                break;

                                                // Connected is forwarded as a state event only, and
                                                // callActive is left as it is.
                                                case InteractionState.Connected:
                                                    if (e.Interaction.InteractionId == this.currentCall.Interaction.InteractionId)
                                                    {
                                                        this.RaiseCallEvent(LineCallState.CallStateConnected);
                                                    }
                                                break;
                                            }
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Error(ex.Message + "\n" + ex.StackTrace, ex); }
                                    MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Title:" + ex.Message + "\n" + ex.StackTrace);
                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Error("'InteractionQueueInteractionChanged' - Class '" + changedAttribute + "' - Exception 2: " + ex.Message, ex);
                                if (ex.InnerException != null)
                                {
                                    debugger.Error("The inner error 2: " + ex.InnerException.Message, ex.InnerException);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (e.Interaction.InteractionId.Id == this.currentCall.Interaction.InteractionId.Id)' - false"); }
                }

                string[] InteractionAttributeNames = new string[e.InteractionAttributeNames.Count];
                e.InteractionAttributeNames.CopyTo(InteractionAttributeNames, 0);
                AttributesEventArgs evtargs = new AttributesEventArgs(InteractionAttributeNames);

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = ex;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw ex; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Ends the tracked call when its interaction leaves the queue, and ignores any other
        /// interaction. If the Changed handler already handled Disconnected, Finished or Wrapup,
        /// currentCall is null by now and no second disconnect is raised. Unlike that path, this
        /// one leaves calledNumber as it is. callActive is cleared through RaiseCallEvent.
        /// </summary>
        [MethodName("InteractionQueueInteractionRemoved")]
        private void interactionQueueInteractionRemoved(object sender, InteractionEventArgs e)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.UserDebugger.StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    // Determine what this call handle or call call ID's integer value would be through modulo math before
                    // the items are removed from the interactions collection
                    int handleOffset = Convert.ToInt32(e.Interaction.InteractionId.Id) % (MaximumCallHandleValue - MinimumCallHandleValue);
                    int derivedCallHandle = MinimumCallHandleValue + handleOffset;
                    debugger.Information("Interaction Removed Event for ID '" + e.Interaction.InteractionId.Id + "' and generating a possible call handle '" + derivedCallHandle);
                }
                    
                if (this.currentCall != null && this.currentCall.Interaction != null && this.currentCall.Interaction.InteractionId.Id == e.Interaction.InteractionId.Id)
                {
                    // The event is raised before the handle is cleared, so it carries this call's
                    // handle. RaiseCallEvent then sets IntCallHandle to zero, and the line after
                    // next repeats that.
                    this.RaiseCallEvent(LineCallState.CallStateDisconnected);
                    this.currentCall = null;
                    this.IntCallHandle = 0;
                }
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = ex;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw ex; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Determines should be handled on a attribute change
        /// </summary>
        /// <param name="inParams"></param>
        public void HandleAttributesChanged(AttributesEventArgs inParams)
        {
            // Acts only when Capabilities is among the names and a call is tracked, and then reads
            // the tracked interaction's Capabilities.
            if (inParams.InteractionAttributeNames.Contains(InteractionAttributeName.Capabilities))
            {
                // Retrieve the unified call capabilities associated with the current call
                if (this.currentCall != null )
                {
                    var cap = this.currentCall.Interaction.Capabilities;
                }
            }
        }
                        
        #region Changed Attributes Handling

        
        /// <summary>
        /// Matches each name with CompareTo, which compares under the current culture, and reads
        /// the matching property of the call's interaction. Any exception, including one from a
        /// null callData, is shown in a message box and not traced.
        /// </summary>
        private void HandleAttributesChanged(InInCallData callData, IEnumerable<string> attrnames)
        {
            try
            {
                Interaction changedInteraction = callData.Interaction;
                if (changedInteraction != null)
                {
                    foreach (string attr in attrnames)
                    {
                        if (attr.CompareTo(InteractionAttributeName.ConferenceId) == 0)
                        {
                            string strconferenceid = changedInteraction.ConferenceId.ToString();
                            continue;
                        }
                        else if (attr.CompareTo(InteractionAttributeName.WorkgroupQueueDisplayName) == 0)
                        {
                            string strqueuename = changedInteraction.WorkgroupQueueDisplayName;
                            continue;
                        }
                        else if (attr.CompareTo(InteractionAttributeName.RemoteName) == 0)
                        {
                            string strremname = changedInteraction.RemoteName;
                            continue;
                        }
                        else if (attr.CompareTo(InteractionAttributeName.InteractionId) == 0)
                        {
                            string strid = changedInteraction.InteractionId.ToString();
                            continue;
                        }
                        else if (attr.CompareTo(InteractionAttributeName.RemoteId) == 0)
                        {
                            string strremid = changedInteraction.RemoteId;
                        }
                        else if (attr.CompareTo(InteractionAttributeName.DisconnectionTime) == 0)
                        {
                            TimeSpan dur = changedInteraction.Duration;
                            // A negative duration is clamped to zero, so the Days switch below
                            // only sees zero or more.
                            if (dur.Ticks < 0)
                            {
                                dur = new TimeSpan(0);
                            }

                            string formattedStr;

                            switch (dur.Days)
                            {
                                case (0):
                                    formattedStr = "{1:00}{0}{2:00}{0}{3:00}";
                                    break;
                                case (1):
                                    formattedStr = "{1:00}.x{0}{2:00}{0}{3:00}";
                                    break;
                                default:
                                    formattedStr = "{1:00}{0}{2:00}{0}{3:00}";
                                    break;
                            }

                            string.Format(formattedStr, CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator, dur.Days, dur.Hours, dur.Minutes.ToString(@"00"), dur.Seconds.ToString(@"00"));
                        }
                        else if (attr.CompareTo(InteractionAttributeName.State) == 0)
                        {
                            string strStateDescription = changedInteraction.StateDescription;
                        }
                        else if ((attr.CompareTo(InteractionAttributeName.LocalName) == 0) || (attr.CompareTo(InteractionAttributeName.InitiationTime) == 0) || (attr.CompareTo(InteractionAttributeName.Direction) == 0) || (attr.CompareTo(InteractionAttributeName.Muted) == 0) || (attr.CompareTo(InteractionAttributeName.DisconnectionTime) == 0))
                        {
                        }
                        else if (attr.CompareTo(InteractionAttributeName.LineName) == 0)
                        {
                            string strLineQueueName = changedInteraction.LineName;
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                System.Windows.Forms.MessageBox.Show(e1.StackTrace, e1.Message);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Does nothing unless the session is up. sessMgr is read before the try, so ShutDown
        /// expects Initialize to have run. The voicemail watch is stopped asynchronously with no
        /// callback. Disconnect runs last, after that stop request has been issued on the live
        /// session. Errors are shown in a message box.
        /// </summary>
        public void ShutDown()
        {
            if (this.sessMgr.ConnectionState != ConnectionState.Up)
                return;
            
            try
            {
                this.unifiedMessageMgrRef.StopWatchingVoicemailWaitingAsync(null, null);

                if (this.interactionMwiChangedAlertRef != null)
                {
                    try
                    {
                        this.interactionMwiChangedAlertRef.StopWatching();
                        this.interactionMwiChangedAlertRef = null;
                    }
                    catch
                    {
                    }
                }
                this.sessMgr.Disconnect();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.StackTrace, e.Message);
            }
        }

        /// <summary>
        /// Availability and do-not-disturb are not supported. The two availability changes do
        /// nothing, and both DND members return false whatever the flag.
        /// </summary>
        public void ChangeAvailabilityToBusy()
        {
        }

        public void ChangeAvailabilityToAvailable()
        {
        }

        public bool SetDND(bool flag)
        {
            return false;
        }

        public bool GetDND()
        {
            return false;
        }

        /// <summary>
        /// Places an outgoing call. Every "sip:" in the target is removed, so "sip:1234" becomes
        /// "1234"; Replace is case-sensitive, so "SIP:" stays. A BeforeDial subscriber, if any,
        /// then replaces the number with its own result, and it receives the original target with
        /// the prefix. A null target throws and ends in the catch. True only means MakeCallAsync
        /// was issued; the call-state events for the call are raised by the queue handlers, not
        /// here.
        /// </summary>
        [MethodName("MakeCall")]
        public bool MakeCall(string targetIdentifier)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'MakeCall' - targetIdentifier: " + targetIdentifier); }
                
                this.calledNumber = targetIdentifier.Replace("sip:", string.Empty);
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'MakeCall' - calledNumber: " + this.calledNumber); }
                
                // Execute numberprocessing by CRM addin
                if (this.BeforeDialEvent != null)
                {
                    calledNumber = this.BeforeDialEvent(this, targetIdentifier);
                }
                
                callActive = true;
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'MakeCall' - calledNumber processed: " + this.calledNumber); }

                #region InIce Initialize

                // A null sessMgr means Initialize never ran, and the user is told through
                // OnUserNotify. A session that is not up returns false without any notice.
                if (this.sessMgr != null)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.sessMgr!=null)'"); }
                    if (this.sessMgr.ConnectionState != ConnectionState.Up)
                    {
                        if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.sessMgr.ConnectionState != ConnectionState.Up)'"); }
                        return false;
                    }
                    else
                    {
                        if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.sessMgr.ConnectionState != ConnectionState.Up)' - else"); }
                    }
                }
                else
                {
                    this.OnUserNotify(this, "Setup not done. Please verify your setup information.", false);
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Error("Setup not done. Please verify your setup information."); }
                    return false;
                }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'if (this.sessMgr != null)' - end"); }
                // Dialed with CallMadeStage.Dialing and no user state. The completion handler only
                // traces the result.
                this.interactionMgrRef.MakeCallAsync(new CallInteractionParameters(calledNumber, null, CallMadeStage.Dialing), this.InteractionsManagerMakeCallCompleted, null);
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'this.interactionMgrRef.MakeCallAsync(...)' o.k."); }
                #endregion
                
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return true;
            }
            catch (Exception e)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e);
                    for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = e;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw e; }
                
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return false;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Traces the outcome of MakeCallAsync only. An error is traced with its inner message, and
        /// no event is raised to the host.
        /// </summary>
        [MethodName("InteractionsManagerMakeCallCompleted")]
        private void InteractionsManagerMakeCallCompleted(object sender, InteractionCompletedEventArgs e)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.UserDebugger.StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("made call: cancelled: " + e.Cancelled.ToString() + " - Error: " + e.Error + " - UserState: " + e.UserState + "\n\r"); }

                if (e.Error != null)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Error("intMade call error: " + e.Error.Message); }
                    if (e.Error.InnerException != null && BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Error("introp2: " + e.Error.InnerException.Message); }
                }
                    
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception ex)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = ex;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw ex; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        public void DialDTMF(string exp)
        { }
        
        /// <summary>
        /// Reports the current handle as connected without calling IceLib, so the interaction
        /// itself is not answered here. calledNumber goes in the sixth argument of the info event,
        /// and the four party fields are null.
        /// </summary>
        public bool AnswerCall()
        {
            this.callActive = true;
            this.OnCallStateEvent(this.IntCallHandle, LineCallState.CallStateConnected);
            this.OnCallStateInfoEvent(this.IntCallHandle, null, null, null, null, this.calledNumber, null);
            return true;
        }

        public void DropDead()
        {
        }

        /// <summary>
        /// Disconnects the tracked interaction if there is one, then reports Disconnected for the
        /// current handle and resets the call state. It returns true even when no call was tracked.
        /// Because currentCall is cleared here, a later Removed event for the same interaction
        /// finds no match and raises nothing. If Disconnect throws, the event and the reset are
        /// skipped and the method returns false.
        /// </summary>
        [MethodName("DropCall")]
        public bool DropCall()
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                if (this.currentCall != null)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'DropCall' - Does CallHandle '" + this.IntCallHandle + "' and Disconnect '" + this.currentCall.Interaction.InteractionId.Id + "'"); }
                    this.currentCall.Interaction.Disconnect();
                }
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'DropCall' - CallHandle dropped in any case."); }
                
                if (this.OnCallStateEvent != null)
                {
                    this.OnCallStateEvent(this.IntCallHandle, LineCallState.CallStateDisconnected);
                }

                this.currentCall = null;
                this.IntCallHandle = 0;
                this.callActive = false;
                this.calledNumber = null;

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return true;
            }
            catch (Exception e)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e);
                    for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = e;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw e; }

                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return false;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// With only one call tracked, dropping all calls is the same as DropCall.
        /// </summary>
        public bool DropAllCalls()
        {
            return this.DropCall();
        }

        /// <summary>
        /// Hold, unhold and recording are not supported. HoldCall and UnHoldCall return false, and
        /// RecordCall does nothing.
        /// </summary>
        public bool HoldCall()
        {
            return false;
        }

        public bool UnHoldCall()
        {
            return false;
        }

        public void RecordCall(string filename)
        {
        }
        
        /// <summary>
        /// Inclusive range check. With the defaults, 1310720 and 1441791 pass, while 0 and 1441792
        /// fail, so the zero used for "no call" is rejected.
        /// </summary>
        public bool CallHandleIsValid(int handle)
        {
            if (handle < this.MinimumCallHandleValue || handle > this.MaximumCallHandleValue)
                return false;
            
            return true;
        }

        /// <summary>
        /// Reads the same flag as CallActive.
        /// </summary>
        public bool LineBusy()
        {
            return this.callActive;
        }

        /// <summary>
        /// Returns a new setup control bound to this plugin on every call. Its translation requests
        /// are routed through translationRequest to this plugin's own OnTranslationRequest
        /// subscribers.
        /// </summary>
        public IPluginConfiguration GetConfigControl()
        {
            SetupControl.ucInInPlugin setup = new ALVORIA.InInWrapper.SetupControl.ucInInPlugin(this);
            ((IPluginConfiguration)setup).OnTranslationRequest += new LocalizedStringRequest(this.translationRequest);
            return setup;
        }

        public ISetupPlugin GetSetupPlugin()
        {
            return null;
        }

        /// <summary>
        /// With no subscriber this returns the empty string, not null.
        /// </summary>
        private string translationRequest(string translationKeyName, string translationCategory)
        {
            string translation=string.Empty;
            if (TranslationRequest != null)
            {
                translation = TranslationRequest(translationKeyName, translationCategory);
            }
            return translation;
        }
        #endregion

        #region ILinePlugin Members

        /// <summary>
        /// Returns null whether or not a call is tracked; the tracked interaction stays private in
        /// currentCall.
        /// </summary>
        public object CurrentCall
        {
            get { return null; }
        }

        public bool IsCallActive
        {
            get { return this.callActive; }
        }

        /// <summary>
        /// Reports a call to the host without any IceLib call. It sets calledNumber and callActive,
        /// reports Offering, announces IntCallHandle through AppNewCall, pauses, and then sends the
        /// info. The handle is used as it stands, without the replacement of zero that
        /// RaiseCallEvent makes. The info passes the number as the caller number, a fixed label in
        /// the called-number slot, and the number again as the sixth argument. Nothing happens
        /// unless both state and info events have subscribers. currentCall is not set.
        /// </summary>
        internal void ExternalDial(string number)
        {
            if (this.OnCallStateEvent != null && this.OnCallStateInfoEvent != null)
            {
                this.calledNumber = number;
                this.callActive = true;

                this.OnCallStateEvent(this.IntCallHandle, LineCallState.CallStateOffering);
                this.AppNewCall(this.IntCallHandle);
                
                // Sleep blocks the calling thread for 200 ms, and DoEvents then processes pending
                // window messages. Any UI work queued by the AppNewCall subscribers therefore runs
                // before the info event is raised.
                System.Threading.Thread.Sleep(200);
                System.Windows.Forms.Application.DoEvents();

                this.OnCallStateInfoEvent(this.IntCallHandle, number, null, "Call aus TaxCalc", null, number, null);
            }
        }

        internal void ExternalDrop()
        {
            this.DropCall();
        }

        /// <summary>
        /// Always reports false, and the setter ignores the value.
        /// </summary>
        public bool IsConsultiveTransferCallActive
        {
            get
            {
                return false;
            }

            set
            { }
        }
        public bool IsChat2013Enabled
        {
            get { return this.isChat2013Enabled; }
            set { this.isChat2013Enabled = value; }
        }

        public bool IsChat2010Enabled
        {
            get { return this.isChat2010Enabled; }
            set { this.isChat2010Enabled = value; }
        }

        public bool IsReadyToExecuteConsultativeTransfer
        {
            get { return this.isReadyToExecuteConsultativeTransfer; }
            set { this.isReadyToExecuteConsultativeTransfer = value; }
        }

        public bool IsCallingOut
        {
            get { return this.isCallingOut; }
            set { this.isCallingOut = value; }
        }

        /// <summary>
        /// Translates line states into host events. A zero handle is first replaced by Minimum + 1
        /// (1310721 by default), so the event never carries zero. Offering sets callActive and
        /// Disconnected clears it. Dialtone and Dialing go to AppNewCall instead of
        /// OnCallStateEvent, and only when it has a subscriber; every other state goes to
        /// OnCallStateEvent. After Disconnected the handle returns to zero, so a disconnect raised
        /// with no handle carries 1310721 and leaves zero behind.
        /// </summary>
        [MethodName("RaiseCallEvent")]
        public void RaiseCallEvent(LineCallState lineCallState)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'RaiseCallEvent' lineCallState " + lineCallState.ToString() + " - CallHandle: " + this.IntCallHandle); }

                if (this.IntCallHandle == 0)
                {
                    this.IntCallHandle = this.MinimumCallHandleValue + 1;
                }
                
                if (lineCallState == LineCallState.CallStateOffering)
                {
                    this.callActive = true;
                }
                if (lineCallState == LineCallState.CallStateDisconnected)
                {
                    this.callActive = false;
                }

                if (lineCallState == LineCallState.CallStateDialtone || lineCallState == LineCallState.CallStateDialing)
                {
                    if (this.AppNewCall != null)
                    {
                        this.AppNewCall(this.CallHandle);
                        this.callActive = true;
                    }
                }
                else
                {
                    this.OnCallStateEvent(this.CallHandle, lineCallState);
                }

                if (lineCallState == LineCallState.CallStateDisconnected)
                {
                    this.IntCallHandle = 0;
                }
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception e)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e);
                    for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = e;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw e; }
                
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Sends the given party fields with the current IntCallHandle. The two trailing arguments
        /// are always null here. The handle is passed even when it is zero, unlike in
        /// RaiseCallEvent.
        /// </summary>
        [MethodName("RaiseCallInfoEvent")]
        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calledNumber, string calledFullName)
        {
            IDebugger debugger = null;
            if (BrimeZa.Debugger.DebuggingIsActive) { debugger = BrimeZa.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("InInWrapper.InInInterface.InInWrapper", null); }
            
            try
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("'RaiseCallInfoEvent' - CallHandle: '" + this.IntCallHandle + "', callerNumber: '" + callerNumber + "', callerFullName:'" + callerFullName + "', calledNumber: '" + calledNumber + "', calledFullName: '" + calledFullName + "'."); }
                
                this.OnCallStateInfoEvent(this.IntCallHandle, callerNumber, callerFullName, calledNumber, calledFullName, null, null);
                
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("return."); }
                return;
            }
            catch (Exception e)
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e);
                    for (Exception innerException = e.InnerException; innerException != null; innerException = innerException.InnerException)
                    {
                        debugger.InnerError(innerException);
                    }
                    debugger.LastException = e;
                }
                if (BrimeZa.Debugger.ThrowOnException) { throw e; }
                
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.Information("catch."); }
                return;
            }
            finally
            {
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null) { debugger.StopMemberDebugging(); }
            }
        }
        #endregion
    }
}
