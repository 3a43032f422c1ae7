/*
 * Wraps a softphone engine as a telephony line plug-in for the host. Initialize builds the engine
 * from the SIPClientConfigClass settings, subscribes to its call and line events and registers the
 * line, while ShutDown detaches everything and disposes the engine. Initialize("reset") chains the
 * two. Engine call events are turned into host events through RaiseCallEvent and
 * RaiseCallInfoEvent, keyed on one tracked engine CallID and one numeric host handle, so only one
 * call is followed at a time. Four dispatcher timers share the work: the renew timer re-checks
 * registration every few minutes, the response timer reports a registration that gets no answer,
 * the ringing timer drops incoming calls left unanswered, and the dispatcher timer delays a
 * caller-info refresh.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.PluginInterfaces.Interfaces;
using ALVORIA.SIPClientWrapper.SetupControl;
using Ozeki.Common;
using System.Windows.Threading;
using Ozeki.VoIP;

namespace ALVORIA.SIPClientWrapper
{
    using System;
    using System.Collections.Generic;
    using Ozeki.Media;
    using ALVORIA.CrmDataProvider;
    using Ozeki.VoIP;

    /// <summary>
    /// Holds at most one engine in _mySoftphoneEngineModel and follows at most one call through
    /// _internalCallHandle (engine CallID) and _activeCallHandle (host handle). Host-facing calls
    /// such as MakeCall, DropCall and AnswerCall act on the engine's selected call, while the
    /// private handlers react to engine events and report back through the public events declared
    /// below.
    /// </summary>
    public class SIPClientWrapper : ILinePlugin
    {
        /// <summary>
        /// Leaves CallController and the config instance null and wires no timers. The credential
        /// getters then return "N/A", and Initialize fails in its general catch when it reads the
        /// missing config, so it returns false.
        /// </summary>
        public SIPClientWrapper() {}

        /// <summary>
        /// Only stores the host, builds the config and prepares the timers. No engine exists until
        /// Initialize runs. The renew timer starts on the first RegistrationSucceeded, and the
        /// response timer starts on RegistrationRequested.
        /// </summary>
        public SIPClientWrapper( IKDTeleHandler inCallController, string inLocalCode ) 
        {
            // The host reference is needed later in this constructor to read maxRingingSec, and
            // the event handlers use it for the recording, dtmfDelay and hibernate checks.
            CallController = inCallController;
            // The config is bound to this wrapper, and its values are read here and again by each
            // Initialize call when the engine is built.
            SIPClientConfigClassInstance = new SIPClientConfigClass(this);

            // RenewFreq is a count of minutes, because the interval below uses
            // TimeSpan.FromMinutes. For example, 15 gives a registration check every 15 minutes.
            int renewFrequency = SIPClientConfigClassInstance.RenewFreq;
            // A renew frequency below 1 falls back to 60 minutes. For example, a value of 0 gives
            // a 60-minute interval.
            if(renewFrequency < 1 ) { renewFrequency = 60; }
            // Setting Interval does not start the timer. Until the first successful registration
            // this interval only waits.
            _registrationRenewTimer.Interval = TimeSpan.FromMinutes(renewFrequency);
            // Removing before adding keeps exactly one handler, however often this runs.
            _registrationRenewTimer.Tick -= _registrationRenewTimer_Tick;
            _registrationRenewTimer.Tick += _registrationRenewTimer_Tick;

            // response timer - some time after register we should get an answer
            _registrationResponseTimer.Interval = TimeSpan.FromSeconds(30);
            // The response handler is attached and detached many times. Its own tick removes it,
            // and any line state other than RegistrationRequested removes it too. The line-state
            // handler re-adds it each time registration is requested.
            _registrationResponseTimer.Tick -= _registrationResponseTimer_Tick;
            _registrationResponseTimer.Tick += _registrationResponseTimer_Tick;


            // local SIPClient specific settings : 
            string maxRingingSec = CallController.GetLocalSettingValue("maxRingingSec");
            // The ringing limit is wired only for a positive integer. A missing, non-numeric or
            // zero value leaves Interval at zero, and the Ticks > 0 checks then never start the
            // timer.
            if (!string.IsNullOrEmpty(maxRingingSec) )
            {
                int maxRingingSecInt = 0;
                // TryParse leaves 0 when parsing fails. For example, "abc" gives 0 and "-5" gives
                // -5, so both fail the positive test below.
                int.TryParse(maxRingingSec, out maxRingingSecInt);
                if(maxRingingSecInt > 0)
                {
                    // For example, "45" gives a 45-second limit before an unanswered incoming call
                    // is dropped by _ringingTimer_Tick.
                    _ringingTimer.Interval = TimeSpan.FromSeconds(maxRingingSecInt);
                    // The Tick handler is attached only together with a positive interval.
                    // Initialize re-attaches it after ShutDown on the same condition, checking
                    // Interval.Ticks > 0.
                    _ringingTimer.Tick -= _ringingTimer_Tick;
                    _ringingTimer.Tick += _ringingTimer_Tick;
                }
            }
        }
        /// <summary>
        /// Fires once, 30 seconds after the line last reported RegistrationRequested, unless
        /// another line state stopped it first. It reports failure only when the line is still
        /// waiting for an answer.
        /// </summary>
        private void _registrationResponseTimer_Tick(object sender, EventArgs e)
        {
            // The handler detaches itself, so it fires at most once per subscription.
            _registrationResponseTimer.Tick -= _registrationResponseTimer_Tick;
            // Stopping, together with removing the handler, makes this a single check per
            // registration request. The next RegistrationRequested in the line-state handler arms
            // it again.
            _registrationResponseTimer.Stop();
            // The engine can be null after ShutDown. A pending tick then does nothing beyond
            // detaching itself.
            if (_mySoftphoneEngineModel != null)
            {
                if (_mySoftphoneEngineModel.SelectedLine != null)
                {
                    // The failure is reported only if the line is still waiting for a registration
                    // answer after the 30-second window.
                    if (_mySoftphoneEngineModel.SelectedLine.RegState == RegState.RegistrationRequested)
                    {
                        // The CurrentState setter raises OnPluginStateChanged, so the host sees
                        // the new state text before OnError arrives.
                        CurrentState = "Registration failed. SIP host is not available.";
                        PluginException pluginException = new PluginException(10021,
                            "NO RESPONSE FROM SERVER",
                            null); // dont change the message, it causes a connection reset !

                        // The null-conditional call skips the error when no host handler is
                        // attached. The state text set above still stays in place.
                        OnError?.Invoke(this, true, "NO RESPONSE FROM SERVER", pluginException);
                    }
                }
            }

        }

        /// <summary>
        /// A periodic health check that runs every RenewFreq minutes once registration has
        /// succeeded. It reads the selected line's RegState and picks one of three recovery paths.
        /// Any other state, such as RegistrationRequested, leads only to logging.
        /// </summary>
        [MethodName("SIP_registrationTimer_Tick")]
        private void _registrationRenewTimer_Tick(object sender, EventArgs e)
        {
            // The member debugger exists only while debugging is active. Every log call below
            // checks both conditions again, so logging never touches a null debugger.
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.PluginDebugger().StartMemberDebugging(); }
            try
            {
                // The engine is null before the first Initialize and right after ShutDown, so the
                // tick returns early and only logs.
                if (_mySoftphoneEngineModel == null)
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error("no softphone engine model"); }
                    return;
                }

                // An engine without a selected line has nothing to check, and the tick ends here.
                if (_mySoftphoneEngineModel.SelectedLine == null)
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error("no selected line"); }
                    return;
                }

                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    // The diagnostic dump has its own try, so a failure while reading registration
                    // details is logged and the recovery steps below still run.
                    try
                    {
                        string info =  "RegState: " + _mySoftphoneEngineModel.SelectedLine.RegState;
                        info += "\nIsRegistered: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.IsRegistered;
                        info += "\nExpires: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.Expires;
                        info += "\nRemainingExpires: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.RemainingExpires;

                        info += "\nReasonPhrase: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.ReasonPhrase;
                        info += "\nDefaultExprirationTime: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.DefaultExpirationTime;
                        info += "\nLastRegisterDate: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.LastRegisterDate;
                        info += "\nRegistrationRequired: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.RegistrationRequired;
                        info += "\nServerMinExpires: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.ServerMinExpires;
                        info += "\nStatusCode: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.StatusCode;
                        info += "\nRegisterInstanceID: " + _mySoftphoneEngineModel.SelectedLine.RegistrationInfo.RegisterInstanceID;
                        memberDebugger.Information(info);
                    }
                    catch (Exception ex)
                    {
                        memberDebugger.Error("msq error: " + ex.Message, ex);
                    }
                }

                // NotRegistered gets a full reset. Error first unregisters, and an unregister
                // failure is only logged so the reset still runs. A registered line is rebuilt
                // only on the audio side, and only when the microphone is disconnected.
                if (_mySoftphoneEngineModel.SelectedLine.RegState == RegState.NotRegistered)
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error("No longer registerred. Try to re register"); }
                    // "reset" runs ShutDown, which also stops this renew timer, then builds a new
                    // engine and registers again. The timer restarts only when the new line
                    // reports RegistrationSucceeded.
                    var init = Initialize(new object[] { "reset" });
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("initialize return : " + init); }
                }
                else if (_mySoftphoneEngineModel.SelectedLine.RegState == RegState.Error)
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error("No longer registerred. Try to unregister and then register again re register"); }
                    try
                    {
                        // Unregistering first clears the failed line on the old engine before the
                        // reset below disposes it.
                        _mySoftphoneEngineModel.UnregisterPhoneLine();
                    }
                    catch (Exception un)
                    {
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error("UnregisterPhoneLine Exception: " + un.Message, un); }
                    }
                    // The same full reset as for NotRegistered. Its boolean result is only logged,
                    // never acted on.
                    var init = Initialize(new object[] { "reset" });
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("initialize return : " + init); }
                }
                else if (_mySoftphoneEngineModel.SelectedLine.RegState == RegState.RegistrationSucceeded)
                {
                    // registered, but the microphone does not work
                    if (_mySoftphoneEngineModel.MediaHandlers?.MicrophoneProp?.State == Ozeki.Media.CaptureState.Disconnected)
                    {
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error("registerred, but Microphone does not work"); }
                        // "audio" keeps the registration and rebuilds only the media instance. Its
                        // result is whether the new microphone is initialized, and it is only
                        // logged.
                        var init = Initialize(new object[] { "audio" });
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("initialize return : " + init); }
                    }
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;

            }
            catch (Exception exc)
            {
                // Errors from this tick are logged with their inner chain and then swallowed.
                // Unlike the ringing tick, this method never rethrows, whatever ThrowOnException
                // says.
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error(exc);
                    for (Exception iexc = exc.InnerException; iexc != null; iexc = iexc.InnerException)
                    {
                        memberDebugger.InnerError(iexc);
                    }
                    memberDebugger.LastException = exc;
                }

                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        #region Device Check

        /// <summary>
        /// A snapshot of the audio devices, filled by RememberCurrentAudioDevices and compared by
        /// DevicesHaveChanged. These fields stay null or zero until the first snapshot.
        /// </summary>
        private static List<AudioDeviceInfo> MyMicrophoneDevices;
        private static List<AudioDeviceInfo> MySpeakerDevices;
        /// <summary>
        /// Holds the speaker count from GetDevicesCount, which is kept separately from the speaker
        /// list count below.
        /// </summary>
        private static int HowManyDevices;
        private static Microphone MyDefaultMic;
        private static Speaker MyDefaultSpeaker;

        /// <summary>
        /// These snapshots are static, so they are shared by every instance of the wrapper.
        /// </summary>
        private static void RememberCurrentAudioDevices()
        {
            // Each value is read fresh from the device layer, replacing the previous snapshot as a
            // whole.
            MyMicrophoneDevices = Ozeki.Media.Microphone.GetDevices();
            MySpeakerDevices = Ozeki.Media.Speaker.GetDevices();
            HowManyDevices = Ozeki.Media.Speaker.GetDevicesCount();
            MyDefaultMic = Microphone.GetDefaultDevice();
            MyDefaultSpeaker = Ozeki.Media.Speaker.GetDefaultDevice();
        }

        /// <summary>
        /// Reads the same five values again and compares each with the snapshot. It returns false
        /// as soon as the default microphone, default speaker, speaker count or either list's count
        /// differs, and true only when all five match.
        /// </summary>
        private static bool DevicesHaveChanged()
        {
            List<AudioDeviceInfo> microphone_devices = Ozeki.Media.Microphone.GetDevices();
            List<AudioDeviceInfo> speaker_devices = Ozeki.Media.Speaker.GetDevices();
            int num_of_speaker_devices = Ozeki.Media.Speaker.GetDevicesCount();
            Microphone defaultMicrophone = Microphone.GetDefaultDevice();
            Speaker defaultSpeaker = Ozeki.Media.Speaker.GetDefaultDevice();

            if (defaultMicrophone != MyDefaultMic) { return false; }
            if (defaultSpeaker != MyDefaultSpeaker) { return false; }

            if (num_of_speaker_devices != HowManyDevices) { return false; }
            // With ?. a null list yields a null count, and two nulls compare equal. Before any
            // snapshot the stored lists are null, so a non-null current list makes this return
            // false.
            if (microphone_devices?.Count != MyMicrophoneDevices?.Count) { return false; }
            if (speaker_devices?.Count != MySpeakerDevices?.Count) { return false; }
            return true;
        }

        #endregion

        /// <summary>
        /// Turns every engine call-state change into host events. When a call is tracked, only
        /// events whose CallID equals _internalCallHandle are handled. When nothing is tracked, the
        /// event's call can be adopted. Events for any other call are dropped.
        /// </summary>
        [MethodName("SIP__mySoftphoneEngineModel_PhoneCallStateChanged")]
        private void _mySoftphoneEngineModel_PhoneCallStateChanged(object sender, GEventArgs<IPhoneCall> e)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            try
            {

                // The message is built on every event, even though only the debugger uses it.
                string phoneCallStateMsg = e.Item.CallState + " : " + e.Item.DialInfo.CallerID + " ---> " + e.Item.DialInfo.Dialed + " : " + e.Item.CallID + " incoming:" + e.Item.IsIncoming;
                if(e.Item.CallState != CallState.Ringing)
                {
                    // Any state other than Ringing ends the ringing limit for the call.
                    if(_ringingTimer.IsEnabled || _ringingTimer.Interval.Ticks > 0) { _ringingTimer.Stop(); }
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Information(phoneCallStateMsg);
                    // Logging the engine CallID beside the tracked one shows which branch below
                    // will handle the event.
                    memberDebugger.Information(e.Item.CallID + " == " + _internalCallHandle);
                    if (e.Item.OtherParty != null)
                    {
                        string otherparty = e.Item.OtherParty.UserName + " " + e.Item.OtherParty.GetFormattedString() + " " + e.Item.OtherParty.DisplayName + " " + e.Item.OtherParty.UriScheme;
                        memberDebugger.Information(otherparty);
                    }
                }
                // Call events are routed by the tracked CallID. An event for a different call,
                // while one is already tracked, falls into neither branch and is ignored.
                if (!string.IsNullOrEmpty(_internalCallHandle) && _internalCallHandle == e.Item.CallID)
                {
                    #region MY ACTUAL CALL
                    // A completed call first replays Offering (incoming) or Dialing (outgoing), so
                    // the host always sees a call start before the Disconnected that ends it.
                    if (e.Item.CallState == CallState.Completed)
                    {
                        if (e.Item.IsIncoming)
                        {
                            // Offering marks the call active and assigns the host handle if none
                            // is set, so the Disconnected that follows has a handle to report.
                            RaiseCallEvent(LineCallState.Offering);
                        }
                        else
                        {
                            // Dialing goes to the host through AppNewCall rather than as a state
                            // event. See RaiseCallEvent.
                            RaiseCallEvent(LineCallState.Dialing);
                        }

                        // Disconnected reports the handle and then resets it to 0. Clearing
                        // _internalCallHandle on the next line lets the next call be adopted.
                        RaiseCallEvent(LineCallState.Disconnected);
                        _internalCallHandle = null;
                    }
                    // This is a separate if, not an else. A Completed call reaches the InCall and
                    // Ringing checks below without matching them.
                    if (e.Item.CallState == CallState.Rejected || e.Item.CallState == CallState.Cancelled|| e.Item.CallState == CallState.Error )
                    {
                        // Only a running recording is stopped. The end event gets the file name
                        // the engine returned when recording started, and any failure here is
                        // ignored, so Disconnected is still raised.
                        if (_mySoftphoneEngineModel.MediaHandlers.IsRecording) {
                            try
                            {
                                _mySoftphoneEngineModel.MediaHandlers.StopWavRecording();
                                CallRecordingEndedEvent?.Invoke(recordedfilename);
                            }
                            catch { }
                        }
                        // The host sees only Disconnected for Rejected, Cancelled and Error, with
                        // no start replay as for Completed.
                        RaiseCallEvent(LineCallState.Disconnected);
                        _internalCallHandle = null;
                    }
                    else if (e.Item.CallState == CallState.InCall)
                    {
                        // Connected goes through OnCallStateEvent with the current handle. It is
                        // raised before the caller details below.
                        RaiseCallEvent(LineCallState.Connected);

                        // The three branches choose which side's details come from OtherParty.
                        // Incoming calls compare OtherParty with CallerID, and outgoing calls
                        // compare it with Dialed.
                        if (e.Item.OtherParty != null)
                        {
                            // When the answering party's user name differs from the caller ID (for
                            // example the call was redirected), the caller details are taken from
                            // OtherParty.
                            if (e.Item.IsIncoming && e.Item.OtherParty.UserName != e.Item.DialInfo.CallerID)
                            {
                                // Here the caller number and name come from OtherParty, while the
                                // dialed number fills both callee fields.
                                RaiseCallInfoEvent(e.Item.OtherParty.UserName, e.Item.OtherParty.DisplayName, e.Item.DialInfo.Dialed, e.Item.DialInfo.Dialed);
                                if (!_mySoftphoneEngineModel.MediaHandlers.IsRecording)
                                {
                                    try
                                    {
                                        // The local setting is read first and then the shared one.
                                        // Either one set to "true", in any case, starts recording.
                                        // A failure in reading or recording is swallowed.
                                        string alwaysRecord = CallController.GetLocalSettingValue("alwaysRecord");
                                        string alwaysRecordSettings = CallController.GetSettingsValue("alwaysRecord");
                                        // Recording starts when either the local or the shared
                                        // "alwaysRecord" setting equals "true", ignoring case. The
                                        // file name gets an "_in" or "_out" suffix.
                                        if ( (alwaysRecord != null && alwaysRecord.ToLower() == "true") || (alwaysRecordSettings != null && alwaysRecordSettings.ToLower() == "true") )
                                        {
                                            // For example, a user name "1001" gives the requested
                                            // file name "1001_in". RecordCall acts on the engine's
                                            // selected call and starts only while that call is
                                            // InCall.
                                            RecordCall(e.Item.OtherParty.UserName + "_in");
                                        }
                                    }
                                    catch
                                    {
                                       
                                    }
                                }
                            }
                            else if (!e.Item.IsIncoming && e.Item.OtherParty.UserName != e.Item.DialInfo.Dialed)
                            {
                                // An outgoing call answered by someone other than the dialed
                                // number reports the original caller from DialInfo and the
                                // answering party from OtherParty.
                                RaiseCallInfoEvent(e.Item.DialInfo.CallerID, e.Item.DialInfo.CallerDisplay, e.Item.OtherParty.UserName, e.Item.OtherParty.DisplayName);
                                if (!_mySoftphoneEngineModel.MediaHandlers.IsRecording)
                                {
                                    try
                                    {
                                        string alwaysRecord = CallController.GetLocalSettingValue("alwaysRecord");
                                        string alwaysRecordSettings = CallController.GetSettingsValue("alwaysRecord");
                                        if ((alwaysRecord != null && alwaysRecord.ToLower() == "true") || (alwaysRecordSettings != null && alwaysRecordSettings.ToLower() == "true"))
                                        {
                                            // For example, an answering party "2002" gives
                                            // "2002_out".
                                            RecordCall(e.Item.OtherParty.UserName + "_out");
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            else
                            {
                                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("Incoming:" + e.Item.IsIncoming + " : " + e.Item.OtherParty.UserName + " " + e.Item.DialInfo.CallerID + " " + e.Item.DialInfo.Dialed); }
                                // In this case OtherParty matches the expected side, so its user
                                // name and display name fill the callee fields.
                                RaiseCallInfoEvent(e.Item.DialInfo.CallerID, e.Item.DialInfo.CallerDisplay, e.Item.OtherParty.UserName, e.Item.OtherParty.DisplayName);
                                if (!_mySoftphoneEngineModel.MediaHandlers.IsRecording)
                                {
                                    try
                                    {
                                        string alwaysRecord = CallController.GetLocalSettingValue("alwaysRecord");
                                        string alwaysRecordSettings = CallController.GetSettingsValue("alwaysRecord");
                                        if ((alwaysRecord != null && alwaysRecord.ToLower() == "true") || (alwaysRecordSettings != null && alwaysRecordSettings.ToLower() == "true"))
                                        {
                                            // The suffix comes from the call direction, for
                                            // example "1001_in" or "1001_out".
                                            RecordCall(e.Item.OtherParty.UserName + "_" + (e.Item.IsIncoming ? "in" : "out"));
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }

                                // BIG UGLY BUG : dialog will only have TO and FROM if this is an OUTGOING CALL AND the agent answered the call.
                                if (!_dispatcherTimer.IsEnabled)
                                {
                                    // The lambda reads the call again when it runs, so it reports
                                    // the other party as it is after the delay, not as it was at
                                    // connect time.
                                    Action<IPhoneCall> _myact = s =>
                                    {
                                        RaiseCallInfoEvent(s.DialInfo.CallerID, s.DialInfo.CallerDisplay, s.OtherParty.UserName, s.OtherParty.DisplayName);
                                    };

                                    // The delay is one second. DelayedExecute runs the action only
                                    // if Dialed then differs from OtherParty.UserName, and it is
                                    // skipped while the timer is already running, so repeated
                                    // InCall events schedule a single refresh.
                                    DelayedExecute(e.Item, _dispatcherTimer, _myact, 1);                                        
                                }
                            }
                        }
                        else
                        {
                            // Without OtherParty only Connected has been raised. No caller details
                            // and no automatic recording follow for this event.
                            if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("OtherParty is null"); }
                        }
                    }
                    else if (e.Item.CallState == CallState.Ringing || e.Item.CallState == CallState.Answered || e.Item.CallState == CallState.Setup)
                    {
                        // Ringing, Answered and Setup are reported the same way. Incoming calls
                        // become Offering, and outgoing calls become Dialtone.
                        if (e.Item.IsIncoming)
                        {
                            if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("STARTING the ringingTimer."); }
                            // The timer runs only when a positive maxRingingSec was configured,
                            // since the interval otherwise stays zero. Tag stores the CallID so
                            // the tick can drop only this same call.
                            if (_ringingTimer.Interval.Ticks > 0)
                            {
                                _ringingTimer.Tag = e.Item.CallID;
                                _ringingTimer.Start();
                            }
                            // Offering comes before the caller info, so the host already has the
                            // handle the info event uses.
                            RaiseCallEvent(LineCallState.Offering);
                            // The dialed number fills both callee number and callee name because
                            // DialInfo carries no callee display name.
                            RaiseCallInfoEvent(e.Item.DialInfo.CallerID, e.Item.DialInfo.CallerDisplay, e.Item.DialInfo.Dialed, e.Item.DialInfo.Dialed);
                            
                        }
                        else
                        {
                            // Dialtone reaches the host through AppNewCall, and it marks the call
                            // active only when that event has a subscriber.
                            RaiseCallEvent(LineCallState.Dialtone);
                            RaiseCallInfoEvent(e.Item.DialInfo.CallerID, e.Item.DialInfo.CallerDisplay, e.Item.DialInfo.Dialed, e.Item.DialInfo.Dialed);
                        }
                    }
                    #endregion
                }
                else if (string.IsNullOrEmpty(_internalCallHandle))
                {
                    #region THIS IS NOT MY ACTUAL CALL
                    // A call that ends before it was ever tracked is still replayed to the host as
                    // a start followed by Disconnected.
                    if (e.Item.CallState == CallState.Completed || e.Item.CallState == CallState.Error)
                    {
                        if (!e.Item.IsIncoming)
                        {
                            // An outgoing call gets Dialing and then its caller info before the
                            // Disconnected below.
                            RaiseCallEvent(LineCallState.Dialing);
                            RaiseCallInfoEvent(e.Item.DialInfo.CallerID, e.Item.DialInfo.CallerDisplay, e.Item.DialInfo.Dialed, e.Item.DialInfo.Dialed);
                        }
                        else
                        {
                            RaiseCallEvent(LineCallState.Offering);
                            RaiseCallInfoEvent(e.Item.DialInfo.Dialed, e.Item.DialInfo.Dialed, e.Item.DialInfo.CallerID, e.Item.DialInfo.CallerDisplay);
                        }
                        RaiseCallEvent(LineCallState.Disconnected);
                        // The handle is already empty in this branch, and assigning null keeps it
                        // empty for the IsNullOrEmpty checks.
                        _internalCallHandle = null;
                    }
                    // This is a separate if, so an Error event also reaches this block after the
                    // one above.
                    if (e.Item.CallState == CallState.Rejected || e.Item.CallState == CallState.Cancelled || e.Item.CallState == CallState.Error)
                    {
                        if (_mySoftphoneEngineModel.MediaHandlers.IsRecording) {
                            _mySoftphoneEngineModel.MediaHandlers.StopWavRecording();
                            // Unlike the tracked branch, the end event here is raised with null
                            // instead of the stored file name.
                            CallRecordingEndedEvent?.Invoke(null);
                        }
                        RaiseCallEvent(LineCallState.Disconnected);
                        _internalCallHandle = null;
                    }
                    else if (e.Item.CallState == CallState.InCall)
                    {
                        // With no call tracked, the first call seen in InCall or Ringing is
                        // adopted as the tracked call.
                        _internalCallHandle = e.Item.CallID;
                        if (e.Item.IsIncoming)
                        {
                            // An untracked call found already InCall is replayed as a start,
                            // either Offering or Dialtone, followed by Connected, so the host sees
                            // a complete sequence.
                            RaiseCallEvent(LineCallState.Offering);
                        }
                        else
                        {
                            RaiseCallEvent(LineCallState.Dialtone);
                        }
                        RaiseCallEvent(LineCallState.Connected);
                    }
                    else if (e.Item.CallState == CallState.Ringing || e.Item.CallState == CallState.Answered)
                    {
                        // Setup is not in this list, so an untracked call first seen in Setup
                        // stays untracked until a later state adopts it.
                        _internalCallHandle = e.Item.CallID;
                        if (e.Item.IsIncoming)
                        {
                            if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("STARTING the ringingTimer.."); }
                            // This uses the same rule as the tracked branch: the timer starts only
                            // with a configured limit, and its Tag records which call it belongs
                            // to.
                            if (_ringingTimer.Interval.Ticks > 0)
                            {
                                _ringingTimer.Tag = e.Item.CallID;
                                _ringingTimer.Start();
                            }
                            RaiseCallEvent(LineCallState.Offering);
                            RaiseCallInfoEvent(e.Item.DialInfo.CallerID, e.Item.DialInfo.CallerDisplay, e.Item.DialInfo.Dialed, e.Item.DialInfo.Dialed);
                        }
                        else
                        {
                            RaiseCallEvent(LineCallState.Dialtone);
                            RaiseCallInfoEvent(e.Item.DialInfo.CallerID, e.Item.DialInfo.CallerDisplay, e.Item.DialInfo.Dialed, e.Item.DialInfo.Dialed);
                        }
                    }
                    #endregion
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                // Any failure in the routing above is only logged. Host events already raised
                // before the failure stay raised.
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Drives both registration timers and CurrentState from the line's registration state, and
        /// reports failed registrations to the user and the host.
        /// </summary>
        [MethodName("SIP_mySoftphoneEngineModel_PhoneLineStateChanged")]
        private void _mySoftphoneEngineModel_PhoneLineStateChanged(object sender, GEventArgs<IPhoneLine> e)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            try
            {
                // The log line includes the register name, reason phrase and status code for each
                // state change.
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(e.Item.RegState.ToString() + " " + e.Item.SIPAccount.RegisterName + " : " + e.Item.RegistrationInfo.ReasonPhrase + " // " + e.Item.RegistrationInfo.StatusCode); }
                // Each RegistrationRequested restarts the 30-second answer window. Any other state
                // cancels it.
                if (e.Item.RegState == RegState.RegistrationRequested)
                {
                    _registrationResponseTimer.Stop();
                    _registrationResponseTimer.Tick -= _registrationResponseTimer_Tick;
                    _registrationResponseTimer.Tick += _registrationResponseTimer_Tick;
                    _registrationResponseTimer.Start();                    
                } else
                {
                    _registrationResponseTimer.Stop();
                    _registrationResponseTimer.Tick -= _registrationResponseTimer_Tick;
                }
                // RegistrationSucceeded is the only state that returns early, so it never reaches
                // the failure handling below.
                if (e.Item.RegState == RegState.RegistrationSucceeded)
                {
                    // The renew timer starts on the first successful registration. Later successes
                    // do not restart its interval.
                    if (!_registrationRenewTimer.IsEnabled) { _registrationRenewTimer.Start(); }
                    // For example, a status code of 200 gives "sip phone line registerred -
                    // StatusCode: 200".
                    CurrentState = "sip phone line registerred - StatusCode: " + e.Item.RegistrationInfo.StatusCode;
                    return;
                }

                // Only NotRegistered and Error count as failures. Other states, such as
                // RegistrationRequested, only affect the response timer above.
                if(e.Item.RegState == RegState.NotRegistered || e.Item.RegState == RegState.Error)
                {
                    // The user notice includes the state and status code, for example "status
                    // line: Error: 403". It is sent whether or not debugging is active.
                    OnUserNotify?.Invoke(this, "status line: " + e.Item.RegState + ": " + e.Item.RegistrationInfo.StatusCode, true);
                    // The detailed error text in CurrentState and the timer stop for
                    // UnexpectedSIPError both happen only inside this debugging branch. Without
                    // debugging, CurrentState gets the shorter text in the else branch.
                    if (Debugger.DebuggingIsActive && memberDebugger != null)
                    {
                        if (e.Item.RegState == RegState.Error)
                        {
                            memberDebugger.Error(e.Item.RegistrationInfo.Error + " / StatusCode: " + e.Item.RegistrationInfo.StatusCode);
                        }
                        CurrentState = "Error: " + e.Item.RegistrationInfo.Error + " / StatusCode: " + e.Item.RegistrationInfo.StatusCode;
                        if (e.Item.RegistrationInfo.Error == RegError.UnexpectedSIPError)
                        {
                            // Stopping the renew timer means no periodic re-initialization runs
                            // until a later RegistrationSucceeded starts it again.
                            if (_registrationRenewTimer.IsEnabled) { _registrationRenewTimer.Stop(); }
                            _registrationResponseTimer.Stop();
                        }
                    }
                    else
                    {
                        CurrentState = "sip phone line NOT registerred: StatusCode: " + e.Item.RegistrationInfo.StatusCode;
                    }
                    // No registration error goes to the host while it hibernates.
                    if (OnError != null  && !CallController.IsHibernate)
                    {
                        // The plug-in exception carries a fixed code and message, and that message
                        // is passed on to the host.
                        PluginException pluginException = new PluginException(10101, "SIPClient could not register", null);
                        OnError(this, true, pluginException.Message, pluginException);
                    }
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Only records which call to follow. All host events for the call come later from the
        /// call-state handler, keyed on this CallID.
        /// </summary>
        [MethodName("SIP__mySoftphoneEngineModel_IncomingCall")]
        private void _mySoftphoneEngineModel_IncomingCall(object sender, GEventArgs<IPhoneCall> e)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            try
            {
                // The log line shows the current tracked handle, so it makes visible when a second
                // call arrives during an active one.
                string incomingcall = e.Item.DialInfo.CallerID + "->" + e.Item.DialInfo.Dialed + "/" + e.Item.CallID + " by internalCallHandle: " + _internalCallHandle;
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(incomingcall); }
                // An incoming call is adopted only when no call is tracked yet. A second call
                // while one is active keeps the first handle.
                if (string.IsNullOrEmpty(_internalCallHandle))
                {
                    _internalCallHandle = e.Item.CallID;
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        #region vars

        /// <summary>
        /// Raised for Dialtone and Dialing with the current host handle. Outgoing calls reach the
        /// host this way.
        /// </summary>
        public event NewCallEventHandler AppNewCall;
        public event PluginNumberProcessing BeforeDial;
        /// <summary>
        /// Carries Offering, Connected, Disconnected and other states together with the host
        /// handle.
        /// </summary>
        public event CallStateEventHandler OnCallStateEvent;
        public event CallStateInfoEventHandler OnCallStateInfoEvent;
        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;
        /// <summary>
        /// Raised by the response timer, the line-state handler and, on a thread-pool task, by
        /// Initialize's catch blocks.
        /// </summary>
        public event WrapperErrorEventHandler OnError;
        public event LogEventHandler OnLog;
        public event PluginStateChangedEventHandler OnPluginStateChanged;
        public event LocalizedStringRequest OnTranslationRequest;
        public event NotifyEventHandler OnUserNotify;
        /// <summary>
        /// Receives the file name returned by the engine, which can differ from the one requested.
        /// </summary>
        public event CallRecordingHandler CallRecordingStartedEvent;
        public event CallRecordingHandler CallRecordingEndedEvent;

        /// <summary>
        /// 0 means no host call. RaiseCallEvent sets it to the minimum plus one and resets it to 0
        /// on Disconnected.
        /// </summary>
        private int _activeCallHandle;
        /// <summary>
        /// Shared by CallActive, IsCallActive and LineBusy. Offering, Dialtone and Dialing set it,
        /// and Disconnected and the drop methods clear it.
        /// </summary>
        private bool _callActive;
        private string _currentState = "N/A";
        private Icon _icon;
        /// <summary>
        /// The engine CallID of the followed call. Null and empty both mean none, because every
        /// check uses IsNullOrEmpty.
        /// </summary>
        private string _internalCallHandle = string.Empty;
        private string _internalCallID;
        /// <summary>
        /// The file name from the last started recording. It is passed to CallRecordingEndedEvent
        /// when that recording stops.
        /// </summary>
        private string recordedfilename;
        private int _imageListOffset;
        private Stream _imageStream;
        private bool _isCallingOut;
        private string _logFileLocation = string.Empty;
        private Image _lyncImage;
        
        /// <summary>
        /// Call handles lie in the inclusive range 1835008 to 1966079. RaiseCallEvent hands out the
        /// minimum plus one, which is 1835009.
        /// </summary>
        private int _maximumCallHandle = 1966079;
        /// <summary>
        /// Null until Initialize builds it and again after ShutDown. Most public methods check for
        /// null before using it.
        /// </summary>
        private SoftphoneEngine _mySoftphoneEngineModel;
        /// <summary>
        /// With a maximum of 1966079 this gives 131072 valid handles, but RaiseCallEvent only ever
        /// uses the first one above the minimum.
        /// </summary>
        private int _minimumCallHandle = 1835008;
        private string _pluginFailedReason = "unknown";
        private bool _pluginIsDefault;
        private bool _pluginIsDisabled;
        private bool _pluginIsReady;
        private string _pluginLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Used only by DelayedExecute for the caller-info refresh after connect. Its IsEnabled
        /// state prevents overlapping refreshes.
        /// </summary>
        private DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Checks registration every RenewFreq minutes. It is started by RegistrationSucceeded and
        /// stopped by ShutDown.
        /// </summary>
        private DispatcherTimer _registrationRenewTimer = new DispatcherTimer();
        private DispatcherTimer _registrationResponseTimer = new DispatcherTimer();
        /// <summary>
        /// Its interval stays zero unless a positive maxRingingSec is configured. Every start is
        /// guarded by Interval.Ticks &gt; 0.
        /// </summary>
        private DispatcherTimer _ringingTimer = new DispatcherTimer();
        
        /// <summary>
        /// "N/A" is what the credential getters return while no config instance exists.
        /// </summary>
        private string _SIPClientPassword = "N/A";
        private string _SIPClientServer = "N/A";
        private string _SIPClientUsername = "N/A";       
        private SIPClientConfigClass _sipClientConfigClassInstance;
        /// <summary>
        /// The icon resource stream is opened on the first LyncImage read and kept in this field.
        /// </summary>
        private Stream imageStream;
        private static readonly object Locker = new object();

        #endregion

        #region Properties
        public IKDTeleHandler CallController{ get; set;}

        public SIPClientConfigClass SIPClientConfigClassInstance
        {
            get
            {
                return _sipClientConfigClassInstance;
            }
            set
            {
                _sipClientConfigClassInstance = value;
            }
        }

        /// <summary>
        /// Each read refreshes the cached value from the config instance when one exists. Otherwise
        /// it returns "N/A".
        /// </summary>
        public string SIPClientPassword
        {
            get
            {
                if(SIPClientConfigClassInstance != null)
                {
                    _SIPClientPassword = SIPClientConfigClassInstance.Password;
                }
                return _SIPClientPassword;
            }
        }

        public string SIPClientServer
        {
            get
            {
                if(SIPClientConfigClassInstance != null)
                {
                    _SIPClientServer = SIPClientConfigClassInstance.Domain;
                }
                return _SIPClientServer;
            }
        }

        public string SIPClientUsername
        {
            get
            {
                if(SIPClientConfigClassInstance != null)
                {
                    _SIPClientUsername = SIPClientConfigClassInstance.Username;
                }
                return _SIPClientUsername;
            }
        }


        /// <summary>
        /// Assigning an engine here attaches no event handlers. The next Initialize attaches them
        /// to whatever engine is set, and PluginReady follows this engine's registration.
        /// </summary>
        public SoftphoneEngine MySoftphoneEngineModel
        {
            get
            {
                return _mySoftphoneEngineModel;
            }
            set
            {
                _mySoftphoneEngineModel  = value;
            }
        }
       
        #endregion

        #region Helper Functions
        /// <summary>
        /// Forwards translation lookups from the configuration control to the host. It returns an
        /// empty string when the host has no handler.
        /// </summary>
        private String isp_OnTranslationRequest(string itemName, string defaultValue)
        {
            string result = "";
            if (OnTranslationRequest != null)
            {
                result = OnTranslationRequest(itemName, defaultValue);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// This is a one-shot: the handler removes itself on the first tick. The action runs only
        /// if the dialed number still differs from the other party's user name at that moment.
        /// Setting Interval here overrides the timer's previous interval.
        /// </summary>
        public static void DelayedExecute(IPhoneCall observingObject, DispatcherTimer dispatcherTimer, Action<IPhoneCall> a, int delay = 3)
        {
            // The handler is declared before it is assigned so the lambda can refer to itself and
            // remove itself on its first tick.
            EventHandler handler = null;
            handler = (sender, e) =>
            {
                dispatcherTimer.Tick -= handler;
                dispatcherTimer.Stop();

                if (observingObject != null && observingObject.OtherParty != null && observingObject.DialInfo != null && observingObject.DialInfo.Dialed != observingObject.OtherParty.UserName)
                {
                    a(observingObject);
                }
            };
            dispatcherTimer.Tick += handler;
            // The delay is in seconds. The call-state handler passes 1, and the default is 3.
            dispatcherTimer.Interval = TimeSpan.FromSeconds(delay);
            dispatcherTimer.Start();
        }

        
        /// <summary>
        /// Enforces the ringing limit. It fires once per start, after maxRingingSec, and drops the
        /// call only if the same incoming call is still ringing.
        /// </summary>
        [MethodName("SIP_RingingTimerTick")]
        private void _ringingTimer_Tick(object sender, EventArgs e)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            try
            {
                // Stopping first makes the timer fire only once per start, even if the checks
                // below take time or throw.
                _ringingTimer.Stop();
                // Without a selected call there is nothing to drop, and the timer just stays
                // stopped.
                if (MySoftphoneEngineModel.SelectedCall != null)
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("CHECK RINGING state / actual call state = " + MySoftphoneEngineModel.SelectedCall.CallState); }
                    // Only a call that is still ringing, and is the same call that started the
                    // timer, gets dropped.
                    if( MySoftphoneEngineModel.SelectedCall.CallState == CallState.Ringing  && _ringingTimer.Tag != null && _ringingTimer.Tag.ToString() ==  MySoftphoneEngineModel.SelectedCall.CallID)
                    {
                        // DropCall rejects an incoming call that is still ringing rather than
                        // hanging up, and it reports Disconnected when a host handle exists.
                        DropCall();
                    }
                    
                }
                _ringingTimer.Stop();
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error(exc);
                    for (Exception iexc = exc.InnerException; iexc != null; iexc = iexc.InnerException)
                    {
                        memberDebugger.InnerError(iexc);
                    }
                    memberDebugger.LastException = exc;
                }
                // Unlike most handlers in this class, this one rethrows when ThrowOnException is
                // set.
                if (Debugger.ThrowOnException) { throw exc; }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        #region ILinePlugin implementation

        public bool CallActive
        {
            get { return _callActive; }
        }

        /// <summary>
        /// Returns 0 between calls and 1835009 during a call. DropAllCalls reports Disconnected
        /// with this value even when it is 0.
        /// </summary>
        public int CallHandle
        {
            get { return _activeCallHandle; }
        }

        /// <summary>
        /// Every assignment raises OnPluginStateChanged, even when the text is unchanged.
        /// </summary>
        public string CurrentState
        {
            get { return _currentState; }
            set
            {
                _currentState = value;
                if (OnPluginStateChanged != null)
                { OnPluginStateChanged(); }
            }
        }

        public bool Disabled
        {
            get { return _pluginIsDisabled; }
            set { _pluginIsDisabled = value; }
        }

        public string DisplayName
        {
            get { return "SIPClient"; }
        }

        /// <summary>
        /// Built from LyncImage on the first read, so it shows the same 16x16 resource image.
        /// </summary>
        public Icon Icon
        {
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
            get
            {
                if (_icon != null)
                {
                    return _icon;
                }

                Bitmap bitmap = new Bitmap(LyncImage);
                // The icon is built once and cached. The bitmap can be disposed after GetHicon
                // because the icon uses its own handle.
                _icon = Icon.FromHandle(bitmap.GetHicon());
                bitmap.Dispose();
                return _icon;
            }
        }

        public int ImageListOffset
        {
            get { return _imageListOffset; }
            set { _imageListOffset = value; }
        }

        /// <summary>
        /// Writes the same flag that RaiseCallEvent and the drop methods maintain, so a host write
        /// can be overwritten by the next call event.
        /// </summary>
        public bool IsCallActive
        {
            get { return _callActive; }
            set { _callActive = value; }
        }

        public bool IsCallingOut
        {
            get { return _isCallingOut; }
            set { _isCallingOut = value; }
        }

        /// <summary>
        /// The getter always reports false, and any assignment throws NotImplementedException. The
        /// next three properties follow the same pattern.
        /// </summary>
        public bool IsChat2010Enabled
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsChat2013Enabled
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsConsultiveTransferCallActive
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public bool IsDefaultInterface
        {
            get { return _pluginIsDefault; }
            set { _pluginIsDefault = value; }
        }
        
        public bool IsReadyToExecuteConsultativeTransfer
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotImplementedException();
            }
        }        

        public string LogFileLocation
        {
            get
            {
                return _logFileLocation;
            }
            set
            {
                _logFileLocation = value;
            }
        }

        /// <summary>
        /// Loaded from the embedded resource named below on the first read. Later reads return the
        /// cached bitmap.
        /// </summary>
        public Image LyncImage
        {
            get
            {
                if (_lyncImage != null)
                {
                    return _lyncImage;
                }


                if (imageStream == null)
                {
                    imageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.SIPClientWrapper.Resources.sdk_icon.ico");
                }
                // The image is scaled to 16x16 and cached after the first read.
                _lyncImage = new Bitmap(Image.FromStream(imageStream), new Size(16, 16));
                return _lyncImage;
            }
        }

        /// <summary>
        /// The handle range is fixed. Both range setters throw NotImplementedException.
        /// </summary>
        public int MaximumCallHandleValue
        {
            get
            {
                return _maximumCallHandle;
            }
            set
            {
                throw new NotImplementedException("Not meant to be");
            }

        }

        public int MinimumCallHandleValue
        {
            get
            {
                return _minimumCallHandle;
            }
            set
            {
                throw new NotImplementedException("Not meant to be");
            }
        }

        public string PluginActionName
        {
            get
            {
                return "SIP call";
            }
        }

        /// <summary>
        /// The value is written only when it differs. There is no other side effect, such as a
        /// state event.
        /// </summary>
        public string PluginFailedReason
        {
            get
            {
                return _pluginFailedReason;
            }
            set
            {
                if (_pluginFailedReason != value)
                {
                    _pluginFailedReason = value;
                }
            }
        }

        /// <summary>
        /// Falls back to the executing assembly's location whenever the stored value is null or
        /// empty, for example after the host sets an empty string.
        /// </summary>
        public string PluginLocation
        {
            get
            {
                if (string.IsNullOrEmpty(_pluginLocation))
                {
                    _pluginLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                }
                return _pluginLocation;
            }
            set
            {
                _pluginLocation = value;
            }

        }

        public string PluginName
        {
            get { return "SIPClient"; }
        }

        public bool PluginReady
        {
            get
            {
                // Once an engine exists, readiness means the line is registered, and the stored
                // flag is ignored.
                if (_mySoftphoneEngineModel != null)
                {
                    return _mySoftphoneEngineModel.IsRegisterred;
                }
                return _pluginIsReady;
            }
            set
            {
                _pluginIsReady = value;
            }
        }

        public string PluginSettings
        {
            get
            {
                // The format is "location|type|disabled|default", for example
                // "loc|type|False|True". The setter reads fields 2 and 3. Because empty entries
                // are removed, an empty field shifts these indices.
                return PluginLocation + "|" + PluginTypeName + "|" + _pluginIsDisabled.ToString() + "|" + IsDefaultInterface.ToString();
            }
            set
            {
                // Boolean.Parse accepts "True" and "False" in any case and throws FormatException
                // on other text. A value with fewer than four non-empty fields throws
                // IndexOutOfRangeException.
                string[] row = value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                _pluginIsDisabled = Boolean.Parse(row[2]);
                _pluginIsDefault = Boolean.Parse(row[3]);

            }
        }

        public string PluginShortName
        {
            get
            {
                return "SIPClient";
            }
        }

        /// <summary>
        /// The getter always returns the runtime type's full name. The setter ignores its value.
        /// </summary>
        public string PluginTypeName
        {
            get { return GetType().FullName; }
            set { }
        }


        public SupportedTransferModes SupportedTransferModes
        {
            get
            {
                return SupportedTransferModes.Telephony;
            }
        }

        public bool SupportsPresenceInfo
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns right away. Tones are sent only while the selected call is InCall, and a string
        /// passed at any other time is dropped without notice.
        /// </summary>
        [MethodName("SIP_DialDTMF")]
        public void DialDTMF(string exp)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.PluginDebugger().StartMemberDebugging(); }

            try
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(exp); }

                if (_mySoftphoneEngineModel != null && _mySoftphoneEngineModel.SelectedCall != null)
                {
                    if (_mySoftphoneEngineModel.SelectedCall.CallState == CallState.InCall)
                    {
                        // Tones are sent on a background task because each digit sleeps while its
                        // tone is held.
                        Action<string> _myAction = expression =>
                        {
                            // The lambda sends the captured exp rather than its parameter. Both
                            // hold the same string, because the task state is exp.
                            TaskSendDTMF_2(exp);
                        };
                        // The task is started and not awaited. TaskSendDTMF_2 catches its own
                        // errors, so a failure there does not reach this method.
                        System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(x => _myAction((string)x), exp);
                        t.Start();
                    }
                }

                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error(exc);
                    for (Exception iexc = exc.InnerException; iexc != null; iexc = iexc.InnerException)
                    {
                        memberDebugger.InnerError(iexc);
                    }
                    memberDebugger.LastException = exc;
                }
                if (Debugger.ThrowOnException) { throw exc; }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Runs on a background task and sends each accepted character as a start, hold and stop of
        /// one tone, one after another on the selected call.
        /// </summary>
        [MethodName("SIP_TaskSendDTMF_2")]
        private void TaskSendDTMF_2(string exp)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.PluginDebugger().StartMemberDebugging(); }

            try
            {
                // Only 0-9, uppercase A-D, * and # produce tones. Every other character, including
                // lowercase letters, is skipped.
                char[] exparray = exp.ToCharArray();
                // The starting value is never sent, because every character is either matched to a
                // tone or skipped before use.
                var myEvent = DtmfNamedEvents.Pound;
                var stop = -1;

                foreach (char c in exparray)
                {
                    switch (c)
                    {
                        case '0':
                            myEvent = DtmfNamedEvents.Number0;
                            break;
                        case '1':
                            myEvent = DtmfNamedEvents.Number1;
                            break;
                        case '2':
                            myEvent = DtmfNamedEvents.Number2;
                            break;
                        case '3':
                            myEvent = DtmfNamedEvents.Number3;
                            break;
                        case '4':
                            myEvent = DtmfNamedEvents.Number4;
                            break;
                        case '5':
                            myEvent = DtmfNamedEvents.Number5;
                            break;
                        case '6':
                            myEvent = DtmfNamedEvents.Number6;
                            break;
                        case '7':
                            myEvent = DtmfNamedEvents.Number7;
                            break;
                        case '8':
                            myEvent = DtmfNamedEvents.Number8;
                            break;
                        case '9':
                            myEvent = DtmfNamedEvents.Number9;
                            break;
                        case 'A':
                            myEvent = DtmfNamedEvents.NumberA;
                            break;
                        case 'B':
                            myEvent = DtmfNamedEvents.NumberB;
                            break;
                        case 'C':
                            myEvent = DtmfNamedEvents.NumberC;
                            break;
                        case 'D':
                            myEvent = DtmfNamedEvents.NumberD;
                            break;
                        case '*':
                            myEvent = DtmfNamedEvents.Star;
                            break;
                        case '#':
                            myEvent = DtmfNamedEvents.Pound;
                            break;

                        case '$':
                        case '%':
                        case '&':
                        case '\'':
                        case '(':
                        case ')':
                        case '+':
                        case ',':
                        case '-':
                        case '.':
                        case '/':
                        // The listed punctuation falls through to default and is skipped like
                        // every other character. For example, "+49 (30) 12" sends 4, 9, 3, 0, 1
                        // and 2.
                        default: continue;
                    }

                    // The hold and stop happen only when starting the tone returns true. A refused
                    // digit is skipped without a pause.
                    var start = _mySoftphoneEngineModel.SelectedCall.StartDTMFSignal(myEvent);

                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(myEvent + " -> " + start); }

                    if (start == true)
                    {
                        // < PAUSE

                        var isDtmfDelay = CallController.GetLocalSettingValue("dtmfDelay");
                        if(Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("local setting dtmfDelay : " + isDtmfDelay); }

                        // Each tone is held for "dtmfDelay" milliseconds, or 1500 if that setting
                        // is missing or not numeric. For example, "12#" with the default delay
                        // takes about 4.5 seconds.
                        if (!string.IsNullOrEmpty(isDtmfDelay))
                        {
                            // TryParse overwrites the 1500 with 0 on failure, which is why the
                            // failure branch below sleeps 1500 explicitly.
                            var isDtmfDelayInt = 1500;
                            var res = int.TryParse(isDtmfDelay, out isDtmfDelayInt);
                            if (res)
                            {
                                // For example, "300" holds each tone for 300 milliseconds. A
                                // negative value other than -1 throws ArgumentOutOfRangeException,
                                // and the catch below ends the remaining digits.
                                Thread.Sleep(TimeSpan.FromMilliseconds(isDtmfDelayInt)); // < PAUSE
                            }
                            else
                            {
                                Thread.Sleep(TimeSpan.FromMilliseconds(1500)); // < PAUSE
                            }
                        }
                        else
                        {
                            Thread.Sleep(TimeSpan.FromMilliseconds(1500)); // < PAUSE
                        }

                        // The call is checked again because it may have ended during the pause.
                        if (_mySoftphoneEngineModel != null && _mySoftphoneEngineModel.SelectedCall != null)
                        {
                            // stop keeps the result of the last stop request. It is only logged.
                            stop = _mySoftphoneEngineModel.SelectedCall.StopDTMFSignal(myEvent);
                        }
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(myEvent + " ---> " + stop); }
                    }
                }

                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error(exc);
                    for (Exception iexc = exc.InnerException; iexc != null; iexc = iexc.InnerException)
                    {
                        memberDebugger.InnerError(iexc);
                    }
                    memberDebugger.LastException = exc;
                }
                if (Debugger.ThrowOnException) { throw exc; }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Sends one tone held for a fixed 500 milliseconds. The stop argument is only overwritten
        /// and logged.
        /// </summary>
        [MethodName("SIP_TaskSendDTMF")]
        private void TaskSendDTMF(DtmfNamedEvents dtmfSignal, int stop)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.PluginDebugger().StartMemberDebugging(); }

            try
            {
                bool start = _mySoftphoneEngineModel.SelectedCall.StartDTMFSignal(dtmfSignal);
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(dtmfSignal + " -> " + start); }
                if (start == true)
                {
                    // < PAUSE
                    Thread.Sleep(TimeSpan.FromMilliseconds(500)); // < PAUSE
                    stop = _mySoftphoneEngineModel.SelectedCall.StopDTMFSignal(dtmfSignal);
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(dtmfSignal + " --> " + stop); }
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error(exc);
                    for (Exception iexc = exc.InnerException; iexc != null; iexc = iexc.InnerException)
                    {
                        memberDebugger.InnerError(iexc);
                    }
                    memberDebugger.LastException = exc;
                }
                if (Debugger.ThrowOnException) { throw exc; }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Returns true when the engine was asked to answer, which is not proof that a call was
        /// answered. It returns false with no engine or an unregistered line.
        /// </summary>
        [MethodName("SIP_AnswerCall")]
        public bool AnswerCall()
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.PluginDebugger().StartMemberDebugging(); }

            try
            {
                bool returnValue = false;
                if (_mySoftphoneEngineModel != null)
                {
                    if (_mySoftphoneEngineModel.IsRegisterred)
                    {
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("calling AnswerCall"); }
                        _mySoftphoneEngineModel.AnswerCall();
                        returnValue = true;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("my SoftphoneEngineModel not registerred"); }
                        returnValue = false;
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("my SoftPhoneEngineModel is null"); }
                    returnValue = false;
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return returnValue;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }


        /// <summary>
        /// For example, 1835009 is valid, while 0 and 1835007 are not.
        /// </summary>
        public bool CallHandleIsValid(int handle)
        {
            // Both bounds are inclusive.
            return (handle >= MinimumCallHandleValue) && (handle <= MaximumCallHandleValue);
        }

        public void ChangeAvailabilityToAvailable()
        {
            throw new NotImplementedException();
        }

        public void ChangeAvailabilityToBusy()
        {
            throw new NotImplementedException();
        }

        public bool ConnectTransferCallConsultative()
        {
            return false;
        }
        

        /// <summary>
        /// Always ends with a full reset. Initialize("reset") shuts the engine down, builds a new
        /// one and registers again, and its result is ignored.
        /// </summary>
        public bool DropAllCalls()
        {
            // Hangup
            try
            {
                // Both hang-up and reject are tried and any failure is ignored. Disconnected is
                // always reported, the engine is reset, and the method returns true.
                if (_mySoftphoneEngineModel != null)
                {
                    _mySoftphoneEngineModel.HangUpCall();
                    // Both are called in turn, so whichever applies to the current call takes
                    // effect. A throw from either skips the rest of this try.
                    _mySoftphoneEngineModel.RejectCall();
                }
            }
            catch
            { }
            if (OnCallStateEvent != null)
            {
                OnCallStateEvent(CallHandle, LineCallState.Disconnected);
            }
            _callActive = false;
            Initialize(new object[] { "reset" });
            return true;
        }

        [MethodName("SIP_DropCall")]
        public bool DropCall()
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }

            try
            {
                bool returnValue = true;
                // With no engine or an unregistered line the method returns false and touches
                // neither the call nor the host state.
                if (_mySoftphoneEngineModel != null && _mySoftphoneEngineModel.IsRegisterred)
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null && _mySoftphoneEngineModel.SelectedCall != null) { memberDebugger.Information(_mySoftphoneEngineModel.SelectedCall.CallID + " [" + _mySoftphoneEngineModel.SelectedCall.DialInfo.CallerID + "-" + _mySoftphoneEngineModel.SelectedCall.DialInfo.Dialed + "]"); }

                    if (_mySoftphoneEngineModel.SelectedCall != null)
                    {
                        // An incoming call that has not been answered yet is rejected rather than
                        // hung up.
                        if(_mySoftphoneEngineModel.SelectedCall.CallState == CallState.Ringing && _mySoftphoneEngineModel.SelectedCall.IsIncoming)
                        {
                            _mySoftphoneEngineModel.RejectCall();
                        } 
                        else
                        {
                            _mySoftphoneEngineModel.HangUpCall();
                        }
                    }

                    // Disconnected is reported only while a call handle is assigned.
                    if (OnCallStateEvent != null && CallHandle != 0)
                    {
                        OnCallStateEvent(CallHandle, LineCallState.Disconnected);
                    }
                    // _activeCallHandle is left as it is here. It is cleared when RaiseCallEvent
                    // handles a Disconnected event.
                    _callActive = false;
                    returnValue = true;
                }
                else
                {
                    returnValue = false;
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return returnValue;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        public bool DropConsultativeCall()
        {
            return false;
        }

        /// <summary>
        /// Builds a new setup control on every call, wired to forward translation requests to the
        /// host. It returns null if construction fails.
        /// </summary>
        [MethodName("SIP_GetConfigControl")]
        public IPluginConfiguration GetConfigControl()
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            string mm_msg = "";
            IPluginConfiguration returnValue = null;
            try
            {
                // INITIAL SETTINGS OF SETUP WINDOW
                ucSIPClientPlugin SIPClientSetupCont = new ucSIPClientPlugin(this);
                // The setup control's translation requests go through isp_OnTranslationRequest to
                // this plug-in's own OnTranslationRequest subscribers.
                SIPClientSetupCont.OnTranslationRequest += isp_OnTranslationRequest;
                returnValue = SIPClientSetupCont;
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    if (returnValue != null)
                    {
                        mm_msg = "finished with " + returnValue.ToString();
                    }
                    else
                    {
                        mm_msg = "finished with returnValue of NULL";
                    }
                }
                return returnValue;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    if (returnValue != null)
                    {
                        mm_msg = "ExceptionHandling returning defaultValue of ";
                    }
                    else
                    {
                        mm_msg = "ExceptionHandling returning defaultValue of null";
                    }
                }
                return null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(mm_msg); }
            }
        }

        public PresenceInfoState GetPresenceInfo(string inContact)
        {
            return PresenceInfoState.Unavailable;
        }

        public ISetupPlugin GetSetupPlugin()
        {
            throw new NotImplementedException("No Setup Plugin for SIP Client");
        }

        /// <summary>
        /// Returns true once a hold was requested on a connected call, and false in every other
        /// case.
        /// </summary>
        public bool HoldCall()
        {
            if (_mySoftphoneEngineModel == null) { return false; }
            if (_mySoftphoneEngineModel.SelectedCall == null) { return false; }
            // Only a call that is connected can be put on hold.
            if (_mySoftphoneEngineModel.SelectedCall.CallState == CallState.InCall)
            {
                _mySoftphoneEngineModel.SelectedCall.Hold();
                return true;
            }
            return false;

        }

        /// <summary>
        /// Used by the host at start-up, by the renew timer for recovery, and by DropAllCalls and
        /// MakeCall for a full reset. It returns true when setup finished without an exception,
        /// whether or not registration was attempted.
        /// </summary>
        [MethodName("SIP_Initialize")]
        public bool Initialize(object[] param)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            string mm_msg = "";
            bool returnValue = false;

            try
            {

                // "reset" shuts the engine down and then falls through to the setup below, which
                // builds a new engine because the field is null after ShutDown. "audio" rebuilds
                // only the media instance and returns early. A null param or any other first value
                // skips both and just builds the engine if needed, then registers.
                if ((_mySoftphoneEngineModel != null) && (param != null) && (param[0].ToString().CompareTo("reset") == 0))
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("reset -> Shutdown()"); }
                    ShutDown();
                }
                else if ((_mySoftphoneEngineModel != null) && (param != null) && (param[0].ToString().CompareTo("audio") == 0))
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("WARNING: reset just audio)"); }
                    try
                    {
                        // The old media instance is destroyed before a new one is created, so only
                        // one exists at a time.
                        _mySoftphoneEngineModel.DestroyMediaInstance();
                        _mySoftphoneEngineModel.CreateMediaInstance();
                    }
                    catch (Exception exc_media_create)
                    {
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error("mySoftphoneEnginmodel media destroy & creation failed: " + exc_media_create.Message, exc_media_create); }
                    }

                    // The result of the audio rebuild is whether the microphone came up
                    // initialized. A failed destroy or create is only logged, so this check is the
                    // real outcome.
                    if (_mySoftphoneEngineModel.MediaHandlers.MicrophoneProp != null)
                    {
                        return _mySoftphoneEngineModel.MediaHandlers.MicrophoneProp.Initialized;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error("audio - Microphone is null"); }
                        return false;
                    }
                }


                // read from config file / local config file 
                int localPort = SIPClientConfigClassInstance.SipServerPort;
                // The RTP port range and the local SIP port come from the config on every call,
                // but they reach the engine only when a new one is built below.
                int rtpPortMin = SIPClientConfigClassInstance.RTPPortMin;
                int rtpPortMax = SIPClientConfigClassInstance.RTPPortMax;
                List<Ozeki.Media.CodecInfo> audiocodecs = SIPClientConfigClassInstance.Audiocodecs;                

                // An existing engine is reused as it is, so changed credentials or ports take
                // effect only after a reset has cleared the field.
                if (_mySoftphoneEngineModel == null)
                {
                    _mySoftphoneEngineModel = new SoftphoneEngine(SIPClientConfigClassInstance.Username, SIPClientConfigClassInstance.AuthRegisterName, SIPClientConfigClassInstance.Password, SIPClientConfigClassInstance.Domain,
                        SIPClientConfigClassInstance.Microphone, SIPClientConfigClassInstance.Speaker, SIPClientConfigClassInstance.Proxy,
                        SIPClientConfigClassInstance.TransportTypeValue,  SIPClientConfigClassInstance.SRTPModeValue, SIPClientConfigClassInstance.AutoDetectNAT, SIPClientConfigClassInstance.NatTraversalTypeValue, SIPClientConfigClassInstance.StunServer, SIPClientConfigClassInstance.StunServerUsername, SIPClientConfigClassInstance.StunServerPassword, localPort, rtpPortMin, rtpPortMax, audiocodecs,
                        SIPClientConfigClassInstance.RegisterDomain, SIPClientConfigClassInstance.UseDomain, SIPClientConfigClassInstance.PlayRingBack);
                }

                // The local IP is refreshed on every call, including for a reused engine.
                _mySoftphoneEngineModel.LocalIP = Ozeki.VoIP.SoftPhoneFactory.GetLocalIP();
                // Handlers are removed before they are added, so repeated Initialize calls on the
                // same engine never attach a handler twice.
                _mySoftphoneEngineModel.IncomingCall -= _mySoftphoneEngineModel_IncomingCall;
                _mySoftphoneEngineModel.PhoneLineStateChanged -= _mySoftphoneEngineModel_PhoneLineStateChanged;
                _mySoftphoneEngineModel.PhoneCallStateChanged -= _mySoftphoneEngineModel_PhoneCallStateChanged;
                _mySoftphoneEngineModel.IncomingCall += _mySoftphoneEngineModel_IncomingCall;
                _mySoftphoneEngineModel.PhoneLineStateChanged += _mySoftphoneEngineModel_PhoneLineStateChanged;
                _mySoftphoneEngineModel.PhoneCallStateChanged += _mySoftphoneEngineModel_PhoneCallStateChanged;
                // ShutDown removes the ringing tick handler, so it is attached again here, under
                // the same positive-interval condition as in the constructor.
                if (_ringingTimer.Interval.Ticks > 0)
                {
                    _ringingTimer.Tick -= _ringingTimer_Tick;
                    _ringingTimer.Tick += _ringingTimer_Tick;
                }
                
                // Registration is attempted only when both domain and username are set. Without
                // them Initialize still returns true, but the line stays unregistered.
                if (!string.IsNullOrEmpty(SIPClientConfigClassInstance.Domain) && !string.IsNullOrEmpty(SIPClientConfigClassInstance.Username))
                {
                    // Registration runs asynchronously. Its outcome arrives later through
                    // PhoneLineStateChanged, which starts the renew or response timer.
                    _mySoftphoneEngineModel.RegisterPhoneLine();
                }
                returnValue = true;

                if (Debugger.DebuggingIsActive && memberDebugger != null) { mm_msg = "finished with " + returnValue; }
                return returnValue;
            }
            catch (Ozeki.Common.MediaException media_ex)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error("MediaException : " + media_ex.Message);
                    memberDebugger.Error(media_ex);
                    mm_msg = "MediaExceptionHandling returning defaultValue of " + mm_msg;
                }

                // For example, a MediaException with message "no device" gives CurrentState
                // "FAILED: MediaException: no device". The host sees this state before the error
                // event.
                CurrentState = "FAILED: MediaException: " + media_ex.Message;
                // OnError is raised on a thread-pool task, so Initialize returns false before the
                // host handles the error. Handlers can run off the UI thread.
                System.Threading.Tasks.Task.Run(new Action(() =>
                {
                    OnError?.Invoke(this, true, media_ex.Message, media_ex);
                }));

                returnValue = false;
                return returnValue;
            }
            catch (Ozeki.Common.VoIPException voip_ex)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error("VoIPException : " + voip_ex.Message);
                    memberDebugger.Error(voip_ex);
                    mm_msg = "VoIPExceptionHandling returning defaultValue of " + mm_msg;
                }

                // The VoIPException and LicenseException blocks follow the same pattern as the
                // media block: state text, error on a task, then false.
                CurrentState = "FAILED: VoIPException: " + voip_ex.Message;
                System.Threading.Tasks.Task.Run(new Action(() =>
                {
                    OnError?.Invoke(this, true, voip_ex.Message, voip_ex);
                }));

                returnValue = false;
                return returnValue;
            }
            catch (Ozeki.Common.LicenseException lic_ex)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error("LicenseException : " + lic_ex.Message);
                    memberDebugger.Error(lic_ex);
                    mm_msg = "LicenseExceptionHandling returning defaultValue of " + mm_msg;
                }

                CurrentState = "FAILED: LicenseException: " + lic_ex.Message;
                System.Threading.Tasks.Task.Run(new Action(() =>
                {
                    OnError?.Invoke(this, true, lic_ex.Message, lic_ex);
                }));

                returnValue = false;
                return returnValue;
            }
            catch (Exception general_ex)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error("General_ex : " + general_ex.Message);
                    memberDebugger.Error(general_ex);
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { mm_msg = "ExceptionHandling returning defaultValue of " + mm_msg; }

                // This catch handles every other failure, including a missing config instance or a
                // null param entry.
                CurrentState = "FAILED: " + general_ex.Message;
                System.Threading.Tasks.Task.Run(new Action(() =>
                {
                    OnError?.Invoke(this, true, general_ex.Message, general_ex);
                }));

                returnValue = false;
                return returnValue;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(mm_msg); }
            }

        }

        /// <summary>
        /// Only logs the changed property name. Nothing in the plug-in's state depends on it.
        /// </summary>
        [MethodName("SIP_PropertyChanged")]
        private void _mySoftphoneEngineModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.PluginDebugger().StartMemberDebugging(); }
            try
            {
                if (e != null && Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(e.PropertyName); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error(exc);
                    for (Exception iexc = exc.InnerException; iexc != null; iexc = iexc.InnerException)
                    {
                        memberDebugger.InnerError(iexc);
                    }
                    memberDebugger.LastException = exc;
                    memberDebugger.Information("ExceptionHandling returning");
                }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Reports the shared active flag, with no check against the engine.
        /// </summary>
        public bool LineBusy()
        {
            return _callActive;
        }

        /// <summary>
        /// Returns false with no engine. Otherwise it returns whatever the engine reports for the
        /// request.
        /// </summary>
        public bool SetDND(bool flagParameter)
        {
            return MySoftphoneEngineModel != null && MySoftphoneEngineModel.SetDND(flagParameter);
        }

        public bool GetDND()
        {
            return MySoftphoneEngineModel != null && MySoftphoneEngineModel.GetDND();
        }

        /// <summary>
        /// Returns true once the engine was asked to dial. It returns false for a null or empty
        /// target, a missing engine, an unregistered line or an exception.
        /// </summary>
        [MethodName("SIP_MakeCall")]
        public bool MakeCall(string targetIdentifier)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            string mm_msg = "";
            bool returnValue = false;
            try
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("param: " + targetIdentifier); }
                if (_mySoftphoneEngineModel != null && !string.IsNullOrEmpty(targetIdentifier))
                {
                    if (_mySoftphoneEngineModel.IsRegisterred)
                    {
                        if (BeforeDial != null)
                        {
                            // BeforeDial is skipped for targets containing ':', so URI-style
                            // targets are dialed unchanged.
                            if (!targetIdentifier.Contains(":"))
                            {
                                // The host may rewrite the number. For example, a local-area
                                // prefix could be added, and the rewritten value is what gets
                                // dialed.
                                targetIdentifier = BeforeDial(this, targetIdentifier);
                            }
                        }
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("dial " + targetIdentifier); }
                        // Call events for this dial arrive later through PhoneCallStateChanged,
                        // which adopts the call and raises Dialtone.
                        _mySoftphoneEngineModel.Dial(targetIdentifier, CallType.Normal);
                        returnValue = true;
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("SIP softphone not registerred - reinitialize"); }
                        // While unregistered, the call is not placed. DropAllCalls resets and
                        // re-initializes the engine, and false is returned.
                        DropAllCalls();
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("Can not dial."); }
                    returnValue = false;
                }

                if (Debugger.DebuggingIsActive && memberDebugger != null) { mm_msg = "finished with " + returnValue.ToString(); }
                return returnValue;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { mm_msg = "ExceptionHandling returning defaultValue of "; }
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(mm_msg); }
            }
        }

        /// <summary>
        /// Turns one line state into host events and keeps _activeCallHandle and _callActive in
        /// step.
        /// </summary>
        [MethodName("SIP_RaiseCallEvent")]
        public void RaiseCallEvent(LineCallState lineCallState)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            try
            {

                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(lineCallState.ToString() + " with _activeCallHandle:" + _activeCallHandle); }

                // A handle is assigned lazily on the first event and is cleared again on
                // Disconnected.
                if (_activeCallHandle == 0)
                {
                    // 1835008 + 1 = 1835009. Because Disconnected resets the handle to 0, every
                    // call gets this same value.
                    _activeCallHandle = MinimumCallHandleValue + 1;
                }

                if (lineCallState == LineCallState.Offering)
                {
                    _callActive = true;
                    // Offering marks the call active before the host is told about it.
                    OnCallStateEvent(_activeCallHandle, LineCallState.Offering);
                }

                if (lineCallState == LineCallState.Disconnected)
                {
                    OnCallStateEvent(_activeCallHandle, LineCallState.Disconnected);
                    // The handle is cleared after the host is told, so the Disconnected event
                    // still carries the call's handle.
                    _activeCallHandle = 0;
                    _callActive = false;
                }

                // Dialtone and Dialing go to the host through AppNewCall, not OnCallStateEvent.
                // The call only counts as active if someone listens to AppNewCall.
                if ((lineCallState == LineCallState.Dialtone) || (lineCallState == LineCallState.Dialing))
                {
                    if (AppNewCall != null)
                    {
                        AppNewCall(CallHandle);
                        _callActive = true;
                    }
                }
                else if (lineCallState != LineCallState.Offering && lineCallState != LineCallState.Disconnected)
                {
                    // Every other state, such as Connected, goes through OnCallStateEvent with the
                    // current handle.
                    OnCallStateEvent(CallHandle, lineCallState);
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished with _activeCallHandle:" + _activeCallHandle + " _callActive:" + _callActive); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Sends caller and callee details for the current host handle. The last two arguments to
        /// the host are always null.
        /// </summary>
        [MethodName("SIP_RaiseCallInfoEvent")]
        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string calleeFullName)
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.PluginDebugger().StartMemberDebugging(); }
            try
            {
                string param = "this.CallHandle:" + CallHandle + ", callerNumber: " + callerNumber + ", callerFullName:" + callerFullName + ", calleeNumber:" + calleeNumber + ", calleeFullName:" + calleeFullName;
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information(param); }
                OnCallStateInfoEvent(CallHandle, callerNumber, callerFullName, calleeNumber, calleeFullName, null, null);
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;

            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Error(exc); }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }

                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        public bool RequestTransferCallConsultative(string target)
        {
            return false;
        }

        /// <summary>
        /// Leaves the plug-in with no engine. A later Initialize builds and registers a fresh one.
        /// </summary>
        [MethodName("SIP_ShutDown")]
        public void ShutDown()
        {
            IDebugger memberDebugger = null;
            if (Debugger.DebuggingIsActive) { memberDebugger = Debugger.UserDebugger.StartMemberDebugging(); }
            try
            {
                if (_mySoftphoneEngineModel != null)
                {
                    // Handlers and timers are detached before the line is removed, so no engine
                    // event reaches this wrapper during teardown.
                    _mySoftphoneEngineModel.IncomingCall -= _mySoftphoneEngineModel_IncomingCall;
                    _mySoftphoneEngineModel.PhoneLineStateChanged -= _mySoftphoneEngineModel_PhoneLineStateChanged;
                    _mySoftphoneEngineModel.PhoneCallStateChanged -= _mySoftphoneEngineModel_PhoneCallStateChanged;
                    // unregister timers
                    _ringingTimer.Stop();
                    _ringingTimer.Tick -= _ringingTimer_Tick;

                    // The renew timer is only stopped and keeps its handler. It starts again at
                    // the next RegistrationSucceeded.
                    _registrationRenewTimer.Stop();
                    _registrationResponseTimer.Stop();
                    _registrationResponseTimer.Tick -= _registrationResponseTimer_Tick;

                    // The line is removed before the engine is disposed, and the field is cleared
                    // so Initialize builds a fresh engine.
                    _mySoftphoneEngineModel.RemovePhoneLine();
                    _mySoftphoneEngineModel.Dispose();
                    _mySoftphoneEngineModel = null;
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("finished"); }
                return;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null)
                {
                    memberDebugger.Error(exc);
                    for (Exception iexc = exc.InnerException; iexc != null; iexc = iexc.InnerException)
                    {
                        memberDebugger.InnerError(iexc);
                    }
                    memberDebugger.LastException = exc;
                }
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.Information("ExceptionHandling returning"); }
                return;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && memberDebugger != null) { memberDebugger.StopMemberDebugging(); }
            }
        }

        /// <summary>
        /// Returns true once the transfer was requested on the selected call, and false without an
        /// engine, registration or selected call.
        /// </summary>
        public bool TransferCallBlind(string target)
        {
            if (_mySoftphoneEngineModel != null)
            {
                // A blind transfer needs a registered line and a selected call.
                if(_mySoftphoneEngineModel.IsRegisterred && _mySoftphoneEngineModel.SelectedCall != null)
                {
                    _mySoftphoneEngineModel.BlindTransfer(target);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// LocalHeld is the state HoldCall leads to. A call held by the other party is not resumed
        /// here.
        /// </summary>
        public bool UnHoldCall()
        {
            if (_mySoftphoneEngineModel == null) { return false; }
            if (_mySoftphoneEngineModel.SelectedCall == null) { return false; }
            // Only a call that was put on hold locally can be resumed.
            if (_mySoftphoneEngineModel.SelectedCall.CallState == CallState.LocalHeld)
            {
                _mySoftphoneEngineModel.SelectedCall.Unhold();
                return true;
            }
            return false;
        }

        /// <summary>
        /// During a call this toggles recording: it stops a running recording, or otherwise starts
        /// one. Outside a call it only stops, and only when the filename is empty.
        /// </summary>
        public void RecordCall(string filename)
        {
            if (_mySoftphoneEngineModel != null)
            {
                if (_mySoftphoneEngineModel.SelectedCall != null)
                {
                    if(_mySoftphoneEngineModel.SelectedCall.CallState == CallState.InCall)
                    {
                        // Stopping hands the stored file name to the end event, not the filename
                        // argument.
                        if(_mySoftphoneEngineModel.MediaHandlers.IsRecording) { _mySoftphoneEngineModel.MediaHandlers.StopWavRecording(); 
                            CallRecordingEndedEvent?.Invoke(recordedfilename);
                        }
                        else
                        {
                            string filenameout;
                            // The engine returns the real file name through the out parameter.
                            // This can differ from the one requested, for example through a
                            // directory or extension it adds.
                            _mySoftphoneEngineModel.MediaHandlers.StartWavRecording(filename, out filenameout);
                            // The engine may return a different file name than the one requested.
                            // The returned name is kept for the end event.
                            recordedfilename = filenameout;
                            CallRecordingStartedEvent?.Invoke(filenameout);
                        }
                    }
                    else
                    {
                        // call not in progress -> just stop
                        if (string.IsNullOrEmpty(filename) && _mySoftphoneEngineModel.MediaHandlers.IsRecording)
                        {
                            _mySoftphoneEngineModel.MediaHandlers.StopWavRecording();
                            CallRecordingEndedEvent?.Invoke(recordedfilename);
                        }
                    }
                }

            }
        }
#endregion


        

    }

}
