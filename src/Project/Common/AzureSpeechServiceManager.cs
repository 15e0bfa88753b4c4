using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Microsoft.CognitiveServices.Speech.Audio;
using UnityEngine;
using UnityEngine.Networking;

namespace Project.Common
{
    /// <summary>
    /// Speech synthesis of a character's line (paid accounts) and the lines' voice files. A line is synthesized
    /// once into the voice cache (FileUtil's cache folder, AzureTTS), which VoiceSaveCapacityManager keeps within
    /// its limit; the AI conversation's lines go to a folder of their own (AzureTTS_AITalk) that is not cached and
    /// goes when the lesson's result is left. Settings (the service's host, each character's voice) come from the
    /// data (Resources/SpeechSettings).
    /// </summary>
    public static class AzureSpeechServiceManager
    {
        [Serializable]
        private class Settings
        {
            public string host;
            public string defaultVoice;
            public CharacterVoice[] voices;
        }

        [Serializable]
        private class CharacterVoice
        {
            public string chara;
            public string voice;
        }

        private const string CACHE_FOLDER = "AzureTTS";
        private const string AITALK_FOLDER = "AzureTTS_AITalk";

        private static Settings m_settings;
        private static SpeechConfig m_config;
        /// <summary>Lines synthesized since the count was last reported (ClearCount).</summary>
        private static int m_synthesisCount;

        public static int SynthesisCount => m_synthesisCount;

        /// <summary>The length in seconds of the last line played from a bundle or timed by SetVoicePlayTime.</summary>
        public static float LatestVoicePlayTime { get; private set; }

        /// <summary>Reads the settings and readies the service's config.</summary>
        public static void SetSetting()
        {
            m_settings = JsonUtility.FromJson<Settings>(Resources.Load<TextAsset>("SpeechSettings").text);
            m_config = SpeechConfig.FromHost(new Uri(m_settings.host));
        }

        /// <summary>
        /// Synthesizes the line in the character's voice (or takes it from the cache) and starts it on the source.
        /// playAction runs when it is playing, errorAction when it can't be (no text or source, low storage, a
        /// failed synthesis).
        /// </summary>
        public static IEnumerator PlayVoice(string charaName, string voiceText, AudioSource audio, Action playAction, Action errorAction)
        {
            string path = null;
            if (audio != null)
            {
                yield return Synthesize(charaName, voiceText, result => path = result);
            }
            AudioClip clip = null;
            if (path != null)
            {
                yield return LoadClip(path, result => clip = result);
            }
            if (clip != null)
            {
                audio.clip = clip;
                audio.Play();
            }
            if (clip != null && audio.isPlaying)
            {
                playAction?.Invoke();
            }
            else
            {
                Debug.Log("AzureTTS: 音声を再生できませんでした。" + voiceText);
                errorAction?.Invoke();
            }
        }

        /// <summary>Times the character's synthesized line: LatestVoicePlayTime becomes its length (0 when it isn't there).</summary>
        public static IEnumerator SetVoicePlayTime(string charaName, string voiceText)
        {
            float playTime = 0f;
            string path = Path.Combine(Folder(), FileName(charaName, voiceText));
            if (File.Exists(path))
            {
                yield return LoadClip(path, clip => playTime = clip != null ? clip.length : 0f);
            }
            LatestVoicePlayTime = playTime;
        }

        /// <summary>Starts the recorded voice file of a scenario's line (from the scenario's bundle) on the source; false when it isn't there.</summary>
        public static bool PlayVoiceFromAssetBundle(string scenarioName, string voiceFile, DataManager.ScenarioType scenarioType, AudioSource audio)
        {
            if (audio == null || string.IsNullOrEmpty(scenarioName) || string.IsNullOrEmpty(voiceFile))
            {
                return false;
            }
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(ScenarioBundleName(scenarioName, scenarioType));
            AudioClip clip = bundle != null ? bundle.LoadAsset<AudioClip>(voiceFile) : null;
            if (clip == null)
            {
                return false;
            }
            audio.clip = clip;
            audio.Play();
            LatestVoicePlayTime = clip.length;
            return audio.isPlaying;
        }

        /// <summary>Deletes one cached voice file.</summary>
        public static void DeleteFile(string fileName)
        {
            string path = Path.Combine(CacheFolder(), fileName);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>Deletes every cached voice file.</summary>
        public static void DeleteFiles()
        {
            DeleteFolder(CacheFolder());
        }

        /// <summary>Deletes the AI conversation's voice files.</summary>
        public static void DeleteAITalkFiles()
        {
            DeleteFolder(AITalkFolder());
        }

        /// <summary>Starts the synthesis count again once it has been reported.</summary>
        public static void ClearCount()
        {
            m_synthesisCount = 0;
        }

        /// <summary>
        /// The line's voice file: the cached one, or a new one synthesized when storage allows. A new cached file
        /// first has the cache trimmed to make room, then is recorded in it.
        /// </summary>
        private static IEnumerator Synthesize(string charaName, string voiceText, Action<string> result)
        {
            if (string.IsNullOrEmpty(voiceText))
            {
                result(null);
                yield break;
            }
            if (m_config == null)
            {
                SetSetting();
            }
            bool isCached = !IsAITalk();
            string folder = Folder();
            string fileName = FileName(charaName, voiceText);
            string path = Path.Combine(folder, fileName);
            if (File.Exists(path))
            {
                result(path);
                yield break;
            }
            if (isCached)
            {
                Task check = VoiceSaveCapacityManager.IsFewStorageCheck();
                while (!check.IsCompleted)
                {
                    yield return null;
                }
                if (VoiceSaveCapacityManager.IsFewStorage)
                {
                    result(null);
                    yield break;
                }
            }

            m_config.SpeechSynthesisVoiceName = VoiceName(charaName);
            using (var synthesizer = new SpeechSynthesizer(m_config, (AudioConfig)null))
            {
                Task<SpeechSynthesisResult> speaking = synthesizer.SpeakTextAsync(voiceText);
                while (!speaking.IsCompleted)
                {
                    yield return null;
                }
                using (SpeechSynthesisResult synthesis = speaking.Result)
                {
                    if (synthesis.Reason != ResultReason.SynthesizingAudioCompleted)
                    {
                        Debug.Log("AzureTTS: 音声合成に失敗しました。" + synthesis.Reason);
                        result(null);
                        yield break;
                    }
                    m_synthesisCount++;
                    Directory.CreateDirectory(folder);
                    if (isCached)
                    {
                        using (AudioDataStream measured = AudioDataStream.FromResult(synthesis))
                        {
                            VoiceSaveCapacityManager.OldVoiceDelete(folder, measured);
                        }
                    }
                    using (AudioDataStream stream = AudioDataStream.FromResult(synthesis))
                    {
                        Task saving = stream.SaveToWaveFileAsync(path);
                        while (!saving.IsCompleted)
                        {
                            yield return null;
                        }
                    }
                    if (isCached)
                    {
                        VoiceSaveCapacityManager.SetAzureTTSCache(folder, fileName);
                    }
                }
            }
            result(path);
        }

        private static IEnumerator LoadClip(string path, Action<AudioClip> result)
        {
            using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip("file://" + path, AudioType.WAV))
            {
                yield return request.SendWebRequest();
                result(request.error == null ? DownloadHandlerAudioClip.GetContent(request) : null);
            }
        }

        private static bool IsAITalk()
        {
            return PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK;
        }

        private static string Folder()
        {
            return IsAITalk() ? AITalkFolder() : CacheFolder();
        }

        private static string CacheFolder()
        {
            return Path.Combine(FileUtil.GetCachePath(), CACHE_FOLDER);
        }

        private static string AITalkFolder()
        {
            return Path.Combine(FileUtil.GetTemporaryCachePath(), AITALK_FOLDER);
        }

        private static void DeleteFolder(string folder)
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>The voice file's name: the voice and a hash of the text, so one line in one voice is one file.</summary>
        private static string FileName(string charaName, string voiceText)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(voiceText ?? ""));
                var name = new StringBuilder(VoiceName(charaName)).Append('_');
                for (int i = 0; i < 8; i++)
                {
                    name.Append(hash[i].ToString("x2"));
                }
                return name.Append(".wav").ToString();
            }
        }

        private static string VoiceName(string charaName)
        {
            if (m_settings == null)
            {
                SetSetting();
            }
            foreach (CharacterVoice voice in m_settings.voices)
            {
                if (voice.chara == charaName)
                {
                    return voice.voice;
                }
            }
            return m_settings.defaultVoice;
        }

        /// <summary>The bundle of a scenario's recorded voices (data/AssetBundles/scenario/TYPE/NAME).</summary>
        private static string ScenarioBundleName(string scenarioName, DataManager.ScenarioType scenarioType)
        {
            return "scenario/" + scenarioType.ToString().ToLowerInvariant() + "/" + scenarioName;
        }
    }
}
