/*
 * Runs the caller's search terms against the configured CRM entities and merges the hits into one
 * list of call models. The settings behind the search are read lazily from XML documents held by
 * UIController. Search builds one RetrieveMultiple query per valid standard setting and sends them
 * all in a single ExecuteMultipleRequest. It turns each returned record into a CallModelCrmData
 * whose sort labels come from the matching setting. It then optionally adds call-index records
 * matched by the digits of the terms, adds personal numbers containing a term, orders and caps the
 * list at 50, and in the PMS customisation drops repeated IDs. The three setting lists are parsed
 * on first access, the standard one by InitializeSearchSettings and both custom ones by
 * InitializeActivitySettings, and once parsed stay cached on the shared singleton.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using NorreVio.Classes;
using NorreVio.Controller;
using NorreVio.Models;
using NorreVio.ViewModel;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System.Linq;
using System.Xml.Linq;
using System.Threading.Tasks;
using Hardcodet.Wpf.TaskbarNotification;
using System.Windows;

namespace NorreVio.DAL
{
    /// <summary>
    /// Used to store the current search settings and do the search over all defined entities and fields.
    /// </summary>
    public class EntitySearch
    {
        #region Members

        /// <summary>
        /// Contains all standard entity search settings.
        /// </summary>
        private List<EntitySearchSetting> _entitySearchSettingsList;

        /// <summary>
        /// Custom defined search criteria, to find for example items with higher priority, based on an entity search.
        /// </summary>
        private List<EntitySearchSetting> _customEntitiesSettingList;

        /// <summary>
        /// Custom defined activity search criteria
        /// </summary>
        private List<EntitySearchSetting> _customActivitesSettingList;

        /// <summary>
        /// Lazy loaded singleton implementation
        /// </summary>
        private static readonly Lazy<EntitySearch> _Instance = new Lazy<EntitySearch>(()
            => new EntitySearch());

        #endregion

        #region Public Properties
        /// <summary>
        /// Provides single instance of EntitySearch class.
        /// </summary>
        public static EntitySearch Instance { get { return _Instance.Value; } }

        /// <summary>
        /// Standard crm entity search settings
        /// </summary>
        public List<EntitySearchSetting> EntitySearchSettingsList
        {
            get
            {
                // A null field means no successful load yet. InitializeSearchSettings returns null
                // when the XML fails to parse or a setting lacks PrimaryId. The field then stays
                // null, so the next access parses again and Search's null check skips the entity
                // batch for that call.
                if (_entitySearchSettingsList == null)
                {
                    // FieldsXMLDocument must be non-null here, because its InnerXml is read
                    // directly each time a load is attempted.
                    _entitySearchSettingsList = InitializeSearchSettings(UIController.Instance.FieldsXMLDocument.InnerXml);
                }

                return _entitySearchSettingsList;
            }
        }

        /// <summary>
        /// Custom entity criteria, parsed lazily from UIController's custom-entities document. They
        /// are read with InitializeActivitySettings, so only SearchFields, DisplayName,
        /// DurationField, DateTimeField and DirectionField are taken from each element. PrimaryId,
        /// EntityPK and the other standard-entity elements are not read here.
        /// </summary>
        public List<EntitySearchSetting> CustomEntitiesSettingList
        {
            get
            {
                if (_customEntitiesSettingList == null)
                {
                    // An empty document yields an empty list, and that list is cached so later
                    // accesses do not check the document again. A parse failure instead returns
                    // null, which leaves the field unset, so the next access tries again.
                    if (!String.IsNullOrEmpty(UIController.Instance.CustomEntitiesXMLDoc.InnerXml))
                    {
                        _customEntitiesSettingList = InitializeActivitySettings(UIController.Instance.CustomEntitiesXMLDoc.InnerXml);
                    }
                    else
                    {
                        _customEntitiesSettingList = new List<EntitySearchSetting>();
                    }
                }

                return _customEntitiesSettingList;
            }
        }

        /// <summary>
        /// Custom activity criteria, loaded the same way as CustomEntitiesSettingList but from the
        /// custom-activities document.
        /// </summary>
        public List<EntitySearchSetting> CustomActivitesSettingList
        {
            get
            {
                if (_customActivitesSettingList == null)
                {
                    // XDocument.Parse throws on empty input, so an empty document is not parsed
                    // and falls back to an empty, cached list.
                    if (!String.IsNullOrEmpty(UIController.Instance.CustomActivitiesXMLDoc.InnerXml))
                    {
                        _customActivitesSettingList = InitializeActivitySettings(UIController.Instance.CustomActivitiesXMLDoc.InnerXml);
                    }
                    else
                    {
                        _customActivitesSettingList = new List<EntitySearchSetting>();
                    }
                }

                return _customActivitesSettingList;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Search method to do the search over all defined entities and searchfields, with the specified search expressions.
        /// </summary>
        /// <param name="expressions"></param>
        [MethodName("Search")]
        public List<CallModelBase> Search(string[] expressions)
        {
            // Tracing is opt-in: debug stays null unless debugging is active when the method
            // starts, and the trace calls below check debug before using it.
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive) debug = Debugger.UserDebugger.StartMemberDebugging();
            // Text handed to StopMemberDebugging in the finally block; it stays empty when tracing
            // is off.
            string debugExitValue = String.Empty;
            // Stays null until the whole search has finished, because it is set from list only at
            // the end of the try block. Any exception path therefore returns null instead of a
            // partial list.
            List<CallModelBase> resultList = null;
            try
            {
                if (Debugger.DebuggingIsActive && debug != null) debug.Information("entered search with expressions: " + String.Join(" ", expressions));

                // Collects results from each stage in order: batched entity hits, then call-index
                // hits, then personal numbers. Later stages may replace or remove earlier entries.
                List<CallModelBase> list = new List<CallModelBase>();
                // Without a usable CRM connection nothing is queried, and the method returns the
                // empty list after showing an error rather than returning null.
                if (UIController.Instance.CrmConnection.CanRetrieveData())
                {
                    // Null here means the standard settings failed to load. The batch is skipped,
                    // but the call-index and personal-number stages below still run.
                    if (EntitySearchSettingsList != null)
                    {
                        //Prepare ExecuteMultipleRequest, to send the searches together in one request 
                        var mr = new ExecuteMultipleRequest();

                        // Assign settings that define which commands are contained within the batch.
                        mr.Settings = new ExecuteMultipleSettings()
                        {
                            // Indicates whether to return responses.
                            ReturnResponses = true,

                            // Indicates whether to continue processing if an error is encountered.
                            ContinueOnError = true
                        };

                        //loop through setings
                        foreach (EntitySearchSetting entitySearchSetting in EntitySearchSettingsList)
                        {
                            if (Debugger.DebuggingIsActive && debug != null)
                            {
                                debug.Information("-");
                                debug.Information(entitySearchSetting.CrmEntityType);
                                debug.Information("-");
                            }

                            // Settings that report themselves invalid get no request, so a bad
                            // entry does not keep the other entities from being searched.
                            if (!entitySearchSetting.IsValid)
                            {
                                if (Debugger.DebuggingIsActive && debug != null) debug.Error("setting for searching entity " + entitySearchSetting.CrmEntityType + " is not valid!");
                                continue;
                            }

                            // A failure while building one entity's query is logged and rethrown
                            // with the entity name. The outer catch then ends the whole search, so
                            // the other entities are not searched either.
                            try
                            {
                                // query1 targets the setting's entity and returns only
                                // UsedAttributes; query2 is built only in the parallel PMS case.
                                var query1 = new QueryExpression(entitySearchSetting.CrmEntityType);
                                QueryExpression query2 = null; //Used if parallel search should be performed

                                //prepare query 1
                                query1.ColumnSet = new ColumnSet(entitySearchSetting.UsedAttributes);
                                // Only the first page of 30 records is fetched per query, so an
                                // entity with more matches contributes at most 30 hits, or 60 in
                                // the parallel PMS case.
                                query1.PageInfo.Count = 30;
                                query1.PageInfo.PageNumber = 1;
                                // The top level is an AND: a record must pass the text filter and,
                                // where configured, the state and number filters added below.
                                query1.Criteria.FilterOperator = LogicalOperator.And;

                                // Text matching is an OR across attributes and an AND across terms
                                // within one attribute. With terms 'anna' and 'berg' and string
                                // attributes name and city, a record matches if name contains both
                                // terms, or if city contains both.
                                FilterExpression searchFilter = new FilterExpression(LogicalOperator.Or);
                                if (Debugger.DebuggingIsActive && debug != null) debug.Information("adding expressions to query");

                                foreach (var usedAttribute in entitySearchSetting.UsedAttributes)
                                {
                                    // Metadata for each attribute is resolved through the shared
                                    // MetaData cache for the entity. Only attributes whose
                                    // metadata is found and whose type is String get LIKE
                                    // conditions. Other attributes in UsedAttributes are still
                                    // returned in the columns but are not searched.
                                    AttributeMetadata attributeMetaData = UIController.Instance.MetaData[entitySearchSetting.CrmEntityType].AttributeOnDemand(UIController.Instance.MetaData, usedAttribute);

                                    if (attributeMetaData != null && attributeMetaData.AttributeType.Value == AttributeTypeCode.String)
                                    {
                                        FilterExpression expressionFilter = new FilterExpression(LogicalOperator.And);
                                        foreach (var expression in expressions)
                                        {
                                            // Null terms and terms shorter than three characters
                                            // add no condition. With the terms 'ab' and 'smith',
                                            // only '%smith%' is applied to each attribute.
                                            if (expression != null && expression.Length > 2)
                                            {
                                                // Wrapping the term in % makes this a contains
                                                // match, so 'mit' matches a value such as 'Smith'.
                                                expressionFilter.AddCondition(usedAttribute, ConditionOperator.Like, new object[] { "%" + expression + "%" });
                                            }
                                        }
                                        searchFilter.AddFilter(expressionFilter);
                                    }
                                }
                                query1.Criteria.AddFilter(searchFilter);

                                // A null ActiveStatesToSearch means no state restriction, so
                                // records in any state can match.
                                if (entitySearchSetting.ActiveStatesToSearch != null)
                                {
                                    if (Debugger.DebuggingIsActive && debug != null) debug.Information("adding active state expressions to query");

                                    FilterExpression expressionFilter = new FilterExpression(LogicalOperator.Or);
                                    foreach (var activeState in entitySearchSetting.ActiveStatesToSearch)
                                    {
                                        // Negative values add no condition, so the setting '0;-1'
                                        // limits results to statecode 0.
                                        if (activeState > -1)
                                        {
                                            expressionFilter.AddCondition("statecode", ConditionOperator.Equal, new object[] { activeState });
                                        }
                                    }
                                    query1.Criteria.AddFilter(expressionFilter);
                                }

                                //filter out existing call indices without numbers when option is set
                                if (!UIController.Instance.ReturnEntitiesWithoutNumbers)
                                {
                                    if (Debugger.DebuggingIsActive && debug != null) debug.Information("adding filter for phone numbers to query");

                                    FilterExpression numberFilter = new FilterExpression(LogicalOperator.Or);

                                    foreach (var searchField in entitySearchSetting.SearchFields)
                                    {
                                        numberFilter.AddCondition(searchField, ConditionOperator.NotNull);
                                    }

                                    query1.Criteria.AddFilter(numberFilter);
                                }

                                //tweak searches for special case - PMS
                                if (entitySearchSetting.CrmEntityType == "new_propertycallindex" && UIController.Instance.IsPMSCustomization)
                                {
                                    var propertyCode = UIController.Instance.PMSPropertyCode;
                                    if (propertyCode != null)
                                    {
                                        // Parallel mode splits the two joins across two
                                        // inner-joined queries. query1 returns index records whose
                                        // property leg matches, and query2 returns those whose
                                        // billed-to leg matches. Both go into the same batch, so a
                                        // record found by both appears twice until the PMS
                                        // duplicate pass at the end.
                                        if (UIController.Instance.IsPMSCustomizationUseParallel)
                                        {
                                            //query 2
                                            query2 = new QueryExpression("new_propertycallindex");
                                            // query2 reuses query1's criteria, so both queries
                                            // apply the same text, state and number filters and
                                            // differ only in their join.
                                            query2.Criteria = query1.Criteria;
                                            query2.ColumnSet = new ColumnSet(entitySearchSetting.UsedAttributes);
                                            query2.PageInfo.Count = 30;
                                            query2.PageInfo.PageNumber = 1;

                                            FilterExpression propertyCodeFilter = new FilterExpression(LogicalOperator.And);
                                            propertyCodeFilter.AddCondition("new_correlatevalue", ConditionOperator.Equal, new object[] { propertyCode });

                                            LinkEntity link1 = new LinkEntity();
                                            link1.JoinOperator = JoinOperator.Inner;
                                            link1.LinkFromEntityName = "new_propertycallindex";
                                            link1.LinkToEntityName = "new_leg";
                                            link1.LinkFromAttributeName = "new_propertyaccountid";
                                            link1.LinkToAttributeName = "new_propertyid";
                                            link1.Columns = new ColumnSet("name");
                                            link1.EntityAlias = "property";
                                            link1.LinkCriteria.AddFilter(propertyCodeFilter);
                                            // The property join goes on query1 and the billed-to
                                            // join goes on query2 below; neither query carries
                                            // both.
                                            query1.LinkEntities.Add(link1);

                                            LinkEntity link2 = new LinkEntity();
                                            link2.JoinOperator = JoinOperator.Inner;
                                            link2.LinkFromEntityName = "new_propertycallindex";
                                            link2.LinkToEntityName = "new_leg";
                                            link2.LinkFromAttributeName = "new_propertyaccountid";
                                            link2.LinkToAttributeName = "new_billedtoid";
                                            link2.Columns = new ColumnSet("name");
                                            link2.EntityAlias = "client";
                                            link2.LinkCriteria.AddFilter(propertyCodeFilter);
                                            query2.LinkEntities.Add(link2);
                                        }
                                        else
                                        {
                                            // Single-query mode puts both joins on query1 as left
                                            // outer joins. The link criteria then only limit which
                                            // legs are joined. Index records without a matching
                                            // leg are still returned, with their aliased name
                                            // columns empty.
                                            FilterExpression propertyCodeFilter2 = new FilterExpression(LogicalOperator.And);
                                            propertyCodeFilter2.AddCondition("new_correlatevalue", ConditionOperator.Equal, new object[] { propertyCode });

                                            LinkEntity link1 = new LinkEntity();
                                            link1.JoinOperator = JoinOperator.LeftOuter;
                                            link1.LinkFromEntityName = "new_propertycallindex";
                                            link1.LinkToEntityName = "new_leg";
                                            link1.LinkFromAttributeName = "new_propertyaccountid";
                                            link1.LinkToAttributeName = "new_propertyid";
                                            link1.Columns = new ColumnSet("name");
                                            link1.EntityAlias = "property";
                                            link1.LinkCriteria.AddFilter(propertyCodeFilter2);

                                            LinkEntity link2 = new LinkEntity();
                                            link2.JoinOperator = JoinOperator.LeftOuter;
                                            link2.LinkFromEntityName = "new_propertycallindex";
                                            link2.LinkToEntityName = "new_leg";
                                            link2.LinkFromAttributeName = "new_propertyaccountid";
                                            link2.LinkToAttributeName = "new_billedtoid";
                                            link2.Columns = new ColumnSet("name");
                                            link2.EntityAlias = "client";
                                            link2.LinkCriteria.AddFilter(propertyCodeFilter2);

                                            query1.LinkEntities.Add(link1);
                                            query1.LinkEntities.Add(link2);

                                            // Keeps query2 null, so only query1 is added to the
                                            // batch in this mode.
                                            query2 = null;
                                        }
                                    }
                                }

                                if (Debugger.DebuggingIsActive && debug != null) debug.Information("adding request to batch");

                                //Add the batch request to the ExecuteMultipleRequest collection object.
                                if (mr.Requests == null)
                                {
                                    // The collection is created on first use; if no setting
                                    // produces a request, Requests is still unset when the batch
                                    // is sent.
                                    mr.Requests = new OrganizationRequestCollection();
                                }
                                // Each request gets its own RequestId. Responses are later matched
                                // back to settings by the records' logical name, not by request
                                // order or ID.
                                mr.Requests.Add(new RetrieveMultipleRequest { Query = query1, RequestId = Guid.NewGuid() });
                                if (query2 != null)
                                {
                                    mr.Requests.Add(new RetrieveMultipleRequest { Query = query2, RequestId = Guid.NewGuid() });
                                }

                                // Only while debugging, each query is converted to FetchXML
                                // through an extra server call, purely for the log. This adds one
                                // or two round trips per entity.
                                if (Debugger.DebuggingIsActive && debug != null)
                                {
                                    debug.Information("converting queries to fetchxml");
                                    var fetchExpression = new QueryExpressionToFetchXmlRequest { Query = query1 };
                                    QueryExpressionToFetchXmlResponse fetchExpressionResult = (QueryExpressionToFetchXmlResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(fetchExpression);
                                    debug.Information("generated fetchxml: " + fetchExpressionResult.FetchXml);

                                    if (query2 != null)
                                    {
                                        var fetchExpression2 = new QueryExpressionToFetchXmlRequest { Query = query2 };
                                        QueryExpressionToFetchXmlResponse fetchExpressionResult2 = (QueryExpressionToFetchXmlResponse)UIController.Instance.ManagedConnection.CrmCommunicator.Execute(fetchExpression2);
                                        debug.Information("generated fetchxml: " + fetchExpressionResult2.FetchXml);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                var operationText = "";
                                // Builds the entity name for the error text; it stays empty when
                                // the setting or its entity type is null.
                                if (entitySearchSetting != null)
                                {
                                    if (entitySearchSetting.CrmEntityType != null)
                                    {
                                        operationText = entitySearchSetting.CrmEntityType;
                                    }
                                }

                                if (Debugger.DebuggingIsActive && debug != null) debug.Error("error when creating create request for: " + operationText, ex);
                                throw new Exception("error when executing request for: " + operationText + " because: " + ex.Message, ex);
                            }
                        }

                        // Call the Execute method to run the batch
                        if (Debugger.DebuggingIsActive && debug != null) debug.Information("performing search");

                        // One ExecuteMultiple call sends all queries. With ContinueOnError, a
                        // failing query does not stop the others. With ReturnResponses, each
                        // successful query comes back carrying its EntityCollection.
                        var executeResponse = (ExecuteMultipleResponse)UIController.Instance.ManagedConnection.CrmCommunicator.ExecuteMultipleRequest(mr);

                        if (Debugger.DebuggingIsActive && debug != null)
                        {
                            if (executeResponse != null && executeResponse.Results != null)
                            {
                                debug.Information("search complete with result count: " + executeResponse.Results.Count + " parsing results now");
                            }
                            else
                            {
                                debug.Information("search complete without results");
                            }
                        }

                        //collect records
                        Task taskCollect = new Task(() =>
                        {
                            if (Debugger.DebuggingIsActive && debug != null) debug.Information("collect records from response objects");

                            // If the batch response is null, this loop throws inside the task. The
                            // resulting AggregateException is only logged below, and the search
                            // continues with whatever list already holds.
                            foreach (var executeMultipleResponseItem in executeResponse.Responses)
                            {
                                // Items without a Response belong to requests that failed under
                                // ContinueOnError. Skipping them means one broken entity query
                                // does not lose the other results.
                                if (executeMultipleResponseItem.Response == null)
                                    continue;

                                // A RetrieveMultipleResponse exposes its records under the
                                // EntityCollection key.
                                EntityCollection records = (EntityCollection)executeMultipleResponseItem.Response.Results["EntityCollection"];

                                //continue if no result was found using this search config
                                if (records.Entities.Count <= 0)
                                    continue;

                                foreach (Entity entityItem in records.Entities)
                                {
                                    try
                                    {
                                        if (entityItem != null)
                                        {
                                            string entityType = entityItem.LogicalName;
                                            // The first setting with the record's logical name
                                            // supplies the sort fields and entity PK, so in
                                            // parallel PMS mode records from both queries use the
                                            // same setting. Records whose type has no setting are
                                            // dropped.
                                            EntitySearchSetting entitySearchSetting = EntitySearchSettingsList.FirstOrDefault(s => s.CrmEntityType == entityType);
                                            if (entitySearchSetting == null)
                                                continue;

                                            CallModelCrmData callModelItem = new CallModelCrmData(entityItem.Id, entityItem.LogicalName, expressions);

                                            if (Debugger.DebuggingIsActive && debug != null) debug.Information("parsed id to object: " + callModelItem.ID + " type: " + entityItem.LogicalName);


                                            // FetchResultFields yields name/value pairs for this
                                            // record. Each pair becomes a NameListEntry flagged
                                            // sortBy, and the first such entry later supplies the
                                            // item's sort key.
                                            var sortModel = entitySearchSetting.FetchResultFields(expressions, entityItem);

                                            if (sortModel != null)
                                            {
                                                foreach (KeyValuePair<string, object> sortModelItem in sortModel)
                                                {
                                                    // A pair with a null value makes ToString throw; the
                                                    // per-record catch below then drops only this
                                                    // record.
                                                    callModelItem.NameListEntries.Add(new NameListEntry(sortModelItem.Key, String.Empty, sortModelItem.Value.ToString(), entitySearchSetting.CrmEntityType, nameListEntryOrigin: NameListEntrySuppliers.SearchValue, entityId: callModelItem.ID, sortBy: true, crmEntityPk: entitySearchSetting.CrmEntityId));
                                                }
                                            }


                                            list.Add(callModelItem);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Per-record errors are logged and swallowed so the loop
                                        // goes on with the next record. The log names the entity
                                        // type of the collection being parsed.
                                        if (Debugger.DebuggingIsActive && debug != null) debug.Error("error when requesting search results (task) logical id:" + records.EntityName, ex);
                                    }
                                }
                            }
                        });

                        try
                        {
                            // Wait rethrows any exception that escapes the task, wrapped in an
                            // AggregateException. It is logged and then ignored, so the later
                            // stages still run.
                            taskCollect.Start();
                            taskCollect.Wait();
                        }
                        catch (AggregateException ex)
                        {
                            if (Debugger.DebuggingIsActive && debug != null)
                            {
                                foreach (var inner in ex.InnerExceptions)
                                {
                                    debug.Error("error when parsing task response", inner);
                                }
                            }

                        }
                    }


                    //Enable/disable search through call indices
                    if (UIController.Instance.SearchThroughCallIndexTable)
                    {
                        if (Debugger.DebuggingIsActive && debug != null) debug.Information("enabled - search through call indices");

                        // The call-index lookup matches phone numbers in new_callindex against the
                        // digits of all terms joined together. This stage runs even when the
                        // entity batch above was skipped.
                        EntityCollection callEntityCollection = new EntityCollection();
                        QueryExpression query = new QueryExpression("new_callindex");
                        query.ColumnSet = new ColumnSet("new_username", "new_userpk");
                        string passphrase = String.Join("", expressions);
                        // Terms are concatenated and every non-digit is removed. For example, the
                        // terms '+49 (30)' and '1234 5' join to '+49 (30)1234 5', which becomes
                        // '493012345'.
                        passphrase = System.Text.RegularExpressions.Regex.Replace(passphrase, "[^0-9]+", "");

                        // The lookup runs only when at least MinimumNumberLength digits remain, so
                        // a purely textual search such as 'smith' skips it. With a minimum of 4,
                        // '12' is skipped and '1234' runs.
                        if (!String.IsNullOrEmpty(passphrase) && !String.IsNullOrWhiteSpace(passphrase) && RegistryController.Instance.MinimumNumberLength <= passphrase.Length)
                        {
                            // This is a contains match on new_number, so the digits may appear
                            // anywhere in the stored number. The query is sent on its own, outside
                            // the earlier batch, and sets no page size.
                            query.Criteria.AddCondition("new_number", ConditionOperator.Like, new object[] { "%" + passphrase + "%" });
                            callEntityCollection = UIController.Instance.ManagedConnection.CrmCommunicator.RetrieveMultiple(query);

                            if (callEntityCollection != null && callEntityCollection.Entities != null && callEntityCollection.Entities.Count > 0)
                            {
                                //collect records
                                Task taskCollectCallEntities = new Task(() =>
                                {
                                    var unknown = Guid.Parse("00000000-0000-0000-0000-000000000000");

                                    foreach (Entity callEntity in callEntityCollection.Entities)
                                    {
                                        try
                                        {
                                            if (callEntity != null)
                                            {
                                                Guid entityId = callEntity.Id;
                                                string logicalName = callEntity.LogicalName;
                                                CallModelCrmData callModelItem = new CallModelCrmData(entityId, logicalName, expressions);

                                                // SortBy is false, so this entry never supplies the
                                                // item's sort key in the final ordering.
                                                var nl = new NameListEntry();
                                                nl.EntityIdentifier = entityId;
                                                nl.EntityType = logicalName;
                                                nl.SortBy = false;
                                                nl.Attribute = "Name";
                                                nl.NameListEntryOrigin = NameListEntrySuppliers.SearchValue;

                                                // Prefixing String.Empty turns a missing attribute
                                                // into an empty string, so the checks below never
                                                // see null.
                                                var user = String.Empty + callEntity.GetAttributeValue<string>("new_username");
                                                var pk = String.Empty + callEntity.GetAttributeValue<string>("new_userpk");

                                                //set value
                                                if (!String.IsNullOrEmpty(user) && !String.IsNullOrWhiteSpace(user))
                                                {
                                                    nl.Value = user + "   -   EntityName: " + callEntity.GetAttributeValue<string>("new_entitylogicalname");
                                                }
                                                else if (!String.IsNullOrEmpty(pk) && !String.IsNullOrWhiteSpace(pk) && pk != unknown.ToString())
                                                {
                                                    nl.Value = "pk: " + pk + "   -   EntityName: " + callEntity.GetAttributeValue<string>("new_entitylogicalname");
                                                }

                                                callModelItem.NameListEntries.Add(nl);

                                                if (debug != null) debug.Information("add callindex to for calling user id: " + callModelItem.ID + " from source: " + callModelItem.Source);

                                                Guid callingEntityId;
                                                // When pk parses as a Guid and an earlier result
                                                // already has that ID, the last such result is
                                                // removed and this call-index item is appended
                                                // instead. For example, [A, B with ID X] and pk X
                                                // give [A, call-index item]. A record found by the
                                                // batch and also referenced here therefore appears
                                                // once, as the call-index item.
                                                if (Guid.TryParse(pk, out callingEntityId))
                                                {
                                                    if (list.Any(s => s.ID.ToString() == callingEntityId.ToString()))
                                                    {
                                                        if (debug != null) debug.Information("found user - new dialout - delete user entry");
                                                        List<Guid> delete = new List<Guid>();
                                                        delete.Add(callingEntityId);
                                                        // The index cannot be -1 here, because Any has just
                                                        // confirmed an entry with the same ID.
                                                        var removeme = list.FindLastIndex(a => a.ID == callingEntityId);
                                                        list.RemoveAt(removeme);
                                                        list.Add(callModelItem);
                                                    }
                                                    else
                                                    {
                                                        list.Add(callModelItem);
                                                    }
                                                }
                                                else
                                                {
                                                    // A pk that is not a Guid, including the empty
                                                    // string, never displaces an existing result.
                                                    list.Add(callModelItem);
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (Debugger.DebuggingIsActive && debug != null) debug.Error("error when requesting search results (task) logical id:" + "new_callindex", ex);
                                        }
                                    }
                                });

                                // Started and awaited immediately like the first task; failures
                                // escaping it are logged and the search continues.
                                taskCollectCallEntities.Start();
                                try
                                {
                                    taskCollectCallEntities.Wait();
                                }
                                catch (AggregateException ex)
                                {
                                    if (Debugger.DebuggingIsActive && debug != null)
                                    {
                                        foreach (var inner in ex.InnerExceptions)
                                        {
                                            debug.Error("error when parsing task response", inner);
                                        }
                                    }

                                }
                            }
                        }
                    }

                    //Handle Personal Numbers
                    try
                    {
                        // Personal numbers are matched locally, with no CRM query, and only when
                        // UIController holds a list.
                        if (UIController.Instance.PersonalNumberList != null)
                        {
                            // A number matches when it contains any term as a substring. Unlike
                            // the text search there is no minimum term length, so a one-digit term
                            // can match many entries. String.Contains compares ordinally and
                            // case-sensitively.
                            var personalNumbersItemsFound = UIController.Instance.PersonalNumberList
                                .Where(psn => psn.PhoneNumber != null && expressions.Any(expression => expression != null && psn.PhoneNumber.Contains(expression)))
                                .Select(personalNumberItem =>
                                {
                                    // Each match becomes a systemuser call model keyed by the
                                    // personal number's ID, with no search terms attached. It is
                                    // labelled 'FirstName LastName' and flagged SortBy, so it
                                    // sorts by that name.
                                    var personalCallModelItem = new CallModelCrmData(personalNumberItem.ID, "systemuser", null);

                                    var nl = new NameListEntry();
                                    nl.EntityIdentifier = personalNumberItem.ID;
                                    nl.EntityType = "systemuser";
                                    nl.SortBy = true;
                                    nl.Attribute = "Name";
                                    nl.NameListEntryOrigin = NameListEntrySuppliers.SearchValue;
                                    nl.Value = personalNumberItem.FirstName + " " + personalNumberItem.LastName;
                                    personalCallModelItem.NameListEntries.Add(nl);

                                    return personalCallModelItem;
                                });

                            // The Select is lazy, so items are built only as the foreach below
                            // enumerates them. An exception while building one ends the loop but
                            // keeps the items already added.
                            if (personalNumbersItemsFound != null)
                            {
                                try
                                {
                                    foreach (CallModelCrmData personalNumberItem in personalNumbersItemsFound)
                                    {
                                        list.Add(personalNumberItem);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (Debugger.DebuggingIsActive && debug != null) debug.Information("error when adding personal number: " + ex.Message + " stacktrace: " + ex.StackTrace);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Debugger.DebuggingIsActive && debug != null) debug.Error("error when adding personal call indices", ex);
                    }

                    //remove duplicates based on clicks
                    if (list != null)
                    {
                        // Orders the items by the value of each one's first SortBy entry, keeps at
                        // most 50, and orders the kept items by the same key. Items with no SortBy
                        // entry, such as call-index hits, get a null key. The default comparer
                        // places a null key before any text, so these items are kept ahead of
                        // sorted hits when the cap applies.
                        list = list.OrderBy(s => s.NameListEntries.Where(r => r.SortBy).Select(r => r.Value).FirstOrDefault()).Take(50).OrderBy(s => s.NameListEntries.Where(r => r.SortBy).Select(r => r.Value).FirstOrDefault()).ToList();

                        if (UIController.Instance.IsPMSCustomization)
                        {
                            // In the PMS customisation, each ID that occurs more than once loses
                            // its last occurrence, once. An ID present twice, as from the two
                            // parallel queries, ends with one entry; an ID present three times
                            // keeps two.
                            var dupes = list.GroupBy(i => i.ID).Where(g => g.Count() > 1).Select(k => k.Key).ToList();
                            foreach (Guid dupe in dupes)
                            {
                                var remove = list.FindLastIndex(a => a.ID == dupe);
                                list.RemoveAt(remove);
                            }
                        }
                    }
                }
                else if (!UIController.Instance.CrmConnection.CanRetrieveData())
                {
                    // Shows an error with code 404 through the main view model; list stays empty
                    // and is returned as such.
                    ViewModelLocator.MainStatic.ShowException(new CustomException(404, "crm connection not available, search not possible"));
                }

                // Reached only when every stage above completed or handled its own errors. This is
                // the value returned after the finally block.
                resultList = list;

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    if (resultList != null)
                    {
                        debugExitValue = "return value: " + resultList.ToString();
                    }
                    else
                    {
                        debugExitValue = "return value: null";
                    }
                }
            }
            catch (Exception ex)
            {
                // The whole exception chain is written to the trace and kept as LastException for
                // later inspection.
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error("error when executing search" + ex);

                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debug.InnerError(inner);
                        inner = inner.InnerException;
                    }

                    debug.LastException = ex;
                }

                // With ThrowOnException set, the error propagates to the caller. Otherwise the
                // method returns null, so callers see null on failure and an empty list when
                // nothing was found.
                if (Debugger.ThrowOnException) throw ex;

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    if (resultList != null)
                    {
                        debugExitValue = "return value: discarded because of an error";
                    }
                    else
                    {
                        debugExitValue = "return value: null because of an error";
                    }
                }

                return null;
            }
            finally
            {
                // Closes the trace scope on every exit path, including the rethrow.
                if (Debugger.DebuggingIsActive && debug != null) debug.StopMemberDebugging(debugExitValue);
            }

            return resultList;
        }

        private bool IsValid(string value, string[] expressions)
        {
            foreach (var expression in expressions)
            {
                if (!value.ToLower().Contains(expression.ToLower()))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads all entity search settings from the given xml.
        /// </summary>
        [MethodName("InitializeSearchSettings")]
        private List<EntitySearchSetting> InitializeSearchSettings(string xml)
        {
            // Uses the same tracing and error pattern as Search: any exception yields null, or a
            // wrapped rethrow when ThrowOnException is set, never a partially filled list.
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive) debug = Debugger.UserDebugger.StartMemberDebugging();
            string debugExitValue = String.Empty;
            List<EntitySearchSetting> resultList = null;
            try
            {
                if (Debugger.DebuggingIsActive && debug != null) debug.Information("initialize search settings with xmls: " + xml);

                List<EntitySearchSetting> configuredEntities = new List<EntitySearchSetting>();
                // Each child of the XML root is one entity setting, and the child's element name
                // is used as the CRM entity logical name. Invalid XML throws here and fails the
                // whole load.
                var elements = XDocument.Parse(xml).Root.Elements();

                if (elements != null)
                {
                    foreach (var element in elements)
                    {
                        EntitySearchSetting entitySetting = new EntitySearchSetting();
                        entitySetting.CrmEntityType = element.Name.ToString();
                        if (Debugger.DebuggingIsActive && debug != null) debug.Information("add search settings for crm entity type " + entitySetting.CrmEntityType);

                        // EntityPK may hold an integer type code or an entity name. A name is
                        // resolved to its type code through the metadata cache, and an unresolved
                        // name leaves CrmEntityId at its default.
                        var tempAttributeValue = element.Element("EntityPK");

                        if (tempAttributeValue != null)
                        {
                            if (!String.IsNullOrEmpty(tempAttributeValue.Value))
                            {
                                int entityPk;
                                // For example, '1' is stored as 1, while 'account' goes to the
                                // metadata lookup.
                                if (int.TryParse(tempAttributeValue.Value, out entityPk))
                                {
                                    entitySetting.CrmEntityId = int.Parse(tempAttributeValue.Value);
                                }
                                else
                                {
                                    var lookup = UIController.Instance.MetaData.GetEntityTypeCodeFromName(tempAttributeValue.Value);
                                    if (lookup.HasValue)
                                    {
                                        entitySetting.CrmEntityId = lookup.Value;
                                    }
                                }
                            }
                        }



                        // PrimaryId is mandatory: a missing element throws and discards every
                        // setting parsed so far, which leaves EntitySearchSettingsList null. It
                        // must be read before ResultFields, because ResultFields is filtered
                        // against it.
                        var primaryId = element.Element("PrimaryId");
                        if (primaryId != null)
                        {
                            entitySetting.CrmPrimaryId = primaryId.Value;
                        }
                        else
                        {
                            throw new Exception("missing primary id field for CRM entity");
                        }


                        var crmUrl = element.Element("CrmUrl");
                        if (crmUrl != null)
                        {
                            entitySetting.CrmUrl = crmUrl.Value;
                        }

                        var tableName = element.Element("TableName");
                        if (tableName != null)
                        {
                            entitySetting.Tablename = tableName.Value;
                        }

                        var mainField = element.Element("MainField");
                        if (mainField != null)
                        {
                            entitySetting.Mainfield = mainField.Value;
                        }


                        // DialOut and SearchOnCall use bool.Parse, so only true or false text in
                        // any case is accepted. Anything else throws and fails the whole load.
                        var dialoutAttribute = element.Element("DialOut");
                        if (dialoutAttribute != null)
                        {
                            entitySetting.DialOut = bool.Parse(dialoutAttribute.Value);
                        }

                        var callAttributeValue = element.Element("SearchOnCall");

                        if (callAttributeValue != null)
                        {
                            entitySetting.SearchOnCall = bool.Parse(callAttributeValue.Value);
                        }


                        var tempFieldValues = element.Element("DisplayFields");
                        if (tempFieldValues != null)
                        {
                            // Lists are split on commas and semicolons, empty pieces are dropped
                            // and exact duplicates removed, without trimming. For example, 'name;
                            // phone,,name' yields 'name' and ' phone'.
                            entitySetting.DisplayFields = tempFieldValues.Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
                        }

                        var tempResultValues = element.Element("ResultFields");
                        if (tempResultValues != null)
                        {
                            string[] tempResultValuesClean = tempResultValues.Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
                            List<string> checkedResultFieldList = new List<string>();
                            foreach (string resultValue in tempResultValuesClean)
                            {
                                // The primary id column is removed from ResultFields
                                // case-insensitively. With PrimaryId 'accountid', the value
                                // 'name,AccountId' leaves only 'name'.
                                if (entitySetting.CrmPrimaryId.ToLower() != resultValue.ToLower())
                                {
                                    checkedResultFieldList.Add(resultValue);
                                }
                            }

                            entitySetting.ResultFields = checkedResultFieldList.ToArray();
                        }

                        if (element.Element("SearchFields") != null)
                        {
                            // SearchFields feed the not-null number filter in Search; they are
                            // split and de-duplicated the same way as DisplayFields.
                            entitySetting.SearchFields = element.Element("SearchFields").Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
                        }


                        if (element.Element("ActiveStatesToSearch") != null)
                        {
                            // Each piece must be an integer, or int.Parse throws and the whole
                            // load fails. For example, '0;1' gives states 0 and 1. A negative
                            // value is accepted here but adds no condition in Search.
                            entitySetting.ActiveStatesToSearch = Array.ConvertAll(element.Element("ActiveStatesToSearch").Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
                        }


                        var tempSubFetchXML = element.Element("SubFetchXML");
                        if (tempSubFetchXML != null)
                        {
                            // The element's raw text content is stored first. When it is not
                            // blank, it is replaced below by the markup of the element's first
                            // child node. The entity name is then read from the first attribute on
                            // the nested entity/entity path.
                            entitySetting.SubFetchXML = tempSubFetchXML.Value;

                            //check if fetchxml syntax is broken - to test the xml    
                            try
                            {
                                if (!String.IsNullOrEmpty(entitySetting.SubFetchXML) && !String.IsNullOrWhiteSpace(entitySetting.SubFetchXML))
                                {
                                    // If the entity-name lookup on the next line fails,
                                    // SubFetchXML already holds the node markup while
                                    // SubFetchEntityName stays unset, because the catch swallows
                                    // the error.
                                    entitySetting.SubFetchXML = tempSubFetchXML.FirstNode.ToString();

                                    var entityName = tempSubFetchXML.Element("entity").Element("entity").FirstAttribute.Value;
                                    entitySetting.SubFetchEntityName = entityName;
                                }
                            }
                            catch (Exception)
                            {
                                //Ignore this exception occurs if no subqueryfetch is defined
                            }
                        }

                        // Every element that gets this far is added, including ones without
                        // SearchFields, DisplayFields or ResultFields; Search later checks each
                        // setting's IsValid flag before querying.
                        configuredEntities.Add(entitySetting);
                        if (Debugger.DebuggingIsActive && debug != null) debug.Information("added filter configuration for: " + entitySetting.CrmEntityType + " successfully");
                    }

                    if (Debugger.DebuggingIsActive && debug != null) debug.Information("added search settings: " + configuredEntities.Count);
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null) debug.Error("no search settings found");
                }

                resultList = configuredEntities;

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    if (resultList != null)
                    {
                        debugExitValue = "return value: " + resultList.ToString();
                    }
                    else
                    {
                        debugExitValue = "return value: null";
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);

                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debug.InnerError(inner);
                        inner = inner.InnerException;
                    }

                    debug.LastException = ex;
                }

                // Wraps the original exception, so the caller gets a load-failure message with the
                // parse error as its inner exception.
                if (Debugger.ThrowOnException) throw new Exception("Exception occured when load search settings.", ex);

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    if (resultList != null)
                    {
                        debugExitValue = "return value: discarded because of an error";
                    }
                    else
                    {
                        debugExitValue = "return value: null because of an error";
                    }
                }
                // Returns null rather than an empty list, so the lazy getter's field stays unset
                // and the load is retried on the next access.
                return null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null) debug.StopMemberDebugging(debugExitValue);
            }

            return resultList;
        }

        /// <summary>
        /// Reads all activity search settings from the given xml.
        /// </summary>
        [MethodName("InitializeActivitySettings")]
        private List<EntitySearchSetting> InitializeActivitySettings(string xml)
        {
            IDebugger debug = null;
            if (Debugger.DebuggingIsActive) debug = Debugger.UserDebugger.StartMemberDebugging();
            string debugExitValue = String.Empty;
            List<EntitySearchSetting> resultList = null;

            try
            {
                if (Debugger.DebuggingIsActive && debug != null) debug.Information("initialize search activity settings with xmls: " + xml);

                // This reader takes a smaller set of elements: there is no PrimaryId check, no
                // EntityPK lookup and no boolean or integer parsing. Malformed XML is therefore
                // the main way this load fails.
                List<EntitySearchSetting> configuredEntities = new List<EntitySearchSetting>();

                var elements = XDocument.Parse(xml).Root.Elements();
                if (elements != null)
                {
                    foreach (var element in elements)
                    {
                        EntitySearchSetting entitySetting = new EntitySearchSetting();
                        // The element name again gives the entity logical name.
                        entitySetting.CrmEntityType = element.Name.ToString();
                        if (Debugger.DebuggingIsActive && debug != null) debug.Information("add search settings for crm entity type " + entitySetting.CrmEntityType);

                        //search fields
                        var searchFields = element.Element("SearchFields");
                        if (searchFields != null)
                        {
                            // Split and de-duplicated like the standard settings, so
                            // 'subject;phone;subject' yields two fields.
                            entitySetting.SearchFields = searchFields.Value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
                        }

                        //display name
                        var displayName = element.Element("DisplayName");
                        if (displayName != null)
                        {
                            entitySetting.DisplayName = displayName.Value;
                        }

                        // DurationField, DateTimeField and DirectionField each hold a single
                        // attribute name, taken verbatim and untrimmed.
                        var durationField = element.Element("DurationField");
                        if (durationField != null)
                        {
                            entitySetting.DurationField = durationField.Value;
                        }

                        var datetimeField = element.Element("DateTimeField");
                        if (datetimeField != null)
                        {
                            entitySetting.DateTimeField = datetimeField.Value;
                        }

                        var directionFields = element.Element("DirectionField");
                        if (directionFields != null)
                        {
                            entitySetting.DirectionField = directionFields.Value;
                        }

                        configuredEntities.Add(entitySetting);
                        if (Debugger.DebuggingIsActive && debug != null) debug.Information("added filter configuration for: " + entitySetting.CrmEntityType + " successfully");
                    }

                    if (Debugger.DebuggingIsActive && debug != null) debug.Information("added search settings: " + configuredEntities.Count);
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debug != null) debug.Error("no search settings found");
                }

                resultList = configuredEntities;

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    if (resultList != null)
                    {
                        debugExitValue = "return value: " + resultList.ToString();
                    }
                    else
                    {
                        debugExitValue = "return value: null";
                    }
                }
            }
            catch (Exception ex)
            {
                if (Debugger.DebuggingIsActive && debug != null)
                {
                    debug.Error(ex);

                    var inner = ex.InnerException;
                    while (inner != null)
                    {
                        debug.InnerError(inner);
                        inner = inner.InnerException;
                    }

                    debug.LastException = ex;
                }

                // Wraps the original exception, so the caller gets an activity-load failure
                // message with the parse error as its inner exception.
                if (Debugger.ThrowOnException) throw new Exception("Exception occured when load activity settings.", ex);

                if (Debugger.DebuggingIsActive && debug != null)
                {
                    if (resultList != null)
                    {
                        debugExitValue = "return value: discarded because of an error";
                    }
                    else
                    {
                        debugExitValue = "return value: null because of an error";
                    }
                }
                // Null leaves the calling getter's field unset, so a failed custom load is retried
                // on the next access. An empty document, by contrast, caches an empty list.
                return null;
            }
            finally
            {
                if (Debugger.DebuggingIsActive && debug != null) debug.StopMemberDebugging(debugExitValue);
            }

            return resultList;
        }

        #endregion
    }
}
