namespace PAL
{
    /// <summary>Names of the lookup-control properties raised when a background search ends.</summary>
    internal static class LookupControlSearchProcessName
    {
        public const string LOOKUP_FIELD_LOADING = "LookupFieldLoading";
        public const string LOOKUP_FIELD_REASON = "LookupFieldReason";
        public const string LOOKUP_FIELD_UNSELECTABLE = "LookupFieldUnselectable";
    }
}
