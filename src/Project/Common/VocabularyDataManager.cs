using System;
using System.Collections;
using System.Collections.Generic;
using Project.LightningGame;
using UnityEngine;

namespace Project.Common
{
    /// <summary>The data of the word cards: the vocabulary content's questions (a card's front) and words (its back).</summary>
    public class VocabularyDataManager : LightningDataManager
    {
        public List<Question> QuestionList
        {
            get { return isQuestions; }
        }

        /// <summary>
        /// Plays the voice of the card on top: the given text (the back, for a card whose front has no voice) is
        /// synthesized for paid accounts; without one the question's own voice plays.
        /// </summary>
        public IEnumerator WordLearningPlayQuestionVoice(Question question, AudioSource audioSource, Action<bool> playResult, int currentQuestionCount, string text)
        {
            Debug.Log("WordLearning: card " + (currentQuestionCount + 1) + " voice: " + (string.IsNullOrEmpty(text) ? question.isVoiceText : text));
            if (string.IsNullOrEmpty(text))
            {
                yield return PlayQuestionVoice(question, audioSource, playResult);
            }
            else
            {
                yield return PlayVoice(text, "", audioSource, playResult);
            }
        }
    }
}
