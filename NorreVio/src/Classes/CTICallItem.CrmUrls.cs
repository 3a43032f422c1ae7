/*
 * Builds the CRM web-client URLs that a call item hands out: the record to open for the call, new
 * account and contact forms prefilled with the call's number, a new phone-call activity form, and
 * an incident form. Each builder takes a relative entity URL from UIController's metadata, makes
 * it absolute with the managed connection, then adds query parameters. It reads the call's own
 * state (direction, caller and called numbers, assigned object, parent and regarding records) and
 * the UI and server settings singletons. The record and activity URLs can also get an appname
 * parameter. GetNewActivityUrl returns a KORE URL instead when one is configured, and otherwise
 * clears the controller's outgoing app id after use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.PerfectCoding;
using NorreVio.Controller;

namespace NorreVio.Classes
{
    public partial class CTICallItem : IDisposable
    {
        /// <summary>
        /// Chooses the record URL for the call in priority order: the ACX URL when the account
        /// setting is non-empty, then the parent record, then a new contact prefilled with the
        /// call's number, then the assigned object. Returns null when none of these apply.
        /// </summary>
        public string GetCrmUrlForCall()
        {
            // An account setting that reads back non-empty sends every call to the ACX URL, ahead
            // of any parent or assigned record.
            if (!string.IsNullOrEmpty(ServerSettingsController.Instance.ReadSetting(XrmEntityType.Account)))
                return GetACXUrlForCall();
            if (ParentRecord != null)
            {
                // The parent record wins over the assigned object; the cast assumes it is a
                // CrmMetaDataObject.
                var url = ((CrmMetaDataObject)ParentRecord).GetOpenUrlFromMetaDataObject();
                var appID = UIController.Instance.AppID;
                // The app id is appended only when it is set and differs from Guid.Empty's string
                // form, so an unset app leaves the URL unchanged.
                if (!string.IsNullOrEmpty(appID) && appID != Guid.Empty.ToString())
                    url = url + "&appname=" + appID;
                return url;
            }
            if (assignedObject == null && ParentRecord == null)
            {
                // With neither an assigned nor a parent record, a new contact form is opened
                // instead of an existing record.
                var url =
                    Url.CreateUrlFromRelativeSource(
                        UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(XrmEntityType.Contact),
                        UIController.Instance.ManagedConnection);
                // The field name comes from the FullName setting. The value is AddToCrmNumber
                // followed by the raw called number for outgoing calls, otherwise the raw caller
                // number, with no '+' rewriting.
                url.Parameters.Add(UIController.Instance.FullName, ServerSettingsController.Instance.AddToCrmNumber + (CallDirection == PluginDataManager.CallDirection.Outgoing ? CalledNumber : IncomingCallerNbr));
                var appID = UIController.Instance.AppID;
                // Unlike the record branches, this URL comes from Url.ToString rather than
                // ToEncodedString, and appname is concatenated after it.
                var result = url.ToString();
                if (!string.IsNullOrEmpty(appID) && appID != Guid.Empty.ToString())
                    result = result + "&appname=" + appID;
                return result;
            }
            // An assigned object that is not a CrmMetaDataObject skips this branch, and the method
            // returns null.
            if (assignedObject is CrmMetaDataObject contactMetaData)
            {
                var url = contactMetaData.GetOpenUrlFromMetaDataObject();
                if (ParentRecord != null)
                    url = ((CrmMetaDataObject)ParentRecord).GetOpenUrlFromMetaDataObject();
                var appID = UIController.Instance.AppID;
                if (!string.IsNullOrEmpty(appID) && appID != Guid.Empty.ToString())
                    url = url + "&appname=" + appID;
                return url;
            }
            return null;
        }
        /// <summary>
        /// Returns a new-account form URL prefilled with the call's number under the field name
        /// held in LeadTop1. With no assigned object the number's '+' is rewritten here. With a
        /// CrmMetaDataObject assigned, that object builds the URL from the raw number. Otherwise
        /// the bare account form URL is returned.
        /// </summary>
        public string GetNewAccountUrlForCall()
        {
            var url = Url.CreateUrlFromRelativeSource(
                UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(XrmEntityType.Account),
                UIController.Instance.ManagedConnection);
            if (assignedObject == null)
            {
                if (CallDirection == PluginDataManager.CallDirection.Incoming)
                {
                    var IncomingCallerNbr1 = IncomingCallerNbr;
                    // Every '+' in the number is replaced, by ExitCode when it is set and by 00
                    // otherwise. For example "+4930" becomes "004930" with no ExitCode, or
                    // "0114930" with ExitCode "011". Null or empty numbers pass through unchanged.
                    if (!string.IsNullOrEmpty(IncomingCallerNbr1) && IncomingCallerNbr1.StartsWith("+"))
                        if (string.IsNullOrEmpty(UIController.Instance.ExitCode))
                            IncomingCallerNbr1 = IncomingCallerNbr1.Replace("+", "00");
                        else
                            IncomingCallerNbr1 = IncomingCallerNbr1.Replace("+", UIController.Instance.ExitCode);
                    url.Parameters.Add(UIController.Instance.LeadTop1, IncomingCallerNbr1);
                }
                else
                {
                    // Any direction other than incoming, outgoing included, uses the called
                    // number.
                    var calledNumber = CalledNumber;
                    if (!string.IsNullOrEmpty(calledNumber) && calledNumber.StartsWith("+"))
                        if (string.IsNullOrEmpty(UIController.Instance.ExitCode))
                            calledNumber = calledNumber.Replace("+", "00");
                        else
                            calledNumber = calledNumber.Replace("+", UIController.Instance.ExitCode);
                    url.Parameters.Add(UIController.Instance.LeadTop1, calledNumber);
                }
                return url.ToEncodedString();
            }
            if (assignedObject is CrmMetaDataObject crmMetaDataObject)
            {
                // The assigned record builds the URL itself, from the number without '+'
                // rewriting.
                if (CallDirection == PluginDataManager.CallDirection.Incoming)
                    return crmMetaDataObject.GetNewAccountUrlFromMDO(IncomingCallerNbr);
                if (CallDirection == PluginDataManager.CallDirection.Outgoing)
                    return crmMetaDataObject.GetNewAccountUrlFromMDO(CalledNumber);
            }
            // Reached when the assigned object is not a CrmMetaDataObject, or when the call
            // direction is neither incoming nor outgoing; the form URL then carries no number.
            return url.ToString();
        }

        /// <summary>
        /// Builds a new-activity URL from regarding and parent-account references passed in, not
        /// from the call's own state. Each reference is sent as one "guid, type, name" value, and
        /// directioncode is "true" only for outgoing calls.
        /// </summary>
        private string BuildCrmUrl(Guid regardingGuid, string regardingEntityType, string regardingPrimaryName, Guid parentAccountGuid, string parentAccountType, string parentAccountPrimaryName, string subject, bool outgoing)
        {
            // ForceIFD is passed to CreateUrlFromRelativeSource, so the base URL follows the same
            // IFD choice as GetNewActivityUrl.
            var force = ServerSettingsController.Instance.ForceIFD;
            var parameters = new Dictionary<string, string>();
            var parentEntityOpenUrl = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(XrmEntityType.Activity);
            var url = Url.CreateUrlFromRelativeSource(parentEntityOpenUrl, UIController.Instance.ManagedConnection, force);

            // cmdbar=false is sent with every activity URL built here.
            parameters.Add("cmdbar", "false");
            parameters.Add("subject", subject);
            parameters.Add("directioncode", outgoing ? "true" : "false");
            // A Guid formats with hyphens by default, so this gives "<guid>, contact, Name"; a
            // null type or name concatenates as empty text, leaving a trailing ", ".
            var regardingInfo = regardingGuid + ", " + regardingEntityType + ", " + regardingPrimaryName;

            parameters.Add("regardingobjectid", regardingInfo);
            var parentAccountInfo = parentAccountGuid + ", " + parentAccountType + ", " + parentAccountPrimaryName;
            parameters.Add("parentaccount", parentAccountInfo);

            // Parameters are copied in the dictionary's enumeration order; unlike
            // GetNewActivityUrl, they are not sorted by key.
            foreach (var item in parameters.Select(x => new KeyValuePair<string, string>(x.Key, x.Value)).ToDictionary(x => x.Key, x => x.Value))
            {
                url.Parameters.Add(item.Key, item.Value);
            }

            // Contains(string.Empty) is true for any string, so every pair of single quotes left
            // after encoding is rewritten to %27%27.
            var result = url.ToEncodedString();
            if (result.Contains(string.Empty))
                result = result.Replace("''", "%27%27");
            return result;
        }

        /// <summary>
        /// Builds the URL for a new phone-call activity form. Without a KORE URL it fills subject,
        /// direction, creator, optional times and the regarding and parent-account lookups from the
        /// call, sorts them by key, encodes them and appends the app id. With a KORE URL it returns
        /// that URL with plugin and organization parameters and, for a contact or account, a
        /// regarding reference. Errors are logged when debugging is active, and the current result,
        /// possibly null, is returned.
        /// </summary>
        [MethodName("GetNewActivityUrl")]
        public string GetNewActivityUrl()
        {
            // The member debugger exists only while debugging is active, so every later log call
            // checks both conditions.
            IDebugger member = null;
            if (Debugger.DebuggingIsActive)
                member = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("GetNewActivityUrl", null);
            string result = null;
            try
            {
                // An empty KORE URL selects the standard form URL; any other value switches to the
                // KORE branch.
                if (string.IsNullOrEmpty(UIController.Instance.KOREurl))
                {
                    var parentEntityOpenUrl = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(XrmEntityType.Activity);
                    var force = ServerSettingsController.Instance.ForceIFD;
                    var url = Url.CreateUrlFromRelativeSource(parentEntityOpenUrl, UIController.Instance.ManagedConnection, force);
                    // Parameters are collected first so they can be sorted by key before they are
                    // added to the URL.
                    var parameters = new Dictionary<string, string>();

                    if (CallDirection == PluginDataManager.CallDirection.Incoming)
                    {
                        if (!string.IsNullOrEmpty(IncomingCallerNbr) && IncomingCallerNbr.StartsWith("+"))
                            if (string.IsNullOrEmpty(UIController.Instance.ExitCode))
                                incomingCallerNumber = IncomingCallerNbr.Replace("+", "00");
                            else
                                incomingCallerNumber = IncomingCallerNbr.Replace("+", UIController.Instance.ExitCode);
                        // The subject is AddToCrmNumber followed by the raw caller number, and
                        // directioncode false is the incoming counterpart of the true sent for
                        // outgoing calls.
                        parameters.Add("subject", ServerSettingsController.Instance.AddToCrmNumber + IncomingCallerNbr);
                        parameters.Add("directioncode", "false");
                    }
                    else
                    {
                        // A direction that is neither incoming nor outgoing adds no subject or
                        // directioncode.
                        if (CallDirection == PluginDataManager.CallDirection.Outgoing)
                        {
                            if (calledNumber.StartsWith("+"))
                                if (string.IsNullOrEmpty(UIController.Instance.ExitCode))
                                    calledNumber = calledNumber.Replace("+", "00");
                                else
                                    calledNumber = calledNumber.Replace("+", UIController.Instance.ExitCode);
                            parameters.Add("subject", ServerSettingsController.Instance.AddToCrmNumber + CalledNumber);
                            parameters.Add("directioncode", "true");
                        }
                    }
                    parameters.Add("cmdbar", "false");
                    // Creator fields and statecode 0 are added only when phone numbers are not
                    // masked.
                    if (!UIController.Instance.MaskPhoneNumbers)
                    {
                        parameters.Add("statecode", "0");
                        parameters.Add("_createdby", UIController.Instance.CrmUserObject.ID.ToString());
                        var createdByName = UIController.Instance.CrmUserObject.FullName;
                        // The creator's name has its spaces turned into '+', then is URI-escaped
                        // and URL-encoded. "A B" becomes "A+B", which EscapeUriString leaves as it
                        // is, and UrlEncode then turns the '+' into "%2b", giving "A%2bB".
                        createdByName = createdByName.Replace(" ", "+");
                        createdByName = Uri.EscapeUriString(createdByName);
                        createdByName = System.Web.HttpUtility.UrlEncode(createdByName);
                        parameters.Add("_createdbyname", createdByName);
                    }
                    // SetPhoneCallDateTime fills both new_starttime and scheduledend with the
                    // current local time in the invariant "dd-MM-yyyy HH:mm" form.
                    if (UIController.Instance.SetPhoneCallDateTime)
                    {
                        parameters.Add("new_starttime", DateTime.Now.ToLocalTime().ToString("dd-MM-yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture));
                        parameters.Add("scheduledend", DateTime.Now.ToLocalTime().ToString("dd-MM-yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture));
                    }
                    // The assigned object supplies the lookups only when there is no parent
                    // record. The ParentRecord block below needs one, so the two blocks never both
                    // run.
                    if (assignedObject is CrmMetaDataObject && ParentRecord == null)
                    {
                        try
                        {
                            // An empty catch swallows any failure in this auto-fill block, so the
                            // type-code block that follows still runs.
                            try
                            {
                                // UseFromToRegarding picks the format. False sends separate
                                // regardingobjectid, parentaccountid and regardingobjectidname
                                // values. True sends one "guid, type, name" value as
                                // parentaccount.
                                var useFromToRegarding = ServerSettingsController.Instance.UseFromToRegarding;
                                if (RegistryController.Instance.AutoFillRegarding)
                                {
                                    if (Debugger.DebuggingIsActive && member != null)
                                        member.Information(crmdataprovider.A(214510) + useFromToRegarding.ToString());
                                    if (!useFromToRegarding)
                                        if (RegardingRecord != null)
                                        {
                                            parameters.Add("regardingobjectid", ((CrmMetaDataObject)RegardingRecord).EntityGuid.ToString());
                                            // parentaccountid receives the record's numeric object
                                            // type code, not a GUID.
                                            parameters.Add("parentaccountid", ((CrmMetaDataObject)RegardingRecord).EntityObjectTypeCode.ToString());
                                            var recordName = ((CrmMetaDataObject)RegardingRecord).PrimaryValue;
                                            if (recordName != null)
                                            {
                                                recordName = recordName.Replace(" ", "+");
                                                recordName = Uri.EscapeUriString(recordName);
                                                recordName = System.Web.HttpUtility.UrlEncode(recordName);
                                            }
                                            // A null PrimaryValue is still added, as a null
                                            // parameter value.
                                            parameters.Add("regardingobjectidname", recordName);
                                        }
                                        else
                                        {
                                            parameters.Add("regardingobjectid", ((CrmMetaDataObject)assignedObject).EntityGuid.ToString());
                                            parameters.Add("parentaccountid", ((CrmMetaDataObject)assignedObject).EntityObjectTypeCode.ToString());
                                            var recordName = ((CrmMetaDataObject)assignedObject).PrimaryValue;
                                            if (recordName != null)
                                            {
                                                recordName = recordName.Replace(" ", "+");
                                                recordName = Uri.EscapeUriString(recordName);
                                                recordName = System.Web.HttpUtility.UrlEncode(recordName);
                                            }
                                            parameters.Add("regardingobjectidname", recordName);
                                        }
                                    else if (RegardingRecord != null)
                                    {
                                        var tmpMetaData = (CrmMetaDataObject)RegardingRecord;
                                        // A record whose type name is empty adds no parentaccount.
                                        if (tmpMetaData != null && tmpMetaData.EntityObjectTypeName != string.Empty)
                                        {
                                            var paramString = tmpMetaData.EntityGuid + ", " + tmpMetaData.EntityObjectTypeName.ToString();
                                            var recordName = tmpMetaData.PrimaryValue;
                                            if (recordName != null)
                                            {
                                                // Spaces become '+' before commas, slashes and
                                                // percent signs are dropped, so the name adds no
                                                // commas to the ", " separated value. "A, B/C"
                                                // becomes "A,+B/C", then "A+BC", and "A%2bBC" after
                                                // UrlEncode.
                                                recordName = recordName.Replace(" ", "+");
                                                recordName = recordName.Replace(",", string.Empty);
                                                recordName = recordName.Replace("/", string.Empty);
                                                recordName = recordName.Replace("%", string.Empty);
                                                recordName = recordName.Replace(", ", string.Empty);
                                                recordName = Uri.EscapeUriString(recordName);
                                                recordName = System.Web.HttpUtility.UrlEncode(recordName);
                                            }
                                            paramString = paramString + ", " + recordName;
                                            parameters.Add("parentaccount", paramString);
                                        }
                                    }
                                    else
                                    {
                                        var tmpMetaData = (CrmMetaDataObject)assignedObject;
                                        if (tmpMetaData != null && tmpMetaData.EntityObjectTypeName != string.Empty)
                                        {
                                            // With PreferParentAccount set, the assigned object's
                                            // parent account (its related entity) is used here;
                                            // without one, the assigned object itself.
                                            if (!ServerSettingsController.Instance.PreferParentAccount || tmpMetaData.RelatedEntity == null)
                                            {
                                                var paramString = tmpMetaData.EntityGuid + ", " + tmpMetaData.EntityObjectTypeName.ToString();
                                                var recordName = tmpMetaData.PrimaryValue;
                                                if (recordName != null)
                                                {
                                                    recordName = recordName.Replace(" ", "+");
                                                    recordName = recordName.Replace(",", string.Empty);
                                                    recordName = recordName.Replace("/", string.Empty);
                                                    recordName = recordName.Replace("%", string.Empty);
                                                    recordName = recordName.Replace(", ", string.Empty);
                                                    recordName = Uri.EscapeUriString(recordName);
                                                    recordName = System.Web.HttpUtility.UrlEncode(recordName);
                                                }

                                                paramString = paramString + ", " + recordName;
                                                parameters.Add("parentaccount", paramString);
                                            }
                                            else
                                            {
                                                // The related entity is wrapped in a new
                                                // CrmMetaDataObject so that its GUID, type name and
                                                // primary value can be read.
                                                var parentAccount = new CrmMetaDataObject(tmpMetaData.RelatedEntity);
                                                var paramString = parentAccount.EntityGuid + ", " + parentAccount.EntityObjectTypeName;
                                                var recordName = parentAccount.PrimaryValue;
                                                if (recordName != null)
                                                {
                                                    recordName = recordName.Replace(" ", "+");
                                                    recordName = recordName.Replace(",", string.Empty);
                                                    recordName = recordName.Replace("/", string.Empty);
                                                    recordName = recordName.Replace("%", string.Empty);
                                                    recordName = recordName.Replace(", ", string.Empty);
                                                    recordName = Uri.EscapeUriString(recordName);
                                                    recordName = System.Web.HttpUtility.UrlEncode(recordName);

                                                }
                                                paramString = paramString + ", " + recordName;
                                                parameters.Add("parentaccount", paramString);
                                            }

                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                            // The setting is read again for this second block, which keys on the
                            // assigned object's type code rather than on AutoFillRegarding.
                            var useFromToRegarding2 = ServerSettingsController.Instance.UseFromToRegarding;
                            if (Debugger.DebuggingIsActive && member != null)
                                member.Information(crmdataprovider.A(214526) + useFromToRegarding2.ToString());
                            if (!useFromToRegarding2)
                            {
                                // Only type codes 1, 2 and 4 add lookups here. If the first block
                                // already added regardingobjectid, Dictionary.Add throws
                                // ArgumentException, and the outer catch shows it in a message
                                // box.
                                if (((CrmMetaDataObject)assignedObject).EntityObjectTypeCode == 1 ||
                                    ((CrmMetaDataObject)assignedObject).EntityObjectTypeCode == 2 ||
                                    ((CrmMetaDataObject)assignedObject).EntityObjectTypeCode == 4)
                                {
                                    parameters.Add("regardingobjectid", ((CrmMetaDataObject)assignedObject).EntityGuid.ToString());
                                    parameters.Add("regardingobjectidtype", ((CrmMetaDataObject)assignedObject).EntityObjectTypeCode.ToString());
                                    var recordName = ((CrmMetaDataObject)assignedObject).PrimaryValue;
                                    if (recordName != null)
                                    {
                                        recordName = recordName.Replace(" ", "+");
                                        // This path uses EscapeDataString, which also escapes '+'.
                                        // "A B" becomes "A+B", then "A%2BB", and UrlEncode turns
                                        // the '%' into "%25", giving "A%252BB".
                                        recordName = Uri.EscapeDataString(recordName);
                                        recordName = System.Web.HttpUtility.UrlEncode(recordName);
                                    }
                                    parameters.Add("regardingobjectidname", recordName);
                                }
                            }
                            else
                            {
                                // With UseFromToRegarding on, type code 8 is accepted as well, and
                                // a single "guid, type, name" regardingobjectid is sent. It is
                                // built from the related entity when PreferParentAccount is set
                                // and a related entity exists.
                                if (((CrmMetaDataObject)assignedObject).EntityObjectTypeCode == 1 ||
                                    ((CrmMetaDataObject)assignedObject).EntityObjectTypeCode == 2 ||
                                    ((CrmMetaDataObject)assignedObject).EntityObjectTypeCode == 4 ||
                                    ((CrmMetaDataObject)assignedObject).EntityObjectTypeCode == 8)
                                    if (!ServerSettingsController.Instance.PreferParentAccount || ((CrmMetaDataObject)assignedObject).RelatedEntity == null)
                                    {
                                        var paramString = ((CrmMetaDataObject)assignedObject).EntityGuid + ", " + ((CrmMetaDataObject)assignedObject).EntityObjectTypeName.ToString();
                                        var recordName = ((CrmMetaDataObject)assignedObject).PrimaryValue;
                                        if (recordName != null)
                                        {
                                            recordName = recordName.Replace(" ", "+");
                                            recordName = recordName.Replace(",", string.Empty);
                                            recordName = recordName.Replace("/", string.Empty);
                                            recordName = recordName.Replace("%", string.Empty);
                                            recordName = recordName.Replace(", ", string.Empty);
                                            recordName = Uri.EscapeUriString(recordName);
                                            recordName = System.Web.HttpUtility.UrlEncode(recordName);
                                        }

                                        paramString = paramString + ", " + recordName;
                                        parameters.Add("regardingobjectid", paramString);
                                    }
                                    else
                                    {
                                        var t = new CrmMetaDataObject((assignedObject as CrmMetaDataObject).RelatedEntity);
                                        var paramString = t.EntityGuid + ", " + t.EntityObjectTypeName;
                                        var recordName = t.PrimaryValue;
                                        if (recordName != null)
                                        {
                                            recordName = recordName.Replace(" ", "+");
                                            recordName = recordName.Replace(",", string.Empty);
                                            recordName = recordName.Replace("/", string.Empty);
                                            recordName = recordName.Replace("%", string.Empty);
                                            recordName = recordName.Replace(", ", string.Empty);
                                            recordName = Uri.EscapeUriString(recordName);
                                            recordName = System.Web.HttpUtility.UrlEncode(recordName);
                                        }
                                        paramString = paramString + ", " + recordName;
                                        parameters.Add("regardingobjectid", paramString);
                                    }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception from either block, a duplicate key included, is shown
                            // to the user with its stack trace, and URL building continues.
                            MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    // A parent record supplies the same "guid, type, name" value to both
                    // regardingobjectid and parentaccount.
                    if (ParentRecord != null && ParentRecord is CrmMetaDataObject)
                        try
                        {
                            var paramString = ParentRecord.EntityGuid + ", " + ParentRecord.EntityObjectTypeName;
                            var recordName = ParentRecord.PrimaryValue;
                            if (recordName != null)
                            {
                                recordName = recordName.Replace(" ", "+");
                                recordName = recordName.Replace(",", string.Empty);
                                recordName = recordName.Replace("/", string.Empty);
                                recordName = recordName.Replace("%", string.Empty);
                                recordName = recordName.Replace(", ", string.Empty);
                                recordName = Uri.EscapeUriString(recordName);
                                recordName = System.Web.HttpUtility.UrlEncode(recordName);
                            }
                            paramString = paramString + ", " + recordName;
                            parameters.Add("regardingobjectid", paramString);
                            parameters.Add("parentaccount", paramString);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    // Keys are added sorted, so the query-string order does not depend on the
                    // order in which the branches above added them.
                    foreach (var item in parameters.OrderBy(x => x.Key).ToDictionary(x => x.Key, x => x.Value))
                    {
                        url.Parameters.Add(item.Key, item.Value);
                    }

                    result = url.ToEncodedString();
                    if (result.Contains(string.Empty))
                        result = result.Replace("''", "%27%27");
                    // A call-specific outgoing app id wins over the global AppID; an empty value
                    // or Guid.Empty adds no appname.
                    var correctOutGoingAppID = string.IsNullOrEmpty(CallOutAppID) ? UIController.Instance.AppID : CallOutAppID;
                    if (!string.IsNullOrEmpty(correctOutGoingAppID) && correctOutGoingAppID != Guid.Empty.ToString())
                        result = result + "&appname=" + correctOutGoingAppID;

                    // The controller's outgoing app id is cleared after each URL built on this
                    // branch.
                    UIController.Instance.CallOutAppID = null;

                    if (Debugger.DebuggingIsActive && member != null)
                        member.Information(crmdataprovider.A(214534) + result);
                }
                else
                {
                    var kORE = UIController.Instance.KOREurl;
                    // The KORE URL gets fixed plugin parameters, the organization name and the CRM
                    // user id. A contact or account assigned object also adds a new_activity
                    // operation with a regarding reference, in which %2C is an encoded comma.
                    kORE = ((kORE + "?KORE=true&PluginName=tiplugin&PluginId=YOUR_PLUGIN_ID&PluginVersion=2.0&OrganizationName=") + UIController.Instance.KOREorgname);
                    kORE += "&crmuserid=" + UIController.Instance.CrmUserObject.ID;
                    if (assignedObject != null)
                    {
                        if (assignedObject.EntityObjectTypeName == XrmEntityType.Contact)
                            kORE = kORE + "&operation=new_activity&cmdbar=false&regardingobjectid=contact%2C" + assignedObject.EntityGuid;
                        else if (assignedObject.EntityObjectTypeName == XrmEntityType.Account)
                            kORE = kORE + "&operation=new_activity&cmdbar=false&regardingobjectid=account%2C" + assignedObject.EntityGuid;
                    }
                    // Returning here skips the "finished" log, but the finally block still stops
                    // member debugging.
                    return kORE;
                }
                if (Debugger.DebuggingIsActive && member != null)
                    member.Information("GetNewActivityUrl finished");
                return result;
            }
            catch (Exception ex)
            {
                // On an exception the method returns result, which stays null unless the failure
                // came after the encoded URL was assigned.
                if (Debugger.DebuggingIsActive && member != null)
                    member.Error(ex);
                return result;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && member != null)
                    member.StopMemberDebugging();
            }
        }

        /// <summary>
        /// Mirrors GetNewAccountUrlForCall for a new contact form, using ContactTop1 as the field
        /// name for the call's number. The same '+' rewriting, assigned-object delegation and
        /// bare-URL fallback apply.
        /// </summary>
        public string GetNewContactUrlForCall()
        {
            var url =
                Url.CreateUrlFromRelativeSource(
                    UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(XrmEntityType.Contact),
                    UIController.Instance.ManagedConnection);
            if (assignedObject == null)
            {
                if (CallDirection == PluginDataManager.CallDirection.Incoming)
                {
                    var IncomingCallerNbr1 = IncomingCallerNbr;
                    if (!string.IsNullOrEmpty(IncomingCallerNbr1) && IncomingCallerNbr1.StartsWith("+"))
                        if (string.IsNullOrEmpty(UIController.Instance.ExitCode))
                            IncomingCallerNbr1 = IncomingCallerNbr1.Replace("+", "00");
                        else
                            IncomingCallerNbr1 = IncomingCallerNbr1.Replace("+", UIController.Instance.ExitCode);
                    url.Parameters.Add(UIController.Instance.ContactTop1, IncomingCallerNbr1);
                }
                else
                {
                    var calledNumber = CalledNumber;
                    if (!string.IsNullOrEmpty(calledNumber) && calledNumber.StartsWith("+"))
                        if (string.IsNullOrEmpty(UIController.Instance.ExitCode))
                            calledNumber = calledNumber.Replace("+", "00");
                        else
                            calledNumber = calledNumber.Replace("+", UIController.Instance.ExitCode);
                    url.Parameters.Add(UIController.Instance.ContactTop1, calledNumber);
                }
                return url.ToEncodedString();
            }
            if (assignedObject is CrmMetaDataObject crmMetaDataObject)
            {
                if (CallDirection == PluginDataManager.CallDirection.Incoming)
                    return crmMetaDataObject.GetNewContactUrlFromMDO(IncomingCallerNbr);
                if (CallDirection == PluginDataManager.CallDirection.Outgoing)
                    return crmMetaDataObject.GetNewContactUrlFromMDO(CalledNumber);
            }
            return url.ToString();
        }

        public string GetNewIncidentActivity(string inGuid)
        {
            // The incident URL is built only when the incident entity's metadata reports an object
            // type code; otherwise an empty string is returned.
            var incidentMetaData = UIController.Instance.MetaData.GetCustomizeableEntity(XrmEntityType.Incident);
            var correctObjectTypeCode = incidentMetaData.ObjectTypeCode;
            if (correctObjectTypeCode.HasValue)
            {
                return
                    Url.CreateUrlFromRelativeSource(
                        UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(XrmEntityType.Incident, new Guid(inGuid)),
                        UIController.Instance.ManagedConnection).ToEncodedString();
            }
            return string.Empty;
        }
    }
}
