namespace Project.Common
{
    /// <summary>What the result screen (ResultORG) reads of a finished speaking lesson.</summary>
    public partial class PlayData
    {
        /// <summary>How many lines the learner spoke in the lesson; a talk evaluation of 4 with none shows as a try.</summary>
        public int SpeechCount;
    }
}
