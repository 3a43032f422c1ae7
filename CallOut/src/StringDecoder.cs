/// <summary>
/// Hidden strings of the wizard. Nothing is decoded: each id gives a placeholder built from it, the
/// same one every time.
/// </summary>
internal static class StringDecoder
{
    internal static string ie(int id)
    {
        return "S" + id;
    }
}
