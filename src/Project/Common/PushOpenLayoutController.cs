/*
 * Shows a tab panel and a dimming overlay only while its button is held down. Update polls the
 * button's pressed state each frame and switches the tab animation and the black filter only when
 * that state changes. SetView can switch the whole control off, which hides the button, tab and
 * filter and stops the polling until it is switched back on.
 */
using UnityEngine;
using UnityEngine.Events;
using ToolSystem.Gfx;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// クエスト選択画面：モードセル
    /// </summary>
    public class PushOpenLayoutController : PrefabObjectBase
    {
        bool isView = true;
        /// <summary>
        /// ボタン
        /// </summary>
        [SerializeField]
        private LayoutUGUIButton m_button;
        /// <summary>
        /// ボタンのuguiinfo
        /// </summary>
        [SerializeField]
        private UguiInfoComponent butonData;
        /// <summary>
        /// タブ表示用テキスト
        /// </summary>
        [SerializeField]
        private Text tabLabel;

        /// <summary>
        /// タブレイアウト管理
        /// </summary>
        [SerializeField]
        private UguiInfoComponent tabData;

        [SerializeField]
        private GameObject blackFilter;

        /// <summary>
        /// Last pressed state acted on; Update compares it with IsPress so the animation restarts
        /// only on a change, not every frame.
        /// </summary>
        bool tabView;

        void Start()
        {
            tabData.View.StartAnimGoStop("non");
            blackFilter.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            if (isView && tabView != m_button.IsPress)
            {
                tabView = m_button.IsPress;
                if (tabView)
                {
                    tabData.View.StartAnimGoStop("00");
                    blackFilter.SetActive(true);
                }
                else
                {
                    tabData.View.StartAnimGoStop("non");
                    blackFilter.SetActive(false);
                }
            }
        }

        public void SetView(bool view)
        {
            Debug.Log("SetView:" + view);
            isView = view;
            if (view)
            {
                butonData.View.StartAnimGoStop("00");
            }
            else
            {
                // Cleared so that, after SetView(true), a button still held down counts as a
                // change and reopens the tab.
                tabView = false;
                butonData.View.StartAnimGoStop("non");
                tabData.View.StartAnimGoStop("non");
                blackFilter.SetActive(false);
            }
        }

        public void SetRole(string intext)
        {
            tabLabel.text = intext;
        }
    }
}
