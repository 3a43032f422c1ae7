namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Defines the event handler for whenever a capability of the contact updates
    /// </summary>
    public delegate void ContactPropertyUpdatedEventHandler(Contact c);
}
