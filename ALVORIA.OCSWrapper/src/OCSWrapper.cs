/*
 * Implements the host's ILinePlugin contract and watches the connection to the session manager.
 * The host subscribes to the public events, whose add/remove accessors keep delegates in private
 * fields that this class invokes directly. GetSessions creates an OcsManager on first use and
 * subscribes SetClientConnectionState to its state changes. When the connection comes up, that
 * handler re-enables the sessions, dials any call queued in callTimeoutHandler and removes the
 * reconnect timer. When the connection drops, it disables the sessions and, if autoReconnect is
 * false, starts a one-minute timer whose AttemptToReconnect callback re-initializes the plug-in if
 * PluginReady is false.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.UccApi;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.PerfectCoding;
using CDebugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger;
using ALVORIA.PluginInterfaces;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.OCSWrapper
{
    //Interface for communication of wrapper with plugin
    public partial class OCSWrapper : ILinePlugin
    {
        #region Members

        //Event handlers for interface with plugin
        private PluginNumberProcessing numberProcessor;
        private LocalizedStringRequest localizer;
        private NewCallEventHandler newCallHandler;
        private CallStateEventHandler callStateHandler;
        private CallStateInfoEventHandler callStateInfoHandler;
        private WrapperErrorEventHandler error;
        private LogEventHandler log;
        private NotifyEventHandler notifyHandler;
        private PluginStateChangedEventHandler pluginStateChanged;
        private DefaultPluginChangedEventHandler defaultPluginChanged;
        private CallRecordingHandler callRecording;

        public event PluginNumberProcessing BeforeDial
        {
            add { numberProcessor += value; }
            remove { numberProcessor -= value; }
        }

        public event LocalizedStringRequest OnTranslationRequest
        {
            add { localizer += value; }
            remove { localizer -= value; }
        }

        public event NewCallEventHandler AppNewCall
        {
            add { newCallHandler += value; }
            remove { newCallHandler -= value; }
        }

        public event CallStateEventHandler OnCallStateEvent
        {
            add { callStateHandler += value; }
            remove { callStateHandler -= value; }
        }

        public event CallStateInfoEventHandler OnCallStateInfoEvent
        {
            add { callStateInfoHandler += value; }
            remove { callStateInfoHandler -= value; }
        }

        public event WrapperErrorEventHandler OnError
        {
            add { error += value; }
            remove { error -= value; }
        }

        public event LogEventHandler OnLog
        {
            add { log += value; }
            remove { log -= value; }
        }

        public event NotifyEventHandler OnUserNotify
        {
            add { notifyHandler += value; }
            remove { notifyHandler -= value; }
        }

        public event PluginStateChangedEventHandler OnPluginStateChanged
        {
            add { pluginStateChanged += value; }
            remove { pluginStateChanged -= value; }
        }

        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged
        {
            add { defaultPluginChanged += value; }
            remove { defaultPluginChanged -= value; }
        }

        public event CallRecordingHandler CallRecordingEndedEvent
        {
            add { callRecording += value; }
            remove { callRecording -= value; }
        }

        private ContactManager contactManager;
        /// <summary>
        /// Read and written only through LoginInProgress, which exposes it unchanged.
        /// </summary>
        private bool isHealthy;
        internal System.Windows.Forms.Timer refreshTimer;
        private IKDTeleHandler callController;
        private int callId;
        private string pluginTypeName;
        private string pluginLocation;
        private int imageListOffset;
        private Stream lyncImageStream;
        private CallTimeoutHandler callTimeoutHandler;
        /// <summary>
        /// Closed and set to null once the queued call has been dialled after a reconnect.
        /// </summary>
        private System.Timers.Timer callTimeoutTimer;
        /// <summary>
        /// Created only on a connection drop while autoReconnect is false. It has no
        /// SynchronizingObject, so Elapsed, and therefore AttemptToReconnect, runs on a thread-pool
        /// thread, not the UI thread.
        /// </summary>
        private System.Timers.Timer reconnectTimer;
        private OcsSessionSettings presence;
        private int reconnectAttempts;
        private OcsManager callLayer;
        internal bool initialized;
        private bool callingOut;
        private bool consultativeTransferActive;
        private bool readyToExecuteConsultativeTransfer;
        private bool chat2013Enabled;
        private bool chat2010Enabled;

        private string lastStatus = string.Empty;
        private int handleOffset = 262144;
        private int maxBufferSize = 524287;
        private string lastMessage = string.Empty;
        /// <summary>
        /// The number handed to callTimeoutHandler when the connection returns; it is reset to
        /// empty right after that call.
        /// </summary>
        private string pendingNumber = string.Empty;
        /// <summary>
        /// Starts true, and the online branch of SetClientConnectionState sets it false; a drop
        /// starts the reconnect timer only while it is false.
        /// </summary>
        private bool autoReconnect = true;

        public bool LoginInProgress
        {
            get
            {
                return isHealthy;
            }

            set
            {
                isHealthy = value;
            }
        }

        #endregion

        internal PresenceInfoState presenceState = PresenceInfoState.Online;

        /// <summary>
        /// The host services the host handed to the last plug-in it created; the configuration
        /// pages use them where they have no plug-in of their own.
        /// </summary>
        internal static IKDTeleHandler TeleHandler { get; private set; }

        #region CTors

        /// <summary>
        /// With a null controller nothing is stored, so TeleHandler keeps its previous value and
        /// presence stays null until GetPresence creates one. Exceptions are shown in a message box
        /// and not rethrown, so the object can be left partly set up.
        /// </summary>
        public OCSWrapper(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            try
            {
                if (inCallController != null)
                {
                    TeleHandler = inCallController;
                    SetCallController(inCallController);
                    presence = new OcsSessionSettings(this);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " Stack  : " + ex.StackTrace, ex.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        #endregion

        internal IKDTeleHandler GetCallController()
        {
            return callController;
        }

        internal void SetCallController(IKDTeleHandler handler)
        {
            callController = handler;
        }

        /// <summary>
        /// Unlike the constructor, which passes this wrapper to OcsSessionSettings, the lazy path
        /// here uses the parameterless constructor.
        /// </summary>
        internal OcsSessionSettings GetPresence()
        {
            if (presence == null)
            {
                presence = new OcsSessionSettings();
            }
            return presence;
        }

        internal void SetPresence(OcsSessionSettings settings)
        {
            presence = settings;
        }

        /// <summary>
        /// The manager is created and subscribed together, so one built here always reports state
        /// changes. A manager passed in through SetSessions is not subscribed by that call; use
        /// SubscribeSessions for it.
        /// </summary>
        internal OcsManager GetSessions()
        {
            if (callLayer == null)
            {
                callLayer = new OcsManager(this);
                SubscribeSessions(callLayer);
            }
            return callLayer;
        }

        /// <summary>
        /// Clearing the manager detaches the handler first, so a released manager no longer drives
        /// the connection state.
        /// </summary>
        internal void SetSessions(OcsManager sessions)
        {
            // Handlers are detached only when the field is cleared; replacing one manager with
            // another leaves the old one subscribed.
            if (sessions == null && callLayer != null)
            {
                UnsubscribeSessions(callLayer);
            }
            callLayer = sessions;
        }

        /// <summary>
        /// Every refresh-timer tick triggers a connection check with reconnect requested.
        /// </summary>
        private void OnStartupRequested(object sender, EventArgs e)
        {
            CheckConnectionIsUp(true, false, "_Dispatcher_ConversationStateChanged()_ isReconnectRequired true false");
        }

        internal void SubscribeSessions(OcsManager sessions)
        {
            // A new delegate for the same method and instance compares equal to this one, which
            // lets UnsubscribeSessions pass a fresh delegate to identify the handler.
            sessions.AddStateChangedHandler(new OcsManager.StateChangedHandler(SetClientConnectionState));
        }

        internal void UnsubscribeSessions(OcsManager sessions)
        {
            sessions.RemoveStateChangedHandler(new OcsManager.StateChangedHandler(SetClientConnectionState));
        }

        [MethodName("setClientConnectionState")]
        internal void SetClientConnectionState(bool state)
        {
            // The debugger object exists only while debugging is active, so every logging call
            // below checks both the flag and the reference.
            var pDebugger = default(IDebugger);
            if (CDebugger.DebuggingIsActive)
            {
                pDebugger = CDebugger.UserDebugger.StartMemberDebugging(this.GetType().FullName, null);
            }

            try
            {
                if (state == true)
                {
                    if (CDebugger.DebuggingIsActive && pDebugger != null)
                    {
                        pDebugger.Information("if (state == true)");
                    }
                    if (notifyHandler != null)
                    {
                        notifyHandler(this, "Status Online", false);
                    }
                    // GetSessions never returns null here: if no manager exists, it creates and
                    // subscribes one, so this check also has that side effect.
                    if (GetSessions() != null)
                    {
                        GetSessions().SetEnabled(true);
                    }

                    // Sets the flag that lets a later drop start the reconnect timer.
                    autoReconnect = false;
                    if (callTimeoutHandler != null)
                    {
                        if (CDebugger.DebuggingIsActive && pDebugger != null)
                        {
                            pDebugger.Information("if (callTimeoutHandler != null)");
                        }

                        if (notifyHandler != null)
                        {
                            notifyHandler(this, "Now Calling " + pendingNumber + " after reconnect", false);
                        }

                        // The queued handler runs before its field is cleared. If it throws, the
                        // outer catch handles the exception, callTimeoutHandler and pendingNumber
                        // keep their values, and the next online event tries the call again.
                        callTimeoutHandler(pendingNumber);
                        callTimeoutHandler = null;
                        pendingNumber = string.Empty;

                        try
                        {
                            // The empty catch absorbs any failure here, including a null timer, so
                            // the field is still set to null below.
                            callTimeoutTimer.Close();
                        }
                        catch
                        {
                        }

                        callTimeoutTimer = null;
                    }

                    // Once connected, the pending reconnect timer is not needed, so it is stopped,
                    // closed and dropped.
                    if (reconnectTimer != null)
                    {
                        try
                        {
                            reconnectTimer.Stop();
                            reconnectTimer.Close();
                        }
                        catch
                        {
                        }
                        reconnectTimer = null;
                    }
                }
                else
                {
                    if (CDebugger.DebuggingIsActive && pDebugger != null)
                    {
                        pDebugger.Information("if (state != true)");
                    }
                    if (notifyHandler != null)
                    {
                        notifyHandler(this, "Connection paused", false);
                    }
                    if (GetSessions() != null)
                    {
                        GetSessions().SetEnabled(false);
                    }

                    // Only reached after the online branch has cleared autoReconnect.
                    if (!autoReconnect)
                    {
                        if (CDebugger.DebuggingIsActive && pDebugger != null)
                        {
                            pDebugger.Information("Status Online Called On Manual login - 02");
                        }
                        if (notifyHandler != null)
                        {
                            notifyHandler(this, "Status Online Called On Manual login", false);
                        }

                        // Any running timer is stopped before the field is overwritten, so two
                        // timers never call AttemptToReconnect for the same drop.
                        if (reconnectTimer != null)
                        {
                            try
                            {
                                reconnectTimer.Stop();
                                reconnectTimer.Close();
                            }
                            catch
                            {
                            }
                        }

                        reconnectTimer = new System.Timers.Timer();
                        reconnectTimer.Elapsed += new System.Timers.ElapsedEventHandler(AttemptToReconnect);
                        // 60000 ms gives one minute. AutoReset is true, but AttemptToReconnect
                        // closes and clears the timer on its first tick, so each drop results in
                        // one attempt.
                        reconnectTimer.Interval = 60000;    // 1 mins.
                        reconnectTimer.AutoReset = true;
                        reconnectTimer.Enabled = true;
                        reconnectTimer.Start();
                    }
                }

                if (CDebugger.DebuggingIsActive && pDebugger != null)
                {
                    pDebugger.Information(ClassMethodNames.EndofMethod);
                }
            }
            catch (Exception ex)
            {
                if (CDebugger.DebuggingIsActive && pDebugger != null)
                {
                    pDebugger.Error(ex);
                    // Log Inner Entries
                    Exception cur = ex.InnerException;
                    while (cur != null)
                    {
                        pDebugger.InnerError(cur);
                        cur = cur.InnerException;
                    }
                    pDebugger.LastException = ex;
                }
                // When ThrowOnException is set, the exception goes to whoever raised the state
                // change; otherwise it is only logged and the method returns normally.
                if (CDebugger.ThrowOnException)
                    throw ex;

                if (CDebugger.DebuggingIsActive && pDebugger != null)
                {
                    pDebugger.Information(ClassMethodNames.CatchExceptionInTimeElapsed);
                }
            }
            finally
            {
                if (CDebugger.DebuggingIsActive)
                {
                    if (pDebugger != null)
                    {
                        pDebugger.StopMemberDebugging();
                    }
                }
            }
        }

        /// <summary>
        /// Reads callLayer directly instead of calling GetSessions, so a manager must already
        /// exist. The session is refreshed before its remote participant's URI is read. For an
        /// unknown sessionId the name stays empty and the message begins with " User send file(s)".
        /// </summary>
        internal void NotifyUserOfSession(int sessionId)
        {
            if (notifyHandler != null)
            {
                var contactName = string.Empty;
                if (callLayer.GetCallSessions().ContainsKey(sessionId))
                {
                    callLayer.GetCallSessions()[sessionId].Refresh();
                    contactName = ((IUccUri)callLayer.GetCallSessions()[sessionId].RemoteParticipant().Uri).User;
                }
                notifyHandler(this, contactName + " User send file(s), but attachment(s) are not transferred successfully.", false);
            }
        }

        /// <summary>
        /// Timer callback on a thread-pool thread. The timer is disposed first so no second tick
        /// can start another attempt while NormalInitialize is running.
        /// </summary>
        [MethodName("AttemptToReconnect")]
        internal void AttemptToReconnect(object source, System.Timers.ElapsedEventArgs e)
        {
            var pDebugger = default(IDebugger);
            if (CDebugger.DebuggingIsActive)
            {
                pDebugger = CDebugger.UserDebugger.StartMemberDebugging(this.GetType().FullName, null);
            }

            try
            {
                if (reconnectTimer != null)
                {
                    try
                    {
                        reconnectTimer.Stop();
                        reconnectTimer.Close();
                    }
                    catch { }

                    reconnectTimer = null;
                    if (CDebugger.DebuggingIsActive && pDebugger != null)
                    {
                        pDebugger.Information("if (_reconnectTimer != null) {  ");
                    }
                }
                // Re-initializes only when the plug-in is not ready; if it is ready, the callback
                // just removes the timer.
                if (!PluginReady)
                {
                    if (notifyHandler != null)
                    {
                        notifyHandler(this, "if (!PluginReady) {  ", false);
                    }

                    NormalInitialize();
                }

                if (CDebugger.DebuggingIsActive)
                {
                    if (pDebugger != null)
                    {
                        pDebugger.Information(ClassMethodNames.EndofMethod);
                    }
                }
            }
            catch (Exception ex)
            {
                if (CDebugger.DebuggingIsActive)
                {
                    if (pDebugger != null)
                    {
                        pDebugger.Error(ex);
                        // Log Inner Entries
                        Exception cur = ex.InnerException;
                        while (cur != null)
                        {
                            pDebugger.InnerError(cur);
                            cur = cur.InnerException;
                        }
                        pDebugger.LastException = ex;
                    }
                }
                // As in SetClientConnectionState, the exception is either rethrown into the
                // timer's thread or logged and swallowed.
                if (CDebugger.ThrowOnException)
                    throw ex;

                if (CDebugger.DebuggingIsActive)
                {
                    if (pDebugger != null)
                    {
                        pDebugger.Information(ClassMethodNames.CatchExceptionInTimeElapsed);
                    }
                }
            }
            finally
            {
                if (CDebugger.DebuggingIsActive)
                {
                    if (pDebugger != null)
                    {
                        pDebugger.StopMemberDebugging();
                    }
                }
            }
        }
    }
}
