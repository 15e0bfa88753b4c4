/*
 * Runs scene changes as a coroutine on a single persistent controller object. The transition's
 * opening animation plays first, then unused assets are unloaded, then the scene loads
 * asynchronously. An optional hold waits for SetAutoStart(true), and finally the closing animation
 * plays. isChangeScene is true from the request until the closing animation reports finished, and
 * m_nowSceneName is updated once the new scene is loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Project.Common
{
    /// <summary>
    /// シーンを管理するクラス
    /// </summary>
    /// <remarks>
    /// Usage
    ///     SceneController.Instance.LoadLevel("Game");
    /// </remarks>
    public class SceneController : MonoBehaviour
    {
        static SceneController instance;
        /// <summary>
        /// While false, a finished load waits before the closing animation, so the new scene stays
        /// covered until SetAutoStart(true) is called.
        /// </summary>
        private bool autoStart = true;


        public static string m_nowSceneName { get; private set; }
        public bool isChangeScene;

        public static SceneController Instance
        {
            get
            {
                if (instance == null)
                {
                    // Reuses a controller already in the scene; otherwise creates one with
                    // DontDestroyOnLoad. Transitions are parented under this object by baseCreate,
                    // so they survive the scene they cover being unloaded.
                    instance = FindObjectOfType(typeof(SceneController)) as SceneController;
                    if (instance == null)
                    {
                        var sceneControllerObj = new GameObject("_SceneController");
                        DontDestroyOnLoad(sceneControllerObj);
                        instance = sceneControllerObj.AddComponent<SceneController>();
                        sceneControllerObj.transform.position = new Vector3(-100000, -100000, -100000);
                    }
                }
                Debug.Log(instance);
                return instance;

            }
        }

        public void LoadLevel(string sceneName, SceneTransition transition = null)
        {
            Debug.Log("_SceneController " + sceneName);
            ChangeScene(sceneName, transition);
        }

        public void SetAutoStart(bool auto)
        {
            autoStart = auto;
        }

        void ChangeScene(string sceneName, SceneTransition transition)
        {
            isChangeScene = true;
            if (transition == null)
            {
                // Replacing null lets UpdateScene call FirstAnimation and AfterAnimation without
                // null checks.
                transition = SceneTransitionNull.Create();
            }

            StartCoroutine(UpdateScene(sceneName, transition));
        }

        IEnumerator UpdateScene(string sceneName, SceneTransition transition)
        {
            transition.FirstAnimation();

            // Polls IsRunning once per frame. A transition whose FirstAnimation never clears the
            // flag stalls the change before the load starts.
            while (transition.IsRunning)
            {
                yield return null;
            }

            // Runs after the screen is covered and before the new scene loads.
            yield return Resources.UnloadUnusedAssets();

            AsyncOperation async = SceneManager.LoadSceneAsync(sceneName);
            async.allowSceneActivation = true;
            while (!async.isDone)
            {
                yield return null;
            }
            async.allowSceneActivation = true;

            // Frames keep passing here while autoStart is false. The new scene is already active
            // but remains behind the transition.
            while (!autoStart)
            {
                yield return null;
            }

            m_nowSceneName = sceneName;



            // Most transitions destroy their canvas at the end of AfterAnimation. Some keep it
            // when PlayData.isPageTop is not Non, and still clear IsRunning so this loop ends.
            transition.AfterAnimation();
            while (transition.IsRunning)
            {
                yield return null;
            }

            isChangeScene = false;
        }
    }
}
