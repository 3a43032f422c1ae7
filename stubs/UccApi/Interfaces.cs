// Stand-in for the UCC API interop (Microsoft.Office.Interop.UccApi): the interfaces the OCS
// plug-in calls and casts between, with only the members it uses.
using System.Collections;

namespace Microsoft.Office.Interop.UccApi
{
    /// <summary>A COM collection: Count, a 1-based indexer, and enumeration.</summary>
    public interface IUccCollection : IEnumerable
    {
        int Count { get; }
        object this[int index] { get; }
    }

    public interface IUccUri
    {
        string Value { get; }
        string User { get; }
        string UserAtHost { get; }
        string Host { get; }
    }

    public interface IUccUriManager { UccUri ParseUri(string uri); }
    public interface IUccContext { }
    public interface IUccOperationContext { }
    public interface IUccProperty { object Value { get; } }
    public interface IUccReadOnlyPropertyCollection : IEnumerable { }

    public interface IUccOperationProgressEvent
    {
        bool IsComplete { get; }
        int StatusCode { get; }
        string StatusText { get; }
        UccOperationContext OriginalOperationContext { get; }
        IUccReadOnlyPropertyCollection Properties { get; }
    }

    public interface IUccPlatform
    {
        void Initialize(string applicationName, UccContext context);
        IUccEndpoint CreateEndpoint(UCC_ENDPOINT_TYPE type, UccUri uri, string endpointId, UccContext context);
        IUccEndpoint CreateProxyEndpoint(UCC_ENDPOINT_TYPE type, IUccEndpoint endpoint, UccUri uri, string manager, UccContext context);
        void Shutdown(UccOperationContext context);
    }

    public interface IUccTraceSettings { void EnableTracing(); }

    public interface IUccMediaDevice
    {
        string Id { get; }
        UCC_MEDIA_TYPES MediaType { get; }
    }

    public interface IUccAudioMediaDevice : IUccMediaDevice { bool IsMuted { get; } }

    public interface IUccMediaDeviceManager
    {
        IUccCollection GetDevices(UCC_MEDIA_TYPES mediaType, UCC_MEDIA_DIRECTIONS direction);
        void SetSelectedDevice(UCC_AUDIO_VIDEO_DEVICE_CATEGORY category, UCC_MEDIA_TYPES mediaType, UCC_MEDIA_DIRECTIONS direction, IUccMediaDevice device);
    }

    public interface IUccEndpoint
    {
        string Id { get; }
        UccUri Uri { get; }
        UCC_ENDPOINT_TYPE Type { get; }
        int MediaCapabilities { get; }
        int SignalingCapabilities { get; }
        void Enable(UccOperationContext context);
        void Disable(UccOperationContext context);
    }

    public interface IUccSignalingServer { string ServerAddress { get; } }

    public interface IUccCredentialCache
    {
        UccCredential DefaultCredential { get; }
        UccCredential CreateCredential(string userName, string password, string domain);
        void SetCredential(string realm, UccCredential credential);
    }

    public interface IUccServerSignalingSettings
    {
        int AllowedAuthenticationModes { get; set; }
        IUccCredentialCache CredentialCache { get; }
        IUccSignalingServer Server { get; set; }
        IUccSignalingServer CreateSignalingServer(string address, UCC_TRANSPORT_MODE transport);
        void FindServer(string domain, UccOperationContext context);
    }

    public interface IUccSessionManager { IUccSession CreateSession(UCC_SESSION_TYPE type, UccContext context); }

    public interface IUccSession
    {
        UCC_SESSION_TYPE Type { get; }
        IUccCollection Participants { get; }
        IUccSessionParticipant LocalParticipant { get; }
        IUccSessionParticipant CreateParticipant(UccUri uri, UccContext context);
        void AddParticipant(IUccSessionParticipant participant, UccOperationContext context);
        void RemoveParticipant(IUccSessionParticipant participant, UccOperationContext context);
        void Terminate(UCC_REJECT_OR_TERMINATE_REASON reason, UccOperationContext context);
    }

    public interface IUccSessionCallControl
    {
        void BlindTransfer(UccUri target, UccOperationContext context);
        void ConsultativeTransfer(IUccSession consultSession, UccOperationContext context);
    }

    public interface IUccSessionParticipant
    {
        UccUri Uri { get; }
        UCC_SESSION_ENTITY_STATE State { get; }
        bool IsLocal { get; }
        IUccSession Session { get; }
    }

    public interface IUccMediaChannel { int PreferredMedia { get; set; } }

    public interface IUccAudioVideoSessionParticipant : IUccSessionParticipant
    {
        IUccMediaChannel CreateChannel(UCC_MEDIA_TYPES mediaType, UccContext context);
        void AddChannel(IUccMediaChannel channel);
    }

    public interface IUccIncomingSessionEvent
    {
        IUccSession Session { get; }
        IUccSessionParticipant Inviter { get; }
        void Accept();
        void Reject(UCC_REJECT_OR_TERMINATE_REASON reason);
    }

    public interface IUccOutgoingSessionEvent { IUccSession Session { get; } }

    public interface IUccCategoryContext { string Name { get; } }

    public interface IUccCategoryInstance
    {
        IUccCategoryContext CategoryContext { get; }
        UCC_PUBLICATION_OPERATION_TYPE PublicationOperation { get; set; }
        IUccCategoryInstance CreatePublishableCategoryInstance();
    }

    public interface IUccPresenceStateInstance : IUccCategoryInstance
    {
        bool IsManual { get; set; }
        UCC_PRESENCE_STATE_TYPE Type { get; set; }
        int Availability { get; set; }
        IUccCollection Activities { get; }
    }

    public interface IUccPresenceActivity
    {
        void GetAvailabilityRange(out int lowerBound, out int upperBound);
        IEnumerable CustomStrings { get; }
    }

    public interface IUccPresenceContactCardIdentity { string DisplayName { get; } }
    public interface IUccPresenceContactCardPhone { string Url { get; } }

    public interface IUccPresenceContactCardInstance : IUccCategoryInstance
    {
        IUccPresenceContactCardIdentity Identity { get; }
        IUccCollection Phones { get; }
    }

    public interface IUccContact
    {
        UccUri Uri { get; set; }
        IUccCollection Groups { get; }
    }

    public interface IUccGroup { string Name { get; } }
    public interface IUccContainerMember { }
    public interface IUccContainer { void AddMember(IUccContainerMember member); }
    public interface IUccContainerMembershipManager { }

    public interface IUccPublication
    {
        void AddPublishableCategoryInstance(IUccCategoryInstance instance);
        void Publish(UccOperationContext context);
    }

    public interface IUccPublicationManager
    {
        IUccCategoryInstance CreatePublishableCategoryInstance(string categoryName, int containerId, int instanceId, UCC_CATEGORY_INSTANCE_EXPIRE_TYPE expireType, int expires);
        IUccPublication CreatePublication();
        IUccContainerMember CreateContainerMember(object source, UCC_CONTAINER_MEMBERSHIP_SCOPE scope);
    }

    public interface IUccSubscription
    {
        UccPresentity CreatePresentity(UccUri uri, UccContext context);
        void AddPresentity(UccPresentity presentity);
        void AddCategoryName(string name);
        void Subscribe(UccOperationContext context);
    }

    public interface IUccSubscriptionManager { UccSubscription CreateSubscription(UccContext context); }
}
