/// <summary>
/// Lookup of hidden strings of the data provider. Nothing is decoded: each call returns a
/// placeholder built from its number (the same number, the same text).
/// </summary>
internal static class crmdataprovider
{
    internal static string A(int id) { return "A" + id; }
}
