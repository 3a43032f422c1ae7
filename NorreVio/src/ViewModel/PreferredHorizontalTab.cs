namespace NorreVio.ViewModel
{
    /// <summary>
    /// The balloon tab to select when the balloon opens next.
    /// </summary>
    public enum PreferredHorizontalTab
    {
        Undefined,
        Telephone,
        Chats,
        Messages
    }
}
