/*
 * Shows a tutorial as horizontally swiped pages, with page-indicator toggles, a next-page button,
 * and an OK button on the last page. SetTutorialInfo picks the TutorialInfo matching a
 * SlideContents value and calls Init, which measures the popup and builds one page per sprite.
 * Each frame, Update runs a small state machine. A pointer-down on a page starts tracking, a
 * mostly horizontal drag moves to SwipeStart and then Swiping, where the content follows the
 * finger. A long enough drag or a release hands over to Auto, which glides the content to the
 * target page and settles in Stay. Mouse and touch input are read through one shared helper.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Envision_TutorialPopup : Envision_PopupController
{
    /// <summary>
    /// Maximum distance the content moves per frame during Auto, so the glide speed depends on the
    /// frame rate.
    /// </summary>
    [SerializeField] private float m_slideSpeedMax = 1f;
    /// <summary>
    /// Half-width, in degrees, of the accepted drag direction around horizontal. The default of 45
    /// accepts drags whose angle from vertical lies strictly between 45 and 135.
    /// </summary>
    [SerializeField, Range(0f, 90f)] private float m_sideScrollAngle = 45f;
    /// <summary>
    /// Minimum horizontal drag, measured from the pointer-down point, before a swipe can start.
    /// </summary>
    [SerializeField] private float m_slideJudgeDis = 10f;
    [SerializeField] private float m_slideDisableDis = 100f;
    /// <summary>
    /// Fraction of the page width that a held drag must exceed to switch pages. With a 600-wide
    /// page and 0.3, the drag must pass 180.
    /// </summary>
    [SerializeField, Range(0.01f, 1f)] private float m_slidePageDisRate = 0.3f;

    [SerializeField] private RectTransform m_sideContent = default;
    [SerializeField] private GameObject m_slide = default;

    [SerializeField] private Button m_PageSlideButton = default;
    [SerializeField] private CreateTutorialImageAsset m_imageAssets = default;
    [SerializeField] private Transform m_pageToggles = default;

    [System.Serializable]
    public enum SlideContents
    {
        LoginGuid,           //操作説明カテゴリで使用
        Vocabulary,          //単語
        Grammar,             //文法
        Practice,            //練習
        Variation,           //応用
        AIConversation       //会話直前確認フォルダで使用
    }
    private enum SlideStatus
    {
        Stay,
        SwipeStart,     // スワイプ判定中
        Swiping,
        Auto
    }

    /// <summary>
    /// Set by the pointer-down trigger on a page and cleared when a swipe hands over to Auto. Touch
    /// tracking and swipe detection run only while it is true.
    /// </summary>
    private bool m_slideTouch = false;
    private int m_page = 0;
    /// <summary>
    /// Replaced by the sprite count in SetPageSlide.
    /// </summary>
    private int m_pageMax = 4;

    private Vector2 m_touchPos = Vector2.zero;
    private Vector2 m_touchBefPos = Vector2.zero;
    private Vector2 m_touchFirstPos = Vector2.zero;
    private Vector2 m_pageViewSize = Vector2.zero;      // 1ページ（スクロールビュー）のサイズ
    private Vector2 m_purposePos = Vector2.zero;        // スクロールの目的のポジション
    private Vector2 m_contentFirstPos = Vector2.zero;   // スライド移動開始時のコンテンツの位置
    private float m_popupWidth = 0.0f;
    private float m_contentSwipeDis = 0f;
    /// <summary>
    /// One ScrollRect per page. The current page's ScrollRect is disabled while swiping so it does
    /// not also take the drag.
    /// </summary>
    private ScrollRect[] m_scrollers = new ScrollRect[1];

    private SlideStatus m_slideStatus = SlideStatus.Stay;

    /// <summary>
    /// Rows follow the SlideContents order, so (int)slideContents selects the row and the page
    /// index selects the column. The LoginGuid row is empty.
    /// </summary>
    private string[,] m_assetPath = new string[,]
    {
        {"", "", "", "" }, //空けてます
        { "Vocabulary_slide-01", "Vocabulary_slide-02", "", "", },
        { "Grammar_slide-01", "Grammar_slide-02", "", "", }  ,
        { "Practice_slide-01", "Practice_slide-02", "Practice_slide-03", ""  }    ,
        { "Variation_slide-01", "Variation_slide-02", "Variation_slide-03", "Variation_slide-04" }  ,
        { "AI-Conversation_slide-01", "AI-Conversation_slide-02", "AI-Conversation_slide-03", "AI-Conversation_slide-04" }
    };

    private TutorialInfo m_tutorialInfo;

    public override void Start()
    {
        base.Start();
    }

    private void Init()
    {
        // The popup width is read before SetPageSlide because the page images are scaled to it.
        m_popupWidth = transform.Find("popup").GetComponent<RectTransform>().sizeDelta.x;
        SetPageSlide();

        // Advances one page. PrepareSideScroll clamps the index, so on the last page the target
        // does not change.
        m_PageSlideButton.onClick.AddListener(() => PrepareSideScroll(m_page + 1));
        if (m_okButton != null)
        {
            // Stays hidden until ControlSideScroll settles on the last page.
            m_okButton.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        UpdateSlideMove();
    }

    /// <summary>
    /// スライド移動更新
    /// </summary>
    private void UpdateSlideMove()
    {
        if (m_sideContent == null)
        {
            return;
        }

        // タッチの状態更新
        CheckSwipePos();

        // 横移動かする判定の確定
        CheckSwipeAngle();

        // 横移動中の場合の自動操作する設定。スライド移動処理の直前で。
        PrepareInputScroll();


        // Because PrepareInputScroll runs just before this switch, a swipe detected this frame is
        // already Swiping here and moves the content in the same frame.
        switch (m_slideStatus)
        {
            case SlideStatus.Auto:

                ControlSideScroll();

                break;

            case SlideStatus.Swiping:

                InputSideScroll();

                CheckSwipeToNextPage();

                break;
        }
    }

    private void CheckSwipePos()
    {
        if (!m_slideTouch)
        {
            return;
        }

        // On the press frame both positions are equal, so the first per-frame delta is zero. While
        // the pointer is held, m_touchBefPos keeps the previous frame's position.
        if (GetPushDown())
        {
            // 最初のタッチの位置を記憶
            m_touchPos = GetPushPos();
            m_touchBefPos = GetPushPos();
        }
        else if (GetPush())
        {
            // タッチ中
            m_touchBefPos = m_touchPos;
            m_touchPos = GetPushPos();
        }
    }

    /// <summary>
    /// 画面を横移動するかどうか判定する
    /// </summary>
    private void CheckSwipeAngle()
    {
        if (!m_slideTouch)
        {
            return;
        }

        // スワイプの現在地と開始地から判定
        Vector2 touchDistance = m_touchPos - m_touchFirstPos;

        // スワイプ角度を計算
        float angle = Mathf.Atan2(touchDistance.x, touchDistance.y) * Mathf.Rad2Deg;

        // Atan2 takes x first, so the angle is measured from the vertical axis and a pure
        // horizontal drag gives ±90. Example: a drag of (30, 10) gives about 72 degrees with |x| =
        // 30 > 10, so with the defaults it becomes SwipeStart. A drag can interrupt an Auto glide
        // this way, but an ongoing Swiping state is not reset.
        if (touchDistance.magnitude > 0.0f
            && Mathf.Abs(touchDistance.x) > m_slideJudgeDis
            && Mathf.Abs(angle) > 90f - m_sideScrollAngle
            && Mathf.Abs(angle) < 90f + m_sideScrollAngle
            && m_slideStatus != SlideStatus.Swiping)
        {
            // 横移動方向になっていたらフラグ立てる
            m_slideStatus = SlideStatus.SwipeStart;
        }
    }

    /// <summary>
    /// スライドページの初期値を設定
    /// </summary>
    private void SetPageSlide()
    {
        if (m_sideContent == null)
        {
            return;
        }

        // 位置、大きさ確定
        var grid = m_sideContent.GetComponent<GridLayoutGroup>();
        // Each page cell is made exactly the size of the parent viewport, which PrepareSideScroll
        // relies on when it places pages at multiples of the width.
        m_pageViewSize.x = m_sideContent.transform.parent.GetComponent<RectTransform>().rect.width;
        m_pageViewSize.y = m_sideContent.transform.parent.GetComponent<RectTransform>().rect.height;
        m_pageMax = m_tutorialInfo.pageSprites.Length;
        grid.cellSize = m_pageViewSize;
        grid.constraintCount = m_pageMax;

        // One trigger entry is shared by every page. A pointer-down on any page starts tracking
        // and records the start point that CheckSwipeAngle measures from.
        var slideTouchEnter = new EventTrigger.Entry();
        slideTouchEnter.eventID = EventTriggerType.PointerDown;
        slideTouchEnter.callback.AddListener(_ =>
        {
            m_slideTouch = true;
            m_touchFirstPos = GetPushPos();
        });

        // Every toggle except the first is destroyed so the first can serve as the template. It is
        // then cloned until there is one toggle per page.
        if (m_pageToggles.childCount > 1)
        {
            for (int i = 1; i < m_pageToggles.childCount; i++)
            {
                if (m_pageToggles.GetChild(i).gameObject != null)
                {
                    Destroy(m_pageToggles.GetChild(i).gameObject);
                }
            }
        }
        // 複数ページ対応のため、画像の枚数分トグルを作る
        GameObject togLog = m_pageToggles.GetChild(0).gameObject;
        for (int i = 1; i < m_pageMax; i++)
        {
            Instantiate(togLog, m_pageToggles);
        }

        // 横スライドページ数分のオブジェクトを作る
        m_scrollers = new ScrollRect[m_pageMax];
        for (int i = 0; i < m_pageMax; i++)
        {
            // Each page is a clone of m_slide that must carry an EventTrigger and a ScrollRect
            // whose content's first child holds an Image.
            var scroller = Instantiate(m_slide, m_sideContent).GetComponent<EventTrigger>();
            scroller.triggers.Add(slideTouchEnter);
            m_scrollers[i] = scroller.transform.GetComponent<ScrollRect>();
            if (m_scrollers[i].content.childCount > 0)
            {
                // 画像をセットする
                var image = m_scrollers[i].content.GetChild(0).GetComponent<Image>();
                // The TutorialInfo sprite is the fallback. A texture found under the asset-path
                // name replaces it, cropped to the left 622 pixels at full height with a centered
                // pivot.
                image.sprite = m_tutorialInfo.pageSprites[i];
                Texture2D texture = (Texture2D)Project.Common.DataManager.Instance.GetTutorialTexure(m_assetPath[(int)m_tutorialInfo.slideContents, i]);
                if (texture != null)
                {
                    image.sprite = Sprite.Create(texture, new Rect(0, 0, 622, texture.height), new Vector2(0.5f, 0.5f));
                }
                image.SetNativeSize();
                //画像の横幅を、m_popupWidth（ポップアップ枠の横幅）に合わせる。
                if (image.rectTransform.sizeDelta.x < m_popupWidth)
                {
                    Vector2 sizeDelta = image.rectTransform.sizeDelta;
                    // Scaling is uniform and only upward. Example: a 500-wide image in a 622-wide
                    // popup is multiplied by 1.244 on both axes, while wider images keep their
                    // native size.
                    image.rectTransform.sizeDelta = sizeDelta * (m_popupWidth / sizeDelta.x);
                }
            }
        }

        // 先頭ページへ移動
        PrepareSideScroll(0);
    }

    /// <summary>
    /// 後の移動処理に使う情報を取る
    /// </summary>
    private void PrepareInputScroll()
    {
        if (m_slideStatus != SlideStatus.SwipeStart)
        {
            return;
        }

        // Resets the accumulated drag and remembers where the content was, so InputSideScroll can
        // place it at the start position plus the drag.
        m_contentSwipeDis = 0.0f;
        m_contentFirstPos = m_sideContent.anchoredPosition;
        m_scrollers[m_page].enabled = false;

        // 移動中にうつる
        m_slideStatus = SlideStatus.Swiping;
    }

    /// <summary>
    /// ページ振るのに関わる情報を集計
    /// </summary>
    private void InputSideScroll()
    {
        if (m_slideStatus != SlideStatus.Swiping)
        {
            return;
        }

        // スライド距離
        m_contentSwipeDis += (m_touchPos - m_touchBefPos).x;
        if ((m_page == 0 && m_contentSwipeDis > 0f) || (m_page == m_pageMax - 1 && m_contentSwipeDis < 0f))
        {
            // 先頭または最終ページでスワイプした場所に移動しない
            m_contentSwipeDis = 0f;
        }
        Vector2 newPos = new Vector2(m_contentSwipeDis + m_contentFirstPos.x, m_contentFirstPos.y);
        m_sideContent.anchoredPosition = newPos;
    }

    /// <summary>
    /// ページ移動を切り替えるかどうか判定する
    /// </summary>
    private void CheckSwipeToNextPage()
    {
        if (m_slideStatus != SlideStatus.Swiping)
        {
            return;
        }

        // GetPush turns false once the finger or mouse button is released, which takes the else
        // branch and snaps back to the current page.
        if (GetPush())
        {
            // タッチ中はスライド移動できるか判定
            if (Mathf.Abs(m_contentSwipeDis) <= m_pageViewSize.x * m_slidePageDisRate)
            {
                return;
            }

            // Clearing the touch flag stops CheckSwipePos and CheckSwipeAngle until the next
            // pointer-down, so the same drag cannot start a second swipe.
            m_slideTouch = false;
            // スライド移動できる
            int next = m_page;
            // Dragging left makes the sum negative and moves forward. Example: from page 1 with a
            // sum of -200, Sign gives -1 and next becomes 2.
            next = -(int)Mathf.Sign(m_contentSwipeDis) + m_page;
            // Every page's ScrollRect is re-enabled, not only the one disabled in
            // PrepareInputScroll.
            for (int i = 0; i < m_scrollers.Length; i++)
            {
                m_scrollers[i].enabled = true;
            }
            PrepareSideScroll(next);
        }
        else
        {
            m_slideTouch = false;
            for (int i = 0; i < m_scrollers.Length; i++)
            {
                m_scrollers[i].enabled = true;
            }
            //指を離したとき、またはマウスを離した時に一番近いページに移動する
            PrepareSideScroll(m_page);
        }
    }

    /// <summary>
    /// 横移動を開始する。
    /// </summary>
    private void PrepareSideScroll(int page)
    {
        // 有効なページ以外は押せない
        if (page >= m_pageMax)
            page = m_pageMax - 1;
        if (page < 0)
            page = 0;

        // ページ状態を保存
        m_page = page;

        // 方向の元となるデータ保存
        Vector2 nowpurposePos = m_sideContent.anchoredPosition;

        // スクロールする目的の座標
        m_purposePos = new Vector2(-m_pageViewSize.x * page, nowpurposePos.y);

        // The target x is minus the page width times the page number; with a 600-wide view, page 2
        // targets -1200. The y position is kept, and the Auto state lets ControlSideScroll carry
        // out the move.
        m_slideStatus = SlideStatus.Auto;
    }

    /// <summary>
    /// 横移動を動かす
    /// </summary>
    private void ControlSideScroll()
    {
        if (m_slideStatus != SlideStatus.Auto)
        {
            return;
        }

        // 誤差を修正する
        // 選択した場所に誤差なくに代入できていない可能性がある。
        if (Mathf.Abs(m_sideContent.anchoredPosition.x - m_purposePos.x) <= 1.0f)
        {
            m_sideContent.anchoredPosition = m_purposePos;
            m_slideStatus = SlideStatus.Stay;
            

            // Switches on the toggle at the page index, which relies on SetPageSlide having built
            // one toggle per page.
            if (m_pageToggles.childCount > 0)
            {
                m_pageToggles.GetChild(m_page).GetComponent<Toggle>().isOn= true;
            }
            if (m_okButton != null 
                && m_PageSlideButton != null)
            {
                // Only the last page shows the OK button; every earlier page shows the next-page
                // button instead.
                if (m_page < m_pageMax - 1)
                {
                    m_okButton.gameObject.SetActive(false);
                    m_PageSlideButton.gameObject.SetActive(true);
                }
                else
                {
                    m_okButton.gameObject.SetActive(true);
                    m_PageSlideButton.gameObject.SetActive(false);
                }
            }
        }

        // スライド移動
        m_sideContent.anchoredPosition = Vector2.MoveTowards(m_sideContent.anchoredPosition, m_purposePos, m_slideSpeedMax);
    }

    public void SetTutorialInfo(SlideContents slideContents)
    {
        Debug.Log("Push Button of "+ slideContents.ToString());
        // The first non-null entry with a matching slideContents wins. If none matches,
        // m_tutorialInfo keeps its previous value and Init does not run.
        foreach (TutorialInfo tutorialInfo in m_imageAssets.TutorialInfoList)
        {
            if (tutorialInfo != null && tutorialInfo.slideContents == slideContents)
            {
                m_tutorialInfo = tutorialInfo;
                Init();
                break;
            }
        }
    }

    public string GetTutorialTitle()
    {
        // Stays null until SetTutorialInfo has found a matching entry.
        if (m_tutorialInfo == null)
        {
            return null;
        }

        return m_tutorialInfo.title;
    }

    /// <summary>
    /// マウス、タッチ状態判断
    /// </summary>
    /// <returns></returns>
    private int IsMouseTouch()
    {
        // Touch takes precedence over the mouse. The codes are 0 for nothing, 1 for mouse pressed
        // this frame, 2 for mouse held, and 3 for at least one touch. The press is tested before
        // the hold because GetMouseButton is also true on the press frame.
        if (Input.touchCount > 0)
        {
            return 3;
        }
        if (Input.GetMouseButtonDown(0)) return 1;
        if (Input.GetMouseButton(0)) return 2;
        return 0;
    }

    private bool GetPushDown()
    {
        switch (IsMouseTouch())
        {
            case 1: return true;
            case 2: return false;
            // For touch, only the Began phase counts as a press.
            case 3: return Input.GetTouch(0).phase == TouchPhase.Began;
            default: return false;
        }
    }

    private bool GetPush()
    {
        switch (IsMouseTouch())
        {
            // The mouse press frame also counts as held. For touch, Ended and Canceled give false,
            // which CheckSwipeToNextPage treats as a release.
            case 1: return true;
            case 2: return true;
            case 3:
                TouchPhase phase = Input.GetTouch(0).phase;
                return phase == TouchPhase.Moved
                    || phase == TouchPhase.Stationary;
        }
        return false;
    }

    private Vector2 GetPushPos()
    {
        // Reads only the first touch, and returns zero when there is no input.
        Vector2 pos = Vector2.zero;
        switch (IsMouseTouch())
        {
            case 1:
                pos = Input.mousePosition;
                break;
            case 2:
                pos = Input.mousePosition;
                break;
            case 3:
                pos = Input.GetTouch(0).position;
                break;
        }
        return pos;
    }
}
