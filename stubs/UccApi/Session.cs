// Stand-in for the UCC API interop (Microsoft.Office.Interop.UccApi): audio/video sessions, their
// participants, call control (transfers) and the incoming-session event.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.UccApi
{
    internal class Session : UccEventSource, IUccSession, IUccSessionCallControl
    {
        internal readonly Endpoint Endpoint;
        internal readonly List<Participant> Members = new List<Participant>();
        private bool dialled;
        internal bool Ended;

        internal Session(Endpoint endpoint, UCC_SESSION_TYPE type, string callerUri)
        {
            Endpoint = endpoint; Type = type;
            Members.Add(new Participant(this, endpoint.Uri, true));
            if (callerUri != null) Members.Add(new Participant(this, new UccUri(callerUri), false));
        }

        public UCC_SESSION_TYPE Type { get; }
        public IUccCollection Participants => new UccCollection(Members);
        public IUccSessionParticipant LocalParticipant => Members.FirstOrDefault(p => p.IsLocal);
        internal Participant Remote => Members.FirstOrDefault(p => !p.IsLocal);

        public IUccSessionParticipant CreateParticipant(UccUri uri, UccContext context) => new Participant(this, uri, false);

        /// <summary>Dials the participant: the call rings at the far end until UccServer.Answer.</summary>
        public void AddParticipant(IUccSessionParticipant participant, UccOperationContext context)
        {
            Members.Add((Participant)participant);
            foreach (Participant p in Members) p.State = UCC_SESSION_ENTITY_STATE.UCCSES_CONNECTING;
            if (!UccServer.Calls.Contains(this)) UccServer.Calls.Add(this);
            if (!dialled) { dialled = true; Endpoint.ReportOutgoing(this); }
            Raise<_IUccSessionEvents>(sink => sink.OnAddParticipant(this, new OperationProgress(0, "OK", context)));
        }

        /// <summary>
        /// Removal raises no OnRemoveParticipant event and leaves UccServer.Calls unchanged.
        /// </summary>
        public void RemoveParticipant(IUccSessionParticipant participant, UccOperationContext context)
        {
            var p = (Participant)participant;
            Members.Remove(p);
            p.State = UCC_SESSION_ENTITY_STATE.UCCSES_DISCONNECTED;
        }

        /// <summary>Ends the session for every participant; ending an ended session does nothing.</summary>
        public void Terminate(UCC_REJECT_OR_TERMINATE_REASON reason, UccOperationContext context)
            => End(UCC_PARTICIPANT_STATE_CHANGE_REASON.UCCPSCR_NORMAL);

        /// <summary>
        /// Terminate drops its reason argument, so the local side is reported with a normal reason.
        /// Sign-out and transfers also reach this method, each with its own reason.
        /// </summary>
        internal void End(UCC_PARTICIPANT_STATE_CHANGE_REASON reason)
        {
            if (Ended) return;
            Ended = true;
            UccServer.Calls.Remove(this);
            var members = Members.OrderBy(p => p.IsLocal).ToList();
            var old = members.ToDictionary(p => p, p => p.State);
            foreach (Participant p in members) p.State = UCC_SESSION_ENTITY_STATE.UCCSES_DISCONNECTED;
            foreach (Participant p in members) p.Report(old[p], p.IsLocal ? reason : UCC_PARTICIPANT_STATE_CHANGE_REASON.UCCPSCR_REMOTE);
            Raise<_IUccSessionEvents>(sink => sink.OnTerminate(this, new OperationProgress(0, "OK", null)));
        }

        /// <summary>Both ends connected, then every participant is told.</summary>
        internal void Connect()
        {
            var members = Members.OrderBy(p => p.IsLocal).ToList();
            var old = members.ToDictionary(p => p, p => p.State);
            foreach (Participant p in members) p.State = UCC_SESSION_ENTITY_STATE.UCCSES_CONNECTED;
            foreach (Participant p in members) p.Report(old[p], UCC_PARTICIPANT_STATE_CHANGE_REASON.UCCPSCR_NORMAL);
        }

        /// <summary>The far end is handed to the target; the server then ends this session.</summary>
        public void BlindTransfer(UccUri target, UccOperationContext context)
        {
            // The transfer is only recorded in UccServer.Transfers. It is reported straight as
            // connected, with no intermediate progress states.
            UccServer.Transfers.Add(Remote.Uri.Value + " -> " + target.Value);
            TransferDone(this);
        }

        /// <summary>The far ends of both sessions are joined; the server then ends both sessions.</summary>
        public void ConsultativeTransfer(IUccSession consultSession, UccOperationContext context)
        {
            var consult = (Session)consultSession;
            UccServer.Transfers.Add(Remote.Uri.Value + " -> " + consult.Remote.Uri.Value);
            TransferDone(this, consult);
        }

        private void TransferDone(params Session[] sessions)
        {
            Raise<_IUccSessionCallControlEvents>(sink => sink.OnTransferProgress(this, new UccSessionTransferProgressEvent { TransferState = UCC_SESSION_ENTITY_STATE.UCCSES_CONNECTED }));
            foreach (Session session in sessions) session.End(UCC_PARTICIPANT_STATE_CHANGE_REASON.UCCPSCR_REMOTE);
        }
    }

    internal class Participant : UccEventSource, IUccAudioVideoSessionParticipant
    {
        private readonly Session session;
        internal Participant(Session session, UccUri uri, bool isLocal) { this.session = session; Uri = uri; IsLocal = isLocal; }

        public UccUri Uri { get; }
        public bool IsLocal { get; }
        public UCC_SESSION_ENTITY_STATE State { get; internal set; } = UCC_SESSION_ENTITY_STATE.UCCSES_IDLE;
        public IUccSession Session => session;

        /// <summary>
        /// Channels carry no media: CreateChannel ignores the media type and AddChannel keeps
        /// nothing.
        /// </summary>
        public IUccMediaChannel CreateChannel(UCC_MEDIA_TYPES mediaType, UccContext context) => new Channel();
        public void AddChannel(IUccMediaChannel channel) { }

        internal void Report(UCC_SESSION_ENTITY_STATE old, UCC_PARTICIPANT_STATE_CHANGE_REASON reason)
        {
            var data = new UccSessionParticipantStateChangedEventClass { OldState = old, NewState = State, Reason = reason };
            Raise<_IUccSessionParticipantEvents>(sink => sink.OnStateChanged(this, data));
        }

        private class Channel : IUccMediaChannel { public int PreferredMedia { get; set; } }
    }

    public class UccIncomingSessionEvent : IUccIncomingSessionEvent
    {
        private readonly Session session;
        internal UccIncomingSessionEvent(Session session) { this.session = session; }
        public IUccSession Session => session;
        public IUccSessionParticipant Inviter => session.Remote;
        /// <summary>
        /// Accepting connects the call at once, and rejecting ignores the given reason.
        /// </summary>
        public void Accept() => session.Connect();
        public void Reject(UCC_REJECT_OR_TERMINATE_REASON reason) => session.End(UCC_PARTICIPANT_STATE_CHANGE_REASON.UCCPSCR_NORMAL);
    }
}
