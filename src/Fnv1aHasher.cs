/// <summary>
/// Computes the 32-bit FNV-1a hash of a string's UTF-16 code units, returning 0 for null.
/// </summary>
internal sealed class Fnv1aHasher
{
    internal static uint ComputeStringHash(string s)
    {
        uint num = 0;
        if (s != null)
        {
            num = 2166136261;
            for (int i = 0; i < s.Length; i++)
            {
                num = (s[i] ^ num) * 16777619;
            }
        }
        return num;
    }
}
