/*
 * Decides whether the current user may take a predictive-dialer phone call, and records claims and
 * state changes for it in Crm. CheckIfClaimedPDState reads the open call linked to a PDL entity
 * and maps its dialer state label to a PDCallState. For a call with no state, a not yet dialed
 * call or a due rescheduled call, it writes a claim through SetPDState with the row version it
 * read, then asks IsLastClaimFromMe whether that claim is the current user's. SetPDState writes
 * the state and the current user as claimant, checking the row version when one is given, and
 * IsLastClaimFromMe reads them back. CloseTheCall sets a call's state and status unless the UI
 * controller disables closing. The order is write first, then read back, because SetPDState
 * reports true even when its write was rejected.
 */
using System;
using System.Linq;
using System.ServiceModel;
using NorreVio.Classes;
using NorreVio.Controller;
using Microsoft.Xrm.Sdk;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System.Xml.Linq;
using NorreVio.Classes.ModelPDL;

namespace NorreVio.DAL
{
    public partial class PredictiveDialer
    {
        /// <summary>
        /// Loads the current state claim for an entity from Crm.
        /// </summary>
        /// <param name="id">The PDL Entities id.</param>
        /// <returns>
        ///		The current statecode of an pdl entity.
        /// </returns>
        public static PDCallState CheckIfClaimedPDState(Guid id)
        {
            // Unknown is the fallback for every path that cannot read a state, and the outer catch
            // also maps any exception to Unknown after showing it.
            PDCallState result = PDCallState.Unknown;
            // Only the dialer state, the last claim marker and the next call time are needed to
            // decide whether the call may be taken; the row version lets the claim land only on
            // the call as it was seen here.
            QueryExpression query = new QueryExpression("phonecall");
            query.ColumnSet = new ColumnSet(new string[] { "pinpredictivedialerstate", "pinlastclaimedby", "pinnextcalltime", "versionnumber" });
            // The OptionSetValue is built and its Value read straight back, so the condition
            // compares statuscode with the plain integer from the registry setting; only calls in
            // that open status are considered.
            ConditionExpression condition1 = new ConditionExpression("statuscode", ConditionOperator.Equal, new OptionSetValue(RegistryController.Instance.MyPhoneCallStatus_Open).Value);
            query.Criteria.AddCondition(condition1);
            // Only the first matching call is read; if several open calls share the PDL entity id,
            // the one returned first decides the result.
            query.PageInfo.Count = 1;
            query.PageInfo.PageNumber = 1;

            // The PDL entity id is the real filter; the statuscode condition above compares
            // against the configured open status value, not against this id.
            query.Criteria.Conditions.Add(new ConditionExpression("pinpdlentity", ConditionOperator.Equal, id));

            // The server turns the query into FetchXml, because the communicator's Fetch takes
            // FetchXml text and returns the rows as an XML string.
            var req = new QueryExpressionToFetchXmlRequest { Query = (QueryBase)query };

            try
            {
                // Execute sends the conversion request to the server; the FetchXml it returns is
                // then fetched unchanged.
                string fetchXmlBasedOnQueryExpression = ((QueryExpressionToFetchXmlResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(req)).FetchXml;

                string claimfetch = "";

                claimfetch = fetchXmlBasedOnQueryExpression;

                // The result is read as a root with a result element holding one child element per
                // column; option set columns are read through their name attribute as the label,
                // as the switch below relies on.
                string resultString = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(claimfetch, false, null);
                if (resultString != null)
                {
                    // XDocument.Parse throws on malformed text, which the outer catch reports as
                    // Unknown.
                    XDocument resultDoc = XDocument.Parse(resultString);
                    XElement stateElement = null;
                    XElement lastClaimedByElement = null;
                    XElement nextCallTimeElement = null;
                    if (resultDoc != null)
                    {
                        try
                        {
                            // When no row matched there is no result element, so Element returns
                            // null and the chained call throws; the catch turns that into Unknown,
                            // so a missing or non-open call is never claimed.
                            stateElement = resultDoc.Root
                                        .Element("result")
                                        .Element("pinpredictivedialerstate");
                        }
                        catch (Exception)
                        {
                            return PDCallState.Unknown;
                        }

                        try
                        {
                            lastClaimedByElement = resultDoc.Root
                                        .Element("result")
                                        .Element("pinlastclaimedby");
                        }
                        catch (Exception)
                        {
                        }

                        try
                        {
                            // A missing next call time leaves the element null, which only matters
                            // in the Reschedule case, where a null element keeps the result at
                            // Reschedule.
                            nextCallTimeElement = resultDoc.Root
                                        .Element("result")
                                        .Element("pinnextcalltime");

                        }
                        catch (Exception)
                        {
                        }

                        // This chain cannot throw for a missing result element, since that case
                        // already returned above; a missing versionnumber column leaves rowVersion
                        // null, and SetPDState then writes without the row version check.
                        XElement versionElement = resultDoc.Root.Element("result").Element("versionnumber");
                        string rowVersion = versionElement != null ? versionElement.Value : null;

                        // A state column that is absent or has no label attribute is treated as a
                        // call the dialer has not yet touched, so it is claimed straight away.
                        if (stateElement == null || !stateElement.HasAttributes)
                        {
                            // The claim is written only while the call still has the row version
                            // read above, so of two agents racing for the same call the second
                            // claim fails and its read shows the first agent's claim.
                            SetPDState(id, PDCallState.Claimed, null, rowVersion);


                            // SetPDState returns true even when the conditional write was
                            // rejected, so ownership is decided only by reading the claim back:
                            // Unprocessed means this user holds a fresh claim, Unknown that
                            // another agent won.
                            if (IsLastClaimFromMe(id))
                            {
                                result = PDCallState.Unprocessed;
                            }
                            else
                            {
                                result = PDCallState.Unknown;
                            }

                            return result;
                        }
                        else if (stateElement != null && stateElement.HasAttributes)
                        {
                            // The label, not the numeric option value, is matched, so the case
                            // strings must equal the option labels Crm returns; any other label
                            // falls through to the default and yields Unknown.
                            XAttribute state = stateElement.Attribute("name");
                            if (state != null)
                            {
                                string name = state.Value;
                                switch (name)
                                {

                                    // A not yet dialed call is claimed like one with no state, but
                                    // the caller gets Claimed rather than Unprocessed when the
                                    // claim is its own.
                                    case "Not yet dialed":
                                        {
                                            result = PDCallState.Claimed;

                                            // The write is conditional on the row version read
                                            // above; if another agent changed the call in between,
                                            // the write is rejected without an error and the
                                            // read-back below returns Unknown.
                                            SetPDState(id, PDCallState.Claimed, null, rowVersion);

                                            if (IsLastClaimFromMe(id))
                                            {
                                                result = PDCallState.Claimed;
                                            }
                                            else
                                            {
                                                result = PDCallState.Unknown;
                                            }
                                            break;
                                        }
                                    // States already set are mapped without any write, so a call
                                    // claimed by anyone, this user included, is reported as
                                    // Claimed and not claimed again.
                                    case "Claimed":
                                        {
                                            result = PDCallState.Claimed;
                                            break;
                                        }
                                    case "Successful":
                                        {
                                            result = PDCallState.Successful;
                                            break;
                                        }
                                    case "Failed":
                                        {
                                            result = PDCallState.Failed;
                                            break;
                                        }
                                    case "Not connected":
                                        {
                                            result = PDCallState.NotConnected;
                                            break;
                                        }
                                    // A rescheduled call stays Reschedule unless its next call
                                    // time can be read and has already passed; only then is it
                                    // claimed like a call with no state.
                                    case "Reschedule":
                                        {
                                            result = PDCallState.Reschedule;
                                            if (nextCallTimeElement != null && nextCallTimeElement.HasAttributes)
                                            {
                                                // The formatted datetime and timeOffset attributes
                                                // are parsed separately, and the time of day taken
                                                // from timeOffset is added to the parsed datetime
                                                // below.
                                                XAttribute nextCallTime = nextCallTimeElement.Attribute("datetime");
                                                XAttribute nextCallTimeOffset = nextCallTimeElement.Attribute("timeOffset");

                                                if (nextCallTime != null)
                                                {
                                                    // If every parse attempt fails this stays
                                                    // default(DateTime), which is DateTime.MinValue and
                                                    // so compares as already due below.
                                                    DateTime tempRescheduleTime = new DateTime();
                                                    try
                                                    {
                                                        // Parsing tries the current culture, then the user's
                                                        // Crm date format string, then the Crm user's
                                                        // localized culture, each only when the one before
                                                        // threw.
                                                        tempRescheduleTime = DateTime.Parse(nextCallTime.Value);
                                                    }
                                                    catch (Exception)
                                                    {
                                                        try
                                                        {
                                                            // The date format comes from the web service's user
                                                            // settings when the communicator is of that type and
                                                            // has them, otherwise from the current user
                                                            // settings.
                                                            var cs = ALVORIA.CrmDataProvider.ManagedConnection.Instance.CrmCommunicator as ALVORIA.CrmDataProvider.WebService.CrmService2011;

                                                            string format = string.Empty;

                                                            if (cs != null && cs.UserSettings != null)
                                                            {
                                                                format = cs.UserSettings.DateFormatString;
                                                            }
                                                            else
                                                            {
                                                                format = ALVORIA.CrmDataProvider.Titan.Settings.UserSettings.CurrentUserSettings.DateFormatString;
                                                            }

                                                            try
                                                            {
                                                                tempRescheduleTime = DateTime.ParseExact(nextCallTime.Value,
                                                                      format,
                                                                      System.Globalization.CultureInfo.CurrentCulture);
                                                            }
                                                            catch
                                                            {
                                                                // This last fallback uses the Crm user's localized
                                                                // date format; if it also throws, the enclosing
                                                                // empty catch leaves the default value in place.
                                                                tempRescheduleTime = DateTime.Parse(nextCallTime.Value,
                                                                      UIController.Instance.ManagedConnection.CRMLocalizedUserCultureInfo.DateTimeFormat);
                                                            }
                                                        }
                                                        catch (Exception)
                                                        {
                                                        }
                                                    }
                                                    DateTime rescheduleTime = DateTime.MinValue;

                                                    // Get the offset if exist
                                                    if (nextCallTimeOffset != null && !string.IsNullOrEmpty(nextCallTimeOffset.Value))
                                                    {
                                                        // Example: a datetime parsed as midnight with a
                                                        // timeOffset of 14:30 in the user's time format
                                                        // gives an offset of 14 hours 30 minutes, so the
                                                        // reschedule time is 14:30 that day; an offset that
                                                        // does not match the format leaves the offset at
                                                        // zero and the time unchanged.
                                                        try
                                                        {
                                                            TimeSpan offset = new TimeSpan();

                                                            DateTime tempOffset;
                                                            // The offset is parsed with the invariant culture
                                                            // and AssumeLocal, and only its TimeOfDay is kept;
                                                            // the date part that TryParseExact fills in is
                                                            // discarded.
                                                            if (DateTime.TryParseExact(nextCallTimeOffset.Value, ALVORIA.CrmDataProvider.Titan.Settings.UserSettings.CurrentUserSettings.TimeFormatString, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out tempOffset))
                                                            {
                                                                offset = tempOffset.TimeOfDay;
                                                            }

                                                            rescheduleTime = tempRescheduleTime.Add(offset);
                                                        }
                                                        catch (Exception)
                                                        {
                                                            // If adding the offset throws, for example by going
                                                            // past DateTime.MaxValue, the parsed datetime is
                                                            // used without it.
                                                            rescheduleTime = tempRescheduleTime;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        rescheduleTime = tempRescheduleTime;
                                                    }

                                                    try
                                                    {
                                                        // The reschedule time is compared as local time;
                                                        // DateTime.Now is already local, so ToLocalTime
                                                        // leaves it unchanged, and a time equal to now
                                                        // counts as due.
                                                        DateTime crmTime = DateTime.Now;
                                                        if (rescheduleTime.CompareTo(crmTime.ToLocalTime()) <= 0)
                                                        {
                                                            // Update the pdCallState
                                                            SetPDState(id, PDCallState.Claimed, null, rowVersion);

                                                            // If the claim on a due reschedule is not confirmed,
                                                            // the result becomes Unknown instead of Reschedule.
                                                            if (IsLastClaimFromMe(id))
                                                            {
                                                                result = PDCallState.Unprocessed;
                                                            }
                                                            else
                                                            {
                                                                result = PDCallState.Unknown;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {

                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    default:
                                        {
                                            result = PDCallState.Unknown;
                                            break;
                                        }
                                }

                                return result;
                            }
                            else
                            {
                                result = PDCallState.Unknown;
                                return result;
                            }
                        }
                        else
                        {
                            result = PDCallState.Unknown;
                            return result;
                        }
                    }
                    else
                    {
                        result = PDCallState.Unknown;
                        return result;
                    }
                }
                else
                {
                    result = PDCallState.Unknown;
                    return result;
                }

            }
            catch (Exception ex)
            {
                // Any exception, including a failed FetchXml conversion or fetch, is wrapped with
                // a message, shown through the main view model and reported as Unknown.
                Exception extis = new Exception("An error occured while loading the Outbound state of the campaign item.", ex);
                NorreVio.ViewModel.ViewModelLocator.MainStatic.ShowException(extis);
                return PDCallState.Unknown;
            }
        }

        /// <summary>
        /// Checks if the last claim was from me
        /// </summary>
        /// <param name="id">The Pdl guid</param>
        /// <returns>True if the last claim is from me</returns>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("IsLastClaimFromMe")]
        public static bool IsLastClaimFromMe(Guid id)
        {
            // The debugger is created only when debugging is active at entry; every later log call
            // checks both the flag and the instance, and the finally block stops it.
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger debugger = null;

            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
            {
                 debugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.UserDebugger.StartMemberDebugging("IsLastClaimFromMe", null);
            }
            try
            {
                // An empty id cannot match a PDL entity, so false is returned without a query.
                if (Guid.Empty == id)
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("Guid is empty");
                    }
                    return false;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Trying to determine the last claim of " + id.ToString());
                }

                QueryExpression query = new QueryExpression("phonecall");
                query.ColumnSet = new ColumnSet(new string[] { "pinlastclaimedby" });
                query.PageInfo.Count = 1;
                query.PageInfo.PageNumber = 1;
                // Together the three conditions make a row match only if the call for this PDL
                // entity is in the Claimed state and its claimant is the current user; no
                // statuscode filter is applied here, unlike the state check.
                query.Criteria.Conditions.Add(new ConditionExpression("pinpdlentity", ConditionOperator.Equal, id));
                // EqualUserId takes no value; Crm compares the lookup with the calling user's id
                // on the server.
                query.Criteria.Conditions.Add(new ConditionExpression("pinlastclaimedby", ConditionOperator.EqualUserId));

                // GetIdForState maps the state name to its option value as a string, which is used
                // directly as the condition value.
                string actualState = GetIdForState("Claimed");
                // int.Parse throws FormatException for a non-numeric option id, which ends in the
                // catch below and so in false, or in a rethrow when ThrowOnException is set.
                new OptionSetValue(int.Parse(actualState));
                query.Criteria.Conditions.Add(new ConditionExpression("pinpredictivedialerstate", ConditionOperator.Equal, actualState));

                var req = new QueryExpressionToFetchXmlRequest { Query = (QueryBase)query };

                string fetchXmlBasedOnQueryExpression = ((QueryExpressionToFetchXmlResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(req)).FetchXml;

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
                {
                    if (debugger != null)
                    {
                        debugger.Information("fetching with fetch: " + fetchXmlBasedOnQueryExpression);
                    }
                }

                string resultString = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(fetchXmlBasedOnQueryExpression, false, null);

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("result: " + resultString.ToString());
                }

                if (resultString != null)
                {
                    XDocument resultDoc = XDocument.Parse(resultString);

                    // A root without child elements means no call matched all three conditions, so
                    // either the claim is not this user's or the call is no longer Claimed.
                    if (!resultDoc.Root.HasElements)
                    {
                        return false;
                    }

                    // Because the query already filters on the claimant, finding the column in the
                    // matched row is enough to return true; its value is not compared again here.
                    XElement lastClaimedByElement = resultDoc.Root
                                       .Element("result")
                                       .Element("pinlastclaimedby");

                    // XElement.Value is never null, so this check reduces to the element being
                    // present.
                    if (lastClaimedByElement != null && lastClaimedByElement.Value != null)
                    {
                        if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information("found last claim: ");
                        }

                        return true;
                    }
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("nothing found last claim");
                }

                return false;
            }
            catch (Exception ex)
            {
                 if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    // Each inner exception down the chain is logged separately before the original
                    // is stored as LastException.
                    for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        debugger.InnerError(inner);
                    }
                    debugger.LastException = ex;
                }

                // With ThrowOnException set the exception goes to the caller; otherwise execution
                // leaves the catch and reaches the final return false.
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("End of exception handling");
                    }
                }
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                     debugger.StopMemberDebugging();
                }
            }

            // Reached only after a swallowed exception, so a failed check reads the same as a
            // claim held by someone else.
            return false;
        }

        /// <summary>
        /// Closes a single call.
        /// </summary>
        /// <param name="guid">The guid.</param>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("CloseTheCall")]
        public static void CloseTheCall(Guid guid)
        {
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger debugger = null;

            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
            {
                debugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.UserDebugger.StartMemberDebugging("CloseTheCall", null);
            }
            try
            {
                // When the UI controller is set not to close PDL calls the method returns at once;
                // the finally block still stops the debugger.
                if(UIController.Instance.DoNotClosePDLPhoneCallasCompleted)
                    return;

                // The retrieve runs before the state change, so a missing call or a failed read
                // throws into the outer catch and no state is set.
                Entity sucessfullEntity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall", guid, new ColumnSet("pinpredictivedialerstate", "statecode"));

                SetStateRequest state = new SetStateRequest();
                state.EntityMoniker = new EntityReference("phonecall", guid);
                // The call is set to state 1 with status 2 whatever dialer state it has, since
                // that state is not checked.
                state.State = new OptionSetValue(1);
                state.Status = new OptionSetValue(2);

                try
                {
                     // A failed state change is logged and swallowed; the method returns normally,
                     // and the "Call closed." message below is still written.
                     SetStateResponse stateSet = (SetStateResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(state);

                     if (stateSet != null)
                     {
                         if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                         {
                             debugger.Information("Set State : " + stateSet.Results.ToString());
                         }
                     }
                }
                catch (Exception ex1)
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(ex1.Message);
                    }
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Call closed.");
                }
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        debugger.InnerError(inner);
                    }
                    debugger.LastException = ex;
                }

                // Only failures outside the inner try, such as the retrieve, reach here; they are
                // rethrown when ThrowOnException is set and swallowed otherwise.
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("End of exception handling");
                    }
                }
                return;
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                  debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Sets the PD state.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="pdCallState">State of the pd call.</param>
        /// <param name="optionalRescheduleTime">The optional reschedule time.</param>
        /// <param name="rowVersion">The row version the call was read with; when given, the state is
        /// stored only if the call still has it.</param>
        /// <returns></returns>
        [ALVORIA.CrmDataProvider.BrimeZa.MethodName("SetPDState")]
        public static bool SetPDState(Guid id, PDCallState pdCallState, DateTime? optionalRescheduleTime = null, string rowVersion = null)
        {
            ALVORIA.CrmDataProvider.BrimeZa.IDebugger debugger = null;

            if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive)
            {
                 debugger = ALVORIA.CrmDataProvider.BrimeZa.Debugger.UserDebugger.StartMemberDebugging("SetPDState", null);
            }
            try
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Trying to update item " + id.ToString() + " to " + pdCallState.ToString());
                }

                // The enum name is looked up as the state name, for example PDCallState.Claimed as
                // "Claimed", and the option id string is parsed to an int; a non-numeric id throws
                // into the outer catch, which returns false or rethrows.
                OptionSetValue pdState = new OptionSetValue(int.Parse(GetIdForState(pdCallState.ToString())));

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Created option set value.");
                }

                Entity entity = new Entity("phonecall");
                entity.Id = id;
                // A null row version leaves the entity without one, and the update below then
                // takes the unconditional path.
                entity.RowVersion = rowVersion;
                entity.Attributes.Add("pinpredictivedialerstate", pdState);
                // The claim marker names the current user on every state change, not only on
                // claims; IsLastClaimFromMe compares it with the user.
                entity.Attributes.Add("pinlastclaimedby", new EntityReference("systemuser", UIController.Instance.ManagedConnection.CrmCommunicator.GetCurrentCrmUser().UserId));
                if (optionalRescheduleTime != null)
                    entity.Attributes.Add("pinnextcalltime", optionalRescheduleTime.Value.ToUniversalTime());

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Created entity.");
                }

                try
                {
                    // Without a row version the update overwrites whatever is stored; with one,
                    // IfRowVersionMatches makes Crm reject the write if the call changed since it
                    // was read, which is how only one of two racing claims lands.
                    if (rowVersion == null)
                        UIController.Instance.ManagedConnection.CrmCommunicator.Update(entity);
                    else
                        UIController.Instance.ManagedConnection.CrmCommunicator.Execute(new Microsoft.Xrm.Sdk.Messages.UpdateRequest { Target = entity, ConcurrencyBehavior = ConcurrencyBehavior.IfRowVersionMatches });
                }
                // A call changed since it was read with rowVersion is someone else's now; it is not
                // pulled back.
                catch (FaultException ex) when (rowVersion == null)
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("catched concurrent update exception, continuing", ex);
                    }

                    // Someone else has touched the PDL entry, 
                    // but it still could be not claimed anymore 
                    // so check that
                    try
                    {
                        // The pull back runs only for unconditional writes whose update failed;
                        // the current state is read again to decide whether to reopen the call.
                        Entity pdLentity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve("phonecall",
                                                                                            id,
                                                                                            new ColumnSet("pinpredictivedialerstate"));

                        if (pdLentity != null && pdLentity.Attributes.ContainsKey("pinpredictivedialerstate"))
                        {
                            object oldState = null;

                             // A stored option value other than 0 triggers the pull back; a value
                             // that is not an OptionSetValue makes the cast null and the
                             // dereference throw, and the surrounding empty catch swallows that,
                             // so nothing is written.
                             if (pdLentity.Attributes.TryGetValue("pinpredictivedialerstate", out oldState) && (oldState as OptionSetValue).Value != 0)
                            {
                                // PullBack
                                SetStateRequest state = new SetStateRequest();
                                state.EntityMoniker = new EntityReference("phonecall", id);
                                // The call is set back to state 0 with status 1 first, and the
                                // same entity update is repeated only when that request returned a
                                // response.
                                state.State = new OptionSetValue(0);
                                state.Status = new OptionSetValue(1);

                                try
                                {
                                    SetStateResponse stateSet = (SetStateResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(state);
                                    if (stateSet != null)
                                    {
                                        // This second update is unconditional, since this branch
                                        // runs only without a row version; a failure here is
                                        // logged as a state dispute and ignored.
                                        UIController.Instance.ManagedConnection.CrmCommunicator.Update(entity);
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                                    {
                                        debugger.Error("catched state dispute, continuing", ex1);
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                catch (Exception ex)
                {
                    // Every other update failure, including a rejected row version match, is
                    // logged and swallowed, so the method still returns true.
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("catched CRMcommunicator update exception, continuing", ex);
                    }
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Return true from SetPDState()");
                }
                // True means the write was attempted, not that the state was stored;
                // CheckIfClaimedPDState confirms a claim by reading it back through
                // IsLastClaimFromMe.
                return true;
            }
            catch (Exception ex)
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error("An error: " + ex.Message + " , " + ex.StackTrace);
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        debugger.InnerError(inner);
                    }
                    debugger.LastException = ex;
                }

                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.ThrowOnException)
                {
                    throw ex;
                }
                else
                {
                    if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("End of exception handling");
                    }
                }
                // False is returned only for failures outside the update, such as the option id
                // parse or the current user lookup, and only when ThrowOnException is off.
                return false;
            }
            finally
            {
                if (ALVORIA.CrmDataProvider.BrimeZa.Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }
    }
}
