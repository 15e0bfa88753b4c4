// Stand-in for the app's web API server: the account endpoints (login, device unlink, logout) and the
// terms agreement, answered from the state in the arrays WebApiManager reads.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn.Server
{
    public static class AccountApi
    {
        /// <summary>
        /// [loginId, accountId, password, appVer, dataVer, deviceId, pushToken] → the AccountLoginResponse array:
        /// [0, userId, userCode, devId, sessionId, accountType, organizationID, organizationName, TermVer, newVerFlg,
        /// isSchool, isAzureTTS, isWhisper, kjeAcousticModelFlag, phonemeSendProbability, AgeConfirmationFlag,
        /// AgeSetting, UseBedrockGuardrail, isStudentCode, isStudentCodeInput, isNickName, isNickNameInput,
        /// encryptedApiKey, encryptedAzureOpenApiKey, ClaudeAccessKey, ClaudeSecretKey, notifications, affiliations].
        /// </summary>
        public static Reply Login(Request r)
        {
            Account a = Authenticate(r);
            string devId = r.Str(5);
            if (a.DevId != "" && devId != "" && devId != a.DevId) throw Errors.OtherDevice;
            a.DevId = devId != "" ? devId : Guid.NewGuid().ToString();
            string sessionId = r.State.OpenSession(a);

            Organization org = r.State.Organization(a.Organization);
            bool shared = a.LoginId != null && r.State.Issued(a.LoginId).Item2?.Shared == true;
            var notifications = new JArray(r.State.Notifications.Select(n =>
                new JArray(n.Type, n.Title, n.Body, n.GroupStudentNoticeFlg, Date(n.StartDate), Date(n.EndDate))));
            var affiliations = new JArray(a.Affiliations.Select(code => org?.Affiliation(code)).Where(f => f != null).Select(f =>
                new JArray(f.Id, f.Name, Date(f.StartDate), Date(f.EndDate), new JArray(f.Materials.Select(m =>
                    new JArray(m.Id, m.Name, Date(m.StartDate), Date(m.EndDate), m.BedrockRegion ?? ""))))));

            return Reply.Ok(a.UserId, a.UserCode, a.DevId, sessionId,
                shared ? 1 : 3, org?.Id ?? 0, org?.Name ?? "", a.TermVer,
                r.Int(3) < r.State.MinAppVersion ? 1 : 0, org?.IsSchool ?? 0,
                a.IsAzureTTS ? 1 : 0, a.IsWhisper, a.KjeAcousticModelFlag, a.PhonemeSendProbability,
                a.AgeConfirmationFlag, a.AgeSetting, a.UseBedrockGuardrail,
                a.IsStudentCode, a.IsStudentCodeInput, a.IsNickName, a.IsNickNameInput,
                r.State.AiApi.EncryptedKey ?? "", r.State.AiApi.EncryptedKey ?? "", r.State.AiApi.EncryptedAccessKey ?? "", r.State.AiApi.EncryptedSecretKey ?? "",
                notifications, affiliations);
        }

        /// <summary>The login's body; checks the credentials as the login does and unlinks the account's device → [0].</summary>
        public static Reply DeviceUnlink(Request r)
        {
            Authenticate(r).DevId = "";
            return Reply.Ok();
        }

        /// <summary>[] with the X-Session-Id header: ends the session → [0]; no or unknown session → -101.</summary>
        public static Reply Logout(Request r)
        {
            r.Account();
            r.State.CloseSession(r.Header("X-Session-Id"));
            return Reply.Ok();
        }

        /// <summary>[termVersion] with a session: stores the account's agreed terms version → [0].</summary>
        public static Reply Agreement(Request r)
        {
            r.Account().TermVer = r.Int(0);
            return Reply.Ok();
        }

        /// <summary>The account of a QR login ID (body[0]) or else of an account ID and password (body[1], body[2]).</summary>
        private static Account Authenticate(Request r)
        {
            string loginId = r.Str(0);
            if (loginId != "") return r.State.AccountOfLoginId(loginId) ?? throw Errors.UnknownLoginId;
            return r.State.AccountOfPassword(r.Str(1), r.Str(2)) ?? throw Errors.WrongPassword;
        }

        /// <summary>A date on the wire: "yyyy-MM-dd HH:mm:ss", or "" for none (the client casts a date to string, which fails on a JSON null).</summary>
        /// <summary>[] (session) → [0, userCode, studentCode, nickName].</summary>
        public static Reply MyPage(Request r)
        {
            Account a = r.Account();
            return Reply.Ok(a.UserCode, a.StudentCode ?? "", a.NickName ?? "");
        }

        internal static string Date(string date) => date ?? "";
    }
}
