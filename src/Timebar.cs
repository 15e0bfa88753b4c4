/*
 * Countdown gauge that shrinks a mask's width with the remaining time and swaps both gauge images
 * to the second sprite once time drops below changeTime. It waits and does nothing until Reset,
 * which restores the full time, width and first sprite and starts the countdown. SetWaitFlag
 * pauses or resumes it. Start records the initial time and mask width that Reset and the scaling
 * depend on.
 */
using UnityEngine;
using UnityEngine.UI;

public class Timebar : MonoBehaviour
{
    [SerializeField]
    private float time;

    [SerializeField]
    private GameObject maskObj;
    //ゲージのSprite管理用
    [SerializeField]
    private Image gageImage1;
    [SerializeField]
    private Image gageImage2;
    //ゲージのSprite
    public Sprite gageSprite1;
    public Sprite gageSprite2;
    //何秒になったらゲージを赤にするか
    public int changeTime;
    //リセット用に起動時の時間を保持しておく
    private float resetTime;
    //リセット用に起動時のマスク要素の長さの保持しておく
    private float resetMaskObjWidth;
    //ゲージ変更が１回で済むようにするためのフラグ
    private bool changedFlag;

    private bool waitFlag = true;

    // Start is called before the first frame update
    private void Start()
    {
        //時間のリセット用
        resetTime = time;
        //マスクオブジェクトの長さのリセット用
        resetMaskObjWidth = maskObj.GetComponent<RectTransform>().sizeDelta.x;
    }

    // Update is called once per frame
    public void Update()
    {
        //待機フラグがONになっている時はここより先の処理を無視する
        if (waitFlag == true)
        {
            return;
        }

        //時間を減らす
        time = Mathf.Max(0f, time - Time.deltaTime);

        //時間に合わせてマスク要素の長さを調整
        maskObj.GetComponent<RectTransform>().sizeDelta = new Vector2(resetMaskObjWidth * (time / resetTime), (maskObj.GetComponent<RectTransform>().sizeDelta.y));

        //指定された残り時間でゲージの色を変える
        if (changedFlag == true && time < changeTime)
        {
            changedFlag = false;
            gageImage1.sprite = gageSprite2;
            gageImage2.sprite = gageSprite2;
        }
    }

    /// <summary>
    /// 外部から時間をリセットしたい場合はこのメソッドを使用する
    /// </summary>
    public void Reset()
    {
        waitFlag = false;
        time = resetTime;
        maskObj.GetComponent<RectTransform>().sizeDelta = new Vector2(resetMaskObjWidth, (maskObj.GetComponent<RectTransform>().sizeDelta.y));
        changedFlag = true;
        gageImage1.sprite = gageSprite1;
        gageImage2.sprite = gageSprite1;
    }

    /// <summary>
    /// 設定時間を変更したい場合に使用
    /// </summary>
    /// <param name="setTime"></param>
    public void SetTime(float setTime)
    {
        // Changes both the reset value and the current time; the recorded full mask width is kept.
        resetTime = time = setTime;
    }

    /// <summary>
    /// 待機中かどうか
    /// </summary>
    /// <param name="setWaitFlag"></param>
    public void SetWaitFlag(bool setWaitFlag)
    {
        waitFlag = setWaitFlag;
    }

    /// <summary>
    /// 待機中かどうか
    /// </summary>
    public bool GetWaitFlag()
    {
        return waitFlag;
    }
}
