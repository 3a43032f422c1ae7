using System;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Timers;


using ALVORIA.PluginInterfaces.Interfaces;

namespace ALVORIA.SimulationWrapper
{
    /// <summary>
    /// Simulated line plugin. It tracks at most one call at a time, using the handle in _callHandle
    /// and the flag _activeCall, and it raises the host's call events itself instead of reading a
    /// real phone system.
    /// </summary>
    public class SimulationWrapper : ILinePlugin
    {

        #region PRIVATE MEMBERS

        private bool _isDisabled;
        private int _imageListOffset;
        private Stream _imageStream;
        private string _dialed;

        //the location of the plugin load DLL
        private string _pluginLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;

        //the location of the log file where plugin state, settings, and errors would be stored
        private string _logFileLocation = string.Empty;

        //specifies whether this plugin is the default and shows a * next to the plugin in the UI where applicable
        private bool _isDefaultInterface;

        //Keeps track of a virutal minimum and maximiun call handle value
        private int _miniumCallHandle = 0x000A0000;

        private int _maximumCallHandle= 0x000BFFFF;

        //Keeps track of a corrent virtual  call handle
        private int _callHandle = 0x000A0001;

        //Keeps track whether there is an active call on this plugin
        private bool _activeCall;

        //used for timed simulation to start call end stage
        private System.Timers.Timer _dropCallTimer = new System.Timers.Timer();

        private bool _isChat2013Enabled;
        private bool _isChat2010Enabled;
        private bool _isReadyToExecuteConsultativeTransfer;
        private bool _isCallingOut;


        #endregion

        #region CONSTRUCTOR

        public SimulationWrapper(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            CallController = inCallController;
            this.Disabled = false;
            this.IsDefaultInterface = false;
            // The timer stays off until MakeCall enables it. Its Elapsed handler is the overload
            // of DropCall that takes (object, ElapsedEventArgs).
            _dropCallTimer.Enabled = false;
            _dropCallTimer.Interval = 1000;
            _dropCallTimer.Elapsed += new ElapsedEventHandler(DropCall);

        }

        #endregion CONSTRUCTOR

        #region EVENTS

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

        public event CallRecordingHandler CallRecordingEndedEvent;

        #endregion

        #region PROPERTIES

        public ALVORIA.PluginInterfaces.Interfaces.IKDTeleHandler CallController { get; set; }

        #endregion PROPERTIES

        #region IMPLICIT INTERFACE IMPLEMENTATION

        /// <summary>
        /// true indicates that this plugin will be collecting calls
        /// </summary>
        public bool IsDefaultInterface
        {
            get
            {
                return _isDefaultInterface;
            }
            set
            {
                _isDefaultInterface = value;
            }
        }

        /// <summary>
        /// Indicates the transfer types that the plugin supports
        /// </summary>
        public SupportedTransferModes SupportedTransferModes
        {
            get
            {
                // Only blind transfer is advertised, which matches the consultative methods below
                // all returning false.
                return SupportedTransferModes.Blind;
            }
        }

        /// <summary>
        /// Places a second outgoing call, putting the first call on hold
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public bool RequestTransferCallConsultative(string target)
        {
            return false; //real click-to-call plugins need to fire the call
        }

        /// <summary>
        /// Connects an existing inbound call with an outgoing call that is on hold.
        /// </summary>
        /// <returns></returns>
        public bool ConnectTransferCallConsultative()
        {
            return false; //real click to call plugins need to fire the call and forward the call to the controller
        }

        /// <summary>
        /// Drops the active call with that is on hold.
        /// </summary>
        /// <returns></returns>
        public bool DropConsultativeCall()
        {
            return false; //real plugins need to drop the active consult call
        }

        /// <summary>
        /// Blind transfer is simulated by dropping the current call. Any non-empty target returns
        /// true, even when no call is active. A null or empty target returns false and leaves the
        /// call untouched.
        /// </summary>
        public bool TransferCallBlind(string target)
        {
            //is the argument invalid?
            if (!(string.IsNullOrEmpty(target)))
            {
                //OK, we have a valid target to transfer the call to.
                //Is there an active call that needs to be dropped?
                if (CallActive)
                {
                    DropCall();
                }
                return true;
            }
            else
            {
                //return failure
                return false;
            }
        }

        /// <summary>
        /// Represents if the presence information has been pulled for the 
        /// call controller
        /// </summary>
        public bool SupportsPresenceInfo
        {
            get { return false; }
        }

        public PresenceInfoState GetPresenceInfo(string inContact)
        {
            return PresenceInfoState.indeterminate;
        }
        #endregion IMPLICIT INTERFACE IMPLEMENTATION

        #region IMPLEMENTED INTERFACE PROPERTIES

        public bool PluginReady
        {
            get
            {
                return true; //simulation wrapper is always ready
            }
        }

        public string PluginFailedReason
        {
            get
            {
                return "";
            }
        }

        public string PluginName
        {
            get
            {
                return "Simulation";
            }
        }

        public string DisplayName
        {
            get
            {
                return "Simulation";
            }
        }

        public string PluginShortName
        {
            get
            {
                return "Sim";
            }
        }

        public string PluginActionName
        {
            get
            {
                return "Use simulator";
            }
        }

        /// <summary>
        /// Gets/Sets the current operating status of the plugin.  Wrapper will persist this
        /// value into the PluginSettings internally.
        /// </summary>
        public bool Disabled
        {
            get
            {
                return _isDisabled;
            }
            set
            {
                _isDisabled = value;
            }
        }

        /// <summary>
        /// IMPLICIT -- Does not need to be implemented because all logging will be done within the wrapper
        /// itself.  This code will be left intact, however, just in case future wrapper logging is needed.
        /// </summary>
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
        /// Returns the icon for the simulation plugin
        /// </summary>
        public System.Drawing.Icon Icon
        {
            get
            {
                // The icon is built once from LyncImage and cached.
                return this.cachedIcon ?? (this.cachedIcon = System.Drawing.Icon.FromHandle(new Bitmap(this.LyncImage).GetHicon()));
            }
        }
        private System.Drawing.Icon cachedIcon;

        /// <summary>
        /// Gets the image for the simulation plugin
        /// </summary>
        public Image LyncImage
        {
            get
            {
                // The resource stream is opened once and kept for later calls. Every call to the
                // getter decodes it again and returns a new 16x16 bitmap.
                if(_imageStream == null)
                {
                    _imageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("ALVORIA.SimulationWrapper.Icon.OFF.ico");
                }
                _imageStream.Position = 0;
                return new Bitmap(System.Drawing.Image.FromStream(_imageStream), new Size(16,16));
            }
        }

        /// <summary>
        /// Retrieves and sets the current state of the plugin (used when an error occurs)
        /// </summary>
        string ILinePlugin.CurrentState
        {
            get
            {
                // Only two values are ever returned: "Disable" when Disabled is true, and "Enable"
                // otherwise.
                if(Disabled)
                    return "Disable";
                return "Enable"; //hardcoded state (never varies)
            }
        }

        /// <summary>
        /// Stores and restores the plugin settings as a pipe delimited string
        /// </summary>
        public string PluginSettings
        {
            get
            {
                // The format is location|type|disabled|default. bool.ToString writes "True" or
                // "False", and bool.Parse in the setter reads those values back.
                return this.PluginLocation + "|" + this.PluginTypeName + "|" + this.Disabled.ToString() + "|" + this.IsDefaultInterface.ToString();
            }
            set
            {
                //the delimiter character is pipe, split by pipe
                string[] properties = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                //setings are loaded into properties 2 and 3 in the array
                //property arrangement is: loadLocation (string), PluginType (string), isDisabled (bool), isDefaultInterface (bool)
                this.Disabled = bool.Parse(properties[2]);
                this.IsDefaultInterface = bool.Parse(properties[3]);
            }
        }

        /// <summary>
        /// Represents the location of the .dll file which is the main plugin load file
        /// </summary>
        public string PluginLocation
        {
            get
            {
                // An empty or null location, for example one set through the setter, falls back to
                // this assembly's own path the next time the property is read.
                if (string.IsNullOrEmpty(_pluginLocation))
                {
                    _pluginLocation = System.Reflection.Assembly.GetExecutingAssembly().Location; //load local path if not present
                }
                return _pluginLocation;
            }
            set
            {
                _pluginLocation = value;
            }
        }

        /// <summary>
        /// Implementation should return the full type name of the main plugin entry point
        /// </summary>
        public string PluginTypeName
        {
            get
            {
                return this.GetType().FullName; //never varies
            }
            set
            {
                return; //do nothing; type name never varies
            }
        }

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

        public bool CallActive
        {
            get
            {
                return _activeCall;
            }
        }

        public int CallHandle
        {
            get
            {
                return _callHandle;
            }
        }

        /// <summary>
        /// Sets and returns the minimum call handle value
        /// </summary>
        public int MinimumCallHandleValue
        {
            get
            {
                return _miniumCallHandle;
            }
            set
            {
                _miniumCallHandle = value;
            }
        }

        /// <summary>
        /// Sets and returns the maximum call handle value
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
        #endregion IMPLEMENTED INTERFACE PROPERTIES

        #region IMPLEMENTED INTERFACE METHODS

        public bool Initialize(object[] param)
        {
            return true;
        }

        public void ShutDown()
        {
            //nothing to do at shutdown
            return;
        }

        public void ChangeAvailabilityToBusy()
        {

        }

        public void ChangeAvailabilityToAvailable()
        {

        }

        /// <summary>
        /// Sets the Lync DND availability ON or OFF
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool SetDND(bool flag)
        {
            //simulation wrapper cannot set DND
            return false;
        }

        /// <summary>
        /// Retrieves the current DND status of the Lync client (hard-coded response)
        /// </summary>
        /// <returns></returns>
        public bool GetDND()
        {
            //simulation wrapper cannot determine DND
            return false;
        }
        public bool MakeCall(string targetIdentifier)
        {
            //remove all dashes from the telephone number
            _dialed = targetIdentifier.Replace("-", string.Empty);

            // When a BeforeDial handler is attached, its result replaces the stripped number, and
            // the handler receives the raw identifier with any dashes still in it.
            if (BeforeDial != null)
            {
                _dialed = BeforeDial(this, targetIdentifier);
            }

            {
                // The call is flagged active before AppNewCall is raised, so LineBusy and
                // CallActive already report busy while the host handles the new call.
                _activeCall = true;

                AppNewCall(_callHandle);

                // This blocks the calling thread for four seconds to mimic ringing. DoEvents then
                // processes pending window messages, so the UI can repaint before the in-progress
                // event.
                System.Threading.Thread.Sleep(4000);
                Application.DoEvents();

                OnCallStateInfoEvent(_callHandle, "2", null, _dialed, null, null, null);  // call is in progress

                // This arms the one-second drop timer. Its Elapsed handler runs on a thread-pool
                // thread, not the UI thread.
                _dropCallTimer.Enabled = true;
            }

            return true;
        }

        void DropCall(object sender, ElapsedEventArgs e)
        {
            // The timer is disabled first, so each MakeCall leads to exactly one timed disconnect
            // rather than one every second.
            _dropCallTimer.Enabled = false;

            // The far end hangs up: Disconnected, then the call ends as a hang-up does (DropCall()
            // clears _activeCall and advances the handle).
            OnCallStateEvent(_callHandle, LineCallState.Disconnected);

            OnCallStateInfoEvent(_callHandle, "2", null, null, null, _dialed, null);

            DropCall();

        }

        public void DialDTMF(string exp)
        {
            return;
        }

        public bool AnswerCall()
        {
            _activeCall = true;

            OnCallStateEvent(_callHandle, LineCallState.Connected);

            OnCallStateInfoEvent(_callHandle, null, null, null, null, _dialed, null);

            return true;
        }

        public bool DropCall()
        {
            // Idle is raised even when no call is active, so a transfer or a forced drop always
            // ends with this event.
            OnCallStateEvent(_callHandle, LineCallState.Idle);
            
            // The handle moves on only after Idle has been raised, so listeners get Idle under the
            // handle of the call that is ending. The next call then gets a fresh handle; for
            // example, 0x000A0001 becomes 0x000A0002.
            _callHandle++; // virtual hangup terminates call so that simulator can be restarted for next call
            _activeCall = false;
            _dialed = null;

            return true;
        }

        public bool DropAllCalls()
        {
            // Only one call is tracked, so dropping all calls is the same as dropping that call.
            return DropCall(); //cannot drop now, only our own call right now anyways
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
        /// Checks to see if the wrapper has a mapping for the requested call handle
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        public bool CallHandleIsValid(int handle)
        {
            // Both bounds are inclusive, so with the defaults any handle from 0x000A0000 to
            // 0x000BFFFF passes. Handles are never wrapped when they advance, so once _callHandle
            // passes the maximum, this check returns false for it.
            return (handle >= MinimumCallHandleValue && handle <= MaximumCallHandleValue);
        }

        public bool LineBusy()
        {
            return _activeCall;
        }
        

        /// <summary>
        /// Retrieves the Configuration UserControl from the plugin if one exists
        /// </summary>
        /// <returns></returns>
        public IPluginConfiguration GetConfigControl()
        {
            // The config control receives this plugin, and its translation requests are sent back
            // out through this plugin's OnTranslationRequest.
            ucSimPlugin control = new ucSimPlugin(this);

            ((IPluginConfiguration)control).OnTranslationRequest += new LocalizedStringRequest(GetTranslatedString);
            return control;
        }

        /// <summary>
        /// Retrieves the IPlugin Setup Plugin
        /// </summary>
        /// <returns></returns>
        public ISetupPlugin GetSetupPlugin()
        {
            return null;
        }

        
        private string GetTranslatedString(string inKey, string inDefaultString)
        {
            // If nothing is subscribed to OnTranslationRequest, the empty string is returned
            // instead of inDefaultString.
            string response = string.Empty;
            //raise the translation request
            if (OnTranslationRequest != null)
                response = OnTranslationRequest(inKey, inDefaultString);

            return response;
        }
        #endregion IMPLEMENTED INTERFACE METHODS

        #region NON-IMPLEMENTED INTERFACE METHODS
        public object CurrentCall
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// This returns the same flag as CallActive and LineBusy.
        /// </summary>
        public bool IsCallActive
        {
            get
            {
                return _activeCall;
            }
        }

        /// <summary>
        /// This method raises the call state event.  It accepts an argument pair of integers
        /// used to define the current state.  This method was created specifically to correctly
        /// set the value of the LineCallState based on the current values.
        /// </summary>
        /// <param name="activeCallHandle"></param>
        /// <param name="inLineCallState"></param>
        public void RaiseOnCallStateEvent(int inActiveCallHandle, LineCallState inLineCallState)
        {
            OnCallStateEvent(inActiveCallHandle, inLineCallState);
        }

        /// <summary>
        /// This method raises the call state information event.  It accepts an argument set of integers
        /// used to define the current call state.  Please consult the Call Information event to determine
        /// when these variables contain information and have persisted values.
        /// </summary>
        /// <param name="inCmd"></param>
        /// <param name="inInt1"></param>
        /// <param name="inInt2"></param>
        /// <param name="inInt3"></param>
        /// <param name="inInt4"></param>
        /// <param name="inStr1"></param>
        /// <param name="inStr2"></param>
        public void RaiseOnCallStateInfoEvent(int inCmd, int inInt1, int inInt2, int inInt3, int inInt4, string inStr1, string inStr2)
        {
            // The integer arguments are passed to the info event as their decimal strings, and the
            // command is passed in the handle position.
            OnCallStateInfoEvent(inCmd, inInt1.ToString(), inInt2.ToString(), inInt3.ToString(), inInt4.ToString(), inStr1, inStr2);
        }


        internal void RaiseIncomingCall(string num)
        {
            // The incoming call is raised only after the host has subscribed to both call-state
            // events. Before that, the call is ignored without any error.
            if (OnCallStateEvent != null && OnCallStateInfoEvent != null)  // wrapper has been fully initialized
            {
                _dialed = num;
                _activeCall = true;
                // The call is announced as offered before AppNewCall, so the host takes it as
                // incoming, and the in-progress info event follows after a short 200 ms pause
                // during which pending window messages are processed.
                OnCallStateEvent(_callHandle, LineCallState.Offering);

                AppNewCall(_callHandle);

                System.Threading.Thread.Sleep(200);
                Application.DoEvents();

                OnCallStateInfoEvent(_callHandle, num, null, "2", null, num, null); // call in progress
            }
        }

        internal void ForceDropCall()
        {
            // This is an internal entry point that runs the same full hang-up as DropCall(),
            // including advancing the handle.
            DropCall();
        }

        #endregion NON-IMPLEMENTED INTERFACE METHODS
        public bool IsConsultiveTransferCallActive
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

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

        public bool IsCallingOut
        {
            get
            {
                return _isCallingOut;
            }
            set
            {
                _isCallingOut = value;
            }
        }

        public void RaiseCallEvent(LineCallState lineCallState)
        {
        }

        public void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string CalleeFullName)
        {
        }
    }
}
