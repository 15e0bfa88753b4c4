/*
 * Shows a silent-mode notice inside a modal, with a speaker test button and a toggle to stop
 * showing it. The parent modal calls CheckVisibility and then, if the notice stayed active,
 * AdjustmentUi. The toggle writes PlayData.IsSilentModeHeadsUpHidden, which CheckVisibility reads
 * the next time. The test button plays a sample voice on an AudioSource it finds and animates a
 * playing indicator until the audio stops, with isPush blocking overlapping plays.
 */
using Project.Common;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Silent Mode Heads Controller
/// </summary>
public class SilentModeHeadsController : MonoBehaviour
{
    #region Public Methods
    

    /// <summary>
    /// 注意喚起UIの表示制御メソッド
    /// </summary>
    public void CheckVisibility()
    {
        // The hidden flag comes from PlayData and is the lasting setting, which the toggle on this
        // panel sets.
        if (PlayData.Instance.IsSilentModeHeadsUpHidden)
        {
            // These lines only log. The flag printed is the one just tested, so in this branch it
            // reads True.
            Debug.Log("注意喚起を非表示");
            Debug.Log("永久Flag :" + PlayData.Instance.IsSilentModeHeadsUpHidden.ToString());
            // 注意喚起UIを非表示にする
            this.gameObject.SetActive(false);


        }
        else
        {
            // 登録がなければ表示
            this.gameObject.SetActive(true);
            return;
        }


    }

    /// <summary>
    /// Adjustment UI
    /// </summary>
    public void AdjustmentUi(RectTransform panelRectTransform, float panelSizeDeltaY, float silentUiPosY)
    {
        // sizeDelta and anchoredPosition are structs, so each is copied, changed and assigned
        // back. Only y changes, which keeps the panel's width and the notice's x.
        var panelSizeDelta = panelRectTransform.sizeDelta;
        panelSizeDelta.y = panelSizeDeltaY;
        panelRectTransform.sizeDelta = panelSizeDelta;

        RectTransform silentModePanelRectTransform = this.gameObject.GetComponent<RectTransform>();
        var silentModeAnchoredPosition = silentModePanelRectTransform.anchoredPosition;
        silentModeAnchoredPosition.y = silentUiPosY;
        silentModePanelRectTransform.anchoredPosition = silentModeAnchoredPosition;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Start is called before the first frame update
    /// </summary>
    void Start()
    {
        // ルートにて検索
        _audioSource = this.transform.root.gameObject.GetComponent<AudioSource>();
        // ルートに存在しない場合は自分自身を検索
        if (_audioSource == null)
        {
            // Falls back to an AudioSource on this object. If neither lookup finds one, the
            // speaker test later logs and stops.
            _audioSource = this.gameObject.GetComponent<AudioSource>();
        }
        if (_audioSource != null)
        {
            Debug.Log("OBJ名:" + _audioSource.transform.root.name);
        }

        // 表示確認用トグル
        _confirmationToggle.onValueChanged.AddListener(FutureDisplayFlagChange_OnClick);

        // リスナー登録
        _speakerTestBtn.onClick.AddListener(() =>
        {
            // 処理中は止める
            if (isPush)
            {
                return;
            }

            // Unity calls Start only once the object is first active, so while CheckVisibility
            // keeps the notice hidden, this listener is not registered. The flag is set before the
            // coroutine starts and cleared on both of its exits, so clicks while a test plays are
            // ignored.
            isPush = true;

            StartCoroutine(SpeakerTestPlaying_OnClick());
        });

    }



    /// <summary>
    /// 表示非表示をFlag改変
    /// </summary>
    /// <param name="isOn"></param>
    private void FutureDisplayFlagChange_OnClick(bool isOn)
    {
        // Keeps a local copy for IsFutureDisplayDisabled and writes the lasting PlayData flag. The
        // notice itself stays visible until CheckVisibility is called again.
        _isFutureDisplayDisabled = isOn;
        PlayData.Instance.IsSilentModeHeadsUpHidden = isOn;
        Debug.Log((_isFutureDisplayDisabled) ? "今後は表示しない" : "表示します");
    }

    /// <summary>
    /// 表示しないかのBool値を取得
    /// True->表示しない
    /// False->今後も表示する
    /// </summary>
    /// <returns></returns>
    public bool IsFutureDisplayDisabled()
    {
        // Reflects only the toggle's last change in this instance. It is false until the toggle
        // fires, even when the PlayData flag is already set.
        return _isFutureDisplayDisabled;
    }

    /// <summary>
    /// スピーカーテストIEnumerator
    /// </summary>
    /// <returns></returns>
    private IEnumerator SpeakerTestPlaying_OnClick()
    {
        if (!_audioSource)
        {
            Debug.Log("AudioSourceがありません");
            isPush = false;
            yield break;
        }

        // The indicator swap and the isPlaying loop below start only after PlayVoice's coroutine
        // has finished.
        yield return VoiceManager.PlayVoice(PlayData.Instance.GetSampleVoiceActor(), "You are studying English with BRINENEX", _audioSource);

        // Testボタン非表示　Sound再生UI表示
        _speakerTestBtn.gameObject.SetActive(false);
        _playingUI.gameObject.SetActive(true);

        int currentIndex = 0;
        float loopTime = 0.5f;
        while (_audioSource.isPlaying)
        {
            // Sprite入れ替え
            _playingUISprite.sprite = _playingUISprites[currentIndex];
            // Cycles the sprites every 0.5 seconds; with three sprites the index runs 0, 1, 2, 0
            // and so on. Whichever sprite was set last stays until the reset to index 0 below.
            currentIndex = (currentIndex + 1) % _playingUISprites.Length;

            yield return new WaitForSeconds(loopTime);
        }

        // 音声終了後のアニメーション
        _playingUISprite.sprite = _playingUISprites[0];
        _playingUI.gameObject.SetActive(false);
        _speakerTestBtn.gameObject.SetActive(true);

        isPush = false;
    }
    #endregion

    [SerializeField]
    private Button _speakerTestBtn;
    [SerializeField]
    private GameObject _playingUI;
    [SerializeField]
    private Image _playingUISprite;
    [SerializeField]
    private Sprite[] _playingUISprites;
    [SerializeField]
    private Toggle _confirmationToggle;
    private AudioSource _audioSource;

    private bool _isFutureDisplayDisabled;

    private bool isPush = false;
}
