/*
 * Wraps one Lync conversation and its window as a bindable model. It tracks participant names and
 * the first remote contact URI, collects instant messages into a ChatMessage list, and raises
 * PropertyChanged so a view can show title, contact name, transcript and blink state. Nothing is
 * tracked until AttachHandlers is called with the conversation. Adding a participant then
 * subscribes the incoming handler (others) or the outgoing handler (local user) to that
 * participant's instant-message modality, and removing one unsubscribes both. DetachHandlers
 * removes only the conversation-level handlers and must get the same conversation. Every Lync
 * event handler here catches its exceptions and writes them to the debug log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using System.Linq;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.Lync.Model.Extensibility;
using NorreVio.Controller;
using System.Runtime.InteropServices;
using CTIWPFControls;

namespace CTIWPFControls.Model
{
    /// <summary>
    /// Represents one single conversation in a conversation window
    /// </summary>
    public class MyConversation : INotifyPropertyChanged
    {
        public delegate void SignalParticipantInfoEventHandler(MyConversation source, Participant participant);
        public delegate void SignalFlashHandler(MyConversation source, string msq);

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no listener is attached; callers pass the property name as a literal
        /// string.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event SignalParticipantInfoEventHandler SignalParticipantInfoEvent;
        public event SignalFlashHandler FlashEvent;

        private string _contactsName = string.Empty;

        /// <summary>
        /// Holds names of remote participants and of the local user, since the self branch of
        /// participantAddedHandler adds its name too; each name is stored once.
        /// </summary>
        private List<string> _contactsNames = new List<string>();

        private string _conversationID = string.Empty;

        private string _conversationTitle = string.Empty;

        /// <summary>
        /// Constructor arguments, returned by GetConversation and GetConversationWindow; both stay
        /// null when the parameterless constructor is used.
        /// </summary>
        private Conversation _conversation;
        private ConversationWindow _conversationWindow;
        /// <summary>
        /// Overwritten by each participant add or remove, so it only holds the modality touched
        /// last, not one per participant.
        /// </summary>
        private InstantMessageModality _instMode;

        /// <summary>
        /// Appended to by both message handlers in arrival order; ConversationChat reads this list
        /// to build the transcript.
        /// </summary>
        public List<ChatMessage> _conversationChatDict = new List<ChatMessage>();

        public MyConversation()
        {
            // Every instance gets a new Guid, including those built through the two-argument
            // constructor, which chains here.
            ChatIDGuid = Guid.NewGuid();
        }

        public MyConversation(Conversation conversation, ConversationWindow cw)
            : this()
        {
            this._conversation = conversation;
            this._conversationWindow = cw;

            object conversationTitle = null;

            // Takes the meeting's friendly name as the initial title when the conversation has
            // one; a non-string value yields a null title.
            if (conversation.Properties.TryGetValue(ConversationProperty.MeetingFriendlyName, out conversationTitle))
            {
                this.ConversationTitle = conversationTitle as string;
            }
        }

        /// <summary>
        /// Must run before participants join, otherwise the participant handlers never subscribe to
        /// any message events.
        /// </summary>
        internal void AttachHandlers(Conversation conv)
        {
            conv.ParticipantAdded += this.participantAddedHandler;

            conv.ParticipantRemoved += this.participantRemovedHandler;

            conv.PropertyChanged += this.conversationPropertyChangedHandler;
        }

        /// <summary>
        /// Removes only the conversation-level handlers; subscriptions made on participant
        /// modalities stay until participantRemovedHandler runs.
        /// </summary>
        internal void DetachHandlers(Conversation conv)
        {
            conv.ParticipantAdded -= this.participantAddedHandler;

            conv.ParticipantRemoved -= this.participantRemovedHandler;

            conv.PropertyChanged -= this.conversationPropertyChangedHandler;
        }

        private bool _mustBlink = false;

        /// <summary>
        /// Set true by an incoming message and false by an outgoing one; every set raises
        /// PropertyChanged, even when the value is unchanged.
        /// </summary>
        public bool MustBlink
        {
            get { return this._mustBlink; }
            set
            {
                this._mustBlink = value;
                this.OnPropertyChanged("MustBlink");
            }
        }

        private Guid _chatIDGuid;

        public Guid ChatIDGuid
        {
            get { return _chatIDGuid; }
            set { _chatIDGuid = value; }
        }


        private bool _ignoreAttention = false;

        public bool IgnoreAttention
        {
            get { return _ignoreAttention; }
            set { _ignoreAttention = value; }
        }


        /// <summary>
        /// With fewer than three names, returns the first that differs from MyName, e.g.
        /// ["Me","Anna"] with MyName "Me" gives "Anna"; if none differs, it falls back to the value
        /// last set here. With three or more, it returns a group label plus the count, which
        /// includes the local user.
        /// </summary>
        public string ContactsName
        {
            get
            {
                if (this._contactsNames.Count < 3)
                {
                    foreach (var item in this._contactsNames)
                    {
                        // When MyName is null, no name equals it, so the first entry is returned.
                        if (!item.Equals(this.MyName))
                        {
                            return item;
                        }
                    }
                    return this._contactsName;
                }
                else
                {
                    return "X{Group chat}X " + _contactsNames.Count;
                }
            }
            set
            {
                this._contactsName = value;
                this.OnPropertyChanged("ContactsName");
            }
        }

        public List<string> ContactsNames
        {
            get
            {
                return this._contactsNames;
            }
            set
            {
                this._contactsNames = value;
                this.OnPropertyChanged("ContactsNames");
            }
        }

        public string ConversationID
        {
            get { return this._conversationID; }
            set
            {
                this._conversationID = value;
                this.OnPropertyChanged("ConversationID");
            }
        }
        public string ConversationTitle
        {
            get { return this._conversationTitle; }
            set
            {
                this._conversationTitle = value;
                this.OnPropertyChanged("ConversationTitle");
            }
        }



        public List<ChatMessage> ConversationChatDict
        {
            get
            {
                return this._conversationChatDict;
            }
            set
            {
                this._conversationChatDict = value;
                this.OnPropertyChanged("ConversationChatDict");
            }
        }

        private string _conversationChat = string.Empty;

        public string ConversationChat
        {
            get
            {
                // A null list returns whatever was last stored or set; an empty list returns an
                // empty string without touching the stored value.
                if (this._conversationChatDict != null)
                {
                    if (this._conversationChatDict == null || this._conversationChatDict.Count == 0)
                    {
                        return string.Empty;
                    }
                    else
                    {
                        string ret = string.Empty;
                        string sender = string.Empty;

                        for (int i = 0; i < this._conversationChatDict.Count; i++)
                        {
                            ChatMessage mes = this._conversationChatDict.ElementAt(i);
                            // ret is empty only before the first message, since every appended
                            // block starts with the sender and a colon.
                            if (string.IsNullOrEmpty(ret))
                            {
                                ret = mes.Sender + ": " + Environment.NewLine + "\t" + mes.Message;
                                sender = mes.Sender;
                            }
                            else
                            {
                                // Consecutive messages from one sender share a header. For A "hi",
                                // A "there", B "yo" the result is "A: ", a line break, then tab
                                // "hi", tab "there", a blank line, "B: ", a line break, tab "yo",
                                // each message ending in its own line break.
                                if (mes.Sender.Equals(sender))
                                {
                                    ret += "\t" + mes.Message;
                                }
                                else
                                {
                                    ret += Environment.NewLine + mes.Sender + ": " + Environment.NewLine + "\t" + mes.Message;
                                    sender = mes.Sender;
                                }
                            }
                        }
                        // The built text is cached, so a value set through the setter is
                        // overwritten the next time the getter reads a non-empty list.
                        this._conversationChat = ret;
                    }
                }
                return this._conversationChat;
            }
            set
            {
                this._conversationChat = value;
                this.OnPropertyChanged("ConversationChat");
            }
        }

        private bool _isOutgoing = true;

        /// <summary>
        /// Defaults to true and raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool IsOutgoing
        {
            get { return this._isOutgoing; }
            set
            {
                if (this._isOutgoing != value)
                {
                    this._isOutgoing = value;
                    this.OnPropertyChanged("IsOutgoing");
                }
            }
        }

        private bool _undockedOnPurpose = false;

        public bool UndockedOnPurpose
        {
            get { return this._undockedOnPurpose; }
            set { this._undockedOnPurpose = value; }
        }

        private string _contactsUri = string.Empty;

        public string ContactsUri
        {
            get
            {
                return this._contactsUri;
            }
            set
            {
                this._contactsUri = value;
                this.OnPropertyChanged("ContactsUri");
            }
        }


        private string _myName;

        public string MyName
        {
            get { return _myName; }
            set { _myName = value; }
        }

        private string _myUri;

        public string MyUri
        {
            get { return _myUri; }
            set { _myUri = value; }
        }


        private void participantRemovedHandler(object sender, Microsoft.Lync.Model.Conversation.ParticipantCollectionChangedEventArgs e)
        {
            try
            {
                string contactsName = string.Empty;

                try
                {
                    // Name removal sits in its own try with an empty catch, so a failed lookup
                    // still lets the modality unsubscribe below run.
                    if (e.Participant.Properties.ContainsKey(ParticipantProperty.Name))
                    {
                        contactsName = (e.Participant.Properties[ParticipantProperty.Name] as string);
                        if (this._contactsNames != null && this._contactsNames.Contains(contactsName))
                        {
                            this._contactsNames.Remove(contactsName);
                            // Raises only ContactsName; ContactsNames bindings are not notified of
                            // the removal.
                            this.OnPropertyChanged("ContactsName");
                        }
                    }
                }
                catch
                {

                }

                if ((sender as Conversation).Modalities.ContainsKey(ModalityTypes.InstantMessage))
                {
                    this._instMode = e.Participant.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality;
                    if (this._instMode != null)
                    {
                        // Both handlers are removed because this participant may have been
                        // subscribed as self (outgoing) or as a remote party (incoming); removing
                        // a handler that was never added has no effect.
                        this._instMode.InstantMessageReceived -= new EventHandler<Microsoft.Lync.Model.Conversation.MessageSentEventArgs>(this.incomingInstantMessageHandler);
                        this._instMode.InstantMessageReceived -= new EventHandler<Microsoft.Lync.Model.Conversation.MessageSentEventArgs>(this.outgoingInstantMessageHandler);
                    }
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("exception in ConversationChatter.PollConversationTheEventHandler: " + ex.Message, ex.StackTrace);
            }
        }

        private void participantAddedHandler(object sender, Microsoft.Lync.Model.Conversation.ParticipantCollectionChangedEventArgs e)
        {
            try
            {
                // A negative status code marks a failed add, which is ignored entirely.
                if (e.StatusCode < 0)
                {
                    return;
                }

                if (!e.Participant.IsSelf)
                {
                    string contactsName = string.Empty;
                    string contactsUri = string.Empty;

                    if (e.Participant.Contact != null)
                    {
                        contactsUri = e.Participant.Contact.Uri;
                        // Only the first remote participant with a non-empty URI sets ContactsUri;
                        // later participants never replace it.
                        if (!string.IsNullOrEmpty(contactsUri) && string.IsNullOrEmpty(this.ContactsUri))
                        {
                            this.ContactsUri = contactsUri;
                        }
                    }

                    if (e.Participant.Properties.ContainsKey(ParticipantProperty.Name))
                    {
                        contactsName = (e.Participant.Properties[ParticipantProperty.Name] as string);
                        // The name is added once, and both ContactsName and ContactsNames are
                        // notified because the derived display name may change.
                        if (!this._contactsNames.Contains(contactsName))
                        {
                            this._contactsNames.Add(contactsName);
                            this.OnPropertyChanged("ContactsName");
                            this.OnPropertyChanged("ContactsNames");
                        }

                    }

                    if ((sender as Conversation).Modalities.ContainsKey(ModalityTypes.InstantMessage))
                    {
                        this._instMode = e.Participant.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality;
                        if (this._instMode != null)
                        {
                            // InstantMessageReceived on a remote participant's modality carries
                            // that participant's messages, so these feed the incoming handler.
                            this._instMode.InstantMessageReceived += new EventHandler<Microsoft.Lync.Model.Conversation.MessageSentEventArgs>(this.incomingInstantMessageHandler);
                        }
                    }
                }
                else if (e.Participant.IsSelf)
                {
                    if ((sender as Conversation).Modalities.ContainsKey(ModalityTypes.InstantMessage))
                    {
                        this._instMode = e.Participant.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality;
                        if (this._instMode != null)
                        {
                            // The local user's own modality carries what the user sends, so it
                            // feeds the outgoing handler instead.
                            this._instMode.InstantMessageReceived += new EventHandler<Microsoft.Lync.Model.Conversation.MessageSentEventArgs>(this.outgoingInstantMessageHandler);
                        }
                    }

                    if (e.Participant.Properties.ContainsKey(ParticipantProperty.Name))
                    {
                        string myName = string.Empty;
                        myName = (e.Participant.Properties[ParticipantProperty.Name] as string);
                        // The local user's name also goes into the list, which is why ContactsName
                        // skips MyName and the group count includes the user.
                        if (!this._contactsNames.Contains(myName))
                        {
                            this._contactsNames.Add(myName);
                            this.OnPropertyChanged("ContactsName");
                            this.OnPropertyChanged("ContactsNames");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("exception in ConversationChatter.PollConversationTheEventHandler: " + ex.Message, ex.StackTrace);
            }
        }

        private void incomingInstantMessageHandler(object sender, Microsoft.Lync.Model.Conversation.MessageSentEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    var hmtlText = e.Text;
                    // The sender's display name comes from the modality raising the event, that
                    // is, from the participant it was subscribed on.
                    string contactsName = ((sender as Modality).Participant.Contact.GetContactInformation(ContactInformationType.DisplayName)).ToString();
                    if (!string.IsNullOrEmpty(hmtlText))
                    {
                        // Each message is made to end in a line break, so entries in the joined
                        // transcript stay on separate lines.
                        if (!hmtlText.EndsWith(Environment.NewLine))
                        {
                            hmtlText += Environment.NewLine;
                        }

                        this._conversationChatDict.Add(new ChatMessage(contactsName, hmtlText));
                        // Only incoming text turns blinking on; IgnoreAttention is set for both
                        // directions.
                        this.MustBlink = true;
                        this.IgnoreAttention = true;
                    }
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("exception in ConversationChatter.incomingMessage: " + ex.Message, ex.StackTrace);
            }
        }

        private void outgoingInstantMessageHandler(object sender, Microsoft.Lync.Model.Conversation.MessageSentEventArgs e)
        {
            try
            {
                if (e != null)
                {
                    var htmlText = e.Text;
                    string contactsName = ((sender as Modality).Participant.Contact.GetContactInformation(ContactInformationType.DisplayName)).ToString();
                    if (!string.IsNullOrEmpty(htmlText))
                    {
                        if (!htmlText.EndsWith(Environment.NewLine))
                        {
                            htmlText += Environment.NewLine;
                        }

                        this._conversationChatDict.Add(new ChatMessage(contactsName, htmlText));

                        // Sending a message turns blinking off.
                        this.MustBlink = false;

                        this.IgnoreAttention = true;
                    }
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("exception in ConversationChatter.outgoingMessage: " + ex.Message, ex.StackTrace);
            }
        }
        internal Conversation GetConversation()
        {
            return this._conversation;
        }

        internal ConversationWindow GetConversationWindow()
        {
            return this._conversationWindow;
        }

        private void conversationPropertyChangedHandler(object sender, ConversationPropertyChangedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                var val = e.Value;
                string ret = string.Empty;

                if (val != null)
                {
                    ret = val.ToString();
                }

                // Every conversation property change is logged with its value before the two cases
                // below are checked.
                UIController.Instance.DebugMsgForce("ConversationPropertyHandler: " + e.Property.ToString() + ": " + ret, null);

                // Properties are matched by enum name text; a null value for a matched property
                // throws in ToString, which the catch only logs.
                if (e.Property.ToString() == "ConversationIdProperty")
                {
                    this.ConversationID = e.Value.ToString();
                }

                if (e.Property.ToString() == "MeetingFriendlyName")
                {
                    this.ConversationTitle = e.Value.ToString();
                }
            }
            catch (Exception ex)
            {
                UIController.Instance.DebugMsgForce("in EVENT_MainWindow_ConversationPropertyChanged: " + ex.Message, ex.StackTrace);
            }
        }
    }
}
