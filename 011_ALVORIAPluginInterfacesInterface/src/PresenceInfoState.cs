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
        Unknown = 5
    }
}
