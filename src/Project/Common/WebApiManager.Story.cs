using System;
using System.Collections;
using BestHTTP.JSON.LitJson;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of the stories: a story's end and its retire.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>A story played to its end: [storyId, lpt] → [code].</summary>
		public IEnumerator StoryEnd(int storyId, int lpt, Action<StoryEndResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return StoryRequest("/api/story/end", new object[] { storyId, lpt }, result, errorHandler);
		}

		/// <summary>A story given up: [storyId, retirePart, lpt] → [code].</summary>
		public IEnumerator StoryRetire(int storyId, RetireRequest request, Action<StoryEndResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return StoryRequest("/api/story/retire", new object[] { storyId, request.retirePart, request.lpt }, result, errorHandler);
		}

		private IEnumerator StoryRequest(string path, object[] requestParams, Action<StoryEndResponse, ApiConnection> result, Action<Error> errorHandler)
		{
			ApiResult apiResult = null;
			ApiConnection apiConnection = null;
			yield return Connect(g_ServerUri + path, JsonMapper.ToJson(requestParams), true, true, true, true, true, true, true,
				(ret, apiRet) => {
					apiResult = ret;
					apiConnection = apiRet;
				},
				new ErrorHandler(errorHandler, false));

			StoryEndResponse response = StoryEndResponse.ParseResult(apiResult);
			if (response != null && result != null)
			{
				result(response, apiConnection);
			}
		}

		public class StoryEndResponse : CodeOnlyResponse<StoryEndResponse> { }
	}
}
