namespace NorreVio.Properties
{
    /// <summary>
    /// Texts of the start-up and error messages (the plain form of the missing resource file).
    /// </summary>
    internal static class Resources
    {
        internal static string ApplicationAlreadyRunning { get { return "The application is already running."; } }
        internal static string Error { get { return "Error"; } }
        internal static string ErrorBox { get { return "Error: "; } }
        internal static string InnerException { get { return "Inner exception: "; } }
        internal static string StackTrace { get { return "Stack trace: "; } }
        internal static string DisplayLangCode_1 { get { return " (primary)"; } }
        internal static string UnknonwnError { get { return "Unknown error in version "; } }
    }
}
