/*
 * Defines the data objects shown by the preview dialer and by scheduled callbacks.
 * BaseMetaDataObject carries an entity's Guid, primary value, type code and phone call URL.
 * CrmMetaDataObject extends it with a type name, an icon ID derived from that name, a list of
 * CrmAttributeValue key/value pairs and two pipe-separated string lists. PlannedPhoneCall pairs
 * one CrmMetaDataObject as calling party with a phone number, a next possible call time and a
 * PDCallState, raising PropertyChanged when one of those three changes. PDList groups
 * PlannedPhoneCall entries under a list name and owner and derives its call count from that list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NorreVio.Events;
using System.ComponentModel;

namespace CTIWPFControls.PreviewDialerWPF.ModelPDL
{
    public class BaseMetaDataObject
    {
        private Guid _EntityGuid;
        private string _PrimaryValue = String.Empty;
        private int _EntityObjectTypeCode;
        /// <summary>
        /// Starts as SolneRaRules.SocialBlendOptions.MissingPhoneCallURL until a caller assigns a
        /// URL.
        /// </summary>
        private string _phoneCallURL = SolneRaRules.SocialBlendOptions.MissingPhoneCallURL;
        #region Constructor
        public BaseMetaDataObject()
        { }
        #endregion
        #region Properties

        public Guid EntityGuid
        {
            get { return _EntityGuid; }
            set { _EntityGuid = value; }
        }
        public string PrimaryValue
        {
            get { return _PrimaryValue; }
            set { _PrimaryValue = value; }
        }
        public int EntityObjectTypeCode
        {
            get { return _EntityObjectTypeCode; }
            set { _EntityObjectTypeCode = value; }
        }

        public string PhoneCallURL
        {
            get { return _phoneCallURL; }
            set { _phoneCallURL = value; }
        }
        #endregion

    }

    /// <summary>
    /// A single CRM attribute: Key and KeyDisplayName name the field and Value holds its text;
    /// CrmMetaDataObject.CrmValues holds a list of these.
    /// </summary>
    public class CrmAttributeValue
    {

        private string _Key;
        private string _Value;
        private string _KeyDisplayName;

        #region Constructor
        public CrmAttributeValue()
        {}
        #endregion

        #region Properties
        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        public string KeyDisplayName
        {
            get { return _KeyDisplayName; }
            set { _KeyDisplayName = value; }
        }
        #endregion
    }
    public class CrmMetaDataObject : BaseMetaDataObject
    {
        #region BusinessObjectTypes
        /// <summary>
        /// CrmIconID is chosen by matching the lower-cased EntityObjectTypeName against these
        /// member names; a name that matches none keeps custom.
        /// </summary>
        public enum eCrmIconID
        {
            account = 7,
            contact = 8,
            phonecall = 9,
            lead = 10,
            custom = 11
        }

        #endregion

        private string _EntityObjectTypeName = String.Empty;
        private string _AdditionalValue = String.Empty;
        /// <summary>
        /// values and valueNames are filled only by the ValueList and ValueNameList setters and are
        /// exposed directly through the two ArrayList properties.
        /// </summary>
        private ArrayList values = new ArrayList();
        private ArrayList valueNames = new ArrayList();
        private object _Tag = null;
        private object _Tag2 = null;
        private eCrmIconID _CrmIcon = eCrmIconID.custom;
        private List<CrmAttributeValue> _CrmValues;
        private string _CrmUrl = string.Empty;


        #region Constructor
        /// <summary>
        /// Defaults to an "account" entity with type code 2 and an empty Guid. The icon is resolved
        /// here from that name, giving account, and is not recomputed when EntityObjectTypeName is
        /// changed later.
        /// </summary>
        public CrmMetaDataObject()
        {
            EntityGuid = Guid.Empty;
            EntityObjectTypeName = "account";
            EntityObjectTypeCode = 2;
            // For now hardcoded because it's less work than 1. request and buffer the Entity Type Code
            // /2. introduce dict< ObjCode, CrmUrl > 3. make call to dict; if key not avaiable -> go to 1.

            _CrmUrl = SolneRaRules.SocialBlendOptions.MissingPhoneCallURL;
            // Enum.Parse throws for a name that isn't a member of eCrmIconID; the empty catch then
            // keeps the custom default.
            try
            {
                _CrmIcon = (eCrmIconID)Enum.Parse(typeof(eCrmIconID), EntityObjectTypeName.ToLower());
            }
            catch
            { }
        }
        #endregion
        #region Properties
        public List<CrmAttributeValue> CrmValues
        {
            get { return _CrmValues; }
            set { _CrmValues = value; }
        }


        /// <summary>
        /// Read-only; only the constructor assigns it.
        /// </summary>
        public string CrmUrl
        {
            get { return _CrmUrl; }            
        }

        public eCrmIconID CrmIconID
        {
            get { return _CrmIcon; }
        }
        public string EntityObjectTypeName
        {
            get { return _EntityObjectTypeName; }
            set { _EntityObjectTypeName = value; }
        }
        public object Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }
        public object Tag2
        {
            get { return _Tag2; }
            set { _Tag2 = value; }
        }
        public string AdditionalValue
        {
            get { return _AdditionalValue; }
            set { _AdditionalValue = value; }
        }

        /// <summary>
        /// The getter joins the stored items with no separator, so items "a" and "b" read back as
        /// "ab". The setter splits on '|' and appends to the existing items without clearing them,
        /// so setting "a|b" and then "c" stores a, b, c. An empty string appends one empty item.
        /// </summary>
        public String ValueList
        {
            get
            {
                String retval = String.Empty;
                for (int i = 0; i < values.Count; i++)
                {
                    retval = retval + values[i].ToString();
                }
                return retval;
            }
            set
            {
                String[] tmpArr = value.Split(new char[] { '|' });
                for (int i = 0; i < tmpArr.Length; i++)
                {
                    values.Add(tmpArr[i]);
                }
            }
        }
        /// <summary>
        /// Returns the live list, so callers that add or remove items change what ValueList
        /// returns.
        /// </summary>
        public ArrayList ValueListArray
        {
            get
            {
                return values;
            }
        }

        public ArrayList ValueNameListArray
        {
            get
            {
                return valueNames;
            }
        }
        /// <summary>
        /// string of schemenames seperated by pipes
        /// </summary>
        public String ValueNameList
        {
            // Each name is followed by a pipe, so names a and b read back as "a|b|". Passing that
            // string to the setter appends a, b and a trailing empty entry, because the setter,
            // like ValueList's, splits on '|' and never clears.
            get
            {
                String retval = string.Empty;
                for (int i = 0; i < valueNames.Count; i++)
                {
                    retval = retval + valueNames[i].ToString() + "|";
                }
                return retval;
            }
            set
            {
                String[] tmpArr = value.Split(new char[] { '|' });
                for (int i = 0; i < tmpArr.Length; i++)
                {
                    valueNames.Add(tmpArr[i]);
                }
            }
        }

        #endregion
    }

    // Model for new PreviewDialer

    /// <summary>
    /// PreviewDialer List -> one PreviewDialer Campaign List(all entries) incl. all infos for display -> like listname, owner
    /// each entry in list(PlannedPhone) contains Person + State
    /// </summary>
    public class PDList : INotifyPropertyChanged
    {
        private string listName=string.Empty;
        /// <summary>
        /// Holds the list's entries; the setter accepts any list, including null, which
        /// NumberOfAllCalls reads as zero entries.
        /// </summary>
        private List<PlannedPhoneCall> plannedPhoneCallsList2 = new List<PlannedPhoneCall>();

        /// <summary>
        /// easier to obtain after first call(no need to call webservice)
        /// </summary>
        private int numberOfAllCalls;      
        /// <summary>
        /// Both constructors overwrite this default.
        /// </summary>
        private DateTime firstNextPossibleCall=DateTime.Today;
        private string owner=string.Empty;


        /// <summary>
        /// Normally just used before first call. Due to async webservice-> OnCompleteHandler(->parsing of list-> all info filled in)
        /// </summary>
        public PDList()
        {
            // Values for a list that has not been filled yet; FirstNextPossibleCall takes the
            // current time, not just the date.
            PdListName = "NoList";
            FirstNextPossibleCall = DateTime.Now;
            Owner = "ow";

        }

        /// <summary>
        /// Normal PreviewDialer List(PLACeHOLDER)
        /// </summary>
        public PDList(string name, string owner, int allcalls, int processedcalls, DateTime nextPossibleCall)
        {
            // The entry list starts empty, so NumberOfAllCalls returns 0 until
            // PlannedPhoneCallsList is filled or replaced.
            PdListName = name;
            FirstNextPossibleCall = nextPossibleCall;
            Owner = owner;
        }

        #region Properties
        public List<PlannedPhoneCall> PlannedPhoneCallsList
        {
            get { return plannedPhoneCallsList2; }
            set { plannedPhoneCallsList2 = value; }
        }

        public string PdListName
        {
            get
            {
                return listName;
            }
            set
            {
                listName = value;
            }
        }


        /// <summary>
        /// most useful values for ui
        /// </summary>
        public int NumberOfAllCalls
        {
            // Counted from the current list on every read, so it follows additions to
            // PlannedPhoneCallsList and replacements of it; a null list counts as 0.
            get
            {

                if (plannedPhoneCallsList2 == null)
                {
                    //pdmainlist wasnt filled yet
                    return 0;
                }
                else
                {

                    return plannedPhoneCallsList2.Count;
                }
            }
        }


        public DateTime FirstNextPossibleCall
        {
            get
            {
                return firstNextPossibleCall;
            }
            set { firstNextPossibleCall = value; }
        }

        public string Owner
        {
            get
            {

                return owner;
            }
            set { owner = value; }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Applies the Changed to all Onwers in every PreviewDialer bindings(Datagrid-Row,Header and Form)
        /// to Trigger change in UI
        /// </summary>
        /// <param name="info"></param>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }


    /// <summary>
    /// Plannedphonecall is used for PreviewDialer and Scheduled Callbacks
    /// </summary>
    public class PlannedPhoneCall : INotifyPropertyChanged
    {

        private CrmMetaDataObject callingParty;
        private string phoneNumber = string.Empty;
        private DateTime nextPossibleCall = DateTime.MinValue;
        private PDCallState phoneCallState;


        /// <summary>
        /// Minimal PreviewDialer Campaign Call
        /// </summary>
        public PlannedPhoneCall()
        {

            // No handler can be attached yet during construction, so these property assignments
            // notify no listener.
            PhoneCall_State = PDCallState.Unprocessed;
            NextPossibleCall = DateTime.MinValue;

            // Every new call gets a non-null CallingParty with a PrimaryValue and two CrmValues
            // entries, so code reading CallingParty.CrmValues on a fresh instance finds a list.
            callingParty = new CrmMetaDataObject();
            callingParty.PrimaryValue = "prim";
            CrmAttributeValue tmp1 = new CrmAttributeValue();
            tmp1.Key = "ke";
            tmp1.KeyDisplayName = "key";
            tmp1.Value = "va";

            CrmAttributeValue tmp2 = new CrmAttributeValue();
            tmp2.Key = "k2";
            tmp2.KeyDisplayName = "key";
            tmp2.Value = "value";

            callingParty.CrmValues = new List<CrmAttributeValue>();
            callingParty.CrmValues.Add(tmp1);
            callingParty.CrmValues.Add(tmp2);

        }




        /// <summary>
        /// For Contact who both has no name and also number -> info space
        /// </summary>
        /// <param name="number"></param>
        public PlannedPhoneCall(string number):this()
        {
           // this() runs first, so the number is set on an instance that already has its calling
           // party and state.
           PhoneNumber = number;

        }

        /// <summary>
        /// Unlike the other properties, replacing CallingParty raises no PropertyChanged.
        /// </summary>
        public CrmMetaDataObject CallingParty {
            get { return callingParty; }
            set { callingParty = value; }
        }


        public string PhoneNumber
        {
            get { return phoneNumber; }
            set {
                // Raises PropertyChanged only when the new number differs from the stored one.
                if (phoneNumber != value)
                {
                    phoneNumber = value;
                    NotifyPropertyChanged("PhoneNumber");
                }
            }
        }


        public DateTime NextPossibleCall
        {
            get { return nextPossibleCall; }
            set 
            {
                // Any exception, including one thrown by a PropertyChanged handler, is swallowed,
                // so this setter never throws; if a handler throws, the new value is already
                // stored.
                try
                {
                    if (nextPossibleCall != value)
                    {
                        nextPossibleCall = value;
                        NotifyPropertyChanged("NextPossibleCall");
                    }
                }
                catch { }
            }
        }


        public PDCallState PhoneCall_State {
            get { return phoneCallState; }
            set {
                if (phoneCallState != value)
                {
                    phoneCallState = value;
                    NotifyPropertyChanged("PhoneCall_State");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached; with
        /// none, the change passes without notice.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

    }
}
