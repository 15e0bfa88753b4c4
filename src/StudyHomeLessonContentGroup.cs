/*
 * Builds one lesson group section: the first content's case sets the group's icon, label and which
 * name object shows, then one row is filled per content. The prefab row is reused for the first
 * content and cloned for the rest, and rows are filled one after another as coroutines. After all
 * rows are set, the section height is fitted to its content on the next frame. GetNextPos uses the
 * stored rows to find a scroll offset for a given content or for the next one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Project.Common;
using static Project.Common.WebApiManager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// StudyHome.StduyHomeLessonScene.LessonList.LessonBg.LessonScroll.Content下の〇年生になった！などの一区切りのコンテンツ群
/// </summary>
public class StudyHomeLessonContentGroup : MonoBehaviour
{
    [SerializeField]
    private StudyHomeLessonListContent _baseContent;

    [SerializeField]
    private Image _icon;

    [SerializeField]
    private Text _itemText;

    [SerializeField]
    private Sprite[] _iconSprites;

    [SerializeField]
    private GameObject[] _names;

    [SerializeField]
    private RectTransform _root;

    [SerializeField]
    private RectTransform _contentRoot;

    [SerializeField]
    private VerticalLayoutGroup _verticalLayoutGroup;

    /// <summary>
    /// Rows in display order; a row's index is the position GetNextPos uses to compute its offset.
    /// </summary>
    private List<StudyHomeLessonListContent> _contentList = new List<StudyHomeLessonListContent>();

    /// <summary>
    /// レッスン情報の設定
    /// </summary>
    /// <param name="onVariation">選択時、バリエーションなら処理を通す</param>
    public IEnumerator SetInfo(List<OrganizationLessonListResponse.ContentList> contentLists, List<OrganizationLessonListResponse.MedalHistoryList> medalhist , System.Action<string,List<OrganizationLessonListResponse.VariationContentList>, List<OrganizationLessonListResponse.MedalHistoryList>> onVariation, int number)
    {
        _contentList.Clear();
        // Only the first content's case decides icon, label and name objects, so contentLists must
        // hold at least one item.
        ChangeIcon(contentLists[0].contentCase);
        ChangeName(contentLists[0].contentCase);
        #region ENVISION用コンテンツ
        _names[0].SetActive(contentLists[0].contentCase != 619);    //ENVISION以外のコンテンツ名 
        _names[1].SetActive(contentLists[0].contentCase == 619);    //ENVISIONのコンテンツ名 (バリエーション以外)
        #endregion

        Debug.Log("コンテンツのID：" + contentLists[0].contentCase);
        List<OrganizationLessonListResponse.ContentList> checkedContentLists = new List<OrganizationLessonListResponse.ContentList>();
        // For these three cases duplicate content IDs collapse to their first occurrence; other
        // cases keep every entry, duplicates included.
        if (contentLists[0].contentCase is 620 or 612 or 722)
        {
            for (int i = 0; i < contentLists.Count; i++)
            {
                if (!checkedContentLists.Any(x => x.contentID == contentLists[i].contentID))
                {
                    checkedContentLists.Add(contentLists[i]);
                }
            }
        }
        List<OrganizationLessonListResponse.ContentList> contentList = contentLists[0].contentCase is 620 or 612 or 722 ? checkedContentLists : contentLists;

        for (var i = 0; i < contentList.Count; i++)
        {
            // Row 0 reuses _baseContent itself; every later row is a clone placed under
            // _contentRoot.
            var content = i > 0 ? Instantiate(_baseContent,_contentRoot) : _baseContent;
            _contentList.Add(content);

            // Marks the row matching the content being continued; a continuationContentsId of 0
            // marks none.
            var isPuroTousouNokori = false;
            if (PlayData.Instance.continuationContentsId > 0)
            {
                isPuroTousouNokori = PlayData.Instance.continuationContentsId == contentList[i].contentID;
            }

            // Numbering continues from the group's start: with number 10, rows get 10, 11 and 12.
            contentList[i].contentNo = number + i;

            // Cleared state is checked against the full list, so a deduplicated content counts as
            // cleared if any entry with its ID has clearCnt above 0.
            yield return content.SetInfo(contentList[i],medalhist, i,
                (title, id, medal) =>
                {
                    onVariation?.Invoke(title,id, medal);
                }, isPuroTousouNokori, contentLists.Where(x => x.contentID == contentList[i].contentID).Any(x => x.clearCnt > 0));
        }
        // Started separately so the size is measured a frame after all rows are filled.
        StartCoroutine(ChangeSize());
    }

    /// <summary>
    /// Keeps the first entry for each content ID, in the order the IDs first appear.
    /// </summary>
    private List<OrganizationLessonListResponse.ContentList> GetContentLists(List<OrganizationLessonListResponse.ContentList> contentLists)
    {
        var grouped = contentLists.GroupBy(x => x.contentID);

        var viewContents = new List<OrganizationLessonListResponse.ContentList>();
        foreach (var content in contentLists.GroupBy(x => x.contentID))
        {
            var res = content.FirstOrDefault();
            viewContents.Add(res);
        }

        return viewContents;
    }

    private void ChangeIcon(int contentCase)
    {
        // Unlisted cases fall back to sprite 0; the switch needs at least five sprites.
        var sprite = ((OrganizationLessonListResponse.ContentCase)contentCase) switch
        {
            OrganizationLessonListResponse.ContentCase.AITALK => _iconSprites[3],
            OrganizationLessonListResponse.ContentCase.LIGHTNING => _iconSprites[0],
            OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE => _iconSprites[1],
            OrganizationLessonListResponse.ContentCase.ROLEPLAYING => _iconSprites[2],
            OrganizationLessonListResponse.ContentCase.VARIATION => _iconSprites[4],
            OrganizationLessonListResponse.ContentCase.PRACTICE => _iconSprites[2],
            OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE => _iconSprites[0],
            _ => _iconSprites[0]
        };

        _icon.sprite = sprite;
    }

    private void ChangeName(int contentCase)
    {
        // Unlisted cases leave the label empty.
        var text = ((OrganizationLessonListResponse.ContentCase)contentCase) switch
        {
            OrganizationLessonListResponse.ContentCase.AITALK => "AI Conversation",
            OrganizationLessonListResponse.ContentCase.LIGHTNING => "Vocabulary",
            OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE => "Grammar",
            OrganizationLessonListResponse.ContentCase.ROLEPLAYING => "ROLEPLAYING",
            OrganizationLessonListResponse.ContentCase.VARIATION => "Variation",
            OrganizationLessonListResponse.ContentCase.PRACTICE => "Practice",

            OrganizationLessonListResponse.ContentCase.WORDLEARNING => "Vocabulary",
            OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE => "PICTURE MATCH",
            _ => ""
        };

        _itemText.text = $"{text}";
    }

    private IEnumerator ChangeSize()
    {
        // Waits one frame so the layout has sized _contentRoot before it is read.
        yield return null;

        var nextPos = Mathf.Abs(_contentRoot.anchoredPosition.y);
        nextPos += _contentRoot.sizeDelta.y;
        var sizeDelta = _root.sizeDelta;
        // Height is the content's offset plus its height plus 16; an offset of -60 and a height of
        // 400 give 476.
        sizeDelta.y = nextPos + 16;
        _root.sizeDelta = sizeDelta;
    }

    /// <summary>
    /// contentsId 0 looks for the first row that reports IsNext, while any other value looks for
    /// that content ID; -1 means no row matched.
    /// </summary>
    public float GetNextPos(int contentsId = 0)
    {
        for (int i = 0;  i < _contentList.Count; i++)
        {
            if (contentsId == 0
                ? _contentList[i].IsNext()
                : _contentList[i].GetContentsId == contentsId)
            {
                var height = _contentList[i].GetHeight();

                // Every row is taken to have this row's height: row i sits i heights and i
                // spacings below the content offset, less 140; offset 60, height 200, spacing 10
                // and i 2 give 60 + 400 + 20 - 140 = 340.
                return Mathf.Abs(_contentRoot.anchoredPosition.y) + (height * i) + (_verticalLayoutGroup.spacing * i) - 140;
            }
        }

        return -1;
    }
}
