using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>The results a lesson or game gathers while it is played, read by the result screen.</summary>
    public partial class PlayData
    {
        public GameResultData GameResult = new GameResultData();

        public partial class GameResultData
        {
            /// <summary>Failures of the lesson's preparation ({kind, detail}).</summary>
            public List<int[]> errorList = new List<int[]>();
            /// <summary>The points of the choices answered.</summary>
            public List<int[]> answerList = new List<int[]>();
            /// <summary>The pass mark of the game, in percent.</summary>
            public int Noruma;
            /// <summary>Each question of a vocabulary game: the word, the answer given, right or not, its time.</summary>
            public List<OrgPlayError> orgPlayError = new List<OrgPlayError>();
        }

        /// <summary>Starts the results of a new lesson or game.</summary>
        public void GameResultClear()
        {
            GameResult = new GameResultData();
        }
    }
}
