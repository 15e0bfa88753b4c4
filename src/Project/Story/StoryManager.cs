/*
 * Runs a story scenario and reports its outcome to the server; ScenarioInit creates the API
 * component and starts the scenario, and the retire and end coroutines wait for their server call
 * before changing scene.
 */
using System.Collections;
using Project.Common;
using Project.Home;
using UnityEngine;

namespace Project.Story
{
    public class StoryManager : ScenarioManager
    {
        /// <summary>
        /// Set in ScenarioInit, which must run before either server coroutine uses it.
        /// </summary>
        StoryApiData isStoryApiData;

        protected override void ScenarioInit()
        {
            isStoryApiData = gameObject.AddComponent<StoryApiData>();

            if (!PlayData.Instance.isQuestDebug)
            {
                StartScenario(PlayData.Instance.PlayGameId.ToString());
            }
            else
            {
                StartScenario(PlayData.Instance.questNameDebug);
            }
        }

        protected override IEnumerator RetireConnect(RetireRequest request)
        {
            yield return isStoryApiData.StoryRetire(request);

            // A failed call changes no scene, leaving the player where they are.
            if (isStoryApiData.isSuccess)
            {
                PlayData.Instance.isPageTop = PlayData.Instance.PlayGameInfo.category;
                SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
            }
        }

        protected override IEnumerator EndConnect()
        {
            yield return isStoryApiData.StoryEnd();
            if (isStoryApiData.isSuccess)
            {
                SceneChanger.LoadScene(SceneChanger.Scene.Result, SceneChanger.TransType.Loading);
            }
        }
    }
}
