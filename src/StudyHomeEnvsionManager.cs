/*
 * Drives the study home screen: once an API controller is injected, it loads user info and the
 * lesson list and fills the lesson view. It then either resumes an interrupted AI talk from a
 * backup file or shows pending notices. Two tab buttons switch between the lesson and my page
 * views behind a fade, and _isLesson tracks which one is shown so that tapping the current tab
 * does nothing. The lesson controller and the my page controller each get a callback that shows or
 * hides both tabs together. PlayData is the shared state read and written throughout.
 */
using System.Collections;
using Project.Common;
using static Project.Common.WebApiManager;
using Project.StudyHome;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 学習ホーム
/// </summary>
public class StudyHomeEnvsionManager : MonoBehaviour
{
    /// <summary>[Require] レッスン箇所のコントローラー</summary>
    [SerializeField]
    private SutdyHomeLessonController _sutdyHomeLessonController;

    /// <summary>[Require] マイページ箇所のコントローラー</summary>
    [SerializeField]
    private SutdyHomeMyPageController _sutdyHomeMyPageController;

    /// <summary>[Require] レッスンタブ</summary>
    [SerializeField]
    private Button _lessonButton;

    /// <summary>[Require] マイページタブ</summary>
    [SerializeField]
    private Button _myPageButton;

    /// <summary>[Require] レッスンタブの画像</summary>
    [SerializeField]
    private Sprite[] _lessonSprites;

    /// <summary>[Require] マイページタブの画像</summary>
    [SerializeField]
    private Sprite[] _myPageSprites;

    /// <summary>
    /// Set from outside through SetStudyHomeApiController; InitLoad waits until it is non-null
    /// before loading anything.
    /// </summary>
    private StudyHomeApiController _studyHomeApiController;

    /// <summary>
    /// True while the lesson view is shown; both tab handlers read it to ignore taps on the tab
    /// already selected, and ChangePage flips it after each switch.
    /// </summary>
    private bool _isLesson = true;

    /// <summary>
    /// Becomes true only when InitLoad ends on the study home, not when it leaves for the AI talk
    /// scene.
    /// </summary>
    private bool _isInitLoad = false;

    /// <summary>
    /// APIコントローラーの設定
    /// </summary>
    public void SetStudyHomeApiController(StudyHomeApiController apiController)
    {
        _studyHomeApiController = apiController;
    }

    // Startメソッド
    private void Start()
    {
        FadeManager.FadeOut();
        PlayData.Instance.IsEnvisionFlag = true;
        _isInitLoad = false;
        // Runs as a coroutine because it waits on the API controller and on network calls; Start
        // goes on to wire the buttons without waiting for it.
        StartCoroutine(InitLoad());

        _lessonButton.onClick.AddListener(() =>
        {
            if (_isLesson)
            {
                return;
            }
            StartCoroutine(ChangePage());
        });

        _myPageButton.onClick.AddListener(() =>
        {
            if (!_isLesson)
            {
                return;
            }
            StartCoroutine(ChangePage());
        });

        // Gives the my page controller one flag that shows or hides both tab buttons at once.
        _sutdyHomeMyPageController.SetChangeTabAction(isActive =>
        {
            _lessonButton.gameObject.SetActive(isActive);
            _myPageButton.gameObject.SetActive(isActive);
        });

        // Speech settings are applied only for paid accounts; the resume path in InitLoad applies
        // them again before changing scene.
        if (PlayData.Instance.IsPaidAccount)
        {
            AzureSpeechServiceManager.SetSetting();
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// 初期ロード
    /// </summary>
    private IEnumerator InitLoad()
    {
        // The controller may be injected after Start, so the load blocks here until it is set.
        yield return new WaitUntil(() => _studyHomeApiController != null);

        yield return _sutdyHomeMyPageController.GetUserInfo();

        // A positive continuationUnitId wins: with continuationUnitId 5 and unitID 2 the lessons
        // of unit 5 load, and with 0 those of unit 2 load.
        int unitId = PlayData.Instance.continuationUnitId > 0 ? PlayData.Instance.continuationUnitId : PlayData.Instance.unitID;
        yield return _studyHomeApiController.LessonList(unitId);

        // Continuing a unit also forces the lesson list to open at its organization top.
        bool isPageTopOrg = PlayData.Instance.isPageTopORG || PlayData.Instance.continuationUnitId > 0;
        FadeManager.FadeIn();
        // LessonTop becomes the lesson view's back action, and the lambda lets that view toggle
        // both tabs.
        _sutdyHomeLessonController.SetContent(_studyHomeApiController.isOrganizationLessonListResponse, LessonTop, (isActive) =>
        {
            _lessonButton.gameObject.SetActive(isActive);
            _myPageButton.gameObject.SetActive(isActive);
        }, isPageTopOrg);

        // Resume path: the first backup file name carries the content ID to resume.
        if (PlayData.Instance.IsAITalkIntermediateReturnStart)
        {
            // ファイルのフルパスを取得
            string fullPath = PlayData.Instance.GetBackUpDataFils()[0];

            // ファイル名のみを抽出
            string fileName = Path.GetFileName(fullPath);

            Debug.Log("ファイル名: " + fileName);

            // 正規表現で数字のみを抽出
            MatchCollection matches = Regex.Matches(fileName, @"\d+");

            // The third run of digits in the file name is taken as the content ID; if the name
            // holds the runs 1, 2 and 345, the ID is 345, and fewer than three runs throws.
            int smallItemID = int.Parse(matches[2].Value);

            // Walks the lesson lists in order and keeps the first list holding a content with that
            // ID, together with the content itself.
            var matchData = _studyHomeApiController.isOrganizationLessonListResponse.lists
                .Select(list => new { List = list, Content = list.contens.FirstOrDefault(content => content.contentID == smallItemID) })
                .FirstOrDefault(x => x.Content != null);

            OrganizationLessonListResponse.LessonList lessonList = matchData?.List;
            OrganizationLessonListResponse.ContentList contentList = matchData?.Content;


            // lessonList is non-null whenever contentList is, so its title can be read here.
            if (contentList != null)
            {
                PlayData.Instance.SetPlayGameInfoEnvision(contentList);
                PlayData.Instance.unitName = lessonList.title;
                Debug.Log("タイトル" + PlayData.Instance.unitName);
            }

            if (lessonList != null)
            {
                PlayData.Instance.isOrganizationLessonLists = lessonList;
            }

            if (PlayData.Instance.IsPaidAccount)
            {
                AzureSpeechServiceManager.SetSetting();
            }

            // A backup whose ID matches no content stays on the study home instead of resuming.
            if (contentList == null)
            {
                PlayData.Instance.IsAITalkIntermediateReturnStart = false;
                _isInitLoad = true;
                yield break;
            }
            // Stores the content's characters and writes backup character data before loading the
            // AI talk scene; the resume flag is cleared so a later visit loads normally.
            PlayData.Instance.charaIdList = contentList.characterList;
            PlayData.Instance.WriteBackUpCharaData(PlayData.Instance.isAffiliationID, PlayData.Instance.isTeachingMaterialsID, PlayData.Instance.PlayGameInfo.smallItem.id, PlayData.Instance.m_playCharacterNameEn);
            SceneChanger.LoadScene(SceneChanger.Scene.EnvisionAITalk, SceneChanger.TransType.EnvisionTalkStart);
            PlayData.Instance.IsAITalkIntermediateReturnStart = false;
            yield break;
        }
        else
        {
            // Notices are handled once: the list is set to null after filtering, even when no
            // notice passed the filter.
            if (PlayData.Instance.accountLoginResponseData.notificationDataList is not null)
            {
                var news = ChangeNewsData();
                if (news.Count > 0)
                {
                    PopupManager.GetEnvision_NewsPopup(transform.parent).GetComponent<Envision_NewsController>().SetInfo(news);
                }
                PlayData.Instance.accountLoginResponseData.notificationDataList = null;
            }

            _isInitLoad = true;
        }
    }

    /// <summary>
    /// True whenever the login data has any affiliation list; the list's length is not checked.
    /// </summary>
    private bool IsMultipleTeachingMaterial()
    {
        var isMultiple = false;
        if (PlayData.Instance.accountLoginResponseData != null)
        {
            isMultiple = PlayData.Instance.accountLoginResponseData.affiliationList != null;
        }

        return isMultiple;
    }

    /// <summary>
    /// Back action: with affiliations it goes straight to the organization registration list,
    /// otherwise it asks for confirmation before resetting organization data and returning to the
    /// title.
    /// </summary>
    private void LessonTop()
    {
        if (IsMultipleTeachingMaterial())
        {
            SceneChanger.LoadScene(SceneChanger.Scene.OrganizationRegistList, SceneChanger.TransType.Loading);
            return;
        }
        
        var pop = PopupManager.GetEnvision_OkCancelSmallBluePopup(transform.parent).GetComponent<Envision_PopupController>();
        pop.DataRepair("タイトル画面に戻る", null, "タイトル画面に戻ります。" + Environment.NewLine + "よろしいですか？", () =>
        {
            PlayData.Instance.InitOrganization();
            SceneChanger.LoadScene(SceneChanger.Scene.Title, SceneChanger.TransType.Loading);
        }, () =>
        {
            pop.Release();
        }, "OK", "キャンセル");
    }

    /// <summary>
    /// マイページへの遷移
    /// </summary>
    public IEnumerator ChageMayPage()
    {
        // Opens my page directly: activates this object, then swaps the views only after the
        // fade-out finishes so the change stays hidden. Sprite index 0 marks the selected tab and
        // 1 the unselected one, as in ChangePage.
        gameObject.SetActive(true);
        FadeManager.FadeOut();
        while (FadeManager.IsFade()) yield return null;
        
        _lessonButton.GetComponent<Image>().sprite = _lessonSprites[1];
        _myPageButton.GetComponent<Image>().sprite = _myPageSprites[0];
        _sutdyHomeLessonController.gameObject.SetActive(false);
        _sutdyHomeMyPageController.gameObject.SetActive(true);
        _sutdyHomeMyPageController.ActiveTop();
        _isLesson = false;
        
        FadeManager.FadeIn();
        while (FadeManager.IsFade()) yield return null;
    }

    /// <summary>
    /// タブの切り替え
    /// </summary>
    private IEnumerator ChangePage()
    {
        FadeManager.FadeOut();
        while (FadeManager.IsFade()) yield return null;
        
        // Each flag is the opposite of its view's current state, so the call toggles; with lessons
        // shown, isLesson becomes false and isMyPage true.
        var isLesson = !_sutdyHomeLessonController.gameObject.activeSelf;
        var isMyPage = !_sutdyHomeMyPageController.gameObject.activeSelf;
        if (isMyPage)
        {
            // User info is refreshed only when switching to my page, while the screen is still
            // faded out.
            yield return _sutdyHomeMyPageController.GetUserInfo();
        }
        _lessonButton.GetComponent<Image>().sprite = isLesson ? _lessonSprites[0] : _lessonSprites[1];
        _myPageButton.GetComponent<Image>().sprite = isMyPage ? _myPageSprites[0] : _myPageSprites[1];
        _sutdyHomeLessonController.gameObject.SetActive(isLesson);
        _sutdyHomeMyPageController.gameObject.SetActive(isMyPage);
        // Runs in both directions, so my page always reopens at its top.
        _sutdyHomeMyPageController.ActiveTop();
        _isLesson = !_isLesson;
            
        FadeManager.FadeIn();
        while (FadeManager.IsFade()) yield return null;
    }

    /// <summary>
    /// お知らせデータに変換
    /// </summary>
    private List<News> ChangeNewsData()
    {
        List<News> news = new();
        foreach (var item in PlayData.Instance.accountLoginResponseData.notificationDataList)
        {
            if (PlayData.Instance.IsLoginAccountType.Equals(PlayData.LoginAccountType.None.ToString()))
            {
                if (item.GroupStudentNoticeFlg == 1)
                { //オフラインの方はGroupStudentNoticeFlgが1のものは表示しない。
                    continue;
                }
            }
            else
            {
                if (item.GroupStudentNoticeFlg != 1)
                { //アドレス登録の方はGroupStudentNoticeFlgが1のもののみ表示する。
                    continue;
                }
            }



            // A notice whose end time is earlier than the local current time is dropped; a notice
            // without an end time is kept.
            if (item.EndDataTime.HasValue)
            {
                var endDate = item.EndDataTime.Value;
                if (DateTime.Now > endDate)
                    continue;
            }

            News newsData = new News
            {
                newsType = item.Type,
                newsTitle = item.Title,
                newsText = item.Body,
                isNew = false
            };

            // DataTime must have a value here; the time is written zero-padded as year/month/day
            // hour:minute:second, so 9:05:03 becomes 09:05:03.
            var updateDate = item.DataTime.Value;
            var changeUpdateDate = $"{updateDate.Year:0000}/{updateDate.Month:00}/{updateDate.Day:00} {updateDate.Hour:00}:{updateDate.Minute:00}:{updateDate.Second:00}";
            newsData.updateDate = changeUpdateDate;
            news.Add(newsData);
        }

        return news;
    }
}
