/*
 * List cell for one lesson entry with a progress gauge. SetRole stores the entry, callback and
 * index, fills the title and progress text, and sets the filter height and bookmark. Start, run by
 * Unity afterwards, registers the click handler, shows the completion mark, fills the gauge and
 * lesson number, and resets the arrow. SetArrrow and SetFilter can restyle the cell later, and a
 * click sends the entry and index to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using ToolSystem.Gfx;

namespace Project.Common
{
    /// <summary>
    /// クエスト選択画面：ルートボタンセル
    /// </summary>
    public class StudyHome_M_CellButtonController : PrefabObjectBase
    {
        /// <summary>
        /// ボタン
        /// </summary>
        [SerializeField]
        private LayoutUGUIButton m_button;

        [SerializeField]
        private Text buttonLabel;

        [SerializeField]
        private UguiInfoComponent complete;

        [SerializeField]
        private GaugeController gaugeController;

        [SerializeField]
        private Text gaugeLabel;

        [SerializeField]
        private LayoutUGUINumber lessonNo;
        [SerializeField]
        private UguiInfoComponent lessonNoBg;
        [SerializeField]
        private UguiInfoComponent arrowInfo;
        [SerializeField]
        private UguiInfoComponent lineInfo;

        [SerializeField]
        private RectTransform filterRect;

        [SerializeField]
        private UguiInfoComponent bookMark;


        private WebApiManager.OrganizationLessonListResponse.LessonList data;

        private UnityEngine.Events.UnityAction<WebApiManager.OrganizationLessonListResponse.LessonList, int> buttonEvent;
        int isCnt = 0;

        // Use this for initialization
        void Start()
        {
            m_button.onClick.AddListener(Button_OnClick);
            // Complete once the numerator reaches the denominator, e.g. 10/10 or 12/10.
            if (data.progressMolecule >= data.progressDenominator)
            {
                complete.View.enabled = true;
            }
            else
            {
                complete.View.enabled = false;
            }
            // Gauge ratio, e.g. 3/10 gives 0.3, with values above 1 clamped. A denominator of 0
            // gives positive infinity, clamped to 1, or NaN for 0/0, which the clamp leaves as is.
            float progress = (float)data.progressMolecule / (float)data.progressDenominator;
            if (progress > 1) progress = 1;

            Debug.Log(progress);
            gaugeController.SetValue(progress);

            int lessonNumber = data.lessonNo;
            // Numbers above 100 keep only their last two digits: 205 shows 5 and 200 shows 0,
            // while 100 itself is shown unchanged.
            if (data.lessonNo > 100)
            {
                lessonNumber %= 100;
            }
            lessonNo.SetNumber(lessonNumber);

            lessonNoBg.View.StartAnimGoStop("00");

            // Start always restores the base arrow, so a SetArrrow call made before Start is
            // overwritten.
            arrowInfo.View.StartAnimLoop("logo_k01", "loen_k01");
            lineInfo.View.enabled = false;
        }

        public void SetArrrow(bool inBase)
        {
            if (inBase) 
            {
                arrowInfo.View.StartAnimLoop("logo_k01", "loen_k01");
                lineInfo.View.enabled = false;
            }
            else
            {
                arrowInfo.View.StartAnimLoop("logo_k02", "loen_k02");
                lineInfo.View.enabled = true;
            }
        }
        public void SetFilter(int size)
        {
            filterRect.sizeDelta = new Vector2(filterRect.sizeDelta.x, size);
        }

        public void SetRole(WebApiManager.OrganizationLessonListResponse.LessonList inData, UnityEngine.Events.UnityAction<WebApiManager.OrganizationLessonListResponse.LessonList, int> inButtonEvent, int inCnt, bool inBookMarkFlg = false)
        {
            data = inData;
            buttonEvent = inButtonEvent;
            isCnt = inCnt;
            buttonLabel.text = data.title;
            // Shows the raw counts, e.g. "3/10", while Start turns the same pair into the gauge
            // ratio.
            gaugeLabel.text = data.progressMolecule + "/" + data.progressDenominator;
            SetFilter(280);

            if (inBookMarkFlg)
            {
                bookMark.View.enabled = true;
                bookMark.View.StartAnimLoopFrame(0, 24);
            }
            else
            {
                bookMark.View.enabled = false;
            }
        }
        public void Button_OnClick()
        {
            SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect);
            buttonEvent(data, isCnt);
        }
    }
}
