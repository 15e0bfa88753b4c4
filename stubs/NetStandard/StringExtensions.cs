// Stand-in for the .NET Standard 2.1 members that Unity's scripting runtime offers and .NET Framework 4.8 lacks.
namespace System
{
    public static class NetStandardStringExtensions
    {
        public static bool Contains(this string text, string value, StringComparison comparisonType) => text.IndexOf(value, comparisonType) >= 0;

        public static string[] Split(this string text, string separator, StringSplitOptions options = StringSplitOptions.None) => text.Split(new[] { separator }, options);
    }
}
