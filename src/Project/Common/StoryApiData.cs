using System.Collections;
using UnityEngine;

namespace Project.Common
{
    /// <summary>Reports a story's end and retire to the server; isSuccess tells whether the last report was taken.</summary>
    public class StoryApiData : MonoBehaviour
    {
        public bool isSuccess;

        public IEnumerator StoryEnd()
        {
            isSuccess = false;
            yield return WebApiManager.Instance.StoryEnd(PlayData.Instance.PlayGameId, (int)PlayData.Instance.LPTMode, (res, api) => isSuccess = true);
        }

        public IEnumerator StoryRetire(RetireRequest request)
        {
            isSuccess = false;
            yield return WebApiManager.Instance.StoryRetire(PlayData.Instance.PlayGameId, request, (res, api) => isSuccess = true);
        }
    }
}
