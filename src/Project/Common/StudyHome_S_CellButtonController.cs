/*
 * List cell for one content entry of a lesson. SetRole stores the entry, callback, index and arrow
 * flag, and fills the title and clear-count text. Start, run by Unity afterwards, registers the
 * click handler and sets the content number and arrow animation. It also chooses a mode icon from
 * lpt, contentCase and mode, and a clear mark from status. For contentCase 619 it additionally
 * writes the title into PlayData.Instance.StudyEnd.middleItemName.
 */
using UnityEngine;
using UnityEngine.UI;
using ToolSystem.Gfx;

namespace Project.Common
{
    /// <summary>
    /// クエスト選択画面：レッスン
    /// </summary>
    public class StudyHome_S_CellButtonController : PrefabObjectBase
    {
        /// <summary>
        /// ボタン
        /// </summary>
        [SerializeField]
        private LayoutUGUIButton m_button;

        [SerializeField]
        private Text buttonLabel;

        [SerializeField]
        private UguiInfoComponent isArrow;
        bool isViewArrow = false;
        [SerializeField]
        private UguiInfoComponent isArrowAnim;
        [SerializeField]
        private UguiInfoComponent isTblMode;
        [SerializeField]
        private LayoutUGUINumber contentNo;

        [SerializeField]
        Text tblItem;
        [SerializeField]
        UguiInfoComponent tblJudge;
        [SerializeField]
        UguiInfoComponent tblJudgeImage;



        private WebApiManager.OrganizationLessonListResponse.ContentList data;
        private UnityEngine.Events.UnityAction<WebApiManager.OrganizationLessonListResponse.ContentList, int> buttonEvent;
        int isCount = 0;

        // Use this for initialization
        void Start()
        {
            m_button.onClick.AddListener(Button_OnClick);
            // Skipped when contentNo is not assigned.
            if (contentNo != null)
            {
                contentNo.SetNumber(data.contentNo);
            }

            if (isViewArrow)
            {
                isArrow.View.StartAnimGoStop("00");
                var view = isArrow.View as AbsoluteLayout;
                // Each child view of the arrow layout gets its own looping animation over frames 0
                // to 20.
                for (var i = 0; i < view.viewCount; i++) view[i].StartAnimLoopFrame(0, 20);
            }
            else
            {
                isArrow.View.StartAnimGoStop("non");
            }

            string icon = "non";
            // lpt 1, 2 and 3 map to labels "00", "01" and "02"; lpt 0 picks the label from mode
            // instead, and any other lpt keeps "non".
            switch (data.lpt)
            {
                case 0:
                    // For contentCase 403, mode 2 has no label and stays "non"; for other cases,
                    // modes 1, 2 and 3 give "03", "04" and "05". Mode 0 stays "non" in both.
                    if (data.contentCase == 403)
                    {
                        switch (data.mode)
                        {
                            case 0: break;
                            case 1: icon = "04"; break;
                            case 3: icon = "05"; break;
                        }
                    }
                    else
                    {
                        switch (data.mode)
                        {
                            case 0: break;
                            case 1: icon = "03"; break;
                            case 2: icon = "04"; break;
                            case 3: icon = "05"; break;
                        }
                    }

                    break;
                case 1: icon = "00"; break;
                case 2: icon = "01"; break;
                case 3: icon = "02"; break;
            }

            isTblMode.View.StartAnimGoStop(icon);

            // 次のクエストの名前を格納
            if (data.contentCase == 619)
            {
                // The shared PlayData value is overwritten by each cell that starts with this
                // case, so the last one to run Start wins.
                PlayData.Instance.StudyEnd.middleItemName = data.title;
            }

            Debug.Log("区分:" + data.contentCase + ", タイトル: " + data.title + ", LPT: " + data.lpt + ", クリア: " + data.status);

            string clear = "00";
            // Status maps in reverse order: 1 gives "03", 2 gives "02", 3 gives "01", and 0 or any
            // other value keeps "00".
            switch (data.status)
            {
                case 1: clear = "03"; break;
                case 2: clear = "02"; break;
                case 3: clear = "01"; break;
                case 0: break;
            }
            tblJudgeImage.View.StartAnimGoStop(clear);

        }

        public void SetRole(WebApiManager.OrganizationLessonListResponse.ContentList inData, UnityEngine.Events.UnityAction<WebApiManager.OrganizationLessonListResponse.ContentList, int> inButtonEvent, bool inArrow, int inCnt)
        {
            isCount = inCnt;
            data = inData;
            buttonEvent = inButtonEvent;
            buttonLabel.text = data.title;
            tblItem.text = "";

            // Replaces the empty text set just above with the clear count over the maximum, e.g.
            // "2/5".
            tblItem.text = data.clearCnt + "/" + data.maxCnt;
            isViewArrow = inArrow;
        }
        public void Button_OnClick()
        {
            SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect);
            buttonEvent(data, isCount);
        }
    }
}
