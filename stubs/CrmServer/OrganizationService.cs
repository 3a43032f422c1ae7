// Stands in for the CRM organisation service (Microsoft.Xrm.Sdk.IOrganizationService) as one
// signed-in user sees it; everything is answered from the records of an Organization.
using System;
using System.Linq;
using System.ServiceModel;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace CrmServer
{
    public class OrganizationService : IOrganizationService
    {
        private readonly Organization organization;

        /// <summary>
        /// Signs a user (DOMAIN\name) in to the organisation at an address. An organisation with
        /// users knows only those (systemuser.domainname); one without gets the user as its first.
        /// </summary>
        public OrganizationService(string address, string userName)
        {
            organization = Organization.Get(address);
            Answer();
            lock (organization.Sync)
            {
                var users = organization.All("systemuser").ToList();
                var user = users.FirstOrDefault(u => string.Equals(u.GetAttributeValue<string>("domainname"), userName, StringComparison.OrdinalIgnoreCase));
                if (user == null && users.Count > 0)
                    throw QueryEngine.Fault("The user " + userName + " is not a user of the organisation " + organization.Name + ".");
                UserId = user?.Id ?? organization.Add(new Entity("systemuser")
                {
                    ["domainname"] = userName ?? string.Empty,
                    ["fullname"] = userName ?? string.Empty,
                    ["businessunitid"] = new EntityReference("businessunit", organization.BusinessUnitId)
                });
            }
        }

        public Organization Organization => organization;
        public Guid UserId { get; }

        private void Answer()
        {
            if (!organization.Online)
                throw new EndpointNotFoundException("There was no endpoint listening at local://" + organization.Address + ".");
        }

        public Guid Create(Entity entity)
        {
            Answer();
            lock (organization.Sync)
            {
                if (entity.Id != Guid.Empty && organization.Find(entity.LogicalName, entity.Id) != null)
                    throw QueryEngine.Fault("Cannot insert duplicate key.");
                var record = new Entity(entity.LogicalName, entity.Id);
                foreach (var attribute in entity.Attributes) record[attribute.Key] = attribute.Value;
                var now = DateTime.UtcNow;
                record["createdon"] = now;
                record["modifiedon"] = now;
                if (!record.Contains("ownerid")) record["ownerid"] = new EntityReference("systemuser", UserId);
                // The real service also stamps modifiedby with the calling user on create; this
                // stub sets only createdby, createdon and modifiedon.
                record["createdby"] = new EntityReference("systemuser", UserId);
                return organization.Add(record);
            }
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            var query = new QueryExpression(entityName) { ColumnSet = columnSet ?? new ColumnSet() };
            query.Criteria.AddCondition(entityName + "id", ConditionOperator.Equal, id);
            return RetrieveMultiple(query).Entities.FirstOrDefault()
                   ?? throw QueryEngine.Fault(entityName + " With Id = " + id + " Does Not Exist");
        }

        public void Update(Entity entity)
        {
            Answer();
            lock (organization.Sync)
            {
                var record = organization.Find(entity.LogicalName, entity.Id) ?? throw QueryEngine.Fault(entity.LogicalName + " With Id = " + entity.Id + " Does Not Exist");
                foreach (var attribute in entity.Attributes) record[attribute.Key] = attribute.Value;
                // The real service also sets modifiedby to the calling user on each update; this
                // stub leaves it as it was.
                record["modifiedon"] = DateTime.UtcNow;
                record["versionnumber"] = organization.NextVersion();
            }
        }

        public void Delete(string entityName, Guid id)
        {
            Answer();
            lock (organization.Sync)
            {
                if (!organization.Table(entityName).Remove(id))
                    throw QueryEngine.Fault(entityName + " With Id = " + id + " Does Not Exist");
            }
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            Answer();
            QueryExpression expression;
            switch (query)
            {
                case QueryExpression q: expression = q; break;
                case FetchExpression fetch: expression = FetchXml.Parse(fetch.Query); break;
                case QueryByAttribute byAttribute:
                    expression = new QueryExpression(byAttribute.EntityName) { ColumnSet = byAttribute.ColumnSet, PageInfo = byAttribute.PageInfo, TopCount = byAttribute.TopCount };
                    for (var i = 0; i < byAttribute.Attributes.Count; i++)
                        expression.Criteria.AddCondition(byAttribute.Attributes[i], ConditionOperator.Equal, byAttribute.Values[i]);
                    foreach (var order in byAttribute.Orders) expression.Orders.Add(order);
                    break;
                default: throw QueryEngine.Fault("The query type " + query?.GetType().Name + " is not supported by this server.");
            }
            lock (organization.Sync)
                return new QueryEngine(organization, UserId).Run(expression);
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            Answer();
            switch (request)
            {
                case WhoAmIRequest _:
                    return Response(new WhoAmIResponse(), ("UserId", UserId), ("BusinessUnitId", organization.BusinessUnitId), ("OrganizationId", organization.OrganizationId));
                case RetrieveVersionRequest _:
                    return Response(new RetrieveVersionResponse(), ("Version", organization.Version));
                case CreateRequest create:
                    return Response(new CreateResponse(), ("id", Create(create.Target)));
                case RetrieveRequest retrieve:
                    return Response(new RetrieveResponse(), ("Entity", Retrieve(retrieve.Target.LogicalName, retrieve.Target.Id, retrieve.ColumnSet)));
                case UpdateRequest update:
                    // With IfRowVersionMatches the record is changed only while it still has the
                    // version the caller read (RowVersion).
                    lock (organization.Sync)
                    {
                        var current = organization.Find(update.Target.LogicalName, update.Target.Id);
                        if (update.ConcurrencyBehavior == ConcurrencyBehavior.IfRowVersionMatches && current != null
                            && Convert.ToString(current["versionnumber"], System.Globalization.CultureInfo.InvariantCulture) != update.Target.RowVersion)
                            throw QueryEngine.Fault("The version of the existing record doesn't match the RowVersion property provided.");
                        Update(update.Target);
                    }
                    return new UpdateResponse();
                case DeleteRequest delete:
                    Delete(delete.Target.LogicalName, delete.Target.Id);
                    return new DeleteResponse();
                case RetrieveMultipleRequest retrieveMultiple:
                    return Response(new RetrieveMultipleResponse(), ("EntityCollection", RetrieveMultiple(retrieveMultiple.Query)));
                case SetStateRequest setState:
                    Update(new Entity(setState.EntityMoniker.LogicalName, setState.EntityMoniker.Id) { ["statecode"] = setState.State, ["statuscode"] = setState.Status });
                    return new SetStateResponse();
                case QueryExpressionToFetchXmlRequest toFetch:
                    return Response(new QueryExpressionToFetchXmlResponse(), ("FetchXml", FetchXml.Render((QueryExpression)toFetch.Query)));
                case ExecuteMultipleRequest multiple:
                    return ExecuteMultiple(multiple);
                case RetrieveEntityRequest retrieveEntity:
                    lock (organization.Sync)
                    {
                        if (!organization.Knows(retrieveEntity.LogicalName))
                            throw QueryEngine.Fault("Could not find entity with name " + retrieveEntity.LogicalName + ".");
                        return Response(new RetrieveEntityResponse(), ("EntityMetadata", organization.Metadata(retrieveEntity.LogicalName, retrieveEntity.EntityFilters)));
                    }
                case RetrieveAllEntitiesRequest retrieveAll:
                    lock (organization.Sync)
                        return Response(new RetrieveAllEntitiesResponse(), ("EntityMetadata", organization.EntityNames.Select(n => organization.Metadata(n, retrieveAll.EntityFilters)).ToArray()));
                case RetrieveUserPrivilegesRequest privileges:
                    // The one role of this server grants its users every privilege at organisation depth.
                    lock (organization.Sync)
                        return Response(new RetrieveUserPrivilegesResponse(), ("RolePrivileges",
                            organization.Find("systemuser", privileges.UserId) == null ? new RolePrivilege[0]
                                : organization.AllPrivileges.Select(p => new RolePrivilege(PrivilegeDepth.Global, p.PrivilegeId, organization.BusinessUnitId, p.Name)).ToArray()));
                // Requests not listed above fault in this stub, while the real service handles
                // many more messages.
                default:
                    throw QueryEngine.Fault("The request " + request?.RequestName + " is not supported by this server.");
            }
        }

        private OrganizationResponse ExecuteMultiple(ExecuteMultipleRequest multiple)
        {
            var responses = new ExecuteMultipleResponseItemCollection();
            var faulted = false;
            // The real service faults on a batch larger than its maximum batch size (1000 by
            // default) or one holding a nested ExecuteMultipleRequest; this stub runs any number
            // of requests, nested ones included.
            for (var i = 0; i < multiple.Requests.Count; i++)
            {
                try
                {
                    var response = Execute(multiple.Requests[i]);
                    if (multiple.Settings?.ReturnResponses == true) responses.Add(new ExecuteMultipleResponseItem { RequestIndex = i, Response = response });
                }
                catch (FaultException<OrganizationServiceFault> fault)
                {
                    faulted = true;
                    responses.Add(new ExecuteMultipleResponseItem { RequestIndex = i, Fault = fault.Detail });
                    if (multiple.Settings?.ContinueOnError != true) break;
                }
            }
            return Response(new ExecuteMultipleResponse(), ("Responses", responses), ("IsFaulted", faulted));
        }

        private static OrganizationResponse Response(OrganizationResponse response, params (string Name, object Value)[] results)
        {
            foreach (var result in results) response.Results[result.Name] = result.Value;
            return response;
        }

        /// <summary>
        /// Associate always faults in this stub, unlike the real service, which links the records
        /// through the named relationship.
        /// </summary>
        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) =>
            throw QueryEngine.Fault("Associate is not supported by this server.");

        /// <summary>
        /// Disassociate always faults here, where the real service removes the link between the
        /// records.
        /// </summary>
        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities) =>
            throw QueryEngine.Fault("Disassociate is not supported by this server.");
    }
}
