// Stand-in for the app's web API server: the study home's endpoints (a material's units, an affiliation's units,
// a unit's lessons with their contents and the learner's results), answered from the state in the arrays
// WebApiManager reads.
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class StudyApi
    {
        /// <summary>[materialId, affiliationId] (session) → [0, [[unitId, unitTitle], ...]] of a material of the account's affiliation.</summary>
        public static Reply MaterialUnitList(Request r)
        {
            Account account = r.Account();
            Affiliation aff = AffiliationOf(r, account, r.Int(1));
            Material material = aff.Materials.FirstOrDefault(m => m.Id == r.Int(0)) ?? throw Errors.UnknownMaterial;
            return Reply.Ok(new JArray(material.Units.Select(u => new JArray(u.Id, u.Title))));
        }

        /// <summary>[affiliationId, gameId, organizationId] (session) → [0, [[unitId, unitTitle], ...]] of every material of the affiliation.</summary>
        public static Reply OrganizationUnitList(Request r)
        {
            Affiliation aff = AffiliationOf(r, r.Account(), r.Int(0));
            return Reply.Ok(new JArray(aff.Materials.SelectMany(m => m.Units).Select(u => new JArray(u.Id, u.Title))));
        }

        /// <summary>
        /// [unitId, affiliationId, teachingMaterialsId] (session) → [0, [lesson, ...], [medal, ...]]: a lesson
        /// [lessonNo, title, cleared contents, contents, [content, ...]], a content [contentID, contentCase, contentNo,
        /// title, lpt, mode, status, clearCnt, maxCnt, bandContents, exContents, [[characterId, nameEn, nameJp], ...], [variation, ...]]
        /// (status 1 once cleared), a medal [contentID, medal] for each content the account has a medal on.
        /// </summary>
        public static Reply LessonList(Request r)
        {
            Account account = r.Account();
            var (_, unit) = r.State.UnitOf(account, r.Int(0));
            if (unit == null) throw Errors.UnknownMaterial;
            Progress ProgressOf(int id) => account.Progress.TryGetValue(id, out Progress p) ? p : new Progress();
            var lessons = new JArray(unit.Lessons.Select(l => new JArray(
                l.LessonNo, l.Title,
                l.Contents.Select(c => c.Id).Distinct().Count(id => ProgressOf(id).ClearCnt > 0),
                l.Contents.Select(c => c.Id).Distinct().Count(),
                new JArray(l.Contents.Select((c, i) => new JArray(
                    c.Id, c.Case, i + 1, c.Title, c.Lpt, c.Mode, ProgressOf(c.Id).ClearCnt > 0 ? 1 : 0,
                    ProgressOf(c.Id).ClearCnt, 1, c.BandContents ?? "", c.ExContents,
                    new JArray(c.Characters.Select(id => r.State.Character(id)).Where(ch => ch != null).Select(ch => new JArray(ch.Id, ch.NameEn, ch.NameJp))), new JArray()))))));
            var medals = new JArray(unit.Lessons.SelectMany(l => l.Contents).Select(c => c.Id).Distinct()
                .Where(id => ProgressOf(id).Medal > 0).Select(id => new JArray(id, ProgressOf(id).Medal)));
            return Reply.Ok(lessons, medals);
        }

        private static Affiliation AffiliationOf(Request r, Account account, int affiliationId) =>
            r.State.Organization(account.Organization)?.Affiliations.FirstOrDefault(f => f.Id == affiliationId && account.Affiliations.Contains(f.Code))
            ?? throw Errors.UnknownOrganization;
    }
}
