using System.IO;
using UnityEngine;

namespace Project.Common
{
    /// <summary>The app's folders on the device.</summary>
    public static class FileUtil
    {
        /// <summary>The folder of the data the app keeps (voice caches, backups).</summary>
        public static string GetCachePath()
        {
            string path = Path.Combine(Application.persistentDataPath, "Cache");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>The folder of data the OS may clear.</summary>
        public static string GetTemporaryCachePath()
        {
            return Application.temporaryCachePath;
        }
    }
}
