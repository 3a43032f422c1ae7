/*
 * Builds a display model of one CRM record from an entity search setting. Either data constructor
 * resolves the entity type code, composes an open URL from the server base, a relative URL
 * template and an app id, and picks an icon. It then retrieves the record's configured result
 * columns and turns each into a labelled value: lookups get their referenced name, and option sets
 * get their localized label through a shared cache. Every present column also lands in two
 * parallel lists and a "||"-joined summary string. Callers then read the values and URLs, attach
 * related records, and request open or new-record URLs.
 */
namespace NorreVio.Classes
{
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Metadata;
    using ALVORIA.CrmDataProvider;
    using ALVORIA.CrmDataProvider.Helper;
    using ALVORIA.CrmDataProvider.MetaData;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using NorreVio.Controller;
    using NorreVio.DAL;
    using NorreVio.Models;
    
    /// <summary>
    /// Instances are meant to be filled by a data constructor; the parameterless one fetches
    /// nothing, so CrmValues stays null and EntityObjectTypeName empty until set by hand.
    /// </summary>
    public class CrmMetaDataObject : BaseMetaDataObject
    {
        /// <summary>
        /// Backing store for EntityObjectTypeName; the constructors pass it to Retrieve as the
        /// entity to query, so it must hold the logical name before the record is fetched.
        /// </summary>
        private string entityName = string.Empty;
        /// <summary>
        /// Backing store for AdditionalValue; starting empty lets the constructors append "key:
        /// value ||" pieces without a null check.
        /// </summary>
        private string additionalInfo = string.Empty;
        /// <summary>
        /// Handlers receive the sender and the related-records list, which can be null when raised
        /// through RaiseAddedRelatedCrmRecordsEvent before the list was ever read or set.
        /// </summary>
        public delegate void RelatedRecordsAddedDelegate(object sender,List<RelatedCrmRecords> addedRecords);

        /// <summary>
        /// Member names equal lowercased entity logical names, so the constructors can map a type
        /// name to an icon with Enum.Parse; any other name leaves the icon at custom.
        /// </summary>
        public enum eCrmIconID
        {
            account = 7,
            contact = 8,
            phonecall = 9,
            lead = 10,
            custom = 11,
        }

        /// <summary>
        /// Raw ToString text of every retrieved column present on the record, in ResultFields
        /// order; as filled by the constructors, index i pairs with index i of valueNameArray.
        /// </summary>
        private ArrayList valueArray = new ArrayList();
        /// <summary>
        /// Column logical names matching valueArray entry by entry.
        /// </summary>
        private ArrayList valueNameArray = new ArrayList();

        /// <summary>
        /// Labelled values for columns whose type has a branch in the constructors; null until a
        /// constructor finds the record.
        /// </summary>
        private List<CrmAttributeValue> crmValues;

        /// <summary>
        /// Created lazily by the RelatedCrmRecordsList getter, so reading that property never
        /// yields null.
        /// </summary>
        private List<RelatedCrmRecords> relatedCrmRecordsList;

        /// <summary>
        /// Read and written only through RelatedCases, which stores the given reference as is.
        /// </summary>
        private List<List<CrmAttributeValue>> relatedCases;

        /// <summary>
        /// Defaults to custom, the value kept when the entity name is not an enum member.
        /// </summary>
        private eCrmIconID iconID = eCrmIconID.custom;

        /// <summary>
        /// Open URL of this record: server base plus relative template plus an optional
        /// "&amp;appid=" suffix.
        /// </summary>
        private string crmUrl = string.Empty;

        /// <summary>
        /// Open URL of the parent account, filled only by the Entity constructor when parent
        /// accounts are preferred and a parentaccountid lookup is present;
        /// GetOpenUrlFromMetaDataObject may consume and clear it.
        /// </summary>
        private string crmUrl_alternative = string.Empty;

        /// <summary>
        /// Captured at construction and used only for debug output; other members call
        /// UIController.Instance directly.
        /// </summary>
        private UIController uiController = UIController.Instance;


        #region Event Handling
        public event EventHandler RelatedCasesChanged;
        /// <summary>
        /// Raised by the RelatedCrmRecordsList setter on every assignment and by
        /// RaiseAddedRelatedCrmRecordsEvent.
        /// </summary>
        public event RelatedRecordsAddedDelegate AddedRelatedRecordsEvent;
        #endregion

        public CrmMetaDataObject() { }
        /// <summary>
        /// Only the Id and LogicalName of the passed entity are used; its columns are fetched again
        /// by Retrieve with the search setting's column set. Unlike the Guid constructor, this one
        /// also maps int and DateTime values and looks up the parent account.
        /// </summary>
        public CrmMetaDataObject(Entity entity)
        {
            this.EntityGuid = entity.Id;
            this.EntityObjectTypeName = entity.LogicalName;
            this.EntityObjectTypeCode = UIController.Instance.MetaData.GetEntityTypeCodeFromName(this.EntityObjectTypeName).Value;

            // Kept in a local because the parent-account branch below reuses this variable for the
            // account's relative URL.
            var urlFromList2011 = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(this.EntityObjectTypeName, this.EntityGuid);

            // Read once and reused for the alternative URL, so both URLs follow the same ForceIFD
            // choice.
            var ForceIfd = ServerSettingsController.Instance.ForceIFD;
            this.crmUrl = InitParameterExtensions2.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(UIController.Instance.ManagedConnection.InitParameters, ForceIfd) + urlFromList2011;

            var appid = RegistryController.Instance.AppId;
            // Prefers CallOutAppID and falls back to AppID when it is null or empty; for example,
            // CallOutAppID "" and AppID "X" lead to "&appid=X" being appended.
            string calloutAppID = string.IsNullOrEmpty(UIController.Instance.CallOutAppID) ? UIController.Instance.AppID : UIController.Instance.CallOutAppID;
            if (!string.IsNullOrEmpty(calloutAppID))
            {
                // An id equal to the string form of Guid.Empty is not appended, so the URL then
                // carries no app id.
                if (calloutAppID != Guid.Empty.ToString()) this.crmUrl += "&appid=" + calloutAppID;
            }

            // Enum.Parse throws for names that are not members, for example "incident"; the empty
            // catch keeps the custom default.
            try
            {
                this.iconID = (eCrmIconID)Enum.Parse(typeof(eCrmIconID), this.EntityObjectTypeName.ToLower());
            }
            catch { }

            // The first search setting whose CrmEntityType matches the logical name exactly; when
            // there is none, the constructor ends with the Exception at its bottom.
            var SearchSetting = EntitySearch.Instance.EntitySearchSettingsList.Where(x => x.CrmEntityType == entity.LogicalName).FirstOrDefault();

            if (SearchSetting != null)
            {
                // The list is copied with ToList, so adding the main field leaves the setting
                // unchanged. The main field is fetched for PrimaryValue, but the loop below walks
                // only ResultFields, so it reaches CrmValues only when it is also listed there.
                var searchResultFields = SearchSetting.ResultFields.ToList();
                if (!searchResultFields.Contains(SearchSetting.Mainfield)) { searchResultFields.Add(SearchSetting.Mainfield); }

                // Queries by entityName, which the EntityObjectTypeName setter above filled with
                // the logical name.
                var re = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(this.entityName, EntityGuid, new Microsoft.Xrm.Sdk.Query.ColumnSet(searchResultFields.ToArray()));

                // A null result ends in the ArgumentException below.
                if (re != null)
                {
                    this.PrimaryValue = EntityHelper.GetAttributeDisplayValue(re, SearchSetting.Mainfield);
                    this.CrmValues = new List<CrmAttributeValue>();

                    // Fields are processed in ResultFields order. A field missing from the record
                    // only adds "key: Not Available ||" to AdditionalValue and gets no entry in
                    // CrmValues or the value lists.
                    foreach (var key in SearchSetting.ResultFields)
                    {
                        if (re.Attributes.Contains(key))
                        {
                            // Strings and ints are stored as their ToString text; for example, an
                            // int 42 becomes "42". A null attribute value fails this type test and
                            // falls through to the branches below.
                            if (re.Attributes.TryGetValue(key, out object outValue) && (outValue is string || outValue is int))
                            {
                                var keyDisplayName = key;
                                // The header label is the user-localized display name from the
                                // cached attribute list, matched on the lowercased key; a missing
                                // or blank label keeps the raw key as the header.
                                var attributes = Cache.GetAttributeListFromEntity(entity.LogicalName);
                                if (attributes != null)
                                {
                                    var item = attributes.Where(x => x.LogicalName == key.ToLower()).FirstOrDefault();                                    
                                    if (item != null && item.DisplayName != null && item.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(item.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        keyDisplayName = item.DisplayName.UserLocalizedLabel.Label;
                                    }
                                }
                                this.CrmValues.Add(new CrmAttributeValue { Key = key, Value = outValue.ToString(), KeyDisplayName = keyDisplayName });
                            }
                            else if (re.Attributes[key] is Microsoft.Xrm.Sdk.EntityReference)
                            {
                                var keyDisplayName = key;
                                var attributes = Cache.GetAttributeListFromEntity(entity.LogicalName);
                                if (attributes != null)
                                {
                                    var item = attributes.Where(x => x.LogicalName == key.ToLower()).FirstOrDefault();
                                    if (item != null && item.DisplayName != null && item.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(item.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        keyDisplayName = item.DisplayName.UserLocalizedLabel.Label;
                                    }
                                }

                                // Shows the lookup's Name, or an empty string when the reference
                                // carries no name.
                                var name = string.Empty;
                                if (outValue != null)
                                {
                                    if ((EntityReference)outValue != null && ((EntityReference)outValue).Name != null) { name = ((EntityReference)outValue).Name.ToString(); }                                    
                                }

                                // The parent account is fetched only when the settings prefer it.
                                // Tag takes its alvoria_url and Tag2 its telephone1, and each is
                                // set only if the account returns that field.
                                if (key == "parentaccountid" && ServerSettingsController.Instance.PreferParentAccount)
                                {
                                    this.RelatedEntity = null;
                                    var parentaccount = (EntityReference)outValue;
                                    if (parentaccount != null)
                                    {
                                        // Only alvoria_url and telephone1 are requested for the
                                        // account.
                                        this.RelatedEntity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(parentaccount.LogicalName, parentaccount.Id, new Microsoft.Xrm.Sdk.Query.ColumnSet("alvoria_url", "telephone1"));
                                        object x = null;
                                        RelatedEntity.Attributes.TryGetValue("alvoria_url", out x);
                                        if (x != null) { this.Tag = x; }
                                        object y = null;
                                        RelatedEntity.Attributes.TryGetValue("telephone1", out y);
                                        if (y != null) { this.Tag2 = y; }

                                        // Builds the account URL with the record's recipe: the
                                        // same server base, the account's relative template and,
                                        // unlike crmUrl, AppID alone without the CallOutAppID
                                        // preference.
                                        urlFromList2011 = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(parentaccount.LogicalName, parentaccount.Id);
                                        this.crmUrl_alternative = InitParameterExtensions2.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(UIController.Instance.ManagedConnection.InitParameters, ForceIfd) + urlFromList2011;

                                        var calloutAppID_alt = UIController.Instance.AppID;
                                        if (!string.IsNullOrEmpty(calloutAppID_alt))
                                        {
                                            if (calloutAppID_alt != Guid.Empty.ToString()) this.crmUrl_alternative += "&appid=" + calloutAppID_alt;
                                        }
                                    }
                                }

                                // The lookup row is added whether or not the parent account was
                                // fetched.
                                this.CrmValues.Add(new CrmAttributeValue { Key = key, Value = name, KeyDisplayName = keyDisplayName });
                            }
                            else if (re.Attributes[key] is Microsoft.Xrm.Sdk.OptionSetValue)
                            {
                                var keyDisplayName = key;
                                var attributes = Cache.GetAttributeListFromEntity(entity.LogicalName);
                                if (attributes != null)
                                {
                                    var item = attributes.Where(x => x.LogicalName == key.ToLower()).FirstOrDefault();
                                    if (item != null && item.DisplayName != null && item.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(item.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        keyDisplayName = item.DisplayName.UserLocalizedLabel.Label;
                                    }

                                    // The raw option number as text, for example "1"; it stays as
                                    // the value when no label is found.
                                    var keyValue = ((OptionSetValue)re.Attributes[key]).Value.ToString();

                                    // The cache key is "<entity>-<attribute>", for example
                                    // "lead-statuscode"; metadata is fetched only while that key
                                    // is missing.
                                    if (!UIController.OptionSetValuesDictionary.ContainsKey(entity.LogicalName + "-" + key))
                                    {
                                        var metaData = MetaDataManager.Instance.GetMetaData(UIController.Instance.ManagedConnection, false, false);
                                        if (metaData != null && metaData.Entities != null && metaData.Entities.Count > 0)
                                        {
                                            var entityMetadata = metaData.Entities.Where(x => x.LogicalName == entity.LogicalName).FirstOrDefault();
                                            if (entityMetadata != null)
                                            {
                                                var attributeMetadata = entityMetadata.AttributeOnDemand(metaData, key, EntityFilters.All);
                                                if (attributeMetadata != null)
                                                {
                                                    OptionMetadataCollection options = null;
                                                    // If the attribute is not an enum, the cast yields
                                                    // null and the member access throws; a duplicate
                                                    // option value or a missing label throws as well.
                                                    // Any of these is swallowed, nothing is cached, the
                                                    // raw number is shown, and the next record retries
                                                    // the lookup.
                                                    try
                                                    {
                                                        options = (attributeMetadata as EnumAttributeMetadata).OptionSet.Options;
                                                        if (options != null)
                                                        {
                                                            Dictionary<string, string> optionsValues = new Dictionary<string, string>();
                                                            foreach (var option in options)
                                                            {
                                                                //Value Label
                                                                optionsValues.Add(option.Value.ToString(), option.Label.UserLocalizedLabel.Label);
                                                            }
                                                            // The dictionary is static on UIController, so later
                                                            // records of the same entity, from either
                                                            // constructor, reuse these labels without another
                                                            // metadata call.
                                                            UIController.OptionSetValuesDictionary.Add(entity.LogicalName + "-" + key, optionsValues);
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                    // Maps the number to its label; for example, "1" becomes
                                    // "Active" when the cached options hold that pair, and unknown
                                    // numbers keep their digits.
                                    if (UIController.OptionSetValuesDictionary.ContainsKey(entity.LogicalName + "-" + key))
                                    {
                                        Dictionary<string, string> _list = UIController.OptionSetValuesDictionary[entity.LogicalName + "-" + key];
                                        if (_list != null)
                                        {
                                            string val = string.Empty;
                                            if (_list.TryGetValue(keyValue, out val))
                                            {
                                                keyValue = val;
                                            }
                                        }
                                    }
                                    this.CrmValues.Add(new CrmAttributeValue { Key = key, Value = keyValue, KeyDisplayName = keyDisplayName });
                                }
                            }
                            else if (re.Attributes[key] is DateTime)
                            {
                                var keyDisplayName = key;
                                var attributes = Cache.GetAttributeListFromEntity(entity.LogicalName);
                                if (attributes != null)
                                {
                                    var item = attributes.Where(x => x.LogicalName == key.ToLower()).FirstOrDefault();
                                    if (item != null && item.DisplayName != null && item.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(item.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        keyDisplayName = item.DisplayName.UserLocalizedLabel.Label;
                                    }

                                    // Formatted with the current culture's default date and time
                                    // pattern.
                                    var keyValue = ((DateTime)re.Attributes[key]).ToString();
                                    this.CrmValues.Add(new CrmAttributeValue { Key = key, Value = keyValue, KeyDisplayName = keyDisplayName });
                                }
                            }

                            // Every present column of any type lands in both parallel lists,
                            // including types with no CrmValues branch.
                            this.valueArray.Add(re.Attributes[key].ToString());
                            this.valueNameArray.Add(key);

                            // Uses the attribute's own ToString, so lookups and option sets appear
                            // here as that text, not as the resolved name or label kept in
                            // CrmValues.
                            this.AdditionalValue += key + ": " + re.Attributes[key].ToString() + " ||";
                        }
                        else
                        {
                            this.AdditionalValue += key + ": Not Available ||";
                        }
                    }

                    // Drops the last two characters of the final " ||"; for example, "name: A ||"
                    // becomes "name: A " with a trailing space. An empty summary, from no result
                    // fields, is left untouched.
                    if (this.AdditionalValue.Length > 2)
                    {
                        this.AdditionalValue = this.AdditionalValue.Substring(0, this.AdditionalValue.Length - 2);
                    }
                }
                else
                {
                    // A missing record raises ArgumentException and a missing search setting a
                    // general Exception, so callers can tell the two apart by type.
                    throw new ArgumentException("CrmMetaDataObject not created because there was no record found for the provided sourceIdentifier");
                }
            }
            else
            {
                throw new Exception("CrmMetaDataObject not created because there is no search setting for Entity "+ this.EntityObjectTypeName);
            }
        }

        /// <summary>
        /// Builds from an id and logical name without a retrieved Entity. Compared with the Entity
        /// constructor, it uses only AppID for the URL, maps strings but not ints, has no DateTime
        /// branch and never fetches the parent account, so Tag, Tag2, RelatedEntity and
        /// CrmUrlAlternative stay unset.
        /// </summary>
        public CrmMetaDataObject(Guid entityID, string entityLogicalName)
        {
            this.EntityGuid = entityID;
            this.EntityObjectTypeName = entityLogicalName;
            this.EntityObjectTypeCode = UIController.Instance.MetaData.GetEntityTypeCodeFromName(this.EntityObjectTypeName).Value;

            var urlFromList2011 = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(this.EntityObjectTypeName, this.EntityGuid);
            this.crmUrl = InitParameterExtensions2.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(UIController.Instance.ManagedConnection.InitParameters, ServerSettingsController.Instance.ForceIFD) + urlFromList2011;

            var calloutAppID = UIController.Instance.AppID;
            if (!string.IsNullOrEmpty(calloutAppID))
            {
                if (calloutAppID != Guid.Empty.ToString()) { this.crmUrl += "&appid=" + calloutAppID; }
            }

            try
            {
                this.iconID = (eCrmIconID)Enum.Parse(typeof(eCrmIconID), this.EntityObjectTypeName.ToLower());
            }
            catch { }

            var SearchSetting = EntitySearch.Instance.EntitySearchSettingsList.Where(x => x.CrmEntityType == EntityObjectTypeName).FirstOrDefault();

            if (SearchSetting != null)
            {
                var searchResultFields = SearchSetting.ResultFields.ToList();
                if (!searchResultFields.Contains(SearchSetting.Mainfield)) { searchResultFields.Add(SearchSetting.Mainfield); }

                var Re = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(this.entityName, EntityGuid, new Microsoft.Xrm.Sdk.Query.ColumnSet(searchResultFields.ToArray()));

                if (Re != null)
                {
                    this.PrimaryValue = EntityHelper.GetAttributeDisplayValue(Re, SearchSetting.Mainfield);
                    this.CrmValues = new List<CrmAttributeValue>();

                    foreach (var Key in SearchSetting.ResultFields)
                    {
                        if (Re.Attributes.Contains(Key))
                        {
                            // Only strings are mapped here; ints, dates and other unhandled types
                            // skip CrmValues but still reach the value lists and the summary
                            // below.
                            if (Re.Attributes.TryGetValue(Key, out object outValue) && outValue is string)
                            {
                                var keyDisplayName = Key;
                                var attributes = Cache.GetAttributeListFromEntity(entityLogicalName);
                                if (attributes != null)
                                {
                                    var item = attributes.Where(x => x.LogicalName == Key.ToLower()).FirstOrDefault();
                                    if (item != null && item.DisplayName != null && item.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(item.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        keyDisplayName = item.DisplayName.UserLocalizedLabel.Label;
                                    }
                                }
                                this.CrmValues.Add(new CrmAttributeValue { Key = Key, Value = outValue.ToString(), KeyDisplayName = keyDisplayName });
                            }
                            else if (Re.Attributes[Key] is Microsoft.Xrm.Sdk.EntityReference)
                            {
                                var keyDisplayName = Key;
                                var attributes = Cache.GetAttributeListFromEntity(entityLogicalName);
                                if (attributes != null)
                                {
                                    var item = attributes.Where(x => x.LogicalName == Key.ToLower()).FirstOrDefault();
                                    if (item != null && item.DisplayName != null && item.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(item.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        keyDisplayName = item.DisplayName.UserLocalizedLabel.Label;
                                    }
                                }

                                var name = string.Empty;
                                if (outValue != null)
                                {
                                    if ((EntityReference)outValue != null && ((EntityReference)outValue).Name != null) { name = ((EntityReference)outValue).Name.ToString(); }
                                }
                                this.CrmValues.Add(new CrmAttributeValue { Key = Key, Value = name, KeyDisplayName = keyDisplayName });
                            }
                            else if (Re.Attributes[Key] is Microsoft.Xrm.Sdk.OptionSetValue)
                            {
                                var keyDisplayName = Key;
                                var attributes = Cache.GetAttributeListFromEntity(entityLogicalName);
                                if (attributes != null)
                                {
                                    var item = attributes.Where(x => x.LogicalName == Key.ToLower()).FirstOrDefault();
                                    if (item != null && item.DisplayName != null && item.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(item.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        keyDisplayName = item.DisplayName.UserLocalizedLabel.Label;
                                    }

                                    var keyValue = ((OptionSetValue)Re.Attributes[Key]).Value.ToString();

                                    if (!UIController.OptionSetValuesDictionary.ContainsKey(entityLogicalName + "-" + Key))
                                    {
                                        var metaData = MetaDataManager.Instance.GetMetaData(UIController.Instance.ManagedConnection, false, false);
                                        if (metaData != null && metaData.Entities != null && metaData.Entities.Count > 0)
                                        {
                                            var entityMetadata = metaData.Entities.Where(x => x.LogicalName == entityLogicalName).FirstOrDefault();
                                            if (entityMetadata != null)
                                            {
                                                var attributeMetadata = entityMetadata.AttributeOnDemand(metaData, Key, EntityFilters.All);
                                                if (attributeMetadata != null)
                                                {
                                                    OptionMetadataCollection options = null;
                                                    try
                                                    {
                                                        options = (attributeMetadata as EnumAttributeMetadata).OptionSet.Options;
                                                        if (options != null)
                                                        {
                                                            Dictionary<string, string> optionsValues = new Dictionary<string, string>();
                                                            foreach (var option in options)
                                                            {
                                                                //Value Label
                                                                optionsValues.Add(option.Value.ToString(), option.Label.UserLocalizedLabel.Label);
                                                            }
                                                            UIController.OptionSetValuesDictionary.Add(entityLogicalName + "-" + Key, optionsValues);
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }
                                    if (UIController.OptionSetValuesDictionary.ContainsKey(entityLogicalName + "-" + Key))
                                    {
                                        Dictionary<String, String> _list = UIController.OptionSetValuesDictionary[entityLogicalName + "-" + Key];
                                        if (_list != null)
                                        {
                                            String val = String.Empty;
                                            if (_list.TryGetValue(keyValue, out val))
                                            {
                                                keyValue = val;
                                            }
                                        }
                                    }
                                    this.CrmValues.Add(new CrmAttributeValue { Key = Key, Value = keyValue, KeyDisplayName = keyDisplayName });
                                }
                            }

                            this.valueArray.Add(Re.Attributes[Key].ToString());
                            this.valueNameArray.Add(Key);

                            this.AdditionalValue += Key + ": " + Re.Attributes[Key].ToString() + " ||";
                        }
                        else
                        {
                            this.AdditionalValue += Key + ": Not Available ||";
                        }
                    }

                    if (this.AdditionalValue.Length > 2)
                    {
                        this.AdditionalValue = this.AdditionalValue.Substring(0, this.AdditionalValue.Length - 2);
                    }
                }
                else
                {
                    throw new ArgumentException("CrmMetaDataObject not created because there was no record found for the provided sourceIdentifier");
                }
            }
            else
            {
                throw new Exception("CrmMetaDataObject not created because there is no search setting for Entity " + this.EntityObjectTypeName);
            }
        }



        /// <summary>
        /// Null until a constructor finds the record, so objects made with the parameterless
        /// constructor return null here.
        /// </summary>
        public List<CrmAttributeValue> CrmValues { get => this.crmValues; set => this.crmValues = value; }
        public List<RelatedCrmRecords> RelatedCrmRecordsList
        {
            get
            {
                if (this.relatedCrmRecordsList == null)
                {
                    this.relatedCrmRecordsList = new List<RelatedCrmRecords>();
                }
                return this.relatedCrmRecordsList;
            }
            set
            {
                // The assignment is guarded, but the event below fires on every set, even when the
                // same list is assigned again.
                if (this.relatedCrmRecordsList != value)
                {
                    this.relatedCrmRecordsList = value;
                }
                // Handlers get the backing field, which after a null assignment stays null until
                // the getter next recreates it.
                if (this.AddedRelatedRecordsEvent != null)
                {
                    this.AddedRelatedRecordsEvent(this, this.relatedCrmRecordsList);
                }
            }
        }

        public void RaiseAddedRelatedCrmRecordsEvent()
        {
            if (this.AddedRelatedRecordsEvent != null)
            {
                // Each handler is invoked in subscription order; an exception in one stops those
                // after it. The backing field is passed, so handlers see null if the list was
                // never created.
                foreach (RelatedRecordsAddedDelegate rrad in this.AddedRelatedRecordsEvent.GetInvocationList())
                {
                    rrad(this, this.relatedCrmRecordsList);
                }
            }
        }

        public List<List<CrmAttributeValue>> RelatedCases
        {
            get
            {
                return this.relatedCases;
            }
            set
            {
                if (this.relatedCases != value)
                {
                    this.relatedCases = value;
                }
            }
        }

        public override String CrmUrl
        {
            get
            {
                return this.crmUrl;
            }
            set
            {
                this.crmUrl = value;
            }
        }

        public String CrmUrlAlternative
        {
            get
            {
                return this.crmUrl_alternative;
            }
            set
            {
                this.crmUrl_alternative = value;
            }
        }

        public eCrmIconID CrmIconID
        {
            get
            {
                return this.iconID;
            }
        }

        /// <summary>
        /// Overrides the base property so the value lives in entityName, which the constructors
        /// then use as the entity to retrieve.
        /// </summary>
        public override String EntityObjectTypeName
        {
            get
            {
                return this.entityName;
            }
            set
            {
                this.entityName = value;
            }
        }

        /// <summary>
        /// Filled by the Entity constructor from the parent account's alvoria_url and telephone1
        /// when those are returned; otherwise null.
        /// </summary>
        public object Tag { get; set; }
        public object Tag2 { get; set; }

        /// <summary>
        /// Returns UIController's size as text, or "14" if reading it throws.
        /// </summary>
        public string DisplayValueFontSize
        {
            get
            {
                string fontSize;
                try
                {
                    int roFontSize = UIController.Instance.DisplayValueFontSize;
                    fontSize = roFontSize.ToString();
                }
                catch { fontSize = "14"; }
                return fontSize;
            }
        }

        public String AdditionalValue
        {
            get
            {
                return this.additionalInfo;
            }
            set
            {
                this.additionalInfo = value;
            }
        }

        /// <summary>
        /// The getter joins the stored values with no separator; for example, "A" and "B" give
        /// "AB". The setter splits on a single '|' and appends without clearing, so "a||b" adds
        /// "a", "" and "b", and valueNameArray is not touched.
        /// </summary>
        public String ValueList
        {
            get
            {
                string tmp = string.Empty;

                for (int i = 0; i < this.valueArray.Count; i++)
                {
                    tmp += this.valueArray[i].ToString();
                }

                return tmp;
            }
            set
            {
                string[] tmp = value.Split(new char[] { '|' });

                for (int i = 0; i < tmp.Length; i++)
                {
                    this.valueArray.Add(tmp[i]);
                }
            }
        }

        public ArrayList ValueListArray
        {
            get
            {
                return this.valueArray;
            }
        }

        public ArrayList ValueNameListArray
        {
            get
            {
                return this.valueNameArray;
            }
        }

        /// <summary>
        /// The getter appends " || " after each name; for example, fullname and telephone1 give
        /// "fullname || telephone1 || ". The setter splits on a single '|' and appends to the
        /// existing names, so "x || y" adds "x ", "" and " y".
        /// </summary>
        public String ValueNameList
        {
            get
            {
                string tmp = string.Empty;

                for (int i = 0; i < this.valueNameArray.Count; i++)
                {
                    tmp = tmp + this.valueNameArray[i].ToString() + " || ";
                }

                return tmp;
            }
            set
            {
                string[] tmp = value.Split(new char[] { '|' });

                for (int i = 0; i < tmp.Length; i++)
                {
                    this.valueNameArray.Add(tmp[i]);
                }
            }
        }

        /// <summary>
        /// Holds the parent account retrieved by the Entity constructor; null otherwise.
        /// </summary>
        private Entity Entity_relatedEntity;

        public Entity RelatedEntity { get => Entity_relatedEntity; private set => Entity_relatedEntity = value; }

        /// <summary>
        /// Returns the parent-account URL once, with its "appid={GUID}" placeholder replaced, when
        /// that placeholder is present. Otherwise it builds this record's open URL fresh from the
        /// server base and relative template, without the app id suffix that crmUrl carries; an
        /// alternative without the placeholder is ignored and kept.
        /// </summary>
        public string GetOpenUrlFromMetaDataObject()
        {            
            if (!string.IsNullOrEmpty(this.CrmUrlAlternative))
            {
                if (this.crmUrl_alternative.Contains("appid={GUID}"))
                {
                    // For example, "...appid={GUID}" becomes
                    // "...appid=<EntityGuid>&extraqs=%3f%26appid=", using this record's own id.
                    // Clearing the alternative afterwards makes every later call fall through to
                    // the record URL.
                    var fixedUrl = this.CrmUrlAlternative.Replace("appid={GUID}", "appid=" + this.EntityGuid.ToString() + "&extraqs=%3f%26appid=");
                    this.CrmUrlAlternative = null;
                    return fixedUrl;
                }
            }

            var ForceIfd = ServerSettingsController.Instance.ForceIFD;
            // Recomputed on each call, so changes to server settings or ForceIFD since
            // construction are picked up.
            var url = InitParameterExtensions2.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(UIController.Instance.ManagedConnection.InitParameters, ForceIfd) + UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(this.EntityObjectTypeName, EntityGuid);

            this.uiController.DebugMsg("CrmMetaDataObject URL: " + url);

            return url;
        }

        /// <summary>
        /// Uses no instance state: it resolves the contact entry of the URL list, called without a
        /// record id, against the managed connection and adds the call number as the telephone1
        /// parameter.
        /// </summary>
        public string GetNewContactUrlFromMDO(string callNumber)
        {
            var url = Url.CreateUrlFromRelativeSource(UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("contact"), UIController.Instance.ManagedConnection);
            url.Parameters.Add("telephone1", callNumber);
            return url.ToString();
        }

        /// <summary>
        /// Same recipe as GetNewContactUrlFromMDO, with the account entry of the URL list.
        /// </summary>
        public string GetNewAccountUrlFromMDO(string callNumber)
        {
            var url = Url.CreateUrlFromRelativeSource(UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("account"), UIController.Instance.ManagedConnection);
            url.Parameters.Add("telephone1", callNumber);
            return url.ToString();
        }

        /// <summary>
        /// Same recipe as GetNewContactUrlFromMDO, with the lead entry of the URL list.
        /// </summary>
        public string GetNewLeadUrlFromMDO(string callNumber)
        {
            var url = Url.CreateUrlFromRelativeSource(UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("lead"), UIController.Instance.ManagedConnection);
            url.Parameters.Add("telephone1", callNumber);
            return url.ToString();
        }

    }
}
