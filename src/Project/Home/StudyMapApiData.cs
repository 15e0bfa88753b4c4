/*
 * Fetches study-map chart data through WebApiManager in three coroutines. Major fills the overall
 * and per-category clear rates, Medium fetches the item list for one contentsId, and Small fetches
 * it for one contentsId and subContentsId pair. Medium and Small store their list in a field and
 * cache it in a dictionary keyed by the ids. Major empties both caches whenever a response
 * arrives, so drill-down lists are fetched again after each Major. isSuccess is shared by all
 * three and reflects only the last call that got past the debug check, since the debug path
 * returns before resetting it.
 */
using System.Collections.Generic;
using UnityEngine;
using Project.Common;

namespace Project.Home
{
	public class StudyMapApiData : MonoBehaviour
	{
		// Chart用
		public int totalClearRate;
		public int questClearRate;
		public int storyClearRate;
		public int trainingClearRate;
		public int specialClearRate;
		public List<StudyChartMediumItem> mediumItemList;
		public List<StudyChartSmallItem> smallItemList;

		public Dictionary<string, List<StudyChartMediumItem>> mediumStackDict = new Dictionary<string, List<StudyChartMediumItem>>();
		/// <summary>
		/// Keyed by contentsId and subContentsId joined with an underscore, for example 1 and 2 give
		/// "1_2", so that 1 and 12 and 11 and 2 keep their own lists.
		/// </summary>
		public Dictionary<string, List<StudyChartSmallItem>> smallStackDict = new Dictionary<string, List<StudyChartSmallItem>>();

		// 途中参照用
		public List<int> mediumHistory = new List<int>();

		public bool isGetMajor;

		public bool isSuccess;

		public System.Collections.IEnumerator Major()
		{
			// Debug
			if (PlayData.Instance.isConnectDebug) { yield return null; yield break; }
			// APIs
			WebApiManager.StudyMapMajorResponse res = null;
			WebApiManager.ApiConnection apiRet = null;
			WebApiManager.Error error = null;

			// Cleared before the request so that an error callback, which leaves res null, ends
			// with isSuccess false; only a responseCode of 0 sets it true.
			isSuccess = false;

			yield return WebApiManager.Instance.StudyMapMajor(
				(WebApiManager.StudyMapMajorResponse resData, WebApiManager.ApiConnection connection) =>
				{
					// 取得成功
					res = resData;
					apiRet = connection;
				},
				(WebApiManager.Error err) =>
				{
					// 取得失敗
					error = err;
				}
			);
			if(res != null)
			{
				// Set
				isSuccess = res.responseCode == 0;
				totalClearRate = res.totalClearRate;
				questClearRate = res.questClearRate;
				storyClearRate = res.storyClearRate;
				trainingClearRate = res.trainingClearRate;
				specialClearRate = res.specialClearRate;
				// Set whenever a response arrived, whatever its responseCode, so it marks that
				// Major was answered rather than that it succeeded.
				isGetMajor = true;

				// リセット
				mediumStackDict.Clear();
				smallStackDict.Clear();
			}
		}

		public System.Collections.IEnumerator Medium(int contentsId)
		{
			// Debug
			if (PlayData.Instance.isConnectDebug) { yield return null; yield break; }
			// API
			WebApiManager.StudyMapMediumResponse res = null;
			WebApiManager.ApiConnection apiRet = null;
			WebApiManager.Error error = null;

			isSuccess = false;

			yield return WebApiManager.Instance.StudyMapMedium(
				contentsId,
				(WebApiManager.StudyMapMediumResponse resData, WebApiManager.ApiConnection connection) =>
				{
					// 取得成功
					res = resData;
					apiRet = connection;
				},
				(WebApiManager.Error err) =>
				{
					// 取得失敗
					error = err;
				}
			);
			if (res != null)
			{
				// Set
				isSuccess = res.responseCode == 0;
				// A new list is made each time, so the list cached under an earlier contentsId is
				// not overwritten by the next Medium call.
				mediumItemList = new List<StudyChartMediumItem>();
				mediumItemList.AddRange(res.mediumItemList);
				// Dictionary.Add throws if this contentsId is already cached, which happens if
				// Medium runs twice for one id with no answered Major in between.
				mediumStackDict.Add(contentsId.ToString(), mediumItemList);
			}
		}

		public System.Collections.IEnumerator Small(int contentsId, int subContentsId)
		{
			// Debug
			if (PlayData.Instance.isConnectDebug) { yield return null; yield break; }
			// APIs
			WebApiManager.StudyMapSmallResponse res = null;
			WebApiManager.ApiConnection apiRet = null;
			WebApiManager.Error error = null;

			isSuccess = false;

			yield return WebApiManager.Instance.StudyMapSmall(
				contentsId,
				subContentsId,
				(WebApiManager.StudyMapSmallResponse resData, WebApiManager.ApiConnection connection) =>
				{
					// 取得成功
					res = resData;
					apiRet = connection;
				},
				(WebApiManager.Error err) =>
				{
					// 取得失敗
					error = err;
				}
			);
			if (res != null)
			{
				// Set
				isSuccess = res.responseCode == 0;
				smallItemList = new List<StudyChartSmallItem>();
				smallItemList.AddRange(res.smallItemList);
				smallStackDict.Add(string.Format("{0}_{1}", contentsId, subContentsId), smallItemList);
			}
		}
	}
}
