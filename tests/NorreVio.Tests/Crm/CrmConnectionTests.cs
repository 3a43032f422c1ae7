/*
 * Tests a CRM connection built from a registry profile. The constructor writes a seed XML file
 * with three contact records, stores a profile whose server name is the local scheme followed by
 * that file's path, and makes it the active profile, remembering the value it replaces. Each test
 * gets a ManagedConnection, which reads the active profile, and queries through its
 * CrmCommunicator. Dispose puts the old active profile back, deletes this profile's key tree,
 * removes the organization kept under the seed path and deletes the file.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using ALVORIA.CrmDataProvider;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.CrmDataProvider.Helper;
using ALVORIA.CrmDataProvider.Licensing;
using ALVORIA.CrmDataProvider.Titan.Settings;
using CrmServer;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Win32;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

namespace NorreVio.Tests.Crm
{
    /// <summary>
    /// Connects as the program does: a connection profile in the registry names the stand-in CRM
    /// server (local://seed file), ManagedConnection reads it and its communicator queries.
    /// </summary>
    public class CrmConnectionTests : IDisposable
    {
        private const string Profile = "NorreVioTestsCrm";
        /// <summary>
        /// A new GUID per instance gives each test its own seed file and its own organization,
        /// since xUnit builds a new instance for every test.
        /// </summary>
        private readonly string seed = Path.Combine(Path.GetTempPath(), "norrevio-crm-" + Guid.NewGuid().ToString("N") + ".xml");
        /// <summary>
        /// Null when no profile was active before; Dispose then deletes the value instead of
        /// restoring it.
        /// </summary>
        private readonly object previousProfile;

        public CrmConnectionTests()
        {
            // Old Berg shares Anna Berg's number but has statecode 1, so only a search limited to
            // statecode 0 leaves it out; Ben Kohl has his number only in mobilephone.
            File.WriteAllText(seed, @"<organization name='Test'>
  <entity name='contact'>
    <record><attribute name='fullname'>Anna Berg</attribute><attribute name='telephone1'>+49 30 1234567</attribute></record>
    <record><attribute name='fullname'>Ben Kohl</attribute><attribute name='mobilephone'>+49 170 5550101</attribute></record>
    <record><attribute name='fullname'>Old Berg</attribute><attribute name='telephone1'>+49 30 1234567</attribute><attribute name='statecode' type='option'>1</attribute></record>
  </entity>
</organization>");
            new InitParameters { CrmServerName = OrganizationServiceFactoryScheme + seed, UserDomain = "TEST", UserName = "agent" }.WriteToRegistry(Profile);
            using (var root = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot))
            {
                previousProfile = root.GetValue("ActiveProfile");
                // The profile must already be active when a test calls GetManagedConnection.
                root.SetValue("ActiveProfile", Profile);
            }
        }

        private static string OrganizationServiceFactoryScheme => ALVORIA.CrmDataProvider.WebService.OrganizationServiceFactory.LocalScheme;

        public void Dispose()
        {
            using (var root = Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot))
            {
                // The false argument makes DeleteValue skip a missing value instead of throwing.
                if (previousProfile == null) root.DeleteValue("ActiveProfile", false);
                else root.SetValue("ActiveProfile", previousProfile);
            }
            Registry.CurrentUser.DeleteSubKeyTree(DPRegistryController.ProfileRegistryPath(Profile), false);
            Organization.Remove(seed);
            File.Delete(seed);
        }

        /// <summary>
        /// Active contacts (statecode 0) whose telephone1 or mobilephone contains the number,
        /// returning only fullname. With "1234567" the pattern %1234567% matches "+49 30 1234567"
        /// for both Berg records, and the state condition leaves out Old Berg.
        /// </summary>
        private static QueryExpression ActiveContactsWithNumber(string number)
        {
            var query = new QueryExpression("contact") { ColumnSet = new ColumnSet("fullname") };
            query.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0);
            // Nested in the AND criteria, this OR filter lets the number match either phone field.
            var phones = new FilterExpression(LogicalOperator.Or);
            phones.AddCondition("telephone1", ConditionOperator.Like, "%" + number + "%");
            phones.AddCondition("mobilephone", ConditionOperator.Like, "%" + number + "%");
            query.Criteria.AddFilter(phones);
            return query;
        }

        [Fact]
        public void FindsAContactByPhoneNumberThroughTheProfilesConnection()
        {
            var connection = ManagedConnection.GetManagedConnection(eProduct.CTI, eProductType.Undefined, true, true);
            var query = ActiveContactsWithNumber("1234567");

            var found = connection.CrmCommunicator.RetrieveMultiple(query);
            Assert.Equal(new[] { "Anna Berg" }, found.Entities.Select(e => e.GetAttributeValue<string>("fullname")));

            // The same search the way the dialer sends it: turned into FetchXml, answered as result XML.
            var fetchXml = ((QueryExpressionToFetchXmlResponse)connection.CrmCommunicator.Execute(new QueryExpressionToFetchXmlRequest { Query = query })).FetchXml;
            // The answer is XML text with one result element per record under its root, each
            // holding a fullname element.
            var results = XDocument.Parse(connection.CrmCommunicator.Fetch(fetchXml)).Root.Elements("result");
            Assert.Equal(new[] { "Anna Berg" }, results.Select(r => r.Element("fullname").Value));
        }

        [Fact]
        public void CheckLicenseFindsNoLicence()
        {
            var connection = ManagedConnection.GetManagedConnection(eProduct.CTI, eProductType.Undefined, false, true);
            // The seed has no licence data, so the check ends in NoLicenseFound.
            var result = connection.CheckLicense(eProduct.ConnectorPerUser, typeof(ManagedConnection).Assembly);
            Assert.Equal(LicenseResult.eLicenseStates.NoLicenseFound, result.LicenseState);
        }

        [Fact]
        public void ACallThatLostTheServerIsMadeAgainOnlyWhenAHandlerAsks()
        {
            var connection = ManagedConnection.GetManagedConnection(eProduct.CTI, eProductType.Undefined, true, true);
            var server = Organization.Get(seed);
            var query = ActiveContactsWithNumber("5550101");

            server.Online = false;
            // With no handler attached, the failed request throws and is not made again.
            Assert.Throws<EndpointNotFoundException>(() => connection.CrmCommunicator.RetrieveMultiple(query));

            // The assignment brings the server back online and its value is the handler's answer:
            // true only for EndpointNotFoundException. The server is still offline when the next
            // request starts, so that request succeeds only if the connection makes it again after
            // the handler returns true.
            Func<Exception, bool> handler = e => server.Online = e is EndpointNotFoundException;
            ManagedConnection.OnConnectionErrorNoRetry += handler;
            try
            {
                Assert.Equal("Ben Kohl", connection.CrmCommunicator.RetrieveMultiple(query).Entities.Single().GetAttributeValue<string>("fullname"));
            }
            finally
            {
                // The event is static, so the handler is removed even when the assertion fails;
                // otherwise later tests would see it.
                ManagedConnection.OnConnectionErrorNoRetry -= handler;
            }
        }
    }
}
