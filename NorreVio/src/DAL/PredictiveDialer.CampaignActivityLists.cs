/*
 * Builds campaign call lists for the current user from the CRM. ReadPowerCampaignActivities
 * fetches phone calls scheduled for today, joined to their power campaign activities, and turns
 * each into a PDList. For each activity it then runs a second query for that activity's open,
 * non-hidden phone calls, converts them into PlannedPhoneCall objects and sorts them. It adds the
 * list to the caller's collection only when at least one call came back. Both queries use the
 * CrmCommunicator of UIController.Instance, and priority attribute names come from
 * ServerSettingsController, checked against metadata. IsValidForToday separately decides from a
 * phone call's state and scheduled end whether the call counts as due today.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.PerfectCoding;
using NorreVio.Classes;
using NorreVio.Classes.ModelPDL;
using NorreVio.Controller;

#endregion

namespace NorreVio.DAL
{
    public partial class PredictiveDialer
    {
        #region Private Methods

        #region Business

        /// <summary>
        ///   Returns the open Power Campaigns for this user (those that have been assigned to this user)
        /// </summary>
        /// <param name="pdLists"></param>
        [MethodName("ReadPowerCampaignActivities")]
        private static void ReadPowerCampaignActivities(List<PDList> pdLists)
        {
            // Starts as null, is replaced by an empty collection before the query, and then by the
            // query result when the query succeeds.
            EntityCollection activityCollection = null;
            // Declared outside the loop, so each activity reads the count last written here; it is
            // assigned only when a planned-call query returns a collection with non-null Entities.
            var totalPlannedCalls = 0;

            // Debugging is opt-in: when it is inactive the debugger stays null and every later
            // call goes through the null-conditional operator, so nothing is logged. Each run
            // opens a session under a new Guid, and the finally block closes it.
            var debugger = (Debugger.DebuggingIsActive) ? Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging("getPowercampaignActivities", null) : null;
            try
            {
                // Both scheduledend conditions use the same yyyy-MM-dd string of the current UTC
                // date, so on-or-after and on-or-before bound a single day. The outer link to
                // crmspam_powercampaignactivity, aliased aa, adds campaign settings without
                // dropping calls that have no linked activity. Rows come back ordered by
                // scheduledend ascending.
                var fetchCampaignActivities = new FetchExpression("<fetch version=\"1.0\" output-format=\"xml-platform\" mapping=\"logical\" distinct=\"true\">" +
                                                                  "<entity name=\"phonecall\"><attribute name=\"subject\" />" +
                                                                  "<attribute name=\"activityid\" />" +
                                                                  "<attribute name=\"regardingobjectid\" /> " +
                                                                  "<attribute name=\"phonenumber\" />" +
                                                                  "<attribute name=\"callbackoriginalowner\" />" +
                                                                  "<attribute name=\"description\" />" +
                                                                  "<attribute name=\"ownerid\" />" +
                                                                  "<attribute name=\"ellerel_phonecallstate\" />" +
                                                                  "<attribute name=\"createdby\" />" +
                                                                  "<attribute name=\"scheduledend\" />" +
                                                                  "<attribute name=\"prioritycode\" />" +
                                                                  "<attribute name=\"stateCode\" /> " +
                                                                  "<order attribute=\"scheduledend\" descending=\"false\" />" +
                                                                  "<filter type=\"and\">" +
                                                                  "<condition attribute=\"scheduledend\" operator=\"on-or-after\" value=\"" +
                                                                  DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd") +
                                                                  "\" />" +
                                                                  "<condition attribute=\"scheduledend\" operator=\"on-or-before\" value=\"" +
                                                                  DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd") + "\" />" +
                                                                  "</filter>" +
                                                                  "<link-entity alias=\"aa\" name=\"crmspam_powercampaignactivity\" from=\"powercampaignactivityid\" to=\"ellerel_powercampaignactivityid\" visible=\"false\" link-type=\"outer\">" +
                                                                  "<attribute name=\"crmspam_powercampaignactivityid\" />" +
                                                                  "<attribute name=\"crmspam_campaignTelefondaten\" />" +
                                                                  "<attribute name=\"crmspam_autoschedule\" />" +
                                                                  "<attribute name=\"crmspam_powercampaignname\" /> " +
                                                                  "<attribute name=\"crmspam_campaignid\" /> " +
                                                                  "<attribute name=\"crmspam_iscrminteractionallowed\" />" +
                                                                  "<attribute name=\"modifiedon\" /> " +
                                                                  "<attribute name=\"crmspam_preventincomingcall\" />" +
                                                                  "<attribute name=\"crmspam_preventoutgoingcall\" />" +
                                                                  "<attribute name=\"crmspam_previewtime\" />" +
                                                                  "<attribute name=\"crmspam_postprocessingtime\" />" +
                                                                  "</link-entity></entity></fetch>");
                // An empty collection is set first, so if the query below throws a
                // NullReferenceException the loop has a collection to iterate and runs zero times.
                activityCollection = new EntityCollection();
                try
                {
                    debugger?.Information("fetching pdlists");
                    // Only a NullReferenceException from this line is handled here, for example
                    // when ManagedConnection or CrmCommunicator is null. Any other exception
                    // leaves this try and ends in the outer catch, which only logs.
                    activityCollection = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(fetchCampaignActivities);
                    if (Debugger.DebuggingIsActive) debugger?.Information("fetching pdlists successful");
                }
                catch (NullReferenceException ex)
                {
                    if (Debugger.DebuggingIsActive)
                    {
                        debugger?.Error("could not get powercallactivity: " + ex.Message + " " + ex.StackTrace);
                        debugger?.Information("failed to fetch pdlists");
                    }
                }

                // This check only writes a debug message and does not return; an empty collection
                // simply makes the loop below run zero times.
                if (activityCollection == null || activityCollection.Entities == null || activityCollection.Entities.Count == 0)
                    if (Debugger.DebuggingIsActive) debugger?.Information("no powercampaignactivity not found");

                // Each fetched phone call becomes one candidate PDList. Exceptions inside the body
                // are caught per item, so a record that fails skips only that activity and the
                // remaining ones are still processed.
                foreach (var a in activityCollection.Entities)
                {
                    EntityReference regardingObject = null;
                    EntityReference regardingCampaign = null;
                    var campName = "no name";
                    var aliasName = string.Empty;
                    var aliasId = Guid.Empty;
                    try
                    {
                        // Keys with the aa. prefix address columns of the linked power campaign
                        // activity, following the alias in the first query; each read passes its
                        // own fallback value for a missing attribute.
                        regardingObject = GetAttributeOrFallback<EntityReference>(a, "regardingobjectid", null);
                        regardingCampaign = GetAttributeOrFallback<EntityReference>(a, "aa.crmspam_campaignid", null);
                        campName = GetAttributeOrFallback(a, "subject", string.Empty);
                        aliasName = GetAttributeOrFallback(a, "aa.crmspam_campaignTelefondaten", string.Empty);
                        // The phone call's own activityid becomes the PDList id, not the id of the
                        // power campaign activity.
                        aliasId = GetAttributeOrFallback(a, "activityid", Guid.Empty);

                        // The linked aa.crmspam_campaignTelefondaten value takes precedence as the
                        // display name; the subject is kept only when that value is null or empty.
                        // Example: subject "Call A" and linked value "List 7" give the name "List
                        // 7".
                        if (!string.IsNullOrEmpty(aliasName)) campName = aliasName;
                        debugger?.Information("entity opened");


                        // If regardingobjectid is missing, regardingObject is null and this line throws.
                        // The catch at the end of the loop body then skips only this activity.
                        var pdlist = new PDList(aliasId, campName, regardingObject.Name, 0, 0, DateTime.Now.ToLocalTime());

                        //if campaign is null, name set to a placeholder text
                        if (regardingCampaign == null)
                        {
                            pdlist.RegardingCampaignName = "konnte nicht gefunden werden";
                        }
                        else
                        {
                            // A found campaign keeps both the reference and its Name, so later
                            // code can use the id as well as the display text.
                            pdlist.RegardingCampaign = regardingCampaign;
                            pdlist.RegardingCampaignName = regardingCampaign.Name;
                        }

                        pdlist.IsAutoSchedule = GetAttributeOrFallback(a, "aa.crmspam_autoschedule", false);
                        pdlist.AllowCrmInteractions = GetAttributeOrFallback(a, "aa.crmspam_iscrminteractionallowed", false);
                        pdlist.IsPreventingIncoming = GetAttributeOrFallback(a, "aa.crmspam_preventincomingcall", false);
                        pdlist.IsPreventingOutgoing = GetAttributeOrFallback(a, "aa.crmspam_preventoutgoingcall", false);
                        pdlist.PreprocessingSeconds = GetAttributeOrFallback(a, "aa.crmspam_previewtime", 0);
                        pdlist.PostprocessingSeconds = GetAttributeOrFallback(a, "aa.crmspam_postprocessingtime", 0);
                        // modifiedon is read from the linked power campaign activity through the
                        // aa. prefix, not from the phone call itself.
                        pdlist.LastModifiedDate = GetAttributeOrFallback(a, "aa.modifiedon", DateTime.MinValue);
                        pdlist.Description = GetAttributeOrFallback(a, "description", string.Empty);

                        debugger?.Information("entity with id=" + pdlist.PdListName + " read");



                        //priority attributes
                        var PNameNew = ServerSettingsController.Instance.AlvoriaPriorityString;
                        var PNameNew2 = ServerSettingsController.Instance.AlvoriaPriorityInt;
                        var PdateTime = ServerSettingsController.Instance.AlvoriaPriorityDateTime;

                        var adAlvoriaPriorityStringExists = false;
                        var adAlvoriaPriorityIntExists = false;
                        var adAlvoriaPriorityDateTimeExists = false;

                        // When no string priority attribute is configured, crmspam_ptmpriority is
                        // used, so the string check below always runs. The int and DateTime checks
                        // run only when a name is configured; otherwise their flags stay false.
                        if (string.IsNullOrEmpty(PNameNew)) PNameNew = "crmspam_ptmpriority";

                        // These metadata checks run again for every activity in the loop. The
                        // three flags decide which attributes the next query requests, which
                        // values are read from each call, and which sort order applies.
                        adAlvoriaPriorityStringExists = UIController.Instance.MetaData.CheckAttributeExists("phonecall", PNameNew);

                        if (!string.IsNullOrEmpty(PNameNew2))
                            adAlvoriaPriorityIntExists = UIController.Instance.MetaData.CheckAttributeExists("phonecall", PNameNew2);

                        if (!string.IsNullOrEmpty(PdateTime))
                            adAlvoriaPriorityDateTimeExists = UIController.Instance.MetaData.CheckAttributeExists("phonecall", PdateTime);

                        // This query runs once for each campaign activity. It returns only open
                        // phone calls (statecode 0) that are not hidden and that are inner-joined
                        // to this exact campaign activity through its id. The optional priority
                        // attributes are inserted only when the metadata check found them, so the
                        // query never names a column the phonecall entity lacks.
                        var fetchPlannedCalls = new FetchExpression(
                        "<fetch version=\"1.0\" output-format=\"xml-platform\" mapping=\"logical\"> <entity name=\"phonecall\"><attribute name=\"subject\" /> " +
                        " <attribute name=\"activityid\" /> " +
                        " <attribute name=\"scheduledend\" /> " +
                        " <attribute name=\"regardingobjectid\" /> " +
                        " <attribute name=\"phonenumber\" />" +
                        " <attribute name=\"description\" />" +
                        " <attribute name=\"ownerid\" />" +
                        " <attribute name=\"ellerel_phonecallstate\" />" +
                        " <attribute name=\"createdby\" />" +
                        " <attribute name=\"prioritycode\" />" +

                        (adAlvoriaPriorityStringExists ? " <attribute name=\"" + PNameNew + "\" />" : string.Empty) +
                        (adAlvoriaPriorityIntExists ? " <attribute name=\"" + PNameNew2 + "\" />" : string.Empty) +
                        (adAlvoriaPriorityDateTimeExists ? " <attribute name=\"" + PdateTime + "\" />" : string.Empty) +

                        " <attribute name=\"statecode\" /> " +

                        " <filter type=\"and\">" +
                        "  <condition attribute=\"statecode\" operator=\"eq\" value=\"0\" />" +
                        "  <condition attribute=\"ellerel_hiddenactivity\" operator=\"eq\" value=\"0\" />" +
                        "  </filter> " +
                        " <link-entity name=\"connection\" alias=\"ab\" link-type=\"outer\" from=\"record2id\" to=\"crmspam_activityid\"> <attribute name=\"record2id\" /> <attribute name=\"record1id\" /> </link-entity> " +
                        "  <link-entity name=\"crmspam_powercampaignactivity\" from=\"powercampaignactivityid\" to=\"ellerel_powercampaignactivityid\" visible=\"false\" link-type=\"inner\" alias=\"aa\">" +
                        "   <filter type=\"and\">" +
                        "    <condition attribute=\"powercampaignactivityid\" operator=\"eq\" value=\"" + GetAttributeOrFallback(a, "aa.crmspam_powercampaignactivityid", Guid.Empty) + "\" />" +
                        "   </filter>" +
                        "  </link-entity>" +
                        "</entity> </fetch>");
                        debugger?.Information("trying to fetch plannedcalls");

                        // This query runs once per activity. A failure here lands in the
                        // per-activity catch, and that activity is not added.
                        EntityCollection plannedCallCollection = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(fetchPlannedCalls);

                        debugger?.Information("trying to fetch plannedcalls successful");
                        IEnumerable<Entity> plannedCallEntities = null;
                        // A null collection or null Entities leaves plannedCallEntities null and
                        // totalPlannedCalls unchanged, and the else branch below only logs.
                        if (plannedCallCollection != null && plannedCallCollection.Entities != null)
                        {
                            // The count includes every returned call whatever its dialer state, so
                            // Successful and Failed calls also count toward AllPlannedCalls.
                            totalPlannedCalls = plannedCallCollection.Entities.Count;

                            if (Debugger.DebuggingIsActive) debugger?.Information("trying to convert " + plannedCallCollection.Entities.ToList().Count + " plannedcalls to IEnumerable<entity>");
                            // plannedCallEntities serves only as the condition of the next check;
                            // the conversion loop iterates plannedCallCollection.Entities
                            // directly.
                            plannedCallEntities = plannedCallCollection.Entities.ToList().Select(i => i);
                            if (Debugger.DebuggingIsActive) debugger?.Information("converting plannedcalls to IEnumerable<entity> successful");
                        }

                        if (plannedCallEntities != null)
                        {
                            if (Debugger.DebuggingIsActive) debugger?.Information("trying to convert entities to planned phonecalls");

                            var plannedCalls = new List<PlannedPhoneCall>();

                            foreach (var phonecallEntity in plannedCallCollection.Entities)
                            {
                                // Each entity maps to exactly one PlannedPhoneCall; no call is
                                // filtered out here, whatever its state.
                                var p = new PlannedPhoneCall();
                                if (Debugger.DebuggingIsActive) debugger?.Information("trying to convert entity to planned phonecall");

                                // The unqualified GetAttributeValue helper takes the entity as an
                                // argument, unlike the instance method Entity.GetAttributeValue
                                // used for the int and date priorities below.
                                p.Subject = GetAttributeValue<string>(phonecallEntity, "subject");
                                p.PhoneNumber = GetAttributeValue<string>(phonecallEntity, "phonenumber");
                                p.Description = GetAttributeValue<string>(phonecallEntity, "description");
                                p.PhoneCallID = GetAttributeValue<Guid>(phonecallEntity, "activityid");

                                // The string priority is read only when the attribute exists,
                                // because only then did the query request it.
                                if (adAlvoriaPriorityStringExists)
                                    p.ALVORIAPriorityString = GetAttributeValue<string>(phonecallEntity, PNameNew);

                                if(adAlvoriaPriorityIntExists)
                                { 
                                    // The int and date priorities are read as nullable int and
                                    // DateTime values of the phone call itself; a missing value
                                    // leaves the property unset.
                                    var priorityInt = phonecallEntity.GetAttributeValue<int?>(PNameNew2);
                                    if (priorityInt != null)
                                        p.ALVORIAPriorityInt = priorityInt.Value;
                                }

                                if (adAlvoriaPriorityDateTimeExists)
                                {
                                    var priorityDate = phonecallEntity.GetAttributeValue<DateTime?>(PdateTime);
                                    if (priorityDate != null)
                                        p.ALVORIAPriorityDateTime = priorityDate.Value;
                                }

                                // prioritycode is stored as the option set's integer value; a
                                // Reschedule state below overwrites it.
                                p.Priority = GetAttributeValue<OptionSetValue>(phonecallEntity, "prioritycode").Value;
                                // Owner holds the owner's Guid as a string so the sort can compare
                                // it with the current user's id string; a missing ownerid leaves
                                // Owner null, which never matches.
                                p.Owner = GetAttributeValue<EntityReference>(phonecallEntity, "ownerid")?.Id.ToString();

                                var pdCallStateField = GetAttributeValue<OptionSetValue>(phonecallEntity, "ellerel_phonecallstate");
                                // The state ids are resolved again for every call, as strings, and
                                // the option value is compared through ToString. Example: an
                                // option value of 2 matches Reschedule only when
                                // GetIdForState("Reschedule") returns "2".
                                var idReschedule = GetIdForState("Reschedule");
                                var idSuccessful = GetIdForState("Completed");
                                var idFailed = GetIdForState("Failed");
                                int tempcount;
                                GetIdForState("Open");
                                #region

                                // States are tested in the order Reschedule, Completed, Failed. A
                                // null field, or a value matching none of them, leaves
                                // PhoneCall_State unassigned by this block.
                                if (pdCallStateField != null)
                                {
                                    tempcount = pdCallStateField.Value;
                                    if (tempcount.ToString() == idReschedule)
                                    {
                                        // Rescheduled calls are forced to priority 3, which ranks
                                        // them above calls with a lower Priority in the descending
                                        // priority key of the sort.
                                        p.PhoneCall_State = PDCallState.Reschedule;
                                        p.Priority = 3; //High
                                    }
                                    else
                                    {
                                        tempcount = pdCallStateField.Value;
                                        if (tempcount.ToString() == idSuccessful)
                                        {
                                            p.PhoneCall_State = PDCallState.Successful;
                                        }
                                        else
                                        {
                                            tempcount = pdCallStateField.Value;

                                            if (tempcount.ToString() == idFailed)
                                            {
                                                p.PhoneCall_State = PDCallState.Failed;
                                            }
                                        }
                                    }
                                }

                                #endregion

                                if (Debugger.DebuggingIsActive) debugger?.Information("converting entity to planned phonecall successful");

                                plannedCalls.Add(p);
                            }

                            if (Debugger.DebuggingIsActive)
                            {
                                // Debug dump of the unsorted list. Concatenation treats the
                                // initial null as an empty string, so output ends with one line
                                // per call.
                                string output = null;
                                foreach (var plannedCall in plannedCalls)
                                {
                                    output += plannedCall.PhoneNumber + "  " + plannedCall.Priority + "   " + plannedCall.ALVORIAPriorityString + "   " + plannedCall.NextPossibleCall + ";" + Environment.NewLine;
                                }
                                debugger?.Information(output);
                            }

                            // The current user's id string is compared with each call's Owner;
                            // both are produced by Guid.ToString in its default format.
                            var currentUser = UIController.Instance.CrmUserObject.ID.ToString();
                            List<PlannedPhoneCall> sortedPlannedCalls = null;
                            // The first true flag picks the last sort key, so the string branch
                            // wins whenever that attribute exists, even if the int or DateTime
                            // attribute exists too. All branches share the leading keys: calls
                            // owned by the current user first (descending on a bool puts true
                            // ahead of false), then the string priority descending, then Priority
                            // descending.
                            if (adAlvoriaPriorityStringExists)
                            {

                                // Example: a call owned by the current user with priority 1 sorts
                                // ahead of another user's call with priority 3, because ownership
                                // is compared before priority. Remaining ties are broken by the
                                // earliest NextPossibleCall.
                                sortedPlannedCalls =
                                    plannedCalls.OrderByDescending(ct => ct.Owner == currentUser)
                                        .ThenByDescending(ct => ct.ALVORIAPriorityString)
                                        .ThenByDescending(ct => ct.Priority)
                                        .ThenBy(ct => ct.NextPossibleCall)
                                        .ToList();
                            }
                            else if (adAlvoriaPriorityIntExists)
                            {

                                // The string priority key is still present, but with the string
                                // attribute absent it is not read from any call, so it does not
                                // separate calls. The last key is the int priority ascending, so
                                // smaller values come first among otherwise equal calls.
                                sortedPlannedCalls =
                                    plannedCalls.OrderByDescending(ct => ct.Owner == currentUser)
                                        .ThenByDescending(ct => ct.ALVORIAPriorityString)
                                        .ThenByDescending(ct => ct.Priority)
                                        .ThenBy(ct => ct.ALVORIAPriorityInt)
                                        .ToList();
                            }
                            else if (adAlvoriaPriorityDateTimeExists)
                            {

                                // The last key is the DateTime priority ascending, so the earliest
                                // value comes first among calls equal on ownership and Priority.
                                sortedPlannedCalls =
                                    plannedCalls.OrderByDescending(ct => ct.Owner == currentUser)
                                        .ThenByDescending(ct => ct.ALVORIAPriorityString)
                                        .ThenByDescending(ct => ct.Priority)
                                        .ThenBy(ct => ct.ALVORIAPriorityDateTime)
                                        .ToList();
                            }
                            else
                            {
                                // With none of the three attributes found, ordering is by
                                // ownership, Priority and then NextPossibleCall, the same keys the
                                // string branch uses.
                                sortedPlannedCalls =
                                    plannedCalls.OrderByDescending(ct => ct.Owner == currentUser)
                                        .ThenByDescending(ct => ct.ALVORIAPriorityString)
                                        .ThenByDescending(ct => ct.Priority)
                                        .ThenBy(ct => ct.NextPossibleCall)
                                        .ToList();
                            }

                            if (Debugger.DebuggingIsActive)
                            {
                                // The same dump after sorting, so the two logs show how the order
                                // changed.
                                string output = null;
                                foreach (var plannedCall in sortedPlannedCalls)
                                {
                                    output += plannedCall.PhoneNumber + "  " + plannedCall.Priority + "   "+ plannedCall.ALVORIAPriorityString + "   " +  plannedCall.NextPossibleCall + ";" + Environment.NewLine;
                                }
                                debugger?.Information(output);
                            }
                            // Only the sorted list is stored. When the query returned no
                            // collection, this method does not assign PlannedPhoneCallsList.
                            pdlist.PlannedPhoneCallsList = sortedPlannedCalls;
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive) debugger?.Information("plannedcallentities == null for pdlist");
                        }
                        // AllPlannedCalls comes from totalPlannedCalls, not from the length of the
                        // sorted list.
                        pdlist.AllPlannedCalls = totalPlannedCalls;

                        if (Debugger.DebuggingIsActive) debugger?.Information("all tasks for pdlist:" + pdlist.AllPlannedCalls);

                        // if planned calls exist, add entry
                        if (pdlist.AllPlannedCalls > 0) pdLists.Add(pdlist);
                    }
                    catch (Exception ex1)
                    {
                        // Logged only when debugging is active. The activity is dropped without a
                        // partial PDList, because the Add at the end of the try is not reached.
                        if (Debugger.DebuggingIsActive) debugger?.Error("could not get planned calls for powercall activity: " + ex1.Message + " stack: " + ex1.StackTrace);
                    }
                }

                if (Debugger.DebuggingIsActive) debugger?.Information("get powercampaignactivities successful");
            }
            catch (Exception ex)
            {
                // This outer catch logs but never rethrows, so the caller keeps whatever PDLists
                // were added before the failure.
                if (Debugger.DebuggingIsActive)
                {
                    debugger?.Error(ex);
                    for (var e = ex.InnerException; e != null; e = e.InnerException) debugger?.InnerError(e);
                    if (debugger != null) debugger.LastException = ex;
                    debugger?.Information("could not update pdlist existence of the attribute and schedule a call back");
                }
            }
            finally
            {
                // Closes the session opened at the start on every path, including after a caught
                // exception.
                if (Debugger.DebuggingIsActive) debugger?.StopMemberDebugging();
            }
        }


        /// <summary>
        ///   Checks whether the planned call is due today, based on its call state
        /// </summary>
        /// <returns> </returns>
        [MethodName("IsValidForToday")]
        private static bool IsValidForToday(Entity p)
        {
            // Decides from the ellerel_phonecallstate option whether a phone call entity counts
            // for today. A null entity gives false. No state attribute, a null state, a Completed
            // state, or a Reschedule state whose scheduledend is missing or falls on or before
            // today gives true. A future Reschedule date or any other state gives false. It logs
            // through the shared UserDebugger rather than a new PluginDebugger session.
            var debugger = Debugger.DebuggingIsActive ? Debugger.UserDebugger.StartMemberDebugging("isValidForToday", null) : null;

            try
            {
                // A null entity is rejected before any attribute is accessed.
                if (p == null)
                {
                    if (Debugger.DebuggingIsActive) debugger?.Information("entity null");
                    return false;
                }
                if (Debugger.DebuggingIsActive) debugger?.Information("id=" + p.Id);

                int tempcount;
                // A call without the state attribute skips this whole block and reaches the return
                // true after it.
                if (p.Attributes.ContainsKey("ellerel_phonecallstate"))
                {
                    if (Debugger.DebuggingIsActive)
                        debugger?.Information("ellerel_Phonecallstate=" +
                                              (p.Attributes["ellerel_phonecallstate"] as OptionSetValue).Value);

                    // Both ids are looked up on every call. An empty id skips its own check, so
                    // the state is then compared only with the other id.
                    var Callstate_completed = GetIdForState("Completed");
                    var Callstate_reschedule = GetIdForState("Reschedule");

                    if (!string.IsNullOrEmpty(Callstate_completed))
                    {
                        //CompletedCallState
                        tempcount = (p.Attributes["ellerel_phonecallstate"] as OptionSetValue).Value;
                        // A Completed state returns true here, before the Reschedule check runs.
                        if (tempcount.ToString() == Callstate_completed)
                        {
                            if (Debugger.DebuggingIsActive)
                                debugger?.Information("state is false, since planned call already completed");
                            return true;
                        }
                    }

                    if (!string.IsNullOrEmpty(Callstate_reschedule))
                    {
                        //RescheduleCallState
                        tempcount = (p.Attributes["ellerel_phonecallstate"] as OptionSetValue).Value;
                        if (tempcount.ToString() == Callstate_reschedule)
                        {
                            if (Debugger.DebuggingIsActive)
                                debugger?.Information("state is false, since planned call already failed");

                            object scheduledValue = null;
                            // TryGetValue together with the null check treats a present but null
                            // scheduledend the same as a missing one, which makes the call due.
                            if (p.Attributes.TryGetValue("scheduledend", out scheduledValue) && scheduledValue != null)
                            {
                                if (Debugger.DebuggingIsActive)
                                    debugger?.Information("rescheduled for " + ((DateTime)scheduledValue).ToLocalTime().ToShortDateString());

                                // The value is cast to DateTime and converted to local time, and
                                // only its date part is compared with today's local date. Example:
                                // yesterday 23:00 local gives an earlier date, CompareTo returns a
                                // negative number, and the call is due; tomorrow's date returns a
                                // positive number and the call is not due.
                                if (((DateTime)scheduledValue).ToLocalTime().Date.CompareTo(DateTime.Now.Date) <= 0)
                                {
                                    if (Debugger.DebuggingIsActive)
                                        debugger?.Information("state is true, since rescheduled date is today or earlier");
                                    return true;
                                }
                                if (Debugger.DebuggingIsActive)
                                    debugger?.Information("state is false, since rescheduled date lies in the future");
                                return false;
                            }
                            if (Debugger.DebuggingIsActive)
                                debugger?.Information("state is true, since no rescheduled date exists");
                            return true;
                        }
                    }

                    // Reached when the state matched neither id; a stored null counts as due.
                    if (p.Attributes["ellerel_phonecallstate"] == null)
                    {
                        return true;
                    }
                    if (Debugger.DebuggingIsActive)
                        debugger?.Information("state is false, since phonecallstate is neither null, completed nor failed");
                    return false;
                }
                if (Debugger.DebuggingIsActive) debugger?.Information("state is true, since phonecallstate does not exist");
                return true;
            }
            catch (Exception ex)
            {
                // When debugging, the exception and its whole inner-exception chain are written to
                // the session.
                if (Debugger.DebuggingIsActive)
                {
                    debugger?.Error(ex);
                    for (var e = ex.InnerException; e != null; e = e.InnerException) debugger?.InnerError(e);
                    if (debugger != null) debugger.LastException = ex;
                }
                // Rethrows only when Debugger.ThrowOnException is set; otherwise execution leaves
                // the catch and the method returns false below.
                if (Debugger.ThrowOnException) throw;
                if (Debugger.DebuggingIsActive) debugger?.Information("could not update pdlist existence of the attribute and schedule a call back");
            }
            finally
            {
                if (Debugger.DebuggingIsActive) debugger?.StopMemberDebugging();
            }
            // Reached only after a swallowed exception, since every path through the try returns.
            return false;
        }

        #endregion

        #endregion
    }
}
