/*
 * Defines what a chat plug-in offers its host: eight events that report new conversations,
 * presence, participant changes, sent messages, notifications, ID changes and window handles, plus
 * methods to close one chat and to check existing conversations. Most callbacks identify a
 * conversation by a plain Object, so the host and each plug-in must agree on its concrete type. A
 * settable ILinePlugin reference links the chat plug-in to a telephony plug-in.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System;

namespace ALVORIA.PluginInterfaces.Interfaces
{
    public delegate void NewConversationEventDelegate(Object conversationObject);
    public delegate void NewConversationObjectEventDelegate(Object conversation);
    public delegate void ConversationPresenceEventDelegate(Object conversationID, bool state);
    public delegate void ConversationParticipantChangedEventDelegate(Object conversationID, string url, string name, bool added, bool isSelf);
    public delegate void PersonSentMessageEventHandler(Object conversationID, string contactUrl, string message);
    public delegate void NotifyChatPluginEventDelegate(IChatPlugin plugin, string msg, bool isError);
    /// <summary>
    /// Unlike the other conversation callbacks, IDs here are strings, giving both the old and the
    /// new value.
    /// </summary>
    public delegate void ConversationIDChangedEventDelegate(string old, string newValue);

    public interface IChatPlugin
    {
        event NewConversationEventDelegate NewChatEvent;
        event NewConversationObjectEventDelegate NewChatObjectEvent; 
        event ConversationPresenceEventDelegate ConversationPresenceEvent;
        event ConversationParticipantChangedEventDelegate ConversationParticipantChangedEvent;
        event PersonSentMessageEventHandler PersonSentMessageEvent;
        event NotifyChatPluginEventDelegate NotifyChatPluginEventDelegate;
        event ConversationIDChangedEventDelegate ConversationIDChangedEvent;
        event ConversationWindowHandleEventDelegate ConversationWindowHandleEvent;

        void CloseChat(Object id);
        void CheckExistingConversations();

        #region Properties
        string ChatPluginName { get; }
        ILinePlugin IlinePluginReference { get; set; }
        #endregion Properties
    }
}
