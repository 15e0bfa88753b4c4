/*
 * Follows the same flow as the picture vocabulary modal but for the Lightning game. Start counts
 * the questions through a LightningDataManager and shows the small item name. OK starts the lesson
 * with the organization case and small item ID, then loads the LightningGame scene. A failed start
 * clears the guard and runs CancelAction, which returns to the study home.
 */
using Project.Common;
using Project.LightningGame;
using Project.StudyHome;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 【学習画面】Vocabularyポータルモーダルコントローラー
/// </summary>
public class VocabularyPortalmodalController :　Envision_PopupController
{
    [SerializeField]
    private Text m_questionNumText;
    private float m_panelSizeDeltaY = 756;
    private float m_silentUiPosY = -110f;
    LessonApiData isLessonApiData;
    /// <summary>
    /// Defaults to false. It is set by whichever of OK and Cancel runs first, so the other is
    /// ignored while a scene change is under way.
    /// </summary>
    private bool isPush;

    [SerializeField]
    private RectTransform m_panelRectTransform;

    void Start()
    {
        base.Start();
        // 消音モードの注意喚起：非表示にされていなければ、パネルを広げて表示する
        var silentModeHeads = GetComponentInChildren<SilentModeHeadsController>(true);
        silentModeHeads.CheckVisibility();
        if (silentModeHeads.gameObject.activeSelf) silentModeHeads.AdjustmentUi(m_panelRectTransform, m_panelSizeDeltaY, m_silentUiPosY);

        //1.Quest開始APIを叩き問題を取得する（問題配列）
        isLessonApiData = gameObject.AddComponent<LessonApiData>();


        //2.仮データ取得用クラス
        LightningDataManager ldm = transform.gameObject.AddComponent<LightningDataManager>();
        // A failed Init leaves the question count text unchanged.
        if (ldm.Init())
        {   //3.出来たら、問題数ををさんしようする
            int questionNum = ldm.isQuestions.Count;
            m_questionNumText.text = string.Format("全{0}問", questionNum); //出題数を表示
        }


        // The small item name is shown as the subtitle, and DataRepair below passes null for its
        // three texts.
        m_subTitleText.text = PlayData.Instance.PlayGameInfo.smallItem.smallItemName;
        //ミニゲームを決定

        DataRepair(null, null, null, () =>
        {
            StartCoroutine(OKAction());
        }, () =>
        {
            CancelAction();
        });
    }

    /// <summary>
    /// OKボタンアクション
    /// </summary>
    /// <returns></returns>
    IEnumerator OKAction()
    {
        if (isPush)
        {
            yield break;
        }
        isPush = true;

        var data = PlayData.Instance.PlayGameInfo;
        int orgCase = (int)data.isOrgCase;
        int contentId = data.smallItem.id;
        // Waits on the lesson start call; a second OK press meanwhile exits at the isPush check.
        yield return isLessonApiData.LessonStart(orgCase, contentId, true);

        // If the start failed, the guard is cleared and CancelAction returns to the study home.
        if (isLessonApiData.isOrganizationStartResponse != null)
        {
            PlayData.Instance.SelectedMiniGameType = PlayData.MiniGameType.Lightning;
            SceneChanger.LoadScene(SceneChanger.Scene.LightningGame, SceneChanger.TransType.Loading);
        }
        else
        {
            isPush = false;
            CancelAction();
        }
    }

    /// <summary>
    /// Cancelアクション
    /// </summary>
    private void CancelAction()
    {
        // Also blocks Cancel while OKAction is still waiting on the start call.
        if (isPush) return;
        isPush = true;

        PlayData.Instance.isPageTop = PlayData.Category.Non;//選択解除
        PlayData.Instance.isPageTopORG = true;
        SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
    }
}
