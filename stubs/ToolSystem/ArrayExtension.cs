// Stand-in for the maker's ToolSystem library: its array helpers (IndexOf on an array).
using System;

namespace ToolSystem
{
    public static class ArrayExtension
    {
        /// <summary>The index of the first element equal to value; -1 when there is none.</summary>
        public static int IndexOf<T>(this T[] array, T value) => Array.IndexOf(array, value);
    }
}
