/*
 * Opens CRM pages for a call item and, for unrecognized callers, can create the caller's record
 * and a phone call activity. OpenNewEntity picks the route: a configured CrmServerUrl opens the
 * call URL and stops there; otherwise the lower-cased UnknownCallerEntity setting chooses a
 * contact, account or lead path. Each opening goes through one of three channels, tried in this
 * order: outlook.exe when UseOutlookOnly is set, the shell's default handler when
 * UseDefaultBrowserOnly is set, otherwise ControllerHelper.OpenUrlInInternetExplorer with a screen
 * position. Silent creation writes the call item's activityId and assignedObject, and
 * OpenCallLogInBrowser later reads assignedObject to build its hidden request. Dispose only marks
 * the item as disposed.
 */
#region

using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.BrimeZa;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Helper;
using NorreVio.Models;
using Debugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger;

#endregion

namespace NorreVio.Classes
{
    /// <summary>
    ///     Describes a CTI Call Item
    /// </summary>
    public partial class CTICallItem : IDisposable
    {
        #region Public Methods

        /// <summary>
        /// Opens the CRM form of the record a call was linked to (e.g. the phone number record
        /// found for an incoming call).
        /// </summary>
        public void PopUpCall(EntityReference record)
        {
            // Builds the record's form URL from its logical name and id and opens it with no
            // position argument. Unlike the other openers here, it ignores UseOutlookOnly and
            // UseDefaultBrowserOnly. A null record throws when LogicalName is read.
            ControllerHelper.OpenUrlInInternetExplorer(CrmHelper.GetCrmEntityUrl(record.LogicalName, record.Id));
        }

        /// <summary>
        ///     Opens a new CRM entity for this call
        /// </summary>
        ///     <returns>None</returns>
        [MethodName("OpenNewEntity")]
        public void OpenNewEntity(RegistryController.PositionDirection direction = RegistryController.PositionDirection.none)
        {
            // Despite its name, this holds the id of whichever record was created (contact,
            // account or lead). It stays Guid.Empty when nothing was created, and the check
            // further down relies on that to decide whether to load assignedObject.
            var newContactGuid = Guid.Empty;
            var callerEntityType = "";

            // The debugger object exists only while debugging is active, so every later trace
            // checks both the flag and the null reference.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger
                    .PluginDebugger(Guid.NewGuid())
                    .StartMemberDebugging(MethodInfo.GetCurrentMethod().Name, null);

            try
            {
                // Calls replayed from history never open or create anything. Returning here still
                // runs the finally block, which stops member debugging.
                if (IsCallFromHistory)
                    return;

                // A non-empty CrmServerUrl setting short-circuits everything below. The URL from
                // GetACXUrlForCall is opened and the method returns, so no record is created and
                // activityId and assignedObject are left as they were.
                if (!string.IsNullOrEmpty(ServerSettingsController.Instance.ReadSetting("CrmServerUrl")))
                {
                    if (Debugger.DebuggingIsActive &&
                        debugger != null)
                        debugger.Information("OpenNewEntity():: Creating a new Entity, because I have a Server Connection!");

                    // This precedence repeats through the file: UseOutlookOnly wins over
                    // UseDefaultBrowserOnly, and only when both are off is a positioned window
                    // opened with the direction argument.
                    if (RegistryController.Instance.UseOutlookOnly == true)
                    {
                        // create a URL and start the url via outlook
                        var sUrl = GetACXUrlForCall();
                        // The URL is passed as the command-line argument of outlook.exe, so the
                        // direction argument has no effect on this path.
                        System.Diagnostics.Process.Start("outlook.exe", sUrl);
                    }
                    else if (UIController.Instance.UseDefaultBrowserOnly)
                    {
                        var sUrl = GetACXUrlForCall();
                        // Passing only the URL relies on shell execution to hand it to the
                        // system's default handler. Direction is ignored here too.
                        System.Diagnostics.Process.Start(sUrl);
                    }
                    else
                    {
                        var sUrl = GetACXUrlForCall();
                        ControllerHelper.OpenUrlInInternetExplorer(sUrl, direction);
                    }
                    return;
                }

                // check if we have a caller entity, else we create a new account or contact
                callerEntityType = UIController.Instance.UnknownCallerEntity.ToLower();

                // callerEntityType was lower-cased above, so the setting may use any casing. Any
                // value other than contact, account or lead skips all three branches, opens and
                // creates nothing, and leaves newContactGuid empty.
                if (Debugger.DebuggingIsActive && debugger != null)
                    debugger.Information("OpenNewEntity():: Unrecognized Caller, creating '" + callerEntityType +
                                         "' for '" + IncomingCallerNbr);

                // A null number skips all handling without a log line. The else below belongs to
                // the inner IsInternalNumber test, so only non-null internal numbers produce the
                // debug message.
                if (IncomingCallerNbr != null)
                    if (!UIController.Instance.IsInternalNumber(IncomingCallerNbr))
                    {
                        // Contact path. Without IsIUIproCustomization it opens a blank new-contact
                        // form by URL. With it, the contact is first created on the server and
                        // then opened by its id.
                        if (callerEntityType == "contact")
                        {
                            if (RegistryController.Instance.UseOutlookOnly == true)
                            {
                                Process.Start("outlook.exe", GetNewContactUrlForCall());
                            }
                            else if (UIController.Instance.UseDefaultBrowserOnly)
                            {
                                Process.Start(GetNewContactUrlForCall());
                            }
                            else
                            {
                                if (UIController.Instance.IsIUIproCustomization == false)
                                {
                                    if (Debugger.DebuggingIsActive &&
                                        debugger != null)
                                        debugger.Information("OpenNewEntity() ### AXC ### Unrecognized Caller, open new Contact in AXC Form");

                                    // Opens the form for an unsaved contact, so newContactGuid
                                    // stays empty and assignedObject is not set afterwards.
                                    ControllerHelper.OpenUrlInInternetExplorer(GetNewContactUrlForCall(), direction);
                                }
                                else
                                {
                                    if (Debugger.DebuggingIsActive &&
                                        debugger != null)
                                        debugger.Information("OpenNewEntity():: ### WEBRESOURCE ### Unrecognized Caller, create a new Contact silently and pop it up in AXC Form");

                                    // The caller number and the text "From call routing" go to the
                                    // creation helper. A Guid.Empty result means nothing was
                                    // created, so no form and no activity are opened.
                                    newContactGuid = ControllerHelper.CreateNewContactEntity(IncomingCallerNbr, "From call routing");
                                    if (newContactGuid != Guid.Empty)
                                    {
                                        if (Debugger.DebuggingIsActive &&
                                            debugger != null)
                                            debugger.Information("OpenNewEntity():: Unrecognized Caller, new Contact has been created. Guid is '" +
                                                                 newContactGuid.ToString());

                                        // Opens the new contact in the requested position before
                                        // any activity window, so the record window comes first.
                                        ControllerHelper.OpenUrlInInternetExplorer(CrmHelper.GetCrmEntityUrl("contact", newContactGuid), direction);

                                        #region create new activity and open AXC Form

                                        // With OpenActivityUnrecognized, a phone call activity is
                                        // created for the new contact. It is opened at the
                                        // position GetOppositeDirection returns for direction,
                                        // which keeps it apart from the record window.
                                        if (UIController.Instance.OpenActivityUnrecognized)
                                        {
                                            if (Debugger.DebuggingIsActive &&
                                                debugger != null)
                                                debugger.Information("OpenNewEntity():: ### Create new activity and open AXC Form ###");

                                            // The new record id and its type name identify the
                                            // party the activity belongs to, and the caller number
                                            // is passed along. The remaining null and false
                                            // arguments are passed as they stand.
                                            var newActivityGuid = ControllerHelper.CreatePhoneCallActivity(null, null, newContactGuid,
                                                "contact", null, null, IncomingCallerNbr, false);

                                            if (newActivityGuid != Guid.Empty)
                                            {
                                                if (Debugger.DebuggingIsActive &&
                                                    debugger != null)
                                                    debugger.Information("OpenNewEntity():: Unrecognized Caller, new activity has been created. Guid is '" +
                                                                         newActivityGuid.ToString());

                                                var crmOrderUrl =
                                                    CrmHelper.GetCrmEntityUrl("phonecall", newActivityGuid);
                                                var newPostion = ControllerHelper.GetOppositeDirection(direction);
                                                ControllerHelper.OpenUrlInInternetExplorer(crmOrderUrl, newPostion);
                                                // Stores the created activity on the call item. A
                                                // failed activity creation leaves activityId
                                                // unchanged.
                                                activityId = newActivityGuid;
                                            }
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }

                        else if (callerEntityType == "account")
                        {
                            // Account path. It mirrors the contact path with account URLs and
                            // helpers, but its trace goes to UIController.DebugMsg under DebugMode
                            // instead of the debugger.
                            if (RegistryController.Instance.UseOutlookOnly == true)
                            {
                                Process.Start("outlook.exe", GetNewAccountUrlForCall());
                            }
                            else if (UIController.Instance.UseDefaultBrowserOnly)
                            {
                                Process.Start(GetNewAccountUrlForCall());
                            }
                            else
                            {
                                if (UIController.Instance.IsIUIproCustomization == false)
                                {
                                    ControllerHelper.OpenUrlInInternetExplorer(GetNewAccountUrlForCall(), direction);
                                }
                                else
                                {
                                    if (UIController.Instance.DebugMode == true)
                                        UIController.Instance.DebugMsg("### MIBEVIO ### Unrecognized Caller, create a new " + callerEntityType +
                                                                       " from '" +
                                                                       IncomingCallerNbr);

                                    // Reuses newContactGuid for the account id, so the lookup
                                    // after the branches loads an account with the account search
                                    // fields.
                                    newContactGuid = ControllerHelper.CreateNewAccountEntity(IncomingCallerNbr, "From call routing");
                                    if (newContactGuid != Guid.Empty)
                                    {
                                        ControllerHelper.OpenUrlInInternetExplorer(CrmHelper.GetCrmEntityUrl("account", newContactGuid), direction);

                                        #region create new activity and open AXC Form

                                        if (UIController.Instance.OpenActivityUnrecognized)
                                        {
                                            var newActivityGuid = ControllerHelper.CreatePhoneCallActivity(null, null, newContactGuid, "account", null, null, IncomingCallerNbr, false);
                                            if (newActivityGuid != Guid.Empty)
                                            {
                                                var crmOrderUrl = CrmHelper.GetCrmEntityUrl("phonecall", newActivityGuid);
                                                var newPostion = ControllerHelper.GetOppositeDirection(direction);
                                                ControllerHelper.OpenUrlInInternetExplorer(crmOrderUrl, newPostion);
                                                activityId = newActivityGuid;
                                            }
                                        }

                                        #endregion
                                    }
                                }
                            }
                        }
                        else if (callerEntityType == "lead")
                            if (RegistryController.Instance.UseOutlookOnly == true)
                            {
                                // Lead path. The else-if without braces wraps this whole if/else
                                // chain and mirrors the account path with lead URLs and helpers.
                                Process.Start("outlook.exe", GetNewLeadUrlForCall());
                            }
                            else if (UIController.Instance.UseDefaultBrowserOnly)
                            {
                                Process.Start(GetNewLeadUrlForCall());
                            }
                            else
                            {
                                if (UIController.Instance.IsIUIproCustomization == false)
                                {
                                    ControllerHelper.OpenUrlInInternetExplorer(GetNewLeadUrlForCall(), direction);
                                }
                                else
                                {
                                    if (UIController.Instance.DebugMode == true)
                                        UIController.Instance.DebugMsg("### MIBEVIO ### Unrecognized Caller, create a new " + callerEntityType +
                                                                       " from '" +
                                                                       IncomingCallerNbr);

                                    // A lead created here is also picked up by the assignedObject
                                    // lookup below, using the search setting whose type is "lead".
                                    newContactGuid = ControllerHelper.CreateNewLeadEntity(IncomingCallerNbr, "From call routing");
                                    if (newContactGuid != Guid.Empty)
                                    {
                                        ControllerHelper.OpenUrlInInternetExplorer(CrmHelper.GetCrmEntityUrl("lead", newContactGuid), direction);
                                        #region create new activity and open AXC Form

                                        if (UIController.Instance.OpenActivityUnrecognized)
                                        {
                                            var newActivityGuid = ControllerHelper.CreatePhoneCallActivity(null,
                                                null, newContactGuid, "lead", null, null,
                                                IncomingCallerNbr, false);
                                            if (newActivityGuid != Guid.Empty)
                                            {
                                                var crmOrderUrl = CrmHelper.GetCrmEntityUrl("phonecall",
                                                    newActivityGuid);
                                                var newPostion = ControllerHelper.GetOppositeDirection(direction);
                                                ControllerHelper.OpenUrlInInternetExplorer(crmOrderUrl, newPostion);
                                                activityId = newActivityGuid;
                                            }
                                        }

                                        #endregion
                                    }
                                }
                            }

                        // Runs only after a silent creation succeeded. The new record is read back
                        // with the configured search columns and wrapped as the call item's
                        // assigned object, so later steps see the caller as recognized.
                        if (newContactGuid != Guid.Empty)
                        {
                            var newCrmEntity = (Entity)null;

                            // Matches the lower-cased type against CrmEntityType with a
                            // case-sensitive comparison, so a setting stored as "Contact" would
                            // not match. With no match, the record exists in CRM but
                            // assignedObject is not set.
                            var newSearchSetting = EntitySearch.Instance.EntitySearchSettingsList.Where(sName => sName.CrmEntityType == callerEntityType)
                                .FirstOrDefault();
                            if (newSearchSetting != null)
                            {
                                // An empty field list skips the retrieval, because a ColumnSet
                                // with no columns would return no usable fields.
                                var newFieldList = newSearchSetting.SearchFields.ToList();
                                if (newFieldList != null)
                                    if (newFieldList.Count > 0)
                                    {
                                        // Retrieves only the configured columns for the id just
                                        // created, through the shared managed connection.
                                        newCrmEntity =
                                            UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(callerEntityType, newContactGuid,
                                                new ColumnSet(newFieldList.ToArray()));
                                        if (newCrmEntity != null)
                                        {
                                            var myLocalEntity = new CrmMetaDataObject(newCrmEntity);
                                            assignedObject = myLocalEntity;
                                        }
                                    }
                            }
                        }
                    }
                    else
                    {
                        // Internal numbers open nothing and create nothing. The message shows
                        // callerEntityType, not the number.
                        if (UIController.Instance.DebugMode == true)
                            UIController.Instance.DebugMsg("Call from '" + callerEntityType +
                                                           "' is internal, we do not open an entity and we do not create a new activity (automagically)!");
                    }

                if (Debugger.DebuggingIsActive &&
                    debugger != null)
                    debugger.Information("OpenNewEntity():: Unrecognized Caller, leaving this proc.");
            }
            catch (Exception ex)
            {
                // Logs the exception and then walks the InnerException chain one level at a time,
                // so the deepest cause is recorded too. LastException keeps the outer exception.
                if (Debugger.DebuggingIsActive &&
                    debugger != null)
                {
                    debugger.Error(ex);
                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debugger.InnerError(inner);
                        inner = inner.InnerException;
                    }
                    debugger.LastException = ex;
                }

                // With ThrowOnException the exception propagates to the caller. Otherwise it is
                // swallowed, the method returns normally, and any record already created stays in
                // CRM.
                if (Debugger.ThrowOnException)
                    throw ex; // hand it further down to the original ex-logic

                if (Debugger.DebuggingIsActive &&
                    debugger != null)
                    debugger.Information("OpenNewEntity():: Leaving this proc after an error.");
            }
            finally
            {
                // Runs on every exit path, including the early returns for history calls and for
                // the server-URL route.
                if (Debugger.DebuggingIsActive &&
                    debugger != null)
                    debugger.StopMemberDebugging();
            }
        }

        /// <summary>
        ///     open a newly created activity. used by the send web event method
        /// </summary>
        /// <param name="inGuid"></param>
        public void OpenNewlyCreatedActivity(string inGuid, RegistryController.PositionDirection direction = RegistryController.PositionDirection.none)
        {
            // Both debug lines print the same Guid that the URL is built from.
            if (UIController.Instance.DebugMode == true)
                UIController.Instance.DebugMsg("### For sending WE, using Guid '" + inGuid);

            if (UIController.Instance.DebugMode == true)
                UIController.Instance.DebugMsg("### open a newly created activity ### Guid '" + inGuid);

            // open created activity
            var thisNbr = string.Empty;
            // Picks the number to classify. An incoming call uses IncomingCalledNbr and falls back
            // to callerNumber when it is empty. Every other direction uses calledNumber. For
            // example, an incoming call with an empty called number and caller number 0301234 is
            // classified by 0301234.
            if (CallDirection == PluginDataManager.CallDirection.Incoming)
            {
                thisNbr = IncomingCalledNbr;

                if (string.IsNullOrEmpty(thisNbr))
                    thisNbr = callerNumber;
            }
            else
            {
                thisNbr = calledNumber;
            }

            // A null number opens nothing and logs nothing.
            if (thisNbr != null)
                if (!UIController.Instance.IsInternalNumber(thisNbr))
                {
                    // External numbers always open the activity, using the usual channel
                    // precedence.
                    if (RegistryController.Instance.UseOutlookOnly == true)
                    {
                        var cUrl = GetCreatedActivityUrl(inGuid);
                        System.Diagnostics.Process.Start("outlook.exe", cUrl);
                    }
                    else if (UIController.Instance.UseDefaultBrowserOnly)
                    {
                        System.Diagnostics.Process.Start(GetCreatedActivityUrl(inGuid));
                    }
                    else
                    {
                        ControllerHelper.OpenUrlInInternetExplorer(GetCreatedActivityUrl(inGuid), direction);
                    }
                }
                else if (UIController.Instance.IsInternalNumber(thisNbr) && RegistryController.Instance.InternalCall_OpenIE_IN)
                {
                    // Internal numbers open the activity only when InternalCall_OpenIE_IN is set.
                    // Despite that setting's name, the same three channels apply.
                    if (RegistryController.Instance.UseOutlookOnly == true)
                    {
                        Process.Start("outlook.exe", GetCreatedActivityUrl(inGuid));
                    }
                    else if (UIController.Instance.UseDefaultBrowserOnly)
                    {
                        Process.Start(GetCreatedActivityUrl(inGuid));
                    }
                    else
                    {
                        ControllerHelper.OpenUrlInInternetExplorer(GetCreatedActivityUrl(inGuid), direction);
                    }
                }
                else
                {
                    // The text mentions MinimumNumberLength, but this branch is reached by any
                    // internal number while InternalCall_OpenIE_IN is off.
                    if (UIController.Instance.DebugMode == true)
                        UIController.Instance.DebugMsg("Call to '" + thisNbr + "' is internal and number length is below '" +
                                                       RegistryController.Instance.MinimumNumberLength +
                                                       "', we do not open an entity and we do not create a new activity (automagically)!");
                }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a query string for the new_SendArchiveTIClientCall URL and opens it in a hidden
        /// window, so the request fires without showing a page. The position is still passed to the
        /// helper.
        /// </summary>
        private void OpenCallLogInBrowser(RegistryController.PositionDirection _position)
        {
            // The timestamp is UTC, written as month/day/year hour:minute with no zero padding, so
            // 14:05 becomes "14:5". All five parts read the same captured value, so they cannot
            // straddle a minute boundary.
            var now = DateTime.Now;
            var oneParameters = new List<KeyValuePair<string, string>>();
            oneParameters.Add(new KeyValuePair<string, string>("new_debugfield",
                now.ToUniversalTime().Month + "/" + now.ToUniversalTime().Day + "/" + now.ToUniversalTime().Year + " " +
                now.ToUniversalTime().Hour + ":" + now.ToUniversalTime().Minute));
            // Uses the direction field, not the _position parameter: callerNumber by default,
            // calledNumber for outgoing calls.
            var _webEventIncomingCalledNbr = callerNumber;
            if (direction == PluginDataManager.CallDirection.Outgoing)
                _webEventIncomingCalledNbr = calledNumber;
            // With an assigned object, a contact adds its id and its primary value twice (as jump
            // point and as call detail), while other types add only the call detail. Without one,
            // the number becomes the call detail.
            if (AssignedDataObject != null)
            {
                if (assignedObject.EntityObjectTypeName == "contact")
                {
                    oneParameters.Add(new KeyValuePair<string, string>("new_debugfield2", assignedObject.EntityGuid.ToString()));
                    oneParameters.Add(new KeyValuePair<string, string>("new_jumppoint", assignedObject.PrimaryValue));
                    oneParameters.Add(new KeyValuePair<string, string>("new_calldetail", assignedObject.PrimaryValue));
                }
                else
                {
                    oneParameters.Add(new KeyValuePair<string, string>("new_calldetail", assignedObject.PrimaryValue));
                }
            }
            else
            {
                oneParameters.Add(new KeyValuePair<string, string>("new_calldetail", _webEventIncomingCalledNbr));
            }
            // new_callstate always carries the number, whether or not an object is assigned.
            oneParameters.Add(new KeyValuePair<string, string>("new_callstate", _webEventIncomingCalledNbr));
            // build uri
            var completeUrl = CrmHelper.GetCrmEntityUrl("new_SendArchiveTIClientCall");
            if (oneParameters.Count > 0)
            {
                completeUrl += "?debug=true";
                for (var i = 0; i < oneParameters.Count; i++)
                {
                    if (i != 0) completeUrl += "&";
                    // Values are URL-encoded with HttpUtility.UrlEncode, but keys are appended
                    // raw, so any new key must already be URL-safe.
                    completeUrl += oneParameters[i].Key + "=" + System.Web.HttpUtility.UrlEncode(oneParameters[i].Value);
                }
            }
            // visibility: false keeps the window hidden.
            ControllerHelper.OpenUrlInInternetExplorer(completeUrl, _position, visibility: false);
        }

        /// <summary>
        /// Sets isDisposed only once and releases nothing, so repeated calls do nothing. The
        /// disposing flag is not read.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
                isDisposed = true;
        }

        /// <summary>
        ///     Implement IDisposable.
        ///     Do not make this method virtual.
        ///     A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization tells the runtime not to run a finalizer for this item
            // after explicit disposal.
            Dispose(true);
            GC.SuppressFinalize(this); // Take yourself off the Finalization queue 
        }

        /// <summary>
        /// Blocks the calling thread for 500 ms before calling CreateDemandRecord with no position,
        /// so running it on the UI thread would freeze the window for that time.
        /// </summary>
        private void OpenAfterDelay()
        {
            Thread.Sleep(500);
            CreateDemandRecord(RegistryController.PositionDirection.none);
        }

        #endregion
    }
}
