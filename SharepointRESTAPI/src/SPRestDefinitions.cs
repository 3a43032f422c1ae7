namespace SharepointRESTAPI
{
    public static class SPRestDefinitions
    {
        /// <summary>
        /// Below the site address.
        /// </summary>
        public const string cContextInfoEndPoint = "_api/contextinfo";

        /// <summary>
        /// Start of every server-relative address.
        /// </summary>
        public const string cContextSiteDefinition = "/";

        /// <summary>
        /// Role definition given for read/write access.
        /// </summary>
        public const string cRestRoles_AssignRoleTo = "Contribute";
    }
}
