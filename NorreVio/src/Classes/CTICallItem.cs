/*
 * Holds the live state of one telephony call, including its state, direction, party names and
 * numbers, the CRM record assigned to it and its conference participants, and publishes changes
 * through events. Most of the logic is in the ActiveCallState setter. On a real change it fills in
 * a missing connect time, decides the direction once, handles connected and disconnected calls,
 * and then raises the state-change event. The event accessors store handlers in private multicast
 * delegate fields, and the setters are wrapped in debugger tracing that only runs while debugging
 * is active. The parameterised constructor chains to the empty one and then records the direction,
 * the line, the creation time and the identifier.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;
using ALVORIA.CrmDataProvider;
using static ALVORIA.PluginInterfaces.TAPI3LibComponents;
using NorreVio.Controller;
using BrimeZa = ALVORIA.CrmDataProvider.BrimeZa;

namespace NorreVio.Classes
{
    [Guid("D758DDB6-B334-44DF-BD5B-A3F3E97A6566")]
    public partial class CTICallItem: IDisposable
    {
        private bool isDisposed;
        /// <summary>
        /// These public delegate fields are separate from the private fields that the event
        /// accessors below combine into. Subscribing through an event therefore leaves these fields
        /// unchanged, and the reverse is also true.
        /// </summary>
        public DialingEvent _OnCalledNameChangedHandler;
        public DialingEvent _OnCalledNumberChangedHandler;
        public DialingEvent _OnCallerNameChangedHandler;
        public DialingEvent _OnCallerNumberChangedHandler;
        public CallStateChange _OnCallStateChangeHandler;
        public CrmDataChanged _OnCrmDataAssignedChangedHandler;
        public CrmDataChanged _OnCrmDataAssignedRelatedCasesChangedHandler;
        public ConferenceEvent _OnIsConferenceChangedHandler;
        public ConferenceParticipantJoinedEvent _OnConferenceParticipantJoinedHandler;
        public ConferenceParticipantJoinedEvent2 _OnConferenceParticipantJoinedHandler2;
        public ConferenceParticipantRemovedEvent _OnConferenceParticipantRemovedHandler;
        public CrmDataRead _OnCrmDataReadHandler;
        /// <summary>
        /// This is a plain wrapper over activityId, which is Guid.Empty until something assigns it.
        /// </summary>
        public Guid ActivityGUID
        {
            get
            {
                return this.activityId;
            }
            set
            {
                activityId = value;
            }
        }
        /// <summary>
        /// The setter does its work only when the new state differs from the stored one. Assigning
        /// the same state skips every step, including the state-change event.
        /// </summary>
        public CALL_STATE ActiveCallState
        {
            get
            {
                return activeState;
            }
            [BrimeZa.MethodName("ActiveCallState_set")]
            set
            {
                // The debugger stays null unless debugging is active, so every later trace call
                // checks both conditions.
                BrimeZa.IDebugger debugger = null;
                if (BrimeZa.Debugger.DebuggingIsActive)
                {
                    debugger = BrimeZa.Debugger.UserDebugger.StartMemberDebugging(StringLookup.ii(-1439172279), (string)null, UIController.Instance.UseLazyDebugger);
                }
                if (activeState != value)
                {
                    activeState = value;
                    if (BrimeZa.Debugger.DebuggingIsActive)
                    {
                        if (debugger != null)
                        {
                            debugger.Information(direction + StringLookup.ii(-1439176426) + value.ToString());
                        }
                    }
                    // The && operators bind tighter than ||, so this reads as "no connect time
                    // yet, and the state is connected or disconnected". For example, a call that
                    // goes from offering straight to disconnected gets connectedAt stamped at the
                    // moment of disconnection, so it never stays at DateTime.MinValue after the
                    // call ends.
                    if (connectedAt == DateTime.MinValue && this.ActiveCallState == CALL_STATE.CS_CONNECTED || connectedAt == DateTime.MinValue && this.ActiveCallState == CALL_STATE.CS_DISCONNECTED)
                    {
                        //If the call was answered the call start time is set in case that the informations could not have been provided
                        connectedAt = DateTime.Now;
                    }
                    // The direction stays Unknown until the first offering or in-progress state
                    // decides it. Offering makes it incoming and in-progress makes it outgoing.
                    // Once decided, later states never change it back.
                    if (direction == PluginDataManager.CallDirection.Unknown)
                    {
                        if (this.ActiveCallState == CALL_STATE.CS_OFFERING)
                        {
                            direction = PluginDataManager.CallDirection.Incoming;
                        }
                        // Both checks test the same current state, so at most one of them can
                        // assign a direction on a given transition.
                        if (this.ActiveCallState == CALL_STATE.CS_INPROGRESS)
                        {
                            direction = PluginDataManager.CallDirection.Outgoing;
                        }
                    }
                    // The direction check comes after the block above, so Unknown here means the
                    // call reached connected without ever passing through offering or in-progress.
                    if (this.ActiveCallState == CALL_STATE.CS_CONNECTED)
                    {
                        // The linked data manager is optional: when none is set, the delayed-call
                        // update is skipped. The direction itself stays Unknown in this setter.
                        if (direction == PluginDataManager.CallDirection.Unknown)
                        {
                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.ii(-1439172301));
                            }
                            if (UIController.Instance.LinkedPluginDataManager != null)
                            {
                                UIController.Instance.LinkedPluginDataManager.UpdateDelayedCall();
                            }
                        }
                        // Marks that the call connected. The disconnected branch below reads
                        // HadConnection to choose between an accepted call and a missed call.
                        SetHadConnection(true);
                        // With ReactOnLift on, the CRM data opens in the browser as soon as the
                        // call connects. If the CRM information is not yet read, the opener is
                        // stored for later instead of being run now.
                        if (UIController.Instance.ReactOnLift)
                        {
                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.ii(-1439172336));
                            }
                            if (CrmInfoRead)
                            {
                                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information(StringLookup.ii(-1439172358));
                                }
                                // The argument is a fixed lookup string, so the immediate path
                                // always passes the same value.
                                OpenCrmDataInBrowser(StringLookup.ii(-1439172410));
                            }
                            else
                            {
                                // This replaces any earlier stored callback. A repeated connected
                                // transition before the data is read still leaves exactly one
                                // pending opener.
                                dataReadCallback = new Action<string>(this.OpenCrmDataInBrowser);
                            }
                        }
                    }
                    if (this.ActiveCallState == CALL_STATE.CS_DISCONNECTED)
                    {
                        // UniqueCallIdentifier starts at -1, meaning unset, so balloon closing
                        // only happens for calls that received a positive identifier.
                        if (UniqueCallIdentifier > 0 && UIController.Instance.LinkedPluginDataManager != null)
                        {
                            UIController.Instance.LinkedPluginDataManager.InitiateBallonClosing();
                        }

                        // The archive state is set only on disconnection. A call that connected is
                        // archived as accepted, otherwise as missed; before this point it stays at
                        // its initial Unknown value.
                        if (this.HadConnection == true)
                        {
                            this.archiveState = ArchivedCallStates.AcceptedCall;
                        }
                        else
                        {
                            this.archiveState = ArchivedCallStates.MissedCall;
                        }
                        // Calls rebuilt from history are not saved to the CRM again. Only live
                        // calls reach SaveCallToCrm.
                        if (!this.IsCallFromHistory)
                        {
                            SaveCallToCrm();
                        }
                    }
                    // The event is raised last, so subscribers see the updated direction, connect
                    // time, connection flag and archive state. With no subscribers the field is
                    // null and nothing is raised.
                    if (this.callStateChanged != null)
                        this.callStateChanged(this);
                }
                // This runs whether or not the state actually changed, pairing with the
                // StartMemberDebugging call at the top of the setter.
                if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }
        private CALL_STATE activeState;
        /// <summary>
        /// This is a plain accessor. Callers can set the archive state directly, outside the
        /// disconnect logic in ActiveCallState.
        /// </summary>
        public ArchivedCallStates ArchiveCallState
        {
            get
            {
                return this.archiveState;
            }
            set
            {
                this.archiveState = value;
            }
        }
        public bool IsPotentialMatch
        {
            get
            {
                return this.potentialMatch;
            }
            set
            {
                potentialMatch = value;
            }
        }
        /// <summary>
        /// The setter traces the new object's PrimaryValue, or a fixed text when it is null, and
        /// stores it only when the != comparison sees a different object. Assigning null clears the
        /// assignment.
        /// </summary>
        public BaseMetaDataObject AssignedDataObject
        {
            get
            {
                return assignedObject;
            }
            [BrimeZa.MethodName("AssignedDataObject_set")]
            set
            {
                BrimeZa.IDebugger debugger = null;
                if (BrimeZa.Debugger.DebuggingIsActive)
                {
                    debugger = BrimeZa.Debugger.UserDebugger.StartMemberDebugging(StringLookup.ii(-1439172464), (string)null);
                }
                try
                {
                    // The same object assigned twice is ignored, so nothing is traced for it
                    // either.
                    if (assignedObject != value)
                    {
                        if (value != null)
                        {
                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(value.PrimaryValue);
                            }
                        }
                        else
                        {
                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.ii(-1439172489));
                            }
                        }
                        assignedObject = value;
                    }
                }
                catch
                {
                }
                finally
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.StopMemberDebugging();
                    }
                }
            }
        }
        private BaseMetaDataObject assignedObject;
        private BaseMetaDataObject ParentRecord;
        private bool potentialMatch;
        private PluginDataManager.CallDirection direction;
        /// <summary>
        /// The public setter writes the direction directly. This bypasses the rule in
        /// ActiveCallState that only an Unknown direction is ever decided.
        /// </summary>
        public PluginDataManager.CallDirection CallDirection
        {
            get
            {
                return this.direction;
            }
            set
            {
                this.direction = value;
            }
        }
        /// <summary>
        /// Null, empty and unchanged values are ignored, so the called name cannot be cleared
        /// through this setter.
        /// </summary>
        public string CalledName
        {
            get
            {
                return this.calledNameText;
            }
            [BrimeZa.MethodName("CalledName_set")]
            set
            {
                BrimeZa.IDebugger debugger = null;
                if (BrimeZa.Debugger.DebuggingIsActive)
                {
                    // Each call to the setter asks for a plugin debugger under a freshly generated
                    // Guid.
                    debugger = BrimeZa.Debugger.PluginDebugger(System.Guid.NewGuid()).StartMemberDebugging(StringLookup.ii(-1439172504), (string)null);
                }
                try
                {
                    if (!String.IsNullOrEmpty(value) && value != calledNameText)
                    {
                        if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.ii(-1439172521) + value + StringLookup.ii(-1439172533) + calledNameText);
                        }
                        // SetCalledName receives the new value before calledNameText is compared
                        // below, so the check sees the previous name.
                        SetCalledName(value);
                        // This block only traces output. For outgoing calls whose CRM read is not
                        // suppressed it writes the name and does nothing else.
                        if (calledNameText != null && direction == PluginDataManager.CallDirection.Outgoing && !crmReadSuppressed)
                        {
                            if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.ii(-1439172549) + calledNameText);
                            }
                        }
                        if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.ii(-1439172584));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are traced with their full inner-exception chain. They are rethrown
                    // only when the debugger is configured to throw; otherwise the setter returns
                    // normally after tracing.
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(ex);
                        // This walks the InnerException chain until it reaches null. For example,
                        // an exception wrapping two nested exceptions produces one Error entry and
                        // two InnerError entries.
                        for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                        {
                            debugger.InnerError(innerException);
                        }
                        debugger.LastException = ex;
                    }
                    if (BrimeZa.Debugger.ThrowOnException)
                    {
                        throw ex;
                    }
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.ii(-1439172599));
                    }
                }
                finally
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.StopMemberDebugging();
                    }
                }
            }
        }
        /// <summary>
        /// Each event keeps its handlers in its own private multicast delegate field, combined with
        /// += and removed with -=. Removing a handler that was never added leaves the field
        /// unchanged.
        /// </summary>
        public event DialingEvent OnCalledNameChanged
        {
            add { calledNameChangedHandlers += value; }
            remove { calledNameChangedHandlers -= value; }
        }
        public event DialingEvent OnCalledNumberChanged
        {
            add { calledNumberChanged += value; }
            remove { calledNumberChanged -= value; }
        }
        public event DialingEvent OnCallerNameChanged
        {
            add { callerNameChangedHandlers += value; }
            remove { callerNameChangedHandlers -= value; }
        }
        public event DialingEvent OnCallerNumberChanged
        {
            add { callerNumberChanged += value; }
            remove { callerNumberChanged -= value; }
        }
        public event CallStateChange OnCallStateChange
        {
            add { callStateChanged += value; }
            remove { callStateChanged -= value; }
        }
        public event CrmDataChanged OnCrmDataAssignedChanged
        {
            add { crmDataAssignedChangedHandlers += value; }
            remove { crmDataAssignedChangedHandlers -= value; }
        }
        public event CrmDataChanged OnRelatedCasesGuidsChanged
        {
            add { relatedCasesGuidsChangedHandlers += value; }
            remove { relatedCasesGuidsChangedHandlers -= value; }
        }
        /// <summary>
        /// Handlers for this event go into crmDataReadCallback, which is separate from the
        /// dataReadCallback field that ActiveCallState stores the browser opener in.
        /// </summary>
        public event CrmDataRead OnCrmDataRead
        {
            add { crmDataReadCallback += value; }
            remove { crmDataReadCallback -= value; }
        }
        public event ConferenceEvent OnIsConferenceChanged
        {
            add { conferenceStateChanged += value; }
            remove { conferenceStateChanged -= value; }
        }
        public event ConferenceParticipantJoinedEvent ConferenceParticipantJoined
        {
            add { conferenceParticipantJoinedHandlers += value; }
            remove { conferenceParticipantJoinedHandlers -= value; }
        }
        public event ConferenceParticipantJoinedEvent2 ConferenceParticipantJoined2
        {
            add { conferenceParticipantJoined += value; }
            remove { conferenceParticipantJoined -= value; }
        }
        public event ConferenceParticipantRemovedEvent ConferenceParticipantRemoved
        {
            add { conferenceParticipantRemoved += value; }
            remove { conferenceParticipantRemoved -= value; }
        }
        /// <summary>
        /// Unlike CalledName, this setter does not compare against the current value. Every
        /// assignment, even an unchanged one, is passed to SetConferenceState.
        /// </summary>
        public bool IsConference
        {
            get
            {
                return this.conferenceActive;
            }
            [BrimeZa.MethodName("IsConference_set")]
            set
            {
                BrimeZa.IDebugger debugger = null;
                if (BrimeZa.Debugger.DebuggingIsActive)
                {
                    debugger = BrimeZa.Debugger.PluginDebugger(System.Guid.NewGuid()).StartMemberDebugging(StringLookup.ii(-1439171605), (string)null, UIController.Instance.UseLazyDebugger);
                }
                try
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.ii(-1439172521) + value.ToString() + StringLookup.ii(-1439172533) + conferenceActive.ToString());
                    }
                    SetConferenceState(value);
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.ii(-1439172584));
                    }
                }
                catch (Exception ex)
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(ex);
                        for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                        {
                            debugger.InnerError(innerException);
                        }
                        debugger.LastException = ex;
                    }
                    if (BrimeZa.Debugger.ThrowOnException)
                    {
                        throw ex;
                    }
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.ii(-1439172599));
                    }
                }
                finally
                {
                    if (BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.StopMemberDebugging();
                    }
                }
            }
        }
        /// <summary>
        /// The parallel flag is read-only and is only assigned by the parameterised constructor.
        /// </summary>
        public bool IsParallel
        {
            get
            {
                return isParallel;
            }
        }
        #region local class variables
        private bool isParallel;
        private bool hasPendingCrmUpdate;
        private bool isCrmLoaded;
        private bool isLinked;
        private bool isCallEnded;
        private bool crmReadSuppressed;
        private bool callFromHistory;
        private object visualization;
        private Microsoft.Xrm.Sdk.EntityReference phoneNumberLookup;
        private List<Microsoft.Xrm.Sdk.EntityReference> phoneNumberLookupList;
        private bool hadConnection;
        private bool isInternalCall;
        private bool isTop3;
        private BaseMetaDataObject RegardingRecord;
        #endregion
        private Microsoft.Xrm.Sdk.Entity crmEntity;
        private int dtmfDigitsSent;
        private bool callIsDisplayed;
        private string initialCallerId;
        private bool isSaved;
        /// <summary>
        /// This holds the deferred browser opener that ActiveCallState stores when a call connects
        /// before its CRM information has been read.
        /// </summary>
        private Action<string> dataReadCallback;
        #region local class object variables
        /// <summary>
        /// These collections are created with the object, so they are never null, even on an item
        /// built with the parameterless constructor.
        /// </summary>
        private List<Guid> processedEntityGuids = new List<Guid>();
        private List<string> resolvedNumbers = new List<string>();
        private List<string> knownNumbers = new List<string>();
        private List<ConferenceParticipant> conferenceParticipants = new List<ConferenceParticipant>();
        /// <summary>
        /// This returns the live list rather than a copy, so a caller that adds or removes
        /// participants changes this item's own list.
        /// </summary>
        public List<ConferenceParticipant> ConferenceParticipants => conferenceParticipants;
        #endregion
        private string redirectedId;
        private bool conferenceActive;
        private bool callSavedInHistory;
        private bool crmInfoRead;
        private bool crmInfoReading;
        private Guid callId;
        private bool openInCrm;
        /// <summary>
        /// These defaults act as "not set" markers: Guid.Empty, the Unknown archive state, empty
        /// strings and DateTime.MinValue. ActiveCallState relies on connectedAt being MinValue to
        /// detect that no connect time has been recorded yet.
        /// </summary>
        private Guid activityId = System.Guid.Empty;
        private ArchivedCallStates archiveState = ArchivedCallStates.Unknown;
        private string calledNameText = String.Empty;
        private string calledNumber = String.Empty;
        private ArrayList callHistoryEntries = new ArrayList();
        private string callerName = String.Empty;
        private string callerNumber = String.Empty;
        private string crmAssignedText = String.Empty;
        private string callerIdText = String.Empty;
        private DateTime endTime = DateTime.MinValue;
        private string incomingCalledNumber = String.Empty;
        private string incomingCallerNumber = String.Empty;
        private DateTime callCreatedAt = DateTime.MinValue;
        private string notesText = String.Empty;
        private DateTime connectedAt = DateTime.MinValue;
        private string crmCaseText = String.Empty;
        private string crmOwnerText = String.Empty;
        private string crmStatusText = String.Empty;
        private string relatedEntityGuid = String.Empty;
        private string relatedEntityType = String.Empty;
        private string parentEntityGuid = String.Empty;
        private string parentEntityType = String.Empty;
        /// <summary>
        /// -1 means no unique call identifier has been set.
        /// </summary>
        private int uniqueCallIdentifier = -1;
        private string phonePosition;
        private string phonePositionObsolete;
        private string pluginName;
        private string callOutAppId;
        /// <summary>
        /// These are the private backing fields for the events declared above. Only
        /// callStateChanged is raised in this code, from the ActiveCallState setter.
        /// </summary>
        private DialingEvent calledNameChangedHandlers;
        private DialingEvent calledNumberChanged;
        private DialingEvent callerNameChangedHandlers;
        private DialingEvent callerNumberChanged;
        private CallStateChange callStateChanged;
        private CrmDataChanged crmDataAssignedChangedHandlers;
        private CrmDataChanged relatedCasesGuidsChangedHandlers;
        private CrmDataRead crmDataReadCallback;
        private ConferenceEvent conferenceStateChanged;
        private ConferenceParticipantJoinedEvent conferenceParticipantJoinedHandlers;
        private ConferenceParticipantJoinedEvent2 conferenceParticipantJoined;
        private ConferenceParticipantRemovedEvent conferenceParticipantRemoved;
        /// <summary>
        /// Contains all found metadata for this call (only on x_IDLE we know about e.g. a found Contact and can access some of it's properties
        /// i.e. this list shall contain all metadata for the call to avoid single and extra register + release calls in the core layer.
        /// </summary>
        public List<BaseMetaDataObject> crmData;

        /// <summary>
        /// The direction is stored first, so a known direction passed in here is kept by
        /// ActiveCallState, which only decides a direction while it is Unknown. The line is
        /// assigned to the shared UIController instance, so the most recently constructed item
        /// decides which data manager the state handling uses.
        /// </summary>
        public CTICallItem(int inUniqueCallIdentifier, PluginDataManager inLine, PluginDataManager.CallDirection inCallDirection, bool parallel = false)
            : this()
        {
            this.direction = inCallDirection;
            UIController.Instance.LinkedPluginDataManager = inLine;
            this.callCreatedAt = DateTime.Now;
            this.UniqueCallIdentifier = inUniqueCallIdentifier;
            this.isParallel = parallel;
        }
        /// <summary>
        /// The parameterless constructor applies only the field initialisers. callCreatedAt stays
        /// at DateTime.MinValue, the unique identifier stays -1 and the parallel flag stays false.
        /// </summary>
        public CTICallItem()
        {
        }
    }
}
