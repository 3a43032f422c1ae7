/*
 * Runs the OCS line plug-in end to end against UccServer, with alice signed in through the base
 * class before each test drives a call from the plug-in side or the server side. Every call state
 * the plug-in raises lands in the shared States list through the handler Install attaches. Tests
 * that check reported numbers also attach Infos, which keeps its own live list of "caller|called"
 * pairs. SipUrl and CountryCode must be set before SignIn, because Install copies them into the
 * installer page. Assertions then compare the last recorded state, the server's active calls,
 * transfers and signed-in users, and the plug-in's call flags.
 */
using System.Collections.Generic;
using System.Linq;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Office.Interop.UccApi;
using Xunit;

namespace NorreVio.Tests.Ocs
{
    public class OcsCallTests : OcsTestBase
    {
        /// <summary>
        /// Places a call and has the server answer it, then requires Connected as the newest state;
        /// the plug-in is returned so a test can chain from SignIn.
        /// </summary>
        private ILinePlugin CallConnected(ILinePlugin plugin, string number)
        {
            Assert.True(plugin.MakeCall(number));
            // The server knows the call as "sip:" plus the dialled number without its leading '+',
            // so "+4930777" is answered as "sip:4930777", the same form HangUp and the transfer
            // assertions use below.
            Assert.True(UccServer.Answer("sip:" + number.TrimStart('+')));
            Assert.Equal(LineCallState.Connected, States.Last());
            return plugin;
        }

        /// <summary>Records each call info as "caller|called".</summary>
        private static List<string> Infos(ILinePlugin plugin)
        {
            var infos = new List<string>();
            // The handler is added next to the one Install attached, so only events raised after
            // this call are collected; the returned list keeps filling as the plug-in raises more.
            plugin.OnCallStateInfoEvent += (id, caller, callerName, called, calledName, connected, redirected) => infos.Add(caller + "|" + called);
            return infos;
        }

        [Fact]
        public void IncomingSessionIsAnsweredAndDropped()
        {
            ILinePlugin plugin = SignIn();

            Assert.True(UccServer.RaiseIncomingSession("alice", "sip:+4930555@example.org"));
            // Single shows that signing in recorded no call state, so Offering is the first state
            // of the test.
            Assert.Equal(LineCallState.Offering, States.Single());
            Assert.True(plugin.AnswerCall());
            Assert.Equal(LineCallState.Connected, States.Last());
            // The user's availability on the server is checked while connected and again after the
            // drop, where it must have changed from this value to another.
            Assert.Equal(6500, UccServer.GetAvailability("alice"));
            Assert.True(plugin.DropCall());

            Assert.Equal(LineCallState.Idle, States.Last());
            Assert.False(plugin.CallActive);
            Assert.Empty(UccServer.ActiveCalls);
            Assert.Equal(3500, UccServer.GetAvailability("alice"));
        }

        [Fact]
        public void IncomingSessionDuringAPlacedCallIsOffered()
        {
            CallConnected(SignIn(), "+4930777");

            Assert.True(UccServer.RaiseIncomingSession("alice", "sip:+4930555@example.org"));

            // A second session arriving while a placed call is connected is still offered rather
            // than ignored.
            Assert.Equal(LineCallState.Offering, States.Last());
        }

        [Fact]
        public void FarEndHangingUpDisconnectsTheCall()
        {
            ILinePlugin plugin = CallConnected(SignIn(), "+4930777");

            // The far end hangs up under the same "sip:"-without-'+' name; this ends in
            // Disconnected, whereas a local DropCall ends in Idle.
            Assert.True(UccServer.HangUp("sip:4930777"));

            Assert.Equal(LineCallState.Disconnected, States.Last());
            Assert.False(plugin.IsCallActive);
        }

        [Fact]
        public void BlindTransferHandsTheCallToTheTarget()
        {
            ILinePlugin plugin = CallConnected(SignIn(), "+4930777");

            Assert.True(plugin.TransferCallBlind("+4930888"));

            // The blind target keeps its '+', unlike the consulted party at the end of the next
            // test, which was placed and answered like an ordinary call.
            Assert.Equal(new[] { "sip:4930777 -> sip:+4930888" }, UccServer.Transfers);
            Assert.Empty(UccServer.ActiveCalls);
            Assert.False(plugin.IsCallActive);
        }

        [Fact]
        public void ConsultativeTransferJoinsCallerAndConsultedParty()
        {
            ILinePlugin plugin = CallConnected(SignIn(), "+4930777");

            Assert.True(plugin.RequestTransferCallConsultative("+4930999"));
            Assert.True(UccServer.Answer("sip:4930999"));
            // The consulted party has answered, so the plug-in now holds the original and the
            // consultation call and reports it can join them.
            Assert.True(plugin.IsReadyToExecuteConsultativeTransfer);
            Assert.True(plugin.ConnectTransferCallConsultative());

            Assert.Equal(new[] { "sip:4930777 -> sip:4930999" }, UccServer.Transfers);
            Assert.Empty(UccServer.ActiveCalls);
            Assert.False(plugin.IsCallActive);
        }

        [Fact]
        public void DropAllCallsEndsEveryCallAndSignsInAgain()
        {
            ILinePlugin plugin = CallConnected(SignIn(), "+4930777");
            // The second call is only placed, never answered, so DropAllCalls has to end one
            // connected and one ringing call.
            Assert.True(plugin.MakeCall("+4930778"));

            plugin.DropAllCalls();

            Assert.Empty(UccServer.ActiveCalls);
            Assert.False(plugin.IsCallActive);
            Assert.True(plugin.PluginReady);
            // Exactly one "alice" entry means that after ending the calls the plug-in is signed in
            // once again, not twice and not signed out.
            Assert.Equal(new[] { "alice" }, UccServer.SignedInUsers);
        }

        [Fact]
        public void PlacedCallLosesOnlyTheLeadingCountryCode()
        {
            // With the default country code "0049", "0049301200491" must become "301200491" and
            // the own URL "sip:0049300490" must become "300490". Both numbers contain "0049" again
            // further on, so only the leading occurrence may go.
            SipUrl = "sip:0049300490";
            ILinePlugin plugin = SignIn();
            List<string> infos = Infos(plugin);

            Assert.True(plugin.MakeCall("0049301200491"));

            // The info is "caller|called", so StartsWith checks the own number and EndsWith checks
            // the dialled one.
            Assert.StartsWith("300490", infos.Single());
            Assert.EndsWith("|301200491", infos.Single());
        }

        [Fact]
        public void CallsArePlacedAndAnsweredWithoutACountryCode()
        {
            // With no country code, only the leading '+' is dropped from placed and consultation
            // numbers, and an incoming caller is reported exactly as the server sent it.
            CountryCode = "";
            ILinePlugin plugin = SignIn();
            List<string> infos = Infos(plugin);

            CallConnected(plugin, "+4930777");
            Assert.EndsWith("|4930777", infos.Single());
            Assert.True(plugin.RequestTransferCallConsultative("+4930999"));
            Assert.EndsWith("|4930999", infos.Last());
            // All calls are ended first, so the incoming session below is the only call and not a
            // second one.
            plugin.DropAllCalls();

            Assert.True(UccServer.RaiseIncomingSession("alice", "sip:+4930555@example.org"));
            Assert.StartsWith("sip:+4930555|", infos.Last());
            Assert.True(plugin.AnswerCall());
            Assert.StartsWith("sip:+4930555|", infos.Last());
        }

        [Fact]
        public void AnsweredCallLosesOnlyTheLeadingCountryCode()
        {
            SipUrl = "sip:0049300490";
            ILinePlugin plugin = SignIn();
            List<string> infos = Infos(plugin);
            // The caller arrives without a "sip:" prefix. Answering must strip both its host and
            // its leading "0049", giving "301200491", while the own URL yields "300490".
            Assert.True(UccServer.RaiseIncomingSession("alice", "0049301200491@example.org"));

            Assert.True(plugin.AnswerCall());

            Assert.StartsWith("301200491|300490", infos.Last());
        }

        [Fact]
        public void AnsweredCallReportsTheCalledPartyWithoutItsHost()
        {
            SipUrl = "sip:alice@example.org";
            ILinePlugin plugin = SignIn();
            List<string> infos = Infos(plugin);
            Assert.True(UccServer.RaiseIncomingSession("alice", "sip:+4930555@example.org"));

            Assert.True(plugin.AnswerCall());

            // The called party is the own SIP URL without "sip:" and without the host. The caller
            // keeps "sip:+", because "+4930555" does not begin with "0049".
            Assert.Equal("sip:+4930555|alice", infos.Last());
        }
    }
}
