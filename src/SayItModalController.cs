/*
 * Shows the SayIt start modal for an organization lesson. Start sets up the silent-mode notice,
 * the title and description, and the OK and Cancel handlers through DataRepair, then fills in the
 * question count in the background. The LessonApiData component added in Start is shared by both
 * coroutines, so it has to exist before GetQuestionNum runs or OK is pressed. Pressing OK calls
 * the lesson start API again, stores the training type, SayIt type and question list in PlayData,
 * and loads the translation or reading scene picked from PlayData's organization case. Cancel, or
 * an OK that prepares nothing, returns to the study home.
 */
using Project.Common;
using static Project.Common.WebApiManager;
using Project.StudyHome;
using System.Collections;
using ToolSystem;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 【学習画面】SayItモーダルコントローラー
/// </summary>
public class SayItModalController : Envision_PopupController
{
    [SerializeField]
    private Text m_questionNumText;
    /// <summary>
    /// Added at runtime in Start, not assigned in the inspector. GetQuestionNum reads its response
    /// for the count, and OKAction calls it again to start the lesson.
    /// </summary>
    private LessonApiData isLessonApiData;
    [SerializeField]
    private RectTransform m_panelRectTransform;
    /// <summary>
    /// Panel height and silent-notice y position passed to SilentModeHeadsController.AdjustmentUi
    /// when the notice is shown. The Vocabulary modal controllers use the same pair of values.
    /// </summary>
    private float m_panelSizeDeltaY = 756;
    private float m_silentUiPosY = -110f;


    private void Start()
    {
        base.Start();
        // 消音モードの注意喚起：非表示にされていなければ、パネルを広げて表示する
        var silentModeHeads = GetComponentInChildren<SilentModeHeadsController>(true);
        // CheckVisibility has to run first, because it sets the activeSelf state read on the next
        // line. The panel is resized only when the notice stays visible.
        silentModeHeads.CheckVisibility();
        if (silentModeHeads.gameObject.activeSelf) silentModeHeads.AdjustmentUi(m_panelRectTransform, m_panelSizeDeltaY, m_silentUiPosY);

        // 1.Quest開始APIを叩き、問題数を取得　出来たら出力
        isLessonApiData = gameObject.AddComponent<LessonApiData>();

        // 管理レッスンでのゲームタイトル表示をリーディングに変更する
        var gameTitle = PlayData.Instance.ContentList.title;
        // Only the displayed title changes here. For every other organization case the content
        // list title is shown as it is.
        if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.READING)
        {
            gameTitle = "Reading";
        }

        // Stays empty when sayItMode is neither Repeat nor Quiz, so the modal then gets an empty
        // description.
        string description = "";
        var mode = PlayData.Instance.PlayGameInfo.trainingInfo.sayItMode;
        if (mode == PlayData.SayItMode.Repeat)
        {
            description = "お手本につづけて発話しましょう。";
        }
        else if (mode == PlayData.SayItMode.Quiz)
        {
            description = "出題された問題にチャレンジしましょう。";
        }

        // The title, an empty second text and the description fill the popup, and the two
        // callbacks are wired to OK and Cancel. OK starts a coroutine because the lesson start
        // call has to be awaited.
        DataRepair(gameTitle, "", description, () =>
        {
            StartCoroutine(OKAction());
        }, () =>
        {
            CancelAction();
        });

        // Started last, after isLessonApiData exists, because the translation branch of
        // GetQuestionNum yields on its LessonStart call.
        StartCoroutine(GetQuestionNum());
    }

    /// <summary>
    /// 問題数取得
    /// </summary>
    /// <returns></returns>
    private IEnumerator GetQuestionNum()
    {
        var data = PlayData.Instance.ContentList;

        // Stays 0 for any organization case other than the two translation cases and reading, so
        // the text then shows a total of 0.
        var QuestCount = 0;
        if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.TRANSLATION_Sentences
            || PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.TRANSLATION_Words)
        {
            // Waits for the lesson start response and counts its question list. The third argument
            // is false here, while the calls in OKAction pass true.
            yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, false);
            QuestCount = isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Count;
        }
        else if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.READING)
        {
            // リーディング管理レッスンのためAssetbundleをロード
            DataManager.Instance.LoadSpeachTrainingAssetBundleORG(PlayData.Instance.PlayGameId);
            //不正解問題は配信されないためこの方法では実際のクエスト数が確定しない。DLしたファイルの数＝クエスト数なので、ファイルの存在探索方式へ変更する
            bool FlagCheck = true; int debugCount = 1;

            // Dictionary files are probed with indices 1, 2, 3 and upward, and the loop stops at
            // the first one missing. The count is therefore the length of the unbroken run from 1:
            // with files 1, 2 and 3 present and 4 absent it is 3; with file 1 absent it is 0; a
            // file after a gap is not counted. The loop runs within one frame with no yield.
            while (FlagCheck)
            {
                if (JuliusManager.Instance.ExistsDictionaryFileORG(PlayData.Instance.PlayGameId, debugCount))
                {
                    //ファイルが存在すれば進む 
                    QuestCount++;
                }
                else
                {
                    //ファイルがなかったら終了
                    FlagCheck = false;
                }
                debugCount++;
            }

        }

        // Formats the total, for example "全 3 問" for a count of 3. For the translation cases the
        // text is set only after the start call has returned.
        m_questionNumText.text = string.Format("全 {0} 問", QuestCount);
    }

    /// <summary>
    /// OKボタンアクション
    /// </summary>
    /// <returns></returns>
    private IEnumerator OKAction()
    {
        var data = PlayData.Instance.ContentList;
        SmallItem smallItem = new SmallItem();
        smallItem.id = data.contentID;

        // 公式テストかつ、構文チェック Quest ID変更
        if (PlayData.Instance.isOrgTestFlg && data.contentCase == 716)
        {
            smallItem.id = 71600001;//固定値
        }

        Debug.Log("開始するクエストID：" + PlayData.Instance.SelectedCategory.ToString() + " " + PlayData.Instance.PlayGameId);

        // Set only when a case below gets a non-null start response. It alone decides between
        // loading a lesson scene and going back to the study home, so a content case not listed
        // here returns home.
        var isPrepareLesson = false;
        // Each listed case calls LessonStart with the same content case and ID. When the response
        // is non-null, the case records the training type and question order in PlayData before
        // the scene change; breaking on a null response skips all of that.
        switch (data.contentCase)
        {
            // Case 403 prepares the lesson when the response is present; the scene choice below
            // loads its scene, as for the other cases.
            case 403:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if(isLessonApiData.isOrganizationStartResponse != null)
                {
                    PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SpeachTraining;
                    // Resets isOrganizationCount to 0 for the speech training run. In this case
                    // questionInfo is not copied into PlayGameInfo, as it is in the 5xx cases.
                    PlayData.Instance.isOrganizationCount = 0;
                    isPrepareLesson = true;
                }

                break;
            case 504:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if (isLessonApiData.isOrganizationStartResponse == null) break;
                PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SayIt;
                PlayData.Instance.SelectedSayItType = PlayData.SayItType.WhatsThis;
                // The shuffle is skipped while isQuestRandomDebug is set, which keeps question
                // order fixed; a null response leaves isPrepareLesson false.
                if (!PlayData.Instance.isQuestRandomDebug) isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Shuffle();
                // The list is stored after the shuffle, so PlayGameInfo.questionInfo holds the
                // shuffled order unless the debug flag is set.
                PlayData.Instance.PlayGameInfo.questionInfo = isLessonApiData.isOrganizationStartResponse.questionInfo;
                isPrepareLesson = true;

                break;
            case 505:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if (isLessonApiData.isOrganizationStartResponse == null) break;
                PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SayIt;
                PlayData.Instance.SelectedSayItType = PlayData.SayItType.Numbers;
                if (!PlayData.Instance.isQuestRandomDebug) isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Shuffle();
                PlayData.Instance.PlayGameInfo.questionInfo = isLessonApiData.isOrganizationStartResponse.questionInfo;
                isPrepareLesson = true;

                break;
            case 506:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if (isLessonApiData.isOrganizationStartResponse == null) break;
                PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SayIt;
                PlayData.Instance.SelectedSayItType = PlayData.SayItType.Pronunciation;
                if (!PlayData.Instance.isQuestRandomDebug) isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Shuffle();
                PlayData.Instance.PlayGameInfo.questionInfo = isLessonApiData.isOrganizationStartResponse.questionInfo;
                isPrepareLesson = true;

                break;
            case 507:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if (isLessonApiData.isOrganizationStartResponse == null) break;
                PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SayIt;
                PlayData.Instance.SelectedSayItType = PlayData.SayItType.GiveExamples;
                // Cases 507 and 510 also force SelectedSayItMode to Quiz. The other SayIt cases
                // leave the mode as it was.
                PlayData.Instance.SelectedSayItMode = PlayData.SayItMode.Quiz;
                if (!PlayData.Instance.isQuestRandomDebug) isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Shuffle();
                PlayData.Instance.PlayGameInfo.questionInfo = isLessonApiData.isOrganizationStartResponse.questionInfo;
                isPrepareLesson = true;

                break;
            case 508:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if (isLessonApiData.isOrganizationStartResponse == null) break;
                PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SayIt;
                PlayData.Instance.SelectedSayItType = PlayData.SayItType.TranslateWords;
                if (!PlayData.Instance.isQuestRandomDebug) isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Shuffle();
                PlayData.Instance.PlayGameInfo.questionInfo = isLessonApiData.isOrganizationStartResponse.questionInfo;
                isPrepareLesson = true;
                break;

            case 509:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if (isLessonApiData.isOrganizationStartResponse == null) break;
                PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SayIt;
                PlayData.Instance.SelectedSayItType = PlayData.SayItType.TranslateSentences;
                if (!PlayData.Instance.isQuestRandomDebug) isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Shuffle();
                PlayData.Instance.PlayGameInfo.questionInfo = isLessonApiData.isOrganizationStartResponse.questionInfo;
                isPrepareLesson = true;

                break;
            case 510:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if (isLessonApiData.isOrganizationStartResponse == null) break;
                PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SayIt;
                PlayData.Instance.SelectedSayItType = PlayData.SayItType.TOEICQuiz;
                PlayData.Instance.SelectedSayItMode = PlayData.SayItMode.Quiz;
                if (!PlayData.Instance.isQuestRandomDebug) isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Shuffle();
                PlayData.Instance.PlayGameInfo.questionInfo = isLessonApiData.isOrganizationStartResponse.questionInfo;
                isPrepareLesson = true;
                break;
            case 511:
                yield return isLessonApiData.LessonStart(data.contentCase, data.contentID, true);
                if (isLessonApiData.isOrganizationStartResponse == null) break;
                PlayData.Instance.SelectedTrainingType = PlayData.TrainingType.SayIt;
                PlayData.Instance.SelectedSayItType = PlayData.SayItType.DescribeThePictures;
                if (!PlayData.Instance.isQuestRandomDebug) isLessonApiData.isOrganizationStartResponse.questionInfo.questionList.Shuffle();
                PlayData.Instance.PlayGameInfo.questionInfo = isLessonApiData.isOrganizationStartResponse.questionInfo;
                isPrepareLesson = true;
                break;
        }

        // The scene is chosen from PlayGameInfo.isOrgCase, not from contentCase. Translation
        // sentences or words go to EnvisionTranslation and reading goes to EnvisionReading. For
        // any other organization case no scene is loaded, even though the lesson was prepared.
        if (isPrepareLesson == true)
        {
            if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.TRANSLATION_Sentences
                || PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.TRANSLATION_Words)
            {
                SceneChanger.LoadScene(SceneChanger.Scene.EnvisionTranslation, SceneChanger.TransType.EnvisionTalkStart);
            }
            else if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.READING)
            {
                SceneChanger.LoadScene(SceneChanger.Scene.EnvisionReading, SceneChanger.TransType.EnvisionTalkStart);
            }
        }
        else
        {
            // Reached when no case matched or when the start response was null.
            Debug.LogWarning("シーン遷移に失敗しました");
            SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
        }
    }

    /// <summary>
    /// Cancelアクション
    /// </summary>
    private void CancelAction()
    {
        // Both PlayData flags are set before LoadScene, so they are already in place when the
        // study home scene starts.
        PlayData.Instance.isPageTop = PlayData.Category.Non;//選択解除
        PlayData.Instance.isPageTopORG = true;
        SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
    }

}
