using System.Collections.Generic;

namespace ALVORIA.DorroNoWrapper
{
    /// <summary>
    /// What the control has reported about one call, keyed by its call id; OtherCalls holds the
    /// parallel and conference legs seen while this call is the active one.
    /// </summary>
    public class PluginCallState
    {
        public PluginCallState(int callId)
        {
            CallId = callId;
        }

        public int CallId { get; set; }
        public string CallerNumber { get; set; }
        public string CallerFullName { get; set; }
        public string CalledNumber { get; set; }
        public string CalledFullName { get; set; }
        public string NegotiatedNumber { get; set; }
        public string FirstCallerNumber { get; set; }
        public string FirstCalledNumber { get; set; }
        public string DisplayInfo { get; set; }
        public bool IsIncoming { get; set; }
        public bool IsConference { get; set; }
        public bool IsWaiting { get; set; }
        public bool IsEnded { get; set; }
        public Dictionary<int, PluginCallState> OtherCalls { get; } = new Dictionary<int, PluginCallState>();
    }
}
