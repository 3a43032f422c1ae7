/*
 * Reads phone call and campaign activity records from the CRM through the SDK query API and turns
 * each call's state option-set value into a PDCallState. The static dictionary pDStateDictionary
 * pairs state ids (keys, compared with the option value written as a decimal string) with state
 * names (values, compared with PDCallState names). The query methods look up those ids through
 * GetIdForState, so the dictionary must be filled before they run; a name it lacks resolves to an
 * empty string. Every query goes through the connection held by UIController.Instance and reads
 * only the first page of at most 5000 records. The three static events keep their subscribers in
 * private static delegate fields through custom add and remove accessors.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using NorreVio.Classes;
using NorreVio.Controller;
using ModelPDL = NorreVio.Classes.ModelPDL;

namespace NorreVio.DAL
{
    using Constants = NorreVio.Constants.Constants;
    public partial class PredictiveDialer
    {

        private static object pdlLock = new object();
        private static object SyncRoot = new object();

        /// <summary>
        /// The custom accessors combine subscribers into the private static addedHandler field;
        /// PDLRemoved and PDLModified follow the same pattern with their own fields.
        /// </summary>
        public static event PDLChangedHandler PDLAdded
        {
            add { addedHandler += value; }
            remove { addedHandler -= value; }
        }
        public static event PDLChangedHandler PDLRemoved
        {
            add { pdlRemovedHandler += value; }
            remove { pdlRemovedHandler -= value; }
        }
        public static event PDLChangedHandler PDLModified
        {
            add { pdlModifiedHandler += value; }
            remove { pdlModifiedHandler -= value; }
        }

        /// <summary>
        /// Static and shared by all callers. As a hypothetical example, an entry with key "7" and
        /// value "Claimed" makes GetIdForState("Claimed") return "7" and GetStateForId("7") return
        /// "Claimed".
        /// </summary>
        public static Dictionary<string, string> pDStateDictionary = new Dictionary<string, string>();



        /// <summary>
        /// Reverse lookup by value, done with a linear scan. It returns the key of the first
        /// matching entry in enumeration order, or string.Empty when nothing matches. A null param
        /// never matches, because a non-null string compares greater than null.
        /// </summary>
        public static string GetIdForState(string param)
        {
            string name = string.Empty;
            foreach (KeyValuePair<string, string> kvp in PredictiveDialer.pDStateDictionary)
            {
                {
                    // String.CompareTo uses culture-sensitive comparison, so a result of 0 means
                    // equal under the current culture rather than an ordinal byte match.
                    if (kvp.Value.CompareTo(param) == 0)
                    {
                        return kvp.Key;
                    }
                }
            }
            return name;
        }
        /// <summary>
        /// Forward lookup by key through the same scan instead of the indexer, so a missing key
        /// yields string.Empty rather than a KeyNotFoundException.
        /// </summary>
        public static string GetStateForId(string param)
        {
            string name = string.Empty;
            foreach (KeyValuePair<string, string> kvp in PredictiveDialer.pDStateDictionary)
            {
                {
                    if (kvp.Key.CompareTo(param) == 0)
                    {
                        return kvp.Value;
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// True only when the campaign activity with this id exists and passes all three filters
        /// below, which are ANDed with the id condition. False when no row matches and also when
        /// any request throws, because the empty catch leaves result at its initial value.
        /// </summary>
        public static bool IsCampaignActivityValid(Guid campaignactivityID)
        {
            bool result = false;
            // The excluded status is read from the registry controller on every call, so a change
            // there takes effect on the next check.
            int interruptedCallStatus = NorreVio.Controller.RegistryController.Instance.MyPhoneCallStatus_Closed;
            try
            {
                var qe = new QueryExpression(Constants.campaignactivity);
                                        
                    // ColumnSet(false) requests no attributes, because only whether any row
                    // matches decides the result.
                    qe.ColumnSet = new ColumnSet(false);

                    qe.PageInfo.Count = 5000;
                    qe.PageInfo.PageNumber = 1;

                    qe.Criteria.Conditions.Add(new ConditionExpression(Constants.activityId, ConditionOperator.Equal, campaignactivityID));

                    // Each OR filter lets an empty date pass. DateTime.Today.Date is local
                    // midnight. At 15:00, a due date of today 09:00 passes this filter (not
                    // earlier than midnight), but a scheduled end of today 09:00 fails the next
                    // one (later than midnight).
                    FilterExpression filterCreatedAt = new FilterExpression(LogicalOperator.Or);
                    filterCreatedAt.AddCondition(new ConditionExpression(Constants.persistentcallduephonecall, ConditionOperator.Null));
                    filterCreatedAt.AddCondition(new ConditionExpression(Constants.persistentcallduephonecall, ConditionOperator.GreaterEqual, DateTime.Today.Date));
                    qe.Criteria.AddFilter(filterCreatedAt);


                    FilterExpression filterscheduledend = new FilterExpression(LogicalOperator.Or);
                    filterscheduledend.AddCondition(new ConditionExpression(Constants.scheduledend, ConditionOperator.Null));
                    filterscheduledend.AddCondition(new ConditionExpression(Constants.scheduledend, ConditionOperator.LessEqual, DateTime.Today.Date));
                    qe.Criteria.AddFilter(filterscheduledend);


                    FilterExpression filterCallStatus = new FilterExpression(LogicalOperator.And);
                    filterCallStatus.AddCondition(new ConditionExpression(Constants.phonecallstate, ConditionOperator.NotEqual, interruptedCallStatus));
                    qe.Criteria.AddFilter(filterCallStatus);

                // The query is converted to FetchXml only so it can be written to the debug log,
                // which adds one server request before the retrieve.
                QueryExpressionToFetchXmlRequest req = new QueryExpressionToFetchXmlRequest();
                req.Query = qe;
                var resp = (QueryExpressionToFetchXmlResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(req);
                UIController.Instance.DebugMsg("PD: log of auto generated FetchXml:\r\n" + resp.FetchXml);
                EntityCollection phoneCalls = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(qe);

                // A null collection, null Entities or zero rows all count as not valid.
                if (phoneCalls != null && phoneCalls.Entities != null && phoneCalls.Entities.Count > 0)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            catch (Exception)
            {
                
            }
            return result;
        }

        /// <summary>
        /// Returns one state per phone call whose persistent-call-due dialer-list field equals
        /// activityID, in the order the server returns them. Returns null when the response or its
        /// entity collection is null, and only the first 5000 calls are read.
        /// </summary>
        public static List<ModelPDL.PDCallState> GetStatesOfAllCallsOfPowerDialerList(Guid activityID)
        {
              var qe = new QueryExpression(Constants.phonecall);
            
                qe.ColumnSet = new ColumnSet(new string[] { Constants.phonecallstate });
                qe.Distinct = false;
                qe.Criteria.AddCondition(Constants.persistentcallduepowerdialerlist, ConditionOperator.Equal, activityID);
                qe.PageInfo = new PagingInfo();
                qe.PageInfo.Count = 5000;
                qe.PageInfo.PageNumber = 1;

            EntityCollection phoneCalls = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(qe);
            if (phoneCalls == null || phoneCalls.Entities == null)
                return null;

            List<ModelPDL.PDCallState> states = new List<ModelPDL.PDCallState>();

            // Ids are resolved once before the loop. A state name missing from the dictionary
            // gives "", which no decimal status string equals, so calls in that state fall through
            // to Unprocessed.
            string sReschedule = PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Reschedule.ToString());
            string sSucceeded = PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Successful.ToString());
            string sFailed = PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Failed.ToString());
            string sClaimed = PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Claimed.ToString());



            foreach (Entity pc in phoneCalls.Entities)
            {
                object oState;
                // TryGetValue leaves oState null when the attribute is absent, so a call with no
                // state counts as Unprocessed.
                pc.Attributes.TryGetValue(Constants.phonecallstate, out oState);
                if (oState != null)
                {
                    OptionSetValue phoneCState = oState as OptionSetValue;
                    if (phoneCState != null)
                    {
                        // The option value is compared as its decimal text, so a value of 5
                        // becomes "5" and matches only a key that is exactly "5".
                        int status = phoneCState.Value;
                        if (status.ToString() == sReschedule)
                        {
                            states.Add(ModelPDL.PDCallState.Reschedule);
                        }
                        else if ((status).ToString() == sSucceeded)
                        {
                            states.Add(ModelPDL.PDCallState.Successful);
                        }
                        else if ((status).ToString() == sFailed)
                        {
                            states.Add(ModelPDL.PDCallState.Failed);
                        }
                        else if ((status).ToString() == sClaimed)
                        {
                            states.Add(ModelPDL.PDCallState.Claimed);
                        }
                        else
                        {
                            // Any value other than the four looked-up ids, including the
                            // Unprocessed id itself, maps to Unprocessed.
                            states.Add(ModelPDL.PDCallState.Unprocessed);
                        }
                    }
                    else
                        states.Add(ModelPDL.PDCallState.Unprocessed);
                }
                else
                    states.Add(ModelPDL.PDCallState.Unprocessed);
            }


            return states;
        }

        /// <summary>
        /// Returns the ids of calls still open for dialing. The calls belong to a campaign activity
        /// when entityname equals the campaign activity constant, and to a dialer list otherwise.
        /// Claimed, Successful and Failed calls are excluded, and the OR filter below must also
        /// match. Returns null when the response or its entities are null.
        /// </summary>
        public static List<Guid> GetAllAvailablePhoneCalls(Guid activityID, string entityname)
        {
            var CrmService_ = ALVORIA.CrmDataProvider.ManagedConnection.Instance.CrmCommunicator as ALVORIA.CrmDataProvider.WebService.CrmService2011;
            ALVORIA.CrmDataProvider.WebService.CrmService2011 service = CrmService_;
            try
            {
                if (service != null)
                {
                    if (service.UserSettings != null)
                        service.UserSettings.DateFormatString.ToString();
                    else
                        ALVORIA.CrmDataProvider.Titan.Settings.UserSettings.CurrentUserSettings.DateFormatString.ToString();
                }
                else
                    ALVORIA.CrmDataProvider.Titan.Settings.UserSettings.CurrentUserSettings.DateFormatString.ToString();
            }
            catch { }

            var qe = new QueryExpression(Constants.phonecall);

            qe.Distinct = false;

            // The single local is reassigned so that each state name is looked up in turn.
            ModelPDL.PDCallState state = ModelPDL.PDCallState.Successful;

            string sSucceeded = PredictiveDialer.GetIdForState(state.ToString());
            state = ModelPDL.PDCallState.Failed;
            string sFailed = PredictiveDialer.GetIdForState(state.ToString());
            state = ModelPDL.PDCallState.Claimed;
            string sClaimed = PredictiveDialer.GetIdForState(state.ToString());
            state = ModelPDL.PDCallState.Reschedule;
            string sReschedule = PredictiveDialer.GetIdForState(state.ToString());

            // Any other entityname, including null, takes the dialer-list branch.
            if (entityname == Constants.campaignactivity)
                qe.Criteria.AddCondition(Constants.campaignactivityid, ConditionOperator.Equal, activityID);
            else
                qe.Criteria.AddCondition(Constants.persistentcallduepowerdialerlist, ConditionOperator.Equal, activityID);


            // Conditions added straight to Criteria are ANDed, so all three exclusions apply
            // together; the state ids are passed as strings.
            qe.Criteria.AddCondition(Constants.phonecallstate, ConditionOperator.NotEqual, sClaimed);
            qe.Criteria.AddCondition(Constants.phonecallstate, ConditionOperator.NotEqual, sSucceeded); //success
            qe.Criteria.AddCondition(Constants.phonecallstate, ConditionOperator.NotEqual, sFailed); //failed



            // On top of that exclusion, a call qualifies if any one of these holds: created on is
            // empty; it is rescheduled with scheduled end not later than now (compared in UTC); its
            // state is Unprocessed; or it has no state at all.
            FilterExpression filterAttemptedScheduledend = new FilterExpression(LogicalOperator.Or);
            filterAttemptedScheduledend.AddCondition(Constants.createdon, ConditionOperator.Null);

            FilterExpression filterRescheduled = new FilterExpression(LogicalOperator.And);
            // Uses the current UTC instant, not local midnight as IsCampaignActivityValid does. A
            // rescheduled call whose scheduled end was ten minutes ago qualifies; one ending in an
            // hour does not qualify until that time passes.
            filterRescheduled.AddCondition(Constants.scheduledend, ConditionOperator.LessEqual, DateTime.UtcNow);

            filterRescheduled.AddCondition(Constants.phonecallstate, ConditionOperator.Equal, sReschedule);

            //check for exclusive ownership..
            if (ServerSettingsController.Instance.PDLExclusiveOwnership)
                filterRescheduled.AddCondition(Constants.ownerid, ConditionOperator.EqualUserId);

            // The nested AND group becomes a single branch of the OR filter, so the reschedule
            // test and the optional owner test must hold together.
            filterAttemptedScheduledend.AddFilter(filterRescheduled);

            // This is the only place the Unprocessed id is looked up, and it is looked up inline.
            filterAttemptedScheduledend.AddCondition(Constants.phonecallstate, ConditionOperator.Equal, PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Unprocessed.ToString()));
            filterAttemptedScheduledend.AddCondition(Constants.phonecallstate, ConditionOperator.Null);

            qe.Criteria.AddFilter(filterAttemptedScheduledend);


            // Only the first page is requested, so at most 5000 call ids come back even when more
            // calls qualify.
            qe.PageInfo = new PagingInfo();
            qe.PageInfo.Count = 5000;
            qe.PageInfo.PageNumber = 1;

                QueryExpressionToFetchXmlRequest req = new QueryExpressionToFetchXmlRequest();
                req.Query = qe;
                var resp = (QueryExpressionToFetchXmlResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(req);
                resp.FetchXml.ToString();


            EntityCollection phoneCalls = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(qe);
            if (phoneCalls == null || phoneCalls.Entities == null)
                return null;

            // Only each entity's Id is kept, in server order.
            return phoneCalls.Entities.Select(o => o.Id).ToList();
        }

        /// <summary>
        /// Same mapping and null rules as GetStatesOfAllCallsOfPowerDialerList, except that calls
        /// are selected by their campaign activity id.
        /// </summary>
        public static List<ModelPDL.PDCallState> GetStatesOfAllCallsOfCampaign(Guid activityID)
        {
            var qe = new QueryExpression(Constants.phonecall);

            qe.ColumnSet = new ColumnSet(new string[] { Constants.phonecallstate });
            qe.Distinct = false;
            qe.Criteria.AddCondition(Constants.campaignactivityid, ConditionOperator.Equal, activityID);
            qe.PageInfo = new PagingInfo();
            qe.PageInfo.Count = 5000;
            qe.PageInfo.PageNumber = 1;

            EntityCollection phoneCalls = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(qe);
            if (phoneCalls == null || phoneCalls.Entities == null)
                return null;

            List<ModelPDL.PDCallState> states = new List<ModelPDL.PDCallState>();

            string sReschedule = PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Reschedule.ToString());
            string sSucceeded = PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Successful.ToString());
            string sFailed = PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Failed.ToString());
            string sClaimed = PredictiveDialer.GetIdForState(ModelPDL.PDCallState.Claimed.ToString());



            foreach (Entity pc in phoneCalls.Entities)
            {
                object oState;
                pc.Attributes.TryGetValue(Constants.phonecallstate, out oState);
                if (oState != null)
                {
                    OptionSetValue phoneCState = oState as OptionSetValue;
                    if (phoneCState != null)
                    {
                        int status = phoneCState.Value;
                        if (status.ToString() == sReschedule)
                        {
                            states.Add(ModelPDL.PDCallState.Reschedule);
                        }
                        else if ((status).ToString() == sSucceeded)
                        {
                            states.Add(ModelPDL.PDCallState.Successful);
                        }
                        else if ((status).ToString() == sFailed)
                        {
                            states.Add(ModelPDL.PDCallState.Failed);
                        }
                        else if ((status).ToString() == sClaimed)
                        {
                            states.Add(ModelPDL.PDCallState.Claimed);
                        }
                        else
                        {
                            states.Add(ModelPDL.PDCallState.Unprocessed);
                        }
                    }
                    else
                        states.Add(ModelPDL.PDCallState.Unprocessed);
                }
                else
                    states.Add(ModelPDL.PDCallState.Unprocessed);
            }


            return states;
        }
 

        /// <summary>
        /// Backing delegate for PDLAdded; it stays null until the first subscriber is added.
        /// </summary>
        private static PDLChangedHandler addedHandler;

        /// <summary>
        /// Backing delegate for PDLRemoved, maintained through the event's add and remove
        /// accessors.
        /// </summary>
        private static PDLChangedHandler pdlRemovedHandler;

        /// <summary>
        /// Backing delegate for PDLModified, maintained the same way.
        /// </summary>
        private static PDLChangedHandler pdlModifiedHandler;
    }
}
