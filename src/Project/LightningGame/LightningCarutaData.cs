/*
 * Each clickable card button carries one of these, which records whether it may be pressed,
 * whether it is correct, and its reference number. init() finds the Button on the same GameObject
 * and the Text and RawImage on children named "Text" and "RawImage". It then subscribes TapEvent
 * and applies font settings. Taps reach the controller only while isEnable is true, so init must
 * run first and context must be set before any tap.
 */
using UnityEngine;
using UnityEngine.UI;
using Project.Common;

namespace Project.LightningGame
{
    /// <summary>
    /// ライトニング - ボタンごとの管理
    /// </summary>
    public class LightningCarutaData : MonoBehaviour
    {
        //ボタン
        public Button isButton;
        public Text isText;
        public RawImage isRawImage;

        //押せるか否か。
        public bool isEnable;
        public int isId;

        //正解ならtrue
        public bool isCorrect;

        //コントローラーコンテキスト
        public LightningGameButtonController context;

        //参照番号
        public int isCount;

        public void init()
        {
            isButton = gameObject.GetComponent<Button>();
            isText = gameObject.transform.Find("Text").GetComponent<Text>();
            isRawImage = gameObject.transform.Find("RawImage").GetComponent<RawImage>();

            isButton.onClick.AddListener(TapEvent);

            SetFontStatus();
        }

        void SetFontStatus()
        {
            //テキスト内フォントサイズ
            Font_Ctr.Instance.SetFontParam(isText,
            Font_Ctr.FNSC_LIGHTNING_GAME, Font_Ctr.LOC_TOUCH_TEXT, Font_Ctr.FontType.AUTO);
        }

        /// <summary>
        /// タップ時に、コントローラーにeventを送る。
        /// </summary>
        public void TapEvent()
        {
            // Taps on a disabled card are dropped silently; the controller only ever sees isCount,
            // never this component.
            if (isEnable)
            {
                Debug.Log("TapEvent " + isCount.ToString());

                context.carutaTap(isCount);
            }
        }
    }
}
