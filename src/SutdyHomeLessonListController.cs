/*
 * Builds a scrolling list of lesson groups from a flat lesson response and animates the scroll
 * view to a chosen lesson. SetInfo clears the scroll content, walks the response and, through
 * CreateContentGroup, creates one StudyHomeLessonContentGroup per run of same-case items. A run is
 * cut into several groups at items that carry band text, and each such piece gets a band header
 * from CreateBandContent. The shared _siblingIndex and _number counters keep groups and headers in
 * order and number lessons across groups. Update then rebuilds the layout, plays scroll moves
 * requested by ChangeVerticalPosition, and sets the sticky category title from whichever band
 * header overlaps _baseCollider.
 */
using BestHTTP;
using BestHTTP.WebSocket;
using Cysharp.Threading.Tasks;
using Project.Common;
using static Project.Common.WebApiManager;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SutdyHomeLessonListController : MonoBehaviour
{
    [SerializeField] private StudyHomeLessonContentGroup _base;
    [SerializeField] private StudyHomeVariationList _variationList;
    [SerializeField] private Text _title;
    [SerializeField] private Text _subTitle;
    [SerializeField] private Transform[] _titles;
    [SerializeField] private Button _backBtn, _nextBtn;
    [SerializeField] private ScrollRect _scrollRect;
    [SerializeField] private RectTransform _categoryReview;
    [SerializeField] private Text _categoryTitle;
    [SerializeField] private BoxCollider2D _baseCollider, _reviewCollider, _preCollider;
    [SerializeField] private Image _reviewImage;
    [SerializeField] private Text _reviewText;
    [SerializeField] private Image _preImage;
    [SerializeField] private Text _preText;
    [SerializeField] private GameObject _cover;
    [SerializeField] private GameObject _buttonArea;
    [SerializeField] private GameObject _targetTitle;

    /// <summary>
    /// Groups in the order they were created; BackListContents and NextContents search them front
    /// to back.
    /// </summary>
    private List<StudyHomeLessonContentGroup> _contentGroups = new List<StudyHomeLessonContentGroup>();
    /// <summary>
    /// Duration in seconds of the scroll animation played in Update.
    /// </summary>
    private readonly float _moveTime = 0.15f;
    /// <summary>
    /// Scroll-view y position and height for general accounts; the organization pair below is used
    /// otherwise, both applied in SetInfo.
    /// </summary>
    private readonly float ScrollY_General = -210;
    private readonly float ScrollH_General = 1124;
    private readonly float ScrollY_Organization = -190;
    private readonly float ScrollH_Organization = 1033;

    /// <summary>
    /// Scratch list filled by SplitContentList and read by CreateContentGroup, which clears it
    /// after use so the next split starts from an empty list.
    /// </summary>
    private List<List<OrganizationLessonListResponse.ContentList>> _splitList = new List<List<OrganizationLessonListResponse.ContentList>>();

    /// <summary>
    /// Colliders of band headers, plus the top title's collider when it stays visible, checked each
    /// frame against _baseCollider.
    /// </summary>
    private List<BoxCollider2D> _bandColliderList = new List<BoxCollider2D>();

    private System.Action<string, List<OrganizationLessonListResponse.VariationContentList>, List<OrganizationLessonListResponse.MedalHistoryList>> _variationListOpen;
    public System.Action<string, List<OrganizationLessonListResponse.VariationContentList>, List<OrganizationLessonListResponse.MedalHistoryList>> VariationListOpenAction
    {
        set { _variationListOpen = value; }
    }

    private System.Action _back;
    public System.Action BackAction
    {
        set { _back = value; }
    }
    public bool Init;
    /// <summary>
    /// Running lesson number handed to each new group as its first number, starting at 1 in
    /// SetInfo.
    /// </summary>
    private int _number;

    private RectTransform _scrollRectTransform;
    private Vector2 _scrollSize;
    private float _targetPosY;
    /// <summary>
    /// Child index where the next group or band header is inserted; it starts at 1 so content goes
    /// below the top title.
    /// </summary>
    private int _siblingIndex;

    private bool _isMove;
    public bool IsMove
    {
        get { return _isMove; }
    }

    /// <summary>
    /// Set by ChangeVerticalPosition; Update only reads it while no move is running, so it takes
    /// effect after the animation ends.
    /// </summary>
    private bool _isReSize;
    private float _timer;
    private float _startVerticalPos;
    private float _targetVerticalPos;
    private float _reviewVerticalPos;
    private bool _isCalc;
    private bool _isReviewOnly;
    private bool _isGeneral;

    private void Update()
    {
        if (Init)
        {
            // On the first frame after SetInfo, forces the content to resize and rebuild, then
            // jumps to the top (1 is the top of a vertical ScrollRect) and skips the rest of this
            // frame.
            _scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutVertical();
            var pos = _scrollRectTransform.sizeDelta - _scrollSize;
            Init = false;
            _timer = 0;
            LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect.content.GetComponent<RectTransform>());
            _scrollRect.verticalNormalizedPosition = 1.0f;
            return;
        }
        if (_isMove)
        {
            // Moves linearly from start to target over _moveTime; the last frame can overshoot t
            // past 1, which Mathf.Lerp clamps to the target.
            _timer += Time.deltaTime;
            var buf = Mathf.Lerp(_startVerticalPos, _targetVerticalPos, _timer / _moveTime);
            _scrollRect.verticalNormalizedPosition = buf;
            if (_timer >= _moveTime)
            {
                _timer = 0;
                _isMove = false;
                _cover.SetActive(false);
            }
        }
        else if (_isReSize)
        {
            // Recomputes the target from _targetPosY with the current content height, since the
            // layout may have changed since the move was requested, and jumps straight there.
            var sizeDelta = (_scrollRect.transform as RectTransform).sizeDelta;
            _scrollRect.verticalNormalizedPosition = 1.0f - Mathf.Abs(_targetPosY / (_scrollRect.content.sizeDelta.y - sizeDelta.y));
            _targetVerticalPos = 1.0f - Mathf.Abs(_targetPosY / (_scrollRect.content.sizeDelta.y - sizeDelta.y));
            _startVerticalPos = _scrollRect.verticalNormalizedPosition;
            _isReSize = false;
        }


        if (_bandColliderList.Count == 0)
        {
            return;
        }

        // Every overlapping header writes the title in list order, so the last one that overlaps
        // decides the text.
        foreach (var bandCollider in _bandColliderList)
        {
            if (_baseCollider.bounds.Intersects(bandCollider.bounds))
            {
                _categoryTitle.text = bandCollider.GetComponentInChildren<Text>().text;
            }
        }
    }

    /// <summary>
    /// Coroutine that rebuilds the whole list; it yields while destroying old children and while
    /// each group fills itself, so callers must run it with StartCoroutine.
    /// </summary>
    public IEnumerator SetInfo(string title, string subTitle, List<OrganizationLessonListResponse.ContentList> contentLists, List<OrganizationLessonListResponse.MedalHistoryList> medalhist, bool isContinue)
    {
        _scrollRectTransform = _scrollRect.transform as RectTransform;
        _scrollSize = _scrollRectTransform.sizeDelta;
        _title.text = title;
        _subTitle.text = subTitle;
        // General accounts are those whose login type string equals the enum name None; they get a
        // larger scroll area and no title or button rows.
        _isGeneral = PlayData.Instance.IsLoginAccountType.Equals(PlayData.LoginAccountType.None.ToString());

        _backBtn.onClick.RemoveAllListeners();
        _backBtn.onClick.AddListener(() => _back?.Invoke());
        // Leaving also drops the band colliders so Update stops matching headers that are about to
        // be destroyed.
        _backBtn.onClick.AddListener(() => _bandColliderList.Clear());
        _nextBtn.onClick.RemoveAllListeners();
        _nextBtn.onClick.AddListener(() => NextContents());

        _contentGroups.Clear();
        // Keeps only the fixed title transforms; every other child from an earlier call is
        // destroyed.
        foreach (Transform trans in _scrollRect.content)
        {
            if (!_titles.Any(x => x == trans))
            {
                DestroyObject(trans.gameObject);
            }
        }
        // Waits one frame because destroyed objects stay in the hierarchy until the frame ends and
        // would shift sibling indexes.
        yield return null;
        _titles[0].transform.SetAsFirstSibling();
        _titles[0].gameObject.SetActive(true);
        _titles[1].gameObject.SetActive(false);
        _siblingIndex = 1;
        _number = 1;

        var bef = 0;
        var oldCase = 0;
        var contentStr = "コンテンツリスト：";
        for (int i = 0; i < contentLists.Count; i++)
        {
            // A group starts only when both id and case differ from the item that started the
            // previous group. For example, (case 10,id 1),(10,2),(20,3) starts groups at the first
            // and third items, and CreateContentGroup collects the second into the first group.
            if (bef != contentLists[i].contentID && oldCase != contentLists[i].contentCase)
            {
                yield return CreateContentGroup((OrganizationLessonListResponse.ContentCase)contentLists[i].contentCase, contentLists[i].contentID, contentLists, medalhist);
                bef = contentLists[i].contentID;
                oldCase = contentLists[i].contentCase;
            }
            contentStr += string.Format("\n[{0}] : {1} : {2}", i, (OrganizationLessonListResponse.ContentCase)contentLists[i].contentCase, contentLists[i].contentID);
        }
        Debug.Log(contentStr);
        // CreateBandContent hides the top title when a band header lands right under it; the
        // hidden title is then moved to the end, otherwise it acts as a band for the sticky title.
        if (!_titles[0].gameObject.activeSelf)
        {
            _titles[0].transform.SetAsLastSibling();
        }
        else
        {
            _bandColliderList.Add(_titles[0].GetComponent<BoxCollider2D>());
            _categoryTitle.text = "";
        }

        var rect = _scrollRect.GetComponent<RectTransform>();
        if (rect != null)
        {
            var pos = rect.anchoredPosition;
            var size = rect.sizeDelta;
            pos.y = _isGeneral ? ScrollY_General : ScrollY_Organization;
            size.y = _isGeneral ? ScrollH_General : ScrollH_Organization;
            rect.anchoredPosition = pos;
            rect.sizeDelta = size;
        }

        // In the organization branch the _targetTitle template itself is shown, although it is
        // also cloned as band headers.
        if (_isGeneral)
        {
            _titles[0].gameObject.SetActive(false);
            _buttonArea.SetActive(false);
            _targetTitle.SetActive(false);
        }
        else
        {
            _buttonArea.SetActive(true);
            _targetTitle.SetActive(true);
        }

        // When returning to the list, scrolls to the last played item if isPageTopORG is set,
        // otherwise to the position NextContents finds.
        if (isContinue)
        {
            if (PlayData.Instance.isPageTopORG)
            {
                BackListContents();
            }
            else
            {
                NextContents();
            }
        }

        // Init makes the next Update rebuild the layout and reset to the top, so a move requested
        // just above starts animating only after that frame.
        _scrollRect.verticalNormalizedPosition = 0;
        _isCalc = true;
        Init = true;
        _timer = 1;
    }

    /// <summary>
    /// Collects the items of one case, starting at the item with contentID and stopping at the
    /// first item of another case after it; same-case items before the id are skipped.
    /// </summary>
    private IEnumerator CreateContentGroup(OrganizationLessonListResponse.ContentCase contentCase, int contentID, List<OrganizationLessonListResponse.ContentList> contentLists, List<OrganizationLessonListResponse.MedalHistoryList> medalhist)
    {
        List<OrganizationLessonListResponse.ContentList> contents = new List<OrganizationLessonListResponse.ContentList>();
        var isStart = false;
        foreach (var content in contentLists)
        {
            if (content.contentCase == (int)contentCase)
            {
                if (content.contentID == contentID)
                {
                    isStart = true;
                }
                if (isStart)
                {
                    contents.Add(content);
                }
            }
            else
            {
                if (isStart)
                {
                    break;
                }
            }
        }

        if (contents.Count == 0)
        {
            yield break;
        }

        // Indexes within contents of items with band text, e.g. [0,3,5] when items 0, 3 and 5
        // carry a band.
        var keyvaluelist = contents.Select((p, i) => new { bandContent = p.bandContents, Index = i })
                            .Where(x => !string.IsNullOrEmpty(x.bandContent))
                            .Select(x => x.Index).ToList();

        if (keyvaluelist.Count != 0) Debug.Log(string.Format("コンテンツ : {0} 帯内容が入っているインデックス : {1}", contentCase, string.Join(",", keyvaluelist)));

        // Splitting is needed when there are two or more bands or one band after the first item; a
        // single band at index 0 just heads one group.
        var isSplitContents = false;
        if (keyvaluelist.Count > 1)
        {
            isSplitContents = true;
        }
        else if (keyvaluelist.Count == 1 && keyvaluelist[0] > 0)
        {
            isSplitContents = true;
        }

        if (isSplitContents)
        {
            SplitContentList(contentCase, contents, keyvaluelist);
            foreach (var content in _splitList)
            {
                var groupBase = Instantiate<StudyHomeLessonContentGroup>(_base, _scrollRect.content);
                // Each group takes the current insertion index; the band header added next is
                // placed just above it.
                groupBase.transform.SetSiblingIndex(_siblingIndex);
                groupBase.gameObject.SetActive(true);
                yield return groupBase.SetInfo(content, medalhist, _variationListOpen, _number);
                if (contentCase == OrganizationLessonListResponse.ContentCase.PRACTICE || contentCase == OrganizationLessonListResponse.ContentCase.ROLEPLAYING || contentCase == OrganizationLessonListResponse.ContentCase.WORDLEARNING)
                {
                    List<OrganizationLessonListResponse.ContentList> sameList = new List<OrganizationLessonListResponse.ContentList>();
                    // For practice, roleplaying and word learning, items sharing a contentID count as
                    // one lesson, as StudyHomeLessonContentGroup shows them. This applies only when
                    // the first item's case is 620, 612 or 722; otherwise nothing is added.
                    if (content[0].contentCase == 620 || content[0].contentCase == 612 || content[0].contentCase == 722)
                    {
                        for (var i = 0; i < content.Count; i++)
                        {
                            if (!sameList.Any(x => x.contentID == content[i].contentID))
                            {
                                sameList.Add(content[i]);
                            }
                        }
                    }
                    var newCount = sameList.Count;
                    _number += sameList.Count;
                }
                else
                {
                    // All other cases advance the lesson number by item count, e.g. from 1 to 5
                    // after four items.
                    _number += content.Count;
                }
                _contentGroups.Add(groupBase);
                _siblingIndex++;
                // Trace: with _siblingIndex 3 the group goes to 3, the counter becomes 4, the
                // header is inserted at 3 above the group, and the counter ends at 5.
                yield return CreateBandContent(contentCase, content);
            }
            if (_splitList.Count > 0)
            {
                _splitList.Clear();
            }
        }
        else
        {
            var groupBase = Instantiate<StudyHomeLessonContentGroup>(_base, _scrollRect.content);
            groupBase.transform.SetSiblingIndex(_siblingIndex);
            groupBase.gameObject.SetActive(true);
            yield return groupBase.SetInfo(contents, medalhist, _variationListOpen, _number);
            if (contentCase == OrganizationLessonListResponse.ContentCase.PRACTICE || contentCase == OrganizationLessonListResponse.ContentCase.ROLEPLAYING || contentCase == OrganizationLessonListResponse.ContentCase.WORDLEARNING)
            {
                List<OrganizationLessonListResponse.ContentList> sameList = new List<OrganizationLessonListResponse.ContentList>();
                if (contents[0].contentCase == 620 || contents[0].contentCase == 612 || contents[0].contentCase == 722)
                {
                    for (var i = 0; i < contents.Count; i++)
                    {
                        if (!sameList.Any(x => x.contentID == contents[i].contentID))
                        {
                            sameList.Add(contents[i]);
                        }
                    }
                }
                var newCount = sameList.Count;
                _number += sameList.Count;
            }
            else
            {
                _number += contents.Count;
            }
            _contentGroups.Add(groupBase);
            _siblingIndex++;
            yield return CreateBandContent(contentCase, contents);
        }
    }

    /// <summary>
    /// Finds the first group that reports a position for the last played item id; -1 from
    /// GetNextPos means no match and nothing moves.
    /// </summary>
    private void BackListContents()
    {
        var pos = -1f;
        var index = 0;
        for (index = 0; index < _contentGroups.Count; index++)
        {
            pos = _contentGroups[index].GetNextPos(PlayData.Instance.PlayGameInfo.smallItem.id);
            if (pos != -1)
            {
                break;
            }
        }
        if (pos == -1)
        {
            return;
        }
        _isMove = true;
        ChangeVerticalPosition(_contentGroups[index].transform as RectTransform, pos);
    }

    private void NextContents()
    {
        var pos = -1f;
        var index = 0;
        for (index = 0; index < _contentGroups.Count; index++)
        {
            // Same search as BackListContents but passes 0 instead of an item id.
            pos = _contentGroups[index].GetNextPos(0);
            if (pos != -1)
            {
                break;
            }
        }
        if (pos == -1)
        {
            return;
        }
        _isMove = true;
        ChangeVerticalPosition(_contentGroups[index].transform as RectTransform, pos);
    }

    /// <summary>
    /// Converts a position inside a group into a normalized scroll target and starts the move from
    /// the current scroll position.
    /// </summary>
    private void ChangeVerticalPosition(RectTransform rect, float pos)
    {
        _scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        // Target y is the group's y inside the content minus the offset within the group, e.g.
        // -800 + (-200 * -1) = -600.
        _targetPosY = rect.anchoredPosition.y + (pos * -1);
        _isReSize = true;
        if (_isMove)
        {
            _cover.SetActive(true);
            _timer = 0;
        }
        var sizeDelta = _scrollRectTransform.sizeDelta;
        // Normalized value counts down from the top: content 3000 high, viewport 1000 and target
        // -600 give 1 - 600/2000 = 0.7.
        _targetVerticalPos = 1.0f - Mathf.Abs(_targetPosY / (_scrollRect.content.sizeDelta.y - sizeDelta.y));
        _startVerticalPos = _scrollRect.verticalNormalizedPosition;
    }

    /// <summary>
    /// Same conversion as ChangeVerticalPosition, applied to the review collider's y.
    /// </summary>
    private float GetReviewPos()
    {
        var rect = _reviewCollider.transform as RectTransform;
        var sizeDelta = (_scrollRect.transform as RectTransform).sizeDelta;
        var pos = rect.anchoredPosition.y;
        return 1.0f - Mathf.Abs(pos / (_scrollRect.content.sizeDelta.y - sizeDelta.y));
    }

    /// <summary>
    /// Adds at most one header per list, using the first item with band text.
    /// </summary>
    private IEnumerator CreateBandContent(OrganizationLessonListResponse.ContentCase contentCase, List<OrganizationLessonListResponse.ContentList> contentLists)
    {
        if(!contentLists.Any(x => !string.IsNullOrEmpty(x.bandContents)))
        {
            yield break;
        }
        var temp = contentLists.FirstOrDefault(x => !string.IsNullOrEmpty(x.bandContents));
        var content = Instantiate(_targetTitle, _scrollRect.content);
        // Placed at _siblingIndex - 1, which is the index just taken by the group, so the header
        // sits directly above it.
        content.transform.SetSiblingIndex(_siblingIndex - 1);
        content.gameObject.SetActive(true);
        content.GetComponentInChildren<Text>().text = temp.bandContents;
        _bandColliderList.Add(content.GetComponent<BoxCollider2D>());
        // Index 1 means the header is directly below the top title, so the top title is hidden.
        if (content.transform.GetSiblingIndex() == 1 && _titles[0].gameObject.activeSelf)
        {
            _titles[0].gameObject.SetActive(false);
        }
        _siblingIndex++;
        yield break;
    }

    /// <summary>
    /// Cuts contentList at the band indexes, which come in ascending order, each piece starting at
    /// a band item; when the first band is not at 0, a leading piece without a band comes first.
    /// </summary>
    private void SplitContentList(OrganizationLessonListResponse.ContentCase contentCase, List<OrganizationLessonListResponse.ContentList> contentList, List<int> bandIndex)
    {
        var bef = 0;
        var
            sp = 0;
        for (int i = 0; i < bandIndex.Count; i++)
        {
            // Branches trace as follows: bands [0,3,5] over 8 items give lengths 3, 2 and 3 via
            // the first, third and last branches, and bands [2,5] give 2 and 3 via the second
            // branch, with the tail added below.
            if (bandIndex[i] == 0 && bandIndex.Count > 1)
            {
                sp = bandIndex[i + 1];
            }
            else if (bandIndex.Count == 1 || bandIndex[0] != 0)
            {
                sp = bandIndex[i] - bef;
            }
            else if (i + 1 < bandIndex.Count)
            {
                sp = bandIndex[i + 1] - bandIndex[i];
            }
            else
            {
                sp = contentList.Count - bandIndex[i];
            }
            var splitPart = contentList.GetRange(bef, sp);
            _splitList.Add(splitPart);
            bef = bef + sp;
        }
        // The tail after the last band is added only when the first band is not at 0; [2,5] over 8
        // items gets a third piece of 8 - 5 = 3 items. The count check relies on _splitList being
        // empty on entry.
        if (bandIndex[0] != 0 && _splitList.Count != bandIndex.Count + 1)
        {
            sp = contentList.Count - bandIndex[bandIndex.Count - 1];
            var splitPart = contentList.GetRange(bef, sp);
            _splitList.Add(splitPart);
        }
    }
}
