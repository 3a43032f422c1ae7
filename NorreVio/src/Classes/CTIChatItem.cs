/*
 * Holds the state of one chat conversation: an opaque conversation object, its participants, a
 * presence flag and the conversation window handle or handles. The setters for the single handle
 * and the presence flag raise their events only when the value actually changes, while the
 * handle-list setter raises its event on every assignment. Messages merges the message
 * dictionaries of all participants into one transcript ordered by tick key. The participant and
 * conversation-ID events are never raised inside the class; callers trigger them through the two
 * Raise methods.
 */
using ALVORIA.CrmDataProvider.PerfectCoding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace NorreVio.Classes
{
    public class CTIChatItem
    {
        #region Пользовательские типы данных
        // Chat events
        public delegate void ChatParticipantEventDelegate(object conversationid, ChatPerson updatedPerson, string propertykey);
        public delegate void ChatConversationPresenceEventDelegate(bool isActive);
        public delegate void ChatConversationIDChangedEventDelegate();
        public delegate void ConversationWindowHandleSetEventDelegate(IntPtr param);
        public delegate void ConversationWindowHandleListSetEventDelegate(List<IntPtr> param);
        #endregion

        #region Пользовательские события
        public event ChatParticipantEventDelegate OnChatParticipantEvent;
        public event ChatConversationPresenceEventDelegate OnChatConversationPresenceEvent;
        public event ChatConversationIDChangedEventDelegate OnChatConversationIDChangedEvent;
        public event ConversationWindowHandleSetEventDelegate OnConversationWindowHandleSetEvent;
        public event ConversationWindowHandleListSetEventDelegate OnConversationWindowHandleListSetEvent;
        #endregion

        #region Поля
        private object _conversationObject;
        private string _id;
        private Boolean _isActive;
        /// <summary>
        /// Exposed without a setter through MyAnonymousHandlers, so callers add to and read from
        /// this same list instance.
        /// </summary>
        private List<object> _anonymousHandlerList = new List<object>();
        private ObservableCollection<ChatPerson> _persons = new ObservableCollection<ChatPerson>();
        /// <summary>
        /// Current Window-Handle of Conversation-Window
        /// </summary>
        private IntPtr _conversationWindowHandle = IntPtr.Zero;
        private List<IntPtr> _conversationWindowHandleList = new List<IntPtr>();
        #endregion

        #region Свойства
        public object ConversationObject
        {
            get { return _conversationObject; }
            set { _conversationObject = value; }
        }
        public List<object> MyAnonymousHandlers
        {
            get { return _anonymousHandlerList; }
        }
        public string Messages
        {
            get
            {
                string content = String.Empty;

                // Flattens every participant's MessageDict into one sequence and sorts it by tick
                // key across all participants, so messages from different people interleave in
                // time order.
                var data = from person in ChatPersons
                           from keyValue in person.MessageDict
                           orderby keyValue.Key
                           select new
                           {
                               Key = keyValue.Key,
                               Value = keyValue.Value,
                               Person = person.ContactName
                           };
                string activePerson;
                string lastPerson = String.Empty;
                activePerson = String.Empty;
                foreach (var msg in data)
                {
                    activePerson = msg.Person;
                    // A header with name and time is written only when the speaker changes.
                    // Example: A at t1 "hi", A at t2 "there", B at t3 "ok" gives a newline, "A
                    // (t1): hi", "there", a blank line, then "B (t3): ok".
                    if (lastPerson != activePerson)
                        content = content + Environment.NewLine + msg.Person + " (" + new DateTime(msg.Key).ToLocalTime().ToString() + "): " + msg.Value + Environment.NewLine;
                    else
                        content = content + msg.Value + Environment.NewLine;
                    lastPerson = activePerson;
                }

                return content;
            }
        }
        public string ConversationID_OBSOLETE
        {
            get
            {
                return _id;
            }
            set
            {
                if (_id != value)
                    _id = value;
            }
        }
        public IntPtr ConversationWindowHandle
        {
            get { return _conversationWindowHandle; }
            set
            {
                // Setting the same handle again does not raise OnConversationWindowHandleSetEvent.
                if (_conversationWindowHandle != value)
                {
                    _conversationWindowHandle = value;
                    if (OnConversationWindowHandleSetEvent != null)
                        OnConversationWindowHandleSetEvent(value);
                }
            }
        }
        public List<IntPtr> ConversationWindowHandleList
        {
            get { return _conversationWindowHandleList; }
            set
            {
                // Unlike the single handle, no change check: the event fires on every assignment,
                // even for the same list or null.
                _conversationWindowHandleList = value;
                if (OnConversationWindowHandleListSetEvent != null)
                    OnConversationWindowHandleListSetEvent(value);
            }
        }
        public Boolean IsActive
        {
            get { return _isActive; }
            set
            {
                // Compares against the getter, so the presence event fires only on a real
                // true/false transition.
                if (value != IsActive)
                {
                    _isActive = value;
                    if (OnChatConversationPresenceEvent != null)
                        OnChatConversationPresenceEvent(value);
                }
            }
        }
        /// <summary>While true, changes of ChatPersons are mirrored to the chat view model.</summary>
        public bool IsChatPersonCacheClean { get; set; } = true;
        public ObservableCollection<ChatPerson> ChatPersons
        {
            get { return _persons; }
            // Any assignment replaces the participant collection with the given value.
            set { _persons = value; }
        }
        #endregion

        #region Методы
        /// <summary>
        /// Does nothing when no handler is attached; otherwise passes ConversationObject as the
        /// conversation argument.
        /// </summary>
        public void RaiseCtiChatParticipantsChanged(ChatPerson c, string propertykey)
        {
            if (OnChatParticipantEvent != null) OnChatParticipantEvent(ConversationObject, c, propertykey);
        }
        public void RaiseCtiConversationID()
        {
            if (OnChatConversationIDChangedEvent != null) OnChatConversationIDChangedEvent();
        }
        #endregion
    }
}
