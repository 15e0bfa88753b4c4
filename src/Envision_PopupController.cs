/*
 * Drives a modal dialog's open and close animations and routes presses of OK, Cancel and the dark
 * backdrop to caller-supplied actions. Start plays the Open state and wires each present button to
 * a coroutine that plays Close, waits for it to finish, then invokes the stored action. A backdrop
 * press closes the popup and then fires the Cancel button, or OK if there is no Cancel button.
 * Callers set texts and actions through DataRepair and the flag setters, which take effect for any
 * press that follows. Subclasses read the OK action through OkAction and add their own listeners
 * after base.Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>
/// ポップアップの基本部分をまとめたクラス
/// </summary>
public class Envision_PopupController : MonoBehaviour
{
    /// <summary>
    /// 黒フィルター
    /// </summary>
    [SerializeField]
    private Button m_blackFilter;

    /// <summary>
    /// Main Animator
    /// </summary>
    [SerializeField]
    private Animator _animator;

    /// <summary>
    /// タイトルテキスト
    /// </summary>
    [SerializeField]
    protected Text m_titleText;
    
    /// <summary>
    /// サブタイトルテキスト
    /// </summary>
    [SerializeField]
    protected Text m_subTitleText;
    
    /// <summary>
    /// 本文テキスト
    /// </summary>
    [SerializeField]
    protected Text m_bodyText;
    
    /// <summary>
    /// ボタンCancel
    /// </summary>
    [SerializeField]
    protected Button m_cancelButton;

    /// <summary>
    /// ボタンOk
    /// </summary>
    [SerializeField]
    protected Button m_okButton;

    /// <summary>
    /// Cancelボタン文言
    /// </summary>
    [SerializeField]
    protected Text m_cancelButtonName;

    /// <summary>
    /// Okボタン文言
    /// </summary>
    [SerializeField]
    protected Text m_okButtonName;

    /// <summary>
    /// Okアクション
    /// </summary>
    private UnityEngine.Events.UnityAction m_okAction;

    /// <summary>
    /// Lets subclasses read or replace the OK callback; the Cancel callback has no such accessor
    /// and is set only through DataRepair.
    /// </summary>
    protected UnityEngine.Events.UnityAction OkAction
    {
        get { return m_okAction; }
        set { m_okAction = value; }
    }

    /// <summary>
    /// Cancelアクション
    /// </summary>
    private UnityEngine.Events.UnityAction m_cancelAction;

    /// <summary>
    /// 黒フィルターを押しても閉じないようにするフラグ
    /// </summary>
    private bool isBlackFilterClose = true;

    /// <summary>
    /// Okボタンを押下しても閉じないようにするフラグ
    /// </summary>
    private bool isOkClose = true;

    /// <summary>
    /// Once SetPushCheck sets isPushCheck, isPush records that OK or Cancel was already pressed,
    /// and every later press of either is dropped; only Initialize clears isPush.
    /// </summary>
    private bool isPushCheck = false;
    private bool isPush = false;

    /// <summary>
    /// Start
    /// </summary>
    virtual public void Start()
    {
        // 生成アニメーション
        if (_animator != null)
        {
            _animator.Play("Open");
        }

        // 初期化
        this.Initialize();
    }

    /// <summary>
    /// データと初期化
    /// </summary>
    private void Initialize()
    {
        isPush = false;

        // Uses the assigned filter when present; otherwise it looks for an immediate child named
        // bg and makes it clickable at runtime.
        if (m_blackFilter)
        {
            m_blackFilter.onClick.AddListener(() =>　StartCoroutine(BackGroundButton_OnClick()));
        }
        else
        {
            var blackBg = this.transform.Find("bg");
            if (blackBg != null)
            {
                var blackBgButton = blackBg.gameObject.AddComponent<Button>();
                blackBgButton.onClick.AddListener(() => StartCoroutine(BackGroundButton_OnClick()));
                blackBgButton.transition = Selectable.Transition.None;//ボタンを動かないように
            }
        }

        if (m_okButton)
        {
            // Each listener starts a coroutine, so the handler runs up to its first yield inside
            // the click and finishes over later frames.
            m_okButton.onClick.AddListener(() => StartCoroutine(OkButton_OnClick()));
        }

        if (m_cancelButton)
        {
            m_cancelButton.onClick.AddListener(() => StartCoroutine(CancelButton_OnClick()));
        }
    }

    /// <summary>
    /// 背景部分を押下
    /// </summary>
    private IEnumerator BackGroundButton_OnClick()
    {
        Debug.Log("背景押下");
        // With the flag cleared by SetBlackFilterNotClose, a backdrop press only logs.
        if (!isBlackFilterClose)
        {
            yield break;
        }

        // 消去アニメーション
        if (_animator != null)
        {
            _animator.Play("Close");
            // Play applies on the animator's next update, so waiting a frame ensures the state
            // read below is Close and not the finished Open state; the wait then lasts until Close
            // has played through once (normalized time 1).
            yield return new WaitForEndOfFrame();
            yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);
        }

        // ボタンをクリック
        if (m_cancelButton != null)
        {
            // Invoking the button's event runs its coroutine again, so Close is replayed and the
            // Cancel action goes through the same path as a real press, including the isPush
            // check.
            m_cancelButton.onClick.Invoke();
        }
        else if (m_okButton != null)
        {
            m_okButton.onClick.Invoke();
        }
    }

    /// <summary>
    /// Okをクリック
    /// </summary>
    private IEnumerator OkButton_OnClick()
    {
        Debug.Log("Ok押下");
		// Example with SetPushCheck called: the first OK press sets isPush and proceeds; a second
		// press while closing, or a later Cancel press, exits here.
		if (isPushCheck)
		{
			if (isPush)
			{
				yield break;
			}
			isPush = true;
		}

        // 消去アニメーション
        if (isOkClose && _animator != null)
        {
            _animator.Play("Close");
            yield return new WaitForEndOfFrame();
            yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);
        }
        
        // OkActionを呼び出す
        if (m_okAction != null)
        {
            m_okAction.Invoke();
        }
    }

    /// <summary>
    /// Cancelをクリック
    /// </summary>
    private IEnumerator CancelButton_OnClick()
    {
		if (isPushCheck)
		{
			if (isPush)
			{
				yield break;
			}
			isPush = true;
		}

		Debug.Log("Cancel押下");

        // 消去アニメーション
        if (_animator != null)
        {
            _animator.Play("Close");
            yield return new WaitForEndOfFrame();
            yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);
        }

        // cancelActionを呼び出す
        if (m_cancelAction != null)
        {
            m_cancelAction.Invoke();
        }
    }

    /// <summary>
    /// データを修正できるようにするメソッド
    /// </summary>
    /// <param name="titleText">タイトルテキスト</param>
    /// <param name="subTitleText">サブタイトルテキスト</param>
    /// <param name="bodyText">本文テキスト</param>
    /// <param name="okAction">Okボタンの動き</param>
    /// <param name="cancelAction">Cancelボタンの動き</param>
    /// <param name="okBtunText">Okボタンの文言</param>
    /// <param name="cancelBtunText">Cancelボタンの文言</param>
    /// <param name="isReverse">左右ボタン</param>
    /// <param name="isCentering">中央揃え</param>
    public void DataRepair(string titleText = null, string subTitleText = null, string bodyText = null, UnityEngine.Events.UnityAction okAction = null, UnityEngine.Events.UnityAction cancelAction = null
    , string okBtunText = null, string cancelBtunText = null,  bool isReverse = false, bool isCentering = false)
    {
        // A null argument leaves the current value untouched, while an empty string clears it; the
        // title, subtitle and body fields are used without a null check, so each must be assigned
        // whenever its argument is passed.
        if(titleText != null)
        {
            m_titleText.text = titleText;
        }
        if (subTitleText != null)
        {
            m_subTitleText.text = subTitleText;
        }
        if (bodyText != null)
        {
            m_bodyText.text = bodyText;
            // Centering applies only when a body text is passed in the same call.
            if(isCentering)
            {
                m_bodyText.alignment = TextAnchor.MiddleCenter;
            }
        }
        // Button labels are optional on the prefab, so these steps are skipped silently when a
        // label is absent.
        if (m_okButtonName != null && okBtunText != null)
        {
            m_okButtonName.text = okBtunText;
        }
        if (m_cancelButtonName != null && cancelBtunText != null)
        {
            m_cancelButtonName.text = cancelBtunText;
        }
        // A null action keeps any action set earlier, so an action cannot be cleared through this
        // method.
        if(okAction != null)
        {
            m_okAction = okAction;
        }
        if(cancelAction != null)
        {
            m_cancelAction = cancelAction;
        }
        // Swaps the two buttons' world positions; a second call with isReverse swaps them back.
        if (isReverse && m_okButton && m_cancelButton)
        {
            var resetOki = m_okButton.GetComponent<RectTransform>();
            var resetCance = m_cancelButton.GetComponent<RectTransform>();

            var tempOki = resetOki.position;
            var tempCancel = resetCance.position;

            resetOki.position = tempCancel;
            resetCance.position = tempOki;
        }
    }

    /// <summary>
    /// DataRepair for the popups that name their two choices: the positive one is the OK button, the
    /// negative one the Cancel button, the comment the subtitle. Without isBackBtn, tapping the backdrop does
    /// nothing; isCloseButton has no effect on these popups, which have no close button of their own.
    /// </summary>
    public void DataRepair(string titleText, string bodyText, string commentText, UnityEngine.Events.UnityAction negativePressEvent,
        UnityEngine.Events.UnityAction positivePressEvent, bool isBackBtn, bool isCloseButton, string negativeText, string positiveText)
    {
        // The remaining arguments are passed positionally in the first overload's order, so
        // reverse and centering stay false.
        DataRepair(titleText, commentText, bodyText, positivePressEvent, negativePressEvent, positiveText, negativeText);
        if (!isBackBtn)
        {
            SetBlackFilterNotClose();
        }
    }
    /// <summary>
    /// 黒フィルターを押しても閉じないようにする
    /// </summary>
    public void SetBlackFilterNotClose()
    {
        this.isBlackFilterClose = false;
    }

    /// <summary>
    /// Okボタンを押下しても閉じないようにする
    /// </summary>
    public void SetOkNotClose()
    {
        this.isOkClose = false;
    }

    /// <summary>
    /// Okボタン連続押下防止フラグ設定
    /// </summary>
    public void SetPushCheck()
    {
        this.isPushCheck = true;
    }

    /// <summary>
    /// テキストエリアをリサイズする
    /// </summary>
    /// <param name="resizeScale">リサイズスケール</param>
    public void ResizeTextArea(Vector2 resizeScale)
    {
        // The cast yields null when the text has no RectTransform, and the resize is then skipped.
        var bodyText = m_bodyText.transform as RectTransform;
        if (bodyText != null)
        {
            var bodyTextPos = bodyText.anchoredPosition;
            // The horizontal position is fixed at 22 whatever its previous value; y is kept.
            bodyTextPos.x = 22;
            bodyText.anchoredPosition = bodyTextPos;

            // Width and height are multiplied separately: (400, 200) times (1.5, 1) gives (600,
            // 200), and repeated calls compound.
            bodyText.sizeDelta = bodyText.sizeDelta * resizeScale;
        }
    }

    /// <summary>
    /// フレームをリサイズする
    /// </summary>
    /// <param name="resizeScale">リサイズスケール</param>
    public void ResizeFrame(Vector2 resizeScale)
    {
        // Only active objects are returned; each one named frame_top, frame_middle or frame_bottom
        // is scaled the same way as the text area, compounding on repeated calls.
        var rects = this.transform.GetComponentsInChildren<RectTransform>();
        foreach (var rect in rects)
        {
            if (rect.name == "frame_top" ||
                rect.name == "frame_middle" ||
                rect.name == "frame_bottom")
            {
                rect.sizeDelta = rect.sizeDelta * resizeScale;
            }
        }
    }

    /// <summary>
    /// テキストを真ん中に
    /// </summary>
    public void TextAreaCenter()
    {
        // Sets vertical centering with left alignment, replacing any MiddleCenter set by
        // DataRepair.
        m_bodyText.alignment = TextAnchor.MiddleLeft;
    }

    /// <summary>
    /// クローズアニメーション
    /// </summary>
    public IEnumerator CloseAnim()
    {
        // 消去アニメーション
        if (_animator != null)
        {
            // The caller must run this with StartCoroutine or yield it; without an animator it
            // finishes at once, and it neither hides nor destroys the object.
            _animator.Play("Close");
            yield return new WaitForEndOfFrame();
            yield return new WaitWhile(() => _animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1);
        }
    }

    /// <summary>
    /// Okボタンテキスト設定
    /// </summary>
    public void SetOkButtonName(string name)
    {
        if (m_okButtonName != null)
        {
            m_okButtonName.text = name;
        }
    }

    /// <summary>
    /// Cancelボタンテキスト設定
    /// </summary>
    public void SetCancelButtonName(string name)
    {
        if (m_cancelButtonName != null)
        {
            m_cancelButtonName.text = name;
        }
    }

    public void Release()
    {
        // Destroying the object stops any of its coroutines still waiting on the Close animation,
        // so their actions never run.
        Destroy(gameObject);
    }
}
