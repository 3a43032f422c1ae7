/*
 * Drives the 2013 Lync plug-in through LyncTestHost and checks the chat events it raises and how
 * it closes a chat; the host subscribes these events only when the plug-in is chat-enabled.
 */
using ALVORIA.PluginInterfaces.Interfaces;
using Microsoft.Lync.Model.Conversation;
using Xunit;

namespace NorreVio.Tests.Lync
{
    /// <summary>
    /// Chats through the Lync 2013 plug-in, which is also a chat plug-in.
    /// </summary>
    [Collection("Lync client")]
    public class LyncChatTests
    {
        [Fact]
        public void IncomingChatIsReportedWithWindowParticipantsAndMessage()
        {
            var t = new LyncTestHost(LyncTestHost.Lync2013);

            t.Client.IncomingInstantMessage("sip:bob@example.com", "Hello");

            // The events arrive in this order, with the own participant before the caller.
            Assert.Equal(new[] { "chat", "window", "participant " + LyncTestHost.Me, "participant sip:bob@example.com", "message sip:bob@example.com Hello" }, t.Events);
        }

        [Fact]
        public void CloseChatEndsTheConversation()
        {
            var t = new LyncTestHost(LyncTestHost.Lync2013);
            Conversation chat = t.Client.IncomingInstantMessage("sip:bob@example.com", "Hello");

            ((IChatPlugin)t.Plugin).CloseChat(chat);
            t.Client.WaitForEvents();

            // Closing terminates the conversation, removes it from the client and reports presence
            // False.
            Assert.Equal(ConversationState.Terminated, chat.State);
            Assert.Empty(t.Client.ConversationManager.Conversations);
            Assert.Contains("presence False", t.Events);
        }
    }
}
