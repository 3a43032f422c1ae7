/*
 * Loads planned phone calls that belong to dialer lists from the CRM server and groups them into
 * ordered PDList objects, which are appended to the caller's list. ReadPowerCustomEntities builds
 * one FetchXML query over tiptm_plannedphonecall joined to tiptm_pdlist, and it adds up to three
 * priority attributes named in ServerSettingsController when the metadata confirms they exist. It
 * walks the rows and starts a new PDList whenever the list id changes from the previous row. List
 * settings are read through GetListValue and call fields through GetCallValue. Each finished list
 * is ordered by SortPlannedCalls, or by the equivalent inline sort for the last list, before it is
 * added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using NorreVio.Classes.ModelPDL;
using ALVORIA.CrmDataProvider.PerfectCoding;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Microsoft.Crm.Sdk.Messages;
using NorreVio.Controller;
using GalaSoft.MvvmLight.Threading;

namespace NorreVio.DAL
{
    public partial class PredictiveDialer
    {

        /// <summary>
        /// Appends one PDList per run of rows with the same list id to pdlist. It adds nothing when
        /// extended power dialing is off, when the query returns no entities, or when an exception
        /// is thrown before the first list is flushed. Exceptions are caught here and never reach
        /// the caller.
        /// </summary>
        [MethodName("ReadPowerCustomEntities")]
        #region Load Power Dialer Custom Entities internal methode
        private static void ReadPowerCustomEntities(List<PDList> pdlist)
        {
            // debugger stays null unless debugging is active, so every log call below checks it or
            // uses the null-conditional operator.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();
            }
            try
            {
                // The three names come from the three Alvoria priority settings (String, Int,
                // DateTime), not from the pre/post-processing fields their variable names suggest.
                string preprocessingattribute;
                string postprocessingattribute;
                string allowinteractionsattribute;

                // A null setting counts as disabled, so only an explicit true lets the read go on;
                // returning here still runs the finally block.
                bool? useextended = UIController.Instance.CanUseExtendedPowerDialing;
                if (!(useextended.HasValue && useextended == true))
                    return;

                preprocessingattribute = ServerSettingsController.Instance.AlvoriaPriorityString;
                postprocessingattribute = ServerSettingsController.Instance.AlvoriaPriorityInt;
                allowinteractionsattribute = ServerSettingsController.Instance.AlvoriaPriorityDateTime;
                if (Debugger.DebuggingIsActive)
                {
                    debugger?.Information("AlvoriaPriorityString: " + preprocessingattribute);
                    debugger?.Information("AlvoriaPriorityInt: " + postprocessingattribute);
                    debugger?.Information("AlvoriaPriorityDateTime: " + allowinteractionsattribute);
                }
                bool preprocessingexists = false;
                bool postprocessingexists = false;
                bool allowinteractionsexists = false;
                // Only the string priority gets a fallback attribute name; the Int and DateTime
                // names are used as configured, even when empty.
                if (string.IsNullOrEmpty(preprocessingattribute))
                {
                    preprocessingattribute = "new_preprocessingtime";
                }
                // Check if attributes are defined
                preprocessingexists = UIController.Instance.MetaData.CheckAttributeExists("tiptm_plannedphonecall", preprocessingattribute);
                // These flags decide whether each priority attribute is added to the query and
                // which sort order the finished lists get.
                postprocessingexists = UIController.Instance.MetaData.CheckAttributeExists("tiptm_plannedphonecall", postprocessingattribute);
                allowinteractionsexists = UIController.Instance.MetaData.CheckAttributeExists("tiptm_plannedphonecall", allowinteractionsattribute);
                // The inner join with alias PDL drops calls without a list, and it returns list
                // columns as AliasedValue entries keyed "PDL.<name>", which GetListValue reads.
                // Ascending scheduledstart is the row order the grouping loop sees.
                string query = @"<fetch version='1.0' mapping='logical' distinct='false' aggregate='false'>
                    <entity name='tiptm_plannedphonecall'>
                        <attribute name='tiptm_plannedphonecallid'/>
                        <attribute name='tiptm_name'/>
                        <attribute name='statecode'/>
                        <attribute name='subject'/>
                        <attribute name='phonenumber'/>
                        <attribute name='tiptm_pdlistid'/>
                        <attribute name='new_idacalbacknumbersid'/>
                        <attribute name='scheduledstart'/>
                        <link-entity name='tiptm_pdlist' to='tiptm_pdlistid' alias='PDL' link-type='inner'>
                            <attribute name='tiptm_name'/>
                            <attribute name='new_preprocessingtime'/>
                            <attribute name='new_postprocessingtime'/>
                            <attribute name='new_allowinteractions'/>
                            <attribute name='description'/>
                            <attribute name='ownerid'/>
                            <attribute name='new_autoschedule'/>
                        </link-entity>";
                // Each optional attribute is appended inside the entity element after the
                // link-entity, and only when the metadata check found it, so the query never names
                // a column missing from tiptm_plannedphonecall.
                if (preprocessingexists)
                    query += "<attribute name='" + preprocessingattribute + @"'/>";
                if (postprocessingexists)
                    query += "<attribute name='" + postprocessingattribute + @"'/>";
                if (allowinteractionsexists)
                    query += "<attribute name='" + allowinteractionsattribute + @"'/>";
                // The not-null filter together with the inner join ensures every row carries
                // tiptm_pdlistid, which the loop dereferences without a null check.
                query += @"
                        <filter type='and'>
                            <condition attribute='tiptm_pdlistid' operator='not-null'/>
                        </filter>
                        <order attribute='scheduledstart' descending='false'/>
                    </entity>
                    </fetch>";

                var fetchX = new FetchExpression(query);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Execute extendend *Read Power Dialer* Query");
                    debugger.Information(fetchX.Query);
                }
                // The result is an EntityCollection with one Entity per planned call, already in
                // scheduledstart order.
                var plannedPhoneCalls = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(fetchX);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Executed extendend *Read Power Dialer* Query");
                }
                // Ok Custom entities are available
                PDList list = new PDList();
                if (plannedPhoneCalls != null && plannedPhoneCalls.Entities != null)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                    debugger.Information("Retreived plannedphone calls: "+ plannedPhoneCalls.Entities.Count);
                    }
                    foreach (var plan in plannedPhoneCalls.Entities)
                    {
                        // This id decides whether the row continues the current list or starts a
                        // new one.
                        var pdlid = plan.GetAttributeValue<EntityReference>("tiptm_pdlistid").Id;
                        // The first row only fills in the empty list's settings; no earlier list
                        // exists to save.
                        if (list.ID == Guid.Empty)
                        {
                            list.ID = pdlid;
                            list.Origin = SourceDomain.NonCompaignActivity;
                            var name = GetListValue<string>(plan, "tiptm_name");
                            list.PdListName = name;
                            list.Description = GetListValue<string>(plan, "description");
                            var owner = GetListValue<EntityReference>(plan, "ownerid");
                            if (owner != null)
                            {
                                list.Owner = owner.Name;
                            }
                            var autoschedule = plan.GetAttributeValue<object>("new_autoschedule");
                            // The flag reads as false when the attribute is absent,
                            // so this nullable always has a value and a missing flag becomes
                            // false.
                            var allowinteraction = new bool?(GetListValue<bool>(plan, "new_allowinteractions"));
                            if (allowinteraction.HasValue)
                            {
                                list.AllowCrmInteractions = allowinteraction.Value;
                            }
                            var autoscheduleb = new bool?(GetListValue<bool>(plan, "new_autoschedule"));
                            if (autoscheduleb.HasValue)
                            {
                                list.IsAutoSchedule = autoscheduleb.Value;
                            }
                            var preprocessing = new int?(GetListValue<int>(plan, "new_preprocessingtime"));
                            // GetListValue returns 0 for a missing int, so 0 is treated as unset
                            // and PreprocessingSeconds keeps the PDList default.
                            if (preprocessing.HasValue && preprocessing.Value != 0)
                            {
                                list.PreprocessingSeconds = preprocessing.Value;
                            }
                            var postprocessing = new int?(GetListValue<int>(plan, "new_postprocessingtime"));
                            if (postprocessing.HasValue && postprocessing.Value != 0)
                            {
                                list.PostprocessingSeconds = postprocessing.Value;
                            }
                        }
                        else if (list.ID != pdlid)
                        { // there is a new list

                            // Save old List
                            if (list.PlannedPhoneCallsList.Count > 0)
                            {
                                // The finished list is ordered with the same existence flags the
                                // last list uses below, and AllPlannedCalls records its size
                                // before it is added to pdlist.
                                list.PlannedPhoneCallsList = SortPlannedCalls(list.PlannedPhoneCallsList, UIController.Instance.CrmUserObject.ID.ToString(), preprocessingexists, postprocessingexists, allowinteractionsexists);
                                list.AllPlannedCalls = list.PlannedPhoneCallsList.Count;
                                pdlist.Add(list);
                            }

                            // generate a new list 
                            list = new PDList();
                            // The new list gets the same settings as the first list, read from the
                            // current row's PDL columns.
                            list.ID = pdlid;
                            list.Origin = SourceDomain.NonCompaignActivity;
                            var name = GetListValue<string>(plan, "tiptm_name");
                            list.PdListName = name;
                            list.Description = GetListValue<string>(plan, "description");
                            var owner = GetListValue<EntityReference>(plan, "ownerid");
                            if (owner != null)
                            {
                                list.Owner = owner.Name;
                            }
                            var allowinteraction = new bool?(GetListValue<bool>(plan, "new_allowinteractions"));
                            if (allowinteraction.HasValue)
                            {
                                list.AllowCrmInteractions = allowinteraction.Value;
                            }
                            var autoschedule = new bool?(GetListValue<bool>(plan, "new_autoschedule"));
                            if (autoschedule.HasValue)
                            {
                                list.IsAutoSchedule = autoschedule.Value;
                            }
                            // As for the first list, a missing or zero value keeps the PDList
                            // default.
                            var preprocessing = new int?(GetListValue<int>(plan, "new_preprocessingtime"));
                            if (preprocessing.HasValue && preprocessing.Value != 0)
                            {
                                list.PreprocessingSeconds = preprocessing.Value;
                            }
                            var postprocessing = new int?(GetListValue<int>(plan, "new_postprocessingtime"));
                            if (postprocessing.HasValue && postprocessing.Value != 0)
                            {
                                list.PostprocessingSeconds = postprocessing.Value;
                            }
                        }
                        // add planned Phone Call to list 
                        var pc = new PlannedPhoneCall();
                        // Every call is added to the current list after this point, including the
                        // row that just started a new list.
                        pc.Origin = SourceDomain.NonCompaignActivity;
                        // Values are read as AliasedValue; plain values of the call are wrapped by
                        // GetCallValue, and a missing attribute leaves the field unset.
                        var subject = GetCallValue(plan, "subject");
                        if (subject != null)
                        {
                            pc.Subject = subject.Value as string;
                        }
                        var phonenumber = GetCallValue(plan, "phonenumber");
                        if (phonenumber != null)
                        {
                            pc.PhoneNumber = phonenumber.Value as string;
                        }
                        // The attribute named by AlvoriaPriorityString may hold text or an int. Text
                        // is taken as it is, and an int is turned into its decimal string, for
                        // example 7 becomes "7".
                        var priorityString = GetCallValue(plan, preprocessingattribute);
                        if (priorityString != null && priorityString.Value != null)
                        {
                            try
                            {
                                // A non-string value makes the cast throw, and the catch below
                                // handles the int case; a value of any other type leaves
                                // ALVORIAPriorityString unset.
                                pc.ALVORIAPriorityString = (string)priorityString.Value;
                            }
                            catch (Exception)
                            {
                                // preprocessing is of type int
                                if (priorityString.Value is int)
                                {
                                    int value = (int)priorityString.Value;
                                    pc.ALVORIAPriorityString = Convert.ToString(value);
                                }
                            }
                        }
                        else
                        {
                            // The prioritycode option set is used only when the string priority is
                            // absent, so a call ranks by one or the other in the descending sorts.
                            var priority = plan.GetAttributeValue<AliasedValue>("prioritycode");
                            if (priority != null && priority.Value != null)
                            {
                                pc.Priority = ((OptionSetValue)priority.Value).Value;
                            }
                        }

                        // A missing int priority is stored as -1, so these calls come first in the
                        // ascending ALVORIAPriorityInt sort.
                        var priorityInt = GetCallValue(plan, postprocessingattribute);
                        if (priorityInt != null && priorityInt.Value != null)
                        {
                            // The value must be a boxed int; any other type throws here, which
                            // ends the whole read in the outer catch with only the lists already
                            // flushed kept in pdlist.
                            pc.ALVORIAPriorityInt = (int)priorityInt.Value;
                        }
                        else
                        {
                            pc.ALVORIAPriorityInt = -1;
                        }
                        var allowinteractions = GetCallValue(plan, allowinteractionsattribute);
                        if (allowinteractions != null && allowinteractions.Value != null)
                        {
                            // The configured DateTime attribute must hold a DateTime, for the same
                            // reason as the int cast above.
                            pc.ALVORIAPriorityDateTime = (DateTime)allowinteractions.Value;
                        }
                        var callOwner = plan.GetAttributeValue<AliasedValue>("ownerid");
                        if (callOwner != null && callOwner.Value != null)
                        {
                            // Owner is stored as the id's string form so that the agent-first sort
                            // can compare it with the current user's ID string.
                            pc.Owner = ((callOwner.Value) as EntityReference).Id.ToString();
                        }
                        var description = plan.GetAttributeValue<AliasedValue>("description");
                        if (description != null)
                        {
                            pc.Description = description.Value as string;
                        }
                        var plannnedcallID = GetCallValue(plan, "tiptm_plannedphonecallid");
                        if (plannnedcallID != null)
                        {
                            // The primary key is requested in the query, so this Guid is present
                            // on every returned row.
                            pc.PhoneCallID = (Guid)plannnedcallID.Value;
                        }
                        var state = GetCallValue(plan, "statecode");
                        if (state != null)
                        {
                            var statevalue = state.Value as OptionSetValue;
                            if (statevalue != null)
                            {
                                // GetIdForState gives text that is compared with the decimal form
                                // of statecode; for example, a statecode of 2 matches only if the
                                // lookup returns "2".
                                var reschedule = GetIdForState("Reschedule");
                                var success = GetIdForState("Successful");
                                var failed = GetIdForState("Failed");
                                // A state that matches none of Reschedule, Successful or Failed,
                                // including Pending, leaves PhoneCall_State at its
                                // PlannedPhoneCall default.
                                var pending = GetIdForState("Pending");
                                int id = statevalue.Value;
                                if (id.ToString() == reschedule)
                                {//Reschedule
                                    pc.PhoneCall_State = PDCallState.Reschedule;
                                    // Rescheduled calls are raised to at least priority 3 for the
                                    // descending Priority sort; for example, 1 becomes 3 and 5
                                    // stays 5.
                                    if (pc.Priority < 3)
                                    {
                                        pc.Priority = 3;
                                    }
                                }
                                else
                                {
                                    id = statevalue.Value;
                                    if (id.ToString() == success)
                                    {//Successful
                                        pc.PhoneCall_State = PDCallState.Successful;//CallCompleted
                                    }
                                    else
                                    {
                                        id = statevalue.Value;
                                        if (id.ToString() == failed)
                                        {// Failed
                                            pc.PhoneCall_State = PDCallState.Failed;
                                        }
                                    }

                                }
                            }
                        }
                        var startTime = GetCallValue(plan, "scheduledstart");
                        if (startTime != null)
                        {
                            if (startTime.Value != null)
                            {
                                var scheduled = (DateTime)startTime.Value;
                                scheduled.ToString();
                            }
                        }

                        // The call is always added to the current list; lists are only saved when
                        // the id changes or after the loop.
                        list.PlannedPhoneCallsList.Add(pc);
                    }

                }
                else
                {
                    // With no entities, list stays empty and the block below adds nothing to
                    // pdlist.
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information("plannedphonecalls are null");
                    }
                }
                #region Testing
                {
                    // The loop saves a list only when a different id appears, so the last list is
                    // saved here; an empty list is skipped.
                    if (list.PlannedPhoneCallsList.Count > 0)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information("Sorting:" + list.PlannedPhoneCallsList.Count);
                            // Logs the order before sorting so that it can be compared with the
                            // order logged after it.
                            string val = null;
                            foreach (var entry in list.PlannedPhoneCallsList)
                            {
                                val = val + entry.PhoneNumber + "  - Priority: " + entry.Priority + "   -   Priority String: " + entry.ALVORIAPriorityString + "\r\n";
                            }
                            debugger.Information(val);
                        }
                        // The current CRM user's ID; calls whose Owner string equals it sort
                        // first, since true orders above false in a descending sort.
                        string agentID = UIController.Instance.CrmUserObject.ID.ToString();
                        // The first existing attribute in the order String, Int, DateTime picks
                        // the final tie-breaker, matching SortPlannedCalls: phone number when the
                        // string attribute exists, then ascending int, then ascending date, and
                        // phone number when none exists.
                        if (preprocessingexists)
                        {
                            list.PlannedPhoneCallsList = list
                                .PlannedPhoneCallsList
                                .OrderByDescending(x => x.Owner == agentID)// From user selected to not selected
                                .ThenByDescending(x => x.ALVORIAPriorityString)
                                .ThenByDescending(x => x.Priority)
                                .ThenBy(x => x.PhoneNumber)
                                .ToList();
                        }
                        else if (postprocessingexists)
                        {
                            // Among equal owner, string and Priority values, the lowest int comes
                            // first, so calls stored as -1 lead.
                            list.PlannedPhoneCallsList = list
                              .PlannedPhoneCallsList
                              .OrderByDescending(x => x.Owner == agentID)// From user selected to not selected
                              .ThenByDescending(x => x.ALVORIAPriorityString)
                              .ThenByDescending(x => x.Priority)
                              .ThenBy(x => x.ALVORIAPriorityInt)
                              .ToList();

                        }
                        else if (allowinteractionsexists)
                        {
                            list.PlannedPhoneCallsList = list
                             .PlannedPhoneCallsList
                             .OrderByDescending(x => x.Owner == agentID)// From user selected to not selected
                             .ThenByDescending(x => x.ALVORIAPriorityString)
                             .ThenByDescending(x => x.Priority)
                             .ThenBy(x => x.ALVORIAPriorityDateTime)
                             .ToList();
                        }
                        else
                        {
                            var templist = list
                           .PlannedPhoneCallsList
                           .OrderByDescending(x => x.Owner == agentID)// From user selected to not selected
                           .ThenByDescending(x => x.ALVORIAPriorityString)
                           .ThenByDescending(x => x.Priority)
                           .ThenBy(x => x.PhoneNumber)
                           .ToList();
                            list.PlannedPhoneCallsList = templist;
                        }
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            string val = null;
                            foreach (var entry in list.PlannedPhoneCallsList)
                            {
                                val = val + entry.PhoneNumber + "  - Priority: " + entry.Priority + "   -   Priority String: " + entry.ALVORIAPriorityString + "\r\n";
                            }
                            debugger.Information(val);
                        }
                        // AllPlannedCalls is set from the sorted list so it equals the number of
                        // calls the list holds.
                        list.AllPlannedCalls = list.PlannedPhoneCallsList.Count;
                        pdlist.Add(list);
                    }
                }
                #endregion
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information("Execute extendend *Read Power Dialer* finished");
                }

                // Returning from inside try still runs the finally block that stops member
                // debugging.
                return;
            }
            catch (Exception ex)
            {
                // Errors are only logged, and only when debugging is active; the outer exception
                // is logged first, then each inner exception down the chain, and pdlist keeps any
                // lists added before the failure.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debugger.InnerError(inner);
                        inner = inner.InnerException;
                    }
                    debugger.LastException = ex;
                    debugger.Information("Error occured during read extendend *Read Power Dialer*");
                }
            }
            finally
            {
                // Runs on every exit: normal end, the early return when extended dialing is off,
                // and after a caught exception.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging();
                }
            }
        }
        #endregion

        /// <summary>
        /// Reads a linked tiptm_pdlist column through its "PDL." alias. It returns default(T) when
        /// the column is missing or holds another type, for example false for a bool or 0 for an
        /// int, which is why the nullable wrappers above always have a value.
        /// </summary>
        private static T GetListValue<T>(Entity plan, string attribute)
        {
            var aliased = plan.GetAttributeValue<AliasedValue>("PDL." + attribute);
            return aliased != null && aliased.Value is T ? (T)aliased.Value : default(T);
        }

        /// <summary>
        /// Returns an AliasedValue for a call attribute, so callers read .Value the same way
        /// whether the row holds a plain value or an aliased one. A plain value, such as the
        /// subject string, is wrapped with the entity's logical name; an empty attribute name or a
        /// missing value gives null.
        /// </summary>
        private static AliasedValue GetCallValue(Entity plan, string attribute)
        {
            // A priority attribute the server settings do not name has no value.
            var value = string.IsNullOrEmpty(attribute) ? null : plan.GetAttributeValue<object>(attribute);
            if (value == null)
                return null;
            return value as AliasedValue ?? new AliasedValue(plan.LogicalName, attribute, value);
        }

        /// <summary>
        /// Orders calls with the agent's own calls first, then ALVORIAPriorityString descending
        /// (null last, and text order, so "9" before "10"), then Priority descending. Ties are
        /// broken by phone number when byString is set; otherwise by ascending int when byInt is
        /// set, by ascending date when byDateTime is set, and by phone number when none is set. For
        /// example, byString false and byInt true puts -1 before 4.
        /// </summary>
        private static List<PlannedPhoneCall> SortPlannedCalls(IEnumerable<PlannedPhoneCall> calls, string agentID, bool byString, bool byInt, bool byDateTime)
        {
            var ordered = calls
                .OrderByDescending(x => x.Owner == agentID)// From user selected to not selected
                .ThenByDescending(x => x.ALVORIAPriorityString)
                .ThenByDescending(x => x.Priority);
            // byString takes precedence, so byInt and byDateTime are checked only when it is
            // false; this mirrors the inline order used for the last list.
            if (!byString && byInt)
                return ordered.ThenBy(x => x.ALVORIAPriorityInt).ToList();
            if (!byString && byDateTime)
                return ordered.ThenBy(x => x.ALVORIAPriorityDateTime).ToList();
            return ordered.ThenBy(x => x.PhoneNumber).ToList();
        }
    }
}
