using System;
using System.Collections;
using BestHTTP.JSON.LitJson;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of the study map: clear rates overall, by material and by unit.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>The clear rates overall and by kind of content: [code, total, quest, story, training, special], in percent.</summary>
		public IEnumerator StudyMapMajor(Action<StudyMapMajorResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return StudyMap("/api/studymap/major", new object[0], StudyMapMajorResponse.ParseResult, result, errorHandler);
		}

		/// <summary>The units of a material (contentsId) with their clear rates: [code, [[contentsId, subContentsId, clearRate, nextView], ...]].</summary>
		public IEnumerator StudyMapMedium(int contentsId, Action<StudyMapMediumResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return StudyMap("/api/studymap/medium", new object[] { contentsId }, StudyMapMediumResponse.ParseResult, result, errorHandler);
		}

		/// <summary>The lessons of a unit (subContentsId) with their clears: [code, [[mapIndex, labelName, denominator, molecule], ...]].</summary>
		public IEnumerator StudyMapSmall(int contentsId, int subContentsId, Action<StudyMapSmallResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return StudyMap("/api/studymap/small", new object[] { contentsId, subContentsId }, StudyMapSmallResponse.ParseResult, result, errorHandler);
		}

		private IEnumerator StudyMap<T>(string path, object[] requestParams, Func<ApiResult, T> parse, Action<T, ApiConnection> result, Action<Error> errorHandler) where T : class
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
	}
}
