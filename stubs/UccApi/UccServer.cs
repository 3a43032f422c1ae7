// Stand-in for the server pool the UCC API signs in to: accounts, signed-in endpoints, calls,
// transfers, presence and contact lists, all kept in memory. Tests and tries drive the far end
// through it (an incoming session, the called party answering or hanging up).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.UccApi
{
    public static class UccServer
    {
        private static readonly Dictionary<string, string> accounts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, int> availability = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, List<string>> contacts = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<Endpoint> Endpoints = new List<Endpoint>();
        internal static readonly List<Session> Calls = new List<Session>();
        internal static readonly List<KeyValuePair<string, CategoryContext>> ContactWatchers = new List<KeyValuePair<string, CategoryContext>>();
        internal static readonly List<KeyValuePair<string, CategoryInstance>> StateWatchers = new List<KeyValuePair<string, CategoryInstance>>();

        /// <summary>Completed transfers as "transferred party -> target".</summary>
        public static readonly List<string> Transfers = new List<string>();

        public static void Reset()
        {
            accounts.Clear(); availability.Clear(); contacts.Clear(); Endpoints.Clear(); Calls.Clear();
            ContactWatchers.Clear(); StateWatchers.Clear(); Transfers.Clear();
        }

        public static void AddUser(string userName, string password) => accounts[userName] = password;

        /// <summary>Accounts signed in through at least one endpoint.</summary>
        public static IEnumerable<string> SignedInUsers => Endpoints.Select(e => e.UserName).Distinct();

        /// <summary>The far-end URI of every live call.</summary>
        public static IEnumerable<string> ActiveCalls => Calls.Select(c => c.Remote?.Uri.Value);

        internal static bool CheckLogin(UccCredential credential)
            => credential != null && accounts.TryGetValue(credential.IsDefault ? Environment.UserName : credential.UserName, out string password)
               && (credential.IsDefault || password == credential.Password);

        public static int GetAvailability(string user) => availability.TryGetValue(user, out int value) ? value : 0;

        /// <summary>Stores a presence value and tells every subscriber of that presentity.</summary>
        public static void SetAvailability(string user, int value)
        {
            availability[user] = value;
            foreach (var watcher in StateWatchers.Where(w => string.Equals(w.Key, user, StringComparison.OrdinalIgnoreCase)).ToList()) watcher.Value.Modify(value);
        }

        public static IReadOnlyList<string> Contacts(string user) => contacts.TryGetValue(user, out var list) ? list : new List<string>();

        internal static void ChangeContact(string user, UccContact contact, bool add)
        {
            if (!contacts.TryGetValue(user, out var list)) contacts[user] = list = new List<string>();
            if (!add) { list.Remove(contact.Uri.Value); return; }
            if (list.Contains(contact.Uri.Value)) return;
            list.Add(contact.Uri.Value);
            foreach (var watcher in ContactWatchers.Where(w => w.Key == user).ToList()) AnnounceContact(watcher.Value, contact.Uri.Value);
        }

        internal static void AnnounceContact(CategoryContext context, string uri)
        {
            var contact = new UccContact(context.Name) { Uri = new UccUri(uri) };
            context.Raise<_IUccCategoryContextEvents>(sink => sink.OnCategoryInstanceAdded(context, new UccCategoryInstanceEvent { CategoryInstance = contact }));
        }

        /// <summary>Rings the user's most recently signed-in endpoint from callerUri.</summary>
        public static bool RaiseIncomingSession(string user, string callerUri)
        {
            Endpoint endpoint = Endpoints.LastOrDefault(e => string.Equals(e.UserName, user, StringComparison.OrdinalIgnoreCase));
            if (endpoint == null) return false;
            var session = new Session(endpoint, UCC_SESSION_TYPE.UCCST_AUDIO_VIDEO, callerUri);
            foreach (Participant p in session.Members) p.State = UCC_SESSION_ENTITY_STATE.UCCSES_CONNECTING;
            Calls.Add(session);
            endpoint.Raise<_IUccSessionManagerEvents>(sink => sink.OnIncomingSession(endpoint, new UccIncomingSessionEvent(session)));
            return true;
        }

        /// <summary>The far end of the call with remote answers.</summary>
        public static bool Answer(string remote) => Do(remote, s => s.Connect());

        /// <summary>The far end of the call with remote hangs up.</summary>
        public static bool HangUp(string remote) => Do(remote, s => s.End(UCC_PARTICIPANT_STATE_CHANGE_REASON.UCCPSCR_REMOTE));

        private static bool Do(string remote, Action<Session> action)
        {
            Session session = Calls.LastOrDefault(s => s.Remote != null && (s.Remote.Uri.Value == remote || s.Remote.Uri.UserAtHost == remote || s.Remote.Uri.User == remote));
            if (session == null) return false;
            action(session);
            return true;
        }
    }
}
