namespace Project.Common
{
    /// <summary>What the result screen (ResultORG) reads of a finished AI conversation and speaking lesson.</summary>
    public partial class PlayData
    {
        /// <summary>The AI conversation's content and grammar points, up to 5 for each of the learner's lines.</summary>
        public int AITalk_SC_Score;
        public int AITalk_SG_Score;
        /// <summary>How many lines the learner spoke in the lesson; a talk evaluation of 4 with none shows as a try.</summary>
        public int SpeechCount;
    }
}
