/*
 * Runs a timed picture-choice vocabulary quiz as a state machine held inside one MonoBehaviour.
 * Start loads question data through a runtime-added data manager, builds the answer buttons,
 * copies and optionally shuffles the questions, seeds one result record per question in PlayData,
 * then enters Wait. Update forwards each frame to the current state; ChangeState runs StateOut on
 * the old state and StateIn on the new one. A round goes Wait, Question, Main, Answer, then
 * Question again or Finish, with Pause and Retry entered from Main. Finish sends results through
 * MiniGameApiData and loads a result scene, with the organization flag choosing endpoints and
 * scenes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Project.Common;
using UnityEngine.UI;
using System;
using RalriTia.OpenJTalk;
using Project.Home;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using ToolSystem;

namespace Project.VocabularyPictureGame {

    using VocabularyPictureGameState = VocabularyPictureGameButtonController.VocabularyPictureGameStateBase;

    /// <summary>
    /// Vocabulary ゲームコントローラ
    /// @note プレファブノード
    /// </summary>
    public class VocabularyPictureGameButtonController : PrefabObjectBase {

        /// <summary>
        /// Null until Start enters Wait, and the State property reports None until then.
        /// ChangeState reads currentState.State for Pause, Answer and Retry requests, so those
        /// requests must only arrive after the first state has been entered.
        /// </summary>
        VocabularyPictureGameState currentState = null;

        /// <summary>
        /// 残り時間ゲージ
        /// </summary>
        [SerializeField]
        TimerScript TimeGauge;

        /// <summary>
        /// Number of answer buttons built in Start. Each is first placed with carutaPositions4[i],
        /// so the value must not exceed the four entries of that array.
        /// </summary>
        [SerializeField]
        private int maxAnswerCount = 4;

        /// <summary>
        /// Combo banner: shown once ComboCount reaches 2 after a correct answer, hidden again on
        /// any miss or time-out.
        /// </summary>
        [SerializeField]
        private GameObject ConsecutiveCorrect = default;    //連続正解

        [SerializeField]
        private Text ConsecutiveCorrectText = default;

        /// <summary>
        /// Wired to PauseButton_OnClick in Start. Wait turns it off, Main turns it back on, and
        /// Pause turns it off while its popup is open.
        /// </summary>
        [SerializeField]
        private Button PauseButton = default;               //ポーズボタン

        /// <summary>
        /// Both font views are only switched off in Start.
        /// </summary>
        [SerializeField]
        private ToolSystem.Gfx.UguiInfoComponent timesUpFnt = default;

        [SerializeField]
        private ToolSystem.Gfx.UguiInfoComponent gameOverFnt = default;

        /// <summary>
        /// Shows the question string, or "SOUND ONLY" when the current question has no text; Main
        /// enables it.
        /// </summary>
        [SerializeField]
        private Text wordText = default;

        /// <summary>
        /// Its click is bound to RetryButton_OnClick, so pressing it replays the current question
        /// through the Retry state. It is disabled at Start and at the start of each Question and
        /// Retry, and enabled again once the question is set up.
        /// </summary>
        [SerializeField]
        private SoundButtonScript SoundButton = default;

        /// <summary>
        /// Filled once in Start as "/" plus the question count and "問"; never updated afterwards.
        /// </summary>
        [SerializeField]
        private Text questionTotalNumber = default;

        /// <summary>
        /// Holds the 1-based number of the question on screen. Question state parses this text as
        /// an integer and adds one, so it must always contain digits; Start sets "0".
        /// </summary>
        [SerializeField]
        private Text questionCurrentNumber = default;

        /// <summary>
        /// Parent of the instantiated answer buttons.
        /// </summary>
        [SerializeField]
        private RectTransform AnswerCanvas = default;

        /// <summary>
        /// Raised to the top and shown only for a correct answer in the fastest time tier; hidden
        /// after the correct-answer animation.
        /// </summary>
        [SerializeField]
        private RawImage ExcellentImage = default;

        /// <summary>
        /// Added in Start; used for the retire call on pause-quit and the end call in EndConnect,
        /// whose isSuccess decides whether the result scene is loaded.
        /// </summary>
        private MiniGameApiData isMiniGameApiData;
        /// <summary>
        /// Added as a component in Start. Its Init result decides whether the game starts; it then
        /// supplies questions, scoring and time parameters, button texts, word info and question
        /// voice.
        /// </summary>
        private VocabularyPictureDataManager _vocabularyPictureDataManager;
        /// <summary>
        /// Only RemoveFilter destroys it. When it is non-null, entering Pause removes it and
        /// returns straight to Main.
        /// </summary>
        private GameObject m_blackFilter;
        /// <summary>
        /// UpdateScore stops this coroutine and clears the handle whenever a score is added.
        /// </summary>
        private Coroutine updateScoreCoroutine;
        /// <summary>
        /// Transparent full-screen image that swallows taps while active. Created once by
        /// CreateClearFilter; SetInputActive(false) shows it and SetInputActive(true) hides it.
        /// </summary>
        private GameObject InputBlocker;
        /// <summary>
        /// One entry per instantiated button, in creation order. CorrectIndex and isTapCarutaCount
        /// are indexes into this list, and the first SelectQuestion.isSelect entries are the
        /// visible choices.
        /// </summary>
        public List<VocabularyPictureCarutaData> isCarutas = new List<VocabularyPictureCarutaData>();

        /// <summary>
        /// ボタン座標 2択
        /// </summary>
        private Vector2[] carutaPositions2 = new Vector2[] { new Vector2(180, -245), new Vector2(550, -245)};
        /// <summary>
        /// ボタン座標 3択
        /// </summary>
        private Vector2[] carutaPositions3 = new Vector2[] { new Vector2(365, -120), new Vector2(180, -370), new Vector2(550, -370) };
        /// <summary>
        /// ボタン座標 4択
        /// </summary>
        private Vector2[] carutaPositions4 = new Vector2[] { new Vector2(180, -120), new Vector2(550, -120), new Vector2(180, -370), new Vector2(550, -370) };

        /// <summary>
        /// ポーズ＆リタイアシーケンス処理
        /// </summary>
        /// <returns></returns>
		private IEnumerator PauseRetireConnect()
        {
            // Organization play skips the retire request and returns Home to the organization top
            // page. Otherwise the retire request for the current small item is awaited, and Home
            // is loaded on the game's category page.
            if (PlayData.Instance.isOrganization) {
                Release();
                PlayData.Instance.isPageTopORG = true;
                SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
            } else {
                // The scene change waits for this request to finish but does not check its result.
                yield return isMiniGameApiData.MiniGameRetire(PlayData.Instance.PlayGameInfo.smallItem.id);
                Release();
                PlayData.Instance.isPageTop = PlayData.Instance.PlayGameInfo.category;
                SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
            }
        }

        /// <summary>
        /// リトライボタン：クリック処理
        /// </summary>
        public void RetryButton_OnClick()
        {
            // isTap is true from a button tap until the Answer coroutine finishes, so replay
            // requests are ignored while an answer is being judged. ChangeState also refuses Retry
            // unless the state is Main or Pause.
            if (!isTap)
            {
                Debug.Log("Vocabulary: RetryButton_OnClick(): ステート: " + VocabularyPictureGameState.GameState.Retry.ToString());
                ChangeState(VocabularyPictureGameState.GameState.Retry);
            }
        }

        /// <summary>
        /// 現在の状態取得
        /// </summary>
        public VocabularyPictureGameState.GameState State
        {
            get
            {
                // Before Start enters Wait, and in the data-failure path where no state is ever
                // entered.
                if (currentState == null)
                {
                    return VocabularyPictureGameState.GameState.None;
                }
                return currentState.State;
            }
        }

        /// <summary>
        /// 状態遷移
        /// </summary>
        void ChangeState(VocabularyPictureGameState.GameState newState)
        {
            // Stays null when a guarded transition is refused, and then nothing changes: the old
            // state keeps running and gets no StateOut. carutaTap relies on this by checking State
            // again after the call.
            VocabularyPictureGameState newStateClass = null;

            switch (newState)
            {
                case VocabularyPictureGameState.GameState.Wait:
                    newStateClass = new WaitVocabularyPictureGameState(this);
                    break;
                case VocabularyPictureGameState.GameState.Pause:
                    // Pause is accepted from Main or Pause. Pause to Pause builds a fresh Pause
                    // state, which opens the popup again.
                    if (currentState.State == VocabularyPictureGameState.GameState.Main ||
                        currentState.State == VocabularyPictureGameState.GameState.Pause)
                    {
                        newStateClass = new PauseVocabularyPictureGameState(this);
                    }
                    break;
                case VocabularyPictureGameState.GameState.Question:
                    newStateClass = new QuestionVocabularyPictureGameState(this);
                    break;
                case VocabularyPictureGameState.GameState.Main:
                    newStateClass = new MainVocabularyPictureGameState(this);
                    break;
                case VocabularyPictureGameState.GameState.Answer:
                    // Answer is accepted only from Main. When both Main's own elapsed-time check
                    // and the gauge's end event ask for Answer, the second request finds Answer
                    // already current and is dropped.
                    if (currentState.State == VocabularyPictureGameState.GameState.Main)
                    {
                        newStateClass = new AnswerVocabularyPictureGameState(this);
                    }
                    break;
                case VocabularyPictureGameState.GameState.Finish:
                    newStateClass = new FinishVocabularyPictureGameState(this);
                    break;
                case VocabularyPictureGameState.GameState.Retry:
                    // Replay is allowed while answering (Main) or from the pause popup. During
                    // Question, Answer or Finish the sound button does nothing.
                    if (currentState.State == VocabularyPictureGameState.GameState.Main ||
                        currentState.State == VocabularyPictureGameState.GameState.Pause)
                    {
                        newStateClass = new RetryVocabularyPictureGameState(this);
                    }
                    break;
            }

            // StateOut of the old state runs before the swap, and StateIn of the new state runs
            // after currentState is assigned. Several StateIn methods start coroutines that call
            // ChangeState again later, and Pause's StateIn can call it at once. Any such nested
            // call therefore sees the new state as current.
            if (newStateClass != null)
            {
                if (currentState != null)
                {
                    currentState.StateOut();
                }
                currentState = newStateClass;
                currentState.StateIn();
            }
        }

            /// <summary>
            /// Backing field for isPlayVoice. Question state sets it to true in each of its
            /// branches.
            /// </summary>
            private bool m_isPlayVoice = false;
            /// <summary>
            /// サウンドボタン(セットのみ実施する)
            /// </summary>
                public bool isPlayVoice {
                    get { return m_isPlayVoice; }
                    set { m_isPlayVoice = value; }
                }
        /// <summary>
        /// 制限時間
        /// </summary>
        public int limitTime;
        /// <summary>
        /// 経過時間
        /// </summary>
        private float elapsedTime;
        /// <summary>
        /// トータルスコア
        /// </summary>
        public int totalScore;
        /// <summary>
        /// スコア
        /// </summary>
        public int score = 0;
        /// <summary>
        /// 最大連続正解数
        /// </summary>
        public int MaxComboCount = 0;
        /// <summary>
        /// 瞬間正解点数
        /// </summary>
        public int lighningScore = 0;
        /// <summary>
        /// 瞬間正解回数
        /// </summary>
        public int lighningCount = 0;
        /// <summary>
        /// もっと瞬間正解回数
        /// </summary>
        public int lighningCount2 = 0;

        /// <summary>
        /// 回答時間
        /// </summary>
        public float answerTime = 0;

        /// <summary>
        /// 正解ボタンのIndex
        /// </summary>
        public int CorrectIndex;

        /// <summary>
        /// 押したままだと、オブジェクト創られる問題用フラグ
        /// </summary>
        public bool isTap;


        /// <summary>
        /// Copy of the data manager's questions, shuffled in Start when allowed. Entry i matches
        /// GameResult.orgPlayError[i], and CurrentQuestionCount is the index of the question being
        /// played.
        /// </summary>
        public List<Question> QuestionList;
        /// <summary>
        /// Added in Start and passed to PlayQuestionVoice; its isPlaying flag is polled to wait for
        /// playback to begin.
        /// </summary>
        public AudioSource audioSource;

            /// <summary>
            /// Debug builds only: adds a half-transparent button labelled as an answer at the upper
            /// left. While in Main it calls carutaTap(0), exactly like pressing the first answer
            /// slot, whatever CorrectIndex is.
            /// </summary>
            private void SetDebug() {
                RectTransform debugObject = InterfaceButton.Make ("answer", InterfaceRectTransformType.UpperLeft, new Vector2 (50, -150), new Vector2 (100f, 100f), "正解");
                debugObject.SetParent (transform, false);

                debugObject.GetComponentInChildren<Image> ().color = new Color (1f, 1f, 1f, 0.5f);
                debugObject.gameObject.GetComponent<Button> ().onClick.AddListener (
                    () => {
                        if (currentState.State == VocabularyPictureGameState.GameState.Main)
                        {
                            carutaTap (0);
                        }
                    });
            }

        /// <summary>
        /// Order matters here: the result is cleared before records are added, the input blocker
        /// exists before the first state, and Wait is entered only after buttons, questions and
        /// result records are ready.
        /// </summary>
        void Start() {
            /**
             * データ取得
             */
            PlayData.Instance.GameResultClear ();

            // Init's result gates everything that reads question data. On failure, listeners and
            // UI defaults are still set, then an error popup is scheduled and Start returns before
            // any button or state exists.
            _vocabularyPictureDataManager = transform.gameObject.AddComponent<VocabularyPictureDataManager> ();
            bool isResult = _vocabularyPictureDataManager.Init();

            if (isResult)
            {
                // Stores the pass mark taken from isPercent, truncated to an int by the cast.
                PlayData.Instance.GameResult.Noruma = (int)_vocabularyPictureDataManager.isQuestionParameter.isPercent;
            }

            /**
             * 記録保存開始
             */
            if (PlayData.Instance.isDebugBuild)
            {
                PlayData.Instance.statistics = new Statistics();
                PlayData.Instance.statisticsList = new List<Statistics>();
            }

            // Pause and replay listeners are attached before any state exists. Both requests are
            // refused by ChangeState unless the state allows them.
            PauseButton.onClick.AddListener(PauseButton_OnClick);
            isMiniGameApiData = gameObject.AddComponent<MiniGameApiData>();

            // The sound button replays the question rather than playing audio directly; it starts
            // disabled until the first question is set up.
            SoundButton.AddClickEvent(RetryButton_OnClick);
            SoundButton.SetEnable(false);

            if (isResult)
            {
                // limitTime is the cast value of isTime, while the gauge receives isTime
                // unchanged. If isTime carries a fraction the two differ: 10.5 gives limitTime 10,
                // so Main's own counter times out before the gauge does.
                this.limitTime = (int)_vocabularyPictureDataManager.isQuestionParameter.isTime;
                TimeGauge.SetTime = _vocabularyPictureDataManager.isQuestionParameter.isTime;
                // The gauge stays paused until Main starts it.
                TimeGauge.Pause ();
            }

            timesUpFnt.View.enabled = false;
            gameOverFnt.View.enabled = false;

            audioSource = gameObject.AddComponent<AudioSource>();

            wordText.text = "";
            wordText.lineSpacing = 0.9f;

            SetFontStatus();

            AverageTimeSet(0.0f);
            TotalTimeTimeSet(0.0f);
            if (isResult) {
                // Total shown as "/" + count + "問"; with 12 questions this reads "/12問".
                questionTotalNumber.text = "/" + _vocabularyPictureDataManager.isQuestions.Count.ToString() + "問";
            }


            questionCurrentNumber.text = "0";

            // Data failure path: EndPopup shows an error after one second and leads back Home.
            // QuestionList stays unset and no state is entered, so Update does nothing.
            if (!isResult) {
                StartCoroutine (EndPopup ());
                return;
            }

            /**
             * ゲーム開始：かるた生成・初期化
             */
            UnityEngine.Object resource = UnityEngine.Resources.Load<UnityEngine.UI.Button>("Prefabs/150_LightningGame/VocabularyPictureButton");
            // Every button is created up front, hidden and placed with the four-choice layout.
            // CoResetField later picks the layout and visibility for each question's choice count.
            for (int i = 0; i < maxAnswerCount; ++i)
            {
                UnityEngine.UI.Button instance = UnityEngine.Object.Instantiate(resource, AnswerCanvas) as UnityEngine.UI.Button;
                instance.transform.SetParent(AnswerCanvas, false);
                instance.gameObject.SetActive(false);

                //かるたデータ初期化
                VocabularyPictureCarutaData vocabularyDictationCarutaData = instance.gameObject.GetComponent<VocabularyPictureCarutaData>();
                vocabularyDictationCarutaData.Init();
                // Gives each button a reference back to this controller.
                vocabularyDictationCarutaData.context = this;
                vocabularyDictationCarutaData.SetPosition(carutaPositions4[i]);
                isCarutas.Add(vocabularyDictationCarutaData);
            }

            QuestionList = new List<Question>(_vocabularyPictureDataManager.isQuestions);
            // Shuffles only when the debug fixed-order flag is off and the question parameter's
            // shuffle value is non-zero. The two log lines report the same condition.
            if (!PlayData.Instance.isQuestRandomDebug && _vocabularyPictureDataManager.isQuestionParameter.isQuestionShuffle != 0)
            {
                QuestionList.Shuffle();
                Debug.Log("問題をシャッフル");
            }
            Debug.Log("出題順デバッグフラグ: " + PlayData.Instance.isQuestRandomDebug.ToString() + ", シャッフルフラグ: " + _vocabularyPictureDataManager.isQuestionParameter.isQuestionShuffle.ToString());
            Debug.Log("瞬間タッチ: データシャッフル" + ((!PlayData.Instance.isQuestRandomDebug && _vocabularyPictureDataManager.isQuestionParameter.isQuestionShuffle != 0) ? "有効" : "無効"));

            // Created before the first state because Answer activates InputBlocker directly, and
            // CoResetField toggles it through SetInputActive.
            CreateClearFilter();

            // One record per question, in play order, with a 1-based isNo. Records start as wrong
            // with time and realTime at the full limit. A time-out leaves these defaults, a wrong
            // tap changes only realTime and the answer fields, and a correct answer overwrites
            // both times with the gauge's elapsed time.
            for (int i = 0; i < QuestionList.Count; i++)
            {
                OrgPlayError orgPlayError = new OrgPlayError();

                orgPlayError.Id = QuestionList[i].isCorrect;
                orgPlayError.isString = QuestionList[i].isString;
                // Falls back to the voice text when the question has no display string, so
                // sound-only questions still carry a readable label in results.
                if (string.IsNullOrEmpty(orgPlayError.isString)) {
                    orgPlayError.isString = QuestionList[i].isVoiceText;
                }
                orgPlayError.answerEn = _vocabularyPictureDataManager.GetCarutaText (QuestionList [i].isCorrect);
                orgPlayError.answerJp = "";
                orgPlayError.errorEn = "";
                orgPlayError.errorJp = "";
                orgPlayError.crrect = false;
                orgPlayError.time = _vocabularyPictureDataManager.isQuestionParameter.isTime;
                orgPlayError.realTime = _vocabularyPictureDataManager.isQuestionParameter.isTime;
                orgPlayError.isNo = i + 1;
                orgPlayError.VoiceText = QuestionList[i].isVoiceText;
                orgPlayError.lightningIsNo = QuestionList[i].IsNo;
                PlayData.Instance.GameResult.orgPlayError.Add(orgPlayError);
            }

            // The first transition. Wait then waits for the scene fade and moves on to Question.
            ChangeState(VocabularyPictureGameState.GameState.Wait);

            //デバッグ
            if (PlayData.Instance.isDebugBuild)
            {
                SetDebug();

                //AzureTTS利用状況表示ボタン
                PlayData.Instance.DebugAzureTTSLogButton(new Vector2(50, -250));
                //キャッシュ & ボイス削除ボタン
                PlayData.Instance.DebugVoiceLogButton(new Vector2(50, -350), new Vector2(0, -410));
                //ボイスキャッシュ削除ボタン
                PlayData.Instance.DebugVoiceCacheLogButton(new Vector2(150, -350));
            }
        }

        /// <summary>
        /// フォントの状態をセットする
        /// </summary>
        void SetFontStatus()
        {
        }

        /// <summary>
        /// After one second, shows a fixed message, or in debug builds the data manager's own
        /// errorMessage. Closing the popup releases popups and returns Home to the organization top
        /// or to the game's category page.
        /// </summary>
        private IEnumerator EndPopup() {
            yield return new WaitForSeconds (1.0f);
            string message = "データの取得に失敗しました。";
            if (PlayData.Instance.isDebugBuild)
            {
                message = _vocabularyPictureDataManager.errorMessage;
            }
            Debug.Log("エラーダイアログ表示" + (PlayData.Instance.isDebugBuild ? "(デバッグビルド): " : ": ") + message);
            PopupManager.ShowErrorPopup (
                message, 
                () => {
                    Release ();
                    if (PlayData.Instance.isOrganization) {
                        PlayData.Instance.isPageTopORG = true;
                    } else {
                        PlayData.Instance.isPageTop = PlayData.Instance.PlayGameInfo.category;
                    }
                    SceneChanger.LoadScene (SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
                });
        }

        /// <summary>
        /// 平均時間表示設定_仮
        /// </summary>
        public void AverageTimeSet(float inData)
        {
        }

        /// <summary>
        /// トータルタイム表示設定
        /// </summary>
        public void TotalTimeTimeSet(float inData)
        {
            // Scales the input to hundredths, so 12.34 gives 1234. Inputs of 10000 or more replace
            // the value with 99.99.
            float ifloat = (float)inData * (float)100;

            if (inData < 10000f)
            {
            }
            else
            {
                ifloat = ((float)99.99f);
            }
        }

        /// <summary>
        /// オブジェクト破棄
        /// </summary>
        public void ClearObject()
        {
            // Resets Main's own elapsed counter and the gauge, and hides every button. Question
            // state calls this before the next layout is built.
            elapsedTime = 0;
            TimeGauge.TimerReset();

            for (int i = 0; i < isCarutas.Count; i++)
            {
                isCarutas[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        ///字段のリセット
        /// </summary>
        private void ResetField()
        {
            // Starts the layout coroutine and returns at once. Input stays blocked until that
            // coroutine's second frame.
            StartCoroutine(CoResetField());
        }

        /// <summary>
        /// ReViewField
        /// </summary>
        private void ReViewField()
        {
            // Shows only the buttons whose isEnable is set, without changing layout or choices.
            // Main uses it on entry, and Retry uses it to bring back the same set it hid.
            for (int i = 0; i < isCarutas.Count; i++)
            {
                if (isCarutas[i].isEnable == true)
                {
                    isCarutas[i].gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// 字段のリセット
        /// </summary>
        private IEnumerator CoResetField()
        {
            // The layout follows the question's choice count. 2 and 3 use their own arrays, and
            // every other value, including 4, uses the four-slot layout.
            Vector2[] carutaPositions;
            switch (SelectQuestion.isSelect) {
                case 2:
                    carutaPositions = carutaPositions2;
                    break;
                case 3:
                    carutaPositions = carutaPositions3;
                    break;
                default:
                case 4:
                    carutaPositions = carutaPositions4;
                    break;
            }

            SetInputActive(false);
            // Random.Range with int bounds excludes the upper bound, so with isSelect 3 the
            // correct answer lands in slot 0, 1 or 2.
            CorrectIndex = UnityEngine.Random.Range(0, SelectQuestion.isSelect);

            // Shuffles a copy so the question's wrong-answer list is left untouched. Each
            // non-correct visible slot takes the next id from the front, so the list needs at
            // least isSelect−1 ids. Example: isSelect 4 with CorrectIndex 2 gives slots 0, 1 and 3
            // the first three shuffled ids.
            var tempIsIncorrectList = new List<int>(SelectQuestion.isIncorrect);
            tempIsIncorrectList.Shuffle();

            for (int i = 0; i < isCarutas.Count; i++)
            {
                if(i < SelectQuestion.isSelect)
                {   //表示数
                    int id = SelectQuestion.isCorrect;
                    if (CorrectIndex != i)
                    {
                        id = tempIsIncorrectList[0];
                        tempIsIncorrectList.RemoveAt(0);
                    }
                    isCarutas[i].questionText = _vocabularyPictureDataManager.GetCarutaText(id);
                    isCarutas[i].id = id;
                    isCarutas[i].isEnable = true;
                    // The picture is looked up by the question's IsNo and the word info's isId.
                    // The answer id is used directly as an index into isWordInfos.
                    isCarutas[i].answerImage.texture = DataManager.Instance.GetLightningGamePictureImage(SelectQuestion.IsNo, _vocabularyPictureDataManager.isWordInfos[isCarutas[i].id].isId);
                    isCarutas[i].answerImage.gameObject.SetActive(true);
                }
                else
                {   //非表示
                    isCarutas[i].isEnable = false;
                }
            }

            // A second pass places and shows the enabled slots with the chosen layout and hides
            // every slot at or past isSelect.
            for (int i = 0; i < maxAnswerCount; i++)
            {
                if ( i >= SelectQuestion.isSelect)
                {
                    isCarutas[i].gameObject.SetActive(false);
                }
                else
                {
                    if (isCarutas[i].isEnable == true)
                    {
                        isCarutas[i].SetPosition(carutaPositions[i]);
                        isCarutas[i].gameObject.SetActive(true);
                    }
                }
            }

            // Input stays blocked through the frame in which the buttons are laid out and is
            // released on the next one.
            yield return null;
            SetInputActive(true);

            yield break;
        }

        /// <summary>
        /// inCount is the tapped slot. All buttons are disabled first so no second tap is taken. If
        /// the move to Answer is refused because the state is not Main, isTap is cleared and the
        /// first isSelect buttons are enabled again. If Answer is already current, nothing is
        /// restored and the buttons stay off until Answer finishes.
        /// </summary>
        public void carutaTap(int inCount)
        {
            isTap = true;
            for (int i = 0; i < isCarutas.Count; i ++)
            {
                isCarutas[i].isEnable = false;
            }

            if (currentState.State != VocabularyPictureGameState.GameState.Answer)
            {
                PlayData.Instance.GameResult.orgPlayError[CurrentQuestionCount].isAnser = isCarutas[inCount].questionText;
                isTapCarutaCount = inCount;
                ChangeState(VocabularyPictureGameState.GameState.Answer);
                if (currentState.State != VocabularyPictureGameState.GameState.Answer)
                {
                    isTap = false;
                    for (int i = 0; i < SelectQuestion.isSelect; i++)
                    {
                        isCarutas[i].isEnable = true;
                    }
                }
            }
        }

        /// <summary>
        /// 破棄
        /// </summary>
        private void Release()
        {
            // Closes popups through PopupManager before each scene change away from the game.
            PopupManager.ReleasePopup();
            Debug.Log("ポップアップ破棄完了");
        }

        /// <summary>
        /// ゲーム終了シーケンス処理
        /// </summary>
        /// <returns></returns>
        private IEnumerator EndConnect() {
            // Organization play reports each question with its id, limit-based time in
            // milliseconds and a 1/0 correct count. For a miss whose realTime reaches the limit,
            // the answer text becomes the time-up text. Time-outs keep realTime at the full isTime
            // set in Start, so they match; wrong taps record the tap time and keep the tapped
            // text.
            if (PlayData.Instance.isOrganization) {
                int isMiss = 0;
                for (int i = 0; i < PlayData.Instance.GameResult.orgPlayError.Count; i++)
                {
                    OrgGame orgData = new OrgGame();
                    orgData.Id = PlayData.Instance.GameResult.orgPlayError[i].Id;
                    // The cast truncates to whole milliseconds: 3.4567 s gives 3456.
                    orgData.timeUp = (int)(PlayData.Instance.GameResult.orgPlayError[i].time * 1000);
                    int realTime = (int)(PlayData.Instance.GameResult.orgPlayError[i].realTime * 1000);
                    string awnser = PlayData.Instance.GameResult.orgPlayError[i].isAnser;
                    if (PlayData.Instance.GameResult.orgPlayError[i].crrect)
                    {
                        orgData.Count = 1;
                    }
                    else
                    {
                        orgData.Count = 0;

                        // Compared in milliseconds against limitTime. With limitTime 10, a
                        // realTime of 10.0 gives 10000, which counts as a time-up.
                        if (realTime >= this.limitTime * 1000) {
                            awnser = DefineText.ANSWER_TEXT_TIMEUP;
                        }
                        isMiss++;
                    }
                    PlayData.Instance.AddORGameInfo(orgData);
                    PlayData.Instance.AddORGameInfo2(PlayData.Instance.GameResult.orgPlayError[i].isNo, orgData.Count, orgData.timeUp, PlayData.Instance.GameResult.orgPlayError[i].isString, PlayData.Instance.GameResult.orgPlayError[i].answerEn, awnser);
                }
                float allTime = 0;
                for (int i = 0; i < PlayData.Instance.GameResult.orgPlayError.Count; i++)
                {
                    allTime += PlayData.Instance.GameResult.orgPlayError[i].time;
                    Debug.Log("Total " + allTime + ";" + i);
                }
                // 5 ms is added before truncation: a total of 12.3449 s becomes 12.3499 and is
                // reported as 12349.
                PlayData.Instance.AddMinigameTotalTime((int)((allTime + 0.005) * 1000));
                // The result values are stored and the scene changes only when the end request
                // reports success. Otherwise the coroutine ends here with the game scene still
                // loaded.
                yield return isMiniGameApiData.MiniGameEnd2ORG();
                if (isMiniGameApiData.isSuccess)
                {
                    /**
                     * リザルトへ送る値をプレイデータに保存
                     */
                    Release();

                    PlayData.Instance.MiniGameEnd.score = score;
                    PlayData.Instance.MiniGameEnd.totalScore = totalScore;
                    PlayData.Instance.MiniGameEnd.comboCount = MaxComboCount;
                    PlayData.Instance.MiniGameEnd.lighningScore = lighningScore;
                    PlayData.Instance.MiniGameEnd.lighningCount = lighningCount;
                    PlayData.Instance.MiniGameEnd.lighningCount2 = lighningCount2;
                    // The combo part is the total minus the time-scaled base and the lightning
                    // bonuses, floored at 0. Example: total 500, score 380, lightning 60 gives 60.
                    int _comboScore = totalScore - score - PlayData.Instance.MiniGameEnd.lighningScore;
                    if (_comboScore < 0) { _comboScore = 0; }
                    PlayData.Instance.MiniGameEnd.comboScore = _comboScore;

                    SceneChanger.LoadScene(SceneChanger.Scene.ResultORG, SceneChanger.TransType.Loading);
                }
            } else {
                // Regular play sends only the time and the correct count per question. The end
                // request carries totalScore, and success leads to the regular Result scene.
                for (int i = 0; i < PlayData.Instance.GameResult.orgPlayError.Count; i++)
                {
                    OrgGame orgData = new OrgGame();
                    orgData.timeUp = (int)(PlayData.Instance.GameResult.orgPlayError[i].time * 1000);
                    if (PlayData.Instance.GameResult.orgPlayError[i].crrect)
                    {
                        orgData.Count = 1;
                    }
                    else
                    {
                        orgData.Count = 0;
                    }
                    PlayData.Instance.AddGameInfo(orgData);
                }
                float allTime = 0;
                for (int i = 0; i < PlayData.Instance.GameResult.orgPlayError.Count; i++)
                {
                    allTime += PlayData.Instance.GameResult.orgPlayError[i].time;
                    Debug.Log("Total " + allTime + ";" + i);
                }
                PlayData.Instance.AddMinigameTotalTime((int)((allTime + 0.005) * 1000));
                yield return isMiniGameApiData.MiniGameEnd2 (totalScore);
                if (isMiniGameApiData.isSuccess) {
                    /**
                     * リザルトへ送る値をプレイデータに保存
                     */
                    Release ();

                    PlayData.Instance.MiniGameEnd.score = score;
                    PlayData.Instance.MiniGameEnd.totalScore = totalScore;
                    PlayData.Instance.MiniGameEnd.comboCount = MaxComboCount;
                    PlayData.Instance.MiniGameEnd.lighningScore = lighningScore;
                    PlayData.Instance.MiniGameEnd.lighningCount = lighningCount;
                    PlayData.Instance.MiniGameEnd.lighningCount2 = lighningCount2;
                    int _comboScore = totalScore - score - PlayData.Instance.MiniGameEnd.lighningScore;
                    if (_comboScore < 0) { _comboScore = 0; }
                    PlayData.Instance.MiniGameEnd.comboScore = _comboScore;

                    SceneChanger.LoadScene (SceneChanger.Scene.Result, SceneChanger.TransType.Loading);
                }
            }

            yield return null;
        }

        /// <summary>
        /// 入力ブロック用の透明な背景を作る
        /// </summary>
        private void CreateClearFilter()
        {
            // Built only once. An Image brings its own RectTransform; it is stretched to fill its
            // parent with zero offsets. Alpha 0 keeps it invisible while raycastTarget still
            // catches taps. It is then reparented under this controller without keeping world
            // position, and moved last so it sits above its siblings.
            if (InputBlocker == null) {
                InputBlocker = new GameObject ();
                InputBlocker.transform.SetParent (GameObject.Find ("uGuiCanvas").transform);
                InputBlocker.name = "InputBlocker";
                var image = InputBlocker.AddComponent<UnityEngine.UI.Image> ();
                image.color = new Color (0, 0, 0, 0);
                image.raycastTarget = true;
                RectTransform rectTransform = InputBlocker.GetComponent<RectTransform> ();
                rectTransform.anchorMin = Vector2.zero;
                rectTransform.anchorMax = Vector2.one;
                rectTransform.offsetMin = Vector2.zero;
                rectTransform.offsetMax = Vector2.zero;
                InputBlocker.transform.SetParent (transform, false);
                InputBlocker.transform.SetAsLastSibling ();
            }
        }

        /// <summary>
        /// 真っ黒な背景を消す
        /// </summary>
        private void RemoveFilter()
        {
            // Destroys the object and clears the field, so a second call does nothing.
            if (m_blackFilter != null)
            {
                Destroy(m_blackFilter.gameObject);
                m_blackFilter = null;
            }
        }

        /// <summary>
        /// ポーズボタンが押された
        /// </summary>
        public void PauseButton_OnClick()
        {
            // Refused by ChangeState unless the game is in Main or Pause.
            ChangeState(VocabularyPictureGameState.GameState.Pause);
        }
        
        public Text GetQuestionText()
        {
            return wordText;
        }

        /// <summary>
        /// Returns the current question's display string, or empty once CurrentQuestionCount has
        /// passed the last question. Callers treat empty as sound-only.
        /// </summary>
        public string GetQuestion()
        {
            string ret = string.Empty;
            if(QuestionList.Count > CurrentQuestionCount)
            {
                Debug.Log("isQuesconCount " + CurrentQuestionCount + ":" + QuestionList[CurrentQuestionCount].isString);
                ret = QuestionList[CurrentQuestionCount].isString;
            }

            return ret;
        }

        //-------------------------------------------------------------------------
        /// <summary>
        /// 連続正解数
        /// </summary>
        public int ComboCount;

        /// <summary>
        /// 問題の数。0からスタート
        /// </summary>
        public int CurrentQuestionCount;

        /// <summary>
        /// 正解数
        /// </summary>
        public int CorrectCount;

        /// <summary>
        /// ミス数
        /// </summary>
        public int isMissCount;

        /// <summary>
        /// 今回押したボタンIndex
        /// </summary>
        public int isTapCarutaCount;
        /// <summary>
        /// 選択している問題
        /// </summary>
        public Question SelectQuestion {
            // Falls back to the first question when the index has passed the end, for example
            // right after the last answer raises CurrentQuestionCount to the list size.
            get {
                if (QuestionList.Count > CurrentQuestionCount) {
                    return QuestionList [CurrentQuestionCount];
                }
                return QuestionList [0];
            }
        }

        /// <summary>
        /// 入力用オブジェクトの有効無効の切り替え処理
        /// </summary>
        public void SetInputActive(bool active)
        {
            // Inverted on purpose: true hides the blocker so taps reach the buttons, false shows
            // it. It does nothing before CreateClearFilter has run.
            if (InputBlocker == null) { return; }
            InputBlocker.SetActive(active == true ? false : true);
        }

        /// <summary>
        /// かるたをリセットする
        /// </summary>
        public void ResetCarutas()
        {
            // Answer calls this before choosing the next state, so every button is reset between
            // questions.
            foreach(var caruta in isCarutas)
            {
                caruta.Reset();
            }
        }

        /// <summary>
        /// Only Main does per-frame work. Pause, Retry and the others leave StateUpdate empty,
        /// which also freezes Main's elapsed counter while they are current.
        /// </summary>
        private void Update() 
        {
            if (null != currentState)
            {
                currentState.StateUpdate();
            }
        }

        /// <summary>
        /// [ステートクラス] Answer
        /// </summary>
        public class AnswerVocabularyPictureGameState : VocabularyPictureGameState
        {
            /// <summary>
            /// 
            /// </summary>
            public AnswerVocabularyPictureGameState(VocabularyPictureGameButtonController cxt) : base(cxt, GameState.Answer)
            {
            }

            /// <summary>
            /// ステートイン処理
            /// </summary>
            public override void StateIn()
            {

                // StartCoroutine runs CoStateIn at once up to its first yield. The blocker, the
                // reveal, the scoring and the gauge reads of the correct path all happen before
                // the gauge is paused on the next line.
                context.StartCoroutine(CoStateIn());
                context.TimeGauge.Pause();
                //不適切な音声停止
                VoiceManager.StopVoice();
            }

            /// <summary>
            /// ステートアウト処理
            /// </summary>
            public override void StateOut()
            {
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            public override void StateUpdate()
            {
            }

            /// <summary>
            /// CoYeildステートイン処理
            /// </summary>
            IEnumerator CoStateIn()
            {
                // イベント以外入力を受け付けないようにしておく
                context.InputBlocker.SetActive(true);
                // Runs in every branch, so the correct slot is revealed on time-outs and wrong
                // taps too.
                context.isCarutas[context.CorrectIndex].Success();

                // -1 is the time-out marker set by Main when its counter or the gauge runs out.
                if (context.isTapCarutaCount == -1)
                {
                    GameObject _animA = CreateAnswer(false) as GameObject;
                    yield return new WaitUntil(() => IsAnimEnd(_animA));
                    UnityEngine.Object.Destroy(_animA);
                    // Bounds check guards the record write in case CurrentQuestionCount has passed
                    // the records.
                    if (context.CurrentQuestionCount < PlayData.Instance.GameResult.orgPlayError.Count)
                    {
                        PlayData.Instance.GameResult.orgPlayError[context.CurrentQuestionCount].crrect = false;
                    }

                    // A time-out counts as a miss, breaks the combo, hides the banner and moves to
                    // the next question.
                    context.isMissCount += 1;
                    context.ComboCount = 0;
                    if (context.ConsecutiveCorrect.activeSelf)context.ConsecutiveCorrect.SetActive(false);
                    context.CurrentQuestionCount += 1;

                }
                else if (context.isTapCarutaCount == context.CorrectIndex)
                {
                    context.CorrectCount++;

                    int score = 0;

                    {
                        //基礎得点
                        int _score = context._vocabularyPictureDataManager.isParameter.isBasePoint;
                        //レベル補正
                        float timecol = 0.0f;
                        // The multiplier runs from 1 at the limit to 2 at zero, using Main's own
                        // counter. Example: isTime 10, elapsed 4 gives 1.6, and base 100 gives
                        // (int)(160 + 0.5) = 160. Adding 0.5 before truncation rounds halves up.
                        timecol = 1.0f + ((float)(context._vocabularyPictureDataManager.isQuestionParameter.isTime - context.elapsedTime) / (float)context._vocabularyPictureDataManager.isQuestionParameter.isTime);
                        //最終点数計算
                        _score = (int)(_score * timecol + 0.5f);

                        GameObject _animA = CreateAnswer(true) as GameObject;
                        VocabularyPictureGameEvalmarkController vocabularyDictationEvalmarkController = _animA.GetComponent<VocabularyPictureGameEvalmarkController>();

                        // Tiers use the gauge's elapsed time and are tested in order. Below
                        // isBaseTime2 earns BonusPoint2 and lighningCount2; else below isBaseTime
                        // earns BonusPoint and lighningCount; else no bonus. If isBaseTime2 is not
                        // below isBaseTime, the middle tier never applies.
                        if (context.TimeGauge.ElapsedTime < context._vocabularyPictureDataManager.isParameter.isBaseTime2)
                        {
                            context.ExcellentImage.transform.SetAsLastSibling();
                            context.ExcellentImage.enabled = true;

                            // The combo part is isComboBase times the correct answers in a row
                            // before this one. Example: ComboCount 2, ComboBase 10, BonusPoint2
                            // 50, base 160 gives 230. The zero branch equals the same formula with
                            // a combo of 0.
                            if (context.ComboCount == 0)
                            {
                                score = context._vocabularyPictureDataManager.isParameter.isBonusPoint2 + _score;
                            }
                            else
                            {
                                score = context._vocabularyPictureDataManager.isParameter.isBonusPoint2 + _score + context._vocabularyPictureDataManager.isParameter.isComboBase * context.ComboCount;
                            }

                            // Only the tier bonus, floored at 0, goes into lighningScore; the
                            // combo part does not.
                            int _lighningScore = context._vocabularyPictureDataManager.isParameter.isBonusPoint2;
                            if (_lighningScore < 0)
                            {
                                _lighningScore = 0;
                            }
                            context.lighningScore += _lighningScore;
                            context.lighningCount2++;

                            Debug.Log("スコアログ 問題 " + context.CurrentQuestionCount + " コンボ回数 " + (context.ComboCount-1) + " タッチ時間 " + context.TimeGauge.ElapsedTime + " 瞬間タッチ２  タイム補正値 " + timecol + " ベース点数 " + _score + " コンボ点数 " + ((context._vocabularyPictureDataManager.isParameter.isComboBase * context.ComboCount)) + " ボーナス点 " + context._vocabularyPictureDataManager.isParameter.isBonusPoint2 + " 総合点数 " + score);

                        }
                        else if (context.TimeGauge.ElapsedTime < context._vocabularyPictureDataManager.isParameter.isBaseTime)
                        {
                            if (context.ComboCount == 0)
                            {
                                score = context._vocabularyPictureDataManager.isParameter.isBonusPoint + _score;
                            }
                            else
                            {
                                score = context._vocabularyPictureDataManager.isParameter.isBonusPoint + _score + context._vocabularyPictureDataManager.isParameter.isComboBase * context.ComboCount;
                            }

                            int _lighningScore = context._vocabularyPictureDataManager.isParameter.isBonusPoint;
                            if (_lighningScore < 0)
                            {
                                _lighningScore = 0;
                            }
                            context.lighningScore += _lighningScore;
                            context.lighningCount++;

                            Debug.Log("スコアログ 問題 " + context.CurrentQuestionCount + " コンボ回数 " + (context.ComboCount - 1) + " タッチ時間 " + context.TimeGauge.ElapsedTime + " 瞬間タッチ  タイム補正値 " + timecol + " ベース点数 " + _score + " コンボ点数 " + ((context._vocabularyPictureDataManager.isParameter.isComboBase * context.ComboCount)) + " ボーナス点 " + context._vocabularyPictureDataManager.isParameter.isBonusPoint + " 総合点数 " + score);
                        }
                        else
                        {
                            if (context.ComboCount == 0)
                            {
                                score = _score;
                            }
                            else
                            {
                                score = _score + context._vocabularyPictureDataManager.isParameter.isComboBase * context.ComboCount;
                            }

                            Debug.Log("スコアログ 問題 " + context.CurrentQuestionCount + " コンボ回数 " + (context.ComboCount - 1) + " タッチ時間 " + context.TimeGauge.ElapsedTime + " 通常タッチ  タイム補正値 " + timecol + " ベース点数 " + _score + " コンボ点数 " + ((context._vocabularyPictureDataManager.isParameter.isComboBase * context.ComboCount)) + " 総合点数 " + score);
                        }

                        // Only the time-scaled base goes into score; the local score with the tier
                        // bonus and combo part is added to totalScore.
                        context.score += _score;
                        // The tier bonus and combo part reach only totalScore through this call.
                        UpdateScore(score);

                            // Waits until the correct animation has played through before it is
                            // destroyed.
                            yield return new WaitUntil(() => IsAnimEnd(_animA));
                        UnityEngine.Object.Destroy(_animA);
                    }
                  
                    // Hides the fast-answer image after every correct answer, whether or not it
                    // was shown.
                    context.ExcellentImage.enabled = false;

                    yield return null;

                    if (context.CurrentQuestionCount < PlayData.Instance.GameResult.orgPlayError.Count)
                    {
                        // A correct answer records the gauge's elapsed time as both the reported
                        // and the real time.
                        PlayData.Instance.GameResult.orgPlayError[context.CurrentQuestionCount].time = context.TimeGauge.ElapsedTime;
                        PlayData.Instance.GameResult.orgPlayError[context.CurrentQuestionCount].realTime = context.TimeGauge.ElapsedTime;
                        PlayData.Instance.GameResult.orgPlayError[context.CurrentQuestionCount].crrect = true;
                    }

                    // Raised after scoring, so the first correct answer in a row earns no combo
                    // points and the second earns ComboBase times 1.
                    context.ComboCount++;

                    // MaxComboCount is updated from the count after this answer's increment.
                    if (context.MaxComboCount < context.ComboCount)
                    {
                        context.MaxComboCount = context.ComboCount;
                    }
                    // Banner from the second correct answer in a row, e.g. "3問 連続正解" after three.
                    if (context.ComboCount >= 2)
                    {
                        if (!context.ConsecutiveCorrect.activeSelf) context.ConsecutiveCorrect.SetActive(true);
                        context.ConsecutiveCorrectText.text = string.Format("{0}問 連続正解", context.ComboCount);
                    }
                    context.CurrentQuestionCount += 1;
                }
                else
                {

                    // Wrong tap: the tapped slot shows failure next to the revealed correct slot.
                    context.isCarutas[context.isTapCarutaCount].Failed();

					// The incorrect animation plays only for a slot inside the current choice
					// count.
					if (context.isTapCarutaCount < context.SelectQuestion.isSelect) {
                        GameObject _animF = CreateAnswer(false) as GameObject;
                        yield return new WaitUntil(() => IsAnimEnd(_animF));
                        UnityEngine.Object.Destroy(_animF);
                    }

                    if(context.CurrentQuestionCount < PlayData.Instance.GameResult.orgPlayError.Count){
                        PlayData.Instance.GameResult.orgPlayError[context.CurrentQuestionCount].crrect = false;
                        // The record's Id is replaced with the wrongly chosen id. errorEn and
                        // realTime take that choice's text and tap time, while time keeps the full
                        // limit from Start, so totals count wrong answers and time-outs at the
                        // limit.
                        PlayData.Instance.GameResult.orgPlayError[context.CurrentQuestionCount].Id = context.isCarutas[context.isTapCarutaCount].id;
                        PlayData.Instance.GameResult.orgPlayError[context.CurrentQuestionCount].errorEn = context._vocabularyPictureDataManager.GetCarutaText(context.isCarutas[context.isTapCarutaCount].id);
                        PlayData.Instance.GameResult.orgPlayError[context.CurrentQuestionCount].realTime = context.TimeGauge.ElapsedTime;
                    }

                    context.isMissCount += 1;
                    context.ComboCount = 0;
                    if (context.ConsecutiveCorrect.activeSelf) context.ConsecutiveCorrect.SetActive(false);
                    context.CurrentQuestionCount += 1;
                }

                // Cleared before the next state so the replay button and taps work again.
                context.isTap = false;
                // This private method resets the buttons and picks the next state, not the
                // controller's ChangeState.
                ChangeState();

                yield break;
            }

            /// <summary>
            /// ステート変更処理
            /// </summary>
            void ChangeState()
            {
                context.ResetCarutas();

                // More questions left goes to Question, else Finish. With 10 questions, the tenth
                // answer raises the count to 10 and play finishes.
                if (context.QuestionList.Count > context.CurrentQuestionCount)
                {
                    context.ChangeState(GameState.Question);
                }
                else
                {
                    context.ChangeState(GameState.Finish);
                }

            }

            /// <summary>
            /// スコア更新
            /// @note 最大9999999
            /// </summary>
            private void UpdateScore(int addScore)
            {
                // Adds to the total and caps it at 9,999,999: 9,999,950 plus 100 stays at
                // 9,999,999.
                context.totalScore += addScore;

                if (context.totalScore > 9999999)
                {
                    context.totalScore = 9999999;
                }

                if (context.updateScoreCoroutine != null)
                {
                    context.StopCoroutine(context.updateScoreCoroutine);
                    context.updateScoreCoroutine = null;
                }
            }

            /// <summary>
            /// アニメーション作成
            /// </summary>
            private object CreateAnswer(bool success)
            {
                // Loads and instantiates a fresh animation prefab on every call. It is parented
                // under the controller's "game_camvas" child with local layout kept, and the
                // caller destroys it when IsAnimEnd turns true.
                GameObject animPrefab = null;
                if (success == true)
                {
                    animPrefab = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<GameObject>("Textures/Envsion/Vocabulary/Play/Anim/correct/correct"));
                }
                else
                {
                    animPrefab = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<GameObject>("Textures/Envsion/Vocabulary/Play/Anim/incorrect/Incorrect"));
                }


                Transform parentObj = context.transform.Find("game_camvas");
                animPrefab.transform.SetParent(parentObj, false);

                return animPrefab;
            }

            /// <summary>
            /// アニメーション終了？
            /// </summary>
            private bool IsAnimEnd(GameObject anserObj)
            {
                // Reads layer 0 of the Animator on the prefab's first child. A normalizedTime
                // above 1 means the current state has played past one full cycle.
                var anim = anserObj.transform.GetChild(0).GetComponent<Animator>();
                var animState = anim.GetCurrentAnimatorStateInfo(0);
                return animState.normalizedTime > 1.0f;
            }
        }

        /// <summary>
        /// [ステートクラス] Finish
        /// </summary>
        public class FinishVocabularyPictureGameState : VocabularyPictureGameState
        {
            /// <summary>
            /// 
            /// </summary>
            public FinishVocabularyPictureGameState(VocabularyPictureGameButtonController cxt) : base(cxt, GameState.Finish)
            {
            }

            /// <summary>
            /// ステートイン処理
            /// </summary>
            public override void StateIn()
            {
                // The whole finish sequence runs in this coroutine on the controller.
                context.StartCoroutine(GameClearEffect());
            }

            /// <summary>
            /// ステートアウト処理
            /// </summary>
            public override void StateOut()
            {
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            public override void StateUpdate()
            {
            }

            IEnumerator GameClearEffect()
            {

                /**
                 * 記録保存
                 */
                if (PlayData.Instance.isDebugBuild)
                {
                    /**デバッグビルドのみ*/
                    string question = "";
                    // Debug builds only: appends a statistics entry with an empty question, the
                    // shared miss count and the controller's answerTime.
                    Statistics stat = new Statistics();
                    stat.question = question;
                    stat.missCount = PlayData.Instance.statistics.missCount;
                    stat.answerTime = context.answerTime;
                    PlayData.Instance.statisticsList.Add(stat);
                }

                int isMiss = context.isMissCount;

                // Two seconds pass before results are sent; EndConnect runs as a nested coroutine
                // and does the scene change.
                yield return new WaitForSeconds(2.0f);

                yield return context.EndConnect();


            }
        }

        /// <summary>
        /// [ステートクラス] Main
        /// </summary>
        public class MainVocabularyPictureGameState : VocabularyPictureGameState
        {
            /// <summary>
            /// 
            /// </summary>
            public MainVocabularyPictureGameState(VocabularyPictureGameButtonController cxt) : base(cxt, GameState.Main)
            {
            }

            /// <summary>
            /// ステートイン処理
            /// </summary>
            public override void StateIn()
            { 
                // Entering Main makes pause usable, shows the buttons left enabled by the layout,
                // shows the question text and starts the gauge.
                context.PauseButton.interactable = true;
                context.ReViewField();  //字段を表示
                context.wordText.enabled = true;
                context.TimeGauge.StartTimer();
                // The gauge's end event asks for Answer with the time-out marker; ChangeState
                // ignores it unless Main is current.
                context.TimeGauge.OnTimerEnd += OnTimerEnd;
            }

            /// <summary>
            /// ステートアウト処理
            /// </summary>
            public override void StateOut()
            {

                base.StateOut();
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            public override void StateUpdate()
            {
                // Main's own timeout check. The counter is clamped to the limit, so the frame
                // after it passes the limit triggers Answer. Example: limit 10, 9.99 plus a 0.02
                // frame gives 10.01, clamped to 10, then Answer on the next frame.
                if (context.elapsedTime >= context.limitTime)
                {
                    context.isTapCarutaCount = -1;
                    context.ChangeState(GameState.Answer);
                    return;
                }
                else
                {
                    context.elapsedTime += Time.deltaTime;
                    if (context.elapsedTime > context.limitTime)
                    {
                        context.elapsedTime = context.limitTime;
                    }

                    float timeRate = context.elapsedTime / context.limitTime;
                }
            }
            private void OnTimerEnd()
            {
                context.isTapCarutaCount = -1;
                context.ChangeState(GameState.Answer);
            }
        }

        /// <summary>
        /// [ステートクラス] Pause
        /// </summary>
        public class PauseVocabularyPictureGameState : VocabularyPictureGameState
        {
            private Envision_PopupController _popupController;

            /// <summary>
            /// 
            /// </summary>
            public PauseVocabularyPictureGameState(VocabularyPictureGameButtonController cxt) : base(cxt, GameState.Pause)
            {
            }

            /// <summary>
            /// ステートイン処理
            /// </summary>
            public override void StateIn()
            {
                // Opens the quit-confirmation popup. Its first button calls OnOk to retire and
                // leave, the second calls OnCancel to resume.
                GameObject _popupObject = PopupManager.GetEnvision_StudyRetirePopup();
                _popupController = _popupObject.GetComponent<Envision_PopupController>();
                _popupController.DataRepair("学習を中断しますか？", null, null, OnOk, OnCancel, "やめる", "学習を続ける", false,false);

                // The gauge stops here; Main's own counter also stops because Pause's StateUpdate
                // is empty.
                context.TimeGauge.Pause();

                /**
                 * ポーズボタンとリトライボタンを無効化
                 */
                context.PauseButton.interactable = true;

                // Without the black filter, the pause button is disabled while the popup is open.
                // With it, the filter is removed and Main is re-entered at once from inside this
                // StateIn, although the popup has already been opened.
                if (context.m_blackFilter == null)
                {
                    context.PauseButton.interactable = false;
                }
                else
                {
                    context.PauseButton.interactable = true;
                    context.RemoveFilter();
                    context.ChangeState(VocabularyPictureGameState.GameState.Main);
                    return;
                }
                
            }

            /// <summary>
            /// ステートアウト処理
            /// </summary>
            public override void StateOut()
            {
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            public override void StateUpdate()
            {
            }

            /// <summary>
            /// Runs the retire sequence on the controller, since this state object has no coroutine
            /// host of its own.
            /// </summary>
            private void OnOk()
            {
                context.StartCoroutine(context.PauseRetireConnect());
            }

            /// <summary>
            /// Re-enables pause and returns to Main, whose StateIn shows the buttons and starts the
            /// gauge again. The popup is released last.
            /// </summary>
            private void OnCancel()
            {
                context.PauseButton.interactable = true;

                context.RemoveFilter();
                context.ChangeState(VocabularyPictureGameState.GameState.Main);
                _popupController.Release();
            }
        }

        /// <summary>
        /// [ステートクラス] Question
        /// </summary>
        public class QuestionVocabularyPictureGameState : VocabularyPictureGameState
        {
            /// <summary>
            /// 
            /// </summary>
            public QuestionVocabularyPictureGameState(VocabularyPictureGameButtonController cxt) : base(cxt, GameState.Question)
            {
            }

            /// <summary>
            /// ステートイン処理
            /// </summary>
            public override void StateIn()
            {
                // The sound button is disabled first, then enabled and isPlayVoice set in all
                // three branches; only the log text differs.
                context.SoundButton.SetEnable(false);


                string questionText = context.GetQuestion();
                Debug.Log("QuestionVocabularyGameState :" + questionText + ":" + context.SelectQuestion.isVoiceFile + ":" + context.SelectQuestion.isVoiceText);
                if (string.IsNullOrEmpty(questionText))
                {
                    context.SoundButton.SetEnable(true);
                    context.isPlayVoice = true;
                    Debug.Log("Vocabulary: StateIn(): サウンドオンリー: " + true.ToString());
                }
                else
                {
                    if (string.IsNullOrEmpty(context.SelectQuestion.isVoiceFile))
                    {
                        Debug.Log("Vocabulary: StateIn(): ファイルなし");
                        context.SoundButton.SetEnable(true);
                        context.isPlayVoice = true;
                        Debug.Log("Vocabulary: StateIn(): ファイルなし: ボイスあり");
                    }
                    else
                    {
                        context.SoundButton.SetEnable(true);
                        context.isPlayVoice = true;
                        Debug.Log("Vocabulary: StateIn(): ファイルあり: ボタンON");
                    }

                }
                
                // The question setup runs in a coroutine and moves to Main when it ends.
                context.StartCoroutine(ShowQuestionText());
            }

            /// <summary>
            /// ステートアウト処理
            /// </summary>
            public override void StateOut()
            {
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            public override void StateUpdate()
            {
            }

            private IEnumerator ShowQuestionText()
            {
                //出題数
                int currentQuestionCount = int.Parse(context.questionCurrentNumber.text);
                ++currentQuestionCount;

                context.questionCurrentNumber.text = currentQuestionCount.ToString();

                yield return null;
                // One frame later the counters reset and all buttons hide before the new question
                // appears.
                context.ClearObject();    //字段の非表示

                yield return new WaitForEndOfFrame();//字段- #Scene表示を待って、以降の処理を実行する

                // Without text, "SOUND ONLY" is shown before the voice. With text, the voice is
                // started first and the text appears once playback has begun.
                if (string.IsNullOrEmpty(context.GetQuestion()))
                {
                    Debug.Log("Vocabulary: テキストなし");
                    context.GetQuestionText().text = "SOUND ONLY";
                    bool playResult = false;
                    Debug.Log("Question: SetPlaySound()");
                    // The data manager reports through the callback whether playback was set up.
                    // Only on success does the loop wait for audioSource to start; otherwise setup
                    // continues at once.
                    yield return context._vocabularyPictureDataManager.PlayQuestionVoice(context.SelectQuestion, context.audioSource, x => playResult = x);
                    if (playResult)
                    {
                        // 音声再生が始まるまで待つ
                        while (!context.audioSource.isPlaying)
                        {
                            yield return null;
                        }
                    }
                }
                else
                {
                    Debug.Log("Vocabulary: テキストあり");
                    bool playResult = false;
                    Debug.Log("Question: SetPlaySound()");
                    yield return context._vocabularyPictureDataManager.PlayQuestionVoice(context.SelectQuestion, context.audioSource, x => playResult = x);
                    if (playResult)
                    {
                        // 音声再生が始まるまで待つ
                        while (!context.audioSource.isPlaying)
                        {
                            yield return null;
                        }
                    }

                    context.GetQuestionText().text = context.GetQuestion();
                }

                // Builds the new layout with input blocked; one frame later Main is entered and
                // the coroutine releases input.
                context.ResetField();

                yield return null;

                /**
                 * 文字の表示と音声再生が終わったらプレイヤーは回答できるようにする
                 */
                context.ChangeState(VocabularyPictureGameState.GameState.Main);
            }

            public IEnumerator SetViewText()
            {
                Debug.Log("Question: SetViewText()");

                // Hands the question text to the TextControl on "uGuiCanvas" and yields until it
                // stops monitoring.
                TextControl textCtrl = GameObject.Find("uGuiCanvas").GetComponent<TextControl>();
                textCtrl.SetMonitoringText(context.GetQuestionText(), context.GetQuestion());
                //次表示を判定
                while (textCtrl.isMonitored)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// [ステートクラス] Retry
        /// </summary>
        public class RetryVocabularyPictureGameState : VocabularyPictureGameState
        {
            /// <summary>
            /// 
            /// </summary>
            public RetryVocabularyPictureGameState(VocabularyPictureGameButtonController cxt) : base(cxt, GameState.Retry)
            {
            }

            /// <summary>
            /// @brief ステートイン処理
            /// </summary>
            public override void StateIn()
            {
                // Pauses the gauge; Main's own counter also stops because Retry's StateUpdate is
                // empty, so a replay does not use up answer time.
                Debug.Log("OverrideStateIn");
                context.SoundButton.SetEnable(false);
                context.TimeGauge.Pause();

                Debug.Log("Vocabulary: StateIn()");
                    context.StartCoroutine(ShowQuestionText());
            }

            /// <summary>
            /// ステートアウト処理
            /// </summary>
            public override void StateOut()
            {
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            public override void StateUpdate()
            {
            }

            private IEnumerator ShowQuestionText()
            {
                Debug.Log("Vocabulary: ShowQuestionText()");
                // Hides every button without touching isEnable, so ReViewField later brings back
                // the same choices.
                for (int i = 0; i < context.isCarutas.Count; i++)
                {
                    Debug.Log("Vocabulary: ShowQuestionText(): かるた非表示");
                    context.isCarutas[i].gameObject.SetActive(false);
                }

                yield return new WaitForEndOfFrame();//字段- #Scene表示を待って、以降の処理を実行する

                if (string.IsNullOrEmpty(context.GetQuestion()))
                {
                    Debug.Log("Vocabulary: ShowQuestionText(): テキストなし");
                    context.GetQuestionText().text = "SOUND ONLY";
                    bool playResult = false;
                    Debug.Log("Retry: SetPlaySound()");
                    yield return context._vocabularyPictureDataManager.PlayQuestionVoice(
                        context.SelectQuestion,
                        context.audioSource,
                        x => playResult = x
                    );
                    if (playResult)
                    {
                        // 音声再生が始まるまで待つ
                        while (!context.audioSource.isPlaying)
                        {
                            yield return null;
                        }
                    }
                }
                else
                {
                    Debug.Log("Vocabulary: ShowQuestionText(): テキストあり");
                    bool playResult = false;
                    Debug.Log("Retry: SetPlaySound()");
                    yield return context._vocabularyPictureDataManager.PlayQuestionVoice(context.SelectQuestion, context.audioSource, x => playResult = x);
                    if (playResult)
                    {
                        // 音声再生が始まるまで待つ
                        while (!context.audioSource.isPlaying)
                        {
                            yield return null;
                        }
                    }


                    context.GetQuestionText().text = context.GetQuestion();
                }

                // Restores the same buttons in the same layout: CorrectIndex and the choices do
                // not change, and elapsedTime is not reset.
                context.ReViewField();

                // Main is entered after 0.2 seconds, and the sound button is re-enabled only after
                // that.
                yield return new WaitForSeconds(0.2f);
                context.ChangeState(VocabularyPictureGameState.GameState.Main);

                // テキストの音声は再生するのでここでボタンの表示
                context.SoundButton.SetEnable(true);

            }

            public IEnumerator SetViewText()
            {
                Debug.Log("Retry: SetViewText()");

                // Same text monitoring as the Question state's SetViewText, logged under the Retry
                // label.
                TextControl textCtrl = GameObject.Find("uGuiCanvas").GetComponent<TextControl>();
                textCtrl.SetMonitoringText(context.GetQuestionText(), context.GetQuestion());
                //次表示を判定
                while (textCtrl.isMonitored)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// [ステートクラス] デフォルト
        /// </summary>
        public class VocabularyPictureGameStateBase
        {
            /// <summary>
            /// ゲーム状態
            /// </summary>
            public enum GameState
            {
                /// <summary>
                /// None is only reported by the controller's State property while no state object
                /// exists.
                /// </summary>
                None,
                Wait,
                Pause,
                Question,
                Main,
                Answer,
                Finish,
                Retry
            }

            /// <summary>
            /// ゲーム状態保持
            /// </summary>
            private GameState state;

            /// <summary>
            /// ゲームクラス保持
            /// </summary>
            protected VocabularyPictureGameButtonController context;

            /// <summary>
            /// 現在の状態取得
            /// </summary>
            public GameState State
            {
                get
                {
                    return state;
                }
            }

            /// <summary>
            /// 
            /// </summary>
            public VocabularyPictureGameStateBase(VocabularyPictureGameButtonController cxt, GameState st)
            {
                // Each state keeps the controller as context and a fixed GameState, which
                // ChangeState's guards read through State.
                context = cxt;
                state = st;
            }

            /// <summary>
            /// ステートイン処理
            /// </summary>
            public virtual void StateIn()
            {
            }

            /// <summary>
            /// ステートアウト処理 
            /// </summary>
            public virtual void StateOut()
            {
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            public virtual void StateUpdate()
            {
            }
        }

        /// <summary>
        /// [ステートクラス] 待機
        /// </summary>
        public class WaitVocabularyPictureGameState : VocabularyPictureGameState
        {
            /// <summary>
            /// 
            /// </summary>
            public WaitVocabularyPictureGameState(VocabularyPictureGameButtonController cxt) : base(cxt, GameState.Wait)
            {
            }

            /// <summary>
            /// シーン遷移のフェードが終わり次第、QuestionへStateを移行します
            /// </summary>
            public override void StateIn()
            {
                // Pause is disabled until the first question reaches Main.
                context.PauseButton.interactable = false;
                context.StartCoroutine(Wait());
            }

            /// <summary>
            /// ステートアウト処理
            /// </summary>
            public override void StateOut()
            {
            }

            /// <summary>
            /// 更新処理
            /// </summary>
            public override void StateUpdate()
            {
            }

            private IEnumerator Wait()
            {
                // Polls every frame until the scene change finishes, then moves to the first
                // Question.
                while (SceneController.Instance.isChangeScene == true)
                {
                    yield return null;
                }

                context.ChangeState(GameState.Question);

                yield break;
            }
        }
    }
}
