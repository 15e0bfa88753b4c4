using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>
    /// A question of a content's start: for speaking, the answer sentence (or the try-mode prompt) and its
    /// recogniser dictionary; for the vocabulary games, the word, its voice, the right card and the ones chosen.
    /// </summary>
    public class Question
    {
        public int IsNo;
        public int dictionaryId;
        public string answerSentence = "";
        public string tryAnswer = "";
        public string isString = "";
        public string isVoiceText = "";
        public string isVoiceFile = "";
        public int isCorrect;
        public int isSelect;
        public IEnumerable<int> isIncorrect = new List<int>();
    }
}
