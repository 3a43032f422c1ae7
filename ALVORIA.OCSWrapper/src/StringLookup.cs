namespace ALVORIA.OCSWrapper
{
    /// <summary>
    /// Hidden strings of the plug-in. Nothing is decoded: each id gives a placeholder built from
    /// it, the same one every time, so registry value names stay consistent.
    /// </summary>
    internal static class StringLookup
    {
        internal static string bu(int id)
        {
            return "S" + id;
        }

        internal static string Get(int id)
        {
            return bu(id);
        }
    }
}
