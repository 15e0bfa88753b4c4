/*
 * List cell for one unit entry. SetRole stores the entry, callback, child flag and index, and sets
 * the title and the bookmark animation. Start, which Unity runs afterwards, registers the click
 * handler and picks the icon from the stored flag and index. A click plays the select sound and
 * passes the entry and index to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using ToolSystem.Gfx;

namespace Project.Common
{
    /// <summary>
    /// クエスト選択画面：ルートボタンセル
    /// </summary>
    public class StudyHome_L_CellButtonController : PrefabObjectBase
    {
        /// <summary>
        /// ボタン
        /// </summary>
        [SerializeField]
        private LayoutUGUIButton m_button;

        [SerializeField]
        private Text buttonLabel;

        [SerializeField]
        private UguiInfoComponent iconData;

        [SerializeField]
        private UguiInfoComponent complete;

        [SerializeField]
        private UguiInfoComponent bookMark;

        private WebApiManager.OrganizationUnitListResponse.UnitList data;
        private UnityEngine.Events.UnityAction<WebApiManager.OrganizationUnitListResponse.UnitList, int> buttonEvent;

        bool isChildFlg = false;
        int isCount = 0;

        // Use this for initialization
        void Start()
        {
            m_button.onClick.AddListener(Button_OnClick);
            complete.View.enabled = false;


            string icon = "non";
            // Child cells cycle through 20 icon labels by index, formatted with two digits: index
            // 23 gives 23 % 20 = 3, so label "03"; non-child cells use "non". The icon is chosen
            // only here, so SetRole must run before Start to affect it.
            if (isChildFlg) icon = (isCount % 20).ToString("00");
            iconData.View.StartAnimGoStop(icon);
        }

        public void SetRole(WebApiManager.OrganizationUnitListResponse.UnitList inData, UnityEngine.Events.UnityAction<WebApiManager.OrganizationUnitListResponse.UnitList, int> inButtonEvent, bool inChildFlg, int inCnt, bool inBookMarkFlg = false)
        {
            data = inData;
            buttonEvent = inButtonEvent;
            buttonLabel.text = data.unitTitle;
            isChildFlg = inChildFlg;
            isCount = inCnt;
            if (inBookMarkFlg)
            {
                bookMark.View.enabled = true;
                // Bookmarked cells loop the bookmark animation over frames 0 to 24; others hide
                // it.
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
            buttonEvent(data, isCount);
        }
    }
}
