// Stand-in for the API of the Skype client running on the desktop (a host program, not rebuilt):
// calls can be placed, answered, held, transferred and finished, and each change of a call's status
// is raised as CallStatus. IncomingCall lets a try or a test ring the client from outside.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SkypeApi
{
    public enum CallStatus { Routing, Ringing, InProgress, OnHold, Finished, Refused, Missed }

    public delegate void CallStatusHandler(Call call, CallStatus status);

    public class SkypeClient
    {
        private static SkypeClient instance;
        private int nextId = 1;

        /// <summary>
        /// The client on this desktop.
        /// </summary>
        public static SkypeClient Instance => instance ?? (instance = new SkypeClient());

        /// <summary>
        /// Whether the client is running and lets programs attach.
        /// </summary>
        public bool IsRunning { get; set; } = true;
        public bool Attached { get; private set; }
        public List<Call> ActiveCalls { get; } = new List<Call>();
        public event CallStatusHandler CallStatusChanged;

        public void Attach()
        {
            if (!IsRunning)
                throw new InvalidOperationException("The Skype client is not running.");
            Attached = true;
        }

        public Call PlaceCall(string target)
        {
            if (!Attached)
                throw new InvalidOperationException("Not attached to the Skype client.");
            var call = new Call(this, nextId++, target, target, false);
            ActiveCalls.Add(call);
            call.SetStatus(CallStatus.Routing);
            return call;
        }

        /// <summary>
        /// Rings the client with a call from partner.
        /// </summary>
        public Call IncomingCall(string partnerHandle, string partnerName)
        {
            var call = new Call(this, nextId++, partnerHandle, partnerName, true);
            ActiveCalls.Add(call);
            call.SetStatus(CallStatus.Ringing);
            return call;
        }

        internal void Raise(Call call)
        {
            if (call.Status == CallStatus.Finished || call.Status == CallStatus.Refused || call.Status == CallStatus.Missed)
                ActiveCalls.Remove(call);
            CallStatusChanged?.Invoke(call, call.Status);
        }
    }

    public class Call
    {
        private readonly SkypeClient client;

        internal Call(SkypeClient client, int id, string partnerHandle, string partnerName, bool incoming)
        {
            this.client = client;
            Id = id;
            PartnerHandle = partnerHandle;
            PartnerDisplayName = partnerName;
            Incoming = incoming;
        }

        public int Id { get; }
        public string PartnerHandle { get; private set; }
        public string PartnerDisplayName { get; }
        public bool Incoming { get; }
        public CallStatus Status { get; private set; }
        public string DtmfSent { get; private set; } = string.Empty;

        internal void SetStatus(CallStatus status)
        {
            Status = status;
            client.Raise(this);
        }

        private void Expect(params CallStatus[] states)
        {
            if (!states.Contains(Status))
                throw new InvalidOperationException("The call is " + Status + ".");
        }

        public void Answer() { Expect(CallStatus.Ringing); SetStatus(CallStatus.InProgress); }

        /// <summary>
        /// The far end of an outgoing call picks up.
        /// </summary>
        public void Accept() { Expect(CallStatus.Routing); SetStatus(CallStatus.InProgress); }

        public void Hold() { Expect(CallStatus.InProgress); SetStatus(CallStatus.OnHold); }
        public void Resume() { Expect(CallStatus.OnHold); SetStatus(CallStatus.InProgress); }

        public void Finish()
        {
            Expect(CallStatus.Routing, CallStatus.Ringing, CallStatus.InProgress, CallStatus.OnHold);
            SetStatus(Status == CallStatus.Ringing ? CallStatus.Refused : CallStatus.Finished);
        }

        /// <summary>
        /// Hands the call to target; for this client the call then ends.
        /// </summary>
        public void Transfer(string target)
        {
            Expect(CallStatus.InProgress, CallStatus.OnHold);
            PartnerHandle = target;
            SetStatus(CallStatus.Finished);
        }

        public void SendDtmf(string digits) { Expect(CallStatus.InProgress); DtmfSent += digits; }
    }
}
