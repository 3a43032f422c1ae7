// Stand-in for the Interactive Intelligence server the IceLib SDK talks to: its users, their user
// queues and the call interactions in them, kept in memory and served at 127.0.0.1 only. A test
// adds users (AddUser) and lets a call ring in a user's queue (Ring); the SDK stand-in does the rest.
using System;
using System.Collections.Generic;
using System.Linq;
using ININ.IceLib.Interactions;

namespace ININ.IceLib
{
    public static class StandInServer
    {
        public const string Address = "127.0.0.1";

        private static readonly object sync = new object();
        private static readonly Dictionary<string, string> users = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly List<Interaction> interactions = new List<Interaction>();
        private static readonly List<InteractionQueue> watchers = new List<InteractionQueue>();
        private static long lastId;

        public static void AddUser(string userId, string password)
        {
            lock (sync) users[userId] = password ?? "";
        }

        public static void RemoveUser(string userId)
        {
            lock (sync) users.Remove(userId);
        }

        /// <summary>A call from remoteId rings in the user queue of userId.</summary>
        public static Interaction Ring(string userId, string remoteId, string remoteName)
        {
            var interaction = Add(new Interaction(++lastId, InteractionDirection.Incoming, userId, remoteId, remoteName, InteractionState.Offering));
            interaction.SetState(InteractionState.Alerting);
            return interaction;
        }

        public static Interaction[] QueueOf(string userId)
        {
            lock (sync) return interactions.Where(i => string.Equals(i.UserId, userId, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        /// <summary>Checks a log-on; password null means the account of the Windows user.</summary>
        internal static string LogOn(string host, string userId, string password)
        {
            lock (sync)
            {
                if (host != Address)
                    return "no server at " + host;
                if (string.IsNullOrEmpty(userId) || !users.TryGetValue(userId, out string stored))
                    return "unknown user " + userId;
                if (password != null && password != stored)
                    return "wrong password for " + userId;
                return null;
            }
        }

        internal static Interaction Place(string userId, string number)
        {
            return Add(new Interaction(++lastId, InteractionDirection.Outgoing, userId, number, null, InteractionState.Proceeding));
        }

        private static Interaction Add(Interaction interaction)
        {
            lock (sync) interactions.Add(interaction);
            foreach (var queue in WatchersOf(interaction)) queue.RaiseAdded(interaction);
            return interaction;
        }

        /// <summary>The server reports a change of an attribute of the interaction to the queues watching it.</summary>
        public static void Changed(Interaction interaction, string attribute)
        {
            foreach (var queue in WatchersOf(interaction)) queue.RaiseChanged(interaction, attribute);
        }

        internal static void Remove(Interaction interaction)
        {
            lock (sync) interactions.Remove(interaction);
            foreach (var queue in WatchersOf(interaction)) queue.RaiseRemoved(interaction);
        }

        internal static void Watch(InteractionQueue queue, bool on)
        {
            lock (sync)
            {
                watchers.Remove(queue);
                if (on) watchers.Add(queue);
            }
        }

        private static InteractionQueue[] WatchersOf(Interaction interaction)
        {
            lock (sync) return watchers.Where(q => q.Watches(interaction)).ToArray();
        }
    }
}
