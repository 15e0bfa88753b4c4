using System;
using System.Collections;
using UnityEngine;

namespace Project.Common
{
	/// <summary>The web API of the study map: clear rates overall, by material and by unit.</summary>
	public partial class WebApiManager : MonoBehaviour
	{
		/// <summary>The clear rates overall and by kind of content: [code, total, quest, story, training, special], in percent.</summary>
		public IEnumerator StudyMapMajor(Action<StudyMapMajorResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/studymap/major", new object[0], StudyMapMajorResponse.ParseResult, result, errorHandler);
		}

		/// <summary>The units of a material (contentsId) with their clear rates: [code, [[contentsId, subContentsId, clearRate, nextView], ...]].</summary>
		public IEnumerator StudyMapMedium(int contentsId, Action<StudyMapMediumResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/studymap/medium", new object[] { contentsId }, StudyMapMediumResponse.ParseResult, result, errorHandler);
		}

		/// <summary>The lessons of a unit (subContentsId) with their clears: [code, [[mapIndex, labelName, denominator, molecule], ...]].</summary>
		public IEnumerator StudyMapSmall(int contentsId, int subContentsId, Action<StudyMapSmallResponse, ApiConnection> result, Action<Error> errorHandler = null)
		{
			yield return SessionRequest("/api/studymap/small", new object[] { contentsId, subContentsId }, StudyMapSmallResponse.ParseResult, result, errorHandler);
		}
	}
}
