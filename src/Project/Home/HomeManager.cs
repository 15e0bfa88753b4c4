using System;
using System.Collections;
using Project.Common;
using ToolSystem.Gfx;
using UnityEngine;

namespace Project.Home
{
    /// <summary>
    /// The general user's home: the page shown (Prefabs/UI/Home/PAGE under the home's Main) and what the page does
    /// when it fades out. A page registers its fade-out action when it opens; the home runs it when the page is
    /// left, lets the page's views finish their animations, then opens the next page and runs the action asked to
    /// run behind the change.
    /// </summary>
    public class HomeManager : MonoBehaviour
    {
        /// <summary>The pages of the home.</summary>
        public enum PageType
        {
            Home,
            View,
            FriendView,
            Friend,
            GuildMember,
        }

        /// <summary>The home being visited: a friend's shop.</summary>
        public HomeApiController isHomeApiControer;

        private static HomeManager m_instance;
        private Action m_fadeOutAction;
        private Action m_behindAction;
        private PageType m_nowPage;
        private GameObject m_page;

        public static HomeManager Instance()
        {
            return m_instance;
        }

        private void Awake()
        {
            m_instance = this;
        }

        private void Start()
        {
            StartCoroutine(ChangePage(PageType.Home));
        }

        private void OnDestroy()
        {
            if (m_instance == this)
            {
                m_instance = null;
            }
        }

        /// <summary>The action the page shown runs when it fades out.</summary>
        public void SetFadeOutAction(Action action)
        {
            m_fadeOutAction = action;
        }

        /// <summary>An action run once, after the next page change.</summary>
        public void SetBehindAction(Action action)
        {
            m_behindAction = action;
        }

        public PageType GetNowPage()
        {
            return m_nowPage;
        }

        public void PageJump(PageType page)
        {
            StartCoroutine(ChangePage(page));
        }

        public void GoToHome()
        {
            PageJump(PageType.Home);
        }

        private IEnumerator ChangePage(PageType page)
        {
            if (m_page != null)
            {
                Action fadeOut = m_fadeOutAction;
                m_fadeOutAction = null;
                fadeOut?.Invoke();

                LayoutUGUIRuntime runtime = m_page.GetComponent<LayoutUGUIRuntime>();
                while (runtime != null && runtime.Layout.Root.IsPlayingAll())
                {
                    yield return null;
                }
                Destroy(m_page);
            }
            m_nowPage = page;
            m_page = ResourceAccessor.GetPrefab("Home/" + page, transform);

            Action behind = m_behindAction;
            m_behindAction = null;
            behind?.Invoke();
        }
    }
}
