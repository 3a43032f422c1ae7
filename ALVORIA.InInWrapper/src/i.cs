namespace ALVORIA.InInWrapper
{
    /// <summary>
    /// Lookup of the plug-in's hidden strings. Their text is not part of the source: each number
    /// stands for itself as a placeholder, so a number always gives the same string.
    /// </summary>
    internal static class i
    {
        internal static string bq(int n)
        {
            return "S" + n;
        }
    }
}
