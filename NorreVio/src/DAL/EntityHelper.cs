/*
 * Turns CRM records into CallModelCrmData models for the call UI, and gathers related records for
 * them on background tasks. GetEntity and GetSelectedEntityNameFromActivityList fetch single
 * records. SetEntityToCallModelCrmData and SetEntityToRelatedCallModelCrmData copy a record's main
 * field, its configured result fields and its search (phone) fields into a model, using
 * GetAttributeDisplayValue to turn each value into text. GetAllOthers, GetRelationships and
 * GetConnections start tasks that query connection data and map linked records. Results reach the
 * model through the UI dispatcher, and EndResultNumRelations is set on the model when a path stops
 * early. State shared across calls includes the UIController and EntitySearch singletons, the
 * static OptionSetValuesDictionary, and an on-disk icon cache used by GetEntityIcon.
 */
using CrmDataProvider.CRMWebService;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.MetaData;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Helper;
using NorreVio.Models;
using EntityReference = Microsoft.Xrm.Sdk.EntityReference;

namespace NorreVio.DAL
{
    public partial class EntityHelper
    {
        /// <summary>
        /// Passes null columns, so the three-argument overload asks for all columns.
        /// </summary>
        public static Entity GetEntity(Guid id, string entityName)
        {
            return GetEntity(id, entityName, null);
        }

        /// <summary>
        /// Retrieves one record by id and logical name and never throws. An empty Guid or a blank
        /// name, a failed Retrieve, or any other exception all end in null, and they are logged
        /// only while debugging is active. A non-empty columns array limits the ColumnSet. A null
        /// or empty array requests every column.
        /// </summary>
        [MethodName("GetEntity")]
        public static Entity GetEntity(Guid id, string entityName, string[] columns)
        {
            Entity result = null;

            IDebugger _debugger = null;
            // The debugger object exists only while debugging is active, and every log call below
            // checks both conditions. With debugging off, the method runs silently.
            if (Debugger.DebuggingIsActive)
            {
                _debugger = Debugger.UserDebugger.StartMemberDebugging();
            }

            // Handed to StopMemberDebugging in the finally block. It stays empty when debugging is
            // off.
            string lastRequestResult = string.Empty;

            Entity item = null;

            try
            {
                result = null;

                if (id != Guid.Empty && !string.IsNullOrWhiteSpace(entityName))
                {
                    // Clears the retry flag on the shared ManagedConnection.Instance before the
                    // call. It is not set back here, so it stays false for every later user of
                    // that instance.
                    if (ManagedConnection.Instance.RetryOnConnectionError)
                    {
                        ManagedConnection.Instance.RetryOnConnectionError = false;
                    }

                    try
                    {
                        // A null or zero-length array falls to ColumnSet(true), which asks the
                        // server for every attribute of the record.
                        if ((columns != null) && (columns.Length > 0))
                        {
                            result = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(entityName, id,
                                new ColumnSet(columns));
                        }
                        else
                        {
                            result = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(entityName, id,
                                new ColumnSet(true));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A Retrieve failure is absorbed here, so result stays null. The method
                        // returns null from the normal path instead of reaching the outer catch.
                        if (Debugger.DebuggingIsActive && _debugger != null)
                        {
                            _debugger.Error("DAL.EntityHelper.GetEntity - " + entityName + " - " + id.ToString() + " - failure : " + ex.Message, ex);
                        }
                    }
                }
                else
                {
                    // Missing parameters are only logged. No request is sent and result remains
                    // null.
                    string msg = string.Format("DAL.EntityHelper.System.Guid, string []) : {0} - {1} - failure : missing parameter", id, entityName);

                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Error(msg);
                    }
                }

                // Copied so the outer catch can still report whether a record had been obtained
                // before the failure.
                item = result;

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    if (item != null)
                    {
                        lastRequestResult = " found item: " + ((Entity)item).ToString();
                    }
                    else
                        lastRequestResult = " item not found";
                }

                // Returning from inside try still runs the finally block, so the debugger receives
                // lastRequestResult.
                return result;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Error(ex);
                    // Walks the whole InnerException chain so that each nested cause is logged in
                    // turn, outermost first.
                    for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        _debugger.InnerError(inner);
                    }
                    _debugger.LastException = ex;
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    if (item != null)
                    {
                        lastRequestResult = " found item with failure";
                    }
                    else
                        lastRequestResult = " item not found with failure";
                }
            }
            finally
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.StopMemberDebugging(lastRequestResult);
                }
            }

            // Reached only after the outer catch has handled an exception.
            return null;
        }

        /// <summary>
        /// Retrieves the record with all columns and returns its "name" attribute. The result is
        /// null when the record has no "name" key. Unlike GetEntity, this method throws. Missing
        /// parameters raise an Exception carrying the id and entity name, and a failed Retrieve is
        /// rethrown wrapped, with the original as InnerException.
        /// </summary>
        public static string GetSelectedEntityNameFromActivityList(Guid id, string entityName)
        {
            Entity item = null;
            string result = null;

            if (id != Guid.Empty && !string.IsNullOrWhiteSpace(entityName))
            {
                try
                {
                    item = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(entityName, id,
                        new ColumnSet(true));

                    if (item != null)
                    {
                        // Only the attribute literally called "name" is read. A record that stores
                        // its label under another attribute gives null, not an error.
                        if (item.Attributes != null && item.Contains("name"))
                        {
                            string itemName = item.GetAttributeValue<string>("name");

                            result = itemName;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("DAL.EntityHelper.GetSelectedEntityNameFromActivityList - " + entityName + " - " + id.ToString(), ex);
                }
            }
            else
            {
                throw new Exception(
                    $"DAL.EntityHelper.GetSelectedEntityNameFromActivityList(System.Guid, string) : {id} - {entityName} - failure : missing parameter");
            }

            return result;
        }

        /// <summary>
        /// Produces display text for a record or for one of its attributes. With no attribute name,
        /// an ActivityParty yields its PartyId.Name, and any other record yields its "fullname".
        /// With a name that exists on the record, an EntityCollection becomes a comma-separated
        /// list, an EntityReference becomes its Name, and anything else becomes ToString(). Every
        /// other case returns the marker "### MISSING ###". A present attribute whose value is null
        /// throws NullReferenceException at the ToString call. The mapping methods below catch that
        /// and try their fallbacks.
        /// </summary>
        public static string GetAttributeDisplayValue(Entity inSource, string inAttributeName = null)
        {
            if (inAttributeName == null)
            {
                // A party whose PartyId is null falls through to the "fullname" check.
                if (inSource is ActivityParty && ((ActivityParty)inSource).PartyId != null)
                {
                    return ((ActivityParty)inSource).PartyId.Name;
                }

                if (inSource.Attributes.Contains("fullname"))
                {
                    return inSource.Attributes["fullname"].ToString();
                }
            }
            else if (inSource.Contains(inAttributeName))
            {
                object value = inSource[inAttributeName];

                if (value is EntityCollection)
                {
                    string text = string.Empty;

                    foreach (Entity party in (value as EntityCollection).Entities)
                    {
                        // Each party is rendered with no attribute name. Parties therefore show
                        // PartyId.Name, records with "fullname" show that, and others show the
                        // marker. Example: parties named A and B build "A, B, ".
                        text = text + GetAttributeDisplayValue(party, null) + ", ";
                    }

                    // TrimEnd removes every trailing comma and space, turning "A, B, " into "A,
                    // B". An empty collection returns an empty string. A last name that itself
                    // ends in a comma loses it too.
                    text = text.TrimEnd(',', ' ');
                    return text;
                }

                if (value is EntityReference)
                {
                    // Returns the reference's Name as given, which is null when the reference
                    // carries no name.
                    return ((EntityReference)value).Name;
                }

                return inSource[inAttributeName].ToString();
            }

            // Also returned when a named attribute is absent from the record.
            return "### MISSING ###";
        }

        /// <summary>
        /// Starts a task and returns at once. The task first normalises the advanced-search fields
        /// of the settings entry for this entity type. It then requests entity metadata through the
        /// TIClient connection. If the entity may be a primary entity in relationships, it queries
        /// this activity's regarding object joined to connection records. In the result callback,
        /// zero records in the local data list set EndResultNumRelations, and any records in it are
        /// added to RelationshipDataRecords on the UI thread. Errors are logged, not thrown.
        /// </summary>
        public static void GetAllOthers(Guid itemID, string entityLogicalName, CallModelCrmData callModel)
        {
            UIController.Instance.DebugMsg("DAL.EntityHelper.GetAllOthersAsync");

            try
            {
                // The body runs on a thread-pool task, and the method does not wait for it. Any
                // exception thrown while starting the task is swallowed by the empty catch at the
                // end.
                System.Threading.Tasks.Task.Factory.StartNew(obj =>
                    {
                        List<CallModelCrmData> data;

                        data = new List<CallModelCrmData>();

                        try
                        {
                            // Takes the first settings entry whose CrmEntityType text equals the
                            // logical name. Its field objects belong to the shared
                            // EntitySearch.Instance list, so the defaults set below stay in place
                            // for every later user of those settings.
                            var entitymetadata = EntitySearch.Instance.EntitySearchSettingsList.Where(fd =>
                                fd.CrmEntityType.ToString() == entityLogicalName).FirstOrDefault();

                            if (entitymetadata != null)
                            {
                                if (entitymetadata.AdvancedSearchFields != null && entitymetadata.AdvancedSearchFields.Count > 0)
                                {
                                    foreach (var item in entitymetadata.AdvancedSearchFields)
                                    {
                                        // Blank comparison operators default to "eq" and blank
                                        // conjunctions to "AND". Fields that already hold a value
                                        // keep it.
                                        if (string.IsNullOrWhiteSpace(item.AdvancedSearchCriteriaEcc))
                                        {
                                            item.AdvancedSearchCriteriaEcc = "eq";
                                        }

                                        if (string.IsNullOrWhiteSpace(item.AdvancedConjuncation))
                                        {
                                            item.AdvancedConjuncation = "AND";
                                        }

                                        // Lower-cases the stored type once and for all. A null
                                        // type throws here; the outer catch logs it and skips the
                                        // metadata request, so this path never sets
                                        // EndResultNumRelations.
                                        item.AdvancedSearchFieldType = item.AdvancedSearchFieldType.ToLower();

                                        switch (item.AdvancedSearchFieldType)
                                        {
                                            case "string":
                                            case "memo":
                                                // For string and memo fields, a null or whitespace
                                                // value is first normalised to empty and then
                                                // replaced by "__NULL__". Example: "  " becomes ""
                                                // and then "__NULL__". A non-blank value such as "x"
                                                // is left as is, and other field types are not
                                                // touched.
                                                if (string.IsNullOrWhiteSpace(item.AdvancedSearchValue))
                                                {
                                                    item.AdvancedSearchValue = string.Empty;
                                                }

                                                if (item.AdvancedSearchValue == string.Empty)
                                                {
                                                    item.AdvancedSearchValue = "__NULL__";
                                                }
                                                break;
                                        }
                                    }
                                }
                            }

                            // The metadata handler is attached before SendSyncRequest is called,
                            // so it is already registered when the response event is raised.
                            ConcurrentRequestManager.EntityMetadataRequester _emr = new ConcurrentRequestManager.EntityMetadataRequester(TIClient.OrganisationService.Instance.ManagedConnection);
                            _emr.OnEntityMetadataReceived += (i, ev) =>
                            {
                                try
                                {
                                    // Looks up this entity in the returned metadata. If it is
                                    // absent, the model is marked finished and nothing is queried.
                                    var maindata = ev.Metadata.Entities.FirstOrDefault(emd => emd.LogicalName == entityLogicalName);

                                    if (maindata == null)
                                    {
                                        UIController.Instance.DebugMsgForce("DAL.EntityHelper.GetAllOthersAsync - created new call data model");

                                        callModel.EndResultNumRelations = true;
                                        return;
                                    }
                                    else if (maindata.CanBePrimaryEntityInRelationship != null && maindata.CanBePrimaryEntityInRelationship.Value == false)
                                    {
                                        callModel.EndResultNumRelations = true;
                                        return;
                                    }

                                    // Reads the activity row with activityid equal to itemID. The
                                    // inner join to connection, matching regardingobjectid to
                                    // record2id, means a row comes back only when a connection
                                    // points at the regarding record.
                                    QueryExpression dataquery = new QueryExpression(entityLogicalName);
                                    dataquery.ColumnSet = new ColumnSet("regardingobjectid", "regardingobjectidname");
                                    dataquery.Criteria.AddCondition("activityid", ConditionOperator.Equal, itemID);

                                    LinkEntity connectionLink = new LinkEntity(entityLogicalName, "connection", "regardingobjectid", "record2id", JoinOperator.Inner);

                                    dataquery.LinkEntities.Add(connectionLink);

                                    // The query is sent through the concurrent request manager on
                                    // the TIClient connection, not through the UIController
                                    // connection used elsewhere in this class.
                                    ConcurrentRequestManager.RetrieveMultipleRequester _rmr = new ConcurrentRequestManager.RetrieveMultipleRequester(new QueryExpression[] { dataquery }, TIClient.OrganisationService.Instance.ManagedConnection);

                                    _rmr.OnRetrieveMultipleReceived += (j, jv) =>
                                    {
                                        try
                                        {
                                            UIController.Instance.DebugMsg("DAL.EntityHelper.GetAllOthersAsync - data records loaded : " + data.Count);
                                            // Setting the end flag happens on the worker thread,
                                            // before the UI dispatch is queued.
                                            if (data.Count == 0)
                                            {
                                                callModel.EndResultNumRelations = true;
                                            }

                                            // The collection changes and property-changed
                                            // notifications are posted to the UI dispatcher so
                                            // they run on the UI thread. BeginInvoke returns
                                            // without waiting.
                                            DispatcherHelper.UIDispatcher.BeginInvoke(
                                                   new ThreadStart(delegate
                                                    {
                                                        if (data.Count > 0)
                                                        {
                                                            foreach (var item in data)
                                                            {
                                                                callModel.RelationshipDataRecords.Add(item);
                                                            }
                                                            // Raised by the PAL constants, whereas
                                                            // GetRelationships raises literal property names.
                                                            callModel.RaisePropertyChanged(PAL.LookupControlSearchProcessName.LOOKUP_FIELD_LOADING);
                                                            callModel.RaisePropertyChanged(PAL.LookupControlSearchProcessName.LOOKUP_FIELD_REASON);
                                                            callModel.RaisePropertyChanged(PAL.LookupControlSearchProcessName.LOOKUP_FIELD_UNSELECTABLE);
                                                        }
                                                    }));

                                        }
                                        catch (Exception ex)
                                        {
                                            UIController.Instance.DebugMsg("DAL.EntityHelper.GetAllOthersAsync - failure : " + ex.Message + " - " + ex.StackTrace);
                                        }
                                    };

                                    _rmr.SendSyncRequest();
                                }
                                catch (Exception ex)
                                {
                                    // A failure anywhere in the metadata callback is logged even
                                    // when debug messages are off, and the model is still marked
                                    // finished.
                                    UIController.Instance.DebugMsgForce("DAL.EntityHelper.GetAllOthersAsync - failure : " + ex.Message + " - " + ex.StackTrace);

                                    callModel.EndResultNumRelations = true;
                                }
                            };
                            _emr.SendSyncRequest();
                        }
                        catch (Exception ex)
                        {
                            UIController.Instance.DebugMsg("DAL.EntityHelper.GetAllOthersAsync - failure : " + ex.Message + " - " + ex.StackTrace);
                        }

                        UIController.Instance.DebugMsg("DAL.EntityHelper.GetAllOthersAsync - finished");
                    }, TaskCreationOptions.AttachedToParent, CancellationToken.None
                );
            }
            catch { }
        }
        
        /// <summary>
        /// Starts a task that finds connection records whose record1id is itemID and turns each
        /// connected record into a related model. A connected record is kept when its entity type
        /// has a valid search setting, is not restricted for the source entity, and yields at least
        /// one phone number. Each kept model gets a connection role name, and duplicates are
        /// dropped. The surviving models are added to RelationshipDataRecords on the UI thread.
        /// EndResultNumRelations is set when nothing survives or when the entity cannot be primary.
        /// </summary>
        public static void GetRelationships(Guid itemID, string entityLogicalName, CallModelCrmData callModel)
        {
            UIController.Instance.DebugMsg("DAL.EntityHelper.GetRelationshipsAsync");

            try
            {
                Task.Factory.StartNew(obj =>
                {
                    UIController.Instance.DebugMsg("DAL.EntityHelper.GetRelationshipsAsync - started");

                    try
                    {
                        // Uses the cached metadata collection on UIController instead of
                        // requesting metadata from the server.
                        var maindata = UIController.Instance.MyMetaDataCollection.Entities.Where(
                            e => e.LogicalName == entityLogicalName).FirstOrDefault();

                        if (maindata == null)
                        {
                            UIController.Instance.DebugMsg("DAL.EntityHelper.GetRelationshipsAsync - created new call data model");

                            callModel.EndResultNumRelations = true;
                            return;
                        }
                        else if (maindata.CanBePrimaryEntityInRelationship != null && maindata.CanBePrimaryEntityInRelationship.Value == true)
                        {
                            List<CallModelCrmData> data = new List<CallModelCrmData>();

                            try
                            {
                                QueryExpression dataquery = new QueryExpression("connection");
                                dataquery.ColumnSet = new ColumnSet("record2id", "record2roleid");

                                // Only connections in which this record is record1 are read, and
                                // their record2id and record2roleid columns are returned.
                                dataquery.Criteria.AddCondition("record1id", ConditionOperator.Equal, itemID);

                                // Inner-joins a second connection whose record1id equals this
                                // row's record2id. Rows are returned only when the connected
                                // record has connections of its own, and the join can repeat a
                                // row. Such repeats are removed later by the data.Contains check.
                                LinkEntity connectionLink = new LinkEntity("connection", "connection", "record2id", "record1id", JoinOperator.Inner);

                                dataquery.LinkEntities.Add(connectionLink);

                                // The inner join to connectionrole drops connections that have no
                                // record2roleid.
                                LinkEntity connectionRoleLink = new LinkEntity("connection", "connectionrole", "record2roleid", "connectionroleid", JoinOperator.Inner);

                                dataquery.LinkEntities.Add(connectionRoleLink);

                                // A synchronous call on the worker thread through the UIController
                                // connection.
                                EntityCollection connectionsCollection = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(dataquery);

                                if (connectionsCollection != null)
                                {
                                    if (connectionsCollection.Entities != null && connectionsCollection.Entities.Count > 0)
                                    {
                                        foreach (var connection in connectionsCollection.Entities)
                                        {
                                            object value = null;

                                            // A record2id value that is not an EntityReference
                                            // becomes null through the as cast, and that row is
                                            // skipped.
                                            if (connection.Attributes.TryGetValue("record2id", out value))
                                            {
                                                var record2id = value as EntityReference;

                                                if (record2id != null)
                                                {
                                                    // SettingMatch keeps only valid settings, and the
                                                    // first one whose CrmEntityType text equals the
                                                    // target's logical name is used.
                                                    var setting = EntitySearch.Instance.EntitySearchSettingsList.Where(SettingMatch).Where(ed => ed.CrmEntityType.ToString() == record2id.LogicalName).FirstOrDefault();

                                                    // The restriction check pairs the source entity name
                                                    // with the target type. A restricted pair is skipped
                                                    // entirely.
                                                    if (setting != null && !RegistryController.Instance.IsPartOfRestrictions(entityLogicalName, setting.CrmEntityType))
                                                    {
                                                        // The role name starts as the target entity type. It
                                                        // is replaced by the role reference's Name when
                                                        // record2roleid is present. A record2roleid value
                                                        // that is not an EntityReference throws here, which
                                                        // ends the loop in the catch below and keeps the
                                                        // models gathered so far.
                                                        string connectionRoleName = setting.CrmEntityType;

                                                        object roleReference = null;
                                                        if (connection.Attributes.TryGetValue("record2roleid", out roleReference))
                                                        {
                                                            connectionRoleName = (roleReference as EntityReference).Name;
                                                        }

                                                        // One extra all-columns Retrieve is made per
                                                        // qualifying connection row.
                                                        Entity referenceItem = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(record2id.LogicalName, record2id.Id, new ColumnSet(true));

                                                        if (referenceItem != null)
                                                        {
                                                            var innerModel = EntityHelper.SetEntityToRelatedCallModelCrmData(referenceItem, setting);

                                                            // Connected records without any phone number are not
                                                            // offered.
                                                            if (innerModel != null && innerModel.PhoneNumberList.Count > 0)
                                                            {
                                                                innerModel.ConnectionRoleName = connectionRoleName;
                                                                // Duplicate models are filtered with List.Contains,
                                                                // which relies on how CallModelCrmData defines
                                                                // equality.
                                                                if (!data.Contains(innerModel))
                                                                {
                                                                    data.Add(innerModel);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure stops the loop, but execution continues to the
                                // dispatch below with whatever was collected.
                                UIController.Instance.DebugMsg("DAL.EntityHelper.GetRelationshipsAsync - failure : " + ex.Message + " - " + ex.StackTrace);
                            }

                            UIController.Instance.DebugMsg("DAL.EntityHelper.GetRelationshipsAsync - data records loaded : " + data.Count);
                            // An empty result marks the model finished before the UI dispatch is
                            // queued.
                            if (data.Count == 0)
                            {
                                callModel.EndResultNumRelations = true;
                            }

                            try
                            {
                                // Posted to the UI dispatcher so that the bound collection and its
                                // notifications change on the UI thread.
                                DispatcherHelper.UIDispatcher.BeginInvoke(
                                   new ThreadStart(delegate
                                   {
                                       if (data.Count > 0)
                                       {
                                           foreach (var item in data)
                                           {
                                               callModel.RelationshipDataRecords.Add(item);
                                           }
                                           // These property names are passed as literal strings,
                                           // so renaming the properties does not update them.
                                           callModel.RaisePropertyChanged("LookupDataRecords");
                                           callModel.RaisePropertyChanged("SearchResultsAvailable");
                                           callModel.RaisePropertyChanged("HasDuplicates");
                                       }
                                   }));
                            }
                            catch (Exception ex)
                            {
                                UIController.Instance.DebugMsg("DAL.EntityHelper.GetRelationshipsAsync - dispatcher failure : " + ex.Message + " - " + ex.StackTrace);
                            }
                        }
                        else
                        {
                            // Reached when CanBePrimaryEntityInRelationship is null or false.
                            callModel.EndResultNumRelations = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        UIController.Instance.DebugMsg("DAL.EntityHelper.GetRelationshipsAsync - failure : " + ex.Message + " - " + ex.StackTrace);
                    }

                    UIController.Instance.DebugMsg("DAL.EntityHelper.GetRelationshipsAsync - finished");
                }, TaskCreationOptions.AttachedToParent, CancellationToken.None
                );
            }
            catch { }
        }

        /// <summary>
        /// Starts a task that queries the given entity for record2id and record2roleid, filtered on
        /// record1id equal to itemID and inner-joined to connection and connectionrole. For each
        /// row it resolves a search setting and a connection role name, following the same rules as
        /// GetRelationships. Unlike that method, the StartNew call has no surrounding try.
        /// EndResultNumRelations is set only when the entity is missing from the cached metadata.
        /// </summary>
        public static void GetConnections(Guid itemID, string entityLogicalName, CallModelCrmData callModel)
        {
            UIController.Instance.DebugMsg("DAL.EntityHelper.GetConnectionsAsync");
            
            Task.Factory.StartNew(obj =>
                {
                    try
                    {
                        // Looked up in the cached metadata collection on UIController.
                        var maindata = UIController.Instance.MyMetaDataCollection.Entities
                            .FirstOrDefault(e => e.LogicalName == entityLogicalName);

                        if (maindata == null)
                        {
                            UIController.Instance.DebugMsg("DAL.EntityHelper.GetConnectionsAsync - created new call data model");

                            callModel.EndResultNumRelations = true;
                            return;
                        }
                        else if (maindata.CanBePrimaryEntityInRelationship != null && maindata.CanBePrimaryEntityInRelationship.Value == true)
                        {
                            // The query targets entityLogicalName itself and reads
                            // connection-style column names from it. The rows depend on that
                            // entity exposing record1id, record2id and record2roleid.
                            QueryExpression dataquery = new QueryExpression(entityLogicalName);
                            dataquery.ColumnSet = new ColumnSet("record2id", "record2roleid");

                            dataquery.Criteria.AddCondition("record1id", ConditionOperator.Equal, itemID);

                            LinkEntity connectionLink = new LinkEntity(entityLogicalName, "connection", "record2id", "record1id", JoinOperator.Inner);

                            dataquery.LinkEntities.Add(connectionLink);

                            // This role link joins on connectionrole1id, whereas GetRelationships
                            // joins the role on connectionroleid.
                            LinkEntity connectionRoleLink = new LinkEntity(entityLogicalName, "connectionrole", "record2roleid", "connectionrole1id", JoinOperator.Inner);

                            dataquery.LinkEntities.Add(connectionRoleLink);

                            try
                            {
                                EntityCollection connectionsCollection = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(dataquery);

                                if (connectionsCollection != null)
                                {
                                    if (connectionsCollection.Entities != null && connectionsCollection.Entities.Count > 0)
                                    {
                                        foreach (var connection in connectionsCollection.Entities)
                                        {
                                            string att = string.Empty;

                                            foreach (var a in connection.Attributes)
                                            {
                                                att = att + a.Key + "=" + a.Value + Environment.NewLine;
                                            }

                                            {
                                                object value = null;

                                                if (connection.Attributes.TryGetValue("record2id", out value))
                                                {
                                                    var record2id = value as EntityReference;

                                                    if (record2id != null)
                                                    {
                                                        // No IsValid filter is applied here, so any settings
                                                        // entry for the target type matches, unlike in
                                                        // GetRelationships.
                                                        var setting = EntitySearch.Instance.EntitySearchSettingsList.Where(ed => ed.CrmEntityType.ToString() == record2id.LogicalName).FirstOrDefault();

                                                        if (setting != null && !RegistryController.Instance.IsPartOfRestrictions(entityLogicalName, setting.CrmEntityType))
                                                        {
                                                            string connectionRoleName = setting.CrmEntityType;

                                                            object roleReference = null;
                                                            // A record2roleid value that is not an
                                                            // EntityReference throws here. The catch below logs
                                                            // it and ends the loop.
                                                            if (connection.Attributes.TryGetValue("record2roleid", out roleReference))
                                                            {
                                                                connectionRoleName = (roleReference as EntityReference).Name;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                UIController.Instance.DebugMsg("DAL.EntityHelper.GetConnectionsAsync - Error: " + ex.Message + " - " + ex.StackTrace);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        UIController.Instance.DebugMsg("DAL.EntityHelper.GetConnectionsAsync - failure : " + ex.Message + " - " + ex.StackTrace);
                    }

                    UIController.Instance.DebugMsg("DAL.EntityHelper.GetConnectionsAsync - finished");
                }, TaskCreationOptions.AttachedToParent, CancellationToken.None
            );
        }

        /// <summary>
        /// Builds the model for a record found by a search. Steps: look up the metadata (a failure
        /// leaves emd null, so type code and field labels fall back), copy id, type and URL, then
        /// set PrimaryName from the setting's main field. Each present result field becomes a
        /// BaseCrmValues entry, and each present search field becomes a phone number. If
        /// checkRelations is set, a task follows lookup attributes. Any exception, including a null
        /// item or setting, returns null unless Debugger.ThrowOnException is set, in which case it
        /// is rethrown.
        /// </summary>
        [MethodName("SetEntityToCallModelCrmData")]
        public static CallModelCrmData SetEntityToCallModelCrmData(Entity item, EntitySearchSetting entitySetting, bool checkRelations = true)
        {
            CallModelCrmData result;

            IDebugger _debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                _debugger = Debugger.UserDebugger.StartMemberDebugging();

            }

            try
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                    try
                    {
                        if (item != null && entitySetting != null)
                        {
                            // The parameter summary is logged in its own try, so a failure here,
                            // such as a null UsedAttributes, cannot stop the mapping.
                            _debugger.Information("ID=" + item.LogicalName + " - " + item.Id + "; fields=" + string.Join(",", entitySetting.UsedAttributes) + "; checkRelations=" + checkRelations.ToString());
                        }
                    }
                    catch { }

                if (Debugger.DebuggingIsActive && _debugger != null)
                    _debugger.Information("begins extracting metadata");

                EntityMetadata emd = null;
                try
                {
                    // An unknown logical name or a lookup failure only logs and leaves emd null.
                    // The steps that depend on metadata are then skipped.
                    var getEMD = UIController.Instance.MetaData[item.LogicalName];
                    emd = getEMD;
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Error("ERROR extracting metadata : " + ex.Message, ex);
                    }
                }

                result = new CallModelCrmData();

                result.ID = item.Id;

                result.EntityObjectTypeName = item.LogicalName;
                result.CrmEntityType = result.GetEntityTypeFromEntityObjectTypeName(item.LogicalName);

                result.CrmUrl = CrmHelper.GetCrmEntityUrl(item.LogicalName, item.Id);

                if (emd != null)
                {
                    // Nullable.Value throws when the metadata has no ObjectTypeCode. The outer
                    // catch then turns that into a null result.
                    result.EntityObjectTypeCode = emd.ObjectTypeCode.Value;
                }

                if (emd != null)
                {
                    // Uses the user-localised label when one exists and otherwise the schema name.
                    result.EntityDisplayName = emd.DisplayName != null && emd.DisplayName.UserLocalizedLabel != null
                        ? emd.DisplayName.UserLocalizedLabel.Label
                        : emd.SchemaName;
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                    _debugger.Information("begins extracting primary content field");

                // A record that lacks the configured main field gets the marker text as
                // PrimaryName rather than a blank.
                if (item.Contains(entitySetting.Mainfield))
                {
                    result.PrimaryName = GetAttributeDisplayValue(item, entitySetting.Mainfield);
                }
                else
                {
                    result.PrimaryName = "### MISSING ###";
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                    _debugger.Information("extracted primary content field : " + result.PrimaryName);

                // user defined fields
                result.BaseCrmValues = new List<CrmAttributeValue>();

                // ResultFields must not be null. A null array throws at Length, and the whole
                // mapping then returns null.
                string[] fields = entitySetting.ResultFields;

                for (int i = 0; i < fields.Length; i++)
                {
                    string field = fields[i];

                    // Fields absent from the record are skipped, so they get no entry at all.
                    if (item.Contains(field))
                    {
                        string fieldname = field;

                        if (emd != null)
                        {
                            UIController.Instance.DebugMsg("begins extracting user defined field");

                            try
                            {
                                // The field's label comes from the attribute metadata and falls
                                // back to its schema name. If no match is found, or the lookup
                                // throws, the logical name stays as the label.
                                var attribute = emd.AttributesOnDemand(UIController.Instance.MetaData,
                                          Microsoft.Xrm.Sdk.Metadata.EntityFilters.All).FirstOrDefault(x => x.LogicalName == field);

                                if (attribute != null)
                                {
                                    fieldname = attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null
                                                        ? attribute.DisplayName.UserLocalizedLabel.Label
                                                        : attribute.SchemaName;
                                }
                            }
                            catch (Exception ex)
                            {
                                UIController.Instance.DebugMsg("ERROR extracting user defined field : " + ex.Message, ex.StackTrace);
                            }
                        }

                        string value = string.Empty;

                        try
                        {
                            // Any exception from GetAttributeDisplayValue, or from the option-set
                            // branch below, moves to the fallback chain in the catch.
                            value = GetAttributeDisplayValue(item, field);

                            // This exact text is taken as the sign of an option set value. The
                            // attribute is then cast to OptionSetValue, and a different type
                            // throws and moves to the fallback chain.
                            if (value == "Entity of Type--")
                            {
                                // The cached attribute list is only checked for null here, as a
                                // gate for the lookup of option labels.
                                var arrAttributes = Cache.GetAttributeListFromEntity(item.LogicalName);

                                if (arrAttributes != null)
                                {
                                    string optionValue = (item.Attributes[field] as OptionSetValue).Value.ToString();
                                    // The cache key joins entity and field, for example "contact -
                                    // f" for field f on contact. Labels are then loaded once per
                                    // key into the static dictionary shared by all calls.
                                    string optionKey = item.LogicalName + " - " + field;

                                    if (!UIController.OptionSetValuesDictionary.ContainsKey(optionKey))
                                    {
                                        // On a cache miss, fresh metadata is requested from
                                        // MetaDataManager, and the entity and attribute are
                                        // located in it.
                                        var metaData = MetaDataManager.Instance.GetMetaData(UIController.Instance.ManagedConnection, false, false, null);

                                        if (metaData != null && metaData.Entities != null && metaData.Entities.Count > 0)
                                        {
                                            EntityMetadata entityMetadata = metaData.Entities.Where(m => m.LogicalName == item.LogicalName).FirstOrDefault();

                                            if (entityMetadata != null)
                                            {
                                                AttributeMetadata attributeMetadata = entityMetadata.AttributeOnDemand(metaData, field, Microsoft.Xrm.Sdk.Metadata.EntityFilters.All);

                                                if (attributeMetadata != null)
                                                {
                                                    OptionMetadataCollection options = null;

                                                    try
                                                    {
                                                        // A non-enum attribute, an option without a
                                                        // localised label, or a duplicate option value
                                                        // throws inside this try. The empty catch then
                                                        // leaves the key uncached, so the next call tries
                                                        // again.
                                                        options = (attributeMetadata as EnumAttributeMetadata).OptionSet.Options;

                                                        if (options != null)
                                                        {
                                                            Dictionary<string, string> optionLabels = new Dictionary<string, string>();

                                                            foreach (OptionMetadata option in options)
                                                            {
                                                                optionLabels.Add(option.Value.ToString(), option.Label.UserLocalizedLabel.Label);
                                                            }

                                                            // The label map is stored only after every option
                                                            // has been read, so a partial map is never cached.
                                                            UIController.OptionSetValuesDictionary.Add(optionKey, optionLabels);
                                                        }
                                                    }
                                                    catch { }
                                                }
                                            }
                                        }
                                    }

                                    // Replaces the numeric value with its label when one is known.
                                    // Example: value 3 with labels {"3": "Hot"} gives "Hot", while
                                    // value 7 with no entry stays "7".
                                    if (UIController.OptionSetValuesDictionary.ContainsKey(optionKey))
                                    {
                                        Dictionary<string, string> labels = UIController.OptionSetValuesDictionary[optionKey];

                                        if (labels != null)
                                        {
                                            string label = string.Empty;
                                            if (labels.TryGetValue(optionValue, out label))
                                            {
                                                optionValue = label;
                                            }
                                        }
                                    }

                                    value = optionValue;
                                }
                            }
                        }
                        catch
                        {
                            try
                            {
                                // First fallback: the name of the first ActivityParty in an
                                // EntityCollection. An empty collection, a non-party entity or a
                                // null PartyId throws and moves to the next fallback.
                                value = ((item.GetAttributeValue<EntityCollection>(field).Entities[0]) as ActivityParty).PartyId.Name;
                            }
                            catch
                            {
                                // Last fallback: for an EntityReference, an entry is added
                                // directly. Its label comes from the cached attribute list of the
                                // referenced type er.LogicalName, and a null Name becomes an empty
                                // string.
                                var er = item.GetAttributeValue<EntityReference>(field);

                                if (er != null)
                                {
                                    string subName = field;

                                    var arrAttributes = Cache.GetAttributeListFromEntity(er.LogicalName);

                                    if (arrAttributes != null)
                                    {
                                        var attr = arrAttributes.FirstOrDefault(att => att.LogicalName == field);

                                        if (attr != null)
                                        {
                                            if (attr.DisplayName != null && attr.DisplayName.UserLocalizedLabel != null
                                                && !string.IsNullOrWhiteSpace(attr.DisplayName.UserLocalizedLabel.Label))
                                            {
                                                subName = attr.DisplayName.UserLocalizedLabel.Label;
                                            }
                                        }
                                    }

                                    result.BaseCrmValues.Add(new CrmAttributeValue()
                                    { Key = field, Value = er.Name ?? string.Empty, KeyDisplayName = subName });
                                    // Cleared so that the generic add below does not insert a
                                    // second entry for the same field.
                                    value = null;
                                }
                            }
                        }

                        // Values that are null, empty or only whitespace are not shown.
                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            result.BaseCrmValues.Add(new CrmAttributeValue()
                            { Value = value, Key = field, KeyDisplayName = fieldname });
                        }
                    }
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Information("Addressfields, etc.");
                }

                // Each present search field with non-blank display text becomes a phone number, in
                // SearchFields order. The entry keeps the setting key and the display label.
                result.PhoneNumberList = new List<CrmPhoneNumber>();
                fields = entitySetting.SearchFields;

                for (int i = 0; i < fields.Length; i++)
                {
                    string field = fields[i];

                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Information("testing for phonenumber type attribute (not used) - " + field);
                    }

                    if (item.Contains(field))
                    {
                        string fieldname = field;

                        if (emd != null)
                        {
                            if (Debugger.DebuggingIsActive && _debugger != null)
                            {
                                _debugger.Information("begins extracting phonenumber type attribute");
                            }

                            try
                            {
                                var attribute = emd.AttributesOnDemand(UIController.Instance.MetaData, Microsoft.Xrm.Sdk.Metadata.EntityFilters.All).FirstOrDefault(x => x.LogicalName == field);

                                if (attribute != null)
                                {
                                    fieldname = attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null
                                                    ? attribute.DisplayName.UserLocalizedLabel.Label
                                                    : attribute.SchemaName;
                                }
                            }
                            catch (Exception ex)
                            {
                                UIController.Instance.DebugMsgForce("ERROR extracting user defined field : " + ex.Message, ex.StackTrace);

                                if (Debugger.DebuggingIsActive && _debugger != null)
                                {
                                    _debugger.Error("ERROR extracting phonenumber type attribute : " + ex.Message, ex);
                                }
                            }
                        }

                        string phoneNumber = string.Empty;

                        try
                        {
                            // The same fallback order is used as for result fields, except that a
                            // lone EntityReference adds nothing here.
                            phoneNumber = GetAttributeDisplayValue(item, field);
                        }
                        catch
                        {
                            try
                            {
                                phoneNumber = ((item.GetAttributeValue<EntityCollection>(field).Entities[0]) as ActivityParty).PartyId.Name;
                            }
                            catch
                            {

                            }
                        }

                        if (!string.IsNullOrWhiteSpace(phoneNumber))
                        {
                            result.PhoneNumberList.Add(new CrmPhoneNumber() { PhoneNumber = phoneNumber, SettingAttributeKey = field, CrmAttributeName = fieldname });
                        }
                    }
                }

                if (result.PhoneNumberList.Count > 0)
                {
                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Information("extracted phonenumber type attribute");
                    }

                    // The first entry becomes the primary number. Example: SearchFields {f1, f2}
                    // on a record holding only f2 = "555" gives a one-entry list, and PhoneNumber
                    // is "555".
                    result.PhoneNumber = result.PhoneNumberList[0].PhoneNumber;

                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Information("set primary phonenumber to : " + result.PhoneNumber);
                    }
                }

                // Passing false skips all reference following, so LookupDataRecords stays
                // untouched and EndSearchDirectLookups is not set by this method.
                if (checkRelations)
                {
                    try
                    {
                        // Runs only for a model at the original depth while the registry enables
                        // UseDFR. Models from SetEntityToRelatedCallModelCrmData are marked
                        // related, and that method has no such step, so references are followed
                        // one level deep.
                        if (result.DFR_Depth == CallModelCrmData.DFR_Level.original && RegistryController.Instance.UseDFR)
                        {
                            // The task runs after the method has returned its result.
                            // LookupDataRecords and EndSearchDirectLookups are filled in later
                            // through the dispatcher.
                            System.Threading.Tasks.Task.Factory.StartNew(obj =>
                            {
                                UIController.Instance.DebugMsg("**** INTO Task.Factory***");

                                // Candidates are attributes whose key ends in "id" and whose value
                                // is not null; see AttributeKeyFilter and AttributeValueFilter
                                // below.
                                var references = item.Attributes.Where(AttributeKeyFilter).Where(AttributeValueFilter);

                                AttributeMetadata[] attributes = Cache.GetAttributeListFromEntity(item.LogicalName);

                                foreach (var attribute in references)
                                {
                                    object value = null;

                                    if (!item.Attributes.TryGetValue(attribute.Key, out value))
                                    {
                                        continue;
                                    }

                                    EntityReference er = value as EntityReference;

                                    // Only valid settings whose entity type matches the referenced
                                    // record are used, through SettingNameMatch.
                                    var entitymetadata = EntitySearch.Instance.EntitySearchSettingsList.Where(SettingNameMatch).Where(fd =>
                                        fd.CrmEntityType.ToString() == er.LogicalName).FirstOrDefault();

                                    // Pairs restricted for the source entity are skipped before
                                    // any server call is made.
                                    if (entitymetadata != null && !RegistryController.Instance.IsPartOfRestrictions(item.LogicalName, entitymetadata.CrmEntityType))
                                    {
                                        // One all-columns Retrieve is made per qualifying
                                        // reference, on the worker thread.
                                        Entity referenceItem = UIController.Instance.ManagedConnection.CrmCommunicator.Retrieve(er.LogicalName, er.Id, new ColumnSet(true));

                                        if (referenceItem != null)
                                        {
                                            CallModelCrmData innerItem = null;

                                            innerItem = EntityHelper.SetEntityToRelatedCallModelCrmData(referenceItem, entitymetadata);

                                            // Referenced records with no phone number are ignored.
                                            if (innerItem != null && innerItem.PhoneNumberList != null
                                                && innerItem.PhoneNumberList.Count > 0)
                                            {
                                                if (attributes != null)
                                                {
                                                    // The role name becomes the display label of the
                                                    // lookup attribute on the source record. For
                                                    // example, a lookup labelled "Parent" yields
                                                    // ConnectionRoleName "Parent". With no label, the
                                                    // role name set by the related mapping stays.
                                                    var attributemetadata =
                                                        attributes.FirstOrDefault(att => att.LogicalName == attribute.Key);

                                                    if (attributemetadata != null && attributemetadata.DisplayName != null
                                                        && attributemetadata.DisplayName.UserLocalizedLabel != null
                                                        && !string.IsNullOrWhiteSpace(attributemetadata.DisplayName.UserLocalizedLabel.Label))
                                                    {
                                                        innerItem.ConnectionRoleName = attributemetadata.DisplayName.UserLocalizedLabel.Label;
                                                    }
                                                }

                                                // The Contains check runs on the worker thread,
                                                // while the add itself is posted to the UI
                                                // dispatcher.
                                                if (!result.LookupDataRecords.Contains(innerItem))
                                                {
                                                    DispatcherHelper.UIDispatcher.BeginInvoke(
                                                        new ThreadStart(delegate ()
                                                        {
                                                            result.LookupDataRecords.Add(innerItem);
                                                        }));
                                                }

                                                if (Debugger.DebuggingIsActive && _debugger != null)
                                                {
                                                    _debugger.Information("extracted first level direct reference: " + innerItem.PrimaryName);
                                                }
                                            }
                                        }
                                    }
                                }

                                if (Debugger.DebuggingIsActive && _debugger != null)
                                {
                                    _debugger.Information("**** begins end search settings for first level direct references***");
                                }

                                // Posted after every add in the loop. Dispatcher items of equal
                                // priority run in order, so the flag is raised after those adds
                                // have run.
                                DispatcherHelper.UIDispatcher.BeginInvoke(
                               new ThreadStart(delegate ()
                               {
                                   result.EndSearchDirectLookups = true;
                               }));
                            },
                            System.Threading.CancellationToken.None, TaskCreationOptions.AttachedToParent);

                            if (Debugger.DebuggingIsActive && _debugger != null)
                            {
                                _debugger.Information("started direct reference collection for first level direct references");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Debugger.DebuggingIsActive && _debugger != null)
                        {
                            _debugger.Error("begin of search for first level direct reference CRM data failed : " + ex.Message, ex);
                        }

                    }
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Information("Finished. returning processed item.");
                }

                return result;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Error(ex);
                    for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        _debugger.InnerError(inner);
                    }
                    _debugger.LastException = ex;
                }

                // With ThrowOnException set, the exception propagates instead of a null result.
                // The finally block still stops member debugging.
                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Information("Finished. returning null.");
                }

                return null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Builds a model for a record reached through a connection or lookup. It follows the same
        /// steps as SetEntityToCallModelCrmData but uses a fresh PluginDebugger per call and marks
        /// the model as related. It has no option-set label resolution and never follows references
        /// further. Failures return null unless Debugger.ThrowOnException rethrows them.
        /// </summary>
        [MethodName("SetEntityToRelatedCallModelCrmData")]
        public static CallModelCrmData SetEntityToRelatedCallModelCrmData(Entity item, EntitySearchSetting entitySetting)
        {
            CallModelCrmData result;

            IDebugger _debugger = null;
            if (Debugger.DebuggingIsActive)
            {
                // Each call gets its own debugger, keyed by a new Guid, instead of the user
                // debugger.
                _debugger = Debugger.PluginDebugger(Guid.NewGuid()).StartMemberDebugging();

            }

            try
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                    try
                    {
                        if (item != null && entitySetting != null)
                        {
                            _debugger.Information("ID=" + item.LogicalName + " - " + item.Id + "; fields=" + string.Join(",", entitySetting.UsedAttributes));
                        }
                    }
                    catch { }

                if (Debugger.DebuggingIsActive && _debugger != null)
                    _debugger.Information("begins extracting metadata");

                EntityMetadata emd = null;
                try
                {
                    // A failed metadata lookup leaves emd null, and the label and type-code steps
                    // below are skipped.
                    var getEMD = UIController.Instance.MetaData[item.LogicalName];
                    emd = getEMD;
                }
                catch (Exception ex)
                {
                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Error("ERROR extracting metadata : " + ex.Message, ex);
                    }
                }


                result = new CallModelCrmData();

                // SetEntityToCallModelCrmData tests this depth, so models built here are never
                // used to start another round of reference following.
                result.DFR_Depth = CallModelCrmData.DFR_Level.related;

                result.ID = item.Id;

                result.EntityObjectTypeName = item.LogicalName;
                result.CrmEntityType = result.GetEntityTypeFromEntityObjectTypeName(item.LogicalName);

                result.CrmUrl = CrmHelper.GetCrmEntityUrl(item.LogicalName, item.Id);

                if (emd != null)
                {
                    result.EntityObjectTypeCode = (int)emd.ObjectTypeCode;
                }

                if (emd != null)
                {
                    // Uses the localised label when DisplayName is set and otherwise the schema
                    // name.
                    result.EntityDisplayName = emd.DisplayName != null ? emd.DisplayName.UserLocalizedLabel.Label : emd.SchemaName;
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                    _debugger.Information("begins extracting primary content field");

                // A missing main field gives the same marker text as in the top-level mapping.
                if (item.Contains(entitySetting.Mainfield))
                {
                    result.PrimaryName = GetAttributeDisplayValue(item, entitySetting.Mainfield);
                }
                else
                {
                    result.PrimaryName = "### MISSING ###";
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                    _debugger.Information("extracted primary content field : " + result.PrimaryName);

                // user defined fields
                result.BaseCrmValues = new List<CrmAttributeValue>();

                // The same ResultFields loop as the top-level mapping. Option set values are shown
                // as GetAttributeDisplayValue returns them, with no label lookup.
                string[] fields = entitySetting.ResultFields;

                for (int i = 0; i < fields.Length; i++)
                {
                    string field = fields[i];

                    if (item.Contains(field))
                    {
                        string fieldname = field;

                        if (emd != null)
                        {
                            if (Debugger.DebuggingIsActive && _debugger != null)
                            {
                                _debugger.Information("begins extracting user defined field");
                            }

                            try
                            {
                                var attribute = emd.AttributesOnDemand(UIController.Instance.MetaData,
                                          Microsoft.Xrm.Sdk.Metadata.EntityFilters.All).FirstOrDefault(x => x.LogicalName == field);

                                if (attribute != null)
                                {
                                    fieldname = attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null
                                                        ? attribute.DisplayName.UserLocalizedLabel.Label
                                                        : attribute.SchemaName;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (Debugger.DebuggingIsActive && _debugger != null)
                                {
                                    _debugger.Error("ERROR extracting user defined field : " + ex.Message, ex);
                                }
                            }
                        }

                        string value = string.Empty;

                        try
                        {
                            value = GetAttributeDisplayValue(item, field);
                        }
                        catch
                        {
                            try
                            {
                                // Fallback order: first party name, then an EntityReference entry
                                // with a label from the referenced type's cached attributes.
                                value = ((item.GetAttributeValue<EntityCollection>(field).Entities[0]) as ActivityParty).PartyId.Name;
                            }
                            catch
                            {
                                var er = item.GetAttributeValue<EntityReference>(field);

                                if (er != null)
                                {
                                    string subName = field;

                                    var arrAttributes = Cache.GetAttributeListFromEntity(er.LogicalName);

                                    if (arrAttributes != null)
                                    {
                                        var attr = arrAttributes.FirstOrDefault(att => att.LogicalName == field);

                                        if (attr != null)
                                        {
                                            if (attr.DisplayName != null && attr.DisplayName.UserLocalizedLabel != null
                                                && !string.IsNullOrWhiteSpace(attr.DisplayName.UserLocalizedLabel.Label))
                                            {
                                                subName = attr.DisplayName.UserLocalizedLabel.Label;
                                            }
                                        }
                                    }

                                    result.BaseCrmValues.Add(new CrmAttributeValue()
                                    { Key = field, Value = er.Name ?? string.Empty, KeyDisplayName = subName });
                                    // Cleared so that the reference is not added a second time
                                    // below.
                                    value = null;
                                }
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(value))
                        {
                            result.BaseCrmValues.Add(new CrmAttributeValue()
                            { Value = value, Key = field, KeyDisplayName = fieldname });
                        }
                    }
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Information("Addressfields, etc.");
                }

                result.PhoneNumberList = new List<CrmPhoneNumber>();
                // Phone numbers come from SearchFields in order, keeping only non-blank display
                // text.
                fields = entitySetting.SearchFields;

                for (int i = 0; i < fields.Length; i++)
                {
                    string field = fields[i];

                    if (Debugger.DebuggingIsActive && _debugger != null)
                    {
                        _debugger.Information("testing for phonenumber type attribute (not used) - " + field);
                    }

                    if (item.Contains(field))
                    {
                        string fieldname = field;

                        if (emd != null)
                        {
                            if (Debugger.DebuggingIsActive && _debugger != null)
                            {
                                _debugger.Information("begins extracting phonenumber type attribute");
                            }

                            try
                            {
                                var attribute = emd.AttributesOnDemand(UIController.Instance.MetaData, Microsoft.Xrm.Sdk.Metadata.EntityFilters.All).FirstOrDefault(x => x.LogicalName == field);

                                if (attribute != null)
                                {
                                    fieldname = attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null
                                                    ? attribute.DisplayName.UserLocalizedLabel.Label
                                                    : attribute.SchemaName;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (Debugger.DebuggingIsActive && _debugger != null)
                                {
                                    _debugger.Error("ERROR extracting phonenumber type attribute : " + ex.Message, ex);
                                }
                            }
                        }

                        string phoneNumber = string.Empty;

                        try
                        {
                            phoneNumber = GetAttributeDisplayValue(item, field);
                        }
                        catch
                        {
                            try
                            {
                                phoneNumber = ((item.GetAttributeValue<EntityCollection>(field).Entities[0]) as ActivityParty).PartyId.Name;
                            }
                            catch
                            {

                            }
                        }

                        if (!string.IsNullOrWhiteSpace(phoneNumber))
                        {
                            result.PhoneNumberList.Add(new CrmPhoneNumber() { PhoneNumber = phoneNumber, SettingAttributeKey = field, CrmAttributeName = fieldname });
                        }
                    }
                }

                // The first number found becomes the primary PhoneNumber. With none found,
                // PhoneNumber is left unset.
                if (result.PhoneNumberList.Count > 0)
                {
                    result.PhoneNumber = result.PhoneNumberList[0].PhoneNumber;
                }

                return result;
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Error(ex);
                    for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                    {
                        _debugger.InnerError(inner);
                    }
                    _debugger.LastException = ex;
                }

                if (Debugger.ThrowOnException)
                {
                    throw ex;
                }

                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.Information("Finished. returning null.");
                }

                return null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && _debugger != null)
                {
                    _debugger.StopMemberDebugging();
                }
            }
        }

        /// <summary>
        /// Wraps a personal number list entry in a minimal model: name, phone number, id, and a
        /// one-entry phone list. No CRM lookup is made. A null item throws inside the try, is
        /// logged, and returns null.
        /// </summary>
        public static CallModelCrmData SetPersonalNumberListItemToCallModelBase(PersonalNumberListItem personalNumberItem)
        {
            try
            {
                CallModelCrmData callCrmData = new CallModelCrmData()
                {
                    PrimaryName = personalNumberItem.FormatedFullName,
                    PhoneNumber = personalNumberItem.PhoneNumber,
                    ID = personalNumberItem.ID,
                    PhoneNumberList = new List<CrmPhoneNumber>()
                };
                // The list entry carries only the number, with no setting key or attribute label.
                CrmPhoneNumber phoneNumber = new CrmPhoneNumber();
                phoneNumber.PhoneNumber = personalNumberItem.PhoneNumber;
                callCrmData.PhoneNumberList.Add(phoneNumber);
                return callCrmData;
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsg("OutlookWinHandling.searchProcess.Entity2CallModelData - " + ex.Message, ex.StackTrace);
            }
            return null;

        }

        /// <summary>
        /// Returns the 16-pixel icon for an entity type, or null on any failure. The type code
        /// comes from metadata, or −1 when none is known, and names a cached file
        /// "ico_16_{code}.gif" under CommonApplicationData\PAL.CRMClient. Example: code 2 gives
        /// "ico_16_2.gif". A missing file is downloaded from the CRM server and saved there first,
        /// and later calls reuse it with no expiry.
        /// </summary>
        internal static BitmapImage GetEntityIcon(string entityname)
        {
            try
            {
                string imagepath = string.Empty;
                int objecttypecode = -1;

                // An unknown entity name that makes the indexer throw ends in the empty catch,
                // which returns null.
                EntityMetadata emd = UIController.Instance.MetaData[entityname];

                if (emd != null && emd.ObjectTypeCode.HasValue)
                {
                    objecttypecode = emd.ObjectTypeCode.Value;
                }

                string imagefile = "ico_16_" + objecttypecode + ".gif";

                string localimagefile = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), "PAL.CRMClient"), imagefile);

                if (!File.Exists(localimagefile))
                {
                    bool force = ServerSettingsController.Instance.ForceIFD;
                    // The server base address is chosen with the ForceIFD server setting.
                    var accessablecrmserver = ALVORIA.CrmDataProvider.ManagedConnection.Instance.InitParameters.AccessibleCrmServerNameWithOrganisationOverrideWithCrossCheck(force);
                    // Codes below 9500, including −1, are fetched as static files under "/_imgs/".
                    // Other codes go through dlg_newotc.aspx with the code as the etc parameter.
                    if (objecttypecode < 9500)
                    {
                        imagepath = accessablecrmserver + "/_imgs/" + imagefile;
                    }
                    else
                    {
                        imagepath = accessablecrmserver + "/_grid/cmds/dlg_newotc.aspx?etc=" + objecttypecode.ToString() + "&iconsonly=1&tableonly=1";

                        try
                        {
                            // For ADFS connections a cookie is set for the icon URL first.
                            // Failures while setting it are ignored and the download is still
                            // tried.
                            if (UIController.Instance.ManagedConnection.InitParameters.CrmConnectionType == Definitions.eCrmConnectionType.ADFS)
                            {
                                UIController.Instance.CrmConnection.ADFSCookieControllerProperty.SetCookieForURL(imagepath, ADFSCookieController.eCookieType.Office365);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    WebRequest req = WebRequest.Create(imagepath);
                    // The request authenticates with the default credentials of the process user.
                    req.Credentials = CredentialCache.DefaultCredentials;

                    using (var response = req.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        // A null stream returns null without creating the file, so the next call
                        // downloads again.
                        if (stream == null)
                        {
                            return null;
                        }
                        else
                        {
                            // The image is decoded and saved to the cache file.
                            using (var image = System.Drawing.Image.FromStream(stream, false, false))
                                image.Save(localimagefile);
                        }
                    }
                }

                // The image is loaded from the cached file through an absolute file URI.
                return new BitmapImage(new Uri(localimagefile, UriKind.Absolute));
            }
            catch (Exception)
            { }

            return null;

        }

        // Lookup attributes: a set value under a name ending in "id".
        private static bool AttributeKeyFilter(KeyValuePair<string, object> attribute)
        {
            // EndsWith here is case-sensitive. Example: "parentcustomerid" matches, but "ParentID"
            // does not, and any key ending in these letters passes, lookup or not.
            return attribute.Key.EndsWith("id");
        }

        private static bool AttributeValueFilter(KeyValuePair<string, object> attribute)
        {
            // Combined with AttributeKeyFilter, this drops attributes whose value is null before
            // any cast is made.
            return attribute.Value != null;
        }

        // Only valid search settings take part in following references.
        private static bool SettingNameMatch(EntitySearchSetting setting)
        {
            return setting.IsValid;
        }

        /// <summary>
        /// Applies the same IsValid test as SettingNameMatch. GetRelationships uses it, while the
        /// reference-following task uses SettingNameMatch.
        /// </summary>
        private static bool SettingMatch(EntitySearchSetting setting)
        {
            return setting.IsValid;
        }
    }
}
