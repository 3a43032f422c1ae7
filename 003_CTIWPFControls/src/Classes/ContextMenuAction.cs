namespace CTIWPFControls.Classes
{
    /// <summary>
    /// Command parameters of the balloon's context menu items, as Keymap_ContextMenuClick tells them apart.
    /// </summary>
    public static class ContextMenuAction
    {
        public const string OpenInBrowserCallpartner = "OpenInBrowserCallpartner";
        public const string TryToIdentify = "TryToIdentify";
        public const string ResolveCrmFounds = "ResolveCrmFounds";
        public const string ResolveOpenInBrowser = "ResolveOpenInBrowser";
        public const string ResolveNewEmail = "ResolveNewEmail";
        public const string ResolveUnAssignedEntity = "ResolveUnAssignedEntity";
        public const string ResolveSetClipboard = "ResolveSetClipboard";
        public const string ResolveSyncWindows = "ResolveSyncWindows";
        public const string ResolveCallDelete = "ResolveCallDelete";
        public const string ResolveCallHold = "ResolveCallHold";
        public const string ResolveCallUnHold = "ResolveCallUnHold";
        public const string ResolveCallTransfer = "ResolveCallTransfer";
        public const string ResolveCallRecord = "ResolveCallRecord";
    }
}
