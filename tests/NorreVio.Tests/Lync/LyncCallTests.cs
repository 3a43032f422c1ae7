/*
 * Drives each Lync plug-in through a LyncTestHost, which loads it from its registry entry,
 * subscribes to its events and signs in a test Lync client. Each test acts on the client or on the
 * plug-in and waits with Client.WaitForEvents. It then checks the call states the plug-in raised
 * (t.States), the reports recorded as strings (t.Events) and the audio modality of the client's
 * conversations. Most tests are theories run against both LyncTestHost.Lync and
 * LyncTestHost.Lync2013, and the shared "Lync client" collection runs them one after another.
 */
using System.Collections.Generic;
using System.Linq;
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Xunit;

namespace NorreVio.Tests.Lync
{
    /// <summary>
    /// Calls through both Lync plug-ins: incoming, placed, dropped and transferred.
    /// </summary>
    [Collection("Lync client")]
    public class LyncCallTests
    {
        /// <summary>
        /// Each InlineData value is a "file|type" pair that LyncTestHost splits to find the
        /// plug-in's assembly in bin/ and its class.
        /// </summary>
        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void IncomingCallIsOfferedConnectedAndDisconnected(string plugin)
        {
            var t = new LyncTestHost(plugin);
            Conversation call = t.AnsweredCall();
            // AnsweredCall has already rung in from tel:+4930123 and answered through the plug-in,
            // so ending the conversation from the client side must add the third state.
            call.End();
            t.Client.WaitForEvents();

            // The whole list is compared, so an extra or repeated state, such as a second
            // Connected, fails the test.
            Assert.Equal(new List<LineCallState> { LineCallState.Offering, LineCallState.Connected, LineCallState.Disconnected }, t.States);
            // An entry starting with "info +4930123" shows the caller reported without its "tel:"
            // prefix.
            Assert.Contains(t.Events, e => e.StartsWith("info +4930123"));
        }

        [Theory, InlineData("tel:+4930123", "+4930123", false), InlineData("sip:hotel@example.com", "sip:hotel@example.com", true)]
        public void ConnectedCallerInfoReplacesOnlyPhoneNumberCallers(string caller, string reported, bool kept)
        {
            var t = new LyncTestHost(LyncTestHost.Lync);
            // The call is rung in directly, not through AnsweredCall, so that the caller URI can
            // vary.
            t.Client.IncomingAudioCall(caller);
            t.Plugin.AnswerCall();
            t.Client.WaitForEvents();

            // The info raised on Connected carries no called number.
            Assert.Equal(kept, t.Events.Contains("info " + reported + " "));
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void PlacedCallSendsTheExtensionAsToneDigitsOnceConnected(string plugin)
        {
            var t = new LyncTestHost(plugin);
            // The number carries an extension after the dash, and MakeCall must accept it.
            Assert.True(t.Plugin.MakeCall("030 1234-55"));
            t.Client.WaitForEvents();
            AVModality audio = LyncTestHost.Audio(t.LastConversation);
            // While the far end has not answered, no tone digits have gone out.
            Assert.Equal("", audio.AudioChannel.SentDtmf);

            // The plug-in's reaction to the answer is checked right after RemoteAnswer, with no
            // WaitForEvents between.
            audio.RemoteAnswer();

            Assert.Contains(t.Events, e => e.StartsWith("new "));
            // A placed call reports Connected only, with no Offering before it.
            Assert.Equal(new List<LineCallState> { LineCallState.Connected }, t.States);
            // Of "030 1234-55" only the part after the dash, 55, is sent as tone digits.
            Assert.Equal("55", audio.AudioChannel.SentDtmf);
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void DropCallRejectsARingingCall(string plugin)
        {
            var t = new LyncTestHost(plugin);
            // The call is left ringing; the plug-in never answers it.
            Conversation call = t.Client.IncomingAudioCall("tel:+4930123");

            Assert.True(t.Plugin.DropCall());
            t.Client.WaitForEvents();

            // Last() is used because Offering comes before Disconnected in the list.
            Assert.Equal(LineCallState.Disconnected, t.States.Last());
            Assert.Equal(ModalityState.Disconnected, LyncTestHost.Audio(call).State);
            // Once the ringing call is rejected, the line no longer reports busy.
            Assert.False(t.Plugin.LineBusy());
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void DropAllCallsHangsUpAConnectedCall(string plugin)
        {
            var t = new LyncTestHost(plugin);
            t.Plugin.MakeCall("0301234");
            t.Client.WaitForEvents();
            // The far end answers, so DropAllCalls meets a connected call.
            LyncTestHost.Audio(t.LastConversation).RemoteAnswer();

            Assert.True(t.Plugin.DropAllCalls());
            t.Client.WaitForEvents();

            Assert.Equal(LineCallState.Disconnected, t.States.Last());
            Assert.Equal(ModalityState.Disconnected, LyncTestHost.Audio(t.LastConversation).State);
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void BlindTransferHandsTheCallToTheTarget(string plugin)
        {
            var t = new LyncTestHost(plugin);
            Conversation call = t.AnsweredCall();

            Assert.True(t.Plugin.TransferCallBlind("sip:colleague@example.com"));
            t.Client.WaitForEvents();

            // The client's audio modality records the target the plug-in handed the call to.
            Assert.Equal("sip:colleague@example.com", LyncTestHost.Audio(call).TransferredTo);
        }

        [Theory, InlineData(LyncTestHost.Lync), InlineData(LyncTestHost.Lync2013)]
        public void ConsultativeTransferCallsTheTarget(string plugin)
        {
            var t = new LyncTestHost(plugin);
            Conversation call = t.AnsweredCall();

            t.Plugin.RequestTransferCallConsultative("tel:+4930999");
            t.Client.WaitForEvents();

            // The consultation starts a second conversation, which is now the client's last one.
            Conversation consultation = t.LastConversation;
            Assert.NotSame(call, consultation);
            // Nobody answers the consultation here, so it stays Connecting.
            Assert.Equal(ModalityState.Connecting, LyncTestHost.Audio(consultation).State);
            Assert.Contains(t.Events, e => e.StartsWith("new "));
        }

        [Fact]
        public void DropCallEndsTheConsultationCall()
        {
            // Only the 2013 plug-in is tested here.
            var t = new LyncTestHost(LyncTestHost.Lync2013);
            t.AnsweredCall();
            t.Plugin.RequestTransferCallConsultative("tel:+4930999");
            t.Client.WaitForEvents();

            Assert.True(t.Plugin.DropCall());
            t.Client.WaitForEvents();

            // DropCall must end the consultation call, which is LastConversation, not the first
            // answered one.
            Assert.Equal(ModalityState.Disconnected, LyncTestHost.Audio(t.LastConversation).State);
        }
    }
}
