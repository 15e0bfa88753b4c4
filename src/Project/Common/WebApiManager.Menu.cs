using System;
using System.Collections;
using BestHTTP.JSON.LitJson;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of the study home's menu: deleting the account, saving the learner's profile; the store's subscription page.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>Deletes the account of the session (its user code) on the server.</summary>
		public IEnumerator AccountDelete(Action<AccountDeleteResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			InitReqCnt();
			object[] requestParams = new object[] { PlayData.Instance.UserCode };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/auth/delete_account", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AccountDeleteResponse response = AccountDeleteResponse.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Saves the learner's student code and nickname; a null one stays as it is. The reply carries both as
		/// the server keeps them.
		/// </summary>
		public IEnumerator AccountProfileUpdate(string studentCode, string nickName, Action<AccountProfileUpdateResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { studentCode, nickName };
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + "/api/account/update_profile", JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			AccountProfileUpdateResponse response = AccountProfileUpdateResponse.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		/// <summary>
		/// Opens the store's page of the app's subscriptions, where one is checked or cancelled. The store of
		/// this build is the one beside the app's server.
		/// </summary>
		public void JumpSubscriptionDeepLink()
		{
			Application.OpenURL(g_ServerUri + "/store/subscriptions?package=" + Uri.EscapeDataString(Application.identifier));
		}

		public class AccountDeleteResponse : CodeOnlyResponse<AccountDeleteResponse> { }

		/// <summary>The profile's reply: [code, studentCode, nickName].</summary>
		public class AccountProfileUpdateResponse
		{
			public int responseCode;
			public string studentCode;
			public string nickName;

			public static AccountProfileUpdateResponse ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				return new AccountProfileUpdateResponse
				{
					responseCode = (int)result.responseCode.Value,
					studentCode = (string)result.responseData[1],
					nickName = (string)result.responseData[2],
				};
			}
		}
	}
}
