using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// The vocabulary data: each vocabulary content's bundle (lightning/org/ID for an organisation's content,
    /// lightning/ID otherwise) with its questions, words, parameters, pictures and voices; the word book's
    /// bundle (vocabulary) with the word master and the words' voices.
    /// </summary>
    public partial class DataManager
    {
        private const string VOCABULARY_BUNDLE = "vocabulary";

        /// <summary>A text of the content's bundle (question, word, parameter); null when there is none.</summary>
        public TextAsset GetLightningText(string name, int smallItemId)
        {
            AssetBundle bundle = LightningBundle(smallItemId, PlayData.Instance.isOrganization);
            return bundle != null ? bundle.LoadAsset<TextAsset>(name) : null;
        }

        /// <summary>The picture of a word (isId) in a question (isNo) of the content being played.</summary>
        public Texture GetLightningGamePictureImage(int isNo, string isId)
        {
            AssetBundle bundle = LightningBundle(PlayData.Instance.PlayGameInfo.smallItem.id, PlayData.Instance.isOrganization);
            return bundle != null ? bundle.LoadAsset<Texture>("q_" + isNo + "_" + isId) : null;
        }

        /// <summary>A recorded voice of an organisation's vocabulary content; null when there is none.</summary>
        public AudioClip GetLightningAudioClip(string fileName, int smallItemId)
        {
            return LoadClip(LightningBundle(smallItemId, true), fileName);
        }

        /// <summary>A recorded voice of a general user's vocabulary content; null when there is none.</summary>
        public AudioClip GetLightningAudioClipNomal(string fileName, int smallItemId)
        {
            return LoadClip(LightningBundle(smallItemId, false), fileName);
        }

        /// <summary>
        /// The word master of the vocabulary book: a CSV whose first two lines are headers, then a word a line
        /// (id, English, reading, Japanese, part of speech, voice file).
        /// </summary>
        public TextAsset GetWordMaster()
        {
            AssetBundle bundle = AssetBundleManager.Instance.GetAssetBundle(VOCABULARY_BUNDLE);
            return bundle != null ? bundle.LoadAsset<TextAsset>("word_master") : null;
        }

        /// <summary>The recorded voice of a word of the book (its voice file, under its first letter); null for a word without one.</summary>
        public AudioClip GetVocabularyAudioClip(string moji, string fileName)
        {
            return LoadClip(AssetBundleManager.Instance.GetAssetBundle(VOCABULARY_BUNDLE), string.IsNullOrEmpty(fileName) ? "" : moji + "/" + fileName);
        }

        private static AssetBundle LightningBundle(int smallItemId, bool isOrganization)
        {
            return AssetBundleManager.Instance.GetAssetBundle((isOrganization ? "lightning/org/" : "lightning/") + smallItemId);
        }

        private static AudioClip LoadClip(AssetBundle bundle, string fileName)
        {
            if (bundle == null || string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            return bundle.LoadAsset<AudioClip>(fileName);
        }
    }
}
