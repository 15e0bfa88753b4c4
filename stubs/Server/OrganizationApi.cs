// Stand-in for the app's web API server: the organisation endpoints (QR check, confirm, registering a new
// QR login ID), answered from the state in the arrays WebApiManager reads.
namespace StandIn.Server
{
    public static class OrganizationApi
    {
        /// <summary>
        /// [loginId, accountType] → [0, qrFlag, organizationName, affiliationName, isSchoolFlag]. qrFlag is 1 when an
        /// organisation issued the login ID and its kind matches: ACCOUNT_TYPE_SHARED_QR for a shared one,
        /// ACCOUNT_TYPE_EXCLUSIVE for the others (registered or not yet); else 0 with empty names.
        /// </summary>
        public static Reply CheckQr(Request r)
        {
            var (org, issued) = r.State.Issued(r.Str(0));
            string wanted = issued?.Shared == true ? "ACCOUNT_TYPE_SHARED_QR" : "ACCOUNT_TYPE_EXCLUSIVE";
            if (issued == null || r.Str(1) != wanted) return Reply.Ok(0, "", "", 0);
            return Reply.Ok(1, org.Name, org.Affiliation(issued.Affiliation)?.Name ?? "", org.IsSchool);
        }

        /// <summary>[organizationCode, affiliationCode, loginId] → [0, organizationName, affiliationName] when both codes exist.</summary>
        public static Reply Confirm(Request r)
        {
            var (org, aff) = Find(r);
            return Reply.Ok(org.Name, aff.Name);
        }

        /// <summary>
        /// [organizationCode, affiliationCode, loginId]: registers a login ID that the organisation issued for that
        /// affiliation (not a shared one) as an account, unless it already is → [0, organizationName, affiliationName].
        /// </summary>
        public static Reply Confirm2(Request r)
        {
            var (org, aff) = Find(r);
            string loginId = r.Str(2);
            IssuedLoginId issued = org.LoginIds.Find(i => i.LoginId == loginId && i.Affiliation == aff.Code && !i.Shared);
            if (issued == null) throw Errors.NotRegistrable;
            if (r.State.AccountOfLoginId(loginId) == null) r.State.Register(org, aff, loginId);
            return Reply.Ok(org.Name, aff.Name);
        }

        private static (Organization, Affiliation) Find(Request r)
        {
            Organization org = r.State.Organization(r.Str(0));
            Affiliation aff = org?.Affiliation(r.Str(1));
            if (aff == null) throw Errors.UnknownOrganization;
            return (org, aff);
        }
    }
}
