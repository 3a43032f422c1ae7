// Stand-in for the UCC API interop (Microsoft.Office.Interop.UccApi): URIs, contexts,
// collections, credentials, event data, and the connection points that deliver events to the
// sinks a caller attaches with IConnectionPointContainer.Advise.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;

namespace Microsoft.Office.Interop.UccApi
{
    /// <summary>Parses "scheme:user@host;params"; the scheme and the parameters are optional.</summary>
    public class UccUri : IUccUri
    {
        internal UccUri(string value)
        {
            Value = value;
            string rest = value.Contains(":") ? value.Substring(value.IndexOf(':') + 1) : value;
            UserAtHost = rest.Split(';')[0];
            User = UserAtHost.Split('@')[0];
            Host = UserAtHost.Contains("@") ? UserAtHost.Substring(UserAtHost.IndexOf('@') + 1) : string.Empty;
        }
        public string Value { get; }
        public string User { get; }
        public string UserAtHost { get; }
        public string Host { get; }
        public override string ToString() => Value;
    }

    public class UccUriManager : IUccUriManager
    {
        public UccUri ParseUri(string uri)
        {
            // Any non-empty text parses in this stub, however malformed, because no part of the
            // string is checked. The real UCC ParseUri rejects a string that is not a valid URI.
            if (string.IsNullOrEmpty(uri)) throw new ArgumentException("The URI is empty.");
            return new UccUri(uri);
        }
    }
    public class UccUriManagerClass : UccUriManager { }

    public class UccContext : IUccContext
    {
        private readonly Dictionary<string, object> named = new Dictionary<string, object>();
        public void AddNamedProperty(string name, object value) => named[name] = value;
        public void AddProperty(int id, object value) => named["#" + id] = value;
        public int Count => named.Count;
        public object get_NamedProperty(string name) => named[name];
    }
    public class UccContextClass : UccContext { }

    public class UccOperationContext : IUccOperationContext
    {
        public int OperationId { get; private set; }
        public UccContext Context { get; private set; }
        public void Initialize(int operationId, UccContext context) { OperationId = operationId; Context = context ?? new UccContext(); }
    }
    public class UccOperationContextClass : UccOperationContext { }

    public class UccCollection : IUccCollection
    {
        private readonly List<object> items;
        internal UccCollection(IEnumerable items) { this.items = items.Cast<object>().ToList(); }
        public int Count => items.Count;
        public object this[int index] => items[index - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class UccCredential
    {
        internal string UserName, Password, Domain;
        internal bool IsDefault;
    }

    public class UccLocaleString { public string String { get; internal set; } }

    internal class OperationProgress : IUccOperationProgressEvent
    {
        internal OperationProgress(int statusCode, string statusText, UccOperationContext context)
        {
            StatusCode = statusCode; StatusText = statusText; OriginalOperationContext = context;
        }
        /// <summary>
        /// IsComplete is fixed at true here, so every progress event reads as final. In the real
        /// UCC API, a progress event can also report an operation that is still under way.
        /// </summary>
        public bool IsComplete => true;
        public int StatusCode { get; }
        public string StatusText { get; }
        public UccOperationContext OriginalOperationContext { get; }
        public IUccReadOnlyPropertyCollection Properties => null;
    }

    public class UccSessionParticipantStateChangedEvent
    {
        public UCC_SESSION_ENTITY_STATE OldState { get; internal set; }
        public UCC_SESSION_ENTITY_STATE NewState { get; internal set; }
        public UCC_PARTICIPANT_STATE_CHANGE_REASON Reason { get; internal set; }
    }
    public class UccSessionParticipantStateChangedEventClass : UccSessionParticipantStateChangedEvent
    {
        public string StatusText { get; internal set; } = string.Empty;
        public int StatusCode { get; internal set; }
    }
    public class UccSessionParticipantCollectionEvent { public IUccSessionParticipant Participant { get; internal set; } }
    public class UccIncomingSessionTransferEvent { public UccUri ReferredBy { get; internal set; } public UccUri ReferredTo { get; internal set; } }
    public class UccSessionTransferProgressEvent { public UCC_SESSION_ENTITY_STATE TransferState { get; internal set; } }
    public class UccOutgoingSessionEvent : IUccOutgoingSessionEvent { public IUccSession Session { get; internal set; } }
    public class UccMediaDeviceChangeEvent { }
    public class UccGroupMembershipEvent { }
    public class UccFindServerEvent { public bool IsComplete => true; public IUccCollection SignalingServers { get; internal set; } }
    public class UccCategoryContextEvent { public IUccCategoryContext CategoryContext { get; internal set; } }
    public class UccCategoryInstanceEvent { public IUccCategoryInstance CategoryInstance { get; internal set; } }
    public class UccSubscriptionEvent
    {
        internal int StatusCode;
        /// <summary>
        /// This stub ignores the presentity argument, and the info it returns carries only
        /// StatusCode, with empty text and no operation context. The real event reports the outcome
        /// for the presentity it is given.
        /// </summary>
        public IUccOperationProgressEvent GetOperationInfo(UccPresentity presentity) => new OperationProgress(StatusCode, string.Empty, null);
    }

    /// <summary>
    /// Every object that raises events: keeps the sinks advised per event interface and calls
    /// them on the caller's thread when the object raises an event.
    /// </summary>
    public abstract class UccEventSource : IConnectionPointContainer
    {
        private readonly Dictionary<Guid, Point> points = new Dictionary<Guid, Point>();

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (!points.TryGetValue(riid, out Point point)) points[riid] = point = new Point(this, riid);
            ppCP = point;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotSupportedException();

        internal void Raise<T>(Action<T> call) where T : class
        {
            if (!points.TryGetValue(typeof(T).GUID, out Point point)) return;
            foreach (object sink in point.Sinks.Values.ToList()) if (sink is T typed) call(typed);
        }

        private class Point : IConnectionPoint
        {
            private readonly IConnectionPointContainer owner;
            private readonly Guid iid;
            private int nextCookie;
            internal readonly Dictionary<int, object> Sinks = new Dictionary<int, object>();
            internal Point(IConnectionPointContainer owner, Guid iid) { this.owner = owner; this.iid = iid; }
            public void GetConnectionInterface(out Guid pIID) => pIID = iid;
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => ppCPC = owner;
            public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = ++nextCookie; Sinks[pdwCookie] = pUnkSink; }
            public void Unadvise(int dwCookie) => Sinks.Remove(dwCookie);
            public void EnumConnections(out IEnumConnections ppEnum) => throw new NotSupportedException();
        }
    }
}
