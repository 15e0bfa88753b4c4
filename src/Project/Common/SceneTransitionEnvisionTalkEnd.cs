/*
 * Transition for ending a talk. FirstAnimation instantiates a prefab and waits until its
 * Animator's current state on layer 0 has played through once before clearing IsRunning and
 * letting the scene load. When PlayData.isPageTop is Category.Non, AfterAnimation waits for that
 * state to finish its current loop and then destroys the effect; otherwise the effect stays on
 * screen with IsRunning false. Instance() reuses a direct child of SceneController named
 * EnvisionTalkEnd, or creates one.
 */
using System.Collections;
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// 対話終了時のシーン遷移演出
    /// </summary>
    public class SceneTransitionEnvisionTalkEnd : SceneTransition
    {
        private Animator _animator;
        private float _num;
        private GameObject m_childObj;

        /// <summary>
        /// SceneTransitionEnvisionTalkEnd型のインスタンスを生成し返す
        /// </summary>
        /// <returns>SceneTransitionEnvisionTalkEnd型のインスタンスを生成し返す</returns>
        public static SceneTransitionEnvisionTalkEnd Create()
        {
            GameObject obj = baseCreate();
            obj.name = "EnvisionTalkEnd";

            SceneTransitionEnvisionTalkEnd trans = obj.AddComponent<SceneTransitionEnvisionTalkEnd>();
            trans.init();

            return trans;
        }

        public static SceneTransitionEnvisionTalkEnd Instance()
        {
            GameObject obj = SceneController.Instance.transform.Find("EnvisionTalkEnd")?.gameObject;

            if(obj == null)
            {
                return Create();
            }
            else
            {
                return obj.GetComponent<SceneTransitionEnvisionTalkEnd>();
            }
        }

        /// <summary>
        /// 遷移演出前のアニメーション
        /// </summary>
        public override void FirstAnimation()
        {
            IsRunning = true;
            m_childObj = (GameObject)Instantiate(Resources.Load("Prefabs/000_Common/UI/root_loading_trans_EnvisionTalkEnd"));

            _animator = m_childObj.GetComponentInChildren<Animator>();
            m_childObj.transform.SetParent(getCanvas().transform,false);

            StartCoroutine(FirstAnimationCoroutine());
        }

        IEnumerator FirstAnimationCoroutine()
        {
            _num = 1.0f;

            // normalizedTime counts completed loops of the state, so a value of 1.0 means one full
            // play. Only layer 0 is checked.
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

            // The effect stays on screen. Instance() can find it later by name.
            IsRunning = false;
        }

        IEnumerator AfterAnimationCoroutine()
        {
            IsRunning = true;

            // Rounds up to the end of the loop in progress. Example: normalizedTime 3.4 gives 4,
            // so the wait lasts until the state finishes its fourth loop. A value of exactly 3.0
            // gives 3, and the wait ends at once.
            _num = Mathf.Ceil(_animator.GetCurrentAnimatorStateInfo(0).normalizedTime);
            while (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < _num)
            {
                yield return null;
            }

            IsRunning = false;
            Destroy();
        }
    }
}
