// Stand-in for the app's web API server: the learner's own account, its profile (student code, nickname) and its
// deletion, answered from the state in the arrays WebApiManager reads.
using System.Text.RegularExpressions;

namespace StandIn.Server
{
    public static class ProfileApi
    {
        /// <summary>The longest nickname.</summary>
        private const int NickNameMax = 10;

        private static ApiError BadProfile => new ApiError(-14010, "入力内容が正しくありません。");
        private static ApiError OrganizationAccount => new ApiError(-14020, "団体のアカウントは削除できません。");

        /// <summary>
        /// [studentCode, nickName] (session; null leaves one as it is) → [0, studentCode, nickName] as kept. A
        /// student code is half-width letters and digits, a nickname 1 to 10 characters; else -14010.
        /// </summary>
        public static Reply UpdateProfile(Request r)
        {
            Account account = r.Account();
            bool hasCode = r.Body.Count > 0 && r.Body[0].Type != Newtonsoft.Json.Linq.JTokenType.Null;
            bool hasNickName = r.Body.Count > 1 && r.Body[1].Type != Newtonsoft.Json.Linq.JTokenType.Null;
            string code = r.Str(0), nickName = r.Str(1);
            if (hasCode && !Regex.IsMatch(code, "^[0-9A-Za-z]+$")) throw BadProfile;
            if (hasNickName && (nickName.Length == 0 || nickName.Length > NickNameMax)) throw BadProfile;
            if (hasCode) account.StudentCode = code;
            if (hasNickName) account.NickName = nickName;
            return Reply.Ok(account.StudentCode ?? "", account.NickName ?? "");
        }

        /// <summary>
        /// [userCode] (session of that account) → [0]: the account and its sessions are gone. An organisation's
        /// account is deleted by the organisation, not by the learner: -14020. A general account's materials come
        /// from the organisation of ID 0 in the data, which is no organisation to the app.
        /// </summary>
        public static Reply DeleteAccount(Request r)
        {
            Account account = r.Account();
            if (r.Str(0) != account.UserCode) throw Errors.BadRequest;
            if (r.State.Organization(account.Organization)?.Id > 0) throw OrganizationAccount;
            r.State.Delete(account);
            return Reply.Ok();
        }
    }
}
