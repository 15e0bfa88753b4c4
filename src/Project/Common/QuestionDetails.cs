namespace Project.Common
{
    /// <summary>
    /// One row of a speaking lesson's question data (a CSV row: wordId, choice, answerJp, answerEn, voiceText,
    /// juliusText): the question's number, the answer code, the answer in Japanese and English, the text of the
    /// model voice and the sentence the recogniser expects.
    /// </summary>
    public class QuestionDetails
    {
        public int wordId;
        public string choice = "";
        public string answerJp = "";
        public string answerEn = "";
        public string voiceText = "";
        public string juliusText = "";
        /// <summary>The reading pattern of a sentence (0: plain reading).</summary>
        public int pattern;
    }
}
