using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>The AI conversation screen's talk controls; the conversation log locks its talk button while the log is open.</summary>
    public class EnvisionAITalkButtonController : MonoBehaviour
    {
        [SerializeField]
        private Button m_talkButton;

        public void TalkButtonActive(bool isActive)
        {
            m_talkButton.interactable = isActive;
        }
    }
}
