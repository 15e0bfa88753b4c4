/*
 * Runs a flash-card word-learning session over a list of questions. Start loads the questions
 * through VocabularyDataManager, shuffles them when configured, and pre-fills one result record
 * per question in PlayData.GameResult.orgPlayError. It then shows the current and next card and
 * auto-plays the voice. Every answer, from the learned or not-learned button or a right or left
 * swipe, goes through PlaySwipe. PlaySwipe records the result, advances _currentQuestionCount,
 * hides spare cards as the deck shrinks, and after the last card calls EndConnect to submit
 * results. _currentGameState and _isPush together stop overlapping input, pause and playback.
 * Practice mode holds each card in Thinking until DisplayAnswer reveals the translation.
 */
using BestHTTP;
using Cysharp.Threading.Tasks;
using OpenCVForUnity.CoreModule;
using Project.Common;
using Project.Home;
using ToolSystem.Gfx;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using ZXing;
using ToolSystem;
using static ToolSystem.ListExtension;
using static Project.Common.Font_Ctr;

namespace Project.VocabularyGame
{
    public class WordLearningMainController : MonoBehaviour
    {
        /// <summary>
        /// Duration in seconds of the answer-button fade that DisplayAnswer runs in Practice mode.
        /// </summary>
        float _fadeTime = 0.35f;

        //サイドメニュー
        [SerializeField]
        UguiInfoComponent _sideMenu;

        //表テキスト
        [SerializeField]
        Text _wordText;

        //裏テキスト
        [SerializeField]
        Text _translationWordText;

        //次の問題表テキスト
        [SerializeField]
        Text _nextwordText;

        //次の問題裏テキスト
        [SerializeField]
        Text _nextTranslationWordText;

        //サウンドボタン
        [SerializeField]
        Button _soundButton;

        //サウンドボタン画像
        [SerializeField]
        Sprite[] _soundButtonSoundSprites;

        //残り問題数
        [SerializeField]
        Text questionTotalNumber;

        //現在の問題数表示テキスト
        [SerializeField]
        Text _questionCurrentNumber;

        //中断ボタン
        [SerializeField]
        Button _pauseButton;

        //ミニゲーム集計API呼び出すよう
        MiniGameApiData _isMiniGameApiData;

        //Vocabularyのデータマネージャー
        VocabularyDataManager _vocabularyDataManager;

        //連打防止用
        bool _isPush;

        //カード: 1番上、2番目、3番目
        [SerializeField]
        GameObject _topCard;
        [SerializeField]
        GameObject _topAnimCard;
        /// <summary>
        /// The medium and bottom cards are hidden by PlaySwipe once two and one cards remain, so
        /// the stack visibly shrinks.
        /// </summary>
        [SerializeField]
        GameObject _mediumCard;
        [SerializeField]
        GameObject _bottomCard;

        //カード画像
        [SerializeField]
        Sprite[] _cardSprites;

        //学習済みボタン
        [SerializeField]
        Button _learnedBtn;

        //不十分ボタン
        [SerializeField]
        Button _notLearnedBtn;

        //ボタン画像
        [SerializeField]
        Sprite[] _learnedSprites;
        [SerializeField]
        Sprite[] _notLearnedSprites;

        //答えを見るボタン
        [SerializeField]
        Button _answerBtn;

        //答えを見るボタンのテキスト
        [SerializeField]
        Text _answerBtnText;

        //スワイプ処理
        [SerializeField]
        SwipeAnimatorHandler _swipeAnimatorHandler;

        //答えを見るボタンフェード処理用
        Color answerBtnImageColor;
        /// <summary>
        /// Captured at Start in Practice mode only; DisplayAnswer fades from these colors and
        /// restores them afterwards.
        /// </summary>
        Color answerBtnTextColor;

        //現在の問題数
        int _currentQuestionCount = 0;

        //LPTモード
        PlayData.LPT _currentLPT;

        //ゲーム状態遷移
        enum GameState
        {
            None,

            //はじめ
            Start,

            //考える
            Thinking,

            //経過
            Play,

            //スワイプ
            Swipe,

            //中断
            Pause,

            //終了
            End
        }

        /// <summary>
        /// Only Play lets PlaySwipe act. Swipe, Pause and End block voice playback and the pause
        /// button, and Thinking waits for DisplayAnswer.
        /// </summary>
        GameState _currentGameState;

        public Question isSelectQuestion
        {
            get
            {
                // Once the count has passed the last card this returns the first question instead
                // of going out of range.
                if (_questionList.Count > _currentQuestionCount)
                {
                    return _questionList[_currentQuestionCount];
                }
                else
                {
                    return _questionList[0];
                }
            }
        }

        public List<Question> QuestionList
        {
            get
            {
                return _questionList;
            }
        }

        /// <summary>
        /// The session's own copy of the question list, indexed by _currentQuestionCount and
        /// possibly shuffled; orgPlayError uses the same indices.
        /// </summary>
        [SerializeField]
        List<Question> _questionList = new List<Question>();

        /// <summary>
        /// Start replaces this with an AudioSource added to this GameObject, and all voice playback
        /// uses that component.
        /// </summary>
        [SerializeField]
        AudioSource isAudioSource = new AudioSource();

        public AudioSource IsAudioSource
        {
            get
            {
                return isAudioSource;
            }
        }

        void Start()
        {
            //ゲームの開始時にリザルトを初期化
            PlayData.Instance.GameResultClear();
            //入力系を1本指に限定
            Input.multiTouchEnabled = false;

            // The mode is read once here; later cards use this cached value even if PlayData
            // changes.
            _currentLPT = PlayData.Instance.LPTMode;

            Debug.Log($"LPT：{_currentLPT.ToString()}");

            _currentGameState = GameState.Start;

            _vocabularyDataManager = transform.gameObject.AddComponent<VocabularyDataManager>();

            // A false result queues the error popup but does not stop Start, which goes on to
            // build the list and cards from whatever QuestionList holds.
            bool result = _vocabularyDataManager.Init();

            //中断ボタン
            _pauseButton.onClick.AddListener(PauseButton_OnClick);

            _isMiniGameApiData = gameObject.AddComponent<MiniGameApiData>();

            _soundButton.onClick.AddListener(() => { StartCoroutine(SoundButton_OnClick()); });

            // _isPush blocks a second tap until PlaySwipe finishes or rejects the press. Sprite
            // index 2 marks the pressed button, index 0 is restored for the next card, and index 1
            // is set after the last card.
            _learnedBtn.onClick.AddListener(() =>
            {
                if (_isPush) return;

                _learnedBtn.image.sprite = _learnedSprites[2];
                _isPush = true;

                // The second argument true tells PlaySwipe to play the swipe animation itself,
                // because no gesture moved the card.
                StartCoroutine(PlaySwipe(true,true));
            });

            _notLearnedBtn.onClick.AddListener(() =>
            {
                if (_isPush) return;

                _notLearnedBtn.image.sprite = _notLearnedSprites[2];
                _isPush = true;

                StartCoroutine(PlaySwipe(false,true));
            });

            isAudioSource = gameObject.AddComponent<AudioSource>();

            _wordText.text = "";

            if (result == true)
            {
                // For example, 20 questions show "/20問".
                questionTotalNumber.text = "/" + _vocabularyDataManager.QuestionList.Count.ToString() + "問";
            }

            _questionCurrentNumber.text = "0";

            if (result == false)
            {
                StartCoroutine(EndPopup());
            }

            // Copying keeps the shuffle below from reordering the data manager's own list.
            _questionList = new List<Question>(_vocabularyDataManager.QuestionList);

            //デバッグフラグが無効かつシャッフル設定時は出題順をランダム化
            if (!(PlayData.Instance.isQuestRandomDebug) && _vocabularyDataManager.isQuestionParameter.isQuestionShuffle != 0)
            {
                //リストをシャッフル
                _questionList.Shuffle();
                Debug.Log("問題をシャッフル");
            }

            Debug.Log($"出題順デバッグフラグ: {PlayData.Instance.isQuestRandomDebug}, シャッフルフラグ: {_vocabularyDataManager.isQuestionParameter.isQuestionShuffle}");
            Debug.Log($"瞬間タッチ: データシャッフル{(!(PlayData.Instance.isQuestRandomDebug) && _vocabularyDataManager.isQuestionParameter.isQuestionShuffle != 0 ? "有効" : "無効")}");

            //結果保存
            for (int i = 0; i < _questionList.Count; i++)
            {
                OrgPlayError bef_err = new OrgPlayError();

                //正解ID
                bef_err.Id = _questionList[i].isCorrect;

                bef_err.isString = _questionList[i].isString;

                //音声表示時には間違いエラーが表示されるのを防ぐ
                if (string.IsNullOrEmpty(bef_err.isString))
                {
                    bef_err.isString = _questionList[i].isVoiceText;
                }

                bef_err.answerEn = _vocabularyDataManager.GetCarutaText(_questionList[i].isCorrect);
                bef_err.answerJp = "";
                bef_err.errorEn = "";
                bef_err.errorJp = "";

                //true 正解 false 不正解
                bef_err.crrect = false;

                // Both times come from the question parameter rather than a measured time;
                // EndConnect turns this value into milliseconds.
                bef_err.time = _vocabularyDataManager.isQuestionParameter.isTime;
                bef_err.realTime = _vocabularyDataManager.isQuestionParameter.isTime;

                // isNo is 1-based, so the first question is record 1.
                bef_err.isNo = (i + 1);
                bef_err.VoiceText = _questionList[i].isVoiceText;

                bef_err.lightningIsNo = _questionList[i].IsNo;

                PlayData.Instance.GameResult.orgPlayError.Add(bef_err);
            }

            //1問目からクエスチョン
            _questionCurrentNumber.text = (_currentQuestionCount + 1).ToString();

            //学習開始
            //カード表示更新
            string _currentWordText =
            string.IsNullOrEmpty(_questionList[_currentQuestionCount].isVoiceText) ?
            _questionList[_currentQuestionCount].isString :
            _questionList[_currentQuestionCount].isVoiceText;

            // With a single question there is no next card, and the preview text stays empty.
            bool isNextQuestion = (_currentQuestionCount + 1 < _questionList.Count);

            string _nextWordText = "";
            if (isNextQuestion)
            {
                _nextWordText =
                string.IsNullOrEmpty(_questionList[_currentQuestionCount + 1].isVoiceText) ?
                _questionList[_currentQuestionCount + 1].isString :
                _questionList[_currentQuestionCount + 1].isVoiceText;
            }

            _wordText.text = _currentWordText;
            _nextwordText.text = _nextWordText;

            // Outside Practice the translation is shown at once and answering is allowed
            // immediately.
            if (_currentLPT != PlayData.LPT.Practice)
            {
                _currentGameState = GameState.Play;

                _translationWordText.text = _vocabularyDataManager.GetCarutaText(_questionList[_currentQuestionCount].isCorrect);
                if (isNextQuestion)
                {
                    _nextTranslationWordText.text = _vocabularyDataManager.GetCarutaText(_questionList[_currentQuestionCount + 1].isCorrect);
                }
            }
            else
            {
                //開始時カラー
                answerBtnImageColor = _answerBtn.image.color;
                answerBtnTextColor = _answerBtnText.color;

                _translationWordText.text = "";
                _nextTranslationWordText.text = "";

                // In Practice the learned and not-learned buttons stay hidden until DisplayAnswer
                // has revealed the translation.
                _answerBtn.gameObject.SetActive(true);
                _answerBtn.onClick.AddListener(() =>
                {
                    StartCoroutine(DisplayAnswer(_fadeTime));
                });

                _swipeAnimatorHandler.SetIsThinking(true);

                _notLearnedBtn.gameObject.SetActive(false);
                _learnedBtn.gameObject.SetActive(false);
                //考える状態としてラッチ
                _currentGameState = GameState.Thinking;
            }

            // Voice playback for the first card starts without a tap.
            StartCoroutine(SoundButton_OnClick());
        }

        /// <summary>
        /// Plays the current card's voice and locks the sound button until the AudioSource stops.
        /// When the question has no voice text, the translation text is passed to the manager;
        /// otherwise an empty string is passed. The sprite at index 1 shows during playback and
        /// index 0 afterwards.
        /// </summary>
        IEnumerator SoundButton_OnClick()
        {
            if (_currentGameState == GameState.Swipe || _currentGameState == GameState.Pause || _currentGameState == GameState.End) yield break;

            // Playback waits out a scene change in progress before it starts.
            while (SceneController.Instance.isChangeScene) { yield return null; }

            _soundButton.image.sprite = _soundButtonSoundSprites[1];
            _soundButton.interactable = false;

            if (string.IsNullOrEmpty(_questionList[_currentQuestionCount].isVoiceText))
            {
                Debug.Log("Vocabulary: ShowQuestionText(): テキストなし");

                bool playResult = false;

                Debug.Log("Retry: SetPlaySound()");
                // playResult is filled by the callback but not read afterwards; the button unlocks
                // based only on isPlaying.
                yield return _vocabularyDataManager.WordLearningPlayQuestionVoice
                (
                    question: _questionList[_currentQuestionCount],
                    audioSource: isAudioSource,
                    playResult: (x) => { playResult = x; },
                    currentQuestionCount: _currentQuestionCount,
                    text: _vocabularyDataManager.GetCarutaText(_questionList[_currentQuestionCount].isCorrect)
                );

                while (isAudioSource.isPlaying)
                {
                    yield return null;
                }

                _soundButton.interactable = true;
                _soundButton.image.sprite = _soundButtonSoundSprites[0];
            }
            else
            {
                Debug.Log("Vocabulary: ShowQuestionText(): テキストあり");

                bool playResult = false;

                Debug.Log("Retry: SetPlaySound()");
                yield return _vocabularyDataManager.WordLearningPlayQuestionVoice
                (
                    question: _questionList[_currentQuestionCount],
                    audioSource: isAudioSource,
                    playResult: (x) => { playResult = x; },
                    currentQuestionCount: _currentQuestionCount,
                    text: ""
                );

                while (isAudioSource.isPlaying)
                {
                    yield return null;
                }

                _soundButton.interactable = true;
                _soundButton.image.sprite = _soundButtonSoundSprites[0];
            }

            yield break;
        }

        //中断ボタンを押したときの処理
        void PauseButton_OnClick()
        {
            // Pausing is refused mid-swipe, after the end, or while already paused. The prior
            // state is saved so "continue" returns to Thinking or Play exactly.
            if (_currentGameState == GameState.End || _currentGameState == GameState.Pause || _currentGameState == GameState.Swipe) return;

            GameState beforeState = _currentGameState;
            _currentGameState = GameState.Pause;
            // Setting _isPush blocks the answer buttons and DisplayAnswer while the popup is up;
            // continuing clears it again.
            _isPush = true;

            var pausePopup = PopupManager.GetEnvision_StudyRetirePopup().GetComponent<Envision_PopupController>();
            pausePopup.DataRepair
            (
                titleText: "学習を中断しますか?",
                bodyText: null,
                commentText: null,
                negativePressEvent: () => { StartCoroutine(PauseRetireConnect()); },
                positivePressEvent: () => { _isPush = false; _currentGameState = beforeState; pausePopup.Release(); },
                negativeText: "やめる",
                positiveText: "学習を続ける",
                isBackBtn: false,
                isCloseButton: false
            );
        }

        /// <summary>
        /// Runs when data loading failed. After a one-second delay it shows a generic message, or
        /// the manager's errorMessage in debug builds. Closing it flags the home page to open and
        /// loads Home.
        /// </summary>
        IEnumerator EndPopup()
        {
            //少し待つ
            yield return new WaitForSeconds(1.0f);

            //とりあえずエラー
            string _errorMessage = "データの取得に失敗しました。";

            if (PlayData.Instance.isDebugBuild)
            {
                _errorMessage = _vocabularyDataManager.errorMessage;
            }

            Debug.Log($"エラーダイアログ表示{(PlayData.Instance.isDebugBuild ? "(デバッグビルド): " : ": ")}{_errorMessage}");

            //ポップアップ表示
            PopupManager.ShowErrorPopup
            (
                bodyText: _errorMessage,
                negativePressEvent: () =>
                {
                    Release();

                    if (PlayData.Instance.isOrganization)
                    {
                        PlayData.Instance.isPageTopORG = true;
                    }
                    else
                    {
                        PlayData.Instance.isPageTop = PlayData.Instance.PlayGameInfo.category;
                    }

                    //トップへ
                    SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
                },
                positivePressEvent: null
            );
        }

        void Release()
        {
            PopupManager.ReleasePopup();

            Debug.Log("ポップアップ破棄完了");
        }

        IEnumerator PlaySwipe(bool isLearned, bool isPushButton)
        {
            //残り枚数
            int resultCnt = _questionList.Count - _currentQuestionCount;
            Debug.Log($"残り枚数：{resultCnt.ToString()}");

            // Input outside Play is ignored, which covers Practice before the answer is shown, a
            // swipe in progress and the finished state. _isPush is cleared so the buttons work
            // again.
            if (resultCnt <= 0 || _currentGameState != GameState.Play)
            {
                _isPush = false;
                yield break;
            }

            //カレントスワイプカードのサウンド再生を停止
            isAudioSource.Stop();
            _currentGameState = GameState.Swipe;

            _soundButton.gameObject.SetActive(false);

            //先行表示してるカードを非表示
            if (resultCnt == 1)
            {
                _topCard.SetActive(false);
            }

            // Button answers need the animation triggered here; a swipe gesture has already moved
            // the card.
            if (isPushButton)
            {
                _swipeAnimatorHandler.PlaySwipeAnimation(isLearned);
            }

            //コール渡す様にデータ更新
            PlayData.Instance.GameResult.orgPlayError[_currentQuestionCount].crrect = isLearned;
            _currentQuestionCount++;

            while (_swipeAnimatorHandler.IsCardAnimation())
            {
                yield return null;
            }

            // Cards left after this answer. With 5 questions, answering the third leaves 2 and
            // hides the bottom card, 1 hides the medium card, and 0 ends the session.
            int cnt = _questionList.Count - _currentQuestionCount;
            Debug.Log($"差分：{cnt.ToString()}");

            //アニメーション終了後カード表示制限
            if (cnt == 2)
            {
                _bottomCard.SetActive(false);
            }
            else if (cnt == 1)
            {
                _mediumCard.SetActive(false);
            }
            else if (cnt == 0)
            {
                _learnedBtn.image.sprite = _learnedSprites[1];
                _notLearnedBtn.image.sprite = _notLearnedSprites[1];

                _swipeAnimatorHandler.gameObject.SetActive(false);
                _soundButton.gameObject.SetActive(false);
                //問題終了
                _currentGameState = GameState.End;

                StartCoroutine(EndConnect());

                yield break;
            }

            //クエスチョン処理
            if (_questionList.Count > _currentQuestionCount)
            {
                //クエスチョンテキスト

                string _currentWordText =
                string.IsNullOrEmpty(_questionList[_currentQuestionCount].isVoiceText) ?
                _questionList[_currentQuestionCount].isString :
                _questionList[_currentQuestionCount].isVoiceText;

                _wordText.text = _currentWordText;

                bool isNextQuestion = (_currentQuestionCount + 1 < _questionList.Count);

                // When no next question exists the preview text is left unchanged; the top card
                // showing it is hidden below when cnt is 1.
                if (isNextQuestion)
                {
                    string _nextWordText =
                    string.IsNullOrEmpty(_questionList[_currentQuestionCount + 1].isVoiceText) ?
                    _questionList[_currentQuestionCount + 1].isString :
                    _questionList[_currentQuestionCount + 1].isVoiceText;

                    _nextwordText.text = _nextWordText;
                }

                if (_currentLPT != PlayData.LPT.Practice)
                {
                    _translationWordText.text = _vocabularyDataManager.GetCarutaText(_questionList[_currentQuestionCount].isCorrect);

                    if (isNextQuestion)
                    {
                        _nextTranslationWordText.text = _vocabularyDataManager.GetCarutaText(_questionList[_currentQuestionCount + 1].isCorrect);
                    }
                }

                _questionCurrentNumber.text = (_currentQuestionCount + 1).ToString();
            }

            //残り1枚なら1番上のカードを非表示
            if (cnt == 1)
            {
                _topCard.SetActive(false);
            }

            //カードが存在したら下のカードの内容を表示
            if (cnt > 0)
            {
                if (_currentLPT == PlayData.LPT.Practice)
                {
                    _answerBtn.gameObject.SetActive(true);
                    _notLearnedBtn.gameObject.SetActive(false);
                    _learnedBtn.gameObject.SetActive(false);
                    _swipeAnimatorHandler.SetIsThinking(true);

                    _translationWordText.text = "";
                    _nextTranslationWordText.text = "";
                }

                _soundButton.gameObject.SetActive(true);
                _learnedBtn.image.sprite = _learnedSprites[0];
                _notLearnedBtn.image.sprite = _notLearnedSprites[0];

                _currentGameState = _currentLPT == PlayData.LPT.Practice ? GameState.Thinking : GameState.Play;

                _swipeAnimatorHandler.RevertDefaultPos();
                _isPush = false;

                StartCoroutine(SoundButton_OnClick());
            }
        }

        /// <summary>
        /// Left counts as not learned and Right as learned, passing false so PlaySwipe does not
        /// animate the card again. None hides the sound button, and Cancel shows it again unless no
        /// cards remain.
        /// </summary>
        void HandleSwipe(SwipeAnimatorHandler.SwipeDirection direction)
        {
            int cnt = _questionList.Count - _currentQuestionCount;

            switch (direction)
            {
                case SwipeAnimatorHandler.SwipeDirection.None:
                    _soundButton.gameObject.SetActive(false);
                    break;
                case SwipeAnimatorHandler.SwipeDirection.Left:
                    Debug.Log("左スワイプ");
                    StartCoroutine(PlaySwipe(false,false));
                    break;
                case SwipeAnimatorHandler.SwipeDirection.Right:
                    Debug.Log("右スワイプ");
                    StartCoroutine(PlaySwipe(true,false));
                    break;
                case SwipeAnimatorHandler.SwipeDirection.Cancel:
                    if (cnt == 0)
                    {
                        return;
                    }
                    _soundButton.gameObject.SetActive(true);
                    break;
            }
        }

        private void OnEnable()
        {
            if (_swipeAnimatorHandler != null)
            {
                // Subscribing here and unsubscribing in OnDisable keeps the handler attached at
                // most once, even across repeated enable and disable.
                _swipeAnimatorHandler.OnSwipeDetected += HandleSwipe;
            }
        }

        private void OnDisable()
        {
            if (_swipeAnimatorHandler != null)
            {
                _swipeAnimatorHandler.OnSwipeDetected -= HandleSwipe;
            }
        }

        /// <summary>
        /// Only organization mode does anything here. Each record becomes an OrgGame with Count 1
        /// for learned and 0 otherwise, and time is in milliseconds. Records are also added as
        /// result-screen rows before the tally API is called.
        /// </summary>
        IEnumerator EndConnect()
        {
            //学習終了リザルト処理
            if (PlayData.Instance.isOrganization)
            {
                for (int i = 0; i < PlayData.Instance.GameResult.orgPlayError.Count; i++)
                {
                    OrgGame Game = new OrgGame();

                    Game.Id = PlayData.Instance.GameResult.orgPlayError[i].Id;

                    // For example, a time of 2.5 seconds becomes 2500.
                    Game.timeUp = (int)(PlayData.Instance.GameResult.orgPlayError[i].time * 1000);

                    if (PlayData.Instance.GameResult.orgPlayError[i].crrect)
                    {
                        Game.Count = 1;
                    }
                    else
                    {
                        Game.Count = 0;
                    }

                    PlayData.Instance.AddORGameInfo(Game);

                    //学習リザルト表示用データ
                    PlayData.Instance.AddORGameInfo2(PlayData.Instance.GameResult.orgPlayError[i].isNo,
                    Game.Count, Game.timeUp, PlayData.Instance.GameResult.orgPlayError[i].isString,
                    PlayData.Instance.GameResult.orgPlayError[i].answerEn, PlayData.Instance.GameResult.orgPlayError[i].isString);
                }
                // A one-second pause comes between building the results and calling the tally API.
                yield return new WaitForSeconds(1.0f);

                //ゲーム終了時集計API
                yield return _isMiniGameApiData.MiniGameEnd2ORG();

                // The scene moves to the results only when the tally call succeeds; otherwise the
                // learner stays on this screen, where the pause button works again to quit.
                if (_isMiniGameApiData.isSuccess)
                {
                    Release();
                    SceneChanger.LoadScene(SceneChanger.Scene.ResultORG, SceneChanger.TransType.Loading);
                }
                else
                {
                    _currentGameState = GameState.Play;
                }
            }
        }

        /// <summary>
        /// Organization mode goes straight to Home without an API call. Other modes await the
        /// retire call with the small item ID and then open Home on the play category page.
        /// </summary>
        IEnumerator PauseRetireConnect()
        {
            if (PlayData.Instance.isOrganization)
            {
                Release();

                PlayData.Instance.isPageTopORG = true;

                SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
            }
            else
            {
                //リタイヤAPI
                yield return _isMiniGameApiData.MiniGameRetire(PlayData.Instance.PlayGameInfo.smallItem.id);

                Release();

                PlayData.Instance.isPageTop = PlayData.Instance.PlayGameInfo.category;

                SceneChanger.LoadScene(SceneChanger.Scene.Home, SceneChanger.TransType.Loading);
            }
        }

        /// <summary>
        /// Reveals the translation in Practice mode. It fades the answer button out over the given
        /// duration, then swaps in the learned and not-learned buttons and moves to Play.
        /// </summary>
        IEnumerator DisplayAnswer(float duration)
        {
            if (_questionList.Count < _currentQuestionCount) yield break;
            // _isPush stops a second tap from starting an overlapping fade, and also blocks the
            // reveal while the pause popup is open.
            if (_isPush) yield break;
            _isPush = true;

            _translationWordText.text = _vocabularyDataManager.GetCarutaText(_questionList[_currentQuestionCount].isCorrect);

            Color imageStartColor = answerBtnImageColor;
            Color imageEndColor = new Color(247, 248, 249, 0f);
            Color textStartColor = answerBtnTextColor;
            Color textEndColor = new Color(textStartColor.r, textStartColor.g, textStartColor.b, 0f);

            float startTime = Time.time;
            float endTime = startTime + duration;

            while (Time.time < endTime)
            {
                // t rises linearly from 0 to 1; with the 0.35-second default, t is about 0.5 at
                // 0.175 seconds.
                float t = (Time.time - startTime) / duration;
                _answerBtn.image.color = Color.Lerp(imageStartColor, imageEndColor, t);

                Color newTextColor = Color.Lerp(textStartColor, textEndColor, t);
                _answerBtnText.color = newTextColor;

                yield return null;
            }

            // A pause during the fade delays the button swap and the change to Play until the
            // popup is closed.
            while (_currentGameState == GameState.Pause) { yield return null; }

            //演出始め
            _swipeAnimatorHandler.SetIsThinking(false);

            _answerBtn.gameObject.SetActive(false);
            _notLearnedBtn.gameObject.SetActive(true);
            _learnedBtn.gameObject.SetActive(true);

            //次のステートへ遷移
            _currentGameState = GameState.Play;
            _isPush = false;

            // The button is now hidden, and its colors are restored so it is visible when the next
            // card reactivates it.
            _answerBtn.image.color = imageStartColor;
            _answerBtnText.color = textStartColor;
        }
    }
}
