using System;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace ALVORIA.CrmDataProvider.WebService
{
    /// <summary>
    /// The communicator: every call the program makes to the CRM organisation service. A call that
    /// fails for want of a connection is made once more on a fresh connection when the connection
    /// retries on errors, or when a handler of ManagedConnection.OnConnectionErrorNoRetry asks to.
    /// </summary>
    public class CrmService2011
    {
        private readonly ManagedConnection connection;
        private IOrganizationService service;
        private ALVORIAWhoAmIResponse currentUser;
        private global::CrmDataProvider.CRMWebService.UserSettings userSettings;
        private bool userSettingsRead;

        public IServiceManagement<IDiscoveryService> discoServiceManagement;

        public CrmService2011(ManagedConnection connection)
        {
            this.connection = connection;
            service = OrganizationServiceFactory.Create(connection.InitParameters, out discoServiceManagement);
        }

        /// <summary>
        /// The organisation service the calls go to.
        /// </summary>
        public IOrganizationService CrmServiceClient => service;

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet) => Call(s => s.Retrieve(entityName, id, columnSet));

        public EntityCollection RetrieveMultiple(QueryBase query) => Call(s => s.RetrieveMultiple(query));

        public OrganizationResponse Execute(OrganizationRequest request) => Call(s => s.Execute(request));

        public OrganizationResponse ExecuteMultipleRequest(ExecuteMultipleRequest request) => Execute(request);

        public Guid Create(Entity entity) => Call(s => s.Create(entity));

        public Guid CreateEntity(Entity entity) => Create(entity);

        public void Update(Entity entity) => Call(s => { s.Update(entity); return true; });

        /// <summary>
        /// Runs a FetchXml query and gives the records as &lt;resultset&gt;&lt;result&gt;&lt;attribute&gt;value
        /// ... with one result element per record. With throwOnError false a failure gives null.
        /// callerId makes the query on behalf of that user (where the service can impersonate).
        /// </summary>
        public string Fetch(string fetchXml, bool throwOnError = true, Guid? callerId = null)
        {
            var proxy = service as OrganizationServiceProxy;
            var caller = proxy?.CallerId ?? Guid.Empty;
            try
            {
                if (proxy != null && callerId.HasValue) proxy.CallerId = callerId.Value;
                var records = RetrieveMultiple(new FetchExpression(fetchXml));
                var resultSet = new XElement("resultset", new XAttribute("morerecords", records.MoreRecords ? "1" : "0"));
                if (records.PagingCookie != null) resultSet.Add(new XAttribute("paging-cookie", records.PagingCookie));
                foreach (var record in records.Entities)
                {
                    var result = new XElement("result");
                    foreach (var attribute in record.Attributes)
                        result.Add(FetchValue(attribute.Key, attribute.Value, record.FormattedValues.Contains(attribute.Key) ? record.FormattedValues[attribute.Key] : null));
                    resultSet.Add(result);
                }
                return resultSet.ToString(SaveOptions.DisableFormatting);
            }
            catch (Exception e) when (!throwOnError && !(e is OutOfMemoryException))
            {
                connection.DebugMsg("Fetch failed: " + e.Message);
                return null;
            }
            finally
            {
                if (proxy != null && callerId.HasValue) proxy.CallerId = caller;
            }
        }

        // As the CRM's own fetch results: the value as text, with the label (name) of an option or
        // reference and the value formatted for the user (formattedvalue) as attributes.
        private static XElement FetchValue(string name, object value, string formatted)
        {
            if (value is AliasedValue aliased) value = aliased.Value;
            var element = new XElement(name);
            switch (value)
            {
                case EntityReference reference:
                    element.Value = reference.Id.ToString("B").ToUpperInvariant();
                    element.Add(new XAttribute("type", reference.LogicalName ?? string.Empty));
                    formatted = formatted ?? reference.Name;
                    break;
                case OptionSetValue option:
                    element.Value = option.Value.ToString(CultureInfo.InvariantCulture);
                    break;
                case Money money:
                    element.Value = money.Value.ToString(CultureInfo.InvariantCulture);
                    break;
                case DateTime date:
                    element.Value = date.ToString("s", CultureInfo.InvariantCulture);
                    element.Add(new XAttribute("utcdate", date.ToUniversalTime().ToString("s", CultureInfo.InvariantCulture)));
                    formatted = formatted ?? date.ToString("g", CultureInfo.CurrentCulture);
                    break;
                case bool flag:
                    element.Value = flag ? "1" : "0";
                    break;
                case Guid id:
                    element.Value = id.ToString("B").ToUpperInvariant();
                    break;
                case IFormattable number:
                    element.Value = number.ToString(null, CultureInfo.InvariantCulture);
                    break;
                default:
                    element.Value = value?.ToString() ?? string.Empty;
                    break;
            }
            if (formatted != null) element.Add(new XAttribute("name", formatted), new XAttribute("formattedvalue", formatted));
            return element;
        }

        /// <summary>
        /// The signed-in user, asked of the server once per connection.
        /// </summary>
        public ALVORIAWhoAmIResponse GetCurrentCrmUser()
        {
            if (currentUser == null)
            {
                var response = (WhoAmIResponse)Execute(new WhoAmIRequest());
                currentUser = new ALVORIAWhoAmIResponse { UserId = response.UserId, BusinessUnitId = response.BusinessUnitId, OrganizationId = response.OrganizationId };
            }
            return currentUser;
        }

        /// <summary>
        /// The signed-in user's CRM settings (formats, language), or null when the server has none.
        /// </summary>
        public global::CrmDataProvider.CRMWebService.UserSettings UserSettings
        {
            get
            {
                if (!userSettingsRead)
                {
                    var query = new QueryByAttribute("usersettings") { ColumnSet = new ColumnSet(true) };
                    query.AddAttributeValue("systemuserid", GetCurrentCrmUser().UserId);
                    var record = RetrieveMultiple(query).Entities.FirstOrDefault();
                    userSettings = record == null ? null : record.ToEntity<global::CrmDataProvider.CRMWebService.UserSettings>();
                    userSettingsRead = true;
                }
                return userSettings;
            }
        }

        private T Call<T>(Func<IOrganizationService, T> call)
        {
            try
            {
                return call(service);
            }
            catch (Exception e) when (IsConnectionError(e))
            {
                connection.DebugMsg("CRM connection error: " + e.Message);
                if (!connection.RetryOnConnectionError && !ManagedConnection.RaiseConnectionErrorNoRetry(e))
                    throw;
                service = OrganizationServiceFactory.Create(connection.InitParameters, out discoServiceManagement);
                return call(service);
            }
        }

        /// <summary>
        /// A failure of the transport (no answer, connection closed, security channel broken), not
        /// a fault the server reports.
        /// </summary>
        public static bool IsConnectionError(Exception e) =>
            (e is CommunicationException && !(e is FaultException)) || e is TimeoutException || e is System.Net.WebException;
    }
}
