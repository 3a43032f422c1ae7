// Stand-in for the managed TAPI wrapper: the manager, the lines of one telephony device and the
// types of its call events. A test (or a try) raises an incoming call with TapiLine.Offer.
using System;
using System.Collections.Generic;

namespace ALVORIA.Atapi
{
    public enum CallState { Unknown, Idle, Offering, Dialing, Proceeding, Ringback, Connected, OnHold, Disconnected }

    public enum Privilege { Monitor, Owner }

    public enum CallOrigin { Inbound, Outbound }

    public class TapiException : Exception
    {
        public TapiException(string message) : base(message) { }
    }

    public class CallStateEventArgs : EventArgs
    {
        public CallStateEventArgs(TapiCall call, CallState callState, CallState oldCallState)
        {
            Call = call;
            CallState = callState;
            OldCallState = oldCallState;
        }

        public TapiCall Call { get; }
        public CallState CallState { get; }
        public CallState OldCallState { get; }
    }

    public class TapiManager
    {
        /// <summary>The lines of the stand-in device, shared by every manager as TAPI shares them.</summary>
        public static readonly List<TapiLine> DeviceLines = new List<TapiLine>
        {
            new TapiLine("ATAPI Line 201", "201"),
            new TapiLine("ATAPI Line 202", "202")
        };

        private readonly string appName;
        private bool initialized;

        public TapiManager(string appName)
        {
            this.appName = appName;
        }

        public bool Initialize()
        {
            initialized = true;
            return true;
        }

        public TapiLine[] Lines => initialized ? DeviceLines.ToArray() : new TapiLine[0];

        public string LocationInformation => appName + (initialized ? ": initialized" : ": not initialized");

        public void Shutdown()
        {
            initialized = false;
        }
    }

    public class TapiLine
    {
        private int lastCallId;

        public TapiLine(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        /// <summary>The extension of this line, the caller id of the calls it places.</summary>
        public string Address { get; }

        public bool IsOpen { get; private set; }

        public event EventHandler<CallStateEventArgs> CallStateChanged;

        /// <summary>Opens the line for monitoring: from now on its call events are raised.</summary>
        public void Monitor()
        {
            IsOpen = true;
        }

        public TapiCall MakeCall(string number)
        {
            if (!IsOpen)
                throw new TapiException("line " + Name + " is not open");
            if (string.IsNullOrEmpty(number))
                throw new TapiException("no number to dial");
            var call = new TapiCall(this, ++lastCallId, CallOrigin.Outbound, Address, null, number, null);
            call.SetState(CallState.Dialing);
            call.SetState(CallState.Ringback);
            return call;
        }

        /// <summary>An incoming call rings on this line (what the switch does when someone calls).</summary>
        public TapiCall Offer(string callerId, string callerName)
        {
            if (!IsOpen)
                throw new TapiException("line " + Name + " is not open");
            var call = new TapiCall(this, ++lastCallId, CallOrigin.Inbound, callerId, callerName, Address, Name);
            call.SetState(CallState.Offering);
            return call;
        }

        internal void Raise(CallStateEventArgs e)
        {
            if (IsOpen)
                CallStateChanged?.Invoke(this, e);
        }
    }
}
