/*
 * Builds a display model for one CRM record from an Entity. The constructor resolves the type
 * code, an open URL and an icon. It then looks up the entity type's search setting and re-reads
 * the record with that setting's result fields plus its main field. From that it fills the primary
 * value, the typed values, parallel raw value and name lists, and a multi-line summary.
 * Construction throws when no search setting exists for the type or the retrieve returns null. The
 * URL methods read UIController.Instance and ServerSettingsController.Instance at call time, and
 * the three new-record URL methods read no instance state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CTIWPFControls;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.PluginInterfaces;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.DAL;

namespace CTIWPFControls.Model
{
    /// <summary>
    /// represents the metadata of one single CRM record
    ///  </summary>
    public class CrmMetaDataObject : BaseMetaDataObject
    {
        /// <summary>
        ///  represents the Crm Object icons
        /// </summary>
        public enum eCrmIconID
        {
            /// <summary>
            /// Member names match lowercased entity logical names, because the constructor parses
            /// the lowercased logical name into this enum; any other type stays custom.
            /// </summary>
            account = 7,
            contact = 8,
            phonecall = 9,
            lead = 10,
            custom = 11
        }

        private string _entityObjectTypeName = string.Empty;
        private string _additionalValue = string.Empty;

        /// <summary>
        /// Cached singleton used only for the debug message in GetOpenUrlFromMetaDataObject; the
        /// constructor and the URL builders call UIController.Instance directly.
        /// </summary>
        private UIController _uiController = UIController.Instance;

        /// <summary>
        /// list of values
        /// </summary>

        private List<CrmAttributeValue> _crmValue;
        /// <summary>
        /// Filled by the constructor only with string, int and EntityReference attributes, each
        /// with a display label; attributes of other types appear only in the raw lists and
        /// AdditionalValue.
        /// </summary>
        public List<CrmAttributeValue> CrmValues
        {
            get
            {
                return this._crmValue;
            }
            set
            {
                this._crmValue = value;
            }
        }

        /// <summary>
        /// CRM url
        /// </summary>
        private string _crmUrl = string.Empty;

        /// <summary>
        /// Computed once in the constructor, so it keeps the ForceIFD setting of that moment;
        /// GetOpenUrlFromMetaDataObject rebuilds the same URL with the current setting.
        /// </summary>
        public string CrmUrl
        {
            get { return this._crmUrl; }
        }
        /// <summary>
        /// Raw ToString of each retrieved attribute, index-aligned with _valueNameList when filled
        /// by the constructor; the pipe-splitting setters below append to each list independently
        /// and can break that alignment.
        /// </summary>
        private ArrayList _valueList = new ArrayList();

        /// <summary>
        /// list of names attributes
        /// </summary>
        private ArrayList _valueNameList = new ArrayList();


        /// <summary>
        /// Stays custom unless the constructor's Enum.Parse succeeds.
        /// </summary>
        private eCrmIconID _crmIconID = eCrmIconID.custom;

        public eCrmIconID CrmIconID
        {
            get
            {
                return _crmIconID;
            }
        }

        /// <summary>
        /// current CRM entity object type name
        /// </summary>
        public string EntityObjectTypeName
        {
            get { return this._entityObjectTypeName; }
            set { this._entityObjectTypeName = value; }
        }

        object _tag;
        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        object _tag2;
        public object Tag2
        {
            get { return _tag2; }
            set { _tag2 = value; }
        }


        public string AdditionalValue
        {
            get { return this._additionalValue; }
            set { this._additionalValue = value; }
        }

        /// <summary>
        /// returns all values as one concatenated string; a value set here is split at | and added
        /// </summary>
        public string ValueList
        {
            set
            {
                string[] arrayValues;
                // The setter appends rather than replaces: setting "a|b" and then "c" leaves three
                // entries, and an empty string adds one empty entry.
                arrayValues = value.Split(new char[] { '|' });
                for (int i = 0; i < arrayValues.Length; i++)
                {
                    _valueList.Add(arrayValues[i]);
                }
            }
            get
            {
                string valList = string.Empty;

                for (int i = 0; i < _valueList.Count; i++)
                {
                    // Joined with no separator, so entries "a" and "b" read back as "ab", and the
                    // split cannot be reversed.
                    valList = valList + _valueList[i].ToString();
                }

                return valList;
            }
        }

        /// <summary>
        /// Return a list of datavalues
        /// </summary>
        public ArrayList ValueListArray
        {
            get
            {
                return _valueList;
            }
        }

        /// <summary>
        /// Return a list of Names of datavalues
        /// </summary>
        public ArrayList ValueNameListArray
        {
            get
            {
                return _valueNameList;
            }
        }

        public string ValueNameList
        {
            set
            {
                string[] arrayValues;
                arrayValues = value.Split(new char[] { '|' });
                for (int i = 0; i < arrayValues.Length; i++)
                {
                    _valueNameList.Add(arrayValues[i]);
                }
            }
            get
            {
                string valList = string.Empty;

                for (int i = 0; i < _valueNameList.Count; i++)
                {
                    // Each name is followed by a carriage return, so "x|y" reads back as "x\ry\r".
                    valList = valList + _valueNameList[i].ToString() + "\r";
                }

                return valList;
            }
        }

        /// <summary>
        /// constructor of CrmMetaDataObject from a CRM entity.
        /// </summary>
        /// <param name="entity">CRM entity</param>
        public CrmMetaDataObject(Entity entity)
        {
            this.EntityGuid = entity.Id;
            this.EntityObjectTypeName = entity.LogicalName;
            // Takes .Value of the type code lookup for this logical name.
            this.EntityObjectTypeCode = UIController.Instance.MetaData.GetEntityTypeCodeFromName(this.EntityObjectTypeName).Value;

            string relativeOpenUrl = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(this.EntityObjectTypeName, this.EntityGuid);
            // ForceIFD is passed to the server-name resolution, which decides the host part
            // prefixed to the relative open URL.
            bool isIFD = ServerSettingsController.Instance.ForceIFD;

            this._crmUrl = UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(isIFD) + relativeOpenUrl;

            try
            {
                // Enum.Parse throws for names outside the enum; the empty catch keeps the default
                // custom icon in that case.
                this._crmIconID = (eCrmIconID)Enum.Parse(typeof(eCrmIconID), (this.EntityObjectTypeName).ToLower());
            }
            catch
            {
                // no icon id found, set ID custom
            }

            // Matches the logical name exactly against each setting's CrmEntityType and takes the
            // first hit.
            EntitySearchSetting searchSetting = EntitySearch.Instance.EntitySearchSettingsList.Where(m => m.CrmEntityType == this.EntityObjectTypeName).FirstOrDefault();

            if (searchSetting != null)
            {
                //get main field of entity
                List<string> searchSettingResultFields = searchSetting.ResultFields.ToList();
                // The main field is added to the requested columns only when it is missing, so it
                // is never requested twice, and the setting's own ResultFields list is not
                // changed.
                if (!searchSettingResultFields.Contains(searchSetting.Mainfield))
                {
                    searchSettingResultFields.Add(searchSetting.Mainfield);
                }
                // Re-reads the record from the server with only these columns, so values come from
                // this retrieve, not from the passed entity's attributes.
                Entity resultEnt = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(this._entityObjectTypeName, this.EntityGuid, new ColumnSet(searchSettingResultFields.ToArray()));

                if (resultEnt != null)
                {
                    // get primary value
                    if (resultEnt.Attributes.Contains(searchSetting.Mainfield))
                    {
                        this.PrimaryValue = resultEnt.Attributes[searchSetting.Mainfield].ToString();
                    }
                    else
                    {
                        // A missing main field still yields a visible placeholder primary value
                        // instead of leaving it unset.
                        this.PrimaryValue = "X{'" + searchSetting.Mainfield + "' could not be found}X";
                    }

                    this._crmValue = new List<CrmAttributeValue>();

                    // Iterates the setting's ResultFields, not the extended column list, so the
                    // main field shows up in the value lists only if the setting lists it there.
                    foreach (string attribute in searchSetting.ResultFields)
                    {
                        if (resultEnt.Attributes.Contains(attribute))
                        {
                            object attributeValue = resultEnt.Attributes[attribute];
                            // Only string and int values go into CrmValues as text; other value
                            // types skip both branches but still reach the raw lists below.
                            if (attributeValue is string || attributeValue is int)
                            {
                                string attributeDisplayName = attribute;
                                // The display label comes from cached attribute metadata; when the
                                // cache has no list, no matching attribute or a blank user label,
                                // the logical name is kept as the label.
                                AttributeMetadata[] attributeList = Cache.GetAttributeListFromEntity(entity.LogicalName);
                                if (attributeList != null)
                                {
                                    AttributeMetadata searchAttribute = attributeList.Where(a => a.LogicalName == attribute).FirstOrDefault();

                                    if (searchAttribute != null && searchAttribute.DisplayName != null && searchAttribute.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(searchAttribute.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        attributeDisplayName = searchAttribute.DisplayName.UserLocalizedLabel.Label;
                                    }
                                }

                                this._crmValue.Add(new CrmAttributeValue()
                                {
                                    Key = attribute,
                                    Value = attributeValue.ToString(),
                                    KeyDisplayName = attributeDisplayName
                                });
                            }
                            else if (resultEnt.Attributes[attribute] is EntityReference)
                            {
                                string attributeDisplayName = attribute;
                                AttributeMetadata[] attributeList = Cache.GetAttributeListFromEntity(entity.LogicalName);
                                if (attributeList != null)
                                {
                                    AttributeMetadata searchAttribute = attributeList.Where(a => a.LogicalName == attribute).FirstOrDefault();

                                    if (searchAttribute != null && searchAttribute.DisplayName != null && searchAttribute.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(searchAttribute.DisplayName.UserLocalizedLabel.Label))
                                    {
                                        attributeDisplayName = searchAttribute.DisplayName.UserLocalizedLabel.Label;
                                    }
                                }

                                this._crmValue.Add(new CrmAttributeValue()
                                {
                                    Key = attribute,
                                    Value = ((EntityReference)attributeValue).Name ?? string.Empty,
                                    KeyDisplayName = attributeDisplayName
                                });
                            }

                            // Runs for every attribute present in the result, whatever its type,
                            // so the raw value and name lists stay index-aligned with each other
                            // but not with CrmValues.
                            this._valueList.Add(resultEnt.Attributes[attribute].ToString());
                            this._valueNameList.Add(attribute);

                            // Adds one "name: value" line per found attribute; for fields a and b
                            // the summary reads "a: 1", line break, "b: 2", line break before
                            // trimming.
                            this.AdditionalValue += attribute + ": " + resultEnt.Attributes[attribute].ToString() + @"
";
                        }
                        else
                        {
                            // Missing attributes still get a placeholder line, so the summary
                            // lists every configured result field.
                            this.AdditionalValue += attribute + @":X{could not be found}X
";
                        }
                    }

                    if (this.AdditionalValue.Length > 2)
                    {
                        // Removes the last two characters, the CR LF break after the final entry;
                        // a summary of two characters or fewer is left as is.
                        this.AdditionalValue = this.AdditionalValue.Substring(0, this.AdditionalValue.Length - 2);
                    }
                }
                else
                {
                    // record is known probably deleted
                    throw new ArgumentException("X{Deleted}X");
                }
            }
            else
            {
                // A type with no configured search setting cannot be displayed, so construction
                // fails and the record is not retrieved.
                throw new Exception("X{no Searchsettings loaded could not find }X" + this.EntityObjectTypeName);
            }
        }

        /// <summary>
        /// returns the CRM url from the CrmMetaDataObject
        /// </summary>
        /// <returns></returns>
        public string GetOpenUrlFromMetaDataObject()
        {
            string ret = string.Empty;

            bool isIFD = ServerSettingsController.Instance.ForceIFD;

            // Same composition as the constructor's CrmUrl, but ForceIFD and the server name are
            // read now, so the result can differ from CrmUrl after settings change.
            ret = UIController.Instance.ManagedConnection.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(isIFD) + UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(this.EntityObjectTypeName, this.EntityGuid);

            this._uiController.DebugMsg("X{url from CrmMetaDataObject}X" + ret);

            return ret;
        }


        /// <summary>
        /// Returns url to create a new contact in CRM with the given callNumber
        /// </summary>
        /// <param name="callNumber"></param>
        /// <returns></returns>
        public string GetNewContactUrlFromMDO(string callNumber)
        {
            // Uses the relative URL overload without a record id for a new contact form, built
            // against the current managed connection.
            Url u = Url.CreateUrlFromRelativeSource(UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("contact"), UIController.Instance.ManagedConnection, false);
            // The call number is prefilled as the mobilephone query parameter.
            u.Parameters.Add("mobilephone", callNumber);

            return u.ToString();
        }


        /// <summary>
        /// Returns url to create a new account in CRM with the given callNumber
        /// </summary>
        /// <param name="callNumber"></param>
        /// <returns></returns>
        public string GetNewAccountUrlFromMDO(string callNumber)
        {
            // Same pattern as GetNewContactUrlFromMDO but for a new account form, again prefilling
            // mobilephone with the call number.
            Url u = Url.CreateUrlFromRelativeSource(UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("account"), UIController.Instance.ManagedConnection, false);
            u.Parameters.Add("mobilephone", callNumber);

            return u.ToString();
        }


        /// <summary>
        /// Returns url to create a new lead in CRM with the given callNumber
        /// </summary>
        /// <param name="callNumber"></param>
        /// <returns></returns>
        public string GetNewLeadUrlFromMDO(string callNumber)
        {
            // Same pattern for a new lead form, also prefilling mobilephone with the call number.
            Url u = Url.CreateUrlFromRelativeSource(UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011("lead"), UIController.Instance.ManagedConnection, false);
            u.Parameters.Add("mobilephone", callNumber);

            return u.ToString();
        }
    }

}
