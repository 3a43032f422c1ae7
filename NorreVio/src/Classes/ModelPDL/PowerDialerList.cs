/*
 * Models a power dialer list and the phone calls planned in it, with both types raising
 * INotifyPropertyChanged so subscribers can follow edits. PDList holds list-level settings and a
 * plain list of PlannedPhoneCall items, and builds browser URLs for the list, its container or its
 * campaign. It builds each URL by joining a server name taken from the managed connection with a
 * relative entity-open URL from the shared metadata. Many setters raise PropertyChanged only when
 * the new value differs from the old one, while the rest assign silently. Both classes keep their
 * handlers in a private delegate field behind explicit add and remove accessors.
 */
using Microsoft.Xrm.Sdk;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using NorreVio.Controller;
using NorreVio.Helper;

namespace NorreVio.Classes.ModelPDL
{
    /// <summary>
    /// Only AllowCrmInteractions, PreprocessingSeconds, PostprocessingSeconds, AllPlannedCalls,
    /// Description, FirstNextPossibleCall and LastModifiedDate notify subscribers; every other
    /// property changes without an event, so a binding to them does not refresh on its own.
    /// </summary>
    public class PDList : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Backs ID; Guid.Empty here makes ActivityCampaignUrl return null.
        /// </summary>
        private Guid recordGuid = Guid.Empty;
        /// <summary>
        /// Backs RegardingCampaignID, which nothing here keeps in step with regardingCampaign.Id;
        /// CampaignUrl reads only regardingCampaign.
        /// </summary>
        private Guid campaignRecordGuid = Guid.Empty;

        private string campaignUrl = string.Empty;
        private string campaignName = string.Empty;
        /// <summary>
        /// When null or holding Guid.Empty, CampaignUrl yields "#" instead of a real address.
        /// </summary>
        private EntityReference regardingCampaign;
        /// <summary>
        /// Both constructors overwrite this through FirstNextPossibleCall, so the Today value is
        /// only seen if that assignment is bypassed.
        /// </summary>
        private DateTime nextPossibleCall = DateTime.Today;
        private string owner = string.Empty;
        /// <summary>
        /// Starts as an empty list rather than null, so callers can enumerate PlannedPhoneCallsList
        /// on a new instance.
        /// </summary>
        private List<PlannedPhoneCall> plannedCallsList = new List<PlannedPhoneCall>();
        private bool isAutoSchedule = false;
        private bool allowCrmInteractions = true;
        private bool isPreventingIncoming = true;
        private bool isPreventingOutgoing = true;
        /// <summary>
        /// Both timing defaults are 60 seconds until a setter assigns a different value.
        /// </summary>
        private int preprocessingSeconds = 60;
        private int postprocessingSeconds = 60;
        private string name = string.Empty;
        private int allPlannedCalls;
        /// <summary>
        /// Starts at the enum's zero value until assigned; ActivityCampaignUrl treats every value
        /// other than CRM as a container.
        /// </summary>
        private SourceDomain origin;
        private string description = string.Empty;
        /// <summary>
        /// Holds the combined handlers for the custom event accessors; it is null while nobody is
        /// subscribed.
        /// </summary>
        private PropertyChangedEventHandler PropertyChangedEvent;
        private DateTime modifiedDate = DateTime.MinValue;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Fills in a placeholder name, the current time and the all-owners string; ID stays
        /// Guid.Empty. No event fires here because no handler can be attached yet.
        /// </summary>
        public PDList()
        {
            PdListName = StringLibrary.DefaultPDLString;
            FirstNextPossibleCall = DateTime.Now;
            Owner = StringLibrary.AllOwnerString;
        }

        /// <summary>
        /// Stores the id, name, owner and first call time; AllPlannedCalls keeps its default of
        /// zero after this constructor.
        /// </summary>
        public PDList(Guid id, string name, string owner, int allcalls, int processedcalls, DateTime nextPossibleCall)
        {
            recordGuid = id;
            PdListName = name;
            FirstNextPossibleCall = nextPossibleCall;
            Owner = owner;
        }

        #endregion Constructors

        #region Public Properties

        public SourceDomain Origin
        {
            get
            {
                return origin;
            }
            set
            {
                origin = value;
            }
        }

        /// <summary>
        /// Replacing the list raises no event, and because it is a List rather than an observable
        /// collection, adding or removing items is not reported either.
        /// </summary>
        public List<PlannedPhoneCall> PlannedPhoneCallsList
        {
            get
            {
                return plannedCallsList;
            }
            set
            {
                plannedCallsList = value;
            }
        }

        public bool IsAutoSchedule
        {
            get
            {
                return isAutoSchedule;
            }
            set
            {
                isAutoSchedule = value;
            }
        }

        /// <summary>
        /// Raises PropertyChanged only on a real change, so assigning the current value again is a
        /// no-op for subscribers.
        /// </summary>
        public bool AllowCrmInteractions
        {
            get
            {
                return allowCrmInteractions;
            }
            set
            {
                if (allowCrmInteractions != value)
                {
                    allowCrmInteractions = value;

                    FirePropertyChanged(nameof(AllowCrmInteractions));
                }
            }
        }

        /// <summary>
        /// Both preventing flags default to true and change silently.
        /// </summary>
        public bool IsPreventingIncoming
        {
            get
            {
                return isPreventingIncoming;
            }
            set
            {
                isPreventingIncoming = value;
            }
        }

        public bool IsPreventingOutgoing
        {
            get
            {
                return isPreventingOutgoing;
            }
            set
            {
                isPreventingOutgoing = value;
            }
        }

        public int PreprocessingSeconds
        {
            get
            {
                return preprocessingSeconds;
            }
            set
            {
                if (preprocessingSeconds != value)
                {
                    preprocessingSeconds = value;

                    FirePropertyChanged(nameof(PreprocessingSeconds));
                }
            }
        }

        public int PostprocessingSeconds
        {
            get
            {
                return postprocessingSeconds;
            }
            set
            {
                if (postprocessingSeconds != value)
                {
                    postprocessingSeconds = value;

                    FirePropertyChanged(nameof(PostprocessingSeconds));
                }
            }
        }

        /// <summary>
        /// Setting ID raises no event even though ActivityCampaignUrl depends on it, so bindings to
        /// that URL are not told to re-read it.
        /// </summary>
        public Guid ID
        {
            get
            {
                return recordGuid;
            }
            set
            {
                recordGuid = value;
            }
        }

        public string PdListName
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// This count is stored on its own and is not computed from PlannedPhoneCallsList, so the
        /// two can differ.
        /// </summary>
        public int AllPlannedCalls
        {
            get
            {
                return allPlannedCalls;
            }
            set
            {
                if (allPlannedCalls != value)
                {
                    allPlannedCalls = value;

                    FirePropertyChanged(nameof(AllPlannedCalls));
                }
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (description != value)
                {
                    description = value;

                    FirePropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Asks the metadata for the relative open URL of a ccc_corralpowerdialerlist record with
        /// this id, then prefixes the accessible server name chosen under the ForceIFD setting. The
        /// two strings are concatenated as is, with no separator added.
        /// </summary>
        public string CreateUrlFromID(Guid id)
        {
            int corralPDLTypeCode = Controller.UIController.Instance.MetaData.GetEntityTypeCodeFromName("ccc_corralpowerdialerlist").Value;
            string PDLAttribURL = Controller.UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("ccc_corralpowerdialerlist", id);

            // ForceIFD is read on every call, so a change to the server setting affects the next
            // URL built.
            bool forceIFD = ServerSettingsController.Instance.ForceIFD;
            string server = Controller.UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(forceIFD);

            return server + PDLAttribURL;
        }

        /// <summary>
        /// Same steps as CreateUrlFromID, but the relative URL is built for the
        /// ccc_corralpowerdialercontainer entity.
        /// </summary>
        public string CreatePDLContainerUrlFromID(Guid id)
        {
            int corralPDLContainerTypeCode = Controller.UIController.Instance.MetaData.GetEntityTypeCodeFromName("ccc_corralpowerdialercontainer").Value;
            string PDLContainerAttribURL = Controller.UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("ccc_corralpowerdialercontainer", id);

            bool forceIFD = ServerSettingsController.Instance.ForceIFD;
            string server = Controller.UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(forceIFD);

            return server + PDLContainerAttribURL;
        }

        /// <summary>
        /// Same steps again, for the campaign entity; CampaignUrl passes in the id of
        /// RegardingCampaign.
        /// </summary>
        public string CreateCampaignUrlFromID(Guid id)
        {
            int campaignTypeCode = Controller.UIController.Instance.MetaData.GetEntityTypeCodeFromName("campaign").Value;
            string campaignAttribURL = Controller.UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("campaign", id);

            bool forceIFD = ServerSettingsController.Instance.ForceIFD;
            string server = Controller.UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(forceIFD);

            return server + campaignAttribURL;
        }

        /// <summary>
        /// Recomputed on every read: with ID empty it returns null; with Origin CRM it returns the
        /// list record URL, and for any other origin the container URL built from the same ID.
        /// </summary>
        public string ActivityCampaignUrl
        {
            get
            {
                if (ID != Guid.Empty)
                {
                    if (this.Origin == SourceDomain.CRM)
                    {
                        return CreateUrlFromID(ID);
                    }
                    return CreatePDLContainerUrlFromID(ID);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns "#" rather than null when no campaign is set, so a link bound to it always has
        /// some target.
        /// </summary>
        public string CampaignUrl
        {
            get
            {
                if (regardingCampaign != null && regardingCampaign.Id != Guid.Empty)
                {
                    return CreateCampaignUrlFromID(regardingCampaign.Id);
                }

                return "#";
            }
        }

        public EntityReference RegardingCampaign
        {
            get
            {
                return regardingCampaign;
            }
            set
            {
                regardingCampaign = value;
            }
        }

        public string RegardingCampaignName
        {
            get
            {
                return campaignName;
            }
            set
            {
                campaignName = value;
            }
        }

        public Guid RegardingCampaignID
        {
            get
            {
                return campaignRecordGuid;
            }
            set
            {
                campaignRecordGuid = value;
            }
        }

        /// <summary>
        /// Notifies only when the time actually changes; the constructors set it before any handler
        /// can exist.
        /// </summary>
        public DateTime FirstNextPossibleCall
        {
            get
            {
                return nextPossibleCall;
            }
            set
            {
                if (nextPossibleCall != value)
                {
                    nextPossibleCall = value;

                    FirePropertyChanged(nameof(FirstNextPossibleCall));
                }
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue and notifies only on change.
        /// </summary>
        public DateTime LastModifiedDate
        {
            get
            {
                return modifiedDate;
            }
            set
            {
                if (modifiedDate != value)
                {
                    modifiedDate = value;

                    FirePropertyChanged(nameof(LastModifiedDate));
                }
            }
        }

        public string Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        /// <summary>
        /// Delegate.Combine appends the handler and Delegate.Remove drops its last matching entry;
        /// removing a handler that was never added leaves the field unchanged, and removing the
        /// last one sets it back to null.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEvent = (PropertyChangedEventHandler)Delegate.Combine(PropertyChangedEvent, value);
            }
            remove
            {
                PropertyChangedEvent = (PropertyChangedEventHandler)Delegate.Remove(PropertyChangedEvent, value);
            }
        }
        #endregion

        #region Private Methods (only support functions)

        /// <summary>
        /// The null check makes raising with no subscribers a no-op; handlers receive this instance
        /// as sender and the given name.
        /// </summary>
        private void FirePropertyChanged(string propertyName)
        {
            if (PropertyChangedEvent != null)
            {
                PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    public partial class PlannedPhoneCall : INotifyPropertyChanged
    {
        #region Private Members

        /// <summary>
        /// Holds one planned call of the list; as in PDList, only setters that call
        /// FirePropertyChanged report their changes.
        /// </summary>
        private SourceDomain origin;
        /// <summary>
        /// The setter decides a change with the != operator on CrmMetaDataObject, so assigning the
        /// same object again raises nothing.
        /// </summary>
        private CrmMetaDataObject callingParty;
        private string phoneCallURL;
        private string phone = string.Empty;
        /// <summary>
        /// Stays null until assigned and is stored apart from phone, so selecting a number does not
        /// alter PhoneNumber.
        /// </summary>
        private string selectedPhone;
        /// <summary>
        /// Null until assigned; the RichPhoneNumber setter notifies for both itself and
        /// PhoneNumber.
        /// </summary>
        private NorreVio.Models.CrmPhoneNumber RichPhoneNum = null;
        private bool isSelected = false;
        private string subject = string.Empty;
        private string description = string.Empty;
        private string owner;
        private DateTime dueDateTime = DateTime.MinValue;
        private Guid phoneCallID = Guid.Empty;
        /// <summary>
        /// Starts as an empty collection rather than null, so AnotherAttempt can be read on a fresh
        /// instance and returns false.
        /// </summary>
        private ObservableCollection<NorreVio.Models.CrmPhoneNumber> richphoneNumbersList = new ObservableCollection<NorreVio.Models.CrmPhoneNumber>();
        /// <summary>
        /// Priority starts at 1, while the string, integer and time priorities start at empty, -1
        /// and DateTime.MinValue.
        /// </summary>
        private int priority = 1;
        private string priorityS = string.Empty;
        private int priorityInt = -1;
        private DateTime priorityDateTime = DateTime.MinValue;
        /// <summary>
        /// Equal to what the constructor assigns, so that assignment changes nothing and raises no
        /// event.
        /// </summary>
        private PDCallState phoneCall_State = PDCallState.Unprocessed;
        private bool alreadyCheckedOnce = false;

        private PropertyChangedEventHandler PropertyChangedEvent;

        #endregion Private Members

        #region Constructors

        /// <summary>
        /// Both assignments equal the field initialisers, so the constructor leaves state unchanged
        /// and fires no events.
        /// </summary>
        public PlannedPhoneCall()
        {
            PhoneCall_State = PDCallState.Unprocessed;
            NextPossibleCall = DateTime.MinValue;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, then stores the number through the
        /// notifying setter.
        /// </summary>
        public PlannedPhoneCall(string number) : this()
        {
            PhoneNumber = number;
        }

        #endregion Constructors

        #region Public Properties

        #region Necessary Properties

        public SourceDomain Origin
        {
            get
            {
                return origin;
            }
            set
            {
                origin = value;
            }
        }

        public CrmMetaDataObject CallingParty
        {
            get
            {
                return callingParty;
            }
            set
            {
                if (callingParty != value)
                {
                    callingParty = value;

                    FirePropertyChanged(nameof(CallingParty));
                }
            }
        }

        public Guid PhoneCallID
        {
            get
            {
                return phoneCallID;
            }
            set
            {
                phoneCallID = value;
            }
        }

        public string PhoneCallURL
        {
            get
            {
                return phoneCallURL;
            }
            set
            {
                if (phoneCallURL != value)
                {
                    phoneCallURL = value;

                    FirePropertyChanged(nameof(PhoneCallURL));
                }
            }
        }

        /// <summary>
        /// Returns the stored string only; setting RichPhoneNumber raises an event for this name,
        /// but the value read back stays the same.
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                return phone;
            }
            set
            {
                if (phone != value)
                {
                    phone = value;

                    FirePropertyChanged(nameof(PhoneNumber));
                }
            }
        }

		/// <summary>
		/// Sets IsDefaultNumber to true on an entry whose PhoneNumber equals this call's
		/// PhoneNumber by string equality; it never sets the flag to false. Example: with
		/// PhoneNumber "123" and entries "123" and "456", only the first is flagged and the second
		/// keeps whatever flag it already had.
		/// </summary>
		private void NotifyPnoneNumber(NorreVio.Models.CrmPhoneNumber richPhoneNumber)
		{
            if (richPhoneNumber.PhoneNumber == PhoneNumber)
            {
                richPhoneNumber.IsDefaultNumber = true;
            }
        }

        public string SelectedPhoneNumber
        {
            get
            {
                return selectedPhone;
            }
            set
            {
                if (selectedPhone != value)
                {
                    selectedPhone = value;

                    FirePropertyChanged(nameof(SelectedPhoneNumber));
                }
            }
        }

        public NorreVio.Models.CrmPhoneNumber RichPhoneNumber
        {
            get
            {
                return RichPhoneNum;
            }
            set
            {
                if (RichPhoneNum != value)
                {
                    RichPhoneNum = value;

                    // PhoneNumber is also announced so that subscribers showing the number re-read
                    // it after the rich number changes.
                    FirePropertyChanged(nameof(RichPhoneNumber));
                    FirePropertyChanged(nameof(PhoneNumber));
                }
            }
        }

        public ObservableCollection<NorreVio.Models.CrmPhoneNumber> RichPhoneNumbersList
        {
            get
            {
                return richphoneNumbersList;
            }
            set
            {
                // The field must be assigned first because the next line walks the collection
                // through the property getter.
                richphoneNumbersList = value;

                // Marks matching entries only at the moment the collection is set; items added
                // afterwards, or a later change to PhoneNumber, do not re-run this marking.
                RichPhoneNumbersList.ToList().ForEach(NotifyPnoneNumber);
            }
        }

        /// <summary>
        /// True when at least one entry has IamTheChoosenOne set, false for an empty list; it is
        /// computed on every read and never notified.
        /// </summary>
        public bool AnotherAttempt
        {
            get
            {
                if (RichPhoneNumbersList.Where(ph => ph.IamTheChoosenOne).Count() != 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Changes silently, so only code that reads it directly sees the new value.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
            }
        }

        #endregion Necessary Properties

        #region Not Necessary Properties

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (description != value)
                {
                    description = value;

                    FirePropertyChanged(nameof(Description));
                }
            }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
            set
            {
                if (subject != value)
                {
                    subject = value;

                    FirePropertyChanged(nameof(Subject));
                }
            }
        }

        /// <summary>
        /// Starts at 1 and notifies only on change.
        /// </summary>
        public int Priority
        {
            get
            {
                return priority;
            }
            set
            {
                if (priority != value)
                {
                    priority = value;

                    FirePropertyChanged(nameof(Priority));
                }
            }
        }

        /// <summary>
        /// The three ALVORIA priority properties are stored independently; none is derived from
        /// another, and each notifies only on change.
        /// </summary>
        public string ALVORIAPriorityString
        {
            get
            {
                return priorityS;
            }
            set
            {
                if (priorityS != value)
                {
                    priorityS = value;

                    FirePropertyChanged(nameof(ALVORIAPriorityString));
                }
            }
        }

        public int ALVORIAPriorityInt
        {
            get
            {
                return priorityInt;
            }
            set
            {
                if (priorityInt != value)
                {
                    priorityInt = value;

                    FirePropertyChanged(nameof(ALVORIAPriorityInt));
                }
            }
        }

        public DateTime ALVORIAPriorityDateTime
        {
            get
            {
                return priorityDateTime;
            }
            set
            {
                if (priorityDateTime != value)
                {
                    priorityDateTime = value;
                    FirePropertyChanged(nameof(ALVORIAPriorityDateTime));
                }
            }
        }

        /// <summary>
        /// Changes silently, with no PropertyChanged event.
        /// </summary>
        public string Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one catches every exception, including any thrown by a
        /// PropertyChanged handler, so the caller never sees a failure while the new value is still
        /// stored.
        /// </summary>
        public DateTime NextPossibleCall
        {
            get
            {
                return dueDateTime;
            }
            set
            {
                try
                {
                    if (dueDateTime != value)
                    {
                        dueDateTime = value;

                        FirePropertyChanged(nameof(NextPossibleCall));
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the state actually moves to a different value.
        /// </summary>
        public PDCallState PhoneCall_State
        {
            get
            {
                return phoneCall_State;
            }
            set
            {
                if (phoneCall_State != value)
                {
                    phoneCall_State = value;

                    FirePropertyChanged(nameof(PhoneCall_State));
                }
            }
        }

        /// <summary>
        /// A plain flag with no notification; nothing in this class reads or resets it.
        /// </summary>
        public bool AlreadyCheckedOnce
        {
            get
            {
                return alreadyCheckedOnce;
            }
            set
            {
                alreadyCheckedOnce = value;
            }
        }

        #endregion Not Necessary Properties

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Lets callers raise PropertyChanged for any name, including names of no property here;
        /// the CallingParty setter fires only when a different object is assigned, so in-place
        /// changes inside that object are not reported by it.
        /// </summary>
        public void NotifyUpdateCrmMetaDataObject(string attributeName)
        {
            FirePropertyChanged(attributeName);
        }

        /// <summary>
        /// Same explicit accessor pattern as in PDList: handlers are combined into and removed from
        /// the private delegate field.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEvent = (PropertyChangedEventHandler)Delegate.Combine(PropertyChangedEvent, value);
            }
            remove
            {
                PropertyChangedEvent = (PropertyChangedEventHandler)Delegate.Remove(PropertyChangedEvent, value);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Raising with no handlers attached does nothing; each event carries this call as sender.
        /// </summary>
        private void FirePropertyChanged(string propertyName)
        {
            if (PropertyChangedEvent != null)
            {
                PropertyChangedEvent(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion Private Methods
    }
}
