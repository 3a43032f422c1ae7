/*
 * Counts phone call records tied to one regarding activity and builds the predictive dialer list
 * from the CRM connection held by UIController. Both count queries match phone calls on a status
 * code resolved at runtime through GetIdForState("phonecall"); the rescheduled variants also
 * exclude calls whose new_workflownumber equals the configured closed value.
 * GetHowManyClaimedOfCampaign and GetHowManyRescheduledOfCampaign wrap the same steps in optional
 * debugger tracing and return -303 when an exception is caught and not rethrown, while
 * GetHowManyRescheduled lets exceptions reach its caller. ReadPredictiveDialerList loads metadata
 * first and then fills one shared list from two reader methods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Crm.Sdk.Messages;
using NorreVio.Controller;
using NorreVio;
using NorreVio.Classes.ModelPDL;
using ALVORIA.CrmDataProvider.PerfectCoding;


namespace NorreVio.DAL
{
    public partial class PredictiveDialer
    {

        /// <summary>
        /// Counts phone calls regarding activityID whose statuscode equals the configured value,
        /// returning -303 when an exception is swallowed because Debugger.ThrowOnException is
        /// false.
        /// </summary>
        [MethodName("GetHowManyClaimedOfCampaign")]
        public static int GetHowManyClaimedOfCampaign(Guid activityID)
        {
            // The debugger is created only while debugging is active, so every later use checks
            // both the flag and null.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging(MethodInfo.GetCurrentMethod(), null);
            try
            {
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Get how many claimed of activity " + activityID.ToString());

                QueryExpression queryExpression = new QueryExpression("phonecall");
                // No attribute columns are requested, so each returned entity carries only its id
                // and the count is simply the number of rows.
                queryExpression.ColumnSet = new ColumnSet(false);
                queryExpression.Distinct = true;
                queryExpression.Criteria.FilterOperator = LogicalOperator.And;
                // The status code comes back as text and must parse as an integer; a non-numeric
                // value makes int.Parse throw, which the catch below handles like any other
                // failure.
                string stateCode = GetIdForState("phonecall");
                if (string.IsNullOrEmpty(stateCode))
                {
                    if (Debugger.DebuggingIsActive && (debugger != null))
                        debugger.Information("Empty status code id for phonecall entity!");
                    throw new Exception("Empty status code id for phonecall entity!");
                }
                // The OptionSetValue is only unwrapped again through .Value, so the condition
                // compares statuscode against the plain integer.
                OptionSetValue stateCodeValue = new OptionSetValue(int.Parse(stateCode));
                ConditionExpression condition = new ConditionExpression("statuscode", ConditionOperator.Equal, new
                 object[]
                 {stateCodeValue.Value});
                queryExpression.Criteria.AddCondition(condition);
                queryExpression.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, new
                 object[]
                 { activityID });

                // Only the first page of at most 5000 records is requested, so any larger match
                // set is reported as 5000.
                queryExpression.PageInfo = new PagingInfo();
                queryExpression.PageInfo.Count = 5000;
                queryExpression.PageInfo.PageNumber = 1;

                EntityCollection entities = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(queryExpression);
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Retrieved returned result!");
                int claimedCount;
                // A null collection or null entity list counts as zero claimed calls rather than
                // as an error.
                if (entities == null || entities.Entities == null)
                    claimedCount = 0;
                else
                    claimedCount = entities.Entities.Count;
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Entities: " + claimedCount);
                return claimedCount;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && (debugger != null))
                {
                    debugger.Error(ex);
                    // Walks the whole InnerException chain so each nested cause is logged, while
                    // LastException keeps only the outermost exception.
                    for (Exception im = ex.InnerException; im != null; im = im.InnerException)
                        debugger.InnerError(im);
                    debugger.LastException = ex;
                }
                // With ThrowOnException set the exception propagates and the finally block still
                // stops member debugging; otherwise execution falls through to the -303 return.
                if (Debugger.ThrowOnException)
                    throw ex;
                else
                    if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Exception");
            }
            finally
            {
                // Pairs with StartMemberDebugging above and runs on success, on a rethrow and on a
                // swallowed exception.
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.StopMemberDebugging();
            }
            // Reached only after a swallowed exception; a real count is never negative, so callers
            // can tell the two apart.
            return -303;
        }


        /// <summary>
        /// Same query as the traced variant below but with no tracing and no catch, so a missing
        /// status id, a parse failure or a CRM error reaches the caller as an exception.
        /// </summary>
        public static int GetHowManyRescheduled(Guid activityID)
        {
            // The -303 starting value is always replaced, since every path that returns sets the
            // count from the query result.
            int rescheduledCount = -303;
            QueryExpression queryExpression = new QueryExpression("phonecall");
            queryExpression.ColumnSet = new ColumnSet(false);
            queryExpression.Distinct = true;
            queryExpression.Criteria.FilterOperator = LogicalOperator.And;
            string stateCode = GetIdForState("phonecall");
            if (string.IsNullOrEmpty(stateCode))
                throw new Exception("Empty status code id for phonecall entity!");
            OptionSetValue stateCodeValue = new OptionSetValue(int.Parse(stateCode));
            ConditionExpression condition = new ConditionExpression("statuscode", ConditionOperator.Equal, new
             object[]
             {stateCodeValue.Value});
            // Excludes calls whose new_workflownumber equals RegistryController's closed value;
            // this condition and the statuscode and regarding conditions are all ANDed, so a call
            // must satisfy all three.
            ConditionExpression condition2 = new ConditionExpression("new_workflownumber", ConditionOperator.NotEqual,
                                                                     new
                                                                         OptionSetValue(
                                                                         RegistryController.Instance.
                                                                             MyPhoneCallStatus_Closed).Value);
            queryExpression.Criteria.AddCondition(condition);
            queryExpression.Criteria.AddCondition(condition2);
            queryExpression.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, new
             object[]
             { activityID });

            // As in the claimed count, only one page of up to 5000 rows is read, so larger results
            // are capped at 5000.
            queryExpression.PageInfo = new PagingInfo();
            queryExpression.PageInfo.Count = 5000;
            queryExpression.PageInfo.PageNumber = 1;

            EntityCollection entities = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(queryExpression);
            // A null result maps to zero, matching the behaviour of the two traced counting
            // methods.
            if (entities == null || entities.Entities == null)
                rescheduledCount = 0;
            else
            {
                rescheduledCount = entities.Entities.Count;
            }
            return rescheduledCount;
        }


        /// <summary>
        /// Traced version of GetHowManyRescheduled that also logs the generated FetchXml before
        /// running the query, and returns -303 when an exception is swallowed.
        /// </summary>
        [MethodName("GetHowManyRescheduledOfCampaign")]
        public static int GetHowManyRescheduledOfCampaign(Guid activityID)
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging(MethodInfo.GetCurrentMethod(), null);
            try
            {
                // Starts at zero but is always overwritten from the retrieve result before it is
                // returned.
                int rescheduledCount = 0;

                QueryExpression queryExpression = new QueryExpression("phonecall");
                queryExpression.ColumnSet = new ColumnSet(false);
                queryExpression.Distinct = true;
                queryExpression.Criteria.FilterOperator = LogicalOperator.And;
                string stateCode = GetIdForState("phonecall");
                if (string.IsNullOrEmpty(stateCode))
                {
                    if (Debugger.DebuggingIsActive && (debugger != null))
                        debugger.Information("Empty status code id for phonecall entity!");
                    throw new Exception("Empty status code id for phonecall entity!");
                }
                OptionSetValue stateCodeValue = new OptionSetValue(int.Parse(stateCode));
                ConditionExpression condition = new ConditionExpression("statuscode", ConditionOperator.Equal, new
                 object[]
                 {stateCodeValue.Value});
                ConditionExpression condition2 = new ConditionExpression("new_workflownumber", ConditionOperator.NotEqual,
                                                                         new
                                                                             OptionSetValue(
                                                                             RegistryController.Instance.
                                                                                 MyPhoneCallStatus_Closed).Value);
                queryExpression.Criteria.AddCondition(condition);
                queryExpression.Criteria.AddCondition(condition2);
                queryExpression.Criteria.AddCondition("regardingobjectid", ConditionOperator.Equal, new
                 object[]
                 { activityID });

                queryExpression.PageInfo = new PagingInfo();
                queryExpression.PageInfo.Count = 5000;
                queryExpression.PageInfo.PageNumber = 1;

                // Costs an extra CRM round trip on every call, separate from the retrieve; if this
                // conversion request fails, the catch block handles it and no count is taken.
                QueryExpressionToFetchXmlRequest req = new QueryExpressionToFetchXmlRequest();
                req.Query = queryExpression;
                QueryExpressionToFetchXmlResponse response = (QueryExpressionToFetchXmlResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(req);
                // Logged through UIController.DebugMsg whether or not member debugging is active.
                UIController.Instance.DebugMsg("Result fetchXml: " + response.FetchXml);
                

                // The same QueryExpression object is executed that was just converted, so the
                // logged FetchXml describes exactly this query.
                EntityCollection entities = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(queryExpression);
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Retrieved returned result!");
                // Null results count as zero rescheduled calls.
                if (entities == null || entities.Entities == null)
                    rescheduledCount = 0;
                else
                {
                    rescheduledCount = entities.Entities.Count;
                }
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Entities: " + rescheduledCount);
                return rescheduledCount;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && (debugger != null))
                {
                    debugger.Error(ex);
                    for (Exception im = ex.InnerException; im != null; im = im.InnerException)
                        debugger.InnerError(im);
                    debugger.LastException = ex;
                }
                // Rethrows when configured; otherwise the method falls through to return -303
                // after the finally block stops tracing.
                if (Debugger.ThrowOnException)
                    throw ex;
                else
                    if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Exception");
            }
            finally
            {
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.StopMemberDebugging();
            }
            // Returned only after a caught exception that was not rethrown.
            return -303;
        }



        #region PDL Read
        /// <summary>
        /// Builds the dialer list from CRM: null when there is no CRM communicator, otherwise a
        /// list filled by campaign activities followed by custom entities.
        /// </summary>
        [MethodName("ReadPredictiveDialerList")]
        public static List<PDList> ReadPredictiveDialerList()
        {
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
                debugger = Debugger.UserDebugger.StartMemberDebugging(MethodInfo.GetCurrentMethod(), null);

            // Created before the try so an exception during either reader still returns whatever
            // entries were added before the failure.
            List<PDList> pdLists = new List<PDList>();
            try
            {
                // Without a communicator no query can run, so null is returned here instead of an
                // empty list, letting callers tell "not connected" from "nothing found".
                if (UIController.Instance.ManagedConnection.CrmCommunicator == null)
                {
                    if (Debugger.DebuggingIsActive && (debugger != null))
                        debugger.Information("CRM communicator is null! We should connect to the CRM!");
                    return null;
                }
                try
                {
                    // Metadata is read before either list reader runs.
                    ReadPDLMetadatas();
                }
                catch (Exception mdex)
                {
                    if (Debugger.DebuggingIsActive && (debugger != null))
                    {
                        debugger.Error("We couldn't read CRM metadata first error： " + mdex.Message, mdex);
                        debugger.Information("Read pdl process canceled!");
                        return null;
                    }
                }
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Starting to read PDL from CRM!");
                // Both readers append to the same list, so campaign activity entries always come
                // before custom entity entries.
                ReadPowerCampaignActivities(pdLists);
                ReadPowerCustomEntities(pdLists);
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("ReadCampaigns passed no error is there!");

                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.Information("Read PDL process successfully finished!");
            }
            catch (Exception ex)//unhandled exceptions encountered during the read
            {
                // Any failure in the readers is logged only when debugging is active and is never
                // rethrown, so callers get a possibly partial list rather than an exception.
                if (Debugger.DebuggingIsActive && (debugger != null))
                {
                    debugger.Error("Unhandled PDL exception encountered： " + ex.Message + " --- " + ex.StackTrace, ex);
                    for (Exception im = ex.InnerException; im != null; im = im.InnerException)
                        debugger.InnerError(im);
                    debugger.LastException = ex;
                }
            }
            finally
            {
                // Stops member tracing on every exit path, including the early null returns inside
                // the try.
                if (Debugger.DebuggingIsActive && (debugger != null))
                    debugger.StopMemberDebugging();
            }
            return pdLists;
        }
        
        #endregion

    }
}
