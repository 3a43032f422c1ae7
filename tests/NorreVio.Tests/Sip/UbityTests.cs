/*
 * Tests the Ubity line plug-in end to end. Each test starts a UbityApiServer on a free port,
 * points the plug-in's registry settings at it, loads the plug-in through its installer entry and
 * checks that it registered SIP user 2001. The tests then drive calls from both sides and read the
 * plug-in's events through PluginLoading.Record. Incoming calls use api.Ring plus Pbx.Call, and
 * placed calls use plugin.MakeCall plus api.Answer and api.HangUp. Each finally block shuts the
 * plug-in down before stopping the server, and the using block disposes the registry afterwards.
 */
using System.Linq;
using ALVORIA.PluginInterfaces.Interfaces;
using Ozeki.VoIP;
using UbityApi;
using Xunit;

namespace NorreVio.Tests.Sip
{
    /// <summary>
    /// The Ubity plug-in (UbityWrapper.dll) against the stand-in web API on 127.0.0.1 (UbityApiUrl
    /// points it there) with its SIP line on the Ozeki stand-in. Calls are seen by polling, on the
    /// plug-in's DispatcherTimer (UbityTimerFrequency 1 s), which ticks while WaitFor runs.
    /// </summary>
    [Collection("Sip")]
    public class UbityTests
    {
        /// <summary>
        /// The server must be started first, because its Url and Key go into the registry, and
        /// every value has to be set before the plug-in is loaded and initialized.
        /// </summary>
        private static ILinePlugin Start(SipRegistry registry, UbityApiServer api)
        {
            api.Start(SipTest.FreePort());
            // Username 2001 is the user the Pbx.RegisteredUsers check expects. Extension 100 is
            // the number the API's calls carry, as FromNumber in the placed-call test.
            registry.Set("UbityKey", api.Key).Set("UbityExtension", "100").Set("UbityServer", "127.0.0.1")
                .Set("UbityUsername", "2001").Set("UbityPassword", "secret").Set("UbityTimerFrequency", "1").Set("UbityApiUrl", api.Url);
            var entry = SipTest.InstallerEntry("UbityWrapper.dll", "ALVORIA.UbityWrapper.ucUbitySelector", "ALVORIA.UbityWrapper.UbityWrapper");
            var plugin = SipTest.LoadFromEntry(registry, "UBITY", entry, new TestTeleHandler());
            Assert.True(plugin.Initialize(null));
            Assert.Contains("2001", Pbx.RegisteredUsers);
            return plugin;
        }

        [Fact]
        public void IncomingCallIsAnsweredAndDropped()
        {
            var api = new UbityApiServer("test-key");
            using (var registry = new SipRegistry("Ubity"))
            {
                var plugin = Start(registry, api);
                try
                {
                    // Recording starts before the call, so the events list holds every state from
                    // Offering on.
                    var events = PluginLoading.Record(plugin);
                    // The API is told of the call before Pbx rings 2001. The expected "info
                    // 5550100 100" event is the caller number and extension given to Ring.
                    api.Ring("5550100", "Caller", "100");
                    Pbx.Call("5550100", "2001");
                    Assert.Contains(LineCallState.Offering.ToString(), events);
                    Assert.Contains("info 5550100 100", events);

                    // Answering goes through the API, so the server's single call is marked
                    // Answered as soon as AnswerCall returns. Connected only appears on a later
                    // poll tick, hence WaitFor.
                    Assert.True(plugin.AnswerCall());
                    Assert.True(api.Calls.Single().Answered);
                    Assert.True(SipTest.WaitFor(() => events.Contains(LineCallState.Connected.ToString())));

                    // Dropping needs no wait: the server's call list is empty and Disconnected is
                    // already the last event when DropCall returns.
                    Assert.True(plugin.DropCall());
                    Assert.Empty(api.Calls);
                    Assert.Equal(LineCallState.Disconnected.ToString(), events.Last());
                    Assert.False(plugin.CallActive);
                }
                finally { plugin.ShutDown(); api.Stop(); }
            }
        }

        [Fact]
        public void IncomingCallIsSeenAfterADialTheApiRefuses()
        {
            var api = new UbityApiServer("test-key");
            using (var registry = new SipRegistry("Ubity"))
            {
                var plugin = Start(registry, api);
                try
                {
                    var events = PluginLoading.Record(plugin);
                    // The stand-in API answers a dial without a number with 404.
                    Assert.False(plugin.MakeCall(""));
                    api.Ring("5550100", "Caller", "100");
                    Pbx.Call("5550100", "2001");
                    Assert.Contains(LineCallState.Offering.ToString(), events);
                    Assert.True(plugin.DropCall());
                }
                finally { plugin.ShutDown(); api.Stop(); }
            }
        }

        [Fact]
        public void PlacedCallConnectsAndEndsWhenTheFarEndHangsUp()
        {
            var api = new UbityApiServer("test-key");
            using (var registry = new SipRegistry("Ubity"))
            {
                var plugin = Start(registry, api);
                try
                {
                    var events = PluginLoading.Record(plugin);
                    // The dial creates one call on the API, from the configured extension to the
                    // dialed number. The plug-in reports it first as a "new " event, then as
                    // Offered.
                    Assert.True(plugin.MakeCall("5550199"));
                    var call = api.Calls.Single();
                    Assert.Equal("100", call.FromNumber);
                    Assert.Equal("5550199", call.ToNumber);
                    Assert.StartsWith("new ", events.First());
                    Assert.Contains(LineCallState.Offered.ToString(), events);

                    // Answer and hang-up happen only on the server, and the plug-in learns of them
                    // by polling, so both steps wait.
                    api.Answer(call.Id);
                    Assert.True(SipTest.WaitFor(() => events.Contains(LineCallState.Connected.ToString())));
                    api.HangUp(call.Id);
                    Assert.True(SipTest.WaitFor(() => events.Last() == LineCallState.Disconnected.ToString()));
                    Assert.False(plugin.CallActive);
                }
                finally { plugin.ShutDown(); api.Stop(); }
            }
        }

        [Fact]
        public void SettingsPageSavesAndTheSavedKeyIsTheOneSent()
        {
            var api = new UbityApiServer("test-key");
            using (var registry = new SipRegistry("Ubity"))
            {
                var plugin = Start(registry, api);
                try
                {
                    // The settings page's tbExtension and tbKey text boxes are changed and saved
                    // to the registry. The refused dial and the empty call list then show that the
                    // saved key, not the one set in Start, is sent.
                    SipTest.EditAndSave(plugin, page => { SipTest.SetText(page, "tbExtension", "101"); SipTest.SetText(page, "tbKey", "other-key"); });
                    Assert.Equal("101", registry.Get("UbityExtension"));
                    Assert.Equal("other-key", registry.Get("UbityKey"));
                    // The stand-in API refuses a key that is not the account's.
                    Assert.False(plugin.MakeCall("5550199"));
                    Assert.Empty(api.Calls);
                }
                finally { plugin.ShutDown(); api.Stop(); }
            }
        }
    }
}
