/*
 * Runs a speaking-practice session as a Unity component: Start resets play data and recognition
 * results, then ScenarioInit and StartScenario pick the scenario type and timer, call the
 * overridable LoadJulius and, if it succeeds, StartCommandCoroutine. Update is driven by
 * m_scenarioStatus: when it changes, the matching Init method runs once on the next frame, and the
 * matching Proccess method runs every frame after that. The Speak state starts Julius recognition,
 * follows its status and, when recognition ends after listening, runs the judge coroutine that a
 * derived class supplies through SetJuliusJudgeCoroutine. The quiz and check coroutines enable the
 * current dictionary, switch to Speak and wait on the shared flags isNext, isSkip, isTimeOut and
 * isSpeak. They then return to Play through ReStartScenario. Release, EndScenario, Quit and
 * EndErrorScenario free popups, models, voice files, asset bundles and Julius before loading the
 * result, home or debug scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Project.Common;
using ScenarioDetails = Project.Common.ScenarioData.ScenarioDetails;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ToolSystem;
using ToolSystem.Gfx;
using ToolSystem.Unity;
using ToolSystem.Network;
using Project;
using Project.Common.UI;
using Microsoft.CognitiveServices.Speech;
using Teltebex.NLPlatform;
using Project.Home;
using Project.StudyHome;

namespace Project.Common
{
    /// <summary>
    /// Base for the concrete SayIt managers; StartCommandCoroutine, LoadJulius and the
    /// parameterless PlayVoiceChecking only log an error here, so a derived class must override
    /// them, and LoadJulius must return true or the scenario never starts.
    /// </summary>
    public class EnvisionSayItManager : MonoBehaviour
    {
        /// <summary>
        /// シナリオ進行 ステータス
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// Ready is the starting value of m_scenarioStatus; Update has no case for Ready or
            /// SpeakOver, so in those states only the timer update runs each frame.
            /// </summary>
            Ready,
            Play,
            Stop,
            Speak,
            SpeakOver,
            End,
        }

        /// <summary>
        /// Cleared and refilled by GetQuestionDetailsList, which returns this same instance, so a
        /// caller that keeps the returned list sees later reloads.
        /// </summary>
        protected List<QuestionDetails> m_questionDetailList = new List<QuestionDetails>();
        /// <summary>
        /// The question being asked; m_answerText, EnabeleDictAndStartJulius, GetAnswer and
        /// calllback_MicModeChange all read its fields, so it must be set before those run.
        /// </summary>
        protected QuestionDetails m_questionDetails = new QuestionDetails();
        protected List<PhonemeInfo> m_phonemeDataList = new List<PhonemeInfo>();
        /// <summary>
        /// Handed out as-is by GetChoiceList and read by DebugAnswer, which looks for entries worth
        /// 100 or 0 points.
        /// </summary>
        private List<ScenarioDetails> m_choiceList = new List<ScenarioDetails>();
        /// <summary>
        /// Indexed by button number in PlayVoiceChecking, searched by English text in
        /// DummyJuliusCheck, and its count picks the layout type in SetHideChoice.
        /// </summary>
        private List<ScenarioDetails> m_notHiddenChoiceList = new List<ScenarioDetails>();
        /// <summary>
        /// AddLog writes every entry both here and into PlayData's log; OpenLog shows only this
        /// list, while Start clears PlayData's copy at session start.
        /// </summary>
        private List<ScenarioDetails> m_talkLogList = new List<ScenarioDetails>();
        private List<ScenarioDetails> m_randomList = new List<ScenarioDetails>();
        /// <summary>
        /// Maps a voice key to a file name for GetPlayerVoiceFile; missing keys give an empty
        /// string.
        /// </summary>
        private Dictionary<string, string> m_playersVoiceDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Retire fills retirePart from GetSpeakPart just before RetireConnect sends it.
        /// </summary>
        protected RetireRequest m_retire = new RetireRequest();
        protected string isOrgAnswerText = "";
        private List<string> changeTailMarginTexts = new List<string>();
        public string scenarioDetailVoiceFile = "";

        /*===============================*/
        [SerializeField]
        protected GameObject m_mainPrefab;
        [SerializeField]
        protected Sprite m_backGround;

        protected GameObject m_mainObj;
        [SerializeField]
        protected ToolSystem.Gfx.TexUVFilePack m_titleTexUVFilePack;
        [SerializeField]
        private ToolSystem.Gfx.TexUVFilePack m_logTexUVFilePack;

        /// <summary>
        /// Passed by QuizModeProccess to EnabeleDictAndStartJulius, where it appears only in the
        /// error entry recorded on failure.
        /// </summary>
        protected int m_questionNo; // 現在開始させている問題

        /// <summary>
        /// EnabeleDictAndStartJulius stops this coroutine when dictionary activation fails, and
        /// FatalError nulls it before leaving the scene.
        /// </summary>
        protected IEnumerator m_scenarioCoroutine = null;
        /// <summary>
        /// StatusSpeakProccess calls SetJuliusJudgeCoroutine and then starts whatever this holds,
        /// so an override must assign it there.
        /// </summary>
        protected IEnumerator m_juliusJudgeCoroutine = null;

        /// <summary>
        /// Set by SetJuliusChoice or DummyJuliusCheck to the choice treated as what the player
        /// said.
        /// </summary>
        private ScenarioDetails m_juliusChoice = null;
        protected string m_defaultChoice;

        /// <summary>
        /// Only SetStatus changes this; Update compares it with m_beforeStatus to decide whether
        /// the Init step runs.
        /// </summary>
        private Status m_scenarioStatus = Status.Ready;
        /// <summary>
        /// Holds the status Update saw on the previous frame.
        /// </summary>
        private Status m_beforeStatus;// Updateで現在のステータスと比較・置き換え
        protected bool isStatusChange;
        /// <summary>
        /// The status that held before the latest SetStatus change; Resume and PushResume return to
        /// it.
        /// </summary>
        private Status m_bkStatus;

        /// <summary>
        /// Indexes JuliusManager's loaded dictionary list; EnabeleDictAndStartJulius,
        /// DummyJuliusCheck and the debug reload all use the dictionary at this index.
        /// </summary>
        protected int m_juliusIndex = 0; // 辞書素材を変更すると勝手にっ進む
        /// <summary>
        /// Incremented once per pass through FailedProccess.
        /// </summary>
        protected int m_failedCount;

        [HideInInspector]
        public bool isJudge;

        // シーンのスキップが選ばれた
        [HideInInspector]
        public bool isSkip;

        // シナリオ再生中のスキップ ロード中のスキップと兼用?
        [HideInInspector]
        public bool isPartSkip;

        protected bool m_voicePlayEndFlg;
        /// <summary>
        /// m_volumeCnt is the level fed to the mic meter; StatusSpeakProccess raises it by 0.1 per
        /// frame while volume is heard and wraps it to 0 once it passes 1.
        /// </summary>
        protected float m_voicePlayTime = 0;

        protected float m_deltaTime;
        protected float m_volumeCnt = 0;

        /// <summary>
        /// Fraction of words hidden in Practice mode, rounded up: 5 words give Ceiling(2.5) = 3
        /// hidden words.
        /// </summary>
        private const float RATIO = 0.5f; // 表示する文章の割合指定

        private string m_scenarioName;

        private GameObject m_juliusDebugObject;

        [HideInInspector]
        protected GameObject m_charImageObjects;

        // EnvisionコントローラーのScript参照
        protected EnvisionSayItController m_scenarioCtrl;
        // EnvisionTextコントローラーのScript参照
        protected TextControl m_textControl;
        // EnvisionChoiceコントローラーのScript参照
        protected EnvisionChoiceControl m_choiceControl;

        /// <summary>
        /// Animation id that FailedProccess and FailedQuestionProccess play on a wrong or missing
        /// answer.
        /// </summary>
        protected const string FAILED_MOTION = "F06M09";
        public DataManager.ScenarioType m_scenarioType;

        /// <summary>
        /// Filled in Start from PlayData.AddPhonemeCheck after ScenarioInit has run.
        /// </summary>
        protected bool isPhonemeSend = false;

        private bool isNotSpeak = false;

        // 発話中に画面の操作を不可にする
        private EventSystem m_eventSystem;

        private int isOrgSpeakCnt = 0;

        private Text titleText = null;

        public bool isRestartPushToTalk = false;

        /*フォニックス関連*/
        protected WhisperConnection whisperConnection;

        /*===============================*/

        /// <summary>発話の試行回数</summary>
        protected int m_tryCount;

        /// <summary>発話時間を使用するか</summary>
        protected bool isUseTimer;

        /// <summary>発話制限時間がカウントダウン中か</summary>
        protected bool isCountDown;

        /// <summary>Juliusが判定を実行中か</summary>
        protected bool isCheckJulius;

        /// <summary>発話制限時間が切れたか</summary>
        protected bool isTimeOut;

        /// <summary>発話時間のカウント</summary>
        protected float m_timeCounter;

        /// <summary>発話制限時間</summary>
        protected float m_timeLimit = 10.0f;

        /// <summary>Juliusの発話判定上の録音中か</summary>
        protected bool isRecording = true;

        /// <summary>アクセス用PackId</summary>
        protected int m_packId;

        /// <summary>アクセス用DictionaryId</summary>
        protected int m_dictId;

        /// <summary>
        /// Set by LoadJuliusDictionaryForReading to the last number it probed, which is one past
        /// the last file found: files 1 to 3 leave it at 4.
        /// </summary>
        protected int isMaxCnt;

        /// <summary>
        /// Read after the input wait in QuizModeProccess and CheckModeProccess to choose the
        /// success path or the failure animation.
        /// </summary>
        protected bool isSuccess;

        /// <summary>
        /// CommandPlayed中に発話したか
        /// </summary>
        public bool isSpeak = false;

        /// <summary>
        /// Ends the waiting loops in QuizModeProccess, CheckModeProccess and WaitingForInput;
        /// outside code sets it through IsNext, and both mode coroutines set it themselves before
        /// ReStartScenario.
        /// </summary>
        protected bool isNext = false;

        /// <summary>出題中の問題（0から）</summary>
        protected int m_questionCount;

        /// <summary>最初の問題をもう一度出したか（1回まで）</summary>
        protected int m_baka;

        /// <summary>発話を受け付けているか</summary>
        protected bool isPlayOK;

        /// <summary>選択肢を選んだか</summary>
        protected bool isChoice;

        /// <summary>解答欄を空欄にしているか</summary>
        protected bool isBlankAc;

        /// <summary>出題文</summary>
        protected string m_questionText;

        /// <summary>正解コード（問題csvのchoice）</summary>
        protected string m_rightAnswerCode;

        /// <summary>解答文（出題中の問題の英語解答）</summary>
        protected string m_answerText
        {
            get
            {
                // Gives an empty string instead of failing when no question is set.
                return m_questionDetails == null ? "" : m_questionDetails.answerEn;
            }
        }

        /// <summary>二巡目のトレーニングを伝える先（あれば）</summary>
        protected EnvisionScenarioManager _EnvisionScenarioManager;

        /// <summary>RolePlayApiData</summary>
        private RoleplayApiData isRolePlayApiData;

        /// <summary>LessonApiData</summary>
        private LessonApiData isLessonApiData;

        #region プロパティ

        /// <summary>
        /// マイク入力が有効か
        /// </summary>
        public bool isMicOn { get; set; }

        /// <summary>
        /// 発話時間を使用するか
        /// </summary>
        public bool IsUseTimer
        {
            get
            {
                return isUseTimer;
            }
        }

        /// <summary>
        /// Juliusが判定を実行中か
        /// </summary>
        public bool IsCheckJulius
        {
            get
            {
                return isCheckJulius;
            }
        }

        /// <summary>
        /// 発話したか
        /// </summary>
        public bool IsSpeak
        {
            get
            {
                return isSpeak;
            }
        }

        /// <summary>
        /// Write-only, so a controller can end the current question's wait without reading the
        /// manager's state.
        /// </summary>
        public bool IsNext
        {
            set
            {
                isNext = value;
            }
        }

        #endregion プロパティ

        #region Unity コールバック

        /// <summary>
        /// 初期化
        /// </summary>
        private void Awake()
        {
            // StatusSpeakInit starts Julius only while this is true.
            this.isMicOn = true;
        }

        void OnApplicationQuit()
        {
            // Recorded wave data and its Base64 copy are cleared when the application quits, the
            // same clearing Start and StatusEndInit do.
            JuliusResult.GetInstance().ClearWaveFile();
            JuliusResult.GetInstance().ClearConvertWaveToBase64();
        }

        /// <summary>
        /// 初期化
        /// </summary>
        public void Start()
        {
            // Kept so StopJulius can disable UI input while Julius is stopping.
            m_eventSystem = GameObject.FindObjectOfType<EventSystem>();
            // Only one touch is handled, so two fingers cannot press two buttons at once during
            // speaking.
            Input.multiTouchEnabled = false;

            // ゲームの結果/記録を初期化する
            PlayData.Instance.GameResultClear();
            // Recognition leftovers from an earlier session are cleared before any dictionary
            // loads.
            JuliusResult.GetInstance().ClearWaveFile();
            JuliusResult.GetInstance().ClearConvertWaveToBase64();
            // Model state is reset before CommandChar loads the character model.
            ModelManager.Init();

            // PlayData's talk log is emptied here, so AddLog starts a fresh history for this
            // session.
            PlayData.Instance.m_talkLogList.Clear();

            /*Whisper*/
            whisperConnection = new WhisperConnection();

            // isText is set to true just above, so the block below runs every time.
            bool isText = true;

            if (isText)
            {
                // ScenarioInit calls StartScenario, so dictionary loading and the derived command
                // coroutine start from here, before the debug buttons below exist.
                ScenarioInit();

                // フォニックス はSendかどうか
                isPhonemeSend = PlayData.Instance.AddPhonemeCheck();

                // Julius判定評価調整用、デバッグボタン作成
                DebugScoreEditButton();

                // Julius音声レベル調整ダミーボタン
                if (PlayData.Instance.isDebugBuild)
                {
                    // Debug voice-level editor: the first callback stops the scenario without a
                    // sound and halts Julius, and the second rebuilds the dictionaries and
                    // resumes.
                    PlayData.Instance.DebugJuliusVoiceLevelEdit(() =>
                    {
                        StartCoroutine(Pause(true, false));
                    }, () =>
                    {
                        // Juliusの辞書を作り直す
                        bool isEnglishCheck = (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.TRANSLATION_Words || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.TRANSLATION_Sentences) ? true : false;
                        // READING content reloads the numbered dictionaries for the game, and the
                        // two translation cases reload one dictionary per question; other cases
                        // load nothing, and the current index is still enabled below.
                        if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.READING)
                        {
                            LoadJuliusDictionaryForReading(PlayData.Instance.PlayGameId);
                        }
                        else if (isEnglishCheck)
                        {
                            List<int> tmpDictionaryIdList = new List<int>();
                            foreach (Question question in PlayData.Instance.PlayGameInfo.questionInfo.questionList)
                            {
                                tmpDictionaryIdList.Add(question.dictionaryId);
                            }
                            LoadJuliusDictionary(PlayData.Instance.PlayGameId, tmpDictionaryIdList);
                        }

                        // Both loaders leave every dictionary disabled, so the one at
                        // m_juliusIndex is turned back on before Resume restores the earlier
                        // status and, if that is Speak, restarts Julius.
                        JuliusManager.Instance.EnableDictionary(JuliusManager.Instance.GetLoadDictionarys[m_juliusIndex]);
                        Resume();
                    });

                    // AzureTTSログスプレッドシートデバッグボタン作成
                    PlayData.Instance.DebugAzureTTSLogButton(new Vector2(150, -50));

                    // Whisperログスプレッドシートデバッグボタン作成
                    PlayData.Instance.DebugWhisperLogButton(new Vector2(150, -150));

                    // Voiceログスプレッドシートデバッグボタン作成
                    PlayData.Instance.DebugVoiceLogButton(new Vector2(150, -250), new Vector2(0, -310));

                    // VoiceCacheログスプレッドシートデバッグボタン作成
                    PlayData.Instance.DebugVoiceCacheLogButton(new Vector2(250, -250));

                    // PopUpスプレッドシートデバッグボタン作成
                    PlayData.Instance.DebugNiceTryButton(new Vector2(50, -350));
                }
            }
        }

        /// <summary>
        /// Envisionはすべてステート駆動型
        /// </summary>
        public void Update()
        {
            // ステータス変更判定
            if (m_beforeStatus != m_scenarioStatus)
            {
                // The flag stays true until one of the switch cases consumes it, so the Init for
                // the new status runs exactly once.
                isStatusChange = true;
            }

            // Recorded before the switch, so a SetStatus made inside an Init or Proccess call is
            // seen as a change on the following frame.
            m_beforeStatus = m_scenarioStatus;

            // Only Play, Stop, Speak and End have per-frame work; Ready and SpeakOver fall through
            // to the timer update.
            switch (m_scenarioStatus)
            {
                case Status.Play:
                    if (isStatusChange)
                    {
                        isStatusChange = false;
                        StatusPlayInit();
                    }
                    StatusPlayProccess();
                    break;

                case Status.Stop:
                    if (isStatusChange)
                    {
                        isStatusChange = false;
                        StatusStopInit();
                    }

                    StatusStopProccess();
                    break;

                case Status.Speak:
                    if (isStatusChange)
                    {
                        isStatusChange = false;
                        StatusSpeakInit();
                    }

                    StatusSpeakProccess();
                    break;

                case Status.End:
                    if (isStatusChange)
                    {
                        isStatusChange = false;
                        StatusEndInit();
                    }
                    StatusEndProccess();
                    break;
            }
            // Runs every frame whatever the status, but UpdateTimeCounter returns at once unless
            // the timer is in use.
            UpdateTimeCounter();
        }

        /// <summary>
        /// 制限時間更新
        /// </summary>
        private void UpdateTimeCounter()
        {
            // isUseTimer is set only by StartScenario and is true only in Quiz mode.
            if (!isUseTimer)
            {
                return;
            }

            // Counting pauses while the countdown is off and while a judgement is running
            // (isCheckJulius).
            if (isCountDown && !isCheckJulius)
            {
                EnvisionSayItController.MicStatus micStatus = m_scenarioCtrl.GetMicStatus();
                // Time is counted only while the mic button shows speak, push or auto.
                bool isMicButtonStatus = micStatus is EnvisionSayItController.MicStatus.speak or EnvisionSayItController.MicStatus.push or EnvisionSayItController.MicStatus.auto;
                bool isStatus = isMicButtonStatus;

                // The clock also stops while Julius is recording, so time spent speaking is not
                // charged. With a 10 s limit and 9.5 s counted, the text shows "0.50".
                if (!JuliusManager.IsRecording() && isStatus)
                {
                    m_timeCounter += Time.deltaTime;
                    // Once the counter passes the limit the display is pinned to "0", the
                    // countdown stops and isTimeOut ends the waits in QuizModeProccess and
                    // WaitingForInput.
                    if (m_timeLimit - m_timeCounter < 0)
                    {
                        m_scenarioCtrl.TimerText.text = "0";
                        isCountDown = false;
                        isTimeOut = true;
                        Debug.Log("タイムアップ");
                    }
                    else
                    {
                        m_scenarioCtrl.TimerText.text = (m_timeLimit - m_timeCounter).ToString("f2");
                    }
                }
            }
        }

        #endregion Unity コールバック

        #region 初期化

        /// <summary>
        /// シナリオ開始前の初期化（各派生で共通処理）
        /// </summary>
        protected virtual void ScenarioInit()
        {
            // Both API components are added on every call; EndConnect and RetireConnect use them
            // when the session ends or is abandoned.
            isRolePlayApiData = gameObject.AddComponent<RoleplayApiData>();
            isLessonApiData = gameObject.AddComponent<LessonApiData>();

            // SpeakingCheck and OPPT force the Try mode, which hides the sample voice button in
            // StatusSpeakInit and gives only Japanese text in GetAnswer.
            if (PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.SpeakingCheck || PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.OPPT)
            {
                PlayData.Instance.LPTMode = PlayData.LPT.Try;
            }
            // ファイル名からScenarioData.txtに格納されたデータをロードする
            if (!PlayData.Instance.isQuestDebug)
            {
                // The scenario name is the game id as text; quest debug uses a name set in
                // PlayData instead.
                StartScenario(PlayData.Instance.PlayGameId.ToString());
            }
            else
            {
                // クエストデバッグシーン
                StartScenario(PlayData.Instance.questNameDebug);
            }

            // Replaces the WhisperConnection created in Start just before this method was called.
            whisperConnection = new WhisperConnection();

            // Correct/incorrect shortcut buttons are added only in evaluation-edit mode for OPPT
            // and SpeakingCheck; DebugAnswer ignores presses outside the Speak state.
            if (PlayData.Instance.isDebugEvalEdit)
            {
                if (PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.OPPT || PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.SpeakingCheck)
                {
                    UnityEngine.Debug.Log("デバッグボタン〇✕作成");
                    // Correctボタン生成
                    RectTransform corrButton = InterfaceButton.Make("Correct", InterfaceRectTransformType.UpperRight, new Vector2(-50, -500), new Vector2(100, 100), "正解\nで進行");
                    // Parented under a fixed canvas path; if no object exists at that path,
                    // GameObject.Find returns null and reading .transform throws.
                    corrButton.SetParent(GameObject.Find("uGuiCanvas/Main/LetterBox").transform, false);
                    corrButton.SetAsLastSibling();
                    // Half transparency keeps the debug button from hiding the UI beneath it.
                    corrButton.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;
                    corrButton.gameObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        DebugAnswer(true);
                    });
                    // Incorrectボタン生成
                    RectTransform incorrButton = InterfaceButton.Make("Incorrect", InterfaceRectTransformType.UpperRight, new Vector2(-50, -600), new Vector2(100, 100), "不正解\nで進行");
                    incorrButton.SetParent(GameObject.Find("uGuiCanvas/Main/LetterBox").transform, false);
                    incorrButton.SetAsLastSibling();
                    incorrButton.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;
                    incorrButton.gameObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        DebugAnswer(false);
                    });
                }
            }
        }

        //Font
        void FontUpdate()
        {
            // Chooses a title font only for role-playing, interview and introduction content; any
            // other case returns and leaves the title text's font as the prefab set it.
            int id = 0;
            switch (PlayData.Instance.PlayGameInfo.isOrgCase)
            {
                case WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING:
                    id = Font_Ctr.FNSC_ROLE_PLAYING;
                    break;
                case WebApiManager.OrganizationLessonListResponse.ContentCase.INTERVIEW:
                    id = Font_Ctr.FNSC_INTERVIEW;
                    break;
                case WebApiManager.OrganizationLessonListResponse.ContentCase.INTRODUCTION:
                    id = Font_Ctr.FNSC_INTRODUCTION;
                    break;
                default:
                    return;
            }

            // titleText must already be set, which CommandIntro does just before calling this
            // method.
            Font_Ctr.Instance.SetFontParam(titleText, id, Font_Ctr.LOC_TITLE);

        }
        /// <summary>
        /// シナリオ開始。csvの中身を読み込む
        /// </summary>
        /// <param name="scenarioName"></param>
        public void StartScenario(string scenarioName)
        {
            // Public, so it can be called again with another name; each call re-reads the category
            // and mode and reloads Julius through LoadJulius.
            Debug.Log("PlayVoiceChecking: シナリオ開始" + scenarioName);

            m_scenarioName = scenarioName;

            // Maps the selected category to the data type used for texture and voice lookups; a
            // category not listed keeps the previous m_scenarioType.
            switch (PlayData.Instance.SelectedCategory)
            {
                case PlayData.Category.Quest:
                    m_scenarioType = DataManager.ScenarioType.Quest;
                    break;
                case PlayData.Category.Story:
                    m_scenarioType = DataManager.ScenarioType.Story;
                    break;
                case PlayData.Category.Training:
                    if (PlayData.Instance.SelectedTrainingType == PlayData.TrainingType.RolePlay)
                    {
                        m_scenarioType = DataManager.ScenarioType.RolePlay;
                    }
                    else
                    {
                        m_scenarioType = DataManager.ScenarioType.Training;
                    }
                    break;
                case PlayData.Category.Special:
                    m_scenarioType = DataManager.ScenarioType.Special;
                    break;
            }

            // Only Quiz turns the time limit on; a mode not listed keeps the previous value.
            switch (PlayData.Instance.SelectedSayItMode)
            {
                case PlayData.SayItMode.Quiz:
                    isUseTimer = true;
                    break;
                case PlayData.SayItMode.Check:
                    isUseTimer = false;
                    break;
                case PlayData.SayItMode.Repeat:
                    isUseTimer = false;
                    break;
            }
            Debug.Log("制限時間：" + (isUseTimer ? "ON" : "OFF"));

            // Julius読み込み

            if (!LoadJulius())
            {
                // If dictionaries fail to load, the command coroutine is never started and the
                // screen stays in its initial state.
                return;
            }

            // Virtual hook where a derived manager builds the screen and runs its question flow.
            StartCommandCoroutine();
        }

        public virtual void StartCommandCoroutine()
        {
            Debug.LogError("継承元が呼ばれている。StartCommandCoroutine");
        }

        /// <summary>
        /// 致命的なエラー
        /// </summary>
        protected void FatalError()
        {
            // Passed as the close callback of error popups; it clears the coroutine reference and
            // leaves the scene through EndErrorScenario.
            m_scenarioCoroutine = null;
            StartCoroutine(EndErrorScenario());
        }

        public virtual bool LoadJulius()
        {
            Debug.LogError("継承元が呼ばれている。LoadJulius");
            return false;
        }

        /// <summary>
        /// Juliusの辞書作成・辞書ファイルの読み込み
        /// </summary>
        protected bool LoadJuliusDictionary(int packId, List<int> dictionaryIdList)
        {
            // Builds a fresh dictionary set: Initialize releases any loaded dictionaries first,
            // and ids whose file is missing are skipped with a log.
            bool isTure = true;
            // 登録されている音声認識辞書を取得し、読み込み済みなら解放する
            JuliusManager.Instance.Initialize();
            if (PlayData.Instance.isDebugMemory)
            {
                Debug.Log("SayIt Load Memory Julius Init: " + PlayData.Instance.GetMemory());
            }

            // 音声認識辞書のロード
            foreach (int dictionaryId in dictionaryIdList)
            {
                // With ids 5, 6 and 7 where only 5 and 7 exist, two dictionaries are loaded and
                // the log below prints "2/3".
                if (JuliusManager.Instance.ExistsDictionaryFile(packId, dictionaryId))
                {
                    JuliusManager.Instance.SetDictionary(packId, dictionaryId);
                }
                else
                {
                    Debug.Log("[" + dictionaryId + "] の辞書が見つからなかった");
                }
                if (PlayData.Instance.isDebugMemory)
                {
                    Debug.Log("SayIt Load Memory Julius : " + PlayData.Instance.GetMemory());
                }
            }

            // Fails only when no dictionary at all was loaded; partial loads count as success.
            if (JuliusManager.Instance.GetLoadDictionarys.Count <= 0)
            {
                Debug.Log("辞書が1件もロードできなかった");
                isTure = false;
                return isTure;
            }

            Debug.Log("ロードした辞書の件数: " + JuliusManager.Instance.GetLoadDictionarys.Count.ToString() + "/" + dictionaryIdList.Count.ToString());

            for (int i = 0; i < JuliusManager.Instance.GetLoadDictionarys.Count; i++)
            {
                // Every loaded dictionary starts disabled; EnabeleDictAndStartJulius later enables
                // just the one at m_juliusIndex.
                JuliusManager.Instance.DisableDictionary(JuliusManager.Instance.GetLoadDictionarys[i]);
            }
            return isTure;
        }

        protected bool LoadJuliusDictionaryForReading(int questId)
        {
            // Same idea as LoadJuliusDictionary, but the dictionary files are found by numbering
            // from 1 under the quest id instead of from a list.
            bool isTure = true;
            // 登録されている音声認識辞書を取得し、読み込み済みなら解放する
            JuliusManager.Instance.Initialize();

            // 音声認識辞書のロード
            bool isNextFlSearch = true;
            // Numbering starts at 1, and the search stops at the first missing number, so with
            // files 1, 2 and 4 only 1 and 2 load.
            int j = 1;
            while (isNextFlSearch)
            {
                // Existing numbers are registered one by one; the first missing number ends the
                // loop.
                if (JuliusManager.Instance.ExistsDictionaryFileORG(questId, j))
                {
                    JuliusManager.Instance.SetDictionaryORG(questId, j);
                    Debug.Log(questId.ToString() + " を辞書登録");
                }
                else
                {
                    isNextFlSearch = false;
                }
                // 最大数を入れておく
                isMaxCnt = j;

                // The counter moves on even after the last probe, so it ends two past the last
                // file found.
                j++;
            }

            // No file numbered 1 means nothing loads and false is returned.
            if (JuliusManager.Instance.GetLoadDictionarys.Count <= 0)
            {
                Debug.Log("辞書が1件もロードできなかった");
                isTure = false;
                return isTure;
            }

            // ※音声認識を開始するには、辞書を紐付ける必要があるため、プログラム開始直後は全ての辞書を無効にしておく
            for (int i = 0; i < JuliusManager.Instance.GetLoadDictionarys.Count; i++)
            {
                // As in LoadJuliusDictionary, all start disabled until the current index is
                // enabled.
                JuliusManager.Instance.DisableDictionary(JuliusManager.Instance.GetLoadDictionarys[i]);
            }

            return isTure;
        }

        #endregion 初期化

        #region ステータス操作

        public string GetScenarioName()
        {
            return m_scenarioName;
        }

        public Status GetScenarioStatus()
        {
            return m_scenarioStatus;
        }

        /// <summary>
        /// Resume and PushResume restore this value, so it reflects the status before the most
        /// recent change.
        /// </summary>
        public Status GetBkScenarioStatus()
        {
            return m_bkStatus;
        }

        /// <summary>
        /// Setting the current status again is ignored, so Update sees no change and the Init step
        /// is not repeated.
        /// </summary>
        public void SetStatus(Status st)
        {
            if (m_scenarioStatus == st)
            {
                return;
            }
            // The outgoing status is kept as the backup: going from Speak to Stop stores Speak,
            // and a later Resume from Stop stores Stop.
            if (m_bkStatus != m_scenarioStatus)
            {
                m_bkStatus = m_scenarioStatus;
            }
            m_scenarioStatus = st;
            Debug.Log(string.Format("マネージャーステータス更新：{0}から{1}へ", m_bkStatus, m_scenarioStatus));
        }

        #endregion ステータス操作

        #region 音声再生

        /// <summary>
        /// Returns an empty string for an unknown key; PlayVoiceChecking passes the result straight
        /// to VoiceManager.
        /// </summary>
        public string GetPlayerVoiceFile(string key)
        {
            string result = "";
            Debug.Log("PlayVoiceChecking: ファイル名: " + key + " をサーチ");

            if (m_playersVoiceDictionary.ContainsKey(key))
            {
                result = m_playersVoiceDictionary[key];
                Debug.Log("[" + key + "] に相当するファイル名を取得：" + result);
            }
            else
            {
                Debug.Log("[" + key + "] に相当するファイルがない");
            }
            return result;
        }
        #endregion 音声再生

        #region 辞書トレード

        /// <summary>
        /// GetSpeakPart below derives the part number from this index.
        /// </summary>
        protected int GetJuliusDictIndex()
        {
            return m_juliusIndex;
        }

        protected int GetSpeakPart()
        {
            // Converts the 0-based dictionary index into a 1-based part number: index 0 gives part
            // 1. ScenarioSkip and Retire report this value.
            int part = m_juliusIndex + 1;
            return part;
        }

        #endregion 辞書トレード

        #region 選択肢処理

        /// <summary>
        /// 該当シナリオNo内に記述された英訳のデータを
        /// これも主にRolePlayで扱う
        /// </summary>
        /// <returns>データリスト</returns>
        public List<ScenarioDetails> GetChoiceList()
        {
            // Returns the live list rather than a copy, so changes made by callers affect this
            // manager.
            return m_choiceList;
        }

        /*=======================================================*/

        public void SetJuliusChoice(ScenarioDetails value)
        {
            // DebugAnswer uses this to record which choice counts as spoken.
            m_juliusChoice = value;
        }
        /*=======================================================*/


        #endregion 選択肢処理

        /// <summary>
        /// 会話準備開始
        /// </summary>
        protected virtual void StatusPlayInit()
        {
            // Roleplayで、OPPTの時にダイアログ陰になるのを防ぐ
            if (PlayData.Instance.SelectedRolePlayType != PlayData.RolePlayType.OPPT)
            {
                // The skip button is hidden while preparing, except in OPPT, where it is left
                // alone.
                m_scenarioCtrl.SkipButtonPreview(false);
            }
            // Listening is off while the next line is prepared: the mic shows waiting and
            // recording is hidden.
            m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait, false);
            m_scenarioCtrl.SetRecordBtShow(false);
        }

        /// <summary>
        /// 会話準備中…
        /// </summary>
        protected virtual void StatusPlayProccess()
        {
        }

        /// <summary>
        /// Update has no status that reaches this hook or the one below; derived classes can call
        /// them themselves.
        /// </summary>
        protected virtual void StatusRecordingInit()
        {
        }

        protected virtual void StatusRecordingProccess()
        {
        }

        /// <summary>
        /// シナリオ、もしくは、問題の終わりを迎えたとき
        /// </summary>
        protected virtual void StatusStopInit()
        {
            // Stopping the countdown keeps the quiz timer from running while the scenario is
            // paused.
            isCountDown = false;
            m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait, false);
            Debug.Log("Status : Stop");
        }

        protected virtual void StatusStopProccess()
        {
            // If Julius finishes while the scenario is stopped, its session is ended here instead
            // of being judged.
            if (JuliusManager.GetStatus() == JuliusManager.Status.End)
            {
                JuliusManager.Instance.Exit();
            }
        }

        /// <summary>
        /// オーバーライド
        /// </summary>
        protected virtual void StatusSpeakInit()
        {
            // Roleplayで、OPPTの時にダイアログ陰になるのを防ぐ
            if (PlayData.Instance.SelectedRolePlayType != PlayData.RolePlayType.OPPT)
            {
                // Skipping is allowed while the player is expected to speak, except in OPPT.
                m_scenarioCtrl.SkipButtonPreview(true);
            }

            // 制限時間があるかどうかで、オートモード中の挙動を分ける
            if (isUseTimer)
            {
                // In timed mode, listening restarts only when no judgement is running; during
                // judgement the mic state is left as it is.
                if (!isCheckJulius)
                {
                    // マイク状態を待機中に変える
                    Debug.Log("SetDefaultMicStatus point 5");
                    // The mic is reset to its default waiting state before Julius starts.
                    m_scenarioCtrl.SetDefaultMicStatus(false);
                    // Juliusを開始する
                    if (isMicOn)
                    {
                        StartJulius();
                    }
                    // 制限時間を有効にする
                    isCountDown = true;
                }
            }
            else
            {
                // ボタン停止有効なら待機中
                // 無効ならプッシュ中
                if (!m_scenarioCtrl.IsSpeakOver)
                {
                    // マイク状態を待機中に変える
                    Debug.Log("SetDefaultMicStatus point 6");
                    // Without a finished utterance the mic goes back to waiting and, if enabled,
                    // Julius listens again.
                    m_scenarioCtrl.SetDefaultMicStatus(false);
                    // Juliusを開始する
                    if (isMicOn)
                    {
                        StartJulius();
                    }
                }
                else if (m_scenarioCtrl.IsAutoMode())
                {
                    // Auto mode after speaking waits and enables the buttons, so the player
                    // chooses what comes next.
                    m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait, false);
                    m_scenarioCtrl.EnvisionSetButtonInteractable(true);
                }
                else
                {
                    // プッシュボタンにして、マイク状態を問いかける状態に変える
                    Debug.Log("push mode point 6");
                    // Manual mode after speaking turns the mic into a push button, so recording
                    // restarts only on a press.
                    m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.push, false);
                }

            }
            // 聞き取りモード(planedningLPT)の場合は、goodSample再生ボタン非表示
            if (PlayData.Instance.LPTMode == PlayData.LPT.Try)
            {
                // In Try mode the good-sample playback button is hidden, so no model answer is
                // offered.
                m_scenarioCtrl.SampleVoiceButtonPreview(false);
            }
        }

        protected virtual void StatusSpeakProccess()
        {
            // 音声入力可能状態
            if (isMicOn)
            {
                // Polls Julius every frame; Non, Initialize and Start need no action.
                switch (JuliusManager.GetStatus())
                {
                    case JuliusManager.Status.Non:
                    case JuliusManager.Status.Initialize:
                    case JuliusManager.Status.Start:
                        break;
                    case JuliusManager.Status.Recognition:
                        // On the first Recognition frame the mic shows listening and isJudge is
                        // set, which marks this session for scoring when it ends.
                        if (m_scenarioCtrl.GetMicStatus() != EnvisionSayItController.MicStatus.listening)
                        {
                            m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.listening, false);
                            isJudge = true;
                            Debug.Log("マイクのボタンを聞き取り中状態にする。isJudge : " + (isJudge ? "True" : "False"));
                        }

                        // Drives the meter animation: while any volume is heard the level steps up
                        // by 0.1 and wraps back to 0 once it passes 1.
                        if (JuliusManager.Instance.GetVolume() > 0f)
                        {
                            if (m_volumeCnt > 1f)
                            {
                                m_volumeCnt = 0f;
                            }
                            m_scenarioCtrl.ChangeMicVolume(m_volumeCnt);
                            m_volumeCnt += 0.1f;
                        }

                        break;
                    case JuliusManager.Status.ToEnd:
                        // While paused, the judging indicator is not shown.
                        if (m_scenarioCtrl.isPause)
                        {
                            break;
                        }
                        m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.judging, false);

                        break;
                    case JuliusManager.Status.End:
                        // テストの時はスキップ（完了判定まで音声入力は継続して受け付ける）
                        Debug.Log("-- 音声入力受付終了 --");
                        // A session that reached listening is judged by the coroutine the derived
                        // class prepares; one that never listened is simply exited.
                        if (isJudge)
                        {
                            Debug.Log("isJudge : True");
                            isJudge = false;
                            Debug.Log("発話内容を採点：Judgeコルーチン：" + (m_juliusJudgeCoroutine == null ? "empty" : "active"));
                            SetJuliusJudgeCoroutine();
                            StartCoroutine(m_juliusJudgeCoroutine);
                        }
                        else
                        {
                            Debug.Log("isJudge : False");
                            JuliusManager.Instance.Exit();
                        }

                        // A pause that arrives during judgement puts the mic into push mode and
                        // clears the pause flag.
                        if (m_scenarioCtrl.isPause)
                        {
                            Debug.Log("push mode point 7");
                            m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.push, false);
                            m_scenarioCtrl.isPause = false;
                            break;
                        }

                        break;
                }
            }
            else// マイク停止中
            {
                // トレードオフであって、こちらが同時に処理されていたらシナリオが止まった処理に入ってしまう
                if (JuliusManager.GetStatus() == JuliusManager.Status.End)
                {
                    JuliusManager.Instance.Exit();
                    m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait, false);
                }
            }

            // デバッグボタン判定処理
            if (PlayData.Instance.isDebugEvalEdit)
            {
                EnvisionChoiceControl ChoiceControl = m_mainObj.GetComponentInChildren<EnvisionChoiceControl>();
                if (!isMicOn)
                {
                    if (!string.IsNullOrEmpty(ChoiceControl.DebugSelectSentence))
                    {
                        Debug.Log("EnvisionRolePlayManager: デバッグJulius判定: " + ChoiceControl.DebugSelectSentence);
                        // 選択した選択肢ボタンの文章をセンテンスに、Dummy判定
                        if (DummyJuliusCheck(ChoiceControl.DebugSelectSentence))
                        {
                            m_scenarioCtrl.Evaluation((int)PlayData.Instance.Score);
                        }
                        ChoiceControl.DebugSelectSentence = "";
                    }
                }
                else
                {
                    ChoiceControl.DebugSelectSentence = "";
                }
            }
        }

        /// <summary>
        /// Override point: StatusSpeakProccess starts m_juliusJudgeCoroutine right after this call,
        /// so the override must assign it.
        /// </summary>
        public virtual void SetJuliusJudgeCoroutine()
        {
        }

        /// <summary>
        /// 会話サンプル_動画形式用 ステータス処理
        /// </summary>
        private void StatusSpeakOverProccess()
        {
        }

        protected virtual void StatusEndInit()
        {
            // Input is locked and recorded audio cleared at the end, so nothing recorded carries
            // into the next scene.
            m_scenarioCtrl.SetButtonInteractable(false);
            JuliusResult.GetInstance().ClearWaveFile();
            JuliusResult.GetInstance().ClearConvertWaveToBase64();

            // 制限時間カウント停止
            isCountDown = false;
        }

        protected virtual void StatusEndProccess()
        {
        }

        #region 部品

        /// <summary>
        /// 背景・キャラ・選択肢生成 (一応Yield)
        /// </summary>
        /// <returns></returns>
        protected IEnumerator CreateScreen()
        {
            // Order matters: the background goes in first as sibling 0, CommandStart then creates
            // m_mainObj, m_scenarioCtrl and m_charImageObjects, and CommandChar needs all three.
            CommandBackGround();
            yield return StartCoroutine(CommandStart());
            CommandChar();
        }

        /// <summary>
        /// 入力待機
        /// </summary>
        /// <returns></returns>
        public IEnumerator WaitingForInput()
        {
            // シナリオスキップとランダム選択肢の選択があり得るので、無駄な判定よけ
            while (!isTimeOut && !isSkip && !isNext)
            {
                // Waits for a time-out, a skip or a next request.
                yield return null;
            }

            // The countdown stops first, open popups are allowed to close, and only then is Julius
            // stopped.
            isCountDown = false;
            while (PopupManager.IsExistPopUp())
            {
                yield return null;
            }
            yield return StopJulius();
        }

        /// <summary>
        /// 問題について最初に行う辞書の設定と、Juliusの開始
        /// </summary>
        /// <param name="questionNo"></param>
        /// <returns></returns>
        protected bool EnabeleDictAndStartJulius(int questionNo)
        {
            // Enables the dictionary at m_juliusIndex; questionNo is used only in the error entry.
            // Julius itself is started later by StatusSpeakInit once the status becomes Speak.
            bool isEnableSuccess = false;

            isEnableSuccess = JuliusManager.Instance.EnableDictionary(JuliusManager.Instance.GetLoadDictionarys[m_juliusIndex]);

            if (isEnableSuccess == false)
            {
                // On failure the scenario coroutine stops, the error entry [questionNo,
                // DictionaryError] is added to the game result, and closing the popup runs
                // FatalError.
                StopCoroutine(m_scenarioCoroutine);

                int[] error = { questionNo, (int)LoadingErrorPopup.QuestionErrorType.DictionaryError };
                PlayData.Instance.GameResult.errorList.Add(error);

                PopupManager.ShowErrorPopup("Julius辞書の有効化に失敗しました。", FatalError);
            }
            else
            {
                // 切り替えできることを確認
                bool isAutoMode = PlayData.Instance.isVoiceRecognitionSwitchingEnabled;
                // The tail margin depends on the answer text and on whether automatic voice
                // switching is enabled; calllback_MicModeChange repeats these two calls when the
                // mode is toggled.
                JuliusManager.Instance.ChangeTailmargin(m_questionDetails.answerEn, isAutoMode);
                JuliusManager.Instance.ChangeRejectLong(isAutoMode);
            }

            return isEnableSuccess;
        }

        /// <summary>
        /// 問題英文データの作成（必要に応じて文章を隠蔽）
        /// ボタンで表示を切り替える。
        /// 常時このデータを使う状況はない。RoleplayだとPlaying中のみ使うけど他はない
        /// </summary>
        /// <returns>データ</returns>
        private string GetAnswer()
        {
            // Builds the display text by LPT mode: Learn gives Japanese plus English, Practice
            // gives Japanese plus English with some words blanked, and Try gives Japanese only.
            // Any other mode returns an empty string.
            string result = "";
            string[] words;
            int[] hideWordsIndexes;
            string hideAnswerEn = "";
            switch (PlayData.Instance.LPTMode)
            {
                case PlayData.LPT.Learn:
                    result = m_questionDetails.answerJp + "\n" + m_questionDetails.answerEn;
                    break;

                case PlayData.LPT.Practice:
                    // Words are split on single spaces, so two spaces in a row produce an empty
                    // word.
                    words = m_questionDetails.answerEn.Split(' ');
                    // 隠す単語のIndexをランダムで取得
                    double tmpLength = Math.Ceiling(words.Length * RATIO);
                    hideWordsIndexes = new int[(int)tmpLength];
                    // For one or two words only one entry is hidden, and it is the first word.
                    if (tmpLength <= 1)
                    {
                        hideWordsIndexes[0] = 0; // 1単語条件は表示確定
                    }
                    else
                    {
                        // Each slot draws random indexes until one is not already in the array, so
                        // no word is chosen twice.
                        for (var i = 0; i < hideWordsIndexes.Length; i++)
                        {
                            // 途中でif抜けされているのでwhile(true){}で抜けない
                            bool breakon = false;
                            int num = 0;
                            while (!breakon)
                            {
                                num = UnityEngine.Random.Range(0, words.Length);
                                if (hideWordsIndexes.IndexOf(num) < 0)
                                {
                                    hideWordsIndexes[i] = num;
                                    breakon = true;
                                }
                            }
                        }
                    }

                    foreach (int index in hideWordsIndexes)
                    {
                        string dash = "";
                        for (var i = 0; i < words[index].Length; i++)
                        {
                            dash += "_";
                        }
                        words[index] = dash;
                    }
                    string tmp = "";
                    foreach (string word in words)
                    {
                        tmp = tmp + word + " ";
                    }
                    // The trailing space left by the join loop is trimmed before the Japanese line
                    // is prepended.
                    result = m_questionDetails.answerJp + "\n" + tmp.TrimEnd();
                    break;

                case PlayData.LPT.Try:
                    result = m_questionDetails.answerJp;
                    break;
            }

            return result;
        }

        /// <summary>
        /// PackId, DictionaryIdから該当の単語データの取得
        /// </summary>
        /// <param name="packId"></param>
        /// <param name="dictId"></param>
        /// <returns>該当の質問データ</returns>
        private QuestionDetails GetQuestionDetails(int packId, int dictId)
        {
            // Returns the first parsed row, or null when the data gave none.
            QuestionDetails questionDetail = null;
            List<QuestionDetails> questionDetailsList = GetQuestionDetailsList(packId, dictId);
            if (questionDetailsList.Count > 0)
            {
                questionDetail = questionDetailsList[0];
            }
            return questionDetail;
        }

        /// <summary>
        /// 該当の辞書からcsvデータを解析し、データリストを取得する関数
        /// </summary>
        /// <param name="packId">辞書グループPackId</param>
        /// <param name="dictId">辞書グループDictionaryId</param>
        /// <returns>辞書葉リスト</returns>
        private List<QuestionDetails> GetQuestionDetailsList(int packId, int dictId)
        {
            // Loads the question text asset for packId and dictId and parses it with a
            // hand-written CSV reader, one line per row; only rows that split into exactly six
            // columns become QuestionDetails.
            Debug.Log("PackId:" + packId.ToString() + " DictId:" + dictId.ToString() + " のcsvを取得");
            // 該当のcsvファイル取得
            TextAsset csv = DataManager.Instance.GetSayItText(packId, dictId);

            // A missing asset skips parsing and shows the error popup in the else branch below.
            if (csv)
            {
                // 1行ごとに分ける
                var lines = new List<List<string>>(); // 複数行を格納するためのリスト

                // 行（\r\nの部分）を取得した単位で、改行（\n）部分をStringに置き換える
                StringReader textFileRead = new StringReader(csv.text);

                // Peek returns -1 at the end of the text, which ends the row loop.
                while (textFileRead.Peek() > -1)
                {
                    // Each physical line is one row, so a quoted value cannot span lines.
                    var row = textFileRead.ReadLine().ToCharArray(); // 一行読み込む
                    var current = ""; // 分かちかき状態を格納する文字バッファ
                    var cols = new List<string>(); // 一行の各列を格納するためのリスト

                    // 状態管理
                    var inSingleQuote = false; // カンマを含むデータだと、値が"で囲われているので、"の中に入っているかどうか
                    // bef_charket means the previous character in the fifth column was its closing
                    // quote; a comma after it closes that column.
                    var bef_charket = false; // 一つ前の文字が","かどうか
                    // 見出し情報の'"'を読み込まなくするためのフラグ
                    bool isParting = false;
                    // Parses character by character. current collects the column being read, and
                    // cols collects finished columns.
                    foreach (var c in row)
                    {
                        // Quotes toggle inSingleQuote everywhere except in the fifth column (four
                        // columns already read), which has its own quote handling.
                        if (c == '"')
                        {
                            // In the fifth column the first quote opens the value and later quotes
                            // are kept as text, with bef_charket marking them.
                            if (cols.Count == 4)
                            {
                                // Example row 12,A,こんにちは,Hello,"Hi, there",hello: the quote before
                                // H opens the value, and the quote after "there" is kept for now.
                                if (isParting)
                                {
                                    // コメント中身を入れるカラムのシングルクォーテーション判定
                                    current += c;
                                    bef_charket = true;
                                }
                                else
                                {
                                    // コメント中身を入れるカラムのシングルクォーテーション判定はカンマ区切りの判定を無効に
                                    isParting = true;
                                    // The opening quote itself is not stored in the value.
                                    bef_charket = false;
                                }
                            }
                            else
                            {
                                // "の中に入っているかどうか
                                inSingleQuote = !inSingleQuote;
                            }
                        }
                        else if (c == ',')
                        {
                            // コメント中身を入れるカラムごにデータ化
                            if (cols.Count == 4)
                            {
                                // A comma right after a quote ends the fifth column: the stored
                                // quote is removed and "Hi, there" becomes one column.
                                if (bef_charket)
                                {
                                    // Removes the closing quote that was appended just before this
                                    // comma.
                                    current = current.Remove(current.Length - 1);
                                    // 直前の文字がダブルクォーテーションと','の場合
                                    cols.Add(current);
                                    current = "";
                                    // 初期化
                                    inSingleQuote = false;
                                    bef_charket = false;
                                }
                                else
                                {
                                    // Other commas in the fifth column are part of the text, as
                                    // with the comma in "Hi, there".
                                    current += c.ToString();
                                }
                            }
                            // 見出し行などカンマ区切り
                            else if (!inSingleQuote)
                            {
                                // Outside quotes a comma ends the column, even when it is empty:
                                // "a,,b" gives "a", "" and "b".
                                cols.Add(current);
                                current = "";
                            }
                            else
                            {
                                // Commas inside quotes stay in the value.
                                current += c;
                            }
                        }
                        else
                        {
                            // Any other character is added, and it clears the quote marker, so a
                            // quote in the middle of the fifth column does not end it.
                            current += c.ToString();
                            bef_charket = false;
                        }
                    }

                    // カンマの後にデータがなければその分を追加
                    cols.Add(current);
                    // The text after the last comma is always added as the final column, so a
                    // trailing comma gives an empty last column.
                    lines.Add(cols);
                }

                // csvデータリストを初期化
                m_questionDetailList.Clear();
                // csvデータをデータリストに格納する
                foreach (List<string> word in lines)
                {
                    // データ格納用の難易度別単語詳細クラスを生成
                    QuestionDetails tmpDetails = new QuestionDetails();
                    // The example row gives id 12, choice "A", the Japanese and English answers,
                    // voice text "Hi, there" and Julius text "hello".
                    if (word.Count == 6)
                    {
                        // An empty id becomes 0; text that is not a number makes int.Parse throw.
                        tmpDetails.wordId = !string.IsNullOrEmpty(word[0]) ? int.Parse(word[0]) : 0;
                        tmpDetails.choice = word[1];
                        tmpDetails.answerJp = word[2];
                        tmpDetails.answerEn = word[3];
                        tmpDetails.voiceText = word[4];
                        tmpDetails.juliusText = word[5];

                        Debug.Log("--- CSV ---\n単語ID：" + tmpDetails.wordId.ToString() + "\n選択肢：" + tmpDetails.choice + "\n日本語解答：" + tmpDetails.answerJp + "\n英語解答：" + tmpDetails.answerEn + "\nVoiceText：" + tmpDetails.voiceText + "\nJuliusText：" + tmpDetails.juliusText + "\n----------------");
                        // Rows are kept in CSV order; GetQuestionDetails uses the first one.
                        m_questionDetailList.Add(tmpDetails);
                    }
                    else
                    {
                        // Rows with any other column count are logged and dropped.
                        Debug.Log("詳細情報が不正");
                    }
                }
            }
            else
            {
                // Without the asset, an error popup is shown and closing it runs FatalError; the
                // list keeps whatever it held before, since it is not cleared on this path.
                PopupManager.ShowErrorPopup("問題の情報が取得できませんでした。", FatalError);
            }
            // The same list instance is returned on every path.
            return m_questionDetailList;
        }

        #endregion 部品

        #region コマンド

        /// <summary>
        /// 全体の背景設定
        /// </summary>
        private void CommandBackGround()
        {
            // 動的生成
            GameObject bgTexObj = CreateTextureObject(TextureObjectType.BackGround, "BG_back", "0007", this.transform.Find("Main").transform);
            // The background's local position and scale are reset because CreateTextureObject
            // parents the object while keeping its world position.
            bgTexObj.transform.localPosition = new Vector3(0, 0, 0);
            bgTexObj.transform.localScale = new Vector3(1, 1, 1);
            // Sibling index 0 draws the background behind everything else under Main.
            bgTexObj.transform.SetSiblingIndex(0);
            // The serialized sprite's texture replaces whatever texture was loaded by name.
            bgTexObj.GetComponent<RawImage>().texture = m_backGround.texture;

            var bgRect = bgTexObj.GetComponent<RectTransform>();
            // The size and offset are fixed values, so the background keeps the same area whatever
            // texture is set.
            bgRect.sizeDelta = new Vector2(750, 422);
            (bgRect.transform as RectTransform).anchoredPosition = new Vector2(0, 456);
        }

        private enum TextureObjectType
        {
            BackGround,
            Image,
        }

        /// <summary>
        /// Returns an existing child of that name if one exists, so repeated calls reuse the object
        /// instead of loading again.
        /// </summary>
        private GameObject CreateTextureObject(TextureObjectType inType, string name, string fileName, Transform parent)
        {
            if (parent == null)
            {
                // A null parent falls back to this manager's transform.
                parent = this.transform;
            }

            GameObject obj = null;
            Transform target = parent.Find(name);
            if (target == null)
            {
                obj = new GameObject();
                obj.name = name;
                // The new object is parented while keeping its world position; callers adjust
                // local position and scale themselves.
                obj.transform.SetParent(parent);

                Texture tex = null;

                // Background and Image use different DataManager lookups; Image lookups depend on
                // the scenario name and type, and have a debug variant.
                switch (inType)
                {
                    case TextureObjectType.BackGround:
                        tex = DataManager.Instance.GetScenarioTextureBackground(fileName);
                        break;
                    case TextureObjectType.Image:
                        if (PlayData.Instance.isQuestDebug)
                        {
                            tex = DataManager.Instance.GetScenarioTextureImageDebug(GetScenarioName(), fileName, m_scenarioType);
                        }
                        else
                        {
                            tex = DataManager.Instance.GetScenarioTextureImage(GetScenarioName(), fileName, m_scenarioType);
                        }
                        break;
                    default:
                        tex = DataManager.Instance.GetScenarioTextureBackground(fileName);
                        break;
                }

                // A missing texture only produces a debug notice; the object is still created with
                // an empty RawImage.
                if (tex == null)
                {
                    ShowDebugLog("画像が取得できませんでした。");
                }

                // Adding a RawImage also gives the object the RectTransform that the size step
                // below reads.
                obj.AddComponent<RawImage>().texture = tex;
                if (tex != null)
                {
                    // The object is sized to the texture's pixel size only when a texture was
                    // found.
                    obj.GetComponent<RectTransform>().sizeDelta = new Vector2(tex.width, tex.height);
                }

            }
            else
            {
                obj = target.gameObject;
            }

            return obj;
        }

        /// <summary>
        /// シナリオ開始シーンの表示コマンド
        /// ストーリーモードだと質問文章表示も同時に出来ない向きが強いので改変の可能性あり
        /// </summary>
        /// <param name="scenarioDetail">文章</param>
        /// <returns>なし</returns>
        public virtual IEnumerator CommandIntro(ScenarioDetails scenarioDetail)
        {
            // プレハブ生成
            GameObject titlePrefab = ResourceAccessor.GetPrefab("root_place_title_layout_root", this.transform.Find("Main"));
            // titleText is looked up including inactive children before FontUpdate reads it.
            titleText = titlePrefab.GetComponentInChildren<Text>(true);
            FontUpdate();

            // テキストの設定
            titleText.text = scenarioDetail.JapaneseText;
            // ToolSystemのアニメーション再生コルーチンを起動

            LayoutUGUIRuntime runtime = titlePrefab.GetComponent<ToolSystem.Gfx.LayoutUGUIRuntime>();
            // テクスチャ取得
            // 貼る
            yield return StartCoroutine(SetTexture(runtime, m_titleTexUVFilePack));

            // ゲーム開始画面黒フィルター作成
            GameObject blackFilter = new GameObject();
            // A 30% black overlay is stretched over the whole title prefab and moved to the first
            // sibling, so it sits behind the title parts.
            blackFilter.transform.SetParent(titlePrefab.transform, false);
            blackFilter.name = "blackFilter";
            blackFilter.AddComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.3f);
            var RectTransform = blackFilter.GetComponent<UnityEngine.RectTransform>();
            RectTransform.anchorMin = new Vector2(0, 0);
            RectTransform.anchorMax = new Vector2(1, 1);
            RectTransform.offsetMin = new Vector2(0, 0);
            RectTransform.offsetMax = new Vector2(0, 0);
            blackFilter.transform.SetAsFirstSibling();

            ToolSystem.Gfx.AbsoluteLayout root = runtime.Layout.Root;

            // The wait animation plays to its stop, then the out animation, and each is awaited
            // through IsPlayingAll before the prefab is cleared and destroyed.
            root.StartAllAnimGoStop("st_wait_k01","st_stop");

            while (root.IsPlayingAll())
            {
                yield return null;
            }

            root.StartAllAnimGoStop("go_out","st_out");

            while (root.IsPlayingAll())
            {
                yield return null;
            }

            // Frees the cached prefab resource; the instance itself is destroyed on the next line.
            ResourceAccessor.Clear("root_place_title_layout_root");
            GameObject.Destroy(titlePrefab.gameObject);
        }

        /// <summary>
        /// 背景表示、会話待機コマンド
        /// 画面をメインキャラの吹き出しを表示する物に変更
        /// 英訳はhiddenしている
        /// 上記変更をするとゲームと同様の表示にできる
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerator CommandStart()
        {
            // メインプレハブ生成
            m_mainObj = Instantiate(m_mainPrefab);
            // The main screen is built under Main; the controllers taken from it are used by
            // nearly every later step, so this must run before any Status work.
            m_mainObj.transform.SetParent(this.transform.Find("Main"), false);
            // Each call adds an AudioSource; PlayVoiceChecking plays sample voices through the one
            // GetComponent returns.
            this.gameObject.AddComponent<AudioSource>();
            //テキストコントローラーの取得
            m_textControl = m_mainObj.GetComponentInChildren<TextControl>(true);
            // 選択肢コントローラーの取得
            m_choiceControl = m_mainObj.GetComponentInChildren<EnvisionChoiceControl>(true);
            //シナリオコントローラーの取得
            m_scenarioCtrl = m_mainObj.GetComponent<EnvisionSayItController>();
            // The skip button stays hidden until StatusSpeakInit shows it.
            m_scenarioCtrl.SkipButtonPreview(false);
            m_scenarioCtrl.SpeekTextClear();
            // AutoMode切り替えイベント設定
            m_scenarioCtrl.Callback_MicModeChange = (isAuto) => calllback_MicModeChange(isAuto);
            // シナリオ キャラ発話表示ON/OFF
            m_scenarioCtrl.SetCharaSpeakObj(!PlayData.Instance.IsNoChangeScenarioChara);

            //制限時間
            m_scenarioCtrl.ShowTimer = isUseTimer;

            // Roleplayで、OPPTの時にメニューボタンを陰にして後戻りを禁止する
            if (PlayData.Instance.SelectedCategory == PlayData.Category.Training)
            {
                if (PlayData.Instance.SelectedTrainingType == PlayData.TrainingType.RolePlay)
                {
                    if (PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.OPPT)
                    {
                        // In OPPT role-play the menu button is hidden, so the player cannot go
                        // back mid-session.
                        m_scenarioCtrl.MenuButtonPreview(false);
                    }
                }
            }

            ToolSystem.Gfx.AbsoluteLayout root = m_mainObj.GetComponent<ToolSystem.Gfx.LayoutUGUIRuntime>().Layout.Root;
            // Every nested layout except the button set plays frames 2 to 10, which moves the
            // speech bubbles into place.
            for (int i = 0; i < root.viewCount; i++)
            {
                ViewBase tmpObj = root[i];
                if ((tmpObj is ToolSystem.Gfx.AbsoluteLayout) && !tmpObj.ID.Equals("tbl_btnset"))
                {
                    // 吹き出しを動かす
                    root[i].StartAnimGoStopFrame(2, 10);
                }
            }

            // After a short wait, the character container is created as the first sibling so
            // models draw behind the bubbles.
            yield return new WaitForSeconds(0.5f);
            m_charImageObjects = new GameObject();
            m_charImageObjects.name = "charImageObjects";
            m_charImageObjects.transform.SetParent(m_mainObj.transform, false);
            m_charImageObjects.transform.SetAsFirstSibling();

            // The speaker line shows the display name for the selected play character;
            // SetPlayCharName gives "" for unknown ids.
            m_textControl.SetText(m_scenarioCtrl.GetSpeekerText(), PlayData.GetCharName(SetPlayCharName(PlayData.Instance.m_playCharacterID)));


            // Moving to Play makes Update run StatusPlayInit on the next frame.
            SetStatus(Status.Play);
        }

        /// <summary>
        /// テクスチャ設定
        /// </summary>
        /// <param name="runtime"></param>
        /// <param name="texUVFilePack"></param>
        /// <returns></returns>
        protected IEnumerator SetTexture(LayoutUGUIRuntime runtime, TexUVFilePack texUVFilePack)
        {
            // テクスチャ設定
            runtime.Initialize(new TexUVListManager[]
            {
                        texUVFilePack.CreateUvManager()
            });
            // If the runtime is not ready, one frame is yielded before textures are collected and
            // pasted.
            if (!runtime.IsReady)
            {
                yield return null;
            }

            LayoutUGUIRuntime.TextureSet[] textureSetArray = runtime.CollectUseTextureSet(new TexUVFilePack[]
            {
                    texUVFilePack
            });
            runtime.PasteTexture(textureSetArray);
            // Setting IsUpdate after pasting lets the layout runtime refresh with the new
            // textures.
            runtime.IsUpdate = true;
        }

        /// <summary>
        /// キャラクター表示
        /// モデルファイルで読み込む想定
        /// </summary>
        private void CommandChar()
        {
            // The model loads only if no "EmmyTeacherRender" child exists under the character
            // container.
            string objName = "EmmyTeacher";
            // 既にあるか．無ければ追加
            Transform trans = m_charImageObjects.transform.Find(objName + "Render");
            float x = 0.0f;
            float y = 0.0f;
            if (trans == null)
            {
                GameObject objModel = ModelManager.LoadAndCreateTexture("EmmyTeacher");
                ModelManager.GetLive2DObject("EmmyTeacher");

                if (objModel == null)
                {
                    // If loading fails, a popup with no callback is shown and the method returns
                    // without positioning or naming.
                    PopupManager.ShowErrorPopup("Live2Dモデルのロードに失敗しました", null);
                    return;
                }

                // ロード
                trans = objModel.transform;
                if (m_scenarioCtrl.charImagePos != null)
                {
                    // The model is parented to the controller's character anchor when there is
                    // one, otherwise to the main object.
                    trans.SetParent(m_scenarioCtrl.charImagePos.transform, true);
                }
                else
                {
                    trans.SetParent(m_mainObj.transform, true);
                }
                trans.SetSiblingIndex(0);
                trans.localPosition = new Vector3(0, 0, 0);
                trans.localScale = new Vector3(1, 1, 1);
                trans.gameObject.AddComponent<CharMoveControl>();

                // パラメータ設定
                Position pos = new Position();
                //仮に固定
                pos.CenterX = 0;
                // The fixed position is (0, -150); with the Envision flag, 210 is added, giving
                // (0, 60).
                pos.CenterY = -150;
                pos.Depth = 0;
                pos.Name = "Center";
                pos.ScaleX = 1;
                pos.ScaleY = 1;

                if (pos != null)
                {
                    x = pos.CenterX;
                    if (PlayData.Instance.IsEnvisionFlag)
                    {
                        y = pos.CenterY;
                        y += 210;// 210は選択肢の高さ。高さ分ずれを補てんしている（要件では上寄せのはずだが今の所下の。。）
                    }
                    if (PlayData.Instance.IsEnvisionFlag)
                    {
                        trans.transform.localPosition = new Vector2(x, y);
                    }
                    else
                    {
                        trans.transform.localPosition = new Vector2(x, pos.CenterY);
                    }
                    trans.transform.localScale = new Vector2(pos.ScaleX, pos.ScaleY);
                    trans.SetSiblingIndex(pos.Depth);
                }
                // The name label is set by the controller when one exists, otherwise by the
                // overridable SetCharacterName.
                if (m_scenarioCtrl != null)
                {
                    m_scenarioCtrl.SetCharacterName();
                }
                else
                {
                    SetCharacterName();
                }
            }
        }

        public virtual void SetCharacterName()
        {
        }


        /// <summary>
        /// クイズモード 次の質問のためにキャラを戻す（ラスト以外に使用）
        /// </summary>
        /// <returns></returns>
        public IEnumerator QuizNext()
        {
            // Setting isCheckJulius stops the quiz clock and keeps StatusSpeakInit from restarting
            // listening while the result is shown.
            isCheckJulius = true;
            m_scenarioCtrl.Evaluation((int)PlayData.Instance.Score);
            // モデルの種類で音声ファイルの名前が違うので、それに合わせた処理
            if (PlayData.Instance.isOrganization)
            {
                // Organization play uses the EmmyTeacher model and other play uses Emmy, so the
                // animation goes to the model that is loaded.
                ModelManager.ChangeAnimation("EmmyTeacher", "F02M03");
            }
            else
            {
                ModelManager.ChangeAnimation("Emmy", "F02M03");
            }
            // Waits for the animation to finish, then holds for one more second.
            yield return ModelManager.WaitAnimEnd();
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// 発話チェック 次の発話のためにキャラを戻す
        /// </summary>
        /// <returns></returns>
        public IEnumerator CheckRepaetNext()
        {
            // Clears the last recording, so the next utterance starts from an empty wave file.
            JuliusManager.Instance.GetResult().ClearWaveFile();

            // モデルの種類で音声ファイルの名前が違うので、それに合わせた処理
            if (PlayData.Instance.isOrganization)
            {
                ModelManager.ChangeAnimation("EmmyTeacher", "F02M01");
            }
            else
            {
                ModelManager.ChangeAnimation("Emmy", "F02M01");
            }

            // Resetting isSpeak lets CheckModeProccess wait for the next utterance.
            if (isSpeak)
            {
                isSpeak = false;
            }
            yield return new WaitForSeconds(1f);
        }

        /// <summary>
        /// クイズモード：制限時間内に答える。正解で次へ、時間切れ・スキップは不正解として解答を見せて次へ
        /// </summary>
        /// <param name="answerText">解答文</param>
        /// <returns></returns>
        protected IEnumerator QuizModeProccess(string answerText)
        {
            // 制限時間の初期化
            m_timeCounter = 0.0f;
            // Resets the timer, skip and judgement flags for the new question, and fills the
            // answer panel while keeping it hidden.
            isTimeOut = false;
            isSkip = false;
            isPartSkip = false;
            isCheckJulius = false;
            m_scenarioCtrl.TimerText.text = m_timeLimit.ToString();
            m_scenarioCtrl.SetQuizAnswerObj(false);
            m_scenarioCtrl.GetQuizAnswerTextEN().text = answerText;
            m_scenarioCtrl.GetQuizAnswerTextJP().text = m_questionDetails.answerJp;

            Debug.Log("初回発話処理に入った : Quiz");
            // The result is not checked here; on failure the error path in
            // EnabeleDictAndStartJulius takes over.
            EnabeleDictAndStartJulius(m_questionNo);
            isRecording = true;
            isPlayOK = true;
            // 発話状態でJuliusと制限時間が始まる
            SetStatus(Status.Speak);
            m_scenarioCtrl.EnvisionSetButtonInteractable(true);

            // 正解・時間切れ・スキップまで待つ。発話したら（不正解でも）スキップできる
            while (!isTimeOut && !isSkip && !isNext)
            {
                if (JuliusManager.IsRecording())
                {
                    // isSpeak records that the player spoke at least once during this question.
                    isSpeak = true;
                }
                yield return null;
            }
            // The loop has already ended, so this mainly stops the countdown, waits for popups and
            // stops Julius.
            yield return WaitingForInput();
            isPlayOK = false;
            Debug.Log("初回発話処理を抜けた : Quiz");

            // A correct answer plays the success motion; a time-out or skip scores -1, shows the
            // answer panel and plays the failure motion.
            if (isSuccess)
            {
                yield return QuizNext();
            }
            else
            {
                // 時間切れ・スキップは不正解
                PlayData.Instance.Score = -1;
                m_scenarioCtrl.SetQuizAnswerObj(true);
                yield return FailedQuestionProccess();
            }

            // Marks the question as done and returns to Play for the next question.
            isNext = true;
            ReStartScenario();
        }

        /// <summary>
        /// チェックモード：お手本なしで発話し、判定を見せて次へ
        /// </summary>
        /// <param name="questionNo">出題NO</param>
        /// <param name="answerText">解答文</param>
        /// <returns></returns>
        protected IEnumerator CheckModeProccess(int questionNo, string answerText)
        {
            // Check mode shows the English answer in the upper text before listening starts.
            m_textControl.SetText(m_scenarioCtrl.GetUpperTalkTextEn(), answerText);

            Debug.Log("初回発話処理に入った : Check");
            EnabeleDictAndStartJulius(questionNo);
            isRecording = true;
            isPlayOK = true;
            SetStatus(Status.Speak);
            m_scenarioCtrl.EnvisionSetButtonInteractable(true);
            // Waits until the player speaks or something requests the next question.
            while (!isSpeak && !isNext)
            {
                yield return null;
            }
            isPlayOK = false;
            Debug.Log("初回発話処理を抜けた : Check");
            m_scenarioCtrl.ChangeMicStatus(EnvisionSayItController.MicStatus.justawait);
            if (isSpeak && !isSuccess)
            {
                // The failure animation is started without waiting, so it runs during the stop and
                // the 2-second pause that follow.
                StartCoroutine(FailedQuestionProccess());
            }
            yield return StopJulius();

            // 判定を見せてから次へ（チェックモードには録音し直しも次へボタンもないので、次へボタンと同じく発話済みを解く）
            yield return new WaitForSeconds(2f);
            // Clears the controller's spoken and recording flags, as the next button would, before
            // moving on.
            m_scenarioCtrl.IsSpeakOver = false;
            m_scenarioCtrl.IsClickRecording = false;
            isNext = true;
            ReStartScenario();
        }

        /// <summary>
        /// デバッグビルドのログ
        /// </summary>
        /// <param name="message"></param>
        protected void DebugLog(string message)
        {
            if (PlayData.Instance.isDebugBuild)
            {
                Debug.Log(message);
            }
        }

        protected IEnumerator GetPlayTimeForScoringFluency(string voiceText, Action<Single> resultCallback)
        {
            // Returns 0 through the callback when synthesis fails or the clip cannot be loaded;
            // the callback is invoked once on every path.
            var playTime = 0f;

            // 音声ファイル作成
            if (VoiceText.CreateVoiceFile("Alicia", voiceText, "play") == true)
            {
                // Loads the just-synthesized file from local storage as a WAV clip through a file
                // URL.
                using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip("file://" + VoiceText.GetVoiceFilePath(), AudioType.WAV))
                {
                    www.SendWebRequest();
                    while (!www.isDone)
                    {
                        yield return null;
                    }
                    // 音声ロード成功
                    if (www.error == null)
                    {
                        var myClip = DownloadHandlerAudioClip.GetContent(www);
                        // The clip length in seconds is the value reported.
                        playTime = myClip.length;
                    }
                }

                Debug.Log("流暢採点用の音声ファイルの再生時間をVoiceTextから取得：" + playTime);
            }

            resultCallback.Invoke(playTime);
        }

        /// <summary>
        /// 回答失敗処理
        /// </summary>
        /// <returns></returns>
        public IEnumerator FailedProccess()
        {
            // The quiz countdown pauses while the failure reaction plays and restarts at the end.
            if (PlayData.Instance.SelectedSayItMode == PlayData.SayItMode.Quiz)
            {
                isCountDown = false;
            }
            // -1 is passed as the evaluation for a failed attempt.
            m_scenarioCtrl.Evaluation(-1);

            if (PlayData.Instance.isOrganization)
            {
                ModelManager.ChangeAnimation("EmmyTeacher", FAILED_MOTION);
            }
            else
            {
                ModelManager.ChangeAnimation("Emmy", FAILED_MOTION);
            }
            // Waits 2 seconds, then until the animation ends, then plays the F01W01 motion and
            // waits another second.
            yield return new WaitForSeconds(2f);
            yield return ModelManager.WaitAnimEnd();

            if (PlayData.Instance.isOrganization)
            {
                ModelManager.ChangeAnimation("EmmyTeacher", "F01W01");
            }
            else
            {
                ModelManager.ChangeAnimation("Emmy", "F01W01");
            }
            yield return new WaitForSeconds(1f);

            // Counts each failed attempt; the controller is then told to restart Julius so the
            // player can try again.
            m_failedCount++;

            m_scenarioCtrl.IsJuliusRestart = true;
            m_scenarioCtrl.ReStartJulius();

            if (PlayData.Instance.SelectedSayItMode == PlayData.SayItMode.Quiz)
            {
                isCountDown = true;
            }
            Debug.Log("-- 音声入力受付再開 --");

        }

        public IEnumerator FailedQuestionProccess()
        {
            // Same failure motions as FailedProccess, but with no evaluation, no count and no
            // Julius restart; it does not wait after the second motion.
            if (PlayData.Instance.isOrganization)
            {
                ModelManager.ChangeAnimation("EmmyTeacher", FAILED_MOTION);
            }
            else
            {
                ModelManager.ChangeAnimation("Emmy", FAILED_MOTION);
            }
            yield return new WaitForSeconds(2f);
            yield return ModelManager.WaitAnimEnd();

            if (PlayData.Instance.isOrganization)
            {
                ModelManager.ChangeAnimation("EmmyTeacher", "F01W01");
            }
            else
            {
                ModelManager.ChangeAnimation("Emmy", "F01W01");
            }
        }

        /// <summary>
        /// シナリオ終了（追加要素とリソース開放）
        /// </summary>
        /// <returns></returns>
        public IEnumerator EndScenario()
        {
            //デバッグログ削除
            yield return Release();
            //ゲームデータ更新
            yield return EndConnect();
        }

        /// <summary>
        /// 接続部分の処理（派生ごとのやつ）
        /// EnvisionRolePlayManager内で処理
        /// </summary>
        /// <returns></returns>
        protected virtual IEnumerator EndConnect()
        {
            // 組織or組織デバッグ
            if (PlayData.Instance.isOrganization)
            {
                // レッスン終了API
                yield return isLessonApiData.LessonEnd();
                // 成功
                if (isLessonApiData.isOrganizationEndResponse != null)
                {
                    // Organization play moves to the organization result screen only if the
                    // lesson-end response arrived; otherwise the scene stays.
                    SceneChanger.LoadScene(SceneChanger.Scene.ResultORG, SceneChanger.TransType.EnvisionTalkEnd);
                }
            }
            // 通常
            else if (PlayData.Instance.SelectedRolePlayType != PlayData.RolePlayType.OPPT)
            {
                // ロールプレイ終了API
                yield return isRolePlayApiData.RoleplayEnd();
                // 成功
                if (isRolePlayApiData.isSuccess)
                {
                    // Role-play goes to results only if the end API reports success.
                    SceneChanger.LoadScene(SceneChanger.Scene.Result, SceneChanger.TransType.EnvisionTalkEnd);
                }
            }
            else
            {
                // OPPT skips the end API and goes straight to results.
                SceneChanger.LoadScene(SceneChanger.Scene.Result, SceneChanger.TransType.EnvisionTalkEnd);
            }
        }

        /// <summary>
        /// 致命的なエラー（ChoiceScriptORG内で使用）
        /// </summary>
        /// <returns></returns>
        public IEnumerator EndErrorScenario()
        {
            // After release, quest debug returns to the debug scene, and everything else returns
            // home.
            yield return Release();
            if (PlayData.Instance.isQuestDebug)
            {
                SceneChanger.LoadScene(SceneChanger.Scene.Debug, SceneChanger.TransType.Base);
            }
            else
            {
                SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
            }
        }
        /// <summary>
        /// シナリオ終了のリソース開放
        /// </summary>
        /// <returns></returns>
        public IEnumerator Release()
        {
            // Release order: popups, Live2D models, voice files and the scenario asset bundle,
            // then it waits for Julius to report Non.
            PopupManager.ReleasePopup();
            Debug.Log("ポップアップ破棄完了");
            ModelManager.AllUnLoadLive2DModel();
            Debug.Log("Live2Dモデル破棄完了");
            VoiceText.EndVoiceTextFile();
            Debug.Log("VoiceText終了");
            DataManager.Instance.UnloadScenarioAssetBundle();
            Debug.Log("シナリオJsonのAssetBundleをUnload");
            yield return WaitJuliusClear();
        }

        private IEnumerator WaitJuliusClear()
        {
            // Clears recordings and asks Julius to clear, then yields each frame until its status
            // is Non.
            JuliusResult.GetInstance().ClearWaveFile();
            JuliusResult.GetInstance().ClearConvertWaveToBase64();
            JuliusManager.Instance.Clear();
            while (JuliusManager.GetStatus() != JuliusManager.Status.Non)
            {
                yield return null;
            }
            Debug.Log("Julius解放完了");
        }

        public virtual void CommonInitialize()
        {
        }

        #endregion コマンド

        public void ReStartScenario()
        {
            // Returns to Play and sets the controller's restart and correct flags for the next
            // question.
            m_scenarioCtrl.isRestartJulius = false;
            SetStatus(Status.Play);
            m_scenarioCtrl.IsJuliusRestart = true;
            m_scenarioCtrl.IsCorrect = true;
        }

        /// <summary>
        /// 数値を返す処理(WhisperResult(値が大きくなるほど流暢度が高い))
        ///              +
        /// Juliusの値を＊12で流暢度の値に適応
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerator PlayVoiceChecking()
        {
            // Derived managers override this; the base version only logs an error and ends.
            Debug.LogError("継承元で呼ばれた。PlayVoiceChecking");
            yield break;
        }


        /// <summary>
        /// PlayVoiceチェック
        /// </summary>
        /// <param name="btnIndex"></param>
        /// <returns></returns>
        public IEnumerator PlayVoiceChecking(int btnIndex)
        {
            // Plays the sample voice for choice btnIndex, which must be a valid index into
            // m_notHiddenChoiceList.
            bool result = false;

            // チェック項目再生中はBGM停止
            yield return Pause(false);

            string filename = this.GetPlayerVoiceFile(m_notHiddenChoiceList[btnIndex].VoiceText);
            yield return VoiceManager.PlayVoice(GetScenarioName(), filename, m_scenarioType, PlayData.Instance.GetSampleVoiceActor(), m_notHiddenChoiceList[btnIndex].VoiceText, GetComponent<AudioSource>(), (res) =>
            {
                result = res;
            });

            // Waits for playback only if VoiceManager reported success.
            if (result)
            {
                // 再生終了待機
                while (this.GetComponent<AudioSource>().isPlaying)
                {
                    // playingの間は処理待機します。
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Juliusの開始
        /// </summary>
        public void StartJulius()
        {
            // Starts recognition and the controller's meter gauge coroutine together.
            JuliusManager.Instance.StartJulius(false);
            StartCoroutine(m_scenarioCtrl.MetaerGage());
            Debug.Log("-- 音声入力受付開始 --");
        }

        /// <summary>
        /// Juliusの停止
        /// </summary>
        /// <returns></returns>
        public IEnumerator StopJulius()
        {
            // Juliusが起動中なら終了させる（Startしようとしているなら、Endを送ってからになるので入れておく）
            if (JuliusManager.GetStatus() == JuliusManager.Status.Start || JuliusManager.GetStatus() == JuliusManager.Status.Recognition)
            {
                // 発話制御中はUI操作を禁止する
                m_eventSystem.enabled = false;
                // UI input stays disabled from here until Julius reaches Initialize, so no button
                // can act while recognition stops.
                Debug.Log("■ Juliusを停止 ■");
                // Stops only when Julius is starting or recognizing; in other states the method
                // yields a single frame.
                JuliusManager.Instance.Stop(false);

                while (JuliusManager.GetStatus() != JuliusManager.Status.Initialize)
                {
                    yield return null;
                }
                Debug.Log("■ julius停止完了 ■: ");
                // UI操作を許可する
                m_eventSystem.enabled = true;
            }

            yield return null;
        }

        protected IEnumerator QuestEndEffect()
        {
            // Shows the quest-end animation on top and waits until it stops playing before freeing
            // the resource.
            GameObject goodWork = ResourceAccessor.GetPrefab("root_quest_end_anim_layout_root", this.transform.Find("Main").transform);
            goodWork.transform.SetAsLastSibling();

            while (goodWork.GetComponent<Project.Quest.QuestEndAnimation>().IsPlaying())
            {
                yield return null;
            }

            ResourceAccessor.Clear("root_quest_end_anim_layout_root");
        }

        public GameObject Get_CharImageObjects()
        {
            return m_charImageObjects;
        }

        /// <summary>
        /// UI操作系:選択肢にかかるユーザアニメ付きの判定変更
        /// </summary>
        /// <param name="sentence"></param>
        /// <returns></returns>
        public bool DummyJuliusCheck(string sentence)
        {
            // Disables the current dictionary first, so real recognition cannot finish while the
            // debug choice is scored.
            JuliusManager.Instance.GetResult();
            // ストップの処理を移動(是正メッセージの時に悪ささせないように)
            JuliusManager.Instance.DisableDictionary(JuliusManager.Instance.GetLoadDictionarys[m_juliusIndex]);

            // Only an exact match on English text counts; no match returns false with the
            // dictionary left disabled.
            if (m_notHiddenChoiceList.Where(x => x.EnglishText.Equals(sentence)).ToList().Count > 0)
            {
                // 見つけた選択肢をジュリアスの結果判定と一致させる（選択肢と発言内容がおなじだったら、そこから選んだ想定になる）
                m_juliusChoice = m_notHiddenChoiceList.Where(x => x.EnglishText.Equals(sentence)).ToList()[0];
                // 回答結果を表示
                Debug.Log("「" + m_juliusChoice.EnglishText + "」を選択したことにする");
            }
            else
            {
                return false;
            }

            // Scores come from the debug evaluation values, and the conversation points from the
            // matched choice.
            float prononce = PlayData.Instance.DebugPronunciation;
            float impress = PlayData.Instance.DebugImpression;
            float fluent = PlayData.Instance.DebugFluency;
            int scenaPoint = m_juliusChoice.Point;

            Debug.Log("DummyJuliusCheck: 日本語: " + m_juliusChoice.JapaneseText + "\n英語: " + m_juliusChoice.EnglishText + "\n得点: " + m_juliusChoice.Point.ToString() + "\n確率: " + m_juliusChoice.Percentage.ToString());
            Debug.Log("DummyJuliusCheck: 発話：" + prononce.ToString() + " 印象：" + impress.ToString() + " 流暢：" + fluent.ToString() + " 会話：" + m_juliusChoice.Point.ToString() + " 会話ポイント：" + scenaPoint.ToString());
            // Stores the result as if Julius had judged the sentence.
            PlayData.Instance.SetQuestResult(prononce, impress, fluent, scenaPoint);

            // Returns true here, since reaching this line means a matching choice was found.
            return (m_juliusChoice != null);
        }

        public float GetResultPronunciation()
        {
            // These three return the debug evaluation values, which DebugScoreEditButton sets to
            // 100.
            return PlayData.Instance.DebugPronunciation;
        }
        public float GetResultImpression()
        {
            return PlayData.Instance.DebugImpression;
        }
        public float GetResultFluency()
        {
            return PlayData.Instance.DebugFluency;
        }

        // 選択肢にエフェクトをかける
        public void SetChoiceEffect()
        {
            // Only logs the start and end of choice handling.
            Debug.Log("選択肢処理開始");

            Debug.Log("選択肢処理終了");
        }

        /// <summary>
        /// choice表示切り替え
        /// </summary>
        /// <param name="waitTime"></param>
        /// <returns></returns>
        public IEnumerator SetHideChoice(float waitTime)
        {
            // One to three visible choices pick the matching layout type; any other count keeps
            // TYPE_1P.
            EnvisionChoiceControl.CHOICE_TYPE type = EnvisionChoiceControl.CHOICE_TYPE.TYPE_1P;
            switch (m_notHiddenChoiceList.Count)
            {
                case 1:
                    type = EnvisionChoiceControl.CHOICE_TYPE.TYPE_1P;
                    break;

                case 2:
                    type = EnvisionChoiceControl.CHOICE_TYPE.TYPE_2P;
                    break;

                case 3:
                    type = EnvisionChoiceControl.CHOICE_TYPE.TYPE_3P;
                    break;
            }

            // Waits so the choices stay visible, then clears the quest message and plays the exit
            // animation.
            yield return new WaitForSeconds(waitTime);//待つ 選択肢を見せたい

            m_scenarioCtrl.ExitQuestMessage();

            // 選択肢を退場
            Debug.Log("選択肢を退場させる");
            EnvisionChoiceControl choiceCtrl = m_mainObj.GetComponentInChildren<EnvisionChoiceControl>();
            yield return StartCoroutine(choiceCtrl.ChoiceOut(type));
            // Resets the selection to "non" after the choices leave.
            choiceCtrl.ChoiceSelect("non");

        }

        /// <summary>
        /// AutoMode切り替え通知
        /// </summary>
        /// <param name="isAuto">AutoModeか</param>
        public void calllback_MicModeChange(bool isAuto)
        {
            // Before a question is set there is no answer text, so the toggle is ignored.
            if (m_questionDetails == null)
            {
                return;
            }
            // 切り替えできることを確認
            bool isAutoMode = isAuto;
            JuliusManager.Instance.ChangeTailmargin(m_questionDetails.answerEn, isAutoMode);
            JuliusManager.Instance.ChangeRejectLong(isAutoMode);
        }

        #region スキップ・ポーズ

        /// <summary>
        /// ログ格納デリゲート
        /// </summary>
        /// <param name="details"></param>
        protected void AddLog(ScenarioDetails details)
        {
            // Each entry goes both to the local log that OpenLog shows and to PlayData's session
            // log.
            m_talkLogList.Add(details);
            PlayData.Instance.m_talkLogList.Add(details);
        }

        /// <summary>
        /// ログ画面開く
        /// </summary>
        /// <returns></returns>
        public IEnumerator OpenLog()
        {
            Debug.LogWarning("start OpenLog");
            // Opens the log screen and waits until it destroys itself, then pauses half a second
            // and frees the resource.
            GameObject logObj = ResourceAccessor.GetPrefab("root_envision_quest_conv_log_layout_root", this.transform.Find("Main").transform);
            logObj.transform.SetAsLastSibling();
            logObj.transform.localPosition = new Vector3(0, 0, 0);
            logObj.transform.localScale = new Vector3(1, 1, 1);

            Debug.LogWarning("OpenLog : SetLogList");
            logObj.GetComponent<EnvisionLogControl>().SetLogList(m_talkLogList);
            // A destroyed object compares equal to null in Unity, which ends this loop.
            while (logObj != null)
            {
                yield return null;
            }
            Debug.LogWarning("OpenLog : wait End");
            yield return new WaitForSeconds(0.5f);
            ResourceAccessor.Clear("root_envision_quest_conv_log_layout_root");
        }
        /// <summary>
        /// シナリオを一時停止する
        /// </summary>
        /// <returns></returns>
        public IEnumerator Pause(bool isPlaySE = true, bool isSkip = false)
        {
            // Does nothing if already stopped; the isSkip parameter is separate from the isSkip
            // field and, when true, stops Julius without changing status.
            Debug.Log("Pause_シナリオステータス : Stop");
            if (GetScenarioStatus() == Status.Stop)
            {
                yield break;
            }
            if (!isSkip)
            {
                // シナリオ一時停止
                SetStatus(Status.Stop);
            }

            // Juliusの発話受付を止める
            yield return StopJulius();

            // The button sound plays by default; the debug voice editor passes false.
            if (isPlaySE)
            {
                SoundManager.Instance.PlaySE(SoundManager.AudioData.ButtonSelect, false);
            }
        }

        /// <summary>
        /// シナリオを再開する
        /// </summary>
        public void Resume()
        {
            // Returns to the status before the pause, and restarts Julius at once when that status
            // is Speak.
            Debug.Log("Resume_bkStatus" + m_bkStatus);
            // シナリオを再開
            SetStatus(m_bkStatus);
            if (GetScenarioStatus() == Status.Speak)
            {
                // Juliusの発話受付を始める
                StartJulius();
            }
        }
        public void PushResume()
        {
            // Restores the status without starting Julius; StatusSpeakInit decides on the next
            // frame whether listening starts.
            Debug.Log("PushResume_bkStatus" + m_bkStatus);
            // シナリオを再開
            SetStatus(m_bkStatus);
        }

        // クイットを押した場合の処理
        public void QuitQuest()
        {
            // Runs release and retire as a coroutine on this manager.
            StartCoroutine(Quit());
        }

        private IEnumerator Quit()
        {
            // Resources are released before quest debug goes back to the debug scene or the retire
            // request is sent.
            yield return Release();

            //デバッグ
            if (PlayData.Instance.isQuestDebug)
            {
                SceneChanger.LoadScene(SceneChanger.Scene.Debug, SceneChanger.TransType.Base);
            }
            else
            {
                StartCoroutine(Retire());
            }
        }

        private IEnumerator Retire()
        {
            // 問題リタイル処理実行
            // 退場のパートはチョイス時に更新しているので、巻き戻す
            m_retire.retirePart = GetSpeakPart();
            // The retired part is the 1-based part from GetSpeakPart.
            yield return RetireConnect(m_retire);
        }

        /// <summary>
        /// リタイア通信処理
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected virtual IEnumerator RetireConnect(RetireRequest request)
        {
            // 組織
            if (PlayData.Instance.isOrganization)
            {
                // Organization play sends no retire request; it sets the page-top flags and, for
                // practice or variation content, restores the content id before going home.
                yield return null;
                PlayData.Instance.isPageTop = PlayData.Category.Non;
                PlayData.Instance.isPageTopORG = true;
                if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE)
                {
                    // 元のコンテンツIDに戻す
                    WebApiManager.OrganizationLessonListResponse.ContentList content = PlayData.Instance.isOrganizationLessonLists.contens.FirstOrDefault(x => x.exContents == PlayData.Instance.PlayGameInfo.smallItem.id);
                    if (content != null)
                    {
                        PlayData.Instance.PlayGameInfo.smallItem.id = content.contentID;
                    }
                }
                else if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION)
                {
                    // バリエーション内から元のコンテンツIDを探す
                    WebApiManager.OrganizationLessonListResponse.VariationContentList variation = PlayData.Instance.isOrganizationLessonLists.contens
                        .Where(x => x.contentCase == 621)
                        .SelectMany(x => x.variationContentLists)
                        .FirstOrDefault(x => x.exContents == PlayData.Instance.PlayGameInfo.smallItem.id);
                    if (variation != null)
                    {
                        PlayData.Instance.PlayGameInfo.smallItem.id = variation.contentID;
                    }
                }
                SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
            }
            // 通常
            else
            {
                if (PlayData.Instance.SelectedRolePlayType == PlayData.RolePlayType.SpeakingCheck)
                {
                    // SpeakingCheck retires are sent with lpt set to 1.
                    request.lpt = 1;
                }
                // ロールプレイリタイアAPI
                yield return isRolePlayApiData.RoleplayRetire(request);
                // 成功
                if (isRolePlayApiData.isSuccess)
                {
                    // On success the home page opens on the played category; on failure the scene
                    // stays.
                    PlayData.Instance.isPageTop = PlayData.Instance.PlayGameInfo.category;
                    SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
                }
            }
        }

        #region 開発用

        /// <summary>
        /// 開発デバッグボタンでのRead・LT解答
        /// </summary>
        /// <param name="isCorrect"></param>
        private void DebugAnswer(bool isCorrect)
        {
            // Debug answer buttons act only while the player is expected to speak.
            if (GetScenarioStatus() != Status.Speak)
            {
                Debug.Log("〇✕ボタンが押されたが解答可能状態でない");
                return;
            }

            // 100Pの正解リスト取得
            foreach (ScenarioDetails detail in GetChoiceList())
            {
                Debug.Log("選択肢表示 01: " + detail.JuliusText + " / " + detail.Point);
            }

            // If any choice is worth 100 points, the first choice worth 100 (correct) or 0
            // (incorrect) is used, so an incorrect press needs a 0-point choice to exist.
            if (GetChoiceList().Where(x => x.Point == 100).ToList().Count > 0)
            {
                // 解答リストに入れて…
                List<ScenarioDetails> tmpDetails = GetChoiceList().Where(x => x.Point == (isCorrect ? 100 : 0)).ToList();
                if (isCorrect)
                {
                    // A correct debug answer also raises the count of maximum-point answers.
                    PlayData.Instance.MaxPointCount += 1;
                    Debug.Log("正解したことにする: " + PlayData.Instance.MaxPointCount);
                }
                else
                {
                    Debug.Log("不正解したことにする");
                }
                int num = UnityEngine.Random.Range(0, tmpDetails.Count);
                // num is set to 0 here, so the first matching choice is used.
                num = 0;
                Debug.Log("該当選択肢の得点: " + tmpDetails[num].Point);
                int[] tmpPoints = { tmpDetails[num].Point };

                // The chosen points are recorded in the game result before the quest result is
                // set.
                PlayData.Instance.GameResult.answerList.Add(tmpPoints);
                // 選択した選択肢を記憶
                SetJuliusChoice(tmpDetails[num]);
                Debug.Log(tmpDetails[num].JuliusText + " / " + tmpDetails[num].Point + " を選択");

                // リザルトに反映用データ更新
                PlayData.Instance.SetQuestResult(GetResultPronunciation(), GetResultImpression(), GetResultFluency(), tmpDetails[num].Point);
            }
            else
            {
                // 問題として扱わずにスルーするが、候補内からランダムで1つ選択する
                Debug.Log("問題として扱わずにスルーするが、候補内からランダムで1つ選択する");
                int num = UnityEngine.Random.Range(0, GetChoiceList().Count);

                // With no 100-point choice, element 1 of the choice list is selected, so at least
                // two choices must exist.
                SetJuliusChoice(GetChoiceList()[1]);
                Debug.Log(GetChoiceList()[1].JuliusText + " / " + GetChoiceList()[1].Point + " を選択");
            }

            // Julius is exited so the debug answer replaces any real recognition in progress.
            JuliusManager.Instance.Exit();
        }

        // スキップを押した場合の処理
        public IEnumerator Skip()
        {
            // Stops Julius first, so skipping cannot leave recognition running.
            Debug.Log("スキップ押下: Skip()");
            yield return StartCoroutine(StopJulius());
            ScenarioSkip();
        }
        public void ScenarioSkip()
        {
            // Skips only from Speak or Stop; either way the controller's click lock is released at
            // the end.
            Debug.Log("スキップ押下: ScenarioSkip(): " + GetScenarioStatus());
            if (GetScenarioStatus() != Status.End)
            {
                if (GetScenarioStatus() == Status.Speak || GetScenarioStatus() == Status.Stop)
                {
                    Debug.Log("スキップ");

                    // Records the 1-based skipped part, sets both skip flags that end the waiting
                    // loops, returns to Play and closes the popup.
                    PlayData.Instance.SkipPart = GetSpeakPart();
                    isSkip = true;
                    isPartSkip = true;
                    ReStartScenario();
                    PopupManager.ReleasePopupM();
                }
            }
            m_scenarioCtrl.IsClick = false;
            Debug.Log("2度押しロック: " + m_scenarioCtrl.IsClick);
        }

        #endregion 開発用

        public bool IsPopupExist()
        {
            // True while any popup is open or a resource named "root_quest_conv_log_layout_root"
            // exists.
            return (PopupManager.IsExistPopUp() || ResourceAccessor.Exist("root_quest_conv_log_layout_root"));
        }
        #endregion スキップ・ポーズ

        #region デバッグ

        #region 評点エディットボタン

        /// <summary>
        /// 判定評価調整用、デバッグボタン生成
        /// </summary>
        public void DebugScoreEditButton()
        {
            // In evaluation-edit mode, except OPPT, adds a button that opens the DebugScore panel
            // and sets all three debug scores to 100.
            if (PlayData.Instance.isDebugEvalEdit)
            {
                if (PlayData.Instance.SelectedRolePlayType != PlayData.RolePlayType.OPPT)
                {
                    // Scoreボタン生成
                    RectTransform scoreButton = InterfaceButton.Make("ScenarioDebugButton", InterfaceRectTransformType.UpperLeft, new Vector2(50, -150), new Vector2(100, 100), "Score\nEdit");
                    scoreButton.SetParent(GameObject.Find("uGuiCanvas/Main/LetterBox").transform, false);
                    scoreButton.SetAsLastSibling();
                    scoreButton.gameObject.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        GameObject.Instantiate((GameObject)Resources.Load("Debug/Prefabs/DebugScore")).SetParent(GameObject.Find("uGuiCanvas"), false);
                    });
                    scoreButton.gameObject.AddComponent<CanvasGroup>().alpha = 0.5f;

                    // 評点の初期値は100にしておく
                    PlayData.Instance.DebugPronunciation = 100;
                    PlayData.Instance.DebugImpression = 100;
                    PlayData.Instance.DebugFluency = 100;
                }
            }
        }

        #endregion 評点エディットボタン

        /// <summary>
        /// デバッグウィンドウの表示
        /// </summary>
        /// <param name="message"></param>
        public void ShowDebugLog(string message)
        {
            // Only in debug builds; the first call builds a banner at the top of Main, and later
            // calls just replace its text.
            if (PlayData.Instance.isDebugBuild)
            {
                if (GameObject.Find("uGuiCanvas/Main/DebugWindow") == null)
                {
                    // 初回の処理
                    Image imageComponent = new GameObject("DebugWindow").AddComponent<Image>();
                    imageComponent.transform.SetParent(GameObject.Find("uGuiCanvas/Main").transform, false);
                    imageComponent.color = new Color(0, 0, 128, 0.5f);
                    RectTransform imageRect = imageComponent.GetComponent<RectTransform>();
                    imageRect.anchorMin = new Vector2(0, 1);
                    imageRect.anchorMax = new Vector2(1, 1);
                    imageRect.pivot = new Vector2(0.5f, 0.5f);
                    imageRect.sizeDelta = new Vector2(0, 50);
                    imageComponent.transform.localPosition = new Vector3(0, 437, 0);

                    Text text = new GameObject("debugLog").AddComponent<Text>();
                    text.transform.SetParent(imageComponent.transform, false);
                    text.color = new Color(255, 255, 255, 1);
                    text.font = Resources.Load<Font>("Font/FOT-UDKakugo/FOT-UDKakugo_SmallPr6-R");
                    text.fontSize = 20;
                    text.lineSpacing = 0.7f;
                    text.text = "- notice -\n" + message;
                    RectTransform textRect = text.GetComponent<RectTransform>();
                    textRect.anchorMin = new Vector2(0, 0);
                    textRect.anchorMax = new Vector2(1, 1);
                    textRect.pivot = new Vector2(0.5f, 0.5f);
                    textRect.sizeDelta = new Vector2(0, 0);
                }
                else
                {
                    // 2回目以降の処理
                    GameObject.Find("uGuiCanvas/Main/DebugWindow").GetComponentInChildren<Text>().text = "- notice -\n" + message;
                }
                Debug.Log(message);
            }
        }

        /// <summary>
        /// デバッグウィンドウの解除
        /// </summary>
        protected void ReleaseDebugLog()
        {
            // Destroys the debug banner if one exists, in debug builds only.
            if (PlayData.Instance.isDebugBuild)
            {
                var obj = GameObject.Find("uGuiCanvas/Main/DebugWindow");
                if (obj != null)
                {
                    Destroy(obj.gameObject);
                    obj = null;
                }
            }
        }
        #endregion デバッグ

        /// <summary>
        /// Maps a play-character id to the model name used for lookups; unknown ids give an empty
        /// string.
        /// </summary>
        public string SetPlayCharName(int charID)
        {
            switch (charID)
            {
                case (int)PlayData.PlayCharName.Alicia:
                    return "Alicia";

                case (int)PlayData.PlayCharName.Emmy:
                    return "Emmy";

                case (int)PlayData.PlayCharName.Ralph:
                    return "Ralph";

                case (int)PlayData.PlayCharName.Lindsey:
                    return "Lindsey";

                case (int)PlayData.PlayCharName.Daniel:
                    return "Daniel";

                case (int)PlayData.PlayCharName.AliciaUniform:
                    return "AliciaUniform";

                case (int)PlayData.PlayCharName.LindseyCasual:
                    return "LindseyCasual";

                case (int)PlayData.PlayCharName.Ted:
                    return "Ted";

                case (int)PlayData.PlayCharName.EmmyTeacher:
                    return "EmmyTeacher";

                case (int)PlayData.PlayCharName.AliciaSuit:
                    return "AliciaSuit";

                case (int)PlayData.PlayCharName.EmmyScarf:
                    return "EmmyScarf";

                case (int)PlayData.PlayCharName.AliciaScarf:
                    return "AliciaScarf";

                case (int)PlayData.PlayCharName.John:
                    return "John";

                case (int)PlayData.PlayCharName.Geppetto:
                    return "Geppetto";

                default:
                    return "";
            }
        }
    }
}
