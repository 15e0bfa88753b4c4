using System;

namespace Project.Common
{
    /// <summary>
    /// An advice on a learner's line of an AI conversation: its heading, the English suggestion with its Japanese,
    /// and the points it is about (grammar or content) out of their maximum.
    /// </summary>
    [Serializable]
    public class SentenceAIAdvice
    {
        public string adviceTitle = "";
        public string adviceEnglishText = "";
        public string adviceJapaneseText = "";
        public int grammarPoint;
        public int grammarMaxPoint;
        public int contentPoint;
        public int contentMaxPoint;
    }
}
