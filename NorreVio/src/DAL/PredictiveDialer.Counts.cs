/*
 * Queries CRM phone-call records linked to a campaign activity through regardingobjectid, to count
 * them and to find the earliest moment the campaign can dial again. Each method builds a
 * QueryExpression on phonecall and filters it on the activity. Most also filter on status codes,
 * whose numeric ids come from GetIdForState and are turned back into names by GetStateForId. Each
 * then runs one RetrieveMultiple through UIController's managed connection and reads only the
 * first page of up to 5000 records. The methods marked with MethodName log through a debugger
 * session that opens on entry and closes in finally, and on failure they return DateTime.MaxValue
 * or -303 unless Debugger.ThrowOnException asks for a rethrow; the other methods let exceptions
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreVio.DAL
{
    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Metadata;
    using Microsoft.Xrm.Sdk.Query;

    using ALVORIA.CrmDataProvider.PerfectCoding;

    using NorreVio.Controller;
    using NorreVio.Model;
    using NorreVio.Properties;

/// <summary>
/// Klasa za predictive
/// </summary>
public partial class PredictiveDialer
{
    /// <summary>
    /// The get first next possible date of campaign.
    /// </summary>
    /// <param name="activityID">
    /// The activity id.
    /// </param>
    /// <returns>
    /// The <see cref="DateTime"/>.
    /// </returns>
    [MethodName("GetFirstNextPossibleDateOfCampaign")]
    public static DateTime GetFirstNextPossibleDateOfCampaign(Guid activityID)
    {
            // debug stays null unless debugging is active on entry, so each log call below checks
            // both the flag and debug before using it, and finally closes the session only if one
            // was opened.
            IDebugger debug = null;
            if(Debugger.DebuggingIsActive)
            {
                debug = Debugger.UserDebugger.StartMemberDebugging("NorreVio.DAL - PredictiveDialer - GetFirstNextPossibleDateOfCampaign", null);
            }
            try
            {
   
                // This default is replaced by DateTime.MinValue when no call qualifies; most cases
                // that find a usable call return early from inside the loop instead.
                DateTime dateToReturn = new DateTime();
                // Only three columns are read: subject for logging, statuscode to pick the case,
                // and firstnextpossibility for the date collected from cancelled calls.
                QueryExpression Query = new QueryExpression("phonecall");
                Query.ColumnSet = new ColumnSet("subject", "statuscode", "firstnextpossibility");
                // Distinct drops duplicate rows from the result set.
                Query.Distinct = true;

                // Limits the calls to those whose regardingobjectid is the given campaign
                // activity.
                FilterExpression filterCampaign = new FilterExpression(LogicalOperator.Or);
                filterCampaign.AddCondition("regardingobjectid", ConditionOperator.Equal, activityID);
                if (UIController.Instance.CanUseExtendedPowerDialing == true)
                {
                    filterCampaign.AddCondition("regardingobjectid", ConditionOperator.Equal, activityID);
                }

                Query.Criteria.AddFilter(filterCampaign);
                Query.Criteria.AddFilter(filterCampaign);
                // Only calls whose phonecallstatus equals the open value held by
                // RegistryController are considered. The value is wrapped in an OptionSetValue and
                // unwrapped again, so a plain integer is compared.
                ConditionExpression conditionOpen = new ConditionExpression("phonecallstatus", ConditionOperator.Equal, new OptionSetValue(RegistryController.Instance.MyPhoneCallStatus_Open).Value); // Registry vrednost?
                Query.Criteria.AddCondition(conditionOpen);

                // The second OR group keeps calls whose status code is Ready, empty or 'Cancel by
                // MaliBe'. The outer criteria use the default And operator, so this group is
                // combined with the campaign and open conditions.
                FilterExpression filterPhoneCalls = new FilterExpression(LogicalOperator.Or);

                // GetIdForState maps state names to their numeric status-code ids. int.Parse
                // throws if an id comes back null or non-numeric, and that exception lands in the
                // catch, which returns DateTime.MaxValue.
                string StateId1 = GetIdForState("Ready");
                string StateId2 = GetIdForState("Cancel by MaliBe");

                OptionSetValue StateValueReady = new OptionSetValue(int.Parse(StateId1));
                OptionSetValue StateValue = new OptionSetValue(int.Parse(StateId2));

                ConditionExpression conditionPotencijal1 = new ConditionExpression("statuscode", ConditionOperator.Equal, StateValueReady.Value);
                ConditionExpression conditionPotencijal2 = new ConditionExpression("statuscode", ConditionOperator.Null);
                ConditionExpression conditionPotencijal3 = new ConditionExpression("statuscode", ConditionOperator.Equal, StateValue.Value);

                filterPhoneCalls.Conditions.Add(conditionPotencijal1);
                filterPhoneCalls.Conditions.Add(conditionPotencijal2);
                filterPhoneCalls.Conditions.Add(conditionPotencijal3);

                Query.Criteria.AddFilter(filterPhoneCalls);
                // Only page 1, with at most 5000 records, is requested and no further page is
                // fetched, so a larger campaign is judged on its first 5000 matching calls.
                Query.PageInfo = new PagingInfo();
                Query.PageInfo.Count = 5000;
                Query.PageInfo.PageNumber = 1;

                if (Debugger.DebuggingIsActive)
                {
                    if (debug != null)
                    {
                         debug.Information("Query OK last");
                    }
                 }

                // A single request goes out through the shared managed connection; any exception
                // it raises is handled by the catch at the end.
                EntityCollection results = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(Query);

                if (Debugger.DebuggingIsActive)
                {
                    if (debug != null)
                    {
                        debug.Information("RetrieveMultiple OK");
                    }
                }

                // A null result, a null entity list and zero rows all mean no call qualifies, and
                // each is reported as DateTime.MinValue.
                if ((null == results) || (null == results.Entities) || (results.Entities.Count == 0))
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debug != null)
                        {
                            debug.Information("No phone calls in campaign");
                        }
                    }

                    // nema faktivnih, nema vise o cemu da se prici...
                    dateToReturn = DateTime.MinValue;
                }
                else
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        if (debug != null)
                        {
                            debug.Information("Number of phone calls returned: " + results.Entities.Count);
                        }
                    }

                    // Collects next-possibility times from cancelled calls. Their minimum is the
                    // answer only when the loop finishes without an early return.
                    List<DateTime> listPhonecallDates = new List<DateTime>();
                    foreach (Entity ent in results.Entities)
                    {
                        if (ent != null)
                        {
                            if(Debugger.DebuggingIsActive)
                            {
                                if (debug != null)
                                {
                                    // Subject is read only for the log line; a missing or
                                    // non-string value logs as an empty string.
                                    object objectSubject = null;
                                    string stringSubject = string.Empty;
                                    if (ent.Attributes.TryGetValue("subject", out objectSubject))
                                    {
                                        stringSubject = objectSubject as string;
                                    }

                                    debug.Information("Phonecall subject = " + stringSubject);
                                }
                            }

                            // How statuscode arrives decides the exit: with no key the method
                            // returns today's date, with a null value it returns the current time,
                            // and a value that is not an OptionSetValue is logged and the record
                            // is skipped.
                            if (ent.Attributes.ContainsKey("statuscode"))
                            {
                                if (Debugger.DebuggingIsActive)
                                {
                                    if (debug != null)
                                    {
                                        debug.Information("ent contains statuscode");
                                    }
                                }

                                object value = ent.Attributes["statuscode"];
                                if (value != null)
                                {
                                    OptionSetValue statusCode = value as OptionSetValue;
                                    if (statusCode != null)
                                    {
                                        // The numeric status is turned back into its state name
                                        // and lowercased, so the comparisons below ignore case.
                                        string phonecallState = GetStateForId(statusCode.Value.ToString()).ToLower();

                                        if (Debugger.DebuggingIsActive)
                                        {
                                            if (debug != null)
                                            {
                                                debug.Information(
                                                    phonecallState + " with id " + statusCode.Value.ToString());
                                            }
                                        }

                                        // A single Ready call means the campaign can dial now, so
                                        // the method returns at once without examining the
                                        // remaining records.
                                        if (phonecallState.Equals("ready"))
                                        {
                                            if (Debugger.DebuggingIsActive)
                                            {
                                                if (debug != null)
                                                {
                                                    debug.Information("tu sam, evo me, znaci deo sa ready");
                                                }
                                            }

                                            // DateTime.Now already has Local kind, so ToLocalTime
                                            // returns the same value.
                                            return DateTime.Now.ToLocalTime();
                                        }
                                        // The lowercased name is compared with this exact text,
                                        // including the %20 sequences, so this branch runs only
                                        // when GetStateForId returns the name in that form.
                                        if (phonecallState.Equals("cancel%20by%20malibe"))
                                        {
                                            object firstNextPossibilityObject = null;
                                            if (ent.Attributes.TryGetValue("firstnextpossibility", out firstNextPossibilityObject))
                                            {
                                                if (Debugger.DebuggingIsActive)
                                                {
                                                    if (debug != null)
                                                    {
                                                        debug.Information("FirstNextPossibilty found = " + firstNextPossibilityObject.ToString());
                                                    }
                                                }

                                                // Starts at the current time, so a value that fails
                                                // the cast still adds 'now' to the list instead of
                                                // being dropped.
                                                DateTime firstNextPossibilty = DateTime.Now;
                                                try
                                                {
                                                    // This is an unboxing cast: anything other than a
                                                    // boxed DateTime throws, including a null value, and
                                                    // the catch then keeps the fallback above.
                                                    // ToLocalTime converts a UTC value to local time and
                                                    // leaves a Local value unchanged.
                                                    firstNextPossibilty = (DateTime)firstNextPossibilityObject;
                                                    firstNextPossibilty = firstNextPossibilty.ToLocalTime();
                                                }
                                                catch
                                                {
                                                    if (Debugger.DebuggingIsActive)
                                                    {
                                                        if (debug != null)
                                                        {
                                                            debug.Error("cast exception");
                                                        }
                                                    }
                                                }

                                                if (Debugger.DebuggingIsActive)
                                                {
                                                    if (debug != null)
                                                    {
                                                        debug.Information("firstNextPossibilty = " + firstNextPossibilty.ToShortDateString());
                                                    }
                                                }

                                                // For example, two cancelled calls whose next
                                                // possibility is tomorrow 09:00 and today 15:00 both
                                                // add their times here, and Min after the loop
                                                // returns today 15:00.
                                                listPhonecallDates.Add(firstNextPossibilty);
                                            }
                                            else
                                            {
                                                if (Debugger.DebuggingIsActive)
                                                {
                                                    if (debug != null)
                                                    {
                                                        debug.Information("FirstNextPossibilty NOT found");
                                                    }
                                                }

                                                // A cancelled call with no next-possibility
                                                // attribute counts as callable now and ends the
                                                // search.
                                                return DateTime.Now.ToLocalTime();
                                            }

                                            // Skips to the next record once the cancelled call's
                                            // date has been collected.
                                            continue;
                                        }

                                        // Any other state name is skipped and has no effect on the
                                        // result.
                                        continue;
                                    }
                                    // Reached only when statuscode holds something other than an
                                    // OptionSetValue; after this log the continue further down
                                    // skips the record.
                                    if (Debugger.DebuggingIsActive)
                                    {
                                        if (debug != null)
                                        {
                                            debug.Information("Options set value = NULL");
                                        }
                                    }
                                }
                                else
                                {
                                    if (Debugger.DebuggingIsActive)
                                    {
                                        if (debug != null)
                                        {
                                            debug.Information("ent.Attributi[Statuscode] = NULL");
                                        }
                                    }

                                    // A statuscode key with a null value ends the search with the
                                    // current time.
                                    return DateTime.Now;
                                }
                            }
                            else
                            {
                                if (Debugger.DebuggingIsActive)
                                {
                                    if (debug != null)
                                    {
                                        debug.Information("End of foreach, no statuscode was contained in entities");
                                    }
                                }

                                // A record without a statuscode key ends the whole search with
                                // today's date at midnight. DateTime.Today already has Local kind,
                                // so ToLocalTime does not shift it.
                                return DateTime.Today.ToLocalTime();
                            }

                            continue;
                        }

                        // Reached only for a null entry in the collection, which is logged and
                        // skipped.
                        if (Debugger.DebuggingIsActive)
                        {
                            if (debug != null)
                            {
                                debug.Information("ent = NULL");
                            }
                        }
                    }

                    if (listPhonecallDates.Count > 0)
                    {
                        if (Debugger.DebuggingIsActive)
                        {
                            if (debug != null)
                            {
                                debug.Information("Count > 0");
                            }
                        }

                        // The earliest collected time wins, so the campaign becomes callable when
                        // its soonest cancelled call does. Min cannot throw here because the list
                        // is known to be non-empty.
                        DateTime retDate = listPhonecallDates.Min();

                        if (Debugger.DebuggingIsActive)
                        {
                            if (debug != null)
                            {
                                debug.Information("retDate = " + retDate.ToShortDateString());
                            }
                        }

                        return retDate;
                    }

                    if (Debugger.DebuggingIsActive)
                    {
                        if (debug != null)
                        {
                            debug.Information("Count < 0");
                        }
                    }

                    // The loop finished without an early return and collected nothing, for example
                    // when every record had an unrelated state. This gives the same
                    // DateTime.MinValue as an empty result.
                    dateToReturn = DateTime.MinValue;
                }

                return dateToReturn;
            }
            catch (Exception e)
            {
                // Logs the message and stack, then each nested inner exception in turn, and keeps
                // the exception on the session as LastException.
                if(Debugger.DebuggingIsActive)
                {
                    if (debug != null)
                    {
                        debug.Error("Exception : " + e.Message + "\nStack : " + e.StackTrace);
                        for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException)
                        {
                            debug.InnerError(inner);
                        }
                        debug.LastException = e;
                    }
                }

                // When ThrowOnException is set, the exception goes back to the caller. Otherwise
                // it is swallowed, and DateTime.MaxValue marks the failure, which keeps it apart
                // from MinValue for no eligible call.
                if (Debugger.ThrowOnException)
                {
                    throw e;
                }

                if (Debugger.DebuggingIsActive)
                {
                    if (debug != null)
                    {
                        debug.Information("catch,vrati se null");
                    }
                }

                // vrati najposle ovo
                return DateTime.MaxValue;
            }
        finally
        {
            // Closes the session opened on entry on every exit path, including the early returns
            // inside the loop.
            if(Debugger.DebuggingIsActive)
            {
                if(debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }
    }

    /// <summary>
    /// The get total calls.
    /// </summary>
    /// <param name="activityID">
    /// The activity id.
    /// </param>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public static int GetTotalCalls(Guid activityID)
    {
        // Counts every phone call whose regardingobjectid is the activity, whatever its status.
        // Unlike GetTotalCallsOfCampaign, any exception from the query reaches the caller.
        QueryExpression Query = new QueryExpression("phonecall");
        // ColumnSet(false) requests no attribute columns, only the records themselves, because
        // only their number is used.
        Query.ColumnSet = new ColumnSet(false);
        Query.Distinct = true;

        Query.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, activityID);

        // One page of at most 5000 records is fetched, so the returned count never exceeds 5000.
        Query.PageInfo = new PagingInfo();
        Query.PageInfo.Count = 5000;
        Query.PageInfo.PageNumber = 1;

        EntityCollection results = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(Query);

        // A null collection counts as zero; otherwise the number of records on the single page is
        // the total.
        if ((null == results) || (null == results.Entities))
        {
            return 0;
        }
        else
        {
            return results.Entities.Count;
        }
    }

    /// <summary>
    /// The get total calls of campaign.
    /// </summary>
    /// <param name="activityID">
    /// The activity id.
    /// </param>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    [MethodName("GetTotalCallsOfCampaign")]
    public static int GetTotalCallsOfCampaign(Guid activityID)
    {
        // Runs the same query and count as GetTotalCalls, inside a debugger session and with error
        // handling.
        IDebugger debug = null;
        if (Debugger.DebuggingIsActive)
        {
            debug = Debugger.UserDebugger.StartMemberDebugging("NorreVio.DAL - PredictiveDialer - GetTotalCallsOfCampaign", null);
        }

            try
            {
            QueryExpression Query = new QueryExpression("phonecall");
            Query.ColumnSet = new ColumnSet(false);
            Query.Distinct = true;

            Query.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, activityID);

            Query.PageInfo = new PagingInfo();
            Query.PageInfo.Count = 5000;
            Query.PageInfo.PageNumber = 1;

            EntityCollection results = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(Query);

            if (Debugger.DebuggingIsActive)
            {
                if (debug != null)
                {
                    debug.Information("Query OK last");
                }
            }

            if ((null == results) || (null == results.Entities))
            {
                return 0;
            }
            else
            {
                return results.Entities.Count;
            }
        }
        catch (Exception E)
        {
            // Handles failure like GetFirstNextPossibleDateOfCampaign but returns -303 instead of
            // a date; a real count is never negative, so callers can tell the two apart.
            if (Debugger.DebuggingIsActive)
            {
                if (debug != null)
                {
                    debug.Error(E);
                    for (Exception inner = E.InnerException; inner != null; inner = inner.InnerException)
                    {
                        debug.InnerError(inner);
                    }
                    debug.LastException = E;
                }
            }

            if (Debugger.ThrowOnException)
            {
                throw E;
            }

            if (Debugger.DebuggingIsActive)
            {
                if (debug != null)
                {
                    debug.Information("Return -303");
                }
            }

            return -303;
        }
        finally
        {
            if(Debugger.DebuggingIsActive)
            {
                if(debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }
    }

    /// <summary>
    /// The get how many left.
    /// </summary>
    /// <param name="activityID">
    /// The activity id.
    /// </param>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public static int GetHowManyLeft(Guid activityID)
    {
        // Counts the activity's open calls whose status is neither Potencijal nor Ready.
        // Exceptions reach the caller, including int.Parse failing on a missing state id.
        int howMany = 0;
        
        QueryExpression Query = new QueryExpression("phonecall");
        Query.ColumnSet = new ColumnSet(false);
        Query.Distinct = true;
	//Dodao nov filter za state potencijal/ready
        Query.Criteria.FilterOperator = LogicalOperator.And;
        FilterExpression filterPhoneCalls = new FilterExpression(LogicalOperator.Or);

        // The Potencijal and Ready names are resolved to numeric ids, and both are excluded with
        // NotEqual conditions below.
        string StateId1 = GetIdForState("Potencijal");
        string StateId2 = GetIdForState("Ready");

        OptionSetValue StateValue1 = new OptionSetValue(int.Parse(StateId1));
        OptionSetValue StateValue2 = new OptionSetValue(int.Parse(StateId2));

        ConditionExpression conditionPotencijal1 = new ConditionExpression("statuscode", ConditionOperator.NotEqual, StateValue1.Value);
        ConditionExpression conditionPotencijal2 = new ConditionExpression("statuscode", ConditionOperator.NotEqual, StateValue2.Value);
        // One AND group holds both exclusions and the open-status check, and the outer And
        // criteria add the activity condition, so all four must hold. For example, an open Claimed
        // call is counted, while an open Ready call or a closed Claimed call is not.
        FilterExpression filterStates = new FilterExpression(LogicalOperator.And);
        filterStates.AddCondition(conditionPotencijal1);
        filterStates.AddCondition(conditionPotencijal2);
		//dodao nov filter za open status
        ConditionExpression conditionOpen = new ConditionExpression("phonecallstatus", ConditionOperator.Equal, new OptionSetValue(RegistryController.Instance.MyPhoneCallStatus_Open).Value); // Registry vrednost?
        filterStates.AddCondition(conditionOpen);

        Query.Criteria.AddFilter(filterStates);

        Query.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, activityID);

        // Only the first page of up to 5000 records is read, so the count is capped at 5000.
        Query.PageInfo = new PagingInfo();
        Query.PageInfo.Count = 5000;
        Query.PageInfo.PageNumber = 1;

        EntityCollection results = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(Query);

        // Null results give 0; otherwise the count is the number of records on that page.
        if ((null == results) || (null == results.Entities))
        {
            howMany = 0;
        }
        else
        {
            howMany = results.Entities.Count;
        }

        return howMany;
    }

    /// <summary>
    /// The get how many left of campaign.
    /// </summary>
    /// <param name="campaignactivityID">
    /// The campaignactivity id.
    /// </param>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    [MethodName("GetHowManyLeftOfCampaign")]
    public static int GetHowManyLeftOfCampaign(Guid campaignactivityID)
    {
        // Uses the same filter as GetHowManyLeft, inside a debugger session. Any failure,
        // including a state id that int.Parse cannot read, returns -303 unless ThrowOnException
        // rethrows it.
        IDebugger debug = null;
        if (Debugger.DebuggingIsActive)
        {
            debug = Debugger.UserDebugger.StartMemberDebugging("NorreVio.DAL - PredictiveDialer - GetHowManyLeftOfCampaign", null);
        }

            try
            {
            int howMany = 0;
            QueryExpression Query = new QueryExpression("phonecall");
            Query.ColumnSet = new ColumnSet(false);
            Query.Distinct = true;
	//Dodao nov filter za state potencijal/ready
            Query.Criteria.FilterOperator = LogicalOperator.And;
            FilterExpression filterPhoneCalls = new FilterExpression(LogicalOperator.Or);

            string StateId1 = GetIdForState("Potencijal");
            string StateId2 = GetIdForState("Ready");

            OptionSetValue StateValue1 = new OptionSetValue(int.Parse(StateId1));
            OptionSetValue StateValue2 = new OptionSetValue(int.Parse(StateId2));

            ConditionExpression conditionPotencijal1 = new ConditionExpression("statuscode", ConditionOperator.NotEqual, StateValue1.Value);
            ConditionExpression conditionPotencijal2 = new ConditionExpression("statuscode", ConditionOperator.NotEqual, StateValue2.Value);
            FilterExpression filterStates = new FilterExpression(LogicalOperator.And);
            filterStates.AddCondition(conditionPotencijal1);
            filterStates.AddCondition(conditionPotencijal2);
			//dodao nov filter za open status
            ConditionExpression conditionOpen = new ConditionExpression("phonecallstatus", ConditionOperator.Equal, new OptionSetValue(RegistryController.Instance.MyPhoneCallStatus_Open).Value); // Registry vrednost
            filterStates.AddCondition(conditionOpen);

            // The status group joins the campaign condition added next through the outer
            // criteria's And operator.
            Query.Criteria.AddFilter(filterStates);

            Query.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, campaignactivityID);

            Query.PageInfo = new PagingInfo();
            Query.PageInfo.Count = 5000;
            Query.PageInfo.PageNumber = 1;

            EntityCollection results = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(Query);

            if (Debugger.DebuggingIsActive)
            {
                if (debug != null)
                {
                    debug.Information("RetrieveMultiple OK");
                }
            }

            // A null collection gives 0; otherwise the page size is the result, at most 5000.
            if ((null == results) || (null == results.Entities))
            {
                howMany = 0;
            }
            else
            {
                howMany = results.Entities.Count;
            }

            if (Debugger.DebuggingIsActive)
            {
                if (debug != null)
                {
                    debug.Information("GetHowManyLeftOfCampaign return value = " + howMany);
                }
            }

            return howMany;
        }
        catch (Exception E)
        {
            if (Debugger.DebuggingIsActive)
            {
                if (debug != null)
                {
                    debug.Error(E);
                    for (Exception inner = E.InnerException; inner != null; inner = inner.InnerException)
                    {
                        debug.InnerError(inner);
                    }
                    debug.LastException = E;
                }
            }

            // The exception is rethrown only when configured that way; otherwise -303 marks the
            // failure.
            if (Debugger.ThrowOnException)
            {
                throw E;
            }

            if (Debugger.DebuggingIsActive)
            {
                if (debug != null)
                {
                    debug.Information("Return -303");
                }
            }

            return -303;
        }
        finally
        {
            if(Debugger.DebuggingIsActive)
            {
                if(debug != null)
                {
                    debug.StopMemberDebugging();
                }
            }
        }
    }

    /// <summary>
    /// The get how many claimed.
    /// </summary>
    /// <param name="activityID">
    /// The activity id.
    /// </param>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public static int GetHowManyClaimed(Guid activityID)
    {
        // Counts the activity's calls whose status is Claimed, without a debugger session;
        // exceptions reach the caller.
        QueryExpression Query = new QueryExpression("phonecall");
        Query.ColumnSet = new ColumnSet(false);
        Query.Distinct = true;
        
        Query.Criteria.FilterOperator = LogicalOperator.And;
        string StateIdForClaimed = GetIdForState("Claimed");
        // A null or empty id for Claimed stops the method with an exception before any query is
        // sent, so int.Parse never sees it.
        if (String.IsNullOrEmpty(StateIdForClaimed))
        { throw new Exception("UnaMeSe msg: state with id 6 was not found in MetadataCache"); }

        OptionSetValue statusOptionSetValue = new OptionSetValue(int.Parse(StateIdForClaimed));
        ConditionExpression statusReason = new ConditionExpression("statuscode", ConditionOperator.Equal, statusOptionSetValue.Value);
        Query.Criteria.AddCondition(statusReason);

        // Both the status and the activity conditions sit in the outer criteria, whose operator is
        // set to And above, so both must match.
        Query.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, activityID);

        Query.PageInfo = new PagingInfo();
        Query.PageInfo.Count = 5000;
        Query.PageInfo.PageNumber = 1;

        EntityCollection results = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(Query);

        // -303 is only a starting value: both branches below overwrite it, so the method returns
        // either 0 or the page count.
        int howMany = -303;
        if ((null == results) || (null == results.Entities))
        {
            howMany = 0;
        }
        else
        {
            howMany = results.Entities.Count;
        }

        return howMany;
    }
}
}
