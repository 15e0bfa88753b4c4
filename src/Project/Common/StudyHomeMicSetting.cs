using System.Collections;
using Project.Home;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The page of the mic setting: auto (the recogniser ends the learner's turn after a silence) or push to talk.
    /// A choice is saved to the server (SettingApiData); the back button returns to the page that opened it.
    /// </summary>
    public class StudyHomeMicSetting : MonoBehaviour
    {
        [SerializeField] private Button m_autoButton;
        [SerializeField] private Button m_pushButton;
        [SerializeField] private Text m_modeText;
        [SerializeField] private Button m_backButton;

        private SettingApiData m_settingApiData;

        public void SetAPI(SettingApiData settingApiData)
        {
            m_settingApiData = settingApiData;
        }

        /// <summary>What the back button does; the button shows only with isBack.</summary>
        public void SetBackEvent(UnityAction backAction, bool isBack)
        {
            m_backButton.gameObject.SetActive(isBack);
            m_backButton.onClick.RemoveAllListeners();
            m_backButton.onClick.AddListener(backAction);
        }

        /// <summary>Shows the setting in force; a choice then saves it.</summary>
        public IEnumerator SettingLoad()
        {
            m_autoButton.onClick.RemoveAllListeners();
            m_pushButton.onClick.RemoveAllListeners();
            m_autoButton.onClick.AddListener(() => StartCoroutine(Save(true)));
            m_pushButton.onClick.AddListener(() => StartCoroutine(Save(false)));
            ShowMode();
            yield break;
        }

        private IEnumerator Save(bool isAuto)
        {
            yield return m_settingApiData.SettingVoice(isAuto ? 1 : 0);
            PlayData.Instance.isVoiceRecognitionSwitchingEnabled = PlayData.Instance.isVoiceRecognitionSwitchingEnabledTemp;
            ShowMode();
        }

        private void ShowMode()
        {
            m_modeText.text = PlayData.Instance.isVoiceRecognitionSwitchingEnabled ? "オート" : "プッシュトーク";
        }
    }
}
