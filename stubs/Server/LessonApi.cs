// Stand-in for the app's web API server: a lesson's endpoints (a content's start with its questions, tickets
// and uuid; its end with the result worked out from what was sent; speech synthesis counts; the voice setting),
// answered from the state in the arrays WebApiManager reads.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class LessonApi
    {
        const int AiTalk = 619;

        /// <summary>
        /// [contentCase, contentID, affiliationId, teachingMaterialsId] (session) → [0, uuid, isKJE, isMicBoost,
        /// isVoiceRecognition, isWhisper, remainingTicket, exRemainingTicket, eternalFlag, [question, ...]]. An AI
        /// conversation spends a regular ticket, else an extra one (none when eternal); with none left it is refused; it stays
        /// open, with the ticket it spent, until its end or its cancel (AiTalkApi).
        /// </summary>
        public static Reply Start(Request r)
        {
            Account a = r.Account();
            Content content = r.State.ContentOf(a, r.Int(1), r.Int(0)) ?? throw Errors.UnknownMaterial;
            string ticket = "";
            if (content.Case == AiTalk && !a.Eternal)
            {
                if (a.Tickets > 0) { a.Tickets--; ticket = "regular"; }
                else if (a.ExTickets > 0) { a.ExTickets--; ticket = "ex"; }
                else throw Errors.NoTicket;
            }
            a.Study = new Study { Uuid = Guid.NewGuid().ToString(), Content = content };
            if (content.Case == AiTalk) a.AiTalks[a.Study.Uuid] = new AiTalkStudy { Content = content, Ticket = ticket };
            var questions = new JArray(content.Questions.Select(q => new JArray(q.No, q.DictionaryId, q.AnswerSentence ?? "", q.TryAnswer ?? "",
                q.IsString ?? "", q.IsVoiceText ?? "", q.IsVoiceFile ?? "", q.IsCorrect, q.IsSelect, new JArray(q.IsIncorrect))));
            return Reply.Ok(a.Study.Uuid, a.KjeAcousticModelFlag, 0, a.VoiceRecognition, a.IsWhisper, a.Tickets, a.ExTickets, a.Eternal ? 1 : 0, questions);
        }

        /// <summary>
        /// [affiliationId, teachingMaterialsId, contentCase, contentID, uuid, lpt, [score, ...], pronunciation,
        /// impression, fluency] (session; the uuid of the content started last) → [0, [questionsNum, correctNum,
        /// pronunciationEval, impressionEval, fluencyEval, talkEval, judgement, medal, middleItemName]]. A score of -1
        /// is a wrong answer; the medal follows the share of right answers (0.8 gold, 0.6 silver, 0.4 bronze, else
        /// none); an evaluation follows its average (1.0 → 1 … 0 → 6). The content's clears and best medal are kept.
        /// </summary>
        public static Reply End(Request r)
        {
            Account a = r.Account();
            if (a.Study == null || a.Study.Uuid != r.Str(4)) throw Errors.NoStudy;
            Content content = a.Study.Content;
            a.Study = null;
            var scores = ((JArray)r.Body[6]).Select(x => (double)x).ToList();
            int correct = scores.Count(x => x >= 0);
            double rate = scores.Count == 0 ? 0 : (double)correct / scores.Count;
            int medal = rate >= 0.8 ? 1 : rate >= 0.6 ? 2 : rate >= 0.4 ? 3 : 4;
            if (!a.Progress.TryGetValue(content.Id, out Progress p)) a.Progress[content.Id] = p = new Progress();
            p.ClearCnt++;
            if (medal != 4 && (p.Medal == 0 || medal < p.Medal)) p.Medal = medal;
            return Reply.Ok(new JArray(scores.Count, correct, Eval(r, 7), Eval(r, 8), Eval(r, 9), medal, medal, medal, content.Title));
        }

        static int Eval(Request r, int i) => Math.Max(1, Math.Min(6, 6 - (int)Math.Round((double)r.Body[i] * 5)));

        /// <summary>[count] (session) → [0]: adds the lines synthesized since the last report.</summary>
        public static Reply AzureTtsCounter(Request r)
        {
            r.Account().SynthesizedLines += r.Int(0);
            return Reply.Ok();
        }

        /// <summary>[value] (session) → [0]: the voice recognition setting (1 auto, 0 push to talk) later starts hand out.</summary>
        public static Reply SettingVoice(Request r)
        {
            r.Account().VoiceRecognition = r.Int(0) == 1 ? 1 : 0;
            return Reply.Ok();
        }
    }
}
