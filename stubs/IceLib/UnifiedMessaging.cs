// Stand-in for IceLib's unified messaging part: the voicemail watch of the session's user. The
// stand-in server keeps no voicemail, so the requests complete with an empty cache.
using System;
using System.ComponentModel;
using ININ.IceLib.Connection;

namespace ININ.IceLib.UnifiedMessaging
{
    /// <summary>
    /// Completes each voicemail request at once on the calling thread, failing start and refresh
    /// unless the session is up; one manager per session.
    /// </summary>
    public class UnifiedMessagingManager
    {
        private readonly Session session;

        private UnifiedMessagingManager(Session session) { this.session = session; }

        public static UnifiedMessagingManager GetInstance(Session session)
        {
            return session.unifiedMessagingManager ?? (session.unifiedMessagingManager = new UnifiedMessagingManager(session));
        }

        public void StartWatchingVoicemailWaitingAsync(AsyncCompletedEventHandler completed, object userState) => Complete(completed, userState);

        public void RefreshVoicemailCacheAsync(int maxVoicemails, AsyncCompletedEventHandler completed, object userState) => Complete(completed, userState);

        public void StopWatchingVoicemailWaitingAsync(AsyncCompletedEventHandler completed, object userState) => completed?.Invoke(this, new AsyncCompletedEventArgs(null, false, userState));

        private void Complete(AsyncCompletedEventHandler completed, object userState)
        {
            Exception error = session.ConnectionState == ConnectionState.Up ? null : new InvalidOperationException("session is not connected");
            completed?.Invoke(this, new AsyncCompletedEventArgs(error, false, userState));
        }
    }
}
