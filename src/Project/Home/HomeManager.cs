using System;
using UnityEngine;

namespace Project.Home
{
    /// <summary>
    /// The general user's home: the page shown and what the page does when it fades out. A page registers its
    /// fade-out action when it opens; the home runs it when the page is left.
    /// </summary>
    public class HomeManager : MonoBehaviour
    {
        private static HomeManager m_instance;
        private Action m_fadeOutAction;

        public static HomeManager Instance()
        {
            return m_instance;
        }

        private void Awake()
        {
            m_instance = this;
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
    }
}
