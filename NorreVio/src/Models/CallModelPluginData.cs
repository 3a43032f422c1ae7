/*
 * Holds the view-model state for one telephony call shown in a balloon window: call state, CRM
 * match data, conference participants, button visibility and custom context-menu items, raising
 * property change notifications so that bound controls refresh. Setting CallState maps it to the
 * coarser ActualCallState, which starts or stops a one-second DispatcherTimer; each tick
 * recomputes Duration from BeginDateTime, and Duration in turn notifies DurationString. Most
 * commands created in the constructor only raise an event that outside code subscribes to;
 * DeregisterAllEventHandlers later removes the stored handlers and the timer's tick handler. The
 * conference methods rebuild the participant list into a fresh List on every update and then
 * notify by name. Several getters read singletons such as UIController, ServerSettingsController,
 * RegistryController, ManagedConnection and EntitySearch, and some of them cache their first
 * result for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using ALVORIA.CrmDataProvider;
using NorreVio.Controller;
using NorreVio.Classes;
using System.Windows.Threading;
using NorreVio.ViewModel;
using WPFDynamicLocalization.Engine;
using GalaSoft.MvvmLight.CommandWpf;
using NorreVio.DAL;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows;

namespace NorreVio.Models
{
    /// <summary>
    /// The view model for all tapi call models.
    /// </summary>
    public partial class CallModelPluginData : CallModelBase
    {
        #region States
        /// <summary>
        /// Coarse state derived from CallState in its setter. Changing this value to IsActive
        /// starts the duration timer, and changing it to any other value stops the timer if it is
        /// running.
        /// </summary>
        public enum ActualCallStateEnum
        {
            /// <summary>
            /// Default. This value should never be used.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Defines the call state as disconnected.
            /// </summary>
            IsDisconnected,
            /// <summary>
            /// Defines the call state as connecting.
            /// </summary>
            IsConnecting,
            /// <summary>
            /// Defines the call state as active.
            /// </summary>
            IsActive
        }
        /// <summary>
        /// Values are explicit, 1 to 3, with Unknown as 0. Changing ArchivedCallState also raises a
        /// notification for AssignedData, so templates bound there are evaluated again.
        /// </summary>
        public enum ArchivedCallStatesEnum
        {
            /// <summary>
            /// Default. This value should never be selected.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// The state value of missed calls.
            /// </summary>
            MissedCall = 1,
            /// <summary>
            /// The state value of accepted calls.
            /// </summary>
            AcceptedCall = 2,
            /// <summary>
            /// The state value of rejected calls.
            /// </summary>
            RejectedCall = 3
        }
        /// <summary>
        /// Incoming and Outgoing take the implicit values 1 and 2.
        /// </summary>
        public enum CallDirectionEnum
        {
            /// <summary>
            /// Default. This value should never be used.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// This call is an incoming call to this phone.
            /// </summary>
            Incoming,
            /// <summary>
            /// This call is an outgoing call to another party.
            /// </summary>
            Outgoing
        }
        /// <summary>
        /// Detailed state as set from outside. The CallState setter maps Connected and InProgress
        /// to IsActive, Idle to IsConnecting and Disconnected to IsDisconnected. Offering, Hold and
        /// Queued leave ActualCallState unchanged, and Unknown and Lastitem reach the default
        /// branch, which gives IsDisconnected.
        /// </summary>
        public enum CallStateEnum
        {
            Unknown = 0,
            Idle = 1,
            InProgress,
            Connected,
            Disconnected,
            Offering,
            Hold,
            Queued,
            Lastitem
        }
        #endregion

        /// <summary>
        /// Raised by the AssignedData setter on every change of value, including a change to null.
        /// It is raised before the AssignedData and DisplayLines notifications.
        /// </summary>
        public event EventHandler OnCrmDataSet;

        /// <summary>
        /// Raised through DeleteCommand by DeleteOrder. With no subscriber, the command does
        /// nothing.
        /// </summary>
        public event EventHandler OnDeleteOrder;
        /// <summary>
        /// This event and the next three are each raised by the command of the same name through a
        /// private method. With no subscriber, that command does nothing.
        /// </summary>
        public event EventHandler OnDropCallEvent;
        public event EventHandler OnDialCallEvent;
        public event EventHandler OnTransferCallEvent;
        public event EventHandler OnDTMFEvent;

        /// <summary>
        /// These public fields keep delegates so that DeregisterAllEventHandlers can unsubscribe
        /// them. That method removes only the fields for OnCrmDataSet, OnDeleteOrder and
        /// OnDropCallEvent. Removing a null delegate from an event is a no-op in C#, so fields left
        /// null cause no error.
        /// </summary>
        public System.EventHandler _OnCrmDataSetHandler = null;
        public System.EventHandler _OnDeleteOrderHandler = null;
        public System.EventHandler _OnDropCallEventHandler = null;
        public System.EventHandler _OnDialCallEventHandler = null;
        public System.EventHandler _OnTransferCallEventHandler = null;
        public System.EventHandler _OnDTMFEventHandler = null;

        #region Commands
        #region Expand ContextMenu
        /// <summary>
        /// Backs ExpandContextMenuCommand.
        /// </summary>
        private RelayCommand _expandMyActivitiesMenuCommand;
        /// <summary>
        /// Runs ExpandContextMenu, which sets ExpandContextMenuProperty to true. Like the other
        /// command properties, the private setter raises no notification, and the constructor is
        /// the only place that assigns it.
        /// </summary>
        public RelayCommand ExpandContextMenuCommand {
            get
            {
                return this._expandMyActivitiesMenuCommand;
            }
            private set
            {
                this._expandMyActivitiesMenuCommand = value;
            }
        }

        #endregion

        #region Delete
        private RelayCommand _deleteCommand;
        /// <summary>
        /// Runs DeleteOrder, which raises OnDeleteOrder.
        /// </summary>
        public RelayCommand DeleteCommand {
            get
            {
                return this._deleteCommand;
            }
            private set
            {
                this._deleteCommand = value;
            }
        }
        #endregion

        #region Drop command
        private RelayCommand _dropCommand;
        /// <summary>
        /// Runs DropCall, which raises OnDropCallEvent.
        /// </summary>
        public RelayCommand DropCommand {
            get
            {
                return this._dropCommand;
            }
            private set
            {
                this._dropCommand = value;
            }
        }
        #endregion

        #region Dial command
        private RelayCommand _dialCommand;
        /// <summary>
        /// Runs DialCall, which raises OnDialCallEvent.
        /// </summary>
        public RelayCommand DialCommand {
            get
            {
                return this._dialCommand;
            }
            private set
            {
                this._dialCommand = value;
            }
        }
        #endregion

        #region Transfer command
        private RelayCommand _transferCommand;
        /// <summary>
        /// Runs TransferCall, which raises OnTransferCallEvent.
        /// </summary>
        public RelayCommand TransferCommand {
            get
            {
                return this._transferCommand;
            }
            private set
            {
                this._transferCommand = value;
            }
        }
        #endregion

        #region DTMF command
        private RelayCommand _dtmfCommand;
        /// <summary>
        /// Runs the private method DtmfCommand, which raises OnDTMFEvent.
        /// </summary>
        public RelayCommand DTMFCommand {
            get
            {
                return this._dtmfCommand;
            }
            private set
            {
                this._dtmfCommand = value;
            }
        }
        #endregion

        #endregion

        #region Timer
        /// <summary>
        /// Call-duration timer. The constructor sets a one-second interval and wires OnTick to it.
        /// Only the ActualCallState setter starts or stops it. A WPF DispatcherTimer raises Tick on
        /// the dispatcher of the thread that created it, so OnTick runs on that thread.
        /// </summary>
        DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        #endregion

        #region Conference
        private List<CrmMetaDataObject> _conferenceCrmRecords;
        public List<CrmMetaDataObject> ConferenceCrmRecords
        {
            get
            {
                return this._conferenceCrmRecords;
            }
            // Notifies on every assignment, even when the same list is set again. Changing the
            // list in place raises nothing, but RaiseUpdateConfValues raises this name explicitly.
            set
            {
                this._conferenceCrmRecords = value;
                RaisePropertyChanged("ConferenceCrmRecords");
            }
        }

        private Dictionary<int, List<CrmMetaDataObject>> _conferenceCrmRecordsParticipant;
        public Dictionary<int, List<CrmMetaDataObject>> ConferenceCrmRecordsParticipant
        {
            get
            {
                return this._conferenceCrmRecordsParticipant;
            }
            // The dictionary is keyed by an int. Only assigning a new dictionary notifies, and
            // adding to or removing from the existing one raises nothing.
            set
            {
                this._conferenceCrmRecordsParticipant = value;
                RaisePropertyChanged("ConferenceCrmRecordsParticipant");
            }
        }

        #endregion

        #region Query list with appropriate values
        /// <summary>
        /// Holds a list of display values which are used by the balloon GUI to communicate and offer crm record data.
        /// </summary>
        private CallModelDataList _callModelDataList;

        /// <summary>
        /// Gets or sets the the GUI list view data source for the balloon window.
        /// </summary>
        public CallModelDataList CallModelDataList
        {
            get
            {
                return this._callModelDataList;
            }
            set
            {
                // Notifies only when the new value differs under !=, so assigning the same
                // instance again does not refresh bindings.
                if (this._callModelDataList != value)
                {
                    this._callModelDataList = value;
                    // Raise PropertyChanged
                    RaisePropertyChanged("CallModelDataList");
                    //
                }
            }
        }

        private bool _hasAssignedData;
        /// <summary>
        /// Gets a value indicating whether the model has assigned crm data.
        /// </summary>
        public bool HasAssignedData
        {
            get
            {
                return this._hasAssignedData;
            }
            // The setter is private and driven only by the AssignedData setter, so it always
            // matches whether AssignedData is non-null.
            private set
            {
                if (this._hasAssignedData != value)
                {
                    this._hasAssignedData = value;
                    // Raise PropertyChanged
                    RaisePropertyChanged("HasAssignedData");
                    //
                }
            }
        }

        #region Call assignment methods

        public SolidColorBrush AnnounceColor
        {
            get
            {
                // The brush is rebuilt on every read. Alpha 32 of 255 gives a faint blue tint of
                // about 12.5 percent opacity. The IsAnnouncedCall setter raises AnnounceColor so
                // that bindings read it again.
                if (IsAnnouncedCall)
                {
                    return new SolidColorBrush(System.Windows.Media.Color.FromArgb(32, 0, 130, 230));
                }
                return new SolidColorBrush(Colors.Transparent);
            }
        }

        private bool _isAnnouncedCall;
        /// <summary>
        /// Gets or sets a value indicating whether the current plug in call view model has announced a popup balloon.
        /// </summary>
        public bool IsAnnouncedCall
        {
            get
            {
                return this._isAnnouncedCall;
            }
            set
            {
                if (this._isAnnouncedCall != value)
                {
                    this._isAnnouncedCall = value;
                    // Raise propertychanged
                    RaisePropertyChanged("IsAnnouncedCall");
                    // AnnounceColor is computed from this flag, so it needs its own notification
                    // whenever the flag changes.
                    RaisePropertyChanged("AnnounceColor");
                    //
                }
            }
        }

        private bool _isPotentialMatch;
        /// <summary>
        /// Gets or sets a value indicating whether the current plug in call view model is a potential match for assignment.
        /// </summary>
        public bool IsPotentialMatch
        {
            get
            {
                return this._isPotentialMatch;
            }
            set
            {
                if (this._isPotentialMatch != value)
                {
                    // A request to become true is ignored while CallModelDataList is null or
                    // empty. The flag then stays false and no notification is raised. For example,
                    // setting true with zero entries changes nothing, and setting true again after
                    // entries arrive takes effect.
                    if (value)
                    {
                        if (this._callModelDataList != null && this._callModelDataList.Count > 0)
                        {
                            this._isPotentialMatch = true;
                            // Raise propertychanged
                            RaisePropertyChanged("IsPotentialMatch");
                            //
                        }
                    }
                    else
                    {
                        this._isPotentialMatch = false;
                        // Raise propertychanged
                        RaisePropertyChanged("IsPotentialMatch");
                        //
                    }
                }
            }
        }

        private bool _resolvingFinished;
        /// <summary>
        /// Indicates whether the plugin has finished resolving the current call.
        /// </summary>
        public bool ResolvingFinished
        {
            get
            {
                return this._resolvingFinished;
            }
            set
            {
                // The label is chosen only when the value turns true, based on the list at that
                // moment. With no entries it shows the localized "ResolvingFinishedLabel" text,
                // and otherwise it is cleared. Turning the value back to false leaves the label as
                // it was.
                if(this._resolvingFinished != value)
                {
                    this._resolvingFinished = value;
                    // Raise propertychanged
                    RaisePropertyChanged("ResolvingFinished");
                    //
                    if(value)
                    {
                        // Raise propertychanged
                        if (this._callModelDataList == null || this._callModelDataList.Count == 0)
                        {
                            this.ResolvingFinishedLabel = LocalizeDictionary.Instance.GetLocalizedObject<string>("../LangResources/Lang", "ResolvingFinishedLabel");
                        }
                        else
                        {
                            this.ResolvingFinishedLabel = String.Empty;
                        }
                        //
                    }
                }
            }
        }

        private string _resolvingFinishedLabel;
        /// <summary>
        /// Gets or sets the balloon resolving finished label.
        /// </summary>
        public string ResolvingFinishedLabel
        {
            get
            {
                return this._resolvingFinishedLabel;
            }
            set
            {
                if(this._resolvingFinishedLabel != value)
                {
                    this._resolvingFinishedLabel = value;
                    // Raise propertychanged
                    RaisePropertyChanged("ResolvingFinishedLabel");
                    //
                }
            }
        }

        /// <summary>
        /// Returns the ID of the first CRM entry as a string, or an empty string when there are no
        /// entries. The setter ignores its value and only raises a notification, so assigning
        /// anything forces bindings to read the getter again.
        /// </summary>
        public string HasCrmValues
        {
            get
            {
                if (CallModelDataList != null && CallModelDataList.Count > 0)
                {
                    return CallModelDataList[0].ID.ToString();
                }
                else
                    return "";
            }
            set
            {
                RaisePropertyChanged("HasCrmValues");
            }
        }

        #region Assigned Display Value
        /// <summary>
        /// The assigned display value.
        /// </summary>
        private CallModelBase _assignedData;

        /// <summary>
        /// Gets or sets the assigned CRM item to be displayed in the GUI.
        /// </summary>
        public CallModelBase AssignedData
        {
            get
            {
                return this._assignedData;
            }
            set
            {
                // If has changed
                if (this._assignedData != value)
                {
                    // The field is stored before HasAssignedData, the event and the notifications,
                    // so handlers of OnCrmDataSet already see the new value.
                    this._assignedData = value;
                    // Set has assignted data
                    if (value != null)
                    {
                        this.HasAssignedData = true;
                    }
                    else
                    {
                        this.HasAssignedData = false;
                    }
                    //
                    if (OnCrmDataSet != null)
                        OnCrmDataSet(this, EventArgs.Empty);
                    // Call PropertyChanged
                    RaisePropertyChanged("AssignedData");
                    // DisplayLines is notified together with AssignedData because bound display
                    // text depends on the assigned record.
                    RaisePropertyChanged("DisplayLines");
                    //
                }
                else
                {
                    // When the same non-null instance is assigned again, only the AssignedData
                    // notification is raised, which refreshes bindings without raising
                    // OnCrmDataSet. Assigning null again does nothing.
                    if (value != null)
                        RaisePropertyChanged("AssignedData");
                }
            }
        }
        #endregion

        #region Regarded Display value

        private CallModelBase _regardedData;
        /// <summary>
        /// Gets or sets the regarded CRM item to be displayed in the GUI.
        /// </summary>
        public CallModelBase RegardedData
        {
            get
            {
                return this._regardedData;
            }
            set
            {
                if (this._regardedData != value)
                {
                    // Bindings are notified only under RegardedData.
                    this._regardedData = value;
                    // Raise proeprtychanged
                    RaisePropertyChanged("RegardedData");
                    //
                }
            }
        }

        public bool HasRegardedData
        {
            get
            {
                // True exactly when RegardedData is non-null.
                if (this.RegardedData == null)
                    return false;
                return true;
            }
        }

        #endregion

        public bool HasConferenceData
        {
            get
            {
                // False for an empty list as well as for null. AddConferenceValue,
                // RemoveConferenceValue and both RaiseUpdateConfValues overloads raise this name
                // after they change the list.
                if(ConferenceValues == null)
                {
                    return false;
                }

                if(ConferenceValues.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public bool HasNoConferenceData
        {
            get
            {
                // Always the negation of HasConferenceData.
                return !HasConferenceData;
            }

        }
        #endregion
        #endregion

        #region Call State
        /// <summary>
        /// Stores the real call state.
        /// </summary>
        private ActualCallStateEnum _actualCallState = ActualCallStateEnum.Unknown;
        /// <summary>
        /// Gets or sets the real call state represented as enum. Used for balloon call state alteration.
        /// </summary>
        public ActualCallStateEnum ActualCallState
        {
            get
            {
                return this._actualCallState;
            }
            set
            {
                // The timer is touched only on a real change, so repeated assignments of IsActive
                // never restart it.
                if (this._actualCallState != value)
                {
                    this._actualCallState = value;

                    // Start call timer
                    if (value == ActualCallStateEnum.IsActive)
                    {
                        // Duration is not reset here. OnTick computes it from BeginDateTime, so a
                        // call that becomes active again shows the full time since it began, not
                        // the time since it restarted.
                        this._dispatcherTimer.Start();
                    }
                    else
                    {
                        if (this._dispatcherTimer.IsEnabled)
                        {
                            this._dispatcherTimer.Stop();
                        }
                    }

                    // Call PropertyChanged
                    RaisePropertyChanged("ActualCallState");
                    // AssignedData is re-notified because its display depends on the call state.
                    RaisePropertyChanged("AssignedData");
                }
            }
        }

        /// <summary>
        /// Holds the duration of the active call.
        /// </summary>
        private TimeSpan _duration = new TimeSpan();
        /// <summary>
        /// Gets or sets the duration of the active call in type DateTime.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return this._duration;
            }
            set
            {
                if (this._duration != value)
                {
                    this._duration = value;
                    RaisePropertyChanged("Duration");
                    // DurationString is computed from this value, so both names are raised
                    // together.
                    RaisePropertyChanged("DurationString");

                }
            }
        }

        /// <summary>
        /// Holds the duration of the call in format hh:mm:ss or mm:ss.
        /// </summary>
        public string DurationString
        {
            get
            {
                // Uses the Hours component of the span. For example, 1 h 5 min 3 s gives
                // "01:05:03", while 4 min 7 s gives "04:07".
                if (this._duration.Hours >= 1)
                {
                    return this._duration.ToString(@"hh\:mm\:ss");
                }
                else
                {
                    return this._duration.ToString(@"mm\:ss");
                }
            }
        }

        /// <summary>
        /// Holds the actual presence state of the ccontact at hand.
        /// </summary>
        private ContactAvailabilityEnum _presenceState;
        /// <summary>
        /// Gets or sets the actual  presence state of the ccontact at hand.
        /// </summary>
        public ContactAvailabilityEnum PresenceStateInfo
        {
            get
            {
                return this._presenceState;
            }
            set
            {
                if (this._presenceState != value)
                {
                    this._presenceState = value;
                    // Raise Propertychanged
                    RaisePropertyChanged("PresenceStateInfo");
                    //
                }
            }
        }

        private CallStateEnum _callState = CallStateEnum.Unknown;
        /// <summary>
        /// Gets or sets the actual call state as appropriate for the UX.
        /// </summary>
        public CallStateEnum CallState
        {
            get
            {
                return this._callState;
            }
            set
            {
                if (this._callState != value)
                {
                    this._callState = value;
                    // Switches on the field already updated above. The ActualCallState setter
                    // runs, with its timer changes and notifications, before the CallState
                    // notification is raised. For example, Connected followed by Hold leaves
                    // ActualCallState at IsActive, so the timer keeps running.
                    switch (this.CallState)
                    {
                        case CallStateEnum.Connected:
                            {
                                this.ActualCallState = ActualCallStateEnum.IsActive;
                                break;
                            }
                        case CallStateEnum.InProgress:
                            {
                                this.ActualCallState = ActualCallStateEnum.IsActive;
                                break;
                            }
                        case CallStateEnum.Idle:
                            {
                                this.ActualCallState = ActualCallStateEnum.IsConnecting;
                                break;
                            }
                        case CallStateEnum.Disconnected:
                            {
                                this.ActualCallState = ActualCallStateEnum.IsDisconnected;
                                break;
                            }
                        case CallStateEnum.Offering:
                            break;
                        case CallStateEnum.Hold:
                            break;
                        case CallStateEnum.Queued:
                            break;
                        default:
                            this.ActualCallState = ActualCallStateEnum.IsDisconnected;
                            break;
                    }
                    // Raise propertychanged
                    RaisePropertyChanged("CallState");
                    //
                }
            }
        }
        #endregion

        /// <summary>
        /// A plain auto-property that raises no notification.
        /// </summary>
        public String CallPluginName { get; set; }


        #region Button visibility
        // to show or hide answer button in balloon for some reason
        private bool? _answerBtnEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether the balloon answer phone button is enabled.
        /// </summary>
        public bool AnswerBtnEnabled
        {
            get
            {
                // The result is cached in the nullable field after the first read, so later
                // changes in server settings or the registry are not seen by this instance.
                bool fallback = true;

                /*
                    Check ServerSettings first, then registry.
                    Return safe value "true" otherwise.
                */

                if (_answerBtnEnabled.HasValue)
                {
                    return _answerBtnEnabled.Value; // Return cached value
                }
                else
                {
                    try // Get values from backend
                    {
                        // The server setting comes first. If it yields null, the registry value is
                        // used instead.
                        _answerBtnEnabled = ServerSettingsController.Instance.AnswerBtnEnabled; 

                        if (_answerBtnEnabled == null)
                        {
                            _answerBtnEnabled = RegistryController.Instance.AnswerBtnEnabled;
                        }

                        // If both sources yield null, reading .Value throws
                        // InvalidOperationException. The catch below handles that case, so it ends
                        // up as true as well.
                        return _answerBtnEnabled.Value;
                    }
                    catch
                    {
                        // Set cache value
                        _answerBtnEnabled = true;

                        return fallback;
                    }

                }
            }
        }


        // to show or hide end call button in balloon for some reason
        private bool? _endcallBtnEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether the balloon end call button is enabled.
        /// </summary>
        public bool EndcallBtnEnabled
        {
            get
            {
                // Same caching and fallback as AnswerBtnEnabled, but reads
                // ServerSettingsController.EndCallEnabled first and then
                // RegistryController.EndcallBtnEnabled.
                bool fallback = true;

                /*
                    Check ServerSettings first, then registry.
                    Return safe value "true" otherwise.
                */

                if (_endcallBtnEnabled.HasValue)
                {
                    return _endcallBtnEnabled.Value; // Return cached value
                }
                else
                {
                    try // Get values from backend
                    {
                        _endcallBtnEnabled = ServerSettingsController.Instance.EndCallEnabled;

                        if (_endcallBtnEnabled == null)
                        {
                            _endcallBtnEnabled = RegistryController.Instance.EndcallBtnEnabled;
                        }

                        // Throws InvalidOperationException when both sources gave null, which the
                        // catch turns into a cached true.
                        return _endcallBtnEnabled.Value;
                    }
                    catch
                    {
                        // Set cache value
                        _endcallBtnEnabled = true;

                        return fallback;
                    }

                }
            }
        }
        #endregion
        /// <summary>
        /// Holds the archived state of the call.
        /// </summary>
        private ArchivedCallStatesEnum _archivedCallState = ArchivedCallStatesEnum.Unknown;
        /// <summary>
        /// Gets or sets the archived state of the call.
        /// </summary>
        public ArchivedCallStatesEnum ArchivedCallState
        {
            get
            {
                return this._archivedCallState;
            }
            set
            {
                if (value != this._archivedCallState)
                {
                    this._archivedCallState = value;
                    // Raise propertychanged
                    RaisePropertyChanged("ArchivedCallState");
                    // AssignedData is re-notified because its display depends on the archived
                    // state.
                    RaisePropertyChanged("AssignedData");
                    //
                }
            }
        }

        /// <summary>
        /// Hodls a value indicating whether the call state is active missed.
        /// </summary>
        private bool _isActiveMissedCall = false;
        /// <summary>
        /// Gets or sets a value indicating whether the call state is active missed.
        /// </summary>
        public bool IsActiveMissedCall
        {
            get
            {
                // While the flag is set, it expires when the call ended before the balloon opened.
                // For example, a call that began at 10:00:00 and lasted 30 s ended at 10:00:30. If
                // BalloonOpenSince is 10:05:00, the flag is cleared here and false is returned.
                if (this._isActiveMissedCall)
                {
                    // Needs BeginDateTime to have a value whenever the flag is true, because
                    // .Value on an empty nullable throws InvalidOperationException. Clearing the
                    // flag here bypasses the setter, so no notification is raised.
                    if (this.BeginDateTime.Value.Add(this.Duration) < ViewModelLocator.MainStatic.BalloonOpenSince)
                        this._isActiveMissedCall = false;
                }
                return this._isActiveMissedCall;
            }
            set
            {
                if (value != this._isActiveMissedCall)
                {
                    this._isActiveMissedCall = value;
                    RaisePropertyChanged("IsActiveMissedCall");
                }
            }
        }
        /// <summary>
        /// Holds the value which indicates whether the call is being recorded.
        /// </summary>
        private bool _isRecording;
        /// <summary>
        /// Gets or sets a value indicating whether the call is being recorded.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                return this._isRecording;
            }
            set
            {
                if (value != this._isRecording)
                {
                    this._isRecording = value;
                    RaisePropertyChanged("IsRecording");
                }
            }
        }

        #region Can create properties
        /// <summary>
        /// Gets a value indicating whether a new entity of type Task can be created.
        /// </summary>
        public bool CanCreateTask
        {
            get
            {
                // This getter and the other CanCreate getters below pass the current UIController
                // value through. No notification is raised for any of them, so bindings see only
                // what the value is when they read it.
                return UIController.Instance.CanCreateTask;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type Fax can be created.
        /// </summary>
        public bool CanCreateFax
        {
            get
            {
                return UIController.Instance.CanCreateFax;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type Phone call can be created.
        /// </summary>
        public bool CanCreatePhoneCall
        {
            get
            {
                return UIController.Instance.CanCreatePhoneCall;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type E-Mail can be created.
        /// </summary>
        public bool CanCreateEmail
        {
            get
            {
                return UIController.Instance.CanCreateEmail;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type Letter can be created.
        /// </summary>
        public bool CanCreateLetter
        {
            get
            {
                return UIController.Instance.CanCreateLetter;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type Lead can be created.
        /// </summary>
        public bool CanCreateLead
        {
            get
            {
                return UIController.Instance.CanCreateLead;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type Contact can be created.
        /// </summary>
        public bool CanCreateContact
        {
            get
            {
                return UIController.Instance.CanCreateContact;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type Account can be created.
        /// </summary>
        public bool CanCreateAccount
        {
            get
            {
                return UIController.Instance.CanCreateAccount;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type Case can be created.
        /// </summary>
        public bool CanCreateCase
        {
            get
            {
                return UIController.Instance.CanCreateCase;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type Opportunity can be created.
        /// </summary>
        public bool CanCreateOpportunity
        {
            get
            {
                return UIController.Instance.CanCreateOpportunity;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a new entity of type IS can be created.
        /// </summary>
        public bool CanCreateDemandeEIS
        {
            get
            {
                return UIController.Instance.CanCreateDemandeEIS;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the phone action mode is enabled.
        /// </summary>
        public bool PhoneActionMode
        {
            get
            {
                // Also a pass-through read from UIController, read at binding time.
                return UIController.Instance.PhoneActionMode;
            }
        }

        public bool CanOpenNewCustomActivites
        {
            get
            {
                // Reading MyActivitiesMenuItems builds and caches that collection on first access.
                // This property is therefore true only when that first build produced at least one
                // item.
                if (this.MyActivitiesMenuItems == null)
                {
                    return false;
                }

                if (this.MyActivitiesMenuItems.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool CanOpenNewCustomEntities
        {
            get
            {
                // Reading MyEntitiesMenuItems builds and caches that collection on first access.
                if (this.MyEntitiesMenuItems == null)
                {
                    return false;
                }

                if (this.MyEntitiesMenuItems.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool ShowBuiltInActivitiesMenu
        {
            get
            {
                // The built-in activity menu shows exactly when no custom activity items exist, so
                // the two menus never show at the same time.
                return !this.CanOpenNewCustomActivites;
            }
        }

        public bool ShowBuiltInEntitiesMenu
        {
            get
            {
                // The built-in entity menu shows exactly when no custom entity items exist.
                return !this.CanOpenNewCustomEntities;
            }
        }

        private bool _showRelatedCasesButtonVisibility;
        /// <summary>
        /// Gets or sets a value indicating whether the show related cases button is enabled.
        /// </summary>
        public bool ShowRelatedCasesButtonVisibility
        {
            get
            {
                return this._showRelatedCasesButtonVisibility;
            }
            set
            {
                if (this._showRelatedCasesButtonVisibility != value)
                {
                    this._showRelatedCasesButtonVisibility = value;
                    // Raise PropertyChanged
                    RaisePropertyChanged("ShowRelatedCasesButtonVisibility");
                    //
                }
            }
        }
        #endregion

        /// <summary>
        /// The type value of the phone call.
        /// </summary>
        private CallDirectionEnum _callDirectionEnum = CallDirectionEnum.Unknown;
        /// <summary>
        /// Gets or sets the Phone Call type value of the phone call.
        /// </summary>
        public CallDirectionEnum CallDirection
        {
            get
            {
                return this._callDirectionEnum;
            }
            set
            {
                if(value != this._callDirectionEnum)
                {
                    this._callDirectionEnum = value;
                    // Raise propertychanged
                    RaisePropertyChanged("CallDirection");
                    //
                }
            }
        }

        /// <summary>
        /// Neither this field nor its property raises a notification.
        /// </summary>
        private int _pluginCallID;

        public int PluginCallID
        {
            get
            {
                return this._pluginCallID;
            }
            set
            {
                this._pluginCallID = value;
            }
        }
        

        private bool _isConferenceCall;
        /// <summary>
        /// Gets or sets a value indicating whether the call is a conference call.
        /// </summary>
        public bool IsConferenceCall
        {
            get
            {
                return this._isConferenceCall;
            }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                this._isConferenceCall = value;
                RaisePropertyChanged("IsConferenceCall");
            }
        }

        private bool? _isDirectNumber;
        /// <summary>
        /// Gets or sets a value indicating whether the started call was started via direct number.
        /// </summary>
        public bool IsDirectNumber
        {
            get
            {
                // A backing field that was never set reads as false.
                if (this._isDirectNumber == null)
                    return false;
                return this._isDirectNumber.Value;
            }
            set
            {
                // The first assignment always stores the value and notifies, even when it is
                // false. After that, only real changes notify. Only AssignedData is raised,
                // because the display there depends on this flag.
                if ((this._isDirectNumber != null && this._isDirectNumber.Value != value) || this._isDirectNumber == null)
                {
                    this._isDirectNumber = value;
                    // Raise propertychanged
                    RaisePropertyChanged("AssignedData");
                    //
                }
            }
        }

        #region MyActivities ContextMenu Values
        private ObservableCollection<CTIContextMenu> _myActivitiesMenuItems;
        public ObservableCollection<CTIContextMenu> MyActivitiesMenuItems
        {
            get
            {
                // The collection is built once per instance. If the configuration document or the
                // setting list is missing or empty at first access, the empty collection stays
                // cached and is never rebuilt.
                if(this._myActivitiesMenuItems == null)
                {
                    this._myActivitiesMenuItems = new ObservableCollection<CTIContextMenu>();

                    CTIContextMenu menuItem;
                    XmlDocument configDoc = UIController.Instance.CustomActivitiesXMLDoc;

                    if(configDoc != null)
                    {
                        if(configDoc.InnerXml != null
                            && EntitySearch.Instance.CustomActivitesSettingList != null
                            && EntitySearch.Instance.CustomActivitesSettingList.Count > 0)
                        {
                            foreach (EntitySearchSetting entitySetting in EntitySearch.Instance.CustomActivitesSettingList)
                            {
                                BitmapImage icon;
                                // UIController.MyCRMIcons is a cache shared by all call models and
                                // keyed by entity type. The ContainsKey check avoids a duplicate
                                // Add, which would throw when an entity type repeats in the list.
                                if (!UIController.Instance.MyCRMIcons.ContainsKey(entitySetting.CrmEntityType))
                                {
                                    icon = EntityHelper.GetEntityIcon(entitySetting.CrmEntityType);
                                    UIController.Instance.MyCRMIcons.Add(entitySetting.CrmEntityType, icon);
                                }

                                menuItem = new CTIContextMenu();
                                menuItem.ParentOwner = this;

                                // The key was added above if it was missing, so every item gets an
                                // Image whose source is the cached icon.
                                if (UIController.Instance.MyCRMIcons.ContainsKey(entitySetting.CrmEntityType))
                                {
                                    menuItem.MyIcon = new System.Windows.Controls.Image();
                                    menuItem.MyIcon.Source = UIController.Instance.MyCRMIcons[entitySetting.CrmEntityType];
                                }
                                
                                menuItem.EntityName = entitySetting.CrmEntityType;
                                // The "customActivity__" prefix in the command parameter sets
                                // activity items apart from entity items, which use
                                // "customEntity__".
                                menuItem.MyCommandParameter = "customActivity__" + entitySetting.CrmEntityType;

                                if(entitySetting.SearchFields != null && entitySetting.SearchFields.Length > 0)
                                {
                                    // Only the first configured search field becomes the item's
                                    // phone field. With no search fields, PhoneField is left
                                    // unset.
                                    menuItem.PhoneField = entitySetting.SearchFields[0];
                                }

                                menuItem.CTIHeader = entitySetting.DisplayName;
                                menuItem.DirectionField = entitySetting.DirectionField;
                                menuItem.DateTimeField = entitySetting.DateTimeField;
                                menuItem.DurationField = entitySetting.DurationField;

                                this._myActivitiesMenuItems.Add(menuItem);
                            }
                        }
                    }
                }

                return this._myActivitiesMenuItems;
            }
        }
        #endregion

        #region MyEntities ContextMenu Values
        private ObservableCollection<CTIContextMenu> _myEntitiesMenuItems;
        public ObservableCollection<CTIContextMenu> MyEntitiesMenuItems
        {
            get
            {
                // Built once, like MyActivitiesMenuItems, but from CustomEntitiesXMLDoc and
                // CustomEntitiesSettingList. An empty result stays cached for this instance.
                if (this._myEntitiesMenuItems == null)
                {
                    this._myEntitiesMenuItems = new ObservableCollection<CTIContextMenu>();

                    CTIContextMenu menuItem;
                    XmlDocument configDoc = UIController.Instance.CustomEntitiesXMLDoc;

                    if (configDoc != null)
                    {
                        if (configDoc.InnerXml != null
                            && EntitySearch.Instance.CustomEntitiesSettingList != null
                            && EntitySearch.Instance.CustomEntitiesSettingList.Count > 0)
                        {
                            foreach (EntitySearchSetting entitySetting in EntitySearch.Instance.CustomEntitiesSettingList)
                            {
                                BitmapImage icon;
                                // Shares the MyCRMIcons cache with the activity menu, so an icon
                                // loaded for either menu is reused by the other.
                                if (!UIController.Instance.MyCRMIcons.ContainsKey(entitySetting.CrmEntityType))
                                {
                                    icon = EntityHelper.GetEntityIcon(entitySetting.CrmEntityType);
                                    UIController.Instance.MyCRMIcons.Add(entitySetting.CrmEntityType, icon);
                                }

                                menuItem = new CTIContextMenu();
                                menuItem.ParentOwner = this;

                                if (UIController.Instance.MyCRMIcons.ContainsKey(entitySetting.CrmEntityType))
                                {
                                    menuItem.MyIcon = new System.Windows.Controls.Image();
                                    menuItem.MyIcon.Source = UIController.Instance.MyCRMIcons[entitySetting.CrmEntityType];
                                }

                                menuItem.EntityName = entitySetting.CrmEntityType;
                                // The "customEntity__" prefix sets these items apart from
                                // "customActivity__" activity items.
                                menuItem.MyCommandParameter = "customEntity__" + entitySetting.CrmEntityType;

                                if (entitySetting.SearchFields != null && entitySetting.SearchFields.Length > 0)
                                {
                                    menuItem.PhoneField = entitySetting.SearchFields[0];
                                }

                                menuItem.CTIHeader = entitySetting.DisplayName;
                                menuItem.DirectionField = entitySetting.DirectionField;
                                menuItem.DateTimeField = entitySetting.DateTimeField;
                                menuItem.DurationField = entitySetting.DurationField;

                                this._myEntitiesMenuItems.Add(menuItem);
                            }
                        }
                    }
                }

                return this._myEntitiesMenuItems;
            }
        }
        #endregion

        #region Balloon Text Block Values

        /// <summary>
        /// Gets or sets a generated string for the balloon text block.
        /// </summary>
        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Notifies only when the string value changes.
                if (value != _text)
                {
                    _text = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        // Begin time of call
        private DateTime? _beginDateTime;
        /// <summary>
        /// Gets or sets the begin times of the call.
        /// </summary>
        public DateTime? BeginDateTime
        {
            get
            {
                return this._beginDateTime;
            }
            set
            {
                // Raises no notification. OnTick, IsActiveMissedCall and both date strings read
                // this value directly.
                if (value != this._beginDateTime)
                {
                    this._beginDateTime = value;
                }
            }
        }

        public string DateString
        {
            get
            {
                // Formats the begin date with the user's date format under the CRM culture, then
                // replaces the culture's date separator with the user's separator. For example, if
                // the culture uses "." and the user setting is "/", every "." in the result
                // becomes "/". Needs BeginDateTime to have a value, because .Value throws
                // otherwise.
                string calendarDateSep = ManagedConnection.Instance.CRMLocalizedUserCultureInfo.DateTimeFormat.DateSeparator;
                string uiDateSep = NorreVio.Controller.UIController.Instance.CrmUserSettings.DateSeparator;
                string uiDateFormat = NorreVio.Controller.UIController.Instance.CrmUserSettings.DateFormatString;

                return this.BeginDateTime.Value.ToString(uiDateFormat, ManagedConnection.Instance.CRMLocalizedUserCultureInfo).Replace(calendarDateSep, uiDateSep);
            }
        }

        public string TimeOfDayString
        {
            get
            {
                string result = string.Empty;
                // Without a begin time there is nothing to show, so the result is an empty string.
                if (!this.BeginDateTime.HasValue)
                    return string.Empty;

                var calendarDateFormat = ManagedConnection.Instance.CRMLocalizedUserCultureInfo.DateTimeFormat.ShortDatePattern;
                var calendarDateSep = ManagedConnection.Instance.CRMLocalizedUserCultureInfo.DateTimeFormat.DateSeparator;
                var calendarTimeSep = ManagedConnection.Instance.CRMLocalizedUserCultureInfo.DateTimeFormat.TimeSeparator;
                var calendarTimeFormat = ManagedConnection.Instance.CRMLocalizedUserCultureInfo.DateTimeFormat.ShortTimePattern;

                // Changes the current thread's culture and UI culture to the CRM culture as a side
                // effect. Any later formatting on this thread that does not pass a provider uses
                // the CRM culture too.
                System.Globalization.CultureInfo.CurrentCulture = ManagedConnection.Instance.CRMLocalizedUserCultureInfo;
                System.Globalization.CultureInfo.CurrentUICulture = ManagedConnection.Instance.CRMLocalizedUserCultureInfo;

                var c = System.Globalization.CultureInfo.CurrentCulture;
                var uic = System.Globalization.CultureInfo.CurrentUICulture;

                // A call from today shows only the time, in the culture's short time pattern.
                if (this.BeginDateTime.Value.Date == DateTime.Today)
                {
                    return this.BeginDateTime.Value.ToString(calendarTimeFormat, ManagedConnection.Instance.CRMLocalizedUserCultureInfo);
                }

                System.Globalization.CultureInfo currentCulture = ManagedConnection.Instance.CRMLocalizedUserCultureInfo;

                string uiDateSep = NorreVio.Controller.UIController.Instance.CrmUserSettings.DateSeparator;
                string uiTimeSep = NorreVio.Controller.UIController.Instance.CrmUserSettings.TimeSeparator;
                string uiDateFormat = NorreVio.Controller.UIController.Instance.CrmUserSettings.DateFormatString;
                string uiTimeFormat = NorreVio.Controller.UIController.Instance.CrmUserSettings.TimeFormatString;

                System.Globalization.Calendar calendar = currentCulture.Calendar;
                // Weeks are counted with Monday as the first day and CalendarWeekRule.FirstDay.
                // Only the two week numbers are compared.
                int todaysWeek = calendar.GetWeekOfYear(DateTime.Now.Date, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);
                int valuesWeek = calendar.GetWeekOfYear(this.BeginDateTime.Value.Date, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);

                if (todaysWeek == valuesWeek)
                {
                    // A call from earlier this week shows the abbreviated day name and the time.
                    // ToString(uiTimeFormat) passes no provider, so it uses the culture set above,
                    // and the culture's time separator is then swapped for the user's.
                    result = this.BeginDateTime.Value.ToString("ddd", uic) + " " + this.BeginDateTime.Value.ToString(uiTimeFormat).Replace(calendarTimeSep, uiTimeSep);
                }
                else
                {
                    // An older call shows the culture's short date pattern, with the date
                    // separator swapped for the user's.
                    result = this.BeginDateTime.Value.ToString(calendarDateFormat, uic).Replace(calendarDateSep, uiDateSep);
                }

                return result;
            }
        }

        private List<ConferenceAttributeValue> _conferenceValues = new List<ConferenceAttributeValue>();
        public List<ConferenceAttributeValue> ConferenceValues
        {
            get
            {
                // There is no setter. The conference methods replace the backing list with a new
                // List on each update, so code still holding an earlier reference keeps the old
                // contents.
                return this._conferenceValues;
            }
        }

        private bool _expandContextMenuProperty;
        public bool ExpandContextMenuProperty
        {
            get
            {
                return this._expandContextMenuProperty;
            }
            set
            {
                if(value != this._expandContextMenuProperty)
                {
                    this._expandContextMenuProperty = value;

                    // Only a change to true notifies, and setting false is silent. While the value
                    // is already true, another ExpandContextMenuCommand is no change and raises
                    // nothing until something sets it back to false.
                    if(value)
                    {
                        RaisePropertyChanged("ExpandContextMenuProperty");
                    }
                }
            }
        }
        #endregion

        #region Constructor

        public CallModelPluginData()
        {
            // One-second ticks give DurationString whole-second updates while the call is active.
            this._dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            this._dispatcherTimer.Tick += OnTick;

            #region RelayCommand Definition
            // Each command wraps a private method. ExpandContextMenuCommand sets a property, and
            // the others only raise the matching event.
            this.DeleteCommand = new RelayCommand(() => this.DeleteOrder());
            this.ExpandContextMenuCommand = new RelayCommand(() => this.ExpandContextMenu());
            this.DropCommand = new RelayCommand(() => this.DropCall());
            this.DialCommand = new RelayCommand(() => this.DialCall());
            this.TransferCommand = new RelayCommand(() => this.TransferCall());
            this.DTMFCommand = new RelayCommand(() => this.DtmfCommand());
            #endregion
        }

        private void DeleteOrder()
        {
            // With no subscriber, nothing happens.
            if (this.OnDeleteOrder != null)
            {
                this.OnDeleteOrder(this, EventArgs.Empty);
            }
        }

        private void ExpandContextMenu()
        {
            // Notifies only if the property was false before.
            this.ExpandContextMenuProperty = true;
        }

        private void DropCall()
        {
            // The event is read once for the null check and once for the call.
            if (this.OnDropCallEvent != null)
            {
                this.OnDropCallEvent(this, EventArgs.Empty);
            }
        }

        private void DialCall()
        {
            if (this.OnDialCallEvent != null)
            {
                this.OnDialCallEvent(this, EventArgs.Empty);
            }
        }

        private void TransferCall()
        {
            if (this.OnTransferCallEvent != null)
            {
                this.OnTransferCallEvent(this, EventArgs.Empty);
            }
        }

        private void DtmfCommand()
        {
            if (this.OnDTMFEvent != null)
            {
                this.OnDTMFEvent(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Useful methods

        /// <summary>
        /// Runs once per second while the timer is enabled. Without a begin time, Duration keeps
        /// its last value.
        /// </summary>
        void OnTick(object sender, EventArgs e)
        {
            if (this.BeginDateTime != null)
            {
                DateTime Now = DateTime.Now;

                long ticksNow = Now.Ticks;
                long ticksSince = this.BeginDateTime.Value.Ticks;

                // The elapsed time is the difference of the local DateTime.Now and BeginDateTime
                // in ticks. For example, a begin of 10:00:00 and a tick at 10:01:05 give 65 s,
                // which DurationString shows as "01:05".
                this.Duration = TimeSpan.FromTicks(ticksNow - ticksSince);
            }
        }

        /// <summary>
        /// Raises PropertyChanged to some of the conference relevant values.
        /// </summary>
        public void RaiseUpdateConfValues()
        {
            // Only raises notifications and leaves the data unchanged.
            RaisePropertyChanged("ConferenceValues");
            RaisePropertyChanged("ConferenceCrmRecords");
            RaisePropertyChanged("ConferenceCrmRecordsParticipant");
            RaisePropertyChanged("ConferenceText");
            RaisePropertyChanged("ParticipantCount");
            RaisePropertyChanged("HasConferenceData");
        }

        public void RaiseUpdateConfValues(ConferenceAttributeValue unresolvedParticipant)
        {
            // Snapshots the entries before the field is replaced, because each Add below goes into
            // the new list.
            ConferenceAttributeValue[] existingValues = this.ConferenceValues.ToArray();

            this._conferenceValues = new List<ConferenceAttributeValue>();

            foreach (ConferenceAttributeValue newValue in existingValues)
            {
                // because the new participant shall be filled. So the old one will be replaced.
                if (unresolvedParticipant.Key.ToString() == newValue.Key)
                {
                    this.ConferenceValues.Add(unresolvedParticipant);
                }
                else
                {
                    this.ConferenceValues.Add(newValue);
                }
            }

            RaisePropertyChanged("ConferenceText");
            RaisePropertyChanged("ParticipantCount");
            RaisePropertyChanged("HasConferenceData");
            RaisePropertyChanged("ConferenceValues");
            RaisePropertyChanged("ConferenceCrmRecords");
            RaisePropertyChanged("ConferenceCrmRecordsParticipant");

            // These three names are raised a second time after the list notifications.
            RaisePropertyChanged("ConferenceText");
            RaisePropertyChanged("ParticipantCount");
            RaisePropertyChanged("HasConferenceData");
        }

        public void AddConferenceValue(IEnumerable<ConferenceAttributeValue> participants)
        {
            // Copies the existing entries into a new list, then appends the new participants.
            // There is no check for duplicates, so an entry whose Key is already present appears
            // twice.
            ConferenceAttributeValue[] existingValues = this.ConferenceValues.ToArray();

            this._conferenceValues = new List<ConferenceAttributeValue>();

            foreach (ConferenceAttributeValue newValue in existingValues)
            {
                this.ConferenceValues.Add(newValue);
            }

            // A null participants argument throws NullReferenceException here, after the field
            // already holds the copied list.
            foreach (ConferenceAttributeValue newValue in participants)
            {
                this.ConferenceValues.Add(newValue);
            }

            // Set text to controls
            RaisePropertyChanged("ConferenceText");
            RaisePropertyChanged("ParticipantCount");
            RaisePropertyChanged("HasConferenceData");
            RaisePropertyChanged("ConferenceValues");

            // for all conference balloons update conferencevalues
            RaisePropertyChanged("ConferenceValues");
        }

        public void RemoveConferenceValue(int inParticipantCallId)
        {
            ConferenceAttributeValue[] existingValues = this.ConferenceValues.ToArray();

            this._conferenceValues = new List<ConferenceAttributeValue>();

            // The matching participant is not removed. That same object is marked unavailable and
            // stays in the list, in its original place.
            foreach (ConferenceAttributeValue newValue in existingValues)
            {
                if (inParticipantCallId.ToString() == newValue.Key)
                {
                    // Mark participant as no longer available
                    newValue.IsParticipantAvailable(false);
                }

                this.ConferenceValues.Add(newValue);
            }

            // Only the text, count and has-data names are raised, not ConferenceValues itself.
            RaisePropertyChanged("ConferenceText");
            RaisePropertyChanged("ParticipantCount");
            RaisePropertyChanged("HasConferenceData");
        }

        public void DeregisterAllEventHandlers()
        {
            // Removes only the handlers stored in the three public fields named here. The handlers
            // stored for dial, transfer and DTMF stay attached.
            this.OnCrmDataSet -= this._OnCrmDataSetHandler;
            this.OnDeleteOrder -= this._OnDeleteOrderHandler;
            this.OnDropCallEvent -= this._OnDropCallEventHandler;

            this.PropertyChanged -= PropertyChangedHandler;
            // After this, timer ticks no longer reach OnTick, so Duration stops updating.
            this._dispatcherTimer.Tick -= OnTick;
        }

        #endregion

        public static string ToCap(String s)
        {
            // Capitalises the first character and lowercases the rest with current-culture casing.
            // For example, "hELLO" becomes "Hello" and "a" becomes "A". An empty string throws
            // ArgumentOutOfRangeException from Substring, and null throws NullReferenceException.
            if (s.Length == 1)
                return s.ToUpper();

            String start = s.Substring(0, 1).ToUpper();
            String remain = s.Substring(1).ToLower();

            return start + remain;
        }
    }
}
