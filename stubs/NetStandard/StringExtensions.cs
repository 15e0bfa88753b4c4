// Stand-in for the .NET Standard 2.1 members that Unity's scripting runtime offers and .NET Framework 4.8 lacks.
namespace System
{
    public static class NetStandardStringExtensions
    {
        public static bool Contains(this string text, string value, StringComparison comparisonType) => text.IndexOf(value, comparisonType) >= 0;

        public static string[] Split(this string text, string separator, StringSplitOptions options = StringSplitOptions.None) => text.Split(new[] { separator }, options);
    }
}

/// <summary>string.Split(char, StringSplitOptions), in the global namespace because Unity's callers have it as a string member without importing System.</summary>
public static class NetStandardStringSplitExtensions
{
    public static string[] Split(this string text, char separator, System.StringSplitOptions options) => text.Split(new[] { separator }, options);
}
