namespace ALVORIA.CrmDataProvider.Titan.Settings
{
    /// <summary>
    /// The products of the suite that share this library; CTI (the default) is the telephony client.
    /// </summary>
    public enum eProduct
    {
        CTI = 0,
        ALVORIA,
        ConnectorPerUser,
        DCP,
        InstallConsole,
        Outlook,
        PinnacleChat,
        TAPICTIClient
    }

    public enum eProductType
    {
        Undefined = 0,
        Free,
        Partial,
        TClient,
        TitanPortal
    }
}
