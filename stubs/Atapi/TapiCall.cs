// Stand-in for the managed TAPI wrapper's call: its parties, state, privilege and features, and the
// requests (answer, drop, hold, blind transfer) that move it from state to state on its line.
using System;
using System.Threading;

namespace ALVORIA.Atapi
{
    public class CallFeatures
    {
        internal CallFeatures(CallState state)
        {
            CanAnswer = state == CallState.Offering;
            CanDrop = state != CallState.Idle && state != CallState.Unknown;
            CanBlindTransfer = state == CallState.Connected || state == CallState.Offering;
        }

        public bool CanAnswer { get; }
        public bool CanDrop { get; }
        public bool CanBlindTransfer { get; }
    }

    public class TapiCall
    {
        private readonly TapiLine line;

        internal TapiCall(TapiLine line, int id, CallOrigin origin, string callerId, string callerName, string calledId, string calledName)
        {
            this.line = line;
            Id = id;
            CallOrigin = origin;
            CallerId = callerId;
            CallerName = callerName;
            CalledId = calledId;
            CalledName = calledName;
            Privilege = Privilege.Owner;
        }

        public int Id { get; }
        public CallOrigin CallOrigin { get; }
        public string CallerId { get; }
        public string CallerName { get; }
        public string CalledId { get; }
        public string CalledName { get; }
        public string ConnectedId { get; }
        public CallState CallState { get; private set; }
        public Privilege Privilege { get; set; }
        public CallFeatures Features => new CallFeatures(CallState);

        internal void SetState(CallState state)
        {
            CallState old = CallState;
            CallState = state;
            line.Raise(new CallStateEventArgs(this, state, old));
        }

        private void Require(bool allowed, string request)
        {
            if (!allowed)
                throw new TapiException(request + " is not allowed in call state " + CallState);
        }

        public void Answer()
        {
            Require(Features.CanAnswer, "Answer");
            SetState(CallState.Connected);
        }

        public IAsyncResult BeginAnswer(AsyncCallback callback, object state) => Run(Features.CanAnswer, "Answer", CallState.Connected, callback, state);

        public void EndAnswer(IAsyncResult ar) => End(ar);

        public void Drop()
        {
            Require(Features.CanDrop, "Drop");
            SetState(CallState.Idle);
        }

        /// <summary>The far end hangs up.</summary>
        public void RemoteDrop()
        {
            SetState(CallState.Disconnected);
        }

        private bool CanHold => CallState == CallState.Connected || CallState == CallState.OnHold;

        public void Hold()
        {
            Require(CanHold, "Hold");
            if (CallState != CallState.OnHold)
                SetState(CallState.OnHold);
        }

        public IAsyncResult BeginHold(AsyncCallback callback, object state) => Run(CanHold, "Hold", CallState.OnHold, callback, state);

        public void EndHold(IAsyncResult ar) => End(ar);

        public void Unhold()
        {
            Require(CallState == CallState.OnHold, "Unhold");
            SetState(CallState.Connected);
        }

        /// <summary>
        /// This stub only checks that target is non-empty and ignores target and countryCode. The
        /// TAPI wrapper hands both to the line's blind transfer.
        /// </summary>
        public IAsyncResult BeginBlindTransfer(string target, int countryCode, AsyncCallback callback, object state)
        {
            return Run(Features.CanBlindTransfer && !string.IsNullOrEmpty(target), "BlindTransfer", CallState.Idle, callback, state);
        }

        public void EndBlindTransfer(IAsyncResult ar) => End(ar);

        // A request completes at once: as from TAPI, its reply (the result End* reads) comes
        // first, then the call's new state.
        private IAsyncResult Run(bool allowed, string request, CallState next, AsyncCallback callback, object state)
        {
            var result = new Completed(state);
            if (!allowed)
                result.Error = new TapiException(request + " is not allowed in call state " + CallState);
            callback?.Invoke(result);
            if (allowed && CallState != next)
                SetState(next);
            return result;
        }

        private static void End(IAsyncResult ar)
        {
            var error = ((Completed)ar).Error;
            if (error != null)
                throw error;
        }

        private class Completed : IAsyncResult
        {
            public Completed(object state) { AsyncState = state; }
            public TapiException Error;
            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously => true;
            public bool IsCompleted => true;
        }
    }
}
