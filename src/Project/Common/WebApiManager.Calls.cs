using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BestHTTP.JSON.LitJson;
using ToolSystem;
using UnityEngine;

namespace Project.Common
{
	/// <summary>
	/// The web API's connection: the server's address, the request headers, the wait for a reply, the error
	/// popup, and the API calls with their replies. Every request body is a JSON array of the call's
	/// parameters; every reply is a JSON array whose first value is the response code (0 on success) followed
	/// by the reply's values in order, or by an error message.
	/// </summary>
	public partial class WebApiManager : MonoBehaviour
	{
		public static WebApiManager Instance { get; private set; }

		/// <summary>The name of each ConnectionType, as the settings and saved keys spell it.</summary>
		public static readonly string[] dbgStringConnectionType = Enum.GetNames(typeof(ConnectionType));

		/// <summary>The server of the connection type in use, from the ServerSettings data (or APP_SERVER_URI).</summary>
		public static string g_ServerUri => ServerUri(PlayData.Instance.isConnectionType);

		/// <summary>The staging server, which the -232 reply moves the app to.</summary>
		public static string stagingData => ServerUri(ConnectionType.Staging);

		public static Error ERROR_UNKNOWN => new Error("ERROR_UNKNOWN", MultilingualString.GetString(MultilingualString.StringType.error_unknown), Error.ClientBehavior.ErrorDialog);
		public static Error ERROR_TIMEOUT => new Error("ERROR_TIMEOUT", MultilingualString.GetString(MultilingualString.StringType.error_timeout), Error.ClientBehavior.ErrorDialog);
		public static Error ERROR_SYSTEM_ERROR => new Error("ERROR_SYSTEM_ERROR", MultilingualString.GetString(MultilingualString.StringType.error_systemerror), Error.ClientBehavior.ErrorDialog);

		public enum ResponseCode
		{
			ERROR_SERVER_ERROR = -1,
			SUCCESSFUL = 0,
		}

		private const float API_TIME_OUT = 10f;
		private int m_ReqCnt;
		private int _postSizeLimit = 4 * 1024 * 1024;
		private int _postSizePrune = 3 * 1024 * 1024;
		private List<ProblemRequiredData> _problemRequiredDatas = new List<ProblemRequiredData>();

		[Serializable]
		private class ServerSettings
		{
			public string[] uris;
		}

		private static string ServerUri(ConnectionType type)
		{
			string overridden = Environment.GetEnvironmentVariable("APP_SERVER_URI");
			if (!string.IsNullOrEmpty(overridden))
			{
				return overridden;
			}
			ServerSettings settings = JsonUtility.FromJson<ServerSettings>(Resources.Load<TextAsset>("ServerSettings").text);
			return settings.uris[(int)type];
		}

		private void Awake()
		{
			Instance = this;
		}

		public void InitReqCnt()
		{
			m_ReqCnt = 0;
		}

		private IEnumerator Connect(string url, string json, bool protver, bool spos, bool sesid, bool uid, bool reqcnt, bool reqsig, bool devid,
			Action<ApiResult, ApiConnection> result, ErrorHandler errorHandler)
		{
			return APIConnect(json, protver, spos, sesid, uid, reqcnt, reqsig, devid, url, errorHandler, result);
		}

		private IEnumerator Connect(string url, string json, bool protver, bool spos, bool sesid, bool uid, bool reqcnt, bool reqsig, bool devid,
			Action<ApiResult, ApiConnection> result, Action<Error> errorHandler)
		{
			return APIConnect(json, protver, spos, sesid, uid, reqcnt, reqsig, devid, url, new ErrorHandler(errorHandler), result);
		}

		/// <summary>The headers each flag asks for; the signature is the SHA-256 of the request count and the body.</summary>
		private Dictionary<string, string> CreateHeader(bool protver, bool spos, bool sesid, bool uid, bool reqcnt, bool reqsig, bool devid, string body)
		{
			var headers = new Dictionary<string, string> { { "Content-Type", "application/json" } };
			if (protver) headers["X-Protocol-Version"] = "1";
			if (spos) headers["X-Platform"] = "Android";
			if (sesid) headers["X-Session-Id"] = PlayData.Instance.SessionId;
			if (uid) headers["X-User-Code"] = PlayData.Instance.UserCode;
			if (reqcnt) headers["X-Request-Count"] = m_ReqCnt.ToString();
			if (reqsig)
			{
				using (SHA256 sha = SHA256.Create())
				{
					byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(m_ReqCnt + body));
					headers["X-Request-Signature"] = string.Concat(hash.Select(b => b.ToString("x2")));
				}
			}
			if (devid) headers["X-Device-Id"] = PlayData.Instance.DeviceID;
			return headers;
		}

		/// <summary>Sends the request and waits for its reply, at most timeout seconds.</summary>
		private IEnumerator WaitForResponse(BaseWebConnector.Request request, float timeout)
		{
			request.Send();
			float start = Time.time;
			while (!request.isDone && Time.time - start < timeout)
			{
				yield return null;
			}
		}

		/// <summary>Shows the error and waits until it is closed; an error of the Title kind then goes back to Title.</summary>
		private IEnumerator ShowErrorPopup(Error error, string url, Dictionary<string, string> headers)
		{
			bool closed = false;
			Envision_PopupController popup = PopupManager.GetEnvision_OkMediumPopup().GetComponent<Envision_PopupController>();
			popup.DataRepair("エラー", null, error.ToString(), () =>
			{
				closed = true;
				PopupManager.ReleasePopupEnvision_OkMedium();
			});
			while (!closed)
			{
				yield return null;
			}
			if (error.isClientBehavior == Error.ClientBehavior.Title)
			{
				SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
			}
		}

		private void DuplicationReceiptErrorPopup()
		{
			ApiPopupController.Instance.ShowOkPopup("購入情報を確認できませんでした。\nしばらくしてからお試しください。", null);
		}

		#region Account
		/// <summary>
		/// Logs in. A login ID (from a QR code) logs in to the organisation's QR account; else the account
		/// ID and password do. An empty device ID asks the server for a new one.
		/// </summary>
		public IEnumerator AccountLogin(string loginId, string accountId, string pw, int appVer, int dataVer, string deviceId, string pushToken,
			Action<AccountLoginResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			InitReqCnt();
			object[] requestParams = new object[] { loginId, accountId, pw, appVer, dataVer, deviceId, pushToken };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/account/login", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, false,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AccountLoginResponse response = AccountLoginResponse.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>Releases the account from the device it is linked to, with the same values as the login.</summary>
		public IEnumerator AccountDeviceUnlink(string loginId, string accountId, string pw, int appVer, int dataVer, string deviceId, string pushToken,
			Action<AccountDeviceUnlinkResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { loginId, accountId, pw, appVer, dataVer, deviceId, pushToken };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/account/device_unlink", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, false,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AccountDeviceUnlinkResponse response = AccountDeviceUnlinkResponse.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>Logs in with an account ID and password; during a logout (PlayData.isLogOut) only the session is renewed.</summary>
		public IEnumerator AccountLogin_IDPW(string accountId, string pw)
		{
			PlayData.Instance.IsLoginID_PW = true;
			yield return AccountLogin("", accountId, pw, "", true, PlayData.Instance.isLogOut, PlayData.Instance.isLogOut);
		}

		/// <summary>Logs in with the login ID of an organisation's QR code; during a logout only the session is renewed.</summary>
		public IEnumerator AccountLogin_QR(string organizationCode, string loginId)
		{
			PlayData.Instance.IsLoginID_PW = false;
			yield return AccountLogin(loginId, "", "", organizationCode, true, PlayData.Instance.isLogOut, PlayData.Instance.isLogOut);
		}

		/// <summary>
		/// Where a login leads: first the terms of use when the account has not agreed to the version in force
		/// (agreeing runs CheckAuthAgree, refusing forgets the account saved on the device and goes back to Title),
		/// else the teaching material list.
		/// </summary>
		public IEnumerator GoOnAfterLogin()
		{
			if (PlayData.Instance.TermVer < AssetBundleManager.Instance.isAssetBundleInfoList.termVersionServer)
			{
				bool? agreed = null;
				Envision_PopupController popup = PopupManager.GetEnvision_OkCancelSmallBluePopup().GetComponent<Envision_PopupController>();
				popup.SetBlackFilterNotClose();
				popup.DataRepair("利用規約", null, "利用規約が更新されました。\n同意して続けますか？", () => agreed = true, () => agreed = false, "同意する", "同意しない");
				while (agreed == null)
				{
					yield return null;
				}
				PopupManager.ReleasePopupEnvision_OkcancelBlueSmall();
				if (agreed == false)
				{
					UserDataSave.Instance.DataDelete(PlayData.Instance.accountLoginResponseData.userCode);
					SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
					yield break;
				}
				yield return CheckAuthAgree();
				yield break;
			}
			SceneChanger.LoadScene(SceneChanger.Scene.OrganizationRegistList, SceneChanger.TransType.Loading);
		}
		#endregion

		/// <summary>The learner's page: user code, student code and nickname.</summary>
		public IEnumerator MyPage(Action<GetMyPage, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/account/my_page", new object[0], GetMyPage.ParseResult, result, errorHandler);
		}

		#region Organization
		/// <summary>Asks whether a QR login ID is one the organisation issued, for the account type of its code.</summary>
		public IEnumerator OrganizationCheckQRCode(string loginId, string accountType, Action<OrganizationCheckQRCodeResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { loginId, accountType };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/organization/check_qr", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, false,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			OrganizationCheckQRCodeResponse response = OrganizationCheckQRCodeResponse.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>Confirms the organisation and affiliation of a QR code.</summary>
		public IEnumerator OrganizationConfirm(string organizationCode, string affiliationCode, string loginId, Action<OrganizationConfirmResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { organizationCode, affiliationCode, loginId };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/organization/confirm", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, false,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			OrganizationConfirmResponse response = OrganizationConfirmResponse.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>Registers the login ID of a new QR code ("omtnc/new/…") with its organisation and affiliation.</summary>
		public IEnumerator OrganizationConfirm2(string organizationCode, string affiliationCode, string loginId, Action<OrganizationConfirm2Response, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { organizationCode, affiliationCode, loginId };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/organization/confirm2", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, false,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			OrganizationConfirm2Response response = OrganizationConfirm2Response.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}
		#endregion

		#region TeachingMaterial
		/// <summary>The teaching materials a material QR code (its hash) gives.</summary>
		public IEnumerator MaterialQRInfo(string hash, Action<MaterialQRInfoResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/material/qr_info", new object[] { hash }, MaterialQRInfoResponse.ParseResult, result, errorHandler);
		}

		/// <summary>Adds the teaching materials of a material QR code to the account's affiliation.</summary>
		public IEnumerator MaterialAdd(string hash, int affiliationId, Action<MaterialAddResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/material/add", new object[] { hash, affiliationId }, MaterialAddResponse.ParseResult, result, errorHandler);
		}
		#endregion

		/// <summary>A request of the logged-in session: posts the parameters to the path and hands the parsed response on.</summary>
		private IEnumerator SessionRequest<T>(string path, object[] requestParams, Func<ApiResult, T> parse, Action<T, ApiConnection> result, Action<Error> errorHandler) where T : class
		{
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + path, JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			T response = parse(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		#region Replies
		/// <summary>A reply that carries only its response code.</summary>
		public class CodeOnlyResponse<T> where T : CodeOnlyResponse<T>, new()
		{
			public int responseCode;

			public static T ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new T { responseCode = (int)result.responseCode.Value };
			}
		}

		public class AccountLogoutResponse : CodeOnlyResponse<AccountLogoutResponse> { }
		public class AccountPasswordResponse : CodeOnlyResponse<AccountPasswordResponse> { }
		public class AdmincmdCheatResponse : CodeOnlyResponse<AdmincmdCheatResponse> { }
		public class AiTalkGameEndResponse : CodeOnlyResponse<AiTalkGameEndResponse> { }
		public class AuthAgreeResponse : CodeOnlyResponse<AuthAgreeResponse> { }
		public class AuthLoginResponse : CodeOnlyResponse<AuthLoginResponse> { }
		public class AuthMigrateChkResponse : CodeOnlyResponse<AuthMigrateChkResponse> { }
		public class AuthMigrationResponse : CodeOnlyResponse<AuthMigrationResponse> { }
		public class AuthRegistResponse : CodeOnlyResponse<AuthRegistResponse> { }
		public class AuthStartResponse : CodeOnlyResponse<AuthStartResponse> { }
		public class BillingListResponse : CodeOnlyResponse<BillingListResponse> { }
		public class BillingMicrosoftStoreTokenResponse : CodeOnlyResponse<BillingMicrosoftStoreTokenResponse> { }

		public partial class StoryScenelistResponse
		{
			public int responseCode;
		}

		public class AuthContinueResponse
		{
			public int responseCode;
			public int continuePoint;

			public static AuthContinueResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new AuthContinueResponse { responseCode = (int)result.responseCode.Value, continuePoint = (int)result.responseData[1] };
			}
		}

		/// <summary>What an AI conversation's end sends (chatgpt_end).</summary>
		public class AiTalkGameEndApiRequest
		{
			public int nEvaluation;
			public int nJudgement;
			public int lpt;
			public object phoneameList;
			public int medal;
			public int speechCount;
			public int maxSpeech;
			public int totalScore;
			public string uuid;
		}

		/// <summary>
		/// The login's reply: [code, userId, userCode, devId, sessionId, accountType, organizationID,
		/// organizationName, TermVer, newVerFlg, isSchool, isAzureTTS, isWhisper, kjeAcousticModelFlag,
		/// phonemeSendProbability, AgeConfirmationFlag, AgeSetting, UseBedrockGuardrail, isStudentCode,
		/// isStudentCodeInput, isNickName, isNickNameInput, encryptedApiKey, encryptedAzureOpenApiKey,
		/// ClaudeAccessKey, ClaudeSecretKey, notifications, affiliations]. Flags are 0/1; dates are
		/// "yyyy-MM-dd HH:mm:ss" or null. A notification is [Type, Title, Body, GroupStudentNoticeFlg, DataTime,
		/// EndDataTime]; an affiliation is [id, affiliationName, startDate, endDate, materials], a material
		/// [teachingMaterialID, teachingMaterialName, startDate, endDate, bedrockRegion].
		/// </summary>
		public class AccountLoginResponse
		{
			public int responseCode;
			public int userId;
			public string userCode;
			public string devId;
			public string sessionId;
			public int accountType;
			public int organizationID;
			public string organizationName;
			public int TermVer;
			public int newVerFlg;
			public bool isSchool;
			public bool isAzureTTS;
			public bool isWhisper;
			public int kjeAcousticModelFlag;
			public int phonemeSendProbability;
			public int AgeConfirmationFlag;
			public int AgeSetting;
			public int UseBedrockGuardrail;
			public bool isStudentCode;
			public bool isStudentCodeInput;
			public bool isNickName;
			public bool isNickNameInput;
			public string encryptedApiKey;
			public string encryptedAzureOpenApiKey;
			public string ClaudeAccessKey;
			public string ClaudeSecretKey;
			public List<NotificationData> notificationDataList;
			public List<AffiliationData> affiliationList;

			public class NotificationData
			{
				public int Type;
				public string Title;
				public string Body;
				public int GroupStudentNoticeFlg;
				public DateTime? DataTime;
				public DateTime? EndDataTime;
			}

			public class AffiliationData
			{
				public int id;
				public string affiliationName;
				public DateTime? startDate;
				public DateTime? endDate;
				public List<TeachingMaterialData> teachingMaterialClassList;
			}

			public class TeachingMaterialData
			{
				public int teachingMaterialID;
				public string teachingMaterialName;
				public DateTime? startDate;
				public DateTime? endDate;
				public string bedrockRegion;
			}

			/// <summary>A material of a reply: [teachingMaterialID, teachingMaterialName, startDate, endDate, bedrockRegion].</summary>
			public static TeachingMaterialData ParseMaterial(JsonData m)
			{
				return new TeachingMaterialData
				{
					teachingMaterialID = (int)m[0],
					teachingMaterialName = (string)m[1],
					startDate = ParseDate(m[2]),
					endDate = ParseDate(m[3]),
					bedrockRegion = (string)m[4],
				};
			}

			public static AccountLoginResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				try
				{
					List<JsonData> d = result.responseData;
					int i = 1;
					var response = new AccountLoginResponse
					{
						responseCode = (int)result.responseCode.Value,
						userId = (int)d[i++],
						userCode = (string)d[i++],
						devId = (string)d[i++],
						sessionId = (string)d[i++],
						accountType = (int)d[i++],
						organizationID = (int)d[i++],
						organizationName = (string)d[i++],
						TermVer = (int)d[i++],
						newVerFlg = (int)d[i++],
						isSchool = (int)d[i++] == 1,
						isAzureTTS = (int)d[i++] == 1,
						isWhisper = (int)d[i++] == 1,
						kjeAcousticModelFlag = (int)d[i++],
						phonemeSendProbability = (int)d[i++],
						AgeConfirmationFlag = (int)d[i++],
						AgeSetting = (int)d[i++],
						UseBedrockGuardrail = (int)d[i++],
						isStudentCode = (int)d[i++] == 1,
						isStudentCodeInput = (int)d[i++] == 1,
						isNickName = (int)d[i++] == 1,
						isNickNameInput = (int)d[i++] == 1,
						encryptedApiKey = (string)d[i++],
						encryptedAzureOpenApiKey = (string)d[i++],
						ClaudeAccessKey = (string)d[i++],
						ClaudeSecretKey = (string)d[i++],
					};
					response.notificationDataList = d[i++].OfType<JsonData>().Select(n => new NotificationData
					{
						Type = (int)n[0],
						Title = (string)n[1],
						Body = (string)n[2],
						GroupStudentNoticeFlg = (int)n[3],
						DataTime = ParseDate(n[4]),
						EndDataTime = ParseDate(n[5]),
					}).ToList();
					response.affiliationList = d[i++].OfType<JsonData>().Select(a => new AffiliationData
					{
						id = (int)a[0],
						affiliationName = (string)a[1],
						startDate = ParseDate(a[2]),
						endDate = ParseDate(a[3]),
						teachingMaterialClassList = a[4].OfType<JsonData>().Select(ParseMaterial).ToList(),
					}).ToList();
					return response;
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError(e);
					return null;
				}
			}
		}

		/// <summary>The material QR code's reply: [code, [teachingMaterialName, ...]].</summary>
		public class MaterialQRInfoResponse
		{
			public int responseCode;
			public List<TeachingMaterialClass> teachingMaterialClassList;

			public class TeachingMaterialClass
			{
				public string teachingMaterialName;
			}

			public static MaterialQRInfoResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new MaterialQRInfoResponse
				{
					responseCode = (int)result.responseCode.Value,
					teachingMaterialClassList = result.responseData[1].OfType<JsonData>().Select(name => new TeachingMaterialClass { teachingMaterialName = (string)name }).ToList(),
				};
			}
		}

		/// <summary>The material addition's reply: [code, [material, ...]], each material as in the login's reply.</summary>
		public class MaterialAddResponse
		{
			public int responseCode;
			public List<AccountLoginResponse.TeachingMaterialData> materials;

			public static MaterialAddResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new MaterialAddResponse
				{
					responseCode = (int)result.responseCode.Value,
					materials = result.responseData[1].OfType<JsonData>().Select(AccountLoginResponse.ParseMaterial).ToList(),
				};
			}
		}

		/// <summary>A date of a reply ("yyyy-MM-dd HH:mm:ss"), or null.</summary>
		private static DateTime? ParseDate(JsonData value)
		{
			string text = (string)value;
			return string.IsNullOrEmpty(text) ? (DateTime?)null : DateTime.ParseExact(text, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}

		/// <summary>The learner's page: [code, userCode, studentCode, nickName].</summary>
		public class GetMyPage
		{
			public int responseCode;
			public string userCode;
			public string studentCode;
			public string nickName;

			public static GetMyPage ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new GetMyPage
				{
					responseCode = (int)result.responseCode.Value,
					userCode = (string)result.responseData[1],
					studentCode = (string)result.responseData[2],
					nickName = (string)result.responseData[3],
				};
			}
		}

		/// <summary>The QR check's reply: [code, qrFlag, organizationName, affiliationName, isSchoolFlag].</summary>
		public class OrganizationCheckQRCodeResponse
		{
			public int responseCode;
			public int qrFlag;
			public string organizationName;
			public string affiliationName;
			public bool isSchoolFlag;

			public static OrganizationCheckQRCodeResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				List<JsonData> d = result.responseData;
				return new OrganizationCheckQRCodeResponse
				{
					responseCode = (int)result.responseCode.Value,
					qrFlag = (int)d[1],
					organizationName = (string)d[2],
					affiliationName = (string)d[3],
					isSchoolFlag = (int)d[4] == 1,
				};
			}
		}

		/// <summary>The organisation confirm's reply: [code, organizationName, affiliationName].</summary>
		public class OrganizationConfirmResponse
		{
			public int responseCode;
			public string organizationName;
			public string affiliationName;

			public static OrganizationConfirmResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new OrganizationConfirmResponse
				{
					responseCode = (int)result.responseCode.Value,
					organizationName = (string)result.responseData[1],
					affiliationName = (string)result.responseData[2],
				};
			}
		}

		/// <summary>The new QR code registration's reply: [code, organizationName, affiliationName].</summary>
		public class OrganizationConfirm2Response
		{
			public int responseCode;
			public string organizationName;
			public string affiliationName;

			public static OrganizationConfirm2Response ParseResult(ApiResult result)
			{
				OrganizationConfirmResponse confirm = OrganizationConfirmResponse.ParseResult(result);
				return confirm == null ? null : new OrganizationConfirm2Response
				{
					responseCode = confirm.responseCode,
					organizationName = confirm.organizationName,
					affiliationName = confirm.affiliationName,
				};
			}
		}
		#endregion
	}

	/// <summary>The device unlink's reply, which carries only its response code.</summary>
	public class AccountDeviceUnlinkResponse : WebApiManager.CodeOnlyResponse<AccountDeviceUnlinkResponse> { }

	/// <summary>The account registration's reply, which has the login's shape.</summary>
	public static class AccountRegistResponse
	{
		public static WebApiManager.AccountLoginResponse ParseResult(WebApiManager.ApiResult result)
		{
			return WebApiManager.AccountLoginResponse.ParseResult(result);
		}
	}
}
