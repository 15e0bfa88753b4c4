using System;
using System.Collections;
using Project.Common;
using ToolSystem.Gfx;
using UnityEngine;
using UnityEngine.UI;

namespace Project.StudyHome
{
    /// <summary>
    /// The pages that open over the study home (the vocabulary book, Prefabs/UI/StudyHome/NAME). A page registers
    /// the action it runs when it fades out; the back button runs it, waits for the page's views to finish
    /// their animations, closes the page and hands back to the screen that opened it.
    /// </summary>
    public class StudyHomeController : MonoBehaviour
    {
        [SerializeField] private Transform _pageRoot = default;
        [SerializeField] private Button _pageBackButton = default;

        private static StudyHomeController m_instance;
        private GameObject m_page;
        private Action m_fadeOutAction;
        private Action m_closeAction;

        public static StudyHomeController Instance()
        {
            return m_instance;
        }

        private void Awake()
        {
            m_instance = this;
            _pageBackButton.onClick.AddListener(() => StartCoroutine(ClosePage()));
            _pageBackButton.gameObject.SetActive(false);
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

        /// <summary>Opens a page over the study home; closeAction runs once it is closed.</summary>
        public void OpenPage(string name, Action closeAction)
        {
            if (m_page != null)
            {
                return;
            }
            m_closeAction = closeAction;
            m_page = ResourceAccessor.GetPrefab("StudyHome/" + name, _pageRoot);
            _pageBackButton.gameObject.SetActive(true);
        }

        private IEnumerator ClosePage()
        {
            if (m_page == null)
            {
                yield break;
            }
            _pageBackButton.gameObject.SetActive(false);
            Action fadeOut = m_fadeOutAction;
            m_fadeOutAction = null;
            fadeOut?.Invoke();

            LayoutUGUIRuntime runtime = m_page.GetComponent<LayoutUGUIRuntime>();
            while (runtime != null && runtime.Layout.Root.IsPlayingAll())
            {
                yield return null;
            }
            Destroy(m_page);
            m_page = null;

            Action close = m_closeAction;
            m_closeAction = null;
            close?.Invoke();
        }
    }
}
