// Stand-in for the maker's in-house list helpers (ToolSystem.ListExtension): Shuffle, a Fisher-Yates shuffle in
// place drawn from the engine's UnityEngine.Random, so a run repeats once the engine's seed is reset.
using System.Collections.Generic;

namespace ToolSystem
{
    public static class ListExtension
    {
        /// <summary>Puts the list's items in a random order, in place.</summary>
        public static void Shuffle<T>(this List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }
    }
}
