/*
 * Exposes the current CRM user, user rights and customer-specific switches on the UI controller,
 * each read once from the CRM connection, server settings or the registry and then kept in a
 * nullable backing field. A null field means "not yet evaluated", so the first get does the lookup
 * and later gets return the stored value until a setter or other code overwrites it. The activity
 * flags test the undesired-activity list, and the entity flags ask PrivilegeManagement for the
 * Create privilege and then narrow the answer with the undesired-entity list. Most getters catch
 * every exception and cache a fixed default, so one failed lookup decides the flag for the rest of
 * the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk.Metadata;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.MetaData;
using GalaSoft.MvvmLight;
using ALVORIA.CrmDataProvider.WebService;
using NorreVio.Models;

namespace NorreVio.Controller
{
    public partial class UIController
    {
        /// <summary>
        /// The user is fetched lazily from the CRM communicator on first access. A failed fetch is
        /// rethrown with a readable prefix and is not cached, so the next access tries again.
        /// </summary>
        [Obsolete]
        public ALVORIAWhoAmIResponse User
        {
            get
            {
                if (cachedCurrentUser == null)
                {
                    try
                    {
                        cachedCurrentUser = UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser();
                    }
                    catch (Exception exception)
                    {
                        throw new Exception("USER-DATA could not be retrieved - please contact your CRM-administrator!\n" + exception.Message, exception);
                    }
                }

                return cachedCurrentUser;
            }
        }
        /// <summary>
        /// Only a change of value does anything, and only a change to true notifies
        /// connectionChangedHandler. Setting false, or setting the current value again, raises
        /// nothing.
        /// </summary>
        public bool CanConnectCRM
        {
            get => canConnectCrm;
            set
            {
                if (canConnectCrm != value)
                {
                    canConnectCrm = value;
                    if (value)
                    {
                        if (connectionChangedHandler != null)
                            connectionChangedHandler(true);
                    }
                }
            }
        }
        /// <summary>
        /// Plain pass-through to its backing field, with no lookup or caching logic.
        /// </summary>
        public bool UsePredictiveDialing
        {
            get => usePredictiveDialing; set => usePredictiveDialing = value;
        }

        /// <summary>
        /// The activity flags, this one included, return true unless the logical name appears in
        /// the undesired-activity list. If reading that list throws, true is cached, so creation
        /// stays allowed rather than hidden.
        /// </summary>
        public bool CanCreateTask
        {
            get
            {
                if (cachedCanCreateTask.HasValue)
                    return cachedCanCreateTask.Value;
                try
                {
                    if (UndesiredActivities.Contains("task"))
                    {
                        cachedCanCreateTask = false;
                    }
                    else
                    {
                        cachedCanCreateTask = true;
                    }
                    return cachedCanCreateTask.Value;
                }
                catch
                {
                    cachedCanCreateTask = true;
                    return cachedCanCreateTask.Value;
                }
            }
        }
        
        /// <summary>
        /// The server setting wins. "true" in any letter case hides setup, while a null or empty
        /// server value falls through to the registry key of the same name. Any other non-empty
        /// server value, for example "false" or "yes", gives false without reading the registry.
        /// </summary>
        public bool HideSetup {
            get {
                if (cachedHideSetup.HasValue)
                    return cachedHideSetup.Value;
                try
                {
                    string serverSetting = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.HideSetup.ToString());
                    // ToLower makes the test case-insensitive: "TRUE" and "True" both hide setup.
                    if (serverSetting != string.Empty && serverSetting != null && serverSetting.ToLower() == "true")
                    {
                        cachedHideSetup = true;
                    }
                    else if (string.IsNullOrEmpty(serverSetting))
                    {
                        // Reached only when the server has no value; the registry value is judged
                        // by the same case-insensitive "true" test.
                        string setting = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.HideSetup.ToString());
                        if (setting != string.Empty && setting != null && setting.ToLower() == "true")
                            cachedHideSetup = true;
                        else
                            cachedHideSetup = false;
                    }
                    else
                    {
                        cachedHideSetup = false;
                    }
                }
                catch
                {
                    // Any exception from either settings source caches false, so setup stays
                    // visible.
                    cachedHideSetup = false;
                }
                return cachedHideSetup.Value;
            }
            // Writing the setter replaces the cached result and skips both lookups until the field
            // is set again.
            set => cachedHideSetup = value;

        }


        /// <summary>
        /// Same pattern as CanCreateTask for the "fax" activity name.
        /// </summary>
        public bool CanCreateFax
        {
            get
            {
                if (cachedCanCreateFax.HasValue)
                    return cachedCanCreateFax.Value;
                try
                {
                    if (UndesiredActivities.Contains("fax"))
                    {
                        cachedCanCreateFax = false;
                    }
                    else
                    {
                        cachedCanCreateFax = true;
                    }
                    return cachedCanCreateFax.Value;
                }
                catch
                {
                    cachedCanCreateFax = true;
                    return cachedCanCreateFax.Value;
                }
            }
        }
        /// <summary>
        /// Same pattern for "phonecall"; the list holds CRM logical names, so the match is on that
        /// exact string.
        /// </summary>
        public bool CanCreatePhoneCall
        {
            get
            {
                if (cachedCanCreatePhoneCall.HasValue)
                    return cachedCanCreatePhoneCall.Value;
                try
                {
                    if (UndesiredActivities.Contains("phonecall"))
                    {
                        cachedCanCreatePhoneCall = false;
                    }
                    else
                    {
                        cachedCanCreatePhoneCall = true;
                    }
                    return cachedCanCreatePhoneCall.Value;
                }
                catch
                {
                    cachedCanCreatePhoneCall = true;
                    return cachedCanCreatePhoneCall.Value;
                }
            }
        }

        /// <summary>
        /// Same pattern for "email", with the list read straight from undesiredActivityList.
        /// </summary>
        public bool CanCreateEmail
        {
            get
            {
                if (cachedCanCreateEmail.HasValue)
                    return cachedCanCreateEmail.Value;
                try
                {
                    if (undesiredActivityList.Contains("email"))
                    {
                        cachedCanCreateEmail = false;
                    }
                    else
                    {
                        cachedCanCreateEmail = true;
                    }
                    return cachedCanCreateEmail.Value;
                }
                catch
                {
                    cachedCanCreateEmail = true;
                    return cachedCanCreateEmail.Value;
                }
            }
        }
        /// <summary>
        /// Same pattern for "letter".
        /// </summary>
        public bool CanCreateLetter
        {
            get
            {
                if (cachedCanCreateLetter.HasValue)
                    return cachedCanCreateLetter.Value;
                try
                {
                    if (UndesiredActivities.Contains("letter"))
                    {
                        cachedCanCreateLetter = false;
                    }
                    else
                    {
                        cachedCanCreateLetter = true;
                    }
                    return cachedCanCreateLetter.Value;
                }
                catch
                {
                    cachedCanCreateLetter = true;
                    return cachedCanCreateLetter.Value;
                }
            }
        }
        /// <summary>
        /// The entity flags, this one included, need both the Create privilege on the entity and
        /// the entity's absence from the undesired-entity list. The current user id is taken from
        /// GetCurrentCrmUser on this first evaluation.
        /// </summary>
        public bool CanCreateLead
        {
            get
            {
                if (cachedCanCreateLead.HasValue)
                    return cachedCanCreateLead.Value;
                try
                {
                    Guid privilegeId = PrivilegeManagement.GetPrivilegeId("lead", PrivilegeType.Create, UIController.Instance.ManagedConnection);
                    // The first argument passed as false goes unchanged to UserHasPrivilege; the
                    // result is stored before the exclusion check so that check can only turn true
                    // into false.
                    cachedCanCreateLead = PrivilegeManagement.UserHasPrivilege(false, privilegeId, UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId, UIController.Instance.ManagedConnection);
                    if (cachedCanCreateLead.Value)
                        if (this.UndesiredEntities.Contains("lead"))
                            cachedCanCreateLead = false;
                    return cachedCanCreateLead.Value;
                }
                catch
                {
                    // A failure anywhere in the privilege lookup caches true, which shows the
                    // create action; the CRM server still decides whether the create succeeds.
                    cachedCanCreateLead = true;
                    return cachedCanCreateLead.Value;
                }
            }
        }
        /// <summary>
        /// Same privilege-then-exclusion check for "contact".
        /// </summary>
        public bool CanCreateContact
        {
            get
            {
                if (cachedCanCreateContact.HasValue)
                    return cachedCanCreateContact.Value;
                try
                {
                    Guid privilegeId = PrivilegeManagement.GetPrivilegeId("contact", PrivilegeType.Create, UIController.Instance.ManagedConnection);
                    cachedCanCreateContact = PrivilegeManagement.UserHasPrivilege(false, privilegeId, UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId, UIController.Instance.ManagedConnection);
                    if (cachedCanCreateContact.Value)
                        if (this.UndesiredEntities.Contains("contact"))
                            cachedCanCreateContact = false;
                    return cachedCanCreateContact.Value;
                }
                catch
                {
                    cachedCanCreateContact = true;
                    return cachedCanCreateContact.Value;
                }
            }
        }
        /// <summary>
        /// Same privilege-then-exclusion check for "account".
        /// </summary>
        public bool CanCreateAccount
        {
            get
            {
                if (cachedCanCreateAccount.HasValue)
                    return cachedCanCreateAccount.Value;
                try
                {
                    Guid privilegeId = PrivilegeManagement.GetPrivilegeId("account", PrivilegeType.Create, UIController.Instance.ManagedConnection);
                    cachedCanCreateAccount = PrivilegeManagement.UserHasPrivilege(false, privilegeId, UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId, UIController.Instance.ManagedConnection);
                    if (cachedCanCreateAccount.Value)
                        if (this.UndesiredEntities.Contains("account"))
                            cachedCanCreateAccount = false;
                    return cachedCanCreateAccount.Value;
                }
                catch
                {
                    cachedCanCreateAccount = true;
                    return cachedCanCreateAccount.Value;
                }
            }
        }
        /// <summary>
        /// Cases use the CRM logical name "incident" both for the privilege lookup and for the
        /// exclusion list.
        /// </summary>
        public bool CanCreateCase
        {
            get
            {
                if (cachedCanCreateCase.HasValue)
                    return cachedCanCreateCase.Value;
                try
                {
                    Guid privilegeId = PrivilegeManagement.GetPrivilegeId("incident", PrivilegeType.Create, UIController.Instance.ManagedConnection);
                    cachedCanCreateCase = PrivilegeManagement.UserHasPrivilege(false, privilegeId, UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId, UIController.Instance.ManagedConnection);
                    if (cachedCanCreateCase.Value)
                        if (this.UndesiredEntities.Contains("incident"))
                            cachedCanCreateCase = false;
                    return cachedCanCreateCase.Value;
                }
                catch
                {
                    cachedCanCreateCase = true;
                    return cachedCanCreateCase.Value;
                }
            }
        }
        /// <summary>
        /// Same privilege-then-exclusion check for "opportunity".
        /// </summary>
        public bool CanCreateOpportunity
        {
            get
            {
                if (cachedCanCreateOpportunity.HasValue)
                    return cachedCanCreateOpportunity.Value;
                try
                {
                    Guid privilegeId = PrivilegeManagement.GetPrivilegeId("opportunity", PrivilegeType.Create, UIController.Instance.ManagedConnection);
                    // The privilege is checked first. An excluded-entity entry for "opportunity"
                    // can then only narrow it.
                    this.cachedCanCreateOpportunity = PrivilegeManagement.UserHasPrivilege(false, privilegeId, UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId, UIController.Instance.ManagedConnection);
                    if (cachedCanCreateOpportunity.Value)
                        if (this.UndesiredEntities.Contains("opportunity"))
                            cachedCanCreateOpportunity = false;
                    return this.cachedCanCreateOpportunity.Value;
                }
                catch
                {
                    cachedCanCreateOpportunity = true;
                    return cachedCanCreateOpportunity.Value;
                }
            }
        }
        /// <summary>
        /// The privilege is checked only when ServerSettingsController.ExceptionalInternalRange is
        /// set; an empty or null range makes the flag false without a CRM call.
        /// </summary>
        public bool CanCreateDemandeEIS
        {
            get
            {
                if (cachedCanCreateDemandeEis.HasValue)
                    return cachedCanCreateDemandeEis.Value;
                try
                {
                    // Example: a range of "" caches false at once, while any non-empty range leads
                    // to the "gob_demandeeis" privilege query.
                    if (!string.IsNullOrEmpty(ServerSettingsController.Instance.ExceptionalInternalRange))
                    {
                        Guid privilegeId = PrivilegeManagement.GetPrivilegeId("gob_demandeeis", PrivilegeType.Create, UIController.Instance.ManagedConnection);
                        cachedCanCreateDemandeEis = PrivilegeManagement.UserHasPrivilege(false, privilegeId, UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId, UIController.Instance.ManagedConnection);
                    }
                    else
                    {
                        cachedCanCreateDemandeEis = false;
                    }
                    // This also applies the excluded-entity rule to the opportunity cache.
                    // CanCreateOpportunity applies that rule itself, so this only changes a value
                    // it cached as true after its privilege lookup failed.
                    if (cachedCanCreateOpportunity.GetValueOrDefault() && UndesiredEntities.Contains("opportunity"))
                        cachedCanCreateOpportunity = false;
                    return cachedCanCreateDemandeEis.Value;
                }
                catch
                {
                    // Unlike the other entity flags, a failure here caches false, so the action
                    // stays hidden when the check cannot be completed.
                    cachedCanCreateDemandeEis = false;
                    return cachedCanCreateDemandeEis.Value;
                }
            }
        }


        /// <summary>
        /// Has no lookup of its own: null means no value has been assigned yet, and callers must
        /// handle that third state.
        /// </summary>
        public bool? CanUseExtendedPowerDialing
        {
            get => cachedExtendedPowerDialing != null ? cachedExtendedPowerDialing.Value : (bool?)null;
            set => cachedExtendedPowerDialing = value;
        }

        /// <summary>
        /// bool.Parse accepts "true" or "false" in any case, with surrounding whitespace. A null,
        /// empty or other value throws, and the catch caches false.
        /// </summary>
        public bool IsSoldeliaGroupNote
        {
            get
            {
                if (this.cachedSoldeliaGroupNote != null)
                    return cachedSoldeliaGroupNote.Value;
                try
                {
                    var settingValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.IsSoldeliaGroupNote.ToString());
                    cachedSoldeliaGroupNote = bool.Parse(settingValue);
                    return cachedSoldeliaGroupNote.Value;
                }
                catch
                {
                    cachedSoldeliaGroupNote = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Same parse-or-false pattern for its own server setting key.
        /// </summary>
        public bool IsBelsarioAndAssociateCustomization
        {
            get
            {
                if (this.cachedBelsarioAndAssociateCustomization != null)
                    return cachedBelsarioAndAssociateCustomization.Value;
                try
                {
                    var settingValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.isBelsarioAndAssociateCustomization.ToString());
                    cachedBelsarioAndAssociateCustomization = bool.Parse(settingValue);
                    return cachedBelsarioAndAssociateCustomization.Value;
                }
                catch
                {
                    cachedBelsarioAndAssociateCustomization = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// Holds the settings text that IsPMSCustomization copies from the cas_custompageslayout
        /// records; it stays null until that getter runs with the PMS setting true.
        /// </summary>
        public string PMSPropertyCode { get => pmsPropertyValue; set => pmsPropertyValue = value; }

        /// <summary>
        /// Same parse-or-false pattern as the other customization flags.
        /// </summary>
        public bool IsFENDELINCustomization
        {
            get
            {
                // cachedFendelinCustomization is used as the cache for this flag. A non-null value means the setting was
                // already read or defaulted.
                if (this.cachedFendelinCustomization != null)
                    return cachedFendelinCustomization.Value;
                try
                {
                    var settingValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.IsFENDELINCustomization.ToString());
                    cachedFendelinCustomization = bool.Parse(settingValue);
                    return cachedFendelinCustomization.Value;
                }
                catch
                {
                    cachedFendelinCustomization = false;
                    return false;
                }
            }
        }

        /// <summary>
        /// When the server setting parses to true, the first read also loads cas_custompageslayout
        /// from CRM and copies its cas_settings into PMSPropertyCode. Reading this flag is
        /// therefore what fills PMSPropertyCode.
        /// </summary>
        public bool IsPMSCustomization
        {
            get
            {
                if (this.cachedPmsCustomization != null)
                    return cachedPmsCustomization.Value;
                try
                {
                    var settingValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.IsPMSCustomization.ToString());
                    cachedPmsCustomization = bool.Parse(settingValue);
                    if (cachedPmsCustomization.Value)
                    {
                        // The fetch has no attribute list or filter, so it asks for every
                        // cas_custompageslayout record.
                        string fetchXMLcas = @"<fetch mapping='logical'>
                              <entity name='cas_custompageslayout'/>
                            </fetch>";
                        var entities = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(fetchXMLcas);
                        if (!string.IsNullOrEmpty(entities))
                        {
                            try
                            {
                                // The response is read as a root whose "result" children each
                                // carry a "cas_settings" child element.
                                XDocument doc = XDocument.Parse(entities);
                                var entityes = doc.Root.Elements("result");
                                foreach (var entity in entityes)
                                {
                                    var attributes = entity.Elements("cas_settings");
                                    foreach (var attribute in attributes)
                                    {
                                        var settings = attribute.Value;
                                        // Each match overwrites PMSPropertyCode, so with several
                                        // records or elements the last one in document order is
                                        // kept.
                                        UIController.Instance.PMSPropertyCode = settings;
                                    }

                                }

                            }
                            catch { }
                        }
                        var customPageSettings = ServerSettingsController.Instance.PMSCustomPageSettings;
                    }
                    return cachedPmsCustomization.Value;
                }
                catch
                {
                    // A failure outside the inner parse, such as Fetch throwing, lands here and
                    // replaces an already cached true with false.
                    cachedPmsCustomization = false;
                    return false;
                }
            }
        }
        /// <summary>
        /// Looks in the PMS custom page settings XML for the first page entry whose entityname is
        /// "contact" and caches its pagename. If there is no match the field stays null, so the
        /// next get parses the XML again.
        /// </summary>
        public string MyCustomContactPage
        {
            get
            {
                if (cachedContactPage != null)
                    return cachedContactPage;
                try
                {
                    var xml = ServerSettingsController.Instance.PMSCustomPageSettings;
                    // Scans every descendant of each root-level entityPages element. Example: a
                    // root holding <entityPages><page entityname="contact"
                    // pagename="C1"/></entityPages> yields "C1". A descendant without an
                    // entityname attribute makes .Value throw, which ends in the catch.
                    foreach (XElement pageElement in XElement.Parse(xml).Elements("entityPages").Descendants().Where(x => x.Attribute("entityname").Value == "contact").Select(x => x).Distinct())
                    {
                        // The cast gives null when the matching element has no pagename attribute,
                        // so the property still returns null.
                        cachedContactPage = (string)pageElement.Attribute("pagename");
                        break;
                    }
                }
                catch
                {
                    // Parse errors or a missing attribute cache an empty string, which then stops
                    // further parsing, unlike the no-match case.
                    cachedContactPage = string.Empty;
                }
                return cachedContactPage;
            }
        }
        /// <summary>
        /// Loaded lazily through GetPersonalNumberListItems. Assigning null through the setter
        /// makes the next get load the list again.
        /// </summary>
        public IEnumerable<PersonalNumberListItem> PersonalNumberList
        {
            get
            {
                if (personalNumberItems == null)
                {
                    personalNumberItems = GetPersonalNumberListItems();
                }
                return personalNumberItems;
            }
            set { personalNumberItems = value; }
        }
        /// <summary>
        /// Keeps the server value only if it parses as a short, from -32768 to 32767. Example:
        /// "120" is kept as the text "120", while "40000", "12a", null or empty become an empty
        /// string. The cached value is the original text, not the parsed number.
        /// </summary>
        public string BelsarioInternalExceptNumber
        {
            get
            {
                if (cachedBelsarioInternalExceptNumber != null)
                    return cachedBelsarioInternalExceptNumber;
                try
                {
                    var settingValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.BelsarioInternalExceptNumber.ToString());
                    short temp;
                    if (short.TryParse(settingValue, out temp))
                    {
                        cachedBelsarioInternalExceptNumber = settingValue;
                        return cachedBelsarioInternalExceptNumber;
                    }
                    else
                    {
                        cachedBelsarioInternalExceptNumber = string.Empty;
                        return cachedBelsarioInternalExceptNumber;
                    }
                }
                catch
                {
                    cachedBelsarioInternalExceptNumber = string.Empty;
                    return cachedBelsarioInternalExceptNumber;
                }
            }
        }
        /// <summary>
        /// Reads the server setting once; null becomes an empty string, and an empty result is
        /// cached like any other value.
        /// </summary>
        public string KOREurl
        {
            get
            {
                if (cachedTeldefenUrl != null)
                    return cachedTeldefenUrl;
                try
                {
                    var settingValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.KOREurl.ToString());

                    cachedTeldefenUrl = settingValue == null ? string.Empty : settingValue;

                    return cachedTeldefenUrl;
                }
                catch
                {
                    cachedTeldefenUrl = string.Empty;
                    return cachedTeldefenUrl;
                }
            }
        }
        /// <summary>
        /// Only a null setting falls back to the organisation friendly name from the connection's
        /// InitParameters; an empty server value is kept as it is.
        /// </summary>
        public string KOREorgname
        {
            get
            {
                if (cachedTeldefenOrgName != null)
                    return cachedTeldefenOrgName;
                try
                {
                    var settingValue = ServerSettingsController.Instance.ReadSetting(ServerSettingsController.eServerConfigStrings.KOREorgname.ToString());

                    cachedTeldefenOrgName = settingValue == null ? UIController.Instance.ManagedConnection.InitParameters.OrganisationFriendlyName : settingValue;

                    return cachedTeldefenOrgName;
                }
                catch
                {
                    // The fallback in the catch reads the same connection data; if that read
                    // throws too, the exception leaves the getter and nothing is cached.
                    cachedTeldefenOrgName = UIController.Instance.ManagedConnection.InitParameters.OrganisationFriendlyName;
                    return cachedTeldefenOrgName;
                }
            }
        }

        /// <summary>
        /// Read from the registry, not the server settings. A missing key gives false, and a value
        /// bool.Parse cannot read also ends as a cached false.
        /// </summary>
        public bool SuppressBalloonByChat
        {
            get
            {
                if (cachedSuppressBalloonByChat != null)
                    return cachedSuppressBalloonByChat.Value;
                try
                {
                    var settingValue = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.SuppressBalloonByChat.ToString());
                    cachedSuppressBalloonByChat = (settingValue == null) ? false : Boolean.Parse(settingValue);

                    return cachedSuppressBalloonByChat.Value;
                }
                catch
                {
                    cachedSuppressBalloonByChat = false;
                    return cachedSuppressBalloonByChat.Value;
                }
            }
        }

        /// <summary>
        /// Uses the same short check as BelsarioInternalExceptNumber on the registry value, so a
        /// non-numeric or out-of-range extension is cached as an empty string.
        /// </summary>
        public string LocalTAPIExt
        {
            get
            {
                if (cachedLocalTapiExt != null)
                    return cachedLocalTapiExt;
                try
                {
                    var settingValue = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.localTAPIext.ToString());
                    short temp;
                    if (short.TryParse(settingValue, out temp))
                    {
                        cachedLocalTapiExt = settingValue;
                        return cachedLocalTapiExt;
                    }
                    else
                    {
                        cachedLocalTapiExt = string.Empty;
                        return cachedLocalTapiExt;
                    }
                }
                catch
                {
                    cachedLocalTapiExt = string.Empty;
                    return cachedLocalTapiExt;
                }
            }
            // The setter stores the value without the short check and writes it to the
            // current-user registry key. The getter then returns that text as set, even if it is
            // not a number.
            set
            {
                cachedLocalTapiExt = value;
                RegistryController.Instance.WriteRegistryCUKey(RegistryController.eRegKeys.localTAPIext.ToString(), cachedLocalTapiExt);
            }
        }
    }
}
