/*
 * Fades a full-screen image of one color in over duration seconds before the scene load, out again
 * after it, and then destroys itself. The color field is shared by both coroutines: FirstAnimation
 * drives its alpha from 0 to 1 and AfterAnimation from 1 back to 0. AfterAnimation relies on
 * mChildImage having been created by FirstAnimation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// シーン遷移画面の単純な色による画面の穴埋め
    /// 暗転など
    /// </summary>
    public class SceneTransitionColorFade : SceneTransition
    {

        /// <summary> 穴埋めする時間 </summary>
        float duration;

        /// <summary> 穴埋めの色 </summary>
        Color color;

        //画面切り替えを行う画像
        Image mChildImage;

        /// <summary>
        /// SceneTransitionColorFade型のインスタンスを生成し返す
        /// </summary>
        /// <param name="duration">穴埋めする時間</param>
        /// <param name="color">穴埋めの色</param>
        /// <returns>SceneTransitionColorFade型のインスタンスを生成し返す</returns>
        public static SceneTransitionColorFade Create(float duration, Color color)
        {
            GameObject obj = baseCreate();
            obj.name = "ColorFade";
            SceneTransitionColorFade trans = obj.AddComponent<SceneTransitionColorFade>();
            trans.duration = duration;
            trans.color = color;
            trans.init();

            return trans;
        }

        /// <summary>
        /// 遷移演出前のアニメーション
        /// </summary>
        public override void FirstAnimation()
        {
            IsRunning = true;

            //切り替え作成用イメージオブジェクトを作成し、子階層に格納
            var fadeImageObj = new GameObject("ColoFadeImage");
            fadeImageObj.transform.SetParent(getCanvas().transform, false);

            //画像を遷移災作成オブジェクトに追加
            mChildImage = fadeImageObj.AddComponent<Image>();

            //画像のRectTransformを取得し、変数に格納
            var rt = fadeImageObj.GetComponent<RectTransform>();

            //画像のRectTransform、座標、大きさなどを調整
            rt.localScale = new Vector3(1f, 1f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // With anchors at 0 and 1 and a zero sizeDelta, the image stretches to cover the whole
            // canvas at any resolution.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = Vector2.zero;
            rt.localPosition = new Vector3(0f, 0f, 0f);

            // 色の初期化
            color.a = 0f;

            // テクスチャを呼出し
            mChildImage.sprite = Resources.Load<Sprite>("Texture/000_Common/img_color");

            // 画像の色を設定する
            mChildImage.color = color;

            // IsRunning is already true, so SceneController waits until the coroutine below
            // reaches full opacity.
            StartCoroutine(FirstAnimationCoroutine());
        }

        IEnumerator FirstAnimationCoroutine()
        {
            float elapsedTime = 0f;

            // Elapsed time is added after the Lerp, so the first frame shows alpha 0. Example with
            // duration 0.2 at 60 fps: alpha rises about 0.083 per frame and reaches 1 after
            // roughly 13 frames, when elapsedTime reaches duration.
            while (color.a < 1f)
            {
                yield return null;

                color.a = Mathf.Lerp(0f, 1f, elapsedTime / duration);
                mChildImage.color = color;

                elapsedTime += Time.deltaTime;
            }

            color.a = 1.0f;
            mChildImage.color = color;

            IsRunning = false;
        }

        /// <summary>
        /// 遷移演出後のアニメーション
        /// </summary>
        public override void AfterAnimation()
        {
            StartCoroutine(AfterAnimationCoroutine());
        }

        IEnumerator AfterAnimationCoroutine()
        {
            IsRunning = true;

            float elapsedTime = 0f;

            // Mirror of the fade-in: alpha reaches exactly 0, ending the loop, once elapsedTime
            // reaches duration.
            while (color.a > 0f)
            {
                yield return null;

                color.a = Mathf.Lerp(1f, 0f, elapsedTime / duration);
                mChildImage.color = color;

                elapsedTime += Time.deltaTime;
            }

            // One extra frame before IsRunning clears and the canvas is destroyed.
            yield return null;

            IsRunning = false;
            Destroy();
        }
    }
}
