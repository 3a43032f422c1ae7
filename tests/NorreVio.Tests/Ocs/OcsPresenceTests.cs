using System.Linq;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Office.Interop.UccApi;
using Xunit;

namespace NorreVio.Tests.Ocs
{
    public class OcsPresenceTests : OcsTestBase
    {
        [Fact]
        public void AskedContactIsAddedAndItsPresenceReachesTheHost()
        {
            ILinePlugin plugin = SignIn();

            // Asking for presence adds the contact to alice's list. A later availability change
            // reaches the host as a note.
            plugin.GetPresenceInfo("sip:bob@example.org");
            UccServer.SetAvailability("bob@example.org", 6500);

            Assert.Equal(new[] { "sip:bob@example.org" }, UccServer.Contacts("alice"));
            // Only the "contact|availability_" prefix is checked.
            Assert.StartsWith("bob@example.org|6500_", Notes.Last());
        }
    }
}
