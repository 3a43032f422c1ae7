// Stand-in for the conversations of the Lync client SDK (namespace Microsoft.Lync.Model.Conversation):
// the client's conversation manager, its conversations with their participants and modalities
// (audio/video, instant messages). Each change of state is kept at once; conversations and
// participants are announced on the calling thread, while the other notifications are posted to the
// client's event thread.
using System;
using System.Collections.Generic;
using AVModality = Microsoft.Lync.Model.Conversation.AudioVideo.AVModality;

namespace Microsoft.Lync.Model.Conversation
{
    /// <summary>
    /// Keeps conversations in memory. Open builds one with an audio and an instant-message
    /// modality, raises ConversationAdded and then ParticipantAdded for self and any remote contact
    /// directly on the calling thread; each participant gets its own instant-message modality
    /// starting in the conversation's instant-message state. Modality.ChangeState stores the new
    /// state first, activates the conversation on Connected, then posts to ClientEvents the state
    /// change, a withdrawal for each lost action and an offer for every action of the new state.
    /// End disconnects each modality not yet disconnected, terminates the conversation and posts
    /// ConversationRemoved only if the manager still listed it.
    /// </summary>
    public enum ConversationState { Inactive, Active, Terminated }

    public enum ConversationAction { End }

    public enum ConversationProperty { Id, InMeetingConversationID, MeetingFriendlyName }

    public enum ParticipantProperty { Name, DisplayName }

    [Flags]
    public enum ModalityTypes { InstantMessage = 1, AudioVideo = 2 }

    public enum ModalityState { Invalid, Disconnected, Connecting, Notified, Connected, Transferring, Forwarding }

    public enum ModalityAction { Connect, Disconnect, Accept, Reject, Retrieve, Resume, HoldAndConsultationTransfer }

    public enum ModalityDisconnectReason { Busy, Decline }

    public enum ModalityProperty { IsActive, Ringing, Active, Held }

    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation conversation) { Conversation = conversation; }
        public Conversation Conversation { get; }
    }

    public class ConversationStateChangedEventArgs : EventArgs
    {
        internal ConversationStateChangedEventArgs(ConversationState oldState, ConversationState newState) { OldState = oldState; NewState = newState; }
        public ConversationState OldState { get; }
        public ConversationState NewState { get; }
        public int StatusCode => 0;
    }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        internal ParticipantCollectionChangedEventArgs(Participant participant) { Participant = participant; }
        public Participant Participant { get; }
        public int StatusCode => 0;
    }

    public class ConversationActionAvailabilityEventArgs : EventArgs
    {
        public ConversationAction Action { get; }
        public bool IsAvailable { get; }
    }

    public class ConversationPropertyChangedEventArgs : EventArgs
    {
        public ConversationProperty Property { get; }
        public object Value { get; }
    }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        internal ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState) { OldState = oldState; NewState = newState; }
        public ModalityState OldState { get; }
        public ModalityState NewState { get; }
        public int StatusCode => 0;
    }

    public class ModalityActionAvailabilityChangedEventArgs : EventArgs
    {
        internal ModalityActionAvailabilityChangedEventArgs(ModalityAction action, bool isAvailable) { Action = action; IsAvailable = isAvailable; }
        public ModalityAction Action { get; }
        public bool IsAvailable { get; }
    }

    public class MessageSentEventArgs : EventArgs
    {
        internal MessageSentEventArgs(string text) { Text = text; }
        public string Text { get; }
    }

    public class ConversationManager
    {
        private readonly LyncClient client;

        internal ConversationManager(LyncClient client) { this.client = client; }

        public IList<Conversation> Conversations { get; } = new List<Conversation>();

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;
        public event EventHandler<ConversationManagerEventArgs> ConversationRemoved;

        /// <summary>
        /// A new conversation of the signed-in user alone; participants are added to it.
        /// </summary>
        public Conversation AddConversation() => Open(ModalityState.Disconnected, ModalityState.Disconnected, null);

        /// <summary>
        /// Adds a conversation with its modalities in the given states and announces it; then self
        /// and the remote party (if any) join it.
        /// </summary>
        internal Conversation Open(ModalityState audio, ModalityState instantMessage, string remoteUri)
        {
            Conversation conversation = new Conversation(this, audio, instantMessage);
            Conversations.Add(conversation);
            ConversationAdded?.Invoke(this, new ConversationManagerEventArgs(conversation));
            conversation.Join(client.Self.Contact, true);
            if (remoteUri != null)
            {
                conversation.Join(client.ContactManager.GetContactByUri(remoteUri), false);
            }
            return conversation;
        }

        internal void Remove(Conversation conversation)
        {
            if (Conversations.Remove(conversation))
            {
                ClientEvents.Post(() => ConversationRemoved?.Invoke(this, new ConversationManagerEventArgs(conversation)));
            }
        }
    }

    public class Conversation : Microsoft.Lync.Model.Internal.UCWBase
    {
        private readonly ConversationManager manager;

        internal Conversation(ConversationManager manager, ModalityState audio, ModalityState instantMessage)
        {
            this.manager = manager;
            Audio = new AVModality(this, audio);
            Modalities = new Dictionary<ModalityTypes, Modality>
            {
                { ModalityTypes.AudioVideo, Audio },
                { ModalityTypes.InstantMessage, new InstantMessageModality(this, null, instantMessage) },
            };
            Properties = new Dictionary<ConversationProperty, object> { { ConversationProperty.Id, Guid.NewGuid().ToString() } };
            Window = new Extensibility.ConversationWindow(this);
        }

        internal AVModality Audio { get; }

        internal Extensibility.ConversationWindow Window { get; }

        public ConversationState State { get; private set; } = ConversationState.Inactive;
        public IList<Participant> Participants { get; } = new List<Participant>();
        public IDictionary<ModalityTypes, Modality> Modalities { get; }
        public IDictionary<ConversationProperty, object> Properties { get; }

        public event EventHandler<ConversationStateChangedEventArgs> StateChanged;
        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;
        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantRemoved;
        public event EventHandler<ConversationActionAvailabilityEventArgs> ActionAvailabilityChanged;
        public event EventHandler<ConversationPropertyChangedEventArgs> PropertyChanged;

        public Participant AddParticipant(Contact contact) => Join(contact, false);

        /// <summary>
        /// Ends the conversation (either side hangs up or closes it): its modalities disconnect, it
        /// is terminated and leaves the conversation manager.
        /// </summary>
        public void End()
        {
            foreach (Modality modality in Modalities.Values)
            {
                if (modality.State != ModalityState.Disconnected)
                {
                    modality.ChangeState(ModalityState.Disconnected);
                }
            }
            ChangeState(ConversationState.Terminated);
            manager.Remove(this);
        }

        internal Participant Join(Contact contact, bool isSelf)
        {
            Participant participant = new Participant(this, contact, isSelf);
            Participants.Add(participant);
            ParticipantAdded?.Invoke(this, new ParticipantCollectionChangedEventArgs(participant));
            return participant;
        }

        internal void Activate()
        {
            if (State == ConversationState.Inactive)
            {
                ChangeState(ConversationState.Active);
            }
        }

        private void ChangeState(ConversationState newState)
        {
            ConversationStateChangedEventArgs args = new ConversationStateChangedEventArgs(State, newState);
            State = newState;
            ClientEvents.Post(() => StateChanged?.Invoke(this, args));
        }
    }

    public class Participant
    {
        internal Participant(Conversation conversation, Contact contact, bool isSelf)
        {
            Conversation = conversation;
            Contact = contact;
            IsSelf = isSelf;
            object name = contact.GetContactInformation(ContactInformationType.DisplayName);
            Properties = new Dictionary<ParticipantProperty, object> { { ParticipantProperty.Name, name }, { ParticipantProperty.DisplayName, name } };
            InstantMessage = new InstantMessageModality(conversation, this, conversation.Modalities[ModalityTypes.InstantMessage].State);
            Modalities = new Dictionary<ModalityTypes, Modality> { { ModalityTypes.InstantMessage, InstantMessage } };
        }

        internal InstantMessageModality InstantMessage { get; }

        public Conversation Conversation { get; }
        public Contact Contact { get; }
        public bool IsSelf { get; }
        public IDictionary<ParticipantProperty, object> Properties { get; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; }
    }

    public class Modality
    {
        internal Modality(Conversation conversation, Participant participant, ModalityState state)
        {
            Conversation = conversation;
            Participant = participant;
            State = state;
        }

        public ModalityState State { get; private set; }
        public Conversation Conversation { get; }
        public Participant Participant { get; }
        public IDictionary<ModalityProperty, object> Properties { get; } = new Dictionary<ModalityProperty, object>();

        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;
        public event EventHandler<ModalityActionAvailabilityChangedEventArgs> ActionAvailabilityChanged;

        public bool CanInvoke(ModalityAction action) => Array.IndexOf(ActionsIn(State), action) >= 0;

        /// <summary>
        /// The actions the modality offers in a state.
        /// </summary>
        internal virtual ModalityAction[] ActionsIn(ModalityState state) => new ModalityAction[0];

        /// <summary>
        /// Moves to newState: a connecting modality makes its conversation active, the change is
        /// raised, the actions of the old state that are gone are withdrawn and those of the new
        /// state are offered.
        /// </summary>
        internal void ChangeState(ModalityState newState)
        {
            ModalityStateChangedEventArgs args = new ModalityStateChangedEventArgs(State, newState);
            ModalityAction[] before = ActionsIn(State);
            State = newState;
            if (newState == ModalityState.Connected)
            {
                Conversation.Activate();
            }
            ClientEvents.Post(() => ModalityStateChanged?.Invoke(this, args));
            foreach (ModalityAction action in before)
            {
                if (!CanInvoke(action))
                {
                    PostAction(action, false);
                }
            }
            AnnounceActions();
        }

        internal void AnnounceActions()
        {
            foreach (ModalityAction action in ActionsIn(State))
            {
                PostAction(action, true);
            }
        }

        private void PostAction(ModalityAction action, bool isAvailable)
        {
            ModalityActionAvailabilityChangedEventArgs args = new ModalityActionAvailabilityChangedEventArgs(action, isAvailable);
            ClientEvents.Post(() => ActionAvailabilityChanged?.Invoke(this, args));
        }
    }

    public class InstantMessageModality : Modality
    {
        internal InstantMessageModality(Conversation conversation, Participant participant, ModalityState state) : base(conversation, participant, state) { }

        /// <summary>
        /// Raised on a participant's modality for each message that participant sends.
        /// </summary>
        public event EventHandler<MessageSentEventArgs> InstantMessageReceived;

        internal void Receive(string text) => ClientEvents.Post(() => InstantMessageReceived?.Invoke(this, new MessageSentEventArgs(text)));
    }
}
