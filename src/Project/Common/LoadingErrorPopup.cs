namespace Project.Common
{
    /// <summary>The failures of a lesson's preparation, as the game result records them ({question, kind}).</summary>
    public class LoadingErrorPopup
    {
        public enum QuestionErrorType
        {
            /// <summary>The recogniser's dictionary could not be loaded or enabled.</summary>
            DictionaryError = 1,
        }
    }
}
