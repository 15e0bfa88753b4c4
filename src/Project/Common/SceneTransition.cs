/*
 * Base for scene transition effects. Subclasses implement FirstAnimation, which covers the screen
 * before the load, and AfterAnimation, which reveals it after. They report progress through
 * IsRunning, which SceneController polls each frame. baseCreate instantiates the canvas prefab
 * under the SceneController object, and init raises that canvas's sort order.
 */
using UnityEngine;

namespace Project.Common
{
    /// <summary>
    /// シーンを遷移するときの演出を作る時に継承するクラス
    /// 新しく演出を作る場合は、このクラスを継承する
    /// </summary>
    public abstract class SceneTransition : MonoBehaviour
    {
        //遷移演出中かどうか
        [HideInInspector] public bool IsRunning = false;

        //遷移演出前のアニメーション
        public abstract void FirstAnimation();

        //遷移演出後のアニメーション
        public abstract void AfterAnimation();

        /// <summary>
        /// トランジションのPrefabをインスタンス化する
        /// 基本的にこのPrefabにCanvasを配置して、演出はCanvasにAddComponentして作る
        /// </summary>
        /// <returns>インスタンス化したPrefab</returns>
        public static GameObject baseCreate()
        {
            GameObject obj = Instantiate(Resources.Load("Prefabs/000_Common/UI/uGuiCanvas")) as GameObject;
            obj.transform.SetParent(SceneController.Instance.transform, false);

            return obj;
        }

        //Canvasを返すメソッド
        protected GameObject getCanvas()
        {
            return gameObject;
        }

        //初期化メソッド
        //Canvasにコンポーネントを追加する時はこの初期化メソッドを呼ぶ
        protected void init()
        {
            // Needs a Canvas on this object, as supplied by the prefab from baseCreate. The value
            // 20000 is meant to draw the effect above other canvases with lower sort orders.
            gameObject.GetComponent<Canvas>().sortingOrder = 20000;
        }

        /// <summary>
        /// 削除メソッド
        /// テクスチャのハードリンクを避けるため、完全に削除する
        /// </summary>
        public void Destroy()
        {
            // Children are destroyed individually before the root, so the images and prefabs added
            // by subclasses are removed together with the canvas.
            foreach (Transform child in gameObject.transform)
            {
                Destroy(child.gameObject);
            }

            Destroy(gameObject);
        }
    }
}
