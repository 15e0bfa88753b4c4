/*
 * Button cell that shows one affiliation entry and reports it through a caller-supplied callback
 * when clicked. SetRole stores an OrganizationLoginResponse entry. SetRole2 stores an
 * OrganizationLoginResponse2 entry and switches the cell into its second mode. On click, the
 * handler plays the select sound and passes the stored entry to the callback of whichever mode is
 * active.
 */
using UnityEngine;
using UnityEngine.UI;
using ToolSystem.Gfx;

namespace Project.Common
{
    /// <summary>
    /// クエスト選択画面：ルートボタンセル
    /// </summary>
    public class BtCellButtonController : PrefabObjectBase
    {
        /// <summary>
        /// ボタン
        /// </summary>
        [SerializeField]
        private LayoutUGUIButton m_button;

        [SerializeField]
        private Text buttonLabel;

        //スタディで使用
        private WebApiManager.OrganizationLoginResponse.AffiliationClass data;
        //スタディで使用
        private UnityEngine.Events.UnityAction<WebApiManager.OrganizationLoginResponse.AffiliationClass> buttonEvent;

        //所属登録で使用
        private WebApiManager.OrganizationLoginResponse2.AffiliationClass2 data2;
        //所属登録で使用
        private UnityEngine.Events.UnityAction<WebApiManager.OrganizationLoginResponse2.AffiliationClass2> buttonEvent2;

        //スタディで使用か、所属登録で使うか
        private bool isOrganizationSelect = false;

        void Start()
        {
            m_button.onClick.AddListener(HelpButton_OnClick);
        }
        /// <summary>
        /// スタディで使用します
        /// </summary>
        public void SetRole(WebApiManager.OrganizationLoginResponse.AffiliationClass inData, UnityEngine.Events.UnityAction<WebApiManager.OrganizationLoginResponse.AffiliationClass> inButtonEvent)
        {
            data = inData;
            buttonEvent = inButtonEvent;
            // A fontId of -1 or lower is rewritten to 0 on the stored entry before the label is
            // set.
            if (data.fontId <= -1)
            {
                data.fontId = 0;
                Debug.Log("えら");
            }
            buttonLabel.text = data.affiliationName;
        }
        public void SetRole2(WebApiManager.OrganizationLoginResponse2.AffiliationClass2 inData, UnityEngine.Events.UnityAction<WebApiManager.OrganizationLoginResponse2.AffiliationClass2> inButtonEvent,bool isOrganization)
        {
            data2 = inData;
            buttonEvent2 = inButtonEvent;
            // Only SetRole2 sets this flag and nothing in this class clears it, so after SetRole2
            // every click goes to buttonEvent2.
            isOrganizationSelect = true;
            if (isOrganization)
            {
                buttonLabel.text = data2.OrganizationName;
            }
            else
            {
                buttonLabel.text = data2.affiliationName;
            }
        }
        public void HelpButton_OnClick()
        {
            SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect);
            if (isOrganizationSelect)
            {
                // One of the SetRole methods must have run before a click, otherwise the callback
                // for the active mode is null.
                buttonEvent2(data2);
            }
            else
            {
                buttonEvent(data);
            }
        }
    }
}
