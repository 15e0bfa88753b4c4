namespace Project.Common
{
    /// <summary>
    /// The result of a finished content as the server works it out: questions and right answers, evaluations
    /// from 1 (best) to 6, the judgement and the medal from 1 (gold) to 4 (none), and the content's name.
    /// </summary>
    public class StudyEnd
    {
        public int questionsNum;
        public int correctNum;
        public int pronunciationEval;
        public int impressionEval;
        public int fluencyEval;
        public int talkEval;
        public int judgement;
        public int medal;
        public string middleItemName = "";
    }
}
