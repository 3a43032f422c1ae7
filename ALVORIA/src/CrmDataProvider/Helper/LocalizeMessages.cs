namespace ALVORIA.CrmDataProvider.Helper
{
    /// <summary>
    /// Messages the library shows the user.
    /// </summary>
    public static class LocalizeMessages
    {
        public static string CrmConnectionNotAvailable => "The CRM connection is not available. Please check the connection settings.";
    }
}
