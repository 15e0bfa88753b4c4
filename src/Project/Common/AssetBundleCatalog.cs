using UnityEngine;

namespace Project.Common
{
    /// <summary>The catalog of the lessons' AssetBundles: the version the bundles of the lessons' scenarios are named with ({Version}_org_…).</summary>
    public static class AssetBundleCatalog
    {
        [System.Serializable]
        private class Catalog
        {
            public string version = "";
        }

        private static string m_version;

        /// <summary>The catalog's version (data: AssetBundleCatalog).</summary>
        public static string Version => m_version ??= JsonUtility.FromJson<Catalog>(Resources.Load<TextAsset>("AssetBundleCatalog").text).version;
    }
}
