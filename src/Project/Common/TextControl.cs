using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>Shows the screens' texts: at once, or typed out a character at a time while isMonitored is true.</summary>
    public class TextControl : MonoBehaviour
    {
        private const float CHARACTER_TIME = 0.03f;

        public bool isMonitored { get; private set; }

        private Coroutine m_typing;

        public void SetText(Text text, string message)
        {
            text.text = message;
        }

        /// <summary>Types the message out into the text; isMonitored is true until it is all shown.</summary>
        public void SetMonitoringText(Text text, string message)
        {
            if (m_typing != null)
            {
                StopCoroutine(m_typing);
            }
            m_typing = StartCoroutine(TypeText(text, message));
        }

        private IEnumerator TypeText(Text text, string message)
        {
            isMonitored = true;
            for (int i = 1; i <= message.Length; i++)
            {
                text.text = message.Substring(0, i);
                yield return new WaitForSeconds(CHARACTER_TIME);
            }
            isMonitored = false;
        }
    }
}
