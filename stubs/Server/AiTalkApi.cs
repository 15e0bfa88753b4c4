// Stand-in for the app's web API server: the AI conversation's endpoints (its end with the result the app worked
// out, its cancel that gives the ticket back) and the age setting its popup asks for, answered from the state in
// the arrays WebApiManager reads.
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class AiTalkApi
    {
        /// <summary>
        /// [contentCase, contentID, nEvaluation, nJudgement, lpt, [line, ...], affiliationId, teachingMaterialsId, medal,
        /// speechCount, maxSpeech, totalScore, uuid] (session; the uuid of an AI conversation started) → [0]. The
        /// content's clears and best medal (as a lesson's end keeps them: 4 is none) are kept; the conversation is over.
        /// </summary>
        public static Reply End(Request r)
        {
            Account a = r.Account();
            string uuid = r.Str(12);
            if (!a.AiTalks.TryGetValue(uuid, out AiTalkStudy talk) || talk.Content.Id != r.Int(1)) throw Errors.NoStudy;
            if (!(r.Body[5] is JArray) && r.Body[5].Type != JTokenType.Null) throw Errors.BadRequest;
            a.AiTalks.Remove(uuid);
            int medal = r.Int(8);
            if (!a.Progress.TryGetValue(talk.Content.Id, out Progress p)) a.Progress[talk.Content.Id] = p = new Progress();
            p.ClearCnt++;
            if (medal >= 1 && medal != 4 && (p.Medal == 0 || medal < p.Medal)) p.Medal = medal;
            return Reply.Ok();
        }

        /// <summary>[uuid] (session) → [0]: the AI conversation is cancelled and the ticket its start spent is given back.</summary>
        public static Reply Cancel(Request r)
        {
            Account a = r.Account();
            if (!a.AiTalks.TryGetValue(r.Str(0), out AiTalkStudy talk)) throw Errors.NoStudy;
            a.AiTalks.Remove(r.Str(0));
            if (talk.Ticket == "regular") a.Tickets++;
            else if (talk.Ticket == "ex") a.ExTickets++;
            return Reply.Ok();
        }

        /// <summary>[1 or 2] (session) → [0]: the learner's answer to the age confirmation, the account's age setting from now on.</summary>
        public static Reply AgeVerification(Request r)
        {
            Account a = r.Account();
            int value = r.Int(0);
            if (value != 1 && value != 2) throw Errors.BadRequest;
            a.AgeSetting = value;
            return Reply.Ok();
        }
    }
}
