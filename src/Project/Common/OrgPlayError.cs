namespace Project.Common
{
    /// <summary>A question of a vocabulary game as played: the word and its voice, the answer given, right or not, and its times.</summary>
    public class OrgPlayError
    {
        public int Id;
        public int isNo;
        public int lightningIsNo;
        public string isString = "";
        public string VoiceText = "";
        public string answerEn = "";
        public string answerJp = "";
        public string errorEn = "";
        public string errorJp = "";
        public string isAnser = "";
        public bool crrect;
        /// <summary>The time allowed and the time taken, in seconds.</summary>
        public float time;
        public float realTime;
    }
}
