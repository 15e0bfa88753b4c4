/*
 * Plays the picture game, the word cards, the vocabulary game and the vocabulary book from a paid
 * account's unit through scripted commands, then checks screen texts, the records in PlayData and
 * the progress on the test server. AtStudyHome and AtLesson open the unit and its first lesson.
 * PictureGame polling, PictureCard and TextCard find the right or a wrong answer card by its
 * picture name or its text.
 */
using System;
using System.Linq;
using Project.Common;
using Project.VocabularyPictureGame;
using StandIn.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The picture game, the word cards, the vocabulary game, the vocabulary book.</summary>
public class VocabularyTests
{
    /// <summary>Logs in with a paid account (the unit's download needs it) and opens the unit: its study home.</summary>
    static App AtStudyHome()
    {
        var app = new App(withServer: true);
        // Set before logging in, so the unit's download is allowed.
        app.Server.State.SetPaid("S0001", true);
        // Logs in, opens the first material's unit, confirms its download, waits for it and closes
        // the popup that follows.
        app.Run("wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4\n"
            + "tap はじめての英会話/m_button\nwait 1\ntap はじめての英会話/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\ntap m_okButton\nwait 8\n"
            + "tap _closeButton\nwait 1");
        return app;
    }

    /// <summary>The study home with its first lesson's contents open.</summary>
    static App AtLesson()
    {
        var app = AtStudyHome();
        app.Run("tap Lesson1\nwait 2");
        return app;
    }

    /// <summary>
    /// Null when the server has no progress for that content.
    /// </summary>
    static Progress ProgressOf(App app, int contentId) =>
        app.Server.State.Account("S0001").Progress.TryGetValue(contentId, out var p) ? p : null;

    /// <summary>
    /// GameObject.Find returns null for a missing path, so this then throws instead of returning a
    /// text.
    /// </summary>
    static string Text(string path) => GameObject.Find(path).GetComponent<Text>().text;

    // ---- the picture game ----

    static VocabularyPictureGameButtonController PictureGame => GameObject.Find("VocabularyPictureGame").GetComponent<VocabularyPictureGameButtonController>();

    /// <summary>Runs frames until the cards of a question take taps.</summary>
    static void UntilCardsTakeTaps(App app)
    {
        // Polls in 0.1 s steps for at most 10 s and returns quietly either way; the assertions
        // that follow fail if the cards never opened.
        for (int i = 0; i < 100 && PictureGame.State != VocabularyPictureGameButtonController.VocabularyPictureGameStateBase.GameState.Main; i++) app.Run("wait 0.1");
    }

    /// <summary>The card showing the word's picture (each picture is named after its word), or another one.</summary>
    static string PictureCard(string word, bool right)
    {
        for (int i = 1; i <= 4; i++)
        {
            var card = GameObject.Find("AnswerCanvas/Card" + i);
            // Picture names end in an underscore and the word; with right false, the first card
            // whose picture is not the word is returned.
            if (card != null && card.transform.Find("answerImage").GetComponent<RawImage>().texture.name.EndsWith("_" + word) == right) return "Card" + i;
        }
        throw new InvalidOperationException("no such card");
    }

    [Fact]
    public void PictureGamePlayedToItsEndGoesToTheResult()
    {
        using var app = AtLesson();
        var portal = app.Run("tap Content5/_button\nwait 3\nshow");
        Assert.Contains("m_subTitleText \"絵と単語を合わせよう\"", portal);
        Assert.Contains("m_questionNumText \"全4問\"", portal);

        app.Run("tap m_okButton\nwait 2");
        Assert.Equal("VocabularyPictureGame", app.Scene);
        UntilCardsTakeTaps(app);
        Assert.Equal("apple", Text("wordText"));
        // Exactly one played clip is the first question's voice at this point.
        Assert.Single(AudioSource.Played, "q_1_w_0");
        // The sound button says the word again over the same cards.
        string cards = app.Run("show");
        app.Run("tap SoundButton");
        UntilCardsTakeTaps(app);
        Assert.Equal(2, AudioSource.Played.Count(c => c == "q_1_w_0"));
        // The picture lines of the dump are the same before and after the replay, so the cards
        // were not dealt again.
        Assert.Equal(cards.Split('\n').Where(l => l.Contains("answerImage")), app.Run("show").Split('\n').Where(l => l.Contains("answerImage")));
        app.Run("tap " + PictureCard("apple", true) + "\nwait 0.5");
        Assert.Contains("_successMark", app.Run("show"));

        UntilCardsTakeTaps(app);
        Assert.Equal("dog", Text("wordText"));
        string wrong = PictureCard("dog", false);
        // Dropping the "q_2_" prefix from the texture name leaves the word that the record should
        // hold as the wrong answer.
        string wrongWord = GameObject.Find(wrong + "/answerImage").GetComponent<RawImage>().texture.name.Substring("q_2_".Length);
        app.Run("tap " + wrong);

        UntilCardsTakeTaps(app);
        // The third question has no display string, so only its voice is heard.
        Assert.Equal("SOUND ONLY", Text("wordText"));
        Assert.Contains("q_3_w_0", AudioSource.Played);
        app.Run("tap " + PictureCard("cat", true));

        UntilCardsTakeTaps(app);
        Assert.Equal("book", Text("wordText"));
        // Nothing is tapped on the last question, so it times out and the game ends.
        app.Run("wait 14");
        Assert.Equal("ResultORG", app.Scene);

        var records = PlayData.Instance.GameResult.orgPlayError;
        Assert.Equal(new[] { true, false, true, false }, records.Select(r => r.crrect));
        Assert.Equal(wrongWord, records[1].errorEn);
        // The timed-out question keeps an empty answer.
        Assert.Equal(new[] { "apple", wrongWord, "cat", "" }, records.Select(r => r.isAnser));
        Assert.Equal(DefineText.ANSWER_TEXT_TIMEUP, PlayData.Instance.GameResult.orGameInfoDetail[3].given);
        // The time-up reports the full 10 s limit, as 10000 ms.
        Assert.Equal(10000, PlayData.Instance.GameResult.orGameInfo[3].timeUp);
        Assert.Equal(4, PlayData.Instance.StudyEnd.questionsNum);
        Assert.Equal(2, PlayData.Instance.StudyEnd.correctNum);
        Assert.Equal(3, PlayData.Instance.StudyEnd.medal);
        Assert.Equal(1, ProgressOf(app, 5005).ClearCnt);
    }

    [Fact]
    public void PictureGameScoresTheTimeLeftAndTheFastAnswersBonus()
    {
        using var app = AtLesson();
        app.Run("tap Content5/_button\nwait 3\ntap m_okButton\nwait 2");
        // Taps once the gauge shows 1 s (within isBaseTime2), 3 s (within isBaseTime) and 6 s gone; the last one is wrong.
        foreach (var (word, seconds) in new[] { ("apple", 1.0), ("dog", 3.0), ("cat", 6.0) })
        {
            UntilCardsTakeTaps(app);
            var gauge = GameObject.Find("TimeGauge").GetComponent<TimerScript>();
            while (gauge.ElapsedTime < seconds) app.Run("wait 0.05");
            app.Run("tap " + PictureCard(word, true));
        }
        UntilCardsTakeTaps(app);
        // A wrong last tap ends the streak at three without adding points.
        app.Run("tap " + PictureCard("book", false) + "\nwait 6");
        Assert.Equal("ResultORG", app.Scene);

        var records = PlayData.Instance.GameResult.orgPlayError;
        var times = records.Take(3).Select(r => r.time).ToArray();
        Assert.InRange(times[0], 1.0f, 1.1f);
        Assert.InRange(times[1], 3.0f, 3.1f);
        Assert.InRange(times[2], 6.0f, 6.1f);
        // A right answer scores isBasePoint (100) times 1 + the share of isTime (10 s) left, rounded.
        int expected = times.Sum(t => (int)(100 * (1f + (10f - t) / 10f) + 0.5f));
        var end = PlayData.Instance.MiniGameEnd;
        Assert.Equal(expected, end.score);
        Assert.Equal(1, end.lighningCount2);
        Assert.Equal(1, end.lighningCount);
        // The server data gives 50 for the isBaseTime2 answer and 20 for the isBaseTime one.
        Assert.Equal(50 + 20, end.lighningScore);
        // The total adds the fast answers' bonus and the streak's: isComboBase (10) times the streak before each answer.
        Assert.Equal(expected + 50 + 20 + 10 * (0 + 1 + 2), end.totalScore);
        Assert.Equal(3, end.comboCount);
        Assert.Equal(3, PlayData.Instance.StudyEnd.correctNum);
        Assert.Equal(2, PlayData.Instance.StudyEnd.medal);
    }

    [Fact]
    public void QuittingAGameFromItsPauseGoesBackToTheLessonWithoutAnEnd()
    {
        using var app = AtLesson();
        app.Run("tap Content5/_button\nwait 3\ntap m_okButton\nwait 2");
        UntilCardsTakeTaps(app);
        var paused = app.Run("tap PauseButton\nwait 1\nshow");
        Assert.Contains("m_titleText \"学習を中断しますか？\"", paused);
        Assert.Contains("m_okButtonName \"やめる\"", paused);

        // Cancelling the pause puts the game back in Main.
        app.Run("tap m_cancelButton\nwait 1.5");
        Assert.Equal(VocabularyPictureGameButtonController.VocabularyPictureGameStateBase.GameState.Main, PictureGame.State);

        app.Run("tap PauseButton\nwait 1\ntap m_okButton\nwait 6");
        Assert.Equal("StudyHome", app.Scene);
        Assert.Contains("Content5", app.Run("show"));
        // Leaving from the pause sends no end, so no progress is recorded for the content.
        Assert.Null(ProgressOf(app, 5005));
    }

    // ---- the word cards ----

    [Fact]
    public void WordCardsInPracticeModeShowTheMeaningOnAskAndEndWithTheLearnedOnes()
    {
        using var app = AtLesson();
        var portal = app.Run("tap Content6/_button\nwait 3\nshow");
        Assert.Contains("m_questionNumText \"全5問\"", portal);
        // The lesson offers learn and practice (lpt 1 and 2): their toggles show, try's is hidden.
        Assert.Contains("m_modeToggle[0]", portal);
        Assert.Contains("m_modeToggle[1]", portal);
        Assert.DoesNotContain("m_modeToggle[2]", portal);
        Assert.Equal(PlayData.LPT.Learn, PlayData.Instance.LPTMode);

        // Picks the practice toggle before starting.
        app.Run("tap m_modeToggle[1]\nwait 0.5\ntap m_okButton\nwait 4");
        Assert.Equal("LightningGame", app.Scene);
        Assert.Equal(PlayData.LPT.Practice, PlayData.Instance.LPTMode);
        var card = app.Run("show");
        // In practice mode the meaning stays empty and the answer button is shown until it is
        // pressed.
        Assert.Contains("_translationWordText \"\"", card);
        Assert.Contains("_answerBtn <button>", card);
        Assert.DoesNotContain("_learnedBtn", card);

        // A swipe before the answer is shown doesn't count.
        app.Run("swipe _swipeAnimatorHandler right\nwait 1");
        Assert.Equal("1", Text("_questionCurrentNumber"));

        var learned = new bool[] { true, false, true, false, true };
        for (int i = 0; i < learned.Length; i++)
        {
            string word = Text("_wordText");
            // The first meaning is asked for with a pause during its reveal, then the game goes on.
            var shown = app.Run(i == 0 ? "tap _answerBtn\ntap _pauseButton\nwait 1\ntap m_okButton\nwait 1\nshow" : "tap _answerBtn\nwait 1\nshow");
            Assert.DoesNotContain("_translationWordText \"\"", shown);
            Assert.Contains("_learnedBtn <button>", shown);
            // Even turns answer by swipe, odd turns by the buttons, so both ways are checked
            // against the expected flags.
            if (i % 2 == 0) app.Run("swipe _swipeAnimatorHandler " + (learned[i] ? "right" : "left") + "\nwait 2");
            else app.Run("tap " + (learned[i] ? "_learnedBtn" : "_notLearnedBtn") + "\nwait 2");
            // Sound-only words are matched through their voice text, so the record is found either
            // way.
            Assert.Equal(learned[i], PlayData.Instance.GameResult.orgPlayError.Single(r => r.VoiceText == word || r.isString == word).crrect);
        }
        app.Run("wait 3");
        Assert.Equal("ResultORG", app.Scene);
        Assert.Equal(5, PlayData.Instance.StudyEnd.questionsNum);
        Assert.Equal(3, PlayData.Instance.StudyEnd.correctNum);
        // The practice mode is stored as 2.
        Assert.Equal(2, PlayData.Instance.PlayGameInfo.bkLptMode);
        Assert.Equal(1, ProgressOf(app, 5006).ClearCnt);
    }

    [Fact]
    public void WordCardsInLearnModeShowTheMeaningAtOnce()
    {
        using var app = AtLesson();
        app.Run("tap Content6/_button\nwait 3\ntap m_okButton\nwait 4");
        var card = app.Run("show");
        // Learn mode shows the meaning at once, so there is no answer button.
        Assert.DoesNotContain("_translationWordText \"\"", card);
        Assert.DoesNotContain("_answerBtn", card);
        app.Run("swipe _swipeAnimatorHandler right\nwait 2");
        Assert.Equal("2", Text("_questionCurrentNumber"));
        Assert.True(PlayData.Instance.GameResult.orgPlayError.Count(r => r.crrect) == 1);

        // When the end's tally fails, the error is shown and the pause still quits the game.
        app.Server.State.FailNext("/api/minigame/end2_org", -10010, "tally failed");
        // Swipes through the remaining four cards so that the failing end request is sent.
        for (int i = 0; i < 4; i++) app.Run("swipe _swipeAnimatorHandler right\nwait 2");
        Assert.Contains("tally failed", app.Run("wait 1\nshow"));
        // After the error, the pause popup's cancel button is what leaves this game.
        app.Run("tap m_okButton\nwait 1\ntap _pauseButton\nwait 1\ntap m_cancelButton\nwait 3");
        Assert.Equal("StudyHome", app.Scene);
    }

    // ---- the vocabulary game ----

    /// <summary>The card showing a text, or (right false) one not showing it.</summary>
    static string TextCard(string text, bool right)
    {
        for (int i = 1; i <= 4; i++)
        {
            var card = GameObject.Find("AnswerCanvas/Card" + i);
            if (card != null && (card.transform.Find("Text").GetComponent<Text>().text == text) == right) return "Card" + i;
        }
        throw new InvalidOperationException("no such card");
    }

    /// <summary>
    /// The word on screen is mapped to the meaning that its right card shows.
    /// </summary>
    static readonly (string word, string meaning)[] Meanings = { ("apple", "りんご"), ("dog", "いぬ"), ("cat", "ねこ"), ("book", "本"), ("car", "くるま"), ("bird", "とり") };

    [Fact]
    public void VocabularyGameEndsAtTheThirdMissWithTheRestUnanswered()
    {
        using var app = AtLesson();
        var portal = app.Run("tap Content7/_button\nwait 3\nshow");
        Assert.Contains("m_questionNumText \"全6問\"", portal);
        app.Run("tap m_okButton\nwait 4");
        Assert.Equal("LightningGame", app.Scene);

        string Meaning() => Meanings.Single(m => m.word == Text("wordText")).meaning;
        app.Run("tap " + TextCard(Meaning(), true) + "\nwait 0.5");
        Assert.Equal("正解", Text("answerText"));
        // Waits out the evaluation so the next question's cards take taps.
        app.Run("wait 2.5");
        app.Run("tap " + TextCard(Meaning(), true) + "\nwait 0.5");
        Assert.Equal("2問 連続正解", Text("ConsecutiveCorrectText"));
        app.Run("wait 2.5");
        app.Run("tap " + TextCard(Meaning(), false) + "\nwait 0.5");
        Assert.Equal("不正解", Text("answerText"));
        Assert.Equal("ミス 1/3", Text("missText"));
        // Question 4 is left to time out, the second miss.
        app.Run("wait 2.5\nwait 9");
        Assert.Equal("ミス 2/3", Text("missText"));
        app.Run("wait 2");
        // The wrong tap on question 5 is the third miss and ends the game.
        app.Run("tap " + TextCard(Meaning(), false) + "\nwait 2");
        Assert.Equal("ゲームオーバー", Text("answerText"));
        app.Run("wait 3");
        Assert.Equal("ResultORG", app.Scene);

        var details = PlayData.Instance.GameResult.orGameInfoDetail;
        // Only the first two answers count as right; question 6 was never shown.
        Assert.Equal(new[] { 1, 1, 0, 0, 0, 0 }, details.Select(d => d.count));
        Assert.Equal(DefineText.ANSWER_TEXT_TIMEUP, details[3].given);
        // The never-shown question gets the game-over answer text that EndConnect sets.
        Assert.Equal("ゲームオーバー（未回答）", details[5].given);
        Assert.Equal(6, PlayData.Instance.StudyEnd.questionsNum);
        Assert.Equal(2, PlayData.Instance.StudyEnd.correctNum);
        Assert.Equal(4, PlayData.Instance.StudyEnd.medal);
        Assert.Equal(2, PlayData.Instance.MiniGameEnd.comboCount);
    }

    [Fact]
    public void VocabularyGameWhoseEndFailsShowsTheErrorAndCanBeQuit()
    {
        using var app = AtLesson();
        app.Run("tap Content7/_button\nwait 3\ntap m_okButton\nwait 4");
        app.Server.State.FailNext("/api/minigame/end2_org", -10010, "tally failed");
        string Meaning() => Meanings.Single(m => m.word == Text("wordText")).meaning;
        // Three wrong taps end the game, and the end request then fails.
        for (int i = 0; i < 3; i++) app.Run("tap " + TextCard(Meaning(), false) + "\nwait 3");
        Assert.Contains("tally failed", app.Run("wait 1\nshow"));
        // EndConnect's failure path left the pause usable, so closing the error and choosing the
        // popup's first action goes back to the study home.
        app.Run("tap m_okButton\nwait 1\ntap PauseButton\nwait 1\ntap m_okButton\nwait 3");
        Assert.Equal("StudyHome", app.Scene);
    }

    // ---- the vocabulary book ----

    static App AtVocabularyBook()
    {
        var app = AtStudyHome();
        app.Run("tap _myPageButton\nwait 2\ntap _vocabularyBookButton\nwait 2");
        return app;
    }

    /// <summary>
    /// Keeps only the trimmed lines for letter labels and word texts, in screen order.
    /// </summary>
    static string[] Rows(string shown) =>
        shown.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("_enText ") || l.StartsWith("_labelText ")).ToArray();

    [Fact]
    public void VocabularyBookListsTheWordsByLetterAndJumpsToOne()
    {
        using var app = AtVocabularyBook();
        var rows = Rows(app.Run("show"));
        Assert.Equal("_labelText \"A\"", rows[0]);
        Assert.Contains("_enText \"apple\"", rows);
        Assert.Contains("_labelText \"Otherwise\"", rows);
        Assert.Contains("_enText \"3D\"", rows);
        // A letter without words (X) has no label either.
        Assert.DoesNotContain("_labelText \"X\"", rows);

        // The button at index 19, with A at 0, is the letter T.
        app.Run("tap m_jumpButton\nwait 1\ntap _alphabetButtons[19]\ntap _okButton\nwait 2");
        Assert.Equal(new[] { "_labelText \"T\"", "_enText \"table\"", "_enText \"teacher\"" }, Rows(app.Run("show")));

        app.Run("tap _pageBackButton\nwait 2");
        var myPage = app.Run("show");
        Assert.Contains("_vocabularyBookButton", myPage);
        Assert.Contains("_lessonButton", myPage);
        // The book's own screen is gone after going back.
        Assert.DoesNotContain("vocabulary_book", myPage);
    }

    [Fact]
    public void VocabularyBookSearchFindsTheWordsThatBeginWithIt()
    {
        using var app = AtVocabularyBook();
        Assert.Equal(new[] { "_labelText \"B\"", "_enText \"book\"", "_enText \"box\"" }, Rows(app.Run("type m_serachInputField bo\nwait 2\nshow")));
        // The search is case-insensitive, so AP finds apple.
        Assert.Equal(new[] { "_labelText \"A\"", "_enText \"apple\"" }, Rows(app.Run("type m_serachInputField AP\nwait 2\nshow")));

        // A word that matches nothing leaves an empty list, and the book goes on working.
        Assert.Empty(Rows(app.Run("type m_serachInputField xyz\nwait 2\nshow")));
        // A search after the empty result fills the list again.
        Assert.Equal(new[] { "_labelText \"C\"", "_enText \"cat\"", "_enText \"car\"", "_enText \"city\"" }, Rows(app.Run("type m_serachInputField c\nwait 2\nshow")));
    }

    [Fact]
    public void VocabularyBookPlaysAWordsVoiceWhenItHasOne()
    {
        using var app = AtVocabularyBook();
        app.Run("type m_serachInputField a\nwait 2");
        var opened = app.Run("tap apple/_word/_openButton\nwait 0.5\nshow");
        Assert.Contains("_soundText \"アップル\"", opened);

        var playing = app.Run("tap apple/_word/_voiceButton\nwait 0.5\nshow");
        Assert.Contains("a/w_0001", AudioSource.Played);
        // The voice button is off while its voice plays and back on a second later.
        Assert.Contains("_voiceButton <button off>", playing);
        Assert.DoesNotContain("_voiceButton <button off>", app.Run("wait 1\nshow"));

        int played = AudioSource.Played.Count;
        app.Run("tap answer/_word/_voiceButton\nwait 0.5");
        // A word without a voice plays nothing when its button is tapped.
        Assert.Equal(played, AudioSource.Played.Count);
    }
}
