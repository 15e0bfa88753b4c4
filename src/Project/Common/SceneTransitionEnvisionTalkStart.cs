/*
 * Transition for starting a talk. FirstAnimation instantiates a prefab and waits until its
 * Animator's current state on layer 0 reaches normalizedTime 1 before clearing IsRunning. When
 * PlayData.isPageTop is Category.Non, AfterAnimation waits a fixed 0.1 seconds and destroys the
 * effect; otherwise the effect stays with IsRunning false. Instance() reuses a direct child of
 * SceneController named EnvisionTalkStart, or creates one.
 */
using System.Collections;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// 対話開始時のシーン遷移演出
    /// </summary>
    public class SceneTransitionEnvisionTalkStart : SceneTransition
    {
        private Animator _animator;
        private float _num;
        private GameObject m_childObj;

        /// <summary>
        /// SceneTransitionEnvisionTalkStart型のインスタンスを生成し返す
        /// </summary>
        /// <returns>SceneTransitionEnvisionTalkStart型のインスタンスを生成し返す</returns>
        public static SceneTransitionEnvisionTalkStart Create()
        {
            GameObject obj = baseCreate();
            obj.name = "EnvisionTalkStart";

            SceneTransitionEnvisionTalkStart trans = obj.AddComponent<SceneTransitionEnvisionTalkStart>();
            trans.init();

            return trans;
        }

        public static SceneTransitionEnvisionTalkStart Instance()
        {
            GameObject obj = SceneController.Instance.transform.Find("EnvisionTalkStart")?.gameObject;

            if (obj == null)
            {
                return Create();
            }
            else
            {
                return obj.GetComponent<SceneTransitionEnvisionTalkStart>();
            }
        }

        /// <summary>
        /// 遷移演出前のアニメーション
        /// </summary>
        public override void FirstAnimation()
        {
            IsRunning = true;
            m_childObj = (GameObject)Instantiate(Resources.Load("Prefabs/000_Common/UI/root_loading_trans_EnvisionTalkStart"));

            _animator = m_childObj.GetComponentInChildren<Animator>();
            m_childObj.transform.SetParent(getCanvas().transform, false);

            StartCoroutine(FirstAnimationCoroutine());
        }

        IEnumerator FirstAnimationCoroutine()
        {
            _num = 1.0f;

            // The scene load is held until the state has played through once. The animator is read
            // every frame, so the prefab needs an Animator in its hierarchy.
            while (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < _num)
            {
                yield return null;
            }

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

            // The effect is left in place for a later Instance() call to find by its name.
            IsRunning = false;
        }

        IEnumerator AfterAnimationCoroutine()
        {
            IsRunning = true;

            // WaitForSeconds runs on scaled time, so with Time.timeScale at 0 this wait does not
            // finish.
            yield return new WaitForSeconds(0.1f);
            IsRunning = false;
            Destroy();
        }
    }
}
