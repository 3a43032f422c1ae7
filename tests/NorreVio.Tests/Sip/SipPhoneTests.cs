/*
 * Runs the SIP phone plug-in against a DeskPhone that listens on one free port and reports to the
 * plug-in's action URL on another. Start writes the phone and listen settings into the SipRegistry
 * scope, loads the plug-in from the entry the host saves, and requires it ready. The phone reports
 * events over HTTP on its own schedule, so tests record events and wait for states with
 * SipTest.WaitFor instead of asserting at once. Each test disposes the registry scope and, in
 * finally, shuts the plug-in down and stops the phone. Sharing the "Sip" collection keeps these
 * tests from running in parallel with one another.
 */
using System.IO;
using System.Linq;
using System.Net;
using ALVORIA.PluginInterfaces.Interfaces;
using SipPhone;
using Xunit;

namespace NorreVio.Tests.Sip
{
    /// <summary>
    /// The SIP phone plug-in (SIPPhoneWrapper.dll) driving the stand-in desk phone: the phone on
    /// 127.0.0.1 (SIPPhoneIP), the plug-in listening for it on 127.0.0.1 (SIPPhoneListenIP).
    /// </summary>
    [Collection("Sip")]
    public class SipPhoneTests
    {
        /// <summary>
        /// Two separate free ports are used: the phone listens on one, and the plug-in receives the
        /// phone's action calls on the other.
        /// </summary>
        private static ILinePlugin Start(SipRegistry registry, out DeskPhone phone)
        {
            int phonePort = SipTest.FreePort(), listenPort = SipTest.FreePort();
            phone = new DeskPhone("100", "http://127.0.0.1:" + listenPort + "/Api/");
            phone.Start(phonePort);
            // The registry values are written before loading, because the plug-in reads them when
            // it initializes.
            registry.Set("SIPPhoneIP", "127.0.0.1:" + phonePort).Set("SIPPhoneActionURLPort", listenPort.ToString()).Set("SIPPhoneListenIP", "127.0.0.1");
            // No installer page registers this plug-in: the entry is the one the host saves (PluginSettings).
            var entry = Path.Combine(PluginLoading.BinFolder, "SIPPhoneWrapper.dll") + "|ALVORIA.SIPPhoneWrapper.SIPPhoneWrapper|False|False";
            var plugin = SipTest.LoadFromEntry(registry, "SIPPhone", entry, new TestTeleHandler());
            Assert.True(plugin.Initialize(null));
            // On failure, the plug-in's own reason becomes the assertion message.
            Assert.True(plugin.PluginReady, plugin.PluginFailedReason);
            return plugin;
        }

        [Fact]
        public void IncomingCallIsAnsweredAndDropped()
        {
            using (var registry = new SipRegistry("SIPPhone"))
            {
                var plugin = Start(registry, out var phone);
                try
                {
                    var events = PluginLoading.Record(plugin);
                    phone.Ring("5550100", "Caller");
                    Assert.True(SipTest.WaitFor(() => events.Contains(LineCallState.lcsRinging.ToString())));
                    // The info reports the caller number and then the phone's own extension.
                    Assert.Contains("info 5550100 100", events);

                    Assert.True(plugin.AnswerCall());
                    // Answering drives the phone to Connected at once, but the plug-in's Connected
                    // state arrives later through the phone's report, so it is awaited.
                    Assert.Equal(PhoneState.Connected, phone.State);
                    Assert.True(SipTest.WaitFor(() => events.Contains(LineCallState.lcsConnected.ToString())));

                    Assert.True(plugin.DropCall());
                    Assert.Equal(PhoneState.Idle, phone.State);
                    Assert.Equal(LineCallState.lcsIdle.ToString(), events.Last());
                    Assert.False(plugin.CallActive);
                }
                finally { plugin.ShutDown(); phone.Stop(); }
            }
        }

        [Fact]
        public void PlacedCallConnectsAndEndsWhenTheFarEndHangsUp()
        {
            using (var registry = new SipRegistry("SIPPhone"))
            {
                var plugin = Start(registry, out var phone);
                try
                {
                    var events = PluginLoading.Record(plugin);
                    Assert.True(plugin.MakeCall("5550199"));
                    // Dialling types the number on the phone and confirms it with "OK".
                    Assert.Equal(new[] { "5550199", "OK" }, phone.Keys);
                    Assert.True(SipTest.WaitFor(() => events.Contains(LineCallState.lcsDialing.ToString())));
                    // The first event is the new-call entry, which carries the call's handle.
                    Assert.StartsWith("new ", events.First());

                    phone.RemoteAnswer();
                    Assert.True(SipTest.WaitFor(() => events.Contains(LineCallState.lcsConnected.ToString())));
                    phone.RemoteHangUp();
                    Assert.True(SipTest.WaitFor(() => events.Last() == LineCallState.lcsIdle.ToString()));
                    Assert.False(plugin.CallActive);
                }
                finally { plugin.ShutDown(); phone.Stop(); }
            }
        }

        [Fact]
        public void CallWithoutACallIdRingsAndEndsOnAMissedCallWithOnlyTheNumberOrAShortSecondField()
        {
            using (var registry = new SipRegistry("SIPPhone"))
            {
                var plugin = Start(registry, out var phone);
                try
                {
                    var events = PluginLoading.Record(plugin);
                    // a phone that sends no callid= field: the number stands for the call id
                    foreach (var end in new[] { "missedCall=remote=sip:5550100@127.0.0.1", "disconnected=remote=sip:5550100@127.0.0.1&cid=" })
                    {
                        // The responses are disposed so each request frees its connection before
                        // the next one.
                        using (WebRequest.Create(phone.ActionUrl + "incoming=remote=sip:5550100@127.0.0.1&cid=&displayremote=Caller&local=sip:100@127.0.0.1").GetResponse()) { }
                        Assert.True(SipTest.WaitFor(() => plugin.CallActive));
                        using (WebRequest.Create(phone.ActionUrl + end).GetResponse()) { }
                        // The ending report is passed as the message, so a failure shows which of
                        // the two it was.
                        Assert.True(SipTest.WaitFor(() => !plugin.CallActive), end);
                        Assert.Equal(LineCallState.lcsIdle.ToString(), events.Last());
                    }
                }
                finally { plugin.ShutDown(); phone.Stop(); }
            }
        }

        [Fact]
        public void SettingsPageSavesToTheRegistry()
        {
            using (var registry = new SipRegistry("SIPPhone"))
            {
                var plugin = Start(registry, out var phone);
                try
                {
                    // Saving the page writes the new end key, and the listen address written by
                    // Start is kept.
                    SipTest.EditAndSave(plugin, page => SipTest.SetText(page, "End key", "CANCEL"));
                    Assert.Equal("CANCEL", registry.Get("SIPPhoneEndKey"));
                    Assert.Equal("127.0.0.1", registry.Get("SIPPhoneListenIP"));
                }
                finally { plugin.ShutDown(); phone.Stop(); }
            }
        }

        [Fact]
        public void AnswersHangupsAndDialsInARowDoNotRunOutOfConnectionsToThePhone()
        {
            using (var registry = new SipRegistry("SIPPhone"))
            {
                var plugin = Start(registry, out var phone);
                try
                {
                    // Mono allows two connections to a host, 127.0.0.1 too (DefaultConnectionLimit): an unclosed response keeps one
                    var rounds = System.Threading.Tasks.Task.Run(() =>
                    {
                        // The rounds run on a separate task so a stalled request fails the
                        // ten-second wait instead of blocking the test.
                        for (int i = 0; i < 3; i++)
                        {
                            phone.Ring("5550100");
                            Assert.True(plugin.AnswerCall() && plugin.DropCall() && plugin.MakeCall("5550199") && plugin.DropCall());
                        }
                    });
                    Assert.True(rounds.Wait(10000));
                    // All three rounds must reach the phone as the same six keys each, eighteen in
                    // all.
                    Assert.Equal(Enumerable.Repeat(new[] { "ANSWER", "OK", "X", "5550199", "OK", "X" }, 3).SelectMany(k => k), phone.Keys);
                }
                finally { plugin.ShutDown(); phone.Stop(); }
            }
        }
    }
}
