namespace ALVORIA.DorroNoWrapper2
{
    /// <summary>
    /// Hidden strings of the plug-in. Nothing is decoded: each id gives a placeholder built from
    /// it, the same one every time.
    /// </summary>
    internal static class StringLookup
    {
        internal static string cq(int id)
        {
            return "S" + id;
        }
    }
}
