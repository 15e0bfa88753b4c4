using System;
using System.Collections;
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
			yield return SessionRequest("/api/auth/delete_account", requestParams, AccountDeleteResponse.ParseResult, result, errorHandler);
		}

		/// <summary>
		/// Saves the learner's student code and nickname; a null one stays as it is. The reply carries both as
		/// the server keeps them.
		/// </summary>
		public IEnumerator AccountProfileUpdate(string studentCode, string nickName, Action<AccountProfileUpdateResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/account/update_profile", new object[] { studentCode, nickName }, AccountProfileUpdateResponse.ParseResult, result, errorHandler);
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
