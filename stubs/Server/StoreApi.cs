// Stand-in for the app store's subscription page, which the app opens (WebApiManager.JumpSubscriptionDeepLink):
// the stand-in store sells nothing, so it shows no subscription and nothing there makes an account paid.
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class StoreApi
    {
        /// <summary>GET ?package=… → {"subscriptions": []}: the subscriptions bought in this store, none.</summary>
        public static RawReply Subscriptions(RawRequest r)
        {
            if (r.Method != "GET") return RawReply.Error(405, "GET expected");
            return new RawReply(200, new JObject { ["subscriptions"] = new JArray() });
        }
    }
}
