/*
 * Reads call-history records from the CRM store over the shared CRM connection, using an entity
 * name taken from server settings with a fixed fallback. GetUnassignedCalls returns raw records
 * whose from_type is -1 and whose number ends with the given digits. GetRecentCalls turns the
 * current user's newest records into CTICallItem objects: it restores direction, numbers, timing
 * and connection state, resolves the linked and regarding records, and classifies each call as
 * accepted, missed or rejected. Errors are logged through DebugMsgForce rather than thrown, so
 * callers get null or a partial list instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using NorreVio.Controller;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using NorreVio.Classes;
using NorreVio.Models;
using ALVORIA.PluginInterfaces;

namespace NorreVio.DAL
{
    /// <summary>
    /// Stateless holder of static query helpers. Both methods read the same history entity name and
    /// share the UIController connection.
    /// </summary>
    public class History
    {
        #region Retrieve method unassigned call(3CX specific)

        /// <summary>
        /// Returns the first page of matching history records, newest first, or null if anything
        /// throws, so callers must check for null. Only the page number is set on PagingInfo, not a
        /// count.
        /// </summary>
        public static EntityCollection GetUnassignedCalls(String phonenumber)
        {
            try
            {
                // The setting names the history entity to query. A null or empty result falls back
                // to the same fixed name passed as default, so the query always has an entity
                // name.
                string clientName = ServerSettingsController.Instance.ServerSettings.GetValue("3CX_HistoryType", "historycall_local");
                if (string.IsNullOrEmpty(clientName))
                    clientName = "historycall_local";

                QueryExpression query = new QueryExpression(clientName);
                query.ColumnSet = new ColumnSet(true);

                // Add conditions to query to filter the results
                query.Criteria.AddCondition(new ConditionExpression("from_type", ConditionOperator.Equal, -1));
                // EndsWith lets the caller pass trailing digits, so numbers stored with a
                // different prefix still match: stored "+4930123456" matches phonenumber
                // "30123456".
                query.Criteria.AddCondition(new ConditionExpression("tidata_number", ConditionOperator.EndsWith, phonenumber));
                // Newest records come first, so the first page holds the most recent unassigned
                // calls.
                query.Orders.Add(new OrderExpression("createdon", OrderType.Descending));

                query.PageInfo = new PagingInfo();
                query.PageInfo.PageNumber = 1;

                // Only the first page is requested, so later pages are never read here.
                EntityCollection returned = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(query);

                return returned;
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the null return below.
                UIController.Instance.DebugMsgForce("GetUnassignedCalls: " + ex.Message, ex.StackTrace);
            }
            return null;
        }

        #endregion

        #region GetRecentCalls

        /// <summary>
        /// Queries history and creates a list of CTI call items containing calls from history
        /// </summary>
        /// <param name="amount">The maximum number of calls to return</param>
        /// <returns>A list of CTI calls</returns>
        internal static List<CTICallItem> GetRecentCalls(int amount)
        {
            // Created before any checks, so an amount of zero or less, or a failed query, yields
            // an empty list rather than null.
            List<CTICallItem> cticallitems = new List<CTICallItem>();

            if (amount > 0)
            {
                try
                {
                    string clientName = ServerSettingsController.Instance.ServerSettings.GetValue("3CX_HistoryType", "historycall_local");
                    if (string.IsNullOrEmpty(clientName))
                        clientName = "historycall_local";

                    QueryExpression query = new QueryExpression(clientName);

                    query.ColumnSet = new ColumnSet(true);

                    // Add conditions to query to filter the results
                    query.Criteria.AddCondition(new ConditionExpression("id", ConditionOperator.EqualUserId));

                    // Combined with Count = amount below, descending createdon makes page 1 hold
                    // exactly the amount most recent records of the current user.
                    query.Orders.Add(new OrderExpression("createdon", OrderType.Descending));

                    query.PageInfo = new PagingInfo();
                    query.PageInfo.Count = amount;
                    query.PageInfo.PageNumber = 1;

                    foreach (Entity ent in UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(query).Entities)
                    {
                        // Per-record try: one malformed record is logged and dropped while the
                        // loop continues with the rest.
                        try
                        {
                            // tidata_id must exist and parse as an int. Otherwise
                            // KeyNotFoundException or FormatException is caught below and this
                            // record is skipped. Direction starts as Unknown and is replaced in
                            // the branches below.
                            CTICallItem newCallItem = new CTICallItem(int.Parse(ent.Attributes["tidata_id"].ToString()), UIController.Instance.LinkedPluginDataManager, PluginDataManager.CallDirection.Unknown);
                            newCallItem.IsCallFromHistory = true;
                            // The cast assumes createdon holds a DateTime. When the attribute is
                            // absent, the start time is simply not set.
                            if (ent.Attributes.ContainsKey("createdon"))
                                newCallItem.SetCallStartTime((DateTime)ent.Attributes["createdon"]);

                            // Outgoing only when the outgoing flag is present and true. Otherwise
                            // a present tidata_number makes the call incoming. With neither, the
                            // direction stays Unknown and the call later falls into the rejected
                            // branch.
                            if (ent.Attributes.ContainsKey("outgoing") && (bool)(ent.Attributes["outgoing"]))
                            {
                                newCallItem.CallDirection = PluginDataManager.CallDirection.Outgoing;
                                if (ent.Attributes.ContainsKey("tidata_number"))
                                    newCallItem.CalledNumber = ent.Attributes["tidata_number"].ToString();
                            }
                            else if (ent.Attributes.ContainsKey("tidata_number"))
                            {
                                newCallItem.CallDirection = PluginDataManager.CallDirection.Incoming;
                                newCallItem.CallerNumber = ent.Attributes["tidata_number"].ToString();
                            }

                            // Every history item is marked disconnected, since these are finished
                            // calls restored from storage.
                            newCallItem.ActiveCallState = TAPI3LibComponents.CALL_STATE.CS_DISCONNECTED;

                            if (ent.Attributes.ContainsKey("tidata_state"))
                            {
                                // RestoreHadConnection must run before Start is read from IssuedDate,
                                // and before HadConnection is checked further down. Without
                                // tidata_state, Start and End stay unset.
                                newCallItem.RestoreHadConnection((bool)ent.Attributes["tidata_state"]);

                                newCallItem.Start = newCallItem.IssuedDate;

                                if (ent.Attributes.ContainsKey("tidata_duration"))
                                {
                                    newCallItem.End = newCallItem.Start + TimeSpan.FromSeconds(Convert.ToDouble(ent.Attributes["tidata_duration"]));
                                }
                            }
                            #region assignment

                            // Separate try so a failure while resolving linked records leaves the
                            // call in the list, just without AssignedDataObject or
                            // RegardedDataObject.
                            try
                            {
                                #region assignment to exisiting crm entity
                                if (ent.Contains("from_guid"))
                                {
                                    string assignedEntityID = ent.Attributes["from_guid"].ToString();
                                    // An all-zero Guid means nothing is linked, so the lookup is
                                    // skipped. The comparison is on the string forms.
                                    if (assignedEntityID != Guid.Empty.ToString())
                                    {


                                        // Without from_type the code stays 0, which goes to the
                                        // default branch and its metadata lookup for type code 0.
                                        int assignedEntityType = 0;

                                        if (ent.Attributes.ContainsKey("from_type"))
                                        {
                                            assignedEntityType = int.Parse(ent.Attributes["from_type"].ToString());
                                        }
                                        Guid parsedAssignedEntityID = Guid.Parse(ent.Attributes["from_guid"].ToString());



                                        // Personal-number-list entries are resolved from the
                                        // in-memory list. Every other type code is looked up
                                        // through CRM metadata and fetched as an entity.
                                        switch (assignedEntityType)
                                        {
                                            case UIController.PersonalNumberListItemObjectTypeCode:
                                                try
                                                {
                                                    var assignedEntityResultSettingFields = UIController.Instance.PersonalNumberList;
                                                    if (assignedEntityResultSettingFields != null)
                                                    {
                                                        // Matches on ID only. When no entry matches,
                                                        // AssignedDataObject stays unset without any log
                                                        // entry.
                                                        var assignedTarget = assignedEntityResultSettingFields.FirstOrDefault(createdUser => createdUser.ID == parsedAssignedEntityID);
                                                        if (assignedTarget != null)
                                                        {
                                                            BaseMetaDataObject entity = new BaseMetaDataObject();
                                                            entity.EntityGuid = assignedTarget.ID;
                                                            entity.EntityObjectTypeCode = UIController.PersonalNumberListItemObjectTypeCode;
                                                            // The display value is the formatted full name, so
                                                            // the item can show the person without a CRM fetch.
                                                            entity.PrimaryValue = assignedTarget.FormatedFullName;
                                                            newCallItem.AssignedDataObject = entity;
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    UIController.Instance.DebugMsgForce("history assign user:" + ex.Message, ex.StackTrace);
                                                    UIController.Instance.DebugMsgForce("tidata_id:" + ent.Id + " type: " + ent.LogicalName);
                                                }
                                                break;
                                            default:
                                                try
                                                {
                                                    // Maps the numeric type code to an entity name and
                                                    // then to its metadata. An unknown code throws or
                                                    // yields null, and both are handled.
                                                    EntityMetadata EntityMetaData = UIController.Instance.MetaData[UIController.Instance.MetaData.GetEntityNameByTypeCode(assignedEntityType)];
                                                    if (null != EntityMetaData)
                                                    {
                                                        // Only entity types with entity-search settings are
                                                        // resolved. Their ResultFields decide which columns
                                                        // EntityHelper.GetEntity loads for the linked
                                                        // record.
                                                        var assignedEntityResultSettingFields = EntitySearch.Instance.EntitySearchSettingsList.Where(tmpent => tmpent.CrmEntityId == assignedEntityType).FirstOrDefault();
                                                        if (assignedEntityResultSettingFields != null)
                                                        {
                                                            newCallItem.AssignedDataObject = new CrmMetaDataObject(EntityHelper.GetEntity(parsedAssignedEntityID, EntityMetaData.LogicalName, assignedEntityResultSettingFields.ResultFields));
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    UIController.Instance.DebugMsgForce("history assign default catch:" + ex.Message, ex.StackTrace);
                                                    UIController.Instance.DebugMsgForce("tidata_id:" + ent.Id + " type: " + ent.LogicalName);
                                                }

                                                break;
                                        }
                                    }
                                }
                                #endregion

                                #region regarding to exisiting crm entity
                                // Same steps as the assignment block above, but from
                                // regardingobjectid and regardingobjecttypecode, filling
                                // RegardedDataObject instead.
                                if (ent.Contains("regardingobjectid"))
                                {
                                    string assignedEntityID = ent.Attributes["regardingobjectid"].ToString();
                                    if (assignedEntityID != Guid.Empty.ToString())
                                    {

                                        int assignedEntityType = 0;

                                        if (ent.Attributes.ContainsKey("regardingobjecttypecode"))
                                        {
                                            assignedEntityType = int.Parse(ent.Attributes["regardingobjecttypecode"].ToString());
                                        }
                                        Guid parsedAssignedEntityID = Guid.Parse(ent.Attributes["regardingobjectid"].ToString());

                                        switch (assignedEntityType)
                                        {
                                            // A regarding link to a personal-number-list entry is
                                            // skipped, so RegardedDataObject stays unset for that
                                            // type.
                                            case UIController.PersonalNumberListItemObjectTypeCode:
                                                break;
                                            default:
                                                try
                                                {
                                                    EntityMetadata EntityMetaData = UIController.Instance.MetaData[UIController.Instance.MetaData.GetEntityNameByTypeCode(assignedEntityType)];
                                                    if (null != EntityMetaData)
                                                    {
                                                        // With no search settings for this type code, no
                                                        // regarding object is created.
                                                        var regardingToEntityResultSettingFields = EntitySearch.Instance.EntitySearchSettingsList.Where(tmpent => tmpent.CrmEntityId == assignedEntityType).FirstOrDefault();
                                                        if (regardingToEntityResultSettingFields != null)
                                                        {
                                                            newCallItem.RegardedDataObject = new CrmMetaDataObject(EntityHelper.GetEntity(parsedAssignedEntityID, EntityMetaData.LogicalName, regardingToEntityResultSettingFields.ResultFields));
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    UIController.Instance.DebugMsgForce("history regardingobjecttypecode:" + ex.Message, ex.StackTrace);
                                                    UIController.Instance.DebugMsgForce("tidata_id:" + ent.Id + " type: " + ent.LogicalName);
                                                }

                                                break;
                                        }
                                    }
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // Catches failures outside the inner per-type catches, such as
                                // Guid.Parse or int.Parse on a malformed id or type code.
                                UIController.Instance.DebugMsgForce("history assignment:" + ex.Message, ex.StackTrace);
                                UIController.Instance.DebugMsgForce("tidata_id:" + ent.Id + " type: " + ent.LogicalName);
                            }

                            #endregion

                            // HadConnection wins over direction: a connected call is accepted
                            // whether incoming or outgoing. Unconnected incoming calls are missed.
                            // Unconnected outgoing or Unknown-direction calls count as rejected.
                            // When tidata_state was absent, HadConnection keeps whatever value the
                            // new item starts with.
                            if (newCallItem.HadConnection)
                            {
                                newCallItem.ArchiveCallState = CTICallItem.ArchivedCallStates.AcceptedCall;
                            }
                            else if (newCallItem.CallDirection == PluginDataManager.CallDirection.Incoming)
                            {
                                newCallItem.ArchiveCallState = CTICallItem.ArchivedCallStates.MissedCall;
                            }
                            else
                            {
                                newCallItem.ArchiveCallState = CTICallItem.ArchivedCallStates.RejectedCall;
                            }
                            // calls should appear in their correct order => calls must be inserted at index 0
                            cticallitems.Insert(0, newCallItem);
                        }
                        catch (Exception ex)
                        {
                            // Logs the record id and entity name so the dropped record can be
                            // found in the store.
                            UIController.Instance.DebugMsgForce("history processing:" + ex.Message, ex.StackTrace);
                            UIController.Instance.DebugMsgForce("tidata_id:" + ent.Id + " type: " + ent.LogicalName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed query or connection ends processing. Items already inserted are
                    // still returned.
                    UIController.Instance.DebugMsgForce("history processing2:" + ex.Message, ex.StackTrace);
                }
            }


            // The query returns newest first and each item is inserted at index 0, so the list
            // ends up oldest first. Records C, B, A from the query become the list A, B, C.
            return cticallitems;
        }
        #endregion
    }
}
