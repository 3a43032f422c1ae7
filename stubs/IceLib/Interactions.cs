// Stand-in for IceLib's interactions part: the manager that places calls, the user queue that
// reports its interactions (added, changed, removed) and the call interaction itself.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ININ.IceLib.Connection;

namespace ININ.IceLib.Interactions
{
    public enum InteractionType { Call }

    public enum InteractionDirection { Incoming, Outgoing }

    public enum InteractionState { Offering, Alerting, Proceeding, Connected, Disconnected, Finished, Wrapup }

    [Flags]
    public enum InteractionCapabilities { None = 0, Disconnect = 1 }

    public enum QueueType { User }

    public enum CallMadeStage { Dialing }

    /// <summary>Names of the interaction attributes: "Eic_" and the Interaction property that holds it.</summary>
    public static class InteractionAttributeName
    {
        public const string Capabilities = "Eic_Capabilities";
        public const string State = "Eic_State";
        public const string Muted = "Eic_Muted";
        public const string Recorders = "Eic_Recorders";
        public const string SupervisorRecorders = "Eic_SupervisorRecorders";
        public const string Monitors = "Eic_Monitors";
        public const string SupervisorMonitors = "Eic_SupervisorMonitors";
        public const string Private = "Eic_Private";
        public const string ConferenceId = "Eic_ConferenceId";
        public const string WorkgroupQueueDisplayName = "Eic_WorkgroupQueueDisplayName";
        public const string InitiationTime = "Eic_InitiationTime";
        public const string DisconnectionTime = "Eic_DisconnectionTime";
        public const string RemoteName = "Eic_RemoteName";
        public const string InteractionId = "Eic_InteractionId";
        public const string RemoteId = "Eic_RemoteId";
        public const string LineQueueName = "Eic_LineQueueName";
        public const string LineName = "Eic_LineName";
        public const string Direction = "Eic_Direction";
        public const string LocalName = "Eic_LocalName";
        public const string LocalId = "Eic_LocalId";
        public const string InteractionType = "Eic_InteractionType";
    }

    public class InteractionId
    {
        internal InteractionId(long id) { Id = id; }
        public long Id { get; }
        public override string ToString() => Id.ToString();
    }

    public class QueueId
    {
        public QueueId(QueueType queueType, string queueName)
        {
            QueueType = queueType;
            QueueName = queueName;
        }

        public QueueType QueueType { get; }
        public string QueueName { get; }
    }

    public class Interaction
    {
        private readonly DateTime initiated = DateTime.Now;
        private DateTime? disconnected;

        internal Interaction(long id, InteractionDirection direction, string userId, string remoteId, string remoteName, InteractionState state)
        {
            InteractionId = new InteractionId(id);
            Direction = direction;
            UserId = userId;
            LocalId = userId;
            LocalName = userId;
            RemoteId = remoteId;
            RemoteName = remoteName;
            State = state;
        }

        internal string UserId { get; }
        public InteractionId InteractionId { get; }
        public InteractionType InteractionType => InteractionType.Call;
        public InteractionDirection Direction { get; }
        public string LocalId { get; }
        public string LocalName { get; }
        public string RemoteId { get; }
        public string RemoteName { get; }
        public string LineName => "user queue " + UserId;
        /// <summary>
        /// Fixed values in this stub. IceLib reads WorkgroupQueueDisplayName and ConferenceId from
        /// the interaction's attributes.
        /// </summary>
        public string WorkgroupQueueDisplayName => "";
        public long ConferenceId => 0;
        public InteractionState State { get; private set; }
        public string StateDescription => State.ToString();
        public InteractionCapabilities Capabilities => State == InteractionState.Disconnected ? InteractionCapabilities.None : InteractionCapabilities.Disconnect;
        public TimeSpan Duration => (disconnected ?? DateTime.Now) - initiated;

        internal void SetState(InteractionState state)
        {
            State = state;
            StandInServer.Changed(this, InteractionAttributeName.State);
        }

        /// <summary>Hangs up: the interaction is disconnected and leaves the user queue.</summary>
        public void Disconnect()
        {
            if (State == InteractionState.Disconnected)
                return;
            disconnected = DateTime.Now;
            SetState(InteractionState.Disconnected);
            StandInServer.Remove(this);
        }
    }

    public class InteractionEventArgs : EventArgs
    {
        public InteractionEventArgs(Interaction interaction) { Interaction = interaction; }
        public Interaction Interaction { get; }
    }

    public class InteractionAttributesEventArgs : InteractionEventArgs
    {
        public InteractionAttributesEventArgs(Interaction interaction, IList<string> names) : base(interaction)
        {
            InteractionAttributeNames = new ReadOnlyCollection<string>(names);
        }

        public ReadOnlyCollection<string> InteractionAttributeNames { get; }
    }

    public class InteractionCompletedEventArgs : AsyncCompletedEventArgs
    {
        public InteractionCompletedEventArgs(Interaction interaction, Exception error, object userState) : base(error, false, userState)
        {
            Interaction = interaction;
        }

        public Interaction Interaction { get; }
    }

    public class CallInteractionParameters
    {
        public CallInteractionParameters(string target, string accountCode, CallMadeStage stage)
        {
            Target = target;
        }

        public string Target { get; }
    }

    public class InteractionsManager
    {
        private InteractionsManager(Session session) { Session = session; }

        internal Session Session { get; }

        public static InteractionsManager GetInstance(Session session)
        {
            return session.interactionsManager ?? (session.interactionsManager = new InteractionsManager(session));
        }

        /// <summary>Places a call from the session's user; completes before it returns.</summary>
        public void MakeCallAsync(CallInteractionParameters parameters, EventHandler<InteractionCompletedEventArgs> completed, object userState)
        {
            Interaction interaction = null;
            Exception error = null;
            if (Session.ConnectionState != ConnectionState.Up)
                error = new InvalidOperationException("session is not connected");
            else if (string.IsNullOrEmpty(parameters.Target))
                error = new ArgumentException("no number to call");
            else
                interaction = StandInServer.Place(Session.UserId, parameters.Target);
            completed?.Invoke(this, new InteractionCompletedEventArgs(interaction, error, userState));
        }
    }

    /// <summary>Watches a queue: reports its interactions and the changes of the watched attributes.</summary>
    public class InteractionQueue
    {
        private readonly InteractionsManager manager;
        private string[] attributes = new string[0];

        public InteractionQueue(InteractionsManager manager, QueueId queueId)
        {
            this.manager = manager;
            QueueId = queueId;
        }

        public QueueId QueueId { get; }

        public event EventHandler<InteractionAttributesEventArgs> InteractionAdded;
        public event EventHandler<InteractionAttributesEventArgs> InteractionChanged;
        public event EventHandler<InteractionEventArgs> InteractionRemoved;

        public void StartWatchingAsync(string[] attributeNames, AsyncCompletedEventHandler completed, object userState)
        {
            Exception error = null;
            if (manager.Session.ConnectionState != ConnectionState.Up)
                error = new InvalidOperationException("session is not connected");
            else
            {
                attributes = attributeNames ?? new string[0];
                StandInServer.Watch(this, true);
                foreach (var interaction in StandInServer.QueueOf(QueueId.QueueName))
                    RaiseAdded(interaction);
            }
            completed?.Invoke(this, new AsyncCompletedEventArgs(error, false, userState));
        }

        internal bool Watches(Interaction interaction)
        {
            return manager.Session.ConnectionState == ConnectionState.Up
                && string.Equals(interaction.UserId, QueueId.QueueName, StringComparison.OrdinalIgnoreCase);
        }

        internal void RaiseAdded(Interaction interaction)
        {
            InteractionAdded?.Invoke(this, new InteractionAttributesEventArgs(interaction, attributes));
        }

        internal void RaiseChanged(Interaction interaction, string attribute)
        {
            if (Array.IndexOf(attributes, attribute) >= 0)
                InteractionChanged?.Invoke(this, new InteractionAttributesEventArgs(interaction, new[] { attribute }));
        }

        internal void RaiseRemoved(Interaction interaction)
        {
            InteractionRemoved?.Invoke(this, new InteractionEventArgs(interaction));
        }
    }

    /// <summary>Watch of the message-waiting alert; this server has none to report.</summary>
    public class InteractionAlerting
    {
        public void StopWatching() { }
    }
}
