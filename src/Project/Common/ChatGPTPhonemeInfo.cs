using System;
using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>
    /// One line of an AI conversation as its end reports it: whose line (part 1 the partner's, 2 the learner's) and
    /// its place in the talk, what was said (the learner's as transcribed, with the recogniser's phonemes), its
    /// Japanese, whether it held an NG word, and for a learner's line its stars (0–5), the feedback and the advice.
    /// </summary>
    [Serializable]
    public class ChatGPTPhonemeInfo
    {
        public int part;
        public int speechOrder;
        public string phoneme = "";
        public string recognitionText = "";
        public string translationText = "";
        public bool isNgWord;
        public int sentenceScore;
        public string sentenceText = "";
        public List<SentenceAIAdvice> SentenceAIAdvicesList = new List<SentenceAIAdvice>();
    }
}
