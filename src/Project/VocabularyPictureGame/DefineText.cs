namespace Project.VocabularyPictureGame
{
    /// <summary>The fixed texts of the vocabulary games.</summary>
    public static class DefineText
    {
        /// <summary>The answer recorded for a question whose time ran out.</summary>
        public const string ANSWER_TEXT_TIMEUP = "時間切れ";
    }
}
