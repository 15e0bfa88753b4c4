/*
 * Runs the client's account, auth and billing server calls as coroutines on the WebApiManager
 * MonoBehaviour. Most endpoint methods share one shape: pack the arguments into an object array,
 * serialise it to JSON, yield Connect on a path under g_ServerUri, capture the ApiResult and
 * ApiConnection through its callback, parse with the matching Response type and hand both to the
 * caller's result delegate. The private AccountLogin coroutine wraps the lower-level login call
 * and writes the outcome into the PlayData singleton and UserDataSave, then picks the next scene
 * or popup. Nothing happens until a caller starts these with StartCoroutine or yields them from
 * another coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Text;
using BestHTTP;
using BestHTTP.JSON;
using BestHTTP.JSON.LitJson;
using Cysharp.Threading.Tasks;
using System;
using UnityEngine.UI;
using Newtonsoft.Json;
using Project.Common;

namespace Project.Common
{
	public partial class WebApiManager : MonoBehaviour
	{
		#region AccountLogin
		/// <summary>
		/// Logs in through the Instance overload that takes versions, device id and push token,
		/// then applies the response. Control ends in one of these ways: stopping on an error,
		/// stopping after a device unlink, the registration path that saves UserData and opens
		/// AccountManagement, an early stop for isLogOut, or the tail that may show the update
		/// popup and the organisation completion popup. If the unlink that follows error -11011
		/// also fails, the response stays null and execution falls through to the final scene
		/// check.
		/// </summary>
		private IEnumerator AccountLogin(string inLoginId, string accountId, string pw, string organizationCode, bool isShowTerm = false,
			bool isLogOut = false, bool isLogoutMode = false)
		{
			// Set in the error callback and read only together with isLogoutMode to decide on the
			// device unlink.
			var is11011Error = false;
			AccountLoginResponse webApiLoginRespons = null;
			ApiConnection apiConnection = null;
			WebApiManager.Error webApiManagerError = null;

			//----------------------------------------------
			// ログイン.
			//----------------------------------------------
            int appver = PlayData.GetAppVersion();
            int dataver = PlayData.Instance.DataVersion;
            string pushtoken = PlayData.GetPushToken();
			// In the registration scene an empty device id is sent instead of the stored
			// PlayData.DeviceID.
			string devId = PlayData.Instance.bRegistrationScene ? "" : PlayData.Instance.DeviceID;
			yield return WebApiManager.Instance.AccountLogin(inLoginId, accountId, pw, appver, dataver,
				devId, pushtoken,
				(res, apiRet) => {
					webApiLoginRespons = res;
					apiConnection = apiRet;
				},
				(error) => {
					// The code is compared as the literal string "-11011"; any other error code
					// leaves this false, so the error path just stops.
					is11011Error = error.errorCode.Equals("-11011") ? true : false;
					webApiManagerError = error;
				}
			);

			// Outside the unlink case, any login error ends the coroutine here and PlayData keeps
			// its previous login values.
			if (webApiManagerError != null) {
				if (is11011Error && isLogoutMode) {
					AccountDeviceUnlinkResponse webApiDeviceUnlinkResponse = null;
					// Cleared so that the unlink call's own outcome, not the login failure,
					// decides the next step.
					apiConnection = null;
					webApiManagerError = null;

					// Set before the unlink, so it stays true whether or not the unlink succeeds.
					PlayData.Instance.IsLogOutError = true;
					// エラーのためデバイスの連携を解除
					yield return WebApiManager.Instance.AccountDeviceUnlink(inLoginId, accountId, pw, appver, dataver, devId, pushtoken,
				(res, apiRet) => {
					webApiDeviceUnlinkResponse = res;
					apiConnection = apiRet;
				},
				(error) => {
					webApiManagerError = error;
				}
				);
					// アカウント解除に成功しているなら
					if (webApiManagerError == null) {
						// A successful unlink stops here, leaving accountLoginResponseData and the
						// rest of PlayData as they were.
						PlayData.Instance.isDeviceUnlink = true;
						yield break;
					}
				} else {
					yield break;
				}
			}

			// Written even when null, which happens after a failed unlink.
			PlayData.Instance.accountLoginResponseData = webApiLoginRespons;

			// UserCode is checked before this coroutine overwrites it from the response further
			// down, so this branch runs only when a user code already existed before the login.
			if (webApiLoginRespons != null && PlayData.Instance.bRegistrationScene && !string.IsNullOrEmpty(PlayData.Instance.UserCode))
			{
				UserData userData = new UserData();
				userData.UserCode = webApiLoginRespons.userCode;
				// LoginStatus is true only for accountType 3, matching the dedicated-terminal
				// branch below.
				userData.LoginStatus = webApiLoginRespons.accountType == 3;
				userData.LoginID = inLoginId;
				userData.Password = pw;
				userData.OrganizationName = webApiLoginRespons.organizationName;
				userData.OrganizationCode = organizationCode;
				userData.OrganizationID = webApiLoginRespons.organizationID;
				userData.SessionId = webApiLoginRespons.sessionId;
				userData.DeviceID = webApiLoginRespons.devId;

				// Same mapping as the PlayData branch below: accountType 3 with organizationID 0
				// gives None, 3 with any other id gives DedicatedTerminal, and every other type
				// gives SharedTerminalPersonal.
				if (webApiLoginRespons.accountType == 3) {
					if (webApiLoginRespons.organizationID == 0) {
						userData.LoginAccountType = PlayData.LoginAccountType.None.ToString();
					} else {
						userData.LoginAccountType = PlayData.LoginAccountType.DedicatedTerminal.ToString();
					}
				} else {
					userData.LoginAccountType = PlayData.LoginAccountType.SharedTerminalPersonal.ToString();
				}

				// The second argument to SetUserData is true only when the password is null or
				// empty.
				if (string.IsNullOrEmpty(pw)){
					UserDataSave.Instance.SetUserData(userData, true);
				} else {
					UserDataSave.Instance.SetUserData(userData, false);
				}
				// Persists the record SetUserData just stored, reading it back through
				// GetUserData.
				UserDataSave.Instance.SaveData(UserDataSave.Instance.GetUserData());

				PlayData.Instance.InitOrganization();
				PlayData.Instance.IsEnvisionFlag = true;

				// The completion popup is awaited before the scene change, so the user must press
				// it first.
				yield return OrganizationAccountWithPersonalIdentification();

				SceneChanger.LoadScene(SceneChanger.Scene.AccountManagement, SceneChanger.TransType.Loading);
				yield break;
			}

			if (webApiLoginRespons != null)
			{
				// Everything in this block needs a non-null response; a null one skips straight to
				// the final scene check.
				PlayData.Instance.TermVer = webApiLoginRespons.TermVer;

				//----------------------------------------------
				// PlayData更新.
				//----------------------------------------------
				PlayData.Instance.UserID = webApiLoginRespons.userId;
				PlayData.Instance.DeviceID = webApiLoginRespons.devId;
				PlayData.Instance.SessionId = webApiLoginRespons.sessionId;
				PlayData.Instance.UserCode = webApiLoginRespons.userCode;
				PlayData.Instance.MailOrganizationID = webApiLoginRespons.organizationID;
				PlayData.Instance.MailOrganizationName = webApiLoginRespons.organizationName;

				//----------------------------------------------
				// セーブデータ更新
				//----------------------------------------------
				UserDataSave.Instance.SessionIdChange(PlayData.Instance.UserCode);

				// 専用端末
				if (webApiLoginRespons.accountType == 3)
				{
					// The account id and password are kept in PlayData only for accountType 3; the
					// shared-personal branch leaves them untouched.
					PlayData.Instance.SaveAccountID = accountId;
					PlayData.Instance.SaveAccountPW = pw;
					// 組織に紐づいていない専用端末かの判定
					if (webApiLoginRespons.organizationID == 0)
					{
						PlayData.Instance.IsLoginAccountType = PlayData.LoginAccountType.None.ToString();
					}
					else
					{
						PlayData.Instance.IsLoginAccountType = PlayData.LoginAccountType.DedicatedTerminal.ToString();
						// アカウント連続切り替えが出来るため、切り替え後に旧団体の設定が残り有償説明フローがスキップされる不具合の修正
						PlayData.Instance.isIAP = true;
					}

					PlayData.Instance.OrganizationCode = organizationCode;
					// Together with the shared-personal check further down, every login type takes
					// LoginId from the held QR read result when one exists.
					if (PlayData.Instance.isQRReaderControllerReadResult != null)
					{
						PlayData.Instance.LoginId = PlayData.Instance.isQRReaderControllerReadResult.loginId;
					}
					PlayData.Instance.LoginStatus = true;
				}
				// 共有端末個人
				else
				{
					PlayData.Instance.IsLoginAccountType = PlayData.LoginAccountType.SharedTerminalPersonal.ToString();
					// isIAP ends up true for every account type except accountType 3 with
					// organizationID 0, which leaves it unchanged.
					PlayData.Instance.isIAP = true;
				}

				//----------------------------------------------
				// KJE音響モデル使用フラグ
				//----------------------------------------------
				PlayData.Instance.KJEAcousticModelControlFlag = webApiLoginRespons.kjeAcousticModelFlag == 1 ? true : false;

				//----------------------------------------------
				// 音素塊を送信する確率
				//----------------------------------------------
				PlayData.Instance.PhonemeSendProbability = webApiLoginRespons.phonemeSendProbability;

				//----------------------------------------------
				// Envisionかどうかのフラグをセット
				//----------------------------------------------
				if (!PlayData.Instance.IsLoginAccountType.Equals(PlayData.LoginAccountType.SharedTerminalPersonal.ToString()))
				{
					// Shared terminal personal accounts keep their previous IsEnvisionFlag instead
					// of taking isSchool.
					PlayData.Instance.IsEnvisionFlag = webApiLoginRespons.isSchool;
				}

				//----------------------------------------------
				// 有料アカウントかのフラグをセット
				//----------------------------------------------
				PlayData.Instance.IsPaidAccount = webApiLoginRespons.isAzureTTS;

				//----------------------------------------------
				// Whisperアカウントかのフラグをセット
				//----------------------------------------------
				PlayData.Instance.IsWhisperAccount = webApiLoginRespons.isWhisper;

				//----------------------------------------------
				// ログインIDをセット
				//----------------------------------------------
				if (PlayData.Instance.IsLoginAccountType == PlayData.LoginAccountType.SharedTerminalPersonal.ToString() &&
					PlayData.Instance.isQRReaderControllerReadResult != null)
				{
					PlayData.Instance.LoginId = PlayData.Instance.isQRReaderControllerReadResult.loginId;
				}

				//----------------------------------------------
				// AIトークの確認ポップアップ.
				//----------------------------------------------
				PlayData.Instance.AgeConfirmationFlag = webApiLoginRespons.AgeConfirmationFlag == 1 ? true : false;
				// Integer flags here become true only on the value 1; 0, 2 or any other value
				// gives false. AgeSetting is copied only when the flag is on, otherwise the
				// earlier value stays.
				if (PlayData.Instance.AgeConfirmationFlag)
				{
					PlayData.Instance.AgeSetting = webApiLoginRespons.AgeSetting;
				}

				//----------------------------------------------
				// AIトーク GuardRailの可否.
				//----------------------------------------------
				PlayData.Instance.UseBedrockGuardrail = webApiLoginRespons.UseBedrockGuardrail == 1 ? true : false;

				// Registration without a prior user code lands here: PlayData is already updated,
				// but no UserData is saved and no completion popup is shown before
				// AccountManagement loads.
				if (PlayData.Instance.bRegistrationScene)
                {
					PlayData.Instance.InitOrganization();
					PlayData.Instance.IsEnvisionFlag = true;
					SceneChanger.LoadScene(SceneChanger.Scene.AccountManagement, SceneChanger.TransType.Loading);
					yield break;
				}

				// AccountLogout uses this to restore a session: PlayData is refreshed and the
				// coroutine ends before the version check and any popup.
				if (isLogOut)
				{
					yield break;
				}

				//---------------------------------------------
				// 新バージョンチェック.
				//---------------------------------------------
				bool retButton = false;
				// isStore tells the two buttons apart; retButton only records that one was
				// pressed.
				bool isStore = false;

				// The flow blocks on this popup until either button is pressed. Either button releases
				// the popup; the store button then opens the app's page in the store.
				if (webApiLoginRespons.newVerFlg == 1)
				{
					GameObject requestDeviceLinkSubmitPopup = PopupManager.GetEnvision_OkCancelSmallBluePopup();
					Envision_PopupController epc = requestDeviceLinkSubmitPopup.GetComponent<Envision_PopupController>();

					epc.SetOkButtonName("ストアへ");
					epc.SetCancelButtonName("あとで");

					epc.DataRepair("アップデート", null, "新しいバージョンがあります。\nアップデートしてください。", () =>
					{
						retButton = true;
						isStore = true;
						PopupManager.ReleasePopupEnvision_OkcancelBlueSmall();
					}, () =>
					{
						retButton = true;
						PopupManager.ReleasePopupEnvision_OkcancelBlueSmall();

					});

					// ボタンのコールバック待ち
					while (!retButton)
					{
						yield return null;
					}

					if (isStore)
					{
						Application.OpenURL("market://details?id=" + Application.identifier);
					}
				}
			}

			// Reached after a normal login, or after a failed unlink with PlayData still holding
			// earlier values. Outside the Title scene, a DedicatedTerminal login shows the
			// completion popup unless AccountManagement is already active.
			if (SceneManager.GetActiveScene().name != "Title")
			{
				if (PlayData.Instance.IsLoginAccountType.Equals(PlayData.LoginAccountType.DedicatedTerminal.ToString()))
				{
					if (SceneManager.GetActiveScene().name != SceneChanger.Scene.AccountManagement.ToString())
					{
						yield return OrganizationAccountWithPersonalIdentification();
					}
				}
			}

			yield break;
		}
		#endregion

		/// <summary>
		/// Sends agreement to the server's terms version from the asset bundle info, ignores both
		/// the response and any error, then changes scene in every case.
		/// </summary>
		public IEnumerator CheckAuthAgree()
		{
			int inVersion = AssetBundleManager.Instance.isAssetBundleInfoList.termVersionServer;

			yield return WebApiManager.Instance.AuthAgree(inVersion,
				(res, api) => {
				},
				(error) => {
				});

			// General mode chosen on the title screen sets isGeneralMode before the scene load;
			// other modes leave it unchanged.
			if (PlayData.Instance.isTitleSelectedPlayMode == PlayData.TttleSelectedPlayMode.GeneralMode)
				PlayData.Instance.isGeneralMode = true;

			// Registration returns to the Registration scene. Every other case goes to
			// WardrobeTest_Mivelio.
			SceneChanger.LoadScene(PlayData.Instance.bRegistrationScene ? SceneChanger.Scene.Registration : SceneChanger.Scene.WardrobeTest_Mivelio, SceneChanger.TransType.Loading);
		}

		/// <summary>
		/// Shows the completion popup under the object named uGuiCanvas and suspends until the user
		/// taps either the prefab's button or its Image child, then destroys it. An active
		/// uGuiCanvas must exist, since GameObject.Find returns null otherwise and the transform
		/// access fails.
		/// </summary>
		private IEnumerator OrganizationAccountWithPersonalIdentification()
		{
			bool isPush = false;
			GameObject groupLoginPopup = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/UI/envision_group_login_comp_popup"), GameObject.Find("uGuiCanvas").transform);
			// Looked up before the Image button is added, so this search cannot return the added
			// one.
			groupLoginPopup.GetComponentInChildren<Button>().onClick.AddListener(() => isPush = true);

			// Adds a second tap target on the child named Image; Transition None keeps its look
			// unchanged when pressed.
			Button okButton = groupLoginPopup.transform.Find("Image").gameObject.AddComponent<Button>();
			okButton.transition = Button.Transition.None;
			okButton.onClick.AddListener(() => isPush = true);

			Text text = groupLoginPopup.gameObject.GetComponentInChildren<Text>();
			// The registration label uses Overflow, while every other case wraps.
			text.horizontalOverflow = PlayData.Instance.bRegistrationScene ? HorizontalWrapMode.Overflow : HorizontalWrapMode.Wrap;
			text.text = PlayData.Instance.bRegistrationScene ? "アカウント登録完了" : "団体登録完了";

			while (!isPush)
			{
				yield return null;
			}
			GameObject.Destroy(groupLoginPopup);
		}

		#region AccountLogout
		/// <summary>
		/// Logs out and passes the parsed response and connection to result even when parsing
		/// yields null. Like the other logout variant and AccountRegist, it passes false as the
		/// last Connect flag, where most calls here pass true.
		/// </summary>
		public IEnumerator AccountLogout(Action<AccountLogoutResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[0];
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/account/logout", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, false,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AccountLogoutResponse response = AccountLogoutResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Variant for callers that only need completion: success is invoked after the request
		/// whatever its outcome, and the parsed response is discarded.
		/// </summary>
		public IEnumerator AccountLogout(Action success, Action<Error> errorHandler = null)
		{
			// セッションが無い場合は再ログインしてからログアウト
			if (string.IsNullOrEmpty(PlayData.Instance.SessionId))
			{
				// With no session, the saved organisation code and LoginId are reused with an
				// empty account id and password. isLogOut true makes AccountLogin return right
				// after refreshing PlayData on success.
				string organizationCode = PlayData.Instance.OrganizationCode;
				string loginId = PlayData.Instance.LoginId;
				yield return AccountLogin(loginId, "", "", organizationCode, false, true, false);
			}

			object[] requestParams = new object[0];
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/account/logout", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, false,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AccountLogoutResponse.ParseResult(apiResult);
			success?.Invoke();
		}
		#endregion

		/// <summary>
		/// Posts the new password as the only parameter. When the server reports success but the
		/// body parses to null, the unknown-error popup is awaited before result is called with the
		/// null response.
		/// </summary>
		public IEnumerator AccountPassword(string password, Action<AccountPasswordResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { password };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/account/change_password", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AccountPasswordResponse response = AccountPasswordResponse.ParseResult(apiResult);
			if (apiResult != null && apiResult.isSuccess && response == null)
			{
				yield return ShowErrorPopup(ERROR_UNKNOWN, "", null);
			}
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Calls InitReqCnt before building the request, as AuthStart, AuthLogin, AuthContinue and
		/// AuthMigrateChk also do. The reply is parsed by AccountRegistResponse but handed on as an
		/// AccountLoginResponse, the same type AccountLogin receives.
		/// </summary>
		public IEnumerator AccountRegist(int inAppVersion, int inDataVersion, string inPushToken, string pw, int termNum, Action<AccountLoginResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			InitReqCnt();
			object[] requestParams = new object[] { inAppVersion, inDataVersion, inPushToken, pw, termNum };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/account/regist", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, false,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AccountLoginResponse response = AccountRegistResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Sends one command string to /api/admincmd/cheat and passes the parsed response through
		/// unchanged.
		/// </summary>
		public IEnumerator AdmincmdCheat(string inCommand, Action<AdmincmdCheatResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { inCommand };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/admincmd/cheat", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AdmincmdCheatResponse response = AdmincmdCheatResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Ends an AI talk session. The request is serialised with Newtonsoft and its UTF-8 byte
		/// count measured. When that count reaches the limit, history entries whose first element
		/// is 2 have their text blanked, newest first, until the count drops below the prune
		/// threshold or the walk runs out. The request is stored in PlayData before parsing, and
		/// the unknown-error popup appears when a successful reply parses to null.
		/// </summary>
		public IEnumerator AiTalkGameEnd(int classRoomId, int materialId, AiTalkGameEndApiRequest request, Action<AiTalkGameEndResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			// Index 5 must stay the talk history list, because the pruning below reads
			// requestParams[5].
			object[] requestParams = new object[] {
				(int)PlayData.Instance.PlayGameInfo.isOrgCase, PlayData.Instance.PlayGameId, request.nEvaluation, request.nJudgement, request.lpt,
				request.phoneameList, classRoomId, materialId, request.medal, request.speechCount, request.maxSpeech, request.totalScore, request.uuid
			};
			string json = JsonConvert.SerializeObject(requestParams);
			int byteCount = Encoding.UTF8.GetByteCount(json);

			// サーバー指定のサイズ(MB)があればそれを上限にする
			if (PlayData.Instance.AITalk_SpeechSize > -1)
			{
				// Example: AITalk_SpeechSize 2 gives 2 * 1024 * 1024 = 2097152 bytes for both the
				// limit and the prune target. A value of -1 or lower keeps whatever the two fields
				// already held, including values set by an earlier call.
				int sizeLimit = PlayData.Instance.AITalk_SpeechSize * 1024 * 1024;
				_postSizeLimit = sizeLimit;
				_postSizePrune = sizeLimit;
			}
			Debug.Log(string.Format("サイズ上限: {0} この値まで削る: {1}", _postSizeLimit, _postSizePrune));
			Debug.Log(string.Format("バイト数: {0}", byteCount));

			// Pruning starts at or above the limit, while the loop below compares against
			// _postSizePrune, which equals the limit whenever the server size is set.
			if (byteCount >= _postSizeLimit)
			{
				Debug.Log("ポストサイズが上限を超えました");
				// The as-cast yields null when element 5 is not a List<object[]>, and the original
				// json is then sent unchanged.
				List<object[]> talkHistory = requestParams[5] as List<object[]>;
				if (talkHistory != null)
				{
					Debug.Log("会話履歴数 :" + talkHistory.Count.ToString());
					int indexFromLast = 1;
					int order = 0;
					// 後ろから順に会話内容を削る
					while (byteCount >= _postSizePrune)
					{
						// Each entry holds its kind in element 0 and its text in element 1;
						// Convert.ToInt32 accepts the boxed number whatever its numeric type.
						order = Convert.ToInt32(talkHistory[talkHistory.Count - indexFromLast][0]);
						Debug.Log("順番 :" + order.ToString());
						if (order == 2)
						{
							int pruneLength = talkHistory[talkHistory.Count - indexFromLast][1].ToString().Length;
							Debug.Log(string.Format("削るバイト数 :{0}", pruneLength));
							// The estimate drops by the string's character length, and the JSON is
							// re-serialised after the loop so the body sent reflects the blanked
							// entries.
							byteCount -= pruneLength;
							talkHistory[talkHistory.Count - indexFromLast][1] = "";
							Debug.Log(string.Format("削った後のバイト数 :{0}", byteCount));
						}
						indexFromLast++;
						// Example with four entries: indexFromLast 1, 2 and 3 visit entries 3, 2
						// and 1, then at 4 the loop stops, so entry 0 is never examined.
						if (indexFromLast >= talkHistory.Count)
						{
							Debug.Log("ループの最大数に達したのでループを終了します");
							break;
						}
					}
					json = JsonConvert.SerializeObject(requestParams);
				}
			}

			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/organization/chatgpt_end", json, true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			// Stored before the response is checked, so it is kept even when the request failed.
			PlayData.Instance.AiTalkGameEndApiRequest = request;
			AiTalkGameEndResponse response = AiTalkGameEndResponse.ParseResult(apiResult);
			if (apiResult != null && apiResult.isSuccess && response == null)
			{
				yield return ShowErrorPopup(ERROR_UNKNOWN, "", null);
			}
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Deletes the account for PlayData.UserCode. The error delegate is called directly inside
		/// a lambda, so it must not be null if an error is reported. The completion delegate runs
		/// only on a successful result and is likewise called without a null check.
		/// </summary>
		public IEnumerator AccountDeleteApi(Action _deleteComplateCallback, Action<Error> _deleteErrorCallback)
		{
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			Instance.InitReqCnt();
			object[] requestParams = new object[] { PlayData.Instance.UserCode };
			yield return Connect(g_ServerUri + "/api/auth/delete_account", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new Action<Error>((x) => {
					_deleteErrorCallback(x);
				}));

			if (apiResult != null && apiResult.isSuccess)
			{
				_deleteComplateCallback();
			}
		}

		/// <summary>
		/// Sends the accepted terms version as the only parameter.
		/// </summary>
		public IEnumerator AuthAgree(int inVersion, Action<AuthAgreeResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { inVersion };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/auth/agreement", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AuthAgreeResponse response = AuthAgreeResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// AuthContinue and AuthLogin send the same four values and both call InitReqCnt first;
		/// they differ only in endpoint and the fourth flag passed to Connect.
		/// </summary>
		public IEnumerator AuthContinue(string inLoginId, int inAppVersion, int inDataVersion, string inPushToken, Action<AuthContinueResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			InitReqCnt();
			object[] requestParams = new object[] { inLoginId, inAppVersion, inDataVersion, inPushToken };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/auth/continue", JsonMapper.ToJson(requestParams), true, true, false, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AuthContinueResponse response = AuthContinueResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		public IEnumerator AuthLogin(string inLoginId, int inAppVersion, int inDataVersion, string inPushToken, Action<AuthLoginResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			InitReqCnt();
			object[] requestParams = new object[] { inLoginId, inAppVersion, inDataVersion, inPushToken };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/auth/login", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AuthLoginResponse response = AuthLoginResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Sends a user code and password to /api/auth/migrate_chk. AuthMigration posts the same
		/// pair to /api/auth/migration with the same Connect flags but without InitReqCnt.
		/// </summary>
		public IEnumerator AuthMigrateChk(string inUserCode, string inPassWord, Action<AuthMigrateChkResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			InitReqCnt();
			object[] requestParams = new object[] { inUserCode, inPassWord };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/auth/migrate_chk", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AuthMigrateChkResponse response = AuthMigrateChkResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		public IEnumerator AuthMigration(string inUserCode, string inPassWord, Action<AuthMigrationResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { inUserCode, inPassWord };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/auth/migration", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AuthMigrationResponse response = AuthMigrationResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Sends one name string and, unlike AuthStart and AuthLogin, passes true for Connect's
		/// third and fourth flags.
		/// </summary>
		public IEnumerator AuthRegist(string inName, Action<AuthRegistResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { inName };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/auth/regist", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AuthRegistResponse response = AuthRegistResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Sends the app version, data version and push token with the same Connect flags as
		/// AuthLogin.
		/// </summary>
		public IEnumerator AuthStart(int inAppVersion, int inDataVersion, string inPushToken, Action<AuthStartResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { inAppVersion, inDataVersion, inPushToken };
			InitReqCnt();
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/auth/start", JsonMapper.ToJson(requestParams), true, true, false, false, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AuthStartResponse response = AuthStartResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Sends no parameters; the Azure AD token endpoint's reply is parsed as
		/// BillingMicrosoftStoreTokenResponse.
		/// </summary>
		public IEnumerator BillingAzureAdToken(Action<BillingMicrosoftStoreTokenResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[0];
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/billing/make_azuread_token", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			BillingMicrosoftStoreTokenResponse response = BillingMicrosoftStoreTokenResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Sends an empty parameter array and passes the parsed billing list through.
		/// </summary>
		public IEnumerator BillingList(Action<BillingListResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[0];
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/billing/list", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			BillingListResponse response = BillingListResponse.ParseResult(apiResult);
			if (result != null)
			{
				result(response, apiConnection);
			}
		}
	}
}
