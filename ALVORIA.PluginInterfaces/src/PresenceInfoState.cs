namespace ALVORIA.PluginInterfaces.Interfaces
{
    /// <summary>
    /// Presence values returned by GetPresenceInfo; Unknown covers contacts whose state cannot be
    /// read.
    /// </summary>
    public enum PresenceInfoState
    {
        Available = 0,
        Busy = 1,
        DoNotDisturb = 2,
        Away = 3,
        Offline = 4,
        Unknown = 5,

        // The names the plug-ins use, with the value of the state they mean.
        Online = Available, FreeToTalk = Available,
        Unavailable = Offline,
        NotSupported = Unknown, UndeterminedClient = Unknown, information_absent = Unknown, indeterminate = Unknown
    }
}
