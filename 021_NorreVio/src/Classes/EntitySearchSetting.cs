using System;
using System.Collections.Generic;

namespace NorreVio.Classes
{
    /// <summary>
    /// Search configuration for one CRM entity: which fields to search, show and return when
    /// matching calls.
    /// </summary>
    public class EntitySearchSetting
    {


        private string _crmEntityType;
        private string _crmPrimaryId;
        private int _crmEntityId;
        private string _crmUrl;
        private string _tablename;
        private string _mainfield;
        private string[] _displayFields;
        private string[] _resultFields;
        private string[] _searchFields;
        private bool _searchOnCall;
        private bool _DialOut;
        private int[] _activeStatesToSearch;
        private string[] _usedAttributes;
        private string _displayName;
        private string _durationField;
        private string _dateTimeField;
        private string _directionField;

        public string CrmEntityType
        {
            get => _crmEntityType;
            set => _crmEntityType = value;
        }

        public string CrmPrimaryId
        {
            get => _crmPrimaryId;
            set => _crmPrimaryId = value;
        }

        public int CrmEntityId
        {
            get => _crmEntityId;
            set => _crmEntityId = value;
        }

        public string CrmUrl
        {
            get => _crmUrl;
            set => _crmUrl = value;
        }

        public string Tablename
        {
            get => _tablename;
            set => _tablename = value;
        }

        public string Mainfield
        {
            get => _mainfield;
            set => _mainfield = value;
        }

        public string[] DisplayFields
        {
            get => _displayFields;
            set => _displayFields = value;
        }

        public string[] ResultFields
        {
            get => _resultFields;
            set => _resultFields = value;
        }

        public string[] SearchFields
        {
            get => _searchFields;
            set => _searchFields = value;
        }

        public bool SearchOnCall
        {
            get => _searchOnCall;
            set => _searchOnCall = value;
        }

        public bool DialOut
        {
            get => _DialOut;
            set => _DialOut = value;
        }

        public int[] ActiveStatesToSearch
        {
            get => _activeStatesToSearch;
            set => _activeStatesToSearch = value;
        }

        /// <summary>
        /// Computed once on first read and cached; later changes to ResultFields, SearchFields or
        /// Mainfield do not update it.
        /// </summary>
        public string[] UsedAttributes
        {
            get
            {
                if (this._usedAttributes == null)
                {
                    this._usedAttributes = this.GetAllResultAttributes();
                }
                return this._usedAttributes;
            }
        }

        /// <summary>
        /// Reading UsedAttributes here fills the cache, and it throws if ResultFields is null but
        /// SearchFields is set.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return this.SearchFields != null && this.UsedAttributes != null && this.SearchFields.Length > 0 && this.UsedAttributes.Length > 0;
            }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public string DurationField
        {
            get => _durationField;
            set => _durationField = value;
        }

        public string DateTimeField
        {
            get => _dateTimeField;
            set => _dateTimeField = value;
        }

        public string DirectionField
        {
            get => _directionField;
            set => _directionField = value;
        }

        /// <summary>
        /// Union of ResultFields, SearchFields and Mainfield in that order without duplicates, e.g.
        /// Result {name, phone}, Search {phone, mobile}, Main name gives {name, phone, mobile}.
        /// </summary>
        private string[] GetAllResultAttributes()
        {
            List<string> list = new List<string>();
            foreach (string item in this.ResultFields)
            {
                if (!list.Contains(item))
                {
                    list.Add(item);
                }
            }
            foreach (string item2 in this.SearchFields)
            {
                if (!list.Contains(item2))
                {
                    list.Add(item2);
                }
            }
            // A null Mainfield is added as a null entry when it is not already in the list.
            if (!list.Contains(this.Mainfield))
            {
                list.Add(this.Mainfield);
            }
            return list.ToArray();
        }

        private string _subFetchXML;

        public string SubFetchXML
        {
            get { return _subFetchXML; }
            set { _subFetchXML = value; }
        }

        private string _subFetchEntityName;

        public string SubFetchEntityName
        {
            get { return _subFetchEntityName; }
            set { _subFetchEntityName = value; }
        }
    }
}
