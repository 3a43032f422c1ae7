/*
 * Names the string command parameters that the balloon's context menu items pass, so the menus and
 * their handlers share one spelling for each action. The const entries are compile-time values
 * that can serve as switch case labels. The chat entries are static readonly fields filled by
 * StringResolver.Resolve when the class is initialized, so they can only be compared at run time.
 */
namespace CTIWPFControls.Classes
{
    /// <summary>
    /// Command parameters of the balloon's context menu items, as Keymap_ContextMenuClick and the chat menus' handlers tell them apart.
    /// </summary>
    public static class ContextMenuAction
    {
        /// <summary>
        /// Each const value equals its own name, so a parameter written out in markup must match it
        /// character for character.
        /// </summary>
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

        // The chat menus' handlers tell these apart by the code's hidden strings: the same lookups.
        public static readonly string ChatDelete = StringResolver.Resolve(-1265906427);
        /// <summary>
        /// Like the chat entry above, this is resolved once during type initialization and stays
        /// fixed afterwards.
        /// </summary>
        public static readonly string ChatCreateActivity = StringResolver.Resolve(-1265906412);
        public static readonly string ChatPersonResolve = StringResolver.Resolve(-1265906304);
        public static readonly string ChatPersonCopyAddress = StringResolver.Resolve(-1265906274);
        public static readonly string ChatPersonNewContact = StringResolver.Resolve(-1265904622);
        public static readonly string ChatPersonNewAccount = StringResolver.Resolve(-1265904671);
        public static readonly string ChatPersonNewLead = StringResolver.Resolve(-1265904656);
    }
}
