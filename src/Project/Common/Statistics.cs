namespace Project.Common
{
    /// <summary>A debug build's record of a question: its text, the misses, the time it took and its score.</summary>
    public class Statistics
    {
        public string question = "";
        public int missCount;
        public float answerTime;
        public int score;
    }
}
