/*
 * Boots the vocabulary minigame directly from its own scene. Start launches QuickStart, which sets
 * 30 FPS and initializes AssetBundleManager. It also puts PlayData into organization mode with
 * fixed material and item IDs. After one second it instantiates either prefab, chosen by createB,
 * under "uGuiCanvas/Main".
 */
using Project.Common;
using UnityEngine;

namespace Project.VocabularyGame
{
    /// <summary>
    /// ミニゲームを開始するための初期処理
    /// </summary>
    public class VocabularyGameStart : MonoBehaviour
    {
        [SerializeField]
        GameObject miniGamePrefab;

        [SerializeField]
        GameObject miniGamePrefabB;

        //B生成
        [SerializeField]
        bool createB = false;

        GameObject miniGameObject;

        void Start()
        {
            StartCoroutine(QuickStart());
        }

        private System.Collections.IEnumerator QuickStart()
        {
            //30FPS
            Application.targetFrameRate = 30;

            //一度シーンを呼ばないと起動時に落ちるため
            AssetBundleManager.Instance.Initialize();

            //団体モードにしておいて、下記取得は日替わりの読み込みNoを使うように
            PlayData.Instance.isOrganization = true;

            PlayData.Instance.isTeachingMaterialsID = 90010036;

            PlayData.Instance.PlayGameInfo.smallItem.id = 71610072;

            // The one-second wait separates the data setup above from creating the game, so the
            // prefab's own Start sees those PlayData values.
            yield return new WaitForSeconds(1.0f);

            miniGameObject = Instantiate(createB ? miniGamePrefabB : miniGamePrefab);
            // Passing false keeps the prefab's local layout relative to the canvas instead of
            // preserving its world position.
            miniGameObject.transform.SetParent(GameObject.Find("uGuiCanvas/Main").transform, false);
        }
    }
}
