using System;
using System.Collections;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of the stories: a story's end and its retire.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>A story played to its end: [storyId, lpt] → [code].</summary>
		public IEnumerator StoryEnd(int storyId, int lpt, Action<StoryEndResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/story/end", new object[] { storyId, lpt }, StoryEndResponse.ParseResult, result, errorHandler);
		}

		/// <summary>A story given up: [storyId, retirePart, lpt] → [code].</summary>
		public IEnumerator StoryRetire(int storyId, RetireRequest request, Action<StoryEndResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/story/retire", new object[] { storyId, request.retirePart, request.lpt }, StoryEndResponse.ParseResult, result, errorHandler);
		}

		public class StoryEndResponse : CodeOnlyResponse<StoryEndResponse> { }
	}
}
