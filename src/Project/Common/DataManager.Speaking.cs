using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The speaking lessons' data, from their AssetBundles: a say-it pack (sayit/PACK) holds each question's row
    /// (text DICT, a CSV row: wordId, choice, answerJp, answerEn, voiceText, juliusText) and its model voices
    /// (DICT_N); an organisation's reading (speachtraining_org/QUEST) holds each sentence's row (N) and voices
    /// (N_V); a scenario's bundle (scenario/TYPE/NAME) its pictures, the backgrounds' bundle (scenario/background)
    /// the backgrounds.
    /// </summary>
    public partial class DataManager
    {
        private const string SAYIT_BUNDLE = "sayit/";
        private const string SPEACH_TRAINING_ORG_BUNDLE = "speachtraining_org/";
        private const string SPEACH_TRAINING_BUNDLE = "speachtraining/";
        private const string BACKGROUND_BUNDLE = "scenario/background";

        private string m_sayItBundleName;
        private string m_speachTrainingORGBundleName;
        private string m_scenarioBundleName;

        // ---- say-it packs ----

        /// <summary>Loads the say-it pack's bundle.</summary>
        public void LoadSayItAssetBundle(int packId)
        {
            m_sayItBundleName = SAYIT_BUNDLE + packId;
            AssetBundleManager.Instance.GetAssetBundle(m_sayItBundleName);
        }

        public void UnloadSayItAssetBundle()
        {
            if (m_sayItBundleName != null)
            {
                AssetBundleManager.Instance.UnloadAssetBundle(m_sayItBundleName, true);
                m_sayItBundleName = null;
            }
        }

        /// <summary>The question's row (CSV) of the pack; null when the pack or the question isn't there.</summary>
        public TextAsset GetSayItText(int packId, int dictId)
        {
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(SAYIT_BUNDLE + packId);
            return bundle != null ? bundle.LoadAsset<TextAsset>(dictId.ToString()) : null;
        }

        /// <summary>The question's model voice number voiceNo; null when the pack isn't there.</summary>
        public AudioClip GetSayItAudioClip(int packId, int dictId, int voiceNo)
        {
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(SAYIT_BUNDLE + packId);
            return bundle != null ? bundle.LoadAsset<AudioClip>(dictId + "_" + voiceNo) : null;
        }

        /// <summary>
        /// The model voice as the Chromebook and Android builds keep it (an mp3, DICT_N_mp3), cut to the part from
        /// startSample to endSample (0 and 0: all of it); null when the pack isn't there.
        /// </summary>
        public AudioClip GetSayItAudioClip_ChromeMp3(int packId, int dictId, int voiceNo, int startSample = 0, int endSample = 0)
        {
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(SAYIT_BUNDLE + packId);
            AudioClip clip = bundle != null ? bundle.LoadAsset<AudioClip>(dictId + "_" + voiceNo + "_mp3") : null;
            if (clip == null || (startSample <= 0 && endSample <= 0))
            {
                return clip;
            }
            int end = endSample > 0 ? Mathf.Min(endSample, clip.samples) : clip.samples;
            int length = Mathf.Max(0, end - startSample);
            float[] data = new float[length * clip.channels];
            clip.GetData(data, startSample);
            AudioClip part = AudioClip.Create(clip.name, length, clip.channels, clip.frequency, false);
            part.SetData(data, 0);
            return part;
        }

        // ---- the organisation's readings ----

        /// <summary>Loads the reading's bundle.</summary>
        public void LoadSpeachTrainingAssetBundleORG(int questId)
        {
            m_speachTrainingORGBundleName = SPEACH_TRAINING_ORG_BUNDLE + questId;
            AssetBundleManager.Instance.GetAssetBundle(m_speachTrainingORGBundleName);
        }

        public void UnLoadSpeachTrainingAssetBundleORG()
        {
            if (m_speachTrainingORGBundleName != null)
            {
                AssetBundleManager.Instance.UnloadAssetBundle(m_speachTrainingORGBundleName, true);
                m_speachTrainingORGBundleName = null;
            }
        }

        /// <summary>The row (CSV) of the reading's sentence number (from 1); null when it isn't there.</summary>
        public TextAsset GetSpkngTrTextORG(int questId, int number)
        {
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(SPEACH_TRAINING_ORG_BUNDLE + questId);
            return bundle != null ? bundle.LoadAsset<TextAsset>(number.ToString()) : null;
        }

        /// <summary>The model voice voiceNo of the reading's sentence; null when the reading isn't there.</summary>
        public AudioClip GetSpkngTrAudioClipORG(int questId, int number, int voiceNo)
        {
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(SPEACH_TRAINING_ORG_BUNDLE + questId);
            return bundle != null ? bundle.LoadAsset<AudioClip>(number + "_" + voiceNo) : null;
        }

        /// <summary>The model voice of a sentence of the general mode's speech training; null when it isn't there.</summary>
        public AudioClip GetSpkngTrAudioClip(int questId, int number)
        {
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(SPEACH_TRAINING_BUNDLE + questId);
            return bundle != null ? bundle.LoadAsset<AudioClip>(number.ToString()) : null;
        }

        // ---- scenarios' pictures ----

        /// <summary>A background picture; null when the backgrounds aren't there.</summary>
        public Texture GetScenarioTextureBackground(string fileName)
        {
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(BACKGROUND_BUNDLE);
            return bundle != null ? bundle.LoadAsset<Texture>(fileName) : null;
        }

        /// <summary>A picture of the scenario, from its bundle; null when the scenario isn't there.</summary>
        public Texture GetScenarioTextureImage(string scenarioName, string fileName, ScenarioType scenarioType)
        {
            m_scenarioBundleName = "scenario/" + scenarioType.ToString().ToLowerInvariant() + "/" + scenarioName;
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(m_scenarioBundleName);
            return bundle != null ? bundle.LoadAsset<Texture>(fileName) : null;
        }

        /// <summary>A picture of a scenario played from the debug scene, from Resources (Debug/Scenario/TYPE/NAME/FILE).</summary>
        public Texture GetScenarioTextureImageDebug(string scenarioName, string fileName, ScenarioType scenarioType)
        {
            return Resources.Load<Texture>("Debug/Scenario/" + scenarioType + "/" + scenarioName + "/" + fileName);
        }

        /// <summary>Unloads the bundle of the scenario whose pictures were shown last.</summary>
        public void UnloadScenarioAssetBundle()
        {
            if (m_scenarioBundleName != null)
            {
                AssetBundleManager.Instance.UnloadAssetBundle(m_scenarioBundleName, true);
                m_scenarioBundleName = null;
            }
        }
    }
}
