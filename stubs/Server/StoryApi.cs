// Stand-in for the app's web API server: the stories' endpoints (a story's end and retire), kept on the account.
namespace StandIn.Server
{
    public static class StoryApi
    {
        /// <summary>[storyId, lpt] (session) → [0]: the story counts one clear more.</summary>
        public static Reply End(Request r)
        {
            Account a = r.Account();
            if (!a.Progress.TryGetValue(r.Int(0), out Progress p)) a.Progress[r.Int(0)] = p = new Progress();
            p.ClearCnt++;
            return Reply.Ok();
        }

        /// <summary>[storyId, retirePart, lpt] (session) → [0]: the part the story was given up at is kept.</summary>
        public static Reply Retire(Request r)
        {
            r.Account().StoryRetireParts[r.Int(0)] = r.Int(1);
            return Reply.Ok();
        }
    }
}
