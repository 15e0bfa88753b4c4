using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Project.Common;
using UnityEngine;

namespace Project.LightningGame
{
    /// <summary>
    /// The data of the vocabulary content being played (PlayGameInfo.smallItem), read from its bundle: the
    /// questions (question), the words on the cards (word) and the rules of time and score (parameter). Each is
    /// a CSV whose first line is a header. The vocabulary games and their start popups read it.
    /// </summary>
    public class LightningDataManager : MonoBehaviour
    {
        /// <summary>The rules of the questions: the pass mark in percent, the seconds a question allows, and whether they are shuffled (not 0).</summary>
        public class QuestionParameter
        {
            public float isPercent;
            public float isTime;
            public int isQuestionShuffle;
        }

        /// <summary>
        /// The rules of the score: the points of a right answer (before the time factor), the bonus of a fast
        /// answer (within isBaseTime s) and of a faster one (within isBaseTime2 s), and the points of each right
        /// answer in a row.
        /// </summary>
        public class Parameter
        {
            public int isBasePoint;
            public int isBonusPoint;
            public int isBonusPoint2;
            public float isBaseTime;
            public float isBaseTime2;
            public int isComboBase;
        }

        /// <summary>A word of the cards: its text and its picture's name.</summary>
        public class WordInfo
        {
            public int isNo;
            public string isText = "";
            public string isId = "";
        }

        public string errorMessage = "";
        public List<Question> isQuestions = new List<Question>();
        public QuestionParameter isQuestionParameter = new QuestionParameter();
        public Parameter isParameter = new Parameter();
        /// <summary>The words by their id.</summary>
        public Dictionary<int, WordInfo> isWordInfos = new Dictionary<int, WordInfo>();

        /// <summary>Reads the content's data; false (with errorMessage) when it is missing or does not hold together.</summary>
        public virtual bool Init()
        {
            errorMessage = "";
            isQuestions.Clear();
            isWordInfos.Clear();
            int smallItemId = PlayData.Instance.PlayGameInfo.smallItem.id;

            TextAsset questionText = DataManager.Instance.GetLightningText("question", smallItemId);
            TextAsset wordText = DataManager.Instance.GetLightningText("word", smallItemId);
            TextAsset parameterText = DataManager.Instance.GetLightningText("parameter", smallItemId);
            if (questionText == null || wordText == null || parameterText == null)
            {
                errorMessage = "問題データがありません。(" + smallItemId + ")";
                return false;
            }

            try
            {
                ReadParameter(parameterText.text);
                foreach (string[] row in ReadCsv(wordText.text))
                {
                    WordInfo word = new WordInfo { isNo = int.Parse(row[0]), isText = row[1], isId = row.Length > 2 ? row[2] : "" };
                    isWordInfos[word.isNo] = word;
                }
                foreach (string[] row in ReadCsv(questionText.text))
                {
                    isQuestions.Add(new Question
                    {
                        IsNo = int.Parse(row[0]),
                        isString = row[1],
                        isVoiceText = row[2],
                        isVoiceFile = row[3],
                        isCorrect = int.Parse(row[4]),
                        isSelect = int.Parse(row[5]),
                        isIncorrect = row[6].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(),
                    });
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is OverflowException)
            {
                errorMessage = "問題データを読めません。(" + smallItemId + ") " + e.Message;
                return false;
            }

            if (isQuestions.Count == 0 || isQuestionParameter.isTime <= 0)
            {
                errorMessage = "問題がありません。(" + smallItemId + ")";
                return false;
            }
            foreach (Question question in isQuestions)
            {
                // The cards of a question with choices are its right word and isSelect - 1 of its wrong ones (a
                // word card's question has none).
                if (!isWordInfos.ContainsKey(question.isCorrect) || (question.isSelect != 0 && (question.isSelect < 2 || question.isSelect > 4
                    || question.isIncorrect.Count() < question.isSelect - 1 || question.isIncorrect.Any(id => !isWordInfos.ContainsKey(id)))))
                {
                    errorMessage = "問題" + question.IsNo + "の選択肢が正しくありません。";
                    return false;
                }
            }
            return true;
        }

        /// <summary>The text of the card of a word.</summary>
        public string GetCarutaText(int id)
        {
            return isWordInfos.TryGetValue(id, out WordInfo word) ? word.isText : "";
        }

        /// <summary>
        /// Plays the question's voice: its recorded voice file, else the synthesized voice text (paid accounts
        /// only). playResult tells whether a voice started.
        /// </summary>
        public IEnumerator PlayQuestionVoice(Question question, AudioSource audioSource, Action<bool> playResult)
        {
            yield return PlayVoice(question.isVoiceText, question.isVoiceFile, audioSource, playResult);
        }

        protected IEnumerator PlayVoice(string voiceText, string voiceFile, AudioSource audioSource, Action<bool> playResult)
        {
            audioSource.Stop();
            if (!string.IsNullOrEmpty(voiceFile))
            {
                yield return VoiceManager.PlayVoice(PlayData.Instance.GetSampleVoiceActor(), voiceText, audioSource, playResult, () => PlayVoiceFile(audioSource, voiceFile));
            }
            else
            {
                yield return VoiceManager.PlayVoice(PlayData.Instance.GetSampleVoiceActor(), voiceText, audioSource, playResult);
            }
        }

        private void PlayVoiceFile(AudioSource audioSource, string voiceFile)
        {
            int smallItemId = PlayData.Instance.PlayGameInfo.smallItem.id;
            AudioClip clip = PlayData.Instance.isOrganization
                ? DataManager.Instance.GetLightningAudioClip(voiceFile, smallItemId)
                : DataManager.Instance.GetLightningAudioClipNomal(voiceFile, smallItemId);
            VoiceManager.SetDebugValue(voiceFile, clip != null);
            if (clip != null)
            {
                audioSource.volume = PlayData.Instance.VolumeVoice;
                audioSource.PlayOneShot(clip, 1f);
            }
        }

        /// <summary>The parameter lines: a name and its value.</summary>
        private void ReadParameter(string text)
        {
            foreach (string[] row in ReadCsv(text))
            {
                float value = float.Parse(row[1], CultureInfo.InvariantCulture);
                switch (row[0])
                {
                    case "isPercent": isQuestionParameter.isPercent = value; break;
                    case "isTime": isQuestionParameter.isTime = value; break;
                    case "isQuestionShuffle": isQuestionParameter.isQuestionShuffle = (int)value; break;
                    case "isBasePoint": isParameter.isBasePoint = (int)value; break;
                    case "isBonusPoint": isParameter.isBonusPoint = (int)value; break;
                    case "isBonusPoint2": isParameter.isBonusPoint2 = (int)value; break;
                    case "isBaseTime": isParameter.isBaseTime = value; break;
                    case "isBaseTime2": isParameter.isBaseTime2 = value; break;
                    case "isComboBase": isParameter.isComboBase = (int)value; break;
                }
            }
        }

        /// <summary>The rows of a CSV after its header line; blank lines are skipped.</summary>
        private static IEnumerable<string[]> ReadCsv(string text)
        {
            StringReader reader = new StringReader(text);
            reader.ReadLine();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    yield return line.Split(',');
                }
            }
        }
    }
}
