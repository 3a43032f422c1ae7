/*
 * Checks how the OCS plug-in, loaded from its installer entry, signs in. A correct password leaves
 * only alice signed in, at availability 3500. A wrong one leaves the plug-in not ready and nobody
 * signed in.
 */
using System.Linq;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Office.Interop.UccApi;
using Xunit;

namespace NorreVio.Tests.Ocs
{
    public class OcsLoginTests : OcsTestBase
    {
        [Fact]
        public void InstallerEntryLoadsThePluginWhichLogsIn()
        {
            ILinePlugin plugin = SignIn();

            Assert.Equal(new[] { "alice" }, UccServer.SignedInUsers);
            Assert.Equal(3500, UccServer.GetAvailability("alice"));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            ILinePlugin plugin = Install("wrong");
            plugin.Initialize(null);

            Assert.False(plugin.PluginReady);
            Assert.Empty(UccServer.SignedInUsers);
        }

        [Fact]
        public void CallMadeWhileLoggingInIsPlacedOnceLoggedIn()
        {
            ILinePlugin plugin = Install();

            // Before Initialize, MakeCall answers false and places nothing, yet after sign-in the
            // number appears as "sip:4930777" with Dialing as the last reported state.
            Assert.False(plugin.MakeCall("+4930777"));
            Assert.Empty(UccServer.ActiveCalls);
            plugin.Initialize(null);

            Assert.Equal(new[] { "sip:4930777" }, UccServer.ActiveCalls);
            Assert.Equal(LineCallState.Dialing, States.Last());
        }
    }
}
