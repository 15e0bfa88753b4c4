/*
 * Runs the result screen shown after a lesson ends. Start reads the lesson kind and scores from
 * the shared PlayData singleton and picks a first page: a talk log, a word-learning tally or the
 * result page itself. It then fills the medal, evaluation, achievement-rate and AI-talk score
 * widgets and wires the buttons. Close or next runs ChangePage, which swaps in the result page,
 * plays its animation and then unlocks the navigation buttons. NextLesson, Retry and
 * ChangeTopScene pass through CheckContents to map the current lesson id back to its list entry
 * before loading a scene. SetEvaluation and SetAnswerRate move shared text fields by relative
 * offsets, so a second call would shift them again.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Project.Common;
using System.Collections;
using Project.Result;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Project.Result
{
    /// <summary>
    /// 汎用リザルト
    /// </summary>
    public class GeneralResultControllerEnvision : MonoBehaviour
    {

        /// <summary>
        /// The ordinal of each value is the index of its page in _pageObjs: Talk 0, Grammar 1,
        /// Vocabulary 2, WordLearning 3, Result 4. Start and ChangePage cast it straight to an
        /// index, and ChangePage always shows index 4 as the result page, so the array order in the
        /// inspector must follow this enum.
        /// </summary>
        private enum PageType
        {
            Talk,
            Grammar,
            Vocabulary,
            WordLearning,
            Result
        }

        private enum TalkEvaluation
        {
            Pronunciation,
            Impression,
            Fluent
        }

        private enum MedalType
        {
            None,
            Bronze,
            Silver,
            Gold
        }

        /// <summary>
        /// GetIcon returns one of these, and CallAPI casts it to an int to index _iconSprites, so
        /// that array must hold one sprite per value in this order: Grammar, Vocabulary, Practice,
        /// Variation, AITalk.
        /// </summary>
        private enum IconType
        {
            Grammar,
            Vocabulary,
            Practice,
            Variation,
            AITalk
        }

        /// <summary>
        /// One page object per PageType, indexed by its ordinal. ChangePage reads index 4 directly,
        /// so the array needs at least five entries. Start turns on the page for the current type
        /// and turns off all the others.
        /// </summary>
        [SerializeField]
        GameObject[] _pageObjs;

        /// <summary>
        /// ChangePage plays this animation when it switches to the result page and waits until
        /// isPlaying is false before it re-enables the buttons.
        /// </summary>
        [SerializeField]
        private Animation _animation;

        [SerializeField]
        private Text _title;

        /// <summary>
        /// Runs ChangePage like the next button. Once the result page is showing, a second press
        /// reaches ChangePage's Result branch and leaves for the study home scene.
        /// </summary>
        [SerializeField]
        private Button _closeBtn;

        [SerializeField]
        private Button _nextBtn;

        /// <summary>
        /// Shown on the result page only when the finished lesson is not the last one in the list
        /// (see _isLastContents); it starts NextLesson.
        /// </summary>
        [SerializeField]
        private Button _nextLessonBtn;

        /// <summary>
        /// Shown on the result page only when _isLastContents is true; it calls ChangeTopScene
        /// directly, not through a coroutine.
        /// </summary>
        [SerializeField]
        private Button _lessonListBtn;

        [SerializeField]
        private Button _retryBtn;

        /// <summary>
        /// Start disables this panel and _fadePanel when an AI talk shows its feedback scores, and
        /// enables both when feedback is off.
        /// </summary>
        [SerializeField]
        private Image _panel;

        [SerializeField]
        private Image _fadePanel;

        [SerializeField]
        private Image _panel2;

        /// <summary>
        /// Each sprite, text or position written to one of the plain fields below is also written
        /// to its _anim counterpart in the same step, so the two copies always show the same
        /// values.
        /// </summary>
        [SerializeField]
        private Image _medal;

        [SerializeField]
        private Image _animMedal;

        [SerializeField]
        private Text _achievementRate;

        [SerializeField]
        private Text _animAchievementRate;

        [SerializeField]
        private Image _evaluation;

        [SerializeField]
        private Image _animEvaluation;

        [SerializeField]
        private Text _evaluationText;

        [SerializeField]
        private Text _animEvaluationText;

        /// <summary>
        /// Holds the correct-answer count. Start shows it only for the sentence-scramble,
        /// lightning, lightning-picture and word-learning cases, and SetEvaluation and
        /// SetAnswerRate move it together with the achievement rate.
        /// </summary>
        [SerializeField]
        private Text _answerText;

        [SerializeField]
        private Text _animAnswerText;

        [SerializeField]
        private Text _answerTotalText;

        [SerializeField]
        private Text _animAnswerTotalText;

        /// <summary>
        /// SetAnswerRate moves this rect 18 units right when the question count is 10 or more,
        /// which leaves room for the extra digit.
        /// </summary>
        [SerializeField]
        private RectTransform _answerAfterTextRect;

        [SerializeField]
        private RectTransform _animAnswerAfterTextRect;

        [SerializeField]
        private GameObject _evaluationConentBG;

        /// <summary>
        /// Active only for the ROLEPLAYING, PRACTICE and VARIATION cases. The same test decides
        /// whether the recommendation block is moved to fixed positions or loses its background and
        /// top padding.
        /// </summary>
        [SerializeField]
        private TalkEvaluationContent[] _talkEvaluationContents;

        [SerializeField]
        private Transform _recommendationRoot;

        /// <summary>
        /// Template cloned once for each recommendation under _recommendationRoot. Each clone is
        /// activated after it is made.
        /// </summary>
        [SerializeField]
        private RecommendationContent _recommendationContent;

        [SerializeField]
        private Text _recommendationText;

        /// <summary>
        /// Hidden once the result animation has finished.
        /// </summary>
        [SerializeField]
        private Image _clearFillter;

        [SerializeField]
        private Sprite[] _iconSprites;

        /// <summary>
        /// SetEvaluation picks indices 0 to 5 from this array, so it needs at least six sprites.
        /// </summary>
        [SerializeField]
        private Sprite[] _evaluationSprites;

        /// <summary>
        /// Indexed 0 to 3. SetEvaluation gives the best grade (medal or talkEval 1) index 3 and the
        /// lowest grade index 0, and Start sets index 3 as the initial sprite.
        /// </summary>
        [SerializeField]
        private Sprite[] _medalSprites;

        [SerializeField]
        private GameObject _completeObj;

        [SerializeField]
        private GameObject _animCompleteObj;

        /// <summary>
        /// This pair and _aiTalkGroups are two-element arrays that Start toggles opposite each
        /// other. Only the AI-talk feedback view shows _aiTalkGroups.
        /// </summary>
        [SerializeField]
        private GameObject[] _etcGroups;

        [SerializeField]
        private GameObject[] _aiTalkGroups;

        [SerializeField]
        private Text[] _aiTalkScores;

        [SerializeField]
        private Text[] _aiTalkMaxScores;

        [SerializeField]
        private Text[] _aiTalkCounts;

        [SerializeField]
        private Text[] _aiTalkMaxCounts;

        [SerializeField]
        private Text[] _aiTalkContentScores;

        [SerializeField]
        private Text[] _aiTalkContentMaxScores;

        [SerializeField]
        private Text[] _aiTalkGrammarScores;

        [SerializeField]
        private Text[] _aiTalkGrammarMaxScores;

        [SerializeField]
        private Image[] _aiTalkMedals;

        /// <summary>
        /// Indexed by the local medal value worked out in Start, which runs from 0 to 4, so it
        /// needs five sprites.
        /// </summary>
        [SerializeField]
        private Sprite[] _aiTalkMedalSprites;

        /// <summary>
        /// Shown, with its ratio texts, only for word learning outside LPT Try mode. That view
        /// reports how many answers were correct out of the total.
        /// </summary>
        [SerializeField]
        private GameObject[] _wordLearningGroup;

        [SerializeField]
        private Text[] _wordLearningRatioText;

        [SerializeField]
        private Text[] _wordLearningMaxRatioText;

        /// <summary>
        /// Each of the three circle arrays gets a CircleRate between 0 and 1. Group 01 is
        /// speechCount over maxSpeech, 02 the content score and 03 the grammar score, each over
        /// speechCount*5.
        /// </summary>
        [SerializeField]
        private CicleScore_AIConversationResult[] _aiConversationResultCircle01;

        [SerializeField]
        private CicleScore_AIConversationResult[] _aiConversationResultCircle02;

        [SerializeField]
        private CicleScore_AIConversationResult[] _aiConversationResultCircle03;

        /// <summary>
        /// Meters mirror the circles: group 01 shows the utterance count, 02 and 03 show the
        /// floored percentage of the matching score.
        /// </summary>
        [SerializeField]
        private MeterScore_AIConversationResult[] _aiConversationResultMeter01;

        [SerializeField]
        private MeterScore_AIConversationResult[] _aiConversationResultMeter02;

        [SerializeField]
        private MeterScore_AIConversationResult[] _aiConversationResultMeter03;

        /// <summary>
        /// Taken from PlayData in Start. SetEvaluation reads its medal and talkEval values.
        /// </summary>
        private StudyEnd _studyEnd;

        /// <summary>
        /// Starts as Result, and Start replaces it with the page type mapped from the lesson case.
        /// ChangePage sets it back to Result, and its next call leaves for the top scene.
        /// </summary>
        private PageType _nowPageType = PageType.Result;

        private List<RecommendationContent> _recommendationContentList = new List<RecommendationContent>();

        /// <summary>
        /// Feeds the recommendation buttons in CallAPI. The parent of _recommendationRoot is shown
        /// only while this list has entries.
        /// </summary>
        private List<WebApiManager.OrganizationLessonListResponse.ContentList> _recommendationList = new List<WebApiManager.OrganizationLessonListResponse.ContentList>();

        private readonly Vector3 _medalCenterPos = new Vector3(-72f, 82f, 0f);

        private readonly Vector3 _medalTalkPos = new Vector3(176f, -32f, 0f);

        private readonly Vector3 _medalContentPos = new Vector3(176f, -96f, 0f);

        /// <summary>
        /// Used together with _recommendContentPos only when the talk evaluation contents are
        /// visible, to place the recommendation text and list at fixed anchored positions.
        /// </summary>
        private readonly Vector3 _recommendTextPos = new Vector3(32f, -1012f, 0f);

        private readonly Vector3 _recommendContentPos = new Vector3(0f, -1028f, 0f);

        /// <summary>
        /// Computed once in Start by IsNextOrListButton. When true, ChangePage shows the
        /// lesson-list button in place of the next-lesson button.
        /// </summary>
        private bool _isLastContents;

        /// <summary>
        /// Grade from 0 to 4 that Start derives from the AI talk medal. SetEvaluation reads it only
        /// for an AI talk with feedback, and 0 falls to that switch's default.
        /// </summary>
        int aiTalkEval = 0;
        EnvisionAITalkMainController m_aiController;

        /// <summary>
        /// Runs once when the screen loads. Every branch below reads
        /// PlayData.Instance.PlayGameInfo.isOrgCase, so the previous scene must have set it.
        /// isOrganizationLessonLists.contens must hold at least one entry, because
        /// IsNextOrListButton calls Last on it.
        /// </summary>
        void Start()
        {
            // マルチタッチ停止
            Input.multiTouchEnabled = false;

            PlayData.Instance.m_japaneseConversation = false;
            this._studyEnd = PlayData.Instance.StudyEnd;

            // Worked out before any navigation, because ChangePage decides from this value whether
            // the next-lesson button or the lesson-list button appears.
            _isLastContents = IsNextOrListButton();
            this.gameObject.AddComponent<AudioSource>();

            // Set to true only for ROLEPLAYING, PRACTICE and VARIATION. Every other case,
            // including default, leaves it false, and no scenario is loaded.
            bool livedFlag = false;
            switch (PlayData.Instance.PlayGameInfo.isOrgCase)
            {
                case WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK:
                    livedFlag = false;
                    break;

                case WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE:
                    livedFlag = false;
                    break;

                case WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING:
                    livedFlag = false;
                    break;
                case WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE:
                    livedFlag = false;
                    break;

                case WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING:
                    livedFlag = true;
                    break;

                case WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE:
                    livedFlag = true;
                    break;
                case WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION:
                    livedFlag = true;
                    break;
                case WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING:
                    livedFlag = false;
                    break;

                default:
                    livedFlag = false;
                    break;
            }

            // The scenario key is PlayGameId as a decimal string, so id 12 loads "12". ChangePage
            // later unloads every loaded model when it leaves the Talk page.
            if (livedFlag)
            {
                // Envision Live2D モデル読み込み
                EnvisionScenarioManager act = new EnvisionScenarioManager();
                int chara = PlayData.Instance.PlayGameId;
                act.LoadScenario(chara.ToString());
            }


            // AI talk shows the advice label when feedback is on and the review label otherwise.
            // The three speaking cases show the review label and the rest show the result label.
            // ChangePage writes the result label once it reaches the result page.
            _title.text = PlayData.Instance.PlayGameInfo.isOrgCase switch
            {
                WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK => PlayData.Instance.IsTalkFeedBack ? "アドバイス" : "振り返り",
                WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE => "結果",
                WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING => "結果",
                WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE => "結果",
                WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING => "振り返り",
                WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE => "振り返り",
                WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION => "振り返り",
                WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING => "結果",
                _ => "結果",
            };

            // Every case not listed maps to PageType.Result. That case skips the first page: the
            // loop below shows page 4 at once and the navigation buttons are visible from the
            // start.
            PageType pageType = PlayData.Instance.PlayGameInfo.isOrgCase switch
            {
                WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK => PageType.Talk,
                WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE => PageType.Grammar,
                WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING => PageType.Vocabulary,
                WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE => PageType.Vocabulary,
                WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING => PageType.Talk,
                WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE => PageType.Talk,
                WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION => PageType.Talk,
                WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING => PageType.WordLearning,
                _ => PageType.Result,
            };

            this._nowPageType = pageType;

            // Each page is active only when its index equals the page type. For example, VARIATION
            // maps to Talk and leaves only index 0 on. Word learning in LPT Try mode reuses the
            // Vocabulary page at index 2 in place of index 3.
            for (int i = 0; i < this._pageObjs.Length; i++)
            {
                if (_nowPageType == PageType.WordLearning && PlayData.LPT.Try == PlayData.Instance.LPTMode)
                {
                    this._pageObjs[i].SetActive(2 == i);
                }
                else
                {
                    this._pageObjs[i].SetActive((int)_nowPageType == i);
                }
            }

            // For a Talk page the conversation log is normally filled in. For an AI talk whose
            // request has maxSpeech of -1, the log is skipped and ChangePage runs at once.
            if (_nowPageType == PageType.Talk)
            {
                var talk = false;

                if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK)
                {
                    // The request's maxSpeech is read only for the AI talk case. For ROLEPLAYING,
                    // PRACTICE and VARIATION, talk stays false and the log is always filled.
                    talk = PlayData.Instance.AiTalkGameEndApiRequest.maxSpeech == -1;
                }

                if (!talk)
                {
                    // 会話の一覧表示処理
                    EnvisionLogControl m_logControl = _pageObjs[0].gameObject.GetComponentInChildren<EnvisionLogControl>();

                    if (m_logControl != null)
                    {
                        m_logControl.SetLogList(PlayData.Instance.m_talkLogList);
                    }
                }
                else
                {
                    // Started by name, but this is the same coroutine the close and next buttons
                    // start. It moves straight to the result page.
                    StartCoroutine("ChangePage");
                }
            }

            // True only for ROLEPLAYING, PRACTICE and VARIATION, the same cases that load a
            // scenario above.
            bool visible = (
                PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING ||
                PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE ||
                PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION);
            foreach (var content in _talkEvaluationContents)
            {
                content.gameObject.SetActive(visible);
            }

            if (visible)
            {
                // Places the recommendation text and list at fixed anchored positions below the
                // talk evaluation block shown for these cases.
                _recommendationText.transform.GetComponent<RectTransform>().anchoredPosition = _recommendTextPos;
                _recommendationRoot.gameObject.transform.GetComponent<RectTransform>().anchoredPosition = _recommendContentPos;
            }
            else
            {
                _evaluationConentBG.SetActive(false);
                // When there is no evaluation block, the background is hidden and the top padding
                // of the layout group holding the recommendation list is set to 0, so the list
                // moves up.
                _recommendationRoot.transform.parent.gameObject.GetComponent<VerticalLayoutGroup>().padding.top = 0;
            }

            // Decides which score layout the else branch below uses: the AI talk groups or the
            // general groups.
            bool aiTalk = PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK;
            // Only word learning outside LPT Try mode takes this branch. Try mode falls to the
            // else branch and is handled like the other quiz cases.
            if(_nowPageType == PageType.WordLearning && PlayData.LPT.Try != PlayData.Instance.LPTMode){
                _etcGroups[0].SetActive(false);
                _etcGroups[1].SetActive(false);
                _aiTalkGroups[0].SetActive(false);
                _aiTalkGroups[1].SetActive(false);
                _wordLearningGroup[0].SetActive(true);
                _wordLearningGroup[1].SetActive(true);

                int i = 0;
                // Counts entries whose crrect flag is true. For flags true, false, true the count
                // is 2 and the max texts show "3". An empty list shows 0 of 0.
                for (int j = 0; j < PlayData.Instance.GameResult.orgPlayError.Count; j++) {
                if (PlayData.Instance.GameResult.orgPlayError[j].crrect)
                {
                    i++;
                }
            }
            
            for (int k = 0; k < _wordLearningRatioText.Length; k++)
            {
                _wordLearningRatioText[k].text = i.ToString();
            }
           
            for (int l = 0; l < _wordLearningMaxRatioText.Length; l++)
            {
                _wordLearningMaxRatioText[l].text = PlayData.Instance.GameResult.orgPlayError.Count.ToString();
            }
            // With this case and mode, SetEvaluation runs its talkEval branch, which also shifts
            // the rate and answer texts. Its last block then sets the nice-try sprite, the lowest
            // medal and "0".
            SetEvaluation();
                

            }
            else{
                // Both sides of the condition pick sprite index 3, so each case starts with that
                // medal. AI talk starts its rate at "100" and the rest start blank until
                // SetEvaluation or SetAnswerRate fills them.
                _medal.sprite = aiTalk ? _medalSprites[3] : _medalSprites[3];
                _animMedal.sprite = aiTalk ? _medalSprites[3] : _medalSprites[3];
                _achievementRate.text = aiTalk ? "100" : "";
                _animAchievementRate.text = aiTalk ? "100" : "";

                // Switches between the general score groups and the AI talk groups and hides the
                // word-learning groups. The feedback-off path below switches them back to the
                // general groups.
                _etcGroups[0].SetActive(!aiTalk);
                _etcGroups[1].SetActive(!aiTalk);
                _aiTalkGroups[0].SetActive(aiTalk);
                _aiTalkGroups[1].SetActive(aiTalk);
                _wordLearningGroup[0].SetActive(false);
                _wordLearningGroup[1].SetActive(false);

                if (aiTalk)
                {
                    // With feedback on, the scores come from the AI talk end request and the
                    // separate content (SC) and grammar (SG) totals stored in PlayData.
                    if (PlayData.Instance.IsTalkFeedBack)
                    {
                        Debug.Log("IsTalkFeedBack is " + PlayData.Instance.IsTalkFeedBack.ToString());

                        var result = PlayData.Instance.AiTalkGameEndApiRequest;
                        // Percentage of the allowed utterances that were used, so 6 of 8 gives 75.
                        // It is only logged.
                        float speehRatio = (float)result.speechCount / (float)result.maxSpeech * 100f;
                        // Point全体
                        int points = PlayData.Instance.AITalk_SC_Score + PlayData.Instance.AITalk_SG_Score;
                        // Read only for the log line below. The on-screen scores use the SC and SG
                        // totals.
                        int score = result.totalScore;
                        Debug.LogWarning($"totalScore:{points} {result.speechCount} {PlayData.Instance.AITalk_SC_Score} {PlayData.Instance.AITalk_SG_Score}");
                        int medal = 0;
                        aiTalkEval = 0;

                        // Maps the request medal to a sprite index and a grade: 1 gives sprite 3
                        // and grade 1, 2 gives 2 and 2, 3 gives 1 and 3, 5 gives 4 and 4. Any
                        // other value, such as 4 or 0, keeps sprite 0 and grade 0, which
                        // SetEvaluation handles in its default case.
                        switch(result.medal){
                            case 1:{
                                medal = 3;
                                aiTalkEval = 1;
                                break;
                            }
                            case 2:{
                                medal = 2;
                                aiTalkEval = 2;
                                break;
                            }
                            case 3:{
                                medal = 1;
                                aiTalkEval = 3;
                                break;
                            }
                            case 5:{
                                medal = 4;
                                aiTalkEval = 4;
                                break;
                            }
                        }

                        Debug.Log("回数割合" + speehRatio.ToString());
                        // When there was no utterance, every score division below is replaced by 0
                        // and the score texts become blank or the "-/-点" placeholder, so
                        // speechCount*5 is never used as a zero divisor.
                        bool speechCountExist = result.speechCount > 0;
                        if (_aiConversationResultCircle01.Length != 0)
                        {
                            for (int i = 0; i < _aiConversationResultCircle01.Length; i++)
                            {
                                // Share of the allowed utterances used, for example 6 over 8 gives
                                // 0.75.
                                _aiConversationResultCircle01[i].CircleRate = (float)result.speechCount / (float)result.maxSpeech;
                            }
                        }
                        if (_aiConversationResultCircle02.Length != 0)
                        {
                            for (int i = 0; i < _aiConversationResultCircle02.Length; i++)
                            {
                                // The maximum content score is 5 points per utterance. For
                                // example, SC 21 over 6 utterances gives 21 / 30 = 0.7.
                                _aiConversationResultCircle02[i].CircleRate = speechCountExist ? (float)PlayData.Instance.AITalk_SC_Score / (float)(result.speechCount * 5) : 0f;
                            }
                        }
                        if (_aiConversationResultCircle03.Length != 0)
                        {
                            for (int i = 0; i < _aiConversationResultCircle03.Length; i++)
                            {
                                _aiConversationResultCircle03[i].CircleRate = speechCountExist ? (float)PlayData.Instance.AITalk_SG_Score / (float)(result.speechCount * 5) : 0f;
                            }
                        }
                        if (_aiConversationResultMeter01.Length != 0)
                        {
                            for (int i = 0; i < _aiConversationResultMeter01.Length; i++)
                            {
                                _aiConversationResultMeter01[i].CountNumText = result.speechCount.ToString();
                                _aiConversationResultMeter01[i].CountMaxText = "/" + result.maxSpeech.ToString() + "回";
                                _aiConversationResultMeter01[i].SetCountAndMeter(result.speechCount, result.maxSpeech);
                            }
                        }
                        if (_aiConversationResultMeter02.Length != 0)
                        {
                            // Floored to a whole percentage for display: a rate of 0.7 shows "70",
                            // and 0.699 shows "69".
                            float rate = speechCountExist ? (float)PlayData.Instance.AITalk_SC_Score / (float)(result.speechCount * 5) : 0f;
                            for (int i = 0; i < _aiConversationResultMeter02.Length; i++)
                            {
                                _aiConversationResultMeter02[i].CountNumText = Mathf.FloorToInt(rate * 100f).ToString();
                                // The meter gets the raw score and its maximum, not the rate, so
                                // it works out its own fill.
                                _aiConversationResultMeter02[i].SetCountAndMeter(PlayData.Instance.AITalk_SC_Score, result.speechCount * 5);
                            }
                        }
                        if (_aiConversationResultMeter03.Length != 0)
                        {
                            float rate = speechCountExist ? (float)PlayData.Instance.AITalk_SG_Score / (float)(result.speechCount * 5) : 0f;
                            for (int i = 0; i < _aiConversationResultMeter03.Length; i++)
                            {
                                _aiConversationResultMeter03[i].CountNumText = Mathf.FloorToInt(rate * 100f).ToString();
                                _aiConversationResultMeter03[i].SetCountAndMeter(PlayData.Instance.AITalk_SG_Score, result.speechCount * 5);
                            }
                        }

                        for (int i = 0; i < _aiTalkCounts.Length; i++)
                        {
                            _aiTalkCounts[i].text = result.speechCount.ToString();
                        }
                        for (int i = 0; i < _aiTalkMaxCounts.Length; i++)
                        {
                            _aiTalkMaxCounts[i].text = "/" + result.maxSpeech.ToString() + "回";
                        }

                        for (int i = 0; i < _aiTalkContentScores.Length; i++)
                        {
                            _aiTalkContentScores[i].text = speechCountExist ? PlayData.Instance.AITalk_SC_Score.ToString() : "";
                        }

                        for (int i = 0; i < _aiTalkContentMaxScores.Length; i++)
                        {
                            // The maximum grows by 5 for each utterance, so 6 utterances show
                            // "/30点".
                            _aiTalkContentMaxScores[i].text = speechCountExist ? $"/{result.speechCount * 5}点" : "-/-点";
                        }

                        for (int i = 0; i < _aiTalkGrammarScores.Length; i++)
                        {
                            _aiTalkGrammarScores[i].text = speechCountExist ? PlayData.Instance.AITalk_SG_Score.ToString() : "";
                        }

                        for (int i = 0; i < _aiTalkGrammarMaxScores.Length; i++)
                        {
                            _aiTalkGrammarMaxScores[i].text = speechCountExist ? $"/{result.speechCount * 5}点" : "-/-点";
                        }

                        for (int i = 0; i < _aiTalkScores.Length; i++)
                        {
                            // Shows SC plus SG. With 6 utterances the maximum beside it is 60
                            // points, 10 for each.
                            _aiTalkScores[i].text = speechCountExist ? points.ToString() : "";
                        }

                        for (int i = 0; i < _aiTalkMaxScores.Length; i++)
                        {
                            _aiTalkMaxScores[i].text = speechCountExist ? $"/{result.speechCount * 10}点" : "-/-点";
                        }

                        for (int i = 0; i < _aiTalkMedals.Length; i++)
                        {
                            // Uses the 0 to 4 sprite index from the medal switch above.
                            _aiTalkMedals[i].sprite = _aiTalkMedalSprites[medal];
                        }

                        Debug.LogWarning($"speechRatio:{speehRatio}  scoreRatio:{score}  medal:{medal}  _aiTalkEval:{aiTalkEval}");

                        _panel.enabled = false;
                        _fadePanel.enabled = false;
                    }
                    else
                    {
                        // AITALK講座で振り返り機能がOFFの場合、講座完了
                        {
                            // With feedback off, the lesson is shown as complete: the general
                            // groups and complete marks appear and the rate texts are hidden.
                            // SetEvaluation's AI branch needs IsTalkFeedBack, so the grade set
                            // here is not read, and the evaluation comes from _studyEnd.talkEval.
                            aiTalkEval = 1;
                            _etcGroups[0].SetActive(true);
                            _etcGroups[1].SetActive(true);
                            _aiTalkGroups[0].SetActive(false);
                            _aiTalkGroups[1].SetActive(false);
                            _completeObj.SetActive(true);
                            _animCompleteObj.SetActive(true);
                            _achievementRate.gameObject.SetActive(false);
                            _animAchievementRate.gameObject.SetActive(false);
                            _panel.enabled = true;
                            _fadePanel.enabled = true;
                        }
                    }                    
                }

                // Called after the AI talk block so aiTalkEval already holds the grade derived
                // from the medal.
                SetEvaluation();

                bool isSentenceScramble = PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE;
                bool isLightning = PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING;
                bool isLightningPicture = PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE;
                bool isWordLearning = PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING;

                // The answer count is shown only for the sentence-scramble, lightning,
                // lightning-picture and word-learning cases.
                _answerText.gameObject.SetActive(isSentenceScramble || isLightning || isLightningPicture || isWordLearning);
                _animAnswerText.gameObject.SetActive(isSentenceScramble || isLightning || isLightningPicture || isWordLearning);
                // Runs after SetEvaluation and only when IsEnvisionFlag is set. It replaces the
                // achievement rate text with the computed percentage and shifts the texts again.
                if (PlayData.Instance.IsEnvisionFlag && (isSentenceScramble || isLightning || isLightningPicture || isWordLearning))
                {
                    SetAnswerRate();
                }
            }

            // On any first page except Result only the next button shows. A lesson that starts on
            // the Result page (the default case) shows next lesson, retry and lesson list at once.
            _nextBtn.gameObject.SetActive(!(this._nowPageType == PageType.Result));
            _nextLessonBtn.gameObject.SetActive(this._nowPageType == PageType.Result);
            _retryBtn.gameObject.SetActive(this._nowPageType == PageType.Result);
            _lessonListBtn.gameObject.SetActive(this._nowPageType == PageType.Result);


            // Each press starts a new coroutine. ChangePage disables close, next, next lesson and
            // retry as its first step, so pressing them again during the animation does nothing.
            this._closeBtn.onClick.AddListener(delegate { StartCoroutine(ChangePage()); });
            this._nextBtn.onClick.AddListener(delegate { StartCoroutine(ChangePage()); });
            this._nextLessonBtn.onClick.AddListener(delegate { StartCoroutine(NextLesson()); });
            this._retryBtn.onClick.AddListener(delegate { StartCoroutine(Retry()); });
            this._lessonListBtn.onClick.AddListener(delegate { ChangeTopScene(); });

            // Disabled buttons ignore clicks, so only the buttons that belong to the current page
            // respond even if others are visible.
            this._closeBtn.enabled = !(this._nowPageType == PageType.Result);
            this._nextBtn.enabled = !(this._nowPageType == PageType.Result);
            this._nextLessonBtn.enabled = (this._nowPageType == PageType.Result);
            this._retryBtn.enabled = (this._nowPageType == PageType.Result);
            this._lessonListBtn.enabled = (this._nowPageType == PageType.Result);

            // Runs after every field above is set, so the fade-in shows the finished layout.
            StartCoroutine(CallAPI());
        }

        /// <summary>
        /// Fades the screen out, rebuilds the recommendation buttons, then fades back in. Each fade
        /// is polled once per frame until FadeManager reports it has finished.
        /// </summary>
        IEnumerator CallAPI()
        {
            FadeManager.FadeOut();
            while (FadeManager.IsFade())
            {
                yield return null;
            }

            // The list is emptied before the loop, so the loop only sees entries added from here
            // on.
            _recommendationList.Clear();

            foreach (var data in _recommendationList)
            {
                var recommendation = Instantiate(_recommendationContent, _recommendationRoot);
                recommendation.gameObject.SetActive(true);

                // Each button gets its icon from GetIcon, its category label from GetTitle and the
                // lesson title. It also gets a click that starts RecommendationLesson with the
                // entry captured for that iteration.
                recommendation.SetInfo(_iconSprites[(int)GetIcon(data.contentCase)], GetTitle(data.contentCase), data.title, delegate { StartCoroutine(RecommendationLesson(data, 0)); });
            }
            // The whole recommendation section is hidden when there are no entries.
            _recommendationRoot.parent.gameObject.SetActive(_recommendationList.Count > 0);

            FadeManager.FadeIn();
            while (FadeManager.IsFade())
            {
                yield return null;
            }
        }

        /// <summary>
        /// Moves from the first page to the result page. On the result page itself it leaves for
        /// the study home scene instead.
        /// </summary>
        IEnumerator ChangePage()
        {
            // Leaving the Talk page unloads every loaded Live2D model, including the one loaded in
            // Start.
            if(_nowPageType == PageType.Talk){
                 //Live2Dモデルを破棄
                ModelManager.AllUnLoadLive2DModel();
                Debug.Log("Live2Dモデル破棄完了");
            }

            // The lesson-list button is not disabled here, and ChangePage's Result branch loads
            // the same scene it opens.
            this._closeBtn.enabled = false;
            this._nextBtn.enabled = false;
            this._nextLessonBtn.enabled = false;
            this._retryBtn.enabled = false;

            if (_nowPageType == PageType.Result)
            {
                ChangeTopScene();
            }
            else
            {
                // Hides the page that Start showed: index 2 for word learning in Try mode,
                // otherwise the page type's own index.
                if (_nowPageType == PageType.WordLearning && PlayData.LPT.Try == PlayData.Instance.LPTMode)
                {
                    this._pageObjs[2].SetActive(false);
                }
                else
                {
                    this._pageObjs[(int)_nowPageType].SetActive(false);
                }
                // Index 4 is the result page. The title and _nowPageType switch to Result so the
                // next close press takes the Result branch.
                this._pageObjs[4].SetActive(true);
                this._animation.Play();
                this._nowPageType = PageType.Result;

                this._title.text = "結果";

                _nextBtn.gameObject.SetActive(!(this._nowPageType == PageType.Result));
                // Exactly one of next lesson and lesson list appears, decided by _isLastContents.
                // Retry always appears.
                _nextLessonBtn.gameObject.SetActive(!_isLastContents);
                _retryBtn.gameObject.SetActive(this._nowPageType == PageType.Result);
                _lessonListBtn.gameObject.SetActive(_isLastContents);

                // Buttons stay disabled until the animation ends, so no navigation starts partway
                // through it.
                yield return new WaitWhile(() => _animation.isPlaying);
                _clearFillter.gameObject.SetActive(false);

                this._closeBtn.enabled = true;
                // Re-enables only the buttons that were just made visible.
                _nextLessonBtn.enabled = !_isLastContents;
                _retryBtn.enabled = true;
                _lessonListBtn.enabled = _isLastContents;

                // 音声データキャッシュ削除
                AzureSpeechServiceManager.DeleteAITalkFiles();
            }
        }



        /// <summary>
        /// Waits one frame, then reloads the portal for the same lesson through ChangeScene.
        /// </summary>
        IEnumerator Retry()
        {
            yield return null;

            ChangeScene();
        }

        /// <summary>
        /// Finds the lesson that follows the current one in the organization list and opens its
        /// portal. After the last lesson it goes to the study home scene instead.
        /// </summary>
        IEnumerator NextLesson()
        {
            yield return null;

            // Runs first so that smallItem.id holds the list's contentID, not an exContents id,
            // before the lookup below.
            CheckContents();

            // Takes the last index whose contentID matches and adds one. With ids A, B, C and B
            // current, nextNum is 2 and C opens. The current id must occur in the list, otherwise
            // Last throws InvalidOperationException.
            int nextNum = PlayData.Instance.isOrganizationLessonLists.contens
                .Select((p, i) => new { ID = p.contentID, Index = i })
                .Where(p => p.ID == PlayData.Instance.PlayGameInfo.smallItem.id).Last().Index + 1;

            // With C current, nextNum is 3, which is not less than the count of 3, so the top
            // scene loads instead.
            if (PlayData.Instance.isOrganizationLessonLists.contens.Count > nextNum)
            {
                PlayData.Instance.SetPlayGameInfoEnvision(PlayData.Instance.isOrganizationLessonLists.contens[nextNum]);

                // Every case opens its start popup in PortalModal; the speaking cases (403, 504-511) by the default.
                switch (PlayData.Instance.isOrganizationLessonLists.contens[nextNum].contentCase)
                {
                    case 716:
                    case 717:
                        SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
                        break;
                    case 714:
                        SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
                        break;
                    case 612:
                    case 620:
                        SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
                        break;
                    case 621:
                        // For case 621 the first entry of variationContentLists is applied after
                        // the parent entry, so its values take effect over those just set.
                        if (PlayData.Instance.isOrganizationLessonLists.contens[nextNum].variationContentLists[0] != null)
                        {
                            PlayData.Instance.SetPlayGameInfoEnvisionVariation(PlayData.Instance.isOrganizationLessonLists.contens[nextNum].variationContentLists[0]);
                        }

                        SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
                        break;

                    case 619:
                        SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
                        break;
                    case 722:
                    default:
                        SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
                        break;
                }
            }
            else
            {
                ChangeTopScene();
            }
        }

        /// <summary>
        /// Waits one frame, applies the chosen recommendation as the current lesson and opens its
        /// portal. The index argument is not read.
        /// </summary>
        IEnumerator RecommendationLesson(WebApiManager.OrganizationLessonListResponse.ContentList data, int index)
        {
            yield return null;
            PlayData.Instance.SetPlayGameInfoEnvision(data);

            SceneChanger.LoadScene(SceneChanger.Scene.PortalModal, SceneChanger.TransType.Loading);
        }

        /// <summary>
        /// Every case maps to PortalModal, including unlisted ones. PlayGameInfo is not replaced
        /// here, so the same lesson reopens, with only the id remap done by CheckContents.
        /// </summary>
        void ChangeScene()
        {
            SceneChanger.Scene scene = PlayData.Instance.PlayGameInfo.isOrgCase switch
            {
                WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING => SceneChanger.Scene.PortalModal,
                WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE => SceneChanger.Scene.PortalModal,
                WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE => SceneChanger.Scene.PortalModal,
                WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING => SceneChanger.Scene.PortalModal,
                WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK => SceneChanger.Scene.PortalModal,
                _ => SceneChanger.Scene.PortalModal,
            };

            CheckContents();

            SceneChanger.LoadScene(scene, SceneChanger.TransType.Loading);
        }

        /// <summary>
        /// For PRACTICE, VARIATION and WORDLEARNING, the current smallItem.id may be an exContents
        /// id. This method finds the entry that lists it and writes back that entry's contentID.
        /// The change is made in the shared PlayData, and if nothing matches the id is left
        /// unchanged.
        /// </summary>
        private void CheckContents()
        {
            if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE)
            {
                // Searches only top-level entries, matching their exContents against the current
                // id.
                var playGameId = PlayData.Instance.isOrganizationLessonLists.contens.FirstOrDefault(x => x.exContents == PlayData.Instance.PlayGameInfo.smallItem.id);
                if (playGameId != null)
                {
                    PlayData.Instance.PlayGameInfo.smallItem.id = playGameId.contentID;
                }
            }
            else if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION)
            {
                // Searches the variation lists of entries whose contentCase is 621 and takes the
                // first match.
                var playGameId = PlayData.Instance.isOrganizationLessonLists.contens
                        .Where(x => x.contentCase == 621)
                        .SelectMany(x => x.variationContentLists)
                        .FirstOrDefault(x => x.exContents == PlayData.Instance.PlayGameInfo.smallItem.id);

                if (playGameId != null)
                {
                    PlayData.Instance.PlayGameInfo.smallItem.id = playGameId.contentID;
                }
            }
            else if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING)
            {
                // Same search as for VARIATION, but over entries whose contentCase is 722.
                var playGameId = PlayData.Instance.isOrganizationLessonLists.contens
                        .Where(x => x.contentCase == 722)
                        .SelectMany(x => x.variationContentLists)
                        .FirstOrDefault(x => x.exContents == PlayData.Instance.PlayGameInfo.smallItem.id);

                if (playGameId != null)
                {
                    PlayData.Instance.PlayGameInfo.smallItem.id = playGameId.contentID;
                }
            }
        }


        /// <summary>
        /// Releases asset bundles when required, remaps the lesson id, marks the top page to open,
        /// and loads the study home scene.
        /// </summary>
        private void ChangeTopScene()
        {
            // Every case except INTERVIEW and SENTENCESCRAMBLE releases a bundle. READING releases
            // the speech-training bundle and the rest release the SayIt bundle.
            if (IsMakeCheckVoiceBtn())
            {
                if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.READING)
                {
                    DataManager.Instance.UnLoadSpeachTrainingAssetBundleORG();
                }
                else
                {
                    DataManager.Instance.UnloadSayItAssetBundle();
                }
            }

            CheckContents();

            // Clears the category and sets the organization top flag so the home scene opens on
            // the organization page.
            PlayData.Instance.isPageTop = PlayData.Category.Non;
            PlayData.Instance.isPageTopORG = true;

            SceneChanger.LoadScene(SceneChanger.Scene.StudyHome, SceneChanger.TransType.Loading);
        }

        /// <summary>
        /// Returns false only for INTERVIEW and SENTENCESCRAMBLE, and true for every other case,
        /// including any case not named.
        /// </summary>
        private bool IsMakeCheckVoiceBtn()
        {
            switch (PlayData.Instance.PlayGameInfo.isOrgCase)
            {
                case WebApiManager.OrganizationLessonListResponse.ContentCase.INTERVIEW:
                case WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Decides whether the result page offers the lesson list (true) or the next lesson
        /// (false).
        /// </summary>
        private bool IsNextOrListButton()
        {
            // VARIATION always counts as the last lesson, so it never shows the next-lesson
            // button.
            if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION)
            {
                return true;
            }

            // Compares the current id with both ids of the final list entry, so a match on either
            // contentID or exContents counts as last. The list must not be empty, because Last
            // throws on an empty sequence.
            var last = PlayData.Instance.isOrganizationLessonLists.contens.Last();
            if (PlayData.Instance.PlayGameInfo.smallItem.id == last.contentID || PlayData.Instance.PlayGameInfo.smallItem.id == last.exContents)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the evaluation sprite, message, medal and sometimes the rate text. Three exclusive
        /// branches cover quiz cases, AI talk with feedback, and everything else. A final block
        /// then overrides the result for word learning outside Try mode.
        /// </summary>
        private void SetEvaluation()
        {

            // Quiz cases grade by _studyEnd.medal. Word learning joins them only in LPT Try mode
            // while its page type is still WordLearning, which holds when Start calls this.
            if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING
            || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE
            || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE
            || (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING && this._nowPageType == PageType.WordLearning && PlayData.LPT.Try == PlayData.Instance.LPTMode))
            {             
                // Medal 1 to 4 selects evaluation sprites 4, 2, 1, 0 and medal sprites 3, 2, 1, 0.
                // Any other value leaves the sprites and texts as Start set them. The rate text is
                // not set here, because SetAnswerRate fills it.
                switch (_studyEnd.medal)
                {
                    case 1:
                        _evaluation.sprite = _evaluationSprites[4];
                        _animEvaluation.sprite = _evaluationSprites[4];
                        _evaluationText.text = "バッチリですね！\n英会話、ぜひ楽しんでください！";
                        _animEvaluationText.text = "バッチリですね！\n英会話、ぜひ楽しんでください！";
                        _medal.sprite = _medalSprites[3];
                        _animMedal.sprite = _medalSprites[3];
                    break;

                    case 2:
                        _evaluation.sprite = _evaluationSprites[2];
                        _animEvaluation.sprite = _evaluationSprites[2];
                        _evaluationText.text = "しっかり予習・復習できていますね。\n英会話ぜひ実践してみてください！";
                        _animEvaluationText.text = "しっかり予習・復習できていますね。\n英会話ぜひ実践してみてください！";
                        _medal.sprite = _medalSprites[2];
                        _animMedal.sprite = _medalSprites[2];
                    break;

                    case 3:
                        _evaluation.sprite = _evaluationSprites[1];
                        _animEvaluation.sprite = _evaluationSprites[1];
                        _evaluationText.text = "その調子です！\nさらなるレベルアップを目指しましょう！";
                        _animEvaluationText.text = "その調子です！\nさらなるレベルアップを目指しましょう！";
                        _medal.sprite = _medalSprites[1];
                        _animMedal.sprite = _medalSprites[1];
                    break;

                    case 4:
                        _evaluation.sprite = _evaluationSprites[0];
                        _animEvaluation.sprite = _evaluationSprites[0];
                        _evaluationText.text = "練習あるのみです！\nぜひもう一度チャレンジしてみてください！";
                        _animEvaluationText.text = "練習あるのみです！\nぜひもう一度チャレンジしてみてください！";
                        _medal.sprite = _medalSprites[0];
                        _animMedal.sprite = _medalSprites[0];
                    break;
                }

                // The medal images are enabled whatever the medal value was.
                _medal.enabled = true;
                _animMedal.enabled = true;
            }
            else if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK
                && PlayData.Instance.IsTalkFeedBack)
            {
                // Grades 1 to 4 select evaluation sprites 4, 2, 1, 5, and any other grade,
                // including 0, selects sprite 3. The medal images are left alone, because Start
                // already set the AI talk medals.
                switch (aiTalkEval)
                {
                    case 1:
                        _evaluation.sprite = _evaluationSprites[4];
                        _animEvaluation.sprite = _evaluationSprites[4];
                        _evaluationText.text = "バッチリですね！\n英会話、ぜひ楽しんでください！";
                        _animEvaluationText.text = "バッチリですね！\n英会話、ぜひ楽しんでください！";
                    break;

                    case 2:
                        _evaluation.sprite = _evaluationSprites[2];
                        _animEvaluation.sprite = _evaluationSprites[2];
                        _evaluationText.text = "しっかり予習・復習できていますね。\n英会話ぜひ実践してみてください！";
                        _animEvaluationText.text = "しっかり予習・復習できていますね。\n英会話ぜひ実践してみてください！";
                    break;

                    case 3:
                        _evaluation.sprite = _evaluationSprites[1];
                        _animEvaluation.sprite = _evaluationSprites[1];
                        _evaluationText.text = "その調子です!\nさらなるレベルアップを目指しましょう！";
                        _animEvaluationText.text = "その調子です!\nさらなるレベルアップを目指しましょう！";
                    break;

                    case 4:
                        _evaluation.sprite = _evaluationSprites[5];
                        _animEvaluation.sprite = _evaluationSprites[5];
                        _evaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう";
                        _animEvaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう";
                    break;
                    
                    default:
                        _evaluation.sprite = _evaluationSprites[3];
                        _animEvaluation.sprite = _evaluationSprites[3];
                        _evaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう！";
                        _animEvaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう！";
                        break;
                }
            }
            else
            {
                // talkEval 1 to 4 gives rates of 100, 75, 50 and 25, with medal sprites 3 to 0.
                // Grade 4 without any utterance and unknown grades show 0 and the nice-try
                // message.
                switch (_studyEnd.talkEval)
                {
                    case 1:
                        _evaluation.sprite = _evaluationSprites[4];
                        _animEvaluation.sprite = _evaluationSprites[4];
                        _evaluationText.text = "バッチリですね！\n英会話、ぜひ楽しんでください！";
                        _animEvaluationText.text = "バッチリですね！\n英会話、ぜひ楽しんでください！";
                        _medal.sprite = _medalSprites[3];
                        _animMedal.sprite = _medalSprites[3];
                        _achievementRate.text = "100";
                        _animAchievementRate.text = "100";
                    break;

                    case 2:
                        _evaluation.sprite = _evaluationSprites[2];
                        _animEvaluation.sprite = _evaluationSprites[2];
                        _evaluationText.text = "しっかり予習・復習できていますね。\n英会話ぜひ実践してみてください！";
                        _animEvaluationText.text = "しっかり予習・復習できていますね。\n英会話ぜひ実践してみてください！";
                        _medal.sprite = _medalSprites[2];
                        _animMedal.sprite = _medalSprites[2];
                        _achievementRate.text = "75";
                        _animAchievementRate.text = "75";
                    break;

                    case 3:
                        _evaluation.sprite = _evaluationSprites[1];
                        _animEvaluation.sprite = _evaluationSprites[1];
                        _evaluationText.text = "その調子です!\nさらなるレベルアップを目指しましょう！";
                        _animEvaluationText.text = "その調子です!\nさらなるレベルアップを目指しましょう！";
                        _medal.sprite = _medalSprites[1];
                        _animMedal.sprite = _medalSprites[1];
                        _achievementRate.text = "50";
                        _animAchievementRate.text = "50";
                    break;

                    case 4:
                        // Grade 4 shows 25 only when at least one utterance was recorded.
                        // Otherwise it falls to the zero result, like the default case.
                        if (PlayData.Instance.SpeechCount > 0)
                        {
                            _evaluation.sprite = _evaluationSprites[0];
                            _animEvaluation.sprite = _evaluationSprites[0];
                            _evaluationText.text = "練習あるのみです！\nぜひもう一度チャレンジしてみてください！";
                            _animEvaluationText.text = "練習あるのみです！\nぜひもう一度チャレンジしてみてください！";
                            _medal.sprite = _medalSprites[0];
                            _animMedal.sprite = _medalSprites[0];
                            _achievementRate.text = "25";
                            _animAchievementRate.text = "25";
                        }
                        else
                        {
                            _evaluation.sprite = _evaluationSprites[3];
                            _animEvaluation.sprite = _evaluationSprites[3];
                            _evaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう！";
                            _animEvaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう！";
                            _medal.sprite = _medalSprites[0];
                            _animMedal.sprite = _medalSprites[0];
                            _achievementRate.text = "0";
                            _animAchievementRate.text = "0";
                        }
                    break;
                    
                    default:
                        _evaluation.sprite = _evaluationSprites[3];
                        _animEvaluation.sprite = _evaluationSprites[3];
                        _evaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう！";
                        _animEvaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう！";
                        _medal.sprite = _medalSprites[0];
                        _animMedal.sprite = _medalSprites[0];
                        _achievementRate.text = "0";
                        _animAchievementRate.text = "0";
                        break;
                }

                // Every case that reaches this branch except AI talk enables the medal images and
                // moves both rate and answer texts.
                if (PlayData.Instance.PlayGameInfo.isOrgCase != WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK)
                {
                    _medal.enabled = true;
                    _animMedal.enabled = true;

                    // Moves the plain and animated rate and answer texts 78.4 units right and 5
                    // units down from their current positions. The offsets add up, so each extra
                    // call shifts them again.
                    var rate = _achievementRate.gameObject.transform.localPosition;
                    var text = _answerText.gameObject.transform.localPosition;

                    rate.x += 78.4f;
                    text.x += 78.4f;

                    _achievementRate.gameObject.transform.localPosition = new Vector3(rate.x, rate.y - 5, rate.z);
                    _answerText.gameObject.transform.localPosition = new Vector3(text.x, text.y - 5, text.z);

                    rate = _animAchievementRate.gameObject.transform.localPosition;
                    text = _animAnswerText.gameObject.transform.localPosition;

                    rate.x += 78.4f;
                    text.x += 78.4f;

                    _animAchievementRate.gameObject.transform.localPosition = new Vector3(rate.x, rate.y - 5, rate.z);
                    _animAnswerText.gameObject.transform.localPosition = new Vector3(text.x, text.y - 5, text.z);
                }
            }
            // Runs after the branches above. For word learning outside Try mode it overwrites the
            // talkEval result with sprite 5, the lowest medal and a rate of "0", but keeps the
            // text shift already applied.
            if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING && this._nowPageType == PageType.WordLearning && PlayData.LPT.Try != PlayData.Instance.LPTMode)
            {
                _evaluation.sprite = _evaluationSprites[5];
                _animEvaluation.sprite = _evaluationSprites[5];
                _evaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう！";
                _animEvaluationText.text = "ナイストライ！\nどんどんチャレンジしていきましょう！";
                _medal.sprite = _medalSprites[0];
                _animMedal.sprite = _medalSprites[0];
                _achievementRate.text = "0";
                _animAchievementRate.text = "0";
            }

        }

        /// <summary>
        /// Writes the correct and total counts, the floored percentage, and the text offsets for
        /// the quiz cases.
        /// </summary>
        private void SetAnswerRate()
        {
            int answer = 0;
            int questions = 0;
            // Sentence scramble reads its counts from MiniGameEnd. The lightning cases and word
            // learning read StudyEnd. Any other case leaves both at 0.
            if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE)
            {
                answer = PlayData.Instance.MiniGameEnd.correctNum;
                questions = PlayData.Instance.MiniGameEnd.questionsNum;
            }
            else if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING
             || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE
             || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING)
            {
                answer = PlayData.Instance.StudyEnd.correctNum;
                questions = PlayData.Instance.StudyEnd.questionsNum;
            }


            _answerText.text = answer.ToString();
            _answerTotalText.text = questions.ToString();
            _animAnswerText.text = answer.ToString();
            _animAnswerTotalText.text = questions.ToString();
            // A count of 10 or more has two digits, so the text after it moves 18 units right. A
            // count of 9 leaves it in place.
            if(questions >= 10)
            {
                _answerAfterTextRect.localPosition = new Vector2(_answerAfterTextRect.localPosition.x + 18f, _answerAfterTextRect.localPosition.y);
                _animAnswerAfterTextRect.localPosition = new Vector2(_animAnswerAfterTextRect.localPosition.x + 18f, _animAnswerAfterTextRect.localPosition.y);
            }

            // The rate is floored, so 7 of 9 correct gives 77.7 and shows "77". Keep the float
            // casts: integer division would give 0 for every score below 100%. With no questions
            // the rate is 0: 0/0 is NaN, whose cast to int differs by processor.
            int rate = questions > 0 ? Mathf.FloorToInt(((float)answer / (float)questions) * 100f ) : 0;
            _achievementRate.text = rate.ToString();

            var achievementRatePos = _achievementRate.gameObject.transform.localPosition;
            var answerTextPos = _answerText.gameObject.transform.localPosition;
            // All four cases that Start passes here move the texts 78.4 units right. Every call
            // also moves them 19 units down, relative to where they are now.
            if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING
                || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE
                || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE
                || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING)
            {
                achievementRatePos.x += 78.4f;
                answerTextPos.x += 78.4f;
            }
            _achievementRate.gameObject.transform.localPosition = new Vector3(achievementRatePos.x, achievementRatePos.y - 19f, achievementRatePos.z);
            _answerText.gameObject.transform.localPosition = new Vector3(answerTextPos.x, answerTextPos.y - 19f, answerTextPos.z);


            _animAchievementRate.text = rate.ToString();

            achievementRatePos = _animAchievementRate.gameObject.transform.localPosition;
            answerTextPos = _animAnswerText.gameObject.transform.localPosition;
            if (PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING
                || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE
                || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE
                || PlayData.Instance.PlayGameInfo.isOrgCase == WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING)
            {
                achievementRatePos.x += 78.4f;
                answerTextPos.x += 78.4f;
            }
            _animAchievementRate.gameObject.transform.localPosition = new Vector3(achievementRatePos.x, achievementRatePos.y - 19f, achievementRatePos.z);
            _animAnswerText.gameObject.transform.localPosition = new Vector3(answerTextPos.x, answerTextPos.y - 19f, answerTextPos.z);
        }

        /// <summary>
        /// Rebuilds orgPlayError as up to three incorrect entries, newest first, followed by the
        /// correct entries found before the third incorrect one, also newest first.
        /// </summary>
        void VocabularyAnsSort()
        {
            var list = new List<OrgPlayError>();
            int errorCount = 0;
            // 誤答の件数は3件まで
            for (int i = 0; i < PlayData.Instance.GameResult.orgPlayError.Count; i++)
            {
                // Stops scanning once three incorrect entries have been collected. Fewer than
                // three simply ends the scan at the end of the list.
                if (!PlayData.Instance.GameResult.orgPlayError[i].crrect)
                {
                    list.Add(PlayData.Instance.GameResult.orgPlayError[i]);
                    errorCount++;

                    if (errorCount >= 3)
                        break;
                }
            }
            // 誤答は問題が新しい順に並び替える
            list.Sort(CompareByTime);
            // 正答のリスト取得
            var list2 = new List<OrgPlayError>();
            int correctCount = 0;
            // Despite its name, correctCount is increased on each incorrect entry. For the order
            // C, W, C, W, C, W, C, the scan collects the correct entries at 0, 2 and 4 and stops
            // at index 5, so the one at index 6 is left out.
            for (int i = 0; i < PlayData.Instance.GameResult.orgPlayError.Count; i++)
            {
                if (PlayData.Instance.GameResult.orgPlayError[i].crrect)
                {
                    list2.Add(PlayData.Instance.GameResult.orgPlayError[i]);
                }
                else
                {
                    correctCount++;

                    if (correctCount >= 3)
                        break;
                }
            }

            // 正答は問題が新しい順に並び替える
            list2.Sort(CompareByTime);

            // 新しい順に並び替えた誤答の後ろに正答を追加する
            list.AddRange(list2);
            // Replaces the shared list, so anything reading GameResult.orgPlayError afterwards
            // sees only the shortened, reordered entries.
            PlayData.Instance.GameResult.orgPlayError = list;
        }

        /// <summary>
        /// Orders by realTime, newest (largest) first. Equal times fall back to isNo in ascending
        /// order. The method never returns 0, so two entries with equal time and equal isNo both
        /// report the first as later.
        /// </summary>
        static int CompareByTime(OrgPlayError a, OrgPlayError b)
        {
            // 時刻が同じ場合は番号順に並び替える
            if (a.realTime == b.realTime)
            {
                // For equal times, isNo 2 sorts before isNo 5. Equal numbers return 1.
                if (a.isNo < b.isNo)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                // realTime 50 sorts before realTime 30, so later times come first.
                if (a.realTime > b.realTime)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Maps an integer content case to an icon type. CallAPI uses the result as an index into
        /// _iconSprites. Word learning and every unlisted case get the Practice icon.
        /// </summary>
        IconType GetIcon(int contentCase)
        {
            IconType iconType = contentCase switch
            {
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK => IconType.AITalk,
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE => IconType.Grammar,
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING => IconType.Vocabulary,
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE => IconType.Vocabulary,
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING => IconType.Practice,
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE => IconType.Practice,
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION => IconType.Variation,
                _ => IconType.Practice,
            };

            return iconType;
        }

        /// <summary>
        /// Maps an integer content case to the category label shown on a recommendation button. AI
        /// talk and unlisted cases get an empty label.
        /// </summary>
        string GetTitle(int contentCase)
        {
            string title = contentCase switch
            {
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.AITALK => "",
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.SENTENCESCRAMBLE => "Grammar",
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNING => "Vocabulary",
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.LIGHTNINGPICTURE => "Vocabulary",
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.ROLEPLAYING => "Practice",
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.PRACTICE => "Practice",
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.VARIATION => "Variation",
                (int)WebApiManager.OrganizationLessonListResponse.ContentCase.WORDLEARNING => "WordLearning",
                _ => "",
            };

            return title;
        }
    }
}
