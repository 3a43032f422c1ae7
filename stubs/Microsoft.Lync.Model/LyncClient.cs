// Stand-in for the client side of the Lync client SDK (namespace Microsoft.Lync.Model): the Lync
// client running on the desktop, its contacts and the signed-in user. The client keeps its own state;
// Start puts a client on the "desktop", ChangeState signs it in or out, and IncomingAudioCall /
// IncomingInstantMessage let a try or a test ring it from outside. As with the real client, a call
// changes the client's state at once, while the notifications of modality changes and the callbacks
// of Begin... calls are raised a moment later, in order, on the client's own event thread;
// WaitForEvents raises the pending ones at once and waits until they are all raised.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Lync.Model
{
    public enum ClientState { Invalid = -1, Uninitialized, SignedOut, SigningIn, SignedIn, SigningOut, ShuttingDown }

    [Flags]
    public enum LyncClientCapabilityTypes { Invalid = -1, None = 0 }

    public enum ContactInformationType { Availability, DisplayName, ContactEndpoints }

    public enum PublishableContactInformationType { Availability }

    public enum ContactAvailability { None = 0, Free = 3500, FreeIdle = 5000, Busy = 6500, BusyIdle = 7500, DoNotDisturb = 9500, Away = 15500 }

    public enum ContactEndpointType { Lync, VoiceMail }

    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message) { }
    }

    public class ClientNotFoundException : LyncClientException
    {
        public ClientNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// The client runs but was not started by the signed-in user.
    /// </summary>
    public class NotStartedByUserException : LyncClientException
    {
        public NotStartedByUserException(string message) : base(message) { }
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        internal ClientStateChangedEventArgs(ClientState oldState, ClientState newState) { OldState = oldState; NewState = newState; }
        public ClientState OldState { get; }
        public ClientState NewState { get; }
    }

    public class LyncClient
    {
        private static LyncClient running;
        private readonly Extensibility.Automation automation;

        private LyncClient(string selfUri, ClientState state)
        {
            State = state;
            ContactManager = new ContactManager();
            Self = new Self(ContactManager.GetContactByUri(selfUri));
            Self.Contact.Information[ContactInformationType.Availability] = ContactAvailability.Free;
            ConversationManager = new Conversation.ConversationManager(this);
            automation = new Extensibility.Automation();
        }

        /// <summary>
        /// Puts a Lync client for selfUri on the desktop in the given state; GetClient returns it.
        /// </summary>
        public static LyncClient Start(string selfUri, ClientState state)
        {
            running = new LyncClient(selfUri, state);
            return running;
        }

        /// <summary>
        /// The client running on the desktop; ClientNotFoundException when none runs.
        /// </summary>
        public static LyncClient GetClient() => GetClient(false);

        public static LyncClient GetClient(bool sideBySide)
        {
            if (running == null)
            {
                throw new ClientNotFoundException("No Lync client is running.");
            }
            return running;
        }

        public ClientState State { get; private set; }
        public bool InSuppressedMode { get; set; }
        public LyncClientCapabilityTypes Capabilities => State == ClientState.ShuttingDown || State == ClientState.Invalid ? LyncClientCapabilityTypes.Invalid : LyncClientCapabilityTypes.None;
        public Conversation.ConversationManager ConversationManager { get; }
        public ContactManager ContactManager { get; }
        public Self Self { get; }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;

        public Extensibility.Automation GetAutomation() => automation;

        /// <summary>
        /// Initializes an uninitialized client, which then waits signed out until the user signs in.
        /// </summary>
        public IAsyncResult BeginInitialize(AsyncCallback callback, object state)
        {
            if (State != ClientState.Uninitialized)
            {
                throw new LyncClientException("The client is already initialized.");
            }
            SetState(ClientState.SignedOut);
            return CompletedResult.Complete(callback, state);
        }

        /// <summary>
        /// Moves the client to newState (the user signs in or out, the client shuts down).
        /// </summary>
        public void ChangeState(ClientState newState)
        {
            SetState(newState);
            WaitForEvents();
        }

        /// <summary>
        /// Has the client raise every notification it has pending, and waits until it has.
        /// </summary>
        public void WaitForEvents() => ClientEvents.Wait();

        private void SetState(ClientState newState)
        {
            ClientStateChangedEventArgs args = new ClientStateChangedEventArgs(State, newState);
            State = newState;
            ClientEvents.Post(() => StateChanged?.Invoke(this, args));
        }

        /// <summary>
        /// A call from fromUri rings: a conversation whose audio is Notified is added, then its
        /// participants join and answering or rejecting becomes possible.
        /// </summary>
        public Conversation.Conversation IncomingAudioCall(string fromUri)
        {
            Conversation.Conversation conversation = ConversationManager.Open(Conversation.ModalityState.Notified, Conversation.ModalityState.Disconnected, fromUri);
            conversation.Audio.AnnounceActions();
            WaitForEvents();
            return conversation;
        }

        /// <summary>
        /// fromUri starts a chat with text: a conversation whose instant messages are Notified is
        /// added, its participants join, it becomes active and the message arrives.
        /// </summary>
        public Conversation.Conversation IncomingInstantMessage(string fromUri, string text)
        {
            Conversation.Conversation conversation = ConversationManager.Open(Conversation.ModalityState.Disconnected, Conversation.ModalityState.Notified, fromUri);
            conversation.Activate();
            conversation.Participants[1].InstantMessage.Receive(text);
            WaitForEvents();
            return conversation;
        }
    }

    public class Contact
    {
        internal readonly Dictionary<ContactInformationType, object> Information = new Dictionary<ContactInformationType, object>();

        internal Contact(string uri)
        {
            Uri = uri;
            Information[ContactInformationType.Availability] = ContactAvailability.None;
            Information[ContactInformationType.DisplayName] = uri;
            Information[ContactInformationType.ContactEndpoints] = new List<object>();
        }

        public string Uri { get; }

        public object GetContactInformation(ContactInformationType type) => Information[type];
    }

    public class ContactEndpoint
    {
        public ContactEndpointType Type { get; set; }
        public string Uri { get; set; }
    }

    public class ContactManager
    {
        private readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The contact for uri (a SIP address or a number); the same uri gives the same contact.
        /// </summary>
        public Contact GetContactByUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                throw new LyncClientException("No contact for an empty uri.");
            }
            if (!contacts.TryGetValue(uri, out Contact contact))
            {
                contact = new Contact(uri);
                contacts[uri] = contact;
            }
            return contact;
        }
    }

    public class Self
    {
        internal Self(Contact contact) { Contact = contact; }

        public Contact Contact { get; }

        /// <summary>
        /// Publishes the signed-in user's information (its availability), which every reader of the
        /// contact then sees.
        /// </summary>
        public IAsyncResult BeginPublishContactInformation(IDictionary<PublishableContactInformationType, object> values, AsyncCallback callback, object state)
        {
            foreach (KeyValuePair<PublishableContactInformationType, object> value in values)
            {
                Contact.Information[(ContactInformationType)Enum.Parse(typeof(ContactInformationType), value.Key.ToString())] = value.Value;
            }
            return CompletedResult.Complete(callback, state);
        }

        public void EndPublishContactInformation(IAsyncResult result) { }
    }

    /// <summary>
    /// The client's event thread: raises the posted notifications one after another, each a moment
    /// (Latency) after it was posted - the time a client needs to carry an operation out - or at once
    /// while someone waits for them.
    /// </summary>
    internal static class ClientEvents
    {
        private static readonly TimeSpan Latency = TimeSpan.FromMilliseconds(300);
        private static readonly BlockingCollection<KeyValuePair<DateTime, Action>> queue = new BlockingCollection<KeyValuePair<DateTime, Action>>();
        private static readonly object gate = new object();
        private static readonly Thread thread = new Thread(Run) { IsBackground = true, Name = "Lync client events" };
        private static int pending;
        private static int waiters;

        static ClientEvents()
        {
            thread.Start();
        }

        internal static void Post(Action notification)
        {
            lock (gate)
            {
                pending++;
            }
            queue.Add(new KeyValuePair<DateTime, Action>(DateTime.UtcNow + Latency, notification));
        }

        internal static void Wait()
        {
            if (Thread.CurrentThread == thread)
            {
                return;
            }
            lock (gate)
            {
                waiters++;
                Monitor.PulseAll(gate);
                while (pending > 0)
                {
                    Monitor.Wait(gate);
                }
                waiters--;
            }
        }

        private static void Run()
        {
            foreach (KeyValuePair<DateTime, Action> notification in queue.GetConsumingEnumerable())
            {
                lock (gate)
                {
                    while (waiters == 0 && DateTime.UtcNow < notification.Key)
                    {
                        Monitor.Wait(gate, notification.Key - DateTime.UtcNow);
                    }
                }
                try
                {
                    notification.Value();
                }
                catch (Exception ex)
                {
                    // A handler's failure ends that notification only, as in the real client.
                    Console.Error.WriteLine(ex);
                }
                lock (gate)
                {
                    pending--;
                    Monitor.PulseAll(gate);
                }
            }
        }
    }

    /// <summary>
    /// The result of an operation that the client carried out when it was begun; its callback is
    /// raised on the event thread.
    /// </summary>
    internal class CompletedResult : IAsyncResult
    {
        private CompletedResult(object state) { AsyncState = state; }

        internal static IAsyncResult Complete(AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(state);
            if (callback != null)
            {
                ClientEvents.Post(() => callback(result));
            }
            return result;
        }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously => true;
        public bool IsCompleted => true;
    }
}
