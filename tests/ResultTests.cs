/*
 * Tests the organisation result scene "ResultORG" in two ways. End-to-end tests log in, play a
 * content through commands and check the screen and its buttons. Rule tests use ResultOf to build
 * the PlayData a finished content leaves (lesson list, play info, StudyEnd, word list, talk log)
 * and then load the scene directly. Screen state is read from the "show" dump or through
 * GameObject.Find in Text, Sprite and Shown. Games and the AI conversation open on a word list or
 * log page and reach the score page only after _nextBtn, so their medal checks follow that tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Project.Common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Project.Common.WebApiManager;

/// <summary>
/// The result screen: a lesson ending on it and its buttons, a word of a game's list heard again; the rules
/// it rests on (the medal, message and rate of each page kind, the AI conversation's scores, the next content).
/// </summary>
public class ResultTests
{
    const string LogIn = "wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4\n";
    /// <summary>
    /// Unlike the debug tests' version, this one stops at the unit's lesson list with the news
    /// closed, so each test chooses the lesson itself.
    /// </summary>
    const string OpenUnit = "tap はじめての英会話/m_button\nwait 1\ntap はじめての英会話/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\ntap m_okButton\nwait 8\ntap _closeButton\nwait 1\n";

    /// <summary>The first lesson's translation played to its end: "Hello" and "Goodbye" said right, "Thank you" wrong.</summary>
    static void PlayTranslation(App app)
    {
        // The keys are the Japanese prompts read from the screen, so the prompts may come in any
        // order. "ありがとう" answered with "Good morning" is the one wrong answer, giving 2 of 3
        // right.
        var answers = new Dictionary<string, string> { { "こんにちは", "Hello" }, { "ありがとう", "Good morning" }, { "さようなら", "Goodbye" } };
        app.Run("tap Content1/_button\nwait 3\ntap m_okButton\nwait 5");
        for (int i = 0; i < 3; i++)
        {
            // The third turn waits 8 instead of 4 because the result scene loads after it.
            app.Run($"say {answers[Text("m_envJapaneseText")]}\nwait 5\ntap m_envGotoNext\nwait {(i < 2 ? 4 : 8)}");
        }
    }

    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    /// <summary>
    /// Null when the Image has no sprite.
    /// </summary>
    static string Sprite(string name) => GameObject.Find(name).GetComponent<Image>().sprite?.name;
    /// <summary>
    /// GameObject.Find returns only active objects, so a hidden object counts as not shown.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void SpeakingLessonEndsOnItsResultWhoseButtonsRetryGoOnOrGoBack()
    {
        using var app = new App(withServer: true);
        app.Server.State.SetPaid("S0001", true);
        app.Run(LogIn + OpenUnit + "tap Lesson1\nwait 2");
        PlayTranslation(app);

        // 2 of 3 right: silver, "75", no answer count (a speaking lesson has none), the three buttons.
        Assert.Equal("ResultORG", app.Scene);
        var result = app.Run("show");
        Assert.Contains("_medal (image _medalSprites[2])", result);
        // The rate is 75 rather than 67 because a speaking result's rate comes from its grade, not
        // its count; SpeakingResultIsGradedByItsTalkEvaluation shows grade 2 giving 75.
        Assert.Contains("_achievementRate \"75\"", result);
        Assert.Contains("_evaluationText \"しっかり予習・復習できていますね。\\n英会話ぜひ実践してみてください！\"", result);
        Assert.False(Shown("_answerText"));
        Assert.False(Shown("Param1"));
        foreach (var button in new[] { "_nextLessonBtn", "_retryBtn", "_lessonListBtn" }) Assert.Contains(button + " <button>", result);

        // Retry: the same lesson's start popup.
        var retry = app.Run("tap _retryBtn\nwait 5\nshow");
        // Retry goes back to the same lesson's start popup in the PortalModal scene.
        Assert.Equal("PortalModal", app.Scene);
        Assert.Contains("m_titleText \"単語を英語で言おう\"", retry);

        // Played again, all right: gold; the lesson list goes back to the lesson's contents.
        app.Run("tap m_okButton\nwait 5");
        for (int i = 0; i < 3; i++)
        {
            string answer = new Dictionary<string, string> { { "こんにちは", "Hello" }, { "ありがとう", "Thank you" }, { "さようなら", "Goodbye" } }[Text("m_envJapaneseText")];
            app.Run($"say {answer}\nwait 5\ntap m_envGotoNext\nwait {(i < 2 ? 4 : 8)}");
        }
        // With all three right, the rate is 100 and the medal uses index 3.
        Assert.Equal("100", Text("_achievementRate"));
        Assert.Equal("_medalSprites[3]", Sprite("_medal"));
        app.Run("tap _lessonListBtn\nwait 5");
        Assert.Equal("StudyHome", app.Scene);
        Assert.True(Shown("Content1"));

        // Next lesson: the lesson's next content, the sentences' translation, in its start popup.
        PlayTranslation(app);
        var next = app.Run("tap _nextLessonBtn\nwait 5\nshow");
        Assert.Equal("PortalModal", app.Scene);
        Assert.Contains("m_titleText \"文を英語で言おう\"", next);
        // The next content after the played translation is 5002 in the server's lesson list.
        Assert.Equal(5002, PlayData.Instance.PlayGameInfo.smallItem.id);
    }

    [Fact]
    public void GamesWordsShowWithTheirMarksAndAWordIsHeardAgain()
    {
        using var app = new App(withServer: true);
        app.Server.State.SetPaid("S0001", true);
        app.Run(LogIn + OpenUnit + "tap Lesson1\nwait 2");
        // The picture game: apple and dog right, the sound-only cat wrong, book right (the cards' places are seeded).
        app.Run("tap Content5/_button\nwait 3\ntap m_okButton\nwait 3\ntap Card1\nwait 4\ntap Card2\nwait 4\ntap Card1\nwait 4\ntap Card3\nwait 8");
        Assert.Equal("ResultORG", app.Scene);

        var words = app.Run("show");
        // Keeping only the mark and word lines, in screen order, pairs each word with its mark:
        // index 0 marks a right answer and index 1 a wrong one.
        var rows = words.Split('\n').Where(l => l.Contains("_questionText") || l.Contains("_ansIcon")).Select(l => l.Trim()).ToArray();
        Assert.Equal(new[]
        {
            "_ansIcon (image _ansSprites[0])", "_questionText \"apple\"",
            "_ansIcon (image _ansSprites[0])", "_questionText \"dog\"",
            "_ansIcon (image _ansSprites[1])", "_questionText \"cat\"",
            "_ansIcon (image _ansSprites[0])", "_questionText \"book\"",
        }, rows);

        // A word's speaker plays its clip from the game's bundle.
        int played = AudioSource.Played.Count;
        // AudioSource.Played records clip names. Skipping the count taken before the tap leaves
        // only the clip played by this tap, here the first word's.
        app.Run("tap _questionSpeaker\nwait 2");
        Assert.Equal(new[] { "q_1_w_0" }, AudioSource.Played.Skip(played));

        // Next: the result page, 3 of 4 right.
        var result = app.Run("tap _nextBtn\nwait 3\nshow");
        // The count 3 of 4 gives 75. _lessonListBtn is absent because the lesson has a content
        // after this one.
        Assert.Contains("_answerText \"3\"", result);
        Assert.Contains("_answerTotalText \"4\"", result);
        Assert.Contains("_achievementRate \"75\"", result);
        Assert.Contains("_medal (image _medalSprites[2])", result);
        Assert.DoesNotContain("_lessonListBtn", result);
    }

    // ---- the rules, on the screen loaded over a lesson set up as its end leaves it ----

    static OrganizationLessonListResponse.ContentList Content(int id, int contentCase, int lpt = 1) =>
        new OrganizationLessonListResponse.ContentList { contentID = id, contentCase = contentCase, title = "c" + id, lpt = lpt, mode = 1 };

    /// <summary>The lesson's list: a translation, a reading, the picture game, the word cards (learn, then practice), the vocabulary game.</summary>
    static OrganizationLessonListResponse.LessonList Lesson() => new OrganizationLessonListResponse.LessonList
    {
        contens = { Content(5001, 508), Content(5003, 403), Content(5005, 716), Content(5006, 722, 1), Content(5006, 722, 2), Content(5007, 714) },
    };

    /// <summary>The result screen after the lesson's content of that id (its last entry) ended as set up.</summary>
    static App ResultOf(int contentId, Action<PlayData> setup, OrganizationLessonListResponse.LessonList lesson = null)
    {
        var app = new App();
        // Runs the startup first, then overwrites the shared PlayData with the state a finished
        // content would leave.
        app.Run("wait 3");
        var data = PlayData.Instance;
        data.IsEnvisionFlag = true;
        data.isOrganization = true;
        data.isOrganizationLessonLists = lesson ?? Lesson();
        // Last picks the final entry with that id, so 5006 resolves to the lpt 2 entry. The next
        // content is then found after that entry.
        data.SetPlayGameInfoEnvision(data.isOrganizationLessonLists.contens.Last(c => c.contentID == contentId));
        // Cleared before setup so the result holds only the words and scores the test adds.
        data.GameResultClear();
        setup(data);
        app.Run("load ResultORG\nwait 2");
        return app;
    }

    /// <summary>
    /// The same text fills the word, the answer and the voice text; the right flag decides the
    /// word's mark and its learned or not-learned group.
    /// </summary>
    static OrgPlayError Word(string word, bool right) => new OrgPlayError { isString = word, answerEn = word, VoiceText = word, crrect = right, lightningIsNo = 1 };

    [Theory]
    [InlineData(1, "_medalSprites[3]", "_evaluationSprites[4]", "100", "バッチリですね！")]
    [InlineData(2, "_medalSprites[2]", "_evaluationSprites[2]", "75", "しっかり予習・復習できていますね。")]
    [InlineData(3, "_medalSprites[1]", "_evaluationSprites[1]", "50", "その調子です!")]
    [InlineData(4, "_medalSprites[0]", "_evaluationSprites[3]", "0", "ナイストライ！")]
    [InlineData(5, "_medalSprites[0]", "_evaluationSprites[3]", "0", "ナイストライ！")]
    public void SpeakingResultIsGradedByItsTalkEvaluation(int talkEval, string medal, string evaluation, string rate, string message)
    {
        // Only talkEval grades a speaking result. 1 of 3 right would be 33, yet the rate follows
        // the grade: 1 gives 100, 2 gives 75, 3 gives 50, and 4 or 5 give 0. Grades 4 and 5 share
        // medal index 0 and evaluation index 3.
        using var app = ResultOf(5001, d => d.StudyEnd = new StudyEnd { questionsNum = 3, correctNum = 1, talkEval = talkEval, medal = talkEval });
        Assert.True(Shown("ResultPage"));
        Assert.Equal(medal, Sprite("_medal"));
        Assert.Equal(evaluation, Sprite("_evaluation"));
        Assert.Equal(rate, Text("_achievementRate"));
        Assert.StartsWith(message, Text("_evaluationText"));
    }

    [Fact]
    public void EvaluationBarsAreOnlyForTheConversationPracticesAndFullOnlyForTheBest()
    {
        // A translation has no evaluation bars even when evaluations are set.
        using (var app = ResultOf(5001, d => d.StudyEnd = new StudyEnd { talkEval = 1, pronunciationEval = 1, impressionEval = 3, fluencyEval = 6 }))
        {
            Assert.False(Shown("_evaluationConentBG"));
            Assert.False(Shown("Param1"));
        }
        // A role-play's bars: evaluation 1 (or 2) fills its bar to the end, 3 to 80%, 6 leaves a sliver.
        var lesson = new OrganizationLessonListResponse.LessonList { contens = { Content(6001, 620), Content(5005, 716) } };
        // This case is a role-play ahead of a game. Bars are checked on the second page:
        // evaluation 1 shows the bar's end, 3 and 6 show only its start, and the rate 75 comes
        // from talkEval 2.
        using (var app = ResultOf(6001, d => d.StudyEnd = new StudyEnd { talkEval = 2, pronunciationEval = 1, impressionEval = 3, fluencyEval = 6 }, lesson))
        {
            app.Run("tap _nextBtn\nwait 3");
            Assert.True(Shown("Param1End"));
            Assert.False(Shown("Param2End"));
            Assert.True(Shown("Param2Start"));
            Assert.False(Shown("Param3End"));
            Assert.True(Shown("Param3Start"));
            Assert.Equal("75", Text("_achievementRate"));
        }
    }

    [Theory]
    [InlineData(1, 9, 9, "_medalSprites[3]", "_evaluationSprites[4]", "100")]
    [InlineData(2, 9, 7, "_medalSprites[2]", "_evaluationSprites[2]", "77")]
    [InlineData(3, 4, 2, "_medalSprites[1]", "_evaluationSprites[1]", "50")]
    [InlineData(4, 4, 0, "_medalSprites[0]", "_evaluationSprites[0]", "0")]
    public void VocabularyResultIsGradedByTheMedalAndRatedByItsAnswers(int medalCode, int questions, int correct, string medal, string evaluation, string rate)
    {
        using var app = ResultOf(5005, d =>
        {
            // talkEval 6 would mean no grade, yet a game's rate is correct over questions,
            // truncated: 7 of 9 is 77.7, shown as 77, and 2 of 4 is 50. The medal code picks the
            // medal and evaluation, and code 4 uses evaluation index 0 here but 3 in a speaking
            // result.
            d.StudyEnd = new StudyEnd { questionsNum = questions, correctNum = correct, medal = medalCode, talkEval = 6 };
            // One word is added so the word list page has a row.
            d.GameResult.orgPlayError.Add(Word("apple", true));
        });
        // A game opens on its word list rather than the result page.
        Assert.True(Shown("VocabularyPage"));
        Assert.False(Shown("ResultPage"));
        app.Run("tap _nextBtn\nwait 3");
        Assert.Equal(medal, Sprite("_medal"));
        Assert.Equal(evaluation, Sprite("_evaluation"));
        Assert.Equal(rate, Text("_achievementRate"));
        Assert.Equal(correct.ToString(), Text("_answerText"));
        Assert.Equal(questions.ToString(), Text("_answerTotalText"));
    }

    [Fact]
    public void AnswerRateWithNoQuestionsIsZero()
    {
        // With no questions the rate is 0 rather than a division by zero, and the total shows 0.
        using var app = ResultOf(5007, d => d.StudyEnd = new StudyEnd { questionsNum = 0, correctNum = 0, medal = 4, talkEval = 6 });
        app.Run("tap _nextBtn\nwait 3");
        Assert.Equal("0", Text("_achievementRate"));
        Assert.Equal("0", Text("_answerTotalText"));
    }

    [Fact]
    public void WordCardsResultListsLearnedAndNotAndCountsTheLearned()
    {
        using var app = ResultOf(5006, d =>
        {
            // Setting Learn after ResultOf overrides the mode taken from the lpt 2 entry.
            d.LPTMode = PlayData.LPT.Learn;
            d.StudyEnd = new StudyEnd { questionsNum = 3, correctNum = 2, medal = 2 };
            d.GameResult.orgPlayError.AddRange(new[] { Word("apple", true), Word("りんご", false), Word("book", true) });
        });
        var page = app.Run("show");
        // The text between the learned and not-learned markers is the learned group, so "りんご",
        // marked wrong, must not be in it.
        string learned = page.Substring(page.IndexOf("_generatingLocationLearnedObject"), page.IndexOf("_generatingLocationNotLearnedObject") - page.IndexOf("_generatingLocationLearnedObject"));
        Assert.Contains("\"apple\"", learned);
        Assert.Contains("\"book\"", learned);
        Assert.DoesNotContain("りんご", learned);
        // A word in Japanese has no speaker.
        Assert.Equal(2, page.Split('\n').Count(l => l.Contains("_questionSpeaker")));

        app.Run("tap _nextBtn\nwait 3");
        // Learn mode shows learned over total, 2 of 3. Its medal uses index 0 even with medal code
        // 2.
        Assert.Equal("2", Text("_wordLearningRatioText[0]"));
        Assert.Equal("3", Text("_wordLearningMaxRatioText[0]"));
        Assert.False(Shown("_etcGroups[0]"));
        Assert.Equal("_medalSprites[0]", Sprite("_medal"));
    }

    [Fact]
    public void WordCardsInTryModeAreGradedLikeAGame()
    {
        // lpt 3 makes SetPlayGameInfoEnvision set Try mode, which is checked below before any tap.
        var lesson = new OrganizationLessonListResponse.LessonList { contens = { Content(5006, 722, 3), Content(5007, 714) } };
        using var app = ResultOf(5006, d =>
        {
            d.StudyEnd = new StudyEnd { questionsNum = 2, correctNum = 2, medal = 1 };
            d.GameResult.orgPlayError.AddRange(new[] { Word("apple", true), Word("book", true) });
        }, lesson);
        Assert.Equal(PlayData.LPT.Try, PlayData.Instance.LPTMode);
        Assert.True(Shown("VocabularyPage"));
        app.Run("tap _nextBtn\nwait 3");
        // In Try mode medal code 1 gives index 3 and 2 of 2 gives 100, as in a vocabulary game.
        Assert.Equal("_medalSprites[3]", Sprite("_medal"));
        Assert.Equal("100", Text("_achievementRate"));
    }

    static App AiTalkResultOf(int medalCode, int speechCount, int content, int grammar)
    {
        var lesson = new OrganizationLessonListResponse.LessonList { contens = { Content(5004, 619), Content(5005, 716) } };
        return ResultOf(5004, d =>
        {
            d.IsTalkFeedBack = true;
            // maxSpeech 8 is the most turns; it is shown as "/8回" and divides the turn count on
            // the circle.
            d.AiTalkGameEndApiRequest = new AiTalkGameEndApiRequest { medal = medalCode, speechCount = speechCount, maxSpeech = 8 };
            d.AITalk_SC_Score = content;
            d.AITalk_SG_Score = grammar;
            d.m_talkLogList.Clear();
            d.m_talkLogList.Add(new ScenarioData.ScenarioDetails { Name = "Lindsey", EnglishText = "Hi! How are you?", JapaneseText = "こんにちは！元気？" });
            // The player's line has grammar 4 and content 3, which the log shows as a total of 7.
            d.m_talkLogList.Add(new ScenarioData.ScenarioDetails { Name = "Player", EnglishText = "I am fine.", grammarScore = 4, contentScore = 3 });
            d.m_talkLogList.Add(new ScenarioData.ScenarioDetails { Name = "Feedback", feedBackText = "Good.", pointEnglishText = "I am _fine_." });
        }, lesson);
    }

    [Theory]
    [InlineData(1, "_aiTalkMedalSprites[3]", "_evaluationSprites[4]")]
    [InlineData(2, "_aiTalkMedalSprites[2]", "_evaluationSprites[2]")]
    [InlineData(3, "_aiTalkMedalSprites[1]", "_evaluationSprites[1]")]
    [InlineData(4, "_aiTalkMedalSprites[0]", "_evaluationSprites[3]")]
    [InlineData(5, "_aiTalkMedalSprites[4]", "_evaluationSprites[5]")]
    public void AiConversationShowsItsLogThenItsScoresAndMedal(int medalCode, string medal, string evaluation)
    {
        // With 4 turns the content and grammar maxima are 4 × 5 = 20 each and the total maximum is
        // 40. The circles are 4/8 = 0.5, 12/20 = 0.6 and 15/20 = 0.75, and the total is 12 + 15 =
        // 27.
        using var app = AiTalkResultOf(medalCode, 4, 12, 15);
        var log = app.Run("show");
        Assert.Equal("アドバイス", Text("_title"));
        Assert.Contains("SentenceEN \"Hi! How are you?\"", log);
        Assert.Contains("TotalScoreText \"7\"", log);
        Assert.Contains("SentenceFB \"Good.\"", log);

        app.Run("tap _nextBtn\nwait 3");
        Assert.Equal("結果", Text("_title"));
        // Medal codes 1 to 4 map to indexes 3 down to 0. Code 5 uses index 4 and evaluation index
        // 5, which no other result kind shows.
        Assert.Equal(medal, Sprite("_aiTalkMedals[0]"));
        Assert.Equal(evaluation, Sprite("_evaluation"));
        Assert.False(Shown("_etcGroups[0]"));
        Assert.Equal("4", Text("_aiTalkCounts[0]"));
        Assert.Equal("/8回", Text("_aiTalkMaxCounts[0]"));
        Assert.Equal("12", Text("_aiTalkContentScores[0]"));
        Assert.Equal("/20点", Text("_aiTalkContentMaxScores[0]"));
        Assert.Equal("15", Text("_aiTalkGrammarScores[0]"));
        Assert.Equal("27", Text("_aiTalkScores[0]"));
        Assert.Equal("/40点", Text("_aiTalkMaxScores[0]"));
        // The circles: turns spoken of the most, points of 5 a turn; the meters' rates in percent.
        Assert.Equal(0.5f, GameObject.Find("SpeechCountCircle[0]").GetComponent<Image>().fillAmount);
        Assert.Equal(0.6f, GameObject.Find("ContentScoreCircle[0]").GetComponent<Image>().fillAmount);
        Assert.Equal(0.75f, GameObject.Find("GrammarScoreCircle[0]").GetComponent<Image>().fillAmount);
        Assert.Equal("60", Text("ContentScoreRate[0]"));
        Assert.Equal("75", Text("GrammarScoreRate[0]"));
    }

    [Fact]
    public void AiConversationWithNothingSaidShowsNoScores()
    {
        // With no turns the maxima would be 0. The total is then blank, the maximum reads "-/-点"
        // and the circles stay empty.
        using var app = AiTalkResultOf(4, 0, 0, 0);
        app.Run("tap _nextBtn\nwait 3");
        Assert.Equal("0", Text("_aiTalkCounts[0]"));
        Assert.Equal("", Text("_aiTalkScores[0]"));
        Assert.Equal("-/-点", Text("_aiTalkMaxScores[0]"));
        Assert.Equal(0f, GameObject.Find("ContentScoreCircle[0]").GetComponent<Image>().fillAmount);
    }

    [Fact]
    public void NextLessonOpensTheContentAfterThePlayedOneAndTheLastGoesToTheList()
    {
        // The word cards are listed twice (learn, practice): the next is the one after the last of them.
        using (var app = ResultOf(5006, d => { d.LPTMode = PlayData.LPT.Learn; d.StudyEnd = new StudyEnd { questionsNum = 1, correctNum = 1, medal = 1 }; }))
        {
            // In Learn mode the second page still offers next lesson rather than the list.
            app.Run("tap _nextBtn\nwait 3");
            Assert.False(Shown("_lessonListBtn"));
            app.Run("tap _nextLessonBtn\nwait 4");
            Assert.Equal("PortalModal", app.Scene);
            // The content after the last 5006 entry is 5007, whose case is LIGHTNING.
            Assert.Equal(5007, PlayData.Instance.PlayGameInfo.smallItem.id);
            Assert.Equal(OrganizationLessonListResponse.ContentCase.LIGHTNING, PlayData.Instance.PlayGameInfo.isOrgCase);
        }
        // A speaking content's next one, a reading, opens its popup too.
        using (var app = ResultOf(5001, d => d.StudyEnd = new StudyEnd { talkEval = 1, medal = 1 }))
        {
            app.Run("tap _nextLessonBtn\nwait 4");
            Assert.Equal("PortalModal", app.Scene);
            // From the translation, the next content is 5003, a reading.
            Assert.Equal(OrganizationLessonListResponse.ContentCase.READING, PlayData.Instance.PlayGameInfo.isOrgCase);
        }
        // After the last content the result offers the lesson list instead.
        using (var app = ResultOf(5007, d => d.StudyEnd = new StudyEnd { questionsNum = 1, correctNum = 1, medal = 1 }))
        {
            app.Run("tap _nextBtn\nwait 3");
            // 5007 is the lesson's last content, so only the lesson list button is offered.
            Assert.False(Shown("_nextLessonBtn"));
            app.Run("tap _lessonListBtn\nwait 4");
            Assert.Equal("StudyHome", app.Scene);
            // Going back to the list sets isPageTopORG, so the study home opens at its top.
            Assert.True(PlayData.Instance.isPageTopORG);
        }
    }
}
