/// <summary>
/// Lookup of the program's hidden strings. The source of the strings is not part of the code, so
/// each lookup gives a placeholder made from its number (the same number, the same text).
/// </summary>
internal static class StringLookup
{
    internal static string ii(int id)
    {
        return "S" + id;
    }

    internal static string Get(int id)
    {
        return ii(id);
    }
}
