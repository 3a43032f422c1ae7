namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Defines the call direction as an enum instead of a boolean
    /// </summary>
    public enum CallDirection
    {
        Inbound = 0,
        Outbound = 1
    }

    /// <summary>
    /// Whether the call stays inside the organisation or reaches an external party, kept apart from
    /// direction.
    /// </summary>
    public enum CallDomain
    {
        Internal = 0,
        External = 1
    }
}
