/*
 * Handles a call whose number has been matched against CRM data. OpenCrmDataInBrowser decides
 * whether to act, marks the number resolved, and then takes one of two paths: it builds and sends
 * a payload on the calling thread through PrepareCallPayload and SendToUSD, or it hands
 * HandleCallOpening to a background STA thread through CallActionContext. PrepareCallPayload
 * chooses the record and an optional phone call activity from the call direction, crmData,
 * assignedObject and UIController flags, and passes nine strings to a ReportSender.
 * CreateActivityAndOpen creates a case, note, custom note or phone call activity and opens it,
 * using the first mode that is enabled. The activityId field is shared between these paths: once
 * PrepareCallPayload stores a created activity, CreateActivityAndOpen returns without doing
 * anything.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorreVio.Controller;
using NorreVio.Helper;

namespace NorreVio.Classes
{
    public partial class CTICallItem : IDisposable
    {
        #region "[2] Public Interface"

        /// <summary>
        /// Everything up to each worker thread's Start runs synchronously on the calling thread,
        /// PrepareCallPayload included, so only that work can reach the catch blocks below. When
        /// debugging is active, a debugger is opened per call under a new Guid and stopped in
        /// finally on every exit, including the early return for a PDL client.
        /// </summary>
        [MethodName("OpenCrmDataInBrowser")]
        private void OpenCrmDataInBrowser(string primaryValue)
        {
            IDebugger dbug = null;
            if (Debugger.DebuggingIsActive)
            {
                dbug = Debugger.PluginDebugger(Guid.NewGuid())
                .StartMemberDebugging("OpenInBrowser");
            }

            try
            {
                // The context is created before any exit. CheckIfOKtoProceed later writes the key
                // into it, and the worker thread reads that key; OwnerCallItem lets the thread
                // call back into this item.
                CallActionContext context = new CallActionContext();
                context.OwnerCallItem = this;

                if (Debugger.DebuggingIsActive && dbug != null)
                {
                    dbug.Information("CTICallItem.OpenCrmDataInBrowser opening data for number '" + primaryValue + "' callDirection : " + this.direction +
                        " [GetCrmData] for " + CallerNumber + "/" + CalledNumber + ".");

                    // crmData may be null, in which case nothing about the match is logged. The
                    // first entry's PrimaryValue is shown only when exactly one record matched;
                    // otherwise only the count is logged.
                    if (this.crmData != null)
                    {
                        if (this.crmData.Count == 1)
                        {
                            dbug.Information("CTICallItem.OpenCrmDataInBrowser identified " + crmData[0].PrimaryValue);
                        }
                        else if (this.crmData.Count == 0)
                        {
                            dbug.Information("CTICallItem.OpenCrmDataInBrowser Did not identify data");
                        }
                        else
                        {
                            dbug.Information("CTICallItem.OpenCrmDataInBrowser identified --> " + this.crmData.Count);
                        }
                    }
                }

                //Do nothing !!!
                if (UIController.Instance.IsAttachedToPDL)
                {
                    if (Debugger.DebuggingIsActive && dbug != null)
                    {
                        dbug.Information("CTICallItem.OpenCrmDataInBrowser [CanCreateDemandeEIS] attached to PDL client, nothing to do");
                    }
                    // Returning here skips the delayed thread, MarkNumberResolved and every open
                    // path, so a PDL client leaves this item unchanged.
                    return;
                }

                //[5.0.6] "Demande EIS"
                context.ActivityKey = string.Empty;
                bool canOpenRequest = UIController.Instance.CanCreateDemandeEIS;
                if (Debugger.DebuggingIsActive)
                {
                    if (dbug != null)
                        dbug.Information("CTICallItem.OpenCrmDataInBrowser [CanCreateDemandeEIS] = " + canOpenRequest);
                }
                bool canOpenAccount = UIController.Instance.CanCreateAccount;
                if (Debugger.DebuggingIsActive)
                {
                    if (dbug != null)
                        dbug.Information("CTICallItem.OpenCrmDataInBrowser [CanCreateAccount] = " + canOpenAccount);
                }

                //"Nouvelle Demande EIS"
                if (UIController.Instance.CanCreateDemandeEIS && CallDirection == PluginDataManager.CallDirection.Incoming)
                {
                    // Applies only to incoming calls with CanCreateDemandeEIS set. This check is
                    // independent of the one below, so OpenAfterDelay can run alongside the normal
                    // open path.
                    if (CheckIfOKtoProceed(AssignedDataObject))
                    {
                        // The apartment state must be set before Start. IsBackground stops the
                        // thread from keeping the process alive at shutdown, and OpenAfterDelay
                        // runs concurrently with the rest of this method.
                        Thread t = new Thread(OpenAfterDelay);
                        t.SetApartmentState(ApartmentState.STA);
                        t.IsBackground = true;
                        t.Start();
                    }
                }

                // The out argument writes straight into context.ActivityKey, so the thread started
                // below reads the key produced here. When the check fails, only a debug line is
                // written and nothing opens.
                if (CheckIfOKtoProceed(out context.ActivityKey))
                {
                    // The number is marked resolved before any open is attempted, so the mark
                    // stands even if the open throws. PrepareCallPayload marks the same key again
                    // after it builds its payload.
                    MarkNumberResolved(context.ActivityKey);

                    try
                    {
                        string openMode = "USD";
                        switch (openMode)
                        {
                            case "USD":
                                // With UseUSD, the payload is built and sent on this thread, and
                                // SendToUSD waits for the send to finish. Otherwise
                                // HandleCallOpening runs through ExecuteOnce on a background STA
                                // thread, and this method returns without waiting for it.
                                if (UIController.Instance.UseUSD)
                                {
                                    this.PrepareCallPayload(context.ActivityKey);
                                }
                                else
                                {
                                    Thread t = new Thread(context.ExecuteOnce);
                                    t.SetApartmentState(ApartmentState.STA);
                                    t.IsBackground = true;
                                    t.Start();
                                }
                                break;

                            case "CRMUS":
                                Task.Factory.StartNew(context.ExecuteRepeat);
                                break;
                        }
                    }
                    catch (AggregateException e)
                    {
                        // Exceptions caught here are only logged, never rethrown, and
                        // ThrowOnException is not consulted, so a failing open still lets the
                        // method reach its EXIT line.
                        if (Debugger.DebuggingIsActive)
                        {
                            if (dbug != null)
                            {
                                dbug.Error("CTICallItem.OpenCrmDataInBrowser Main thread uncaught Exception: " + e.Message, e);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (Debugger.DebuggingIsActive)
                        {
                            if (dbug != null)
                            {
                                dbug.Error("CTICallItem.OpenCrmDataInBrowser Main thread uncaught Exception:" + e.Message, e);
                            }
                        }
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && dbug != null)
                    {
                        dbug.Information("CTICallItem.OpenCrmDataInBrowser GenerateResultUrl BAD!!! " + context.ActivityKey);
                    }
                }
                if (Debugger.DebuggingIsActive && dbug != null)
                {
                    dbug.Information("CTICallItem.OpenCrmDataInBrowser EXIT");
                }
            }
            catch (Exception ex)
            {
                // Logs the exception and then each inner exception from outermost to innermost,
                // and keeps the outer one as LastException. It is rethrown only when
                // ThrowOnException is set; otherwise it is swallowed.
                if (Debugger.DebuggingIsActive && dbug != null)
                {
                    dbug.Error(ex);
                    for (Exception ix = ex.InnerException; ix != null; ix = ix.InnerException)
                    {
                        dbug.InnerError(ix);
                    }
                    dbug.LastException = ex;
                }

                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && dbug != null)
                    {
                        dbug.Information("CTICallItem.OpenCrmDataInBrowser EXIT");
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && dbug != null)
                {
                    dbug.StopMemberDebugging();
                }
            }
        }

        /// <summary>Collects the call data (entity, activity and caller number) and passes it on to the service desk
        /// </summary>
        private void PrepareCallPayload(string callNumber)
        {
            // Defaults for an unresolved call: UNKNOWN_NAME for both logon and account name, empty
            // account fields, and the same looked-up string for queue and request number. A call
            // that is neither incoming nor outgoing is sent with these defaults and an empty
            // requestFrom.
            string requestNum, requestLogon;
            string accountId = string.Empty;
            string requestFrom;
            string accountType = string.Empty;
            string accountTitle = string.Empty;
            string requestQueue = StringLookup.ii(-1439172068);
            requestFrom = string.Empty;
            requestLogon = "UNKNOWN_NAME";
            requestNum = StringLookup.ii(-1439172068);
            string accountName = "UNKNOWN_NAME";
            string accountQuery = string.Empty;

            // Incoming calls use the caller number. With no matched records, the unknown-caller
            // options apply; with records, assignedObject decides what is filled. If records exist
            // but assignedObject is null, everything except requestFrom keeps its default and
            // OpenInCrm is not set.
            if (this.CallDirection == PluginDataManager.CallDirection.Incoming)
            {
                requestFrom = this.callerNumber;
                requestQueue = StringLookup.ii(-1439172068);
                if ((this.crmData == null) || (this.crmData.Count == 0))
                {
                    if (UIController.Instance.IC_open_new_acc)
                    {
                        accountName = UIController.Instance.UnknownCallerEntity;
                        // Only this branch changes accountName and accountQuery from their
                        // defaults; accountId stays empty here.
                        accountQuery = "_search=2";
                    }
                    // An activity for an unrecognised number needs both IncomingCallOpenActivity
                    // and OpenActivityUnrecognized. Without IC_gen_act, or when creation returns
                    // Guid.Empty, requestNum becomes New Activity and requestLogon stays
                    // UNKNOWN_NAME.
                    if ((UIController.Instance.IncomingCallOpenActivity == true) &&
                        (UIController.Instance.OpenActivityUnrecognized == true))
                    {
                        if (UIController.Instance.IC_gen_act)
                        {
                            // Creates the phone call with only the caller number and the outgoing
                            // flag false. The id goes into the activityId field, which later makes
                            // CreateActivityAndOpen return at once.
                            this.activityId = ControllerHelper.CreatePhoneCallActivity(string.Empty, string.Empty, Guid.Empty, string.Empty, string.Empty, string.Empty, requestFrom, false, null, null, 0);

                            if (this.activityId != Guid.Empty)
                            {
                                // On success the activity id becomes requestLogon, which is
                                // wrapped before sending.
                                requestLogon = this.activityId.ToString();
                                requestNum = StringLookup.ii(-1439172068);
                            }
                            else
                            {
                                requestNum = "New Activity";
                            }
                        }
                        else
                        {
                            requestNum = "New Activity";
                        }
                    }
                }
                else if (this.assignedObject != null)
                {
                    // OpenInCrm is set as soon as an assigned object exists, even when it is not a
                    // CrmMetaDataObject and nothing else gets filled in.
                    OpenInCrm = true;
                    if (assignedObject is CrmMetaDataObject)
                    {
                        if (UIController.Instance.IC_open)
                        {
                            // Example: an assigned record of type contact with id G gives
                            // accountId G, accountType contact and accountTitle "contact Window
                            // for ".
                            accountId = assignedObject.EntityGuid.ToString();
                            accountType = assignedObject.EntityObjectTypeName;
                            accountTitle = accountType + " Window for ";
                        }

                        if (UIController.Instance.IncomingCallOpenActivity == true)
                        {
                            if (UIController.Instance.IC_gen_act)
                            {
                                // Passes the assigned record's id and type name twice, with the
                                // outgoing flag false; the outcome sets requestLogon and
                                // requestNum exactly as in the unrecognised-number branch.
                                this.activityId = ControllerHelper.CreatePhoneCallActivity(StringLookup.ii(-1439184087), StringLookup.ii(-1439184105),
                                    assignedObject.EntityGuid,
                                    assignedObject.EntityObjectTypeName,
                                    assignedObject.EntityGuid.ToString(),
                                    assignedObject.EntityObjectTypeName,
                                    requestFrom,
                                    false, null, null, 0);
                                if (this.activityId != Guid.Empty)
                                {
                                    requestLogon = this.activityId.ToString();
                                    requestNum = StringLookup.ii(-1439172068);
                                }
                                else
                                {
                                    requestNum = "New Activity";
                                }
                            }
                            else
                            {
                                requestNum = "New Activity";
                            }
                        }
                    }
                }
            }
            else if (this.CallDirection == PluginDataManager.CallDirection.Outgoing)
            {
                // Outgoing calls use the called number and send New Activity as the queue. Records
                // are used only when crmData is non-empty and assignedObject is set, and there is
                // no unknown-number branch.
                requestFrom = this.calledNumber;
                requestQueue = "New Activity";
                //Open data if any
                if ((this.crmData != null) && (crmData.Count != 0) && (this.assignedObject != null))
                {
                    this.OpenInCrm = true;

                    if (assignedObject is CrmMetaDataObject)
                    {
                        // OutgoingCallOpenEntity, OutgoingCallOpenActivity and
                        // OutgoingCallGenerateActivity gate the same steps that IC_open,
                        // IncomingCallOpenActivity and IC_gen_act gate for incoming calls.
                        if (UIController.Instance.OutgoingCallOpenEntity)
                        {
                            accountId = assignedObject.EntityGuid.ToString();
                            accountType = assignedObject.EntityObjectTypeName;
                            accountTitle = accountType + " Window for ";
                        }

                        if ((UIController.Instance.OutgoingCallOpenActivity == true))
                        {
                            if (UIController.Instance.OutgoingCallGenerateActivity)
                            {
                                // Same call as for incoming records, except that the outgoing flag
                                // is true.
                                this.activityId = ControllerHelper.CreatePhoneCallActivity(StringLookup.ii(-1439184087), StringLookup.ii(-1439184105), assignedObject.EntityGuid,
                                    assignedObject.EntityObjectTypeName,
                                    assignedObject.EntityGuid.ToString(),
                                    assignedObject.EntityObjectTypeName,
                                    requestFrom,
                                    true, null, null, 0);
                                if (this.activityId != Guid.Empty)
                                {
                                    requestLogon = this.activityId.ToString();
                                    requestNum = StringLookup.ii(-1439172068);
                                }
                                else
                                {
                                    requestNum = "New Activity";
                                }
                            }
                            else
                            {
                                requestNum = "New Activity";
                            }
                        }
                    }
                }
            }

            // Marks callNumber resolved on every path through this method, before the values are
            // wrapped and sent.
            MarkNumberResolved(callNumber);

            // Wraps the record id in the looked-up prefix and suffix unless it already starts with
            // that prefix, so an id is never wrapped twice; an empty id stays empty.
            if (!string.IsNullOrEmpty(accountId) && !accountId.StartsWith(StringLookup.ii(-1439171285)))
            {
                accountId = StringLookup.ii(-1439171285) + accountId + StringLookup.ii(-1439171293);
            }
            // The logon is wrapped the same way only when it holds an activity id; the
            // UNKNOWN_NAME placeholder is sent as is.
            if (!string.IsNullOrEmpty(requestLogon) && !requestLogon.StartsWith(StringLookup.ii(-1439171285)) && requestLogon != "UNKNOWN_NAME")
            {
                requestLogon = StringLookup.ii(-1439171285) + requestLogon + StringLookup.ii(-1439171293);
            }

            this.SendToUSD(accountId, accountType, accountTitle, requestQueue, requestFrom, requestLogon, requestNum, accountName, accountQuery);
        }

        /// <summary>Sends the collected call data to the service desk in the background and waits for it
        /// </summary>
        [MethodName("SendToUSD")]
        private void SendToUSD(
            string accountId,
            string accountType,
            string accountTitle,
            string requestQueue,
            string requestFrom,
            string requestLogon,
            string requestNum,
            string accountName,
            string accountQuery)
        {
            // The field mapping does not follow the argument order: type, title and id fill fields
            // one to three, and queue, from, logon, request number, name and query fill fields
            // four to nine.
            ReportSender sender = new ReportSender();
            sender.ReportFieldOne = accountType;
            sender.ReportFieldTwo = accountTitle;
            sender.ReportFieldThree = accountId;
            sender.ReportFieldFour = requestQueue;
            sender.ReportFieldFive = requestFrom;
            sender.ReportFieldSix = requestLogon;
            sender.ReportFieldSeven = requestNum;
            sender.ReportFieldEight = accountName;
            sender.ReportFieldNine = accountQuery;

            IDebugger dbug = null;
            if (Debugger.DebuggingIsActive)
            {
                dbug = Debugger.PluginDebugger(Guid.NewGuid())
                .StartMemberDebugging(StringLookup.ii(-1439184135), null);
            }

            try
            {
                if (Debugger.DebuggingIsActive && dbug != null)
                {
                    // The debug line joins eight of the values with a looked-up separator;
                    // accountQuery is left out.
                    string separator = StringLookup.ii(-1439184151);
                    dbug.Information(accountId + separator + accountType + separator + accountTitle + separator + requestQueue + separator +
                        requestFrom + separator + requestLogon + separator + requestNum + separator + accountName);
                }

                // SendReport runs on a task, but Wait blocks this thread until it ends. As a
                // result, the caller of OpenCrmDataInBrowser on the UseUSD path does not continue
                // until the report has been sent or has failed.
                Task sendTask = Task.Factory.StartNew(sender.SendReport);
                try
                {
                    sendTask.Wait();
                }
                catch (AggregateException e)
                {
                    // A failure inside SendReport surfaces from Wait as an AggregateException and
                    // is only logged here, so it never reaches the outer catch and
                    // ThrowOnException does not apply to it.
                    if (Debugger.DebuggingIsActive && dbug != null)
                    {
                        dbug.Error(StringLookup.ii(-1439184159) + e.Message, e);
                    }
                }

                if (Debugger.DebuggingIsActive && dbug != null)
                {
                    dbug.Information("CTICallItem.OpenCrmDataInBrowser EXIT");
                }
            }
            catch (Exception ex)
            {
                // Same handling as in OpenCrmDataInBrowser: log the exception chain, keep
                // LastException, and rethrow only when ThrowOnException is set.
                if (Debugger.DebuggingIsActive && dbug != null)
                {
                    dbug.Error(ex);
                    for (Exception ix = ex.InnerException; ix != null; ix = ix.InnerException)
                    {
                        dbug.InnerError(ix);
                    }
                    dbug.LastException = ex;
                }

                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (Debugger.DebuggingIsActive && dbug != null)
                    {
                        dbug.Information("CTICallItem.OpenCrmDataInBrowser EXIT");
                    }
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && dbug != null)
                {
                    dbug.StopMemberDebugging();
                }
            }
        }

        /// <summary>Creates the activity (case, note, custom note or phone call) that fits the call and opens it
        /// </summary>
        private void CreateActivityAndOpen(RegistryController.PositionDirection position)
        {
            // Modes are tried in a fixed order: auto cases, the LorviBex note, client notes, then
            // phone call. Each mode returns when it finishes, so only the first enabled one runs.
            // An activityId that is already set, for example by PrepareCallPayload, stops the
            // method before any mode.
            if (this.activityId != Guid.Empty)
            {
                return;
            }

            // With GenerateAutoCases, the record type decides. One looked-up type opens a blank
            // form of another looked-up entity. Account and a second looked-up type get a new
            // incident, opened only if creation returns a non-empty id. Any other type, or a
            // failed creation, ends without opening anything.
            if (UIController.Instance.GenerateAutoCases)
            {
                if (this.assignedObject is CrmMetaDataObject)
                {
                    // The type name of the assigned record decides the action; this method has no
                    // catch of its own.
                    string typeName = (this.assignedObject as CrmMetaDataObject).EntityObjectTypeName.ToString();
                    if (typeName == StringLookup.ii(-1439178674))
                    {
                        ControllerHelper.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringLookup.ii(-1439171301)), position);
                        return;
                    }
                    if (typeName == "account" || typeName == StringLookup.ii(-1439178648))
                    {
                        Guid incidentId = ControllerHelper.CreateIncidentActivity(
                                (this.assignedObject as CrmMetaDataObject).EntityGuid,
                                (this.assignedObject as CrmMetaDataObject).EntityObjectTypeName.ToString());
                        if (incidentId != Guid.Empty)
                        {
                            ControllerHelper.OpenUrlInInternetExplorer(GetNewIncidentActivity(incidentId.ToString()), position, true);
                            return;
                        }
                    }
                }
                else
                {
                    // When the assigned object is not a CrmMetaDataObject, including when it is
                    // null, the same blank form as for the first looked-up type is opened.
                    ControllerHelper.OpenInBrowser(CrmHelper.GetCrmEntityUrl(StringLookup.ii(-1439171301)), position);
                }
                return;
            }

            // Needs both IsLorviBex and IsLorviBexNote. A regarding record of the looked-up type
            // takes precedence over the assigned object, and the note is attached to that record's
            // parentcustomerid rather than to the record itself.
            if (UIController.Instance.IsLorviBex && UIController.Instance.IsLorviBexNote)
            {
                if ((this.RegardingRecord is CrmMetaDataObject) && ((this.RegardingRecord as CrmMetaDataObject).EntityObjectTypeName == StringLookup.ii(-1439178658)))
                {
                    // Only parentcustomerid is fetched. Retrieve sits outside the try, so its
                    // failures leave this method, while failures after it are swallowed.
                    Entity regardingEntity = UIController.Instance.ManagedConnection.CrmCommunicator
                    .Retrieve(StringLookup.ii(-1439178658),
                                this.RegardingRecord.EntityGuid,
                                new ColumnSet(new string[] { "parentcustomerid" }));

                    if (regardingEntity != null)
                    {
                        object attrib = null;
                        if (regardingEntity.Attributes.TryGetValue("parentcustomerid", out attrib))
                        {
                            try
                            {
                                // Any exception from here through note creation and opening is
                                // swallowed by the empty catch, so this branch never fails the
                                // caller.
                                var parentCustomer = attrib as EntityReference;
                                var parentCustomerId = parentCustomer.Id;
                                var parentCustomerlogicalName = parentCustomer.LogicalName;

                                Guid noteActivityGuid = ControllerHelper.CreateNoteActivity(parentCustomerId, parentCustomerlogicalName);

                                if (noteActivityGuid != Guid.Empty)
                                {
                                    ControllerHelper.OpenUrlInInternetExplorer(GetNewNoteUrlActivity(noteActivityGuid.ToString()), position, true);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else if (this.assignedObject is CrmMetaDataObject)
                {
                    // Without a matching regarding record, the note goes on the assigned record.
                    // An assigned object of another type creates nothing, and the method still
                    // returns.
                    Guid noteActivityGuid = ControllerHelper.CreateNoteActivity((this.assignedObject as CrmMetaDataObject).EntityGuid, (this.assignedObject as CrmMetaDataObject).EntityObjectTypeName.ToString());

                    if (noteActivityGuid != Guid.Empty)
                    {
                        ControllerHelper.OpenUrlInInternetExplorer(GetNewNoteUrlActivity(noteActivityGuid.ToString()), position, true);
                    }
                }
                return;
            }

            // Uses the entity named by ClientNotesEntityName. A note is created on the assigned
            // record and opened only if creation succeeds; without an assigned CrmMetaDataObject,
            // a blank form of that entity is opened instead.
            if (ServerSettingsController.Instance.ClientNotesCustomization)
            {
                //Open url for custom note / action entity e.g. client_note
                if (this.assignedObject is CrmMetaDataObject)
                {
                    Guid noteId = ControllerHelper.CreateCustomClientNoteActivity((this.assignedObject as CrmMetaDataObject).EntityGuid, (this.assignedObject as CrmMetaDataObject).EntityObjectTypeName.ToString());

                    if (noteId != Guid.Empty)
                    {
                        ControllerHelper.OpenUrlInInternetExplorer(GetNewCustomActivity(noteId.ToString(), ServerSettingsController.Instance.ClientNotesEntityName), position, true);
                        return;
                    }
                }
                else
                {
                    ControllerHelper.OpenInBrowser(CrmHelper.GetCrmEntityUrl(ServerSettingsController.Instance.ClientNotesEntityName), position);
                }
                return;
            }

            // Incoming calls use the caller's number and outgoing calls the called party's. Any
            // other direction leaves the number empty and is treated as incoming below, because
            // outgoingCall is false.
            string phoneNumber = string.Empty;

            if (this.CallDirection == PluginDataManager.CallDirection.Incoming)
            {
                phoneNumber = this.CallerNumber;
            }
            else if (this.CallDirection == PluginDataManager.CallDirection.Outgoing)
            {
                phoneNumber = this.CalledNumber;
            }

            bool outgoingCall = (this.CallDirection == PluginDataManager.CallDirection.Outgoing);

            this.activityId = Guid.Empty;
            // A phone call activity is created only after the call had a connection, or at any
            // time when ReactOnLift is off; otherwise the method ends without creating anything.
            if (this.HadConnection || !UIController.Instance.ReactOnLift)
            {
                string numberPhoneCallTicket = ServerSettingsController.Instance.ReadSetting(StringLookup.ii(-1439184606));

                // Linking order: with no assigned object and no parent, the activity is unlinked;
                // an assigned CrmMetaDataObject comes next; a parent account is used only when
                // assignedObject is null or of another type. An assigned object of another type
                // with no parent creates nothing and falls through to the retry branch.
                if ((assignedObject == null) && (ParentRecord == null))
                {
                    //case: call to number not identified
                    activityId = ControllerHelper.CreatePhoneCallActivity(numberPhoneCallTicket, string.Empty, Guid.Empty, string.Empty, string.Empty, string.Empty, phoneNumber, outgoingCall, null, null, 0);
                }
                else if (assignedObject is CrmMetaDataObject)
                {
                    // With a regarding record, the activity is created on the assigned record, and
                    // the regarding record's id and type are passed as the second pair.
                    if (this.RegardingRecord is CrmMetaDataObject)
                    {
                        CrmMetaDataObject metaData = this.assignedObject as CrmMetaDataObject;
                        CrmMetaDataObject parentMetaData = this.RegardingRecord as CrmMetaDataObject;

                        if (metaData != null)
                        {
                            activityId = ControllerHelper.CreatePhoneCallActivity(numberPhoneCallTicket, string.Empty, metaData.EntityGuid, metaData.EntityObjectTypeName.ToString(), parentMetaData.EntityGuid.ToString(), parentMetaData.EntityObjectTypeName.ToString(), phoneNumber, outgoingCall, null, null, 0);
                        }
                    }
                    else
                    {
                        CrmMetaDataObject metaData = this.assignedObject as CrmMetaDataObject;
                        if (metaData != null)
                        {
                            // Applies only to incoming calls that have a parent record. The
                            // activity is created on the parent as an account, in place of the
                            // assigned record, and an empty string is passed where the other calls
                            // pass the ticket setting.
                            if (ServerSettingsController.Instance.PreferParentAccount && !outgoingCall && this.ParentRecord != null)
                            {
                                //prefer parent account over contact
                                activityId = ControllerHelper.CreatePhoneCallActivity(string.Empty, string.Empty, this.ParentRecord.EntityGuid, "account", this.ParentRecord.EntityGuid.ToString(), "account", phoneNumber, outgoingCall, null, null, 0);
                            }
                            else
                            {
                                // This default link is the only call here that passes this call
                                // item as an extra argument.
                                activityId = ControllerHelper.CreatePhoneCallActivity(numberPhoneCallTicket, string.Empty, metaData.EntityGuid, metaData.EntityObjectTypeName.ToString(), metaData.EntityGuid.ToString(), metaData.EntityObjectTypeName, phoneNumber, outgoingCall, this, null, 0);
                            }
                        }
                    }
                }
                else if (this.ParentRecord != null)
                {
                    activityId = ControllerHelper.CreatePhoneCallActivity(string.Empty, string.Empty, ParentRecord.EntityGuid, "account", ParentRecord.EntityGuid.ToString(), "account", phoneNumber, outgoingCall, null, null, 0);
                }

                // A created activity is still not opened when the Suppress flag for its direction
                // is set, or when the looked-up setting equals none in any letter case. activityId
                // keeps the id either way.
                if (activityId != Guid.Empty)
                {
                    if (outgoingCall)
                    {
                        if (UIController.Instance.SuppressActivityOutgoing)
                            return;
                    }
                    else
                    {
                        if (UIController.Instance.SuppressActivityIncoming)
                            return;
                    }
                    if (!string.IsNullOrEmpty(ServerSettingsController.Instance.ReadSetting(StringLookup.ii(-1439185523))) && ServerSettingsController.Instance.ReadSetting(StringLookup.ii(-1439185523)).ToLower() == "none")
                    {
                        //Do not open activity
                        return;
                    }

                    OpenNewlyCreatedActivity(activityId.ToString(), position);
                }
                else
                {
                    // When creation failed, the personal-number options retry with the assigned
                    // record's type code instead of its type name and without regarding data. The
                    // two options test opposite directions, so at most one retry runs; with no
                    // assigned object, nothing is created or opened.
                    if (UIController.Instance.OpenPhoneActivityOnPersonalNumbersOnIncommingCalls && (!outgoingCall))
                    {
                        //Special option: create and open activity for personal numbers
                        if (assignedObject != null)
                        {
                            activityId = ControllerHelper.CreatePhoneCallActivity(numberPhoneCallTicket, string.Empty, assignedObject.EntityGuid, assignedObject.EntityObjectTypeCode.ToString(), string.Empty, string.Empty, phoneNumber, outgoingCall, null, null, 0);
                        }
                        if (activityId != Guid.Empty)
                        {
                            OpenNewlyCreatedActivity(activityId.ToString(), position);
                        }
                    }
                    if (UIController.Instance.OpenPhoneActivityOnPersonalNumbersOnOutgoingCalls && outgoingCall)
                    {
                        //Special option: create and open activity for personal numbers
                        if (assignedObject != null)
                        {
                            activityId = ControllerHelper.CreatePhoneCallActivity(numberPhoneCallTicket, string.Empty, assignedObject.EntityGuid, assignedObject.EntityObjectTypeCode.ToString(), string.Empty, string.Empty, phoneNumber, outgoingCall, null, null, 0);
                        }
                        if (activityId != Guid.Empty)
                        {
                            OpenNewlyCreatedActivity(activityId.ToString(), position);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the matched prefix, the number without that prefix, and the first part of the
        /// matching entry; with no match the result is empty, the number, empty. Entries are
        /// checked in order, and a later match replaces an earlier one: with setting A|12;B|123,
        /// the number 12345 gives 123, 45, B.
        /// </summary>
        private string[] ResolvePrefixedNumber(string phone)
        {
            string[] retVal = new string[] { string.Empty, phone, string.Empty };
            try
            {
                string[] countryCodes = ServerSettingsController.Instance.ReadSetting(StringLookup.ii(-1439184635)).Split(
                    new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                // Any exception, such as an entry with no second part, is swallowed by the empty
                // catch, and the value built up to that point is returned.
                for (int i = 0; i < countryCodes.Length; i++)
                {
                    string[] splitPair = countryCodes[i].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (phone.StartsWith(splitPair[1]))
                    {
                        retVal = new string[] { splitPair[1], phone.Substring(splitPair[1].Length), splitPair[0] };
                    }
                }
            }
            catch { }
            return retVal;
        }

        /// <summary>The call item and activity key an open request works on.</summary>
        private sealed class CallActionContext
        {
            /// <summary>
            /// OpenCrmDataInBrowser sets both fields before a thread starts; ActivityKey receives
            /// its value there through the out argument.
            /// </summary>
            public CTICallItem OwnerCallItem;
            public string ActivityKey;

            /// <summary>
            /// Both entry points make a single HandleCallOpening call with the stored key, on
            /// whichever thread runs them.
            /// </summary>
            internal void ExecuteOnce()
            {
                OwnerCallItem.HandleCallOpening(ActivityKey);
            }

            internal void ExecuteRepeat()
            {
                OwnerCallItem.HandleCallOpening(ActivityKey);
            }
        }
    }
}
