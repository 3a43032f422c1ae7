// Stand-in for the UCC API interop (Microsoft.Office.Interop.UccApi): the platform, its media
// devices, and the endpoints that sign in against UccServer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.UccApi
{
    public class UccPlatform : UccEventSource, IUccPlatform, IUccMediaDeviceManager, IUccTraceSettings
    {
        private readonly List<Endpoint> endpoints = new List<Endpoint>();
        /// <summary>
        /// A fixed microphone and speaker pair stands in for the machine's devices, and nothing
        /// here adds or removes one, so no device event is raised.
        /// </summary>
        private readonly IUccMediaDevice[] devices = { new Device("Microphone", true), new Device("Speakers", false) };

        /// <summary>
        /// Initialize ignores its arguments, and EnableTracing writes no trace log.
        /// </summary>
        public void Initialize(string applicationName, UccContext context) { }
        public void EnableTracing() { }

        public IUccEndpoint CreateEndpoint(UCC_ENDPOINT_TYPE type, UccUri uri, string endpointId, UccContext context)
            => Add(new Endpoint(this, type, uri, null));

        public IUccEndpoint CreateProxyEndpoint(UCC_ENDPOINT_TYPE type, IUccEndpoint endpoint, UccUri uri, string manager, UccContext context)
            => Add(new Endpoint(this, type, uri, (Endpoint)endpoint));

        private Endpoint Add(Endpoint endpoint) { endpoints.Add(endpoint); return endpoint; }

        /// <summary>Signs every endpoint of this platform out and reports the shutdown.</summary>
        public void Shutdown(UccOperationContext context)
        {
            foreach (Endpoint endpoint in endpoints) endpoint.SignOut();
            endpoints.Clear();
            Raise<_IUccPlatformEvents>(sink => sink.OnShutdown(this, new OperationProgress(0, "Shutdown", context)));
        }

        /// <summary>
        /// mediaType is ignored; send-receive gives both devices, capture gives the microphone, and
        /// any other direction gives the speakers.
        /// </summary>
        public IUccCollection GetDevices(UCC_MEDIA_TYPES mediaType, UCC_MEDIA_DIRECTIONS direction)
            => new UccCollection(Array.FindAll(devices, d => direction == UCC_MEDIA_DIRECTIONS.UCCMD_SEND_RECEIVE || ((Device)d).Capture == (direction == UCC_MEDIA_DIRECTIONS.UCCMD_CAPTURE)));

        public void SetSelectedDevice(UCC_AUDIO_VIDEO_DEVICE_CATEGORY category, UCC_MEDIA_TYPES mediaType, UCC_MEDIA_DIRECTIONS direction, IUccMediaDevice device) { }

        private class Device : IUccAudioMediaDevice
        {
            internal readonly bool Capture;
            internal Device(string id, bool capture) { Id = id; Capture = capture; }
            public string Id { get; }
            public UCC_MEDIA_TYPES MediaType => UCC_MEDIA_TYPES.UCCMT_AUDIO;
            public bool IsMuted => false;
        }
    }
    public class UccPlatformClass : UccPlatform { }

    /// <summary>
    /// A signed-in identity: signaling settings, credentials, and the session, publication and
    /// subscription managers. A proxy endpoint signs in through its primary endpoint.
    /// </summary>
    internal class Endpoint : UccEventSource, IUccEndpoint, IUccServerSignalingSettings, IUccCredentialCache,
        IUccSessionManager, IUccPublicationManager, IUccSubscriptionManager
    {
        internal readonly UccPlatform Platform;
        internal readonly Endpoint Primary;
        private UccCredential credential;

        internal Endpoint(UccPlatform platform, UCC_ENDPOINT_TYPE type, UccUri uri, Endpoint primary)
        {
            Platform = platform; Type = type; Uri = uri; Primary = primary;
        }

        /// <summary>The account the endpoint signed in with.</summary>
        internal string UserName => Primary != null ? Primary.UserName : credential == null ? null : credential.IsDefault ? Environment.UserName : credential.UserName;

        public string Id { get; } = Guid.NewGuid().ToString();
        public UccUri Uri { get; }
        public UCC_ENDPOINT_TYPE Type { get; }
        public int MediaCapabilities => 1;
        public int SignalingCapabilities => 1;
        public int AllowedAuthenticationModes { get; set; }
        public IUccCredentialCache CredentialCache => this;
        public IUccSignalingServer Server { get; set; }

        public IUccSignalingServer CreateSignalingServer(string address, UCC_TRANSPORT_MODE transport) => new SignalingServer { ServerAddress = address };
        /// <summary>
        /// No DNS lookup is made: the domain itself comes back as the only server.
        /// </summary>
        public void FindServer(string domain, UccOperationContext context)
            => Raise<_IUccServerSignalingSettingsEvents>(sink => sink.OnFindServer(this, new UccFindServerEvent { SignalingServers = new UccCollection(new[] { new SignalingServer { ServerAddress = domain } }) }));

        public UccCredential DefaultCredential => new UccCredential { IsDefault = true };
        public UccCredential CreateCredential(string userName, string password, string domain) => new UccCredential { UserName = userName, Password = password, Domain = domain };
        public void SetCredential(string realm, UccCredential credential) => this.credential = credential;

        /// <summary>Signs in: the account must be known to UccServer and the password match.</summary>
        public void Enable(UccOperationContext context)
        {
            // Instead of registering with a SIP server, sign-in checks the in-process UccServer,
            // and a proxy only needs its primary endpoint signed in.
            bool ok = Primary != null ? UccServer.Endpoints.Contains(Primary) : UccServer.CheckLogin(credential);
            if (ok && !UccServer.Endpoints.Contains(this)) UccServer.Endpoints.Add(this);
            var progress = ok ? new OperationProgress(0, "OK", context) : new OperationProgress(unchecked((int)0x80070005), "Unauthorized", context);
            Raise<_IUccEndpointEvents>(sink => sink.OnEnable(this, progress));
        }

        public void Disable(UccOperationContext context)
        {
            SignOut();
            Raise<_IUccEndpointEvents>(sink => sink.OnDisable(this, new OperationProgress(0, "OK", context)));
        }

        /// <summary>Signed out: the server ends the calls the endpoint still has.</summary>
        internal void SignOut()
        {
            UccServer.Endpoints.Remove(this);
            foreach (Session call in UccServer.Calls.Where(c => c.Endpoint == this).ToList()) call.End(UCC_PARTICIPANT_STATE_CHANGE_REASON.UCCPSCR_PLATFORM_DROP);
        }

        public IUccSession CreateSession(UCC_SESSION_TYPE type, UccContext context) => new Session(this, type, null);

        /// <summary>Called when a session of this endpoint starts dialling out.</summary>
        internal void ReportOutgoing(Session session)
            => Raise<_IUccSessionManagerEvents>(sink => sink.OnOutgoingSession(this, new UccOutgoingSessionEvent { Session = session }));

        /// <summary>
        /// The container, instance id and expiry arguments are ignored.
        /// </summary>
        public IUccCategoryInstance CreatePublishableCategoryInstance(string categoryName, int containerId, int instanceId, UCC_CATEGORY_INSTANCE_EXPIRE_TYPE expireType, int expires)
            => categoryName == "contact" ? (IUccCategoryInstance)new UccContact(categoryName) : new CategoryInstance(categoryName);
        public IUccPublication CreatePublication() => new Publication(this);
        public IUccContainerMember CreateContainerMember(object source, UCC_CONTAINER_MEMBERSHIP_SCOPE scope) => new ContainerMember();
        public UccSubscription CreateSubscription(UccContext context) => new UccSubscription(this);

        private class SignalingServer : IUccSignalingServer { public string ServerAddress { get; set; } }
        private class ContainerMember : IUccContainerMember { }
    }
}
