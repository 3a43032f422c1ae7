/*
 * Names ten call states with fixed values 0 to 9, from redirection through dialing and hold.
 */
namespace ALVORIA.SkypeWrapper
{
    public enum CallStatus
    {
        OnRedirection = 0,
        OnCaller = 1,
        OnCalled = 2,
        OnConnected = 3,
        OnOffering = 4,
        Disconnected = 5,
        OfferedCallDropped = 6,
        DialTone = 7,
        Dialing = 8,
        OnHold = 9
    }
}
