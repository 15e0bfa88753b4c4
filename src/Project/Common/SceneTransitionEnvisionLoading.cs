/*
 * Loading transition that shows an animated prefab without waiting. FirstAnimation instantiates
 * the prefab under the canvas and clears IsRunning immediately, so the scene load starts at once.
 * AfterAnimation removes the effect a frame later only when PlayData.isPageTop is Category.Non;
 * otherwise it leaves the effect on screen with IsRunning false. Instance() returns the existing
 * object named EnvisionLoadingObj under SceneController, or creates a new one.
 */
using System.Collections;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// シーン遷移時のローディング演出
    /// </summary>
    public class SceneTransitionEnvisionLoading : SceneTransition
    {
        private Animator _animator;
        private float _num;
        private GameObject m_childObj;

        /// <summary>
        /// SceneTransitionEnvisionLoading型のインスタンスを生成し返す
        /// </summary>
        /// <returns>SceneTransitionEnvisionLoading型のインスタンスを生成し返す</returns>
        public static SceneTransitionEnvisionLoading Create()
        {
            GameObject obj = baseCreate();
            obj.name = "EnvisionLoadingObj";

            SceneTransitionEnvisionLoading trans = obj.AddComponent<SceneTransitionEnvisionLoading>();
            trans.init();

            return trans;
        }

        public static SceneTransitionEnvisionLoading Instance()
        {
            // Transform.Find with a plain name searches only direct children, matching the name
            // set in Create.
            GameObject obj = SceneController.Instance.transform.Find("EnvisionLoadingObj")?.gameObject;

            if (obj == null)
            {
                return Create();
            }
            else
            {
                return obj.GetComponent<SceneTransitionEnvisionLoading>();
            }
        }


        /// <summary>
        /// 遷移演出前のアニメーション
        /// </summary>
        public override void FirstAnimation()
        {
            IsRunning = true;
            m_childObj = (GameObject)Instantiate(Resources.Load("Prefabs/UI/envision_loading_fade"));

            _animator = m_childObj.GetComponentInChildren<Animator>();
            m_childObj.transform.SetParent(getCanvas().transform, false);

            // Cleared within the same call, so SceneController starts loading the scene without
            // waiting for any animation.
            IsRunning = false;
        }

        /// <summary>
        /// 遷移演出後のアニメーション
        /// </summary>
        public override void AfterAnimation()
        {
            if (PlayData.Instance.isPageTop == PlayData.Category.Non)
            {
                StartCoroutine(AfterAnimationCoroutine());
                return;
            }

            // The loading effect stays on screen. Instance() can later retrieve it by name.
            IsRunning = false;
        }

        private IEnumerator AfterAnimationCoroutine()
        {
            IsRunning = true;

            yield return null;

            IsRunning = false;
            Destroy();
        }
    }
}
