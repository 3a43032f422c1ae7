/*
 * Controls a SIP phone over HTTP for a telephony host. Outgoing actions (answer, hang up, dial,
 * blind transfer) become GET requests, built mostly from URL templates in the phone configuration.
 * An HttpListener under /Api/ receives the phone's event callbacks. Initialize loads the
 * configuration, then starts the listener and a thread-pool accept loop. Each request's raw URL
 * goes to EvaluateEvent, which decodes it, strips IPv4 host parts and routes it by path prefix to
 * the incoming, outgoing, connected or disconnected handler. These handlers share a single active
 * call handle, where zero means no call, and report to the host through OnCallStateEvent,
 * OnCallStateInfoEvent and AppNewCall; a new incoming or outgoing event is ignored while a handle
 * is set, and the disconnect path or an idle state clears it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.PerfectCoding;
using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SIPPhoneWrapper
{
    /// <summary>
    /// This plugin catches the HTTP Requests.
    /// It can start calls and execute other actions on
    /// SIP Phones
    /// </summary>
    public class SIPPhoneWrapper : ILinePlugin, IDisposable
    {
        #region destructors

        /// <summary>
        /// Runs the shared dispose path with disposing set, then suppresses the finalizer, because
        /// the listener it owns has already been stopped and closed by then.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls do nothing once the disposed flag is set. Only an explicit Dispose passes
        /// true and touches the listener; the finalizer passes false and leaves managed objects
        /// alone, since they may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                _listener.Stop();
                _listener.Close();
            }
            disposed = true;
        }
        #endregion

        /// <summary>
        /// Backing field of the configuration. AnswerCall, DropCall, MakeCall, Initialize,
        /// TransferCallBlind and HidePassword read this field directly, not the lazy property
        /// below, so they see null unless the two-argument constructor or an earlier property read
        /// has filled it.
        /// </summary>
        private SIPPhoneConfigClass _sipPhoneConfigClassInstance = null;
        /// <summary>
        /// Creates a configuration with the parameterless constructor on first read, so reading
        /// this property also fills the backing field that the call methods use.
        /// </summary>
        internal SIPPhoneConfigClass SIPPhoneConfigClassInstance
        {
            get
            {
                if (_sipPhoneConfigClassInstance == null)
                {
                    _sipPhoneConfigClassInstance = new SIPPhoneConfigClass();
                }
                return _sipPhoneConfigClassInstance;
            }
            set { _sipPhoneConfigClassInstance = value; }
        }
        private string _logFileLocation = string.Empty;

        /// <summary>
        /// Inclusive upper bound of the call handle range. The event handlers fold call ids into
        /// the range as id % 131072 plus the minimum; with these default values 0x160000 + 131071
        /// equals 0x17FFFF, so the result lands exactly inside.
        /// </summary>
        private int _maximumCallHandle = 0x17FFFF;

        /// <summary>
        /// Lower bound of the handle range. Its setter throws, so it keeps this value and 0, the
        /// no-call value, always lies below it.
        /// </summary>
        private int _minimumCallHandle = 0x160000;

        private string _pluginFailedReason = "unknown";


        /// <summary>
        /// Set at construction to the assembly's path; PluginLocation falls back to it again if the
        /// value is later set null or empty.
        /// </summary>
        private string _pluginLocation = Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Receives the phone's callbacks. A closed HttpListener cannot be started again, so
        /// ShutDown replaces this instance with a fresh one before Initialize runs again.
        /// </summary>
        private HttpListener _listener = new HttpListener();

        #region fields
        /// <summary>
        /// Handle of the tracked call; zero means no call. Incoming and outgoing events take a new
        /// call only while it is zero, and connected and disconnected events act only when their
        /// mapped call id equals it.
        /// </summary>
        private int _activeCallHandle;
        /// <summary>
        /// Set when a call rings or dials and cleared when it goes idle; CallActive, IsCallActive
        /// and LineBusy all expose it, and TransferCallBlind sends requests only while it is true.
        /// </summary>
        private bool _callActive;
        private int _imageListOffset;
        private bool _isCallingOut;
        private bool _pluginIsDefault;
        private bool _pluginIsDisabled;

        private bool _pluginIsReady;

        /// <summary>
        /// Turns a received request into the text given to EvaluateEvent; Initialize sets it to
        /// SendResponse, so the event text is the request's raw URL.
        /// </summary>
        private Func<HttpListenerRequest, string> _responderMethod;
        private bool disposed;


        private Stream _imageStream;
        private Stream imageStream;

        /// <summary>
        /// Runs only if Dispose was never called, and passes false so the managed listener is not
        /// touched from the finalizer thread.
        /// </summary>
        ~SIPPhoneWrapper()
        {
            Dispose(false);
        }
        #endregion


        public SIPPhoneWrapper() { }

        /// <summary>
        /// The local code argument is not stored. The configuration created here receives this
        /// plugin, unlike the one the lazy property creates.
        /// </summary>
        public SIPPhoneWrapper(IKDTeleHandler inCallController, string inLocalCode)
        {
            CallController = inCallController;
            SIPPhoneConfigClassInstance = new SIPPhoneConfigClass(this);
        }

        public event NewCallEventHandler AppNewCall;

        public event PluginNumberProcessing BeforeDial;

        public event CallStateEventHandler OnCallStateEvent;

        public event CallStateInfoEventHandler OnCallStateInfoEvent;

        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;

        public event WrapperErrorEventHandler OnError;

        public event LogEventHandler OnLog;

        public event PluginStateChangedEventHandler OnPluginStateChanged;

        public event LocalizedStringRequest OnTranslationRequest;

        public event NotifyEventHandler OnUserNotify;
        public IKDTeleHandler CallController { get; set; }
        public bool CallActive
        {
            get { return _callActive; }
        }
        public int CallHandle
        {
            get { return _activeCallHandle; }
            set { _activeCallHandle = value; }
        }
        /// <summary>
        /// Reports "Ready" whatever the listener did; whether it started is visible only through
        /// PluginReady and PluginFailedReason.
        /// </summary>
        public string CurrentState { get { return "Ready"; } }
        public bool Disabled
        {
            get { return _pluginIsDisabled; }
            set { _pluginIsDisabled = value; }
        }

        public string DisplayName
        {
            get { return "HTTP API"; }
        }

        public Icon Icon
        {
            [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
            get
            {
                // Built once from the 16x16 image and cached, so repeated reads return the same
                // Icon instead of creating a new native icon handle each time.
                return _cachedIcon ?? (_cachedIcon = System.Drawing.Icon.FromHandle(new Bitmap(LyncImage).GetHicon()));
            }
        }
        private Icon _cachedIcon;

        public int ImageListOffset { get { return _imageListOffset; } set { _imageListOffset = value; } }
        public bool IsCallActive { get { return _callActive; } set { _callActive = value; } }
        public bool IsCallingOut { get { return _isCallingOut; } set { _isCallingOut = value; } }
        public bool IsChat2010Enabled { get { return false; }set { throw new NotImplementedException(); } }
        public bool IsChat2013Enabled { get { return false; }set { throw new NotImplementedException(); } }
        public bool IsConsultiveTransferCallActive { get { return false; } set { throw new NotImplementedException(); } }

        public bool IsDefaultInterface
        {
            get { return _pluginIsDefault; }
            set { _pluginIsDefault = value; }
        }

        public bool IsReadyToExecuteConsultativeTransfer { get { return false; }set { throw new NotImplementedException(); } }
        public string LogFileLocation
        {
            get { return _logFileLocation; }
            set { _logFileLocation = value; }
        }

        public Image LyncImage
        {
            get
            {
                // The embedded PNG stream is opened on first use and kept in this field for later
                // reads.
                if (imageStream == null)
                    imageStream =
                        Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.SIPPhoneWrapper.Resources.SIP.png");
                // Rewound before each decode, because Image.FromStream reads from the current
                // position and a previous read has moved it.
                imageStream.Position = 0;
                // The scaled Bitmap copies the pixels, so it stays valid after the source image is
                // disposed at the end of the using block.
                using (Image sourceImage = Image.FromStream(imageStream))
                    return new Bitmap(sourceImage, new Size(16, 16));
            }
        }
        public int MaximumCallHandleValue
        {
            get { return _maximumCallHandle; }
            set { _maximumCallHandle = value; }
        }
        public int MinimumCallHandleValue { get { return _minimumCallHandle; } set { throw new NotImplementedException(); } }

        public string PluginActionName
        {
            get { return "Dial"; }
        }
        public string PluginFailedReason
        {
            get { return _pluginFailedReason; }
            set
            {
                if (_pluginFailedReason != value)
                {
                    _pluginFailedReason = value;
                }
            }
        }

        public string PluginLocation
        {
            get
            {
                // Falls back to the assembly path when the stored value has been set null or
                // empty.
                if (String.IsNullOrEmpty(_pluginLocation)) { _pluginLocation = Assembly.GetExecutingAssembly().Location; }
                return _pluginLocation;
            }
            set { _pluginLocation = value; }
        }

        public string PluginName
        {
            get { return "SIPPhone"; }
        }
        public bool PluginReady
        {
            get { return _pluginIsReady; }
            set { _pluginIsReady = value; }
        }
        public string PluginSettings
        {
            // Serialized as location|type|disabled|default; for example, a disabled plugin that is
            // not the default gives "path|Namespace.Type|True|False".
            get { return PluginLocation + "|" + PluginTypeName + "|" + _pluginIsDisabled + "|" + IsDefaultInterface; }
            set
            {
                // Only the third and fourth fields are read back; location and type are ignored.
                // RemoveEmptyEntries drops empty fields, which shifts the later positions, and
                // bool.Parse throws on text that is not a true or false value.
                var pluginProperties = value.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                _pluginIsDisabled = bool.Parse(pluginProperties[2]);
                _pluginIsDefault = bool.Parse(pluginProperties[3]);
            }
        }
        public string PluginShortName { get { return "SIP"; } }
        public string PluginTypeName { get { return GetType().FullName; } set { } }
        public SupportedTransferModes SupportedTransferModes { get { return SupportedTransferModes.blindtransfer; } }
        public bool SupportsPresenceInfo { get { return false; } }

        public void DialDTMF(string exp)
        {
        }

        /// <summary>
        /// Sends the answer action to the phone, then a second request carrying the confirmation
        /// key when one is configured. The answer template takes the answer key and the general
        /// action template takes the confirmation key. In both, [IP], [KEY], [USER] and [PASS] are
        /// replaced by plain text substitution. Returns true once the requests complete without an
        /// exception; any failure, including a null configuration field, reaches the catch and
        /// returns false unless ThrowOnException rethrows it.
        /// </summary>
        [MethodName("AnswerCall")]
        public bool AnswerCall()
        {
            
            IDebugger AnswerCall_debug = null; if (Debugger.DebuggingIsActive) AnswerCall_debug = Debugger.UserDebugger.StartMemberDebugging("AnswerCall");
            try
            {
                var requestUri = _sipPhoneConfigClassInstance.SIPPhoneActionURIFormatAnswer;
                requestUri = requestUri.Replace("[IP]", _sipPhoneConfigClassInstance.SIPPhoneIP);
                requestUri = requestUri.Replace("[KEY]", _sipPhoneConfigClassInstance.SIPPhoneAnswerKey);
                requestUri = requestUri.Replace("[USER]", _sipPhoneConfigClassInstance.SIPPhoneUsername);
                requestUri = requestUri.Replace("[PASS]", _sipPhoneConfigClassInstance.SIPPhonePassword);

                // Built even when no confirmation key is set, since it is also logged; it is sent
                // only under the check further down.
                var requestUriCheck = _sipPhoneConfigClassInstance.SIPPhoneActionURIFormat;
                requestUriCheck = requestUriCheck.Replace("[IP]", _sipPhoneConfigClassInstance.SIPPhoneIP);
                requestUriCheck = requestUriCheck.Replace("[KEY]", _sipPhoneConfigClassInstance.SIPPhoneConfirmationKey);
                requestUriCheck = requestUriCheck.Replace("[USER]", _sipPhoneConfigClassInstance.SIPPhoneUsername);
                requestUriCheck = requestUriCheck.Replace("[PASS]", _sipPhoneConfigClassInstance.SIPPhonePassword);

                if (Debugger.DebuggingIsActive && AnswerCall_debug != null)
                {
                    AnswerCall_debug.Information(HidePassword(requestUri));
                    AnswerCall_debug.Information(HidePassword(requestUriCheck));
                }

                // GetResponse throws a WebException for error status codes and network failures,
                // which leaves through the outer catch before the confirmation request is tried.
                var requestAnswer = WebRequest.Create(requestUri);
                var responseAnswer = requestAnswer.GetResponse();
                var dataStreamAnswer = responseAnswer.GetResponseStream();
                // Each response is closed, or its connection stays taken and the next actions wait.
                dataStreamAnswer.Close();

                if (Debugger.DebuggingIsActive && AnswerCall_debug != null) AnswerCall_debug.Information("First web request sent: " + HidePassword(requestUri));
                if (!String.IsNullOrEmpty(_sipPhoneConfigClassInstance.SIPPhoneConfirmationKey))
                {
                    var requestSend = WebRequest.Create(requestUriCheck);
                    var responseSend = requestSend.GetResponse();
                    var dataStreamSend = responseSend.GetResponseStream();
                    dataStreamSend.Close();
                    if (Debugger.DebuggingIsActive && AnswerCall_debug != null) AnswerCall_debug.Information("Second web request sent: " + HidePassword(requestUriCheck));
                }

                if (Debugger.DebuggingIsActive && AnswerCall_debug != null) AnswerCall_debug.Information("finished");
                return true;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && AnswerCall_debug != null)
                {
                    AnswerCall_debug.Error(exc);
                    OnUserNotify(this, "AnswerCall: " + exc.Message, false);

                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        AnswerCall_debug.InnerError(innerException);
                    }
                    AnswerCall_debug.LastException = exc;
                }
                // With ThrowOnException set, the exception goes on to the caller; because it is
                // rethrown with throw exc, its stack trace starts here. Otherwise the method
                // reports failure by returning false.
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && AnswerCall_debug != null) AnswerCall_debug.Information("ExceptionHandling returning");
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && AnswerCall_debug != null) AnswerCall_debug.StopMemberDebugging();
            }
        }
        /// <summary>
        /// Inclusive range check. With the default bounds, 1441792 (0x160000) and 1572863
        /// (0x17FFFF) both pass, and 0, the no-call value, never does because the lower bound is
        /// fixed.
        /// </summary>
        public bool CallHandleIsValid(int handle)
        {
            return (handle >= MinimumCallHandleValue && handle <= MaximumCallHandleValue);
        }
        public void ChangeAvailabilityToAvailable()
        {
            throw new System.NotImplementedException();
        }
        public void ChangeAvailabilityToBusy()
        {
            throw new System.NotImplementedException();
        }

        public bool ConnectTransferCallConsultative()
        {
            return false;
        }
        /// <summary>
        /// Hangs up the tracked call, then restarts the listener. ShutDown stops and replaces it,
        /// and Initialize reloads the configuration and starts a new listener and accept loop. The
        /// order matters, because Initialize adds its prefix to whatever listener the field holds.
        /// Only exceptions that escape these calls produce the notification and false; the return
        /// values of DropCall and Initialize are not checked here.
        /// </summary>
        public bool DropAllCalls()
        {
            try
            {
                DropCall();

                // shutdown plugin connection
                ShutDown();

                // startup plugin connection
                Initialize(null);
                
                return true;
            }
            catch (Exception inner)
            {
                OnUserNotify(this, "Reinitialization failed: " + inner.Message, true);
                return false;
            }
        }

        /// <summary>
        /// Sends the hang-up action, built from the hangup template with the end key, then clears
        /// the local call state whatever the phone answered. A failed request is only logged by the
        /// inner catch, and HandleDisconnectedEvent(null) still raises idle for the current handle
        /// and resets it to zero. Returns true unless building the URL or the state update throws.
        /// </summary>
        [MethodName("DropCall")]
        public bool DropCall()
        {
            IDebugger DropCall_debug = null; if (Debugger.DebuggingIsActive) DropCall_debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            try
            {
                var requestUri = _sipPhoneConfigClassInstance.SIPPhoneActionURIFormatHangup;
                requestUri = requestUri.Replace("[IP]", _sipPhoneConfigClassInstance.SIPPhoneIP);
                requestUri = requestUri.Replace("[KEY]", _sipPhoneConfigClassInstance.SIPPhoneEndKey);
                requestUri = requestUri.Replace("[USER]", _sipPhoneConfigClassInstance.SIPPhoneUsername);
                requestUri = requestUri.Replace("[PASS]", _sipPhoneConfigClassInstance.SIPPhonePassword);

                if (Debugger.DebuggingIsActive && (DropCall_debug != null)) DropCall_debug.Information(HidePassword(requestUri));
                WebRequest wreq = WebRequest.Create(requestUri);
                try
                {
                    var resp = wreq.GetResponse();
                    var stream = resp.GetResponseStream();

                    if (wreq != null) wreq.GetResponse();
                    stream.Close();
                    if (Debugger.DebuggingIsActive && DropCall_debug != null) DropCall_debug.Information("web request sent: " + HidePassword(requestUri));
                }
                catch (Exception thExc)
                {
                    if (Debugger.DebuggingIsActive && DropCall_debug != null) DropCall_debug.Error("Error by sending request: " + thExc.Message, thExc);
                }

                // A null argument takes the unconditional branch of HandleDisconnectedEvent, which
                // skips the call id comparison used for phone events; this call runs outside the
                // locks EvaluateEvent holds around its handlers.
                HandleDisconnectedEvent(null);

                if (Debugger.DebuggingIsActive && DropCall_debug != null) DropCall_debug.Information("finished");
                return true;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && DropCall_debug != null)
                {
                    DropCall_debug.Error(exc);
                    OnUserNotify(this, "DropCall:" + exc.Message, false);

                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        DropCall_debug.InnerError(innerException);
                    }
                    DropCall_debug.LastException = exc;
                }
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && DropCall_debug != null) DropCall_debug.Information("ExceptionHandling returning");
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && DropCall_debug != null) DropCall_debug.StopMemberDebugging();
            }
        }

        public bool DropConsultativeCall()
        {
            return false;
        }
        /// <summary>
        /// called on preferences
        /// </summary>
        /// <returns></returns>
        public IPluginConfiguration GetConfigControl()
        {
            // Each call builds a new configuration control bound to this plugin and forwards its
            // translation requests to the host through isp_OnTranslationRequest.
            var sipPhonePlugin =
                new ucSIPPhonePlugin(this);
            ((IPluginConfiguration)sipPhonePlugin).OnTranslationRequest += isp_OnTranslationRequest;
            return sipPhonePlugin;
        }
        public PresenceInfoState GetPresenceInfo(string inContact)
        {
            return PresenceInfoState.information_absent;
        }
        public ISetupPlugin GetSetupPlugin() { return null; }
        public bool HoldCall() { return false; }
        [MethodName("Initialize")]
        public bool Initialize(object[] param)
        {
            IDebugger Initialize_debug = null; if (Debugger.DebuggingIsActive) Initialize_debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            try
            {
                try
                {
                    // First throws when the host has no IPv4 address; the inner catch then marks
                    // the plugin not ready.
                    var localHostIP = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                        .Where(o => o.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).First().ToString();

                    if (Debugger.DebuggingIsActive && Initialize_debug != null) Initialize_debug.Information("local ip: " +localHostIP);

                    if (string.IsNullOrEmpty(localHostIP))
                    {
                        return false;
                    }

                    // With no configuration object the listener is never started; the accept loop
                    // below then finds IsListening false and ends at once.
                    if (_sipPhoneConfigClassInstance != null)
                    {
                        /// READ PATH + PORT
                        _sipPhoneConfigClassInstance.LoadConfigFromRegistry();

                        if (Debugger.DebuggingIsActive && Initialize_debug != null) Initialize_debug.Information("registry config loaded");

                        if (string.IsNullOrEmpty(_sipPhoneConfigClassInstance.ActionURLPort)) return false;
                        // A configured listen IP wins over the resolved address; for example, port
                        // 8080 gives a prefix ending in ":8080/Api/" for whichever address is
                        // chosen.
                        if (!string.IsNullOrEmpty(_sipPhoneConfigClassInstance.SIPPhoneListenIP)) localHostIP = _sipPhoneConfigClassInstance.SIPPhoneListenIP;
                        var listenerPrefix = "http://" + localHostIP + ":" + _sipPhoneConfigClassInstance.ActionURLPort + "/Api/";

                        if (Debugger.DebuggingIsActive && Initialize_debug != null) Initialize_debug.Information("listener path: " +listenerPrefix);

                        // Only requests whose path falls under /Api/ reach this listener, so every
                        // event the phone sends has to use that path.
                        _listener.Prefixes.Add(listenerPrefix);
                        _responderMethod = SendResponse;

                        // Start can throw, for example when the prefix is already registered or
                        // access to it is denied; that lands in the inner catch and leaves the
                        // plugin not ready.
                        _listener.Start();
                        if (_listener.IsListening)
                        {
                            _pluginIsReady = true;
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive && Initialize_debug != null) Initialize_debug.Error("HttpListener started but is not listening");
                            _pluginIsReady = false;
                            PluginFailedReason = "HttpListener started but is not listening";
                        }
                        if (Debugger.DebuggingIsActive && Initialize_debug != null) Initialize_debug.Information("listener started");
                    }
                }
                catch (Exception exc)
                {
                    if (Debugger.DebuggingIsActive && Initialize_debug != null) Initialize_debug.Error("Listenner Error: " + exc.Message, exc);
                    _pluginIsReady = false;
                    PluginFailedReason = exc.Message;
                }

                // One pool thread accepts requests for as long as the listener runs. GetContext is
                // evaluated on this thread before queuing, so the thread blocks there and hands
                // each accepted context to its own work item. When the listener is stopped, the
                // pending GetContext throws and the outer catch ends the loop.
                ThreadPool.QueueUserWorkItem((o) =>
                {
                    try
                    {
                        while (_listener.IsListening)
                        {
                            // Each request is evaluated on its own pool thread, so several can
                            // arrive at once; EvaluateEvent serializes them with its lock. The
                            // finally block closes the output stream, which sends the phone an
                            // empty reply with the default status whether or not evaluation
                            // succeeded.
                            ThreadPool.QueueUserWorkItem((c) =>
                            {
                                var ctx = c as HttpListenerContext;
                                if (ctx == null) { return; }
                                try
                                {
                                    // The responder returns the raw URL, and an empty result is
                                    // not evaluated. Exceptions are swallowed because an unhandled
                                    // exception in a thread-pool work item would terminate the
                                    // process.
                                    var qstr = _responderMethod.Invoke(ctx.Request);
                                    if (!string.IsNullOrEmpty(qstr))
                                    {
                                        EvaluateEvent(qstr);
                                    }
                                }
                                catch { } // suppress any exceptions
                                finally
                                {
                                    // always close the stream
                                    ctx.Response.OutputStream.Close();
                                    ctx.Response.OutputStream.Dispose();
                                }
                            }, _listener.GetContext());
                        }
                    }
                    catch { } // suppress any exceptions
                });



                if (Debugger.DebuggingIsActive && Initialize_debug != null) Initialize_debug.Information("finished");

                // Reached even when the listener failed inside the inner block, so callers check
                // PluginReady to learn whether events can arrive.
                return true;
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && Initialize_debug != null)
                {
                    Initialize_debug.Error(exc);
                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        Initialize_debug.InnerError(innerException);
                    }
                    Initialize_debug.LastException = exc;
                }
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && Initialize_debug != null) Initialize_debug.Information("ExceptionHandling returning");
                return false;
            }
            finally
            {
                 if (Debugger.DebuggingIsActive && Initialize_debug != null)  Initialize_debug.StopMemberDebugging();
            }
        }

        [MethodName("EvaluateEvent")]
        private void EvaluateEvent(string str)
        {
            // Only one callback per plugin is evaluated at a time, so two requests cannot both see
            // a zero handle and start two calls. The static Locker taken inside also serializes
            // the handlers across every instance.
            lock (this)
            {

                IDebugger EvaluateEvent_debug = null; if (Debugger.DebuggingIsActive) EvaluateEvent_debug = Debugger.UserDebugger.StartMemberDebugging();
                try
                {
                    if (Debugger.DebuggingIsActive && EvaluateEvent_debug != null)
                    {
                        EvaluateEvent_debug.Information(str);
                        OnUserNotify(this, str, false);
                    }
                    // Decoded before matching, so encoded '@', '&' and '=' become literal
                    // characters and take part in the IP removal and the field splitting.
                    str = HttpUtility.UrlDecode(str);

                    if (Debugger.DebuggingIsActive && EvaluateEvent_debug != null) EvaluateEvent_debug.Information("decoded: " + str);

                    // The pattern needs '@' followed by four dot-separated groups of one to three
                    // digits, so host names and IPv6 addresses stay in place, and ParseThrough
                    // later cuts what remains at '@'.
                    foreach (Match match in Regex.Matches(str, @"@\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}"))
                        if (match.Success)
                            str = str.Replace(match.Value, "");

                    if (Debugger.DebuggingIsActive && EvaluateEvent_debug != null)  EvaluateEvent_debug.Information("after removing IP addresses: " + str);

                    if (!str.StartsWith("/Api/error"))
                    {
                        if (str.StartsWith("/Api/incoming="))
                        {
                            lock (Locker)
                            {
                                // 14 is the length of "/Api/incoming=", and the outgoing prefix
                                // has the same length; connected uses 15, disconnected 18 and
                                // missedCall 16, so each handler receives only the text after '='.
                                var eventData = str.Substring(14);
                                HandleIncomingCall(eventData);
                            }
                        }
                        else if (str.StartsWith("/Api/outgoing="))
                        {
                            lock (Locker)
                            {
                                var eventData = str.Substring(14);
                                HandleOutgoingCall(eventData);
                            }
                        }
                        else if (str.StartsWith("/Api/connected="))
                        {
                            lock (Locker)
                            {
                                var eventData = str.Substring(15);
                                HandleConnectedEvent(eventData);
                            }
                        }
                        else if (str.StartsWith("/Api/disconnected="))
                        {
                            lock (Locker)
                            {
                                var eventData = str.Substring(18);
                                HandleDisconnectedEvent(eventData);
                            }
                        }
                        else if (str.StartsWith("/Api/missedCall="))
                        {
                            lock (Locker)
                            {
                                // A missed call goes to the disconnect handler and clears the
                                // tracked handle when its call id maps to it.
                                var eventData = str.Substring(16);
                                HandleDisconnectedEvent(eventData);
                            }
                        }
                    }
                    if (Debugger.DebuggingIsActive && EvaluateEvent_debug != null) EvaluateEvent_debug.Information("finished");
                }
                catch (Exception exc)
                {
                    if (Debugger.DebuggingIsActive && EvaluateEvent_debug != null)
                    {
                        EvaluateEvent_debug.Error(exc);
                        for (var innerException = exc.InnerException;
                            innerException != null;
                            innerException = innerException.InnerException)
                        {
                            EvaluateEvent_debug.InnerError(innerException);
                        }
                        EvaluateEvent_debug.LastException = exc;
                    }
                    if (Debugger.ThrowOnException) throw exc;
                    if (Debugger.DebuggingIsActive && EvaluateEvent_debug != null) EvaluateEvent_debug.Information("ExceptionHandling returning");
                }
                finally
                {
                    if (Debugger.DebuggingIsActive && EvaluateEvent_debug != null) EvaluateEvent_debug.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Ends the tracked call. A null or empty argument, as DropCall passes, raises idle for the
        /// current handle and resets it without any check, even when the handle is already zero.
        /// Otherwise the call id is derived from the event and mapped into the handle range exactly
        /// as HandleConnectedEvent does. Idle is raised and the state cleared only on a match; a
        /// different id is only logged.
        /// </summary>
        [MethodName("HandleDisconnectedEvent")]
        private void HandleDisconnectedEvent(string datastring)
        {

            IDebugger HandleDisconnectedEvent_debug = null; if (Debugger.DebuggingIsActive) HandleDisconnectedEvent_debug = Debugger.UserDebugger.StartMemberDebugging();
            try
            {

                if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null) {
                    var data = (datastring == null ? "   " : datastring);
                    data += " ; activeCallHandle=" + _activeCallHandle;
                    HandleDisconnectedEvent_debug.Information(data);
                }

                // OnCallStateEvent is invoked without a null check, so the host must subscribe
                // before calls end; otherwise the NullReferenceException goes to the catch below.
                if (string.IsNullOrEmpty(datastring))
                {
                    OnCallStateEvent(_activeCallHandle, LineCallState.lcsIdle);

                    _activeCallHandle = 0;
                    _callActive = false;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null)  HandleDisconnectedEvent_debug.Information(datastring);
                }

                if (!string.IsNullOrEmpty(datastring))
                {
                    var data = datastring.Split(new[] { "&" }, StringSplitOptions.None);

                    if (data != null && data.Length >= 1)
                    {
                        var callNumber = data[0];
                        callNumber = ParseThrough(callNumber);

                        // The call id is the second field minus its first seven characters. A
                        // missing or too short field leaves it empty, and then the digits of the
                        // number are used instead.
                        var callIdText = data.Length > 1 && data[1].Length > 7 ? data[1].Substring(7) : "";
                        // Fallback from the number's digits. A value that fits in int is used as
                        // it is. One that fits only in long is cast to int, keeping its low 32
                        // bits, so it can turn negative and later lose its sign to the digit
                        // filter. Longer text of more than ten digits keeps its first five.
                        // Example: "0123456789" parses as int 123456789; text with no digits stays
                        // empty.
                        if (string.IsNullOrEmpty(callIdText))
                        {
                            callIdText = callNumber;
                            callIdText = Regex.Replace(callIdText, "[^0-9]", "");
                            int callIdNumber;
                            Int64 callIdLong;
                            if (int.TryParse(callIdText, out callIdNumber))
                            {
                                callIdText = callIdNumber.ToString();
                            }
                            else if (Int64.TryParse(callIdText, out callIdLong))
                            {
                                callIdText = ((int)callIdLong).ToString();
                            }
                            else if (callIdText.Length > 10)
                            {
                                callIdText = callIdText.Substring(0, 5);
                            }
                        }

                        if (_activeCallHandle != 0)
                        {
                            var _callid = 0;
                            // Non-digits are stripped again before parsing; text that still does
                            // not parse, such as an empty string or a value too large for int,
                            // gives id 1.
                            if (!int.TryParse(System.Text.RegularExpressions.Regex.Replace(callIdText, "[^0-9]", ""), out _callid))
                                _callid = 1;
                            // Ids outside the handle range are folded in as id % 131072 plus the
                            // minimum, and ids already inside are kept. Example: id 42 becomes 42
                            // + 1441792 = 1441834, the same handle HandleIncomingCall assigns for
                            // id 42, so the events match.
                            if (_callid > _maximumCallHandle)
                            {
                                _callid = _callid % 131072;
                                _callid = _callid + _minimumCallHandle;
                            }
                            else if (_callid < _minimumCallHandle)
                            {
                                _callid = _callid % 131072;
                                _callid = _callid + _minimumCallHandle;
                            }

                           if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null) HandleDisconnectedEvent_debug.Information("_callid = " + _callid);

                            // Idle is raised before the handle is reset, so the event carries the
                            // handle of the call that ended.
                            if (_activeCallHandle == _callid)
                            {
                                OnCallStateEvent(_activeCallHandle, LineCallState.lcsIdle);
                                _activeCallHandle = 0;
                                _callActive = false;
                            }
                            else
                            {
                                if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null) HandleDisconnectedEvent_debug.Information("WARNING: callID:" + _callid + " not same as activeCallHandle:"+ _activeCallHandle);
                            }
                        }

                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null) HandleDisconnectedEvent_debug.Error("Wrong datastring format!!! : " + datastring);
                    }
                }

                if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null) HandleDisconnectedEvent_debug.Information("finished");
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null)
                {
                    HandleDisconnectedEvent_debug.Error(exc);
                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        HandleDisconnectedEvent_debug.InnerError(innerException);
                    }
                    HandleDisconnectedEvent_debug.LastException = exc;
                }
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null) HandleDisconnectedEvent_debug.Information("ExceptionHandling returning");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && HandleDisconnectedEvent_debug != null) HandleDisconnectedEvent_debug.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Reports that the tracked call was answered. The call id is derived and mapped the same
        /// way as in HandleDisconnectedEvent, and lcsConnected is raised only when a call is
        /// tracked and the mapped id equals its handle. No state is changed here. Fields are read
        /// by position: number, call id, caller, callee.
        /// </summary>
        [MethodName("HandleConnectedEvent")]
        private void HandleConnectedEvent(string datastring)
        {
           
            IDebugger HandleConnectedEvent_debug = null; if (Debugger.DebuggingIsActive) HandleConnectedEvent_debug = Debugger.UserDebugger.StartMemberDebugging();
            try
            {

                if (Debugger.DebuggingIsActive && HandleConnectedEvent_debug != null)
                {
                    var data = (datastring == null ? "   " : datastring);
                    data += "  activeCallHandle=" + _activeCallHandle;
                    HandleConnectedEvent_debug.Information(data);
                }
                
                // EvaluateEvent passes the text after '=', which may be empty but is never null,
                // as Substring does not return null.
                var dataArray = datastring.Split(new[] { "&" }, StringSplitOptions.None);

                if (dataArray != null && dataArray.Length > 2)
                {
                    var callNumber = dataArray[0];
                    callNumber = ParseThrough(callNumber);

                    var callerNumber = HttpUtility.UrlDecode(ParseThrough(dataArray[2]));
                    var calleeNumber = ParseThrough(dataArray[3]);

                    var callIdText = dataArray[1].Length > 7 ? dataArray[1].Substring(7) : "";
                    if (string.IsNullOrEmpty(callIdText))
                    {
                        callIdText = callNumber;
                        callIdText = Regex.Replace(callIdText, "[^0-9]", "");
                        int callIdNumber;
                        Int64 callIdLong;
                        if (int.TryParse(callIdText, out callIdNumber))
                        {
                            callIdText = callIdNumber.ToString();
                        }
                        else if (Int64.TryParse(callIdText, out callIdLong))
                        {
                            callIdText = ((int)callIdLong).ToString();
                        }
                        else if (callIdText.Length > 10)
                        {
                            callIdText = callIdText.Substring(0, 5);
                        }
                    }

                    if (_activeCallHandle != 0)
                    {
                        var _callid = 0;
                        if (!int.TryParse(System.Text.RegularExpressions.Regex.Replace(callIdText, "[^0-9]", ""), out _callid))
                            _callid = 1;
                        if (_callid > _maximumCallHandle)
                        {
                            _callid = _callid % 131072;
                            _callid = _callid + _minimumCallHandle;
                        }
                        else if (_callid < _minimumCallHandle)
                        {
                            _callid = _callid % 131072;
                            _callid = _callid + _minimumCallHandle;
                        }

                        if (Debugger.DebuggingIsActive && HandleConnectedEvent_debug != null) HandleConnectedEvent_debug.Information("_callid:" + _callid);

                        if (_activeCallHandle == _callid)
                        {
                            OnCallStateEvent.Invoke(_activeCallHandle, LineCallState.lcsConnected);
                        } else
                        {
                            if (Debugger.DebuggingIsActive && HandleConnectedEvent_debug != null) HandleConnectedEvent_debug.Information("WARNING: callID:" + _callid + " not same as activeCallHandle:" + _activeCallHandle);
                        }
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && HandleConnectedEvent_debug != null) HandleConnectedEvent_debug.Error("Wrong format of data string! " + datastring);
                }

                if (Debugger.DebuggingIsActive && HandleConnectedEvent_debug != null) HandleConnectedEvent_debug.Information("finished");
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && HandleConnectedEvent_debug != null)
                {
                    HandleConnectedEvent_debug.Error(exc);
                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        HandleConnectedEvent_debug.InnerError(innerException);
                    }
                    HandleConnectedEvent_debug.LastException = exc;
                }
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && HandleConnectedEvent_debug != null) HandleConnectedEvent_debug.Information("ExceptionHandling returning");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && HandleConnectedEvent_debug != null) HandleConnectedEvent_debug.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Starts tracking a call placed from the phone. It needs exactly four '&amp;'-separated
        /// fields, derives the call id like the other handlers, and acts only while no handle is
        /// set. The new handle is reported through AppNewCall, then the call details are raised,
        /// then lcsDialing.
        /// </summary>
        [MethodName("HandleOutgoingCall")]
        private void HandleOutgoingCall(string datastring)
        {

            IDebugger HandleOutgoingCall_debug = null; if (Debugger.DebuggingIsActive) HandleOutgoingCall_debug = Debugger.UserDebugger.StartMemberDebugging();
            try
            {

                if (Debugger.DebuggingIsActive && HandleOutgoingCall_debug != null) {
                    var data = (datastring == null ? "   " : datastring);
                    data += " ; activeCallHandle=" + _activeCallHandle;
                    HandleOutgoingCall_debug.Information(data);
                }
                
                var dataArray = datastring.Split(new[] { "&" }, StringSplitOptions.None);

                if (dataArray != null && dataArray.Length == 4)
                {
                    var callNumber = dataArray[0];
                    callNumber = ParseThrough(callNumber);
                    var callerNumber = dataArray[2];
                    callerNumber = ParseThrough(callerNumber);
                    callerNumber = HttpUtility.UrlDecode(callerNumber);
                    var calleeNumber = dataArray[3];
                    calleeNumber = ParseThrough(calleeNumber);

                    var callIdText = dataArray[1].Length > 7 ? dataArray[1].Substring(7) : "";
                    if (string.IsNullOrEmpty(callIdText))
                    {
                        callIdText = callNumber;
                        callIdText = Regex.Replace(callIdText, "[^0-9]", "");
                        int callIdNumber;
                        Int64 callIdLong;
                        if (int.TryParse(callIdText, out callIdNumber))
                        {
                            callIdText = callIdNumber.ToString();
                        }
                        else if (Int64.TryParse(callIdText, out callIdLong))
                        {
                            callIdText = ((int)callIdLong).ToString();
                        }
                        else if (callIdText.Length > 10)
                        {
                            callIdText = callIdText.Substring(0, 5);
                        }
                    }

                    if (_activeCallHandle == 0)
                    {
                        var _callid = 0;
                        if (!int.TryParse(System.Text.RegularExpressions.Regex.Replace(callIdText, "[^0-9]", ""), out _callid))
                            _callid = 1;
                        // Ids outside the range are reduced modulo 131072 before the minimum is
                        // added. For example, id 1, the value for text that does not parse, gives
                        // handle 1441793, the same value RaiseCallEvent assigns when it starts a
                        // call without a handle.
                        if (_callid > _maximumCallHandle || _callid < _minimumCallHandle)
                        {
                            _callid = _callid % 131072;
                        }

                        // The chained assignment sets the tracked handle before AppNewCall runs,
                        // so the host can read CallHandle during that event.
                        AppNewCall(CallHandle = _activeCallHandle = _callid + _minimumCallHandle);
                        _callActive = true;

                        // Arguments mirror HandleIncomingCall with the two pairs swapped: the
                        // fourth field fills the first two positions, followed by the number and
                        // the third field.
                        OnCallStateInfoEvent(_activeCallHandle, calleeNumber, calleeNumber, callNumber, callerNumber,
                            callNumber, null);
                        OnCallStateEvent(_activeCallHandle, LineCallState.lcsDialing);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && HandleOutgoingCall_debug != null) HandleOutgoingCall_debug.Information("WARNING: activeCallHandle:" + _activeCallHandle +" already exists");
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && HandleOutgoingCall_debug != null) HandleOutgoingCall_debug.Information("wrong datastring format!!! : " + datastring);
                }

                if (Debugger.DebuggingIsActive && HandleOutgoingCall_debug != null) HandleOutgoingCall_debug.Information("finished");
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && HandleOutgoingCall_debug != null)
                {
                    HandleOutgoingCall_debug.Error(exc);
                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        HandleOutgoingCall_debug.InnerError(innerException);
                    }
                    HandleOutgoingCall_debug.LastException = exc;
                }
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && HandleOutgoingCall_debug != null) HandleOutgoingCall_debug.Information("ExceptionHandling returning");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && HandleOutgoingCall_debug != null) HandleOutgoingCall_debug.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Starts tracking a call ringing on the phone. It requires at least four '&amp;'-separated
        /// fields (number, call id, caller, callee), derives the call id like the other handlers,
        /// and ignores the event while another handle is set. The handle is assigned and the call
        /// marked active before lcsRinging and then the call details are raised.
        /// </summary>
        [MethodName("HandleIncomingCall")]
        private void HandleIncomingCall(string datastring)
        {
            IDebugger HandleIncomingCall_debug = null; if (Debugger.DebuggingIsActive) HandleIncomingCall_debug = Debugger.UserDebugger.StartMemberDebugging();
            try
            {

                if (Debugger.DebuggingIsActive && HandleIncomingCall_debug != null) {
                    var data = (datastring == null ? "   " : datastring);
                    data += " ; activeCallHandle=" + _activeCallHandle;
                    HandleIncomingCall_debug.Information(data);
                }
                
                var dataArray = datastring.Split(new[] { "&" }, StringSplitOptions.None);

                if (dataArray != null && dataArray.Length > 3)
                {
                    var callNumber = dataArray[0];
                    callNumber = ParseThrough(callNumber);

                    var callerNumber = dataArray[2];
                    callerNumber = ParseThrough(callerNumber);
                    callerNumber = HttpUtility.UrlDecode(callerNumber);

                    var calleeNumber = dataArray[3];
                    calleeNumber = ParseThrough(calleeNumber);

                    var callIdText = dataArray[1].Length > 7 ? dataArray[1].Substring(7) : "";

                    if (string.IsNullOrEmpty(callIdText))
                    {
                        callIdText = callNumber;
                        callIdText = Regex.Replace(callIdText, "[^0-9]", "");
                        int callIdNumber;
                        Int64 callIdLong;
                        if (int.TryParse(callIdText, out callIdNumber))
                        {
                            callIdText = callIdNumber.ToString();
                        }
                        else if (Int64.TryParse(callIdText, out callIdLong))
                        {
                            callIdText = ((int)callIdLong).ToString();
                        }
                        else if (callIdText.Length > 10)
                        {
                            callIdText = callIdText.Substring(0, 5);
                        }
                    }

                    if (_activeCallHandle == 0)
                    {
                        var _callid = 0;
                        if (!int.TryParse(System.Text.RegularExpressions.Regex.Replace(callIdText, "[^0-9]", ""), out _callid))
                            _callid = 1;
                        if (_callid > _maximumCallHandle || _callid < _minimumCallHandle)
                        {
                            _callid = _callid % 131072;
                        }

                        if (Debugger.DebuggingIsActive && HandleIncomingCall_debug != null) HandleIncomingCall_debug.Information("_callid:" + _callid);
                        // Example: id 42 gives handle 42 + 1441792 = 1441834, which
                        // HandleConnectedEvent and HandleDisconnectedEvent later reproduce from
                        // the same id.
                        _activeCallHandle = _callid + _minimumCallHandle;
                        _callActive = true;

                        OnCallStateEvent(_activeCallHandle, LineCallState.lcsRinging);
                        OnCallStateInfoEvent(_activeCallHandle, callNumber, callerNumber, calleeNumber, calleeNumber, callNumber, null);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && HandleIncomingCall_debug != null) HandleIncomingCall_debug.Information("WARNING: activeCallHandle:" + _activeCallHandle + " already exists");
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && HandleIncomingCall_debug != null) HandleIncomingCall_debug.Error("Wrong datastring format!!! : " + datastring);
                }

                if (Debugger.DebuggingIsActive && HandleIncomingCall_debug != null) HandleIncomingCall_debug.Information("finished");
            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && HandleIncomingCall_debug != null)
                {
                    HandleIncomingCall_debug.Error(exc);
                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        HandleIncomingCall_debug.InnerError(innerException);
                    }
                    HandleIncomingCall_debug.LastException = exc;
                }
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && HandleIncomingCall_debug != null) HandleIncomingCall_debug.Information("ExceptionHandling returning");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && HandleIncomingCall_debug != null) HandleIncomingCall_debug.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Strips SIP decoration from a field so that only the user part remains. The checks run in
        /// sequence on the shrinking text, so prefixes can stack: "displayremote=sip:200@host"
        /// loses its first fourteen characters, and then the "sip:" branch cuts at '@', giving
        /// "200". Null, empty and whitespace-only input is returned unchanged.
        /// </summary>
        private static string ParseThrough(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return identifier;
            }
            if (string.IsNullOrWhiteSpace(identifier))
            {
                return identifier;
            }
            if (identifier.StartsWith("displayremote="))
            {
                identifier = identifier.Substring(14);
            }
            if (identifier.StartsWith("local=sip:"))
            {
                int tmpIndex = identifier.IndexOf("@");
                // The '@' must lie after the ten-character prefix; otherwise everything after the
                // prefix is kept. Example: both "local=sip:300@host" and "local=sip:300" give
                // "300".
                if (tmpIndex > 0 && tmpIndex > 10)
                {
                    identifier = identifier.Substring(10, tmpIndex - 10);
                }
                else
                {
                    identifier = identifier.Substring(10, identifier.Length - 10);
                }

            }
            if (identifier.StartsWith("remote=sip:"))
            {
                int tmpIndex = identifier.IndexOf("@");
                // Same cut with the eleven-character prefix: "remote=sip:400@host" gives "400",
                // and without an '@' the whole rest is kept.
                if (tmpIndex > 0 && tmpIndex > 11)
                {
                    identifier = identifier.Substring(11, tmpIndex - 11);
                }
                else
                {
                    identifier = identifier.Substring(11, identifier.Length - 11);
                }
            }
            if (identifier.StartsWith("sip:"))
            {
                int tmpIndex = identifier.IndexOf("@");
                // Cuts at '@' first and then drops "sip:", so "sip:500@host" gives "500".
                if (tmpIndex > 0)
                {
                    identifier = identifier.Substring(0, tmpIndex);
                    identifier = identifier.Substring(4);
                }
                else
                {
                    identifier = identifier.Substring(4, identifier.Length - 4);
                }
            }
            return identifier;
        }

        public bool LineBusy() { return _callActive; }

        public bool SetDND(bool flag)
        {
            throw new NotImplementedException();
        }

        public bool GetDND()
        {
            return false;
        }

        /// <summary>
        /// Dials a number. BeforeDial subscribers may first rewrite the target, and with several
        /// subscribers only the last return value counts. The call-number action is sent with the
        /// target in [KEY], then the confirmation action if a confirmation key is configured.
        /// Failures of either request are only logged and added to the wexDbg trail, so the method
        /// returns true once the URLs are built. Only failures outside those inner blocks show the
        /// trail in a message box and return false.
        /// </summary>
        [MethodName("MakeCall")]
        public bool MakeCall(string targetIdentifier)
        {

            IDebugger MakeCall_debug = null; if (Debugger.DebuggingIsActive) MakeCall_debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            // Step trail of the two requests. It collects raw URLs and errors, but is shown only
            // from the outer catch, after HidePassword has masked the password.
            string wexDbg = string.Empty;
            try
            {
                if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Information("target: " + targetIdentifier);

                if (BeforeDial != null)
                {
                    targetIdentifier = BeforeDial(this, targetIdentifier);
                }

                if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Information("before dial target: " + targetIdentifier);

                // build HTTP Requests depending on config!!!
                var requestUri = _sipPhoneConfigClassInstance.SIPPhoneActionURIFormatCallNumber;
                requestUri = requestUri.Replace("[IP]", _sipPhoneConfigClassInstance.SIPPhoneIP);
                requestUri = requestUri.Replace("[KEY]", targetIdentifier);
                requestUri = requestUri.Replace("[USER]", _sipPhoneConfigClassInstance.SIPPhoneUsername);
                requestUri = requestUri.Replace("[PASS]", _sipPhoneConfigClassInstance.SIPPhonePassword);

                var requestUriCheck = _sipPhoneConfigClassInstance.SIPPhoneActionURIFormat;
                requestUriCheck = requestUriCheck.Replace("[IP]", _sipPhoneConfigClassInstance.SIPPhoneIP);
                requestUriCheck = requestUriCheck.Replace("[KEY]", _sipPhoneConfigClassInstance.SIPPhoneConfirmationKey);
                requestUriCheck = requestUriCheck.Replace("[USER]", _sipPhoneConfigClassInstance.SIPPhoneUsername);
                requestUriCheck = requestUriCheck.Replace("[PASS]", _sipPhoneConfigClassInstance.SIPPhonePassword);

                if (Debugger.DebuggingIsActive && MakeCall_debug != null)
                {
                    MakeCall_debug.Information("A url: " + HidePassword(requestUri));
                    MakeCall_debug.Information("B url: " + HidePassword(requestUriCheck));
                }

                var request = WebRequest.Create(requestUri);
                // Besides any [USER] and [PASS] in the template, the first request also carries
                // the user name and password as network credentials when a user name is set; the
                // confirmation request does not.
                if (!String.IsNullOrEmpty(_sipPhoneConfigClassInstance.SIPPhoneUsername))
                {
                    request.Credentials = new NetworkCredential(_sipPhoneConfigClassInstance.SIPPhoneUsername, _sipPhoneConfigClassInstance.SIPPhonePassword);
                }

                try
                {
                    if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Information("actual sending request");
                    if (request != null)
                    {
                        wexDbg = "before sending1;";
                        var response = request.GetResponse();
                        response.Close();
                        wexDbg += "after sending1;";
                    }
                    
                    if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Information("request sent");
                }
                catch (WebException wex2)
                {
                    wexDbg += "wex2WebExError:" + requestUri + " throws WebException  exception: " + wex2.Message + ";";
                    if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Error(HidePassword(requestUri) + " throws WebException  exception: " + wex2.Message, wex2);
                }
                catch (Exception wex2)
                {
                    wexDbg += "wex2ExcError:" + requestUri + " throws excetion: " + wex2.Message + ";";
                    if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Error(HidePassword(requestUri) + " throws excetion: " + wex2.Message, wex2);
                }

                if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Information("first web request sent : " + HidePassword(requestUri));

                wexDbg += ":" + requestUri+";";

                if (_sipPhoneConfigClassInstance != null)
                {
                    // The confirmation request is sent whenever the key is non-empty, even when
                    // the first request failed.
                    if (!String.IsNullOrEmpty(_sipPhoneConfigClassInstance.SIPPhoneConfirmationKey))
                    {
                        wexDbg += "preparing second WebRequest;";
                        request = WebRequest.Create(requestUriCheck);
                        wexDbg += "second WebRequest created;";
                        try
                        {
                            wexDbg += "before sending;";
                            if (request != null)
                            {
                                var response2 = request.GetResponse();
                                response2.Close();
                                wexDbg += "after sending second request;";
                            }
                        }
                        catch (WebException wex2)
                        {
                            wexDbg += "wex2Error:" + requestUriCheck + " throws WebException: " + wex2.Message + ";";
                            if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Error(HidePassword(requestUriCheck) + " throws WebException: " + wex2.Message, wex2);
                        }
                        catch (Exception wex2)
                        {
                            wexDbg += requestUriCheck + " throws Exception: " + wex2.Message + ";";
                            if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Error(HidePassword(requestUriCheck) + " throws Exception: " + wex2.Message, wex2);
                        }
                    }
                    if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Information("second web request sent : " + HidePassword(requestUriCheck));
                }

                if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Information("finished");
                return true;
            }
            catch (Exception exc)
            {
                wexDbg += "ERROR:" + exc.Message;

                // The message box blocks the calling thread until the user dismisses it.
                IAMessageBox.Show(HidePassword(wexDbg), "MAKE A SCREENSHOT OF THIS", MessageBoxButtons.OK);
                if (Debugger.DebuggingIsActive && MakeCall_debug != null)
                {
                    MakeCall_debug.Error("General Exception: " + exc);
                    OnUserNotify(this, "MakeCall:" + exc.Message, false);
                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        MakeCall_debug.InnerError(innerException);
                    }
                    MakeCall_debug.LastException = exc;
                }
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.Information("ExceptionHandling returning");
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && MakeCall_debug != null) MakeCall_debug.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Lets the host push a call state into the plugin. Without a tracked call the handle
        /// becomes minimum + 1 (1441793), the same handle the event handlers give to call id 1.
        /// Dialtone and dialing announce a new call through AppNewCall and mark it active, but only
        /// if that event has a subscriber; every other state goes to OnCallStateEvent. Idle clears
        /// the active flag and then the handle.
        /// </summary>
        [MethodName("RaiseCallEvent")]
        public void RaiseCallEvent(LineCallState lineCallState)
        {

            IDebugger RaiseCallEvent_debug = null; if (Debugger.DebuggingIsActive) RaiseCallEvent_debug = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            try
            {
                if (Debugger.DebuggingIsActive && RaiseCallEvent_debug != null) RaiseCallEvent_debug.Information("param: " + lineCallState.ToString() +" // current activeCallHandle: "+_activeCallHandle);

                if (_activeCallHandle == 0)
                {
                    _activeCallHandle = MinimumCallHandleValue + 1;
                }

                if (lineCallState == LineCallState.lcsRinging)
                {
                    _callActive = true;
                }

                if (lineCallState == LineCallState.lcsIdle)
                {
                    _callActive = false;
                }

                if (lineCallState == LineCallState.lcsDialtone || lineCallState == LineCallState.lcsDialing)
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

                // Reset after the event is raised, so the idle notification still carries the
                // handle of the ended call.
                if (lineCallState == LineCallState.lcsIdle)
                {
                    _activeCallHandle = 0;
                }

                if (Debugger.DebuggingIsActive && RaiseCallEvent_debug != null) RaiseCallEvent_debug.Information("finished");

            }
            catch (Exception exc)
            {
                if (Debugger.DebuggingIsActive && RaiseCallEvent_debug != null)
                {
                    RaiseCallEvent_debug.Error(exc);
                    for (var innerException = exc.InnerException;
                         innerException != null;
                         innerException = innerException.InnerException)
                    {
                        RaiseCallEvent_debug.InnerError(innerException);
                    }
                    RaiseCallEvent_debug.LastException = exc;
                }
                if (Debugger.ThrowOnException) throw exc;
                if (Debugger.DebuggingIsActive && RaiseCallEvent_debug != null) RaiseCallEvent_debug.Information("ExceptionHandling returning");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && RaiseCallEvent_debug != null) RaiseCallEvent_debug.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Passes the numbers and names straight to the host for the tracked handle; the last two
        /// arguments stay null.
        /// </summary>
        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string calleeFullName)
        {
            OnCallStateInfoEvent(CallHandle, callerNumber, callerFullName, calleeNumber, calleeFullName, null, null);
        }
        public bool RequestTransferCallConsultative(string target) { return false; }

        /// <summary>
        /// Stops the listener and replaces it with a new, unstarted one, so Initialize can add its
        /// prefix and start again; errors from stopping are ignored. The old accept loop ends when
        /// its blocked GetContext call fails.
        /// </summary>
        public void ShutDown()
        {
            if (_listener != null)
            {
                try
                {
                    _listener.Stop();
                    _listener.Close();
                    _listener.Abort();
                }
                catch { }
                _listener = new HttpListener();
            }
        }

        /// <summary>
        /// Transfers the active call with three requests in a fixed order: the transfer key, then
        /// the target as the key value, then the transfer key again, each with the user name and
        /// password appended after "&amp;@". These URLs are built here, not from the configured
        /// templates. An empty target returns false, no active call returns true without sending
        /// anything, and any failed request returns false.
        /// </summary>
        public bool TransferCallBlind(string target)
        {
            if (!String.IsNullOrEmpty(target))
            {
                if (CallActive)
                {
                    try
                    {
                        /// Key = actual number
                        var requestUri = "http://" + _sipPhoneConfigClassInstance.SIPPhoneIP + "/servlet?key=" + target + "&@" + _sipPhoneConfigClassInstance.SIPPhoneUsername + ":" + _sipPhoneConfigClassInstance.SIPPhonePassword;
                        var requestConfirm = "http://" + _sipPhoneConfigClassInstance.SIPPhoneIP + "/servlet?key=F_TRANSFER&@" + _sipPhoneConfigClassInstance.SIPPhoneUsername + ":" + _sipPhoneConfigClassInstance.SIPPhonePassword;
                        var requestConfirmServer = WebRequest.Create(requestConfirm);
                        requestConfirmServer.GetResponse().GetResponseStream().Close();
                        var requestServer = System.Net.WebRequest.Create(requestUri);
                        var webResponseServer = requestServer.GetResponse();
                        var requestStreamServer = webResponseServer.GetResponseStream();
                        var requestConfirmServer2 = WebRequest.Create(requestConfirm);
                        var requestStreamServer2 = requestConfirmServer2.GetResponse().GetResponseStream();
                        requestStreamServer.Close();
                        requestStreamServer.Dispose();
                        requestStreamServer2.Close();
                        requestStreamServer2.Dispose();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        public bool UnHoldCall()
        {
            throw new NotImplementedException();
        }
        public void RecordCall(string filename) { }

        public event CallRecordingHandler CallRecordingEndedEvent;

        #region private methods

        /// <summary>
        /// Returns an empty string, not defaultValue, when the host has no translation subscriber.
        /// </summary>
        private string isp_OnTranslationRequest(string itemName, string defaultValue)
        {
            string translated = "";
            if (OnTranslationRequest != null)
            {
                translated = OnTranslationRequest(itemName, defaultValue);
            }
            return translated;
        }

        /// <summary>
        /// Masks every occurrence of the configured password with "***" before text goes to logs or
        /// the message box. With no configuration or an empty password the text is returned as is,
        /// which also avoids string.Replace, since it throws on an empty search string.
        /// </summary>
        private string HidePassword(string text)
        {
            var password = _sipPhoneConfigClassInstance == null ? null : _sipPhoneConfigClassInstance.SIPPhonePassword;
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(password)) return text;
            return text.Replace(password, "***");
        }

        /// <summary>
        /// The raw URL keeps path and query as sent, still URL-encoded, which is why EvaluateEvent
        /// decodes it. The method is static because it uses nothing but the request.
        /// </summary>
        public static string SendResponse(HttpListenerRequest request)
        {
            return request.RawUrl;
        }

        #endregion



        #region query string parsing
        /// <summary>
        /// Static, so it is one lock shared by every instance; EvaluateEvent takes it inside its
        /// per-instance lock around each handler call.
        /// </summary>
        private static readonly object Locker = new object();
        #endregion
    }
}
