// Stand-in for the UCC API interop (Microsoft.Office.Interop.UccApi): the event sink interfaces
// the OCS plug-in implements and attaches through IConnectionPointContainer.Advise.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.UccApi
{
    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000001")]
    public interface _IUccPlatformEvents
    {
        void OnShutdown(UccPlatform sender, IUccOperationProgressEvent eventData);
        void OnIpAddrChange(UccPlatform sender, object eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000002")]
    public interface _IUccEndpointEvents
    {
        void OnEnable(IUccEndpoint sender, IUccOperationProgressEvent eventData);
        void OnDisable(IUccEndpoint sender, IUccOperationProgressEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000003")]
    public interface _IUccSessionManagerEvents
    {
        void OnIncomingSession(IUccEndpoint sender, UccIncomingSessionEvent eventData);
        void OnOutgoingSession(IUccEndpoint sender, UccOutgoingSessionEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000004")]
    public interface _IUccSessionEvents
    {
        void OnAddParticipant(IUccSession sender, IUccOperationProgressEvent eventData);
        void OnRemoveParticipant(IUccSession sender, IUccOperationProgressEvent eventData);
        void OnTerminate(IUccSession sender, IUccOperationProgressEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000005")]
    public interface _IUccSessionCallControlEvents
    {
        void OnAlternate(IUccSession sender, IUccOperationProgressEvent eventData);
        void OnIncomingTransfer(IUccSession sender, UccIncomingSessionTransferEvent eventData);
        void OnTransferProgress(IUccSession sender, UccSessionTransferProgressEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000006")]
    public interface _IUccSessionParticipantEvents
    {
        void OnStateChanged(IUccSessionParticipant sender, UccSessionParticipantStateChangedEvent eventData);
        void OnAddParticipantEndpoint(IUccSessionParticipant sender, IUccOperationProgressEvent eventData);
        void OnRemoveParticipantEndpoint(IUccSessionParticipant sender, IUccOperationProgressEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000007")]
    public interface _IUccSessionParticipantCollectionEvents
    {
        void OnParticipantAdded(IUccSession sender, UccSessionParticipantCollectionEvent eventData);
        void OnParticipantRemoved(IUccSession sender, UccSessionParticipantCollectionEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000008")]
    public interface _IUccPublicationManagerEvents
    {
        void OnPublicationRequired(IUccPublicationManager sender, object eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000009")]
    public interface _IUccPublicationEvent
    {
        void OnPublish(IUccPublication sender, IUccOperationProgressEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-00000000000A")]
    public interface _IUccMediaDeviceManagerEvents
    {
        void OnMediaDeviceAdded(IUccMediaDeviceManager sender, UccMediaDeviceChangeEvent eventData);
        void OnMediaDeviceRemoved(IUccMediaDeviceManager sender, UccMediaDeviceChangeEvent eventData);
        void OnRecommendedMediaDeviceChanged(IUccMediaDeviceManager sender, UccMediaDeviceChangeEvent eventData);
        void OnSelectedMediaDeviceChanged(IUccMediaDeviceManager sender, UccMediaDeviceChangeEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-00000000000B")]
    public interface _IUccSubscriptionEvents
    {
        void OnQuery(UccSubscription sender, UccSubscriptionEvent eventData);
        void OnSubscribe(UccSubscription sender, UccSubscriptionEvent eventData);
        void OnUnsubscribe(UccSubscription sender, UccSubscriptionEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-00000000000C")]
    public interface _IUccPresentityEvents
    {
        void OnCategoryContextAdded(UccPresentity sender, UccCategoryContextEvent eventData);
        void OnCategoryContextRemoved(UccPresentity sender, UccCategoryContextEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-00000000000D")]
    public interface _IUccCategoryContextEvents
    {
        void OnCategoryInstanceAdded(IUccCategoryContext sender, UccCategoryInstanceEvent eventData);
        void OnCategoryInstanceRemoved(IUccCategoryContext sender, UccCategoryInstanceEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-00000000000E")]
    public interface _IUccCategoryInstanceEvents
    {
        void OnCategoryInstanceValueModified(IUccCategoryInstance sender, object eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-00000000000F")]
    public interface _IUccServerSignalingSettingsEvents
    {
        void OnFindServer(IUccEndpoint sender, UccFindServerEvent eventData);
    }

    [Guid("0F3E7A01-6C1B-4D7E-9A10-000000000010")]
    public interface _IUccContactEvents
    {
        void OnAddedToGroup(UccContact sender, UccGroupMembershipEvent eventData);
        void OnContactExtensionChanged(UccContact sender, object eventData);
        void OnExternalUriChanged(UccContact sender, object eventData);
        void OnNameChanged(UccContact sender, object eventData);
        void OnRemovedFromGroup(UccContact sender, UccGroupMembershipEvent eventData);
    }
}
