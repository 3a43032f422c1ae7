/// <summary>
/// Computes the 32-bit FNV-1a hash over UTF-16 chars, with overflow wrapping. Null gives 0, and an
/// empty string gives the offset basis.
/// </summary>
internal sealed class HashHelper
{
    internal static uint ComputeHash(string s)
    {
        uint hash = 0;
        if( s != null)
        {
            hash = 0x811C9DC5;
            for (int i = 0; i < s.Length; i++)
            {
                hash = (s[i] ^ hash) * 16777619;
            }
        }
        return hash;
    }
}
