/*
 * Wraps one CRM record reference and fills itself with display data pulled through the connection
 * held by UIController. The EntityReference constructor sets the id, logical name and type code,
 * builds the record's open URL into both CrmUrl and PhoneCallURL (adding the app id when one is
 * set), and maps the logical name to an icon. ReadDetailsFromCRM and ReadPhoneFieldsFromCRM each
 * find the EntitySearchSetting whose CrmEntityType equals EntityObjectTypeName. They retrieve only
 * that setting's columns and add to the value lists, CrmValues, AdditionalValue or
 * RichPhoneNumbersList. The constructor and both read methods share one Debugger pattern: an
 * exception is rethrown only when Debugger.ThrowOnException is set, so otherwise a failed call
 * returns quietly and leaves the object partly filled.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Models;
using System.Windows;
using ALVORIA.CrmDataProvider.Helper;
using System.Windows.Interop;

namespace NorreVio.Classes.ModelPDL
{
    public class CrmMetaDataObject : BaseMetaDataObject
    {
        #region Private_Members
        /// <summary>
        /// Set by the constructor or the setter; both read methods use it as the key for the
        /// search-setting lookup and as the entity name passed to Retrieve, so it must be set
        /// before they are called.
        /// </summary>
        private string EntityObjectTypeNamePrivate = string.Empty;
        /// <summary>
        /// Raw attribute values kept as strings, added by the ValueList setter and by
        /// ReadDetailsFromCRM; nothing clears it, so repeated calls keep appending.
        /// </summary>
        private ArrayList ValueListPrivate = new ArrayList();
        /// <summary>
        /// Names matching ValueListPrivate; ReadDetailsFromCRM adds to both lists together, so the
        /// same index refers to the same attribute, but the two setters can add unequal counts and
        /// break that pairing.
        /// </summary>
        private ArrayList ValueNameListPrivate = new ArrayList();
        private object TagPrivate = null;
        private object Tag2Private = null;
        /// <summary>
        /// Stays custom when the constructor cannot parse the logical name into this enum.
        /// </summary>
        private eCrmIconID eCrmIconIDPrivate = eCrmIconID.custom;
        private string eCrmUrlPrivate = string.Empty;
        /// <summary>
        /// Filled only by ReadPhoneFieldsFromCRM; being an ObservableCollection, every Add raises a
        /// collection-changed notification.
        /// </summary>
        private ObservableCollection<CrmPhoneNumber> eRichPhoneNumbers = new ObservableCollection<CrmPhoneNumber>();
        /// <summary>
        /// Null until ReadDetailsFromCRM or the CrmValues setter assigns it, so callers must allow
        /// for null.
        /// </summary>
        private List<CrmAttributeValue> eCrmAttributeValuesList;
        /// <summary>
        /// must be here because used during deserialization of initial configuration in "Manage List"
        /// </summary>
        public CrmMetaDataObject()
        {

        }
        /// <summary>
        /// Needs a non-null EntityReference; a null one throws inside the try, is handled by the
        /// catch, and leaves every field at its default.
        /// </summary>
        [MethodName("CrmMetaDataObject")]
        public CrmMetaDataObject(
            EntityReference entity
            )
        {

            // myDebugger stays null when debugging is off, which is why each later use checks both
            // DebuggingIsActive and null.
            IDebugger myDebugger = null;
            if (Debugger.DebuggingIsActive)
                myDebugger = Debugger.UserDebugger.StartMemberDebugging(MethodBase.GetCurrentMethod(), null);
            try
            {
                EntityGuid = entity.Id;

                EntityObjectTypeName = entity.LogicalName;

                // Any failure from here on skips the remaining steps, so CrmUrl stays empty and
                // the icon stays custom.
                EntityObjectTypeCode = UIController.Instance.MetaData.GetEntityTypeCodeFromName(EntityObjectTypeName).Value;

                bool useHttps = false;
                string relativeEntityLink = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(EntityObjectTypeName, EntityGuid);
                // The false above is always replaced here, so the URL scheme follows the server's
                // ForceIFD setting.
                useHttps = ServerSettingsController.Instance.ForceIFD;
                // Base server address plus the record's relative open link; the same two lookups
                // are made again for PhoneCallURL.
                eCrmUrlPrivate = InitParameterExtensions2.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(
                    UIController.Instance.ManagedConnection.InitParameters,
                    useHttps
                    ) + relativeEntityLink;

                PhoneCallURL = InitParameterExtensions2.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(
                    UIController.Instance.ManagedConnection.InitParameters,
                    useHttps
                    ) + UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(EntityObjectTypeName, EntityGuid);


                string appId = UIController.Instance.AppID;
                // Skips a null, empty or all-zero GUID app id; with app id "abc" both URLs end in
                // "&appid=abc".
                if (!string.IsNullOrEmpty(appId) && appId != Guid.Empty.ToString())
                {
                    eCrmUrlPrivate += "&appid=" + appId;
                    PhoneCallURL += "&appid=" + appId;
                }

                try
                {
                    // Enum.Parse matches names case-sensitively, so lower-casing lets "Account"
                    // become account (7); a name not in the enum throws, the empty catch swallows
                    // it, and the icon stays custom (11).
                    eCrmIconIDPrivate = (eCrmIconID)Enum.Parse(typeof(eCrmIconID), EntityObjectTypeName.ToLower());
                }
                catch
                {

                }
                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.Information("OK");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && myDebugger != null)
                {
                    myDebugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                        myDebugger.InnerError(innerException);
                    myDebugger.LastException = ex;
                }
                // With ThrowOnException set the exception leaves the constructor and "NOK" is
                // never logged; otherwise it is swallowed and a partly built object is returned.
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.Information("NOK");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.StopMemberDebugging();
            }
        }
        #endregion

        #region Public_Members
        /// <summary>
        /// Exposes the same instance that ReadPhoneFieldsFromCRM adds to, so later reads appear in
        /// it.
        /// </summary>
        public ObservableCollection<CrmPhoneNumber> RichPhoneNumbersList
        {
            get
            {

                return eRichPhoneNumbers;
            }
        }
        public List<CrmAttributeValue> CrmValues
        {
            get
            {
                return eCrmAttributeValuesList;
            }
            set
            {
                eCrmAttributeValuesList = value;
            }
        }
        public string CrmUrl
        {
            get
            {

                return eCrmUrlPrivate;
            }
        }
        public eCrmIconID CrmIconID
        {
            get
            {

                return eCrmIconIDPrivate;
            }
        }
        public string EntityObjectTypeName
        {
            get
            {

                return EntityObjectTypeNamePrivate;
            }
            set
            {
                EntityObjectTypeNamePrivate = value;
            }
        }
        public object Tag
        {
            get
            {
                return TagPrivate;
            }
            set
            {
                TagPrivate = value;
            }
        }
        public object Tag2
        {
            get
            {
                return Tag2Private;
            }
            set
            {
                Tag2Private = value;
            }
        }
        public string AdditionalValue
        {
            get;set;
            
        } = string.Empty;
        /// <summary>
        /// The getter joins the stored values with no separator, so setting "a|b" and then reading
        /// gives "ab".
        /// </summary>
        public string ValueList
        {
            get
            {
                string result = string.Empty;
                for (int i = 0; i < ValueListPrivate.Count; i++)
                {
                    result = result + ValueListPrivate[i].ToString();
                }
                return result;
            }

            set
            {
                // Appends rather than replaces, so a second assignment adds to the earlier values;
                // a null value throws on Split.
                string[] values = value.Split(new char[1] { '|' });
                for (int i = 0; i < values.Length; i++)
                {
                    ValueListPrivate.Add(values[i]);
                }
            }
        }
        public ArrayList ValueListArray
        {
            get
            {

                return ValueListPrivate;

            }
        }
        public ArrayList ValueNameListArray
        {
            get
            {

                return ValueNameListPrivate;

            }
        }
        public string ValueNameList
        {
            get
            {
                string result = string.Empty;
                for (int i = 0; i < ValueNameListPrivate.Count; i++)
                {
                    // Each name, the last included, is followed by "&nbsp;": names "a" and "b"
                    // read as "a&nbsp;b&nbsp;".
                    result = result + ValueNameListPrivate[i].ToString() + "&nbsp;";
                }
                return result;
            }

            set
            {
                // Same appending split on '|' as the ValueList setter.
                string[] values = value.Split(new char[1] { '|' });
                for (int i = 0; i < values.Length; i++)
                {
                    ValueNameListPrivate.Add(values[i]);
                }
            }
        }
        #endregion
        #region EntityMethods
        /// <summary>
        /// Loads the setting's ResultFields (and Mainfield) for this record, sets PrimaryValue,
        /// replaces CrmValues, and appends to the value lists and AdditionalValue; EntityGuid and
        /// EntityObjectTypeName must already be set.
        /// </summary>
        [MethodName("ReadDetailsFromCrm")]
        public void ReadDetailsFromCRM()
        {
            IDebugger myDebugger = null;
            if (Debugger.DebuggingIsActive)
                myDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging(MethodBase.GetCurrentMethod(), null);
            try
            {
                EntitySearchSetting crmMetaStyleSearch = EntitySearch.Instance.EntitySearchSettingsList.Where(a => a.CrmEntityType == EntityObjectTypeName).FirstOrDefault();

                if (crmMetaStyleSearch != null)
                {
                    // Copied into a new list so adding Mainfield below does not change the shared
                    // setting's ResultFields.
                    List<string> retrievedAttributeList = crmMetaStyleSearch.ResultFields.ToList();

                    if (!retrievedAttributeList.Contains(crmMetaStyleSearch.Mainfield))
                        retrievedAttributeList.Add(crmMetaStyleSearch.Mainfield);

                    Entity crmData = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(EntityObjectTypeName, EntityGuid, new ColumnSet(retrievedAttributeList.ToArray()));

                    if (crmData != null)
                    {
                        if (crmData.Attributes.Contains(crmMetaStyleSearch.Mainfield))
                            PrimaryValue = crmData.Attributes[crmMetaStyleSearch.Mainfield].ToString();
                        else
                            PrimaryValue = "[empty" + crmMetaStyleSearch.Mainfield + "]";


                        // Only CrmValues starts fresh on each call; the value lists and
                        // AdditionalValue keep what earlier calls added.
                        CrmValues = new List<CrmAttributeValue>();
                        foreach (string crmAttributeName in crmMetaStyleSearch.ResultFields)
                        {
                            if (crmData.Attributes.Contains(crmAttributeName))
                            {
                                // Only string and EntityReference attributes go into CrmValues;
                                // other types are left out of it but still reach the value lists
                                // and AdditionalValue through ToString below.
                                if (crmData.Attributes.TryGetValue(crmAttributeName, out var attributeValue) && attributeValue is String)
                                {
                                    var someValueText = crmAttributeName;
                                    // The label falls back to the logical name when the metadata,
                                    // the attribute, its localized label or the label text is
                                    // missing or blank.
                                    var attributeMetadatas = Cache.GetAttributeListFromEntity(EntityObjectTypeName);
                                    if (attributeMetadatas != null)
                                    {
                                        var attribute = attributeMetadatas.FirstOrDefault(a => a.LogicalName == crmAttributeName);
                                        if (attribute != null && attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(attribute.DisplayName.UserLocalizedLabel.Label))
                                            someValueText = attribute.DisplayName.UserLocalizedLabel.Label;
                                    }
                                    CrmValues.Add(
                                        new CrmAttributeValue()
                                        {
                                            Key = crmAttributeName,
                                            Value = attributeValue.ToString(),
                                            KeyDisplayName = someValueText
                                        }
                                    );
                                }
                                else if (crmData.Attributes[crmAttributeName] is EntityReference)
                                {

                                    var someValueText = crmAttributeName;
                                    var attributeMetadatas = Cache.GetAttributeListFromEntity(EntityObjectTypeName);
                                    if (attributeMetadatas != null)
                                    {
                                        var attribute = attributeMetadatas.FirstOrDefault(a => a.LogicalName == crmAttributeName);
                                        if (attribute != null && attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(attribute.DisplayName.UserLocalizedLabel.Label))
                                            someValueText = attribute.DisplayName.UserLocalizedLabel.Label;
                                    }

                                    CrmValues.Add(
                                        new CrmAttributeValue()
                                        {
                                            Key = crmAttributeName,
                                            Value = ((EntityReference)attributeValue).Name ?? string.Empty,
                                            KeyDisplayName = someValueText
                                        }
                                    );
                                }
                                ValueListPrivate.Add(crmData.Attributes[crmAttributeName].ToString());
                                ValueNameListPrivate.Add(crmAttributeName);
                                // Each present attribute adds "name $_EQUALS_$ value, ", e.g.
                                // "city $_EQUALS_$ Oslo, ".
                                AdditionalValue = AdditionalValue + crmAttributeName + " $_EQUALS_$ " + crmData.Attributes[crmAttributeName].ToString() + ", ";
                            }
                            else
                            {
                                // An attribute absent from the returned record is still listed,
                                // marked "[ERROR]".
                                AdditionalValue = AdditionalValue + crmAttributeName + " [ERROR], ";
                            }
                        }
                        // Removes the trailing ", ": "city $_EQUALS_$ Oslo, zip [ERROR], " becomes
                        // "city $_EQUALS_$ Oslo, zip [ERROR]"; the length check skips an empty
                        // string.
                        if (AdditionalValue.Length > 2)
                            AdditionalValue = AdditionalValue.Substring(0, AdditionalValue.Length - 2);
                    }
                    else
                        throw new ArgumentException("No Entity found");
                }
                else
                    throw new Exception("No entity Search setting found for entity " + EntityObjectTypeName);

                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.Information("OK");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && myDebugger != null)
                {
                    myDebugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                        myDebugger.InnerError(innerException);
                    myDebugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.Information("NOK");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Reads the setting's SearchFields, not its ResultFields, and turns each string value into
        /// a CrmPhoneNumber ready for a call; a null retrieve result adds nothing and raises no
        /// error.
        /// </summary>
        [MethodName("ReadPhoneFieldsFromCRM")]
        public void ReadPhoneFieldsFromCRM()
        {
            IDebugger myDebugger = null;
            if (Debugger.DebuggingIsActive)
                myDebugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging(MethodBase.GetCurrentMethod(), null);
            try
            {
                EntitySearchSetting crmMetaStyleSearch = EntitySearch.Instance.EntitySearchSettingsList.Where(a => a.CrmEntityType == EntityObjectTypeName).FirstOrDefault();

                if (crmMetaStyleSearch != null)
                {
                    List<string> retrievedAttributeList = crmMetaStyleSearch.SearchFields.ToList();

                    Entity crmData = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(EntityObjectTypeName, EntityGuid, new ColumnSet(retrievedAttributeList.ToArray()));

                    if (crmData != null)
                    {
                        foreach (string phoneAttributeName in crmMetaStyleSearch.SearchFields)
                        {
                            // Non-string values are skipped, so only text fields become phone
                            // numbers.
                            if (crmData.Attributes.Contains(phoneAttributeName) && crmData.Attributes.TryGetValue(phoneAttributeName, out var attributeValue) && attributeValue is String)
                            {
                                var someValueText = phoneAttributeName;
                                var attributeMetadatas = Cache.GetAttributeListFromEntity(EntityObjectTypeName);
                                if (attributeMetadatas != null)
                                {
                                    var attribute = attributeMetadatas.FirstOrDefault(a => a.LogicalName == phoneAttributeName);
                                    if (attribute != null && attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null && !string.IsNullOrWhiteSpace(attribute.DisplayName.UserLocalizedLabel.Label))
                                        someValueText = attribute.DisplayName.UserLocalizedLabel.Label;
                                }
                                // Duplicates are checked by display label, not logical name, so
                                // calling again adds nothing new, and two fields sharing a label
                                // keep only the first one met.
                                if (RichPhoneNumbersList.ToList().FindAll(p => p.CrmAttributeName == someValueText).Count == 0)
                                    RichPhoneNumbersList.Add(
                                        new CrmPhoneNumber()
                                        {
                                            PhoneNumber = attributeValue.ToString(),
                                            CrmAttributeName = someValueText,
                                            ReadyForCall = true
                                        }
                                    );
                            }
                        }
                    }
                }
                else
                    throw new Exception("No entity Search setting found for entity " + EntityObjectTypeName);

                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.Information("OK");
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && myDebugger != null)
                {
                    myDebugger.Error(ex);
                    for (Exception innerException = ex.InnerException; innerException != null; innerException = innerException.InnerException)
                        myDebugger.InnerError(innerException);
                    myDebugger.LastException = ex;
                }
                if (Debugger.ThrowOnException)
                    throw ex;
                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.Information("NOK");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && myDebugger != null)
                    myDebugger.StopMemberDebugging();
            }
        }
        #endregion

        /// <summary>
        /// Member names must equal lower-cased entity logical names for the constructor's parse to
        /// match; custom (11) is the fallback for every other entity.
        /// </summary>
        public enum eCrmIconID
        {
            account = 7,
            contact = 8,
            phonecall = 9,
            lead = 10,
            custom = 11
        }
    }
}
