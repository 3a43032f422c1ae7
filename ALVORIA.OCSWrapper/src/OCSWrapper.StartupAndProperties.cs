/*
 * Implements part of a line plugin over the UCC client API: restarting or disabling the client
 * connection, relaying contact-list notices, reporting plugin status and settings, and building
 * the login session at startup. CheckConnectionIsUp is the recovery path. It calls ShutDown, waits
 * for the platform to disappear, then calls Initialize(null), which runs NormalInitialize. The
 * status properties (PluginReady, PluginFailedReason, CurrentState, Disabled) all read the same
 * session and presence objects, so their answers move together. Shared fields such as
 * reconnectAttempts, initialized, isHealthy, refreshTimer and lyncImageStream carry state between
 * these calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Microsoft.Office.Interop.UccApi;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.PluginInterfaces.Interfaces;
using Application = System.Windows.Forms.Application;
using Timer = System.Windows.Forms.Timer;


namespace ALVORIA.OCSWrapper
{
    public partial class OCSWrapper:ILinePlugin
    {
        /// <summary>
        /// Restarts or disables the client connection, with reconnectAttempts acting as a
        /// one-at-a-time guard. With DisableOnFailure false, it first tries a light restart through
        /// a temporary audio/video session. It falls back to a full shutdown and reinitialize only
        /// if that throws. With DisableOnFailure true, it always goes straight to the full shutdown
        /// and reinitialize. Errors are logged and swallowed unless Debugger.ThrowOnException is
        /// set.
        /// </summary>
        [MethodName("CheckConnectionIsUp")]
        internal void CheckConnectionIsUp(bool ShouldInform, bool DisableOnFailure, string reason)
         {
            // A member debugger is opened only while debugging is active, so every log line checks
            // both the flag and the instance, and the finally block closes it.
            IDebugger ALVORIADebugger = null;
            if (Debugger.DebuggingIsActive)
            {
                ALVORIADebugger = Debugger.UserDebugger.StartMemberDebugging(MethodInfo.GetCurrentMethod().GetMethodIdentifier(), null);
            }

            // RestartStarted records that this call, not an earlier one, raised reconnectAttempts,
            // so the outer catch only undoes its own increment.
            IUccSession TempRestartUCCSession = null;
            bool RestartStarted = false;

            // StartTime is reset before each wait loop below, and each loop measures its own
            // timeout from that point.
            DateTime StartTime = DateTime.Now;
            TimeSpan TotalWaitTime;

            try
            {
                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                    ALVORIADebugger.Information("Skype Restart: Plugin Should Inform " + ShouldInform.ToString() + " Disable On Failure " + DisableOnFailure.ToString() + " for " + reason + "...");

                // Any positive count means a restart is running, possibly one re-entered through
                // the DoEvents pumping below, so a second call leaves at once without touching the
                // counter.
                if (reconnectAttempts > 0)
                {
                    if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                        ALVORIADebugger.Information("Skype Restart: " + reason + " Restart Is Already In Process. Exiting...");
                    return;
                }

                // Raised before any work so that re-entrant calls during message pumping see the
                // guard. Each branch below lowers it again on completion.
                reconnectAttempts++;
                RestartStarted = true;

                // DisableOnFailure false takes the restart path. True takes the shutdown path,
                // which skips the temporary-session attempt entirely.
                if (DisableOnFailure == false)
                {
                    #region Restart Skype

                    try
                    {
                        // Creating a throwaway audio/video session exercises the session manager.
                        // Any exception from it, from the wait or from Terminate sends control to
                        // the full-restart catch below.
                        TempRestartUCCSession = GetSessions().GetSessionManager().CreateSession(UCC_SESSION_TYPE.UCCST_AUDIO_VIDEO, null);

                        // Spins while pumping Windows messages until the initialized field is
                        // cleared. It has no time limit of its own, so the method stays here until
                        // that happens.
                        while (initialized == true)
                        {
                            System.Windows.Forms.Application.DoEvents();
                        }

                        if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            ALVORIADebugger.Information("Skype Restart: Terminating Active UCC Session.");

                        // Ends the temporary session normally; the light restart then counts as
                        // done.
                        TempRestartUCCSession.Terminate(UCC_REJECT_OR_TERMINATE_REASON.UCCROTR_NORMAL, null);
                        
                        // Releases the guard only on the light-restart success path. The catch
                        // below releases it on its own paths.
                        reconnectAttempts--;

                    }
                    catch (Exception errII)
                    {
                        // The user notice is raised only when ShouldInform is false, and it is
                        // passed to RaiseNotify with the flag false.
                        if (ShouldInform == false)
                        {
                            RaiseNotify("I have been unable to terminate an existing connection with your Skype client. If this continues to happen, please logout of skype and login again.", false);
                        }

                        if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            ALVORIADebugger.Error("Restart Method Called With ShouldInform Set To False. The System was unable to terminate the UCC platform as requested.", errII);

                        // Full restart: the platform is shut down first, because Initialize below
                        // creates a new login session on the same session objects.
                        ShutDown();

                        if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            ALVORIADebugger.Information("Skype Restart: Platform Terminated.");

                        StartTime = DateTime.Now;

                        // Polls every 2 seconds, pumping messages, until GetPlatform returns null.
                        // It breaks once the elapsed seconds reach 30, roughly fifteen sleeps, and
                        // carries on with the restart anyway.
                        while (GetSessions().GetPlatform() != null)
                        {
                            Application.DoEvents();
                            TotalWaitTime = DateTime.Now - StartTime;

                            if ((TotalWaitTime.Seconds >= 30))
                            {
                                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                                    ALVORIADebugger.Information("Skype Restart: System could not Shutdown the Skype UCC Manager after a wait of 30 seconds. We now display a message and continue with the restart process which should bring up any new connections.");
                                break;
                            }

                            Thread.Sleep(2000);
                        }

                        // Initialize(null) routes to NormalInitialize. Its true or false result
                        // decides which notice is sent and whether calls are dropped.
                        if (Initialize(null) == true)
                        {
                            if (ShouldInform == false)
                                RaiseNotify("The Sykpe Client Connection for the Synchronisation Plugin has been restarted successfully.", false);
                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                                ALVORIADebugger.Information("Skype Restart: Platform Restart successful.");
                            reconnectAttempts--;
                        }
                        else
                        {
                            // This notice is raised with the flag true, unlike the success notice
                            // above, which uses false.
                            RaiseNotify("The Sykpe Client Connection for the PerfectContact Synchronisation Plugin restarted successfully.", true);
                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                                ALVORIADebugger.Information("Skype Restart: Platform Restart failed.");

                            reconnectAttempts--;

                            // When the restart was requested for AddToContactsInSkype, active
                            // calls are kept. Any other reason drops all calls after a failed
                            // reinitialize.
                            if (reason != "AddToContactsInSkype")
                            {
                                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                                    ALVORIADebugger.Information("Skype Restart: Platform Restart failed, thus disabling the plugin for now. Plugin can be reenabled by the system.");
                                DropAllCalls();
                            }
                        }
                    }
                    #endregion
                    // Cleared after either restart outcome, so a later light restart's wait loop
                    // can exit as soon as it starts.
                    initialized = false;
                }
                else
                {
                    #region Disable Skype due to failure
                    if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                        ALVORIADebugger.Information("Skype Restart: Restart Method Called With ShouldInform Set To False. Terminating Platform as Requested.");

                    // Disable path: shutdown happens unconditionally, with no temporary-session
                    // attempt first.
                    ShutDown();

                    if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                    {
                        ALVORIADebugger.Information("Skype Restart: Platform Terminated.");
                    }

                    StartTime = DateTime.Now;

                    // The same wait as the restart path, but polling every second, pumping
                    // messages both before and after the sleep, with a 10-second limit.
                    while (GetSessions().GetPlatform() != null)
                    {
                        Application.DoEvents();

                        TotalWaitTime = DateTime.Now - StartTime;

                        if ((TotalWaitTime.Seconds >= 10))
                        {
                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                                ALVORIADebugger.Information("Skype Restart: Platform could not be terminated after 10 seconds. Platform handle has been replaced with a new UCC session.");
                            break;
                        }

                        Thread.Sleep(1000);
                        Application.DoEvents();
                    }

                    // The result is ignored here. The guard and initialized are reset whether or
                    // not reinitialization succeeded.
                    Initialize(null);
                    reconnectAttempts--;
                    initialized = false;
                    #endregion 
                }

                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.Information("Finished.");
                }
            }
            catch (Exception Err)
            {
                // If an exception escaped after this call raised the counter, it is lowered here.
                // The > 0 check keeps it from going negative when an inner branch had already
                // lowered it before the throw.
                if (RestartStarted && reconnectAttempts > 0)
                {
                    reconnectAttempts--;
                }

                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.Error(Err);

                    // Walks the whole InnerException chain so nested UCC or COM errors are each
                    // logged, not just the outer wrapper.
                    for (Exception InternalErr = Err.InnerException; InternalErr != null; InternalErr = InternalErr.InnerException)
                    {
                        ALVORIADebugger.InnerError(InternalErr);
                    }

                    ALVORIADebugger.LastException = Err;
                }

                // In ThrowOnException mode the exception is rethrown after logging, and the
                // finally block still closes the debugger.
                if (Debugger.ThrowOnException == true)
                {
                    throw Err;
                }

                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.Information("Finished With Errors.");
                }
            }
            finally
            {
                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.StopMemberDebugging();
                }
            }
        }
        /// <summary>
        /// Forwards a contact-list update to the notify handler. Logging and error handling follow
        /// the same pattern as CheckConnectionIsUp.
        /// </summary>
        [MethodName("OnContactListUpdated")]
        internal void OnContactListUpdated(string PluginName, string SkypeID)
        {
            IDebugger ALVORIADebugger = null;

            if (Debugger.DebuggingIsActive)
            {
                ALVORIADebugger = Debugger.UserDebugger.StartMemberDebugging(MethodInfo.GetCurrentMethod().GetMethodIdentifier(), null);
            }

            try
            {
                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                    ALVORIADebugger.Information("A Contact List Update Event on Skype has indicated a new CustomerID in the message " + PluginName + " from number " + SkypeID);

                // The two values are packed into one message as "PluginName|SkypeID", so a
                // listener has to split on the pipe to recover them.
                RaiseNotify(PluginName + "|" + SkypeID, false);

                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.Information("Finished.");
                }

            }
            catch (Exception Err)
            {
                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.Error(Err);

                    for (Exception InternalErr = Err.InnerException; InternalErr != null; InternalErr = InternalErr.InnerException)
                    {
                        ALVORIADebugger.InnerError(InternalErr);
                    }

                    ALVORIADebugger.LastException = Err;
                }

                if (Debugger.ThrowOnException == true)
                {
                    throw Err;
                }

                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.Information("Finished With Errors.");
                }
            }
            finally
            {
                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.StopMemberDebugging();
                }
            }
        }
        /// <summary>
        /// Invokes notifyHandler only if one is attached; with none, the message is silently
        /// dropped. In every call shown here the first argument carries message text, not a plugin
        /// name.
        /// </summary>
        internal void RaiseNotify(string PluginName, bool ShouldInform)
        {
            if (notifyHandler != null)
            {
                notifyHandler(this, PluginName, ShouldInform);

            }
        }

        #region Interface Items


        #region Important Required Plugin Maintence Items

        /// <summary>
        /// The default flag lives in the presence object's registration state, not in a field of
        /// this class.
        /// </summary>
        public bool IsDefaultInterface
        {
            get
            {
                return GetPresence().IsRegistered();
            }
            set
            {
                // defaultPluginChanged fires only on a change from false to true, and before the
                // new value is stored. A handler reading IsDefaultInterface during the event
                // therefore still sees false.
                if ((GetPresence().IsRegistered() != value) &&  (value == true))
                {
                    if (defaultPluginChanged != null)
                    {
                        defaultPluginChanged(this);
                    }
                }
                GetPresence().IsRegistered(value);
            }
        }

        /// <summary>
        /// When the session object exists, readiness is its IsEnabled result. Only when GetSessions
        /// returns null does the presence object's IsEnabled decide.
        /// </summary>
        public bool PluginReady
        {
            get {
                if (GetSessions() != null)
                {
                    return GetSessions().IsEnabled();
                }

                if (GetPresence().IsEnabled() == true)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns one of five fixed strings. With a session object, it gives "Ready" if enabled,
        /// "Connection Lost" if not enabled while isHealthy is still true, and "Not Ready"
        /// otherwise.
        /// </summary>
        public string PluginFailedReason
        {
            get {
                if (GetSessions() != null)
                {
                    if (GetSessions().IsEnabled() == true)
                    {
                        return "Ready";
                    }

                    // isHealthy is cleared by NormalInitialize's inner catch. So "Connection Lost"
                    // means the session went down without a failed initialization being recorded.
                    if (isHealthy == true)
                    {
                        return "Connection Lost";
                    }

                    return "Not Ready";
                }
                else
                {
                    // With no session object, the presence object's IsEnabled result picks between
                    // "UCCManager Disabled" and "UCCManager Dead".
                    if (GetPresence().IsEnabled() == true)
                    {
                        return "UCCManager Disabled";
                    }

                    return "UCCManager Dead";
                }
            }
        }

        public string PluginName
        {
            get
            {
                return "Lync";
            }
        }

        public string DisplayName
        {
            get
            {
                return "Lync";
            }
        }

        public string PluginShortName
        {
            get
            {
                return "Lync";
            }
        }

        /// <summary>
        /// The localizer is called with the key "Lync PluginActionName" and the English default, so
        /// an untranslated key can still yield "Call".
        /// </summary>
        public string PluginActionName
        {
            get
            {
                string RequestResult = "Call";
                if (localizer != null)
                {
                    RequestResult = localizer(PluginName + " PluginActionName", RequestResult);
                }
                return RequestResult;
            }
        }

        /// <summary>
        /// Both the getter and the setter go straight to the presence object's IsEnabled; this
        /// class keeps no Disabled field.
        /// </summary>
        public bool Disabled
        {

            get
            {
                return GetPresence().IsEnabled();
            }
            set
            {
                GetPresence().IsEnabled(value);
            }
        }

        /// <summary>
        /// Reads and writes the lastMessage field.
        /// </summary>
        public string LogFileLocation
        {
            get { return lastMessage; }
            set { lastMessage = value; }
        }

        public Icon Icon
        {
            // GetHicon creates an unmanaged icon handle, and Icon.FromHandle does not take
            // ownership of it. The handle is copied into an owned icon and then destroyed.
            get
            {
                // LyncImage builds a new bitmap on every read, so this getter owns it and disposes
                // it along with the intermediate bitmap.
                using (Image SourceImage = LyncImage)
                using (Bitmap IconBitmap = new Bitmap(SourceImage))
                {
                    // GetHicon needs a Bitmap, which is why the image is copied into one first.
                    IntPtr IconHandle = IconBitmap.GetHicon();
                    try
                    {
                        using (System.Drawing.Icon TempIcon = System.Drawing.Icon.FromHandle(IconHandle))
                        {
                            return (System.Drawing.Icon)TempIcon.Clone();
                        }
                    }
                    finally
                    {
                        // Runs even if Clone throws, so the native handle is released on every
                        // path.
                        DestroyLyncIconHandle(IconHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Binds user32 DestroyIcon under a local name; the result of the call is not checked.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        private static extern bool DestroyLyncIconHandle(IntPtr hIcon);

        /// <summary>
        /// Each read returns a new 16x16 bitmap, which the caller must dispose. The resource stream
        /// is cached in lyncImageStream and stays open between reads.
        /// </summary>
        public Image LyncImage
        {
            get
            {
                // The embedded icon stream is loaded lazily, once, on first use.
                if (lyncImageStream == null)
                {
                    lyncImageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.OCSWrapper.Skype.ico");
                }

                // Rewinds the stream because the previous Image.FromStream call left it at the
                // end.
                lyncImageStream.Position = 0;
                using (Image SourceImage = Image.FromStream(lyncImageStream))
                {
                    // Copying into a new Bitmap lets the decoded source image be disposed right
                    // away, without the result depending on it.
                    return new Bitmap(SourceImage, new Size(16, 16));
                }
            }
        }

        public bool IsCallingOut 
        {
            get
            {
                return callingOut;
            }
            set
            {
                callingOut = value;
            }
        }

        /// <summary>
        /// The checks run in order: Disabled wins over readiness, and only when neither applies
        /// does the text fall back to PluginFailedReason. The first two strings are localized
        /// through keys such as "Lync DisabledText".
        /// </summary>
        public string CurrentState
        {
            get
            {
                if (Disabled == true)
                {
                    string DisabledText = "Disabled";
                    if (localizer != null)
                    {
                        DisabledText = localizer(PluginName + " DisabledText", DisabledText);
                    }
                    return DisabledText;
                    
                }

                if (PluginReady == true)
                {
                    string EnabledText = "Enabled";
                    if (localizer != null)
                    {
                        EnabledText = localizer(PluginName + " EnabledText", EnabledText);
                    }
                    return EnabledText;   
                }

                return PluginFailedReason;
            }
        }

        /// <summary>
        /// Serializes four pipe-separated fields: location, type name, Disabled and
        /// IsDefaultInterface, with the booleans written as "True" or "False".
        /// </summary>
        public String PluginSettings
        {
            get {
                return PluginLocation + "|" + PluginTypeName + "|" + Disabled.ToString() + "|" + IsDefaultInterface.ToString();
            }
            set
            {
                // Empty entries are removed, so the indexes used below assume all four fields are
                // present and non-empty. Fewer than four parts throws IndexOutOfRangeException,
                // and non-boolean text makes bool.Parse throw FormatException.
                string[] NewValues = value.Split(new char[] { '|' },StringSplitOptions.RemoveEmptyEntries);

                // Only fields 2 and 3 are applied; location and type name are ignored. Disabled is
                // set first, so the default-changed event from IsDefaultInterface fires after the
                // enabled state has been updated.
                Disabled = bool.Parse(NewValues[2]);
                IsDefaultInterface = bool.Parse(NewValues[3]);
            }
        }

        /// <summary>
        /// Falls back to the executing assembly's path whenever the stored value is null or empty.
        /// Setting it to empty therefore restores the fallback on the next read.
        /// </summary>
        public string PluginLocation
        {
            get
            {
                if (string.IsNullOrEmpty(pluginLocation))
                {
                    pluginLocation = Assembly.GetExecutingAssembly().Location;
                }

                return pluginLocation;
            }
            set
            {
                pluginLocation = value;
            }
        }

        /// <summary>
        /// Falls back the same way to the runtime type's full name, which is the name of the
        /// concrete class when subclassed.
        /// </summary>
        public string PluginTypeName
        {
            get
            {
                if (string.IsNullOrEmpty(pluginTypeName))
                {
                    pluginTypeName = this.GetType().FullName;
                }

                return pluginTypeName;
            }
            set
            {
                pluginTypeName = value;
            }
        }

        public int ImageListOffset
        {
            get
            {
                return imageListOffset;
            }
            set
            {
                imageListOffset = value;
            }
        }


        #endregion

        #region CallFunctionality

        /// <summary>
        /// A callId of zero means no call; any other value, negative included, counts as active.
        /// </summary>
        public bool CallActive
        {
            get{
                return (callId==0)?false:true;
            }
        }

        public int CallHandle
        {
            get {
                return callId;
            }
        }

        /// <summary>
        /// These two properties store the handle range in the handleOffset and maxBufferSize fields
        /// without checking that minimum is at most maximum.
        /// </summary>
        public int MinimumCallHandleValue
        {
            get
            {
                return handleOffset;
            }
            set
            {
                handleOffset = value;
            }
        }

        public int MaximumCallHandleValue
        {
            get
            {
                return maxBufferSize;
            }
            set
            {
                maxBufferSize = value;
            }
        }

        #endregion

        #region Initilisation Items

        /// <summary>
        /// Only null versus non-null matters. Any array, even an empty one, takes the
        /// InitializeSession path, and its contents are not read here.
        /// </summary>
        public bool Initialize(object[] param)
        {
            bool RetVal = false;

            if (param == null)
            {
                RetVal = NormalInitialize();
            }
            else
            {
                RetVal = InitializeSession();
            }

            return RetVal;
        }

        /// <summary>
        /// Builds the client login session when the presence object reports IsEnabled false. It
        /// returns true only when the session was created and devices were selected. Every other
        /// path, including errors, returns false.
        /// </summary>
        [MethodName("normalInitialize")]
        private bool NormalInitialize()
        {
            bool RetVal;

            IDebugger ALVORIADebugger = null;

            if (Debugger.DebuggingIsActive)
            {
                ALVORIADebugger = Debugger.UserDebugger.StartMemberDebugging(MethodInfo.GetCurrentMethod().GetMethodIdentifier(), null);
            }

            // DebugInfo starts as the method identifier and is overwritten with the return message
            // only on paths that reach the end of the try. The early return at the success point
            // keeps the identifier.
            string DebugInfo = MethodInfo.GetCurrentMethod().GetMethodIdentifier();
            bool returnResultVar = false;
            bool returnResult = returnResultVar;

            try
            {
                try
                {
                    // IsEnabled true leads to the "Skype Disabled" branch below, which logs and
                    // returns false without building a session.
                    if (GetPresence().IsEnabled() == false)
                    {
                        // With no session object, the error callback is raised and the method
                        // returns false; the finally block still closes the debugger.
                        if (GetSessions() == null)
                        {
                            error(this, true, "Skype UCC Manager Is Not Available.", null);
                            return false;
                        }

                        // A Windows Forms timer fires OnStartupRequested on the UI thread. 24
                        // hours is 86,400,000 ms, which fits in an int (maximum 2,147,483,647).
                        if (refreshTimer == null)
                        {
                            refreshTimer = new Timer();
                            refreshTimer.Tick += new EventHandler(OnStartupRequested);
                            TimeSpan CheckConnectionDelay = new TimeSpan(24, 0, 0);
                            refreshTimer.Interval = Convert.ToInt32(CheckConnectionDelay.TotalMilliseconds);
                        }
                        else
                        {
                            // For a reused timer, the handler is removed and added again so that
                            // exactly one subscription remains, however many times this method
                            // runs. Removing a handler that was never attached is a no-op.
                            refreshTimer.Stop();
                            try
                            {
                                refreshTimer.Tick -= OnStartupRequested;
                            }
                            catch (Exception)
                            {
                                
                            }

                            // The interval is reapplied so a reused timer also gets the 24-hour
                            // period.
                            refreshTimer.Tick+= new EventHandler(OnStartupRequested);
                            TimeSpan CheckConnectionDelay = new TimeSpan(24, 0, 0);
                            refreshTimer.Interval = Convert.ToInt32(CheckConnectionDelay.TotalMilliseconds);
                        }

                        if (GetSessions() != null)
                        {
                            // Session and endpoint failure flags are cleared and the contact
                            // manager is dropped before logging in, so no state from an earlier
                            // session survives into the new one.
                            GetSessions().SetSipActive(false);
                            GetSessions().SetSipActive(false);
                            GetSessions().IsDisableFailed = false;
                            GetSessions().IsEndpointFailed = false;
                            contactManager = null;

                            GetPresence().WriteLog("Skype Shutdown", null);

                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            {
                                ALVORIADebugger.Information("Skype Shutdown.");
                            }

                            // The stored profile name is decrypted with an empty key argument
                            // before being passed as the login credential, along with the other
                            // presence fields.
                            GetSessions().CreateLoginSession(GetPresence().UserName(), GetCallController().Decrypt(GetPresence().ProfileName(), string.Empty), GetPresence().Department(), GetPresence().GroupNames(), GetPresence().ServerName(), GetPresence().PhoneNumber());

                            GetPresence().WriteLog("Skype Login Session Created", null);

                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            {
                                ALVORIADebugger.Information("Creating Contact Manager.");
                            }

                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            {
                                ALVORIADebugger.Information("About to Refresh Skype Accounts.");
                            }

                            GetPresence().FindMediaDevices();

                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            {
                                ALVORIADebugger.Information("Before Refresh Call Contacts.");
                            }

                            // The secondary device is selected for the receive direction and the
                            // primary for send, both under the speakers category. Each is skipped
                            // when the presence object returns null for it.
                            if (GetPresence().SecondaryDevice() != null)
                            {
                                GetSessions().GetMediaDeviceManager().SetSelectedDevice(

                                                                UCC_AUDIO_VIDEO_DEVICE_CATEGORY.UCCAV_DEVICE_CATEGORY_SPEAKERS,

                                                                UCC_MEDIA_TYPES.UCCMT_AUDIO,

                                                                UCC_MEDIA_DIRECTIONS.UCCMD_RECEIVE,

                                                                GetPresence().SecondaryDevice()
                                                              );
                            }

                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            {
                                ALVORIADebugger.Information("Selecting Skype Microphone.");
                            }

                            if (GetPresence().PrimaryDevice() != null)
                            {
                                GetSessions().GetMediaDeviceManager().SetSelectedDevice(

                                                                    UCC_AUDIO_VIDEO_DEVICE_CATEGORY.UCCAV_DEVICE_CATEGORY_SPEAKERS,

                                                                    UCC_MEDIA_TYPES.UCCMT_AUDIO,

                                                                    UCC_MEDIA_DIRECTIONS.UCCMD_SEND,

                                                                    GetPresence().PrimaryDevice()
                                                                  );
                            }

                            // Starts the timer only if it is not already running, so repeated
                            // initializations do not restart its 24-hour countdown.
                            if (refreshTimer != null)
                            {
                                if (refreshTimer.Enabled == false)
                                {
                                    if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                                    {
                                        ALVORIADebugger.Information("About to start the RestartMonitor.");
                                    }
                                    refreshTimer.Start();
                                }
                            }

                            if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                            {
                                ALVORIADebugger.Information("Finished ");
                            }

                            returnResult = true;
                            // Returning here skips the DebugInfo update below, so the debugger is
                            // closed with the method identifier instead of the return message.
                            return returnResult;
                        }

                        // Reached only if GetSessions returned null on the second check, after it
                        // was non-null at the first.
                        GetPresence().WriteLog("Skype Failed to Start.", null);

                        if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                        {
                            ALVORIADebugger.Information("Skype Uccmanager is NOT ready to Startup. Exiting.");
                        }
                        returnResultVar = false;
                    }
                    else
                    {
                        // This branch is taken when the presence object's IsEnabled returns true.
                        GetPresence().WriteLog("Skype Disabled", null);
                        if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                        {
                            ALVORIADebugger.Information("Skype Plugin is disabled and will not significantly start up.");
                        }
                        returnResultVar = false;
                    }
                }
                catch (Exception Err)
                {
                    // Marks the plugin unhealthy, which changes PluginFailedReason from
                    // "Connection Lost" to "Not Ready" while the session is down.
                    isHealthy = false;
                    GetPresence().WriteLog("Skype Abnormal Error:" + Err.Message + " - " + Err.StackTrace, null);

                    if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                    {
                        ALVORIADebugger.Error("Skype Abnormal Error occured.", Err);
                    }

                    // returnResult is still false here, since it becomes true only just before the
                    // successful return, so any inner exception yields false.
                    returnResultVar = returnResult;
                }

                returnResult = returnResultVar;

                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    DebugInfo = "Method Will Return:" + returnResult.ToString();
                }
            }
            catch (Exception Err)
            {
                // The outer catch handles exceptions thrown inside the inner catch, such as from
                // WriteLog. It either rethrows in ThrowOnException mode or returns false.
                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    ALVORIADebugger.Error(Err);

                    for (Exception InternalErr = Err.InnerException; InternalErr != null; InternalErr = InternalErr.InnerException)
                    {
                        ALVORIADebugger.InnerError(InternalErr);
                    }

                    ALVORIADebugger.LastException = Err;
                }

                if (Debugger.ThrowOnException == true)
                {
                    throw Err;
                }

                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    DebugInfo = "Method Failed And Will Return:" + returnResult.ToString();
                }
            }
            finally
            {
                if ((Debugger.DebuggingIsActive) && (ALVORIADebugger != null))
                {
                    // The closing message passed here depends on which path set DebugInfo.
                    ALVORIADebugger.StopMemberDebugging(DebugInfo);
                }
            }

            RetVal = returnResult;
            return RetVal;
        }
        #endregion
        #endregion
    }
}
