using System.Windows.Forms;
using System.Drawing;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    /// <summary>
    /// Contract every telephony plugin implements: call control, transfer, presence, events,
    /// settings and UI panels.
    /// </summary>
    public interface ILinePlugin
    {
        #region internal events
        event CallRecordingHandler CallRecordingEndedEvent;

        /// <summary>
        /// Handlers may rewrite the number before dialing; with several handlers, a multicast
        /// delegate returns only the last handler's result.
        /// </summary>
        event PluginNumberProcessing BeforeDial;

        /// <summary>
        /// Is requested to be translated from the Plugin via here
        /// Be aware that name and calling string is case sensitive
        /// </summary>
        event LocalizedStringRequest OnTranslationRequest;

        /// <summary>
        /// event that is raised when a call occurs
        /// </summary>
        event NewCallEventHandler AppNewCall;

        /// <summary>
        /// event that is raised when a the state of a call changes
        /// </summary>
        event CallStateEventHandler OnCallStateEvent;

        /// <summary>
        /// event that is raised when a the state info of a call changes
        /// </summary>
        event CallStateInfoEventHandler OnCallStateInfoEvent;

        /// <summary>
        /// event that is raised when an error occurs
        /// </summary>
        event WrapperErrorEventHandler OnError;

        /// <summary>
        /// Forwards plugin log lines to the host.
        /// </summary>
        event LogEventHandler OnLog;

        /// <summary>
        /// event that is raised when a notify message should be displayed
        /// </summary>
        event NotifyEventHandler OnUserNotify;

        /// <summary>
        /// event that is raised when the state has been changed
        /// </summary>
        event PluginStateChangedEventHandler OnPluginStateChanged;

        /// <summary>
        /// event that is raised when the default interface has been changed
        /// </summary>
        event DefaultPluginChangedEventHandler OnDefaultPluginChanged;
        #endregion Interface

        #region Properties
        /// <summary>
        /// Only one plugin should be default at a time; changes are reported through
        /// OnDefaultPluginChanged.
        /// </summary>
        bool IsDefaultInterface { get; set; }
        #endregion Properties

        #region Transfer
        /// <summary>
        /// Check these flags before calling the transfer methods below.
        /// </summary>
        SupportedTransferModes SupportedTransferModes { get; }

        /// <summary>
        /// Starts the consultation leg to target; follow with ConnectTransferCallConsultative to
        /// finish, or DropConsultativeCall to abandon.
        /// </summary>
        bool RequestTransferCallConsultative(string target);

        bool ConnectTransferCallConsultative();

        bool DropConsultativeCall();

        /// <summary>
        /// Hands the call to target without a consultation leg.
        /// </summary>
        bool TransferCallBlind(string target);
        #endregion Transfer

        #region Presence
        /// <summary>
        /// If false, GetPresenceInfo is not expected to return meaningful values.
        /// </summary>
        bool SupportsPresenceInfo { get; }

        PresenceInfoState GetPresenceInfo(string inContact);
        #endregion Presence

        #region internal checks
        /// <summary>
        /// Query the ready state of the plugin
        /// </summary>
        bool PluginReady
        {
            // When false, PluginFailedReason gives the reason.
            get;
        }

        #endregion internal checks

        #region information about plugin
        /// <summary>
        /// returns the failed reason
        /// </summary>
        string PluginFailedReason
        {
            get;
        }

        /// <summary>
        /// returns the wrapper display name
        /// </summary>
        string DisplayName
        {
            get;
        }

        /// <summary>
        /// returns the wrapper name.
        /// </summary>
        string PluginName
        {
            get;
        }

        /// <summary>
        /// returns the short name of the plugin
        /// </summary>
        string PluginShortName
        {
            get;
        }

        /// <summary>
        /// returns the display name of the plugin
        /// </summary>
        string PluginActionName
        {
            get;
        }

        /// <summary>
        /// Gets and sets disable state of the plugin
        /// </summary>
        bool Disabled
        {
            get;
            set;
        }

        /// <summary>
        /// LogFileLocation for settable or accessing logfile location
        /// </summary>
        string LogFileLocation
        {
            get;
            set;
        }
        #endregion information about plugin

        #region images
        Icon Icon
        {
            get;
        }

        Image LyncImage
        {
            // Image shown for this plugin in the host UI.
            get;
        }
        #endregion images

        #region current state
        /// <summary>
        /// current plugin state
        /// </summary>
        string CurrentState
        {
            get;
        }
        #endregion current state

        #region settings
        /// <summary>
        /// Settings string for GUI
        /// </summary>
        string PluginSettings
        {
            get;
            set;
        }

        /// <summary>
        /// current plugin path
        /// </summary>
        string PluginLocation
        {
            get;
            set;
        }

        /// <summary>
        /// the type to load
        /// </summary>
        string PluginTypeName
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the index in the imagelist for plugin images from plugins
        /// </summary>
        int ImageListOffset
        {
            // Plugin images start at this index in the host image list. Example: an offset of 10
            // puts a plugin's second image at index 11.
            get;
            set;
        }
        #endregion settings

        #region callhandling
        /// <summary>
        /// read-only property to determine if there is an active call
        /// </summary>
        bool CallActive
        {
            get;
        }

        /// <summary>
        /// read-only property to determine the active call handle
        /// </summary>
        int CallHandle
        {
            // Check with CallHandleIsValid before use.
            get;
        }

        /// <summary>
        /// read-write property defining the minimum valid call handle
        /// </summary>
        int MinimumCallHandleValue
        {
            get;
            // MinimumCallHandleValue and MaximumCallHandleValue give the range that
            // CallHandleIsValid checks.
            set;
        }

        /// <summary>
        /// read-write property defining the maximum valid call handle
        /// </summary>
        int MaximumCallHandleValue
        {
            get;
            set;
        }
        #endregion callhandling

        #region methods required
        /// <summary>
        /// intializes this instance of the wrapper
        /// </summary>
        /// <param name="param">if required to hand over statup parameters</param>
        bool Initialize(object[] param);

        /// <summary>
        /// Shuts down the wraper and releases all handles 
        /// </summary>
        void ShutDown();
        #endregion methods required

        #region call handling
        /// <summary>
        /// Makes call to the requried target
        /// </summary>
        /// <param name="targetIdentifier"></param>
        bool MakeCall(string targetIdentifier);

        /// <summary>
        /// sets the dnd flag.
        /// </summary>
        /// <param name="flag">true if any calls should be rejected, false if any incoming calls shoudl be accepted</param>
        bool SetDND(bool flag);

        /// <summary>
        /// gets the current used DND state
        /// </summary>
        bool GetDND();

        /// <summary>
        /// Answers the currently incoming call
        /// </summary>
        bool AnswerCall();

        /// <summary>
        /// Drops the current active call.
        /// </summary>
        bool DropCall();

        /// <summary>
        /// Holds any active call ( the conversation is frozen, nether speaker no microphone is active )
        /// </summary>
        bool HoldCall();

        /// <summary>
        /// Unholds any active call( the conversation is unfrozen. Microphone and Speaker might be in use )
        /// </summary>
        bool UnHoldCall();

        /// <summary>
        /// Tries to record a call if supported by the underlying phone system
        /// </summary>
        /// <param name="name">the target name to be used when storing the recording</param>
        void RecordCall(string name);

        /// <summary>
        /// Drops all calls that are active.
        /// </summary>
        bool DropAllCalls();

        /// <summary>
        /// Validates a call handle.
        /// </summary>
        /// <param name="handle">the call handle as int</param>
        /// <returns></returns>
        bool CallHandleIsValid(int handle);

        /// <summary>
        /// Returns true if the line is busy.
        /// </summary>
        /// <returns>true if the line is busy</returns>
        bool LineBusy();

        /// <summary>
        /// Forces the line to be busy, setting the TAPI3_AVAILABLE to busy
        /// </summary>
        void ChangeAvailabilityToBusy();

        /// <summary>
        /// Forces the line to be available, setting the TAPI3_AVAILBLE to available
        /// </summary>
        void ChangeAvailabilityToAvailable();
        #endregion call handling

        #region Mandatory methods
        /// <summary>
        /// Query the Plugins configuration panel.
        /// </summary>
        IPluginConfiguration GetConfigControl();

        /// <summary>
        /// Query the setup paneç
        /// </summary>
        ISetupPlugin GetSetupPlugin();
        #endregion Mandatory methods

        #region Properties
        /// <summary>
        /// These flags are settable so the host and the plugin can share call and transfer
        /// progress.
        /// </summary>
        bool IsCallingOut { get; set; }

        bool IsCallActive { get; }

        /// <summary>
        /// Set while a consultation leg from RequestTransferCallConsultative is open.
        /// </summary>
        bool IsConsultiveTransferCallActive { get; set; }

        /// <summary>
        /// True once the consultation leg can be connected through ConnectTransferCallConsultative.
        /// </summary>
        bool IsReadyToExecuteConsultativeTransfer { get; set; }

        bool IsChat2013Enabled { get; set; }

        bool IsChat2010Enabled { get; set; }
        #endregion Properties

        #region Raising events
        /// <summary>
        /// Lets the host inject a state; handlers receive it through OnCallStateEvent.
        /// </summary>
        void RaiseCallEvent(LineCallState lineCallState);

        /// <summary>
        /// Lets the host inject caller and callee details through OnCallStateInfoEvent.
        /// </summary>
        void RaiseCallInfoEvent(string callerNumber, string callerFullName, string calleeNumber, string calleeFullName);

        /// <summary>
        /// Sends expr as tone digits on the active call.
        /// </summary>
        void DialDTMF(string expr);
        #endregion Raising events
    }
}
