using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// Loads the app's AssetBundles from the data folder and keeps each loaded bundle until it is unloaded.
    /// </summary>
    public class AssetBundleManager
    {
        private static AssetBundleManager m_instance;
        public static AssetBundleManager Instance => m_instance ??= new AssetBundleManager();

        /// <summary>What the bundles' catalog says besides the bundles (data: AssetBundleInfo).</summary>
        [System.Serializable]
        public class AssetBundleInfoList
        {
            /// <summary>The version of the terms of use in force on the server.</summary>
            public int termVersionServer;
        }

        private readonly Dictionary<string, AssetBundle> m_bundles = new Dictionary<string, AssetBundle>();
        private AssetBundleInfoList m_infoList;

        public AssetBundleInfoList isAssetBundleInfoList => m_infoList ??= JsonUtility.FromJson<AssetBundleInfoList>(Resources.Load<TextAsset>("AssetBundleInfo").text);

        /// <summary>Starts with no bundle loaded.</summary>
        public void Initialize()
        {
            ClearAssetBundle(false);
        }

        /// <summary>The loaded bundle of that name, loading it first; null when there is none.</summary>
        public AssetBundle GetAssetBundle(string name)
        {
            if (m_bundles.TryGetValue(name, out AssetBundle bundle) && bundle != null)
            {
                return bundle;
            }
            bundle = AssetBundle.LoadFromFile(Path.Combine(Application.dataPath, "AssetBundles", name));
            if (bundle != null)
            {
                m_bundles[name] = bundle;
            }
            return bundle;
        }

        public void UnloadAssetBundle(string name, bool unloadAllLoadedObjects)
        {
            if (m_bundles.TryGetValue(name, out AssetBundle bundle))
            {
                bundle.Unload(unloadAllLoadedObjects);
                m_bundles.Remove(name);
            }
        }

        /// <summary>Unloads every loaded bundle.</summary>
        public void ClearAssetBundle(bool unloadAllLoadedObjects)
        {
            foreach (AssetBundle bundle in m_bundles.Values)
            {
                bundle.Unload(unloadAllLoadedObjects);
            }
            m_bundles.Clear();
        }
    }
}
