using System;
using System.Xml;
using ElbeTor.TormeBex.RSS;

// The members of the obfuscated layer that XMLEnclosure calls. The two tables hold hidden values and are
// not in the repository; the one-line wrappers stand for the plain calls their names and callers show.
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

    internal static class Holder016 { public static string Call(XmlNode node) { return node.OuterXml; } }

    internal static class Holder047 { public static int Call(string text) { return text.Length; } }

    internal static class Holder072 { public static char Call(string text, int index) { return text[index]; } }

    internal static class Holder079 { public static int Call(string text, string value) { return text.LastIndexOf(value, StringComparison.Ordinal); } }

    internal static class DefaultHolder142 { public static int Call(string text, string value) { return text.IndexOf(value, StringComparison.Ordinal); } }

    internal static class SharedHolder064 { public static int Call(string text, string value, int start) { return text.IndexOf(value, start, StringComparison.Ordinal); } }

    internal static class InstanceHolder072 { public static string Call(string text, int start, int length) { return text.Substring(start, length); } }

    internal static class InstanceHolder125 { public static bool Invoke(char c) { return char.IsLetter(c); } }

    internal static class SharedAndInstanceHolder134 { public static string Invoke(XMLEnclosure enclosure) { return enclosure.URL; } }

    internal static class SingletonHolder043 { public static Guid Invoke() { return Guid.NewGuid(); } }
}
