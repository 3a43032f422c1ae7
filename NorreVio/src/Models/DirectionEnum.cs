namespace NorreVio.Models
{
    /// <summary>Direction of a call in the history.</summary>
    public enum DirectionEnum
    {
        Unknown,
        Incoming,
        Outgoing,
        Incomming = Incoming
    }
}
