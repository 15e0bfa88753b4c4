using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Project.Common
{
    /// <summary>
    /// The AI conversation screen's talk controls, driven by EnvisionAITalkMainController: the partner's name and
    /// line, the learner's line, the mic (auto: the recogniser ends the learner's turn after a silence; push to
    /// talk: the talk button starts it, the end button ends it) with its level meter, and the menu (the log, quit).
    /// When the learner's speech has ended, IsAnswer is set for the main controller's Record step.
    /// </summary>
    public class EnvisionAITalkButtonController : MonoBehaviour
    {
        /// <summary>Whose turn it is: the partner's (Play), the learner's (Speak), or paused (Stop).</summary>
        public enum Status
        {
            Play,
            Speak,
            Stop,
        }

        /// <summary>The mic: listening by itself (auto), waiting while the partner speaks (justawait), push to talk (push).</summary>
        public enum MicStatus
        {
            auto,
            justawait,
            push,
        }

        [SerializeField] private Text m_speekerText;
        [SerializeField] private Text m_upperTalkTextEn;
        [SerializeField] private Text m_underTalkText;
        [SerializeField] private Text m_emotionText;
        /// <summary>The mic's area, shown once the partner's first line is there.</summary>
        [SerializeField] private GameObject m_speakBar;
        /// <summary>Shown while the mic listens by itself.</summary>
        [SerializeField] private GameObject m_autoObj;
        /// <summary>The push-to-talk button, and the one that ends the talk.</summary>
        [SerializeField] private Button m_talkButton;
        [SerializeField] private Button m_endTalkButton;
        /// <summary>The level meter: more of its steps show the louder the learner speaks.</summary>
        [SerializeField] private GameObject[] m_meterGageList;
        [SerializeField] private Button m_menuButton;
        [SerializeField] private GameObject m_menu;
        [SerializeField] private Button m_logButton;
        [SerializeField] private Button m_quitButton;
        [SerializeField] private Button m_menuCloseButton;
        [SerializeField] private Button m_skipButton;

        /// <summary>Set when the learner's speech has ended; the main controller clears it.</summary>
        public bool IsAnswer;
        /// <summary>Set when the recording of the learner's speech has ended.</summary>
        public bool IsEndRecordindg;

        private const float METER_MAX_VOLUME = 1200f;

        private EnvisionAITalkMainController m_main;
        private Status m_status = Status.Play;
        private Status m_beforeStopStatus = Status.Play;
        private MicStatus m_micStatus = MicStatus.justawait;
        private bool m_isMenuOpen;
        /// <summary>The talk has come to its end: the mic stays off.</summary>
        private bool m_isTalkEnd;
        /// <summary>Push to talk: the learner has ended the talk, the recogniser is finishing.</summary>
        private bool m_isPushEnding;

        /// <summary>The screen's main controller, above this layout once it is placed.</summary>
        private EnvisionAITalkMainController Main => m_main != null ? m_main : (m_main = GetComponentInParent<EnvisionAITalkMainController>());

        private void Awake()
        {
            m_talkButton.onClick.AddListener(TalkButton_OnClick);
            m_endTalkButton.onClick.AddListener(EndTalkButton_OnClick);
            m_menuButton.onClick.AddListener(() => ShowMenu(!m_isMenuOpen));
            m_menuCloseButton.onClick.AddListener(() => ShowMenu(false));
            m_logButton.onClick.AddListener(() => StartCoroutine(OpenLog()));
            m_quitButton.onClick.AddListener(QuitButton_OnClick);
            m_speakBar.SetActive(false);
            m_menu.SetActive(false);
            m_autoObj.SetActive(false);
            m_talkButton.gameObject.SetActive(false);
            m_endTalkButton.gameObject.SetActive(false);
            ChangeMeter(0f);
        }

        private void Update()
        {
            if (m_status != Status.Speak || IsAnswer)
            {
                // Listening waits while a popup is open (auto mode); it starts once the popup is gone.
                if (m_status == Status.Stop && !m_isMenuOpen && Main != null && PlayData.Instance.isVoiceRecognitionSwitchingEnabled
                    && Main.GetScenarioCommand() == "record" && !Main.IsPopupExist())
                {
                    Main.Resume();
                }
                return;
            }
            JuliusManager.Status julius = JuliusManager.GetStatus();
            bool isEnded = julius == JuliusManager.Status.End || (m_isPushEnding && julius == JuliusManager.Status.Initialize);
            if ((m_micStatus == MicStatus.auto || m_isPushEnding) && isEnded)
            {
                m_isPushEnding = false;
                IsEndRecordindg = true;
                IsAnswer = true;
                Main.isMicOn = false;
            }
        }

        // ---- turns ----

        public void SetStatus(Status status)
        {
            if (status == Status.Stop && m_status != Status.Stop)
            {
                m_beforeStopStatus = m_status;
            }
            m_status = status;
        }

        /// <summary>Back to the turn before the pause.</summary>
        public void SetStatus()
        {
            m_status = m_status == Status.Stop ? m_beforeStopStatus : m_status;
        }

        public Status GetScenarioStatus()
        {
            return m_status;
        }

        /// <summary>The talk has come to its end (true): the mic stays off from now on.</summary>
        public void setTestFlag(bool isEnd)
        {
            m_isTalkEnd = isEnd;
            if (isEnd)
            {
                m_autoObj.SetActive(false);
                m_talkButton.gameObject.SetActive(false);
                m_endTalkButton.gameObject.SetActive(false);
            }
        }

        // ---- the mic ----

        /// <summary>Shows the mic as the status says; the same status again only with isFocus (to apply it anew).</summary>
        public void ChangeMicStatus(MicStatus status, bool isFocus = false)
        {
            if (m_micStatus == status && !isFocus)
            {
                return;
            }
            m_micStatus = status;
            bool isTalkable = !m_isTalkEnd;
            switch (status)
            {
                case MicStatus.auto:
                    m_autoObj.SetActive(isTalkable);
                    m_talkButton.gameObject.SetActive(false);
                    m_endTalkButton.gameObject.SetActive(false);
                    SetButtonInteractable(isTalkable);
                    break;
                case MicStatus.push:
                    m_autoObj.SetActive(false);
                    m_talkButton.gameObject.SetActive(isTalkable);
                    m_endTalkButton.gameObject.SetActive(false);
                    SetButtonInteractable(isTalkable);
                    break;
                case MicStatus.justawait:
                    m_autoObj.SetActive(false);
                    m_talkButton.gameObject.SetActive(isTalkable && !PlayData.Instance.isVoiceRecognitionSwitchingEnabled);
                    m_endTalkButton.gameObject.SetActive(false);
                    SetButtonInteractable(false);
                    ChangeMeter(0f);
                    break;
            }
        }

        /// <summary>Shows the mic's area (after the partner's first line).</summary>
        public void EnableSpeakBar()
        {
            m_speakBar.SetActive(true);
        }

        /// <summary>Whether the mic's buttons can be pushed.</summary>
        public void MicButtonSetValid(bool value)
        {
            m_talkButton.interactable = value;
            m_endTalkButton.interactable = value;
        }

        /// <summary>Whether the learner can talk now (the talk buttons).</summary>
        public void SetButtonInteractable(bool value)
        {
            m_talkButton.interactable = value;
            m_endTalkButton.interactable = value;
        }

        /// <summary>Whether the screen's other buttons (the menu) can be pushed.</summary>
        public void EnvisionSetButtonInteractable(bool value)
        {
            m_menuButton.interactable = value;
            m_logButton.interactable = value;
            m_quitButton.interactable = value;
        }

        /// <summary>The push-to-talk button; the conversation log locks it while a voice replays.</summary>
        public void TalkButtonActive(bool isActive)
        {
            m_talkButton.interactable = isActive;
        }

        public void setSkipButtonEnable(bool isEnable)
        {
            m_skipButton.gameObject.SetActive(isEnable);
        }

        private void TalkButton_OnClick()
        {
            if (m_status != Status.Speak || m_micStatus != MicStatus.push)
            {
                return;
            }
            Main.isMicOn = true;
            Main.StartJulius();
            m_talkButton.gameObject.SetActive(false);
            m_endTalkButton.gameObject.SetActive(true);
            m_endTalkButton.interactable = true;
        }

        private void EndTalkButton_OnClick()
        {
            if (!Main.isMicOn)
            {
                return;
            }
            m_endTalkButton.gameObject.SetActive(false);
            m_isPushEnding = true;
            JuliusManager.Instance.Stop(false);
        }

        /// <summary>Follows the mic's level while the recogniser listens.</summary>
        public IEnumerator MetaerGage()
        {
            while (JuliusManager.GetStatus() == JuliusManager.Status.Initialize)
            {
                yield return null;
            }
            while (JuliusManager.GetStatus() == JuliusManager.Status.Start || JuliusManager.GetStatus() == JuliusManager.Status.Recognition)
            {
                ChangeMeter(JuliusManager.Instance.GetVolume() / METER_MAX_VOLUME);
                yield return null;
            }
            ChangeMeter(0f);
        }

        private void ChangeMeter(float rate)
        {
            int shown = Mathf.CeilToInt(Mathf.Clamp01(rate) * m_meterGageList.Length);
            for (int i = 0; i < m_meterGageList.Length; i++)
            {
                m_meterGageList[i].SetActive(i < shown);
            }
        }

        // ---- the texts ----

        public Text GetSpeekerText()
        {
            return m_speekerText;
        }

        public Text GetUpperTalkTextEn()
        {
            return m_upperTalkTextEn;
        }

        public Text GetUnderTalkText()
        {
            return m_underTalkText;
        }

        public Text GetEmotionText()
        {
            return m_emotionText;
        }

        /// <summary>The partner's name, from the character being talked with.</summary>
        public void SetCharacterName()
        {
            m_speekerText.text = PlayData.GetCharName(((PlayData.PlayCharName)PlayData.Instance.m_playCharacterID).ToString());
        }

        public void SpeekTextClear()
        {
            m_speekerText.text = "";
            m_upperTalkTextEn.text = "";
            m_underTalkText.text = "";
            m_emotionText.text = "";
        }

        public void SpeekUpperTextClear()
        {
            m_upperTalkTextEn.text = "";
        }

        // ---- the menu ----

        public bool getMenuOpen()
        {
            return m_isMenuOpen;
        }

        private void ShowMenu(bool isOpen)
        {
            m_isMenuOpen = isOpen;
            m_menu.SetActive(isOpen);
        }

        /// <summary>The log: the talk pauses while it is open and goes on once it is closed.</summary>
        private IEnumerator OpenLog()
        {
            ShowMenu(false);
            m_isMenuOpen = true;
            yield return Main.Pause();
            yield return Main.OpenLog();
            m_isMenuOpen = false;
            Main.Resume();
        }

        /// <summary>Quit, after the learner confirms: back to the lessons (the conversation can be resumed later).</summary>
        private void QuitButton_OnClick()
        {
            ShowMenu(false);
            m_isMenuOpen = true;
            StartCoroutine(Main.Pause());
            var popup = PopupManager.GetEnvision_SpeechOkCancelSmallPopup().GetComponent<Envision_PopupController>();
            popup.SetPushCheck();
            popup.DataRepair(null, "終了しますか?", "会話を中断し、コンテンツ一覧画面に\n移ります。",
                () =>
                {
                    Main.QuitQuest();
                },
                () =>
                {
                    PopupManager.ReleasePopup();
                    m_isMenuOpen = false;
                    Main.Resume();
                });
        }
    }
}
