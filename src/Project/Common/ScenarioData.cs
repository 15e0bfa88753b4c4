using System;
using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>
    /// A scenario of the speaking screens: its name (the recogniser's dictionaries are named after it,
    /// NAME_Dict1…) and its lines in order. Partial: the conversation screens add what they read of a scenario.
    /// </summary>
    [Serializable]
    public partial class ScenarioData
    {
        public string Name = "";
        public List<ScenarioDetails> ScenarioList = new List<ScenarioDetails>();

        /// <summary>
        /// One line of a scenario or of a conversation's log: who says it and how (name, position, motion,
        /// expression, move, effect), the English and Japanese text, the voice, the sentence the recogniser
        /// expects, a choice's point and chance, and the feedback on a learner's line.
        /// </summary>
        [Serializable]
        public class ScenarioDetails
        {
            public string Label = "";
            public string Command = "";
            public string Name = "";
            public string Position = "";
            public string Motion = "";
            public string Expression = "";
            public string Move = "";
            public string Effect = "";
            public string EnglishText = "";
            public string JapaneseText = "";
            public string VoiceFile = "";
            public string VoiceText = "";
            public string JuliusText = "";
            public int Point;
            public float Percentage;
            public bool IsHidden;
            public bool IsRandom;
            public bool IsWait;
            public int speechID;
            public string convertingString = "";
            public bool isNGWord;
            public bool addSwitchCntFlag;
            public string feedBackText = "";
            public int grammarScore;
            public int contentScore;
            public string pointEnglishText = "";
            public string pointJapaneseText = "";
            public string adviseEnglishText = "";
            public string adviseJapaneseText = "";
        }
    }
}
