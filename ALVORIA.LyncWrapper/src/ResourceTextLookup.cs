/// <summary>
/// Lookup of the plug-in's hidden strings. The source of the strings is not part of the code, so
/// each lookup gives a placeholder made from its number (the same number, the same text).
/// </summary>
internal static class ResourceTextLookup
{
	internal static string LookupText(int id)
	{
		return "S" + id;
	}
}
