namespace Project.Common
{
    /// <summary>What the recogniser heard of one attempt at a part (a question): its phonemes, and whether the attempt was right.</summary>
    public class PhonemeInfo
    {
        public int part;
        public string phoneme = "";
        public bool isCorrect;
    }
}
