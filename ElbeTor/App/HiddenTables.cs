using System;

// The two tables of the obfuscated layer that XMLEnclosure reads. Their values are hidden and not in
// the repository, so every read throws.
namespace App
{
    internal static class StringTable
    {
        public static string Get(int id) { throw new NotSupportedException("StringTable is not in the repository."); }
    }

    internal static class ConstantTable
    {
        public static int Get(int id) { throw new NotSupportedException("ConstantTable is not in the repository."); }
    }
}
