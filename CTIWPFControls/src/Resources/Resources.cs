namespace AdaptiveClient_WPFControls
{
    /// <summary>
    /// Texts of the dialer windows. Their resource file is not part of the code, so each text is a
    /// placeholder made from its name.
    /// </summary>
    internal static class Resources
    {
        internal static string PDLClosePreview => nameof(PDLClosePreview);

        internal static string PDLRunning => nameof(PDLRunning);

        internal static string CTIDialerTitle => nameof(CTIDialerTitle);
    }
}
