// Stand-in for the app's web API server: the vocabulary games' end (an organisation's game: its result worked
// out from each question sent, as a content's end gives it; a general user's game: its score and the best one
// kept) and their retire, answered from the state in the arrays WebApiManager reads.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class VocabularyApi
    {
        /// <summary>
        /// [affiliationId, teachingMaterialsId, contentCase, contentID, uuid, lpt, totalTime, [[id, timeUp, count], ...]]
        /// (session; the uuid of the content started last) → [0, [questionsNum, correctNum, pronunciationEval,
        /// impressionEval, fluencyEval, talkEval, judgement, medal, middleItemName]]. A count of 1 is a right answer;
        /// the medal follows their share (0.8 gold, 0.6 silver, 0.4 bronze, else none) and so does the judgement;
        /// the evaluations of speech don't apply (6). The content's clears and best medal are kept.
        /// </summary>
        public static Reply End2Org(Request r)
        {
            Account a = r.Account();
            if (a.Study == null || a.Study.Uuid != r.Str(4) || a.Study.Content.Id != r.Int(3) || a.Study.Content.Case != r.Int(2)) throw Errors.NoStudy;
            if (!(r.Body.Count > 7 && r.Body[7] is JArray games)) throw Errors.BadRequest;
            Content content = a.Study.Content;
            a.Study = null;
            int questions = games.Count;
            int correct = games.Count(g => g is JArray item && item.Count > 2 && (int)item[2] == 1);
            double rate = questions == 0 ? 0 : (double)correct / questions;
            int medal = rate >= 0.8 ? 1 : rate >= 0.6 ? 2 : rate >= 0.4 ? 3 : 4;
            if (!a.Progress.TryGetValue(content.Id, out Progress p)) a.Progress[content.Id] = p = new Progress();
            p.ClearCnt++;
            if (medal != 4 && (p.Medal == 0 || medal < p.Medal)) p.Medal = medal;
            return Reply.Ok(new JArray(questions, correct, 6, 6, 6, 6, medal, medal, content.Title));
        }

        /// <summary>
        /// [contentID, totalScore, totalTime, [[timeUp, count], ...]] (session) → [0, [questionsNum, correctNum, score,
        /// highScore]]; the content's best score is kept.
        /// </summary>
        public static Reply End2(Request r)
        {
            Account a = r.Account();
            if (!(r.Body.Count > 3 && r.Body[3] is JArray games)) throw Errors.BadRequest;
            int contentId = r.Int(0);
            int score = r.Int(1);
            int correct = games.Count(g => g is JArray item && item.Count > 1 && (int)item[1] == 1);
            if (!a.Progress.TryGetValue(contentId, out Progress p)) a.Progress[contentId] = p = new Progress();
            p.ClearCnt++;
            p.HighScore = Math.Max(p.HighScore, score);
            if (a.Study != null && a.Study.Content.Id == contentId) a.Study = null;
            return Reply.Ok(new JArray(games.Count, correct, score, p.HighScore));
        }

        /// <summary>[contentID] (session) → [0]: the game of the content started last is given up.</summary>
        public static Reply Retire(Request r)
        {
            Account a = r.Account();
            if (a.Study != null && a.Study.Content.Id == r.Int(0)) a.Study = null;
            return Reply.Ok();
        }
    }
}
