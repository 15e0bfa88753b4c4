/*
 * Runs a timed word quiz in which each question shows a word, plays its voice and offers answer
 * cards, then scores a tap on a card or the timer running out. Start loads the question data,
 * builds the cards once and pre-fills one result record per question as a wrong, full-time answer.
 * It then starts Play, which loops ShowQuestion, a wait in the Main state ended by carutaTap or
 * the gauge's end event, and Answer, which scores the question and overwrites its record. The
 * shared _state field gates taps, the sound button and the pause, and the pause stops the gauge
 * until OnContinue. After the loop, EndConnect turns the records into game info, reports the end
 * and loads the result scene.
 */
using System.Collections;
using System.Collections.Generic;
using Project.Common;
using Project.VocabularyGame;
using Project.VocabularyPictureGame;
using ToolSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Project.LightningGame
{
    /// <summary>
    /// The vocabulary (lightning) game: a word is shown and heard, and the player taps the card
    /// (LightningCarutaData) of its meaning before the time runs out. A right answer scores the time-scaled
    /// points, a bonus when fast and the points of the answers in a row, shown with the eval mark; the third
    /// miss ends the game and leaves the questions not yet asked unanswered. The end is reported to the server
    /// and the result screen follows.
    /// @note プレファブノード
    /// </summary>
    public class LightningGameButtonController : PrefabObjectBase
    {
        /// <summary>The misses that end the game.</summary>
        public const int MISS_MAX = 3;
        /// <summary>
        /// EndConnect gives this answer text, in organisation mode, to every record past
        /// _askedCount, that is, to each question a game over left unshown.
        /// </summary>
        private const string GAME_OVER_TEXT = "ゲームオーバー（未回答）";

        /// <summary>
        /// Only Main and Pause keep Play's per-question wait loop running; Main alone accepts taps,
        /// replays and the pause, and the other states just block that input.
        /// </summary>
        private enum GameState
        {
            None,
            Wait,
            Question,
            Main,
            Answer,
            Pause,
            Finish,
        }

        [SerializeField] private TimerScript TimeGauge = default;
        /// <summary>
        /// Start builds this many cards once; a question with fewer choices hides and disables the
        /// rest.
        /// </summary>
        [SerializeField] private int maxAnswerCount = 4;
        [SerializeField] private Text wordText = default;
        [SerializeField] private SoundButtonScript SoundButton = default;
        [SerializeField] private Button PauseButton = default;
        [SerializeField] private Text questionTotalNumber = default;
        [SerializeField] private Text questionCurrentNumber = default;
        [SerializeField] private Text missText = default;
        /// <summary>What the answer was (right, wrong, time up), shown with the eval mark.</summary>
        [SerializeField] private Text answerText = default;
        [SerializeField] private RectTransform AnswerCanvas = default;
        [SerializeField] private VocabularyGameEvalmarkController Evalmark = default;
        [SerializeField] private GameObject ConsecutiveCorrect = default;
        [SerializeField] private Text ConsecutiveCorrectText = default;

        private LightningDataManager _dataManager;
        private MiniGameApiData _miniGameApiData;
        private AudioSource _audioSource;
        private Envision_PopupController _pausePopup;
        /// <summary>
        /// Start's early return on a data failure leaves this at None, so no input is ever accepted
        /// on that path.
        /// </summary>
        private GameState _state = GameState.None;
        /// <summary>
        /// Set only by the gauge's end event, cleared before each question's timer starts, and read
        /// by Play only while in Main.
        /// </summary>
        private bool _isTimeUp;
        /// <summary>The card tapped for the question shown; -1 while none is.</summary>
        private int _tapCount = -1;
        /// <summary>The questions asked so far (the rest stay unanswered after a game over).</summary>
        private int _askedCount;

        /// <summary>
        /// Cards in creation order; each card's isCount holds its index in this list, the index
        /// carutaTap checks against this list.
        /// </summary>
        public List<LightningCarutaData> isCarutas = new List<LightningCarutaData>();
        public List<Question> QuestionList = new List<Question>();
        /// <summary>
        /// Index of the question being shown or answered; Answer also uses it to pick the record,
        /// because Start added the records in this same order. Answer raises it as its last step.
        /// </summary>
        public int CurrentQuestionCount;
        public int CorrectCount;
        public int isMissCount;
        /// <summary>
        /// Right answers in a row before the current one; a miss resets it to 0.
        /// </summary>
        public int ComboCount;
        public int MaxComboCount;
        /// <summary>
        /// The limit in whole seconds (isTime truncated, so 10.5 becomes 10), used by EndConnect's
        /// time-up test.
        /// </summary>
        public int limitTime;
        /// <summary>The time-scaled points of the right answers.</summary>
        public int score;
        /// <summary>All points: the time-scaled ones, the bonuses and the answers in a row (at most 9999999).</summary>
        public int totalScore;
        /// <summary>
        /// Sum of the fast-answer bonuses; lighningCount counts answers under isBaseTime only,
        /// lighningCount2 those under isBaseTime2.
        /// </summary>
        public int lighningScore;
        public int lighningCount;
        public int lighningCount2;

        private void Start()
        {
            // The previous game's results are cleared before this game's records are added below.
            PlayData.Instance.GameResultClear();

            _dataManager = gameObject.AddComponent<LightningDataManager>();
            // A false result means the question data could not be loaded; the game then only shows
            // EndPopup.
            bool isResult = _dataManager.Init();

            _miniGameApiData = gameObject.AddComponent<MiniGameApiData>();
            _audioSource = gameObject.AddComponent<AudioSource>();
            PauseButton.onClick.AddListener(PauseButton_OnClick);
            PauseButton.interactable = false;
            SoundButton.AddClickEvent(SoundButton_OnClick);
            SoundButton.SetEnable(false);
            // The handler only raises a flag; Play turns it into the Answer state on its next
            // frame while in Main.
            TimeGauge.OnTimerEnd += () => _isTimeUp = true;
            ConsecutiveCorrect.SetActive(false);
            wordText.text = "";
            questionCurrentNumber.text = "0";
            missText.text = "";
            answerText.text = "";

            // Returning here leaves the cards unbuilt and Play never started, so the error popup
            // is the only way off this screen.
            if (!isResult)
            {
                StartCoroutine(EndPopup());
                return;
            }

            PlayData.Instance.GameResult.Noruma = (int)_dataManager.isQuestionParameter.isPercent;
            limitTime = (int)_dataManager.isQuestionParameter.isTime;
            TimeGauge.SetTime = _dataManager.isQuestionParameter.isTime;
            // The gauge is held until Play starts the first question.
            TimeGauge.Pause();
            questionTotalNumber.text = "/" + _dataManager.isQuestions.Count + "問";
            SetMissText();

            // One prefab is cloned maxAnswerCount times under AnswerCanvas and named Card1, Card2
            // and so on; the cards stay inactive until ShowQuestion fills them.
            Button resource = Resources.Load<Button>("Prefabs/150_LightningGame/LightningButton");
            for (int i = 0; i < maxAnswerCount; i++)
            {
                Button instance = Instantiate(resource, AnswerCanvas);
                instance.gameObject.name = "Card" + (i + 1);
                instance.gameObject.SetActive(false);
                LightningCarutaData caruta = instance.GetComponent<LightningCarutaData>();
                caruta.init();
                caruta.context = this;
                caruta.isCount = i;
                isCarutas.Add(caruta);
            }

            // A copy, so shuffling changes the play order without reordering the data manager's
            // list.
            QuestionList = new List<Question>(_dataManager.isQuestions);
            // Shuffled only when the debug flag is off and the question parameters ask for it with
            // a non-zero value.
            if (!PlayData.Instance.isQuestRandomDebug && _dataManager.isQuestionParameter.isQuestionShuffle != 0)
            {
                QuestionList.Shuffle();
            }

            // One entry per question in play order, wrong with the full time until answered.
            for (int i = 0; i < QuestionList.Count; i++)
            {
                OrgPlayError orgPlayError = new OrgPlayError();
                orgPlayError.Id = QuestionList[i].isCorrect;
                // A sound-only question has no display string, so its voice text stands in the
                // record instead.
                orgPlayError.isString = string.IsNullOrEmpty(QuestionList[i].isString) ? QuestionList[i].isVoiceText : QuestionList[i].isString;
                orgPlayError.answerEn = _dataManager.GetCarutaText(QuestionList[i].isCorrect);
                orgPlayError.crrect = false;
                // Both times start at the full limit, so a question that times out or is never
                // asked reports the whole limit.
                orgPlayError.time = _dataManager.isQuestionParameter.isTime;
                orgPlayError.realTime = _dataManager.isQuestionParameter.isTime;
                // 1-based position in play order, e.g. the third question shown gets 3.
                orgPlayError.isNo = i + 1;
                orgPlayError.VoiceText = QuestionList[i].isVoiceText;
                orgPlayError.lightningIsNo = QuestionList[i].IsNo;
                PlayData.Instance.GameResult.orgPlayError.Add(orgPlayError);
            }

            // Play starts only once the records exist, because Answer overwrites them by index.
            StartCoroutine(Play());
        }

        /// <summary>A card was tapped: it answers the question shown while the time runs.</summary>
        public void carutaTap(int inCount)
        {
            // Taps outside Main, with an index outside the card list, or on a disabled card are
            // ignored; since a valid tap switches to Answer, any further tap in the same question
            // is dropped.
            if (_state != GameState.Main || inCount < 0 || inCount >= isCarutas.Count || !isCarutas[inCount].isEnable)
            {
                return;
            }
            _tapCount = inCount;
            // Play's wait loop sees the new state on its next frame and runs Answer.
            _state = GameState.Answer;
        }

        private IEnumerator Play()
        {
            // Wait blocks all input until the first question is ready.
            _state = GameState.Wait;
            // A frame first, so the gauge's own Start has run.
            yield return null;
            // The first question waits until the scene transition into this screen has finished.
            while (SceneController.Instance.isChangeScene)
            {
                yield return null;
            }

            // Ends after the last question or at the third miss, whichever comes first.
            while (CurrentQuestionCount < QuestionList.Count && isMissCount < MISS_MAX)
            {
                yield return ShowQuestion();

                // Cleared before Main so that neither an earlier tap nor an earlier time-up
                // carries over to this question.
                _tapCount = -1;
                _isTimeUp = false;
                _state = GameState.Main;
                PauseButton.interactable = true;
                TimeGauge.StartTimer();
                while (_state == GameState.Main || _state == GameState.Pause)
                {
                    // Time-up is turned into an answer only in Main; while paused the loop keeps
                    // waiting.
                    if (_state == GameState.Main && _isTimeUp)
                    {
                        _state = GameState.Answer;
                    }
                    yield return null;
                }
                // Freezing the gauge keeps ElapsedTime fixed for Answer's timing.
                TimeGauge.Pause();
                PauseButton.interactable = false;
                yield return Answer();
            }

            _state = GameState.Finish;
            SoundButton.SetEnable(false);
            // The game-over text appears only when misses ended the game; finishing every question
            // leaves the field empty.
            if (isMissCount >= MISS_MAX)
            {
                answerText.text = "ゲームオーバー";
            }
            yield return new WaitForSeconds(1.0f);
            yield return EndConnect();
        }

        private IEnumerator ShowQuestion()
        {
            _state = GameState.Question;
            Question question = QuestionList[CurrentQuestionCount];
            // 1-based count of the questions shown so far, including this one; EndConnect marks
            // every record at or beyond it as unanswered.
            _askedCount = CurrentQuestionCount + 1;
            questionCurrentNumber.text = _askedCount.ToString();
            TimeGauge.TimerReset();
            wordText.text = string.IsNullOrEmpty(question.isString) ? "SOUND ONLY" : question.isString;

            bool playResult = false;
            // The cards are filled only after this voice coroutine finishes, and the sound button
            // is enabled after that.
            yield return _dataManager.PlayQuestionVoice(question, _audioSource, x => playResult = x);
            SoundButton.SetEnable(true);

            // The right card takes a random place; the others take the question's wrong words in a random order.
            int correctIndex = Random.Range(0, question.isSelect);
            List<int> incorrect = new List<int>(question.isIncorrect);
            incorrect.Shuffle();
            for (int i = 0; i < isCarutas.Count; i++)
            {
                LightningCarutaData caruta = isCarutas[i];
                // Cards beyond the question's choice count are hidden and disabled.
                if (i >= question.isSelect)
                {
                    caruta.isEnable = false;
                    caruta.gameObject.SetActive(false);
                    continue;
                }
                // The shuffled wrong words are taken from the front and removed one at a time, so
                // each wrong card gets a different one.
                int id = i == correctIndex ? question.isCorrect : incorrect[0];
                if (i != correctIndex)
                {
                    incorrect.RemoveAt(0);
                }
                caruta.isId = id;
                caruta.isCorrect = i == correctIndex;
                caruta.isText.text = _dataManager.GetCarutaText(id);
                string picture = _dataManager.isWordInfos[id].isId;
                // A word without a picture id gets no texture, and its image object is hidden by
                // the next line.
                caruta.isRawImage.texture = string.IsNullOrEmpty(picture) ? null : DataManager.Instance.GetLightningGamePictureImage(question.IsNo, picture);
                caruta.isRawImage.gameObject.SetActive(caruta.isRawImage.texture != null);
                caruta.isEnable = true;
                caruta.gameObject.SetActive(true);
            }
        }

        private IEnumerator Answer()
        {
            // Cards are disabled as well as the state changing, so nothing on them counts during
            // the evaluation.
            foreach (LightningCarutaData caruta in isCarutas)
            {
                caruta.isEnable = false;
            }
            VoiceManager.StopVoice();
            _audioSource.Stop();

            // Clamped to the limit, so a time-up reports exactly isTime even if the gauge ran
            // slightly past it.
            float time = Mathf.Min(TimeGauge.ElapsedTime, _dataManager.isQuestionParameter.isTime);
            OrgPlayError record = PlayData.Instance.GameResult.orgPlayError[CurrentQuestionCount];
            LightningDataManager.Parameter parameter = _dataManager.isParameter;

            // A time-up leaves _tapCount at -1 and so takes the miss branch together with a wrong
            // tap.
            if (_tapCount >= 0 && isCarutas[_tapCount].isCorrect)
            {
                CorrectCount++;
                // The base points grow with the time left: from twice isBasePoint for an instant tap down to
                // isBasePoint at the limit.
                float isTime = _dataManager.isQuestionParameter.isTime;
                // Example with isBasePoint 100 and isTime 10: an answer at 3 s gives 100 * 1.7 +
                // 0.5 = 170.5, truncated to 170; at 0 s it gives 200 and at 10 s 100.
                int basePoint = (int)(parameter.isBasePoint * (1.0f + (isTime - time) / isTime) + 0.5f);
                int bonus = 0;
                IEnumerator mark;
                // isBaseTime2 is tested first, so an answer under both thresholds gets only the
                // isBonusPoint2 bonus; a negative bonus setting counts as 0.
                if (time < parameter.isBaseTime2)
                {
                    bonus = Mathf.Max(0, parameter.isBonusPoint2);
                    lighningCount2++;
                    // The eval mark coroutine is created here and run only at the end of this
                    // branch, after the score and texts are set.
                    mark = Evalmark.Corect1(time, ComboCount);
                }
                else if (time < parameter.isBaseTime)
                {
                    bonus = Mathf.Max(0, parameter.isBonusPoint);
                    lighningCount++;
                    mark = Evalmark.Corect(time, ComboCount);
                }
                else
                {
                    mark = Evalmark.Corect2(time, ComboCount);
                }
                score += basePoint;
                lighningScore += bonus;
                // The streak points use ComboCount before the increment: the first right answer in
                // a row adds 0, the second isComboBase, the third twice that. The total is capped
                // at 9999999.
                totalScore = Mathf.Min(9999999, totalScore + basePoint + bonus + parameter.isComboBase * ComboCount);

                ComboCount++;
                if (MaxComboCount < ComboCount)
                {
                    MaxComboCount = ComboCount;
                }
                // The streak banner appears from the second right answer in a row.
                if (ComboCount >= 2)
                {
                    ConsecutiveCorrect.SetActive(true);
                    ConsecutiveCorrectText.text = string.Format("{0}問 連続正解", ComboCount);
                }

                // The record switches to right and both of its times take the real answer time.
                record.crrect = true;
                record.time = time;
                record.realTime = time;
                record.isAnser = isCarutas[_tapCount].isText.text;
                answerText.text = "正解";
                yield return mark;
            }
            else
            {
                isMissCount++;
                ComboCount = 0;
                ConsecutiveCorrect.SetActive(false);
                SetMissText();
                // Only a tapped wrong card records what was chosen; its time keeps the full limit
                // from Start while realTime gets the tap's time. A time-up leaves the record as
                // Start made it.
                if (_tapCount >= 0)
                {
                    record.Id = isCarutas[_tapCount].isId;
                    record.errorEn = isCarutas[_tapCount].isText.text;
                    record.isAnser = isCarutas[_tapCount].isText.text;
                    record.realTime = time;
                }
                answerText.text = _tapCount >= 0 ? "不正解" : DefineText.ANSWER_TEXT_TIMEUP;
                yield return Evalmark.Incorect();
            }

            answerText.text = "";
            foreach (LightningCarutaData caruta in isCarutas)
            {
                caruta.gameObject.SetActive(false);
            }
            // Raised last, so Play's loop test sees the next question only after this one is fully
            // closed.
            CurrentQuestionCount++;
        }

        /// <summary>Reports the game's end and goes to the result; on a failure the game stays on this screen, where the pause can quit it.</summary>
        private IEnumerator EndConnect()
        {
            // Every record is converted, including the questions a game over left unasked.
            List<OrgPlayError> records = PlayData.Instance.GameResult.orgPlayError;
            float allTime = 0;
            for (int i = 0; i < records.Count; i++)
            {
                OrgGame game = new OrgGame();
                game.Id = records[i].Id;
                // Seconds become whole milliseconds, truncated: 3.0456 s gives 3045.
                game.timeUp = (int)(records[i].time * 1000);
                game.Count = records[i].crrect ? 1 : 0;
                allTime += records[i].time;
                if (PlayData.Instance.isOrganization)
                {
                    string answer = records[i].isAnser;
                    // E.g. with 6 questions and the game over at question 5, _askedCount is 5, so
                    // only the record at index 5 gets the game-over text.
                    if (i >= _askedCount)
                    {
                        answer = GAME_OVER_TEXT;
                    }
                    else if (!records[i].crrect && (int)(records[i].realTime * 1000) >= limitTime * 1000)
                    {
                        answer = DefineText.ANSWER_TEXT_TIMEUP;
                    }
                    PlayData.Instance.AddORGameInfo(game);
                    PlayData.Instance.AddORGameInfo2(records[i].isNo, game.Count, game.timeUp, records[i].isString, records[i].answerEn, answer);
                }
                else
                {
                    PlayData.Instance.AddGameInfo(game);
                }
            }
            // The summed seconds plus 5 ms become whole milliseconds, e.g. 4.2 s gives 4205.
            PlayData.Instance.AddMinigameTotalTime((int)((allTime + 0.005) * 1000));

            if (PlayData.Instance.isOrganization)
            {
                yield return _miniGameApiData.MiniGameEnd2ORG();
            }
            else
            {
                // Only the general end request carries the total score.
                yield return _miniGameApiData.MiniGameEnd2(totalScore);
            }
            // On a failed report, Play has already ended and the cards are hidden, so going back
            // to Main only lets the pause button open the quit popup again.
            if (!_miniGameApiData.isSuccess)
            {
                _state = GameState.Main;
                PauseButton.interactable = true;
                yield break;
            }

            PopupManager.ReleasePopup();
            PlayData.Instance.MiniGameEnd.score = score;
            PlayData.Instance.MiniGameEnd.totalScore = totalScore;
            PlayData.Instance.MiniGameEnd.comboCount = MaxComboCount;
            PlayData.Instance.MiniGameEnd.lighningScore = lighningScore;
            PlayData.Instance.MiniGameEnd.lighningCount = lighningCount;
            PlayData.Instance.MiniGameEnd.lighningCount2 = lighningCount2;
            // The streak points are whatever remains of the total after the time points and
            // bonuses; this is held at 0 or above, and it shrinks if the cap cut the total.
            PlayData.Instance.MiniGameEnd.comboScore = Mathf.Max(0, totalScore - score - lighningScore);
            SceneChanger.LoadScene(PlayData.Instance.isOrganization ? SceneChanger.Scene.ResultORG : SceneChanger.Scene.Result, SceneChanger.TransType.Loading);
        }

        private void SoundButton_OnClick()
        {
            // Replays the current question's voice only while its cards take taps; the play result
            // is ignored.
            if (_state == GameState.Main)
            {
                StartCoroutine(_dataManager.PlayQuestionVoice(QuestionList[CurrentQuestionCount], _audioSource, x => { }));
            }
        }

        private void PauseButton_OnClick()
        {
            // The pause opens only from Main, so it cannot interrupt the setup or the evaluation
            // of a question.
            if (_state != GameState.Main)
            {
                return;
            }
            _state = GameState.Pause;
            TimeGauge.Pause();
            PauseButton.interactable = false;
            _pausePopup = PopupManager.GetEnvision_StudyRetirePopup().GetComponent<Envision_PopupController>();
            // The popup's first action leaves the game through PauseRetireConnect, and the second
            // resumes it through OnContinue.
            _pausePopup.DataRepair("学習を中断しますか？", null, null, () => StartCoroutine(PauseRetireConnect()), OnContinue, "やめる", "学習を続ける", false, false);
        }

        private void OnContinue()
        {
            _pausePopup.Release();
            PauseButton.interactable = true;
            // Back in Main, taps, replays and the time-up check work again.
            _state = GameState.Main;
            TimeGauge.StartTimer();
        }

        /// <summary>Leaves the game: an organisation's learner goes home; a general user's retire is reported first.</summary>
        private IEnumerator PauseRetireConnect()
        {
            if (!PlayData.Instance.isOrganization)
            {
                // The retire is reported before the home scene loads; its result is not checked
                // here.
                yield return _miniGameApiData.MiniGameRetire(PlayData.Instance.PlayGameInfo.smallItem.id);
                PlayData.Instance.isPageTop = PlayData.Instance.PlayGameInfo.category;
            }
            else
            {
                PlayData.Instance.isPageTopORG = true;
            }
            PopupManager.ReleasePopup();
            SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
        }

        private IEnumerator EndPopup()
        {
            // After a second's delay, debug builds show the data manager's own error message and
            // others a fixed text.
            yield return new WaitForSeconds(1.0f);
            string message = PlayData.Instance.isDebugBuild ? _dataManager.errorMessage : "データの取得に失敗しました。";
            PopupManager.ShowErrorPopup(message, () =>
            {
                PopupManager.ReleasePopup();
                if (PlayData.Instance.isOrganization)
                {
                    PlayData.Instance.isPageTopORG = true;
                }
                else
                {
                    PlayData.Instance.isPageTop = PlayData.Instance.PlayGameInfo.category;
                }
                SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
            });
        }

        private void SetMissText()
        {
            // E.g. after one miss the text ends in "1/3".
            missText.text = "ミス " + isMissCount + "/" + MISS_MAX;
        }
    }
}
