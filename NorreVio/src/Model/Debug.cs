namespace NorreVio.Model
{
    public static class Debug
    {
        /// <summary>
        /// Setting (server or registry) that turns on the lazy debugger.
        /// </summary>
        public const string PdlEnableDebugToken = "PdlEnableDebug";
    }
}
