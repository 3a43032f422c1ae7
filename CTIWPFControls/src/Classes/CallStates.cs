namespace CTIWPFControls.Classes
{
    /// <summary>
    /// The states the balloon keeps on a call model (CallModelPluginData.State).
    /// </summary>
    public enum ALVORIACallState
    {
        Unknown,
        Dialing,
        Waiting,
        OnHold,
        IncomingTransfer,
        ToTransfer,
        TransferDialing,
        Disconnecting,
        Disconnected,
        VoiceMailInboxUnavailable,
    }

    /// <summary>
    /// The states the balloon keeps on a chat model (ChatModelBase.State).
    /// </summary>
    public enum ALVORIAChatState
    {
        Unknown,
        Completed,
    }

    public static class InfoValues
    {
        /// <summary>
        /// The call id of a call model that no longer belongs to a plug-in call.
        /// </summary>
        public const int NULL_CALL_ID = 0;
    }
}
