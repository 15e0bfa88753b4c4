/*
 * Fills a popup with one row per teaching material and sizes it to fit. ShowMaterialName first
 * restyles the title bar, cancel button and OK button from PlayData.Instance.IsEnvisionFlag. It
 * then picks one of two containers by item count: above the row limit, the middle body is fixed at
 * its maximum height and rows go into a scrolling content area; otherwise the body grows by one
 * row height per item and rows go into a plain vertical layout. Only the chosen container is
 * activated.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DialogResponse = Project.Envision.Dialog.DialogResponse;
using Project.Common;
using Project.Envision;
using static Project.Common.WebApiManager;
using static Project.Common.WebApiManager.GetMyPage;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Project.Common.WebApiManager.MaterialQRInfoResponse;

public class PopupTeachingMaterialAdd : Envision_PopupController
{

    [SerializeField] GameObject m_addMaterialPrefab = null;

    // タイトルバー
    [SerializeField] Image m_titlebarImage = null;
    /// <summary>
    /// Each sprite array here and below is indexed 0 when the Envision flag is set and 1 otherwise,
    /// so all three need at least two entries.
    /// </summary>
    [SerializeField] Sprite[] m_titlebarSprite = null;

    // キャンセルボタン
    [SerializeField] Image m_cancelButtonImage = null;
    [SerializeField] Sprite[] m_cancelButtonSprite = null;

    // OKボタン
    [SerializeField] Image m_okButtonImage = null;
    [SerializeField] Sprite[] m_okButtonSprite = null;

    // ScrollView
    [SerializeField] GameObject m_scrollViewObject = null;

    // VerticalLayoutGroup
    [SerializeField] GameObject m_verticalLayoutGroupObject = null;

    // なげし部分のオブジェクト
    [SerializeField] Transform m_scrollContent = null;

    // なげし部分のオブジェクト
    [SerializeField] Transform m_verticalLayoutGroup = null;

    // ポップアップレイアウト制御オブジェクト
    [SerializeField] RectTransform m_bodyMiddle = null;

    // リストの表示件数
    int verticalLayoutMaxNum = 11;

    // Middle領域最小値
    int bodyMinSize = 229;
    // Middle領域最大値
    int bodyMaxSize = 789;
    // Contentのサイズ
    int contentSize = 56;

    // 教材名のリスト
    public void ShowMaterialName(List<TeachingMaterialClass> list)
    {

        // 各Envisionフラグによる背景色の変化
        {
            // StartPage画像を教材追加画像（タイトルバー）へ切り替え
            m_titlebarImage.sprite = this.m_titlebarSprite[PlayData.Instance.IsEnvisionFlag ? 0 : 1];
            // StartPage 教材追加文字色の変更
            Color startPageTitleTextColor;
            // The flag picks one of two HTML color strings, and the color is only assigned when
            // parsing succeeds, so a string that fails to parse leaves the text color unchanged.
            if (ColorUtility.TryParseHtmlString(PlayData.Instance.IsEnvisionFlag ? "#F8F8F8" : "#493735", out startPageTitleTextColor))
            {
                this.m_titleText.color = startPageTitleTextColor;
            }

            // StartPage画像をキャンセル画像へ切り替え
            m_cancelButtonImage.sprite = this.m_cancelButtonSprite[PlayData.Instance.IsEnvisionFlag ? 0 : 1];
            // StartPage キャンセル文字色の変更
            Color startPageCancelTextColor;
            if (ColorUtility.TryParseHtmlString(PlayData.Instance.IsEnvisionFlag ? "#1952C0" : "#493735", out startPageCancelTextColor))
            {
                this.m_cancelButtonName.color = startPageCancelTextColor;
            }

            // StartPage画像をOKボタンへ切り替え
            m_okButtonImage.sprite = this.m_okButtonSprite[PlayData.Instance.IsEnvisionFlag ? 0 : 1];
            // StartPage OK文字色の変更
            Color startPageOKTextColor;
            if (ColorUtility.TryParseHtmlString(PlayData.Instance.IsEnvisionFlag ? "#F8F8F8" : "#493735", out startPageOKTextColor))
            {
                this.m_okButtonName.color = startPageOKTextColor;
            }
        }

        // The limit and row height line up: 11 rows give 229 + 56 × 10 = 789, which equals
        // bodyMaxSize, so the height does not jump when a twelfth item switches to scrolling.
        if (list.Count > verticalLayoutMaxNum)
        {
            // スクロール表示があるときの表示
            var size = this.m_bodyMiddle.sizeDelta;
            size.y = bodyMaxSize;
            this.m_bodyMiddle.sizeDelta = size;

            m_scrollViewObject.SetActive(true);
            m_verticalLayoutGroupObject.SetActive(false);
            // 検出した教材要素を全て追加
            foreach (TeachingMaterialClass classlist in list)
            {
                // なげし要素の追加
                GameObject content = GameObject.Instantiate(m_addMaterialPrefab);
                // Passing false keeps the prefab's local position, rotation and scale under the
                // new parent instead of preserving its world placement.
                content.transform.SetParent(m_scrollContent, false);
                // Writes the name into the first Text component found on the new row or its
                // children.
                content.GetComponentInChildren<Text>().text = classlist.teachingMaterialName;
            }
        }
        else
        {
            // スクロール表示がないときの表示
            var size = this.m_bodyMiddle.sizeDelta;
            // The minimum height already fits one row, and each further row adds contentSize: 3
            // items give 229 + 56 × 2 = 341, and an empty list gives 229 − 56 = 173.
            size.y = bodyMinSize + contentSize * (list.Count - 1);
            this.m_bodyMiddle.sizeDelta = size;

            m_scrollViewObject.SetActive(false);
            m_verticalLayoutGroupObject.SetActive(true);
            // 検出した教材要素を全て追加
            foreach (TeachingMaterialClass classlist in list)
            {
                // なげし要素の追加
                GameObject content = GameObject.Instantiate(m_addMaterialPrefab);
                content.transform.SetParent(m_verticalLayoutGroup, false);
                content.GetComponentInChildren<Text>().text = classlist.teachingMaterialName;
            }
        }
    }

}
