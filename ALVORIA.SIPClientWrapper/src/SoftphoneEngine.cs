using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace ALVORIA.SIPClientWrapper
{
    /// <summary>
    /// Class responsible for handling calls and initializing softphone and line. Acts as a mediator between the view components.
    /// </summary>
    public class SoftphoneEngine : IDisposable, INotifyPropertyChanged
    {
        private bool _registerDomain = true;
        private bool _playringback;
        private bool _sipRegistrationRequired;

        //SIP PROPERTIES
        private string _sipclientPassword;
        private string _sipclientUsername;
        private string _sipclienRegisterName;

        //ADVANCED
        private bool _sipclientAutoDetectNAT;
        private string _sipclientDomain;
        private ISoftPhone softPhone;

        private string _sipclientProxy;
        private string _sipclientStunServer;
        private string _stunUsername;
        private string _stunPassword;
        private int _sipPort;
        private int _rtpPortMin;
        private int _rtpPortMax;
        private int counter;
        private NatTraversalMethod _sipclientNatTraversalMethod;
        private SRTPMode _sipclientSRTPModeValue;
        private TransportType _sipclientTransferType;
        private AudioDeviceInfo _sipMicrophone;
        private AudioDeviceInfo _sipSpeaker;
        private IPhoneCall selectedCall;
        private IPhoneLine selectedLine;
        private object _sync;

        /// <summary>
        /// Constructor of the Softphone Engine. Sets the parameters
        /// </summary>
        /// <param name="pUsername">Line username</param>
        /// <param name="pRegisterName">Line register name</param>
        /// <param name="pPassword">Line password</param>
        /// <param name="pDomain">Line sip domain</param>
        /// <param name="pMicrophone">Microphone audio device</param>
        /// <param name="pSpeaker">Speaker audio device</param>
        /// <param name="pProxy">Sip proxy address</param>
        /// <param name="pTransferType">Line transfer type (TCP, TLS, UDP)</param>
        /// <param name="pSRTPMode">SRTP Mode</param>
        /// <param name="pAutoDetectNAT">Auto detect NAT</param>
        /// <param name="pNatTraversalMethod">NAT traversal method</param>
        /// <param name="pSTUNserver">STUN server address</param>
        /// <param name="pSTUNusername">STUN server username</param>
        /// <param name="pSTUNpassword">STUN server password</param>
        /// <param name="pSipPort">SIP signaling port</param>
        /// <param name="pRTPminPort">RTP media port min</param>
        /// <param name="pRTPMaxPort">RTP media port max</param>
        /// <param name="pAudioCodecList">Audio codes list</param>
        public SoftphoneEngine(string pUsername, string pRegisterName, string pPassword, string pDomain,
            AudioDeviceInfo pMicrophone, AudioDeviceInfo pSpeaker, string pProxy, TransportType pTransferType,
            SRTPMode pSRTPMode, bool pAutoDetectNAT, NATTraversalType pNatTraversalMethod, string pSTUNserver,
            string pSTUNusername, string pSTUNpassword,
            int pSipPort = 5060, int pRTPminPort = 20000, int pRTPMaxPort = 20500,
            List<CodecInfo> pAudioCodecList = null, bool pRegistrationRequired = true, bool useDomain = true, bool pPlayRingBack = true)
        {
            _registerDomain = pRegistrationRequired;
            _sipclientUsername = pUsername;
            _sipclienRegisterName = pRegisterName;
            _sipclientPassword = pPassword;
            _sipclientDomain = pDomain;
            _sipMicrophone = pMicrophone;
            _sipSpeaker = pSpeaker;
            _sipclientProxy = pProxy;
            _sipclientTransferType = pTransferType;
            _sipclientSRTPModeValue = pSRTPMode;
            _sipclientAutoDetectNAT = pAutoDetectNAT;
            // Blank or whitespace STUN values become null, so InitSoftphone's checks treat them as
            // not set.
            _sipclientStunServer = String.IsNullOrWhiteSpace(pSTUNserver) ? null : pSTUNserver;
            _stunUsername = String.IsNullOrWhiteSpace(pSTUNusername) ? null : pSTUNusername;
            _stunPassword = String.IsNullOrWhiteSpace(pSTUNpassword) ? null : pSTUNpassword;
            _sipPort = pSipPort;
            _rtpPortMin = pRTPminPort;
            _rtpPortMax = pRTPMaxPort;
            // The SipRegistrationRequired property returns this field when InitSoftphone builds
            // the SIPAccount.
            _sipRegistrationRequired = pRegistrationRequired;
            _playringback = pPlayRingBack;

            // Maps the wrapper's NAT enum onto the SDK's NatTraversalMethod.
            switch (pNatTraversalMethod)
            {
                case NATTraversalType.None: _sipclientNatTraversalMethod = NatTraversalMethod.None; break;
                case NATTraversalType.STUN: _sipclientNatTraversalMethod = NatTraversalMethod.Stun; break;
                case NATTraversalType.TURN: _sipclientNatTraversalMethod = NatTraversalMethod.Turn; break;
                case NATTraversalType.ICE: _sipclientNatTraversalMethod = NatTraversalMethod.Ice; break;
            }

            _sync = new object();

            try
            {
                // A LicenseException is swallowed and construction continues.
                Ozeki.Common.LicenseManager.Instance.SetLicense("YOUR-OZEKI-LICENSE-ID", "YOUR-OZEKI-LICENSE-KEY");
            }
            catch (Ozeki.Common.LicenseException)
            {
            }

            // The collections and _subs are created before InitSoftphone. Adding its line writes
            // to PhoneLines, and registration events use _subs.
            PhoneLines = new ObservableList<IPhoneLine>();
            PhoneCalls = new ObservableList<IPhoneCall>();
            InstantMessages = new ObservableList<string>();
            CallTypes = new List<CallType> { CallType.AVSession };

            _subs = new ConcurrentDictionary<IPhoneLine, ISIPSubscription>();

            // MinPort and MaxPort must be set before InitSoftphone, which passes them to the
            // factory.
            MinPort = pRTPminPort;
            MaxPort = pRTPMaxPort;

            InitSoftphone(false);

            // Media is created after the softphone exists.
            CreateMediaInstance();

            // With a codec list, each softphone codec matched by both name and payload type is
            // enabled or disabled as the list says. Codecs with no matching entry, and entries
            // with no matching codec, change nothing. A null list keeps the softphone defaults.
            if (pAudioCodecList != null)
            {
                foreach (CodecInfo ci in softPhone.Codecs)
                {
                    CodecInfo c = pAudioCodecList.Find(delegate(CodecInfo info)
                    {
                        return info.CodecName == ci.CodecName && info.PayloadType == ci.PayloadType;
                    });
                    if (c != null)
                    {
                        if (c.Enabled)
                        {
                            softPhone.EnableCodec(c.PayloadType);
                        }
                        else
                        {
                            softPhone.DisableCodec(c.PayloadType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of the current IP address
        /// </summary>
        public List<System.Net.IPAddress> LocalIPAddressList { get { return SoftPhoneFactory.GetAddressList(); } }

        /// <summary>
        /// The smallest port number for the RTP transport
        /// </summary>
        public int MinPort { get; set; }

        /// <summary>
        /// The biggest port number for the RTP transport
        /// </summary>
        public int MaxPort { get; set; }

        /// <summary>
        /// Local IP address of the current device.
        /// </summary>
        public System.Net.IPAddress LocalIP { get; set; }

        /// <summary>
        /// Observable list of the phone lines
        /// </summary>
        public ObservableList<IPhoneLine> PhoneLines { get; private set; }

        /// <summary>
        /// Holds one stored SIP Message subscription per line. It is filled on successful
        /// registration and emptied by UnregisterPhoneLine.
        /// </summary>
        private ConcurrentDictionary<IPhoneLine, ISIPSubscription> _subs { get; set; }

        /// <summary>
        /// Contains the currently selected phone line
        /// </summary>
        public IPhoneLine SelectedLine
        {
            get { return selectedLine; }
            set
            {
                // Only this setter raises PropertyChanged. InitSoftphone writes the field
                // directly, so that assignment is not announced.
                selectedLine = value;
                OnPropertyChanged("SelectedLine");
            }
        }

        /// <summary>
        /// Observable list of phone calls
        /// </summary>
        public ObservableList<IPhoneCall> PhoneCalls { get; private set; }

        /// <summary>
        /// The currently selected phone call
        /// </summary>
        public IPhoneCall SelectedCall
        {
            get { return selectedCall; }
            set
            {
                selectedCall = value;

                // Audio is always detached first, so at most the new selection has audio. A null
                // selection, or one not yet in remote media communication, ends with nothing
                // attached.
                MediaHandlers.DetachAudio();

                if (selectedCall != null)
                {
                    if (CallStateEx.IsRemoteMediaCommunication(SelectedCall.CallState))
                    {
                        MediaHandlers.AttachAudio(selectedCall);
                    }
                }

                OnPropertyChanged("SelectedCall");
            }
        }

        /// <summary>
        /// List of call types
        /// </summary>
        public List<CallType> CallTypes { get; private set; }

        /// <summary>
        /// The class containing the microphone and speaker device
        /// </summary>
        public MediaHandlers MediaHandlers { get; private set; }

        /// <summary>
        /// List of instant messages
        /// </summary>
        public ObservableList<string> InstantMessages { get; set; }

        #region events

        /// <summary>
        /// This event is raised when the line state has changed.
        /// </summary>
        public event EventHandler<GEventArgs<IPhoneLine>> PhoneLineStateChanged;

        /// <summary>
        /// Incoming call event handler
        /// </summary>
        public event EventHandler<GEventArgs<IPhoneCall>> IncomingCall;

        /// <summary>
        /// This event is raised when the call state has changed.
        /// </summary>
        public event EventHandler<GEventArgs<IPhoneCall>> PhoneCallStateChanged;

        /// <summary>
        /// This event is triggered when NAT discovery is finished.
        /// </summary>
        public event EventHandler<GEventArgs<NatInfo>> NatDiscoveryFinished;

        #endregion events

        /// <summary>
        /// Destroys the media instance used to get and send audio.
        /// </summary>
        public void DestroyMediaInstance()
        {
            if (MediaHandlers.MicrophoneProp != null)
            {
                // The Stopped handler is removed before Stop. Otherwise stopping the microphone
                // here would start the delayed reinit in MicrophoneProp_Stopped.
                MediaHandlers.MicrophoneProp.Stopped -= MicrophoneProp_Stopped;
                MediaHandlers.MicrophoneProp.Stop();

                MediaHandlers.MicrophoneProp.Dispose();
            }

            if (MediaHandlers.SpeakerProp != null)
            {
                MediaHandlers.SpeakerProp.Stop();
                MediaHandlers.SpeakerProp.Dispose();
            }

            if (MediaHandlers.AudioEnhancer != null)
            {
                MediaHandlers.AudioEnhancer.Stop();
                MediaHandlers.AudioEnhancer.Dispose();
            }

            MediaHandlers.Dispose();
        }

        /// <summary>
        /// Creates the media instance used to get and send audio.
        /// </summary>
        public void CreateMediaInstance()
        {
            MediaHandlers = new MediaHandlers(_sipMicrophone, _sipSpeaker);
            // Failures in Init are swallowed. MediaHandlers is still assigned, even when Init
            // throws.
            try
            {
                MediaHandlers.Init();

                if (MediaHandlers.MicrophoneProp != null)
                {
                    // Removing before adding keeps exactly one handler attached, even if the
                    // microphone already carried it.
                    MediaHandlers.MicrophoneProp.Stopped -= MicrophoneProp_Stopped;
                    MediaHandlers.MicrophoneProp.Stopped += MicrophoneProp_Stopped;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs as async void, so the 5000 ms (5 s) wait does not block the thread that raised
        /// Stopped.
        /// </summary>
        private async void MicrophoneProp_Stopped(object sender, EventArgs e)
        {
            // A stop while the microphone still reports Initialized is ignored.
            if (MediaHandlers.MicrophoneProp.Initialized)
            {
                return;
            }

            await System.Threading.Tasks.Task.Delay(5000);

            MediaHandlers.Reinit();

            if (MediaHandlers.MicrophoneProp != null)
            {
                // After Reinit the handler is removed from whatever microphone MediaHandlers now
                // holds. That microphone stopping again triggers no further retry.
                MediaHandlers.MicrophoneProp.Stopped -= MicrophoneProp_Stopped;
            }
        }

        /// <summary>
        /// Initializes the softphone with the user defined data.
        /// </summary>
        /// <param name="useFixIP">Boolean telling the system to use fix IP</param>
        internal void InitSoftphone(bool useFixIP)
        {
            // Any exception is swallowed and callers get no signal. softPhone and selectedLine
            // keep whatever was assigned before the failure.
            try
            {
                //Destroy the previous instance of soft phone
                if (softPhone != null)
                {
                    //Unregister previous connections
                    foreach (var line in PhoneLines)
                    {
                        // Only lines whose registration succeeded are unregistered from the old
                        // instance before it is closed.
                        if (line.RegState == RegState.RegistrationSucceeded)
                        {
                            softPhone.UnregisterPhoneLine(line);
                        }
                    }

                    // IncomingCall is unhooked before Close, so the closed instance no longer
                    // reaches SoftPhone_IncomingCall.
                    softPhone.IncomingCall -= SoftPhone_IncomingCall;
                    softPhone.Close();
                }
                //Create the instance of soft phone.
                if (LocalIP != null && useFixIP)
                {
                    // Binds to LocalIP only when useFixIP is true and LocalIP is set. Both
                    // branches use the MinPort..MaxPort RTP range, 20000..20500 by default, which
                    // is 501 ports.
                    softPhone = SoftPhoneFactory.CreateSoftPhone(LocalIP, MinPort, MaxPort);
                }
                else
                {
                    softPhone = SoftPhoneFactory.CreateSoftPhone(MinPort, MaxPort);
                }

                softPhone.IncomingCall += SoftPhone_IncomingCall;
                // With no domain or username, the softphone still exists and can raise incoming
                // calls. No line is added, and selectedLine is left as it was.
                if (String.IsNullOrEmpty(_sipclientDomain) || String.IsNullOrEmpty(_sipclientUsername))
                {
                    return;
                }

                //Create the user account. (In most cases the user ID and the username are the same.)
                SIPAccount account = new SIPAccount(SipRegistrationRequired, _sipclientUsername, _sipclientUsername, _sipclienRegisterName, 
                    _sipclientPassword, _sipclientDomain, _sipPort, _sipclientProxy);

                //Set the transport type according to the configured value.
                var transferType = Ozeki.Network.TransportType.Udp;

                // Any transport other than Tcp or Tls, Udp included, maps to UDP.
                switch (_sipclientTransferType)
                {
                    case ALVORIA.SIPClientWrapper.TransportType.Tcp: transferType = Ozeki.Network.TransportType.Tcp; break;
                    case ALVORIA.SIPClientWrapper.TransportType.Tls: transferType = Ozeki.Network.TransportType.Tls; break;
                }

                //Set the NAT traversal method according to the configured value.
                var ntMethod = NatTraversalMethod.None;

                // Any method other than Stun, Turn or Ice gives None.
                switch (_sipclientNatTraversalMethod)
                {
                    case NatTraversalMethod.Stun: ntMethod = NatTraversalMethod.Stun; break;
                    case NatTraversalMethod.Turn: ntMethod = NatTraversalMethod.Turn; break;
                    case NatTraversalMethod.Ice: ntMethod = NatTraversalMethod.Ice; break;
                }

                //Create the NAT configuration.
                NatConfiguration natConfig = new NatConfiguration(ntMethod,
                    _sipclientStunServer, _sipclientAutoDetectNAT);

                //If STUN is used set the STUN server's username and password.
                if (ntMethod == NatTraversalMethod.Stun &&
                    !String.IsNullOrEmpty(_sipclientStunServer) &&
                    !String.IsNullOrEmpty(_stunUsername) && !String.IsNullOrEmpty(_stunPassword))
                {
                    // Credentials are set only for STUN, and only when server, username and
                    // password are all present. Whitespace values were turned into null in the
                    // constructor, so they count as absent.
                    natConfig.StunServer = new NatRemoteServer(_sipclientStunServer,
                        _stunUsername, _stunPassword);
                }

                //Create the phone line configuration
                PhoneLineConfiguration config = new PhoneLineConfiguration(account);
                config.KeepAliveMode = KeepAliveMode.Options;
                config.SRTPMode = _sipclientSRTPModeValue;
                config.TransportType = transferType;
                config.NatConfig = natConfig;

                // Add the phoneline.
                selectedLine = AddPhoneLine(config);
            }
            catch
            {

            }
        }

        #region methods

        /// <summary>
        /// Method that destroys all the phone call instances and cleans up SoftPhone.
        /// </summary>
        public void Dispose()
        {
            // Everything runs under _sync. Calls are only removed from the list. Each line whose
            // registration succeeded is unregistered, and every line is unhooked and disposed
            // before PhoneLines is emptied. Media and the softphone are closed last.
            lock (_sync)
            {
                PhoneCalls.Clear();
                foreach (IPhoneLine line in PhoneLines)
                {
                    if (line.RegState == RegState.RegistrationSucceeded)
                    {
                        softPhone.UnregisterPhoneLine(line);
                    }
                    UnsubscribeFromLineEvents(line);
                    line.Dispose();
                }
                PhoneLines.Clear();
                MediaHandlers.Dispose();
                softPhone.Close();
            }
        }

        /// <summary>
        /// Raises the <see cref="IncomingCall"/> event.
        /// </summary>       
        private void OnIncomingCall(IPhoneCall call)
        {
            if (IncomingCall != null)
            {
                IncomingCall(this, new GEventArgs<IPhoneCall>(call));
            }
        }

        /// <summary>
        /// Raises the <see cref="PhoneCallStateChanged"/> event.
        /// </summary>
        private void OnPhoneCallStateChanged(IPhoneCall call)
        {
            if (PhoneCallStateChanged != null)
            {
                PhoneCallStateChanged(this, new GEventArgs<IPhoneCall>(call));
            }
        }

        /// <summary>
        /// Raises the <see cref="PhoneLineStateChanged"/> event.
        /// </summary>
        private void OnPhoneLineStateChanged(IPhoneLine line)
        {
            if (PhoneLineStateChanged != null)
            {
                PhoneLineStateChanged(this, new GEventArgs<IPhoneLine>(line));
            }
        }

        /// <summary>
        /// Raises the <see cref="NatDiscoveryFinished"/> event.
        /// </summary>
        private void OnNatDiscoveryFinished(NatInfo args)
        {
            if (NatDiscoveryFinished != null)
            {
                NatDiscoveryFinished(this, new GEventArgs<NatInfo>(args));
            }
        }

        #region phone line methods

        /// <summary>
        /// Creates a PhoneLine using a SIPAccount, TransportType and NatConfiguration.
        /// </summary>
        /// <returns>A phone line.</returns>
        public IPhoneLine AddPhoneLine(SIPAccount account, Ozeki.Network.TransportType transportType,
            NatConfiguration natConfig, Ozeki.Common.SRTPMode srtpMode)
        {
            PhoneLineConfiguration config = new PhoneLineConfiguration(account);
            config.TransportType = transportType;
            config.NatConfig = natConfig;
            config.SRTPMode = srtpMode;
            return AddPhoneLine(config);
        }

        /// <summary>
        /// Creates a PhoneLine using a PhoneLineConfiguration.
        /// </summary>
        /// <returns>A phone line.</returns>
        public IPhoneLine AddPhoneLine(PhoneLineConfiguration config)
        {
            IPhoneLine line = softPhone.CreatePhoneLine(config);
            SubscribeToLineEvents(line);
            PhoneLines.Add(line);
            return line;
        }

        /// <summary>
        /// Removes SelectedLine from the observable list.
        /// </summary>
        public void RemovePhoneLine()
        {
            if (SelectedLine == null)
            {
                return;
            }
            ClosePhoneLine(SelectedLine);
            PhoneLines.Remove(SelectedLine);
        }

        /// <summary>
        /// Unregisters PhoneLine.
        /// </summary>
        private void ClosePhoneLine(IPhoneLine line)
        {
            if (line == null)
            {
                return;
            }
            foreach (var call in line.PhoneCalls)
            {
                // Every call on the line is hung up before the line is unregistered.
                call.HangUp();
            }
            softPhone.UnregisterPhoneLine(SelectedLine);
        }

        /// <summary>
        /// Registers the selected PhoneLine.
        /// </summary>
        public void RegisterPhoneLine()
        {
            if (SelectedLine == null)
            {
                return;
            }
            softPhone.RegisterPhoneLine(SelectedLine);
        }

        /// <summary>
        /// Sets the PhoneLine's do not disturb(DND) setting to the given value.
        /// </summary>
        public bool SetDND(bool flag)
        {
            if (SelectedLine == null)
            {
                return false;
            }
            
            SelectedLine.DoNotDisturb = flag;

            // Returns the value read back from the line, not the flag passed in.
            return SelectedLine.DoNotDisturb;
        }

        /// <summary>
        /// Gets the PhoneLine's do not disturb(DND) setting.
        /// </summary>
        public bool GetDND()
        {
            return SelectedLine == null ? false : SelectedLine.DoNotDisturb;
        }

        /// <summary>
        /// Unsubscribes from event subscriptions and then unregisters PhoneLine.
        /// </summary>
        public void UnregisterPhoneLine()
        {
            // Returns without unregistering when the line has no stored subscription, for example
            // before its first successful registration.
            if (SelectedLine == null || !_subs.ContainsKey(SelectedLine))
            {
                return;
            }
            
            SelectedLine.Subscription.Unsubscribe(_subs[SelectedLine]);

            // Removing the entry lets a later successful registration store its new subscription.
            // TryAdd never replaces an existing key.
            _subs.TryRemove(SelectedLine, out _);
            
            softPhone.UnregisterPhoneLine(SelectedLine);
        }

        private void SubscribeToLineEvents(IPhoneLine line)
        {
            if (line == null)
            {
                return;
            }
            line.RegistrationStateChanged += Line_RegistrationStateChanged;
            line.InstantMessaging.MessageReceived += Line_InstantMessageReceived;
        }

        private void UnsubscribeFromLineEvents(IPhoneLine line)
        {
            if (line == null)
            {
                return;
            }
            line.RegistrationStateChanged -= Line_RegistrationStateChanged;
            line.InstantMessaging.MessageReceived -= Line_InstantMessageReceived;
        }

        private void Line_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            var line = sender as IPhoneLine;
            if (line == null)
            {
                return;
            }

            if (e.State == RegState.RegistrationSucceeded)
            {
                // Every successful registration creates and subscribes a SIP Message event
                // subscription. Its notifications go to MWISubscription_NotificationReceived.
                var subscription = line.Subscription.Create(SIPEventType.Message, "");
                subscription.NotificationReceived += MWISubscription_NotificationReceived;

                // TryAdd leaves an existing entry in place, so only the first subscription per
                // line is kept for UnregisterPhoneLine.
                _subs.TryAdd(line, subscription);
                line.Subscription.Subscribe(subscription);
            }

            OnPhoneLineStateChanged(line);
            // Notifies a nested path name, so bindings on the selected line's registration info
            // refresh.
            OnPropertyChanged("SelectedLine.RegisteredInfo");
        }

        private void MWISubscription_NotificationReceived(object sender, SIPEventNotificationArgs e)
        {
            var subscription = sender as ISIPSubscription;
            if (subscription == null)
            {
                return;
            }

            var line = subscription.Owner as IPhoneLine;
            if (line == null)
            {
                return;
            }

            // Each notification overwrites the previous summary under the "MessageSummary" key.
            line.CustomProperties.AddOrUpdate("MessageSummary", e.MessageSummary);
        }

        private void Line_InstantMessageReceived(object sender, InstantMessage e)
        {
            AddInstantMessage(e.Sender, e.Content);
        }

        #endregion phone line methods

        #region phone call methods

        /// <summary>
        /// Adds an instant message that the user has received to a list.
        /// </summary>
        /// <param name="sender">The sender of the instant message</param>
        /// <param name="data">The instant message's content</param>
        public void AddInstantMessage(string sender, string data)
        {
            // For example, sender "1001" with content "hello" is stored as "1001: hello".
            InstantMessages.Add(String.Format("{0}: {1}", sender, data));
        }

        /// <summary>
        /// Removes all instant messages from the list
        /// </summary>
        internal void ClearInstantMessages()
        {
            InstantMessages.Clear();
        }

        /// <summary>
        /// Method that dials a call with the specified number and setting.
        /// </summary>
        /// <param name="dialNumber">Phone number to dial</param>
        /// <param name="callType">Call type</param>
        public void Dial(string dialNumber, CallType callType)
        {
            // An empty number is ignored and no call object is created.
            if (string.IsNullOrEmpty(dialNumber))
            {
                return;
            }

            DialParameters dialParams = new DialParameters(dialNumber);
            dialParams.CallType = callType;
            IPhoneCall call = softPhone.CreateCallObject(SelectedLine, dialParams);
            StartCall(call);
        }

        public void DialIP(string address, CallType callType)
        {
            if (String.IsNullOrEmpty(address))
            {
                return;
            }

            // The direct IP call always targets port 5060, whatever _sipPort holds.
            DirectIPDialParameters dparams = new DirectIPDialParameters("5060");
            dparams.CallType = callType;
            IPhoneCall ipphoneCall = softPhone.CreateDirectIPCallObject(this.SelectedLine, dparams, address);
            StartCall(ipphoneCall);
        }

        private void StartCall(IPhoneCall call)
        {
            // The lock is held across Start and Add. A state-change handler running on another
            // thread therefore waits until the call is in PhoneCalls.
            lock (_sync)
            {
                if (call == null)
                {
                    return;
                }
                
                // Handlers are hooked before Start, so state changes raised once the call starts
                // reach Call_CallStateChanged.
                SubscribeToCallEvents(call);

                call.Start();

                PhoneCalls.Add(call);

                // Only the first call becomes selected. Later calls leave an existing selection
                // alone.
                if (SelectedCall == null)
                {
                    SelectedCall = call;
                }
            }
        }

        /// <summary>
        /// Method that answers the selected call.
        /// </summary>
        public void AnswerCall()
        {
            lock (_sync)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                // Always answers as AVSession, the only entry in CallTypes.
                SelectedCall.Answer(CallType.AVSession);
            }
        }

        /// <summary>
        /// Method that rejects the call.
        /// </summary>
        public void RejectCall()
        {
            lock (_sync)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                SelectedCall.Reject();
            }
        }

        /// <summary>
        /// Hangs up the currently selected call.
        /// </summary>
        internal void HangUpCall()
        {
            lock (_sync)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                SelectedCall.HangUp();
            }
        }

        /// <summary>
        /// Method that holds the call.
        /// </summary>
        public void HoldCall()
        {
            lock (_sync)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                SelectedCall.Hold();
            }            
        }


        /// <summary>
        /// Method that unholds the held call.
        /// </summary>
        public void UnholdCall()
        {
            if (SelectedCall == null)
            {
                return;
            }

            SelectedCall.Unhold();
        }

        /// <summary>
        /// Method that forwards the call to the specified number.
        /// </summary>
        /// <param name="target">The phone number to which the call will be forwarded.</param>
        internal void ForwardCall(string target)
        {
            lock (_sync)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                // Only incoming calls can be forwarded. For an outgoing call this does nothing.
                if (!SelectedCall.IsIncoming)
                {
                    return;
                }

                SelectedCall.Forward(target);
            }
        }

        /// <summary>
        /// Method that blind transfers the call to the specified number.
        /// </summary>
        /// <param name="target">The phone number to which the call will be blind transfered.</param>
        public void BlindTransfer(string target)
        {
            lock (_sync)
            {
                // An empty target is ignored before the selected call is checked.
                if (string.IsNullOrEmpty(target))
                {
                    return;
                }

                if (SelectedCall == null)
                {
                    return;
                }

                SelectedCall.BlindTransfer(target);
            }            
        }

        /// <summary>
        /// Method that transfers the selected call to the targetCall.
        /// </summary>
        /// <param name="targetCall">Call to which the selected call will be transfered.</param>
        public void AttendedTransfer(IPhoneCall targetCall)
        {
            lock (_sync)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                if (targetCall == null)
                {
                    return;
                }

                SelectedCall.AttendedTransfer(targetCall);
            }
        }

        /// <summary>
        /// Method that sends an instant message whilst in call.
        /// </summary>
        /// <param name="message">Message to send</param>
        public void SendInstantMessage(string message)
        {
            lock (_sync)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                SelectedCall.SendInstantMessage(message);
            }            
        }

        /// <summary>
        /// Method that modifies the call setting.
        /// </summary>
        /// <param name="callType">The call type to modify the call to.</param>
        public void ModifyCallType(CallType callType)
        {
            lock (_sync)
            {
                if (SelectedCall == null)
                {
                    return;
                }

                SelectedCall.ModifyCallType(callType);
            }            
        }

        /// <summary>
        /// Method that handles the call if it is incoming and adds it to the phoneCall list.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments</param>
        private void SoftPhone_IncomingCall(object sender, VoIPEventArgs<IPhoneCall> e)
        {
            IPhoneCall call = e.Item;

            lock (_sync)
            {
                // Handlers are hooked before the ended check is made.
                SubscribeToCallEvents(call);

                // A call that has already ended is not listed, does not become selected and raises
                // no IncomingCall.
                if (CallStateEx.IsCallEnded(call.CallState))
                {
                    return;
                }

                PhoneCalls.Add(call);

                if (SelectedCall == null)
                {
                    SelectedCall = call;
                }
            }
            // Raised after the lock is released.
            OnIncomingCall(call);
        }

        /// <summary>
        /// Method that handles the state changes of a call: ringing tones, audio attachment and cleanup of ended calls.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Event arguments</param>
        private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            var call = sender as IPhoneCall;
            if (call == null)
            {
                return;
            }

            // The ringback and ringtone checks run twice. This pass runs before the ringing branch
            // can start a tone. The pass at the end runs after an ended call has been removed from
            // PhoneCalls, so a removed call can no longer keep a tone going. Both run outside this
            // lock and take _sync themselves.
            OnPhoneCallStateChanged(call);
            CheckStopRingback();
            CheckStopRingtone();
            lock (_sync)
            {
                CallState callState = e.State;

                if (CallStateEx.IsRinging(callState))
                {
                    // Microphone and speaker are started for any ringing call, incoming or
                    // outgoing, before a tone is chosen.
                    MediaHandlers.StartMicAndSpeaker();

                    // The ringtone plays only while PhoneCalls holds fewer than two calls, i.e.
                    // the ringing call itself. A call that arrives while another is listed rings
                    // silently.
                    if (call.IsIncoming)
                    {
                        if (PhoneCalls.Count < 2) //If I have an in call and an incoming call at the same time, the ringtone sounds on both calls
                        {
                            MediaHandlers.StartRingtone(); //The ringtone only sounds when the user has not an ongoing call.
                        }
                    }
                    else
                    {
                        // Outgoing calls get ringback only once they have left Dialing, and only
                        // when ringback was enabled in the constructor.
                        if (call.CallState != CallState.Dialing && _playringback)
                        {
                            MediaHandlers.StartRingback();
                        }
                    }

                    // Of the ringing states, only Initiated falls through here. Every other
                    // ringing state stops at this point, so it never reaches the tone-stop, audio
                    // or end-of-call steps below.
                    if (callState != CallState.Initiated)
                    {
                        return;
                    }
                }

                // Hold returns early, so a held call keeps its audio attachment and gets no detach
                // or cleanup here.
                if (callState == CallState.Hold)
                {
                    return;
                }

                // An Initiated call may have just started a ringtone or ringback in the ringing
                // branch above. Both are stopped again here.
                if (callState == CallState.Initiated)
                {
                    try
                    {
                        MediaHandlers.StopRingback();
                        MediaHandlers.StopRingtone();
                    }
                    catch (Exception ex)
                    {
                        // A failure to stop a tone is shown in a message box, and handling of the
                        // state then continues.
                        MessageBox.Show(ex.Message, "ERROR");
                    }
                }

                // Media-connected states end here. Attaching is the only step, and the return
                // keeps the detach and end-of-call steps from running for them.
                if (CallStateEx.IsRemoteMediaCommunication(callState))
                {
                    //Only the selected call gets the audio attached.
                    if (SelectedCall == null)
                    {
                        SelectedCall = call;
                    }
                    else if (SelectedCall.Equals(call))
                    {
                        MediaHandlers.AttachAudio(call);
                    }
                    return;
                }

                // Video states and ended states detach audio only when the event belongs to the
                // selected call. Other calls never had audio attached.
                if (callState == CallState.ConnectingToRemoteVideo
                    || callState == CallState.ConnectedToRemoteVideo
                    || CallStateEx.IsCallEnded(callState))
                {
                    if (SelectedCall != null)
                    {
                        if (SelectedCall.Equals(call))
                        {
                            MediaHandlers.DetachAudio();
                        }
                    }
                }

                if (CallStateEx.IsCallEnded(callState))
                {
                    // DisposeCall runs before the call leaves PhoneCalls. It unhooks this call's
                    // handlers and, if it was the selected call, clears the selection through the
                    // property, which detaches audio and raises PropertyChanged.
                    DisposeCall(call);
                    MediaHandlers.StopMicAndSpeaker();
                    PhoneCalls.Remove(call);
                }
            }

            CheckStopRingback();
            CheckStopRingtone();
        }

        [ALVORIA.CrmDataProvider.PerfectCoding.MethodName("SIP_CheckStopRingback")]
        private void CheckStopRingback()
        {
            ALVORIA.CrmDataProvider.PerfectCoding.IDebugger callProgressDbg = null;
            // All logging is guarded by DebuggingIsActive, and each run starts its debug session
            // with a new Guid.
            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive) { // PerfectCoding.Debugging
                callProgressDbg = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("SIP_CheckStopRingback", null); // PerfectCoding.Debugging
            }
            // Exceptions are caught here and not rethrown. They are only recorded while debugging
            // is active.
            try {

                // Ringback stops only when no outgoing call in PhoneCalls is still ringing. With
                // an empty list it always stops.
                lock (_sync)
                {
                    //If there are no more outgoing calls, which are in ringing state, we stop the ringback
                    bool stopTheRingback = true;
                    foreach (IPhoneCall iphoneCall in PhoneCalls)
                    {
                        if (!iphoneCall.IsIncoming && CallStateEx.IsRinging(iphoneCall.CallState))
                        {
                            stopTheRingback = false;
                            break;
                        }
                    }

                    if (stopTheRingback)
                    {
                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null) { // PerfectCoding.Debugging
                            callProgressDbg.Information("STOP Ringback"); // PerfectCoding.Debugging 
                        } // PerfectCoding.Debugging
                        MediaHandlers.StopRingback();
                    }

                    if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null) { // PerfectCoding.Debugging
                        callProgressDbg.Information("finished"); // PerfectCoding.Debugging 
                    } // PerfectCoding.Debugging
                }
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null) { // PerfectCoding.Debugging
                    callProgressDbg.Error(ex); // PerfectCoding.Debugging 
                    for (Exception iex = ex.InnerException; iex != null; iex = iex.InnerException) { // PerfectCoding.Debugging 
                        callProgressDbg.InnerError(iex); // PerfectCoding.Debugging 
                    } // PerfectCoding.Debugging 
                    callProgressDbg.LastException = ex; // PerfectCoding.Debugging
                } // PerfectCoding.Debugging
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null) {  // PerfectCoding.Debugging
                    callProgressDbg.Information("ExceptionHandling returning"); // PerfectCoding.Debugging 
                } // PerfectCoding.Debugging
            } finally {
            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null){callProgressDbg.StopMemberDebugging();} // PerfectCoding.Debugging
            }
        }

        [ALVORIA.CrmDataProvider.PerfectCoding.MethodName("SIP_CheckStopRingtone")]
        private void CheckStopRingtone()
        {
            ALVORIA.CrmDataProvider.PerfectCoding.IDebugger callProgressDbg = null;
            if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive) { // PerfectCoding.Debugging
                callProgressDbg = ALVORIA.CrmDataProvider.PerfectCoding.Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("SIP_CheckStopRingtone", null); // PerfectCoding.Debugging
            }
            try {
                // Ringtone stops only when no incoming call in PhoneCalls is still ringing. With
                // an empty list it always stops.
                lock (_sync)
                {
                    //If there are no more incoming, which are in ringing state, we stop the ringtone
                    bool stopTheRingtone = true;
                    foreach (IPhoneCall iphoneCall in PhoneCalls)
                    {
                        if (iphoneCall.IsIncoming && CallStateEx.IsRinging(iphoneCall.CallState))
                        {
                            stopTheRingtone = false;
                            break;
                        }
                    }

                    if (stopTheRingtone)
                    {
                        if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null) { // PerfectCoding.Debugging
                            callProgressDbg.Information("STOP Ringtone"); // PerfectCoding.Debugging 
                        } // PerfectCoding.Debugging
                        MediaHandlers.StopRingtone();
                    }
                }

                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null) { // PerfectCoding.Debugging
                    callProgressDbg.Information("finished"); // PerfectCoding.Debugging 
                } // PerfectCoding.Debugging
 
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null) { // PerfectCoding.Debugging
                    callProgressDbg.Error(ex); // PerfectCoding.Debugging 
                    for (Exception iex = ex.InnerException; iex != null; iex = iex.InnerException) { // PerfectCoding.Debugging 
                        callProgressDbg.InnerError(iex); // PerfectCoding.Debugging 
                    } // PerfectCoding.Debugging 
                    callProgressDbg.LastException = ex; // PerfectCoding.Debugging
                } // PerfectCoding.Debugging
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null) {  // PerfectCoding.Debugging
                    callProgressDbg.Information("ExceptionHandling returning"); // PerfectCoding.Debugging 
                } // PerfectCoding.Debugging
            } finally {
                if (ALVORIA.CrmDataProvider.PerfectCoding.Debugger.DebuggingIsActive && callProgressDbg != null){callProgressDbg.StopMemberDebugging();} // PerfectCoding.Debugging
            }
        }


        private void Call_InstantMessageReceived(object sender, InstantMessage e)
        {
        }

        private void DisposeCall(IPhoneCall call)
        {
            lock (_sync)
            {
                // Handlers are removed, so later events from the ended call no longer reach this
                // engine.
                UnsubscribeFromCallEvents(call);

                if (call.Equals(SelectedCall))
                {
                    // Clearing through the property detaches audio and raises PropertyChanged.
                    SelectedCall = null;
                }
            }            
        }

        private void SubscribeToCallEvents(IPhoneCall call)
        {
            if (call == null)
            {
                return;
            }

            call.CallStateChanged += Call_CallStateChanged;
            call.DtmfReceived += Call_DtmfReceived;
            call.DtmfStarted += Call_DtmfStarted;
            call.InstantMessageReceived += Call_InstantMessageReceived;
        }

        private void UnsubscribeFromCallEvents(IPhoneCall call)
        {
            if (call == null)
            {
                return;
            }

            call.CallStateChanged -= Call_CallStateChanged;
            call.DtmfReceived -= Call_DtmfReceived;
            call.DtmfStarted -= Call_DtmfStarted;
            call.InstantMessageReceived -= Call_InstantMessageReceived;
        }

        #endregion phone call methods

        /// <summary>
        /// Returns true if the line is registered
        /// </summary>
        public bool IsRegisterred
        {
            get
            {
                // False when no line is selected.
                return SelectedLine == null ? false : SelectedLine.RegState == RegState.RegistrationSucceeded ? true : false;
         
            }
        }

        /// <summary>
        /// Gets or sets whether the registration of the line is required.
        /// </summary>
        public bool SipRegistrationRequired
        {
            get { return _sipRegistrationRequired; }
            set { _sipRegistrationRequired = value; }
        }

        /// <summary>
        /// Eneables the specified codec
        /// </summary>
        /// <param name="payloadType">The payload type of the defined codec</param>
        internal void EnableCodec(int payloadType)
        {
            softPhone.EnableCodec(payloadType);
        }

        /// <summary>
        /// Disables the specified codec
        /// </summary>
        /// <param name="payloadType">The payload type of the defined codec</param>
        internal void DisableCodec(int payloadType)
        {
            softPhone.DisableCodec(payloadType);
        }

        /// <summary>
        /// Sets the video encoder quality
        /// </summary>
        /// <param name="videoQuality"></param>
        internal void SetVideoEncoderQuality(VideoQuality videoQuality)
        {
            softPhone.VideoEncoderQuality = videoQuality;
        }

        /// <summary>
        /// Returns all the available audio codecs
        /// </summary>
        public IEnumerable<CodecInfo> AudioCodecs
        {
            get
            {
                // Filtered lazily, so each enumeration reflects the softphone's codecs at that
                // moment.
                return softPhone.Codecs.Where(c => c.MediaType == CodecMediaType.AUDIO);
            }
        }

        /// <summary>
        /// Returns all the available video codecs
        /// </summary>
        public IEnumerable<CodecInfo> VideoCodecs
        {
            get
            {
                return softPhone.Codecs.Where(c => c.MediaType == CodecMediaType.VIDEO);
            }
        }

        /// <summary>
        /// Starts the dtmf signal
        /// </summary>
        /// <param name="signal">The dtmf signal</param>
        public void StartDtmfSignal(int signal)
        {
            // The int is cast straight to DtmfNamedEvents with no range check.
            StartDtmfSignal((DtmfNamedEvents) signal);
        }

        /// <summary>
        /// Starts the DTMF signal
        /// </summary>
        /// <param name="signal"></param>
        public void StartDtmfSignal(DtmfNamedEvents signal)
        {
            lock (_sync)
            {
                // The local tone plays even with no selected call. The signal is sent to a call
                // only when one is selected.
                MediaHandlers.StartDtmf(signal);

                if (SelectedCall == null)
                {
                    return;
                }
                SelectedCall.StartDTMFSignal(signal);
            }
        }

        /// <summary>
        /// Stops the dtmf signal
        /// </summary>
        /// <param name="signal">The dtmf signal</param>
        internal void StopDtmfSignal(int signal)
        {
            // The int is cast straight to DtmfNamedEvents with no range check.
            StopDtmfSignal((DtmfNamedEvents)signal);
        }

        /// <summary>
        /// Stops the DTMF signal
        /// </summary>
        /// <param name="signal"></param>
        internal void StopDtmfSignal(DtmfNamedEvents signal)
        {
            lock (_sync)
            {
                MediaHandlers.StopDtmf(signal);

                if (SelectedCall == null)
                {
                    return;
                }

                SelectedCall.StopDTMFSignal(signal);
            }
        }

        /// <summary>
        /// Event that is triggered when the dialing of a DTMF signal was started.
        /// </summary>
        private void Call_DtmfStarted(object sender, VoIPEventArgs<DtmfInfo> e)
        {
            int signal = e.Item.Signal.Signal;
            // A started remote DTMF signal starts the matching local tone.
            MediaHandlers.StartDtmf(signal);
        }

        /// <summary>
        /// Event that is triggered when a DTMF signal was received.
        /// </summary>
        private void Call_DtmfReceived(object sender, VoIPEventArgs<DtmfInfo> e)
        {
            DtmfSignal dtmfSignal = e.Item.Signal;
            // A received DTMF signal stops the local tone that Call_DtmfStarted began.
            MediaHandlers.StopDtmf(dtmfSignal.Signal);
        }

        #endregion methods

        /// <summary>
        /// Event handler for property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method that is called when any property is changed.
        /// </summary>
        /// <param name="propertyName">Name of the property</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Callback method of NAT discovery. Is triggered when the NAT discovery is finished. 
        /// The NAT is accessible through the the NatInfo class's attributes
        /// </summary>
        /// <param name="info">The NatInfo instance which stores all the necessary NAT information.</param>
        private void Callback(NatInfo info)
        {
            OnNatDiscoveryFinished(info);
        }
    }
}
