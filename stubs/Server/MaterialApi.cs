// Stand-in for the app's web API server: the teaching material endpoints (what a material QR code holds, adding
// its materials to the learner's affiliation), answered from the state in the arrays WebApiManager reads.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class MaterialApi
    {
        /// <summary>[hash] (session) → [0, [teachingMaterialName, ...]] of the account's organisation's material code.</summary>
        public static Reply QrInfo(Request r)
        {
            MaterialCode code = Find(r, r.Account());
            return Reply.Ok(new JArray(code.Materials.Select(m => m.Name)));
        }

        /// <summary>
        /// [hash, affiliationId] (session): adds the code's materials that the account's affiliation lacks →
        /// [0, [[teachingMaterialID, teachingMaterialName, startDate, endDate, bedrockRegion], ...]] of those added.
        /// </summary>
        public static Reply Add(Request r)
        {
            Account account = r.Account();
            MaterialCode code = Find(r, account);
            Affiliation aff = r.State.Organization(account.Organization).Affiliations
                .FirstOrDefault(f => f.Id == r.Int(1) && account.Affiliations.Contains(f.Code)) ?? throw Errors.UnknownOrganization;
            var added = code.Materials.Where(m => aff.Materials.All(x => x.Id != m.Id)).ToList();
            aff.Materials.AddRange(added);
            return Reply.Ok(new JArray(added.Select(m => new JArray(m.Id, m.Name, AccountApi.Date(m.StartDate), AccountApi.Date(m.EndDate), m.BedrockRegion ?? ""))));
        }

        private static MaterialCode Find(Request r, Account account) =>
            r.State.Organization(account.Organization)?.MaterialCodes.FirstOrDefault(c => c.Hash == r.Str(0)) ?? throw Errors.UnknownMaterialCode;
    }
}
