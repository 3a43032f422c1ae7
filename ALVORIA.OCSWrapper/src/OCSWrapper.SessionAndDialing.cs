/*
 * Logs the user into a SIP communications session, places outgoing calls and shuts the session
 * down again. InitializeSession re-arms a 24-hour refresh timer and starts a login built from the
 * presence settings. It then blocks, pumping the Windows message loop, until SIP is active, a
 * failure flag is set or about 15 seconds pass; only then does it select audio devices and start
 * the timer. MakeCall either calls PlaceCall at once or parks the number behind a two-minute
 * one-shot timer. DialNumber cleans the number, starts the call and reports the new call id and
 * its parties to the host handlers. The members share the fields refreshTimer, callId,
 * callTimeoutHandler, pendingNumber and callTimeoutTimer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.UccApi;
using System.Text.RegularExpressions;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.Timers;
using ALVORIA.PluginInterfaces;

namespace ALVORIA.OCSWrapper
{
    public partial class OCSWrapper : ILinePlugin
    {
        #region Line Methods

        /// <summary>
        /// Returns true only when the login gets past the failure checks and SIP is still active at
        /// the end. Returning false covers enabled presence, a missing session manager, a failed or
        /// timed-out login, and any exception. The debugger name "testInitialize" is used for both
        /// start and stop of member debugging.
        /// </summary>
        [MethodName("testInitialize")]
        private bool InitializeSession()
        {
            // Standard debugging code section (begin).
            bool returnVal = default(bool);
            // If debugging is active, start member debugging.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging("testInitialize");
            }
            // Save method name for debugging.
            string methodName = "testInitialize";
            // Both start false. The inner catch falls back to lastResult, so an exception in the
            // login path always yields false.
            bool result = false;
            bool lastResult = result;
            try
            {
                try
                {
                    // The try code section (begin).

                    if (!GetPresence().IsEnabled())
                    {
                        // Without a session manager nothing can log in. The error handler is told
                        // and the method returns before any timer is created or changed.
                        if (GetSessions() == null)
                        {
                            error(this, true, "OCS: AppManager aus Kontextfenster nicht vorhanden", null);
                            return false;
                        }

                        // The first call creates the refresh timer but does not start it; it is
                        // started only after a successful login. The interval of 24 hours is
                        // 86,400,000 ms, which fits in an Int32.
                        if (this.refreshTimer == null)
                        {
                            this.refreshTimer = new System.Windows.Forms.Timer();
                            this.refreshTimer.Tick += new EventHandler(OnStartupRequested);
                            TimeSpan interval = new TimeSpan(24, 0, 0);
                            this.refreshTimer.Interval = Convert.ToInt32(interval.TotalMilliseconds);
                        }
                        else
                        {
                            // On a repeated call the timer is stopped and its handler removed
                            // before being added again. This keeps OnStartupRequested subscribed
                            // once, instead of firing once per earlier initialization.
                            this.refreshTimer.Stop();
                            try
                            {
                                this.refreshTimer.Tick -= new EventHandler(OnStartupRequested);
                            }
                            catch (Exception) { }
                            this.refreshTimer.Tick += new EventHandler(OnStartupRequested);
                            TimeSpan interval = new TimeSpan(24, 0, 0);
                            this.refreshTimer.Interval = Convert.ToInt32(interval.TotalMilliseconds);
                        }

                        if (GetSessions() != null)
                        {
                            // The SIP-active flag and both failure flags are cleared before login.
                            // The wait loop below stops on any of them, so stale values from an
                            // earlier session would end the wait at once.
                            GetSessions().SetSipActive(false);
                            GetSessions().SetSipActive(false);
                            GetSessions().IsDisableFailed = false;
                            GetSessions().IsEndpointFailed = false;
                            this.contactManager = null;
                            GetPresence().WriteLog("Event sink registered.", null);
                            if ((Debugger.DebuggingIsActive) && (debugger != null))
                            {
                                debugger.Information("registered event sink.");
                            }
                            // Credentials come from the presence settings in this order: user
                            // name, profile name (first passed through the call controller's
                            // Decrypt), department, group names, server name and phone number.
                            GetSessions().CreateLoginSession(GetPresence().UserName(), GetCallController().Decrypt(GetPresence().ProfileName(), string.Empty), GetPresence().Department(), GetPresence().GroupNames(), GetPresence().ServerName(), GetPresence().PhoneNumber());
                            GetPresence().WriteLog("Logging in.", null);
                            if ((Debugger.DebuggingIsActive) && (debugger != null))
                            {
                                debugger.Information("started login process.");
                            }
                            // Polls once per second. Application.DoEvents lets queued Windows
                            // messages be handled on this thread while it blocks here; the loop
                            // counter i is written to the log each round.
                            DateTime start = DateTime.Now;
                            int i = 0;
                            while (!GetSessions().IsSipActive() && !GetSessions().IsDisableFailed && !GetSessions().IsEndpointFailed)
                            {
                                GetPresence().WriteLog(Convert.ToString(i++), null);
                                Application.DoEvents();
                                TimeSpan diff = DateTime.Now - start;
                                // diff.Seconds is the seconds component of the elapsed TimeSpan;
                                // for example, 15.4 s elapsed gives 15 and ends the wait.
                                if (diff.Seconds >= 15)
                                {
                                    GetPresence().WriteLog("OCS: Timeout waiting for login completion", null);
                                    if ((Debugger.DebuggingIsActive) && (debugger != null))
                                    {
                                        debugger.Information("Timeout waiting for login completion");
                                    }
                                    break;
                                }
                                // An active telephony flag during login is handled as a quit
                                // request. The host is notified through RaiseNotify and the wait
                                // stops; the check after the loop then returns false.
                                if (GetSessions().IsTelActive())
                                {
                                    GetPresence().WriteLog("OCS: PluginQuit Is Set. - Closing Line Plugin.", null);
                                    RaiseNotify("OCS: PluginQuit Is Set. - Closing OCS Line Plugin.", true);
                                    if ((Debugger.DebuggingIsActive) && (debugger != null))
                                    {
                                        debugger.Information("Plugin Quit Detected.");
                                    }
                                    break;
                                }
                                if (Debugger.DebuggingIsActive)
                                {
                                    if (debugger != null)
                                    {
                                        diff = DateTime.Now - start;
                                        debugger.Information(diff.Seconds.ToString());
                                    }
                                }
                                System.Threading.Thread.Sleep(1000);
                            }

                            // A quit request or either failure flag means a failed login. A plain
                            // timeout is not caught here: it goes on and returns the SIP state at
                            // the end, which is then false.
                            if (GetSessions().IsTelActive() || this.callLayer.IsDisableFailed || GetSessions().IsEndpointFailed)
                            {
                                GetPresence().WriteLog("OCS: Login Fehler", null);
                                if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("login failed");
                                result = false;
                                return false;
                            }

                            GetPresence().WriteLog("OCS: Login OK", null);
                            if (Debugger.DebuggingIsActive) { if (debugger != null) { debugger.Information("login successful"); } }

                            // Media devices are looked up after login and before any device is
                            // selected.
                            GetPresence().FindMediaDevices();

                            // MediaDevices setzen
                            GetPresence().WriteLog("OCS: Set input media device", null);
                            if (Debugger.DebuggingIsActive) { if (debugger != null) { debugger.Information("setting input media device"); } }
                            // The secondary and primary devices are set for different direction
                            // values. Each is set only when present, so a null device leaves that
                            // direction as the device manager has it.
                            if (GetPresence().SecondaryDevice() != null)
                            {
                                GetSessions().GetMediaDeviceManager().SetSelectedDevice((UCC_AUDIO_VIDEO_DEVICE_CATEGORY)1, (UCC_MEDIA_TYPES)1, (UCC_MEDIA_DIRECTIONS)1, GetPresence().SecondaryDevice());
                            }

                            GetPresence().WriteLog("OCS: Set output media device", null);
                            if (Debugger.DebuggingIsActive) { if (debugger != null) { debugger.Information("setting output media device"); } }
                            if (GetPresence().PrimaryDevice() != null)
                            {
                                GetSessions().GetMediaDeviceManager().SetSelectedDevice((UCC_AUDIO_VIDEO_DEVICE_CATEGORY)1, (UCC_MEDIA_TYPES)1, (UCC_MEDIA_DIRECTIONS)2, GetPresence().PrimaryDevice());
                            }

                            // The refresh timer is started only on the path that passed the
                            // failure check, and only if it is not already running.
                            if (this.refreshTimer != null)
                            {
                                if (!this.refreshTimer.Enabled)
                                {
                                    if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("Statuscheck Timer Start");
                                    this.refreshTimer.Start();
                                }
                            }

                            // Gibt True zurück wenn OCS bereit ist
                            GetPresence().WriteLog("OCS: Bereitschaft geprüft: " + this.callLayer.IsSipActive(), null);
                            if (Debugger.DebuggingIsActive)
                            {
                                if (debugger != null) debugger.Information("available: " + this.callLayer.IsSipActive().ToString());
                            }
                            // The SIP state is read again here, so this value, not the wait loop,
                            // decides the result.
                            return this.callLayer.IsSipActive();
                        }

                        // Reached only when the session manager is null at the second check.
                        GetPresence().WriteLog("OCS: Fehler - Timer konnte nicht gesetzt werden", null);
                        if (Debugger.DebuggingIsActive) { if (debugger != null) { debugger.Information("Fehler - Timer konnte nicht gesetzt werden"); } }
                        result = false;
                    }
                    else
                    {
                        // When presence reports enabled, no login is attempted and the result is
                        // false.
                        GetPresence().WriteLog("OCS: Bereit aber in Plugin deaktiviert", null);
                        if (Debugger.DebuggingIsActive) { if (debugger != null) { debugger.Information("Bereit aber in Plugineinstellungen deaktiviert"); } }
                        result = false;
                    }
                }
                // The catch code sections of the try block (begin).
                catch (Exception exception)
                {
                    // Any exception in the login path marks the plugin unhealthy and leaves the
                    // result false.
                    isHealthy = false;

                    GetPresence().WriteLog("OCS: testinitialize() " + exception.Message + ": " + exception.StackTrace, null);
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debugger != null) debugger.Error("general error", exception);
                    }
                    result = lastResult;
                }
                // Both the normal path and the inner catch end here; methodName carries the result
                // text to StopMemberDebugging in the finally block.
                lastResult = result;
                if ((Debugger.DebuggingIsActive) && (debugger != null))
                {
                    methodName = "testInitialize, result: " + lastResult.ToString();
                }
                returnVal = lastResult;
            }
            catch (Exception unexpectedException)
            {
                if ((Debugger.DebuggingIsActive) && (debugger != null))
                {
                    debugger.Error(unexpectedException);
                    for (Exception inner = unexpectedException.InnerException; inner != null; inner = inner.InnerException)
                    {
                        debugger.InnerError(inner);
                    }
                    debugger.LastException = unexpectedException;
                }
                // With ThrowOnException set, the exception leaves the method after logging; the
                // finally block still stops member debugging.
                if (Debugger.ThrowOnException)
                {
                    throw unexpectedException;
                }
                if ((Debugger.DebuggingIsActive) && (debugger != null))
                {
                    methodName = "testInitialize, error, result: " + lastResult.ToString();
                }
                returnVal = lastResult;
            }
            // Standard debugging code section (begin).
            finally
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null) debugger.StopMemberDebugging(methodName);
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Sets autoReconnect, shuts down the platform and stops the refresh timer. If
        /// ShutdownPlatform throws, the catch still stops the timer, so OnStartupRequested does not
        /// fire afterwards. Exceptions from that catch are logged by the outer catch and not
        /// rethrown.
        /// </summary>
        [MethodName("ShutDown")]
        public void ShutDown()
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging("ShutDown");
            }
            try
            {
                try
                {
                    if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("OCS: Shutdown");

                    this.autoReconnect = true;
                    GetSessions().ShutdownPlatform();
                    this.refreshTimer.Stop();
                }
                catch (Exception exception)
                {
                    if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Error("OCS: Shutdown failed", exception);
                    this.refreshTimer.Stop();
                }

                if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("Closing OCS Line Plugin");
            }
            catch (Exception exception)
            {
                if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Error("OCS: Shutdown " + exception.Message, exception);
            }
            finally
            {
                if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Both availability changes return without doing anything.
        /// </summary>
        public void ChangeAvailabilityToBusy()
        {
            return;
        }
        public void ChangeAvailabilityToAvailable()
        {
            return;
        }

        /// <summary>
        /// Cleans the number, optionally rewrites it with numberProcessor, dials it through
        /// StartCall and, on success, announces the call to the host. It returns true only at the
        /// end of that success path; every exception ends in false through the outer catch.
        /// </summary>
        [MethodName("MakeThirdPartyCall")]
        private bool DialNumber(string c)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging("MakeThirdPartyCall");
            }
            string methodName = "MakeThirdPartyCall";
            try
            {
                try
                {
                    if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("number: " + c);

                    // wenn keine Ziffern gewählt werden, dann sofort wieder aufhängen
                    if (c.Equals(string.Empty) || c.Equals(string.Empty))
                    {
                        if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("No Numbers dialed");
                        return false;
                    }

                    // alles bis auf die folgenden Zeichen löschen: Ziffern, alphabetische zeichen, #, *
                    Regex rgx = new Regex(@"[^\d\p{L}\*\#]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    c = rgx.Replace(c, string.Empty);

                    // When presence is not enabled, a new refresh timer is created and subscribed
                    // here but not started.
                    if (!GetPresence().IsEnabled())
                    {
                        this.refreshTimer = new System.Windows.Forms.Timer();
                        this.refreshTimer.Tick += new EventHandler(OnStartupRequested);
                        TimeSpan interval = new TimeSpan(24, 0, 0);
                        this.refreshTimer.Interval = Convert.ToInt32(interval.TotalMilliseconds);
                    }

                    if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("init");

                    // Only numbers longer than the minimum length and without "*9" go through
                    // numberProcessor. With a minimum of 4, "1234" stays as it is and "030123" is
                    // processed.
                    if (c.Length > GetCallController().GetMinimumNumberLength() && !c.Contains("*9"))
                    {
                        c = numberProcessor(this, c);
                    }

                    if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("after np54: " + c);
                    int result = 0;
                    // Numbers no longer than the minimum get the ServerPort string prepended when
                    // AutoLogin is off. With prefix "P" and number "123", StartCall receives
                    // "P123". Longer numbers are dialed unchanged.
                    if (c.Length <= GetCallController().GetMinimumNumberLength())
                    {

                        if (!GetPresence().AutoLogin())
                        {
                            if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("Telefonanlage wird mitgewaehlt.");
                            if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("MakeCall: " + GetPresence().ServerPort());
                            result = GetSessions().StartCall(GetPresence().ServerPort() + c, true);
                        }
                        else
                        {
                            if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("Telefonanlage wird nicht mitgewaehlt.");
                            result = GetSessions().StartCall(c, true);
                        }
                    }
                    else
                    {
                        if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("Intern");
                        result = GetSessions().StartCall(c, true);
                    }
                    if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("call (result): " + result);

                    // A non-zero StartCall result is used as the key of the new call session. The
                    // call id adds handleOffset; for example, offset 1000 and result 5 give 1005.
                    if (result != 0)
                    {
                        this.callId = this.handleOffset + result;
                        string st = string.Empty;
                        string zt = string.Empty;
                        // If the key is not in the session dictionary, the method logs all keys
                        // and returns false, and the host is never told of the call.
                        if (GetSessions().GetCallSessions().ContainsKey(result))
                        {
                            // Reads the local and remote user@host addresses. It also attaches a
                            // consultative transfer handler that maps a session key to an OCS call
                            // key through FindOCSCallKey on that session's remote participant.
                            // Errors are only logged, leaving the addresses empty.
                            try
                            {
                                // Kontaktnamen auslesen
                                st = this.callLayer.GetCallSessions()[result].LocalUserAtHost();

                                // telefonnummer von den angerufenen kontakt auslesen
                                zt = ((IUccUri)this.callLayer.GetCallSessions()[result].RemoteParticipant().Uri).UserAtHost;

                                this.callLayer.GetCallSessions()[result].AddConsultativeTransferHandler(new OcsCallSession.ConsultativeTransferHandler(key => FindOCSCallKey(this.callLayer.GetCallSessions()[key].RemoteParticipant())));

                            }
                            catch
                            {
                                if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("###error, no records in callingTo dictionary");
                            }
                        }
                        else
                        {
                            if ((Debugger.DebuggingIsActive) && ((debugger != null)))
                            {
                                debugger.Information("###error, callID not in dictionary");
                                foreach (KeyValuePair<int, OcsCallSession> a in GetSessions().GetCallSessions())
                                {
                                    debugger.Information("key: " + a.Key + ":::" + a.Value + ";");
                                }
                                debugger.Information("\n");
                            }
                            return false;
                        }

                        // Anrufer und angerufener gleicher Server, dann setzte "externen" Anteil entfernen
                        if (zt.StartsWith(GetPresence().ServerPort()) && st.StartsWith(GetPresence().ServerPort()))
                        {
                            if (Debugger.DebuggingIsActive)
                            {
                                if (debugger != null) debugger.Information("Entferne App-Server-Nr (aa-Nr / dac-Nr)");
                            }

                            zt = Regex.Replace(c, "^" + Regex.Escape(GetPresence().ServerPort()), string.Empty);
                            st = Regex.Replace(st, "^" + Regex.Escape(GetPresence().ServerPort()), string.Empty);
                            GetSessions().GetCallSessions()[result].Domain(CallDomain.Internal);
                        }

                        if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("callid: " + this.callId);
                        // The host first gets the new call id, then the state info, with the local
                        // address as both caller fields and the called value as both callee
                        // fields.
                        this.newCallHandler(this.callId);

                        if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("000-Param: " + this.callId);
                        this.callStateInfoHandler(this.callId, st, st, zt, zt, null, null);

                        // A call id of 0 occurs only when handleOffset plus the session key is 0;
                        // the method then returns false after the host has already been told of
                        // the call.
                        if (this.callId == 0)
                        {
                            if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("Fehler: Callid=0");
                            return false;
                        }

                        if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("call event");
                        // Only after the Initiating state is reported are single-call mode set and
                        // Busy availability published.
                        this.callStateHandler(this.callId, LineCallState.Initiating);

                        this.callLayer.SetSingleCall(true);
                        if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("sending queue");
                        GetSessions().PublishAvailability(OcsManager.PresenceAvailability.Busy);
                        if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Information("call successful");
                        return true;
                    }
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debugger != null) debugger.Information("call failed --> no call result");
                    }
                    return false;
                }
                catch (Exception exception)
                {
                    // The inner catch logs and rethrows; the outer catch logs again and returns
                    // false, so DialNumber does not throw.
                    if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Error("error while making call", exception);
                    // throw general error
                    throw exception;
                }
            }
            catch (Exception error)
            {
                if ((Debugger.DebuggingIsActive) && (debugger != null)) debugger.Error("While a call was initiated an error occurred.", error);
                return false;
            }
            // Standard debugging code section (end).
            finally
            {
                // If debugging is active, stop member debugging.
                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null) debugger.StopMemberDebugging(methodName);
                }
            }
        }

        /// <summary>
        /// When the plugin is ready, PlaceCall runs at once and its result is returned. Otherwise
        /// the number is parked with PlaceCall as the pending handler, and a one-shot two-minute
        /// timer runs OnCallTimeout. The method then returns false, since returnVal is never set on
        /// that path.
        /// </summary>
        [MethodName("MakeCall")]
        public bool MakeCall(string targetIdentifier)
        {
            // Standard debugging code section (begin).
            IDebugger debugger = null;
            // If debugging is active, start member debugging.
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging("MakeCall");
            }
            // Create variable for storing method return value (at the end of try block).
            bool returnVal = false;

            try
            {
                // The try code section (begin).

                if (this.PluginReady)
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debugger != null) debugger.Information("MakeCall, number: " + targetIdentifier);
                    }

                    returnVal = this.PlaceCall(targetIdentifier);
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debugger != null) debugger.Information("done, result: " + returnVal.ToString());
                    }
                    // After a direct call the pending handler, number and timer reference are
                    // cleared.
                    this.callTimeoutHandler = null;
                    this.pendingNumber = string.Empty;
                    this.callTimeoutTimer = null;
                }
                else
                {
                    if (this.notifyHandler != null)
                    {
                        this.notifyHandler(this, "OCS: Notification System Wird nicht verwendet, Plugin nicht bereit.", false);
                    }
                    if (this.callTimeoutHandler != null)
                    {
                        try
                        {
                            // A previously parked call is dropped before the new one is stored.
                            // The handler is removed and nulled, and the old timer is stopped,
                            // closed and disposed so it cannot fire OnCallTimeout for the replaced
                            // number. Failures in these steps are ignored.
                            this.callTimeoutHandler -= new CallTimeoutHandler(PlaceCall);
                        }
                        catch
                        {
                        }
                        this.callTimeoutHandler = null;
                        if (this.callTimeoutTimer != null)
                        {
                            try
                            {
                                this.callTimeoutTimer.Stop();
                                this.callTimeoutTimer.Enabled = false;
                                this.callTimeoutTimer.Close();
                                try
                                {
                                    this.callTimeoutTimer.Dispose();
                                }
                                // ReSharper disable once EmptyGeneralCatchClause
                                catch (Exception) { }
                                this.callTimeoutTimer = null;
                            }
                            catch
                            {
                            }
                        }
                    }
                    this.callTimeoutHandler = PlaceCall;
                    this.pendingNumber = targetIdentifier;
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debugger != null) debugger.Information("MakeCall: async start (2 minute timeout)");
                    }

                    // 120,000 ms is two minutes. With AutoReset false, Elapsed fires once; a
                    // System.Timers.Timer raises it on a thread-pool thread, not on the UI thread.
                    this.callTimeoutTimer = new System.Timers.Timer(120000.0);
                    this.callTimeoutTimer.Elapsed += new ElapsedEventHandler(this.OnCallTimeout);
                    this.callTimeoutTimer.AutoReset = false;
                    this.callTimeoutTimer.Enabled = true;
                }
                if (Debugger.DebuggingIsActive) { if (debugger != null) { debugger.Information("Async MakeCall result: " + returnVal); } }
                return returnVal;
            }
            // The catch code sections of the try block (begin).
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive) { if (debugger != null) { debugger.Error("error while makeCall", exception); } }

                return false;
            }
            // Standard debugging code section (begin).
            finally
            {
                if (Debugger.DebuggingIsActive)
                {
                    if (debugger != null) debugger.StopMemberDebugging();
                }
            }
        }

        public bool SetDND(bool flag)
        {
            // Do-not-disturb is not supported: SetDND always throws NotSupportedException.
            throw new NotSupportedException();
        }

        public bool GetDND()
        {
            // Always reports do-not-disturb as off.
            return false;
        }

        #endregion
    }
}
