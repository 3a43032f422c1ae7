/*
 * Fetches the current user's call history records from Dynamics CRM and turns each one into a
 * HistoryItem for display. GetHistoryItems builds a single QueryExpression, runs it through the
 * shared managed connection and maps each returned entity field by field. It converts the call
 * time to local time and, for a linked record, makes extra Retrieve calls to get display names and
 * CRM URLs. A failed query ends in a null return, while a failed lookup only leaves that item
 * without a name and link. Security errors about an expired password or a PIIException reset the
 * shared connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Security;
using System.Windows;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.CrmDataProvider.PerfectCoding;
using NorreVio.Controller;
using NorreVio.Helper;
using NorreVio.Models;

namespace NorreVio.Classes
{
    public class History
    {
        /// <summary>
        /// Loads up to 5000 history items from the CRM.
        /// </summary>
        [MethodName("GetHistoryItems")]
        public static IEnumerable<HistoryItem> GetHistoryItems(DateTime? filterDate=null)
        {
            // The result is built in battleshipList and returned through historyItems; both stay
            // null when the query fails, so callers can receive null rather than an empty list.
            QueryExpression queryExpression = null;
            EntityCollection historyItemEntityCol = null;
            List<HistoryItem> battleshipList = null;
            string queryName = null;

            // debugger exists only while debugging is active; every log call below checks both the
            // flag and the instance, and the finally block closes the session started here.
            IDebugger debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                debugger = Debugger.UserDebugger.StartMemberDebugging();
            }
            string result = string.Empty;
            IEnumerable<HistoryItem> historyItems = null;

            try
            {

                // The setting key doubles as its own default value, and the result is used as the
                // entity name of the query.
                queryName = ServerSettingsController.Instance.ServerSettings.GetValue("ClientConfig-GetHistoryQuery", "ClientConfig-GetHistoryQuery");
                // A missing or empty setting falls back to the same name, so the query always has
                // an entity to target.
                if (string.IsNullOrEmpty(queryName))
                {
                    queryName = "ClientConfig-GetHistoryQuery";
                }

                queryExpression = new QueryExpression(queryName);
                // ColumnSet(true) asks for all columns, since the mapping below reads many
                // attributes by name.
                queryExpression.ColumnSet = new ColumnSet(true);
                // Only page 1 with 5000 records is requested, so together with the descending
                // order on new_wannaken the result holds at most the 5000 newest records.
                queryExpression.PageInfo.Count = 5000;
                queryExpression.PageInfo.PageNumber = 1;

                //sort by wave time
                queryExpression.AddOrder("new_wannaken", OrderType.Descending);
                //with filter parameters

                queryExpression.Criteria.FilterOperator = LogicalOperator.And;

                //only items of the current user
                queryExpression.Criteria.AddCondition("new_welle", ConditionOperator.EqualUserId);

                //check for filterdate
                if (filterDate != null)
                {
                    // The test is strictly greater than and applies to createdon, not to the
                    // new_wannaken sort field; a record created exactly at filterDate is excluded.
                    queryExpression.Criteria.AddCondition("createdon", ConditionOperator.GreaterThan, filterDate.Value);
                }

                // Query failures are caught here, so historyItemEntityCol stays null and the
                // method later returns null instead of a list.
                try
                {
                    historyItemEntityCol = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(queryExpression);
                }
                catch (MessageSecurityException ex)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("Erro while retrieving Warning Settings Entity (Exception): " + ex.Message, ex);
                    }
                    // The connection is reset only for errors matched by this message text; other
                    // security errors are only logged.
                    if (ex.Message.Contains("Name=PIIException") || ex.Message.Contains("password has expired"))
                    {
                        UIController.Instance.ManagedConnection.ResetConnection();
                    }
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error("Error while GetModuleConfigurationFromCRM (Exception): ", ex);
                    }
                }

                // An empty Entities collection yields an empty list, which differs from the null
                // returned when the query itself failed.
                if (historyItemEntityCol != null && historyItemEntityCol.Entities != null)
                {
                    battleshipList = new List<HistoryItem>();
                    foreach (Entity historyItemEntity in historyItemEntityCol.Entities)
                    {
                        // Each attribute read returns its type's default when the record lacks it.
                        // A missing duration gives TimeSpan.Zero, and 90.5 seconds becomes 1 min
                        // 30.5 s. Missing flags read as false, so such a call counts as incoming
                        // and not connected.
                        var historyItem = new HistoryItem
                        {
                            ID = historyItemEntity.Id,
                            PluginCallID = historyItemEntity.GetAttributeValue<string>("new_calluniqueid"),
                            Duration = TimeSpan.FromSeconds(Convert.ToDouble(historyItemEntity.GetAttributeValue<decimal>("new_durationsec"))),
                            PhoneNumber = historyItemEntity.GetAttributeValue<string>("new_phonenumber"),
                            IsOutgoingCall = historyItemEntity.GetAttributeValue<bool>("new_isoutboundcall"),
                            WasConnected = historyItemEntity.GetAttributeValue<bool>("new_wasconnected")
                        };                        

                        var tmpDate = historyItemEntity.GetAttributeValue<DateTime>("new_wannaken");
                        // The stored value is re-stamped as UTC with unchanged ticks, so
                        // ToLocalTime shifts it by the machine's offset whatever Kind the SDK
                        // returned.
                        tmpDate = new DateTime(tmpDate.Ticks, DateTimeKind.Utc);
                        DateTime localTmpDate = tmpDate.ToLocalTime();

                        // Date keeps the local calendar day and Time the full local timestamp. For
                        // example, 23:30 UTC in a UTC+2 zone becomes 01:30 the next day, so Date
                        // moves to that next day.
                        historyItem.Date = localTmpDate.Date;
                        historyItem.Time = localTmpDate;

                        Guid tmpLinkedEntityId = Guid.Empty;
                        // Only a parsable, non-empty id sets the link; the type code is read only
                        // then and becomes 0 if the attribute is absent.
                        if (Guid.TryParse(historyItemEntity.GetAttributeValue<string>("new_linkedentityid"), out tmpLinkedEntityId) && tmpLinkedEntityId != Guid.Empty)
                        {
                            historyItem.LinkedEntityID = tmpLinkedEntityId;
                            historyItem.LinkedEntityTypeCode = historyItemEntity.GetAttributeValue<int>("new_linkedentitytypecode");
                        }

                        Guid tmpOriginatedFromId = Guid.Empty;
                        // The originating id and its type code are set together under the same
                        // rule, which the lookup below relies on when it reads
                        // OriginatedFromID.Value.
                        if (Guid.TryParse(historyItemEntity.GetAttributeValue<string>("new_originatedfromid"), out tmpOriginatedFromId) && tmpOriginatedFromId != Guid.Empty)
                        {
                            historyItem.OriginatedFromID = tmpOriginatedFromId;
                            historyItem.OriginatedEntityTypeCode = historyItemEntity.GetAttributeValue<int>("new_originatedentitytypecode");
                        }

                        // Both values are assigned together above, so this is in effect true
                        // exactly when a usable linked id was found; it gates all lookups below.
                        if (historyItem.LinkedEntityID != null && historyItem.LinkedEntityTypeCode != null)
                        {
                            historyItem.HasCrmEntity = true;
                        }
                        else
                        {
                            historyItem.HasCrmEntity = false;
                        }

                        historyItem.Direction = historyItem.IsOutgoingCall ? DirectionEnum.Outgoing : DirectionEnum.Incomming;
                        
                        historyItem.LinkedActivityID = null;
                        Guid tmpLinkedActivityId = Guid.Empty;
                        // Unlike the two ids above, an empty GUID is not filtered out here; only a
                        // missing or unparsable value leaves LinkedActivityID null.
                        if(Guid.TryParse(historyItemEntity.GetAttributeValue<string>("new_linkedactivityid"),out tmpLinkedActivityId))
                        {
                            historyItem.LinkedActivityID = tmpLinkedActivityId;
                        }
                        #region build the CRM url for the historyItems

                        // Each linked item costs up to two extra Retrieve round trips, one for the
                        // linked record and one for the originating record, so a full page can
                        // mean thousands of calls.
                        if (historyItem.HasCrmEntity)
                        {
                            //try to find the name of the entity
                            Entity crmEntity = null;
                            EntityMetadata entityMetadata = null;
                            try
                            {
                                // Throws for an unknown type code; the generic catch then leaves
                                // the item without name and link.
                                entityMetadata = UIController.Instance.MetaData[UIController.Instance.MetaData.GetEntityNameByTypeCode(historyItem.LinkedEntityTypeCode.Value)];
                                // Only the primary name attribute is requested, since the name and
                                // the URL are all that is taken from the record.
                                crmEntity = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(entityMetadata.LogicalName, historyItem.LinkedEntityID.Value, new ColumnSet(new []{entityMetadata.PrimaryNameAttribute}));
                            }
                            catch (MessageSecurityException ex)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error("Error while getting linked Item (Exception): " + ex.Message, ex);
                                }
                                if (ex.Message.Contains("Name=PIIException") || ex.Message.Contains("password has expired"))
                                {
                                    UIController.Instance.ManagedConnection.ResetConnection();
                                }
                            }
                            catch (Exception ex)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error("Error while getting linked Item: " + ex.Message, ex);
                                }
                                // An unreadable linked record leaves the call without name and
                                // link, but keeps it in the history.
                                crmEntity = null;
                            }
                            
                            // The URL needs both the record and its metadata. The name is set only
                            // when the returned record contains the primary name attribute,
                            // because CRM omits attributes that have no value.
                            if (crmEntity != null && entityMetadata != null)
                            {
                                historyItem.CrmUrl = CrmHelper.GetCrmEntityUrl(entityMetadata.LogicalName, historyItem.LinkedEntityID.Value);
                                if (crmEntity.Contains(entityMetadata.PrimaryNameAttribute) )
                                {
                                    historyItem.CallerName = crmEntity.GetAttributeValue<string>(entityMetadata.PrimaryNameAttribute);
                                }
                            }

                            // This lookup sits inside the HasCrmEntity branch, so an item with an
                            // originating id but no linked record gets no originating name or URL.
                            Entity originatedFrom = null;
                            EntityMetadata originatedMetadata = null;
                            try
                            {
                                if (historyItem != null)
                                {
                                    if (historyItem.OriginatedEntityTypeCode != null)
                                    {
                                        // A type code that maps to no entity ends in the catch
                                        // below, which leaves the originating fields empty.
                                        originatedMetadata = UIController.Instance.MetaData[UIController.Instance.MetaData.GetEntityNameByTypeCode(historyItem.OriginatedEntityTypeCode.Value)];
                                        if (originatedMetadata != null)
                                        {
                                            originatedFrom = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(originatedMetadata.LogicalName, historyItem.OriginatedFromID.Value, new ColumnSet(new[] { originatedMetadata.PrimaryNameAttribute }));
                                        }
                                    }
                                }
                                
                            }
                            catch (Exception ex)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error("Error while getting originates Item: " + ex.Message, ex);
                                }
                                // Any failure on the originating record leaves the item without
                                // originating name and link.
                                originatedFrom = null;
                            }

                            // Same rule as for the linked record: the URL needs both record and
                            // metadata, and the name is set only if the attribute came back.
                            if (originatedFrom != null && originatedMetadata != null)
                            {
                               
                                historyItem.OriginatedCrmUrl = CrmHelper.GetCrmEntityUrl(originatedMetadata.LogicalName, historyItem.OriginatedFromID.Value);                            
                                if (originatedFrom.Contains(originatedMetadata.PrimaryNameAttribute))
                                {
                                    historyItem.OriginatedFromName = originatedFrom.GetAttributeValue<string>(originatedMetadata.PrimaryNameAttribute);
                                }
                            }                        

                        } //if (historyItem.HasCrmEntity)

                        #endregion

                        // Items are added in query order, which keeps the newest call first.
                        battleshipList.Add(historyItem);
                    }
                }

                historyItems = battleshipList;

                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    if (historyItems != null)
                    {
                        // The count is computed only to build the debug text passed to
                        // StopMemberDebugging.
                        result = "returned values count = " + historyItems.Count().ToString();
                    }
                    else
                    {
                        result = "returning empty list";
                    }
                }

                return historyItems;
            }
            catch (MessageSecurityException ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error("Error while getting History (Exception): " + ex.Message, ex);
                }
                // Uses the same message-based reset as the inner handlers, but here the whole
                // method ends with null.
                if (ex.Message.Contains("Name=PIIException") ||
                    ex.Message.Contains("password has expired"))
                {
                    UIController.Instance.ManagedConnection.ResetConnection();
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(ex);
                    Exception innerEx = ex.InnerException;
                    // Walks the whole InnerException chain so that each nested cause is logged as
                    // its own entry, innermost last.
                    while (innerEx != null)
                    {
                        debugger.InnerError(innerEx);
                        innerEx = innerEx.InnerException;
                    }
                    debugger.LastException = ex;
                }

                // With ThrowOnException set, the exception reaches the caller instead of the null
                // return; the finally block still closes the debug session.
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }

                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    if (historyItems != null)
                    {
                        result = "returned values count = ";
                    }
                    else
                    {
                        result = "Error: returning empty list";
                    }
                }

                return null;
            }
            finally
            {
                // Runs on every exit path, including a rethrow, so each StartMemberDebugging above
                // is paired with exactly one stop.
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.StopMemberDebugging(result);
                }
            }
        }
    }
}
