using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP.JSON.LitJson;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of the vocabulary games' end: an organisation's game (its result), a general user's game (its score), a retire.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>
		/// Ends an organisation's mini game started last (the request carries its uuid): each question's word id,
		/// time (ms) and right (1) or not (0), and the total time; the reply is the study's result, as a content's
		/// end gives it.
		/// </summary>
		public IEnumerator MiniGameEnd2ORG(int affiliationId, int teachingMaterialsId, int contentCase, int contentID, string uuid, int lpt, int totalTime,
			List<OrgGame> games, Action<OrganizationEndResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			object[] requestParams = new object[] { affiliationId, teachingMaterialsId, contentCase, contentID, uuid, lpt, totalTime,
				games.Select(g => new int[] { g.Id, g.timeUp, g.Count }).ToArray() };
			yield return SessionRequest("/api/minigame/end2_org", requestParams, OrganizationEndResponse.ParseResult, result, errorHandler);
		}

		/// <summary>Ends a general user's mini game: its score, total time (ms) and each question's time (ms) and right (1) or not (0).</summary>
		public IEnumerator MiniGameEnd2(int contentID, int totalScore, int totalTime, List<OrgGame> games, Action<MiniGameEnd2Response, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/minigame/end2", new object[] { contentID, totalScore, totalTime, games.Select(g => new int[] { g.timeUp, g.Count }).ToArray() }, MiniGameEnd2Response.ParseResult, result, errorHandler);
		}

		/// <summary>Gives up the mini game of a content.</summary>
		public IEnumerator MiniGameRetire(int contentID, Action<MiniGameRetireResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/minigame/retire", new object[] { contentID }, MiniGameRetireResponse.ParseResult, result, errorHandler);
		}

		public class MiniGameRetireResponse : CodeOnlyResponse<MiniGameRetireResponse> { }

		/// <summary>A general user's mini game's end: [code, [questionsNum, correctNum, score, highScore]].</summary>
		public class MiniGameEnd2Response
		{
			public int responseCode;
			public int questionsNum;
			public int correctNum;
			public int score;
			public int highScore;

			public static MiniGameEnd2Response ParseResult(ApiResult result)
			{
				if (result == null || !result.isSuccess)
				{
					return null;
				}
				JsonData s = result.responseData[1];
				return new MiniGameEnd2Response
				{
					responseCode = (int)result.responseCode.Value,
					questionsNum = (int)s[0],
					correctNum = (int)s[1],
					score = (int)s[2],
					highScore = (int)s[3],
				};
			}
		}
	}
}
