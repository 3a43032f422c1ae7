/*
 * View model for one CRM record in a calling UI. It holds the record's entity type, URL, phone
 * numbers and attribute values, plus four collections of related records, which EntityHelper fills
 * when handed this instance by the Retrieve methods. When the connection, relationship and
 * other-record searches each report done through their EndResult flags, CheckToDirectlyCall runs.
 * If all three came back empty and there is at most one phone number, it raises TriggerStartCall
 * once with "immediate". A dial click on a phone number goes through DialCommand to
 * TriggerStartCrmDataCall instead. All four events attach and detach handlers with
 * compare-exchange loops, so they need no lock.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using NorreVio.DAL;
using WPFDynamicLocalization.Engine;

namespace NorreVio.Models
{
    /// <summary>
    /// Builds on CallModelBase, which supplies ID and RaisePropertyChanged as used through base
    /// below.
    /// </summary>
    public class CallModelCrmData : CallModelBase
    {
        /// <summary>
        /// GetEntityTypeFromEntityObjectTypeName produces these values from entity names, and both
        /// image lookups switch on them; custom is the catch-all for any name not matched.
        /// </summary>
        public enum CrmEntityTypeEnum
        {
            account = 7,
            contact = 8,
            phonecall = 9,
            lead = 10,
            custom = 11
        }

        /// <summary>
        /// Signature of TriggerStartCrmDataCall: DialCommand_Click passes the chosen number and
        /// this record, so handlers know which record the call belongs to.
        /// </summary>
        public delegate void StartCrmDataCall(string number, CallModelCrmData crmdata);

        /// <summary>
        /// Signature of TriggerStartCall; CheckToDirectlyCall passes the literal "immediate" rather
        /// than a phone number.
        /// </summary>
        public delegate void StartCall(string number);

        public delegate void ChangedEventHandler(object sender, EventArgs e);

        public enum DFR_Level
        {
            original,
            related
        }

        private CrmEntityTypeEnum crmEntityType;

        private string crmUrl;

        private DFR_Level dfr_depth;

        private List<CrmPhoneNumber> phoneNumberList;

        private string entityDisplayName;

        private int entityObjectTypeCode;

        private string entityObjectTypeName;

        private List<CrmAttributeValue> crmValues;

        /// <summary>
        /// These four collections are created here and exposed only through getters. Callers such
        /// as EntityHelper must fill them in place, and the counts and labels below read them live.
        /// </summary>
        private ObservableCollection<CallModelCrmData> lookupDataRecords = new ObservableCollection<CallModelCrmData>();

        private ObservableCollection<CallModelCrmData> connectionDataRecords = new ObservableCollection<CallModelCrmData>();

        private ObservableCollection<CallModelCrmData> relationshipDataRecords = new ObservableCollection<CallModelCrmData>();

        private ObservableCollection<CallModelCrmData> allOtherDataRecords = new ObservableCollection<CallModelCrmData>();

        private bool hasPreselectedPhoneNumber;

        public StartCall _TriggerStartCallHandler;

        private StartCall _TriggerStartCall;

        public StartCrmDataCall _TriggerStartCrmDataCallHandler;

        private StartCrmDataCall _TriggerStartCrmDataCall;

        public EventHandler _OnDialCallEventHandler;

        private EventHandler _OnDialCallEvent;

        private ChangedEventHandler endSearchDirectLookupsEvent;

        private string connectionRoleName;

        /// <summary>
        /// Replaced only through the RelatedCasesGuids setter, which raises no notification;
        /// bindings are refreshed by CrmMetaDataObjectRelatedCasesChanged.
        /// </summary>
        private ObservableCollection<string> relatedCasesGuids = new ObservableCollection<string>();

        /// <summary>
        /// Once set true by CheckToDirectlyCall, this stops any later check from raising
        /// TriggerStartCall again for this record.
        /// </summary>
        private bool _callNow;

        private bool _endSearchDirectLookups;

        /// <summary>
        /// Each EndResult flag marks that one related-record search has finished; the direct-call
        /// check needs all three to be true.
        /// </summary>
        private bool _endResultNumConnections;

        private bool _endResultNumRelations;

        private bool _endResultNumOthers;

        private RelayCommand<object> dialCommand;

        /// <summary>
        /// Each accessor reads the current handler list, builds a combined or reduced copy and
        /// swaps it in only if the field still holds what was read. If another thread changed it
        /// first, the loop retries with the newer list, so concurrent subscribers do not overwrite
        /// each other.
        /// </summary>
        public event ChangedEventHandler EndSearchDirectLookupsEvent
        {
            add
            {
                ChangedEventHandler currentHandlers = this.endSearchDirectLookupsEvent;
                ChangedEventHandler expectedHandlers;
                do
                {
                    expectedHandlers = currentHandlers;
                    ChangedEventHandler updatedHandlers = (ChangedEventHandler)Delegate.Combine(expectedHandlers, value);
                    currentHandlers = Interlocked.CompareExchange(ref this.endSearchDirectLookupsEvent, updatedHandlers, expectedHandlers);
                }
                while (currentHandlers != expectedHandlers);
            }
            remove
            {
                ChangedEventHandler currentHandlers = this.endSearchDirectLookupsEvent;
                ChangedEventHandler expectedHandlers;
                do
                {
                    expectedHandlers = currentHandlers;
                    ChangedEventHandler updatedHandlers = (ChangedEventHandler)Delegate.Remove(expectedHandlers, value);
                    currentHandlers = Interlocked.CompareExchange(ref this.endSearchDirectLookupsEvent, updatedHandlers, expectedHandlers);
                }
                while (currentHandlers != expectedHandlers);
            }
        }

        /// <summary>
        /// Uses the same compare-exchange loop as EndSearchDirectLookupsEvent; its handlers are
        /// raised from CheckToDirectlyCall.
        /// </summary>
        public event StartCall TriggerStartCall
        {
            add
            {
                StartCall currentHandlers = this._TriggerStartCall;
                StartCall expectedHandlers;
                do
                {
                    expectedHandlers = currentHandlers;
                    StartCall updatedHandlers = (StartCall)Delegate.Combine(expectedHandlers, value);
                    currentHandlers = Interlocked.CompareExchange(ref this._TriggerStartCall, updatedHandlers, expectedHandlers);
                }
                while (currentHandlers != expectedHandlers);
            }
            remove
            {
                StartCall currentHandlers = this._TriggerStartCall;
                StartCall expectedHandlers;
                do
                {
                    expectedHandlers = currentHandlers;
                    StartCall updatedHandlers = (StartCall)Delegate.Remove(expectedHandlers, value);
                    currentHandlers = Interlocked.CompareExchange(ref this._TriggerStartCall, updatedHandlers, expectedHandlers);
                }
                while (currentHandlers != expectedHandlers);
            }
        }

        /// <summary>
        /// Uses the same compare-exchange pattern; its handlers are raised from DialCommand_Click
        /// with the number and this record.
        /// </summary>
        public event StartCrmDataCall TriggerStartCrmDataCall
        {
            add
            {
                StartCrmDataCall currentHandlers = this._TriggerStartCrmDataCall;
                StartCrmDataCall expectedHandlers;
                do
                {
                    expectedHandlers = currentHandlers;
                    StartCrmDataCall updatedHandlers = (StartCrmDataCall)Delegate.Combine(expectedHandlers, value);
                    currentHandlers = Interlocked.CompareExchange(ref this._TriggerStartCrmDataCall, updatedHandlers, expectedHandlers);
                }
                while (currentHandlers != expectedHandlers);
            }
            remove
            {
                StartCrmDataCall currentHandlers = this._TriggerStartCrmDataCall;
                StartCrmDataCall expectedHandlers;
                do
                {
                    expectedHandlers = currentHandlers;
                    StartCrmDataCall updatedHandlers = (StartCrmDataCall)Delegate.Remove(expectedHandlers, value);
                    currentHandlers = Interlocked.CompareExchange(ref this._TriggerStartCrmDataCall, updatedHandlers, expectedHandlers);
                }
                while (currentHandlers != expectedHandlers);
            }
        }

        /// <summary>
        /// Uses the same compare-exchange pattern as the events above.
        /// </summary>
        public event EventHandler OnDialCallEvent
        {
            add
            {
                EventHandler currentHandlers = this._OnDialCallEvent;
                EventHandler expectedHandlers;
                do
                {
                    expectedHandlers = currentHandlers;
                    EventHandler updatedHandlers = (EventHandler)Delegate.Combine(expectedHandlers, value);
                    currentHandlers = Interlocked.CompareExchange(ref this._OnDialCallEvent, updatedHandlers, expectedHandlers);
                }
                while (currentHandlers != expectedHandlers);
            }
            remove
            {
                EventHandler currentHandlers = this._OnDialCallEvent;
                EventHandler expectedHandlers;
                do
                {
                    expectedHandlers = currentHandlers;
                    EventHandler updatedHandlers = (EventHandler)Delegate.Remove(expectedHandlers, value);
                    currentHandlers = Interlocked.CompareExchange(ref this._OnDialCallEvent, updatedHandlers, expectedHandlers);
                }
                while (currentHandlers != expectedHandlers);
            }
        }

        /// <summary>
        /// Notifies only when the value really changes, so assigning the same type twice raises
        /// nothing.
        /// </summary>
        public CrmEntityTypeEnum CrmEntityType
        {
            get
            {
                return this.crmEntityType;
            }
            set
            {
                if (this.crmEntityType != value)
                {
                    this.crmEntityType = value;
                    base.RaisePropertyChanged("CrmEntityType");
                }
            }
        }

        public string CrmUrl
        {
            get
            {
                return this.crmUrl;
            }
            set
            {
                if (this.crmUrl != value)
                {
                    this.crmUrl = value;
                    base.RaisePropertyChanged("CrmUrl");
                }
            }
        }

        public DFR_Level DFR_Depth
        {
            get
            {
                return this.dfr_depth;
            }
            set
            {
                this.dfr_depth = value;
            }
        }

        /// <summary>
        /// This setter raises no change notification. A list with more than one entry makes
        /// CheckToDirectlyCall return false, so that the user can choose a number.
        /// </summary>
        public List<CrmPhoneNumber> PhoneNumberList
        {
            get
            {
                return this.phoneNumberList;
            }
            set
            {
                if (this.phoneNumberList != value)
                {
                    this.phoneNumberList = value;
                }
            }
        }

        public string EntityDisplayName
        {
            get
            {
                return this.entityDisplayName;
            }
            set
            {
                if (this.entityDisplayName != value)
                {
                    this.entityDisplayName = value;
                    base.RaisePropertyChanged("EntityDisplayName");
                }
            }
        }

        public int EntityObjectTypeCode
        {
            get
            {
                return this.entityObjectTypeCode;
            }
            set
            {
                if (this.entityObjectTypeCode != value)
                {
                    this.entityObjectTypeCode = value;
                    base.RaisePropertyChanged("EntityObjectTypeCode");
                }
            }
        }

        public string EntityObjectTypeName
        {
            get
            {
                return this.entityObjectTypeName;
            }
            set
            {
                if (this.entityObjectTypeName != value)
                {
                    this.entityObjectTypeName = value;
                    base.RaisePropertyChanged("EntityObjectTypeName");
                }
            }
        }

        public List<CrmAttributeValue> CrmValues
        {
            get
            {
                return this.crmValues;
            }
            set
            {
                if (this.crmValues != value)
                {
                    this.crmValues = value;
                    base.RaisePropertyChanged("CrmValues");
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from CrmEntityType through GetCrmEntityTypeImg.
        /// </summary>
        public override Uri CrmEntityTypeImgUri => this.GetCrmEntityTypeImg();

        public Uri CrmEntityFormentityImageUri => this.GetCrmEntityFormentityImg();

        public ObservableCollection<CallModelCrmData> LookupDataRecords => this.lookupDataRecords;

        public ObservableCollection<CallModelCrmData> ConnectionDataRecords => this.connectionDataRecords;

        public ObservableCollection<CallModelCrmData> RelationshipDataRecords => this.relationshipDataRecords;

        public ObservableCollection<CallModelCrmData> AllOtherDataRecords => this.allOtherDataRecords;

        public ObservableCollection<string> RelatedCasesGuids
        {
            get
            {
                return this.relatedCasesGuids;
            }
            set
            {
                this.relatedCasesGuids = value;
            }
        }

        public string ConnectionRoleName
        {
            get
            {
                return this.connectionRoleName;
            }
            set
            {
                this.connectionRoleName = value;
            }
        }

        /// <summary>
        /// True as soon as any of the four collections has an entry. For example, 0 lookups, 0
        /// connections and 2 relationships give true without looking at the other records.
        /// </summary>
        public bool HasRelatedRecords
        {
            get
            {
                if (this.LookupDataRecords.Count <= 0)
                {
                    if (this.ConnectionDataRecords.Count <= 0)
                    {
                        if (this.RelationshipDataRecords.Count <= 0)
                        {
                            return this.AllOtherDataRecords.Count > 0;
                        }
                        return true;
                    }
                    return true;
                }
                return true;
            }
        }

        /// <summary>
        /// Builds a localized label with the count in brackets: 3 relationship records give the
        /// label followed by " [3]", while 0 records give the bare label. The " [...]" form is
        /// returned only when the collection is null.
        /// </summary>
        public string NumOfRelations
        {
            get
            {
                string text = LocalizeDictionary.Instance.GetLocalizedObject<string>("NorreVio", "TITEXT_16");
                if (this.RelationshipDataRecords != null)
                {
                    if (this.RelationshipDataRecords.Count > 0)
                    {
                        return text + " [" + this.RelationshipDataRecords.Count + "]";
                    }
                    return text;
                }
                return text + " [...]";
            }
        }

        /// <summary>
        /// This getter has side effects: reading it can start a call. The method locks on this
        /// instance, so the three EndResult setters cannot raise TriggerStartCall twice if they
        /// finish on different threads. Example: one phone number, 0 connections, 0 relationships
        /// and 0 others, with all three end flags true and CallNow false. The getter sets CallNow,
        /// raises "immediate" and returns true, and any later read returns false.
        /// </summary>
        public bool CheckToDirectlyCall
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(this, ref lockTaken);
                    // With two or more numbers there is no single number to dial, so the automatic
                    // call is skipped whatever the searches found. A null list or a list of 0 or 1
                    // entries falls through.
                    if (this.PhoneNumberList != null && this.PhoneNumberList.Count > 1)
                    {
                        return false;
                    }
                    // Each search must be both finished and empty; lookup records are not part of
                    // this test.
                    if (this.NumberOfConnections == 0 && this.EndResultNumConnections && this.NumberOfRelations == 0 && this.EndResultNumRelations && this.NumberOfOthers == 0 && this.EndResultNumOthers)
                    {
                        // Checked under the lock, so only the first caller that meets the
                        // conditions gets past this point.
                        if (this.CallNow)
                        {
                            return false;
                        }
                        this.CallNow = true;
                        if (this._TriggerStartCall != null)
                        {
                            this._TriggerStartCall("immediate");
                        }
                        return true;
                    }
                    return false;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the clipboard text cut to its first 20 characters; text of 20 characters or
        /// fewer comes back unchanged. WPF's Clipboard must be used from an STA thread, so this
        /// should be read on the UI thread.
        /// </summary>
        public string ClipboardValue
        {
            get
            {
                string text = Clipboard.GetText();
                if (text != null)
                {
                    if (text.Length > 20)
                    {
                        text = text.Substring(0, 20);
                    }
                }
                return text;
            }
        }

        public bool CallNow
        {
            get
            {
                return this._callNow;
            }
            set
            {
                this._callNow = value;
            }
        }

        /// <summary>
        /// Raises EndSearchDirectLookupsEvent only when the value really flips, and passes null as
        /// the EventArgs, so handlers must not use e.
        /// </summary>
        public bool EndSearchDirectLookups
        {
            get
            {
                return this._endSearchDirectLookups;
            }
            set
            {
                if (this._endSearchDirectLookups != value)
                {
                    this._endSearchDirectLookups = value;
                    if (this.endSearchDirectLookupsEvent != null)
                    {
                        this.endSearchDirectLookupsEvent(this, null);
                    }
                }
            }
        }

        /// <summary>
        /// Setting true re-runs CheckToDirectlyCall for its side effect and discards the result;
        /// setting false only stores the flag. The same applies to the two flags below.
        /// </summary>
        public bool EndResultNumConnections
        {
            get
            {
                return this._endResultNumConnections;
            }
            set
            {
                this._endResultNumConnections = value;
                if (value)
                {
                    bool checkToDirectlyCall = this.CheckToDirectlyCall;
                }
            }
        }

        public bool EndResultNumRelations
        {
            get
            {
                return this._endResultNumRelations;
            }
            set
            {
                this._endResultNumRelations = value;
                if (value)
                {
                    bool checkToDirectlyCall = this.CheckToDirectlyCall;
                }
            }
        }

        public bool EndResultNumOthers
        {
            get
            {
                return this._endResultNumOthers;
            }
            set
            {
                this._endResultNumOthers = value;
                if (value)
                {
                    bool checkToDirectlyCall = this.CheckToDirectlyCall;
                }
            }
        }

        /// <summary>
        /// Follows the same label-and-count rule as NumOfRelations, but for connection records.
        /// </summary>
        public string NumOfConnections
        {
            get
            {
                string text = LocalizeDictionary.Instance.GetLocalizedObject<string>("NorreVio", "TITEXT_13");
                if (this.ConnectionDataRecords != null)
                {
                    if (this.ConnectionDataRecords.Count > 0)
                    {
                        return text + " [" + this.ConnectionDataRecords.Count + "]";
                    }
                    return text;
                }
                return text + " [...]";
            }
        }

        /// <summary>
        /// Follows the same label-and-count rule as NumOfRelations, but for the other records.
        /// </summary>
        public string NumOfOthers
        {
            get
            {
                string text = LocalizeDictionary.Instance.GetLocalizedObject<string>("NorreVio", "TITEXT_17");
                if (this.AllOtherDataRecords != null)
                {
                    if (this.AllOtherDataRecords.Count > 0)
                    {
                        return text + " [" + this.AllOtherDataRecords.Count + "]";
                    }
                    return text;
                }
                return text + " [...]";
            }
        }

        /// <summary>
        /// These three counts feed CheckToDirectlyCall and fall back to 0 when the collection is
        /// null.
        /// </summary>
        public int NumberOfRelations
        {
            get
            {
                if (this.RelationshipDataRecords != null)
                {
                    return this.RelationshipDataRecords.Count;
                }
                return 0;
            }
        }

        public int NumberOfConnections
        {
            get
            {
                if (this.ConnectionDataRecords != null)
                {
                    return this.ConnectionDataRecords.Count;
                }
                return 0;
            }
        }

        public int NumberOfOthers
        {
            get
            {
                if (this.AllOtherDataRecords != null)
                {
                    return this.AllOtherDataRecords.Count;
                }
                return 0;
            }
        }

        public bool HasPreselectedPhoneNumber
        {
            get
            {
                return this.hasPreselectedPhoneNumber;
            }
            set
            {
                this.hasPreselectedPhoneNumber = value;
            }
        }

        public RelayCommand<object> DialCommand
        {
            get
            {
                return this.dialCommand;
            }
            private set
            {
                this.dialCommand = value;
            }
        }

        /// <summary>
        /// Wires DialCommand to DialCommand_Click. No can-execute test is given, so the command is
        /// always enabled.
        /// </summary>
        public CallModelCrmData()
        {
            this.DialCommand = new RelayCommand<object>(this.DialCommand_Click);
        }

        /// <summary>A search hit: the record's id and entity name.</summary>
        public CallModelCrmData(Guid id, string entityName, string[] expressions) : this()
        {
            this.ID = id;
            this.EntityName = entityName;
        }

        public string EntityName { get; set; }

        /// <summary>Where the search hit came from (shown in the debug log).</summary>
        public string Source { get; set; }

        // The record a dial-out request loaded, with the setting and search definition it is shown with.
        public Microsoft.Xrm.Sdk.Entity CallDataOut { get; set; }
        public SettingsDataModel CurrSetting { get; set; }
        public NorreVio.Classes.EntitySearchSetting SearchDef { get; set; }
        public bool DialOut { get; set; }

        /// <summary>
        /// Meant to be subscribed to another object's change event. It re-raises PropertyChanged
        /// for RelatedCasesGuids, so bindings re-read the collection even though its setter does
        /// not notify.
        /// </summary>
        public void CrmMetaDataObjectRelatedCasesChanged(object sender, EventArgs e)
        {
            base.RaisePropertyChanged("RelatedCasesGuids");
        }

        /// <summary>
        /// Chooses a 16x16 pictogram by entity type; custom and any unlisted value get the same
        /// custom image. The URIs are relative, so they resolve against whatever uses them.
        /// </summary>
        private Uri GetCrmEntityTypeImg()
        {
            switch (this.CrmEntityType)
            {
                case CrmEntityTypeEnum.account:
                    return new Uri("../Resources/Images/Pictogramm_CRM_Account_16x16.png", UriKind.Relative);
                case CrmEntityTypeEnum.contact:
                    return new Uri("../Resources/Images/Pictogramm_CRM_Kontakt_16x16.png", UriKind.Relative);
                case CrmEntityTypeEnum.phonecall:
                    return new Uri("../Resources/Images/Pictogramm_CRM_Telefonanruf_16x16.png", UriKind.Relative);
                case CrmEntityTypeEnum.lead:
                    return new Uri("../Resources/Images/Pictogramm_CRM_Lead_16x16.png", UriKind.Relative);
                case CrmEntityTypeEnum.custom:
                    return new Uri("../Resources/Images/Pictogramm_CRM_custom_16x16.png", UriKind.Relative);
                default:
                    return new Uri("../Resources/Images/Pictogramm_CRM_custom_16x16.png", UriKind.Relative);
            }
        }

        /// <summary>
        /// Chooses the larger form image by entity type; custom and any unlisted value fall to
        /// unknown_form.png.
        /// </summary>
        private Uri GetCrmEntityFormentityImg()
        {
            switch (this.CrmEntityType)
            {
                case CrmEntityTypeEnum.account:
                    return new Uri("../Resources/Images/account.png", UriKind.Relative);
                case CrmEntityTypeEnum.contact:
                    return new Uri("../Resources/Images/contact.png", UriKind.Relative);
                case CrmEntityTypeEnum.phonecall:
                    return new Uri("../Resources/Images/phonecall.png", UriKind.Relative);
                case CrmEntityTypeEnum.lead:
                    return new Uri("../Resources/Images/lead.png", UriKind.Relative);
                default:
                    return new Uri("../Resources/Images/unknown_form.png", UriKind.Relative);
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive: "contact" gives contact, while "Contact", null or
        /// any other name gives custom.
        /// </summary>
        public CrmEntityTypeEnum GetEntityTypeFromEntityObjectTypeName(string p)
        {
            CrmEntityTypeEnum result;
            switch (p)
            {
                case "account":
                    result = CrmEntityTypeEnum.account;
                    break;
                case "contact":
                    result = CrmEntityTypeEnum.contact;
                    break;
                case "phonecall":
                    result = CrmEntityTypeEnum.phonecall;
                    break;
                case "lead":
                    result = CrmEntityTypeEnum.lead;
                    break;
                default:
                    result = CrmEntityTypeEnum.custom;
                    break;
            }
            return result;
        }

        /// <summary>
        /// EntityObjectTypeName must be set first, because ToLower on null throws. The helper
        /// receives this instance, together with the record's ID and lower-cased type name, to fill
        /// the matching collection. The two methods below work the same way.
        /// </summary>
        public void RetrieveConnectionDataRecords()
        {
            EntityHelper.GetConnections(base.ID, this.EntityObjectTypeName.ToLower(), this);
        }

        public void RetrieveRelationshipDataRecords()
        {
            EntityHelper.GetRelationships(base.ID, this.EntityObjectTypeName.ToLower(), this);
        }

        public void RetrieveAllOtherDataRecords()
        {
            EntityHelper.GetAllOthers(base.ID, this.EntityObjectTypeName.ToLower(), this);
        }

        /// <summary>
        /// Runs as the DialCommand action. A command parameter that is not a CrmPhoneNumber,
        /// including null, is ignored. Otherwise its number and this record are passed to
        /// TriggerStartCrmDataCall, if anything is subscribed.
        /// </summary>
        private void DialCommand_Click(object param)
        {
            CrmPhoneNumber crmPhoneNumber = param as CrmPhoneNumber;
            if (crmPhoneNumber != null)
            {
                string phoneNumber = crmPhoneNumber.PhoneNumber;
                if (this._TriggerStartCrmDataCall != null)
                {
                    this._TriggerStartCrmDataCall(phoneNumber, this);
                }
            }
        }
    }
}
