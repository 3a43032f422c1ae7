/*
 * Describes how one CRM entity is searched and shown: which fields are searched, returned and
 * displayed, plus its type, URL, active states, advanced conditions and sub-fetch settings. Most
 * members are plain properties. UsedAttributes merges ResultFields, SearchFields and Mainfield
 * once, and IsValid and FetchResultFields build on that merged list. FetchResultFields reports
 * which of those attributes of a found record contain a search expression; AdvancedSearchField
 * holds one extra condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreVio.Classes
{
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

        public string[] UsedAttributes
        {
            get
            {
                // The list is computed on first read and cached, so later changes to ResultFields,
                // SearchFields or Mainfield do not update it. ResultFields and SearchFields must
                // be set before that first read, because the merge enumerates both arrays.
                if (this._usedAttributes == null)
                {
                    this._usedAttributes = this.GetAllResultAttributes();
                }
                return this._usedAttributes;
            }
        }

        /// <summary>
        /// Reading UsedAttributes here fills the cache; a setting with null ResultFields is
        /// reported as invalid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // The null tests come first, so the merge never runs on a null array. An empty
                // ResultFields still passes when SearchFields has entries, because the merged list
                // then holds at least those entries and Mainfield.
                return this.SearchFields != null && this.ResultFields != null && this.UsedAttributes != null && this.SearchFields.Length > 0 && this.UsedAttributes.Length > 0;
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
        /// Builds an order-keeping union without duplicates: result fields first, then new search
        /// fields, then Mainfield if it is absent. Example: ResultFields {name, phone},
        /// SearchFields {phone, email} and Mainfield name give {name, phone, email}. Contains
        /// compares ordinally and case-sensitively, so "Phone" and "phone" both stay. A null
        /// Mainfield ends up as a null entry, which FetchResultFields skips.
        /// </summary>
        private string[] GetAllResultAttributes()
        {
            List<string> list = new List<string>();
            foreach (string resultField in this.ResultFields)
            {
                if (!list.Contains(resultField))
                {
                    list.Add(resultField);
                }
            }
            foreach (string searchField in this.SearchFields)
            {
                if (!list.Contains(searchField))
                {
                    list.Add(searchField);
                }
            }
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
            /// <summary>The entity whose attributes are loaded into the cache at start-up.</summary>
        public string Attributes => CrmEntityType;

        /// <summary>Whether calls with records of this entity are logged as conversations.</summary>
        public bool IsOopConversationLogEnabled { get; set; }

        /// <summary>The entity of the logged calls, whose attributes are then cached too.</summary>
        public string PhoneCallAttributes => NorreVio.Constants.Constants.NameCallLogEntity;

        /// <summary>Extra conditions of the search for this entity (none unless configured).</summary>
        public List<AdvancedSearchField> AdvancedSearchFields { get; set; }

        /// <summary>
        /// The searched attributes of a hit whose value contains one of the search expressions,
        /// in the order of UsedAttributes.
        /// </summary>
        public List<KeyValuePair<string, object>> FetchResultFields(string[] expressions, Microsoft.Xrm.Sdk.Entity entity)
        {
            var result = new List<KeyValuePair<string, object>>();
            foreach (string attribute in UsedAttributes)
            {
                // An attribute counts only if the record has a non-null value whose text contains
                // at least one non-empty expression, ignoring case. Example: the value "+49 30
                // 1234" with expressions {"", "1234"} gives one pair. If every expression is
                // empty, or none is given, the result is an empty list.
                if (attribute != null && entity.Attributes.TryGetValue(attribute, out object value) && value != null
                    && expressions.Any(e => !string.IsNullOrEmpty(e) && value.ToString().IndexOf(e, StringComparison.OrdinalIgnoreCase) >= 0))
                    result.Add(new KeyValuePair<string, object>(attribute, value));
            }
            return result;
        }
    }

    /// <summary>One extra condition of an entity search.</summary>
    public class AdvancedSearchField
    {
        public string AdvancedSearchFieldType { get; set; }
        public string AdvancedSearchValue { get; set; }
        public string AdvancedSearchCriteriaEcc { get; set; }
        public string AdvancedConjuncation { get; set; }
    }
}
