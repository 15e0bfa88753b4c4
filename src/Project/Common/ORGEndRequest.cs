using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>
    /// What a content's end reports: the content, the uuid its start handed out, the mode, each question's score
    /// (0–100; -1 for a wrong answer) and the averages (0–1) of pronunciation, impression and fluency.
    /// </summary>
    public class ORGEndRequest
    {
        public int contentCase;
        public int contentID;
        public string uuid = "";
        public int lpt;
        public List<float> scoreList = new List<float>();
        public float pronunciation;
        public float impression;
        public float fluency;
    }
}
