internal static class Utils
{
    /// <summary>
    /// The number of a dial destination "number;more": the text before the first separator, or
    /// all of it when there is none.
    /// </summary>
    internal static string GetValueFromDestinationString(string destination, string separator)
    {
        int index = destination.IndexOf(separator);
        return index < 0 ? destination : destination.Substring(0, index);
    }
}
