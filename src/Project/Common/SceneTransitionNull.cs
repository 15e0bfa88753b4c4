/*
 * Transition that changes nothing on screen: FirstAnimation reports finished at once and
 * AfterAnimation destroys the canvas immediately, so SceneController never waits on it.
 * SceneController uses it when no transition is given. Create does not call init.
 */
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// SceneTransionを継承するが、見た目は変わらないクラス
    /// 処理の流れ的にSceneTransition型のクラスが必要だけど、見た目が変わらうのはいや、というときに運用する
    /// </summary>
    public class SceneTransitionNull : SceneTransition
    {

        //インスタンスを生成し返す
        public static SceneTransitionNull Create()
        {
            GameObject obj = baseCreate();
            obj.name = "Null";

            return obj.AddComponent<SceneTransitionNull>();
        }

        //遷移演出前のアニメーション
        public override void FirstAnimation()
        {
            IsRunning = false;
        }

        //遷移演出後のアニメーション
        public override void AfterAnimation()
        {
            Destroy();
        }
    }
}
