/*
 * Runs the SoftPhone line plug-in against a DialerServer on a free loopback port, with NorreVio's
 * PluginDataManager as host. The constructor saves the agent, extension, host and port through the
 * plug-in's config page and then initializes it, so each test starts with a ready plug-in. The
 * tests place calls and read back what the server recorded for them: target, user, extension,
 * status and how often the plug-in polled the status. Dispose stops the server and deletes the
 * registry values the page wrote.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ALVORIA.CrmDataProvider.DPController;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Win32;
using NorreVio.Classes;
using SoftPhoneServer;
using Xunit;

namespace NorreVio.Tests.Plugins
{
    [Collection("NorreVio host")]
    public class SoftPhoneTests : IDisposable
    {
        private readonly DialerServer server;
        private readonly ILinePlugin plugin;
        // NorreVio's host: it answers the plug-in's settings from the registry
        private readonly PluginDataManager host = new PluginDataManager(null);
        private readonly System.Collections.Generic.List<string> messages = new System.Collections.Generic.List<string>();
        private readonly System.Collections.Generic.List<string> events;

        public SoftPhoneTests()
        {
            // Port 0 has the system choose a free port; the listener is stopped again so
            // DialerServer can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new DialerServer(port);

            // The application key is created if absent so the plug-in and its page have a key to
            // read and write.
            Registry.CurrentUser.CreateSubKey(DPRegistryController.ApplicationRegistryRoot).Dispose();
            plugin = PluginLoading.Load("SoftPhoneWrapper.dll", "ALVORIA.SoftPhoneWrapper.SoftPhoneWrapper", host);
            plugin.OnUserNotify += (p, msg, error) => messages.Add(msg);
            // Recording starts before Initialize so every event of the test is captured.
            events = PluginLoading.Record(plugin);

            // The config page saves the agent, the extension and the dialer server's host and port
            // where the plug-in reads them.
            var page = (UserControl)plugin.GetConfigControl();
            page.Controls.Find("tbAgentID", true)[0].Text = "agent7";
            page.Controls.Find("tbExtension", true)[0].Text = "201";
            page.Controls.Find("tbHost", true)[0].Text = "127.0.0.1";
            page.Controls.Find("tbPort", true)[0].Text = port.ToString();
            ((IPluginConfiguration)page).Save();
            // Initialize runs after Save, so it reads the settings just saved.
            Assert.True(plugin.Initialize(null));
        }

        public void Dispose()
        {
            server.Dispose();
            using (var key = Registry.CurrentUser.OpenSubKey(DPRegistryController.ApplicationRegistryRoot, true))
                foreach (var name in key.GetValueNames().Where(n => n.StartsWith("SoftPhone") || n == "Username" || n == "Extension"))
                    key.DeleteValue(name);
        }

        /// <summary>
        /// Polls every 100 ms for at most 100 rounds, about ten seconds, and returns quietly on
        /// timeout, leaving the failure to the assertion that follows.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
        }

        /// <summary>
        /// The plug-in must track a call whether the server's session ids are plain or carry this
        /// prefix.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("139618510214a1c")] // an alphanumeric session id, as a real server gives
        public void PlacedCallThatConnectsIsKeptUntilDropped(string sessionIdPrefix)
        {
            server.SessionIdPrefix = sessionIdPrefix;
            Assert.True(plugin.MakeCall("0301234"));
            var call = server.Calls.Values.Single();
            Assert.Equal("0301234", call.Target);
            Assert.Equal("agent7", call.User);
            Assert.Equal("201", call.Extension);
            server.Answer(call.SessionId);
            WaitFor(() => call.StatusPolls > 0);
            Thread.Sleep(1500);
            // After the first poll sees the call connected, a further 1.5 seconds bring no second
            // poll, so polling stops once the call connects.
            Assert.Equal(1, call.StatusPolls);
            Assert.Equal("CALLCONNECT", call.Status);

            Assert.True(plugin.DropCall());
            Assert.Equal("HANGUP", call.Status);
            Assert.Equal(LineCallState.Idle.ToString(), events.Last());
        }

        [Fact]
        public void PlacedCallThatNeverConnectsIsHungUpAfterFivePolls()
        {
            Assert.True(plugin.MakeCall("0301234"));
            var call = server.Calls.Values.Single();
            // An unanswered call is polled five times and then hung up, and the plug-in tells the
            // user to retry.
            WaitFor(() => messages.Contains("Retry to make Call!!"));
            Assert.Equal("HANGUP", call.Status);
            Assert.Equal(5, call.StatusPolls);
        }
    }
}
