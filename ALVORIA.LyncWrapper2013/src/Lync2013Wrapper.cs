/*
 * Connects a running Lync 2013 client to the host as both its call plugin and its chat plugin.
 * Initialize attaches to the client, starts it when uninitialized and, once signed in, caches the
 * managers and subscribes to conversation events. Failures and sign-outs clear that cache, and a
 * 60 second timer retries. Tracked conversations become MyLyncConv chat records whose audio/video
 * events drive the single active call in lConv, reported under handles of perfectVoiceOffset plus
 * cID. MakeCall either queues a target until sign-in or hands it to MakeCallInternal, and the drop
 * methods and state handlers report Disconnected and clear lConv.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using ALVORIA.PluginInterfaces.Interfaces;
using eCallDirection = ALVORIA.LyncWrapper2013.LyncConversation.enumCallDirection;
using ALVORIA.CrmDataProvider.BrimeZa;
using System.Text.RegularExpressions;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Extensibility;
using System.Windows.Forms;
namespace ALVORIA.LyncWrapper2013
{
    /// <summary>
    /// Bridges the Lync 2013 client to the host as both a line (call) plugin and a chat plugin.
    /// Only one call at a time is tracked as active, in lConv; chat conversations are tracked
    /// separately in _myLyncConvList.
    /// </summary>
    public class Lync2013Wrapper : IChatPlugin, ILinePlugin
    {
        #region lineEvents
        /// <summary>
        /// Lets the host rewrite a number before it is dialled. MakeCallInternal and blindXferCall
        /// raise it only when a handler exists, the target has no "//" and is longer than
        /// CallController.GetMinimumNumberLength(). They then dial whatever string the handler
        /// returns.
        /// </summary>
        public event PluginNumberProcessing BeforeDial;
        /// <summary>
        /// Asked for localized text with a key and a default text. PluginActionName, the
        /// configuration control's requests and LocalizedErrorString all go through it.
        /// </summary>
        public event LocalizedStringRequest OnTranslationRequest;
        /// <summary>
        /// Announces a new call handle before its first state. Outgoing calls placed here or in the
        /// client raise it, and so do queued calls that time out. Incoming calls start directly
        /// with Offering and do not raise it.
        /// </summary>
        public event NewCallEventHandler AppNewCall;
        /// <summary>
        /// Carries each call state as a handle plus a LineCallState. Several paths can report
        /// Disconnected for the same handle, for example DropAllCalls after DropCall, so a handler
        /// can see it more than once.
        /// </summary>
        public event CallStateEventHandler OnCallStateEvent;
        /// <summary>
        /// The arguments are the handle, then the caller number and name, the callee number and
        /// name, and the last redirect number and name. Slots this class does not know are passed
        /// as null.
        /// </summary>
        public event CallStateInfoEventHandler OnCallStateInfoEvent;
        public event WrapperErrorEventHandler OnError;
        public event LogEventHandler OnLog;
        /// <summary>
        /// Shows a text message to the user, for example when initialization fails, a contact
        /// cannot be resolved or no call is active.
        /// </summary>
        public event NotifyEventHandler OnUserNotify;
        /// <summary>
        /// Raised through SignallStateReady when the client reports SignedIn: after a successful
        /// re-initialization if the cache was empty, or directly if a client is already cached.
        /// </summary>
        public event PluginStateChangedEventHandler OnPluginStateChanged;
        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;
        public event CallRecordingHandler CallRecordingEndedEvent;
        #endregion
        /// <summary>
        /// Marker that replaces any URI containing ";user=phone" when caller details are reported.
        /// MakeCallInternal and blindXferCall refuse to dial a target equal to this marker.
        /// </summary>
        private static string OMIT = "~LyncOmit~";
        /// <summary>
        /// Joins the addresses of a conversation's remote participants.
        /// </summary>
        public const string ConstParticipantSeperator = ";";
        /// <summary>
        /// Signature of the pending outgoing call that MakeCall stores in smack when the client is
        /// not signed in yet.
        /// </summary>
        private delegate bool MakeCallDelegate(string targetIdentifier);
        #region privates
        #region setupVariables
        /// <summary>
        /// Host controller. This class reads ExtensionSeperator() and GetMinimumNumberLength() from
        /// it. It also uses the controller's ExtensionSequence property to carry extension digits
        /// from MakeCall to the DTMF step that runs after the call connects.
        /// </summary>
        IKDTeleHandler Private_callController;
        /// <summary>
        /// Backing flag for Disabled. Initialize checks it first and, when it is set, returns false
        /// without attaching to the client or starting the retry timer.
        /// </summary>
        bool private_disabled = false;
        bool private_isDefault = false;
        #endregion
        /// <summary>
        /// Set once a startup or connection error has been shown, so the 60 second retry timer does
        /// not repeat it. It is cleared again when initialization gets past the client check or
        /// succeeds.
        /// </summary>
        bool errMsgIsSend = false;   //flag to control the error msg that pops up during plugin startup initialization
        /// <summary>
        /// Free text reported through ILinePlugin.CurrentState, not an enum. The values assigned in
        /// this class are Undefined, Connecting, Initializing, Not Initialized, Connected, Not
        /// Signed In, Ready and Not Initializerd.
        /// </summary>
        private string strCurrentLyncState = "Undefined";
        /// <summary>
        /// Path of the loaded plugin assembly, reported as the first PluginSettings field. If it is
        /// set to empty, PluginLocation refills it from the executing assembly.
        /// </summary>
        string perfectVoiceDLL = Assembly.GetExecutingAssembly().Location;
        string logLocation = string.Empty;
        /// <summary>
        /// Resource stream that LyncImage opens on first use. It is kept open for every later read,
        /// because each read decodes the image again from it.
        /// </summary>
        System.IO.Stream ico;
        #region lyncvariables
        /// <summary>
        /// Cached client. The LyncClient property fills it, and ShutDown clears it, so the next
        /// property read attaches again. MakeCall, Initialize and lyncClient_StateChanged test this
        /// field directly, which avoids the lazy attach.
        /// </summary>
        LyncClient lyncClient;
        /// <summary>
        /// Retry timer created in the constructor. LyncTimer_Elapsed checks its Enabled flag again,
        /// so a tick that was already queued when the timer was switched off does nothing.
        /// </summary>
        System.Timers.Timer LyncTimer;
        /// <summary>
        /// One-shot timeout for the pending call that MakeCall queues. It is null until the first
        /// call is queued, and it is set back to null when it fires or when a newer pending call
        /// replaces it.
        /// </summary>
        System.Timers.Timer lyncTimeOutTimer;
        string cTarget;
        /// <summary>
        /// Failure text exposed through PluginFailedReason. Initialize sets it when no client can
        /// be reached or initialization throws; nothing in this class resets it.
        /// </summary>
        string pluginError = string.Empty;
        /// <summary>
        /// Counter behind every call handle. It is raised just before each new handle is built: in
        /// CreateLyncConversation, MakeCallInternal, blindXferCall, both call branches of
        /// BoundConversation_ActionAvailabilityChanged and SignalUnreachableCall. Handles therefore
        /// keep increasing.
        /// </summary>
        int cID = 0;
        /// <summary>
        /// Cached by Initialize once the client is signed in, and cleared by ShutDown. The calls in
        /// this class reach the manager through LyncClient.ConversationManager instead of this
        /// field.
        /// </summary>
        ConversationManager conversationManager;
        /// <summary>
        /// Resolves URIs to contacts in MakeCallInternal, blindXferCall, TransferCallBlind and
        /// GetPresenceInfo. It is set only in the signed-in branch of Initialize and becomes null
        /// again after ShutDown.
        /// </summary>
        ContactManager contactManager;
        Self self;
        /// <summary>
        /// Only CloseChat reads it, as a null check. Conversation windows are always fetched
        /// through a fresh GetAutomation call instead of this field.
        /// </summary>
        Automation automation;
        /// <summary>
        /// Voicemail address of the signed-in user, taken from the first VoiceMail endpoint in
        /// Initialize. The host can also set it through VoicemailUri.
        /// </summary>
        string voicemailURI;
        /// <summary>
        /// Chat records, one per tracked client conversation. Every lookup finds a record by
        /// reference comparison on BoundConversation. Initialize starts a new empty list, and
        /// ConversationManager_ConversationRemoved removes entries.
        /// </summary>
        List<MyLyncConv> _myLyncConvList = new List<MyLyncConv>();

        #endregion
        /// <summary>
        /// The single active call, shared by the call paths and the event handlers. Null means the
        /// line is free. MakeCallInternal and the event handlers create a call only when it is
        /// null, while blindXferCall and CreateLyncConversation assign a new one unconditionally.
        /// </summary>
        LyncConversation lConv = null;
        /// <summary>
        /// Calls kept by handle for DropAllCalls, RaiseOnLogEvent and the Find helpers. Not every
        /// active call is stored. MakeCallInternal and blindXferCall add a call only in certain
        /// modality states, CreateLyncConversation always adds one, and the drop methods and
        /// DropAllCalls remove entries.
        /// </summary>
        private Dictionary<int, LyncConversation> lyncConversationsList = new Dictionary<int, LyncConversation>();
        HelperLyncWrapper hlw; //helpers
        /// <summary>
        /// Cache for PluginActionName. Empty means the label has not been computed yet; once it is
        /// filled, it is never recomputed.
        /// </summary>
        string ActionName = string.Empty;
        bool _isCallingOut = false;
        /// <summary>
        /// Lowest call handle. Every handle is this offset plus the running counter cID, so the
        /// first call gets 917504 + 1 = 917505.
        /// </summary>
        private int perfectVoiceOffset = 917504;
        /// <summary>
        /// Highest valid call handle. With the default offset this leaves 1048575 - 917504 = 131071
        /// handles for cID before CallHandleIsValid starts rejecting them.
        /// </summary>
        private int MaxDTI = 1048575;
        /// <summary>
        /// URI of the signed-in user, filled by Initialize. It keeps its last value after ShutDown.
        /// </summary>
        public string myContactUri = string.Empty;
        int intImageListOffset;
        /// <summary>
        /// Holds at most one pending MakeCallInternal call, waiting for the client to sign in.
        /// strFunctionCallFrom holds its target.
        /// </summary>
        MakeCallDelegate smack;
        /// <summary>
        /// Target of the pending call held in smack. It is set to empty after the queued call runs
        /// and to null after a timeout.
        /// </summary>
        string strFunctionCallFrom = string.Empty;
        #endregion
        #region constructors
        /// <summary>
        /// Only builds state. No connection to the client is made until Initialize runs.
        /// </summary>
        public Lync2013Wrapper(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            CallController = inCallController;

            // New instances start enabled and not default; a PluginSettings assignment can change
            // both.
            Disabled = false;
            IsDefaultInterface = false;

            // The helper receives a back reference to this wrapper. LyncWrapperHelper creates one
            // without that reference only if this field is later set to null.
            hlw = new HelperLyncWrapper(this);
            this.lConv = null;

            // Retry timer, 60 seconds, enabled whenever initialization fails or the client leaves
            // the signed-in state. Each tick calls Initialize again.
            LyncTimer = new System.Timers.Timer(60000);
            LyncTimer.Enabled = false;
            LyncTimer.Elapsed += LyncTimer_Elapsed;
        }
        #endregion
        #region interfaceQuals

        #region interfaceproperties
        public IKDTeleHandler CallController
        {
            get { return Private_callController; }
            set { Private_callController = value; }
        }

        /// <summary>
        /// Always null; the active call is not exposed as an object.
        /// </summary>
        public object CurrentCall
        {
            get { return null; }
        }

        /// <summary>
        /// A call counts as active exactly while an active conversation is held. LineBusy and
        /// ILinePlugin.CallActive apply the same rule.
        /// </summary>
        public bool IsCallActive
        {
            get { return lConv != null; }
        }

        /// <summary>
        /// The getter returns the live list, not a copy, so callers see records that the event
        /// handlers add and remove. Only Initialize uses the private setter, to start an empty
        /// list.
        /// </summary>
        public List<MyLyncConv> MyLyncConvList
        {
            get { return _myLyncConvList; }
            private set { _myLyncConvList = value; }
        }

        public string VoicemailUri
        {
            get
            {
                return voicemailURI;
            }
            set
            {
                voicemailURI = value;
            }
        }

        /// <summary>
        /// Second name for lConv. Both names refer to one field, so IsCallActive, LineBusy and
        /// ILinePlugin.CallActive see changes made through either.
        /// </summary>
        private LyncConversation activeLyncConversation
        {
            get
            {
                return lConv;
            }
            set
            {
                lConv = value;
            }
        }

        public bool SupportsPresenceInfo
        {
            get { return true; }
        }
        internal HelperLyncWrapper LyncWrapperHelper
        {
            get
            {
                if (hlw == null)
                {
                    hlw = new HelperLyncWrapper();
                }
                return hlw;
            }
            set
            {
                hlw = value;
            }
        }
        public bool IsDefaultInterface
        {
            get
            {
                return private_isDefault;
            }
            set
            {
                private_isDefault = value;
            }
        }


        /// <summary>
        /// Only blind transfer is advertised. RequestTransferCallConsultative also dials the target
        /// as a new outgoing call; it does not join two calls.
        /// </summary>
        public SupportedTransferModes SupportedTransferModes
        {
            get { return SupportedTransferModes.BlindTransfer; }
        }

        public bool PluginReady
        {
            get
            {
                try
                {
                    // The LyncClient property may connect lazily. The state is then read from the
                    // field it fills.
                    if (LyncClient != null)
                    {
                        // Only the SignedIn state counts as ready. Any exception while reading the
                        // client reads as not ready.
                        return lyncClient.State == ClientState.SignedIn;
                    }
                }
                catch
                {
                    return false;
                }
                return false;
            }
        }

        public string PluginFailedReason
        {
            get
            {
                return pluginError;
            }
            set
            {
                pluginError = value;
            }
        }

        /// <summary>
        /// The name is also the prefix of the translation key "Lync2013_Connect" and of the
        /// fallback label "Lync2013 connect" in PluginActionName.
        /// </summary>
        public string PluginName
        {
            get { return "Lync2013"; }
        }

        public string DisplayName
        {
            get { return "Lync 2013 call plugin"; }
        }

        public string PluginShortName
        {
            get { return "Lync2013"; }
        }

        /// <summary>
        /// The translated label is computed on first read and cached. If no translation comes back,
        /// it falls back to "Lync2013 connect".
        /// </summary>
        public string PluginActionName
        {
            get
            {
                // For example, if the handler returns an empty string, the label becomes "Lync2013
                // connect". That label is kept even if a translating handler is attached later.
                if (string.IsNullOrEmpty(ActionName))
                {
                    string stot = string.Empty;
                    if (OnTranslationRequest != null)
                    {
                        stot = OnTranslationRequest(PluginName + "_Connect", stot);
                    }
                    if (string.IsNullOrEmpty(stot))
                    {
                        ActionName = PluginName + " connect";
                    }
                    else
                    {
                        ActionName = stot;
                    }
                }
                return ActionName;

            }
        }

        public bool Disabled
        {
            get
            {
                return private_disabled;
            }
            set
            {
                private_disabled = value;
            }
        }

        public string LogFileLocation
        {
            get { return logLocation; }
            set { logLocation = value; }
        }

        /// <summary>
        /// A new bitmap and icon handle are created on every read. The handle is copied into an
        /// owned icon and then destroyed.
        /// </summary>
        public Icon Icon
        {
            get
            {
                // Both the decoded source and the temporary bitmap are disposed at the end of this
                // block. Only the cloned icon outlives it, and the caller owns that icon.
                using (Image sourceImage = LyncImage)
                using (Bitmap iconBitmap = new Bitmap(sourceImage))
                {
                    // GetHicon creates an unmanaged icon handle that no managed object owns.
                    IntPtr iconHandle = iconBitmap.GetHicon();
                    // Icon.FromHandle does not take ownership of the handle. The icon is therefore
                    // cloned into one with its own data before the handle is destroyed on the next
                    // line.
                    Icon ownedIcon = (Icon)Icon.FromHandle(iconHandle).Clone();
                    DestroyIcon(iconHandle);
                    return ownedIcon;
                }
            }
        }

        /// <summary>
        /// Frees an icon handle created by GetHicon. Without this call, every read of Icon would
        /// leak one handle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        public Image LyncImage
        {
            get
            {
                // The resource stream is opened once and reused. Every read still decodes a new
                // 16x16 bitmap from it.
                if (ico == null)
                {
                    ico = Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.LyncWrapper2013.Resources.2013lync.png");
                }
                // The stream must be rewound because the previous decode left the shared stream at
                // its end.
                ico.Position = 0;
                // GDI+ keeps an image loaded from a stream tied to that stream. The image is
                // therefore copied into an independent 16x16 bitmap and the source is disposed.
                // The caller must dispose the returned bitmap.
                using (Image sourceImage = Image.FromStream(ico))
                {
                    return new Bitmap(sourceImage, new Size(16, 16)); // projct size is resized to fit also from latest image 
                }
            }
        }

        public bool IsCallingOut
        {
            get { return _isCallingOut; }
            set { _isCallingOut = value; }
        }

        string ILinePlugin.CurrentState
        {
            get
            {
                return strCurrentLyncState;
            }
        }

        /// <summary>
        /// Pipe-separated: location|type|disabled|default|chat2013.
        /// </summary>
        public string PluginSettings
        {
            get
            {
                // For example, an enabled, default plugin with chat 2013 on gives "<path>|<type
                // name>|False|True|True".
                return PluginLocation + "|" + PluginTypeName + "|" + Disabled.ToString() + "|" + IsDefaultInterface.ToString() + "|" + IsChat2013Enabled.ToString();
            }
            // Empty fields are dropped before indexing. The value must therefore hold at least
            // four non-empty fields, and fields 2 and 3 must parse as bool, or this throws. Fields
            // 0, 1 and 4 are not read back, and chat 2013 is always switched on.
            set
            {
                string[] ret = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                Disabled = bool.Parse(ret[2]);
                IsDefaultInterface = bool.Parse(ret[3]);
                try
                {
                    IsChat2013Enabled = true;
                }
                catch
                {
                }
            }
        }

        public string PluginLocation
        {
            get
            {
                if (string.IsNullOrEmpty(perfectVoiceDLL))
                {
                    perfectVoiceDLL = Assembly.GetExecutingAssembly().Location;
                }
                return perfectVoiceDLL;
            }
            set
            {
                perfectVoiceDLL = value;
            }
        }

        /// <summary>
        /// Always the full name of the runtime type. The setter discards its value, so a stored
        /// settings string cannot change it.
        /// </summary>
        public string PluginTypeName
        {
            get
            {
                return this.GetType().FullName;
            }
            set
            {
                //ignore
            }
        }
       
           public int ImageListOffset
        {
            get
            {
                return intImageListOffset;
            }
            set
            {
                intImageListOffset = value;
            }
        }


        bool ILinePlugin.CallActive
        {
            get { return lConv != null; }
        }

        /// <summary>
        /// Returns the counter cID, not the active call's handle. With the default offset, the
        /// newest handle is 917504 + cID; for example, a cID of 3 means the newest handle was
        /// 917507.
        /// </summary>
        int ILinePlugin.CallHandle
        {
            get { return cID; }
        }

        /// <summary>
        /// Lower bound used by CallHandleIsValid and as the base for every new call handle.
        /// </summary>
        public int MinimumCallHandleValue
        {
            get
            {
                return perfectVoiceOffset;
            }
            set
            {
                perfectVoiceOffset = value;
            }
        }

        public int MaximumCallHandleValue
        {
            get
            {
                return MaxDTI;
            }
            set
            {
                MaxDTI = value;
            }
        }


        /// <summary>
        /// Reads and writes TransferInProgress of whichever call is active at that moment. With no
        /// active call it reads false and a write is dropped; a failed read also gives false.
        /// </summary>
        public bool IsConsultiveTransferCallActive
        {
            get
            {
                try
                {
                    if (lConv != null)
                    {
                        return lConv.TransferInProgress;
                    }
                }
                catch
                {
                }
                return false;
            }
            set
            {
                if (lConv != null)
                    lConv.TransferInProgress = value;
            }

        }
        /// <summary>
        /// Starts on, and every PluginSettings assignment switches it on again, whatever the stored
        /// field says.
        /// </summary>
        private bool _isChat2013Enabled = true;
        public bool IsChat2013Enabled
        {
            get
            {
                return _isChat2013Enabled;
            }
            set
            {
                _isChat2013Enabled = value;
            }
        }
        private bool _isChat2010Enabled = false;
        public bool IsChat2010Enabled
        {
            get
            {
                return _isChat2010Enabled;
            }
            set
            {
                _isChat2010Enabled = value;
            }
        }

        private bool _isReadyToExecuteConsultativeTransfer = false;
        public bool IsReadyToExecuteConsultativeTransfer
        {
            get
            {
                return _isReadyToExecuteConsultativeTransfer;
            }
            set
            {
                _isReadyToExecuteConsultativeTransfer = value;
            }
        }

        /// <summary>
        /// Lazily attaches to the running Lync client with GetClient(false). If the first attempt
        /// throws, it tries once more. On failure it returns null, unless Debugger.ThrowOnException
        /// is set.
        /// </summary>
        [MethodName("LyncClient")]
        public LyncClient LyncClient
        {
            get
            {
                IDebugger debugger = null;
                // The debugger calls in this and other members only log and trace; they do not
                // change the result. The exception is Debugger.ThrowOnException, which makes the
                // outer catch rethrow instead of returning a fallback value.
                if (Debugger.DebuggingIsActive)
                {
                    debugger = Debugger.UserDebugger.StartMemberDebugging();
                }
                string debugStr = string.Empty;
                LyncClient retLyncClient = null;
                try
                {
                    // A cached client is returned as it is, even one that has since left the
                    // signed-in state, until ShutDown clears the field.
                    if(lyncClient == null)
                    {
                        try
                        {
                            // strCurrentLyncState becomes "Connected" even when GetClient returns
                            // null. Callers must still check for null.
                            lyncClient = LyncClient.GetClient(false);
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(lyncClient == null ? "lyncclient is not available" : "lyncclient is initialized");
                            }
                            strCurrentLyncState = "Connected";
                            retLyncClient = lyncClient;
                        }
                        catch
                        {
                            try
                            {
                                lyncClient = LyncClient.GetClient(false);
                                strCurrentLyncState = "Connected";
                                retLyncClient = lyncClient;
                            }
                            catch (LyncClientException lyncClientException)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error(lyncClientException);
                                }
                                // When both attempts throw, the field stays null and null is
                                // returned, so the next read tries to attach again.
                                retLyncClient = null;
                            }
                            catch (Exception emoje)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error(emoje);
                                }
                                retLyncClient = null;
                            }
                        }
                    }
                    else
                    {
                        retLyncClient = lyncClient;
                    }
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        if(retLyncClient != null)
                        {
                            debugStr = "returning lyreclient: " + retLyncClient.ToString();
                        }
                        else
                        {
                            debugStr = "returning lyncCient: null";
                        }
                    }
                    return retLyncClient;
                }
                catch (Exception e)
                {
                    // Reached only by exceptions outside the two attach attempts, because those
                    // have their own handlers.
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(e);
                        for(Exception innerE = e.InnerException; innerE != null; innerE = innerE.InnerException)
                        {
                            debugger.InnerError(innerE);
                        }
                        debugger.LastException = e;
                    }
                    if (Debugger.ThrowOnException)
                    {
                        throw e;
                    }
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        if (retLyncClient != null)
                        {
                            debugStr = "returning lyncclient";
                        }
                        else
                        {
                            debugStr = "returning lyncCient: null";
                        }

                    }
                    return null;
                }
                finally
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.StopMemberDebugging(debugStr);
                    }
                }
            }
        }
        #endregion
        #region lineinterface
        /// <summary>
        /// Places an outgoing call. If the client is not signed in yet, the call is queued and
        /// dialled after sign-in, or reported as unreachable after 120 seconds.
        /// </summary>
        [MethodName("MakeCall")]
        public bool MakeCall(string targetIdentifier)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }
            try
            {
                // A null target throws on the "//" check below and ends in the catch, which
                // returns false.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("targetIdentifier=" + targetIdentifier);
                }
                bool MakeCallReturn = false;
                // Targets containing "//" skip extension splitting and character filtering.
                if (!targetIdentifier.Contains("//"))
                {

                    // The separator comes from the host. A null or empty separator turns extension
                    // splitting off.
                    string strExtensionSplit = CallController.ExtensionSeperator();
                    string strExtension = string.Empty;
                    // The IndexOf test below requires the separator to come after the first
                    // character. For example, with "#", the target "#55" is not split; the filter
                    // then leaves "55" as the target, and no DTMF is queued.
                    if (string.IsNullOrEmpty(strExtensionSplit) == false)
                    {
                        // Splits only when the separator is found after the first character. For
                        // example, with separator "#", "0301234#55" dials "0301234" and leaves
                        // "55" in ExtensionSequence. The ExtensionSequence is sent as DTMF once
                        // the call connects.
                        if (targetIdentifier.IndexOf(strExtensionSplit) > 0)
                        {
                            strExtension = targetIdentifier.Substring(targetIdentifier.IndexOf(strExtensionSplit) + strExtensionSplit.Length);
                            CallController.ExtensionSequence = strExtension;
                            targetIdentifier = targetIdentifier.Substring(0, targetIdentifier.IndexOf(strExtensionSplit));
                        }
                    }
                    // Keeps only letters, digits, spaces, parentheses and '+'. For example, "+49
                    // (30) 123-45" becomes "+49 (30) 12345".
                    Regex rgx = new Regex("[^a-zA-Z0-9 ()+]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    targetIdentifier = rgx.Replace(targetIdentifier, string.Empty);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("formatedtargetIdentifier=" + targetIdentifier);
                    }
                }
                // Checks the cached field, not the LyncClient property, so no lazy connection is
                // attempted here.
                if (lyncClient != null && lyncClient.State == ClientState.SignedIn)
                {
                    // The immediate result is returned as it is. The queued branch below always
                    // returns false, even though the call may be dialled later.
                    MakeCallReturn = MakeCallInternal(targetIdentifier);
                }
                else
                {
                    // The user is told that initialization is needed, but this method does not
                    // call Initialize. The queued call is dialled only by lyncClient_StateChanged,
                    // when the client signs in while the cache is empty.
                    if (OnUserNotify != null)
                    {
                        OnUserNotify(this, "need to initialize, notify admin", false);
                    }
                    // The state text changes here, but nothing else is done to connect. Only the
                    // pending target and its timeout are set up below.
                    strCurrentLyncState = "Connecting";
                    // Only one pending call is kept. A new request replaces the earlier pending
                    // target and restarts its timeout timer.
                    if (smack != null)
                    {
                        try
                        {
                            smack -= MakeCallInternal;
                        }
                        catch { }
                        smack = null;

                        if (lyncTimeOutTimer != null)
                        {
                            try
                            {
                                // The old timer is stopped and disposed before a new one starts.
                                // This way only one timeout runs, for the single pending target.
                                lyncTimeOutTimer.Stop();
                                lyncTimeOutTimer.Enabled = false;
                                lyncTimeOutTimer.Close();
                                try
                                {
                                    lyncTimeOutTimer.Dispose();
                                }
                                catch { }
                                lyncTimeOutTimer = null;
                            }
                            catch (Exception tle)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error("Removing original timeout timer failed.", tle);
                                }
                            }
                        }
                        
                    }
                    // MakeCallInternal is stored here, not called. When it runs, it receives the
                    // target as filtered above.
                    smack = new MakeCallDelegate(MakeCallInternal);
                    strFunctionCallFrom = targetIdentifier;
                    // One-shot timer (AutoReset false). If the client has not signed in within 120
                    // s, lyncTimeOutTimer_Elapsed reports the call as unreachable.
                    lyncTimeOutTimer = new System.Timers.Timer(120000);      // timeout connection to Lync
                    lyncTimeOutTimer.Elapsed += lyncTimeOutTimer_Elapsed;
                    lyncTimeOutTimer.AutoReset = false;
                    // System.Timers.Timer raises Elapsed on a thread-pool thread. The timeout
                    // handler therefore runs apart from the caller and from client events.
                    lyncTimeOutTimer.Enabled = true;
                }
                if(Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("returning makecallreturn=" + MakeCallReturn.ToString());
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
                return MakeCallReturn;
            }
            catch(Exception e)
            {
                // Any exception, including one from the host's ExtensionSeperator, returns false
                // unless ThrowOnException is set.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e);
                    for (Exception innerE = e.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = e;
                }
                if (Debugger.ThrowOnException)
                {
                    throw e;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("returning false");
                }
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Do-not-disturb cannot be set through this plugin; calling this throws
        /// NotImplementedException.
        /// </summary>
        public bool SetDND(bool flag)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reports do-not-disturb as off in every case.
        /// </summary>
        public bool GetDND()
        {
            return false;
        }

        /// <summary>
        /// Starts the transfer as a new outgoing call through blindXferCall. The result is stored
        /// in IsConsultiveTransferCallActive and returned.
        /// </summary>
        public bool RequestTransferCallConsultative(string targetIdentifier)
        {
            bool retValue = false;
            // This write goes to the call that is active before the transfer. Once blindXferCall
            // creates its new call, that call becomes active, so the write on the next line lands
            // on it. If blindXferCall returns before creating a call, the old call receives false.
            IsConsultiveTransferCallActive = false;
            IsConsultiveTransferCallActive = blindXferCall(targetIdentifier);
            retValue = IsConsultiveTransferCallActive;
            if (OnUserNotify != null && retValue == false)
            {
                OnUserNotify(this, "Could not inititiate transfer", true);
            }
            return retValue;

        }

        /// <summary>
        /// Completing a consultative transfer is not supported; this always throws.
        /// </summary>
        public bool ConnectTransferCallConsultative()
        {
            throw new NotImplementedException("please remove this plugin if you recieve this error");
        }

        /// <summary>
        /// There is never a consultative call to drop, so this reports false.
        /// </summary>
        public bool DropConsultativeCall()
        {
            return false;
        }

        /// <summary>
        /// Connects to the client, starts initialization if the client is Uninitialized, and once
        /// signed in caches the managers and subscribes to conversation events. Any failure turns
        /// the 60 s retry timer on. Returns false when Disabled.
        /// </summary>
        [MethodName("Lync_Initialize")]
        public bool Initialize(object[] param)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }
            try
            {
                bool initializeReturn = false;
                // A disabled plugin neither attaches nor starts the retry timer. It stays idle
                // until Initialize is called again while enabled.
                if (Disabled)
                {
                    return false;
                }

                try
                {
                    // Branches on the cached field. Reading the LyncClient property on the next
                    // line is what attempts the attach.
                    if (lyncClient == null)
                    {
                        if(LyncClient != null)
                       {
                            // Both branches start the same initialization. Only the
                            // suppressed-mode branch reports success. Exceptions that
                            // RaceConditions classifies as races are swallowed.
                            if (LyncClient.InSuppressedMode && LyncClient.State == ClientState.Uninitialized)
                            {
                                try
                                {
                                    strCurrentLyncState = "Initializing";
                                    // Initialization finishes asynchronously. The callback only
                                    // re-subscribes the conversation events; sign-in is observed
                                    // later through lyncClient_StateChanged.
                                    LyncClient.BeginInitialize(_Lync_BeginTransfer_callback, null);
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Information("lync client BeginInitialize");
                                    }
                                    // If the state is still not SignedIn when checked further
                                    // down, this true is overwritten with false, the cache is
                                    // cleared and the retry timer starts.
                                    initializeReturn = true;
                                }
                                catch (LyncClientException le)
                                {
                                    strCurrentLyncState = "Not Initialized";
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Error("Lync cannot be initialized:" + le.Message, le);
                                    }
                                    initializeReturn = false;
                                }
                                catch (SystemException se)
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Error("Lync cannot be initialized:" + se.Message, se);
                                    }
                                    if (ExceptionClassifier.IsExpectedException(se))
                                    {
                                        //ignore race condition
                                    }
                                    else
                                    {
                                        // An exception that is not classified as expected goes to
                                        // the catch at the end of this try block. That catch
                                        // notifies the user and starts the retry timer.
                                        throw se;
                                    }
                                }
                            }
                            else if (!LyncClient.InSuppressedMode && LyncClient.State == ClientState.Uninitialized)
                            {
                                try
                                {
                                    strCurrentLyncState = "Initializing";
                                    // This branch leaves initializeReturn false; the later
                                    // SignedIn check decides the final result for both branches.
                                    LyncClient.BeginInitialize(_Lync_BeginTransfer_callback, null);
                                }
                                catch (LyncClientException le)
                                {
                                    strCurrentLyncState = "Not Initialized";
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Error("Lync cannot be initialized:" + le.Message, le);
                                    }
                                    initializeReturn = false;
                                }
                                catch (SystemException se)
                                {
                                    if (Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Error("Lync cannot be initialized:" + se.Message, se);
                                    }
                                    if (ExceptionClassifier.IsExpectedException(se))
                                    {
                                        //ignore race condition
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                            // Attaching counts as progress, so the next failure may show its
                            // message again.
                            errMsgIsSend = false;
                            // Retrying stops here. The signed-in check below turns the timer back
                            // on if the client is not ready.
                            LyncTimer.Enabled = false;
                            // Removed before being added, so it stays attached only once. Sign-in,
                            // sign-out and invalid states drive re-initialization from
                            // lyncClient_StateChanged.
                            LyncClient.StateChanged -= lyncClient_StateChanged;
                            LyncClient.StateChanged += lyncClient_StateChanged;
                        }
                        else //no client, signal error
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Error("Lync cannot be initialized, lyncClient is null");
                            }
                            strCurrentLyncState = "Not Initialized";
                            if (OnUserNotify != null && !errMsgIsSend)
                            {
                                OnUserNotify(this, "lync cannot be initialized or is offline", true);
                                errMsgIsSend = true;
                            }
                            PluginFailedReason = "lync not initialized (null)";
                            // The retry timer is the only way out of this state; each tick calls
                            // Initialize again.
                            LyncTimer.Enabled = true;
                            return false;
                        }
                    }
                    // Reached both after a fresh attach and when the client was already cached.
                    strCurrentLyncState = "Connected";
                    if (lyncClient != null)
                    {
                        // The property returns the cached client here, since the field was just
                        // checked to be non-null.
                        if (LyncClient.State != ClientState.SignedIn)
                        {
                            if (OnUserNotify != null && !errMsgIsSend)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error("Lync Client state is not signed in");
                                }
                                errMsgIsSend = true;
                                OnUserNotify(this, "not initialized correctly - state: " + lyncClient.State + " notify admin", true);
                            }
                            strCurrentLyncState = "Not Signed In";
                            //try to initialize again after timerTickt
                            ShutDown();
                            // ShutDown, called just above, has cleared the cached client. The next
                            // timer tick therefore goes through the attach path again. A later
                            // SignedIn event then takes the branch in lyncClient_StateChanged that
                            // re-initializes and dials any queued call.
                            LyncTimer.Enabled = true;
                            initializeReturn = false;
                        }
                        else
                        {
                            errMsgIsSend = false;
                            // These caches are read by the dialling, transfer and presence
                            // methods. They stay null until this branch runs.
                            conversationManager = LyncClient.ConversationManager;
                            contactManager = LyncClient.ContactManager;
                            self = LyncClient.Self;
                            automation = LyncClient.GetAutomation();
                            myContactUri = self.Contact.Uri.ToString();
                            //try to get myVoicemailURI
                            foreach (ContactEndpoint ep in (List<object>)self.Contact.GetContactInformation(ContactInformationType.ContactEndpoints))
                            {
                                // Only the first VoiceMail endpoint is taken. If there is none,
                                // voicemailURI keeps its earlier value.
                                if (ep.Type == ContactEndpointType.VoiceMail)
                                {
                                    voicemailURI = ep.Uri;
                                    break;
                                }
                            }
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information("Lync client ready to use now");
                            }
                            LyncTimer.Enabled = false;
                            strCurrentLyncState = "Ready";
                            try
                            {
                                // Handlers are removed before being added, so repeated Initialize
                                // calls do not subscribe twice. The conversation list is reset in
                                // between.
                                LyncClient.ConversationManager.ConversationAdded -= conversationManager_ConversationAdded;
                                LyncClient.ConversationManager.ConversationRemoved -= ConversationManager_ConversationRemoved;
                            }
                            catch
                            {
                            }
                            // Records of conversations tracked earlier are discarded here.
                            // Conversations that are already open are not registered again by this
                            // method; only newly added ones reach the handler.
                            MyLyncConvList = new List<MyLyncConv>();
                            LyncClient.ConversationManager.ConversationAdded += conversationManager_ConversationAdded;
                            LyncClient.ConversationManager.ConversationRemoved += ConversationManager_ConversationRemoved;
                            initializeReturn = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Every failure not handled above lands here. The user is notified each time,
                    // without the errMsgIsSend check, and the retry timer starts.
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("Lync cannot be initialized:" + ex.Message, ex);
                    }
                    strCurrentLyncState = "Not Initializerd";
                    if (OnUserNotify != null)
                    {
                        OnUserNotify(this, "Lync could not be initialized ", true);
                    }
                    PluginFailedReason = "lync cannot be initialized or is offline";
                    LyncTimer.Enabled = true;
                    initializeReturn = false;
                }
                return initializeReturn;
            }
            catch (Exception e)
            {
                // Reached only when the catch above or a debugger call throws. It returns false
                // without starting the retry timer.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e);
                    for (Exception innerE = e.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = e;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("returning false");
                }
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Starts tracking a conversation. This happens only if it has an Id property and a
        /// NewChatEvent subscriber. A conversation that is already tracked is skipped after
        /// NewChatEvent has fired.
        /// </summary>
        private void RegisterNewConversation(Conversation conversation)
        {
            // The Id entry is read only when it is present. A missing or empty Id makes the method
            // return without any change.
            string conversationId = conversation.Properties.ContainsKey(ConversationProperty.Id) ? conversation.Properties[ConversationProperty.Id].ToString() : null;
            if (!string.IsNullOrEmpty(conversationId) && NewChatEvent != null)
            {
                // Here NewChatEvent receives the id string, while
                // conversationManager_ConversationAdded passes the Conversation object itself.
                NewChatEvent(conversationId);
                MyLyncConv myLyncConv = new MyLyncConv(conversation, this);
                if (_myLyncConvList.Where(d => d.BoundConversation == myLyncConv.BoundConversation).FirstOrDefault() == null)
                {
                    _myLyncConvList.Add(myLyncConv);
                }
                else
                {
                    return;
                }
                // A fresh automation object is fetched here; the cached automation field is not
                // used.
                Microsoft.Lync.Model.Extensibility.ConversationWindow window = LyncClient.GetAutomation().GetConversationWindow(conversation);
                myLyncConv.ConversationWindowRef = window;
                // If the window has no handle yet, the handle is reported later from
                // ConversationWindowRef_StateChanged when the window reaches Created.
                if (window != null)
                {
                    if (window.Handle != IntPtr.Zero)
                    {
                        myLyncConv.ConversationWindowHandle = window.Handle;
                        List<IntPtr> convWindowHandles = new List<IntPtr>();
                        // Collects the handle of every open conversation window, including this
                        // one and windows whose handle is still zero.
                        foreach (Conversation conv in LyncClient.ConversationManager.Conversations)
                        {
                            Microsoft.Lync.Model.Extensibility.ConversationWindow convWindow = LyncClient.GetAutomation().GetConversationWindow(conv);
                            convWindowHandles.Add(convWindow.Handle);
                        }
                        if (ConversationWindowHandleEvent != null)
                        {
                            ConversationWindowHandleEvent(conversationId, myLyncConv.ConversationWindowHandle, convWindowHandles);
                        }
                    }
                    else
                    {
                        myLyncConv.ConversationWindowRef.StateChanged += ConversationWindowRef_StateChanged;
                    }
                }
                // Participants present at registration are recorded here. Participants who join
                // later arrive through BoundConversation_ParticipantAdded.
                foreach (Participant participant in conversation.Participants)
                {
                    string partUri = participant.Contact.Uri;
                    // A participant without a DisplayName property is recorded as "unknown". The
                    // ParticipantAdded handler uses "don't know" for the same case.
                    string partName = "unknown";
                    object prop = null;
                    if (participant.Properties.TryGetValue(ParticipantProperty.DisplayName, out prop))
                    {
                        partName = (string)prop;
                    }
                    if (participant.IsSelf)
                    {
                        MyLyncParticipant mlp = new MyLyncParticipant(partName, partUri, true);
                        myLyncConv.LyncParticipantList.Add(mlp);
                        if (ConversationParticipantChangedEvent != null)
                        {
                            ConversationParticipantChangedEvent(myLyncConv.ConversationID, partUri, partName, true, true);
                        }
                        // Self and remote participants get the same message handler, so messages
                        // from either side reach PersonSentMessageEvent. The handler is added only
                        // when the conversation has an instant message modality.
                        if (participant.Conversation.Modalities.ContainsKey(ModalityTypes.InstantMessage) && participant.Modalities != null)
                        {
                            InstantMessageModality im = participant.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality;
                            if (im != null)
                            {
                                im.InstantMessageReceived += Lync2013Wrapper_im_participantInstantMessageReceived;
                            }
                        }
                    }
                    else
                    {
                        MyLyncParticipant mlp = new MyLyncParticipant(partName, partUri, false);
                        myLyncConv.LyncParticipantList.Add(mlp);
                        // The first non-self participant becomes the primary remote party used in
                        // call state info.
                        if (string.IsNullOrEmpty(myLyncConv.PrimaryRemoteUri))
                        {
                            myLyncConv.PrimaryRemoteUri = partUri;
                            myLyncConv.PrimaryRemoteName = partName;
                        }
                        if (ConversationParticipantChangedEvent != null)
                        {
                            ConversationParticipantChangedEvent(myLyncConv.ConversationID, partUri, partName, true, false);
                        }
                        if (participant.Conversation.Modalities.ContainsKey(ModalityTypes.InstantMessage) && participant.Modalities != null)
                        {
                            InstantMessageModality im = participant.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality;
                            if (im != null)
                            {
                                im.InstantMessageReceived += Lync2013Wrapper_im_participantInstantMessageReceived;
                            }
                        }
                    }
                }
                // Adds the property, state and participant handlers without removing earlier ones.
                // The duplicate check above keeps this to one call per conversation.
                RegisterConversationEvents(myLyncConv);
                // State changes end calls, while action changes create and connect them. A
                // conversation whose audio/video entry is null gets neither handler and never
                // becomes a call.
                if (myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo] != null)
                {
                    myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += Lync2013Wrapper_StateChanged;
                    myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].ActionAvailabilityChanged += BoundConversation_ActionAvailabilityChanged;
                }
                // Marks the pending active call once its conversation has been registered here.
                if (activeLyncConversation != null)
                {
                    activeLyncConversation.ConversationAddedHandlerIsCompleted = true;
                }
                // Set only after every subscription above has succeeded. An earlier exception
                // leaves it false and propagates to the caller.
                myLyncConv.IsProperlyRegisterred = true;
            }
        }

        /// <summary>
        /// Blind-transfers the active call to a contact URI. Returns true as soon as the transfer
        /// has been started, not when it completes.
        /// </summary>
        public bool TransferCallBlind(string inTarget)
        {
            bool retTransfer = false;
            if (activeLyncConversation != null && activeLyncConversation.MyConversation != null)
            {
                Contact contact = null;
                try
                {
                    // The lookup uses contactManager, which is cached at sign-in.
                    contact = contactManager.GetContactByUri(inTarget);
                }
                catch (LyncClientException)
                {
                    if (OnUserNotify != null)
                    {
                        OnUserNotify(this, "Get contact from URI failed, target " + inTarget, true);
                    }
                    // A failed lookup leaves contact null, so no transfer starts and false is
                    // returned below.
                    retTransfer = false;
                }
                catch (SystemException se)
                {
                    if (ExceptionClassifier.IsExpectedException(se))
                    {
                        if (OnUserNotify != null)
                        {
                            OnUserNotify(this, "Get contact from URI failed, target " + inTarget, true);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                if (contact != null)
                {
                    List<string> inviteeList = new List<string>();
                    // The order is fixed: pluginOnTransfer reads index 0 as ModalityState, 1 as
                    // the invitee list and 2 as the AVModality.
                    object[] state = { ModalityState.Transferring, inviteeList, activeLyncConversation.avModality };
                    activeLyncConversation.avModality.BeginTransfer(contact, TransferOptions.None, new AsyncCallback(this.pluginOnTransfer), state);
                    // Set before the outcome is known, so IsConsultiveTransferCallActive reads
                    // true while the transfer runs. pluginOnTransfer does not reset it.
                    activeLyncConversation.TransferInProgress = true;
                    retTransfer = true;
                }
            }
            else if (OnUserNotify != null)
            {
                OnUserNotify(this, "No active call to transfer", true);
            }
            return retTransfer;
        }

        /// <summary>
        /// Derives call states from the audio/video actions the client makes available.
        /// AvailableModalityActions mirrors them so DropCall can pick Reject or Disconnect.
        /// </summary>
        [MethodName("Lync2013Wrapper_ActionAvailabilityChanged_lyncEvent")]
        private void BoundConversation_ActionAvailabilityChanged(object sender, ModalityActionAvailabilityChangedEventArgs e)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }
            try
            {
                AVModality avModality = null;
                // Only audio/video modalities are handled; any other sender passes through with no
                // effect.
                avModality = sender as AVModality;
                if (avModality != null)
                {
                    if (avModality.Conversation != null)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information("conversationid= " + avModality.Conversation.Properties[ConversationProperty.Id].ToString() + " actionAvailableChanged " + e.Action + (e.IsAvailable ? " isAvailable = true" : " isAvailable = false"));
                        }
                        // Conversations without a chat record are ignored here, so a call in an
                        // untracked conversation never gets a handle from this handler.
                        MyLyncConv myLyncConv = _myLyncConvList.Where(d => d.BoundConversation == avModality.Conversation).FirstOrDefault();
                        if (myLyncConv != null)
                        {
                            // An action is added on true only if it is missing, and removed on
                            // false only if it is present. The list therefore holds each available
                            // action once.
                            if (e.IsAvailable == true && myLyncConv.AvailableModalityActions.Contains(e.Action) == false)
                            {
                                myLyncConv.AvailableModalityActions.Add(e.Action);
                            }
                            else if (e.IsAvailable == false && myLyncConv.AvailableModalityActions.Contains(e.Action) == true)
                            {
                                myLyncConv.AvailableModalityActions.Remove(e.Action);
                            }

                            // Accept becoming available while Notified means an incoming call is
                            // ringing. A new handle is created only when no call is active, and it
                            // is reported as Offering.
                            if (e.IsAvailable == true && e.Action == ModalityAction.Accept && avModality.State == ModalityState.Notified)
                            {
                                //handle incoming call
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information("handling a new incoming call");
                                }
                                myLyncConv.AudioCallDirection = eCallDirection.Incoming;
                                // A second incoming call that rings while another call is active
                                // gets the Incoming mark on its chat record, but no handle and no
                                // events.
                                if (activeLyncConversation == null)
                                {
                                    activeLyncConversation = new LyncConversation(myLyncConv.BoundConversation);
                                    activeLyncConversation.relatedLMyLyncConv = myLyncConv;
                                    // cID is raised before use, so a handle never equals the
                                    // offset itself.
                                    cID++;
                                    activeLyncConversation.CallID = perfectVoiceOffset + cID;
                                    activeLyncConversation.IsActiveConversation = true;

                                    if (Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Information("Invoking OnCallStateEvent to offering and CallStateInfoEvent with PrimartyRemoteUri: " + myLyncConv.PrimaryRemoteUri + " and PrimartyRemoteName : " + myLyncConv.PrimaryRemoteName + " and CallID : ");
                                    }

                                    if (OnCallStateEvent != null)
                                    {
                                        OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Offering);
                                    }
                                    if (OnCallStateInfoEvent != null)
                                    {
                                        // Incoming layout: the remote party fills the caller
                                        // number and name slots, and its name also goes into the
                                        // last redirect number slot. The callee slots stay null.
                                        OnCallStateInfoEvent(activeLyncConversation.CallID, myLyncConv.PrimaryRemoteUri, myLyncConv.PrimaryRemoteName ,null,null, myLyncConv.PrimaryRemoteName, null);
                                    }

                                }
                            }

                            else if (e.IsAvailable == true && e.Action == ModalityAction.Disconnect)
                            {
                                if (myLyncConv.BoundConversation != null)
                                {
                                    // Disconnect becoming available while Connecting means our own
                                    // outgoing call is dialling. It is reported as AppNewCall plus
                                    // Dialing.
                                    if (myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting)
                                    {

                                        //handle outgoing call
                                        myLyncConv.AudioCallDirection = eCallDirection.Outgoing;
                                        // When MakeCallInternal or blindXferCall has already made
                                        // the call active, nothing happens here, so AppNewCall and
                                        // Dialing are not raised twice. A call dialled in the
                                        // client itself arrives with no active call and gets its
                                        // handle now.
                                        if (activeLyncConversation == null)
                                        {
                                            activeLyncConversation = new LyncConversation(myLyncConv.BoundConversation);
                                            activeLyncConversation.relatedLMyLyncConv = myLyncConv;
                                            cID++;
                                            activeLyncConversation.CallID = perfectVoiceOffset + cID;
                                            activeLyncConversation.IsActiveConversation = true;

                                            if (AppNewCall != null)
                                            {
                                                AppNewCall(activeLyncConversation.CallID);
                                            }

                                            if (Debugger.DebuggingIsActive && debugger != null)
                                            {
                                                debugger.Information("Invoking OnCallStateEvent to Dialing and CallStateInfoEvent with PrimartyRemoteUri: " + myLyncConv.PrimaryRemoteUri + " and PrimartyRemoteName : " + myLyncConv.PrimaryRemoteName + " and CallID : ");
                                            }
                                            if (OnCallStateEvent != null)
                                            {
                                                OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Dialing);
                                            }
                                            if (OnCallStateInfoEvent != null)
                                            {
                                                // Outgoing layout: the caller slots are null, and
                                                // the remote party fills the callee number and name
                                                // slots. Its name is also repeated in the last
                                                // redirect number slot.
                                                OnCallStateInfoEvent(activeLyncConversation.CallID, null, null, myLyncConv.PrimaryRemoteUri, myLyncConv.PrimaryRemoteName, myLyncConv.PrimaryRemoteName, null);
                                            }
                                        }
                                    }
                                    else if (myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connected && activeLyncConversation != null)
                                    {
                                        if (Debugger.DebuggingIsActive && debugger != null)
                                        {
                                            debugger.Information("Invoke OnCallStateEvent to Dial the Digits that had to be sent to other party");
                                        }
                                        // Disconnect becoming available on a Connected modality
                                        // marks the call as answered, for outgoing and incoming
                                        // calls alike.
                                        if (OnCallStateEvent != null)
                                        {
                                            OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Connected);
                                        }

                                        // Extension digits stored by MakeCall are sent once as
                                        // DTMF through the active call's audio channel and then
                                        // cleared. A later Connected event therefore does not
                                        // resend them.
                                        if (string.IsNullOrEmpty(CallController.ExtensionSequence) == false && activeLyncConversation.avModality != null && activeLyncConversation.avModality.AudioChannel != null && activeLyncConversation.avModality.AudioChannel.CanInvoke(ChannelAction.SendDtmf))
                                        {
                                            AsyncCallback callback = new AsyncCallback(activeLyncConversation.avModality.AudioChannel.EndSendDtmf);
                                            activeLyncConversation.avModality.AudioChannel.BeginSendDtmf(CallController.ExtensionSequence, callback, null);
                                            CallController.ExtensionSequence = null;
                                        }
                                    }
                                }
                            }
                            else if(e.IsAvailable == true && e.Action == ModalityAction.Retrieve && myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connected)
                            {
                                // Retrieve becoming available on a connected call is reported as
                                // Connected again.
                                if(activeLyncConversation != null)
                                {
                                    if(Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Information ("Invoke OnCallEvent to connect if available");
                                    }
                                    if(OnCallStateEvent != null)
                                    {
                                        OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Connected);
                                    }
                                }
                            }
                            else if(e.IsAvailable == true && e.Action == ModalityAction.Connect && myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Disconnected)
                            {
                                // Connect becoming available on a Disconnected modality means the
                                // call has ended. Only the active call's own conversation clears
                                // it.
                                if(activeLyncConversation != null && activeLyncConversation.MyConversation == myLyncConv.BoundConversation)
                                {
                                    if(Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Information("Invoke OnCallEvent to LineCallState DisConnected");
                                    }
                                    if(OnCallStateEvent != null)
                                    {
                                        OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Disconnected);
                                    }
                                    // Handlers are detached before the field is cleared, because
                                    // the unregister method needs the instance. The entry in
                                    // lyncConversationsList is left in place.
                                    activeLyncConversationUnRegister(activeLyncConversation);
                                    activeLyncConversation = null;
                                }
                            }
                        }
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            catch(Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerE = ex.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Ends the active call when its audio/video modality disconnects normally (StatusCode 0).
        /// Other conversations and non-zero status codes are ignored.
        /// </summary>
        private void Lync2013Wrapper_StateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            if(e.StatusCode == 0 && e.NewState == ModalityState.Disconnected && activeLyncConversation != null)
            {
                AVModality avModality = null;
                avModality = sender as AVModality;
                if(avModality != null)
                {
                    if(avModality.Conversation != null)
                    {
                        MyLyncConv myLyncConv = _myLyncConvList.Where(d => d.BoundConversation == avModality.Conversation).FirstOrDefault();
                        if(myLyncConv != null)
                        {
                            if(activeLyncConversation.MyConversation == myLyncConv.BoundConversation)
                            {
                                if(OnCallStateEvent != null)
                                {
                                    OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Disconnected);
                                }
                                // As in the other state handlers, the stored entry in
                                // lyncConversationsList is not removed here. Only the drop methods
                                // and DropAllCalls remove entries.
                                activeLyncConversationUnRegister(activeLyncConversation);
                                activeLyncConversation = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribed again in activeLyncConversationUnRegister. Both must list the same four
        /// events.
        /// </summary>
        private void activeLyncConversationRegister(LyncConversation _lConv)
        {
            if(_lConv != null)
            {
                // Only MakeCallInternal and blindXferCall call this method. Calls created from
                // client events or by CreateLyncConversation therefore have no participant info,
                // states or drop requests forwarded from their LyncConversation.
                _lConv.SignalParticipantInfoEvent += _lConv_SignalParticipantInfoEvent;
                _lConv.ConvOnCallStateEvent += _lConv_OnCallStateEvent;
                _lConv.ConvOnCallStateInfoEvent += _lConv_OnCallStateInfoEvent;
                _lConv.RequestDropCallEvent += InvokedDropCall;
            }
        }

        private void activeLyncConversationUnRegister(LyncConversation lConv)
        {
            if(lConv != null)
            {
                lConv.SignalParticipantInfoEvent -= _lConv_SignalParticipantInfoEvent;
                lConv.ConvOnCallStateEvent -= _lConv_OnCallStateEvent;
                lConv.ConvOnCallStateInfoEvent -= _lConv_OnCallStateInfoEvent;
                lConv.RequestDropCallEvent -= InvokedDropCall;
            }
        }

        /// <summary>
        /// Passes state events raised by the LyncConversation through unchanged.
        /// _lConv_OnCallStateInfoEvent below does the same for call details.
        /// </summary>
        private void _lConv_OnCallStateEvent(int inCallID, LineCallState inState)
        {
            if(OnCallStateEvent != null)
            {
                OnCallStateEvent(inCallID, inState);
            }
        }

        private void _lConv_OnCallStateInfoEvent(int inCallID, string inCallerNumber, string inCallerFullName, string inCalleeNumber, string inCalleeFullName, string inLastRedirectNumber, string inLastRedirectName)
        {
            if(OnCallStateInfoEvent != null)
            {
                OnCallStateInfoEvent(inCallID, inCallerNumber, inCallerFullName, inCalleeNumber, inCalleeFullName, inLastRedirectNumber, inLastRedirectName);
            }
        }

        /// <summary>
        /// Reports caller and callee URIs for the active call. For incoming calls the remote party
        /// is the caller. For outgoing calls self is the caller.
        /// </summary>
        private void _lConv_SignalParticipantInfoEvent(Microsoft.Lync.Model.Conversation.Participant theParticipant)
        {
            if(activeLyncConversation != null)
            {
                if (activeLyncConversation.Direction == LyncConversation.enumCallDirection.Incoming)
                {
                    // Either URI can be null. A null URI is passed on as null without cleanup.
                    string strCallerURI = activeLyncConversation.GetParticipantURI();
                    string strCalleeURI = activeLyncConversation.GetSelfURI();
                    if (strCallerURI != null)
                    {
                        // The ";user=phone" check runs first. A URI replaced by OMIT no longer
                        // contains "tel:".
                        if (strCallerURI.Contains(";user=phone"))
                        {
                            strCallerURI = OMIT;
                        }
                        // Keeps only the part before the first ';'. For example,
                        // "tel:+4930123;ext=5" becomes "tel:+4930123".
                        if (strCallerURI.Contains("tel:"))
                        {
                            strCallerURI = strCallerURI.Split(new char[] { ';' })[0];
                        }
                    }
                    if (strCalleeURI != null)
                    {
                        if (strCalleeURI.Contains(";user=phone"))
                        {
                            strCalleeURI = OMIT;
                        }
                        if (strCalleeURI.Contains("tel:"))
                        {
                            strCalleeURI = strCalleeURI.Split(new char[] { ';' })[0];
                        }
                    }
                    if (OnCallStateInfoEvent != null)
                    {
                        OnCallStateInfoEvent(activeLyncConversation.CallID, strCallerURI, null, strCalleeURI, null, null, null);
                    }
                    // Returns here so that the outgoing layout below does not fire as well.
                    return;
                }
                // Any direction other than Incoming uses this layout: self fills the caller slot
                // and the remote party the callee slot, with the same OMIT and tel: cleanup.
                string strSelfURI = activeLyncConversation.GetSelfURI();
                string strParticipantURI = activeLyncConversation.GetParticipantURI();
                if (strSelfURI != null)
                {
                    if (strSelfURI.Contains(";user=phone"))
                    {
                        strSelfURI = OMIT;
                    }
                    if (strSelfURI.Contains("tel:"))
                    {
                        strSelfURI = strSelfURI.Split(new char[] { ';' })[0];
                    }
                }
                if(strParticipantURI != null)
                {
                    if (strParticipantURI.Contains(";user=phone"))
                    {
                        strParticipantURI = OMIT;
                    }

                    if (strParticipantURI.Contains("tel:"))
                    {
                        strParticipantURI = strParticipantURI.Split(new char[] { ';' })[0];
                    }
                }
                if (OnCallStateInfoEvent != null)
                {
                    OnCallStateInfoEvent(activeLyncConversation.CallID, strSelfURI, null, strParticipantURI, null, null, null);
                }
            }
        }

        /// <summary>
        /// Returns the handle of the tracked call bound to conv, or -1 if there is none.
        /// </summary>
        private int FindActiveConversation(Conversation conv)
        {
            int retCallHandle = -1;
            if(lyncConversationsList != null && lyncConversationsList.Count > 0)
            {
                foreach(var pair in lyncConversationsList)
                {
                    // Compares by reference; the first match in dictionary enumeration order wins.
                    if(pair.Value.MyConversation == conv)
                    {
                        retCallHandle = pair.Key;
                        return retCallHandle;
                    }
                }
            }
            return retCallHandle;
        }

        /// <summary>
        /// Returns the first tracked call whose conversation is Active and whose audio is
        /// Connected, or -1.
        /// </summary>
        private int FindConnectedConversation()
        {
            int retCallHandle = -1;
            if (lyncConversationsList != null && lyncConversationsList.Count > 0)
            {
                foreach (var pair in lyncConversationsList)
                {
                    // Both the conversation state and the audio state must match. Entries are read
                    // directly, so each stored call needs a conversation and an audio/video
                    // modality.
                    if (pair.Value.MyConversation.State == ConversationState.Active && pair.Value.avModality.State == ModalityState.Connected)
                    {
                        retCallHandle = pair.Key;
                        return retCallHandle;
                    }
                }
            }
            return retCallHandle;
        }

        /// <summary>
        /// Creates, stores and activates a new call record. Notified audio means incoming. Audio
        /// that is already connected while other calls are tracked is also treated as incoming.
        /// </summary>
        private LyncConversation CreateLyncConversation(Conversation conv)
        {
            LyncConversation newConversation = new LyncConversation(conv);
            cID++;
            newConversation.Direction = newConversation.avModality.State == ModalityState.Notified ? LyncConversation.enumCallDirection.Incoming : LyncConversation.enumCallDirection.Outgoing;
            // The Count check runs before this call is added. A connected call therefore counts as
            // incoming only when another call was already stored.
            if (newConversation.avModality.State == ModalityState.Connected && lyncConversationsList.Count > 0)
            {
                newConversation.Direction = LyncConversation.enumCallDirection.Incoming;
            }
            newConversation.CallID = perfectVoiceOffset + cID;
            // Handles are unique because cID was raised just above; Dictionary.Add would throw on
            // a repeated key.
            lyncConversationsList.Add(newConversation.CallID, newConversation);
            activeLyncConversation = newConversation;
            activeLyncConversation.IsActiveConversation = true;
            // Registers the LyncConversation's own conversation events, but not the forwarders
            // that activeLyncConversationRegister adds.
            activeLyncConversation.RegisterConversationEvents(conv);
            return newConversation;
        }

        /// <summary>
        /// Dials targetIdentifier. This happens only when no call is active; otherwise it returns
        /// false without dialling.
        /// </summary>
        [MethodName("MakeCallInternal")]
        private bool MakeCallInternal ( string targetIdentifier)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging();
            }
            string debugStr = string.Empty;
            bool retMakeCall = false;
            try
            {
                Contact contact;
                if (activeLyncConversation == null)
                {
                    if(targetIdentifier.Equals(OMIT))
                    {
                        OnUserNotify(this, "Omit call", false);
                        return false;
                    }
                    Regex rgx = new Regex("[^a-zA-Z0-9 ()+]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    // BeforeDial may rewrite the number. It runs only for targets longer than the
                    // controller's minimum length that contain no "//".
                    if(!targetIdentifier.Contains("//") && targetIdentifier.Length > CallController.GetMinimumNumberLength() && BeforeDial != null)
                    {
                        // The handler's return value replaces the target completely, including for
                        // the contact lookup below.
                        targetIdentifier = BeforeDial(this, targetIdentifier);
                    }

                    contact = null;
                    try
                    {
                        // If no contact resolves, contact stays null; the method then logs and
                        // returns false at the end.
                        contact = contactManager.GetContactByUri(targetIdentifier);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(targetIdentifier + " resolved to contact");
                        }
                    }
                    catch (LyncClientException lee)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Error("getContactByUri failed for targetIdentifier " + targetIdentifier, lee);
                        }
                        if (OnUserNotify != null)
                        {
                            OnUserNotify(this, "Get contact from URI failed, target " + targetIdentifier, true);
                        }
                        retMakeCall = false;
                    }
                    catch (SystemException se)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Error("getContactByUri failed for targetIdentifier " + targetIdentifier, se);
                        }
                        if (ExceptionClassifier.IsExpectedException(se))
                        {
                            //ignore race condition
                        }
                        else
                        {
                            throw;
                        }
                    }
                    if (contact != null)
                    {
                        Conversation conv = null;
                        try
                        {
                            // Creating the conversation raises ConversationAdded. That handler
                            // builds the chat record this method looks up a few lines below.
                            conv = LyncClient.ConversationManager.AddConversation();
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information("conversationManger Addconversation");
                            }
                        }
                        catch (LyncClientException lec)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Error(lec);
                            }
                            if (activeLyncConversation != null && lyncConversationsList.ContainsKey(activeLyncConversation.CallID))
                            {
                                lyncConversationsList.Remove(activeLyncConversation.CallID);
                            }
                            activeLyncConversation = null;
                            if (OnUserNotify != null)
                            {
                                try
                                {
                                    OnUserNotify(this, "Cannot initialize Lync-Call to " + contact.Uri.ToString(), true);
                                }
                                catch
                                {
                                    OnUserNotify(this, "Cannot initialize LYMC - Call, Contact error", true);
                                }
                            }
                            retMakeCall = false;
                        }
                        catch (SystemException se)
                        {
                            if (ExceptionClassifier.IsExpectedException(se))
                            {
                                //ignore race condition
                            }
                            else
                            {
                                throw;
                            }
                        }

                        if (contact != null && conv != null)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information("trying to AddConversation");
                            }
                            try
                            {
                                MyLyncConv relatedMyLyncConv = null;
                                // Made active before the participant is added and the connect
                                // starts. BoundConversation_ActionAvailabilityChanged then finds
                                // an active call and does not create a second handle for it.
                                this.activeLyncConversation = new LyncConversation(conv);
                                // The chat record for the new conversation may still be
                                // registering on another thread. This waits up to one second, and
                                // relatedLMyLyncConv stays null if none was found.
                                Task.Factory.StartNew(delegate (object state)
                                {
                                    // A single lookup, not a retry loop: the record is found only
                                    // if ConversationAdded has already added it by the time this
                                    // task runs.
                                    relatedMyLyncConv = _myLyncConvList.Where(d => d.BoundConversation == conv).FirstOrDefault();
                                }, default(CancellationToken), TaskCreationOptions.PreferFairness).Wait(1000);
                                activeLyncConversation.relatedLMyLyncConv = relatedMyLyncConv;

                                // Forwards participant info, states and drop requests from this
                                // call. Each abandon path below removes these forwarders again.
                                activeLyncConversationRegister(activeLyncConversation);
                                cID++;
                                activeLyncConversation.CallID = perfectVoiceOffset + cID;
                                activeLyncConversation.Direction = LyncConversation.enumCallDirection.Outgoing;

                                Participant part = conv.AddParticipant(contact);
                                activeLyncConversation.IsActiveConversation = true;
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information("Conversation .addParticipant");
                                }

                                AsyncCallback callback = new AsyncCallback(new AsyncCallbackInvoker(activeLyncConversation.avModality.EndConnect).InvokeCallback);
                                // If Connect cannot be invoked, the call is abandoned before
                                // BeginConnect.
                                if (activeLyncConversation.avModality.CanInvoke(ModalityAction.Connect) == false)
                                {
                                    if (OnUserNotify != null)
                                    {
                                        OnUserNotify(this, "Cannot initialize in right state LYNC-Call", true);
                                    }
                                    activeLyncConversation.IsActiveConversation = false;
                                    activeLyncConversation.UnregisterConversationEvents(activeLyncConversation.MyConversation);
                                    activeLyncConversationUnRegister(activeLyncConversation);
                                    activeLyncConversation = null;
                                    return false;
                                }

                                // Dialling starts asynchronously, and EndConnect runs through the
                                // wrapped callback. The property checks below read the modality
                                // right after the start.
                                activeLyncConversation.avModality.BeginConnect(callback, null);

                                if (activeLyncConversation.avModality != null && activeLyncConversation.avModality.AudioChannel != null && activeLyncConversation.avModality.AudioChannel.Modality != null)
                                {
                                    object ObjectState = null; 
                                    object objectValue = null;
                                    activeLyncConversation.avModality.Properties.TryGetValue(ModalityProperty.Active, out ObjectState);
                                    activeLyncConversation.avModality.Properties.TryGetValue(ModalityProperty.Held, out objectValue);
                                    bool avState = (bool)ObjectState;
                                    bool effectiveAudioState = (bool)objectValue;

                                    // A tel: target needs the Active property to be true. Other
                                    // targets need Held to be true. Otherwise the call is reported
                                    // as unsupported and abandoned.
                                    if (targetIdentifier.Contains("tel:") & avState)
                                    { 
                                        // The single & evaluates both operands, but they are plain
                                        // values, so the result is the same as with &&. A tel:
                                        // target with Active set is announced, and its participant
                                        // details are reported.
                                        if (AppNewCall != null)
                                        {
                                            AppNewCall(activeLyncConversation.CallID);
                                        }
                                        _lConv_SignalParticipantInfoEvent(part);

                                        // The call is stored for DropAllCalls and RaiseOnLogEvent
                                        // only while it is still ringing or connecting.
                                        if(activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified || activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting)
                                        {
                                            lyncConversationsList.Add(activeLyncConversation.CallID, activeLyncConversation);
                                        }
                                    }
                                    else
                                    {
                                        if (targetIdentifier.Contains("tel:") && avState == false)
                                        {
                                            if (OnUserNotify != null)
                                            {
                                                OnUserNotify(this, "The Participant does not support Lync-Calls", true);
                                            }
                                            activeLyncConversation.IsActiveConversation = false;
                                            activeLyncConversation.UnregisterConversationEvents(activeLyncConversation.MyConversation);
                                            activeLyncConversationUnRegister(activeLyncConversation);
                                            activeLyncConversation = null;
                                            return false;
                                        }
                                        if (targetIdentifier.Contains("tel:") == false & effectiveAudioState)
                                        {
                                            if (AppNewCall != null)
                                            {
                                                AppNewCall(activeLyncConversation.CallID);
                                            }
                                            _lConv_SignalParticipantInfoEvent(part);
                                            // Non-tel targets use a looser rule than the tel:
                                            // branch: any state except Invalid and Disconnected is
                                            // stored.
                                            if(activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Invalid && activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected)
                                            {
                                                lyncConversationsList.Add(activeLyncConversation.CallID, activeLyncConversation);
                                            }
                                        }
                                        else if (targetIdentifier.Contains("tel:") == false && effectiveAudioState == false)
                                        {
                                            if (OnUserNotify != null)
                                            {
                                                OnUserNotify(this, "The Participant does not support Lync-Calls", true);
                                            }
                                            activeLyncConversation.IsActiveConversation = false;
                                            activeLyncConversation.UnregisterConversationEvents(activeLyncConversation.MyConversation);
                                            activeLyncConversationUnRegister(activeLyncConversation);
                                            activeLyncConversation = null;
                                            return false;
                                        }
                                    }
                                }
                            }
                            catch (LyncClientException le)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error(le);
                                }
                                if (OnUserNotify != null)
                                {
                                    try
                                    {
                                        OnUserNotify(this, "Cannot initialize lync Call to " + contact.Uri.ToString(), true);
                                    }
                                    catch
                                    {
                                        OnUserNotify(this, "Cannot initialize lync call to(user) -rror", true);
                                    }
                                }
                                retMakeCall = false;
                            }
                            catch (SystemException se)
                            {
                                if(ExceptionClassifier.IsExpectedException(se))
                                {
                                    //ignore race condition
                                }
                                else
                                {
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            if(Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Error("avModality, Modality or AudioChannel or modality is null", null);
                            }
                        }
                        // Once a contact has resolved, true is returned even if creating the
                        // conversation failed.
                        retMakeCall = true;
                    }
                    else
                    {
                        if(Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Error(targetIdentifier + " could not be resolved to contact");
                        }
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugStr = "returning " + retMakeCall.ToString();
                }
                return retMakeCall;
            }
            catch (Exception e)
            {
                // Unexpected exceptions, including unclassified ones rethrown above, return false
                // unless ThrowOnException is set.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(e);
                    for (Exception innerE = e.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = e;
                }
                if (Debugger.ThrowOnException)
                {
                    throw e;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugStr = "returning " + false.ToString();

                }
                return false;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging(debugStr);
                }
            }
        }

        /// <summary>
        /// Same dialling sequence as MakeCallInternal, used for transfers. Here the filter runs
        /// before BeforeDial, and no active-call check is made.
        /// </summary>
        private bool blindXferCall( string targetIdentifier)
        {
            if ( targetIdentifier.Equals(OMIT))
            {
                OnUserNotify(this, "Omit call", false);
                return false;
            }
            Regex rgx = new Regex("[^a-zA-Z0-9 ()+]", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Filtering happens here. MakeCall filters before MakeCallInternal, but transfer
            // targets reach this method unfiltered.
            targetIdentifier = rgx.Replace(targetIdentifier, string.Empty);
            // No '/' survives the filter, so the "//" test here always passes.
            if (targetIdentifier.Length > CallController.GetMinimumNumberLength() && !targetIdentifier.Contains("//") && BeforeDial != null)
            {
                targetIdentifier = BeforeDial(this, targetIdentifier);
            }
            // Stays false unless BeginConnect is reached.
            bool retXferCall = false;
            Contact contact = null;
            try
            {
                contact = contactManager.GetContactByUri(targetIdentifier);
            }
            catch(LyncClientException)
            {
                if (OnUserNotify != null)
                {
                    OnUserNotify(this, "Get contact from URI failed, target " + targetIdentifier, true);
                }
            }
            catch(SystemException se)
            {
                if(ExceptionClassifier.IsExpectedException(se))
                {
                    //ignore race condition
                }
                else
                {
                    throw;
                }
            }
            if(contact != null)
            {
                Conversation conv = null;
                try
                {
                    conv = LyncClient.ConversationManager.AddConversation();
                }
                catch (LyncClientException)
                {
                    if (OnUserNotify != null)
                    {
                        try
                        {
                            OnUserNotify(this, "Cannot initialize Lync-Call to " + contact.Uri.ToString(), true);
                        }
                        catch
                        {
                            OnUserNotify(this, "Cannot initialize LYMC - Call, Contact error", true);
                        }
                    }
                }
                catch (SystemException se)
                {
                    if (ExceptionClassifier.IsExpectedException(se))
                    {
                        //ignore race condition
                    }
                    else
                    {
                        throw;
                    }
                }
                if (contact != null && conv != null)
                {
                    try
                    {
                        activeLyncConversation = new LyncConversation(conv);
                        activeLyncConversationRegister(activeLyncConversation);
                        cID++;
                        activeLyncConversation.CallID = perfectVoiceOffset + cID;
                        activeLyncConversation.Direction = LyncConversation.enumCallDirection.Outgoing;
                        Participant part = conv.AddParticipant(contact);
                        activeLyncConversation.IsActiveConversation = true;
                        // Unlike MakeCallInternal, this path also registers the LyncConversation's
                        // own conversation events, as CreateLyncConversation does.
                        activeLyncConversation.RegisterConversationEvents(activeLyncConversation.MyConversation);
                        AsyncCallback callback = new AsyncCallback(new AsyncCallbackInvoker(activeLyncConversation.avModality.EndConnect).InvokeCallback);
                        if (activeLyncConversation.avModality.CanInvoke(ModalityAction.Connect) == false)
                        {
                            OnUserNotify(this, "Cannot initialize in right state LYNC-Call", true);
                            activeLyncConversation.IsActiveConversation = false;
                            activeLyncConversation.UnregisterConversationEvents(activeLyncConversation.MyConversation);
                            return false;
                        }
                        activeLyncConversation.avModality.BeginConnect(callback, null);
                        // Set right after BeginConnect. The abandon paths below still return false
                        // explicitly.
                        retXferCall = true;
                        if (activeLyncConversation.avModality != null && activeLyncConversation.avModality.AudioChannel != null && activeLyncConversation.avModality.AudioChannel.Modality != null)
                        {
                            object ObjectState = null;
                            object objectValue = null;
                            activeLyncConversation.avModality.Properties.TryGetValue(ModalityProperty.Active, out ObjectState);
                            activeLyncConversation.avModality.Properties.TryGetValue(ModalityProperty.Held, out objectValue);
                            bool avState = (bool)ObjectState;
                            bool effectiveAudioState = (bool)objectValue;
                            if (targetIdentifier.Contains("tel:") & avState)
                            {
                                AppNewCall(activeLyncConversation.CallID);
                                _lConv_SignalParticipantInfoEvent(part);
                                if (activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified || activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting)
                                {
                                    lyncConversationsList.Add(activeLyncConversation.CallID, activeLyncConversation);
                                }
                            }
                            else
                            {
                                if (targetIdentifier.Contains("tel:") && avState == false)
                                {
                                    OnUserNotify(this, "The Participant does not support Lync-Calls", true);
                                    activeLyncConversation.IsActiveConversation = false;
                                    activeLyncConversation.UnregisterConversationEvents(activeLyncConversation.MyConversation);
                                    return false;
                                }
                                if (targetIdentifier.Contains("tel:") == false & effectiveAudioState)
                                {
                                    AppNewCall(activeLyncConversation.CallID);
                                    _lConv_SignalParticipantInfoEvent(part);
                                    if (activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Invalid && activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected)
                                    {
                                        lyncConversationsList.Add(activeLyncConversation.CallID, activeLyncConversation);
                                    }
                                }
                                else if (targetIdentifier.Contains("tel:") == false && effectiveAudioState == false)
                                {
                                    OnUserNotify(this, "The Participant does not support Lync-Calls", true);
                                    activeLyncConversation.IsActiveConversation = false;
                                    activeLyncConversation.UnregisterConversationEvents(activeLyncConversation.MyConversation);
                                    return false;
                                }
                            }
                        }
                    }
                    catch (LyncClientException)
                    {
                        if (OnUserNotify != null)
                        {
                            try
                            {
                                OnUserNotify(this, "Cannot initialize lync Call to " + contact.Uri.ToString(), true);
                            }
                            catch
                            {
                                OnUserNotify(this, "Cannot initialize lync call to(user) -rror", true);
                            }
                        }
                    }
                    catch (SystemException se)
                    {
                        if (ExceptionClassifier.IsExpectedException(se))
                        {
                            //ignore race condition
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
            }
            return retXferCall;
        }

        public IPluginConfiguration GetConfigControl()
        {
            // Each call builds a new control and connects its translation requests to the host
            // handler.
            IPluginConfiguration configControl = new LyncWrapper.ucLyncPlugin(this);
            configControl.OnTranslationRequest += configControl_OnTranslationRequest;
            return configControl;
        }

        private string configControl_OnTranslationRequest(string translationKey, string defaultText)
        {
            // Without a host handler this returns an empty string, not the default text.
            string retTranslation = string.Empty;
            if (OnTranslationRequest != null)
            {
                retTranslation = OnTranslationRequest(translationKey, defaultText);
            }
            return retTranslation;
        }

        public ISetupPlugin GetSetupPlugin()
        {
            // No setup plugin is offered; callers receive null.
            return null;
        }

        /// <summary>
        /// Ends the transfer begun in TransferCallBlind. It does nothing when no call is active at
        /// completion.
        /// </summary>
        private void pluginOnTransfer (IAsyncResult result)
        {
            if((result.IsCompleted) && ( activeLyncConversation != null))
            {
                activeLyncConversation.ConsultTransferTargetConversation = null;
                object[] resultState = (object[])(result.AsyncState);
                // The locals read from the state array are only initial values. EndTransfer
                // overwrites both through its out parameters, and their results are not used
                // afterwards.
                ModalityState resultModalityState = (ModalityState)resultState[0];
                IList<string> resultInvitieeList = (List<string>)resultState[1];
                ((AVModality)resultState[2]).EndTransfer(out resultModalityState, out resultInvitieeList, result);
            }
        }
        /// <summary>
        /// Callback of BeginInitialize. It re-subscribes to conversation added and removed events
        /// once, removing earlier subscriptions first.
        /// </summary>
        private void _Lync_BeginTransfer_callback ( System.IAsyncResult result)
        {
            try
            {
                LyncClient.ConversationManager.ConversationAdded -= conversationManager_ConversationAdded;
                LyncClient.ConversationManager.ConversationRemoved -= ConversationManager_ConversationRemoved;
            }
            catch { }
            // Subscribes through the LyncClient property, which attaches again if ShutDown has
            // cleared the cache in the meantime.
            LyncClient.ConversationManager.ConversationAdded += conversationManager_ConversationAdded;
            LyncClient.ConversationManager.ConversationRemoved += ConversationManager_ConversationRemoved;

        }     

        #endregion
        #endregion

        #region eventHandlers
        /// <summary>
        /// Signing in re-initializes a client that was shut down and dials any queued call.
        /// Invalid, signing-out, signed-out and shutting-down states drop the cached client and
        /// start the retry timer.
        /// </summary>
        [MethodName("lyncClient_StateChanged")]
        void lyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(e.NewState.ToString());
                }
                if (e.NewState == ClientState.SignedIn)
                {
                    // A null field means ShutDown cleared the cache, so a full Initialize runs
                    // before anything is dialled.
                    if(lyncClient == null)
                    {
                        bool retInitLyncClient = Initialize(null);
                        if (retInitLyncClient == true)
                        {
                            SignallStateReady();
                            LyncTimer.Enabled = false;
                        }
                        // The queued call is made only after a successful Initialize. It is then
                        // cleared, so it runs once.
                        if (retInitLyncClient == true && smack != null &&  strFunctionCallFrom != string.Empty)
                        {
                            // The queued call is dialled synchronously inside this handler.
                            smack(strFunctionCallFrom);
                            smack -= MakeCallInternal;
                            strFunctionCallFrom = string.Empty;
                            smack = null;
                        }
                    }
                    else
                    {
                        // With a cached client, only the ready signal is sent. A queued call is
                        // not dialled on this path; it is reported as unreachable when its timeout
                        // fires.
                        SignallStateReady();
                    }
                }
                else if (e.NewState == ClientState.Invalid)
                {
                    // Invalid gets the same handling as the sign-out states below: the cache is
                    // cleared and the 60 second timer retries.
                    ShutDown();
                    LyncTimer.Enabled = true;
                }
                else if (e.NewState == ClientState.SigningOut || e.NewState == ClientState.SignedOut || e.NewState == ClientState.ShuttingDown)
                {
                    ShutDown();
                    LyncTimer.Enabled = true;
                }
                if(Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            catch(Exception ex)
            {
                if(Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for(Exception innerE = ex.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if(Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }

        private void SignallStateReady()
        {
            if(OnPluginStateChanged != null)
            {
                OnPluginStateChanged();
            }
        }

        /// <summary>
        /// Reports a call that could not be placed, under a new handle: caller "Lync", then
        /// Offering directly followed by Disconnected.
        /// </summary>
        private void SignalUnreachableCall(string target)
        {
            cID++;
            // For example, with cID at 4 before the call, the counter becomes 5 and the handle is
            // 917504 + 5 = 917509.
            int callHandle = cID + perfectVoiceOffset;
            if (AppNewCall != null)
            {
                AppNewCall(callHandle);
            }
            if (OnCallStateInfoEvent != null)
            {
                // The caller slot holds the literal text "Lync", and the target goes into the
                // callee number slot.
                OnCallStateInfoEvent(callHandle, "Lync", null, target, null, null, null);
            }
            if (OnCallStateEvent != null)
            {
                OnCallStateEvent(callHandle, LineCallState.Offering);
                OnCallStateEvent(callHandle, LineCallState.Disconnected);
            }
        }

        private void LyncTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that arrives after the timer was switched off does nothing.
            if (LyncTimer.Enabled == true)
            {
                // While the client reports no capabilities, the user is notified once and
                // initialization is skipped for this tick.
                if (LyncClient != null && LyncClient.Capabilities == LyncClientCapabilityTypes.Invalid)
                {
                    if (OnUserNotify != null && !errMsgIsSend)
                    {
                        OnUserNotify(this, "Not connected to Lync Server, waiting for connection to Lync Server", true);
                        errMsgIsSend = true; 
                    }
                    return;
                }
                // Initialize decides whether retrying continues: success switches the timer off,
                // and failure leaves it on or turns it on.
                Initialize(null);
            }
        }

        private void statusReturnState(IAsyncResult result)
        {
            // Completes the presence publish that the two availability methods start, using the
            // cached client.
            lyncClient.Self.EndPublishContactInformation(result);
        }

        /// <summary>
        /// Pending-call timeout. It reports the queued target as unreachable, drops it and disposes
        /// this one-shot timer.
        /// </summary>
        private void lyncTimeOutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A null delegate means the queued call has already run after sign-in, so nothing is
            // reported.
            if (smack != null)
            {
                SignalUnreachableCall(this.strFunctionCallFrom);
                smack -= MakeCallInternal;
                smack = null;
                strFunctionCallFrom = null;
            }
            // The timer disposes itself from its own Elapsed handler. AutoReset is false, so no
            // further tick is pending.
            if (lyncTimeOutTimer != null)
            {
                try
                {
                    lyncTimeOutTimer.Stop();
                    lyncTimeOutTimer.Enabled = false;
                    lyncTimeOutTimer.Close();
                    try
                    {
                        lyncTimeOutTimer.Dispose();
                    }
                    catch { }
                    lyncTimeOutTimer = null;
                }
                catch (Exception)
                {
                }
            }
        }


        #endregion




        /// <summary>
        /// Only switches Free to Busy. Any other availability is left untouched.
        /// </summary>
        public void ChangeAvailabilityToBusy()
        {
            try
            {
                // Reads the current availability through the cached client. Only
                // LyncClientException is caught here.
                ContactAvailability avail = (ContactAvailability)lyncClient.Self.Contact.GetContactInformation(ContactInformationType.Availability);
                if (avail != ContactAvailability.Free)
                {
                    return;
                }
            }
            catch (LyncClientException le)
            {
                // Lookup failures are written to the console, and the availability is left
                // unchanged.
                Console.WriteLine(le);
                return;
            }
                Dictionary<PublishableContactInformationType, object> publishInfo = new Dictionary<PublishableContactInformationType, object>();
                // Only the availability entry is published; other contact information stays as it
                // is.
                publishInfo.Add(PublishableContactInformationType.Availability, ContactAvailability.Busy);

            try
            {
                // Publishing runs asynchronously, and statusReturnState ends it. A failure to
                // start publishing is shown in a message box.
                lyncClient.Self.BeginPublishContactInformation(publishInfo, new System.AsyncCallback(statusReturnState), null);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Only switches Busy back to Free, mirroring ChangeAvailabilityToBusy.
        /// </summary>
        public void ChangeAvailabilityToAvailable()
        {
            try
            {
                // Same pattern as ChangeAvailabilityToBusy with the states swapped. Any Busy
                // state, whatever set it, is switched to Free.
                ContactAvailability avail = (ContactAvailability)lyncClient.Self.Contact.GetContactInformation(ContactInformationType.Availability);
                if(avail != ContactAvailability.Busy)
                {
                    return;
                }
            }
            catch(LyncClientException le )
            {
                Console.WriteLine(le);
                return;
            }

                Dictionary<PublishableContactInformationType, object> publishInfo = new Dictionary<PublishableContactInformationType, object>();
                publishInfo.Add(PublishableContactInformationType.Availability, ContactAvailability.Free);
            try
            {
                lyncClient.Self.BeginPublishContactInformation(publishInfo, new AsyncCallback(statusReturnState), null);
            }
            catch(Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        /// <summary>
        /// Accepts digits but sends nothing. Extension digits are sent by the DTMF step in
        /// BoundConversation_ActionAvailabilityChanged instead.
        /// </summary>
        public void DialDTMF ( string exp)
        {
        }

        /// <summary>
        /// Connects the active call's audio unless it is already connected. Returns true whenever a
        /// call is active.
        /// </summary>
        public bool AnswerCall()
        {
            bool retAnswerCall = false;
            try
            {
                if (activeLyncConversation != null)
                {
                    if (activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Connected)
                    {
                        // Answering means connecting the audio/video modality; EndConnect runs
                        // through the wrapped callback.
                        AsyncCallback callbackToConnect = new AsyncCallback(new AsyncCallbackInvoker(this.activeLyncConversation.avModality.EndConnect).InvokeCallback);
                        this.activeLyncConversation.avModality.BeginConnect(callbackToConnect, null);
                    }
                    retAnswerCall = true;
                }
                else if (OnUserNotify != null)
                {
                    OnUserNotify(this, "Drop Call Failed", false);
                }
            }
            catch (LyncClientException)
            {
                if (OnUserNotify != null)
                {
                    OnUserNotify(this, "Drop call Failed", true);
                }
                retAnswerCall = false;
            }
            catch (SystemException se)
            {
                // Expected system exceptions are swallowed, and the current result is returned.
                // Other exceptions propagate to the caller.
                if (!ExceptionClassifier.IsExpectedException(se))
                {
                    throw;
                }
            }
            return retAnswerCall;
        }

        public bool ConferenceCall()
        {
            // Conference calls are not supported; calling this throws.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Ends the active call. Reject is used while ringing, Disconnect once it is available, and
        /// a ringing call is answered first and then dropped. In every path the call is reported
        /// Disconnected and forgotten.
        /// </summary>
        public bool DropCall()
        {
            bool retDropCall = false;
            try
            {
                
                if (activeLyncConversation != null)
                {
                    // relatedLMyLyncConv is set from the chat record. When it is missing, the
                    // actions are read from the audio/video modality instead.
                    MyLyncConv relatedConv = activeLyncConversation.relatedLMyLyncConv;
                    if(relatedConv != null ? relatedConv.AvailableModalityActions.Contains(ModalityAction.Reject) : activeLyncConversation.avModality.CanInvoke(ModalityAction.Reject))
                    {
                        
                        new AsyncCallbackInvoker(this.activeLyncConversation.avModality.EndDisconnect);
                        // Reject is tried first, so a ringing incoming call is declined, not
                        // answered. Reject returns synchronously, and the Disconnected report and
                        // cleanup follow at once.
                        this.activeLyncConversation.avModality.Reject(ModalityDisconnectReason.Decline);
                        if (OnCallStateEvent != null)
                        {
                            OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Disconnected);
                        }
                        // CallID is still read for the list removal below, so the field is cleared
                        // only at the end.
                        activeLyncConversation.IsActiveConversation = false;
                        activeLyncConversationUnRegister(activeLyncConversation);
                        if (lyncConversationsList.ContainsKey(activeLyncConversation.CallID))
                        {
                            lyncConversationsList.Remove(activeLyncConversation.CallID);
                        }
                        activeLyncConversation = null;
                        return true;
                    }
                    else if (relatedConv != null ? relatedConv.AvailableModalityActions.Contains(ModalityAction.Disconnect) : activeLyncConversation.avModality.CanInvoke(ModalityAction.Disconnect))
                    {
                        AsyncCallback callbackToEndCall = new AsyncCallback(new AsyncCallbackInvoker(this.activeLyncConversation.avModality.EndDisconnect).InvokeCallback);
                        try
                        {
                            // A failure to start the disconnect is ignored. The call is still
                            // reported Disconnected and forgotten.
                            this.activeLyncConversation.avModality.BeginDisconnect(ModalityDisconnectReason.Decline, callbackToEndCall, null);
                        }
                        catch(Exception)
                        {

                        }
                        if (OnCallStateEvent != null)
                        {
                            OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Disconnected);
                        }
                        activeLyncConversationUnRegister(activeLyncConversation);
                        activeLyncConversation.IsActiveConversation = false;
                        if (lyncConversationsList.ContainsKey(activeLyncConversation.CallID))
                        {
                            lyncConversationsList.Remove(activeLyncConversation.CallID);
                        }
                        activeLyncConversation = null;
                        return true;
                    }
                    else if(activeLyncConversation.MyConversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Notified)
                    {
                        try
                        {
                            AsyncCallback callbackToBeginEndCall = new AsyncCallback(new AsyncCallbackInvoker(this.activeLyncConversation.avModality.EndConnect).InvokeCallback);
                            this.activeLyncConversation.avModality.BeginConnect(callbackToBeginEndCall, null);
                            // Recursive: after BeginConnect, the second pass should find
                            // Disconnect or Reject available.
                            DropCall();
                            // The nested DropCall's result is not used; this path returns true. If
                            // BeginConnect or the nested call throws, the catch falls through to
                            // the fallback below.
                            return true;
                        }
                        catch(Exception)
                        {

                        }
                    }
                    // Fallback for when no action applies or the answer-then-drop attempt threw.
                    // The call is reported Disconnected and dropped from tracking, even though no
                    // disconnect was sent to the client.
                    if(OnCallStateEvent != null)
                    {
                        OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Disconnected);
                    }
                    if(OnUserNotify != null)
                    {
                        OnUserNotify(this, "Drop Call Failed", false);
                    }
                    // A second Disconnected is sent for the newest handle (offset + cID), which
                    // can differ from the active call's handle.
                    if(OnCallStateEvent != null)
                    {
                        OnCallStateEvent(perfectVoiceOffset + cID, LineCallState.Disconnected);
                    }
                    activeLyncConversationUnRegister(activeLyncConversation);
                    if(lyncConversationsList.ContainsKey(activeLyncConversation.CallID))
                    {
                        lyncConversationsList.Remove(activeLyncConversation.CallID);
                    }
                    activeLyncConversation = null;
                    retDropCall = true;
                }
                else
                {
                    // With no active call, Disconnected is still sent for the newest handle and
                    // true is returned.
                    if(OnUserNotify != null)
                    {
                        OnUserNotify(this, "Drop Call Failed", false);
                    }
                    if(OnCallStateEvent != null)
                    {
                        OnCallStateEvent(perfectVoiceOffset + cID, LineCallState.Disconnected);
                    }
                    retDropCall = true;
                }
            }
            catch(LyncClientException)
            {
                // Client errors return false and leave the active call set.
                if(OnUserNotify != null)
                {
                    OnUserNotify(this, "Drop call Failed", true);
                }
                retDropCall = false; 
            }
            catch(SystemException se)
            {
                if(ExceptionClassifier.IsExpectedException(se))
                {

                }
                else
                {
                    throw;
                }
            }
            return retDropCall;
        }

        /// <summary>
        /// Drops every stored call, then shuts down and re-initializes the client connection.
        /// </summary>
        public bool DropAllCalls()
        {
            if (Debugger.DebuggingIsActive)    
            {
                Debugger.UserDebugger.StartMemberDebugging();
            }
            bool retValue = true;
            if (lyncConversationsList != null)
            {
                // Iterates over a copy, because DropCall removes entries from
                // lyncConversationsList.
                foreach(KeyValuePair<int, LyncConversation> convPair in new List<KeyValuePair<int, LyncConversation>>(lyncConversationsList))
                {
                    try
                    {
                        // DropCall always acts on the active call, not on convPair. Once it
                        // returns false, && stops further DropCall calls, but each stored handle
                        // is still reported Disconnected on the next line.
                        retValue = retValue && DropCall();
                        if (OnCallStateEvent != null)
                        {
                            OnCallStateEvent(convPair.Key, LineCallState.Disconnected);
                        }
                    }
                    catch(Exception)
                    {
                        retValue = false;
                    }
                }
                lyncConversationsList.Clear();
            }
            // Covers an active call that was never stored in lyncConversationsList. A call that
            // DropCall already cleared is null here.
            if(activeLyncConversation != null)
            {
                if(OnCallStateEvent != null)
                {
                    OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Disconnected);
                }
                activeLyncConversationUnRegister(activeLyncConversation);
            }
            activeLyncConversation = null;

            // ShutDown then Initialize re-attaches from scratch. If the client is signed in, the
            // conversation subscriptions and _myLyncConvList are rebuilt.
            ShutDown();
            Initialize(null);
            // The result reflects only the drops, not whether re-initialization succeeded.
            return retValue;
        }

        public bool HoldCall()
        {
            // Hold and unhold are not supported; both report false.
            return false;
        }

        public bool UnHoldCall()
        {
            return false;
        }

        /// <summary>
        /// Recording is not supported; this does nothing.
        /// </summary>
        public void RecordCall(string filename)
        {
            
        }

        /// <summary>
        /// Inclusive range. With the defaults, 917504 and 1048575 are both valid.
        /// </summary>
        public bool CallHandleIsValid( int handle)
        {
            return (handle >= MinimumCallHandleValue && handle <= MaximumCallHandleValue);
        }


        public bool LineBusy()
        {
            return activeLyncConversation != null;
        }

        /// <summary>
        /// Clears only cached references. Event subscriptions are left in place, and the next
        /// LyncClient read re-attaches.
        /// </summary>
        public void ShutDown()
        {
            conversationManager = null;
            contactManager = null;
            self = null;
            lyncClient = null;
        }

        /// <summary>
        /// Raised by the active LyncConversation when it asks to drop. Reports Disconnected and
        /// forgets the call without touching the Lync modality.
        /// </summary>
        public bool InvokedDropCall()
        {
            bool retInvokedDropCall = false;
            try
            {
                if(activeLyncConversation != null)
                {
                    if(OnCallStateEvent != null)
                    {
                        OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Disconnected);
                    }
                    activeLyncConversationUnRegister(activeLyncConversation);
                    if(lyncConversationsList.ContainsKey(activeLyncConversation.CallID))
                    {
                        // Removing the stored entry keeps DropAllCalls from reporting this handle
                        // again.
                        lyncConversationsList.Remove(activeLyncConversation.CallID);
                    }
                    activeLyncConversation = null;
                    retInvokedDropCall = true;
                }
                else
                {
                    if (OnUserNotify != null)
                    {
                        OnUserNotify(this, "Drop Call failed", false);
                    }
                    retInvokedDropCall = false;
                }
            }
            catch(LyncClientException le1)
            {
                if (OnUserNotify != null)
                {
                    OnUserNotify(this, "Drop Call Failed: " + le1.Message, true);
                }
                retInvokedDropCall = false;
            }
            catch(SystemException se)
            {
                if(ExceptionClassifier.IsExpectedException(se))
                {

                }
                else
                {
                    throw;
                }
            }
            return retInvokedDropCall;
        }

        /// <summary>
        /// Availability values not listed below, such as Offline, map to Offline.
        /// </summary>
        public PresenceInfoState GetPresenceInfo(string inTarget)
        {
            PresenceInfoState retPresenceInfo = PresenceInfoState.Offline;
            Contact contact = null;
            // Lookup exceptions are not caught here and reach the caller. contactManager must have
            // been cached by Initialize.
            contact = contactManager.GetContactByUri(inTarget);
            if (contact != null)
            {
                ContactAvailability availability = (ContactAvailability)contact.GetContactInformation(ContactInformationType.Availability);
                switch (availability)
                {
                    case ContactAvailability.Free:
                    // Idle variants map like their base states: FreeIdle means free to talk, and
                    // BusyIdle means busy.
                    case ContactAvailability.FreeIdle:
                        retPresenceInfo = PresenceInfoState.FreeToTalk;
                        break;
                    case ContactAvailability.DoNotDisturb:
                        retPresenceInfo = PresenceInfoState.DoNotDisturb;
                        break;
                    case ContactAvailability.Busy:
                    case ContactAvailability.BusyIdle:
                        retPresenceInfo = PresenceInfoState.Busy;
                        break;
                    case ContactAvailability.Away:
                        retPresenceInfo = PresenceInfoState.Away;
                        break;

                }
            }
            return retPresenceInfo;

        }

        /// <summary>
        /// When the translation handler points back at this object, the default is returned instead
        /// of calling it, so no self-call happens. With no handler at all, the placeholder text is
        /// returned.
        /// </summary>
        internal string LocalizedErrorString(string TranslationKey, string ndefealt)
        {
            try
            {
                string retErrorString = "string undecodeable";
            if(OnTranslationRequest != null)
            {
                retErrorString = ndefealt;
                // Target is the object behind the handler. For a multicast delegate, it is the
                // target of the last subscriber only.
                if (OnTranslationRequest.Target != this)
                {
                    retErrorString = OnTranslationRequest(TranslationKey, ndefealt);
                }
                }
                return retErrorString;
            }
            catch
            {
                // Any exception from the handler returns the default text.
                return ndefealt;
            }

        }

        /// <summary>
        /// Sends known URIs for a stored call as both number and name. For unknown handles both are
        /// empty, and handles of 0 or less are ignored.
        /// </summary>
        internal void RaiseOnLogEvent(int callHandle)
        {
            try
            {
                if (callHandle > 0)
                {
                    string callerURI = string.Empty;
                    string calleeURI = string.Empty;
                    if (lyncConversationsList.ContainsKey(callHandle))
                    {
                        try
                        {
                            callerURI = lyncConversationsList[callHandle].GetParticipantURI();
                            calleeURI = lyncConversationsList[callHandle].GetSelfURI();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Caller and callee come from GetParticipantURI and GetSelfURI, whatever the
                    // call's direction.
                    OnCallStateInfoEvent(callHandle, callerURI, callerURI, calleeURI, calleeURI, null, null);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Does nothing. Conversations already open before Initialize subscribes are not picked up
        /// here.
        /// </summary>
        public void CheckExistingConversations()
        {

        }

        #region eventhandlers

        /// <summary>
        /// Starts tracking each new client conversation. This happens only when NewChatEvent has a
        /// subscriber, and a conversation already in _myLyncConvList is skipped.
        /// </summary>
        [MethodName("ConversationManager_ConversationAdded_lyncEvent")]
        void conversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                if (NewChatEvent != null)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("participants count: " + e.Conversation.Participants.Count);
                    }
                    // NewChatEvent fires before the duplicate check, so a conversation added twice
                    // raises it twice.
                    NewChatEvent(e.Conversation);
                    MyLyncConv myLyncConv = new MyLyncConv(e.Conversation, this);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("MyLyncConv created");
                    }
                    if (_myLyncConvList.Where(d => d.BoundConversation == e.Conversation).FirstOrDefault() == null)
                    {
                        _myLyncConvList.Add(myLyncConv);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information("conversation already registered");
                        }
                        return;
                    }
                    // Failures while resolving the window are ignored, so event registration below
                    // still runs.
                    try
                    {
                        Microsoft.Lync.Model.Extensibility.ConversationWindow window = LyncClient.GetAutomation().GetConversationWindow(e.Conversation);
                        myLyncConv.ConversationWindowRef = window;
                        if (window != null)
                        {
                            if (window.Handle != IntPtr.Zero)
                            {
                                myLyncConv.ConversationWindowHandle = window.Handle;
                                List<IntPtr> ConvWindowHandles = new List<IntPtr>();
                                // Collects the handle of every open window, including the zero
                                // handles of windows not yet created.
                                foreach (Conversation conv in LyncClient.ConversationManager.Conversations)
                                {
                                    Microsoft.Lync.Model.Extensibility.ConversationWindow convWindow = LyncClient.GetAutomation().GetConversationWindow(conv);
                                    ConvWindowHandles.Add(convWindow.Handle);
                                }
                                if (ConversationWindowHandleEvent != null)
                                {
                                    ConversationWindowHandleEvent(e.Conversation, myLyncConv.ConversationWindowHandle, ConvWindowHandles);
                                }
                            }
                            else
                            {
                                myLyncConv.ConversationWindowRef.StateChanged += ConversationWindowRef_StateChanged;
                            }
                        }
                    }
                    catch
                    {
                    }
                    // Adds property, state and participant handlers. Participants who join later
                    // reach BoundConversation_ParticipantAdded, which needs the record added
                    // above.
                    RegisterConversationEvents(myLyncConv);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("conversation events registered");
                    }
                    // A conversation whose audio/video entry is null gets no call handling and
                    // never receives a call handle.
                    if (myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo] != null)
                    {
                        myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += Lync2013Wrapper_StateChanged;
                        myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].ActionAvailabilityChanged += BoundConversation_ActionAvailabilityChanged;
                    }
                    else if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("no audio video modality available");
                    }
                    if (activeLyncConversation != null)
                    {
                        // The flag goes to whichever call is active. That call may belong to a
                        // different conversation than the one added here.
                        activeLyncConversation.ConversationAddedHandlerIsCompleted = true;
                    }
                    myLyncConv.IsProperlyRegisterred = true;
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("conversation properly registered");
                    }
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("finished successfully");
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerE = ex.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished with error");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Reports the removal of a remote participant and detaches its instant-message handler.
        /// Events with a non-zero status code are ignored.
        /// </summary>
        [MethodName("BoundConversation_ParticipantRemoved_lyncEvent")]
        private void BoundConversation_ParticipantRemoved(object sender, ParticipantCollectionChangedEventArgs e)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging();
            }
            try
            {
                if (e.StatusCode != 0)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("ParticipantRemoved status code " + e.StatusCode);
                    }
                    return;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    if(e.Participant.IsSelf != false)
                    {
                        debugger.Information("Participant is self");
                    }
                    else
                    {
                        debugger.Information("Participant removed");
                    }
                }
                InstantMessageModality im;
                // Only remote participants are reported, and only when they have a DisplayName
                // property.
                if(e.Participant.IsSelf == false)
                {
                    String partName;
                    string partUri = e.Participant.Contact.Uri;
                    partName = string.Empty;
                    object prop = null;
                    if(e.Participant.Properties.TryGetValue(ParticipantProperty.DisplayName,out prop))
                    {
                        partName = prop as string;
                        if(ConversationParticipantChangedEvent !=null)
                        {
                            // The two flags are false, false here, compared with true, false when
                            // a remote participant joins.
                            ConversationParticipantChangedEvent(e.Participant.Conversation, partUri, partName, false, false);
                        }
                    }
                }
                //remove handlers - if any exist
                im = e.Participant.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality;
                // Detached for self and remote participants alike, matching the attach in the add
                // paths.
                if(im != null)
                {
                    if(Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("Removed another participant, removing im handler");
                    }
                    im.InstantMessageReceived -= Lync2013Wrapper_im_participantInstantMessageReceived;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            catch(Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerE = ex.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if(Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            finally
            {
                if(Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
            
        }

        /// <summary>
        /// Records a joined participant and hooks its instant messages. It throws if the
        /// conversation is not tracked, which happens for conversations added without a
        /// NewChatEvent subscriber.
        /// </summary>
        [MethodName("BoundConversation_ParticipantAdded_lyncEvent")]
        private void BoundConversation_ParticipantAdded(object sender, ParticipantCollectionChangedEventArgs e)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }
            try
            {
                if (e.StatusCode != 0)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("Status code not 0, but " + e.StatusCode);
                    }
                    return;
                }
                else
                {
                    if(Debugger.DebuggingIsActive && debugger != null)
                    {
                        if(e.Participant.IsSelf != false )
                        {
                            debugger.Information("Participant is self");
                        }
                        else
                        {
                            debugger.Information("Participant added");
                        }
                    }
                }
                // The sender is the Conversation whose participant list changed; it is used to
                // find the chat record.
                Conversation conv = sender as Conversation;
                string callerURI = e.Participant.Contact.Uri;
                if(Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("callerUri=" + callerURI);
                }
                if(!string.IsNullOrEmpty(callerURI))
                {
                    // Drops the four-character scheme and any parameters. For example,
                    // "tel:+4930123;phone-context=x" becomes "+4930123". URIs without a leading
                    // '+' keep their scheme.
                    if(callerURI.StartsWith("tel:+") || callerURI.StartsWith ("sip:+") )
                    {
                         callerURI = callerURI.Substring(4);
                         if( callerURI.Contains(";"))
                         {
                             int index = callerURI.IndexOf(";");
                             callerURI = callerURI.Substring(0, index);
                         }
                        }
                    }
                string partname = "don't know";
               
                    // The indexer is read directly. A null value keeps "don't know", and a
                    // non-string value makes partname null.
                    object o = e.Participant.Properties[ParticipantProperty.DisplayName];
                    if (o != null)
                    {
                        partname = o as string;
                    }

                if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("displayName/calleruri=" + partname + "/" + callerURI);
                    }
                    MyLyncConv myLyncConv = _myLyncConvList.Where(partCon => partCon.BoundConversation == conv).FirstOrDefault();
                if(myLyncConv == null)
                {
                    if(Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("MyLyncConv is null, throwing exception");
                    }
                    throw new Exception("MyLync Conv is null, when I am trying to process a ParticipantAdded-Event...." );
                }

                if(e.Participant.IsSelf)
                {
                    // Self is recorded with the shortened URI from above, like remote
                    // participants.
                    MyLyncParticipant mlp = new MyLyncParticipant(partname, callerURI, true);
                    myLyncConv.LyncParticipantList.Add(mlp);
                    if(Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(mlp.ParticipantName + " added....");
                    }
                    if(ConversationParticipantChangedEvent != null)
                    {
                        ConversationParticipantChangedEvent(conv, callerURI, partname, true, true);
                    }
                    if (e.Participant.Conversation.Modalities.ContainsKey(ModalityTypes.InstantMessage) && e.Participant.Modalities != null)
                    {
                        InstantMessageModality im = e.Participant.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality;
                        if (im != null)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information("Adding event handler to catch instantmessages");
                            }
                            im.InstantMessageReceived += Lync2013Wrapper_im_participantInstantMessageReceived;
                        }
                    }
                }
                else
                {
                    MyLyncParticipant mlp = new MyLyncParticipant(partname, callerURI, false);
                    myLyncConv.LyncParticipantList.Add(mlp);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(mlp.ParticipantName + " added....");
                    }
                    // The first non-self participant becomes the primary remote party.
                    if(string.IsNullOrEmpty(myLyncConv.PrimaryRemoteUri) == true)
                    {
                        myLyncConv.PrimaryRemoteUri = callerURI;
                        myLyncConv.PrimaryRemoteName = partname;
                    }
                    if(ConversationParticipantChangedEvent != null)
                    {
                        ConversationParticipantChangedEvent(e.Participant.Conversation, callerURI, partname, true, false);
                    }
                    if(e.Participant.Conversation.Modalities.ContainsKey(ModalityTypes.InstantMessage) && e.Participant.Modalities != null)
                    {
                        InstantMessageModality im = e.Participant.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality;
                        if(im != null)
                        {
                            if(Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information("adding event handler to catch instant messages");
                            }
                            im.InstantMessageReceived += Lync2013Wrapper_im_participantInstantMessageReceived;
                        }
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfullly");
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerE = ex.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished with error");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }


        /// <summary>
        /// Forwards a received message with a shortened sender id. For example, "sip:+4930123@host"
        /// becomes "4930123@host", and "tel:+4930123" becomes "+4930123".
        /// </summary>
        private void Lync2013Wrapper_im_participantInstantMessageReceived(object sender, MessageSentEventArgs e)
        {
            InstantMessageModality im = sender as InstantMessageModality;
            if(im != null)
            {
                Conversation conv = im.Conversation;
                if(conv != null)
                {
                    // The sender id is the URI of the participant that owns this modality.
                    string sender_id = im.Participant.Contact.Uri.ToString();
                    sender_id = sender_id.Replace("sip:+", string.Empty);
                    sender_id = sender_id.Replace("tel:", string.Empty);
                    // Surrounding whitespace is trimmed before the text is stored and forwarded.
                    string chatText = e.Text.Trim();
                    MyLyncConv myLyncConv = _myLyncConvList.Where(mlp => mlp.BoundConversation == conv).FirstOrDefault();
                    // The message is stored on the chat record under the shortened sender id.
                    myLyncConv.addMessageToParticipant(sender_id, chatText);
                    if(PersonSentMessageEvent != null)
                    {
                        // Forwarded with the Conversation object as the first argument.
                        PersonSentMessageEvent(conv, sender_id, chatText);
                    }
                }
            }
        }

        /// <summary>
        /// On Active, picks up a window handle not known yet. On Terminated, reports the chat as
        /// gone and ends the active call if it belongs to this conversation.
        /// </summary>
        [MethodName("BoundConversation_StateChanged_lyncEvent")]
        private void BoundConversation_StateChanged(object sender, ConversationStateChangedEventArgs e)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }
            try
            {
                // Events with a non-zero status code are skipped entirely.
                if (e.StatusCode == 0)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("conversation state changed from " + e.OldState.ToString() + " to " + e.NewState.ToString());
                    }
                    switch (e.NewState)
                    {
                        case ConversationState.Active:
                            {
                                Conversation conv = sender as Conversation;
                                MyLyncConv myLyncConv = _myLyncConvList.Where(mlc => mlc.BoundConversation == conv).FirstOrDefault();
                                if (myLyncConv != null)
                                {
                                    myLyncConv.IsConvActive = true;
                                    // The window is looked up only when no handle is stored yet.
                                    // Only this handle is reported, with null in place of the list
                                    // of other handles.
                                    if (myLyncConv.ConversationWindowHandle == IntPtr.Zero)
                                    {
                                        Microsoft.Lync.Model.Extensibility.ConversationWindow window = LyncClient.GetAutomation().GetConversationWindow(conv);
                                        if (window != null && window.Handle != IntPtr.Zero)
                                        {
                                            myLyncConv.ConversationWindowHandle = window.Handle;
                                            if (ConversationWindowHandleEvent != null)
                                            {
                                                ConversationWindowHandleEvent(myLyncConv.BoundConversation, window.Handle, null);
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case ConversationState.Terminated:
                            {
                                Conversation conv = sender as Conversation;
                                MyLyncConv myLyncConv = _myLyncConvList.Where(mlc => mlc.BoundConversation == conv).FirstOrDefault();
                                if (myLyncConv != null)
                                {
                                    myLyncConv.IsConvActive = false;
                                    // The chat side is told first. The active call is then cleared
                                    // if this conversation carried it.
                                    ConversationPresenceEvent(conv, false);
                                    if (activeLyncConversation != null)
                                    {
                                        if (activeLyncConversation.MyConversation == myLyncConv.BoundConversation)
                                        {
                                            if (OnCallStateEvent != null)
                                            {
                                                OnCallStateEvent(activeLyncConversation.CallID, LineCallState.Disconnected);
                                            }
                                            activeLyncConversationUnRegister(activeLyncConversation);
                                            activeLyncConversation = null;
                                        }
                                    }
                                }
                                break;
                            }
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            catch(Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerE = ex.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Takes no action. It is attached and detached together with the other conversation
        /// events.
        /// </summary>
        private void BoundConversation_PropertyChanged(object sender, ConversationPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles windows that had no handle at registration. Once Created, it reports the handle
        /// together with every non-zero handle of open conversations.
        /// </summary>
        void ConversationWindowRef_StateChanged(object sender, ConversationWindowStateChangedEventArgs e)
        {
            Microsoft.Lync.Model.Extensibility.ConversationWindow convWindow = sender as Microsoft.Lync.Model.Extensibility.ConversationWindow;
            if (convWindow != null && convWindow.Handle != IntPtr.Zero && e.NewState == ConversationWindowState.Created)
            {
                // Matched by the window reference stored at registration.
                MyLyncConv myLyncConv = _myLyncConvList.Where(part => part.ConversationWindowRef == convWindow).FirstOrDefault();
                if (myLyncConv != null)
                {
                    myLyncConv.ConversationWindowHandle = myLyncConv.ConversationWindowRef.Handle;
                    List<IntPtr> ConvWindowHandles = new List<IntPtr>();

                    foreach (Conversation conv in LyncClient.ConversationManager.Conversations)
                    {
                        Microsoft.Lync.Model.Extensibility.ConversationWindow window = LyncClient.GetAutomation().GetConversationWindow(conv);
                        // Unlike the registration paths, zero handles are left out of the list
                        // here.
                        if (window.Handle != IntPtr.Zero)
                        {
                            ConvWindowHandles.Add(window.Handle);
                        }
                    }
                    if (ConversationWindowHandleEvent != null)
                    {
                        ConversationWindowHandleEvent(myLyncConv.BoundConversation, myLyncConv.ConversationWindowHandle, ConvWindowHandles);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes to PropertyChanged of the new conversation. When the Id property changes, its
        /// value is assigned to the captured convId parameter.
        /// </summary>
        static void conversationManager_ConversationAdded(Microsoft.Lync.Model.Conversation.ConversationManagerEventArgs e, string convId)
        {
            e.Conversation.PropertyChanged += delegate (object sender, ConversationPropertyChangedEventArgs args)
            {
                if ( args.Property == ConversationProperty.Id)
                {
                    convId = args.Value.ToString();
                }
            };
        }
        #endregion


        #region helpers
        /// <summary>
        /// Overload for chat records. It detaches the four conversation events that
        /// RegisterConversationEvents added, and lets the record remove its own with
        /// UnregisterConversationEvents.
        /// </summary>
        private void activeLyncConversationUnRegister(MyLyncConv mlc)
        {
            if (mlc != null && mlc.BoundConversation != null)
            {
                mlc.BoundConversation.PropertyChanged -= BoundConversation_PropertyChanged;
                mlc.BoundConversation.StateChanged -= BoundConversation_StateChanged;
                mlc.UnregisterConversationEvents();
                mlc.BoundConversation.ParticipantAdded -= BoundConversation_ParticipantAdded;
                mlc.BoundConversation.ParticipantRemoved -= BoundConversation_ParticipantRemoved;
                
            }
        }
        [MethodName("RegisterConversationEvents_lyncEvent")]
        private void RegisterConversationEvents(MyLyncConv myLyncConv)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }
            try
            {
                // Handlers are added without removing earlier ones first. The duplicate checks in
                // the callers keep this to one call per record.
                myLyncConv.BoundConversation.PropertyChanged += new EventHandler<ConversationPropertyChangedEventArgs>(BoundConversation_PropertyChanged);
                myLyncConv.BoundConversation.StateChanged += new EventHandler<ConversationStateChangedEventArgs>(BoundConversation_StateChanged);
                myLyncConv.BoundConversation.ParticipantAdded += new EventHandler<ParticipantCollectionChangedEventArgs>(BoundConversation_ParticipantAdded);
                myLyncConv.BoundConversation.ParticipantRemoved += new EventHandler<ParticipantCollectionChangedEventArgs>(BoundConversation_ParticipantRemoved);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerE = ex.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("finished successfully");
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }
        /// <summary>
        /// Cleans up a removed conversation. This happens only when ConversationPresenceEvent has a
        /// subscriber; otherwise the record stays in _myLyncConvList. Exceptions are logged and not
        /// passed on.
        /// </summary>
        [MethodName("ConversationManager_ConversationRemoved_lyncEvent")]
        void ConversationManager_ConversationRemoved(object sender, ConversationManagerEventArgs e)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }
            MyLyncConv myLyncConv;
            try
            {
                try
                {
                    if(ConversationPresenceEvent != null)
                    {
                        myLyncConv = _myLyncConvList.Where(mlc => mlc.BoundConversation == e.Conversation).FirstOrDefault();
                        if(myLyncConv == null)
                        {
                            // A missing record ends in the inner catch below, which only logs, so
                            // nothing is cleaned up.
                            throw new Exception("Conversation end signalled, but missing MyLyncConv instance");
                        }
                        if(myLyncConv != null)
                        {
                            myLyncConv.ConversationWindowRef.StateChanged -= ConversationWindowRef_StateChanged;
                        }
                        // The chat side is told before the handlers are detached.
                        ConversationPresenceEvent(e.Conversation, false);
                        // Resolves to the MyLyncConv overload, which detaches the record's
                        // conversation events.
                        activeLyncConversationUnRegister(myLyncConv);
                        myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged -= Lync2013Wrapper_StateChanged;
                        myLyncConv.BoundConversation.Modalities[ModalityTypes.AudioVideo].ActionAvailabilityChanged -= BoundConversation_ActionAvailabilityChanged;
                        try
                        {
                            // Only the event link to the active call is removed here.
                            // activeLyncConversation itself stays set.
                            if (activeLyncConversation != null)
                            {
                                activeLyncConversationUnRegister(activeLyncConversation);
                            }
                        }
                        catch
                        {
                            throw new Exception("Error while trying to remove lync conversation");
                        }
                        // cleanMyLyncConv does nothing; the record is then dropped from the list.
                        cleanMyLyncConv(myLyncConv);
                        _myLyncConvList.Remove(myLyncConv);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information("onconvRemoved - personconvactiveevent is null");
                        }
                    }
                }
                catch(Exception ex)
                {
                    // The inner catch only logs. The outer catch and its ThrowOnException rethrow
                    // are therefore reached only when that logging fails.
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("conversationManager_ConversationRemoved catched exception: " + ex.Message + " " + ex.StackTrace);
                    }
                }
            }
            catch(Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception innerE = ex.InnerException; innerE != null; innerE = innerE.InnerException)
                    {
                        debugger.InnerError(innerE);
                    }
                    debugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("conversationManager_onversationRemoved finished with exception");
                }
            }
            finally
            {
                if(Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }

        private static void cleanMyLyncConv(MyLyncConv myLyncConv)
        {
        }
        #endregion
        #region chatplugin
        /// <summary>
        /// Gates conversation tracking. With no subscriber, conversationManager_ConversationAdded
        /// builds no chat record, and the conversation gets no participant, message or call
        /// handling.
        /// </summary>
        public event NewConversationEventDelegate NewChatEvent;
        public event NewConversationObjectEventDelegate NewChatObjectEvent;
        /// <summary>
        /// Gates cleanup in ConversationManager_ConversationRemoved. It is raised with false when a
        /// conversation terminates or is removed.
        /// </summary>
        public event ConversationPresenceEventDelegate ConversationPresenceEvent;
        public event ConversationIDChangedEventDelegate ConversationIDChangedEvent;
        /// <summary>
        /// Receives the conversation, the participant URI and name, and two flags: true, true when
        /// self joins; true, false when a remote party joins; false, false when one leaves.
        /// </summary>
        public event ConversationParticipantChangedEventDelegate ConversationParticipantChangedEvent;
        public event NotifyChatPluginEventDelegate NotifyChatPluginEventDelegate;
        public event PersonSentMessageEventHandler PersonSentMessageEvent;
        /// <summary>
        /// Reports a conversation window handle, together with the handles of all open conversation
        /// windows or null.
        /// </summary>
        public event ConversationWindowHandleEventDelegate ConversationWindowHandleEvent;
        private ILinePlugin _ilinePluginReference;
        public ILinePlugin IlinePluginReference
        {
            get
            {
                return _ilinePluginReference;
            }
            set
            {
                _ilinePluginReference = value;
            }
        }
        /// <summary>
        /// Ends the client conversation that is the same object as conv. This does nothing until
        /// Initialize has fetched the automation object.
        /// </summary>
        public void CloseChat(object conv)
        {
            if(LyncClient != null && conv != null)
            {
                if(automation != null )
                {
                    // Matched by reference against the client's open conversations; End then
                    // closes the match in the client.
                    Conversation c = LyncClient.ConversationManager.Conversations.Where(d => (object)d == conv).FirstOrDefault();
                    if(c!= null)
                    {
                        c.End();
                    }
                }
            }
        }





        #endregion

        #region CRMSUPPORT
        public string ChatPluginName
        {
            get
            {
                return "Lync2013";
            }
        }

        public void RaiseCallEvent(LineCallState lineCallState)
        {
            // The host cannot raise call events through this plugin; both Raise methods throw.
            throw new NotImplementedException();
        }

        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string CalleeFullName)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
