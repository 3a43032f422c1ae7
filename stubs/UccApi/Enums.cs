// Stand-in for the UCC API interop (Microsoft.Office.Interop.UccApi): the enums the OCS plug-in
// names, with the values its casts use.
namespace Microsoft.Office.Interop.UccApi
{
    public enum UCC_SESSION_TYPE { UCCST_INSTANT_MESSAGING = 0, UCCST_AUDIO_VIDEO = 1 }
    public enum UCC_SESSION_ENTITY_STATE { UCCSES_IDLE = 1, UCCSES_CONNECTING = 2, UCCSES_CONNECTED = 3, UCCSES_DISCONNECTING = 4, UCCSES_DISCONNECTED = 5 }
    public enum UCC_PARTICIPANT_STATE_CHANGE_REASON { UCCPSCR_NORMAL = 0, UCCPSCR_REMOTE = 1, UCCPSCR_PLATFORM_DROP = 3 }
    public enum UCC_REJECT_OR_TERMINATE_REASON { UCCROTR_NORMAL = 0 }
    public enum UCC_MEDIA_TYPES { UCCMT_AUDIO = 1 }
    public enum UCC_MEDIA_DIRECTIONS { UCCMD_RECEIVE = 1, UCCMD_SEND = 2, UCCMD_SEND_RECEIVE = 3, UCCMD_RENDER = UCCMD_RECEIVE, UCCMD_CAPTURE = UCCMD_SEND }
    public enum UCC_AUDIO_VIDEO_DEVICE_CATEGORY { UCCAV_DEVICE_CATEGORY_SPEAKERS = 1 }
    public enum UCC_TRANSPORT_MODE { TransportMode_Persistent = 2 }
    public enum UCC_ENDPOINT_TYPE { EndpointType_User = 1 }
    public enum UCC_CATEGORY_INSTANCE_EXPIRE_TYPE { CategoryInstance_Permanent = 0 }
    public enum UCC_PRESENCE_STATE_TYPE { UCCPST_UNKNOWN = 0, UCCPST_MACHINE_STATE = 1, UCCPST_PHONE_STATE = 2, UCCPST_USER_STATE = 3, PresenceState_InformationState = 5 }
    public enum UCC_PUBLICATION_OPERATION_TYPE { Publication_PublishNewInstance = 1, Publication_UnpublishExistingInstance = 2 }
    /// <summary>
    /// This enum has no members here, unlike the interop one, so any value of it comes only from a
    /// cast.
    /// </summary>
    public enum UCC_CONTAINER_MEMBERSHIP_SCOPE { }
    public enum UCC_CONTEXT_TYPE { CtxType_ContactMergeRemoveContact = 1 }
    public enum UCC_ENDPOINTPROPERTY { Endpoint_RegisterNetworkAddress = 1 }
    public enum UCC_AUTHENTICATE_MODE { AUTHENTICATE_NTLM = 1, AUTHENTICATE_KERBEROS = 2 }
}
