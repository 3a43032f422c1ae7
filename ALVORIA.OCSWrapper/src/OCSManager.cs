/*
 * Wraps a UCC platform for one user. It lazily creates and initializes the platform, builds a
 * primary endpoint with credentials and a signaling server, enables it, and handles the enable,
 * disable, session and shutdown callbacks that arrive on this same object. A successful primary
 * enable subscribes to the user's own presence and publishes availability and container
 * membership. It then either creates and enables a proxy endpoint or reports the connection as up.
 * Calls are kept in a dictionary keyed by an ever-growing counter that outbound and inbound
 * sessions share, event sinks are attached through COM connection points, and user attributes are
 * read from Active Directory.
 */
using Microsoft.Office.Interop.UccApi;
using ALVORIA.CrmDataProvider.BrimeZa;
using ALVORIA.OCSWrapper;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;

/// <summary>
/// Implements each event interface it subscribes to, so this one instance is passed as the sink to
/// every AdviseComEvent call. Handlers with empty bodies exist only to satisfy those interfaces.
/// Login and call state live in instance fields, while the cookie table is static and shared by all
/// instances.
/// </summary>
internal sealed class OcsManager : _IUccPlatformEvents, _IUccSessionManagerEvents, _IUccEndpointEvents, _IUccPublicationManagerEvents, _IUccPublicationEvent, _IUccMediaDeviceManagerEvents, _IUccSubscriptionEvents, _IUccPresentityEvents, _IUccCategoryContextEvents, _IUccCategoryInstanceEvents, _IUccServerSignalingSettingsEvents
{
    /// <summary>
    /// Invoked with true when a proxy enable succeeds, or when the primary enable succeeds under
    /// auto-login. Invoked with false on every completed disable and on failed enables. A null
    /// field means no subscriber, so each call site checks it first.
    /// </summary>
    public delegate void StateChangedHandler([In] bool isConnected);

    /// <summary>
    /// Each value is cast to int and written into a presence state's Availability in
    /// PublishAvailability. The numbers pass through unchanged, so renumbering a member changes
    /// what is published.
    /// </summary>
    public enum PresenceAvailability
    {
        Available = 3500,
        Busy = 6500,
        Do_Not_Disturb = 9500,
        Away = 15500,
        Offline = 18500,
        Undefined = 0
    }

    /// <summary>
    /// Transport used when CreateEndpoint2 creates the signaling server. The constructor starts
    /// with UDP, and CreateLoginSession always replaces it with TCP or TLS before the endpoint is
    /// built, so UDP lasts only until the first login attempt.
    /// </summary>
    private const UCC_TRANSPORT_MODE UdpTransportMode = (UCC_TRANSPORT_MODE)1;

    private const UCC_TRANSPORT_MODE TcpTransportMode = (UCC_TRANSPORT_MODE)2;

    private const UCC_TRANSPORT_MODE TlsTransportMode = (UCC_TRANSPORT_MODE)3;

    /// <summary>
    /// Endpoint type passed to CreateEndpoint for the primary endpoint. The user-proxy type below
    /// is passed to CreateProxyEndpoint in StartEnableTelEndpoint.
    /// </summary>
    private const UCC_ENDPOINT_TYPE ServerEndpointType = (UCC_ENDPOINT_TYPE)1;

    private const UCC_ENDPOINT_TYPE UserProxyEndpointType = (UCC_ENDPOINT_TYPE)65536;

    /// <summary>
    /// Expiry kinds for published category instances. The static kind is paired with an expiry
    /// argument of 0 for the manual presence instance and for the container instance, while the
    /// timed kind is paired with 10000 for the application presence instance.
    /// </summary>
    private const UCC_CATEGORY_INSTANCE_EXPIRE_TYPE StaticExpireType = (UCC_CATEGORY_INSTANCE_EXPIRE_TYPE)1;

    private const UCC_CATEGORY_INSTANCE_EXPIRE_TYPE TimedExpireType = (UCC_CATEGORY_INSTANCE_EXPIRE_TYPE)2;

    /// <summary>
    /// User state goes on the manual presence instance that carries the requested availability.
    /// Application state goes on the second instance, which always carries Available.
    /// </summary>
    private const UCC_PRESENCE_STATE_TYPE UserPresenceStateType = (UCC_PRESENCE_STATE_TYPE)3;

    private const UCC_PRESENCE_STATE_TYPE ApplicationPresenceStateType = (UCC_PRESENCE_STATE_TYPE)4;

    /// <summary>
    /// Set as PublicationOperation on every instance this class publishes; no other operation kind
    /// is used here.
    /// </summary>
    private const UCC_PUBLICATION_OPERATION_TYPE AddPublicationOperation = (UCC_PUBLICATION_OPERATION_TYPE)1;

    /// <summary>
    /// Scope passed, together with a null first argument, to CreateContainerMember in
    /// PublishContainerMembers.
    /// </summary>
    private const UCC_CONTAINER_MEMBERSHIP_SCOPE DefaultMembershipScope = (UCC_CONTAINER_MEMBERSHIP_SCOPE)2;

    /// <summary>
    /// OnIncomingSession switches on the session type and has a case only for this value. Sessions
    /// of any other type fall through the switch without being stored or reported.
    /// </summary>
    private const UCC_SESSION_TYPE AudioVideoSessionType = (UCC_SESSION_TYPE)1;

    /// <summary>
    /// Created in SubscribeToSelfPresence; it watches the self presentity for five categories and
    /// has Subscribe called on it.
    /// </summary>
    private UccSubscription presenceSubscription;

    /// <summary>
    /// Second subscription from SubscribeToSelfPresence. It is given four category names and this
    /// object as its event sink, and no presentity is added to it.
    /// </summary>
    private IUccSubscription categorySubscription;

    /// <summary>
    /// Presentity for the active endpoint's own URI. It is added to the presence subscription and
    /// advised for presentity events.
    /// </summary>
    private UccPresentity selfPresentity;

    /// <summary>
    /// Becomes true only after Initialize returns without throwing, and ShutdownPlatform clears it.
    /// While it is true, CreatePlatform still constructs a new platform object but skips
    /// Initialize.
    /// </summary>
    private bool platformInitialized;

    /// <summary>
    /// Multicast delegate list that is changed only through the compare-and-swap loops below, so
    /// concurrent add and remove calls do not overwrite each other's updates.
    /// </summary>
    private StateChangedHandler stateChangedHandler;

    /// <summary>
    /// One-shot flag consumed by OnOutgoingSession. When it is set, the session found or created
    /// there is marked as a consultative transfer and the flag is cleared.
    /// </summary>
    private bool singleCall;

    /// <summary>
    /// Held for callers through IsTelDeferred and SetTelDeferred; no logic in this class reads it.
    /// </summary>
    private bool telDeferred;

    /// <summary>
    /// StartCall clears this flag when a session fails to start; otherwise only SetCallCapped
    /// changes it.
    /// </summary>
    private bool callCapped;

    /// <summary>
    /// The subscription, publication and session managers are all the primary endpoint itself, cast
    /// to each interface in OnEnable. They stay null until the first successful primary enable, so
    /// publishing before that point fails.
    /// </summary>
    private IUccSubscriptionManager subscriptionManager;

    private IUccPublicationManager publicationManager;

    private IUccSessionManager sessionManager;

    /// <summary>
    /// Taken from the platform object in CreatePlatform. It is null when the platform does not
    /// implement the interface, and in that case no media device events are advised.
    /// </summary>
    private IUccMediaDeviceManager mediaDeviceManager;

    /// <summary>
    /// Maps call ids to sessions. Each id is the value of callCounter when the entry was made, for
    /// StartCall, incoming and outgoing sessions alike. SetCallSessions replaces the whole map.
    /// </summary>
    private Dictionary<int, OcsCallSession> callSessions = new Dictionary<int, OcsCallSession>();

    private OCSWrapper ocsWrapper;

    /// <summary>
    /// Stored and returned through its accessors; no method in this class uses it otherwise.
    /// </summary>
    private IUccOperationContext operationContext;

    /// <summary>
    /// Created lazily through GetPlatform. CreatePlatform clears it when Initialize fails with an
    /// unexpected message, and OnShutdown clears it after a successful shutdown, so the next
    /// GetPlatform call builds a fresh one.
    /// </summary>
    private IUccPlatform platform;

    private UccUriManager uriManager;

    /// <summary>
    /// Set by CreateEndpoint2 and left assigned after a disable. The OnEnable event for this
    /// endpoint supplies the managers and starts the presence work.
    /// </summary>
    internal IUccEndpoint PrimaryEndpoint;

    /// <summary>
    /// Set by StartEnableTelEndpoint and reset to null when its creation throws. Whenever it is
    /// non-null it is the active endpoint for outbound calls and for the self-presence URI.
    /// </summary>
    internal IUccEndpoint ProxyEndpoint;

    private UCC_TRANSPORT_MODE transportMode;

    /// <summary>
    /// Passed to platform Initialize and to CreateProxyEndpoint. The constructor sets it to null,
    /// and only SetContext changes it.
    /// </summary>
    private UccContext context;

    private IUccTraceSettings traceSettings;

    /// <summary>
    /// Source of call ids. It is incremented before each StartCall, even when no session results,
    /// and before each stored incoming or outgoing session. It never decreases, so the first id
    /// handed out is 1.
    /// </summary>
    private int callCounter;

    /// <summary>
    /// Set when the primary endpoint reports a completed disable or when enabling it throws.
    /// Cleared at the start of StartEnableSipEndpoint.
    /// </summary>
    public bool IsDisableFailed;

    /// <summary>
    /// Set on a completed proxy disable and when an enable throws in StartEnableSipEndpoint or
    /// StartEnableTelEndpoint. Cleared at the start of StartEnableSipEndpoint.
    /// </summary>
    public bool IsEndpointFailed;

    /// <summary>
    /// Per-endpoint SIP and telephony flags. The public getters choose among them depending on
    /// which endpoint fields are set, and StartEnableSipEndpoint resets all four before each
    /// enable.
    /// </summary>
    private bool primarySipActive;

    private bool primaryTelActive;

    private bool proxySipActive;

    private bool proxyTelActive;

    /// <summary>
    /// Set to true only by OnEnable when a connection is reported up. Cleared by CreatePlatform,
    /// ShutdownPlatform, failed enables and login errors.
    /// </summary>
    private bool enabled;

    /// <summary>
    /// Static map from a text key to a connection-point cookie. The key is built from the COM
    /// object's IUnknown pointer, the sink's hash and the interface type's hash. Because of this
    /// map, a sink is advised only once per object and interface, and the cookie is available later
    /// for unadvising.
    /// </summary>
    private static Dictionary<string, int> eventCookies = new Dictionary<string, int>();

    /// <summary>
    /// Stores the wrapper first, then rejects null with ArgumentNullException inside the try. The
    /// catch rethrows only when Debugger.ThrowOnException is set, so otherwise the object is built
    /// with a null wrapper and the defaults below are not applied. On success the context is null,
    /// single-call mode is off and UDP is the transport.
    /// </summary>
    [MethodName("OCSManager")]
    public OcsManager(OCSWrapper wrapper)
    {
        // Debugging pattern used by most methods: a member debugger starts only when debugging is
        // active, every later use checks both conditions again, and StopMemberDebugging runs in
        // finally even when an exception escapes.
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544023736));
        }
        try
        {
            ocsWrapper = wrapper;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544023689));
            }
            if (wrapper == null)
            {
                throw new ArgumentNullException(StringLookup.bu(544023649));
            }
            this.SetContext((UccContext)null);
            this.SetSingleCall(false);
            this.SetTransportMode(UdpTransportMode);
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544023629));
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015239));
            }
        }
        catch (Exception exception)
        {
            // Shared outer handler: it records the exception and each nested InnerException with
            // the debugger. It rethrows only when ThrowOnException is set; otherwise the method
            // ends normally after logging.
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                innerException = exception.InnerException;
                while (innerException != null)
                {
                    debugger.InnerError(innerException);
                    innerException = innerException.InnerException;
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015254));
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Lock-free add: read the current list, combine it with the handler, and store the result only
    /// if the field still holds the list that was read. If another thread changed the field in
    /// between, CompareExchange returns that newer list, which becomes the next expected value, and
    /// the combine is redone. Example: the field holds A, thread 1 builds A+B while thread 2 stores
    /// A+C; thread 1's exchange fails, it rereads A+C and stores A+C+B.
    /// </summary>
    public void AddStateChangedHandler(StateChangedHandler handler)
    {
        StateChangedHandler expected;
        StateChangedHandler current = this.stateChangedHandler;
        do
        {
            expected = current;
            StateChangedHandler combined = (StateChangedHandler)Delegate.Combine(expected, handler);
            current = Interlocked.CompareExchange<StateChangedHandler>(ref this.stateChangedHandler, combined, expected);
        }
        while (current != expected);
    }

    /// <summary>
    /// Same retry loop using Delegate.Remove, which drops the last matching occurrence and returns
    /// the list unchanged when the handler is absent. Removing the only handler leaves the field
    /// null, which the callers treat as no subscribers.
    /// </summary>
    public void RemoveStateChangedHandler(StateChangedHandler handler)
    {
        StateChangedHandler expected;
        StateChangedHandler current = this.stateChangedHandler;
        do
        {
            expected = current;
            StateChangedHandler remaining = (StateChangedHandler)Delegate.Remove(expected, handler);
            current = Interlocked.CompareExchange<StateChangedHandler>(ref this.stateChangedHandler, remaining, expected);
        }
        while (current != expected);
    }

    public bool IsSingleCall()
    {
        return this.singleCall;
    }

    public void SetSingleCall([In] bool value)
    {
        this.singleCall = value;
    }

    public bool IsTelDeferred()
    {
        return this.telDeferred;
    }

    public void SetTelDeferred([In] bool value)
    {
        this.telDeferred = value;
    }

    public bool IsCallCapped()
    {
        return this.callCapped;
    }

    public void SetCallCapped([In] bool value)
    {
        this.callCapped = value;
    }

    /// <summary>
    /// The publication, session and media device managers returned here are null until OnEnable or
    /// CreatePlatform assigns them.
    /// </summary>
    public IUccPublicationManager GetPublicationManager()
    {
        return this.publicationManager;
    }

    public IUccSessionManager GetSessionManager()
    {
        return this.sessionManager;
    }

    public IUccMediaDeviceManager GetMediaDeviceManager()
    {
        return this.mediaDeviceManager;
    }

    /// <summary>
    /// Returns the live dictionary. Changes a caller makes to it affect the id checks in StartCall
    /// and in the session event handlers.
    /// </summary>
    internal Dictionary<int, OcsCallSession> GetCallSessions()
    {
        return this.callSessions;
    }

    internal void SetCallSessions(Dictionary<int, OcsCallSession> value)
    {
        this.callSessions = value;
    }

    public OCSWrapper GetOcsWrapper()
    {
        return this.ocsWrapper;
    }

    public IUccOperationContext GetOperationContext()
    {
        return this.operationContext;
    }

    public void SetOperationContext(IUccOperationContext value)
    {
        this.operationContext = value;
    }

    /// <summary>
    /// Builds the platform on first use. If CreatePlatform leaves the field null, this returns null
    /// and the next call tries again. Each creation attempt also sets enabled to false.
    /// </summary>
    public IUccPlatform GetPlatform()
    {
        if (this.platform == null)
        {
            this.CreatePlatform();
        }
        return this.platform;
    }

    /// <summary>
    /// Creates one URI manager on first use and reuses it afterwards. SubscribeToSelfPresence
    /// builds its own separate manager instead.
    /// </summary>
    public UccUriManager GetUriManager()
    {
        if (this.uriManager == null)
        {
            this.uriManager = new UccUriManagerClass();
        }
        return this.uriManager;
    }

    /// <summary>
    /// The proxy wins whenever it is set, even if its enable failed. The primary is used only when
    /// no proxy exists, and null is returned when neither exists.
    /// </summary>
    internal IUccEndpoint GetActiveEndpoint()
    {
        if (this.ProxyEndpoint == null)
        {
            return this.PrimaryEndpoint;
        }
        else
        {
            return this.ProxyEndpoint;
        }
    }

    /// <summary>
    /// Matches an event sender to a stored endpoint by comparing Id values, proxy first, and
    /// returns that endpoint cast to a session manager. A null result tells the session handlers
    /// the event came from an endpoint this instance does not own, and they return without acting.
    /// </summary>
    internal IUccSessionManager FindSessionManager([In] IUccEndpoint endpoint)
    {
        if (this.ProxyEndpoint != null && endpoint.Id == this.ProxyEndpoint.Id)
        {
            return this.ProxyEndpoint as IUccSessionManager;
        }
        else
        {
            if (this.PrimaryEndpoint != null && endpoint.Id == this.PrimaryEndpoint.Id)
            {
                return this.PrimaryEndpoint as IUccSessionManager;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Same Id matching as FindSessionManager, but returns the stored endpoint object. OnEnable and
    /// OnDisable use it to ignore foreign senders and to decide whether the primary or the proxy
    /// flags change.
    /// </summary>
    internal IUccEndpoint FindEndpoint([In] IUccEndpoint endpoint)
    {
        if (this.ProxyEndpoint != null && endpoint.Id == this.ProxyEndpoint.Id)
        {
            return this.ProxyEndpoint;
        }
        else
        {
            if (this.PrimaryEndpoint != null && endpoint.Id == this.PrimaryEndpoint.Id)
            {
                return this.PrimaryEndpoint;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Returns false when either side is null, so an event that arrives before the primary is
    /// created is never treated as primary.
    /// </summary>
    internal bool IsPrimaryEndpoint([In] IUccEndpoint endpoint)
    {
        if (this.PrimaryEndpoint == null || endpoint == null)
        {
            return false;
        }
        else
        {
            return this.PrimaryEndpoint.Id == endpoint.Id;
        }
    }

    internal bool IsProxyEndpoint([In] IUccEndpoint endpoint)
    {
        if (this.ProxyEndpoint == null || endpoint == null)
        {
            return false;
        }
        else
        {
            return this.ProxyEndpoint.Id == endpoint.Id;
        }
    }

    public UCC_TRANSPORT_MODE GetTransportMode()
    {
        return this.transportMode;
    }

    public void SetTransportMode([In] UCC_TRANSPORT_MODE value)
    {
        this.transportMode = value;
    }

    public UccContext GetContext()
    {
        return this.context;
    }

    public void SetContext([In] UccContext value)
    {
        this.context = value;
    }

    /// <summary>
    /// Reports the proxy's SIP flag whenever a proxy exists, otherwise the primary's flag,
    /// otherwise false. Example: with a proxy set, proxySipActive false and primarySipActive true,
    /// the result is false.
    /// </summary>
    public bool IsSipActive()
    {
        if (this.ProxyEndpoint != null)
        {
            return this.proxySipActive;
        }
        if (this.PrimaryEndpoint != null)
        {
            return this.primarySipActive;
        }
        return false;
    }

    /// <summary>
    /// Writes the value to the flag of each endpoint whose field is set. With both endpoints
    /// present both flags change together; with neither, nothing changes.
    /// </summary>
    public void SetSipActive(bool value)
    {
        if (this.ProxyEndpoint != null)
        {
            this.proxySipActive = value;
        }
        if (this.PrimaryEndpoint != null)
        {
            this.primarySipActive = value;
        }
    }

    /// <summary>
    /// With both endpoints set, the result is true if either telephony flag is set. With only a
    /// primary, it is the primary's flag. With no primary it is false, even when a proxy exists.
    /// Example: primary null, proxy set and proxyTelActive true gives false.
    /// </summary>
    public bool IsTelActive()
    {
        if (this.ProxyEndpoint != null && this.PrimaryEndpoint != null)
        {
            if (this.proxyTelActive)
            {
                return true;
            }
            return this.primaryTelActive;
        }
        return this.PrimaryEndpoint != null && this.primaryTelActive;
    }

    public void SetTelActive(bool value)
    {
        if (this.ProxyEndpoint != null)
        {
            this.proxyTelActive = value;
        }
        if (this.PrimaryEndpoint != null)
        {
            this.primaryTelActive = value;
        }
    }

    public bool IsEnabled()
    {
        return this.enabled;
    }

    /// <summary>
    /// Only assigns the flag; changing it here raises no state-change notification.
    /// </summary>
    public void SetEnabled(bool value)
    {
        if (this.enabled != value)
        {
            this.enabled = value;
        }
    }

    /// <summary>
    /// Login entry point. It picks the transport from lineType, makes sure a platform exists,
    /// builds and configures the primary endpoint, then asks that endpoint to enable. The enable
    /// result arrives later through OnEnable. Any exception in the inner block is logged and leaves
    /// enabled false without notifying state-change subscribers.
    /// </summary>
    [MethodName("CreateLoginSession")]
    public void CreateLoginSession(string userName, string password, string sipAddress, string poolFQDN, string lineType, string sipUri)
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544023593));
        }
        try
        {
            try
            {
                // A lineType equal to the looked-up text selects TCP; every other value, including
                // null, selects TLS. This must run before CreateEndpoint2, which reads the mode
                // when it creates the signaling server.
                if (lineType == StringLookup.bu(544023558))
                {
                    this.SetTransportMode(TcpTransportMode);
                }
                else
                {
                    this.SetTransportMode(TlsTransportMode);
                }
                // GetPlatform returns null only when platform creation failed. In that case
                // nothing is created and the method only logs.
                if (this.GetPlatform() != null)
                {
                    // The log line joins the user name, SIP address, pool FQDN and SIP URI; the
                    // password is not included.
                    this.GetOcsWrapper().GetPresence().WriteLog(string.Concat(new string[] { StringLookup.bu(544023564), userName, StringLookup.bu(544024060), sipAddress, StringLookup.bu(544024017), poolFQDN, StringLookup.bu(544024017), sipUri }), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(string.Concat(new string[] { StringLookup.bu(544024025), userName, StringLookup.bu(544024060), sipAddress, StringLookup.bu(544024017), poolFQDN, StringLookup.bu(544024017), sipUri }));
                    }
                    // Order matters: CreateEndpoint2 must assign PrimaryEndpoint and its settings
                    // before StartEnableSipEndpoint calls Enable. If endpoint creation returned
                    // null, the enable step finds no primary and only marks primary telephony
                    // active.
                    this.CreateEndpoint2(userName, password, sipAddress, poolFQDN, sipUri);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544023988), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544023922));
                    }
                    this.StartEnableSipEndpoint();
                }
                else
                {
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544023895), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544023836));
                    }
                }
            }
            catch (Exception exception)
            {
                this.GetOcsWrapper().GetPresence().WriteLog(string.Concat(StringLookup.bu(544023248), exception.Message, StringLookup.bu(544017747), exception.StackTrace), null);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(StringLookup.bu(544017514), exception);
                }
                this.enabled = false;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015239));
            }
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                innerException = exception.InnerException;
                while (innerException != null)
                {
                    debugger.InnerError(innerException);
                    innerException = innerException.InnerException;
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015254));
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Only requests a disable of both endpoints. The endpoint fields stay set, and the outcome
    /// arrives through OnDisable.
    /// </summary>
    public void ResetEndpoints()
    {
        this.DisableEndpoints();
    }

    /// <summary>
    /// Creates a new platform object, advises platform events, initializes it when not already
    /// initialized, enables tracing when available and advises media device events. Failures in the
    /// inner try are logged and the platform field keeps whatever was assigned. While that field is
    /// non-null, GetPlatform does not call this method again; the Initialize failure path that
    /// clears the field is the exception.
    /// </summary>
    [MethodName("CreatePlatform")]
    private void CreatePlatform()
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544023223));
        }
        try
        {
            try
            {
                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544023176), null);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544023157));
                }
                try
                {
                    // Reset before the object is created, so a new platform means no connection is
                    // reported until OnEnable sets the flag again.
                    this.enabled = false;
                    this.platform = new UccPlatformClass();
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544023121), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544023070));
                    }
                    // Advised before Initialize, so platform events raised from then on reach this
                    // instance. The cookie key includes the new object's IUnknown pointer, so a
                    // recreated platform gets its own registration.
                    AdviseComEvent<_IUccPlatformEvents>(this.platform, this);
                    if (!this.platformInitialized)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544023511));
                        }
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544023476), null);
                        try
                        {
                            // If Initialize throws, platformInitialized stays false. An exception
                            // whose message contains the compared text is logged and processing
                            // continues. Any other exception returns from the method early,
                            // clearing the platform field so the next GetPlatform call retries,
                            // and skipping the tracing and media-device setup.
                            this.platform.Initialize(StringLookup.bu(544023397), this.GetContext());
                            this.platformInitialized = true;
                        }
                        catch (Exception exception)
                        {
                            this.platformInitialized = false;
                            if (!exception.Message.Contains(StringLookup.bu(544023418)))
                            {
                                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544023376) + exception.Message, exception);
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Error(StringLookup.bu(544023303), exception);
                                }
                                this.platform = null;
                                return;
                            }
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544022762));
                            }
                            this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544022737), null);
                        }
                    }
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544022668), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544022612));
                    }
                    // Tracing is requested from the same COM object through an as cast. When the
                    // interface is missing, the cast yields null and tracing is skipped.
                    this.traceSettings = this.platform as IUccTraceSettings;
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544022540), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544023030));
                    }
                    if (this.traceSettings != null)
                    {
                        this.traceSettings.EnableTracing();
                    }
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544022984), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544022960));
                    }
                    // Also a cast of the platform object; device events are advised to this
                    // instance only when the cast succeeds.
                    this.mediaDeviceManager = this.platform as IUccMediaDeviceManager;
                    if (this.mediaDeviceManager == null)
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544022920), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544022865));
                        }
                    }
                    else
                    {
                        AdviseComEvent<_IUccMediaDeviceManagerEvents>(this.mediaDeviceManager, this);
                    }
                }
                catch (Exception exception)
                {
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544022798) + exception.Message + Environment.NewLine + exception.StackTrace, exception);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(StringLookup.bu(544026361), exception);
                    }
                }
                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544026331), null);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026245));
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026209));
                }
            }
            catch (Exception exception)
            {
                Exception innerException;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(exception);
                    innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        debugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    debugger.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544015254));
                }
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Looks up the current user's directory entry by account name and returns the first value of
    /// one property as a string. No search root is set, so the searcher starts from the default
    /// naming context of the current domain. Any failure, such as no matching entry or a missing
    /// property, makes the result an empty string. Only the first value of a multi-valued property
    /// is returned.
    /// </summary>
    [MethodName("FindInActiveDirectory")]
    private string FindInActiveDirectory([In] string propertyName)
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544026225));
        }
        // Feeds only the debugger's stop message; it does not affect the return value.
        string resultText = StringLookup.bu(544026225);
        string found = null;
        string value = null;
        try
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544026189) + propertyName);
            }
            try
            {
                string userName = Environment.UserName;
                // The user name is escaped before it goes into the filter format, so characters
                // such as an asterisk or parentheses in the name match literally instead of
                // changing the filter. PropertiesToLoad limits the result to the one requested
                // attribute.
                DirectorySearcher directorySearcher = new DirectorySearcher()
                {
                    Filter = string.Format(StringLookup.bu(544021768), EscapeLdapFilterValue(userName)),
                    PropertiesToLoad = { propertyName }
                };
                // FindOne returns null when nothing matches. The property access below then
                // throws, and the catch turns that into an empty string.
                SearchResult searchResult = directorySearcher.FindOne();
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    // The debug line reads the same value first, so a missing property throws
                    // here, before the assignment, and still ends in the catch.
                    debugger.Information(StringLookup.bu(544026156) + searchResult.Properties[propertyName][0].ToString());
                }
                found = searchResult.Properties[propertyName][0].ToString();
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(StringLookup.bu(544026173), exception);
                }
                // Failure is signalled by an empty string, not null. Callers test for empty, and
                // GetPhoneExtension reads Length on the result directly.
                found = string.Empty;
            }
            value = found;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                if (value != null)
                {
                    resultText = StringLookup.bu(544017532) + value.ToString();
                }
                else
                {
                    resultText = StringLookup.bu(544017368);
                }
            }
            return value;
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                innerException = exception.InnerException;
                while (innerException != null)
                {
                    debugger.InnerError(innerException);
                    innerException = innerException.InnerException;
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                if (value != null)
                {
                    resultText = StringLookup.bu(544017280);
                }
                else
                {
                    resultText = StringLookup.bu(544017271);
                }
            }
            // Reached only when ThrowOnException is off; an outer failure also yields an empty
            // string.
            return string.Empty;
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging(resultText);
            }
        }
    }

    /// <summary>
    /// Escapes the characters that have meaning in an LDAP filter value by writing a backslash
    /// followed by the character's two-digit hex code; every other character is copied unchanged.
    /// Example: a*(b) becomes a\2a\28b\29. Null or empty input is returned as is. Each input
    /// character is handled once, so the backslashes this method adds are never escaped again.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }
        StringBuilder builder = new StringBuilder(value.Length);
        foreach (char character in value)
        {
            switch (character)
            {
                case '\\':
                    builder.Append("\\5c");
                    break;
                case '*':
                    builder.Append("\\2a");
                    break;
                case '(':
                    builder.Append("\\28");
                    break;
                case ')':
                    builder.Append("\\29");
                    break;
                case '\0':
                    builder.Append("\\00");
                    break;
                default:
                    builder.Append(character);
                    break;
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Reads one directory attribute and splits it on commas. Each part that starts with the
    /// looked-up prefix text is kept with its first three characters removed, and the kept parts
    /// are joined with the separator text in their original order. Example: parts P1, Q, P2 where
    /// P1 and P2 match give P1' + separator + P2'. An empty lookup returns an empty string.
    /// </summary>
    internal string GetSipAddresses()
    {
        if (this.GetOcsWrapper().GetCallController().IsDebugActive())
        {
            this.LogDebug(StringLookup.bu(544026132));
        }
        string addresses = string.Empty;
        string value = this.FindInActiveDirectory(StringLookup.bu(544021479));
        if (string.IsNullOrEmpty(value))
        {
            return string.Empty;
        }
        foreach (string part in value.Split(new char[] { ',' }))
        {
            if (part.StartsWith(StringLookup.bu(544021045)))
            {
                // The first kept part is added without a separator, so the result never starts
                // with one.
                if (addresses == string.Empty)
                {
                    addresses = part.Remove(0, 3);
                }
                else
                {
                    addresses = addresses + StringLookup.bu(544020995) + part.Remove(0, 3);
                }
            }
        }
        return addresses;
    }

    internal string GetDisplayName()
    {
        if (this.GetOcsWrapper().GetCallController().IsDebugActive())
        {
            this.LogDebug(StringLookup.bu(544026601));
        }
        return this.FindInActiveDirectory(StringLookup.bu(544021387));
    }

    /// <summary>
    /// Drops the first four characters of the looked-up value; a value of four characters or fewer
    /// yields an empty string. Example: the seven-character value abc1234 becomes 234, and abcd
    /// becomes empty.
    /// </summary>
    internal string GetPhoneExtension()
    {
        if (this.GetOcsWrapper().GetCallController().IsDebugActive())
        {
            this.LogDebug(StringLookup.bu(544026623));
        }
        string value = this.FindInActiveDirectory(StringLookup.bu(544021223));
        if (value.Length <= 4)
        {
            return string.Empty;
        }
        else
        {
            return value.Remove(0, 4);
        }
    }

    internal string GetEmail()
    {
        if (this.GetOcsWrapper().GetCallController().IsDebugActive())
        {
            this.LogDebug(StringLookup.bu(544026576));
        }
        return this.FindInActiveDirectory(StringLookup.bu(544021464));
    }

    /// <summary>
    /// Splits a directory attribute on commas and discards any part that contains one of seven
    /// excluded texts. A remaining part that contains the first marker is appended with every
    /// occurrence of that marker removed and no separator. A part that contains the prefix text is
    /// appended after the separator with that prefix removed, and parts matching neither are
    /// dropped. Example: kept parts A (marker) then B (prefix) give A' + separator + B'. Errors are
    /// logged, and whatever was built so far is returned.
    /// </summary>
    internal string GetTelAddresses()
    {
        string addresses = string.Empty;
        try
        {
            string value = this.FindInActiveDirectory(StringLookup.bu(544021214));
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            foreach (string part in value.Split(new char[] { ',' }))
            {
                if (!part.Contains(StringLookup.bu(544021183)) && !part.Contains(StringLookup.bu(544021133)) && !part.Contains(StringLookup.bu(544021148)) && !part.Contains(StringLookup.bu(544021100)) && !part.Contains(StringLookup.bu(544021058)) && !part.Contains(StringLookup.bu(544021070)) && !part.Contains(StringLookup.bu(544021083)))
                {
                    if (part.Contains(StringLookup.bu(544021039)))
                    {
                        addresses += part.Replace(StringLookup.bu(544021039), string.Empty);
                    }
                    else if (part.Contains(StringLookup.bu(544021045)))
                    {
                        addresses = addresses + StringLookup.bu(544020995) + part.Replace(StringLookup.bu(544021045), string.Empty);
                    }
                }
            }
        }
        catch (Exception exception)
        {
            this.LogMessage(StringLookup.bu(544021003) + exception.Message + StringLookup.bu(544017747) + exception.StackTrace.ToString(), exception);
        }
        return addresses;
    }

    /// <summary>
    /// Builds the primary endpoint from sipUri, configures authentication, credentials and the
    /// signaling server on it, and advises endpoint and session manager events. Nothing is enabled
    /// here. Failures set LoginInProgress back to false and are logged. PrimaryEndpoint keeps the
    /// created object even when a later configuration step fails.
    /// </summary>
    [MethodName("CreateEndpoint")]
    public void CreateEndpoint2(string userName, string password, string sipAddress, string poolFQDN, string sipUri)
    {
        IUccServerSignalingSettings serverSignalingSetting;
        UccCredential userCredential;
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544026535));
        }
        try
        {
            try
            {
                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544026552) + userName + StringLookup.bu(544026475) + sipAddress + StringLookup.bu(544026435) + poolFQDN + StringLookup.bu(544026435) + sipUri, null);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026443) + userName + StringLookup.bu(544026475) + sipAddress + StringLookup.bu(544026435) + poolFQDN + StringLookup.bu(544026435) + sipUri);
                }
                try
                {
                    // The prefix check lowercases the URI, so an existing prefix in any letter
                    // case is kept, and the looked-up prefix is added only when it is missing.
                    if (!sipUri.ToLower().StartsWith(StringLookup.bu(544015345)))
                    {
                        sipUri = StringLookup.bu(544015345) + sipUri;
                    }
                    this.PrimaryEndpoint = this.GetPlatform().CreateEndpoint(ServerEndpointType, this.GetUriManager().ParseUri(sipUri), null, null);
                    // A null endpoint ends the method without an error. LoginInProgress is never
                    // set, and StartEnableSipEndpoint later finds no primary.
                    if (this.PrimaryEndpoint == null)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544026405));
                            debugger.Information(StringLookup.bu(544025846) + sipUri + StringLookup.bu(544025804));
                        }
                        return;
                    }
                    // Set only after an endpoint exists; the catch below clears it on any later
                    // failure.
                    this.GetOcsWrapper().LoginInProgress = true;
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544025822));
                    }
                    serverSignalingSetting = this.PrimaryEndpoint as IUccServerSignalingSettings;
                    // The endpoint must expose server signaling settings. Otherwise the
                    // ArgumentException lands in the catch below, which clears LoginInProgress
                    // while PrimaryEndpoint stays assigned.
                    if (serverSignalingSetting == null)
                    {
                        throw new ArgumentException(StringLookup.bu(544025336));
                    }
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544025785));
                    }
                    serverSignalingSetting.AllowedAuthenticationModes = 4;
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544025710));
                    }
                    userCredential = null;
                    // The credential source depends on whether presence logging is enabled. With
                    // logging on, the cache's default credential is used and the supplied user
                    // name and password are not used. Otherwise a credential is built from the
                    // user name, the password and the SIP address as the third argument.
                    if (this.GetOcsWrapper().GetPresence() != null && this.GetOcsWrapper().GetPresence().LoggingEnabled())
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544025694), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544025616));
                        }
                        UccCredential defaultCredential = serverSignalingSetting.CredentialCache.DefaultCredential;
                        userCredential = defaultCredential;
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544026106), null);
                    }
                    else
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544026020) + userName + StringLookup.bu(544025998) + sipAddress, null);
                        UccCredential uccCredential = serverSignalingSetting.CredentialCache.CreateCredential(userName, password, sipAddress);
                        userCredential = uccCredential;
                    }
                    // The chosen credential is stored in the cache under one looked-up key text
                    // before the signaling server is created.
                    serverSignalingSetting.CredentialCache.SetCredential(StringLookup.bu(544014974), userCredential);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544025955), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544025934));
                    }
                    // Uses the transport mode set earlier, so CreateLoginSession's TCP or TLS
                    // choice takes effect only if it ran before this call.
                    serverSignalingSetting.Server = serverSignalingSetting.CreateSignalingServer(poolFQDN, this.GetTransportMode());
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544025901));
                    }
                    // Both sinks are advised on the endpoint before any Enable call, so OnEnable,
                    // OnDisable and session events from it reach this instance.
                    AdviseComEvent<_IUccEndpointEvents>(this.PrimaryEndpoint, this);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544025872));
                    }
                    AdviseComEvent<_IUccSessionManagerEvents>(this.PrimaryEndpoint, this);
                }
                catch (Exception exception)
                {
                    this.GetOcsWrapper().LoginInProgress = false;
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544025274) + exception.Message + StringLookup.bu(544025242) + exception.TargetSite.Name, null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(StringLookup.bu(544017514), exception);
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544025208));
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026209));
                }
            }
            catch (Exception exception)
            {
                Exception innerException;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(exception);
                    innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        debugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    debugger.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544015254));
                }
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Clears all four activity flags and both failure flags, then asks the primary endpoint to
    /// enable; the outcome is handled in OnEnable. Without a primary endpoint, only primary
    /// telephony is marked active. If Enable throws, both telephony flags and both failure flags
    /// are set and both SIP flags stay false. IsTelActive then reports true and IsSipActive false.
    /// </summary>
    [MethodName("StartEnableSipEndpoint")]
    public void StartEnableSipEndpoint()
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544025183));
        }
        try
        {
            try
            {
                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544025144), null);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544025117));
                }
                try
                {
                    this.primaryTelActive = false;
                    this.primarySipActive = false;
                    this.IsDisableFailed = false;
                    this.proxyTelActive = false;
                    this.proxySipActive = false;
                    this.IsEndpointFailed = false;
                    if (this.PrimaryEndpoint != null)
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544025498), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544025346));
                        }
                        this.PrimaryEndpoint.Enable(null);
                    }
                    else
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544025577), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544025511));
                        }
                        // With no primary endpoint this is the only state change, and no
                        // state-change notification is raised.
                        this.primaryTelActive = true;
                        return;
                    }
                }
                catch (Exception exception)
                {
                    this.proxyTelActive = true;
                    this.primaryTelActive = true;
                    this.IsDisableFailed = true;
                    this.IsEndpointFailed = true;
                    this.proxySipActive = false;
                    this.primarySipActive = false;
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544024830) + exception.Message, null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(StringLookup.bu(544017514), exception);
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026209));
                }
            }
            catch (Exception exception)
            {
                Exception innerException;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(exception);
                    innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        debugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    debugger.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544015254));
                }
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Builds the proxy URI from presence settings, creates a user-proxy endpoint layered on the
    /// primary, advises its events and enables it; OnEnable reports the result later. If proxy
    /// creation throws, the proxy is cleared, proxy telephony is marked active, and the method
    /// returns without changing enabled or notifying subscribers. Any other failure marks proxy
    /// telephony active, sets IsEndpointFailed and clears enabled.
    /// </summary>
    [MethodName("StartEnableTelEndpoint")]
    public void StartEnableTelEndpoint()
    {
        string uriText;
        string manager;
        UccUri proxyUri;
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544024742));
        }
        try
        {
            try
            {
                try
                {
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544024707), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544024703));
                    }
                    // The default URI is the manager value followed by the separator text. The
                    // branches below either append to it or replace it entirely.
                    uriText = this.GetOcsWrapper().GetPresence().Manager() + StringLookup.bu(544014446);
                    // With no email address the group names form the user part; otherwise the
                    // email address does. With auto-login, the URI is rebuilt from the prefix,
                    // server port, location and separator before that part. Without auto-login,
                    // the part is appended to the manager default. Example: no email and no
                    // auto-login give Manager + separator + GroupNames.
                    if (string.IsNullOrEmpty(this.GetOcsWrapper().GetPresence().EmailAddress()))
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544025075), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544024998));
                        }
                        if (this.GetOcsWrapper().GetPresence().AutoLogin())
                        {
                            uriText = StringLookup.bu(544015345) + this.GetOcsWrapper().GetPresence().ServerPort() + this.GetOcsWrapper().GetPresence().Location() + StringLookup.bu(544014446) + this.GetOcsWrapper().GetPresence().GroupNames();
                        }
                        else
                        {
                            uriText = uriText + this.GetOcsWrapper().GetPresence().GroupNames();
                        }
                    }
                    else
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544024611) + this.GetOcsWrapper().GetPresence().EmailAddress(), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544024599) + this.GetOcsWrapper().GetPresence().EmailAddress());
                        }
                        if (this.GetOcsWrapper().GetPresence().AutoLogin())
                        {
                            uriText = StringLookup.bu(544015345) + this.GetOcsWrapper().GetPresence().ServerPort() + this.GetOcsWrapper().GetPresence().Location() + StringLookup.bu(544014446) + this.GetOcsWrapper().GetPresence().EmailAddress();
                        }
                        else
                        {
                            uriText = uriText + this.GetOcsWrapper().GetPresence().EmailAddress();
                        }
                    }
                    // A URI that starts with the looked-up text, compared in lower case, has its
                    // first four characters replaced by the prefix text before parsing.
                    if (uriText.ToLower().StartsWith(StringLookup.bu(544015554)))
                    {
                        uriText = StringLookup.bu(544015345) + uriText.Substring(4);
                    }
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544024962) + uriText, null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544024945) + uriText);
                    }
                    // If ParseUri fails, proxy creation is skipped entirely and control goes to
                    // the outer catch.
                    proxyUri = this.GetUriManager().ParseUri(uriText);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544024908), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544024837));
                    }
                    manager = this.GetOcsWrapper().GetPresence().Manager();
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028394) + manager, null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544028323) + manager);
                    }
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028288), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544028281));
                    }
                    try
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028254) + proxyUri.Value, null);
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028174) + manager, null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544028610) + proxyUri.Value);
                        }
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544028634) + manager);
                        }
                        // The proxy is layered on the primary endpoint and receives the manager
                        // value and the shared context.
                        this.ProxyEndpoint = this.GetPlatform().CreateProxyEndpoint(UserProxyEndpointType, this.PrimaryEndpoint, proxyUri, manager, this.GetContext());
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028598), null);
                    }
                    catch (Exception exception)
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028538) + exception.Message, exception);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Error(StringLookup.bu(544017514), exception);
                            if (exception.InnerException != null)
                            {
                                debugger.Error(StringLookup.bu(544028465), exception.InnerException);
                            }
                        }
                        // Leaving ProxyEndpoint null keeps the primary as the active endpoint for
                        // calls and presence.
                        this.ProxyEndpoint = null;
                        this.proxyTelActive = true;
                        this.proxySipActive = false;
                        return;
                    }
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028424), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544027846));
                    }
                    // Sinks are advised before Enable so that the proxy's OnEnable completion
                    // reaches this instance.
                    AdviseComEvent<_IUccEndpointEvents>(this.ProxyEndpoint, this);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544027812), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544027748));
                    }
                    AdviseComEvent<_IUccSessionManagerEvents>(this.ProxyEndpoint, this);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544027724), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544027650));
                    }
                    // Guards the case where CreateProxyEndpoint returned no object.
                    if (this.ProxyEndpoint != null)
                    {
                        this.ProxyEndpoint.Enable(null);
                    }
                }
                catch (Exception exception)
                {
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544027672) + exception.Message, exception);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Error(StringLookup.bu(544028099), exception);
                    }
                    this.proxyTelActive = true;
                    this.proxySipActive = false;
                    this.IsEndpointFailed = true;
                    this.enabled = false;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026209));
                }
            }
            catch (Exception exception)
            {
                Exception innerException;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(exception);
                    innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        debugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    debugger.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544015254));
                }
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Requests a disable of the proxy first and then of the primary. Each request has its own try,
    /// so a failure on one never stops the other, and those failures are discarded without logging.
    /// Each endpoint reports completion through OnDisable.
    /// </summary>
    [MethodName("DisableEndpoints")]
    public void DisableEndpoints()
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544028114));
        }
        try
        {
            try
            {
                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028069), null);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544025117));
                }
                try
                {
                    if (this.ProxyEndpoint != null)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544028036));
                        }
                        this.ProxyEndpoint.Disable(null);
                    }
                }
                catch
                {
                }
                try
                {
                    if (this.PrimaryEndpoint != null)
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544028008));
                        }
                        this.PrimaryEndpoint.Disable(null);
                    }
                }
                catch
                {
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027980));
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(StringLookup.bu(544017514) + exception.Message, exception);
                }
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544026209));
            }
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                innerException = exception.InnerException;
                while (innerException != null)
                {
                    debugger.InnerError(innerException);
                    innerException = innerException.InnerException;
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015254));
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Publishes two presence-state instances of the same category in one publication. The first is
    /// a static user-state instance that carries the requested availability. The second is a timed
    /// application-state instance that always carries Available. Both are created with container
    /// argument 2 but different third arguments. Publish runs with a null context, and OnPublish
    /// ignores the result. Any exception, including a null publicationManager before the primary is
    /// enabled or a failed cast, is caught and reported only to the debugger.
    /// </summary>
    [MethodName("PublishAvailability")]
    public void PublishAvailability([In] PresenceAvailability availability)
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544027946));
        }
        try
        {
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027904) + availability);
                    debugger.Information(StringLookup.bu(544027933));
                }
                // Static instance with expiry argument 0. IsManual and the user-state type set
                // below mark it as the availability the user chose.
                IUccCategoryInstance manualInstance = this.publicationManager.CreatePublishableCategoryInstance(StringLookup.bu(544015586), 2, 536870912, StaticExpireType, 0);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027347));
                }
                // The as cast yields null when the instance is not a presence state; the property
                // set that follows then throws into the catch.
                IUccPresenceStateInstance manualState = manualInstance as IUccPresenceStateInstance;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027301));
                }
                manualState.IsManual = true;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027323) + UserPresenceStateType.ToString());
                }
                manualState.Type = UserPresenceStateType;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027279));
                }
                manualState.Availability = (int)availability;
                manualInstance.PublicationOperation = AddPublicationOperation;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027245));
                }
                // Timed instance with expiry argument 10000. Unlike the manual instance, its
                // availability is fixed at Available whatever value was requested.
                IUccCategoryInstance applicationInstance = this.publicationManager.CreatePublishableCategoryInstance(StringLookup.bu(544015586), 2, 805306368, TimedExpireType, 10000);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027174));
                }
                IUccPresenceStateInstance applicationState = applicationInstance as IUccPresenceStateInstance;
                applicationState.IsManual = true;
                applicationState.Availability = (int)PresenceAvailability.Available;
                applicationState.Type = ApplicationPresenceStateType;
                applicationInstance.PublicationOperation = AddPublicationOperation;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027199));
                }
                IUccPublication uccPublication = this.publicationManager.CreatePublication();
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027156));
                }
                // The publication gets this instance as its event sink. Each new publication is a
                // new COM object, so each adds its own cookie entry.
                AdviseComEvent<_IUccPublicationEvent>(uccPublication, this);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027640));
                }
                uccPublication.AddPublishableCategoryInstance(manualInstance);
                uccPublication.AddPublishableCategoryInstance(applicationInstance);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544027522));
                }
                uccPublication.Publish(null);
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(StringLookup.bu(544017514), exception);
                }
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544026209));
            }
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                innerException = exception.InnerException;
                while (innerException != null)
                {
                    debugger.InnerError(innerException);
                    innerException = innerException.InnerException;
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015254));
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Does nothing when no platform exists. Otherwise it clears enabled, disables both endpoints
    /// and shuts the platform down, then forgets the initialized state. Each step is guarded, so a
    /// failure still lets the next step run. OnShutdown clears the platform field later, after a
    /// successful completion, so until then GetPlatform returns the old object.
    /// </summary>
    [MethodName("ShutdownPlatform")]
    public void ShutdownPlatform()
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544027542));
        }
        try
        {
            try
            {
                if (this.platform != null)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544027497));
                    }
                    // SetEnabled raises no notification; subscribers hear false through OnDisable
                    // as each disable completes.
                    this.SetEnabled(false);
                    try
                    {
                        this.DisableEndpoints();
                    }
                    catch (Exception exception)
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544027464) + exception.Message, null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Error(StringLookup.bu(544017514), exception);
                        }
                    }
                    try
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544027433));
                        }
                        this.platform.Shutdown(null);
                    }
                    catch (Exception exception)
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544027464) + exception.Message, null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Error(StringLookup.bu(544026855), exception);
                        }
                    }
                    // Cleared even if Shutdown threw, so the next CreatePlatform call runs
                    // Initialize on the new object.
                    this.platformInitialized = false;
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544026827));
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026209));
                }
            }
            catch (Exception exception)
            {
                Exception innerException;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(exception);
                    innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        debugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    debugger.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544015254));
                }
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Creates an outbound call session and starts it. It returns the new call id on success. It
    /// returns 0 when the id is already taken, the start fails or an exception occurs. It returns
    /// -1 when no session could be built or when the outer handler swallows an error. The counter
    /// is consumed in every case. Example: counter 4 makes this call's id 5; if no endpoint exists
    /// the result is -1, and the next call uses 6.
    /// </summary>
    [MethodName("StartCall")]
    public int StartCall(string number, [In] bool outboundAllowed)
    {
        OcsCallSession session;
        int result;
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544026789));
        }
        string resultText = StringLookup.bu(544026789);
        int callId = -1;
        int returnValue = -1;
        try
        {
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026805) + number);
                }
                this.callCounter = this.callCounter + 1;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026764) + this.callCounter);
                }
                session = null;
                // A number without the separator text uses the active endpoint, which is the proxy
                // when one is set. A number that contains the separator always goes through the
                // primary endpoint.
                if (!number.Contains(StringLookup.bu(544014446)))
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544026732));
                    }
                    if (this.GetActiveEndpoint() != null)
                    {
                        session = new OcsCallSession(this.callCounter, CallDirection.Outbound, this.GetActiveEndpoint() as IUccSessionManager, this);
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544026749));
                    }
                    if (this.PrimaryEndpoint != null)
                    {
                        try
                        {
                            IUccSessionManager primarySessionManager = this.PrimaryEndpoint as IUccSessionManager;
                            if (primarySessionManager != null)
                            {
                                session = new OcsCallSession(this.callCounter, CallDirection.Outbound, primarySessionManager, this);
                            }
                        }
                        catch (Exception exception)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Error(StringLookup.bu(544026664) + exception.Message, exception);
                            }
                        }
                    }
                }
                if (session != null)
                {
                    session.OutboundAllowed(outboundAllowed);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544026640));
                    }
                    // The session is stored before StartSession runs. If OnOutgoingSession fires
                    // for it, that handler's check on the current counter finds this entry and
                    // creates no second session.
                    if (!this.GetCallSessions().ContainsKey(this.callCounter))
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544027109) + this.callCounter + StringLookup.bu(544027130));
                        }
                        this.GetCallSessions().Add(this.callCounter, session);
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544027091) + this.callCounter + StringLookup.bu(544027060));
                        }
                        // An id collision sets the 0 sentinel, which skips StartSession and
                        // becomes the return value; the existing entry is left in place.
                        callId = 0;
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.GetCallSessions())
                            {
                                debugger.Information(StringLookup.bu(544027028) + keyValuePair.Key + StringLookup.bu(544027001) + keyValuePair.Value.CallId() + StringLookup.bu(544026951));
                            }
                            debugger.Information(StringLookup.bu(544018542));
                        }
                    }
                    if (callId != 0)
                    {
                        // The boolean from StartSession decides the outcome; true makes the
                        // counter value the returned id.
                        if (session.StartSession(number))
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544026956) + this.callCounter);
                            }
                            callId = this.callCounter;
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544026891));
                            }
                            // A failed start returns 0, clears the call-capped flag and removes
                            // the entry, so lookups by this id find nothing.
                            callId = 0;
                            if (this.IsCallCapped())
                            {
                                this.SetCallCapped(false);
                            }
                            if (this.GetCallSessions().ContainsKey(this.callCounter))
                            {
                                this.GetCallSessions().Remove(this.callCounter);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // On an exception, the entry under the current counter is removed whether or not
                // this call added it.
                if (this.GetCallSessions().ContainsKey(this.callCounter))
                {
                    this.GetCallSessions().Remove(this.callCounter);
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(StringLookup.bu(544017514), exception);
                }
                callId = 0;
            }
            returnValue = callId;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                resultText = StringLookup.bu(544017532) + returnValue.ToString();
            }
            result = returnValue;
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                for (innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    debugger.InnerError(innerException);
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                resultText = StringLookup.bu(544017280) + returnValue.ToString();
            }
            // The outer handler returns -1, which is different from the 0 that the inner handler
            // returns.
            result = -1;
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging(resultText);
            }
        }
        return result;
    }

    internal void LogDebug(string message)
    {
        this.LogMessage(message, null);
    }

    /// <summary>
    /// Forwards a prefixed message to the call controller's debug output. When the exception's
    /// message contains the marker text, a localized text is appended. That text's key is built
    /// from the part of the exception message after the first occurrence of the split text, up to
    /// the next occurrence if there is one.
    /// </summary>
    internal void LogMessage(string message, Exception exception)
    {
        if (exception != null && exception.Message.Contains(StringLookup.bu(544030439)))
        {
            message = message + StringLookup.bu(544030457) + this.GetOcsWrapper().LocalizeString(StringLookup.bu(544030406) + exception.Message.Split(new string[] { StringLookup.bu(544030412) }, StringSplitOptions.None)[1], StringLookup.bu(544030370)) + StringLookup.bu(544030341);
        }
        this.GetOcsWrapper().GetCallController().DebugMessage(StringLookup.bu(544030349) + message);
    }

    /// <summary>
    /// Attaches eventSink to the connection point that matches interface T on comObject and records
    /// the returned cookie. The key combines the object's IUnknown pointer, the sink's hash code
    /// and T's type hash, so advising the same combination again does nothing. Example: OnEnable
    /// advises session manager events on the primary endpoint, which CreateEndpoint2 already
    /// advised, so the identical key makes the second call a no-op. Null arguments throw
    /// ArgumentNullException.
    /// </summary>
    internal static void AdviseComEvent<T>(object comObject, [In] T eventSink)
    {
        if (comObject == null || (object)eventSink == null)
        {
            throw new ArgumentNullException(StringLookup.bu(544030319), StringLookup.bu(544030330));
        }
        // COM identity gives each object a single IUnknown pointer, so any interface reference to
        // the same object produces the same key.
        IntPtr iUnknownForObject = Marshal.GetIUnknownForObject(comObject);
        int hashCode = eventSink.GetHashCode();
        int typeHashCode = typeof(T).GetHashCode();
        string key = OcsManager.BuildCookieKey(iUnknownForObject, hashCode, typeHashCode);
        if (!OcsManager.eventCookies.ContainsKey(key))
        {
            IConnectionPointContainer connectionPointContainer = (IConnectionPointContainer)comObject;
            Guid gUID = typeof(T).GUID;
            IConnectionPoint connectionPoint;
            // FindConnectionPoint and Advise report failure by throwing. In that case no cookie is
            // stored, and a later call can try again.
            connectionPointContainer.FindConnectionPoint(ref gUID, out connectionPoint);
            int cookie;
            connectionPoint.Advise(eventSink, out cookie);
            OcsManager.eventCookies.Add(key, cookie);
        }
    }

    /// <summary>
    /// Reverses AdviseComEvent for the same object, sink and interface: it looks up the cookie by
    /// the same key, unadvises it on the connection point and removes the entry. A missing key
    /// makes the call a no-op.
    /// </summary>
    public static void UnadviseComEvent<T>(object comObject, [In] T eventSink)
    {
        if (comObject == null || (object)eventSink == null)
        {
            throw new ArgumentNullException(StringLookup.bu(544030259), StringLookup.bu(544030270));
        }
        IntPtr iUnknownForObject = Marshal.GetIUnknownForObject(comObject);
        int hashCode = eventSink.GetHashCode();
        int typeHashCode = typeof(T).GetHashCode();
        string key = OcsManager.BuildCookieKey(iUnknownForObject, hashCode, typeHashCode);
        if (OcsManager.eventCookies.ContainsKey(key))
        {
            int cookie = OcsManager.eventCookies[key];
            IConnectionPointContainer connectionPointContainer = (IConnectionPointContainer)comObject;
            Guid gUID = typeof(T).GUID;
            IConnectionPoint connectionPoint;
            connectionPointContainer.FindConnectionPoint(ref gUID, out connectionPoint);
            connectionPoint.Unadvise(cookie);
            OcsManager.eventCookies.Remove(key);
        }
    }

    /// <summary>
    /// Concatenates the three numbers as decimal text with no separators. Example: pointer 1234,
    /// sink hash 56 and type hash 78 give the key 12345678.
    /// </summary>
    private static string BuildCookieKey(IntPtr iUnknown, int eventInterfaceHashCode, int eventInterfaceTypeHashCode)
    {
        return iUnknown.ToString() + eventInterfaceHashCode.ToString() + eventInterfaceTypeHashCode.ToString();
    }

    /// <summary>
    /// Public names for the advise and unadvise helpers; they add no behaviour of their own.
    /// </summary>
    public static void AdviseEvents<T>(object comObject, [In] T eventSink)
    {
        OcsManager.AdviseComEvent<T>(comObject, eventSink);
    }

    public static void UnadviseEvents<T>(object comObject, [In] T eventSink)
    {
        OcsManager.UnadviseComEvent<T>(comObject, eventSink);
    }

    /// <summary>
    /// Runs on a platform address-change event. It resolves all addresses of this host and flags
    /// the case where any address equals one looked-up text or starts with another. It asks the
    /// wrapper to check the connection only when a network is available and no address was flagged.
    /// </summary>
    public void OnIpAddrChange(UccPlatform sender, [In] object NativeEvent)
    {
        IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());
        bool hasLocalAddress = false;
        foreach (IPAddress address in hostEntry.AddressList)
        {
            // One matching address is enough to set the flag, and the loop keeps going without
            // further effect.
            if (address.ToString() == StringLookup.bu(544030709) || address.ToString().StartsWith(StringLookup.bu(544030661)))
            {
                hasLocalAddress = true;
            }
        }
        if (NetworkInterface.GetIsNetworkAvailable() && !hasLocalAddress)
        {
            this.GetOcsWrapper().CheckConnectionIsUp(false, true, StringLookup.bu(544030676));
        }
    }

    /// <summary>
    /// Clears the platform only when the shutdown event is complete with a non-negative status. A
    /// failed or incomplete event leaves the object in place, so GetPlatform keeps returning it.
    /// </summary>
    [MethodName("OnShutdown")]
    public void OnShutdown(UccPlatform sender, [In] IUccOperationProgressEvent NativeEvent)
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544030633));
        }
        try
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544030654));
            }
            if (NativeEvent.IsComplete && NativeEvent.StatusCode >= 0)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544030574));
                }
                this.platform = null;
                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544030535), null);
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544026209));
            }
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                innerException = exception.InnerException;
                while (innerException != null)
                {
                    debugger.InnerError(innerException);
                    innerException = innerException.InnerException;
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544030504));
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Handles sessions offered to either owned endpoint. An audio/video session gets a new id and
    /// an inbound call session that wraps the event, is wired for call control when it has
    /// participants, and is reported to the wrapper. Other session types, and senders this instance
    /// does not own, are ignored. The first try only writes debug details and swallows its own
    /// errors, so a logging failure never blocks handling.
    /// </summary>
    [MethodName("OnIncomingSession")]
    public void OnIncomingSession([In] IUccEndpoint sender, [In] UccIncomingSessionEvent NativeEvent)
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544030479));
        }
        try
        {
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544029927));
                    debugger.Information(StringLookup.bu(544029898) + ((IUccIncomingSessionEvent)NativeEvent).Inviter.Uri.Value);
                }
            }
            catch
            {
            }
            try
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    if (((IUccIncomingSessionEvent)NativeEvent).Session.Participants != null)
                    {
                        debugger.Information(StringLookup.bu(544029859) + ((IUccIncomingSessionEvent)NativeEvent).Session.Participants.Count.ToString());
                    }
                    else
                    {
                        debugger.Information(StringLookup.bu(544029829));
                    }
                    debugger.Information(StringLookup.bu(544029760) + ((IUccIncomingSessionEvent)NativeEvent).Session.Type.ToString());
                }
                IUccSessionManager uccSessionManager = this.FindSessionManager(sender);
                if (uccSessionManager == null)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544029754));
                    }
                    // A foreign sender returns before the counter moves.
                    return;
                }
                switch (((IUccIncomingSessionEvent)NativeEvent).Session.Type)
                {
                    case AudioVideoSessionType:
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544030201) + this.callCounter);
                        }
                        // A new id is taken only when the next counter value is not already a
                        // key. Because the counter only grows, the next value is normally free.
                        if (!this.GetCallSessions().ContainsKey(this.callCounter + 1))
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544030112));
                            }
                            this.callCounter = this.callCounter + 1;
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544030109) + this.callCounter);
                            }
                            // The inbound session is stored before IncomingEvent and the
                            // call-control wiring, so it is already in the map under its id while
                            // those steps run.
                            this.GetCallSessions().Add(this.callCounter, new OcsCallSession(this.callCounter, CallDirection.Inbound, uccSessionManager, this));
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544029994));
                            }
                            this.GetCallSessions()[this.callCounter].IncomingEvent((IUccIncomingSessionEvent)NativeEvent);
                            // Both participant branches do the same wiring. With zero participants
                            // no call control is attached, yet the wrapper is still told about the
                            // call. A null participant list throws into the catch after the
                            // session has been stored, and the wrapper is then not notified.
                            if (((IUccIncomingSessionEvent)NativeEvent).Session.Participants.Count > 1)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information(StringLookup.bu(544029957));
                                }
                                this.GetCallSessions()[this.callCounter].CallControl(((IUccIncomingSessionEvent)NativeEvent).Session as IUccSessionCallControl);
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information(StringLookup.bu(544029431));
                                }
                                // The call session itself is the call-control sink, cast to the
                                // events interface, so control events go to that session and not
                                // to this manager.
                                AdviseComEvent<_IUccSessionCallControlEvents>(this.GetCallSessions()[this.callCounter].CallControl(), (_IUccSessionCallControlEvents)this.GetCallSessions()[this.callCounter]);
                            }
                            else if (((IUccIncomingSessionEvent)NativeEvent).Session.Participants.Count == 1)
                            {
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information(StringLookup.bu(544029348));
                                }
                                this.GetCallSessions()[this.callCounter].CallControl(((IUccIncomingSessionEvent)NativeEvent).Session as IUccSessionCallControl);
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information(StringLookup.bu(544029431));
                                }
                                AdviseComEvent<_IUccSessionCallControlEvents>(this.GetCallSessions()[this.callCounter].CallControl(), (_IUccSessionCallControlEvents)this.GetCallSessions()[this.callCounter]);
                            }
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544029337) + this.callCounter);
                            }
                            // The wrapper receives the id only after the session is stored and
                            // wired, so its lookups by that id find the session.
                            this.GetOcsWrapper().IncomingCall(this.callCounter);
                        }
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(StringLookup.bu(544028099), exception);
                }
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544026209));
            }
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                innerException = exception.InnerException;
                while (innerException != null)
                {
                    debugger.InnerError(innerException);
                    innerException = innerException.InnerException;
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015254));
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// When the wrapper's initialized flag is set, the event only clears that flag and is otherwise
    /// ignored. Otherwise, if no session is stored under the current counter, a new outbound
    /// session is made under counter plus one around the event's session, started and reported to
    /// the wrapper. If a session is already stored there, only the single-call flag is applied to
    /// it.
    /// </summary>
    [MethodName("OnOutgoingSession")]
    public void OnOutgoingSession(IUccEndpoint sender, UccOutgoingSessionEvent NativeEvent)
    {
        IUccSessionManager uccSessionManager;
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544029265));
        }
        try
        {
            try
            {
                if (!this.GetOcsWrapper().initialized)
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544029225) + (sender.Uri != null ? sender.Uri.User : StringLookup.bu(544029215)));
                    }
                    // A session that StartCall stored under the current counter is found here, so
                    // no second session is made for it.
                    if (!this.GetCallSessions().ContainsKey(this.callCounter))
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544029663) + this.callCounter + StringLookup.bu(544029608));
                        }
                        // A foreign sender returns before the counter moves or anything is stored.
                        uccSessionManager = this.FindSessionManager(sender);
                        if (uccSessionManager == null)
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544029754));
                            }
                            return;
                        }
                        else
                        {
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544029585));
                            }
                            this.callCounter = this.callCounter + 1;
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544029556) + this.callCounter + StringLookup.bu(544029535));
                            }
                            this.GetCallSessions().Add(this.callCounter, new OcsCallSession(this.callCounter, CallDirection.Outbound, uccSessionManager, this));
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544029476));
                            }
                            this.GetCallSessions()[this.callCounter].Session(((IUccOutgoingSessionEvent)NativeEvent).Session);
                            // singleCall is consumed here, so each SetSingleCall(true) marks only
                            // one outgoing session as a consultative transfer.
                            if (this.IsSingleCall())
                            {
                                this.GetCallSessions()[this.callCounter].ConsultativeTransferStarted(true);
                                this.SetSingleCall(false);
                            }
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544029500));
                            }
                            // Started with an empty number; the underlying session comes from the
                            // event rather than from a dialled number.
                            this.GetCallSessions()[this.callCounter].StartSession(string.Empty);
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544029466) + this.callCounter);
                            }
                            this.GetOcsWrapper().OnOutgoingCall(this.callCounter);
                        }
                    }
                    else
                    {
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544029686) + this.callCounter);
                        }
                        if (this.IsSingleCall())
                        {
                            this.GetCallSessions()[this.callCounter].ConsultativeTransferStarted(true);
                            this.SetSingleCall(false);
                        }
                    }
                }
                else
                {
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544028869));
                    }
                    // Clearing the flag means only the first outgoing session after it was set is
                    // skipped; later ones are tracked.
                    this.GetOcsWrapper().initialized = false;
                }
            }
            catch (Exception exception)
            {
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(StringLookup.bu(544017514), exception);
                }
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544026209));
            }
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                for (innerException = exception.InnerException; innerException != null; innerException = innerException.InnerException)
                {
                    debugger.InnerError(innerException);
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015254));
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Ignores senders that are not owned endpoints and events that are not complete. A completed
    /// event always notifies subscribers with false first, whatever its status, and a negative
    /// status also logs the endpoint and status details. Next, the disabled endpoint's SIP flag is
    /// cleared and its failure flag is set, even after a successful disable. enabled is cleared
    /// only when no endpoint field is set; this handler leaves both fields assigned.
    /// </summary>
    [MethodName("OnDisable")]
    public void OnDisable([In] IUccEndpoint sender, [In] IUccOperationProgressEvent NativeEvent)
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544028800));
        }
        try
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015189));
            }
            IUccEndpoint uccEndpoint = this.FindEndpoint(sender);
            if (uccEndpoint == null)
            {
                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028816), null);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544028706));
                }
                return;
            }
            if (NativeEvent.IsComplete)
            {
                if (this.stateChangedHandler != null)
                {
                    this.stateChangedHandler(false);
                }
                if (NativeEvent.StatusCode >= 0)
                {
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544029159), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544029151));
                    }
                }
                else
                {
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544029064) + sender.Uri.Value + StringLookup.bu(544029037) + sender.Id, null);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544029048) + NativeEvent.StatusText + StringLookup.bu(544028961) + NativeEvent.StatusCode.ToString(), null);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544028986) + sender.MediaCapabilities.ToString(), null);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544032493) + sender.SignalingCapabilities.ToString(), null);
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544032425) + sender.Type.ToString(), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544032406) + sender.Uri.Value);
                        debugger.Information(StringLookup.bu(544032364) + NativeEvent.StatusText + StringLookup.bu(544028961) + NativeEvent.StatusCode.ToString());
                        debugger.Information(StringLookup.bu(544032334) + sender.MediaCapabilities.ToString());
                        debugger.Information(StringLookup.bu(544032314) + sender.SignalingCapabilities.ToString());
                        debugger.Information(StringLookup.bu(544032747) + sender.Type.ToString());
                    }
                }
                // Anything that is not the primary here is the proxy, because FindEndpoint
                // returned one of the two.
                if (this.IsPrimaryEndpoint(uccEndpoint))
                {
                    this.primarySipActive = false;
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544032709), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544032695));
                    }
                    this.IsDisableFailed = true;
                }
                else
                {
                    this.proxySipActive = false;
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544032666), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544032580));
                    }
                    this.IsEndpointFailed = true;
                }
                if (this.GetActiveEndpoint() == null)
                {
                    this.enabled = false;
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544032555), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544032529));
                    }
                }
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544026209));
            }
        }
        catch (Exception exception)
        {
            Exception innerException;
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Error(exception);
                innerException = exception.InnerException;
                while (innerException != null)
                {
                    debugger.InnerError(innerException);
                    innerException = innerException.InnerException;
                }
                debugger.LastException = exception;
            }
            if (Debugger.ThrowOnException)
            {
                throw exception;
            }
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.Information(StringLookup.bu(544015254));
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Reacts to enable completion. An incomplete event with a non-negative status does nothing. A
    /// negative status marks the endpoint's telephony active, clears SIP and enabled, and notifies
    /// false. A successful primary enable sets up the managers, presence and publications, then
    /// either enables a proxy or, under auto-login, reports the connection up. A successful proxy
    /// enable reports the connection up.
    /// </summary>
    [MethodName("OnEnable")]
    public void OnEnable(IUccEndpoint sender, IUccOperationProgressEvent NativeEvent)
    {
        IDebugger debugger = null;
        if (Debugger.DebuggingIsActive)
        {
            debugger = Debugger.UserDebugger.StartMemberDebugging(StringLookup.bu(544031987));
        }
        try
        {
            try
            {
                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544031938), null);
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544025117));
                }
                IUccEndpoint uccEndpoint = this.FindEndpoint(sender);
                if (uccEndpoint == null)
                {
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544031957), null);
                    if (Debugger.DebuggingIsActive && debugger != null)
                    {
                        debugger.Information(StringLookup.bu(544028706));
                    }
                    return;
                }
                if (NativeEvent.IsComplete && NativeEvent.StatusCode >= 0)
                {
                    this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544031846) + sender.Uri.Value + StringLookup.bu(544031814) + NativeEvent.StatusCode.ToString() + StringLookup.bu(544031835) + NativeEvent.StatusText, null);
                    if (this.IsPrimaryEndpoint(uccEndpoint))
                    {
                        this.primarySipActive = true;
                        // All three managers are the primary endpoint itself, and they must be set
                        // before SubscribeToSelfPresence and the publish calls that use them.
                        this.subscriptionManager = (IUccSubscriptionManager)uccEndpoint;
                        this.publicationManager = (IUccPublicationManager)uccEndpoint;
                        // SubscribeToSelfPresence and PublishContainerMembers rethrow their
                        // errors. A failure in either skips the remaining steps, including proxy
                        // creation, and ends in the outer handler.
                        this.SubscribeToSelfPresence();
                        this.sessionManager = (IUccSessionManager)uccEndpoint;
                        // This object was already advised for these events in CreateEndpoint2, so
                        // the identical cookie key makes this call a no-op.
                        AdviseComEvent<_IUccSessionManagerEvents>(this.sessionManager, this);
                        // PublishAvailability catches its own errors, so a failed availability
                        // publish does not stop the steps that follow.
                        this.PublishAvailability(PresenceAvailability.Available);
                        this.PublishContainerMembers();
                        // When the proxy's SIP flag is already set, nothing further happens for
                        // this primary event.
                        if (!this.proxySipActive)
                        {
                            this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544031779), null);
                            if (Debugger.DebuggingIsActive && debugger != null)
                            {
                                debugger.Information(StringLookup.bu(544031761));
                            }
                            // Without auto-login, a proxy endpoint is created and enabled, and the
                            // connection counts as up only when the proxy's own OnEnable succeeds.
                            // With auto-login, the primary alone is enough.
                            if (!this.GetOcsWrapper().GetPresence().AutoLogin())
                            {
                                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544032242), null);
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information(StringLookup.bu(544032167));
                                }
                                this.StartEnableTelEndpoint();
                            }
                            else
                            {
                                this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544032146), null);
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information(StringLookup.bu(544032080));
                                }
                                this.enabled = true;
                                if (Debugger.DebuggingIsActive && debugger != null)
                                {
                                    debugger.Information(StringLookup.bu(544032008));
                                }
                                if (this.stateChangedHandler != null)
                                {
                                    this.stateChangedHandler(true);
                                }
                            }
                        }
                    }
                    else if (this.IsProxyEndpoint(uccEndpoint))
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544031425), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544031371));
                        }
                        this.proxySipActive = true;
                        // SetSipActive also marks the primary's SIP flag, because both endpoint
                        // fields are set at this point.
                        this.SetSipActive(true);
                        this.enabled = true;
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544032008));
                        }
                        if (this.stateChangedHandler != null)
                        {
                            this.stateChangedHandler(true);
                        }
                    }
                }
                else if (NativeEvent.StatusCode < 0)
                {
                    if (this.IsPrimaryEndpoint(uccEndpoint))
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544031332) + NativeEvent.StatusText + StringLookup.bu(544031312) + NativeEvent.StatusCode.ToString(), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544031266) + NativeEvent.StatusText + StringLookup.bu(544031232) + NativeEvent.StatusCode.ToString(StringLookup.bu(544031251)));
                        }
                        this.primaryTelActive = true;
                        this.primarySipActive = false;
                        // SetSipActive(false) also clears the proxy's SIP flag when a proxy
                        // exists.
                        this.SetSipActive(false);
                        this.enabled = false;
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544031259));
                        }
                        if (this.stateChangedHandler != null)
                        {
                            this.stateChangedHandler(false);
                        }
                    }
                    else if (this.IsProxyEndpoint(uccEndpoint))
                    {
                        this.GetOcsWrapper().GetPresence().WriteLog(StringLookup.bu(544031707) + NativeEvent.StatusText + StringLookup.bu(544031232) + NativeEvent.StatusCode.ToString(), null);
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544031627) + NativeEvent.StatusText + StringLookup.bu(544031232) + NativeEvent.StatusCode.ToString(StringLookup.bu(544031251)));
                        }
                        this.proxyTelActive = true;
                        this.proxySipActive = false;
                        // SetSipActive(false) also clears the primary's SIP flag, since the
                        // primary is set whenever a proxy exists.
                        this.SetSipActive(false);
                        this.enabled = false;
                        if (Debugger.DebuggingIsActive && debugger != null)
                        {
                            debugger.Information(StringLookup.bu(544031597));
                        }
                        if (this.stateChangedHandler != null)
                        {
                            this.stateChangedHandler(false);
                        }
                    }
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544026209));
                }
            }
            catch (Exception exception)
            {
                Exception innerException;
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Error(exception);
                    innerException = exception.InnerException;
                    while (innerException != null)
                    {
                        debugger.InnerError(innerException);
                        innerException = innerException.InnerException;
                    }
                    debugger.LastException = exception;
                }
                if (Debugger.ThrowOnException)
                {
                    throw exception;
                }
                if (Debugger.DebuggingIsActive && debugger != null)
                {
                    debugger.Information(StringLookup.bu(544015254));
                }
            }
        }
        finally
        {
            if (Debugger.DebuggingIsActive && debugger != null)
            {
                debugger.StopMemberDebugging();
            }
        }
    }

    /// <summary>
    /// Publishes one container category instance holding a single member, created from a null first
    /// argument and the default scope. The creation arguments 0 and 100 and a static expiry of 0
    /// are passed as given. Exceptions from publishing propagate to OnEnable.
    /// </summary>
    private void PublishContainerMembers()
    {
        IUccCategoryInstance uccCategoryInstance = this.publicationManager.CreatePublishableCategoryInstance(StringLookup.bu(544031533), 0, 100, StaticExpireType, 0);
        IUccContainer uccContainer = (IUccContainer)uccCategoryInstance;
        uccCategoryInstance.PublicationOperation = AddPublicationOperation;
        IUccContainerMember uccContainerMember = this.publicationManager.CreateContainerMember(null, DefaultMembershipScope);
        uccContainer.AddMember(uccContainerMember);
        this.PublishCategoryInstance(uccCategoryInstance);
    }

    /// <summary>
    /// Wraps one instance in a new publication, advises this instance on it and publishes with a
    /// null context. A null publication publishes nothing. Both catch blocks rethrow, so the caller
    /// sees every failure.
    /// </summary>
    private void PublishCategoryInstance(IUccCategoryInstance categoryInstance)
    {
        try
        {
            IUccPublication uccPublication = this.publicationManager.CreatePublication();
            if (uccPublication != null)
            {
                AdviseComEvent<_IUccPublicationEvent>(uccPublication, this);
                uccPublication.AddPublishableCategoryInstance(categoryInstance);
                uccPublication.Publish(null);
            }
        }
        catch (COMException comException)
        {
            throw comException;
        }
        catch (Exception exception)
        {
            throw exception;
        }
    }

    /// <summary>
    /// Creates a presence subscription for a presentity built from the active endpoint's URI, then
    /// creates a second subscription that only receives four category names. The URI comes from
    /// GetActiveEndpoint, so a proxy still set from an earlier enable supplies it instead of the
    /// primary. COM errors are rethrown to OnEnable.
    /// </summary>
    private void SubscribeToSelfPresence()
    {
        try
        {
            this.presenceSubscription = this.subscriptionManager.CreateSubscription(null);
            UccUri uccUri = (new UccUriManagerClass()).ParseUri(this.GetActiveEndpoint().Uri.Value);
            this.selfPresentity = this.presenceSubscription.CreatePresentity(uccUri, null);
            // Presentity and subscription sinks are advised before Subscribe, so the first
            // notifications reach this instance.
            AdviseComEvent<_IUccPresentityEvents>(this.selfPresentity, this);
            AdviseComEvent<_IUccSubscriptionEvents>(this.presenceSubscription, this);
            this.presenceSubscription.AddPresentity(this.selfPresentity);
            this.presenceSubscription.AddCategoryName(StringLookup.bu(544031490));
            this.presenceSubscription.AddCategoryName(StringLookup.bu(544031533));
            this.presenceSubscription.AddCategoryName(StringLookup.bu(544015622));
            this.presenceSubscription.AddCategoryName(StringLookup.bu(544031507));
            this.presenceSubscription.AddCategoryName(StringLookup.bu(544031516));
            this.presenceSubscription.Subscribe(null);
            // Created from the same manager with its own sink; unlike the first subscription, no
            // presentity is added to it.
            this.categorySubscription = this.subscriptionManager.CreateSubscription(null);
            AdviseComEvent<_IUccSubscriptionEvents>(this.categorySubscription, this);
            this.categorySubscription.AddCategoryName(StringLookup.bu(544016140));
            this.categorySubscription.AddCategoryName(StringLookup.bu(544015586));
            this.categorySubscription.AddCategoryName(StringLookup.bu(544030962));
            this.categorySubscription.AddCategoryName(StringLookup.bu(544030969));
        }
        catch (COMException comException)
        {
            throw comException;
        }
    }

    /// <summary>
    /// The publication, media device, server signalling, category and subscription handlers below
    /// have empty bodies. The interfaces require them, and their outcomes, including publish and
    /// subscribe results, are not acted on.
    /// </summary>
    public void OnPublicationRequired([In] IUccPublicationManager sender, [In] object NativeEvent)
    {
    }

    public void OnPublish([In] IUccPublication sender, [In] IUccOperationProgressEvent NativeEvent)
    {
    }

    public void OnMediaDeviceAdded([In] IUccMediaDeviceManager sender, [In] UccMediaDeviceChangeEvent NativeEvent)
    {
    }

    public void OnMediaDeviceRemoved([In] IUccMediaDeviceManager sender, [In] UccMediaDeviceChangeEvent NativeEvent)
    {
    }

    public void OnRecommendedMediaDeviceChanged([In] IUccMediaDeviceManager sender, [In] UccMediaDeviceChangeEvent NativeEvent)
    {
    }

    public void OnSelectedMediaDeviceChanged([In] IUccMediaDeviceManager sender, [In] UccMediaDeviceChangeEvent NativeEvent)
    {
    }

    void _IUccServerSignalingSettingsEvents.OnFindServer([In] IUccEndpoint sender, [In] UccFindServerEvent NativeEvent)
    {
    }

    void _IUccCategoryInstanceEvents.OnCategoryInstanceValueModified(IUccCategoryInstance sender, object NativeEvent)
    {
    }

    void _IUccCategoryContextEvents.OnCategoryInstanceAdded(IUccCategoryContext sender, UccCategoryInstanceEvent NativeEvent)
    {
    }

    void _IUccCategoryContextEvents.OnCategoryInstanceRemoved(IUccCategoryContext sender, UccCategoryInstanceEvent NativeEvent)
    {
    }

    void _IUccPresentityEvents.OnCategoryContextAdded([In] UccPresentity sender, UccCategoryContextEvent NativeEvent)
    {
    }

    void _IUccPresentityEvents.OnCategoryContextRemoved([In] UccPresentity sender, UccCategoryContextEvent NativeEvent)
    {
    }

    void _IUccSubscriptionEvents.OnQuery([In] UccSubscription sender, UccSubscriptionEvent NativeEvent)
    {
    }

    void _IUccSubscriptionEvents.OnSubscribe([In] UccSubscription sender, UccSubscriptionEvent NativeEvent)
    {
    }

    void _IUccSubscriptionEvents.OnUnsubscribe([In] UccSubscription sender, UccSubscriptionEvent NativeEvent)
    {
    }

    /// <summary>
    /// Despite the name, returns the largest call id whose session reports both sides connected, or
    /// -1 when none does. Keys not above the current result are skipped without asking their
    /// session, and the result only grows, so dictionary order does not change the answer. Example:
    /// keys 2 and 7 connected and 5 not connected yield 7.
    /// </summary>
    internal int GetFirstActiveCallId()
    {
        int result = -1;
        foreach (KeyValuePair<int, OcsCallSession> keyValuePair in this.GetCallSessions())
        {
            if (result >= keyValuePair.Key)
            {
                continue;
            }
            if (keyValuePair.Value.AreBothConnected())
            {
                result = keyValuePair.Key;
            }
        }
        return result;
    }
}
