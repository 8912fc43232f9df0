// Stand-in for the game's string extension GetStableHashCode: a hash of a name that is the same in every run and
// every process (string.GetHashCode is not), used as the key of prefabs and of ZDO values. Plain 32-bit FNV-1a.
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261u;
            foreach (char c in str ?? "")
            {
                hash ^= c;
                hash *= 16777619u;
            }
            return (int)hash;
        }
    }
}
