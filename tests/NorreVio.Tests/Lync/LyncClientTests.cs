/*
 * Checks, for both Lync plug-ins through the Theory data, how each reacts to the client signing in
 * and how it publishes and reads the user's availability. Each case builds a fresh LyncTestHost,
 * whose Events and States lists record what the plug-in reported.
 */
using System.Collections.Generic;
using System.Linq;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Xunit;

namespace NorreVio.Tests.Lync
{
    /// <summary>
    /// The link of both Lync plug-ins with the client: signing in and the user's presence.
    /// </summary>
    [Collection("Lync client")]
    public class LyncClientTests
    {
        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void PluginBecomesReadyWhenTheClientSignsIn(string plugin)
        {
            var t = new LyncTestHost(plugin, ClientState.SignedOut);

            t.Client.ChangeState(ClientState.SignedIn);

            Assert.True(t.Plugin.PluginReady);
            t.Client.IncomingAudioCall("tel:+4930123");
            // Once signed in, an incoming audio call is reported as a single Offering state.
            Assert.Equal(new List<LineCallState> { LineCallState.Offering }, t.States);
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void CallMadeWhileSigningInIsPlacedOnceSignedIn(string plugin)
        {
            var t = new LyncTestHost(plugin, ClientState.SignedOut);
            // While signed out, MakeCall returns false and starts no conversation; signing in then
            // places the call.
            Assert.False(t.Plugin.MakeCall("0301234"));
            Assert.Empty(t.Client.ConversationManager.Conversations);

            t.Client.ChangeState(ClientState.SignedIn);

            Assert.Equal(ModalityState.Connecting, LyncTestHost.Audio(t.LastConversation).State);
            Assert.Contains(t.Events, e => e.StartsWith("new "));
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void PublishedAvailabilityIsReadBack(string plugin)
        {
            var t = new LyncTestHost(plugin);

            t.Plugin.ChangeAvailabilityToBusy();
            // The availability the plug-in sets is read back through GetPresenceInfo for the own
            // SIP address.
            Assert.Equal(PresenceInfoState.Busy, t.Plugin.GetPresenceInfo(LyncTestHost.Me));

            t.Plugin.ChangeAvailabilityToAvailable();
            Assert.Equal(PresenceInfoState.Available, t.Plugin.GetPresenceInfo(LyncTestHost.Me));
            t.Client.WaitForEvents();
        }
    }
}
