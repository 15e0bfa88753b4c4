// Stand-in for the Unity engine's AssetBundle: a bundle is a folder of the data files (data/AssetBundles/NAME);
// an asset is the file of that name, with any extension. Text files load as TextAssets; art that isn't there
// (clips, textures, sprites) is a blank placeholder; prefabs come from the host's prefab table ("NAME/ASSET").
using System;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        string m_Folder;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!Directory.Exists(path)) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            return new AssetBundle { m_Folder = path, name = Path.GetFileName(path) };
        }

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public Object LoadAsset(string name, Type type)
        {
            var prefab = SceneBuilder.GetPrefab(this.name + "/" + name);
            if (prefab != null && (type == typeof(Object) || type == typeof(GameObject))) return prefab;
            var file = Assets.FindFile(m_Folder, name);
            if (file != null && (type == typeof(Object) || type == typeof(TextAsset))) return Assets.Text(file);
            return Assets.IsArt(type) ? Assets.Blank(type, name) : null;
        }

        public void Unload(bool unloadAllLoadedObjects) => m_Destroyed = true;
    }
}
