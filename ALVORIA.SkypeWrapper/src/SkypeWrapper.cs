/*
 * Bridges the desktop Skype client's singleton to the host's line plug-in contract. Initialize
 * subscribes to the client's call-status event and attaches. From then on Client_CallStatusChanged
 * follows one current call, maps client statuses onto the plug-in's CallStatus and the host's
 * LineCallState, and raises the host's events with a handle moved into this plug-in's range. Call
 * actions go through Try, which needs a current call and turns an InvalidOperationException into a
 * log entry and false. Do-not-disturb is a local flag; its only effect on calls is that ringing
 * ones are refused.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using ALVORIA.PluginInterfaces.Interfaces;
using SkypeApi;

namespace ALVORIA.SkypeWrapper
{
    /// <summary>
    /// Line plug-in that places and takes calls through the Skype client running on the desktop;
    /// each change of a client call's status is reported to the host as a line call state.
    /// </summary>
    public class SkypeWrapper : ILinePlugin
    {
        private readonly IKDTeleHandler callController;
        /// <summary>
        /// The one call followed, or null for none, when CallHandle is 0; while it is set, status
        /// changes of other client calls are ignored.
        /// </summary>
        private Call currentCall;
        private CallStatus currentStatus = CallStatus.Disconnected;
        private bool dnd;
        /// <summary>
        /// Defaults to this assembly's file path; the host may overwrite it through PluginLocation.
        /// </summary>
        private string pluginLocation = Assembly.GetExecutingAssembly().Location;

        public SkypeWrapper(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            callController = inCallController;
            Disabled = false;
            IsDefaultInterface = false;
        }

        /// <summary>
        /// True when the Skype client's interface can be reached.
        /// </summary>
        public static bool CheckOCXRegistered() => SkypeClient.Instance.IsRunning;

        #region events
        public event CallRecordingHandler CallRecordingEndedEvent;
        public event PluginNumberProcessing BeforeDial;
        public event LocalizedStringRequest OnTranslationRequest;
        public event NewCallEventHandler AppNewCall;
        public event CallStateEventHandler OnCallStateEvent;
        public event CallStateInfoEventHandler OnCallStateInfoEvent;
        public event WrapperErrorEventHandler OnError;
        public event LogEventHandler OnLog;
        public event NotifyEventHandler OnUserNotify;
        public event PluginStateChangedEventHandler OnPluginStateChanged;
        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;
        #endregion events

        #region information about plugin
        public bool IsDefaultInterface { get; set; }
        public SupportedTransferModes SupportedTransferModes => SupportedTransferModes.BlindTransfer;
        public bool SupportsPresenceInfo => false;
        /// <summary>
        /// Ready only while attached to the client; MakeCall checks this before dialling.
        /// </summary>
        public bool PluginReady => SkypeClient.Instance.Attached;
        public string PluginFailedReason => PluginReady ? string.Empty : "The Skype client is not running or refused the plugin.";
        public string DisplayName => "Skype";
        public string PluginName => "SkypePlugin";
        public string PluginShortName => "Skype";
        public string PluginActionName => "Skype - Make Call";
        public bool Disabled { get; set; }
        public string LogFileLocation { get; set; } = string.Empty;
        public Icon Icon => SkypeRessourceController.GetIcon("skypeicon");
        public Image LyncImage => SkypeRessourceController.GetImage("skype");
        public string CurrentState => currentStatus.ToString();
        public string PluginLocation { get => pluginLocation; set => pluginLocation = value; }
        public string PluginTypeName { get; set; } = typeof(SkypeWrapper).FullName;
        public int ImageListOffset { get; set; }

        /// <summary>
        /// location|type|disabled|default, as the host stores it.
        /// </summary>
        public string PluginSettings
        {
            // Example: with location a.dll and the defaults this gives
            // "a.dll|ALVORIA.SkypeWrapper.SkypeWrapper|False|False".
            get { return PluginLocation + "|" + PluginTypeName + "|" + Disabled + "|" + IsDefaultInterface; }
            set
            {
                // Only parts 2 and 3 are read; location and type are kept. Empty parts are dropped
                // before indexing, so all four parts must be non-empty for the flags to land at 2
                // and 3.
                string[] setting = value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                Disabled = bool.Parse(setting[2]);
                IsDefaultInterface = bool.Parse(setting[3]);
            }
        }
        #endregion information about plugin

        #region call handling
        public bool CallActive => currentCall != null;
        public bool IsCallActive => CallActive;
        /// <summary>
        /// Example: client call id 5 gives 0x000C0000 + 5 = 0x000C0005, inside the range
        /// CallHandleIsValid accepts.
        /// </summary>
        public int CallHandle => currentCall == null ? 0 : currentCall.Id + MinimumCallHandleValue;
        public int MinimumCallHandleValue { get; set; } = 0x000C0000;
        public int MaximumCallHandleValue { get; set; } = 0x000CFFFF;
        public bool IsCallingOut { get; set; }
        public bool IsConsultiveTransferCallActive { get; set; }
        public bool IsReadyToExecuteConsultativeTransfer { get; set; }
        public bool IsChat2013Enabled { get; set; }
        public bool IsChat2010Enabled { get; set; }

        public bool Initialize(object[] param)
        {
            try
            {
                // Unsubscribing first keeps a repeated Initialize from adding the handler twice.
                SkypeClient.Instance.CallStatusChanged -= Client_CallStatusChanged;
                SkypeClient.Instance.CallStatusChanged += Client_CallStatusChanged;
                SkypeClient.Instance.Attach();
                return true;
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, false, PluginFailedReason, ex);
                return false;
            }
            finally
            {
                // The host hears of the state change whether attaching worked or threw.
                OnPluginStateChanged?.Invoke();
            }
        }

        public void ShutDown()
        {
            // Only stops following client calls; the client attachment is left as it is.
            SkypeClient.Instance.CallStatusChanged -= Client_CallStatusChanged;
        }

        public bool MakeCall(string targetIdentifier)
        {
            // Refused while a call is followed or the client is not attached; a BeforeDial handler
            // may rewrite the number first.
            if (CallActive || !PluginReady)
                return false;
            string number = BeforeDial != null ? BeforeDial(this, targetIdentifier) : targetIdentifier;
            IsCallingOut = true;
            SkypeClient.Instance.PlaceCall(number);
            return true;
        }

        public bool SetDND(bool flag) { dnd = flag; return true; }
        public bool GetDND() => dnd;
        public bool AnswerCall() => Try(() => currentCall.Answer());
        public bool DropCall() => Try(() => currentCall.Finish());
        public bool HoldCall() => Try(() => currentCall.Hold());
        public bool UnHoldCall() => Try(() => currentCall.Resume());
        public void RecordCall(string name) { }
        /// <summary>
        /// Copies the active calls to a list before finishing them. Try only acts while a call is
        /// followed, so with none followed a non-empty list gives false; All stops at the first
        /// false and gives true for an empty list.
        /// </summary>
        public bool DropAllCalls() => SkypeClient.Instance.ActiveCalls.ToList().All(c => Try(c.Finish));
        public bool CallHandleIsValid(int handle) => handle >= MinimumCallHandleValue && handle <= MaximumCallHandleValue;
        public bool LineBusy() => CallActive;
        /// <summary>
        /// Busy and available only switch the local do-not-disturb flag.
        /// </summary>
        public void ChangeAvailabilityToBusy() => dnd = true;
        public void ChangeAvailabilityToAvailable() => dnd = false;
        public bool TransferCallBlind(string target) => Try(() => currentCall.Transfer(target));
        public bool RequestTransferCallConsultative(string target) => false;
        public bool ConnectTransferCallConsultative() => false;
        public bool DropConsultativeCall() => false;
        public PresenceInfoState GetPresenceInfo(string inContact) => PresenceInfoState.NotSupported;
        public void DialDTMF(string expr) => Try(() => currentCall.SendDtmf(expr));

        /// <summary>
        /// False with no followed call; an InvalidOperationException from the client is logged
        /// through OnLog and turned into false, while other exceptions reach the caller.
        /// </summary>
        private bool Try(Action action)
        {
            if (currentCall == null)
                return false;
            try
            {
                action();
                return true;
            }
            catch (InvalidOperationException ex)
            {
                OnLog?.Invoke(this, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Follows the client's calls: a new one is announced to the host (a ringing one as offered
        /// first, so the host takes it as incoming), a call that rings while do-not-disturb is set
        /// is refused.
        /// </summary>
        private void Client_CallStatusChanged(Call call, SkypeApi.CallStatus status)
        {
            // Once a call is followed, events of other calls are dropped, so a second ringing call
            // is neither announced nor refused.
            if (currentCall != null && call != currentCall)
                return;
            switch (status)
            {
                case SkypeApi.CallStatus.Ringing:
                    // With do-not-disturb on, a ringing call is finished at once and never reaches
                    // the host.
                    if (dnd)
                    {
                        call.Finish();
                        return;
                    }
                    // currentCall is set before any event, so the events below carry the new
                    // call's handle.
                    currentCall = call;
                    currentStatus = CallStatus.OnOffering;
                    RaiseCallEvent(LineCallState.Offering);
                    AppNewCall?.Invoke(CallHandle);
                    RaiseCallInfoEvent(call.PartnerHandle, call.PartnerDisplayName, null, null);
                    break;
                case SkypeApi.CallStatus.Routing:
                    currentCall = call;
                    currentStatus = CallStatus.Dialing;
                    // An outgoing call is announced before its Dialing state, with the partner
                    // given as callee.
                    AppNewCall?.Invoke(CallHandle);
                    RaiseCallInfoEvent(null, null, call.PartnerHandle, call.PartnerDisplayName);
                    RaiseCallEvent(LineCallState.Dialing);
                    break;
                case SkypeApi.CallStatus.InProgress:
                    currentStatus = CallStatus.OnConnected;
                    RaiseCallEvent(LineCallState.Connected);
                    break;
                case SkypeApi.CallStatus.OnHold:
                    currentStatus = CallStatus.OnHold;
                    RaiseCallEvent(LineCallState.LINECALLSTATE_ONHOLD);
                    break;
                default:
                    // Any other status ends the call. Example: an incoming call ending with a
                    // status other than Finished counts as OfferedCallDropped, while Finished or
                    // any outgoing call gives Disconnected.
                    currentStatus = call.Incoming && status != SkypeApi.CallStatus.Finished ? CallStatus.OfferedCallDropped : CallStatus.Disconnected;
                    // Disconnected is raised before currentCall is cleared, so the event still
                    // carries the call's handle.
                    RaiseCallEvent(LineCallState.Disconnected);
                    currentCall = null;
                    IsCallingOut = false;
                    break;
            }
        }
        #endregion call handling

        #region Mandatory methods
        public IPluginConfiguration GetConfigControl()
        {
            var control = new ucSkypePlugin(this);
            // The page's translation requests go to the host; with no host handler the text comes
            // back unchanged.
            control.OnTranslationRequest += (name, text) => OnTranslationRequest != null ? OnTranslationRequest(name, text) : text;
            return control;
        }

        public ISetupPlugin GetSetupPlugin() => new ucSkypeSelector(PluginLocation, PluginTypeName);

        /// <summary>
        /// Both raisers use the handle of the followed call, 0 when there is none.
        /// </summary>
        public void RaiseCallEvent(LineCallState lineCallState) => OnCallStateEvent?.Invoke(CallHandle, lineCallState);

        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string calleeFullName) =>
            OnCallStateInfoEvent?.Invoke(CallHandle, callerNumber, callerFullName, calleeNumber, calleeFullName, null, null);
        #endregion Mandatory methods
    }
}
