/*
 * Loading screen driven by a LoadingTransController on the instantiated prefab. FirstAnimation
 * adds a transparent tap-catching image, plays Entry, waits while it plays, switches to Stay and
 * then clears IsRunning so the scene load begins. When PlayData.isPageTop is Category.Non,
 * AfterAnimation plays Exit, waits for it and destroys the effect; otherwise the screen stays up
 * with IsRunning false. Instance() reuses a direct child of SceneController named LoadingObj, or
 * creates one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// シーン遷移時のローディング演出
    /// </summary>
    public class SceneTransitionLoading : SceneTransition
    {
        private GameObject m_childObj;

        /// <summary>
        /// SceneTransitionLoading型のインスタンスを生成し返す
        /// </summary>
        /// <returns>SceneTransitionLoading型のインスタンスを生成し返す</returns>
        public static SceneTransitionLoading Create()
        {
            GameObject obj = baseCreate();
            obj.name = "LoadingObj";
            
            SceneTransitionLoading trans = obj.AddComponent<SceneTransitionLoading>();
            trans.init();

            return trans;
        }

        public static SceneTransitionLoading Instance()
        {
            GameObject obj = SceneController.Instance.transform.Find("LoadingObj")?.gameObject;

            if (obj == null)
            {
                return Create();
            }
            else
            {
                return obj.GetComponent<SceneTransitionLoading>();
            }
        }

        /// <summary>
        /// 遷移演出前のアニメーション
        /// </summary>
        public override void FirstAnimation()
        {
            IsRunning = true;

            m_childObj = (GameObject)Instantiate(Resources.Load("Prefabs/000_Common/UI/root_loading_trans_layout_root"));
            m_childObj.transform.SetParent(getCanvas().transform, false);

            // The child named "tap" gets a clear Image with raycastTarget on. Clicks over its area
            // hit the loading screen instead of the UI below, while nothing visible is drawn.
            RectTransform rt = InterfaceUI.CreateUI(m_childObj.GetComponent<RectTransform>(), "tap");
            InterfaceRectTransform.SetType(rt, InterfaceRectTransformType.Free, Vector2.zero, Vector2.zero);
            Image image = rt.gameObject.AddComponent<Image>();
            image.color = Color.clear;
            image.raycastTarget = true;

            StartCoroutine(FirstAnimationCoroutine());
        }

        IEnumerator FirstAnimationCoroutine()
        {
            // The controller is read from the prefab root itself, not from its children.
            LoadingTransController ctrl = m_childObj.GetComponent<LoadingTransController>();
            ctrl.Entry();

            while (ctrl.isPlaying()) {
                yield return null;
            }
            // Called once Entry has finished, so this state stays in effect while the scene loads.
            ctrl.Stay();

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


            // The loading screen stays visible with no animation queued here.
            IsRunning = false;
        }

        IEnumerator AfterAnimationCoroutine()
        {
            IsRunning = true;

            LoadingTransController ctrl = m_childObj.GetComponent<LoadingTransController>();
            ctrl.Exit();

            while (ctrl.isPlaying()) {
                yield return null;
            }

            IsRunning = false;
            Destroy();
        }
    }
}
