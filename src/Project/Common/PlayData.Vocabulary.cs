using System.Collections.Generic;

namespace Project.Common
{
    /// <summary>The vocabulary games: the mode of the word cards, the game's record for the server and the result screen.</summary>
    public partial class PlayData
    {
        /// <summary>The kinds of mini game.</summary>
        public enum MiniGameType
        {
            Lightning,
        }

        public MiniGameType SelectedMiniGameType = MiniGameType.Lightning;
        /// <summary>What a finished mini game hands to the result screen.</summary>
        public MiniGameEndData MiniGameEnd = new MiniGameEndData();
        /// <summary>A debug build's record of the questions' times and misses.</summary>
        public Statistics statistics = new Statistics();
        public List<Statistics> statisticsList = new List<Statistics>();

        public partial class GameInfo
        {
            /// <summary>The mode chosen on the word cards' start popup (the lpt: 1 learn, 2 practice, 3 try).</summary>
            public int bkLptMode;
        }

        public partial class GameResultData
        {
            /// <summary>Each question of the mini game as the server takes it: the word's id, the time in ms, right (1) or not (0).</summary>
            public List<OrgGame> orGameInfo = new List<OrgGame>();
            /// <summary>Each question as the result screen lists it.</summary>
            public List<OrGameInfoDetail> orGameInfoDetail = new List<OrGameInfoDetail>();
            /// <summary>The game's questions of a general user (time in ms, right or not).</summary>
            public List<OrgGame> gameInfo = new List<OrgGame>();
            /// <summary>The time the questions took, in ms.</summary>
            public int miniGameTotalTime;
        }

        /// <summary>A question of a mini game as the result lists it: its number, right or not, its time, the question, the answer and the answer given.</summary>
        public class OrGameInfoDetail
        {
            public int no;
            public int count;
            public int time;
            public string question = "";
            public string answer = "";
            public string given = "";
        }

        /// <summary>The scores of a finished mini game.</summary>
        public class MiniGameEndData
        {
            public int score;
            public int totalScore;
            public int comboCount;
            public int comboScore;
            public int lighningScore;
            public int lighningCount;
            public int lighningCount2;
            public int questionsNum;
            public int correctNum;
        }

        /// <summary>Adds a question of an organisation's mini game to what its end reports.</summary>
        public void AddORGameInfo(OrgGame game)
        {
            GameResult.orGameInfo.Add(game);
        }

        /// <summary>Adds a question of an organisation's mini game to what the result screen lists.</summary>
        public void AddORGameInfo2(int no, int count, int time, string question, string answer, string given)
        {
            GameResult.orGameInfoDetail.Add(new OrGameInfoDetail { no = no, count = count, time = time, question = question ?? "", answer = answer ?? "", given = given ?? "" });
        }

        /// <summary>Adds a question of a general user's mini game to what its end reports.</summary>
        public void AddGameInfo(OrgGame game)
        {
            GameResult.gameInfo.Add(game);
        }

        /// <summary>Sets the time the mini game's questions took, in ms.</summary>
        public void AddMinigameTotalTime(int time)
        {
            GameResult.miniGameTotalTime = time;
        }
    }
}
