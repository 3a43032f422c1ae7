namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Defines the possible states for the presence state of the contacts
    /// </summary>
    public enum ContactPresenceState
    {
        /// <summary>
        /// Zero is the default, so an unset state reads as Available.
        /// </summary>
        Available = 0,
        Busy = 1,
        DoNotDisturb = 2,
        Away = 3,
        Offline = 4
    }
}
