// Stand-in for the app's web API server: the study map's endpoints (clear rates overall, by material and by
// unit), worked out from the account's results, in the arrays WebApiManager reads.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class StudyMapApi
    {
        /// <summary>
        /// [] (session) → [0, total, quest, story, training, special]: the percent of contents cleared, overall
        /// and by kind (quest: the conversations, 6xx; training: the speaking lessons, 4xx and 5xx; special: the
        /// vocabulary games, 7xx; story: none in these materials).
        /// </summary>
        public static Reply Major(Request r)
        {
            Account a = r.Account();
            var contents = Contents(r, a).ToList();
            int Rate(IEnumerable<Content> of)
            {
                var ids = of.Select(c => c.Id).Distinct().ToList();
                return ids.Count == 0 ? 0 : 100 * ids.Count(id => Cleared(a, id)) / ids.Count;
            }
            return Reply.Ok(Rate(contents), Rate(contents.Where(c => c.Case / 100 == 6)), 0,
                Rate(contents.Where(c => c.Case / 100 == 4 || c.Case / 100 == 5)), Rate(contents.Where(c => c.Case / 100 == 7)));
        }

        /// <summary>[materialId] (session) → [0, [[materialId, unitId, clearRate, nextView], ...]]: nextView 1 while a unit has contents to clear.</summary>
        public static Reply Medium(Request r)
        {
            Account a = r.Account();
            Material material = Materials(r, a).FirstOrDefault(m => m.Id == r.Int(0)) ?? throw Errors.UnknownMaterial;
            return Reply.Ok(new JArray(material.Units.Select(u =>
            {
                var ids = u.Lessons.SelectMany(l => l.Contents).Select(c => c.Id).Distinct().ToList();
                int cleared = ids.Count(id => Cleared(a, id));
                return new JArray(material.Id, u.Id, ids.Count == 0 ? 0 : 100 * cleared / ids.Count, cleared < ids.Count ? 1 : 0);
            })));
        }

        /// <summary>[materialId, unitId] (session) → [0, [[lessonNo, title, contents, cleared contents], ...]].</summary>
        public static Reply Small(Request r)
        {
            Account a = r.Account();
            Unit unit = Materials(r, a).FirstOrDefault(m => m.Id == r.Int(0))?.Units.FirstOrDefault(u => u.Id == r.Int(1)) ?? throw Errors.UnknownMaterial;
            return Reply.Ok(new JArray(unit.Lessons.Select(l =>
            {
                var ids = l.Contents.Select(c => c.Id).Distinct().ToList();
                return new JArray(l.LessonNo, l.Title, ids.Count, ids.Count(id => Cleared(a, id)));
            })));
        }

        static bool Cleared(Account a, int contentId) => a.Progress.TryGetValue(contentId, out Progress p) && p.ClearCnt > 0;

        static IEnumerable<Material> Materials(Request r, Account a) =>
            r.State.Organization(a.Organization)?.Affiliations.Where(f => a.Affiliations.Contains(f.Code)).SelectMany(f => f.Materials) ?? Enumerable.Empty<Material>();

        static IEnumerable<Content> Contents(Request r, Account a) =>
            Materials(r, a).SelectMany(m => m.Units).SelectMany(u => u.Lessons).SelectMany(l => l.Contents);
    }
}
