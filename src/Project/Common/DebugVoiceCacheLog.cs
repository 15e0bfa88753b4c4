using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The debug panel of the voice cache (prefab Resources/VoiceCacheLog): the device's free space, the cache's
    /// total and file count, and the names of the cached files, oldest first.
    /// </summary>
    public class DebugVoiceCacheLog : MonoBehaviour
    {
        [SerializeField]
        private Text m_summaryText;
        [SerializeField]
        private Text m_fileListText;

        private readonly List<string> m_fileNames = new List<string>();

        public void Set(long? deviceStorageKB, int? voiceCacheKB, string voiceFileCount)
        {
            m_summaryText.text = $"空き容量：{deviceStorageKB ?? 0}KB\r\nキャッシュ：{voiceCacheKB ?? 0}KB\r\nファイル数：{voiceFileCount}";
        }

        /// <summary>Shows these files as the cache's content.</summary>
        public void SetContent(Dictionary<string, int> files)
        {
            m_fileNames.Clear();
            foreach (var file in files)
            {
                m_fileNames.Add($"{file.Key} ({file.Value}KB)");
            }
            m_fileListText.text = string.Join("\r\n", m_fileNames);
        }

        /// <summary>Adds a file newly cached.</summary>
        public void SetContent(string fileName)
        {
            m_fileNames.Add(fileName);
            m_fileListText.text = string.Join("\r\n", m_fileNames);
        }
    }
}
