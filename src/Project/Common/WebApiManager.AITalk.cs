using System;
using System.Collections;
using BestHTTP.JSON.LitJson;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of the AI conversation, awaited by its popups: the cancel that gives the ticket back, the age setting.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>Cancels the AI conversation of the uuid: the server gives back the ticket its start spent.</summary>
		public async UniTask AiTalkCancel(OrganizationChatgptCancelRequest request, Action<OrganizationChatgptCancelResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { request.uuid };
			ApiResult apiResult = await ConnectAsync(g_ServerUri + "/api/organization/chatgpt_cancel", JsonMapper.ToJson(requestParams), errorHandler);

			OrganizationChatgptCancelResponse response = OrganizationChatgptCancelResponse.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, m_lastConnection);
			}
		}

		/// <summary>Saves the learner's answer to the age confirmation (1 or 2); on success it is the account's age setting.</summary>
		public async UniTask SettingUpdateAgeVerification(int ageSetting, Action<SettingUpdateAgeVerificationResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { ageSetting };
			ApiResult apiResult = await ConnectAsync(g_ServerUri + "/api/setting/age_verification", JsonMapper.ToJson(requestParams), errorHandler);

			SettingUpdateAgeVerificationResponse response = SettingUpdateAgeVerificationResponse.ParseResult(apiResult);
			if (response != null)
			{
				PlayData.Instance.AgeSetting = ageSetting;
				if (result != null)
				{
					result(response, m_lastConnection);
				}
			}
		}

		private ApiConnection m_lastConnection;

		/// <summary>Connect, awaited: the request goes as the other API calls go (with the session), and its result comes back.</summary>
		private async UniTask<ApiResult> ConnectAsync(string url, string postData, Action<Error> errorHandler)
		{
			ApiResult apiResult = null;
			bool isDone = false;
			IEnumerator Send()
			{
				yield return Connect(url, postData, true, true, true, true, true, true, true,
					(ret, apiRet) => {
						apiResult = ret;
						m_lastConnection = apiRet;
					},
					new ErrorHandler(errorHandler, false));
				isDone = true;
			}
			StartCoroutine(Send());
			await UniTask.WaitUntil(() => isDone);
			return apiResult;
		}

		public class SettingUpdateAgeVerificationResponse : CodeOnlyResponse<SettingUpdateAgeVerificationResponse> { }
	}
}
