// Stands in for Ozeki.VoIP of the Ozeki VoIP SIP SDK: softphone, phone lines and calls. A line
// registers at the in-process Pbx; a call moves Setup -> Ringing -> InCall -> Completed (or
// Rejected / Cancelled) as the SDK's calls do, and its events fire on the thread that moved it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public enum RegState { NotRegistered, RegistrationRequested, RegistrationSucceeded, Error }
    public enum RegError { None, UnexpectedSIPError }

    public enum CallState
    {
        Setup, Dialing, Initiated, Ringing, Answered, InCall, LocalHeld, RemoteHeld, Hold, Transferring,
        ConnectingToRemoteVideo, ConnectedToRemoteVideo, Completed, Rejected, Cancelled, Busy, Error
    }

    public static class CallStateEx
    {
        public static bool IsRinging(this CallState state) =>
            state == CallState.Setup || state == CallState.Dialing || state == CallState.Initiated || state == CallState.Ringing;

        public static bool IsRemoteMediaCommunication(this CallState state) =>
            state == CallState.InCall || state == CallState.RemoteHeld;

        public static bool IsCallEnded(this CallState state) => state >= CallState.Completed;
    }

    public enum CallType { Normal, AVSession }
    public enum KeepAliveMode { None, Options }
    public enum NatTraversalMethod { None, Stun, Turn, Ice }
    public enum SIPEventType { Message }

    public class NatRemoteServer
    {
        public NatRemoteServer(string address, string username, string password) { Address = address; Username = username; Password = password; }
        public string Address { get; }
        public string Username { get; }
        public string Password { get; }
    }

    public class NatConfiguration
    {
        public NatConfiguration(NatTraversalMethod method, string stunServer, bool autoDetect) { Method = method; AutoDetect = autoDetect; }
        public NatTraversalMethod Method { get; }
        public bool AutoDetect { get; }
        public NatRemoteServer StunServer { get; set; }
    }

    public class NatInfo { }

    public class VoIPEventArgs<T> : EventArgs
    {
        public VoIPEventArgs(T item) { Item = item; }
        public T Item { get; }
    }

    public class SIPAccount
    {
        public SIPAccount(bool registrationRequired, string displayName, string userName, string registerName,
            string registerPassword, string domainServerHost, int domainServerPort, string outboundProxy = null)
        {
            RegistrationRequired = registrationRequired;
            DisplayName = displayName;
            UserName = userName;
            RegisterName = registerName;
            RegisterPassword = registerPassword;
            DomainServerHost = domainServerHost;
            DomainServerPort = domainServerPort;
            OutboundProxy = outboundProxy;
        }
        public bool RegistrationRequired { get; }
        public string DisplayName { get; }
        public string UserName { get; }
        public string RegisterName { get; }
        public string RegisterPassword { get; }
        public string DomainServerHost { get; }
        public int DomainServerPort { get; }
        public string OutboundProxy { get; }
    }

    public class PhoneLineConfiguration
    {
        public PhoneLineConfiguration(SIPAccount account) { SIPAccount = account; }
        public SIPAccount SIPAccount { get; }
        public KeepAliveMode KeepAliveMode { get; set; }
        public SRTPMode SRTPMode { get; set; }
        public Ozeki.Network.TransportType TransportType { get; set; }
        public NatConfiguration NatConfig { get; set; }
    }

    public class RegistrationInfo
    {
        public bool IsRegistered { get; internal set; }
        public int Expires { get; internal set; } = 3600;
        public int RemainingExpires => IsRegistered ? Math.Max(0, Expires - (int)(DateTime.Now - LastRegisterDate).TotalSeconds) : 0;
        public string ReasonPhrase { get; internal set; }
        public int DefaultExpirationTime => 3600;
        public DateTime LastRegisterDate { get; internal set; }
        public bool RegistrationRequired { get; internal set; }
        public int ServerMinExpires => 60;
        public int StatusCode { get; internal set; }
        public string RegisterInstanceID { get; } = Guid.NewGuid().ToString();
        public RegError Error { get; internal set; }
    }

    public class RegistrationStateChangedArgs : EventArgs
    {
        public RegistrationStateChangedArgs(RegState state, string reasonPhrase) { State = state; ReasonPhrase = reasonPhrase; }
        public RegState State { get; }
        public string ReasonPhrase { get; }
    }

    public class CallStateChangedArgs : EventArgs
    {
        public CallStateChangedArgs(CallState state) { State = state; }
        public CallState State { get; }
    }

    public class InstantMessage : EventArgs
    {
        public string Sender { get; set; }
        public string Content { get; set; }
    }

    public class InstantMessaging
    {
        /// <summary>
        /// This stub never raises MessageReceived, unlike the SDK, which raises it when a SIP
        /// MESSAGE arrives on the line.
        /// </summary>
        public event EventHandler<InstantMessage> MessageReceived;
    }

    public class SIPEventNotificationArgs : EventArgs
    {
        public object MessageSummary { get; set; }
    }

    public interface ISIPSubscription
    {
        event EventHandler<SIPEventNotificationArgs> NotificationReceived;
        object Owner { get; }
    }

    public class SIPSubscriptions
    {
        private class Subscription : ISIPSubscription
        {
            public event EventHandler<SIPEventNotificationArgs> NotificationReceived;
            public object Owner { get; set; }
        }

        private readonly IPhoneLine owner;
        internal SIPSubscriptions(IPhoneLine owner) { this.owner = owner; }
        public List<ISIPSubscription> Active { get; } = new List<ISIPSubscription>();
        /// <summary>
        /// The event type and resource are ignored here; the SDK builds the subscription for that
        /// event package and resource.
        /// </summary>
        public ISIPSubscription Create(SIPEventType eventType, string resource) => new Subscription { Owner = owner };
        /// <summary>
        /// Only adds the subscription to Active: no SUBSCRIBE is sent, so NotificationReceived
        /// never fires in this stub, unlike the SDK, which raises it for each NOTIFY received.
        /// </summary>
        public void Subscribe(ISIPSubscription subscription) => Active.Add(subscription);
        public void Unsubscribe(ISIPSubscription subscription) => Active.Remove(subscription);
    }

    public class CustomProperties : Dictionary<string, object>
    {
        public void AddOrUpdate(string key, object value) => this[key] = value;
    }

    public interface IPhoneLine : IDisposable
    {
        event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
        RegState RegState { get; }
        RegistrationInfo RegistrationInfo { get; }
        SIPAccount SIPAccount { get; }
        InstantMessaging InstantMessaging { get; }
        SIPSubscriptions Subscription { get; }
        CustomProperties CustomProperties { get; }
        bool DoNotDisturb { get; set; }
        IEnumerable<IPhoneCall> PhoneCalls { get; }
    }

    public class DialInfo
    {
        public string CallerID { get; internal set; }
        public string CallerDisplay { get; internal set; }
        public string Dialed { get; internal set; }
    }

    public class SIPAddress
    {
        public SIPAddress(string userName, string displayName, string host) { UserName = userName; DisplayName = displayName; Host = host; }
        public string UserName { get; }
        public string DisplayName { get; }
        public string Host { get; }
        public string UriScheme => "sip";
        public string GetFormattedString() => UriScheme + ":" + UserName + "@" + Host;
    }

    public class DtmfSignal
    {
        public DtmfSignal(int signal) { Signal = signal; }
        public int Signal { get; }
    }

    public class DtmfInfo
    {
        public DtmfInfo(DtmfSignal signal) { Signal = signal; }
        public DtmfSignal Signal { get; }
    }

    public interface IPhoneCall
    {
        event EventHandler<CallStateChangedArgs> CallStateChanged;
        event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;
        event EventHandler<InstantMessage> InstantMessageReceived;
        string CallID { get; }
        CallState CallState { get; }
        bool IsIncoming { get; }
        DialInfo DialInfo { get; }
        SIPAddress OtherParty { get; }
        void Start();
        void Answer(CallType callType);
        void Reject();
        void HangUp();
        void Hold();
        void Unhold();
        void Forward(string target);
        void BlindTransfer(string target);
        void AttendedTransfer(IPhoneCall target);
        bool StartDTMFSignal(DtmfNamedEvents signal);
        int StopDTMFSignal(DtmfNamedEvents signal);
        void SendInstantMessage(string message);
        void ModifyCallType(CallType callType);
    }

    public class DialParameters
    {
        public DialParameters(string dialedNumber) { DialedNumber = dialedNumber; }
        public string DialedNumber { get; }
        public CallType CallType { get; set; }
    }

    public class DirectIPDialParameters : DialParameters
    {
        public DirectIPDialParameters(string port) : base(null) { Port = port; }
        public string Port { get; }
    }

    public interface ISIPMessageManipulator
    {
        string ModifyIncomingMessage(MessageModifierInfo incomingMessageInfo);
        string ModifyOutgoingMessage(MessageModifierInfo outgoingMessageInfo);
        IEnumerable<PreparedExtensionHeader> PrepareAdditionalHeaders(MessageModifierInfo outgoingMessageInfo);
    }

    public class MessageModifierInfo
    {
        public string Message { get; set; }
    }

    public class PreparedExtensionHeader { }

    public interface ISoftPhone
    {
        event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;
        IEnumerable<CodecInfo> Codecs { get; }
        VideoQuality VideoEncoderQuality { get; set; }
        IPhoneLine CreatePhoneLine(SIPAccount account);
        IPhoneLine CreatePhoneLine(PhoneLineConfiguration configuration);
        void RegisterPhoneLine(IPhoneLine line);
        void UnregisterPhoneLine(IPhoneLine line);
        IPhoneCall CreateCallObject(IPhoneLine line, DialParameters dialParameters);
        IPhoneCall CreateDirectIPCallObject(IPhoneLine line, DirectIPDialParameters dialParameters, string address);
        void EnableCodec(int payloadType);
        void DisableCodec(int payloadType);
        void Close();
    }

    public static class SoftPhoneFactory
    {
        /// <summary>
        /// All four overloads ignore their address, port range and message manipulator and give a
        /// new SoftPhone; the SDK binds the softphone to the given local address and takes its
        /// ports from the given range.
        /// </summary>
        public static ISoftPhone CreateSoftPhone(int minPortRange, int maxPortRange) => new SoftPhone();
        public static ISoftPhone CreateSoftPhone(IPAddress localAddress, int minPortRange, int maxPortRange) => new SoftPhone();
        public static ISoftPhone CreateSoftPhone(string localAddress, int minPortRange, int maxPortRange) => new SoftPhone();
        public static ISoftPhone CreateSoftPhone(IPAddress localAddress, int minPortRange, int maxPortRange, ISIPMessageManipulator manipulator) => new SoftPhone();

        /// <summary>
        /// The stand-in reaches nothing outside the process: its address is the loopback one.
        /// </summary>
        public static IPAddress GetLocalIP() => IPAddress.Loopback;
        /// <summary>
        /// Gives only the loopback address here, while the SDK lists the addresses of the machine's
        /// network interfaces.
        /// </summary>
        public static List<IPAddress> GetAddressList() => new List<IPAddress> { IPAddress.Loopback };
    }

    internal class SoftPhone : ISoftPhone
    {
        private readonly List<CodecInfo> codecs = new List<CodecInfo>
        {
            new CodecInfo("PCMU", 0, CodecMediaType.AUDIO, true),
            new CodecInfo("GSM", 3, CodecMediaType.AUDIO, true),
            new CodecInfo("PCMA", 8, CodecMediaType.AUDIO, true),
            new CodecInfo("G729", 18, CodecMediaType.AUDIO, false),
            new CodecInfo("H264", 96, CodecMediaType.VIDEO, false),
        };
        private readonly List<PhoneLine> lines = new List<PhoneLine>();

        public event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;
        public IEnumerable<CodecInfo> Codecs => codecs;
        public VideoQuality VideoEncoderQuality { get; set; }

        public IPhoneLine CreatePhoneLine(SIPAccount account) => CreatePhoneLine(new PhoneLineConfiguration(account));

        public IPhoneLine CreatePhoneLine(PhoneLineConfiguration configuration)
        {
            var line = new PhoneLine(this, configuration);
            lines.Add(line);
            return line;
        }

        /// <summary>
        /// Registration is requested, then the PBX answers: 200 OK for an account with a user name
        /// and a domain, 404 (Error) otherwise.
        /// </summary>
        public void RegisterPhoneLine(IPhoneLine line)
        {
            var phoneLine = (PhoneLine)line;
            // The whole exchange runs synchronously on the calling thread, so both
            // RegistrationStateChanged events fire before this method returns; the SDK sends a
            // REGISTER to the SIP server and reports the answer later, when the server replies.
            phoneLine.SetRegState(RegState.RegistrationRequested, 0, "Registering");
            if (Pbx.Register(phoneLine))
                phoneLine.SetRegState(RegState.RegistrationSucceeded, 200, "OK");
            else
                phoneLine.SetRegState(RegState.Error, 404, "Not Found");
        }

        public void UnregisterPhoneLine(IPhoneLine line)
        {
            var phoneLine = line as PhoneLine;
            if (phoneLine == null) return;
            Pbx.Unregister(phoneLine);
            phoneLine.SetRegState(RegState.NotRegistered, 200, "OK");
        }

        public IPhoneCall CreateCallObject(IPhoneLine line, DialParameters dialParameters) =>
            new PhoneCall((PhoneLine)line, false, dialParameters.DialedNumber, dialParameters.DialedNumber);

        public IPhoneCall CreateDirectIPCallObject(IPhoneLine line, DirectIPDialParameters dialParameters, string address) =>
            new PhoneCall((PhoneLine)line, false, address, address);

        public void EnableCodec(int payloadType) => codecs.Where(c => c.PayloadType == payloadType).ToList().ForEach(c => c.Enabled = true);
        public void DisableCodec(int payloadType) => codecs.Where(c => c.PayloadType == payloadType).ToList().ForEach(c => c.Enabled = false);

        public void Close()
        {
            foreach (var line in lines.Where(l => l.RegState == RegState.RegistrationSucceeded).ToList())
                UnregisterPhoneLine(line);
        }

        internal void RaiseIncomingCall(PhoneCall call) => IncomingCall?.Invoke(this, new VoIPEventArgs<IPhoneCall>(call));
    }

    internal class PhoneLine : IPhoneLine
    {
        internal PhoneLine(SoftPhone softPhone, PhoneLineConfiguration configuration)
        {
            SoftPhone = softPhone;
            Configuration = configuration;
            Subscription = new SIPSubscriptions(this);
        }

        internal SoftPhone SoftPhone { get; }
        internal PhoneLineConfiguration Configuration { get; }
        internal List<PhoneCall> Calls { get; } = new List<PhoneCall>();

        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
        public RegState RegState { get; private set; }
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public SIPAccount SIPAccount => Configuration.SIPAccount;
        public InstantMessaging InstantMessaging { get; } = new InstantMessaging();
        public SIPSubscriptions Subscription { get; }
        public CustomProperties CustomProperties { get; } = new CustomProperties();
        public bool DoNotDisturb { get; set; }
        public IEnumerable<IPhoneCall> PhoneCalls => Calls.ToList();

        internal void SetRegState(RegState state, int statusCode, string reasonPhrase)
        {
            RegState = state;
            RegistrationInfo.StatusCode = statusCode;
            RegistrationInfo.ReasonPhrase = reasonPhrase;
            RegistrationInfo.IsRegistered = state == RegState.RegistrationSucceeded;
            RegistrationInfo.RegistrationRequired = SIPAccount.RegistrationRequired;
            if (RegistrationInfo.IsRegistered) RegistrationInfo.LastRegisterDate = DateTime.Now;
            RegistrationStateChanged?.Invoke(this, new RegistrationStateChangedArgs(state, reasonPhrase));
        }

        public void Dispose() => Pbx.Unregister(this);
    }

    /// <summary>
    /// A call on a line. Besides the SDK's members, the far end's side: RemoteAnswer and
    /// RemoteHangUp, the DTMF digits sent (Dtmf) and where the call was transferred to.
    /// </summary>
    public class PhoneCall : IPhoneCall
    {
        private static int lastCallId;
        private readonly PhoneLine line;

        internal PhoneCall(PhoneLine line, bool isIncoming, string otherParty, string otherPartyName)
        {
            this.line = line;
            IsIncoming = isIncoming;
            CallID = "call-" + System.Threading.Interlocked.Increment(ref lastCallId);
            var account = line.SIPAccount;
            OtherParty = new SIPAddress(otherParty, otherPartyName, account.DomainServerHost);
            DialInfo = isIncoming
                ? new DialInfo { CallerID = otherParty, CallerDisplay = otherPartyName, Dialed = account.UserName }
                : new DialInfo { CallerID = account.UserName, CallerDisplay = account.DisplayName, Dialed = otherParty };
        }

        public event EventHandler<CallStateChangedArgs> CallStateChanged;
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;
        public event EventHandler<InstantMessage> InstantMessageReceived;

        public string CallID { get; }
        public CallState CallState { get; private set; }
        public bool IsIncoming { get; }
        public DialInfo DialInfo { get; }
        public SIPAddress OtherParty { get; }
        public string Dtmf { get; private set; } = "";
        public string TransferredTo { get; private set; }

        internal void ChangeState(CallState state)
        {
            if (CallState.IsCallEnded()) return;
            CallState = state;
            if (state.IsCallEnded())
                lock (line.Calls) line.Calls.Remove(this);
            CallStateChanged?.Invoke(this, new CallStateChangedArgs(state));
        }

        public void Start()
        {
            lock (line.Calls) line.Calls.Add(this);
            Pbx.Track(this);
            ChangeState(CallState.Setup);
            ChangeState(CallState.Ringing);
        }

        public void Answer(CallType callType)
        {
            if (IsIncoming && CallState == CallState.Ringing) ChangeState(CallState.InCall);
        }

        public void Reject()
        {
            if (IsIncoming && CallState == CallState.Ringing) ChangeState(CallState.Rejected);
        }

        public void HangUp()
        {
            if (CallState == CallState.Ringing || CallState == CallState.Setup)
                ChangeState(IsIncoming ? CallState.Rejected : CallState.Cancelled);
            else
                ChangeState(CallState.Completed);
        }

        public void Hold()
        {
            if (CallState == CallState.InCall) ChangeState(CallState.LocalHeld);
        }

        public void Unhold()
        {
            if (CallState == CallState.LocalHeld) ChangeState(CallState.InCall);
        }

        public void Forward(string target)
        {
            if (!IsIncoming || CallState != CallState.Ringing) return;
            TransferredTo = target;
            ChangeState(CallState.Completed);
        }

        /// <summary>
        /// The far end is handed to target (ringing there if target is a line registered at the
        /// PBX), and this call ends.
        /// </summary>
        public void BlindTransfer(string target)
        {
            if (CallState != CallState.InCall && CallState != CallState.LocalHeld) return;
            TransferredTo = target;
            ChangeState(CallState.Transferring);
            ChangeState(CallState.Completed);
            Pbx.Call(OtherParty.UserName, target);
        }

        public void AttendedTransfer(IPhoneCall target)
        {
            if (target == null || CallState.IsCallEnded()) return;
            TransferredTo = target.OtherParty.UserName;
            ChangeState(CallState.Completed);
            ((PhoneCall)target).ChangeState(CallState.Completed);
        }

        public bool StartDTMFSignal(DtmfNamedEvents signal)
        {
            if (CallState != CallState.InCall) return false;
            // The digit is only appended to Dtmf, indexed by the enum's position (for example,
            // Star, value 10, gives '*'). No tone or RFC 4733 event reaches the far end, unlike
            // the SDK.
            lock (this) Dtmf += "0123456789*#ABCD"[(int)signal];
            return true;
        }

        public int StopDTMFSignal(DtmfNamedEvents signal) => CallState == CallState.InCall ? 0 : -1;

        /// <summary>
        /// Does nothing in this stub; the SDK sends the text to the other party of the call.
        /// </summary>
        public void SendInstantMessage(string message) { }
        /// <summary>
        /// Does nothing in this stub, unlike the SDK, which renegotiates the call's media to the
        /// new call type.
        /// </summary>
        public void ModifyCallType(CallType callType) { }

        /// <summary>
        /// The far end picks up a call this line placed.
        /// </summary>
        public void RemoteAnswer()
        {
            if (!IsIncoming && CallState == CallState.Ringing) ChangeState(CallState.InCall);
        }

        /// <summary>
        /// The far end hangs up: a ringing incoming call is cancelled, a ringing outgoing one
        /// rejected, an established one completed.
        /// </summary>
        public void RemoteHangUp()
        {
            if (CallState == CallState.Ringing)
                ChangeState(IsIncoming ? CallState.Cancelled : CallState.Rejected);
            else
                ChangeState(CallState.Completed);
        }

        internal void Ring()
        {
            lock (line.Calls) line.Calls.Add(this);
            Pbx.Track(this);
            line.SoftPhone.RaiseIncomingCall(this);
            ChangeState(CallState.Ringing);
        }
    }

    /// <summary>
    /// The registrar and switch the stand-in lines register at (in this process). Call rings a
    /// registered line from a caller the way an incoming INVITE would.
    /// </summary>
    public static class Pbx
    {
        private static readonly Dictionary<string, PhoneLine> registered = new Dictionary<string, PhoneLine>();
        private static readonly List<PhoneCall> calls = new List<PhoneCall>();

        public static IList<string> RegisteredUsers { get { lock (registered) return registered.Keys.ToList(); } }
        public static IList<PhoneCall> Calls { get { lock (calls) return calls.ToList(); } }

        /// <summary>
        /// Rings the line registered as user from caller; null when no such line is registered.
        /// </summary>
        public static PhoneCall Call(string caller, string user, string callerName = null)
        {
            PhoneLine line;
            lock (registered)
                if (user == null || !registered.TryGetValue(user, out line)) return null;
            var call = new PhoneCall(line, true, caller, callerName ?? caller);
            call.Ring();
            return call;
        }

        internal static bool Register(PhoneLine line)
        {
            var account = line.SIPAccount;
            if (string.IsNullOrEmpty(account.UserName) || string.IsNullOrEmpty(account.DomainServerHost)) return false;
            lock (registered) registered[account.UserName] = line;
            return true;
        }

        internal static void Unregister(PhoneLine line)
        {
            lock (registered)
                if (line.SIPAccount.UserName != null && registered.TryGetValue(line.SIPAccount.UserName, out var current) && current == line)
                    registered.Remove(line.SIPAccount.UserName);
        }

        internal static void Track(PhoneCall call)
        {
            lock (calls) calls.Add(call);
        }
    }
}
