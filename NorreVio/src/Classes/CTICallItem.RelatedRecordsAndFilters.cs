/*
 * Loads records related to the record assigned to a call and publishes them on that record's
 * metadata object. It also holds small classes that each keep one captured value for a match
 * method. LoadRelatedRecords runs every fetch configured for the assigned entity type and turns
 * each result row into key, display-name and value triples. It attaches the ids it finds as
 * RelatedCrmRecords, then runs a related-cases fetch and stores those rows in RelatedCases.
 * LoadRelatedCases builds its own case query from the phone call's regarding object and the
 * customer id. Both need CallDataPair's CallItem and MetaData set first, and both write results
 * only when the assigned object is a CrmMetaDataObject. ReportSender posts nine string fields as
 * form values to a fixed address.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Hardcodet.Wpf.TaskbarNotification;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Win32;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Automation;
using System.Xml;
using System.Xml.Linq;
using NorreVio.Controller;
using NorreVio.DAL;
using NorreVio.Models;
using NorreVio.ViewModel;


namespace NorreVio.Classes
{
    public partial class CTICallItem : IDisposable
    {
        private sealed partial class CallDataPair
        {
            /// <summary>
            /// Needs CallItem, CallItem.assignedObject, MetaData and the managed connection to be
            /// non-null, because each is dereferenced without a check. Results for the configured
            /// queries and for related cases are written only to a CrmMetaDataObject. For any other
            /// assigned type the fetches still run, but their rows are thrown away.
            /// </summary>
            internal void LoadRelatedRecords()
            {
                // Base fetch built from the assigned object's entity type name and this call's
                // metadata id; it is used for the related-cases query at the end.
                string fetch = StringLookup.ii(-1439173901) +
        CallItem.assignedObject.EntityObjectTypeName +
        StringLookup.ii(-1439171201) +
        MetaData.EntityGuid.ToString() +
        StringLookup.ii(-1439171217);
                // Per-entity queries run only for entity types that have an entry in
                // CommandFetchesDict. For any other type this whole block is skipped, and only the
                // related-cases fetch at the end runs.
                if (UIController.Instance.CommandFetchesDict != null && UIController.Instance.CommandFetchesDict.ContainsKey(CallItem.assignedObject.EntityObjectTypeName))
                {
                    Dictionary<string, string> commandFetches = null;
                    if(UIController.Instance.CommandFetchesDict.TryGetValue(CallItem.assignedObject.EntityObjectTypeName, out commandFetches) && commandFetches != null)
                    {
                        if(commandFetches != null && commandFetches.Count > 0)
                        {
                            // Each entry's key is the logical name of a related entity and its
                            // value is the query XML. The key has two uses: it selects the
                            // metadata for display names, and it names the id column as key plus
                            // "id".
                            foreach(KeyValuePair<string, string> entry in commandFetches)
                            {
                                string entityTypeName = entry.Key;

                                // Add list to list of list for consistency
                                List<List<CrmAttributeValue>> response = new List<List<CrmAttributeValue>>();

                                String parsedFetch = string.Empty;
                                // A configured query is used as written, with or without a
                                // parameter placeholder.
                                if (entry.Value.Contains("{ParameterValue="))
                                {
                                    parsedFetch = entry.Value;
                                }
                                else
                                {
                                    parsedFetch = entry.Value;
                                }

                                // Every double quote becomes a single quote before the placeholder
                                // is replaced. This runs on each pass, so the stored configuration
                                // string is not changed.
                                parsedFetch = parsedFetch.Replace('"', '\'');

                                string entityGuid = CallItem.assignedObject.EntityGuid.ToString();
                                // The assigned record's GUID is wrapped in a fixed prefix and
                                // suffix unless it already starts with that prefix, so it is never
                                // wrapped twice. The wrapped value then replaces every occurrence
                                // of a fixed token in the query.
                                if (!entityGuid.StartsWith(StringLookup.ii(-1439171285)))
                                {
                                    entityGuid = StringLookup.ii(-1439171285) + entityGuid + StringLookup.ii(-1439171293);
                                }
                                parsedFetch = parsedFetch.Replace(StringLookup.ii(-1439172909), entityGuid);

                                // A null or empty fetch result leaves response empty, so nothing
                                // is attached for this entry and the loop moves on to the next
                                // configured entity.
                                String resultXmlString = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(parsedFetch);
                                if (!String.IsNullOrEmpty(resultXmlString))
                                {
                                    try
                                    {
                                        //Parse the result
                                        XDocument xmlDoc = System.Xml.Linq.XDocument.Parse(resultXmlString);
                                        // The root must have a child named result. If it does not,
                                        // resultNode is null and the Nodes call throws before any
                                        // row is read, so the catch leaves response empty for this
                                        // entry.
                                        XElement resultNode = xmlDoc.Root.Element(@"result");
                                        var entityNode = xmlDoc.Root.Elements();
                                        IEnumerable<XNode> attributeNodes = resultNode.Nodes();
                                        List<CrmAttributeValue> CrmAttributeValues = null;
                                        // Each child element of the root is one row, and each
                                        // element inside a row is one attribute; text and comment
                                        // nodes are skipped. Example: a row holding contactid
                                        // "abc" and fullname "Ann" gives two values, keyed
                                        // contactid and fullname.
                                        foreach (var node in entityNode)
                                        {
                                            CrmAttributeValues = new List<CrmAttributeValue>();
                                            foreach (var valueNode in node.Nodes())
                                            {
                                                var anyElement = valueNode as XElement;
                                                if (anyElement != null)
                                                {
                                                    string childElementName = anyElement.Name.LocalName;
                                                    string innerValue = anyElement.Value;
                                                    var CrmAttributeValue = new CrmAttributeValue();
                                                    CrmAttributeValue.Key = childElementName;
                                                    //below method to get display names
                                                    var attributeList = Cache.GetAttributeListFromEntity(entry.Key);
                                                    // Cache.GetAttributeListFromEntity is called once
                                                    // per attribute element, not once per query, and a
                                                    // null list simply skips the label lookup.
                                                    if (attributeList != null)
                                                    {
                                                        // The display name is the user-localized label of
                                                        // the metadata attribute whose logical name equals
                                                        // the element name. It is used only when the label
                                                        // is not blank; otherwise the fallback below uses
                                                        // the raw element name.
                                                        var attribute = attributeList.FirstOrDefault(x => x.LogicalName == childElementName);
                                                        if (attribute != null && attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null && !String.IsNullOrWhiteSpace(attribute.DisplayName.UserLocalizedLabel.Label))
                                                        {
                                                            CrmAttributeValue.KeyDisplayName = attribute.DisplayName.UserLocalizedLabel.Label;
                                                        }
                                                    }
                                                    //fallback
                                                    if (String.IsNullOrEmpty(CrmAttributeValue.KeyDisplayName))
                                                    {
                                                        CrmAttributeValue.KeyDisplayName = childElementName;
                                                    }
                                                    // The value is the element's full text content as a
                                                    // string, with no conversion by type.
                                                    CrmAttributeValue.Value = innerValue;
                                                    CrmAttributeValues.Add(CrmAttributeValue);
                                                }
                                            }
                                            // Every row adds one list, so a row with no child
                                            // elements still adds an empty list to response.
                                            response.Add(CrmAttributeValues);
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                                if (CallItem.assignedObject is CrmMetaDataObject)
                                {
                                    List<String> relatedIds = new List<string>();
                                    foreach (List<CrmAttributeValue> entityValue in response)
                                    {
                                        foreach (CrmAttributeValue value in entityValue)
                                        {
                                            // The comparison is exact and case-sensitive. For the
                                            // key "account", only values whose key is "accountid"
                                            // are collected as related ids, so configured queries
                                            // must return that column for records to be attached.
                                            if (value.Key == entityTypeName + "id")
                                            {
                                                relatedIds.Add(value.Value);
                                            }
                                        }
                                    }
                                    if (relatedIds.Count > 0)
                                    {
                                        // One RelatedCrmRecords object is created for each
                                        // configured entity that returned at least one id. It is
                                        // appended to the list, which this method never clears, so
                                        // each call adds to whatever entries are already there.
                                        RelatedCrmRecords records = new RelatedCrmRecords(entityTypeName, relatedIds);
                                        var md = ((CrmMetaDataObject)CallItem.assignedObject);
                                        md.RelatedCrmRecordsList.Add(records);
                                        // The event is raised after each append, so subscribers
                                        // get one notification per entity type, not one for the
                                        // whole load.
                                        md.RaiseAddedRelatedCrmRecordsEvent();
                                    }
                                }
                            }
                        }
                    }
                }

                List<List<CrmAttributeValue>> relatedCasesResponse = new List<List<CrmAttributeValue>>();

                // Fetch Related Cases for current entity
                String relatedCasesXmlString = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(fetch);
                // This runs the base fetch built at the top of the method. It runs whether or not
                // any configured queries ran, and only after all of them have finished.
                if (!String.IsNullOrEmpty(relatedCasesXmlString))
                {
                    try
                    {
                        //Parse the result
                        XDocument xmlDoc = System.Xml.Linq.XDocument.Parse(relatedCasesXmlString);
                        XElement resultNode = xmlDoc.Root.Element(@"result");
                        var entityNode = xmlDoc.Root.Elements();
                        IEnumerable<XNode> attributeNodes = resultNode.Nodes();
                        List<CrmAttributeValue> CrmAttributeValues = null;
                        foreach (var node in entityNode)
                        {
                            CrmAttributeValues = new List<CrmAttributeValue>();
                            foreach (var valueNode in node.Nodes())
                            {
                                var anyElement = valueNode as XElement;
                                if (anyElement != null)
                                {
                                    string childElementName = anyElement.Name.LocalName;
                                    string innerValue = anyElement.Value;
                                    var CrmAttributeValue = new CrmAttributeValue();
                                    CrmAttributeValue.Key = childElementName;
                                    //below method to get display names
                                    var attributeList = Cache.GetAttributeListFromEntity(FilteredEntityName.Incident.ToString());
                                    // Display names for these rows always come from the incident
                                    // metadata, whatever entity the base fetch returns.
                                    if (attributeList != null)
                                    {
                                        var attribute = attributeList.FirstOrDefault(x => x.LogicalName == childElementName);
                                        if (attribute != null && attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null && !String.IsNullOrWhiteSpace(attribute.DisplayName.UserLocalizedLabel.Label))
                                        {
                                            CrmAttributeValue.KeyDisplayName = attribute.DisplayName.UserLocalizedLabel.Label;
                                        }
                                    }
                                    //fallback
                                    if (String.IsNullOrEmpty(CrmAttributeValue.KeyDisplayName))
                                    {
                                        CrmAttributeValue.KeyDisplayName = childElementName;
                                    }
                                    CrmAttributeValue.Value = innerValue;
                                    CrmAttributeValues.Add(CrmAttributeValue);
                                }
                            }
                            relatedCasesResponse.Add(CrmAttributeValues);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                if (CallItem.assignedObject is CrmMetaDataObject)
                {
                    var md = ((CrmMetaDataObject)CallItem.assignedObject);
                    // RelatedCases is replaced even when the new list is empty, so an empty or
                    // failed fetch clears earlier cases. Handlers are invoked only when at least
                    // one row came back.
                    md.RelatedCases = relatedCasesResponse;
                    if (relatedCasesResponse.Count > 0 && CallItem.relatedCasesGuidsChangedHandlers != null)
                    {
                        CallItem.relatedCasesGuidsChangedHandlers(md);
                    }
                }
            }

            /// <summary>
            /// Loads cases linked to this phone call: the case the call is regarding, or cases
            /// whose customer is this record.
            /// </summary>
            internal void LoadRelatedCases()
            {
                EntityReference regardingobjectref = null;
                Guid regardingobjectId = Guid.Empty;
                string regardingobjectIdString = string.Empty;
                // Reads the phone call record with the assigned object's GUID. If that record or
                // its regarding attribute is missing, or the reference is empty,
                // regardingobjectIdString stays empty.
                var entity = EntityHelper.GetEntity(CallItem.assignedObject.EntityGuid, "phonecall");
                if (entity != null)
                {
                    object regardingobject = null;
                    if (entity.Attributes.TryGetValue("regardingobjectid", out regardingobject))
                    {
                        EntityReference objectref = regardingobject as EntityReference;
                        regardingobjectref = objectref;
                        // An EntityReference with an empty Id is treated the same as no regarding
                        // object, so no incidentid condition is added to the query.
                        if (regardingobjectref != null && regardingobjectref.Id != Guid.Empty)
                        {
                            regardingobjectId = regardingobjectref.Id;
                            regardingobjectIdString = regardingobjectId.ToString();
                        }
                    }
                }

                // The filter is an OR between regarding case (when known) and customer.
                string fetch = "<fetch distinct='false' no-lock='true' mapping='logical' page='1'><entity name='incident'>" +
 "<attribute name='title' />" +
 "<attribute name='statuscode' />" +
 "<attribute name='ticketnumber' />" +
 "<attribute name='incidentid' />" +
 "<attribute name='description' />" +
 "<filter type='or'>" + (String.IsNullOrEmpty(regardingobjectIdString) ? string.Empty : "<condition attribute='incidentid'  operator='eq' value='" + regardingobjectIdString + "' />") +
 "<condition attribute='customerid'  operator='eq' value='" + MetaData.EntityGuid.ToString() + "' />" + "</filter>" +
 "</entity></fetch>";

                // With no regarding id, the OR filter holds only the customerid condition on
                // MetaData.EntityGuid. With one, a case matches if its own id equals the regarding
                // id or its customer is this record.
                List<List<CrmAttributeValue>> response = new List<List<CrmAttributeValue>>();

                String resultXmlString = UIController.Instance.ManagedConnection.CrmCommunicator.Fetch(fetch);
                if (!String.IsNullOrEmpty(resultXmlString))
                {
                    try
                    {
                        //Parse the result
                        XDocument xmlDoc = System.Xml.Linq.XDocument.Parse(resultXmlString);
                        // This parse follows the same rules as in LoadRelatedRecords: a missing
                        // result element or malformed XML is caught, and response is left with
                        // whatever rows were added before the failure.
                        XElement resultNode = xmlDoc.Root.Element(@"result");
                        var entityNode = xmlDoc.Root.Elements();
                        IEnumerable<XNode> attributeNodes = resultNode.Nodes();
                        List<CrmAttributeValue> CrmAttributeValues = null;
                        foreach (var node in entityNode)
                        {
                            CrmAttributeValues = new List<CrmAttributeValue>();
                            foreach (var valueNode in node.Nodes())
                            {
                                var anyElement = valueNode as XElement;
                                if (anyElement != null)
                                {
                                    string childElementName = anyElement.Name.LocalName;
                                    string innerValue = anyElement.Value;
                                    var CrmAttributeValue = new CrmAttributeValue();
                                    CrmAttributeValue.Key = childElementName;
                                    //below method to get display names
                                    var attributeList = Cache.GetAttributeListFromEntity(FilteredEntityName.Incident.ToString());
                                    if (attributeList != null)
                                    {
                                        var attribute = attributeList.FirstOrDefault(x => x.LogicalName == childElementName);
                                        if (attribute != null && attribute.DisplayName != null && attribute.DisplayName.UserLocalizedLabel != null && !String.IsNullOrWhiteSpace(attribute.DisplayName.UserLocalizedLabel.Label))
                                        {
                                            CrmAttributeValue.KeyDisplayName = attribute.DisplayName.UserLocalizedLabel.Label;
                                        }
                                    }
                                    //fallback
                                    if (String.IsNullOrEmpty(CrmAttributeValue.KeyDisplayName))
                                    {
                                        CrmAttributeValue.KeyDisplayName = childElementName;
                                    }
                                    CrmAttributeValue.Value = innerValue;
                                    CrmAttributeValues.Add(CrmAttributeValue);
                                }
                            }
                            response.Add(CrmAttributeValues);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                if (CallItem.assignedObject is CrmMetaDataObject)
                {
                    var md = ((CrmMetaDataObject)CallItem.assignedObject);
                    // RelatedCases is overwritten on every call, including with an empty list. The
                    // change handlers fire only when the query returned rows.
                    md.RelatedCases = response;
                    if (response.Count > 0 && CallItem.relatedCasesGuidsChangedHandlers != null)
                    {
                        CallItem.relatedCasesGuidsChangedHandlers(md);
                    }
                }
            }
        }

        /// <summary>
        /// Holds nine strings, each set by the caller before SendReport; each field is posted under
        /// its own fixed form key.
        /// </summary>
        private sealed class ReportSender
        {
            public string ReportFieldOne;
            public string ReportFieldTwo;
            public string ReportFieldThree;
            public string ReportFieldFour;
            public string ReportFieldFive;
            public string ReportFieldSix;
            public string ReportFieldSeven;
            public string ReportFieldEight;
            public string ReportFieldNine;

            /// <summary>
            /// Builds the form collection, checks the address, and posts it with a fixed method.
            /// All failures are reported to the user, not thrown back to the caller, and the
            /// WebClient is disposed when the using block ends.
            /// </summary>
            internal void SendReport()
            {
                string url = StringLookup.ii(-1439170949);
                using (WebClient client = new WebClient())
                {
                    NameValueCollection values = new NameValueCollection();
                    values.Add(StringLookup.ii(-1439170977), ReportFieldOne);
                    values.Add(StringLookup.ii(-1439170994), ReportFieldTwo);
                    values.Add(StringLookup.ii(-1439171009), ReportFieldThree);
                    values.Add(StringLookup.ii(-1439171024), ReportFieldFour);
                    values.Add(StringLookup.ii(-1439171035), ReportFieldFive);
                    values.Add(StringLookup.ii(-1439171049), ReportFieldSix);
                    values.Add(StringLookup.ii(-1439172101), ReportFieldSeven);
                    values.Add(StringLookup.ii(-1439172128), ReportFieldEight);
                    values.Add(StringLookup.ii(-1439172144), ReportFieldNine);
                    try
                    {
                        // A relative string also passes this check, but the Uri constructor then
                        // throws UriFormatException, and the general catch below reports it.
                        if (Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute))
                        {
                            client.UploadValues(new Uri(url), StringLookup.ii(-1439172166), values);
                        }
                        else
                        {
                            MessageBox.Show(StringLookup.ii(-1439172177), StringLookup.ii(-1439172202));
                        }
                    }
                    catch (WebException)
                    {
                        // Network and HTTP failures from UploadValues surface as WebException.
                        // They are shown through the main view model with a fixed error code, not
                        // as a message box.
                        ViewModelLocator.MainStatic.ShowException(new CustomException(1307986, StringLookup.ii(-1439172234)));
                    }
                    catch (Exception ex)
                    {
                        string innerMessage = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                        // Any other exception is shown with its message, any inner message and the
                        // stack trace.
                        MessageBox.Show(ex.Message + Environment.NewLine + innerMessage + Environment.NewLine + ex.StackTrace, StringLookup.ii(-1439172202));
                    }
                }
            }
        }

        /// <summary>
        /// Holds one name for predicate use: the same string is compared either to an attribute's
        /// LogicalName or to its SchemaName, and both comparisons are exact and case-sensitive.
        /// </summary>
        private sealed class LogicalOrSchemaNameFilter
        {
            public string LogicalOrSchemaName;

            internal bool MatchesLogicalName(AttributeMetadata attribute)
            {
                return attribute.LogicalName == LogicalOrSchemaName;
            }

            internal bool MatchesSchemaName(AttributeMetadata attribute)
            {
                return attribute.SchemaName == LogicalOrSchemaName;
            }
        }

        private sealed class ParticipantNumberFilter
        {
            public string ParticipantNumber;

            /// <summary>
            /// Exact string equality, so numbers formatted differently, for example with and
            /// without spaces, do not match.
            /// </summary>
            internal bool MatchesParticipantNumber(ConferenceParticipant participant)
            {
                return participant.ParticipantNumber == ParticipantNumber;
            }
        }

        private sealed class EntityReferenceFilter
        {
            public EntityReference TargetReference;

            internal bool MatchesEntityType(EntitySearchSetting setting)
            {
                // Compares the string form of the setting's CrmEntityType with the reference's
                // logical name.
                return setting.CrmEntityType.ToString() == TargetReference.LogicalName;
            }

            internal bool MatchesEntityType(Entity entity)
            {
                // Reads the attribute through the indexer, which throws KeyNotFoundException when
                // the key is absent; a null value throws on ToString.
                return entity.Attributes[StringLookup.ii(-1439177971)].ToString().Equals(TargetReference.LogicalName);
            }

            internal bool MatchesRecordId(Entity entity)
            {
                // The reference Id is formatted by Guid.ToString, giving lowercase hyphenated
                // digits, so the stored value's string form must match exactly. A braced or
                // uppercase string will not match.
                return entity.Attributes[StringLookup.ii(-1439177996)].ToString().Equals(TargetReference.Id.ToString());
            }
        }

        private sealed class NumberFilter
        {
            public string PhoneFilter;

            /// <summary>
            /// Both sides are lower-cased, so letters match in any case. An empty PhoneFilter
            /// matches every item, and a null PhoneNumber throws.
            /// </summary>
            internal bool ContainsPhoneNumber(PersonalNumberListItem item)
            {
                return item.PhoneNumber.ToLower().Contains(PhoneFilter.ToLower());
            }

            /// <summary>
            /// Matches on the tail of the number. For example, the filter "1234" matches "+1 555
            /// 0101234" but not "12345".
            /// </summary>
            internal bool EndsWithPhoneNumber(PersonalNumberListItem item)
            {
                return item.PhoneNumber.ToLower().EndsWith(PhoneFilter.ToLower());
            }
        }

        private sealed class ObjectTypeCodeFilter
        {
            public int TypeCode;

            internal bool MatchesObjectTypeCode(BaseMetaDataObject metaDataObject)
            {
                // Plain integer equality on the object type code.
                return metaDataObject.EntityObjectTypeCode == TypeCode;
            }
        }

        private sealed class EntityCallContext
        {
            public string EntityTypeName;

            internal bool MatchesEntityTypeName(EntitySearchSetting setting)
            {
                // Compares the setting's CrmEntityType directly with the stored name, without the
                // ToString call used in EntityReferenceFilter.
                return setting.CrmEntityType == EntityTypeName;
            }
        }

        private sealed partial class CallRecordSaver
        {
            public IDebugger Debugger;
        }

        private sealed partial class CallDataPair
        {
            /// <summary>
            /// Must be set before LoadRelatedRecords or LoadRelatedCases is called. Both methods
            /// read CallItem.assignedObject and call the related-cases change handlers stored on
            /// this call item.
            /// </summary>
            public CTICallItem CallItem;
            /// <summary>
            /// MetaData.EntityGuid is used in the related-cases fetch and as the customer id in
            /// LoadRelatedCases. This record may differ from the assigned object, whose GUID fills
            /// the configured query placeholder.
            /// </summary>
            public BaseMetaDataObject MetaData;
        }
    }
}
