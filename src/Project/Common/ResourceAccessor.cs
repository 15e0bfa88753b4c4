using System.Collections.Generic;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// Loads the UI prefabs under Resources/Prefabs/UI, keeps each loaded prefab for the next use, and makes
    /// instances of them.
    /// </summary>
    public static class ResourceAccessor
    {
        private const string PREFAB_PATH = "Prefabs/UI/";

        private static Dictionary<string, GameObject> m_prefabs = new Dictionary<string, GameObject>();

        /// <summary>Makes an instance of the prefab under parent; null when there is no such prefab.</summary>
        public static GameObject GetPrefab(string name, Transform parent)
        {
            if (!m_prefabs.TryGetValue(name, out GameObject prefab) || prefab == null)
            {
                prefab = Resources.Load<GameObject>(PREFAB_PATH + name);
                if (prefab == null)
                {
                    Debug.LogError("ResourceAccessor: no prefab " + name);
                    return null;
                }
                m_prefabs[name] = prefab;
            }
            return Object.Instantiate(prefab, parent);
        }

        public static bool Exist(string name)
        {
            return m_prefabs.ContainsKey(name);
        }

        public static void Clear(string name)
        {
            m_prefabs.Remove(name);
        }

        public static void AllClear()
        {
            m_prefabs.Clear();
        }
    }
}
