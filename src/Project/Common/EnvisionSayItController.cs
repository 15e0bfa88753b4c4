/*
 * Drives the speaking-practice screen: it shows the controls, switches between automatic listening
 * and push-to-talk, shows evaluations and plays back recordings. It supports two layouts, chosen
 * at run time by PlayData.Instance.IsEnvisionFlag. Most logic centres on m_micStatus.
 * ChangeMicStatus is the one place that moves it, and it updates every dependent button, indicator
 * and animation in a single switch. Coroutines poll the scenario manager's status and
 * JuliusManager's static status each frame, and they use shared flags (m_isClick, isPush,
 * isPlayVoice, IsWaitVoice, isChangeMode, IsMicOnOffChange) to keep overlapping button presses
 * from running the same flow twice. Start must run after OptionSetting, which fetches the menu
 * toggle that later button updates rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Project.Home;
using ToolSystem.Gfx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using static Project.Common.WebApiManager;

namespace Project.Common
{
    /// <summary>
    /// Start needs m_toggleMenuButton to be assigned by OptionSetting first. The initial
    /// ChangeMicStatus(MicStatus.justawait) call reaches SetButtonInteractable, which calls
    /// SetValid on that toggle.
    /// </summary>
    public class EnvisionSayItController : PrefabObjectBase
    {
        /// <summary>
        /// Fields prefixed m_env belong to the Envision layout. Most are touched only when
        /// PlayData.Instance.IsEnvisionFlag is set. m_envShadow, m_envSkipButton, m_envRepeatButton
        /// and m_envCharSpeakObj are also written on paths that do not check the flag, so they must
        /// be assigned in both layouts.
        /// </summary>
        [Header("Envision")]

        [SerializeField]
        private GameObject m_envMainObj;

        [SerializeField]
        private Text m_envCharTextEn;
        [SerializeField]
        private Text m_envCharTextJp;

        [SerializeField]
        private Button m_envButtonSingleSampleVoice;
        [SerializeField]
        private List<Button> m_envButtonDoubleSampleVoice;
        [SerializeField]
        private List<Button> m_envButtonTripleSampleVoice;
        [SerializeField]
        private Button m_envAutoButton;
        [SerializeField]
        private Button m_envPushToTalkButton;
        [SerializeField]
        private Button m_envEndToTalkButton;
        [SerializeField]
        private GameObject m_envDisableButtonObj;
        [SerializeField]
        private GameObject m_envShadow;
        [SerializeField]
        private GameObject m_envShadowAndroid;
        [SerializeField]
        private GameObject m_envShadowIos;
        [SerializeField]
        private GameObject m_envAutoObj;
        [SerializeField]
        private GameObject m_envPushToTalkObj;
        [SerializeField]
        private GameObject m_envMicVolumeObj;
        [SerializeField]
        private GameObject m_envLoadingObj;

        [SerializeField]
        private Button m_envSkipButton;
        [SerializeField]
        private Button m_envToNormalModeButton;
        [SerializeField]
        private GameObject m_envToRealModeButton;
        [SerializeField]
        private GameObject m_envModeChangeFillter;
        [SerializeField]
        private GameObject m_envModeChangeObj;
        [SerializeField]
        private Image m_envSwipBG;
        [SerializeField]
        private Image m_envSwipArrow;
        [SerializeField]
        private Text m_envToNormalModeText;
        [SerializeField]
        private Text m_envToRealModeText;

        [SerializeField]
        private GameObject m_envModeChangeButtonEnd;

        [SerializeField]
        private GameObject m_envEvaluationObj;

        [SerializeField]
        private Button m_envRepeatButton;
        [SerializeField]
        private Button m_envEndButton;

        [SerializeField]
        private GameObject m_envCharSpeakObj;
        [SerializeField]
        private GameObject m_envQuizAnswerObj;
        [SerializeField]
        private Text m_envQuizAnswerEN;
        [SerializeField]
        private Text m_envQuizAnswerJP;


        [SerializeField]
        private GameObject m_envPlayerSpeakObj;

        [SerializeField]
        private Text m_envCharacterName;
        [SerializeField]
        private GameObject m_envCharcterNamePanel;

        [SerializeField]
        private RawImageEx[] m_envDisableImage;
        [SerializeField]
        private LayoutUGUIHitOnly[] m_envMenuHitCheck;
        [SerializeField]
        private GameObject m_envDisableMic;

        [SerializeField]
        private GameObject m_Timer;
        [SerializeField]
        private Text m_timerText;

        [SerializeField]
        private GameObject m_envRecordBtParent;
        [SerializeField]
        private Button m_envRecordButton;
        [SerializeField]
        private Button m_envPlayRecord;
        [SerializeField]
        private Button m_envGotoNext;
        [SerializeField]
        private Text m_envJapaneseText;
        [SerializeField]
        private Transform m_charImagePos;
        [SerializeField]
        private string m_defaultMotionName = "F01W01";
        /// <summary>
        /// True from a press on an Envision mode-change icon until the release coroutine handles
        /// it. While it is true, Update calls ModeChangeButton_OnHold every frame to drag the icon.
        /// </summary>
        private bool isModeChangeButtonDown;
        /// <summary>
        /// Set while ModeChangeButton_OnDown_cr is opening the menu. The release coroutine waits
        /// for it to clear before undoing anything, so a quick tap cannot close the menu before it
        /// has opened.
        /// </summary>
        private bool isMenuOpening;
        /// <summary>
        /// Marks that ModeChangeButton_OnUp_cr is running. It is cleared only when that coroutine
        /// finishes.
        /// </summary>
        private bool isMenuClosing;
        /// <summary>
        /// Set when a drag ends on a mode switch and cleared by MicStateChange(bool) half a second
        /// after the new mode is in place. MenuButton skips pausing the scenario while it is set,
        /// and the release coroutine waits for it before closing the menu.
        /// </summary>
        private bool isChangeMode;
        /// <summary>
        /// Remembers whether TalkTextButton_OnClick last showed the character speech panel. Start
        /// reads it so that Try mode does not hide a panel the user asked for.
        /// </summary>
        private bool isTalkTextButton;
        /// <summary>
        /// Set once the user starts a recording take in the Envision layout. While it is set,
        /// EnvisionSetButtonInteractable refuses to re-enable the repeat button, and the record
        /// buttons are not re-enabled after a repeat.
        /// </summary>
        private bool isClickRecording;
        /// <summary>
        /// Marks that the current speaking turn is over. TalkButtonActive refuses to re-enable the
        /// talk buttons while it is set. The next press of the push-to-talk button consumes it and
        /// starts a retry take.
        /// </summary>
        private bool isSpeakOver;
        /// <summary>
        /// Anchored position of the Envision mode-change icon, captured in Start. Both icons snap
        /// back here after a drag.
        /// </summary>
        private Vector3 m_defaultIconPos = Vector3.zero;
        /// <summary>
        /// Left limit for a drag: the default icon position shifted 7 units right.
        /// ModeChangeButton_OnHold clamps the dragged icon between this x and the end marker's x.
        /// </summary>
        private Vector3 m_defaultIconPushPos = Vector3.zero;

        /// <summary>
        /// Fetched from m_envEvaluationObj in the Envision branch of Start. EnvisionEvaluationValid
        /// hands the three rank numbers to it.
        /// </summary>
        private EnvisionEvaluationManager m_evaluationManager;

        [Space(25)]
        [SerializeField] private TextAsset m_objfile;

        //発話中画面の案内
        [SerializeField]
        private UguiInfoComponent m_upperSpeak;
        [SerializeField]
        private UguiInfoComponent m_underSpeak;

        //共通フッター内
        [SerializeField]
        private UguiInfoComponent m_footerButtons;

        //共通 メニュー
        [SerializeField]
        private UguiInfoComponent m_sideMenu;

        //エミーウインドウ
        [SerializeField]
        private UguiInfoComponent m_emmyWindow;
        [SerializeField]
        private UguiInfoComponent m_emmyFace;
        [SerializeField]
        private UguiInfoComponent m_emmySign;
        [SerializeField]
        private UguiInfoComponent m_emmyFrame;
        [SerializeField]
        private Text m_emmyText;

        //クエスト会話ウインドウ
        [SerializeField]
        private Text m_speekerName;
        [SerializeField]
        private Text m_upperTalkTextEn;
        [SerializeField]
        private Text m_upperTalkTextJp;
        [SerializeField]
        private Text m_underTalkText;

        //下部左上スキップボタン
        [SerializeField]
        private Button m_skipButton;
        [SerializeField]
        private List<UguiInfoComponent> m_skipButtonPartsList;

        //スピーキングモード切り替えボタン
        [SerializeField]
        private UguiInfoComponent m_micOnButton;
        [SerializeField]
        private UguiInfoComponent m_micOffButton;
        [SerializeField]
        private UguiInfoComponent m_micChangeEffect;
        [SerializeField]
        private UguiInfoComponent m_speakNow;
        [SerializeField]
        private UguiInfoComponent m_pushToTalk;

        //オート項目
        [SerializeField]
        private UguiInfoComponent m_autoButton;
        [SerializeField]
        private UguiInfoComponent m_autoButtonColor;
        [SerializeField]
        private UguiInfoComponent m_autoButtonFrame;
        [SerializeField]
        private UguiInfoComponent m_autoButtonEffect;
        [SerializeField]
        private UguiInfoComponent m_autoButtonText;
        [SerializeField]
        private UguiInfoComponent m_autoButtonMark;

        //オート項目
        [SerializeField]
        private UguiInfoComponent m_pushButton;
        [SerializeField]
        private UnityEngine.UI.Button m_startToTalkButton;
        [SerializeField]
        private UnityEngine.UI.Button m_endToTalkButton;
        [SerializeField]
        private UnityEngine.UI.Button m_autoObjectButton;
        [SerializeField]
        private Animator m_startToTalkAnimator;
        [SerializeField]
        private Animator m_endToTalkAnimator;
        [SerializeField]
        private Animator m_autoObjectAnimator;
        [SerializeField]
        private GameObject m_micWait;
        [SerializeField]
        private GameObject m_micSpeak;
        [SerializeField]
        private Animator m_micSpeakAnimator;
        [SerializeField]
        private GameObject m_mic;
        [SerializeField]
        private GameObject m_meterGage;
        [SerializeField]
        private List<GameObject> m_meterGageList;

        [SerializeField]
        private UguiInfoComponent m_pushButtonColor;
        [SerializeField]
        private UguiInfoComponent m_pushButtonFrame;
        [SerializeField]
        private UguiInfoComponent m_pushButtonEffect;
        [SerializeField]
        private UguiInfoComponent m_pushButtonText;
        [SerializeField]
        private UguiInfoComponent m_pushButtonMark;

        //共通 下メニュー
        [SerializeField]
        private UguiInfoComponent m_menuButton;
        private LayoutUGUIToggle m_toggleMenuButton;

        [SerializeField]
        private UguiInfoComponent m_logButton;
        [SerializeField]
        private UguiInfoComponent m_retireButton;
        [SerializeField]
        private UguiInfoComponent m_helpButton;

        //オート設定ボタン
        [SerializeField]
        private Button m_autoRecognitionButton;
        [SerializeField]
        private GameObject m_autoButtonparent;

        //オート設定ポップアップ
        [SerializeField]
        private Animator m_autoPopupAnimator;
        [SerializeField]
        private Button m_autoPopupOnButton;
        [SerializeField]
        private Button m_autoPopupOffButton;

        //4つの音声ボタン
        [SerializeField]
        private UguiInfoComponent m_buttonSingleSampleVoice;
        [SerializeField]
        private List<UguiInfoComponent> m_buttonDoubleSampleVoice;
        [SerializeField]
        private List<UguiInfoComponent> m_buttonTripleSampleVoice;

        //評価
        [SerializeField]
        private UguiInfoComponent m_eval;
        [SerializeField]
        private GameObject m_evalPERFECT;
        [SerializeField]
        private Image m_evalOncemoreImage;
        [SerializeField]
        private Animator m_evalOncemoreAnimator;
        [SerializeField]
        private List<Sprite> m_evalSpriteList;
        /// <summary>
        /// Values index m_evalSpriteList, so the list needs a sprite at each of indices 0 to 3 that
        /// EvaluationValid uses. PERFECT uses a separate object instead of a sprite.
        /// </summary>
        private enum EvalKind
        {
            oncemore = 0,
            Nice,
            Great,
            EXCELLENT,
            PERFECT,
        }

        //ミニ評価
        [SerializeField]
        private Animator m_miniCharaEvalAnimator;
        [SerializeField]
        private List<Image> m_miniCharaRankImageList;
        [SerializeField]
        private List<Sprite> m_miniCharaRankSpriteList;
        [SerializeField]
        private List<Image> m_miniCharaExpressionImageList;
        [SerializeField]
        private List<Sprite> m_miniCharaExpressionPronunciationSpriteList;
        [SerializeField]
        private List<Sprite> m_miniCharaExpressionFluencySpriteList;
        [SerializeField]
        private List<Sprite> m_miniCharaExpressionImpressionSpriteList;
        [SerializeField]
        private List<Image> m_miniCharaCircleImageList;
        [SerializeField]
        private List<Sprite> m_miniCharaCircleSpriteList;

        private enum EvalMiniCharaExpressionKind
        {
            Sad = 0,
            Laugh,
            Smile,
        }
        /// <summary>
        /// Used as indices into the three mini-character image lists (rank, expression, circle), so
        /// each list needs three entries in this order.
        /// </summary>
        private enum EvalMiniCharaRank
        {
            Pronunciation = 0,
            Fluency,
            Impression,

        }
        /// <summary>
        /// The values index each sprite list passed to GetRankSprite, so every such list needs five
        /// entries, ordered from D at index 0 to S at index 4.
        /// </summary>
        private enum EvalRankKind
        {
            D = 0,
            C,
            B,
            A,
            S,
        }

        //お手本・録音と再生ボタン
        [SerializeField]
        private UguiInfoComponent m_buttonSet;
        [SerializeField]
        private UguiInfoComponent m_recordingButton;
        [SerializeField]
        private UguiInfoComponent m_modelPlayButton;
        [SerializeField]
        private UguiInfoComponent m_recordPlayButton;

        /// <summary>
        /// Write-only. Shows or hides the whole Envision record button group, and does nothing when
        /// the parent is not assigned.
        /// </summary>
        public bool RecordButtonShow
        {
            set
            {
                if (m_envRecordBtParent != null)
                {
                    m_envRecordBtParent.SetActive(value);
                }
            }
        }

        /// <summary>
        /// The getter reports false when the button is not assigned, so callers cannot tell
        /// "missing" from "disabled".
        /// </summary>
        public bool RecordButtonActive
        {
            get
            {
                return m_envRecordButton != null && m_envRecordButton.interactable;
            }
            set
            {
                if (m_envRecordButton != null)
                {
                    m_envRecordButton.interactable = value;
                }
            }
        }

        public bool PlayRecordButtonActive
        {
            set
            {
                if (m_envPlayRecord != null)
                {
                    m_envPlayRecord.interactable = value;
                }
            }
        }

        public bool GoToNextButtonActive
        {
            set
            {
                if (m_envGotoNext != null)
                {
                    m_envGotoNext.interactable = value;
                }
            }
        }

        public Text JapaneseText
        {
            get
            {
                return m_envJapaneseText;
            }
        }

        public Transform charImagePos
        {
            get
            {
                return m_charImagePos;
            }
        }

        /// <summary>
        /// 開始時のモーション
        /// </summary>
        public string DefaultMotionName
        {
            get
            {
                return m_defaultMotionName;
            }
        }

        /// <summary>
        /// Write-only access to isClickRecording, letting the scenario side clear or set the
        /// recording-take lock.
        /// </summary>
        public bool IsClickRecording
        {
            set
            {
                isClickRecording = value;
            }
        }

        /// <summary>
        /// Shared with the scenario side. Setting it true blocks TalkButtonActive from re-enabling
        /// talk buttons until a new take starts.
        /// </summary>
        public bool IsSpeakOver
        {
            get { return isSpeakOver; }
            set
            {
                isSpeakOver = value;
            }
        }

        public bool ShowTimer
        {
            set
            {
                if (m_Timer != null)
                {
                    m_Timer.SetActive(value);
                }
            }
        }

        /// <summary>
        /// Returns the serialized timer text, or null when it is not assigned.
        /// </summary>
        public Text TimerText
        {
            get
            {
                if (m_timerText != null)
                {
                    return m_timerText;
                }
                else
                {
                    return null;
                }
            }
        }

        [SerializeField]
        private List<UguiInfoComponent> m_questionIcoSayagainList;

        /// <summary>
        /// Click lock shared by the menu, log, retire, help and skip buttons. Each handler ignores
        /// the click while it is set, and the flow it starts clears it when done. Opening the menu
        /// through MenuButton also sets it and clears it at the end.
        /// </summary>
        private bool m_isClick = false;
        public bool IsClick
        {
            get { return m_isClick; }
            set { m_isClick = value; }
        }

        //録音したファイルを再生
        private AudioClip recordingAudioClip;
        /// <summary>
        /// Becomes true once the menu opened by a retire press has finished opening. CloseRetire
        /// waits on it so that closing never overlaps the open animation and pause.
        /// </summary>
        private bool m_isRetireCloseCheck = false;

        /// <summary>
        /// When set in the inspector, OnApplicationPause does nothing at all.
        /// </summary>
        [SerializeField]
        private bool _isStopPause = false;

        /// <summary>
        /// Invoked with the new auto-mode value after either MicStateChange coroutine flips the
        /// mode.
        /// </summary>
        public Action<bool> Callback_MicModeChange;
        /// <summary>
        /// A SettingApiData component added at run time in Start. The auto on/off handlers use it
        /// to send the chosen recognition mode as 1 or 0.
        /// </summary>
        private SettingApiData isSettingApiData;
        private EnvisionSayItManager m_scenarioManager;
        /// <summary>
        /// Starts as non, which matches no real state. The first ChangeMicStatus call therefore
        /// always applies.
        /// </summary>
        private MicStatus m_micStatus = MicStatus.non;
        /// <summary>
        /// Mirrors PlayData.Instance.isVoiceRecognitionSwitchingEnabled. MicOnOffButton_Init
        /// overwrites this default from PlayData, and the MicStateChange coroutines update it.
        /// </summary>
        private bool isAutoMode = true;
        /// <summary>
        /// True from a talk-button release until ReleaseSpeakButton finishes. It blocks a second
        /// release and a new press meanwhile. ChangeMicStatus(justawait) clears it, which makes a
        /// pending ReleaseSpeakButton abandon its work.
        /// </summary>
        private bool isPush;
        /// <summary>
        /// True while a model or recorded voice is playing. Playback handlers refuse to start a
        /// second clip, and WaitVoiceEnd and menu closing wait on it.
        /// </summary>
        private bool isPlayVoice;
        /// <summary>
        /// Set when the app is paused in auto mode with listening active. LostFocusCheck uses it to
        /// start JuliusManager again after the app resumes.
        /// </summary>
        public bool isRestartJulius;
        /// <summary>
        /// Set when a pause hits push-to-talk mid-take. The next ChangeMicStatus(judging) then
        /// skips its judging visuals once and clears the flag.
        /// </summary>
        public bool isPause;
        /// <summary>
        /// Set when JuliusManager stops on its own (StopJuliusAction) rather than by a button
        /// release. The next push case of ChangeMicStatus uses it to show the start button again,
        /// then clears it.
        /// </summary>
        private bool isAutoStop;
        public bool isRecovery;
        private RectTransform normalRectTransform;
        private RectTransform realRectTransform;
        private RectTransform endRectTransform;

        /// <summary>
        /// Set when the app resumes from a pause. While it is true, Update does nothing but call
        /// LostFocusCheck.
        /// </summary>
        public bool isLostFocus { get; private set; }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Nothing is handled while JuliusManager is still NONE or Initializing, in either
            // direction, so a pause before listening starts changes no state.
            if (_isStopPause) { return; }

            if (JuliusManager.GetStatus() == JuliusManager.Status.NONE || JuliusManager.GetStatus() == JuliusManager.Status.Initialize)
            {
                return;
            }

            if (pauseStatus)
            {
                // Only an active session (Start or Recognition) is stopped. In push mode, if the
                // push-to-talk button is hidden (a take was in progress), the start button is
                // brought back and isPause makes the coming judging transition skip its visuals.
                if (JuliusManager.GetStatus() == JuliusManager.Status.Start || JuliusManager.GetStatus() == JuliusManager.Status.Recognition)
                {
                    JuliusManager.Instance.Stop(false);
                    if (!isAutoMode && !m_envPushToTalkButton.gameObject.activeSelf)
                    {
                        StartTalkButtonActive(true);
                        isPause = true;
                    }
                    // Records how to recover after resume: auto mode restarts JuliusManager
                    // through LostFocusCheck, while push mode leaves the restart to the scenario
                    // manager's isRestartPushToTalk flag.
                    isRestartJulius = isAutoMode ? true : false;
                    m_scenarioManager.isRestartPushToTalk = isAutoMode ? false : true;
                }
            }
            else
            {
                // On resume the mic drops to justawait, which also clears isPush and hides the
                // speak indicators. The menu toggle is locked, and isLostFocus hands every
                // following frame to LostFocusCheck until the mic mode is restored.
                ChangeMicStatus(MicStatus.justawait);
                m_toggleMenuButton.SetValid(false);
                isLostFocus = true;
            }
        }

        /// <summary>
        /// Sets up the menu toggle used by Start and by SetButtonInteractable, and puts both speak
        /// indicators on their "non" animation so neither shows before the first mic state is
        /// applied.
        /// </summary>
        public override void OptionSetting()
        {
            m_toggleMenuButton = m_menuButton.GetComponent<LayoutUGUIToggle>();
            m_toggleMenuButton.Toggle.isOn = true;

            m_speakNow.View.StartAnimGoStop("non");
            m_pushToTalk.View.StartAnimGoStop("non");
        }

        // Use this for initialization
        void Start()
        {
            // In Try mode the character speech panel starts hidden unless TalkTextButton_OnClick
            // has already asked for it.
            if (PlayData.Instance.LPTMode == PlayData.LPT.Try && !isTalkTextButton)
            {
                if (m_envCharSpeakObj.gameObject.activeInHierarchy)
                {
                    m_envCharSpeakObj.gameObject.SetActive(false);
                }
            }

            isSettingApiData = base.gameObject.AddComponent<SettingApiData>();

            // Walks every child Text, including inactive ones. Texts whose object name contains
            // "jpn" get the fixed colour (69, 56, 55)/255 through their UguiInfoComponent, and in
            // the Envision layout every text gets a line spacing of 1. Each "jpn" text must carry
            // a UguiInfoComponent.
            Text[] texts = GetComponentsInChildren<Text>(true);
            foreach (Text text in texts)
            {
                if (text.name.Contains("jpn"))
                {
                    UguiInfoComponent info = text.GetComponent<UguiInfoComponent>();
                    info.View.Col = new Color(69.0f / 255.0f, 56.0f / 255.0f, 55.0f / 255.0f, 1);
                }
                if (PlayData.Instance.IsEnvisionFlag)
                {
                    text.lineSpacing = 1f;
                }
            }

            // Hides every say-again icon view. StartCoQestionIconSayagain(true) later re-enables
            // them parked off position.
            foreach (UguiInfoComponent item in m_questionIcoSayagainList)
            {
                item.View.enabled = false;
            }

            // Picks the scenario manager on the root object by content case: translation lessons
            // use EnvisionTranslationManager and reading lessons use EnvisionReadingManager.
            // Almost every later method goes through m_scenarioManager, and other content cases
            // leave it unassigned here.
            if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.TRANSLATION_Words ||
                PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.TRANSLATION_Sentences)
            {
                m_scenarioManager = gameObject.transform.root.gameObject.GetComponent<EnvisionTranslationManager>();
            }
            else if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.READING)
            {
                m_scenarioManager = gameObject.transform.root.gameObject.GetComponent<EnvisionReadingManager>();
            }

            // Snapshot of the recognition setting at scene start. The auto on/off handlers compare
            // against it and only send SettingVoice when the new choice differs from this
            // snapshot.
            PlayData.Instance.isVoiceRecognitionSwitchingEnabledTemp =
                PlayData.Instance.isVoiceRecognitionSwitchingEnabled;

            // The two layouts wire different controls. The classic branch hooks up the
            // LayoutUGUIButton-based footer, menu, mic and record controls, while the Envision
            // branch wires uGUI Buttons and the draggable mode icons.
            if (!PlayData.Instance.IsEnvisionFlag)
            {
                m_skipButton.onClick.AddListener(SkipButton_OnClick);
                m_micOnButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(MicOnOffButton_OnClick);
                m_micOffButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(MicOnOffButton_OnClick);
                m_toggleMenuButton.onClick.AddListener(()=>MenuButton_OnClick());
                m_logButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(()=>LogButton_OnClick());
                m_retireButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(()=>RetireButton_OnClick());
                m_helpButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(()=>HelpButton_OnClick());
                m_autoRecognitionButton.onClick.AddListener(()=>AutoButton_OnClick());
                m_autoPopupOnButton.onClick.AddListener(()=>AutoPopupOnButton_OnClick());
                m_autoPopupOffButton.onClick.AddListener(()=>AutoPopupOffButton_OnClick());
                m_recordingButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(()=>RecordingButton_OnClick());
                m_modelPlayButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(()=>ModelPlayButton_OnClick());
                m_recordPlayButton.GetComponent<LayoutUGUIButton>().onClick.AddListener(()=>RecordPlayButton_OnClick());

                ResourceAccessor.GetPrefab("oth_message_layout_root", m_emmyWindow.transform.parent);

                //LayoutUGUIButtonを使うと初回反応しない
                EventTrigger pushEvent = m_pushButton.gameObject.AddComponent<EventTrigger>();

                // Pointer down starts a push-to-talk take and pointer up releases it, giving a
                // press-and-hold control on the classic push button. The separate start and end
                // buttons below call the same two handlers on click.
                EventTrigger.Entry pointerDown = new EventTrigger.Entry();
                pointerDown.eventID = EventTriggerType.PointerDown;
                pointerDown.callback.AddListener((x) => SpeakButton_OnPointerDown());

                pushEvent.triggers.Add(pointerDown);

                EventTrigger.Entry pointerUp = new EventTrigger.Entry();
                pointerUp.eventID = EventTriggerType.PointerUp;
                pointerUp.callback.AddListener((x) => SpeakButton_OnPointerUp(true));

                pushEvent.triggers.Add(pointerUp);

                m_startToTalkButton.onClick.AddListener(() => { SpeakButton_OnPointerDown(); });
                m_endToTalkButton.onClick.AddListener(() => { SpeakButton_OnPointerUp(true); });
            }
            else
            {
                JapaneseText.text = "";
                m_envCharTextEn.text = "";
                m_envCharTextJp.text = "";
                m_envRecordButton.onClick.AddListener(() => EnvisionRecordingButton_OnClick());
                m_envPlayRecord.onClick.AddListener(() => EnvisionRecordPlayButton_OnClick());
                // Going to the next item only works while the scenario is in Speak. It clears the
                // take flags, hides the record buttons, blocks input, and asks the manager to
                // continue with IsNext set.
                m_envGotoNext.onClick.AddListener(() => {
                    if (m_scenarioManager.GetScenarioStatus() == EnvisionSayItManager.Status.Speak)
                    {
                        isSpeakOver = false;
                        isClickRecording = false;
                        SetRecordBtShow(false);
                        SetButtonInteractable(false);
                        m_scenarioManager.IsNext = true;
                        m_scenarioManager.ReStartScenario();
                    }
                });
                // Envision start state: record buttons hidden, the classic layout's blocking
                // images, hit checks and mic cover disabled, and the talk log cleared.
                SetRecordBtShow(false);
                foreach (RawImageEx item in m_envDisableImage)
                {
                    item.enabled = false;
                }

                foreach (LayoutUGUIHitOnly item in m_envMenuHitCheck)
                {
                    item.enabled = false;
                }

                m_envDisableMic.SetActive(false);
                m_envShadowAndroid.SetActive(true);
                PlayData.Instance.m_talkLogList.Clear();
                m_evaluationManager = m_envEvaluationObj.GetComponent<EnvisionEvaluationManager>();
                m_envPushToTalkButton.onClick.AddListener(() => { SpeakButton_OnPointerDown(); });
                m_envEndToTalkButton.onClick.AddListener(() => { SpeakButton_OnPointerUp(true); });
                m_envSkipButton.onClick.AddListener(() => SkipButton_OnClick());
                m_envEndButton.onClick.AddListener(() => { RetireButton_OnClick(); });
                m_envRepeatButton.onClick.AddListener(() => { StartCoroutine(RepeatVoiceButton_OnClick()); });

                // Both mode-change icons get raw pointer down and up triggers. Down starts the
                // drag and opens the menu. Up decides whether the drag reached the end marker and
                // switches mode.
                EventTrigger eventTriggerToNormalModeButton = m_envToNormalModeButton.gameObject.AddComponent<EventTrigger>();
                EventTrigger.Entry pointerDownModeChange = new EventTrigger.Entry();
                pointerDownModeChange.eventID = EventTriggerType.PointerDown;
                pointerDownModeChange.callback.AddListener((x) => ModeChangeButton_OnDown());
                eventTriggerToNormalModeButton.triggers.Add(pointerDownModeChange);

                EventTrigger.Entry pointerUpModeChange = new EventTrigger.Entry();
                pointerUpModeChange.eventID = EventTriggerType.PointerUp;
                pointerUpModeChange.callback.AddListener((x) => ModeChangeButton_OnUp());
                eventTriggerToNormalModeButton.triggers.Add(pointerUpModeChange);

                EventTrigger eventTriggerToRealModeButton = m_envToRealModeButton.gameObject.AddComponent<EventTrigger>();
                EventTrigger.Entry pointerDownReceModeChange = new EventTrigger.Entry();
                pointerDownReceModeChange.eventID = EventTriggerType.PointerDown;
                pointerDownReceModeChange.callback.AddListener((x) => ModeChangeButton_OnDown());
                eventTriggerToRealModeButton.triggers.Add(pointerDownReceModeChange);

                EventTrigger.Entry pointerUpRealModeChange = new EventTrigger.Entry();
                pointerUpRealModeChange.eventID = EventTriggerType.PointerUp;
                pointerUpRealModeChange.callback.AddListener((x) => ModeChangeButton_OnUp());
                eventTriggerToRealModeButton.triggers.Add(pointerUpRealModeChange);

                normalRectTransform = m_envToNormalModeButton.GetComponent<RectTransform>();
                realRectTransform = m_envToRealModeButton.GetComponent<RectTransform>();
                endRectTransform = m_envModeChangeButtonEnd.GetComponent<RectTransform>();
                // Captures where the icons rest, and the push position 7 units to the right. For a
                // default x of 120 the drag's left limit becomes 127.
                m_defaultIconPos = normalRectTransform.anchoredPosition;
                m_defaultIconPushPos = new Vector3(m_defaultIconPos.x + 7f, m_defaultIconPos.y, m_defaultIconPos.z);
            }


            // When JuliusManager stops by itself, the release handler runs with isRelease false.
            // That only records isAutoStop and does none of the release work.
            JuliusManager.Instance.StopJuliusAction = () => { SpeakButton_OnPointerUp(false); };
            // Keeps each talk and mic animator's state when its object is deactivated, so the
            // buttons do not restart their in or out animations each time they are toggled.
            m_startToTalkAnimator.keepAnimatorStateOnDisable = true;
            m_endToTalkAnimator.keepAnimatorStateOnDisable = true;
            m_autoObjectAnimator.keepAnimatorStateOnDisable = true;
            m_micSpeakAnimator.keepAnimatorStateOnDisable = true;

            //ポップアップをセーブデータの下に出す
            m_autoPopupAnimator.transform.SetParent(transform.parent.parent);
            m_autoPopupAnimator.transform.SetAsLastSibling();

            //開始状態はこれ
            m_upperSpeak.View.StartAnimGoStop("st_wait", "st_stop");

            // Reading lessons show the Japanese character text in Repeat mode, and translation
            // lessons hide it. Any other content case also leaves it hidden.
            bool isSampleVoice = false;
            if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.READING)
            {
                isSampleVoice = true;
            }
            else if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.TRANSLATION_Words ||
                PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.TRANSLATION_Sentences)
            {
                isSampleVoice = false;
            }
            // Quiz mode hides the repeat button, the character speech and the answer panel and
            // shows the Japanese line. Repeat mode hides the skip button. Other say-it modes
            // change nothing here.
            switch (PlayData.Instance.SelectedSayItMode)
            {
                case PlayData.SayItMode.Quiz:
                    m_envRepeatButton.gameObject.SetActive(false);
                    m_envCharSpeakObj.SetActive(false);
                    m_envQuizAnswerObj.SetActive(false);
                    m_envCharTextJp.gameObject.SetActive(true);
                    break;
                case PlayData.SayItMode.Repeat:
                    SkipButtonShow(false);
                    m_envQuizAnswerObj.SetActive(false);
                    m_envCharTextJp.gameObject.SetActive(isSampleVoice);
                    break;
            }

            SetRecordBtActive(false);

            //ロールプレイの発話チェックじゃないなら下チャット欄出す
            if (PlayData.Instance.SelectedCategory == PlayData.Category.Training)
            {
                if (PlayData.Instance.SelectedTrainingType == PlayData.TrainingType.RolePlay
                    )
                {
                    if ((PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.SpeakingCheck
                        || PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.OPPT))
                    {
                        m_underSpeak.View.enabled = false;
                    }
                    else
                    {
                        m_underSpeak.View.StartAnimGoStop("st_wait", "st_stop");
                    }
                }
                else
                {
                    m_underSpeak.View.StartAnimGoStop("st_wait", "st_stop");
                }
            }
            else
            {
                m_underSpeak.View.StartAnimGoStop("st_wait", "st_stop");
            }

            // Initial state: say-again icons parked, mic mode buttons synced with the saved
            // setting, mic in justawait (which disables most controls), and mic mode buttons
            // locked until a later call enables them.
            StartCoQestionIconSayagain(true);
            MicOnOffButton_Init();
            ChangeMicStatus(MicStatus.justawait);
            MicButtonSetValid(false);

            m_footerButtons.View.StartAnimGoStop("st_wait", "st_stop");
            m_sideMenu.View.StartAnimGoStop("st_wait", "st_stop");

            if (!PlayData.Instance.IsEnvisionFlag)
            {
                FontUpdate();
            }
        }

        /// <summary>
        /// Each frame, after Update, the auto button group is moved to the retire button's world x,
        /// so it follows that button wherever the layout places it.
        /// </summary>
        private void LateUpdate()
        {
            Vector3 pos = m_autoButtonparent.transform.position;
            pos.x = m_retireButton.transform.position.x;
            m_autoButtonparent.transform.position = pos;
        }

        /// <summary>
        /// Applies the content-case font parameters to the upper Japanese and English lines, the
        /// speaker name and the message text. GIVEEXAMPLE and any case not listed return without
        /// touching fonts.
        /// </summary>
        private void FontUpdate()
        {
            int type = 0;
            switch (PlayData.Instance.PlayGameInfo.isOrgCase)
            {
                case OrganizationLessonListResponse.ContentCase.INTRODUCTION:
                    type = Font_Ctr.FNSC_INTRODUCTION;
                    break;
                case OrganizationLessonListResponse.ContentCase.READING:
                    type = Font_Ctr.FNSC_READING;
                    break;
                case OrganizationLessonListResponse.ContentCase.PICTURE:
                    type = Font_Ctr.FNSC_PICTURE;
                    break;
                case OrganizationLessonListResponse.ContentCase.NUMBER:
                    type = Font_Ctr.FNSC_NUMBER;
                    break;
                case OrganizationLessonListResponse.ContentCase.PRONUNCIATION:
                    type = Font_Ctr.FNSC_PRONUNCIATION;
                    break;
                case OrganizationLessonListResponse.ContentCase.TRANSLATION_Words:
                    type = Font_Ctr.FNSC_TRANSLATION_WORDS;
                    break;
                case OrganizationLessonListResponse.ContentCase.TRANSLATION_Sentences:
                    type = Font_Ctr.FNSC_TRANSLATION_SENTENS;
                    break;
                case OrganizationLessonListResponse.ContentCase.TOEICQUIZ1:
                    type = Font_Ctr.FNSC_TOEIC_QUIZ_1;
                    break;
                case OrganizationLessonListResponse.ContentCase.TOEICQUIZ2:
                    type = Font_Ctr.FNSC_TOEIC_QUIZ_2;
                    break;
                case OrganizationLessonListResponse.ContentCase.ROLEPLAYING:
                    type = Font_Ctr.FNSC_ROLE_PLAYING;
                    break;
                case OrganizationLessonListResponse.ContentCase.INTERVIEW:
                    type = Font_Ctr.FNSC_INTERVIEW;
                    break;
                case OrganizationLessonListResponse.ContentCase.GIVEEXAMPLE:
                    return;
                default:
                    return;
            }

            Font_Ctr.Instance.SetFontParam(GetUpperTalkTextJp(), type, Font_Ctr.LOC_UP_WINDOW_JPN, Font_Ctr.FontType.AUTO);
            Font_Ctr.Instance.SetFontParam(GetUpperTalkTextEn(), type, Font_Ctr.LOC_UP_WINDOW_ENG, Font_Ctr.FontType.AUTO);
            Font_Ctr.Instance.SetFontParam(GetSpeekerText(), type, Font_Ctr.LOC_UP_WINDOW_NAME, Font_Ctr.FontType.AUTO);
            Font_Ctr.Instance.SetFontParam(GetEmmyText(), type, Font_Ctr.LOC_DOWN_MESSAGE, Font_Ctr.FontType.AUTO);
        }

        private void LostFocusCheck()
        {
            // Restarting JuliusManager comes first. If StartJulius returns false, the flag stays
            // set and the next frame tries again. The return defers the mode checks below to a
            // later frame either way.
            if (isRestartJulius)
            {
                if (JuliusManager.Instance.StartJulius())
                {
                    Debug.Log("Juliusの起動開始");
                    isRestartJulius = false;
                }
                return;
            }

            // In auto mode, focus is treated as recovered only once Julius has reached Start.
            // The mic status is changed at the same time.
            if (IsAutoMode())
            {
                // Auto mode counts as recovered only when JuliusManager reports Start. It then
                // returns to auto, unlocks the menu and ends the per-frame check.
                if (JuliusManager.GetStatus() == JuliusManager.Status.Start)
                {
                    ChangeMicStatus(MicStatus.auto);
                    m_toggleMenuButton.SetValid(true);
                    isLostFocus = false;
                }

                return;
            }

            // Push mode recovers once JuliusManager is back at Initialize and the mic is still
            // waiting. isFocus true makes the push case restore the full push-to-talk controls
            // even when IsJuliusRestart is false.
            if (JuliusManager.GetStatus() == JuliusManager.Status.Initialize && GetMicStatus() == MicStatus.justawait)
            {
                Debug.Log("push mode point 1");
                ChangeMicStatus(MicStatus.push, true);
                m_toggleMenuButton.SetValid(true);
                isLostFocus = false;
            }
        }

        void Update()
        {
            if (isLostFocus)
            {
                LostFocusCheck();
                return;
            }

            // Outside lost-focus recovery, the Envision layout polls the mode-icon drag every
            // frame.
            if (PlayData.Instance.IsEnvisionFlag)
            {
                ModeChangeButton_OnHold();
            }
        }

        //------------オプション用関数------------//
        public void MicOnOffButton_Init()
        {
            // Both mic mode buttons are locked while their visuals are reset, and unlocked at the
            // end of this method.
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(false,true);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(false,true);

            isAutoMode = PlayData.Instance.isVoiceRecognitionSwitchingEnabled;

            // After the branches, art is the on button's view in auto mode and the off button's
            // view in push mode. That view is the one that gets the st_wait_k01 animation below.
            AbsoluteLayout art = null;
            if (isAutoMode)
            {
                art = m_micOffButton.View as AbsoluteLayout;
                art = m_micOnButton.View as AbsoluteLayout;
            }
            else
            {
                art = m_micOnButton.View as AbsoluteLayout;
                art = m_micOffButton.View as AbsoluteLayout;
            }


            // "00" selects the auto-mode look and "01" the push-to-talk look. The same pair is
            // used for the mic, push and auto button views.
            m_micOnButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            m_micOffButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            art.StartAllAnimGoStop("st_wait_k01");

            m_pushButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            m_autoButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");

            // Exactly one of the start-to-talk and auto buttons is visible. The auto button stays
            // disabled until ChangeMicStatus moves to auto.
            m_startToTalkButton.gameObject.SetActive(!isAutoMode);
            m_autoObjectButton.gameObject.SetActive(isAutoMode);
            m_autoObjectButton.enabled = false;

            if (PlayData.Instance.IsEnvisionFlag)
            {
                m_envPushToTalkButton.transform.parent.gameObject.SetActive(!isAutoMode);
                m_envDisableButtonObj.SetActive(!isAutoMode);
                m_envAutoButton.transform.parent.gameObject.SetActive(isAutoMode);
                m_envAutoButton.interactable = false;
            }

            // Tells the scenario manager whether the mic starts on, matching the mode.
            m_scenarioManager.isMicOn = isAutoMode;
            Debug.Log(m_scenarioManager.isMicOn ? "マイクON" : "マイクOFF");
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(true);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(true);
        }

        /// <summary>
        /// Re-entry guard shared by both MicStateChange coroutines. A click while a change is
        /// running is ignored, and the coroutine clears the guard when it ends.
        /// </summary>
        bool IsMicOnOffChange = false;
        public void MicOnOffButton_OnClick()
        {
            if (IsMicOnOffChange)
            {
                return;
            }

            IsMicOnOffChange = true;
            StartCoroutine(MicStateChange());
        }

        System.Collections.IEnumerator MicStateChange()
        {
            bool IsRestart = false;

            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(false, true);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(false, true);

            // Only an active mic (push or auto) needs JuliusManager stopped before the mode flips.
            // IsRestart remembers this so listening resumes afterwards.
            if (m_micStatus == MicStatus.push || m_micStatus == MicStatus.auto)
            {
                IsRestart = true;
                ChangeMicStatus(MicStatus.justawait);
                yield return m_scenarioManager.StopJulius();
            }
            // Flips the mode and saves it to PlayData right away, before the switch animations
            // run.
            isAutoMode = !isAutoMode;
            PlayData.Instance.isVoiceRecognitionSwitchingEnabled = isAutoMode;
            m_micChangeEffect.View.StartAnimGoStop("go_bot_off_k01", "st_bot_off_k01");
            AbsoluteLayout beforeAbs, afterAbs;
            if (isAutoMode)
            {
                beforeAbs = m_micOffButton.View as AbsoluteLayout;
                afterAbs = m_micOnButton.View as AbsoluteLayout;
            }
            else
            {
                beforeAbs = m_micOnButton.View as AbsoluteLayout;
                afterAbs = m_micOffButton.View as AbsoluteLayout;
            }

            // beforeAbs is the button being left. The new mode's idle animation starts only after
            // its switch-off animation has finished.
            beforeAbs.StartAllAnimGoStop("go_bot_mic_off_k01", "st_bot_mic_off_k01");
            while (beforeAbs.IsPlayingAll())
            {
                yield return null;
            }

            m_micOnButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            m_micOffButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            afterAbs.StartAllAnimGoStop("st_wait_k01");

            if (Callback_MicModeChange != null)
            {
                Callback_MicModeChange(isAutoMode);
            }

            // Listening is restored only if it was active before and the scenario is still in
            // Speak. Auto mode starts JuliusManager again, while push mode just waits for the next
            // press.
            if (IsRestart && m_scenarioManager.GetScenarioStatus() == EnvisionSayItManager.Status.Speak)
            {
                if (isAutoMode)
                {
                    m_scenarioManager.StartJulius();
                    ChangeMicStatus(MicStatus.auto);
                }
                else
                {
                    Debug.Log("push mode point 2");
                    ChangeMicStatus(MicStatus.push);
                }
            }

            m_pushButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            m_autoButton.View.StartAnimGoStop(isAutoMode ? "00" : "01");
            m_scenarioManager.isMicOn = isAutoMode;
            Debug.Log(m_scenarioManager.isMicOn ? "マイクON" : "マイクOFF");
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(true);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(true);
            IsMicOnOffChange = false;
        }

        private System.Collections.IEnumerator MicStateChange(bool value)
        {
            bool IsRestart = false;

            // Unlike the toggle version, JuliusManager is stopped even when the mic is idle.
            if (m_micStatus == MicStatus.push || m_micStatus == MicStatus.auto)
            {
                ChangeMicStatus(MicStatus.justawait);
            }

            // A result already being recognised is discarded: the manager's isJudge is cleared and
            // the JuliusResult is reset, so the interrupted speech is not scored.
            if (JuliusManager.GetStatus() == JuliusManager.Status.Recognition)
            {
                //お話進行なし
                m_scenarioManager.isJudge = false;
                JuliusResult.GetInstance().Initialize();
            }

            // IsRestart is always true here, so the restart at the end depends only on the
            // scenario being in Speak.
            IsRestart = true;
            yield return m_scenarioManager.StopJulius();

            isAutoMode = value;
            PlayData.Instance.isVoiceRecognitionSwitchingEnabled = value;

            if (Callback_MicModeChange != null)
            {
                Callback_MicModeChange(isAutoMode);
            }

            m_startToTalkButton.gameObject.SetActive(!isAutoMode);
            m_autoObjectButton.gameObject.SetActive(isAutoMode);

            // Envision layout: only the new mode's button group is visible. The auto button is
            // usable only during Speak. Outside Speak, the disable cover is shown instead. The
            // volume indicator is hidden either way.
            if (PlayData.Instance.IsEnvisionFlag)
            {
                m_envPushToTalkButton.transform.parent.gameObject.SetActive(!isAutoMode);
                m_envPushToTalkButton.gameObject.SetActive(!isAutoMode);
                m_envAutoButton.transform.parent.gameObject.SetActive(isAutoMode);
                m_envAutoButton.gameObject.SetActive(isAutoMode);
                if (m_scenarioManager.GetScenarioStatus() == EnvisionSayItManager.Status.Speak)
                {
                    m_envAutoButton.interactable = true;
                }
                else
                {
                    m_envAutoButton.interactable = false;
                    m_envDisableButtonObj.gameObject.SetActive(true);
                }
                m_envMicVolumeObj.SetActive(false);
            }

            // Waits for character or model audio to finish and for popups to close, so listening
            // does not restart over a playing voice or an open dialog.
            yield return WaitVoiceEnd();

            if (PopupManager.IsExistPopUp())
            {
                while (PopupManager.IsExistPopUp())
                {
                    yield return null;
                }
            }

            if (IsRestart)
            {
                Debug.Log("シナリオステータス : " + m_scenarioManager.GetScenarioStatus());
                if (m_scenarioManager.GetScenarioStatus() == EnvisionSayItManager.Status.Speak)
                {
                    if (isAutoMode)
                    {
                        m_scenarioManager.StartJulius();
                        ChangeMicStatus(MicStatus.auto);
                    }
                    else
                    {
                        Debug.Log("push mode point 3");
                        ChangeMicStatus(MicStatus.push);
                    }
                }
            }

            m_scenarioManager.isMicOn = isAutoMode;
            Debug.Log(m_scenarioManager.isMicOn ? "マイクON" : "マイクOFF");
            // The half-second delay keeps isChangeMode and the re-entry guard set a little longer.
            // ModeChangeButton_OnUp_cr waits on isChangeMode before it closes the menu.
            yield return new WaitForSeconds(0.5f);

            isChangeMode = false;
            IsMicOnOffChange = false;
        }

        /// <summary>
        /// Records which speak indicator is showing. ShowSpeakNow and ShowPushToTalk use it to skip
        /// repeat requests.
        /// </summary>
        public enum SpeakIconStatus
        {
            non,
            SpeakNow,
            PushtoTalk
        }
        private SpeakIconStatus m_speakIconStatus = SpeakIconStatus.non;
        public IEnumerator ShowSpeakNow(bool isIn)
        {
            // Showing when already shown, or hiding when nothing is shown, does nothing. A hide
            // request proceeds from either shown indicator, because both indicator views are
            // switched together.
            if (m_speakIconStatus == SpeakIconStatus.SpeakNow && isIn)
            {
                yield break;
            }

            if (m_speakIconStatus == SpeakIconStatus.non && !isIn)
            {
                yield break;
            }

            if (isIn)
            {
                m_speakIconStatus = SpeakIconStatus.SpeakNow;
            }
            else
            {
                m_speakIconStatus = SpeakIconStatus.non;
            }

            Debug.Log("Speak Now! を" + (isIn ? "出す" : "しまう"));


            // Both indicator views switch to variant "00" (Speak Now). ShowPushToTalk uses "01".
            // Only the chosen component then runs the in or out animation.
            m_speakNow.View.StartAnimGoStop("00");
            m_pushToTalk.View.StartAnimGoStop("00");

            yield return SetSpeakAnimation(m_speakNow, isIn);
        }

        public IEnumerator ShowPushToTalk(bool isIn)
        {
            if (m_speakIconStatus == SpeakIconStatus.PushtoTalk && isIn)
            {
                yield break;
            }

            if (m_speakIconStatus == SpeakIconStatus.non && !isIn)
            {
                yield break;
            }

            if (isIn)
            {
                m_speakIconStatus = SpeakIconStatus.PushtoTalk;
            }
            else
            {
                m_speakIconStatus = SpeakIconStatus.non;
            }

            Debug.Log("Push to Talk! を" + (isIn ? "出す" : "しまう"));

            m_speakNow.View.StartAnimGoStop("01");
            m_pushToTalk.View.StartAnimGoStop("01");

            yield return SetSpeakAnimation(m_pushToTalk, isIn);
        }

        /// <summary>
        /// On the way in, waits for go_in to finish and then loops "logo" to "loen". On the way
        /// out, waits for go_out and then puts both indicators on "non" so nothing stays visible.
        /// </summary>
        private IEnumerator SetSpeakAnimation(UguiInfoComponent comp, bool isIn)
        {
            AbsoluteLayout abs = comp.View as AbsoluteLayout;

            if (isIn)
            {
                abs.StartAllAnimGoStop("go_in", "st_in");
                while (abs.IsPlayingAll())
                {
                    yield return null;
                }
                abs.StartAllAnimLoop("logo", "loen");
            }
            else
            {
                abs.StartAllAnimGoStop("go_out", "st_out");
                while (abs.IsPlayingAll())
                {
                    yield return null;
                }
                m_speakNow.View.StartAnimGoStop("non");
                m_pushToTalk.View.StartAnimGoStop("non");
            }
        }

        public void SpeakButton_OnPointerDown()
        {
            // A press counts only during Speak, in push mode, and while no release is still being
            // handled.
            if (m_scenarioManager.GetScenarioStatus() == EnvisionSayItManager.Status.Speak && m_micStatus == MicStatus.push && !isPush)
            {
                // A press after a finished turn starts a retry: the speak-over flag is cleared,
                // the take is marked as a click recording, record buttons are locked, and
                // IsJuliusRestart lets the release path restore push controls later.
                if (isSpeakOver)
                {
                    isSpeakOver = false;
                    isClickRecording = true;
                    SetRecordBtActive(false);

                    IsJuliusRestart = true;

                    // For reading lessons in shadowing training, the model voice is replayed two
                    // seconds into the retry through ShadowingRetry.
                    if (PlayData.Instance.PlayGameInfo.isOrgCase == OrganizationLessonListResponse.ContentCase.READING &&
                        PlayData.Instance.SelectedSpeachTrainingType == PlayData.SpeachTrainingType.Shadowing)
                    {
                        StartCoroutine(ShadowingRetry());
                    }
                }

                Debug.Log("押しっぱ");
                ChangeMicStatus(MicStatus.speak);
                m_scenarioManager.StartJulius();
                m_scenarioManager.isMicOn = true;
            }
        }

        public void SpeakButton_OnPointerUp(bool isRelease = true)
        {
            // A call with isRelease false comes from JuliusManager stopping by itself. It only
            // records isAutoStop, unless a button release is already running.
            if (!isRelease)
            {
                if (!isPush)
                {
                    isAutoStop = true;
                }
                return;
            }

            // A release counts only while the mic is speaking or listening. isPush stops a second
            // release from starting another coroutine.
            if (m_micStatus == MicStatus.speak || m_micStatus == MicStatus.listening)
            {
                if (!isPush)
                {
                    isPush = true;
                    StartCoroutine(ReleaseSpeakButton());
                }
            }
        }

        private IEnumerator ReleaseSpeakButton()
        {
            // The one-frame wait lets a justawait transition in the same frame clear isPush. The
            // coroutine then returns without stopping anything.
            yield return null;

            if (!isPush)
            {
                yield break;
            }

            Debug.Log("EventTime:SpeechStop_" + System.DateTime.Now.ToString());
            // Stamps SpeechStop on the current result with the release time, before the stop takes
            // effect.
            JuliusManager.Instance.GetResult().AddEventTime(JuliusResult.EventTime.SpeechStop, System.DateTime.Now);

            // If speech was being recognised, the mic goes to judging and the coroutine waits
            // until JuliusManager is fully back at Initialize. Clearing IsJuliusRestart makes
            // StartEndTalkButtonChange(true) hold its animation until the restart flag is set
            // again.
            if (JuliusManager.GetStatus() == JuliusManager.Status.Recognition)
            {
                IsJuliusRestart = false;
                ChangeMicStatus(MicStatus.judging);
                yield return StartCoroutine(m_scenarioManager.StopJulius());

                while (JuliusManager.GetStatus() != JuliusManager.Status.Initialize)
                {
                    yield return null;
                }
            }
            else
            {
                // If nothing was recognised yet, the coroutine waits for JuliusManager to reach
                // Start, unless the scenario leaves Speak first, before stopping it, so a session
                // still starting up is not left running.
                while (m_scenarioManager.GetScenarioStatus() == EnvisionSayItManager.Status.Speak
                    && JuliusManager.GetStatus() != JuliusManager.Status.Start)
                {
                    yield return null;
                }
                yield return StartCoroutine(m_scenarioManager.StopJulius());
            }

            // The end-to-start button animation runs as its own coroutine. isPush is cleared right
            // away, so another press is possible while that animation plays.
            StartCoroutine(StartEndTalkButtonChange(true));


            isPush = false;
            Debug.Log("離した");
            m_scenarioManager.isMicOn = false;
        }

        /// <summary>
        /// Returns the mic to the resting state for the current mode. isFocus forces the transition
        /// through even if that state is already set.
        /// </summary>
        public void SetDefaultMicStatus(bool isFocus = false)
        {
            if (isAutoMode)
            {
                ChangeMicStatus(MicStatus.auto, isFocus);
            }
            else
            {
                Debug.Log("push mode point 5");
                ChangeMicStatus(MicStatus.push, isFocus);
            }
        }

        /// <summary>
        /// Enables or disables both mic mode buttons, but only the button for the active mode gets
        /// the active or waiting colour.
        /// </summary>
        public void MicButtonSetValid(bool value)
        {
            m_micOnButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            m_micOffButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            if (value)
            {
                if (isAutoMode)
                {
                    m_micOnButton.View.SetColor(SpeechDefineValue.MIC_MODE_BUTTON_ACTIVE_COLOR);
                }
                else
                {
                    m_micOffButton.View.SetColor(SpeechDefineValue.MIC_MODE_BUTTON_ACTIVE_COLOR);
                }
            }
            else
            {
                if (isAutoMode)
                {
                    m_micOnButton.View.SetColor(SpeechDefineValue.MIC_MODE_BUTTON_WAIT_COLOR);
                }
                else
                {
                    m_micOffButton.View.SetColor(SpeechDefineValue.MIC_MODE_BUTTON_WAIT_COLOR);
                }
            }
        }

        /// <summary>
        /// The ordinal is used as an animation name by ChangeMicText, so the order matters: speak
        /// "00", listening "01", justawait "02", judging "03", auto "04", push "05". non has no
        /// state case.
        /// </summary>
        public enum MicStatus
        {
            speak,
            listening,
            justawait,
            judging,
            auto,
            push,
            non,
        }

        /// <summary>
        /// Ordinals name the colour and frame animations: ok "00", listen "01", noListen "02", wait
        /// "03".
        /// </summary>
        public enum MicColor
        {
            ok,
            listen,
            noListen,
            wait,
        }

        /// <summary>
        /// Ordinals name the mark animations: ok "00", wait "01", non "02".
        /// </summary>
        public enum MicMark
        {
            ok,
            wait,
            non,
        }

        public void ChangeMicStatus(MicStatus status, bool isFocus = false)
        {
            // A repeat of the current status is ignored unless isFocus is true. In the Envision
            // layout a listening report arriving after judging has begun is dropped, so the
            // judging screen stays up.
            if ((m_micStatus != status) || isFocus)
            {
                if (PlayData.Instance.IsEnvisionFlag && m_micStatus == MicStatus.judging && status == MicStatus.listening)
                {
                    return;
                }
                m_micStatus = status;

                Debug.Log(m_micStatus + "にする！");
                switch (status)
                {
                    // Speaking: controls are locked, the mic visuals show ok, and the start-to-end
                    // talk button swap begins. In the Envision layout the repeat button is also
                    // locked.
                    case MicStatus.speak:
                        SetButtonInteractable(false);
                        ChangeMicText(status);
                        ChangeMicColor(MicColor.ok);
                        ChangeMicMark(MicMark.ok);
                        ChangeMicVolume(0);
                        StartCoroutine(StartEndTalkButtonChange(false));
                        m_envShadow.SetActive(true);
                        SkipButtonShow(false);

                        if (PlayData.Instance.IsEnvisionFlag)
                        {
                            EnvisionSetButtonInteractable(false);
                        }

                        Debug.LogWarning("受付中-----------------------------------");
                        break;

                    // Listening: recovery is marked over, input is locked and the mic indicators
                    // are hidden. In the Envision layout, auto mode disables skip and next, and
                    // push mode hides skip.
                    case MicStatus.listening:
                        isRecovery = false;
                        SetButtonInteractable(false);
                        ChangeMicText(status);
                        ChangeMicColor(MicColor.listen);
                        ChangeMicMark(MicMark.ok);
                        MicStatusChange(false);
                        if (PlayData.Instance.IsEnvisionFlag)
                        {
                            EnvisionSetButtonInteractable(false);
                        }

                        if (PlayData.Instance.IsEnvisionFlag)
                        {
                            if (IsAutoMode())
                            {
                                m_envSkipButton.interactable = false;
                                m_envGotoNext.interactable = false;
                            }
                            else
                            {
                                SkipButtonShow(false);
                            }
                        }
                        Debug.LogWarning("聞き取り中-----------------------------------");
                        break;

                    // Waiting is the full reset. The speak indicator for the current mode is
                    // hidden, isPush is cleared (which cancels a pending ReleaseSpeakButton), the
                    // scenario's mic is marked off, and every talk and sample-voice button is
                    // disabled.
                    case MicStatus.justawait:
                        if (isAutoMode)
                        {
                            StartCoroutine(ShowSpeakNow(false));
                        }
                        else
                        {
                            StartCoroutine(ShowPushToTalk(false));
                            if (PlayData.Instance.IsEnvisionFlag)
                            {
                                m_envDisableButtonObj.SetActive(true);
                                m_envShadow.SetActive(false);
                            }
                        }

                        if(PlayData.Instance.IsEnvisionFlag && m_envLoadingObj.gameObject.activeInHierarchy)
                        {
                            m_envLoadingObj.SetActive(false);
                        }

                        if (isPush)
                        {
                            isPush = false;
                        }
                        if (m_scenarioManager.isMicOn)
                        {
                            m_scenarioManager.isMicOn = false;
                        }
                        
                        m_pushButton.GetComponent<LayoutUGUIButton>().SetValid(false,true);
                        // SetButtonInteractable(true) re-enables the footer, but the lines after
                        // it disable the skip button, the sample buttons and the mic mode buttons
                        // again, so only the menu, log, retire, help and auto controls stay
                        // usable.
                        SetButtonInteractable(true);

                        if (PlayData.Instance.IsEnvisionFlag)
                        {
                            EnvisionSetButtonInteractable(false);
                        }

                        m_skipButton.interactable = false;

                        m_buttonSingleSampleVoice.GetComponent<LayoutUGUIButton>().SetValid(false);
                        foreach (UguiInfoComponent item in m_buttonDoubleSampleVoice)
                        {
                            item.GetComponent<LayoutUGUIButton>().SetValid(false);
                        }
                        foreach (UguiInfoComponent item in m_buttonTripleSampleVoice)
                        {
                            item.GetComponent<LayoutUGUIButton>().SetValid(false);
                        }

                        if (PlayData.Instance.IsEnvisionFlag)
                        {
                            m_envButtonSingleSampleVoice.interactable = false;
                            foreach (Button item in m_envButtonDoubleSampleVoice)
                            {
                                item.interactable = false;
                            }
                            foreach (Button item in m_envButtonTripleSampleVoice)
                            {
                                item.interactable = false;
                            }

                            if (IsAutoMode())
                            {
                                m_envSkipButton.interactable = false;
                                m_envAutoObj.SetActive(true);
                            }
                            else
                            {
                                SkipButtonShow(false);
                                m_envPushToTalkObj.SetActive(true);
                                m_envEndToTalkButton.gameObject.SetActive(false);
                            }
                        }

                        // Shows the mode-change icon for the current mode, so the user can switch
                        // modes while waiting.
                        SetModeChangeButtonActive(true);
                        MicButtonSetValid(false);
                        ChangeMicText(status);
                        ChangeMicColor(MicColor.wait);
                        ChangeMicMark(MicMark.non);
                        ChangeMicVolume(0);
                        TalkButtonActive(false);
                        MicStatusChange(false);
                        MicActiveChange(false);
                        Debug.LogWarning("受付不可-----------------------------------");
                        break;

                    case MicStatus.judging:
                        // A pause during a take sets isPause, so this one judging call skips every
                        // visual. isPause is then cleared whether or not the visuals ran.
                        if (!isPause)
                        {
                            SetButtonInteractable(false);
                            ChangeMicText(status);
                            ChangeMicColor(MicColor.listen);
                            ChangeMicMark(MicMark.ok);
                            ChangeMicVolume(0);
                            TalkButtonActive(false);
                            MicStatusChange(true);
                            MicActiveChange(false);

                            if (PlayData.Instance.IsEnvisionFlag)
                            {
                                if (IsAutoMode())
                                {
                                    m_envAutoObj.SetActive(false);
                                }
                                else
                                {
                                    m_envPushToTalkObj.SetActive(false);
                                }
                                m_envMicVolumeObj.SetActive(false);
                                m_envLoadingObj.SetActive(true);
                                EnvisionSetButtonInteractable(false);
                            }

                            Debug.LogWarning("採点中-----------------------------------");
                        }

                        isPause = false;

                        break;

                    // Auto listening waits for any popup in the background, shows Speak Now and
                    // turns the scenario's mic on. In the Envision layout the repeat button is
                    // re-enabled only when no recording take is in progress.
                    case MicStatus.auto:
                        {
                            StartCoroutine(WaitClosePopup());
                            StartCoroutine(ShowSpeakNow(true));
                            SetButtonInteractable(true);
                            ChangeMicText(status);
                            ChangeMicColor(MicColor.ok);
                            ChangeMicMark(MicMark.ok);
                            ChangeMicVolume(0);

                            if (!m_scenarioManager.isMicOn)
                            {
                                m_scenarioManager.isMicOn = true;
                            }

                            if (PlayData.Instance.IsEnvisionFlag)
                            {
                                m_envToNormalModeButton.gameObject.SetActive(true);
                                m_envToRealModeButton.gameObject.SetActive(false);
                                if (m_envLoadingObj.activeInHierarchy)
                                {
                                    m_envLoadingObj.SetActive(false);
                                }
                                if (!m_envAutoObj.activeInHierarchy)
                                {
                                    m_envAutoObj.SetActive(true);
                                }
                                if (!isClickRecording)
                                {
                                    EnvisionSetButtonInteractable(true);
                                }

                            }

                            TalkButtonActive(true);
                            MicStatusChange(true, false);
                            MicActiveChange(true);
                            Debug.Log(m_envAutoButton.interactable);

                            Debug.LogWarning("自動認識中-----------------------------------");
                        }
                        break;

                    // Push-ready: the push button and footer are enabled at once. The full
                    // push-to-talk controls are restored only when IsJuliusRestart or isFocus is
                    // set, so a push state reached right after a judged take leaves them alone.
                    case MicStatus.push:
                        {
                            StartCoroutine(WaitClosePopup());
                            StartCoroutine(ShowPushToTalk(true));

                            m_pushButton.GetComponent<LayoutUGUIButton>().SetValid(true, true);
                            SetButtonInteractable(true);
                            ChangeMicText(status);
                            ChangeMicColor(MicColor.ok);
                            ChangeMicMark(MicMark.ok);
                            ChangeMicVolume(0);

                            if (IsJuliusRestart || isFocus)
                            {
                                m_envShadow.SetActive(true);

                                if (PlayData.Instance.IsEnvisionFlag)
                                {
                                    m_envLoadingObj.SetActive(false);
                                    if (!m_envPushToTalkObj.activeInHierarchy)
                                    {
                                        m_envPushToTalkObj.SetActive(true);
                                    }

                                    m_envPushToTalkButton.gameObject.SetActive(true);
                                    m_envPushToTalkButton.interactable = true;
                                    m_envToNormalModeButton.gameObject.SetActive(false);
                                    m_envToRealModeButton.gameObject.SetActive(true);
                                    m_envDisableButtonObj.SetActive(false);
                                    m_envEndToTalkButton.gameObject.SetActive(false);
                                    SkipButtonShow(true);
                                    m_envSkipButton.interactable = true;
                                    if (!isClickRecording)
                                    {
                                        EnvisionSetButtonInteractable(true);
                                    }
                                }

                                // IsCorrect is reset for the new take. The mic graphics come back
                                // only if the end-talk or auto button is visible.
                                IsCorrect = false;
                                TalkButtonActive(true);
                                if (m_endToTalkButton.gameObject.activeSelf || m_autoObjectButton.gameObject.activeSelf)
                                {
                                    MicStatusChange(true, false);
                                    MicActiveChange(true);
                                }
                                // If JuliusManager stopped on its own rather than by release, the
                                // start button is shown again and the mic graphics are hidden.
                                if (isAutoStop)
                                {
                                    StartTalkButtonActive(true);
                                    MicStatusChange(false, false);
                                }
                                isAutoStop = false;

                                Debug.LogWarning("押下可能-----------------------------------");
                            }
                        }
                        break;
                }
            }
        }

        private void TalkButtonActive(bool isActive)
        {
            if (isActive && m_scenarioManager.IsUseTimer && m_scenarioManager.IsCheckJulius)
            {//7012の対応。タイマーダウン後は押せないように
                return;
            }

            // Talk buttons cannot be re-enabled after the speaking turn is over. Disabling them
            // always goes through.
            if (isActive && isSpeakOver)
            {
                return;
            }

            if (PlayData.Instance.IsEnvisionFlag)
            {
                Debug.Log("TalkButtonActive : " + (isActive ? "True" : "Flase"));
                m_envPushToTalkButton.interactable = isActive;
                m_envAutoButton.interactable = isActive;
                SkipButtonShow(isActive);

                // Skip is usable only while the scenario reports IsSpeak. On a disable, skip
                // follows isActive and goes off as well.
                if (isActive && !m_scenarioManager.IsSpeak)
                {
                    m_envSkipButton.interactable = false;
                }
                else
                {
                    m_envSkipButton.interactable = isActive;
                }
            }
            else
            {
                m_startToTalkButton.interactable = isActive;
                m_endToTalkButton.interactable = isActive;
                m_autoObjectButton.interactable = isActive;
            }
        }

        /// <summary>
        /// Quiz mode follows isShow, Repeat mode always hides the Envision skip button, and other
        /// modes leave it unchanged.
        /// </summary>
        public void SkipButtonShow(bool isShow)
        {
            switch (PlayData.Instance.SelectedSayItMode)
            {
                case PlayData.SayItMode.Quiz:
                    m_envSkipButton.gameObject.SetActive(isShow);
                    break;
                case PlayData.SayItMode.Repeat:
                    m_envSkipButton.gameObject.SetActive(false);
                    break;
            }
        }

        public IEnumerator StartEndTalkButtonChange(bool isStart)
        {
            // Button swapping applies only to push mode, so auto mode returns at once.
            if (isAutoMode)
            {
                yield break;
            }

            // Start-to-end swap: in the classic layout it does nothing if the start button is
            // already hidden, and it waits for each animation to finish. The Envision layout skips
            // those waits and swaps immediately after one frame.
            if (!isStart)
            {
                if (!PlayData.Instance.IsEnvisionFlag && !m_startToTalkAnimator.gameObject.activeSelf)
                {
                    yield break;
                }
                m_startToTalkAnimator.Play("Start_out");
                yield return null;
                if (!PlayData.Instance.IsEnvisionFlag)
                {
                    yield return new WaitWhile(() => m_startToTalkAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
                }

                m_startToTalkButton.gameObject.SetActive(isStart);
                m_endToTalkButton.gameObject.SetActive(!isStart);
                m_endToTalkButton.interactable = true;

                if (PlayData.Instance.IsEnvisionFlag)
                {
                    m_envPushToTalkButton.gameObject.SetActive(isStart);
                    m_envShadow.SetActive(!isStart);
                    m_envEndToTalkButton.gameObject.SetActive(!isStart);
                    m_envEndToTalkButton.interactable = true;
                }

                m_endToTalkAnimator.Play("End_in");
                m_endToTalkButton.enabled = false;
                MicActiveChange(true);
                MicStatusChange(true);
                yield return null;
                if (!PlayData.Instance.IsEnvisionFlag)
                {
                    yield return new WaitWhile(() => m_endToTalkAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
                }
                m_endToTalkButton.enabled = true;
            }
            else
            {
                // End-to-start swap. It does nothing if the end button is already hidden.
                if (!m_endToTalkAnimator.gameObject.activeSelf)
                {
                    yield break;
                }

                MicActiveChange(false);
                MicStatusChange(false);

                // Holds the swap until IsJuliusRestart is set again. ReleaseSpeakButton clears it
                // while a recognised take is judged.
                if (!IsJuliusRestart)
                {
                    yield return new WaitWhile(() => !IsJuliusRestart);
                }

                m_endToTalkAnimator.Play("End_out");
                yield return null;
                yield return new WaitWhile(() => m_endToTalkAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
                m_endToTalkButton.enabled = true;

                m_startToTalkButton.gameObject.SetActive(isStart);
                m_endToTalkButton.gameObject.SetActive(!isStart);
                m_startToTalkButton.interactable = true;
                m_startToTalkAnimator.Play("Start_in");
                m_startToTalkButton.enabled = false;
                MicActiveChange(false);
                MicStatusChange(false);
                yield return null;
                yield return new WaitWhile(() => m_startToTalkAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
                m_startToTalkButton.enabled = true;

                // Unless the take was marked correct, the mic is forced back to its resting state
                // and the controls re-enabled. IsCorrect is consumed either way.
                if (!IsCorrect)
                {
                    Debug.Log("SetDefaultMicStatus point 1");
                    SetDefaultMicStatus(true);
                    SetButtonInteractable(true);
                    m_envPushToTalkButton.enabled = true;
                }

                if (IsCorrect)
                {
                    IsCorrect = false;
                }
            }
        }

        /// <summary>
        /// Immediately shows the start or end talk button, without waiting, and hides the mic
        /// graphics. It does nothing in auto mode.
        /// </summary>
        public void StartTalkButtonActive(bool isActive)
        {
            if (isAutoMode)
            {
                return;
            }
            m_startToTalkButton.gameObject.SetActive(isActive);
            m_endToTalkButton.gameObject.SetActive(!isActive);
            m_startToTalkButton.interactable = true;

            if (PlayData.Instance.IsEnvisionFlag)
            {
                m_envPushToTalkButton.gameObject.SetActive(isActive);
                m_envEndToTalkButton.gameObject.SetActive(!isActive);
                m_envPushToTalkButton.interactable = true;
            }

            m_startToTalkAnimator.Play("Start_in");
            MicActiveChange(false);
            MicStatusChange(false);
        }

        /// <summary>
        /// With isAllActive false both mic icons are hidden. Otherwise exactly one shows: the
        /// waiting icon when isMicWait is true, the speaking icon when it is false.
        /// </summary>
        private void MicStatusChange(bool isAllActive, bool isMicWait = true)
        {
            if (!isAllActive)
            {
                m_micWait.SetActive(false);
                m_micSpeak.SetActive(false);
                return;
            }
            m_micWait.SetActive(isMicWait);
            m_micSpeak.SetActive(!isMicWait);
        }

        /// <summary>
        /// Hiding the mic also turns every meter bar off, so no bars are left lit.
        /// </summary>
        private void MicActiveChange(bool isActive)
        {
            m_mic.SetActive(isActive);
            m_meterGage.SetActive(isActive);
            if (!isActive)
            {
                MetaerGageActive(false);
            }
        }

        public IEnumerator MetaerGage()
        {
            // Runs while JuliusManager is in Start or Recognition and turns off all bars once it
            // leaves those states.
            while (JuliusManager.GetStatus() == JuliusManager.Status.Start ||
                JuliusManager.GetStatus() == JuliusManager.Status.Recognition)
            {
                float volume = JuliusManager.Instance.GetVolume();

                // Each bar covers an equal share of 1200 volume units. With 12 bars each covers
                // 100, so a volume of 350 gives maxIndex 3 − 1 = 2 and lights bars 0 to 2. A
                // volume under 100 lights none, and anything over 1200 is capped and lights all.
                const int MaxDataBar = 1200;
                int dataBarOneObject = MaxDataBar / m_meterGageList.Count();
                float checkData = Math.Min(volume, MaxDataBar);
                int maxIndex = (int)(checkData / dataBarOneObject) - 1;
                float volumeValue = checkData / MaxDataBar;
                // In the Envision layout the volume circle is scaled by volume/1200 only while
                // listening. A volume of 350 gives a scale of about 0.29. In any other state the
                // circle is hidden and its scale zeroed.
                if (PlayData.Instance.IsEnvisionFlag)
                {
                    if (m_micStatus == MicStatus.listening)
                    {
                        m_envMicVolumeObj.SetActive(true);
                        m_envMicVolumeObj.gameObject.transform.localScale = new Vector3(volumeValue, volumeValue);
                    }
                    else
                    {
                        m_envMicVolumeObj.SetActive(false);
                        m_envMicVolumeObj.gameObject.transform.localScale = new Vector3(0, 0);
                    }
                }
                for (int index = 0; index < m_meterGageList.Count; index++)
                {
                    if (index <= maxIndex)
                    {
                        if (!m_meterGageList[index].activeSelf)
                        {
                            m_meterGageList[index].SetActive(true);
                        }
                    }
                    else
                    {
                        if (m_meterGageList[index].activeSelf)
                        {
                            m_meterGageList[index].SetActive(false);
                        }
                    }
                }
                yield return null;
            }

            foreach (var item in m_meterGageList)
            {
                if (item.activeSelf)
                {
                    item.SetActive(false);
                }
            }
        }

        private void MetaerGageActive(bool isActive)
        {
            for (int index = 0; index < m_meterGageList.Count; index++)
            {
                m_meterGageList[index].SetActive(isActive);
            }
        }

        /// <summary>
        /// マイクの空枠と光の枠の色を変える関数
        /// </summary>
        public void ChangeMicColor(MicColor status)
        {
            // Each sub-view of the auto and push colour and frame layouts plays the animation
            // named by the colour's ordinal. MicColor.wait plays "03".
            AbsoluteLayout buttonColor = m_autoButtonColor.View as AbsoluteLayout;
            for (int i = 0; i < buttonColor.viewCount; i++)
            {
                buttonColor[i].StartAnimGoStop(((int)status).ToString("00"));
            }

            AbsoluteLayout buttonFrame = m_autoButtonFrame.View as AbsoluteLayout;
            for (int i = 0; i < buttonFrame.viewCount; i++)
            {
                buttonFrame[i].StartAnimGoStop(((int)status).ToString("00"));
            }

            AbsoluteLayout pushbuttonColor = m_pushButtonColor.View as AbsoluteLayout;
            for (int i = 0; i < pushbuttonColor.viewCount; i++)
            {
                pushbuttonColor[i].StartAnimGoStop(((int)status).ToString("00"));
            }

            AbsoluteLayout pushbuttonFrame = m_pushButtonFrame.View as AbsoluteLayout;
            for (int i = 0; i < pushbuttonFrame.viewCount; i++)
            {
                pushbuttonFrame[i].StartAnimGoStop(((int)status).ToString("00"));
            }
        }

        /// <summary>
        /// 話す、聞き取り中、待機中の文字を変える関数
        /// </summary>
        public void ChangeMicText(MicStatus status)
        {
            // The status ordinal names the text animation. MicStatus.justawait plays "02" on each
            // sub-view of both text layouts.
            AbsoluteLayout buttonText = m_autoButtonText.View as AbsoluteLayout;
            for (int i = 0; i < buttonText.viewCount; i++)
            {
                buttonText[i].StartAnimGoStop(((int)status).ToString("00"));
            }

            AbsoluteLayout pushButtonText = m_pushButtonText.View as AbsoluteLayout;
            for (int i = 0; i < pushButtonText.viewCount; i++)
            {
                pushButtonText[i].StartAnimGoStop(((int)status).ToString("00"));
            }
        }

        /// <summary>
        /// マイクonのトーク中/聞き取り中/待機中のマイクのマークを変える関数
        /// </summary>
        public void ChangeMicMark(MicMark status)
        {
            // The mark ordinal names the animation. MicMark.non plays "02" on every auto and push
            // mark sub-view.
            AbsoluteLayout buttonMark = m_autoButtonMark.View as AbsoluteLayout;
            for (int i = 0; i < buttonMark.viewCount; i++)
            {
                buttonMark[i].StartAnimGoStop(((int)status).ToString("00"));
            }

            AbsoluteLayout buttonPushMark = m_pushButtonMark.View as AbsoluteLayout;
            for (int i = 0; i < buttonPushMark.viewCount; i++)
            {
                buttonPushMark[i].StartAnimGoStop(((int)status).ToString("00"));
            }
        }

        /// <summary>
        /// 聴いている時の光の感じを変える関数
        /// </summary>
        public void ChangeMicVolume(float rate)
        {
            // The rate becomes a single animation frame: 0.5 shows frame 50 and 0 shows frame 0.
            // Both effect views hold that frame.
            int frame = (int)(rate * 100);
            m_autoButtonEffect.View.StartAnimGoStopFrame(frame, frame);
            m_pushButtonEffect.View.StartAnimGoStopFrame(frame, frame);
        }

        public void MenuButton_OnClick()
        {
            // Starts opening the menu unless another click flow holds the lock. The toggle state
            // is set from isMenuOpen straight away, before the coroutine has updated it.
            if (!m_isClick)
            {
                StartCoroutine(MenuButton(true));
            }
            m_toggleMenuButton.Toggle.isOn = !isMenuOpen;
        }

        private IEnumerator MenuButton(bool isOpen)
        {
            // Holds the click lock for the whole open or close, including the final 0.2 s wait.
            m_isClick = true;
            AbsoluteLayout root = m_sideMenu.View as AbsoluteLayout;

            if (isOpen)
            {
                foreach (UguiInfoComponent item in m_questionIcoSayagainList)
                {
                    item.View.enabled = false;
                }

                // Only the classic layout gets the dimming filter, and clicking it closes the menu
                // through CloseMenu.
                if (!PlayData.Instance.IsEnvisionFlag)
                {

                    CreateFilter(CloseMenu);
                }
                for (int i = 0; i < root.viewCount; i++)
                {
                    root[i].StartAnimGoStop("st_wait", "st_stop");
                }

                // Opening waits for any voice wait in WaitVoiceEnd to finish, then pauses the
                // scenario. During a mode switch the pause is skipped.
                while (IsWaitVoice)
                {
                    yield return null;
                }
                Debug.Log("停止前のシナリオステータス : " + m_scenarioManager.GetScenarioStatus());

                if (!isChangeMode)
                {
                    yield return m_scenarioManager.Pause(false);
                }

                Debug.Log("停止後のシナリオステータス : " + m_scenarioManager.GetScenarioStatus());
            }
            else
            {
                for (int i = 0; i < root.viewCount; i++)
                {
                    root[i].StartAnimGoStop("go_out", "st_out");
                }

                // Closing resumes the scenario only if no voice is playing, the mic is idle, the
                // scenario is outside Speak, and the turn is not over. Auto mode uses Resume and
                // push mode uses PushResume.
                if (!isPlayVoice)
                {
                    if (m_micStatus != MicStatus.push && m_micStatus != MicStatus.auto
                        && m_scenarioManager.GetScenarioStatus() != EnvisionSayItManager.Status.Speak
                        && !isSpeakOver)
                    {
                        Debug.Log("Menu Button 音声認識再開、シナリオ復帰処理");
                        if (isAutoMode)
                        {
                            m_scenarioManager.Resume();
                        }
                        else
                        {
                            m_scenarioManager.PushResume();
                        }
                    }

                    // If the turn is over but the scenario has left Speak, it is put back into
                    // Speak so the post-turn buttons stay valid.
                    if (m_scenarioManager.GetScenarioStatus() != EnvisionSayItManager.Status.Speak &&
                        isSpeakOver)
                    {
                        Debug.Log("Menu Button, isSpeakOver is " + (isSpeakOver ? "True" : "False"));
                        m_scenarioManager.SetStatus(EnvisionSayItManager.Status.Speak);
                    }
                }

                RemoveFilter();
                if (isOpenLog)
                {
                    isOpenLog = false;
                }
                Debug.Log("メニューを閉じた後のシナリオステータス : " + m_scenarioManager.GetScenarioStatus());
            }

            // isMenuOpen and the click lock change only after this short delay, which is what
            // MenuButton_OnClick reads on the next press.
            yield return new WaitForSeconds(0.2f);

            Debug.Log("表示中の選択肢の数 : " + m_scenarioManager.GetChoiceList().Count());
            isMenuOpen = isOpen;
            m_isClick = false;
        }

        bool isMenuOpen = false;
        /// <summary>
        /// The dimming filter created by CreateFilter. It is kept so that RemoveFilter can destroy
        /// it, and so that a second CreateFilter call does nothing while one exists.
        /// </summary>
        private GameObject m_blackFilter;

        private void CreateFilter(UnityAction action)
        {
            // The filter is built once: a full-screen image at 25% black with a Button that runs
            // the given action.
            if (m_blackFilter == null)
            {
                m_blackFilter = new GameObject();
                m_blackFilter.transform.SetParent(GameObject.Find("uGuiCanvas").transform);
                m_blackFilter.name = "blackFilter";

                m_blackFilter.AddComponent<Image>().color = new Color(0, 0, 0, 0.25f);
                RectTransform rect = m_blackFilter.GetComponent<RectTransform>();
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;

                m_blackFilter.AddComponent<Button>().onClick.AddListener(action);

                m_blackFilter.transform.SetParent(transform, false);

                // Taking the side menu's sibling index pushes the menu one step later in the
                // order, so the filter covers everything earlier but is drawn under the menu.
                m_blackFilter.transform.SetSiblingIndex(m_sideMenu.transform.GetSiblingIndex());
            }
        }

        /// <summary>
        /// Closes the menu from a filter click, resumes the scenario for the current mode, resets
        /// the toggle, flips isMenuOpen and removes the filter.
        /// </summary>
        private void CloseMenu()
        {
            Debug.Log("メニューを閉じる");
            AbsoluteLayout root = m_sideMenu.View as AbsoluteLayout;

            for (int i = 0; i < root.viewCount; i++)
            {
                root[i].StartAnimGoStop("go_out", "st_out");
            }

            if (isAutoMode)
            {
                m_scenarioManager.Resume();
            }
            else
            {
                m_scenarioManager.PushResume();
            }
            m_toggleMenuButton.Toggle.isOn = true;
            isMenuOpen = !isMenuOpen;

            RemoveFilter();
        }

        private void RemoveFilter()
        {
            if (m_blackFilter != null)
            {
                Destroy(m_blackFilter.gameObject);
                m_blackFilter = null;
            }
        }

        public void LogButton_OnClick()
        {
            if (!m_isClick)
            {
                m_isClick = true;
                // While a scenario popup is open, the click lock is released at once.
                if (!m_scenarioManager.IsPopupExist())
                {
                    if (!PlayData.Instance.IsEnvisionFlag)
                    {
                        SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect, false);
                    }
                    // Both mode-change icons are hidden while the log is open. MenuButtonLog
                    // pauses the scenario as LogDialog opens the log, and LogDialog releases the
                    // click lock after the log and menu have closed.
                    m_envToNormalModeButton.gameObject.SetActive(false);
                    m_envToRealModeButton.SetActive(false);
                    StartCoroutine(MenuButtonLog(true));
                    StartCoroutine(LogDialog());
                }
                else
                {
                    m_isClick = false;
                }
            }
        }

        /// <summary>
        /// Opens the menu for a retire press, then marks the open as finished for CloseRetire.
        /// </summary>
        private IEnumerator RetireCloseCheck()
        {
            m_isRetireCloseCheck = false;
            yield return StartCoroutine(MenuButton(true));
            m_isRetireCloseCheck = true;
        }

        public void RetireButton_OnClick()
        {
            if (!m_isClick)
            {
                m_isClick = true;
                // Retire is refused while the scenario has its own popup open, and the click lock
                // is released at once.
                if (!m_scenarioManager.IsPopupExist())
                {
                    if (PlayData.Instance.IsEnvisionFlag)
                    {
                        Debug.Log("終了ボタン押下");
                        m_envMicVolumeObj.SetActive(false);
                        // Envision retire: the menu opens and pauses in the background while input
                        // is locked and a confirm popup appears. OK stops the manager's audio and
                        // quits the quest. Cancel runs CloseRetire, which undoes the lock after
                        // the menu has opened.
                        StartCoroutine(RetireCloseCheck());
                        EnvisionSetButtonInteractable(false);
                        TalkButtonActive(false);
                        var envisionPopup = PopupManager.GetEnvision_SpeechOkCancelSmallPopup()
                            .GetComponent<Envision_PopupController>();
                        envisionPopup.SetPushCheck();
                        envisionPopup.DataRepair(null, "終了しますか?", "発話を中断し、コンテンツ一覧画面に\n移ります。",
                            () =>
                            {
                                m_scenarioManager.gameObject.GetComponent<AudioSource>().Stop();
                                m_scenarioManager.QuitQuest();
                            },
                            () =>
                            {
                                StartCoroutine(CloseRetire());
                            });
                    }
                    else
                    {
                        if (!PlayData.Instance.IsEnvisionFlag)
                        {
                            SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect, false);
                        }

                        string message = "リタイアしますか？";

                        // In the classic layout a note about battery use is added when the current
                        // item's battery value is above zero. Cancelling releases the popup and
                        // the click lock, and OK quits the quest.
                        if (0 < PlayData.Instance.PlayGameInfo.smallItem.battery)
                        {
                            message += "\n※バッテリーは消費されます。";
                        }

                        PopupManager.GetPopupSmall().GetComponent<PopupS_Controller>()
                            .OkCancelPopup(
                                PopupS_Controller.TitleType.Empty,
                                PopupS_Controller.InfoLevel.Normal,
                                message,
                            () =>
                            {
                                if (!PlayData.Instance.IsEnvisionFlag)
                                {
                                    SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect, false);
                                }

                                m_scenarioManager.QuitQuest();
                            },
                            () =>
                            {
                                if (!PlayData.Instance.IsEnvisionFlag)
                                {
                                    SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect, false);
                                }

                                PopupManager.ReleasePopup();
                                m_isClick = false;
                            }
                            );
                    }
                }
                else
                {
                    m_isClick = false;
                }
            }
        }

        /// <summary>
        /// The lock is set and released in the same call. The how-to-play popup opens only when no
        /// scenario popup exists.
        /// </summary>
        private void HelpButton_OnClick()
        {
            Debug.Log("ヘルプボタン押下: HelpButton_OnClick(): " + m_isClick);
            if (!m_isClick)
            {
                m_isClick = true;
                if (!m_scenarioManager.IsPopupExist())
                {
                    SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect, false);
                    PopupManager.GetHowToPlayPopup(2, true, null);
                }
                m_isClick = false;
            }
        }

        /// <summary>
        /// Dimming layer behind the auto popup. AutoRecognitionPopupClose destroys it.
        /// </summary>
        private GameObject m_autoButtonBlackFilter;
        //オート（押しっぱマイクOFFとオートマイクON）の切り替えボタン
        void AutoButton_OnClick()
        {
            if (!PopupManager.IsExistPopUp())
            {
                AutoButtonOptionSetting();
                AutoProccess();
            }
        }

        /// <summary>
        /// Each call builds a new full-screen 30% black layer under the canvas.
        /// </summary>
        public void AutoButtonOptionSetting()
        {
            //---ポップアップ背景---//

            m_autoButtonBlackFilter = new GameObject();
            m_autoButtonBlackFilter.transform.SetParent(GameObject.Find("uGuiCanvas").transform, false);
            m_autoButtonBlackFilter.name = "PopupBlackFilter";
            m_autoButtonBlackFilter.AddComponent<Image>().color = new Color(0, 0, 0, 0.3f);

            RectTransform rect = m_autoButtonBlackFilter.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0, 0);
            rect.anchorMax = new Vector2(1, 1);
            rect.offsetMin = new Vector2(0, 0);
            rect.offsetMax = new Vector2(0, 0);

            //一番前に
            m_autoButtonBlackFilter.transform.SetAsLastSibling();
            // The popup is moved after the new layer so it stays on top of it.
            m_autoPopupAnimator.transform.SetAsLastSibling();

        }

        private void AutoProccess()
        {
            SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect, false);
            m_autoPopupAnimator.gameObject.SetActive(true);
        }

        void AutoPopupOnButton_OnClick()
        {
            if (!PopupManager.IsExistPopUp())
            {
                // Only a real change is handled: the saved setting flips, MicStateChange(true)
                // applies it, and the server setting is sent only when it differs from the value
                // captured in Start. The popup closes in every case.
                if (!PlayData.Instance.isVoiceRecognitionSwitchingEnabled)
                {
                    PlayData.Instance.isVoiceRecognitionSwitchingEnabled = true;
                    StartCoroutine(MicStateChange(true));
                    if (PlayData.Instance.isVoiceRecognitionSwitchingEnabled != PlayData.Instance.isVoiceRecognitionSwitchingEnabledTemp)
                    {
                        StartCoroutine(isSettingApiData.SettingVoice(PlayData.Instance.isVoiceRecognitionSwitchingEnabled ? 1 : 0));
                    }
                }
                StartCoroutine(AutoRecognitionPopupClose());
            }
        }

        void AutoPopupOffButton_OnClick()
        {
            if (!PopupManager.IsExistPopUp())
            {
                // Mirror of the on handler for switching to push-to-talk. Nothing happens if push
                // mode is already set, apart from closing the popup.
                if (PlayData.Instance.isVoiceRecognitionSwitchingEnabled)
                {
                    PlayData.Instance.isVoiceRecognitionSwitchingEnabled = false;
                    StartCoroutine(MicStateChange(false));
                    if (PlayData.Instance.isVoiceRecognitionSwitchingEnabled != PlayData.Instance.isVoiceRecognitionSwitchingEnabledTemp)
                    {
                        StartCoroutine(isSettingApiData.SettingVoice(PlayData.Instance.isVoiceRecognitionSwitchingEnabled ? 1 : 0));
                    }
                }
                StartCoroutine(AutoRecognitionPopupClose());
            }
        }

        private IEnumerator AutoRecognitionPopupClose()
        {
            // Plays the appear animation in reverse, waits one frame for the state to start, then
            // waits until it completes before hiding the popup and destroying its dimming layer.
            m_autoPopupAnimator.Play("Popup_appear_animation_reverse");
            yield return null;
            yield return new WaitWhile(() => m_autoPopupAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
            m_autoPopupAnimator.gameObject.SetActive(false);

            //ポップアップの背景を消去
            Destroy(m_autoButtonBlackFilter);
        }

        private bool isOpenLog;
        /// <summary>
        /// isOpenLog marks the log as open. It waits for the manager's log view to close, then runs
        /// the menu close path, which also clears isOpenLog, and finally releases the click lock
        /// taken in LogButton_OnClick.
        /// </summary>
        private IEnumerator LogDialog()
        {
            isOpenLog = true;
            yield return StartCoroutine(m_scenarioManager.OpenLog());
            yield return StartCoroutine(MenuButton(false));
            m_isClick = false;
        }

        public void SkipButton_OnClick()
        {
            // Skip takes the click lock and marks a partial skip on the manager before the
            // manager's Skip coroutine runs. The lock stays set when this method returns.
            if (!m_isClick)
            {
                SetRecordBtShow(false);
                m_scenarioManager.isPartSkip = true;
                m_isClick = true;
                Debug.Log("Skipボタンが押された");
                StartCoroutine(m_scenarioManager.Skip());
                Debug.Log("2度押し: " + m_isClick);
            }
            else
            {
                Debug.Log("Skipボタンがキャンセルされた");
            }
        }

        //音声ボタンの処理
        public void SpeakExampleButton_OnClick(int btnIndex)
        {
            StartCoroutine(PlaySampleVoice(btnIndex));
        }

        public IEnumerator PlaySampleVoice(int btnIndex)
        {
            // While the sample voice plays, input is locked, the mic waits and isPlayVoice is set
            // so that other playback and menu logic hold back.
            SetButtonInteractable(false);
            Debug.Log("発音例ボタン押下：" + btnIndex);
            ChangeMicStatus(MicStatus.justawait);
            isPlayVoice = true;
            MicButtonSetValid(false);
            yield return m_scenarioManager.PlayVoiceChecking(btnIndex);
            isPlayVoice = false;

            // If a popup appeared during playback, the coroutine waits for it to close and ends
            // without restoring the mic or buttons.
            if (PopupManager.IsExistPopUp())
            {
                while (PopupManager.IsExistPopUp())
                {
                    yield return null;
                }
                yield break;
            }
            Debug.Log("SetDefaultMicStatus point 2");

            SetDefaultMicStatus();
            MicButtonSetValid(true);

            if (isAutoMode)
            {
                m_scenarioManager.Resume();
            }
            else
            {
                m_scenarioManager.PushResume();
            }

            SetButtonInteractable(true);
        }

        /// <summary>
        /// Hides or shows the classic skip button, including whether its images catch touches.
        /// </summary>
        public void SkipButtonPreview(bool isPreview)
        {
            foreach (Image child in m_skipButton.GetComponentsInChildren<Image>())
            {
                child.enabled = isPreview;
                child.raycastTarget = isPreview;
            }

            m_skipButton.enabled = isPreview;
        }

        public void MenuButtonPreview(bool isPreview)
        {
            m_menuButton.View.enabled = isPreview;
        }

        /// <summary>
        /// 発音例のボタンの表示非表示関数
        /// </summary>
        public void SampleVoiceButtonPreview(bool isPreview)
        {
            // Hides the classic sample-voice views. In the Envision layout it also deactivates the
            // matching buttons.
            m_buttonSingleSampleVoice.View.enabled = isPreview;
            foreach (UguiInfoComponent item in m_buttonDoubleSampleVoice)
            {
                item.View.enabled = isPreview;
            }
            foreach (UguiInfoComponent item in m_buttonTripleSampleVoice)
            {
                item.View.enabled = isPreview;
            }

            if (PlayData.Instance.IsEnvisionFlag)
            {
                m_envButtonSingleSampleVoice.gameObject.SetActive(isPreview);
                foreach (Button item in m_envButtonDoubleSampleVoice)
                {
                    item.gameObject.SetActive(isPreview);
                }
                foreach (Button item in m_envButtonTripleSampleVoice)
                {
                    item.gameObject.SetActive(isPreview);
                }
            }
        }

        /// <summary>
        /// Set by EmmyWindow and SetEmmyMotion. No method of this class reads it.
        /// </summary>
        private bool isShowEmmy = false;
        /// <summary>
        /// Toggled by ShowQuestMessage and ExitQuestMessage.
        /// </summary>
        private bool isQuestMessage = false;

        public IEnumerator EmmyWindow(bool isIn)
        {
            // Every sub-view of the window plays in or out. The coroutine waits until the last
            // sub-view reports playing, then records the state and holds half a second.
            AbsoluteLayout root = m_emmyWindow.View as AbsoluteLayout;

            for (int i = 0; i < root.viewCount; i++)
            {
                if (isIn)
                {
                    root[i].StartAnimGoStop("st_wait", "st_stop");
                }
                else
                {
                    root[i].StartAnimGoStop("st_stop", "st_out");
                }

            }
            while (!root[root.viewCount - 1].IsPlaying())
            {
                yield return null;
            }

            isShowEmmy = isIn;
            yield return new WaitForSeconds(0.5f);
        }

        public void SetEmmyMotion(string frame, string face, string sign)
        {
            int face_value = 0;
            int sign_value = 0;

            // Face and sign add up to one animation number. "Smile" (6) with "Heart" (5) plays
            // "11", and the sign's parent plays go_in_k06 ("k0" plus sign + 1). Strings not listed
            // count as 0.
            switch (face)
            {
                case "Nomal":
                    face_value = 0;
                    break;
                case "Smile":
                    face_value = 6;
                    break;
                case "Troubled":
                    face_value = 12;
                    break;
            }

            switch (sign)
            {
                case "Nothing":
                    sign_value = 0;
                    break;
                case "Question":
                    sign_value = 1;
                    break;
                case "Exclamation":
                    sign_value = 2;
                    break;
                case "ExQuestion":
                    sign_value = 3;
                    break;
                case "Flash":
                    sign_value = 4;
                    break;
                case "Heart":
                    sign_value = 5;
                    break;
            }

            // The message text is cleared and every window part is frozen on st_stop before the
            // new face, sign and frame animations start.
            m_emmyText.text = "";

            AbsoluteLayout root = m_emmyWindow.View as AbsoluteLayout;
            for (int i = 0; i < root.viewCount; i++)
            {
                root[i].StartAnimGoStop("st_stop");
            }

            m_emmyFace.View.StartAnimGoStop((face_value + sign_value).ToString("00"));
            m_emmyFace.transform.parent.GetComponent<UguiInfoComponent>().View.StartAnimGoStop("go_in_k0" + (sign_value + 1), "st_stop_k0" + (sign_value + 1));
            m_emmySign.View.StartAnimGoStop((face_value + sign_value).ToString("00"));
            m_emmySign.transform.parent.GetComponent<UguiInfoComponent>().View.StartAnimGoStop("go_in_k0" + (sign_value + 1), "st_stop_k0" + (sign_value + 1));
            // Only the exact frame string "Normal" selects frame 00 with k01. Every other value
            // selects frame 01 with k02.
            if (frame.Equals("Normal"))
            {
                m_emmyFrame.View.StartAnimGoStop("00");
                m_emmyFrame.transform.parent.GetComponent<UguiInfoComponent>().View.StartAnimGoStop("go_in_k01", "st_stop_k01");
            }
            else
            {
                m_emmyFrame.View.StartAnimGoStop("01");
                m_emmyFrame.transform.parent.GetComponent<UguiInfoComponent>().View.StartAnimGoStop("go_in_k02", "st_stop_k02");
            }

            isShowEmmy = true;
        }

        public Text GetEmmyText()
        {
            return m_emmyText;
        }

        /// <summary>
        /// クエストの文章をちゃんと表示するまでやらないように制御するフラグ
        /// </summary>
        public void ShowQuestMessage()
        {
            isQuestMessage = true;
        }

        /// <summary>
        /// クエストの文章ちゃんと表示できるようにするフラグ
        /// </summary>
        public void ExitQuestMessage()
        {
            if (isQuestMessage)
            {
                isQuestMessage = false;
            }
        }

        public void Evaluation(int score)
        {
            // The Envision layout sets the mic to waiting and shows the evaluation panel from the
            // stored scores, ignoring the score argument. The classic layout runs the result and
            // mini-character animations from it.
            if (PlayData.Instance.IsEnvisionFlag)
            {
                ChangeMicStatus(MicStatus.justawait);
                EnvisionEvaluationValid();
            }
            else
            {
                StartCoroutine(EvaluationValid(score));
                StartCoroutine(EvaluationMiniCharaValid(score));
            }
        }

        private void EnvisionEvaluationValid()
        {

            // Splits a 0–1 score into five bands of 0.2. For example, 0.45 is not below 0.4 but is
            // below 0.6, so it gives 2. Exactly 0.8 and above gives 4.
            int GetRank(float rankScorre)
            {
                if (rankScorre < 0.2)
                {
                    return 0;
                }
                else if (rankScorre < 0.4)
                {
                    return 1;
                }
                else if (rankScorre < 0.6)
                {
                    return 2;
                }
                else if (rankScorre < 0.8)
                {
                    return 3;
                }
                else
                {
                    return 4;
                }

            }
            // SetInfo gets the ranks in the order pronunciation, impression, fluency, followed by
            // 0.
            m_evaluationManager.SetInfo(GetRank(PlayData.Instance.Pronunciation), GetRank(PlayData.Instance.Impression), GetRank(PlayData.Instance.Fluency), 0);
            m_envEvaluationObj.SetActive(true);
            var anim = m_envEvaluationObj.GetComponent<Animator>();
            if (anim != null)
            {
                // The animation restarts from its first frame on every evaluation.
                anim.Play("EnvisionEvaluationAnim", 0, 0f);
            }
        }

        private IEnumerator EvaluationValid(int score)
        {
            // Both result objects are deactivated and a frame passes, so that reactivating one
            // starts its animation again.
            m_evalOncemoreAnimator.gameObject.SetActive(false);
            m_evalPERFECT.SetActive(false);
            yield return null;

            // Score bands: 80 or more shows PERFECT, below 0 shows oncemore, 0–29 Nice, 30–59
            // Great and 60–79 EXCELLENT. A score of 45 picks the Great sprite.
            if (score >= 80)
            {
                m_evalPERFECT.SetActive(true);
            }
            else
            {
                if (score < 0)
                {
                    m_evalOncemoreImage.sprite = m_evalSpriteList[(int)EvalKind.oncemore];
                }
                else if (score < 30)
                {
                    m_evalOncemoreImage.sprite = m_evalSpriteList[(int)EvalKind.Nice];
                }
                else if (score < 60)
                {
                    m_evalOncemoreImage.sprite = m_evalSpriteList[(int)EvalKind.Great];
                }
                else if (score < 80)
                {
                    m_evalOncemoreImage.sprite = m_evalSpriteList[(int)EvalKind.EXCELLENT];
                }

                m_evalOncemoreAnimator.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// True while the mini-character evaluation animation is running.
        /// </summary>
        public bool IsEvaluating = false;
        private IEnumerator EvaluationMiniCharaValid(int score)
        {

            // Negative scores skip the mini-character evaluation altogether.
            if (score < 0)
            {
                yield break;
            }

            // Deactivating the animator for a frame before reactivating it restarts its animation
            // from "New State".
            if (m_miniCharaEvalAnimator.gameObject.activeSelf)
            {
                m_miniCharaEvalAnimator.gameObject.SetActive(false);
            }

            yield return null;

            m_miniCharaEvalAnimator.gameObject.SetActive(true);
            m_miniCharaEvalAnimator.Play("New State");

            //ランクを設定
            m_miniCharaRankImageList[(int)EvalMiniCharaRank.Pronunciation].sprite
                = GetRankSprite(m_miniCharaRankSpriteList, PlayData.Instance.Pronunciation);
            m_miniCharaRankImageList[(int)EvalMiniCharaRank.Fluency].sprite
                = GetRankSprite(m_miniCharaRankSpriteList, PlayData.Instance.Fluency);
            m_miniCharaRankImageList[(int)EvalMiniCharaRank.Impression].sprite
                = GetRankSprite(m_miniCharaRankSpriteList, PlayData.Instance.Impression);

            //表情を設定
            m_miniCharaExpressionImageList[(int)EvalMiniCharaRank.Pronunciation].sprite
                = GetRankSprite(m_miniCharaExpressionPronunciationSpriteList, PlayData.Instance.Pronunciation);
            m_miniCharaExpressionImageList[(int)EvalMiniCharaRank.Fluency].sprite
                = GetRankSprite(m_miniCharaExpressionFluencySpriteList, PlayData.Instance.Fluency);
            m_miniCharaExpressionImageList[(int)EvalMiniCharaRank.Impression].sprite
                = GetRankSprite(m_miniCharaExpressionImpressionSpriteList, PlayData.Instance.Impression);

            //メーターを設定
            m_miniCharaCircleImageList[(int)EvalMiniCharaRank.Pronunciation].sprite
                = GetRankSprite(m_miniCharaCircleSpriteList, PlayData.Instance.Pronunciation);
            m_miniCharaCircleImageList[(int)EvalMiniCharaRank.Fluency].sprite
                = GetRankSprite(m_miniCharaCircleSpriteList, PlayData.Instance.Fluency);
            m_miniCharaCircleImageList[(int)EvalMiniCharaRank.Impression].sprite
                = GetRankSprite(m_miniCharaCircleSpriteList, PlayData.Instance.Impression);

            // IsEvaluating stays true until the animator's current state passes normalized time 1.
            IsEvaluating = true;
            yield return null;
            yield return new WaitWhile(() => m_miniCharaEvalAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f);
            IsEvaluating = false;
        }

        /// <summary>
        /// スコアを引数を渡すとランクに応じた画像を返す関数
        /// </summary>
        internal static Sprite GetRankSprite(List<Sprite> list, float rankScorre)
        {
            // Bands of 0.2 map to list indices: a score of 0.79 is below 0.8 but not 0.6, so it
            // returns the A sprite at index 3. A score of exactly 0.2 returns C. The list needs
            // five sprites.
            if (rankScorre < 0.2)
            {
                return list[(int)EvalRankKind.D];
            }
            else if (rankScorre < 0.4)
            {
                return list[(int)EvalRankKind.C];
            }
            else if (rankScorre < 0.6)
            {
                return list[(int)EvalRankKind.B];
            }
            else if (rankScorre < 0.8)
            {
                return list[(int)EvalRankKind.A];
            }
            else
            {
                return list[(int)EvalRankKind.S];
            }
        }

        private IEnumerator CoEvaluation(int score)
        {
            Debug.Log("CoEvaluation4 " + score);

            AbsoluteLayout evalAbs = m_eval.View as AbsoluteLayout;

            // Plays the first frame range for the score band, then after 1.7 s the second. A score
            // of 45 plays frames 62–75 and then 84–91, with the same bands as EvaluationValid.
            if (score < 0)
            {
                evalAbs.StartAllAnimGoStopFrame(122, 129);
            }
            else if (score < 30)
            {
                evalAbs.StartAllAnimGoStopFrame(92, 105);
            }
            else if (score < 60)
            {
                evalAbs.StartAllAnimGoStopFrame(62, 75);
            }
            else if (score < 80)
            {
                evalAbs.StartAllAnimGoStopFrame(32, 45);
            }
            else
            {
                evalAbs.StartAllAnimGoStopFrame(2, 15);
            }

            yield return new WaitForSeconds(1.7f);

            if (score < 0)
            {
                evalAbs.StartAllAnimGoStopFrame(129, 144);
            }
            else if (score < 30)
            {
                evalAbs.StartAllAnimGoStopFrame(114, 121);
            }
            else if (score < 60)
            {
                evalAbs.StartAllAnimGoStopFrame(84, 91);
            }
            else if (score < 80)
            {
                evalAbs.StartAllAnimGoStopFrame(54, 61);
            }
            else
            {
                evalAbs.StartAllAnimGoStopFrame(24, 31);
            }

            Debug.Log("CoEvaluation5 " + score);
        }

        public void SetButtonInteractable(bool value)
        {
            // Applies one enabled state to the mic mode buttons, skip, menu, log, retire, help,
            // auto and every classic sample-voice button.
            MicButtonSetValid(value);
            m_skipButton.interactable = value;
            m_toggleMenuButton.SetValid(value);
            m_logButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            m_retireButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            m_helpButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            m_autoRecognitionButton.interactable = value;

            m_buttonSingleSampleVoice.GetComponent<LayoutUGUIButton>().SetValid(value);
            foreach (UguiInfoComponent item in m_buttonDoubleSampleVoice)
            {
                item.GetComponent<LayoutUGUIButton>().SetValid(value);
            }
            foreach (UguiInfoComponent item in m_buttonTripleSampleVoice)
            {
                item.GetComponent<LayoutUGUIButton>().SetValid(value);
            }

            // In the Envision layout only the skip button and the triple sample buttons follow the
            // value.
            if (PlayData.Instance.IsEnvisionFlag)
            {
                m_envSkipButton.interactable = value;
                foreach (Button item in m_envButtonTripleSampleVoice)
                {
                    item.interactable = value;
                }
            }

            // In a role-play speaking check the log button stays disabled even when enabling.
            if (PlayData.Instance.SelectedCategory == PlayData.Category.Training
                && PlayData.Instance.SelectedTrainingType == PlayData.TrainingType.RolePlay
                && PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.SpeakingCheck)
            {
                //発話チェックの場合
                m_logButton.GetComponent<LayoutUGUIButton>().SetValid(false);
            }
        }

        public bool IsAutoMode()
        {
            return isAutoMode;
        }

        public MicStatus GetMicStatus()
        {
            return m_micStatus;
        }

        /// <summary>
        /// These getters return the Envision text field in the Envision layout and the classic
        /// field otherwise, so callers such as FontUpdate need not check the layout.
        /// </summary>
        public Text GetSpeekerText()
        {
            if (PlayData.Instance.IsEnvisionFlag)
            {
                return m_envCharacterName;
            }
            return m_speekerName;
        }

        public Text GetUpperTalkTextEn()
        {
            if (PlayData.Instance.IsEnvisionFlag)
            {
                return m_envCharTextEn;
            }
            return m_upperTalkTextEn;
        }

        public Text GetUpperTalkTextJp()
        {
            if (PlayData.Instance.IsEnvisionFlag)
            {
                return m_envCharTextJp;
            }
            return m_upperTalkTextJp;
        }

        public Text GetQuizAnswerTextEN()
        {
            return m_envQuizAnswerEN;
        }

        public Text GetQuizAnswerTextJP()
        {
            return m_envQuizAnswerJP;
        }

        public Text GetUnderTalkText()
        {
            return m_underTalkText;
        }

        /// <summary>
        /// Clears the classic speaker and talk texts always, and the Envision character texts as
        /// well in that layout.
        /// </summary>
        public void SpeekTextClear()
        {
            m_speekerName.text = "";

            m_upperTalkTextEn.text = "";
            m_upperTalkTextJp.text = "";
            m_underTalkText.text = "";

            if (PlayData.Instance.IsEnvisionFlag)
            {
                m_envCharTextEn.text = "";
                m_envCharTextJp.text = "";
                m_envCharacterName.text = "";
            }
        }

        public void SkipButtonStateChange(bool isPurple)
        {
            // The skip parts switch between "01" and "00" only when exactly three parts are
            // assigned. Any other count leaves them untouched.
            if (m_skipButtonPartsList.Count == 3)
            {
                foreach (UguiInfoComponent comp in m_skipButtonPartsList)
                {
                    comp.View.StartAnimGoStop(isPurple ? "01" : "00");
                }
            }
        }

        /// <summary>
        /// Auto mode starts JuliusManager. Both modes then return the mic to the default state,
        /// which in push mode just waits for a press.
        /// </summary>
        public void ReStartJulius()
        {
            if (isAutoMode)
            {
                m_scenarioManager.StartJulius();
            }

            Debug.Log("SetDefaultMicStatus point 3");
            SetDefaultMicStatus();
        }

        public void SetQuestionIconSayagain(bool disp = false)
        {
            // Shows at most three say-again icons, in the order the loaded character names arrive,
            // skipping names with no render object under the character image root.
            const int CHAR_MAX = 3;
            //顔位置
            Dictionary<string, Vector2> anchoredDictionary = new Dictionary<string, Vector2>
            {
                { "Alicia"  , new Vector2(106, 946)},
                { "Ralph"  ,  new Vector2(120, 1022)},
                { "Lindsey" , new Vector2(124, 962)},
                { "Daniel" ,  new Vector2(112, 800)},
                { "Ted" ,     new Vector2(130, 1000)},
                { "Emmy" ,    new Vector2(104, 962)},
            };

            if (disp)
            {
                int roopCount = 0;
                foreach (var charName in ModelManager.GetLoadedCharName())
                {
                    if (!string.IsNullOrEmpty(charName))
                    {
                        Transform trans = m_scenarioManager.Get_CharImageObjects().transform.Find(charName + "Render");
                        if (trans != null)
                        {
                            m_questionIcoSayagainList[roopCount].enabled = true;
                            m_questionIcoSayagainList[roopCount].View.enabled = true;
                            m_questionIcoSayagainList[roopCount].View.StartAnimGoStop("non");
                            string charNameExclusion = PlayData.GetCharName(charName);
                            // The icon sits at the render's local x plus a per-name offset, with a
                            // fixed y. For an entry of (106, 946) and a render at x 200 the icon
                            // lands at (306, 946). Names not in the table use x + 160 and y 1000.
                            if (anchoredDictionary.ContainsKey(charNameExclusion))
                            {
                                m_questionIcoSayagainList[roopCount].RectTrans.anchoredPosition = new Vector2(trans.localPosition.x + anchoredDictionary[charNameExclusion].x, anchoredDictionary[charNameExclusion].y);
                            }
                            else
                            {
                                m_questionIcoSayagainList[roopCount].RectTrans.anchoredPosition = new Vector2(trans.localPosition.x + 160, 1000);
                            }

                            // The counter only advances for characters whose render was found, so
                            // the icon list must hold at least three entries.
                            roopCount++;
                            if (roopCount >= CHAR_MAX)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (UguiInfoComponent item in m_questionIcoSayagainList)
                {
                    item.View.enabled = false;
                }
            }
        }

        private IEnumerator CoQestionIconSayagain(bool isFirst = false)
        {
            // The first call enables the icons and parks them at Y 10000 with zero centre and move
            // offsets. Later calls show the icons after 0.2 s and hide them 1.5 s later.
            if (isFirst)
            {
                foreach (var item in m_questionIcoSayagainList)
                {
                    item.View.enabled = true;
                    item.View.TransformData.X = 0f;
                    item.View.TransformData.Y = 10000f;
                    item.View.TransformData.CenterX = 0f;
                    item.View.TransformData.CenterY = 0f;
                    item.View.TransformData.MoveX = 0f;
                    item.View.TransformData.MoveY = 0f;
                }
            }
            else
            {
                yield return new WaitForSeconds(0.2f);
                SetQuestionIconSayagain(true);
                yield return new WaitForSeconds(1.5f);
                SetQuestionIconSayagain(false);
            }
        }

        public void StartCoQestionIconSayagain(bool isFirst = false)
        {
            StartCoroutine(CoQestionIconSayagain(isFirst));
        }

        //エンビジョン用

        private void ModeChangeButton_OnDown()
        {
            StartCoroutine(ModeChangeButton_OnDown_cr());
        }

        private void ModeChangeButton_OnHold()
        {
            if (isModeChangeButtonDown)
            {
                // Each frame the held icon moves by the pointer's x distance from the button's
                // current position, which makes it follow the pointer horizontally. The mode's
                // idle object is hidden during the drag.
                Vector3 pos = Input.mousePosition;
                if (isAutoMode)
                {
                    if (m_envAutoObj.activeInHierarchy)
                    {
                        m_envAutoObj.SetActive(false);
                    }
                    float diffX = pos.x - m_envToNormalModeButton.transform.position.x;
                    normalRectTransform.anchoredPosition += new Vector2(diffX, 0);

                    // The drag is clamped between the push position and the end marker. A pointer
                    // past either end pins the icon there.
                    if (normalRectTransform.anchoredPosition.x <= m_defaultIconPushPos.x)
                    {
                        normalRectTransform.anchoredPosition = new Vector2(m_defaultIconPushPos.x, normalRectTransform.anchoredPosition.y);
                    }
                    if (normalRectTransform.anchoredPosition.x >= endRectTransform.anchoredPosition.x)
                    {
                        normalRectTransform.anchoredPosition = new Vector2(endRectTransform.anchoredPosition.x, normalRectTransform.anchoredPosition.y);
                    }


                }
                else
                {
                    if (m_envPushToTalkObj.activeInHierarchy)
                    {
                        m_envPushToTalkObj.SetActive(false);
                    }
                    float diffX = pos.x - m_envToRealModeButton.transform.position.x;
                    realRectTransform.anchoredPosition += new Vector2(diffX, 0);
                    if (realRectTransform.anchoredPosition.x <= m_defaultIconPushPos.x)
                    {
                        realRectTransform.anchoredPosition = new Vector2(m_defaultIconPushPos.x, realRectTransform.anchoredPosition.y);
                    }

                    if (realRectTransform.anchoredPosition.x >= endRectTransform.anchoredPosition.x)
                    {
                        realRectTransform.anchoredPosition = new Vector2(endRectTransform.anchoredPosition.x, realRectTransform.anchoredPosition.y);
                    }
                }
                // A mouse release seen while polling also ends the drag, as well as the pointer-up
                // trigger. A second release coroutine finds isModeChangeButtonDown already cleared
                // and does nothing.
                if (Input.GetMouseButtonUp(0))
                {
                    ModeChangeButton_OnUp();
                }
            }
        }

        //アイコン離した時
        private void ModeChangeButton_OnUp()
        {
            StartCoroutine(ModeChangeButton_OnUp_cr());
        }

        private IEnumerator ModeChangeButton_OnDown_cr()
        {
            // In auto mode, a press on a non-interactable icon is ignored.
            if (isAutoMode)
            {
                Debug.Log("モード切替ボタン押下 : m_envToNormalModeButton.interactable " + m_envToNormalModeButton.interactable);
                if (!m_envToNormalModeButton.interactable)
                {
                    yield break;
                }
            }

            Debug.Log("モード切替ボタン押下 : isMenuOpening " + isMenuOpening);

            // isMenuOpening stops a second press from starting another open. The record, play,
            // next and repeat buttons are hidden while the switch overlay shows.
            if (!isMenuOpening)
            {
                Debug.Log("モード切替ボタン押下 : isMenuClosing " + isMenuClosing);
                isMenuOpening = true;

                isModeChangeButtonDown = true;
                m_envModeChangeFillter.SetActive(true);
                m_envModeChangeObj.SetActive(true);
                m_envRecordButton.gameObject.SetActive(false);
                m_envPlayRecord.gameObject.SetActive(false);
                m_envGotoNext.gameObject.SetActive(false);
                m_envRepeatButton.gameObject.SetActive(false);

                if (isAutoMode)
                {
                    Debug.Log("リアルモードアイコンが押された");
                    m_envToNormalModeText.gameObject.SetActive(true);
                    m_envToRealModeText.gameObject.SetActive(false);
                }
                else
                {
                    Debug.Log("通常モードアイコンが押された");
                    m_envToNormalModeText.gameObject.SetActive(false);
                    m_envToRealModeText.gameObject.SetActive(true);
                }
                // Outside Play status, the menu open path pauses the scenario for the drag.
                // isMenuOpening clears only after that finishes.
                if (m_scenarioManager.GetScenarioStatus() != EnvisionSayItManager.Status.Play)
                {
                    yield return MenuButton(true);
                }

                isMenuOpening = false;
            }
        }

        private IEnumerator ModeChangeButton_OnUp_cr()
        {
            // The release waits for the open to finish and then for any voice wait, so the undo
            // steps never run ahead of the opening ones.
            while (isMenuOpening)
            {
                yield return null;
            }

            isMenuClosing = true;

            while (IsWaitVoice)
            {
                yield return null;
            }

            if (isModeChangeButtonDown)
            {
                isModeChangeButtonDown = false;
                m_envModeChangeFillter.SetActive(false);
                m_envModeChangeObj.SetActive(false);
                isChangeMode = false;
                m_envRecordButton.gameObject.SetActive(true);
                m_envPlayRecord.gameObject.SetActive(true);
                m_envGotoNext.gameObject.SetActive(true);
                m_envRepeatButton.gameObject.SetActive(true);

                if (isAutoMode)
                {
                    Debug.Log("リアルモードアイコンを離した");
                    // A release within 10 units of the end marker switches mode. With the marker
                    // at x 400, an icon at 392 is 8 away and switches, while one at 385 snaps back
                    // without switching.
                    if (Math.Abs(normalRectTransform.anchoredPosition.x - endRectTransform.anchoredPosition.x) <= 10)
                    {
                        // isChangeMode is set before the switch starts. MicStateChange(bool)
                        // clears it once the new mode is in place, and the loop below waits for
                        // that.
                        isChangeMode = true;
                        normalRectTransform.anchoredPosition = m_defaultIconPos;
                        EnvisionAutoOffButton_OnClick();
                        m_envAutoObj.SetActive(false);
                        m_envAutoButton.gameObject.SetActive(false);
                        m_envPushToTalkObj.SetActive(true);
                        m_envDisableButtonObj.SetActive(true);
                        m_envToNormalModeButton.gameObject.SetActive(false);
                        m_envToRealModeButton.gameObject.SetActive(true);
                        Debug.Log("通常モードに切替");
                    }
                    else
                    {
                        // On a short drag the icon returns home and the idle object comes back.
                        // Outside Play status, the scenario's Speak status is restored through
                        // WaitVoiceEnd.
                        normalRectTransform.anchoredPosition = m_defaultIconPos;
                        m_envAutoObj.SetActive(true);
                        if (m_scenarioManager.GetScenarioStatus() != EnvisionSayItManager.Status.Play)
                        {
                            yield return WaitVoiceEnd();
                        }
                    }
                }
                else
                {
                    Debug.Log("通常モードアイコンを離した");
                    if (Math.Abs(realRectTransform.anchoredPosition.x - endRectTransform.anchoredPosition.x) <= 10)
                    {
                        isChangeMode = true;
                        realRectTransform.anchoredPosition = m_defaultIconPos;
                        EnvisionAutoOnButton_OnClick();
                        m_envPushToTalkObj.SetActive(false);
                        m_envAutoObj.SetActive(true);
                        if (!m_envAutoButton.gameObject.activeSelf)
                        {
                            m_envAutoButton.gameObject.SetActive(true);
                        }
                        if (m_envAutoButton.interactable)
                        {
                            m_envAutoButton.interactable = false;
                        }
                        m_envToRealModeText.gameObject.SetActive(false);
                        m_envToRealModeButton.gameObject.SetActive(false);
                        m_envToNormalModeButton.gameObject.SetActive(true);
                        Debug.Log("リアル英会話モード切替");
                    }
                    else
                    {
                        realRectTransform.anchoredPosition = m_defaultIconPos;
                        m_envPushToTalkObj.SetActive(true);
                        if (m_scenarioManager.GetScenarioStatus() != EnvisionSayItManager.Status.Play)
                        {
                            yield return WaitVoiceEnd();
                        }
                    }
                }

                while (isChangeMode)
                {
                    yield return null;
                }
                // The menu closes, resuming the scenario as the close path allows, only after any
                // mode switch is finished and only outside Play status.
                if (m_scenarioManager.GetScenarioStatus() != EnvisionSayItManager.Status.Play)
                {
                    yield return MenuButton(false);
                }
            }
            isMenuClosing = false;
        }

        //会話アイコン利用変更ボタン（Envision専用）
        private void EnvisionAutoOnButton_OnClick()
        {
            // Only switches when the saved setting is off. The server setting is sent only if the
            // new value differs from the start-of-scene snapshot.
            if (!PlayData.Instance.isVoiceRecognitionSwitchingEnabled)
            {
                PlayData.Instance.isVoiceRecognitionSwitchingEnabled = true;
                StartCoroutine(MicStateChange(true));
                if (PlayData.Instance.isVoiceRecognitionSwitchingEnabled != PlayData.Instance.isVoiceRecognitionSwitchingEnabledTemp)
                {
                    StartCoroutine(isSettingApiData.SettingVoice(PlayData.Instance.isVoiceRecognitionSwitchingEnabled ? 1 : 0));
                }
            }
        }

        private void EnvisionAutoOffButton_OnClick()
        {
            // Mirror of the on handler: switches to push-to-talk only when auto is currently
            // saved.
            if (PlayData.Instance.isVoiceRecognitionSwitchingEnabled)
            {
                PlayData.Instance.isVoiceRecognitionSwitchingEnabled = false;
                StartCoroutine(MicStateChange(false));
                if (PlayData.Instance.isVoiceRecognitionSwitchingEnabled != PlayData.Instance.isVoiceRecognitionSwitchingEnabledTemp)
                {
                    StartCoroutine(isSettingApiData.SettingVoice(PlayData.Instance.isVoiceRecognitionSwitchingEnabled ? 1 : 0));
                }
            }
        }

        /// <summary>
        /// Remembers the choice so that Start in Try mode does not hide the panel again.
        /// </summary>
        public void TalkTextButton_OnClick(bool show)
        {
            isTalkTextButton = show;
            m_envCharSpeakObj.gameObject.SetActive(show);
        }

        private IEnumerator RepeatVoiceButton_OnClick()
        {
            // Replays the character's line: input is locked and the mic is set to waiting, and the
            // scenario is paused before the voice plays.
            SetRecordBtActive(false);
            SetButtonInteractable(false);
            Debug.Log("再発話ボタン押下");
            ChangeMicStatus(MicStatus.justawait);
            MicButtonSetValid(false);
            yield return m_scenarioManager.Pause(false);

            isPlayVoice = true;
            yield return m_scenarioManager.PlayVoiceChecking();

            Debug.LogWarning("音声再生を完了しました");
            isPlayVoice = false;

            // If a popup appeared during playback, the coroutine stops there and the controls stay
            // locked.
            if (PopupManager.IsExistPopUp())
            {
                //ポップアップが出ていた場合
                yield break;
            }

            MicButtonSetValid(true);
            SetButtonInteractable(true);
            // Record buttons come back only if no recording take has started. The scenario then
            // resumes in push-to-talk style whatever the mode.
            if (!isClickRecording)
            {
                SetRecordBtActive(true);
            }

            m_scenarioManager.PushResume();
        }

        private IEnumerator MenuButtonLog(bool isOpen)
        {
            if (isOpen)
            {
                // Opening pauses the scenario. Closing waits for JuliusManager to reach Initialize
                // before resuming.
                yield return m_scenarioManager.Pause(false);
            }
            else
            {
                Debug.Log("会話ログ閉じる : " + JuliusManager.GetStatus());
                while (JuliusManager.GetStatus() != JuliusManager.Status.Initialize)
                {
                    yield return null;
                }
                m_scenarioManager.Resume();
            }

            yield return new WaitForSeconds(0.2f);

            if (isAutoMode)
            {
                // In auto mode isMenuOpen is not updated until the current result has a
                // SpeechReady time, that is, until its time is no longer DateTime.MinValue.
                while (JuliusManager.Instance.GetResult().GetEventTime(JuliusResult.EventTime.SpeechReady) == DateTime.MinValue)
                {
                    yield return null;
                }
            }

            isMenuOpen = isOpen;
        }

        private IEnumerator CloseRetire()
        {
            // Waits for the retire-triggered menu open to finish, closes the menu and releases the
            // popup. Outside Play and with no voice playing, the repeat and talk buttons are
            // re-enabled, and the click lock is released last.
            while (!m_isRetireCloseCheck)
            {
                yield return null;
            }
            yield return new WaitForSeconds(0.2f);
            yield return StartCoroutine(MenuButton(false));
            PopupManager.ReleasePopup();

            if (m_scenarioManager.GetScenarioStatus() != EnvisionSayItManager.Status.Play
                && !isPlayVoice)
            {
                if (!isClickRecording)
                {
                    EnvisionSetButtonInteractable(true);
                }
                TalkButtonActive(true);
            }
            m_isClick = false;
        }

        public void EnvisionSetButtonInteractable(bool value)
        {
            // Enabling is refused during a recording take, while disabling always works. The only
            // control affected is the repeat button.
            if (isClickRecording && value)
            {
                return;
            }

            m_envRepeatButton.interactable = value;
        }

        public void SetRecordBtShow(bool active)
        {
            // Quiz mode always hides and disables the record buttons. Repeat mode follows the
            // argument. Other modes leave them unchanged.
            switch (PlayData.Instance.SelectedSayItMode)
            {
                case PlayData.SayItMode.Quiz:
                    RecordButtonShow = false;
                    SetRecordBtActive(false);
                    break;
                case PlayData.SayItMode.Repeat:
                    RecordButtonShow = active;
                    SetRecordBtActive(active);
                    break;
            }
        }

        /// <summary>
        /// The record, playback and next buttons always share one enabled state.
        /// </summary>
        public void SetRecordBtActive(bool active)
        {
            RecordButtonActive = active;
            PlayRecordButtonActive = active;
            GoToNextButtonActive = active;
        }

        public void SetCharacterName()
        {
            m_envCharcterNamePanel.SetActive(true);
        }

        public bool GetCharaSpeakObj()
        {
            return m_envCharSpeakObj.activeSelf;
        }

        public void SetCharaSpeakObj(bool isActive)
        {
            m_envCharSpeakObj.SetActive(isActive);
        }

        public void SetQuizAnswerObj(bool isShow)
        {
            m_envQuizAnswerObj.SetActive(isShow);
        }

        /// <summary>
        /// Only the icon for the current mode is affected. The other icon's visibility is left as
        /// it is.
        /// </summary>
        public void SetModeChangeButtonActive(bool isActive)
        {
            if (isAutoMode)
            {
                m_envToNormalModeButton.gameObject.SetActive(isActive);
            }
            else
            {
                m_envToRealModeButton.gameObject.SetActive(isActive);
            }

        }

        private IEnumerator WaitVoiceEnd()
        {
            // IsWaitVoice holds off menu opening and mode-switch release while this runs. The
            // coroutine first waits for the playing character's audio source, then for any model
            // voice (isPlayVoice).
            IsWaitVoice = true;
            AudioSource audio = ModelManager.GetAudioSource(m_scenarioManager.SetPlayCharName(PlayData.Instance.m_playCharacterID));
            if (audio != null)
            {
                while (audio.isPlaying)
                {
                    Debug.Log("再発話終了まで待機");
                    yield return null;
                }
            }
            else
            {
                Debug.Log("キャラの音源を取得できませんでした。");
            }

            if (isPlayVoice)
            {
                while (isPlayVoice)
                {
                    Debug.Log("お手本音声終了まで待機");
                    yield return null;
                }
            }
            else
            {
                Debug.Log("お手本音声のAudioSourceを取得できませんでした。");
            }

            yield return new WaitForSeconds(0.5f);
            // After a half-second pause, Speak is restored only while the player speech panel is
            // visible, no partial skip is in progress and the turn is not over.
            if (m_envPlayerSpeakObj.activeInHierarchy && !m_scenarioManager.isPartSkip && !isSpeakOver)
            {
                m_scenarioManager.SetStatus(EnvisionSayItManager.Status.Speak);
            }
            IsWaitVoice = false;
        }

        private IEnumerator WaitClosePopup()
        {
            // Used by the auto and push cases of ChangeMicStatus, which run it without waiting, so
            // the state change applies at once.
            if (PopupManager.IsExistPopUp())
            {
                Debug.Log("ポップアップ終了待ち");
                while (PopupManager.IsExistPopUp())
                {
                    yield return null;
                }
                Debug.Log("ポップアップ終了");
            }
        }

        /// <summary>
        /// Starts true, so the classic record button ignores presses until InitRecordingButton
        /// clears it.
        /// </summary>
        public bool isRecording = true;

        private void RecordingButton_OnClick()
        {
            // One recording at a time. The take restarts listening, locks the other record
            // buttons, and locks the footer.
            if (isRecording)
            {
                return;
            }

            Debug.Log("録音");
            isRecording = true;

            ReStartJulius();

            RecordingButtonSetValid(false, m_recordingButton.name);
            SetButtonInteractable(false);
        }

        private void EnvisionRecordingButton_OnClick()
        {
            // Ignored while a take is already in progress. A new take clears the speak-over flag
            // and locks the record and repeat buttons.
            if (isClickRecording)
            {
                return;
            }
            Debug.Log("録音");
            isClickRecording = true;
            isSpeakOver = false;
            SetRecordBtActive(false);
            EnvisionSetButtonInteractable(false);

            // IsJuliusRestart lets the later push state restore its controls. If the scenario has
            // already left Speak, it is set back to Speak rather than restarting listening
            // directly.
            IsJuliusRestart = true;
            if (m_scenarioManager.GetScenarioStatus() == EnvisionSayItManager.Status.Speak)
            {
                ReStartJulius();
            }
            else
            {
                m_scenarioManager.SetStatus(EnvisionSayItManager.Status.Speak);
            }

            // Only reading lessons in shadowing training replay the model voice, two seconds after
            // the take starts.
            if (PlayData.Instance.PlayGameInfo.isOrgCase != OrganizationLessonListResponse.ContentCase.READING)
            {
                return;
            }

            if (PlayData.Instance.SelectedSpeachTrainingType == PlayData.SpeachTrainingType.Shadowing)
            {
                StartCoroutine(ShadowingRetry());
            }
        }

        private IEnumerator ShadowingRetry()
        {
            yield return new WaitForSeconds(2.0f);
            StartCoroutine(m_scenarioManager.PlayVoiceChecking());
        }

        private void ModelPlayButton_OnClick()
        {
            // Model playback is refused while any voice is playing. isPlayVoice is cleared by
            // PlayModelVoice once playback and resume finish.
            if (isPlayVoice)
            {
                return;
            }
            Debug.Log("お手本再生");
            isPlayVoice = true;
            StartCoroutine(PlayModelVoice());
        }

        private IEnumerator PlayModelVoice()
        {
            // The other two record-area buttons and the footer stay locked until the model voice
            // has finished. Then the scenario resumes in the current mode.
            RecordingButtonSetValid(false, m_modelPlayButton.name);
            SetButtonInteractable(false);
            MicButtonSetValid(false);
            yield return PlayVoiceChecking();
            RecordingButtonSetValid(true, m_modelPlayButton.name);
            SetButtonInteractable(true);
            MicButtonSetValid(true);

            if (isAutoMode)
            {
                m_scenarioManager.Resume();
            }
            else
            {
                m_scenarioManager.PushResume();
            }
            isPlayVoice = false;
        }

        //発音例の再生
        private IEnumerator PlayVoiceChecking()
        {
            bool result = false;
            // Plays the voice for the first current choice's text on this object's AudioSource.
            // The outcome comes back through the callback, and only a successful start waits for
            // playback to end. The choice list must not be empty.
            string voiceFile = m_scenarioManager.GetPlayerVoiceFile(m_scenarioManager.GetChoiceList()[0].VoiceText);
            yield return VoiceManager.PlayVoice(m_scenarioManager.GetScenarioName(),
                voiceFile,
                m_scenarioManager.m_scenarioType,
                PlayData.Instance.GetSampleVoiceActor(),
                m_scenarioManager.GetChoiceList()[0].VoiceText,
                GetComponent<AudioSource>(),
                (bool res) => result = res);
            if (result)
            {
                while (GetComponent<AudioSource>().isPlaying)
                {
                    yield return null;
                }
            }
            else
            {
                m_scenarioManager.ShowDebugLog("音声の再生に失敗しました。");
            }
        }

        private void RecordPlayButton_OnClick()
        {
            // Recording playback is refused while any voice is playing.
            if (isPlayVoice)
            {
                return;
            }
            Debug.Log("録音再生");
            isPlayVoice = true;
            StartCoroutine(PlayRecordingVoice());
        }

        private IEnumerator PlayRecordingVoice()
        {

            RecordingButtonSetValid(false, m_recordPlayButton.name);
            SetButtonInteractable(false);
            var audioSource = GetComponent<AudioSource>();
            yield return StartLoadRecordingFile();
            var clip = GetRecordingFile();
            if (clip != null)
            {
                GetComponent<AudioSource>().volume = PlayData.Instance.VolumeVoice;
                audioSource.PlayOneShot(clip, 1.0f);
            }
            else
            {
                Debug.Log("録音した音声ファイルがない");
            }

            // The do-while waits at least one fixed update before checking isPlaying. When there
            // is no clip it ends after that single wait.
            do
            {
                yield return new WaitForFixedUpdate();
            } while (GetComponent<AudioSource>().isPlaying);

            RecordingButtonSetValid(true, m_recordPlayButton.name);
            SetButtonInteractable(true);
            isPlayVoice = false;
        }

        private void EnvisionRecordPlayButton_OnClick()
        {
            if (isPlayVoice)
            {
                return;
            }
            Debug.Log("録音再生");
            isPlayVoice = true;
            StartCoroutine(EnvisionPlayRecordingVoice());
        }

        private IEnumerator EnvisionPlayRecordingVoice()
        {
            // Envision playback locks the record and repeat buttons, sets the mic to waiting and
            // pauses the scenario before loading the file, then plays on the root object's
            // AudioSource.
            SetRecordBtActive(false);
            SetButtonInteractable(false);
            EnvisionSetButtonInteractable(false);
            ChangeMicStatus(MicStatus.justawait);
            yield return m_scenarioManager.Pause(false);
            var audioSource = gameObject.transform.root.GetComponent<AudioSource>();
            yield return StartLoadRecordingFile();

            // Errors while reading or playing the clip are logged and do not stop the coroutine,
            // so the buttons and scenario are still restored afterwards.
            try
            {
                var clip = GetRecordingFile();
                if (clip != null)
                {
                    audioSource.volume = PlayData.Instance.VolumeVoice;
                    audioSource.PlayOneShot(clip, 1.0f);
                }
                else
                {
                    Debug.Log("録音した音声ファイルがない");
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"EnvisionPlayRecordingVoice : {ex.Message}");
            }

            do
            {
                yield return new WaitForFixedUpdate();
            } while (audioSource.isPlaying);

            SetButtonInteractable(true);
            EnvisionSetButtonInteractable(true);
            SetRecordBtActive(true);
            isPlayVoice = false;
            m_scenarioManager.PushResume();
        }

        public IEnumerator StartLoadRecordingFile()
        {
            // The clip is cleared first, so after a failed request or empty content
            // GetRecordingFile returns null.
            recordingAudioClip = null;
            string path = JuliusManager.Instance.GetResult().GetRecordingFilePath();

            var filePath = $"file://{path}";

            Debug.Log($"リクエスト送信中: {filePath}");

            using (var www = UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.WAV))
            {
                yield return www.SendWebRequest();

                if (www.error != null)
                {
                    Debug.LogError($"ファイルの取得に失敗しました: {www.error}");
                    yield break;
                }

                recordingAudioClip = DownloadHandlerAudioClip.GetContent(www);
                if (recordingAudioClip == null)
                {
                    Debug.LogError($"AudioClipが null です。正しく取得できませんでした");
                    yield break;
                }

                Debug.Log($"ファイルの取得に成功しました: {recordingAudioClip}");
            }
        }

        /// <summary>
        /// Logs when no clip is loaded and returns the last loaded clip, or null.
        /// </summary>
        public AudioClip GetRecordingFile()
        {
            if (recordingAudioClip == null)
            {
                Debug.Log("何も入ってません");
            }
            return recordingAudioClip;
        }

        public void InitRecordingButton()
        {
            // Resets the classic record area so the record button accepts presses. It then sets
            // the mic to waiting and stops JuliusManager, so the method ends with the footer and
            // mic mode buttons locked despite the earlier enable.
            isRecording = false;
            (m_recordingButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
            m_recordingButton.GetComponent<LayoutUGUIButton>().SetValid(true);
            m_modelPlayButton.GetComponent<LayoutUGUIButton>().SetValid(true);
            m_recordPlayButton.GetComponent<LayoutUGUIButton>().SetValid(true);
            SetButtonInteractable(true);
            ChangeMicStatus(MicStatus.justawait);

            SetButtonInteractable(false);
            MicButtonSetValid(false);
            StartCoroutine(m_scenarioManager.StopJulius());
        }

        public void RecordingButtonSetValid(bool value, string name = "")
        {
            // name identifies the button being acted on. The other two buttons get their wait
            // animation and follow value, while the named one gets the wait animation only when
            // value is true. An empty name applies value to all three.
            if (name.Equals(m_modelPlayButton.name))
            {
                (m_recordingButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                (m_recordPlayButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");

                if (value)
                {
                    (m_modelPlayButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                }
                m_recordingButton.GetComponent<LayoutUGUIButton>().SetValid(value);
                m_recordPlayButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            }

            if (name.Equals(m_recordingButton.name))
            {
                (m_modelPlayButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                (m_recordPlayButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");

                if (value)
                {
                    (m_recordingButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                }
                m_modelPlayButton.GetComponent<LayoutUGUIButton>().SetValid(value);
                m_recordPlayButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            }

            if (name.Equals(m_recordPlayButton.name))
            {
                (m_modelPlayButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                (m_recordingButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                if (value)
                {
                    (m_recordPlayButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                }
                m_modelPlayButton.GetComponent<LayoutUGUIButton>().SetValid(value);
                m_recordingButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            }

            if (string.IsNullOrEmpty(name))
            {
                (m_modelPlayButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                (m_recordingButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                (m_recordPlayButton.View as AbsoluteLayout).StartAllAnimGoStop("st_wait_k01");
                m_modelPlayButton.GetComponent<LayoutUGUIButton>().SetValid(value);
                m_recordingButton.GetComponent<LayoutUGUIButton>().SetValid(value);
                m_recordPlayButton.GetComponent<LayoutUGUIButton>().SetValid(value);
            }
        }

        /// <summary>
        /// Starts true. ReleaseSpeakButton clears it while a recognised take is judged, and new
        /// takes set it again. StartEndTalkButtonChange(true) waits on it, and the push case of
        /// ChangeMicStatus restores its controls only when it is true or isFocus is given.
        /// </summary>
        public bool IsJuliusRestart = true;
        /// <summary>
        /// When true after a take, StartEndTalkButtonChange(true) skips restoring the default mic
        /// state and clears the flag. The push case also resets it.
        /// </summary>
        public bool IsCorrect = false;
        /// <summary>
        /// True while WaitVoiceEnd runs. MenuButton and the mode-icon release wait on it.
        /// </summary>
        private bool IsWaitVoice = false;

        private QuestMessageController m_questMessageCtr = new QuestMessageController();
    }
}
