/*
 * Builds the CRM form web addresses for a call (a new lead, a note, a custom activity or an
 * existing record) and opens them in Outlook, the default browser or Internet Explorer. Which path
 * runs depends on flags read from the UIController, ServerSettingsController and
 * RegistryController singletons. The record to pre-fill comes from the call's assignedObject and
 * RegardingRecord, and the phone number from the call direction. ManualDisconnect closes the call:
 * it sets its end and archive state, saves it to CRM and then raises callStateChanged. The opening
 * methods write state back into the call: OpenCrmDataInIE sets isCrmLoaded, and
 * OpenNewActivityOutBound overwrites incomingCallerNumber.
 */
using System;
using static ALVORIA.PluginInterfaces.TAPI3LibComponents;
using ALVORIA.CrmDataProvider.Helper;
using Microsoft.Xrm.Sdk.Metadata;
using System.Diagnostics;
using NorreVio.Controller;
using System.Globalization;
using Microsoft.Xrm.Sdk.Query;
using System.Windows;
using System.Runtime.InteropServices;
using System.Web;
using Microsoft.Xrm.Sdk;
using ALVORIA.CrmDataProvider.PerfectCoding;
using NorreVio.Helper;
using Debugger = ALVORIA.CrmDataProvider.PerfectCoding.Debugger;

namespace NorreVio.Classes
{
    /// <summary>
    /// CTI Call Item
    /// </summary>
    public partial class CTICallItem : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Gets the new custom activity.
        /// </summary>
        /// <param name="inGuid">The in GUID.</param>
        /// <param name="entityname">Name of the entity.</param>
        /// <returns>
        /// The custom acticity.
        /// </returns>
        public String GetNewCustomActivity(String inGuid, String entityname)
        {
            // The metadata result is dereferenced straight away, and a URL is built only when it
            // carries an ObjectTypeCode; otherwise the caller gets an empty string. inGuid must
            // parse as a Guid, because new Guid throws a FormatException on text it cannot parse.
            EntityMetadata myCustomObject = UIController.Instance.MetaData.GetCustomizeableEntity(entityname);

            if (myCustomObject.ObjectTypeCode.HasValue)
            {
                return Url.CreateUrlFromRelativeSource(
                    UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(entityname, new Guid(inGuid)),
                    UIController.Instance.ManagedConnection, false).ToEncodedString();
            }

            return String.Empty;
        }

        /// <summary>
        /// Gets called when new lead url for a call/action is required
        /// </summary>
        /// <returns>
        /// A new lead url.
        /// </returns>
        public String GetNewLeadUrlForCall()
        {
            // The base new-lead URL is built first. It is filled and returned encoded when no
            // record is assigned, and returned as plain ToString() at the end when an assigned
            // record cannot build its own lead URL.
            Url result = Url.CreateUrlFromRelativeSource(UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(ALVORIA.CrmDataProvider.Helper.Localizations.Synonyms.Lead), UIController.Instance.ManagedConnection, false);

            // With no record assigned, the caller's number is pre-filled into the lead form under
            // the parameter name held in LeadTop1.
            if (assignedObject == null)
            {
                if (CallDirection == PluginDataManager.CallDirection.Incoming)
                {
                    String incNbr = IncomingCallerNbr;
                    if (!String.IsNullOrEmpty(incNbr))
                    {
                        // String.Replace swaps every occurrence of the UnchangedExitCode text, not
                        // just the leading one. It uses the configured ExitCode, or ExitCodeToken
                        // when none is configured.
                        if (incNbr.StartsWith(Prefixes.UnchangedExitCode))
                        {
                            if (String.IsNullOrEmpty(UIController.Instance.ExitCode))
                            {
                                incNbr = incNbr.Replace(Prefixes.UnchangedExitCode, Prefixes.ExitCodeToken);
                            }
                            else
                            {
                                incNbr = incNbr.Replace(Prefixes.UnchangedExitCode, UIController.Instance.ExitCode);
                            }
                        }
                    }
                    // The parameter is added even when the number is null or empty.
                    result.Parameters.Add(UIController.Instance.LeadTop1, incNbr);
                }
                else
                {
                    // Every direction other than Incoming takes the called number.
                    String calleeNbr = CalledNumber;
                    if (!String.IsNullOrEmpty(calleeNbr))
                    {
                        if (calleeNbr.StartsWith(Prefixes.UnchangedExitCode))
                        {
                            if (String.IsNullOrEmpty(UIController.Instance.ExitCode))
                            {
                                calleeNbr = calleeNbr.Replace(Prefixes.UnchangedExitCode, Prefixes.ExitCodeToken);
                            }
                            else
                            {
                                calleeNbr = calleeNbr.Replace(Prefixes.UnchangedExitCode, UIController.Instance.ExitCode);
                            }
                        }
                    }
                    result.Parameters.Add(UIController.Instance.LeadTop1, calleeNbr);
                }

                return result.ToEncodedString();
            }
            else
            {
                // An assigned CrmMetaDataObject builds its own lead URL from the number. Any other
                // assigned type, or a direction that is neither Incoming nor Outgoing, falls
                // through to the unfilled base URL.
                if (assignedObject is CrmMetaDataObject)
                {
                    if (CallDirection == PluginDataManager.CallDirection.Incoming)
                    {
                        return (assignedObject as CrmMetaDataObject).GetNewLeadUrlFromMDO(IncomingCallerNbr);
                    }
                    else if (CallDirection == PluginDataManager.CallDirection.Outgoing)
                    {
                        return (assignedObject as CrmMetaDataObject).GetNewLeadUrlFromMDO(CalledNumber);
                    }
                }
            }

            return result.ToString();
        }


        /// <summary>
        /// Drills down to Crm and constructs the proper url
        /// </summary>
        /// <returns>A properly formulated url for the Crm note form</returns>
        public String GetNewNoteUrl()
        {
            // Builds a new note (annotation) form URL that is pre-filled with a start time and,
            // when possible, the record the note regards and an account.
            EntityMetadata myCustomObject = UIController.Instance.MetaData.GetCustomizeableEntity(Prefixes.AnnotationEntName);

            Boolean forceIfd;

            if (myCustomObject.ObjectTypeCode.HasValue)
            {
                String relativeUrl = UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(Prefixes.AnnotationEntName);


                forceIfd = ServerSettingsController.Instance.ForceIFD;

                // Called with the ForceIFD server setting before the URL is built from the managed
                // connection.
                InitParameterExtensions2.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(UIController.Instance.ManagedConnection.InitParameters, forceIfd);

                Url url = Url.CreateUrlFromRelativeSource(
                                            relativeUrl,
                                            UIController.Instance.ManagedConnection, false);

                // The commenced-on value is the local time formatted with the invariant culture,
                // which gives month/day/year followed by 24-hour time.
                DateTime nowTime = DateTime.Now;
                nowTime = nowTime.ToLocalTime();

                String timeString = nowTime.ToString(CultureInfo.InvariantCulture);
                Char[] s = timeString.ToCharArray();

                nowTime = DateTime.Now;
                nowTime = nowTime.ToUniversalTime();

                nowTime.ToString(Prefixes.TimeStringFormat, CultureInfo.InvariantCulture);

                url.Parameters.Add(Prefixes.CommencedOnUrl, timeString);

                // Regarding and account parameters are added only for a CrmMetaDataObject; for any
                // other assigned object the note form opens with just the commenced-on value.
                if (assignedObject is CrmMetaDataObject)
                {
                    try
                    {
                        try
                        {
                            // A RegardingRecord takes priority over the assigned object. For a
                            // contact, the note regards the contact's parent customer instead of
                            // the contact itself.
                            if (RegardingRecord != null)
                            {
                                if ((RegardingRecord as CrmMetaDataObject).EntityObjectTypeName == "contact")
                                {
                                    // Only the parentcustomerid column is requested. If the
                                    // contact has no parent customer, TryGetValue fails and no
                                    // regarding parameters are added at all.
                                    Entity contact = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("contact", this.RegardingRecord.EntityGuid, new ColumnSet(new String[] { "parentcustomerid" }));
                                    if (contact != null)
                                    {
                                        Object tempObject = null;
                                        if (contact.Attributes.TryGetValue("parentcustomerid", out tempObject))
                                        {
                                            try
                                            {
                                                // All three regarding parameters are added after the
                                                // type-code lookup. If the reference is null or the
                                                // name has no type code (.Value on an empty Nullable
                                                // throws), the empty catch leaves the URL without
                                                // any of them.
                                                EntityReference parentEntityReferenceObject = tempObject as EntityReference;

                                                Guid referenceGuid = parentEntityReferenceObject.Id;
                                                String referenceLogicalName = parentEntityReferenceObject.LogicalName;
                                                String regardingPrimary = parentEntityReferenceObject.Name;

                                                Int32 entityCodeARC2 = UIController.Instance.MetaData.GetEntityTypeCodeFromName(referenceLogicalName).Value;

                                                url.Parameters.Add(Prefixes.UrlRegarding, referenceGuid.ToString());
                                                url.Parameters.Add(Prefixes.UrlRegardingObjectTypeCode, entityCodeARC2.ToString());

                                                if (regardingPrimary != null)
                                                {
                                                    // Each "&" in the display name becomes the "ç="
                                                    // marker, and the name is then encoded twice. For
                                                    // example, "A&B" becomes "Aç=B", then "A%C3%A7=B"
                                                    // after EscapeUriString, and then UrlEncode turns
                                                    // each "%" into "%25" and "=" into "%3d".
                                                    regardingPrimary = regardingPrimary.Replace("&", "ç=");
                                                    regardingPrimary = System.Uri.EscapeUriString(regardingPrimary);
                                                    regardingPrimary = System.Web.HttpUtility.UrlEncode(regardingPrimary);
                                                }

                                                url.Parameters.Add(Prefixes.UrlRegardingObjectIdName, regardingPrimary);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Other regarding record types are used directly, with their
                                    // own id, type code and primary value.
                                    url.Parameters.Add(Prefixes.UrlRegarding, RegardingRecord.EntityGuid.ToString());
                                    url.Parameters.Add(Prefixes.UrlRegardingObjectTypeCode, RegardingRecord.EntityObjectTypeCode.ToString());
                                    String regardingPrimary = RegardingRecord.PrimaryValue;

                                    if (regardingPrimary != null)
                                    {
                                        regardingPrimary = regardingPrimary.Replace("&", "ç=");
                                        regardingPrimary = System.Uri.EscapeUriString(regardingPrimary);
                                        regardingPrimary = System.Web.HttpUtility.UrlEncode(regardingPrimary);
                                    }

                                    url.Parameters.Add(Prefixes.UrlRegardingObjectIdName, regardingPrimary);
                                }
                            }
                            else
                            {
                                // With no RegardingRecord, the assigned object itself becomes the
                                // regarding record.
                                url.Parameters.Add(Prefixes.UrlRegarding, assignedObject.EntityGuid.ToString());
                                url.Parameters.Add(Prefixes.UrlRegardingObjectTypeCode, assignedObject.EntityObjectTypeCode.ToString());
                                String regardingPrimary = assignedObject.PrimaryValue;

                                if (regardingPrimary != null)
                                {
                                    regardingPrimary = regardingPrimary.Replace("&", "ç=");
                                    regardingPrimary = System.Uri.EscapeUriString(regardingPrimary);
                                    regardingPrimary = System.Web.HttpUtility.UrlEncode(regardingPrimary);
                                }

                                url.Parameters.Add(Prefixes.UrlRegardingObjectIdName, regardingPrimary);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while adding regarding parameters shows its message and
                            // stack trace in a message box. Processing then continues, so the
                            // account block below still runs.
                            MessageBox.Show(ex.Message + " --> " + ex.StackTrace, "Exception in GetNewNoteUrl()");
                        }

                        // For an assigned object with type code 1, the account id, the account
                        // logical name and the encoded account name are added as well. This
                        // happens on top of the regarding parameters.
                        if (assignedObject.EntityObjectTypeCode == 1)
                        {
                            url.Parameters.Add(Prefixes.UrlRegardingAccId, assignedObject.EntityGuid.ToString());
                            url.Parameters.Add(Prefixes.UrlRegardingAccType, Prefixes.AccountLogicalName);

                            String regardingPrimary = assignedObject.PrimaryValue;

                            if (regardingPrimary != null)
                            {
                                regardingPrimary = regardingPrimary.Replace("&", "ç=");
                                regardingPrimary = System.Uri.EscapeUriString(regardingPrimary);
                                regardingPrimary = System.Web.HttpUtility.UrlEncode(regardingPrimary);
                            }

                            url.Parameters.Add(Prefixes.UrlRegardingAccValue, regardingPrimary);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The outer handler catches failures from the account block and from the
                        // assignedObject accesses. The URL built so far is still returned encoded.
                        MessageBox.Show(ex.Message + " --> " + ex.StackTrace, "Exception in GetNewNoteUrl() in <IF[entityGuidObject == null]>");
                    }

                }

                return url.ToEncodedString();
            }

            return String.Empty;
        }

        /// <summary>
        /// Gets the new note URL activity.
        /// </summary>
        /// <param name="inGuid">The in GUID.</param>
        /// <returns>
        /// The new note URL activity.
        /// </returns>
        public String GetNewNoteUrlActivity(String inGuid)
        {
            // Returns the note form URL for an existing note id. The same metadata guard and Guid
            // parsing apply as in GetNewCustomActivity.
            EntityMetadata myCustomObject = UIController.Instance.MetaData.GetCustomizeableEntity(Prefixes.AnnotationEntName);

            if (myCustomObject.ObjectTypeCode.HasValue)
            {
                return Url.CreateUrlFromRelativeSource(
                    UIController.Instance.MetaData.GetRelativeEntityOpenUrlFromUrlList2011(Prefixes.AnnotationEntName, new Guid(inGuid)),
                    UIController.Instance.ManagedConnection, false).ToEncodedString();
            }

            return String.Empty;
        }

        /// <summary>
        /// Disconnects the call manually and saves its data.
        /// </summary>
        public void ManualDisconnect()
        {
            // The state, end time and archive state are all set before SaveCallToCrm runs, so the
            // save records the disconnected call. HadConnection decides between an accepted call
            // and a missed call.
            this.ActiveCallState = CALL_STATE.CS_DISCONNECTED;

            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("ManualDisconnect");
            }

            this.endTime = DateTime.Now;

            if (HadConnection)
            {
                this.archiveState = ArchivedCallStates.AcceptedCall;
            }
            else
            {
                this.archiveState = ArchivedCallStates.MissedCall;
            }

            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("CAS=" + this.UniqueCallIdentifier);
            }

            SaveCallToCrm();

            // Listeners are notified only after the save, and they receive this call item.
            if (callStateChanged != null)
            {
                callStateChanged(this);
            }
        }


        /// <summary>
        /// This method is run when a call has been disconnected and the data is to be transfered or opened in Internet Explorer
        /// </summary>
        [ALVORIA.CrmDataProvider.PerfectCoding.MethodName("OpenCrmDataInIE")]
        public void OpenCrmDataInIE(RegistryController.PositionDirection direction = RegistryController.PositionDirection.none)
        {
            // A debugger session with a fresh Guid is opened only while debugging is active. Every
            // later debugger call checks for it, so none of them runs when debugging is off.
            IDebugger _debugger = null;

            if (Debugger.DebuggingIsActive)
            {
                _debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("OpenCRMDataInIE", null);
            }

            String crmUrl;

            try
            {
                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("OpenCrmDataInIE" + direction.ToString());
                }

                // Outlook takes priority over the default browser, which takes priority over
                // Internet Explorer. Only the Internet Explorer path updates isCrmLoaded.
                if (RegistryController.Instance.UseOutlookOnly)
                {
                    // Outlook receives the CRM URL as a command-line argument, while the
                    // default-browser branch passes the URL itself to Process.Start.
                    // GetCrmUrlForCall is evaluated separately in each branch.
                    Process.Start("outlook.exe", GetCrmUrlForCall());
                }
                else if (UIController.Instance.UseDefaultBrowserOnly)
                {
                    Process.Start(GetCrmUrlForCall());
                }
                else
                {
                    crmUrl = GetCrmUrlForCall();

                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Information(crmUrl + " --> " + direction);
                    }

                    // Stores whether Internet Explorer managed to load the page, which is later
                    // visible through isCrmLoaded.
                    isCrmLoaded = NorreVio.Helper.ControllerHelper.OpenUrlInInternetExplorer(crmUrl, direction, true);

                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Information("IE1.isCrmLoaded --> " + isCrmLoaded.ToString());
                    }
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Information("OpenCrmDataInIE successful");
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Error(ex);

                    Exception innerEx = ex.InnerException;

                    while (innerEx != null)
                    {
                        _debugger.InnerError(innerEx);

                        innerEx = innerEx.InnerException;
                    }

                    _debugger.LastException = ex;
                }

                // When ThrowOnException is set, the error propagates to the caller after logging.
                // Otherwise it is swallowed and the method returns normally, with isCrmLoaded
                // unchanged if the failure happened before the assignment.
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Information("OpenCrmDataInIE faulty");
                }
            }
            finally
            {
                // Runs on success, on a swallowed error and on a rethrow, so a started debugging
                // session is always closed.
                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Opens a new note, case or activity form for the call
        /// </summary>
        public void OpenNewActivity(RegistryController.PositionDirection direction = RegistryController.PositionDirection.none)
        {
            // The configuration flags are tested in a fixed order, and the first one that is set
            // wins: group note, call log, client notes entity, auto case, and finally a default
            // activity. The first four branches always open Internet Explorer, whatever
            // UseOutlookOnly or UseDefaultBrowserOnly say.
            if (UIController.Instance.IsSoldeliaGroup && UIController.Instance.IsSoldeliaGroupNote)
            {
                string newNoteUrl = this.GetNewNoteUrl();

                // Drops a single trailing separator left after the last parameter.
                if (newNoteUrl.EndsWith("&"))
                {
                    newNoteUrl = newNoteUrl.Remove(newNoteUrl.Length - 1);
                }

                ControllerHelper.OpenUrlInInternetExplorer(newNoteUrl, direction, true);

                return;
            }

            if (UIController.Instance.NewDemandeB)
            {
                // Hands off to the call log opener, passing on the window position.
                OpenCallLogInBrowser(direction);

                return;
            }

            if (ServerSettingsController.Instance.ClientNotesCustomization)
            {
                String url = CrmHelper.GetCrmEntityUrl(ServerSettingsController.Instance.ClientNotesEntityName);

                // Looks up the option value for the configured category; the code below treats -1
                // as no value.
                Int32 myNewCase = ControllerHelper.GetOptionSetValue(ServerSettingsController.Instance.ClientNotesEntityName, UIController.Instance.ClientNotesCategory, UIController.Instance.ClientNotesValue);

                // With no assigned object but a category found, the URL becomes
                // "...?&<category>=5" for an option value of 5. With neither, it ends in a bare
                // "?", since only a trailing "&" is trimmed.
                url += "?";

                if (this.assignedObject != null)
                {
                    // The record id and name are URL-encoded, but the entity type name is appended
                    // as it is.
                    url += UIController.Instance.RegardingObjectId + "=" + HttpUtility.UrlEncode(this.assignedObject.EntityGuid.ToString()) + "&" +
                        UIController.Instance.RegardingObjectName + "=" + HttpUtility.UrlEncode(this.assignedObject.PrimaryValue) + "&" +
                        UIController.Instance.RegardingObjectType + "=" + this.assignedObject.EntityObjectTypeName.ToString();
                }

                if (myNewCase != -1)
                {
                    url += "&" + UIController.Instance.RegardingObjectCategoryName + "=" + myNewCase;
                }

                if (url.EndsWith("&"))
                {
                    url = url.Remove(url.Length - 1);
                }

                ControllerHelper.OpenUrlInInternetExplorer(url, direction, true);

                return;
            }

            if (UIController.Instance.GenerateAutoCases)
            {
                String url = CrmHelper.GetCrmEntityUrl(Prefixes.IncidentValueName);

                Int32 myOriginCodeOSVValue = -1;

                // The case-origin option value is looked up once and cached on UIController,
                // including a -1 result. Later calls reuse the cached value without querying
                // again.
                if (UIController.Instance.OriginCodeOSVValue == null)
                {
                    myOriginCodeOSVValue = ControllerHelper.GetOptionSetValue(Prefixes.IncidentValueName, ALVORIA.CrmDataProvider.Helper.Localizations.Synonyms.CaseOrigin, ALVORIA.CrmDataProvider.Helper.Localizations.Synonyms.Phone);

                    UIController.Instance.OriginCodeOSVValue = myOriginCodeOSVValue;
                }
                else
                {
                    myOriginCodeOSVValue = UIController.Instance.OriginCodeOSVValue.Value;
                }

                if (this.assignedObject != null)
                {
                    // With an assigned object, its type code and id pre-fill the regarding fields
                    // of the new case form.
                    url += "?" + UIController.Instance.UrlRegardingObjectTypeCode + "=" + this.assignedObject.EntityObjectTypeCode + "&" +
                        UIController.Instance.UrlRegardingObjectIdName + "=" + HttpUtility.UrlEncode(this.assignedObject.EntityGuid.ToString());
                }

                if (myOriginCodeOSVValue != -1)
                {
                    url += "&" + UIController.Instance.CaseOrigincode + "=" + myOriginCodeOSVValue;
                }

                if (url.EndsWith("&"))
                {
                    url = url.Remove(url.Length - 1);
                }

                ControllerHelper.OpenUrlInInternetExplorer(url, direction, true);
                return;
            }

            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("OpenNewActivity()");
            }

            // The default path builds the activity URL itself.
            String newActivityUrl = this.GetNewActivityUrl();


            if (!String.IsNullOrEmpty(newActivityUrl))
            {
                // Turns the character markers in the activity URL back into plain text. For
                // example, "ç=" becomes "&c=", which restores a parameter separator, and "æ="
                // becomes "a=".
                newActivityUrl = newActivityUrl.Replace("ç=", "&c=");
                newActivityUrl = newActivityUrl.Replace("æ=", "a=");
                newActivityUrl = newActivityUrl.Replace("è=", "e=");
                newActivityUrl = newActivityUrl.Replace("ð=", "d=");
                newActivityUrl = newActivityUrl.Replace("ó=", "o=");
            }

            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("newActivityUrl --> " + newActivityUrl);
            }

            // isOpen reports a real result only for the Internet Explorer path and stays true for
            // Outlook and the default browser. Unlike OpenCrmDataInIE, this method does not update
            // isCrmLoaded.
            Boolean isOpen = true;

            if (RegistryController.Instance.UseOutlookOnly)
            {
                Process.Start("outlook.exe", newActivityUrl);
            }
            else if (UIController.Instance.UseDefaultBrowserOnly)
            {
                Process.Start(newActivityUrl);
            }
            else
            {
                isOpen = NorreVio.Helper.ControllerHelper.OpenUrlInInternetExplorer(newActivityUrl, direction, true);
            }

            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("isCrmLoaded --> " + isOpen.ToString());
            }
        }

        /// <summary>
        /// Opens a new activity for an outgoing call
        /// </summary>
        public void OpenNewActivityOutBound()
        {
            // Outgoing calls open an activity only when OutgoingCallOpenActivity is enabled;
            // otherwise the method returns without touching the call's number.
            if (!UIController.Instance.OutgoingCallOpenActivity)
            {
                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("OutBound Suppressed from OI");
                }

                return;
            }

            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("OpenNewActivityOutBound()");
            }

            // The dialled number is copied into the call's incoming-number field, so later reads
            // of the caller number on this call see the outbound number. The same exit-code
            // substitution as for leads is applied to it.
            this.incomingCallerNumber = UIController.Instance.CallOutNumber;

            if (this.incomingCallerNumber != null && this.incomingCallerNumber.StartsWith(Prefixes.UnchangedExitCode))
            {
                if (String.IsNullOrEmpty(UIController.Instance.ExitCode))
                {
                    this.incomingCallerNumber = this.incomingCallerNumber.Replace(Prefixes.UnchangedExitCode, Prefixes.ExitCodeToken);
                }
                else
                {
                    this.incomingCallerNumber = this.incomingCallerNumber.Replace(Prefixes.UnchangedExitCode, UIController.Instance.ExitCode);
                }
            }

            if (UIController.Instance.DebugMode)
            {
                UIController.Instance.DebugMsg("CallPartyObject none yet --> " + IncomingCallerNbr);
            }

            if (UIController.Instance.CallOutNumber != null)
            {
                if (UIController.Instance.DebugMode)
                {
                    UIController.Instance.DebugMsg("New Activity not created -->");
                }

                // The form opens only if the number reaches the configured minimum length and is
                // not an internal number. A shorter number or an internal extension produces no
                // activity.
                if (IncomingCallerNbr.Length >= RegistryController.Instance.MinimumNumberLength && !UIController.Instance.IsInternalNumber(IncomingCallerNbr))
                {
                    if (UIController.Instance.DebugMode)
                    {
                        UIController.Instance.DebugMsg("New Activity created -->");
                    }

                    if (RegistryController.Instance.UseOutlookOnly)
                    {
                        // GetNewActivityUrl is called again in each branch. Only the
                        // default-browser branch passes its result through GetCreatedActivityUrl
                        // before opening it.
                        Process.Start("outlook.exe", this.GetNewActivityUrl());
                    }
                    else if (UIController.Instance.UseDefaultBrowserOnly)
                    {
                        Process.Start(this.GetCreatedActivityUrl(this.GetNewActivityUrl()));
                    }
                    else
                    {
                        ControllerHelper.OpenUrlInInternetExplorer(this.GetNewActivityUrl(),
                            RegistryController.PositionDirection.none, true);
                    }
                }
                else
                {
                    if (UIController.Instance.DebugMode)
                    {
                        UIController.Instance.DebugMsg("New Activity not created -->");
                    }
                }
            }
        }

        #endregion Public Methods
    }
}
