/*
 * Looks up format strings by index. Only 0 and 58 are defined, and any other index throws
 * ArgumentOutOfRangeException. Formatted with "A" and 1, entry 58 gives "A.1" and entry 0 gives
 * "A.1.Background".
 */
using System;

namespace ApplicationServices
{
    internal static class StringTable
    {
        internal static string GetString(int index)
        {
            switch (index)
            {
                case 0:
                    return "{0}.{1}.Background";
                case 58:
                    return "{0}.{1}";
                default:
                    throw new ArgumentOutOfRangeException("index");
            }
        }
    }
}
