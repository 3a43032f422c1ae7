/*
 * Places outgoing calls by sending HTTP requests to a dialer server, and tracks the resulting call
 * session as a line plugin. MakeCall sends the dial request through Call_GET and takes the call
 * session id out of the reply. It stores that id in SessionHandle, derives CallHandle from it, and
 * then polls Status_GET once a second on a timer until the session connects, is queued, or five
 * polls pass; a session that does not connect is hung up through EndCall. Call_GET saves the
 * response cookies in CC, and Status_GET and EndCall resend them, so they only carry cookies after
 * a Call_GET has run. DropCall hangs up the stored session and raises an Idle event, which
 * RaiseCallEvent uses to clear the busy flag and reset CallHandle.
 */
using System;
using System.IO;
using System.Text;
using ALVORIA.PluginInterfaces.Interfaces;
using System.Drawing;
using System.Reflection;
using System.Net;
using System.Collections.Specialized;

namespace ALVORIA.SoftPhoneWrapper
{
    /// <summary>
    /// This Plugin class is a wrapper that places calls through the SoftPhone HTTP GET Instructions.
    /// </summary>
    public class SoftPhoneWrapper : ILinePlugin
    {
        /// <summary>
        /// Stores the controller and installs a SoftPhoneSettings built with a reference back to
        /// this plugin, so GetState returns that instance instead of creating a parameterless one.
        /// </summary>
        public SoftPhoneWrapper(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            // The controller supplies the credential settings in Initialize and receives every
            // DebugMessage from the HTTP methods, so it must be set before any of them runs.
            CallController = inCallController;

            Disabled   = false;
            IsDefaultInterface = false;

            // Because the state is set here, GetState only takes its fallback path after
            // SetState(null).
            SetState(new SoftPhoneSettings(this));
        }

        private bool   _disabled  = false;
        private bool _isDefault = false;
        /// <summary>
        /// The single busy flag behind CallActive, IsCallActive and LineBusy; RaiseCallEvent sets
        /// and clears it, and DropCall clears it through IsCallActive.
        /// </summary>
        private bool _lineBusy;

        private SoftPhoneSettings _state;

        #region Local Objects

        /// <summary>
        /// Read once when the object is created; PluginLocation reads the assembly location again
        /// if this is later set to empty.
        /// </summary>
        private string       _location    = Assembly.GetExecutingAssembly().Location;
        string               _LogFileLocation = string.Empty;


                 int         _imageListOffset;
        /// <summary>
        /// Valid handles lie between this value and the maximum, inclusive, which is 131072 values;
        /// MakeCall and RaiseCallEvent build handles by adding to this minimum.
        /// </summary>
        private  int         _minimumCallHandle = 1048576;
        private  int         _maximumCallHandle = 1179647;

        /// <summary>
        /// Opened on the first LyncImage read and then kept and rewound on each later read instead
        /// of being reopened.
        /// </summary>
        private Stream      imgStream       = null;                 // Icon Image for the User Interface

        #endregion Local Objects

        /// <summary>
        /// The texts and registry value names of the plug-in.
        /// </summary>
        internal static readonly System.Resources.ResourceManager ResManager =
            new System.Resources.ResourceManager("ALVORIA.SoftPhoneWrapper.SoftPhone", Assembly.GetExecutingAssembly());

        /// <summary>
        /// The dialer server: the phone host and port of the settings; without a host, the address
        /// the server was installed at.
        /// </summary>
        private string ServerUrl => string.IsNullOrEmpty(GetState().GetPhoneHost()) ? "http://192.168.2.237"
            : "http://" + GetState().GetPhoneHost() + (string.IsNullOrEmpty(GetState().GetPhonePort()) ? "" : ":" + GetState().GetPhonePort());

        /// <summary>
        /// Creates a parameterless settings object on demand, so callers such as ServerUrl and
        /// Initialize never receive null.
        /// </summary>
        internal SoftPhoneSettings GetState()
        {
            if (_state == null)
            {
                _state = new SoftPhoneSettings();
            }
            return _state;
        }

        /// <summary>
        /// Replaces the settings wholesale; passing null makes the next GetState create a fresh
        /// default object.
        /// </summary>
        internal void SetState(SoftPhoneSettings state)
        {
            _state = state;
        }

        #region Properties

        /// <summary>
        /// An object that is a reference to the controller
        /// </summary>
        public IKDTeleHandler CallController
        {
            get;
            set;
        }

        /// <summary>
        /// Connect to the SoftPhone APIs by
        /// 
        /// 1. User Name
        /// 
        /// 2. Password
        ///
        /// 3. Local DOMAIN extension
        /// 
        /// 4. Local Digital Line Number
        ///
        /// </summary>
        public string Username
        {
            // Filled from the "Username" local setting in Initialize and sent to the server in
            // every dial and login request.
            get;
            set;
        }

        public string Password
        {
            get;
            set;
        }

        /// <summary>
        /// the local extension
        /// </summary>
        public string Extension
        {
            get;
            set;
        }

        /// <summary>
        /// the local digital line number
        /// </summary>
        public string DigitalLine
        {
            get;
            set;
        }

        /// <summary>
        /// the Prompt of the USB handset
        /// </summary>
        public string Prompt
        {
            get;
            set;
        }

        // HTTP request class.
        public System.Net.HttpWebRequest HttpWebRequestProperty
        {
            // Overwritten by each Call_GET, Status_GET and EndCall, so it holds the most recent
            // request; the polling timer thread and the caller can both write it.
            get;
            set;
        }

        // HTTP response class.
        public System.Net.HttpWebResponse HttpWebResponseProperty
        {
            get;
            set;
        }

        #endregion Properties

        #region Private Events

        /// <summary>
        /// Returns an empty string, not the source text, when nobody has subscribed to
        /// OnTranslationRequest; GetConfigControl wires this into the configuration control.
        /// </summary>
        string requestTranslation(string sourceString, string comment)
        {
            string _translatedString = string.Empty;

            if (OnTranslationRequest != null)
            {
                _translatedString = OnTranslationRequest(sourceString, comment);
            }
            return _translatedString;
        }

        #endregion Private Events

        #region ILine Prototypes

        /// <summary>
        /// DTMF is not supported by this plugin.
        /// </summary>
        /// <param name="exp">Digit to expose</param>
        public void DialDTMF(string exp)
        {
        }

        /// <summary>
        /// AnswerCall() not present - in the DTMF support plugin rework.
        /// </summary>
        public bool AnswerCall()
        {
            // Answering is refused in every case: the user is told to answer by hand, and the
            // method returns false.
            if (OnUserNotify != null)
            {
                OnUserNotify(this, "The Predictive Dialer is not authorised to answer calls, " +
                                   "Please manually answer the phone", false);
            }

            return false;
        }

        /// <summary>
        /// Raised by RaiseCallEvent for the Offered and Ringing states, carrying the current
        /// CallHandle.
        /// </summary>
        public event NewCallEventHandler AppNewCall;

        /// <summary>
        /// An event that is triggered by a plugin before attempting to dial, this can be used to update other 
        /// users on the plugins current states.
        /// </summary>
        public event PluginNumberProcessing BeforeDial;

        public event CallRecordingHandler CallRecordingEndedEvent;

        /// <summary>
        /// Check whether a call is active or not based on the local call active flag
        /// </summary>
        public bool CallActive
        {
            // Reads the same flag as IsCallActive and LineBusy, so all three always agree.
            get
            {
                return _lineBusy;
            }
        }

        /// <summary>
        /// The call hanle associated with the active call.
        /// </summary>
        public int CallHandle
        {
            get;
            set;
        }

        /// <summary>
        /// Set true when MakeCall starts a dial and set false by DropCall; nothing in this class
        /// reads it.
        /// </summary>
        public bool OutgoingAttempt
        {
            get;
            set;
        }

        /// <summary>
        /// Check if a call handle is valid
        /// </summary>
        /// <param name="handle"></param>
        public bool CallHandleIsValid(int handle)
        {
            // Both bounds are inclusive, so with the defaults 1048576 and 1179647 pass, while
            // 1048575 and 1179648 fail.
            return ((handle >= MinimumCallHandleValue) && (handle <= MaximumCallHandleValue));
        }

        /// <summary>
        /// Change availability to available to add to ACD logging
        /// </summary>
        public void ChangeAvailabilityToAvailable()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Change availability to busy to add to ACD logging
        /// </summary>
        public void ChangeAvailabilityToBusy()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Connect a consultative call, this should join the two calls together.
        /// </summary>
        public bool ConnectTransferCallConsultative()   //#4 2011-11-21
        {
            return false;
        }

        /// <summary>
        /// Flag set while an outgoing call is being placed
        /// </summary>
        public bool IsCallingOut
        {
            // Set by MakeCall when it starts dialing, and cleared when the dial reply is missing
            // or not positive, when a session is already open, or when the poll finds the call
            // queued.
            get;
            set;
        }

        public string CurrentState
        {
            get
            {
                // Always reports "Available", whatever the busy flag holds.
                return "Available";
            }
        }

        /// <summary>
        /// A flag to control as to whether or not the plugin should be added to the
        /// plugin selection list.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return _disabled;
            }
            set
            {
                _disabled = value;
            }
        }

        /// <summary>
        /// Completely remove a call from the plugin by hanging up
        /// </summary>
        public bool DropAllCalls()
        {
            // There is only ever one session (SessionHandle), so dropping all calls is the same as
            // dropping the current one.
            return DropCall();
        }
        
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
        /// Clears the call flags, hangs up the stored session if there is one, and then reports
        /// Idle.
        /// </summary>
        public bool DropCall()
        {
            // Cleared before the requests, so the flags show no call even if the hangup request
            // fails.
            OutgoingAttempt = false;
            IsCallActive    = false;

            // With no session id there is nothing to hang up on the server, but the Idle event
            // below is still raised.
            if (!string.IsNullOrEmpty(SessionHandle))
            {
                // The status reads before and after the hangup only produce debug log lines; their
                // return values are discarded.
                Status_GET(SessionHandle.ToString());
                EndCall(SessionHandle.ToString());
                Status_GET(SessionHandle.ToString());
                // Emptying the session is what lets the next MakeCall dial again, because MakeCall
                // refuses while a session id is held.
                SessionHandle = string.Empty;
            }
            // Raises Idle with the current handle; RaiseCallEvent then clears the busy flag and
            // resets CallHandle to 0. The method returns true whether or not the server requests
            // succeeded, because EndCall and Status_GET catch their errors and return null.
            RaiseCallEvent(LineCallState.Idle);
            return true;
        }
      
        public bool DropConsultativeCall()   //#4 2011-11-21
        {
            return false;
        }

        /// <summary>
        /// Return a user control that can be used to configure the plugin
        /// </summary>
        public IPluginConfiguration GetConfigControl()
        {
            // Each call builds a new configuration control and hooks it to this plugin's
            // translation lookup.
            ucSoftPhonePlugin _ucLyncPlugin = new ucSoftPhonePlugin(this);

            _ucLyncPlugin.OnTranslationRequest += requestTranslation;

            return _ucLyncPlugin;
        }

        //09Jun13 Time Zone #2
        public PresenceInfoState GetPresenceInfo(string inContact)
        {
            // Presence is not provided, so every contact is reported as Offline.
            return PresenceInfoState.Offline;
        }

        public ISetupPlugin GetSetupPlugin()
        {
            return null;
        }

        /// <summary>
        /// The icon to use within the cti client
        /// </summary>
        public Icon Icon
        {
            get
            {
                // The icon is built once from the 16x16 LyncImage bitmap and cached for later
                // reads.
                return _cachedIcon ?? (_cachedIcon = Icon.FromHandle(new Bitmap(LyncImage).GetHicon()));
            }
        }
        private Icon _cachedIcon;

        /// <summary>
        /// Specify the start point in the ACD images (image list) for 
        /// the plugin to work from.
        /// </summary>
        public int ImageListOffset
        {
            get
            {
                return _imageListOffset;
            }
            set
            {
                _imageListOffset = value;
            }
        }

        /// <summary>
        /// Load the connection settings from the local settings.
        /// </summary>
        public bool Initialize(object[] param)
        {
            // Reads the connection credentials from the controller's local settings by these key
            // names; the param argument is not read.
            Username    = CallController.GetLocalSettingValue("Username");
            Password    = CallController.GetLocalSettingValue("Password");
            Extension   = CallController.GetLocalSettingValue("Extension");                  
            DigitalLine = CallController.GetLocalSettingValue("DigitalLine");

            // The local setting key contains a space ("USB Prompt"), unlike the other keys read
            // here.
            Prompt      = CallController.GetLocalSettingValue("USB Prompt");
            // The settings state supplies the host and port that ServerUrl reads for every
            // request. The method then returns true unconditionally.
            GetState().Load();

            return true;
        }

        /// <summary>
        /// Returns the current call.
        /// </summary>
        public object CurrentCall
        {
            get
            {
                // No call object is exposed; the session is tracked only through SessionHandle and
                // CallHandle.
                return null;
            }
        }

        /// <summary>
        /// Check to see if a line is currently busy
        /// </summary>
        public bool IsCallActive
        {
            // Shares the busy flag with CallActive; writing it here is how DropCall clears the
            // line.
            get
            {
                return _lineBusy;
            }
            set
            {
                _lineBusy = value;
            }
        }

        /// <summary>
        /// Chat 2010 enable/disable
        /// </summary>
        public bool IsChat2010Enabled
        {
            get
            {
                return false;
            }
            set
            {
 
            }
        }

        /// <summary>
        /// Chat 2013 enable/disable
        /// </summary>
        public bool IsChat2013Enabled      
        {
            get 
            { 
                return false; 
            }
            set 
            {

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

        /// <summary>
        /// Flag to specify the initial default interface for dialling within the cti client
        /// </summary>
        public bool IsDefaultInterface 
        {
            get
            {
                return _isDefault;
            }
            set
            {
                _isDefault = value;
            }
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

        public bool LineBusy()
        {
            return _lineBusy;
        }

        /// <summary>
        /// The Predictive Engines Log File location
        /// </summary>
        public string LogFileLocation
        {
            get
            {
                return _LogFileLocation;
            }
            set
            {
                _LogFileLocation = value;
            }
        }

        /// <summary>
        /// The image used for the ACD Plugin
        /// </summary>
        public Image LyncImage
        {
            get
            {
                if (imgStream == null)
                {
                    // Reads the embedded image resource by its manifest name; the stream is kept
                    // for later calls.
                    imgStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.SoftPhoneWrapper.Resources.softphone.jpg"); //load from resource file
                }
                // Rewinding is needed because Image.FromStream reads from the current position,
                // and the stream was read to its end by the previous call.
                imgStream.Position = 0;
                // Each read decodes the image again and returns a new 16x16 bitmap.
                return new System.Drawing.Bitmap(Image.FromStream(imgStream), new Size(16, 16));
            }
        }

        public bool SetDND(bool flag)
        {
            throw new NotImplementedException();
        }

        public bool GetDND()
        {
            return false;
        }

        /// <summary>
        /// Make a call based on a target/phone number ...
        /// </summary>
        /// <param name="targetIdentifier">The number/target to dial</param>
        public bool MakeCall(string targetIdentifier)
        {

            // Dials only when no session is held; with a session already open it clears
            // IsCallingOut and returns false. A true result only means the server accepted the
            // dial request; whether the call connects is decided later by the timer.
            if (string.IsNullOrEmpty(SessionHandle))
            {
                OutgoingAttempt = true;
                IsCallingOut    = true;

                    //## Step 1: Call_GET()
                string data = Call_GET(targetIdentifier);
                // Call_GET returns null on an empty body or any exception, and that case returns
                // false here.
                if (!string.IsNullOrEmpty(data))
                {
                    // The prefix check is case-insensitive because the reply is uppercased first.
                    if (data.ToUpper().StartsWith("POSITIVEANSW INR OK,"))
                    {
                        // Splitting on the whole prefix leaves the session id in element 1; for
                        // example, "POSITIVEANSW INR OK,CALL_SESSION_ID=12345" splits into "" and
                        // "12345".
                        string[] strArray = System.Text.RegularExpressions.Regex.Split(data, "POSITIVEANSW INR OK,CALL_SESSION_ID=");
                        // These locals are captured by the timer callback and shared across its
                        // ticks; with a 1000 ms interval, five tries give about five seconds of
                        // polling.
                        int retryLimit = 5; bool hasSession = false, isQueued = false;
                        if (strArray != null && strArray.Length > 1)
                        {
                            int sessionHandle = -1;
                            // The id is trimmed so that a trailing newline in the reply is not
                            // sent back in the status and hangup URLs.
                            SessionHandle = strArray[1].Trim();
                            if (SessionHandle.Length > 0)
                            {
                                OnUserNotify(this, "sessionHandle: " + SessionHandle.ToString(), true);
                                // A numeric id is offset into the handle range, and a non-numeric
                                // id falls back to 1. For example, "42" gives 1048618 and "abc"
                                // gives 1048577.
                                CallHandle = (int.TryParse(SessionHandle, out sessionHandle) ? sessionHandle : 1) + MinimumCallHandleValue;

                                # region timer
                                // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                                // the callback reads and clears SessionHandle concurrently with
                                // calls made on the caller's thread.
                                System.Timers.Timer pollTimer = new System.Timers.Timer();
                                //設定引發時間的時間間隔    此處設為1秒 
                                pollTimer.Interval = 1000;
                                System.Timers.ElapsedEventHandler elapsedHandler = null;
                                elapsedHandler = new System.Timers.ElapsedEventHandler(
                                    (sender, args) => {
                                        // Each tick uses up one try, whether or not the status
                                        // request succeeds.
                                        retryLimit--;
                                        string getData = Status_GET(SessionHandle.ToString());
                                        if (!string.IsNullOrEmpty(getData))
                                        {
                                            // A connected call sets hasSession, and zeroing the
                                            // counter stops polling on this tick.
                                            if (getData.ToUpper().StartsWith("POSITIVECHGSESSION INR OK,CALL_STATUS=CALLCONNECT"))
                                            {
                                                hasSession = true;
                                                //判斷結束後記得讓計次歸零 
                                                retryLimit = 0;
                                            }
                                            // A call reported as FINDCALLING counts as queued and
                                            // also ends polling at once.
                                            if (getData.ToUpper().StartsWith("POSITIVECHGSESSION INR OK,CALL_STATUS=FINDCALLING"))
                                            {
                                                isQueued = true;
                                                retryLimit = 0; //判斷結束後記得讓計次歸零                                             
                                            }
                                        }
                                        //倒數計次歸零停止Timer 
                                        if (retryLimit <= 0)
                                        {
                                            // Disabling the timer stops further ticks, so this
                                            // cleanup does not repeat.
                                            pollTimer.Enabled = false;
                                            // Any session that did not connect, whether it timed
                                            // out or was queued, is hung up and cleared so that a
                                            // later MakeCall can dial again.
                                            if (!hasSession)
                                            {
                                                EndCall(SessionHandle.ToString());
                                                SessionHandle = string.Empty;                                            
                                                OnUserNotify(this, "Retry to make Call!!", true);
                                            }

                                            // A queued session never sets hasSession, so the
                                            // branch above has already cleared SessionHandle
                                            // before this runs; this branch also clears
                                            // IsCallingOut and sends its own notice.
                                            if (isQueued)
                                            {
                                                EndCall(SessionHandle.ToString());
                                                SessionHandle = string.Empty;
                                                IsCallingOut = false;
                                                OnUserNotify(this, "FINDCALLING!!", true);
                                            }
                                        }
                                    });
                                // The handler is attached before the timer is enabled, and the
                                // first poll comes one interval after enabling.
                                pollTimer.Elapsed += elapsedHandler;
                                pollTimer.Enabled = true;
                                # endregion
                            }
                        }
                    }
                    else
                    {
                        // Any reply that is not positive, including a NEGATIVEANSW already shown
                        // to the user by Call_GET, ends the attempt.
                        IsCallingOut = false;
                        return false;
                    }
                }
                else
                {
                    IsCallingOut = false;
                    return false;
                }
                  
                    // Returned for every positive reply, even one that yields no session id and so
                    // starts no polling.
                    return true;
            }

            IsCallingOut = false;

            return false;
        }

        /// <summary>
        /// Settable; changing either bound affects CallHandleIsValid and every handle built later
        /// by MakeCall and RaiseCallEvent.
        /// </summary>
        public int MaximumCallHandleValue
        {
            get
            {
                return _maximumCallHandle;
            }
            set
            {
                _maximumCallHandle = value;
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
                _minimumCallHandle = value;
            }
        }

        /// <summary>
        /// Raised by RaiseCallEvent for every state other than Offered and Ringing.
        /// </summary>
        public event CallStateEventHandler OnCallStateEvent;

        /// <summary>
        /// Raised by RaiseCallInfoEvent with the current CallHandle and null for the last two
        /// arguments.
        /// </summary>
        public event CallStateInfoEventHandler OnCallStateInfoEvent;

        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;

        public event WrapperErrorEventHandler OnError;

        public event LogEventHandler OnLog;

        public event PluginStateChangedEventHandler OnPluginStateChanged;

        /// <summary>
        /// Answered through requestTranslation, which the configuration control calls to localize
        /// its texts.
        /// </summary>
        public event LocalizedStringRequest OnTranslationRequest;

        /// <summary>
        /// This allows the Plugin to send a notification to the user through the CTI Client.
        /// </summary>
        public event NotifyEventHandler OnUserNotify;

        public string PluginActionName
        {
            get
            {
                return "LyncPlugin - Make Call";
            }
        }

        public string PluginFailedReason
        {
            get
            {
                return "LyncPlugin - Line Busy";
            }
        }

        /// <summary>
        /// A reference to the location of the plugin class library or DLL
        /// doesn't need to be set because the Assembly object has the location
        /// of itself.
        /// </summary>
        public string PluginLocation
        {
            get
            {
                // An empty value, including one assigned through the setter, falls back to the
                // executing assembly's path.
                if (string.IsNullOrEmpty(_location))
                {
                    _location = Assembly.GetExecutingAssembly().Location;
                }
                return _location;
            }
            set
            {
                _location = value;
            }
        }

        public string PluginName
        {
            get
            {
                return "LyncPlugin";
            }
        }

        public string DisplayName
        {
            get
            {
                return "LyncPlugin";
            }
        }

        public bool PluginReady
        {
            get
            {
                return true;
            }
        }

        public string PluginSettings
        {
            get
            {
                // Builds four fields joined by '|': location, type name, Disabled,
                // IsDefaultInterface. For example,
                // "path|ALVORIA.SoftPhoneWrapper.SoftPhoneWrapper|False|True".
                return PluginLocation + "|" + PluginTypeName + "|" + Disabled.ToString() + "|" + IsDefaultInterface.ToString();
            }
            set
            {
                // Empty fields are removed, so a blank field shifts the later ones. Only the third
                // and fourth fields are applied; bool.Parse accepts "True" or "False" in any case
                // and throws on other text, and fewer than four fields throws an index error.
                string[] setting = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                Disabled            = bool.Parse(setting[2]);
                IsDefaultInterface  = bool.Parse(setting[3]);    
            }
        }

        public string PluginShortName
        {
            get
            {
                return "LyncPlugin";
            }
        }

        public string PluginTypeName
        {
            get
            {
                // Reports the runtime type's full name; the setter ignores whatever it is given.
                return GetType().FullName;                
            }
            set 
            { 

            }
        }

        /// <summary>
        /// Request that a call is transfered consultatively.
        /// </summary>
        /// <param name="target">The target of the call i.e. the phone number</param>
        public bool RequestTransferCallConsultative(string target)    //#4 2011-11-21
        {
            return false;
        }

        /// <summary>
        /// Shutdown the plugin, not implemented because the plugin shouldn't be shutdown ever.
        /// </summary>
        public void ShutDown()
        {
            throw new Exception("ShutDown not implemented in this plugin");
        }

        /// <summary>
        /// The transfer mode of the plugin.
        /// </summary>
        public SupportedTransferModes SupportedTransferModes
        {
            get
            {
                return SupportedTransferModes.ConsultiveOnly;                   //#4 2011-11-21    
            }
        }

        /// <summary>
        /// Does this plugin provide presence information?
        /// </summary>
        public bool SupportsPresenceInfo
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Transfer a call blind
        /// </summary>
        /// <param name="target"></param>
        public bool TransferCallBlind(string target)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Raise a call event to signal that the state of the call has changed.
        /// The call events are required to support the ACD logging.
        /// </summary>
        /// <param name="lineCallState">Gives the current state of a call</param>
        public void RaiseCallEvent(LineCallState lineCallState)
        {
            #region For IDLE

            // A zero handle means no call is held, so the event is given the first handle past the
            // minimum (1048577 by default).
            if (CallHandle == 0)
            {
                CallHandle = MinimumCallHandleValue + 1;
            }

            if (lineCallState == LineCallState.Busy)
            {
                _lineBusy = true;
            }

            if (lineCallState == LineCallState.Idle)
            {
                _lineBusy = false;
            }

            #endregion For IDLE


            // Offered and Ringing go to AppNewCall instead of OnCallStateEvent, and the line is
            // only marked busy when AppNewCall has a subscriber.
            if ((lineCallState == LineCallState.Offered) || (lineCallState == LineCallState.Ringing))
            {
                if (AppNewCall != null)
                {
                    AppNewCall(CallHandle);
                    _lineBusy = true;
                }
            }
            else 
            {
                OnCallStateEvent(CallHandle, lineCallState);
            }

            // The reset happens after the Idle event, so subscribers still see the old handle. For
            // example, an Idle event is sent with 1048618, and then CallHandle becomes 0.
            if (lineCallState == LineCallState.Idle)
            {
                CallHandle = 0;
            }
        }

        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string CalleeFullName)
        {
            // Forwards the caller and callee details with the current CallHandle so that
            // subscribers can match them to the state events.
            OnCallStateInfoEvent(CallHandle, callerNumber, callerFullName, calleeNumber, CalleeFullName, null, null);
        }
        #endregion ILine Prototypes

        #region Lync Call Events

        /// <summary>
        /// Sends a GET through a WebProxy created with bypass-on-local set, and returns the body
        /// trimmed of surrounding white space; exceptions reach the caller.
        /// </summary>
        public static string HttpGet(string URI)
        {
            System.Net.WebRequest req = System.Net.WebRequest.Create(URI);
            req.Proxy = new System.Net.WebProxy("http://proxy.isp.example/", true);
            System.Net.WebResponse resp = req.GetResponse();
            System.IO.StreamReader sr = new System.IO.StreamReader(resp.GetResponseStream());
            return sr.ReadToEnd().Trim();
        }

        /// <summary>
        /// Posts the credentials and target as form fields to the api3 endpoint with
        /// CallBackResp=1, and decodes the reply as UTF-8. There is no try/catch, so network errors
        /// reach the caller, unlike in Call_GET.
        /// </summary>
        public string Call_POST(string number)
        {
            //1. Httpclient1
            String url = ServerUrl + @"/restful/api3?CallBackResp=1";

            //Client
            WebClient client = new WebClient();

            //Parameters 名稱
            NameValueCollection parameters = new NameValueCollection();
            // NameValueCollection compares keys case-insensitively by default, so the later
            // "Username" assignment overwrites this "userName" entry instead of adding a second
            // field.
            parameters["logintype"] = "1";
            parameters["userName"] = Username;
            parameters["passwd"] = Password;
            parameters["extension"] = Extension;
            parameters["callTargetID"] = number;
            parameters["callDigitalLine"] = DigitalLine;

            //20140311_DT1.1.1
            parameters["Username"] = Username;
            parameters["Prompt"] = Prompt;   //"USB Speaker";

            //Upload values
            byte[] resultbytes = client.UploadValues(url, "POST", parameters);

            //encoding
            string result = Encoding.UTF8.GetString(resultbytes);

            client.Dispose();

            return result;
        }

        /// <summary>
        /// Http Get，回傳html
        /// </summary>
        public string Call_GET(string number)
        {
            // Sends the dial request as a query string. It returns the raw reply, or null when the
            // body is empty or any exception is thrown; NEGATIVEANSW replies are shown to the user
            // but still returned.
            try
            {
                //1. Httpclient1

                string url = ServerUrl + @"/restful/api3?userName=" + EncodeQueryValue(Username) +
                                                                     "&passwd=" + EncodeQueryValue(Password) +
                                                                     "&extension=" + EncodeQueryValue(Extension) +
                                                                     "&callTargetID=" + EncodeQueryValue(number) +
                                                                     "&callDigitalLine=" + EncodeQueryValue(DigitalLine) + 
                                                                     "&Username=" + EncodeQueryValue(Username) +
                                                                     "&Prompt=" + EncodeQueryValue(Prompt);

                // The logged URL has the password masked by replacing its escaped form, which must
                // match exactly the text placed in the query above.
                CallController.DebugMessage("[Push:Dial] În CallGET() ==> GET " + url.Replace("&passwd=" + EncodeQueryValue(Password), "&passwd=***"));

                // A fresh container for each dial means CC only ever holds the cookies from the
                // latest dial reply.
                System.Net.CookieContainer cookies = new System.Net.CookieContainer();

                HttpWebRequestProperty = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
      
                HttpWebRequestProperty.CookieContainer = cookies;                
                HttpWebResponseProperty   = (System.Net.HttpWebResponse)HttpWebRequestProperty.GetResponse();
                // Captures the cookies the server set for this URI; Status_GET and EndCall attach
                // them so that they reach the same server session.
                CC = HttpWebRequestProperty.CookieContainer.GetCookies(HttpWebRequestProperty.RequestUri);
                HttpWebRequestProperty.CookieContainer.Add(CC);

                // The body is read as UTF-8, whatever charset the response declares.
                var strReader = new System.IO.StreamReader(HttpWebResponseProperty.GetResponseStream(), System.Text.Encoding.UTF8);

                string data = strReader.ReadToEnd();

                CallController.DebugMessage("[Push:Dial] înCallGET()\n" + data);
                //=========================================================================
                //進行空值的檢查
                if (string.IsNullOrEmpty(data))
                {
                    // The notice is only sent when someone has subscribed, and the empty reply
                    // then turns into null for MakeCall.
                    if (OnUserNotify != null)
                    {
                        OnUserNotify(this, "The CallGET() has been error!!", false);
                    }
                    return null;
                }
                // Notify the user about error by OnUserNotify event
                if (data.ToUpper().StartsWith("NEGATIVEANSW"))
                {
                    if (OnUserNotify != null)
                    {
                        OnUserNotify(this, data, false);
                    }                        
                }
                //=========================================================================
                return data;
            }
            catch (Exception ex)
            {
                CallController.DebugMessage("[Push:Dial] În CallGET() ==> error! \n" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Http Get，回傳html
        /// </summary>
        public string Status_GET(string sessionID)
        {           
            // The session id is appended unescaped. The method returns the raw status text, or
            // null when the request throws; MakeCall's timer and DropCall only compare its prefix
            // or discard it.
            try
            {
                string url = ServerUrl + @"/restful/GetStatus?chgsessionid=" + sessionID;
                CallController.DebugMessage("[Push:Dial] În Status_GET() ==> GET" + url);
               
                HttpWebRequestProperty = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
                
                // Without a previous Call_GET, CC is null and the request goes out with no
                // cookies.
                if (CC != null)
                {
                    HttpWebRequestProperty.CookieContainer = new System.Net.CookieContainer();
                    HttpWebRequestProperty.CookieContainer.Add(CC);
                }               
                
                HttpWebResponseProperty = (System.Net.HttpWebResponse)HttpWebRequestProperty.GetResponse();               
              
                var strReader = new System.IO.StreamReader(HttpWebResponseProperty.GetResponseStream(), System.Text.Encoding.UTF8);

                string data = strReader.ReadToEnd();
                CallController.DebugMessage("[Push:Dial] În Status_GET()\n" + data);
                return data;
                 
            }
            catch (Exception ex)
            {
                CallController.DebugMessage("[Push:Dial] În Status_GET() ==> error! \n" + ex.Message);
                return null;
            }

        }

        /// <summary>
        /// Http Get，刪掉 getSessionID，回傳html
        /// 
        /// 執行 GET /restful/api7?OP=USER_LOGIN&userName={string}&extension={integer}&passwd={string}
        /// </summary>
        public string List_GET()
        {
            // Logs in through the api7 USER_LOGIN operation, shows the returned cookies in a
            // message box, then requests the same URL several more times and returns only the body
            // of the last request. There is no try/catch, so failures reach the caller.
            string url = ServerUrl + @"/restful/api7?OP=USER_LOGIN&userName=" + EncodeQueryValue(Username) +
                                                                           "&extension=" + EncodeQueryValue(Extension) +
                                                                           "&passwd=" + EncodeQueryValue(Password);

            System.Net.HttpWebRequest loginRequest = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
            loginRequest.CookieContainer = new System.Net.CookieContainer();
            System.Net.HttpWebResponse loginResponse = (System.Net.HttpWebResponse)loginRequest.GetResponse();

            string result = string.Empty;

            foreach (System.Net.Cookie cook in loginResponse.Cookies)
            {
                result = result + System.Environment.NewLine + "------------" + System.Environment.NewLine;
                result = result + cook.Name + " Value: " + cook.Value + System.Environment.NewLine;
                result = result + "Domain: " + cook.Domain + System.Environment.NewLine;
                result = result + "Path: " + cook.Path + System.Environment.NewLine +
                                  "Port: " + cook.Port + System.Environment.NewLine +
                                  "Secure: " + cook.Secure.ToString() + System.Environment.NewLine;
                result = result + "TimeStamp: " + cook.TimeStamp;
                result = result + "Expires: " + cook.Expires + "; Expired: " + cook.Expired + "; " +System.Environment.NewLine;
                result = result + "Discard: " + cook.Discard.ToString() + System.Environment.NewLine;
                result = result + "Comment: " + cook.Comment + System.Environment.NewLine;
                result = result + "CommentUri: " + cook.CommentUri + System.Environment.NewLine;
                result = result + "Version: " + cook.Version + System.Environment.NewLine;
                result = result + "====toString: " + cook.ToString();
            }

            // MessageBox.Show blocks the calling thread until the user closes the box.
            System.Windows.Forms.MessageBox.Show(result, "Response Cookie2");

            loginRequest.CookieContainer.Add(loginResponse.Cookies);

            loginResponse = (System.Net.HttpWebResponse)loginRequest.GetResponse();

            using (var strReader = new System.IO.StreamReader(
                                    loginResponse.GetResponseStream()))
            {
                strReader.ReadToEnd();
            }

            System.Net.HttpWebRequest httpWebRequest;

            System.Net.HttpWebResponse httpWebResponse;

            var cookies = new System.Net.CookieContainer();

            System.Net.WebRequest wrGETURL;

            wrGETURL = System.Net.WebRequest.Create(url);
            ((System.Net.HttpWebRequest)wrGETURL).CookieContainer = cookies;

            string cookieheader = cookies.GetCookieHeader(wrGETURL.RequestUri);
            ((System.Net.HttpWebRequest)wrGETURL).UserAgent = cookieheader;

            using (var strReader = new System.IO.StreamReader(
                                    wrGETURL.GetResponse().GetResponseStream()))
            {
                strReader.ReadToEnd();
            }

            var cookies2 = new System.Net.CookieContainer();
            // This last request uses its own new container, and its UTF-8 body is the value
            // returned; the bodies of the earlier requests are read and discarded.
            httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            httpWebRequest.CookieContainer = cookies2;

            httpWebRequest.CookieContainer.Add(httpWebRequest.CookieContainer.GetCookies(wrGETURL.RequestUri));
            ((System.Net.HttpWebResponse)wrGETURL.GetResponse()).Cookies = httpWebRequest.CookieContainer.GetCookies(wrGETURL.RequestUri);

            httpWebResponse = (System.Net.HttpWebResponse)httpWebRequest.GetResponse();

            var strReader2 = new System.IO.StreamReader(
                                          httpWebResponse.GetResponseStream(), System.Text.Encoding.UTF8);
            string data = strReader2.ReadToEnd();

            return data;
        }

        /// <summary>
        /// Http Get，回傳html
        /// </summary>
        public string EndCall(string sessionID)
        {
            // Sends the hangup for the given session with the saved dial cookies, and returns the
            // reply, or null when the request throws; both outcomes are logged.
            try
            {
                //http://192.168.2.237/restful/hangup?hupsessionid=139618510214a1c0001
                string url = ServerUrl + @"/restful/hangup?hupsessionid=" + sessionID;

                CallController.DebugMessage("[Push:EndCall] În EndCall() ==> GET" + url);

                // The session id is appended unescaped, as in Status_GET, so an empty id sends an
                // empty hupsessionid value.
                HttpWebRequestProperty = (System.Net.HttpWebRequest)System.Net.HttpWebRequest.Create(url);
                
                if (CC != null)
                {
                    HttpWebRequestProperty.CookieContainer = new System.Net.CookieContainer();
                    HttpWebRequestProperty.CookieContainer.Add(CC);
                }

                HttpWebResponseProperty = (System.Net.HttpWebResponse)HttpWebRequestProperty.GetResponse();  

                var strReader = new System.IO.StreamReader(HttpWebResponseProperty.GetResponseStream(), System.Text.Encoding.UTF8);

                var data = strReader.ReadToEnd();

                CallController.DebugMessage("[Push:EndCall] În EndCall()\n" + data);
                return data;

            }
            catch (Exception ex)
            {
                CallController.DebugMessage("[Push:EndCall] În EndCall() ==> error! \n" + ex.Message);
                return null;
            }
        }
        #endregion Lync Call Events

        /// <summary>
        /// Returns an empty string for null or empty input; otherwise it percent-encodes the value,
        /// for example "a b&amp;c" becomes "a%20b%26c", so that reserved characters cannot split
        /// the query.
        /// </summary>
        private static string EncodeQueryValue(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// A null or empty value means no call is held. MakeCall sets it, and DropCall and the
        /// polling timer thread clear it.
        /// </summary>
        public string SessionHandle
        {
            get;
            set;
        }

        public System.Windows.Threading.DispatcherTimer MyDispatcherTimer
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the cookies from the most recent Call_GET reply; it stays null until the first
        /// dial, and each new dial replaces it.
        /// </summary>
        public System.Net.CookieCollection CC
        {
            get;
            set;
        }

    }
}
