/*
 * Drives the SIP client plug-in against the in-process Pbx. Start writes an account to the
 * registry, builds the installer entry through the plug-in's selector, loads and initializes the
 * plug-in, and checks that 1001 registered with the Pbx. The tests answer an incoming call, send
 * DTMF and drop it; place a call the far end answers and blind-transfer it; and change the domain
 * on the settings page. Each test runs inside a SipRegistry that removes its values, and shuts the
 * plug-in down in finally.
 */
using System;
using System.Linq;
using ALVORIA.PluginInterfaces.Interfaces;
using Ozeki.VoIP;
using Xunit;

namespace NorreVio.Tests.Sip
{
    /// <summary>
    /// The SIP client plug-in (SIPClientWrapper.dll) on the Ozeki stand-in, whose PBX plays the far end.
    /// </summary>
    [Collection("Sip")]
    public class SipClientTests
    {
        private static ILinePlugin Start(SipRegistry registry, TestTeleHandler host)
        {
            // Set returns the SipRegistry, so the writes chain. The account is stored before the
            // plug-in is loaded and initialized.
            registry.Set("SipClientUsername", "1001").Set("SipClientDomain", "127.0.0.1").Set("SipClientPassword", "secret");
            var entry = SipTest.InstallerEntry("SIPClientWrapper.dll", "ALVORIA.SIPClientWrapper.ucSIPClientSelector", "ALVORIA.SIPClientWrapper.SIPClientWrapper");
            // The entry is stored as "SIPClient", which matches the "SipClient" prefix because the
            // match ignores case, so the SipRegistry's Dispose deletes it again.
            var plugin = SipTest.LoadFromEntry(registry, "SIPClient", entry, host);
            Assert.True(plugin.Initialize(null));
            Assert.True(plugin.PluginReady);
            Assert.Contains("1001", Pbx.RegisteredUsers);
            return plugin;
        }

        [Fact]
        public void IncomingCallIsAnsweredTakesDtmfAndIsDropped()
        {
            using (var registry = new SipRegistry("SipClient", "alwaysRecord"))
            {
                var host = new TestTeleHandler();
                host.Settings["dtmfDelay"] = "1";
                var plugin = Start(registry, host);
                try
                {
                    var events = PluginLoading.Record(plugin);
                    var call = Pbx.Call("5550100", "1001", "Caller");
                    Assert.Single(events, e => e == LineCallState.Offering.ToString());
                    Assert.Contains("info 5550100 1001", events);

                    Assert.True(plugin.AnswerCall());
                    Assert.Equal(CallState.InCall, call.CallState);
                    Assert.Contains(LineCallState.Connected.ToString(), events);

                    // WaitFor keeps the dispatcher running for up to five seconds while the digits
                    // arrive. Of "1a2#", the call ends up with only "12#".
                    plugin.DialDTMF("1a2#");
                    Assert.True(SipTest.WaitFor(() => call.Dtmf == "12#"));

                    Assert.True(plugin.DropCall());
                    Assert.Equal(CallState.Completed, call.CallState);
                    Assert.Single(events, e => e == LineCallState.Disconnected.ToString());
                    Assert.Equal(LineCallState.Disconnected.ToString(), events.Last());
                    Assert.False(plugin.CallActive);
                }
                finally { plugin.ShutDown(); }
            }
        }

        [Fact]
        public void PlacedCallConnectsAndIsTransferred()
        {
            using (var registry = new SipRegistry("SipClient", "alwaysRecord"))
            {
                var plugin = Start(registry, new TestTeleHandler());
                try
                {
                    var events = PluginLoading.Record(plugin);
                    Assert.True(plugin.MakeCall("5550199"));
                    // The last call the Pbx holds is taken to be the one MakeCall just placed. Its
                    // dialled number arrives unchanged as "5550199".
                    var call = Pbx.Calls.Last();
                    Assert.Equal("5550199", call.DialInfo.Dialed);
                    Assert.Equal(CallState.Ringing, call.CallState);
                    Assert.StartsWith("new ", events.First());

                    call.RemoteAnswer();
                    Assert.Contains(LineCallState.Connected.ToString(), events);

                    Assert.True(plugin.TransferCallBlind("2002"));
                    Assert.Equal("2002", call.TransferredTo);
                    Assert.Equal(CallState.Completed, call.CallState);
                    Assert.Equal(LineCallState.Disconnected.ToString(), events.Last());
                }
                finally { plugin.ShutDown(); }
            }
        }

        [Fact]
        public void SettingsPageSavesToTheRegistry()
        {
            using (var registry = new SipRegistry("SipClient", "alwaysRecord"))
            {
                var plugin = Start(registry, new TestTeleHandler());
                try
                {
                    SipTest.EditAndSave(plugin, page => SipTest.SetText(page, "tbxSIPDomain", "pbx.example"));
                    Assert.Equal("pbx.example", registry.Get("SipClientDomain"));
                    Assert.Equal("1001", registry.Get("SipClientUsername"));
                    // Only the domain was edited, yet after Save the registry also holds the
                    // username and a codec list containing the PCMU entry.
                    Assert.Contains("PCMU|0|True;", registry.Get("SipClientAudioCodecs"));
                }
                finally { plugin.ShutDown(); }
            }
        }
    }
}
