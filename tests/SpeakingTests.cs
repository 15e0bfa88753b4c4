/*
 * Plays speaking lessons end to end: a paid account logs in, opens its unit and a lesson, and
 * starts contents, while "say" lines feed recognized speech to the microphone. The cases read
 * prompts, ranks and scores both from the screen and from the PlayData singleton. The translation,
 * reading and push-to-talk runs go on until ResultORG, where PlayData holds the request sent at
 * the end and the StudyEnd that came back. Two cases work on PlayData and the score screen
 * directly to pin the arithmetic: an attempt's mean, each question's kept result, and the letter
 * and sprite bounds.
 */
using System.Collections.Generic;
using System.Linq;
using Project.Common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The speaking lessons played from the lesson list (start popup, translation, reading, the practice
/// screen's controls, the lesson's end), and the rules they rest on (an attempt's score and letters, the
/// results the end reports, the older screens' push-to-talk).
/// </summary>
public class SpeakingTests
{
    const string LogIn = "wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4\n";
    const string OpenUnit = "tap はじめての英会話/m_button\nwait 1\ntap はじめての英会話/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\ntap m_okButton\nwait 8\ntap _closeButton\nwait 1\n";

    /// <summary>The right answer to each prompt of the lessons' data.</summary>
    static readonly Dictionary<string, string> Answers = new Dictionary<string, string>
    {
        { "こんにちは", "Hello" },
        { "ありがとう", "Thank you" },
        { "さようなら", "Goodbye" },
        { "私は学生です。", "I am a student." },
        { "私はテニスが好きです。", "I like tennis." },
    };

    /// <summary>The paid account logged in, its unit open, the lesson's contents listed.</summary>
    static App AtLesson(int lessonNo)
    {
        var app = new App(withServer: true);
        app.Server.State.SetPaid("S0001", true);
        // The lesson is tapped by its object name Lesson{n}; its contents then list as Content1,
        // Content2 and so on.
        app.Run(LogIn + OpenUnit + $"tap Lesson{lessonNo}\nwait 2");
        return app;
    }

    /// <summary>Opens a content's start popup and starts it.</summary>
    static void Start(App app, int contentNo)
    {
        // The wait after OK covers the scene load into the practice screen.
        app.Run($"tap Content{contentNo}/_button\nwait 3\ntap m_okButton\nwait 5");
    }

    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    static string Prompt => Text("m_envJapaneseText");
    /// <summary>
    /// Joins the three ranks for pronunciation, impression and fluency in that order, as in "D C
    /// C".
    /// </summary>
    static string Ranks => string.Join(" ", Enumerable.Range(0, 3).Select(i => Text($"_ranks[{i}]")));
    static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void PopupShowsTheLessonItsModeAndCountAndCancelGoesBack()
    {
        using var app = AtLesson(1);
        // show returns the screen's text dump, which is searched for the popup's title, body and
        // question count.
        var words = app.Run("tap Content1/_button\nwait 3\nshow");
        Assert.Contains("m_titleText \"単語を英語で言おう\"", words);
        Assert.Contains("m_bodyText \"お手本につづけて発話しましょう。\"", words);
        Assert.Contains("m_questionNumText \"全 3 問\"", words);

        app.Run("tap m_cancelButton\nwait 3");
        Assert.Equal("StudyHome", app.Scene);
        // Cancel keeps the lesson list, so its first content is listed again.
        Assert.True(Shown("Content1"));

        // A reading counts its sentences' dictionaries.
        var reading = app.Run("tap Content3/_button\nwait 3\nshow");
        Assert.Contains("m_titleText \"Reading\"", reading);
        Assert.Contains("m_questionNumText \"全 3 問\"", reading);
        app.Run("tap m_okButton\nwait 8");
        Assert.Equal("EnvisionReading", app.Scene);
    }

    [Fact]
    public void TranslationIsJudgedRightAndWrongQuestionByQuestionToItsEnd()
    {
        using var app = AtLesson(1);
        Start(app, 1);
        Assert.Equal("EnvisionTranslation", app.Scene);
        // The prompt order is not fixed, so the prompt is checked against the known keys and its
        // answer is taken from the table.
        Assert.Contains(Prompt, Answers.Keys);
        // The model voice (the pack's clip) played before the mic opened.
        Assert.Contains(AudioSource.Played, n => n.EndsWith("_1_mp3"));

        // A wrong sentence: -1, "once more", no letters; then a re-record said right.
        string first = Prompt;
        // The wrong sentence scores -1: the once-more mark shows, the letter panel is hidden and
        // the model plays motion F06M09.
        app.Run("say Good morning\nwait 5");
        Assert.Equal(-1f, PlayData.Instance.Score);
        Assert.True(Shown("_onceMore"));
        Assert.False(Shown("Pronunciation"));
        Assert.Contains(ModelManager.Motions, m => m.motion == "F06M09");

        // Re-recording clears the -1, and the right answer reaches at least 60, which puts "S" in
        // the first rank.
        app.Run($"tap m_envRecordButton\nwait 1\nsay {Answers[first]}\nwait 3");
        Assert.True(PlayData.Instance.Score >= 60);
        Assert.False(Shown("_onceMore"));
        Assert.Equal("S", Text("_ranks[0]"));

        // The other two, right, each after Next.
        for (int i = 0; i < 2; i++)
        {
            // Each Next loads a different prompt, so the answer is looked up again for each one.
            app.Run("tap m_envGotoNext\nwait 4");
            Assert.NotEqual(first, Prompt);
            app.Run($"say {Answers[Prompt]}\nwait 3");
            Assert.True(PlayData.Instance.Score > 0);
        }
        // Next after the third question ends the lesson; the long wait covers the result scene's
        // load.
        app.Run("tap m_envGotoNext\nwait 8");

        Assert.Equal("ResultORG", app.Scene);
        Assert.Equal(3, PlayData.Instance.StudyEnd.questionsNum);
        Assert.Equal(3, PlayData.Instance.StudyEnd.correctNum);
        // All three right gives medal 1; compare medal 3 for one of two right in the end-report
        // case.
        Assert.Equal(1, PlayData.Instance.StudyEnd.medal);
    }

    [Fact]
    public void ReadingGoesSentenceBySentenceToItsEnd()
    {
        using var app = AtLesson(1);
        Start(app, 3);
        Assert.Equal("EnvisionReading", app.Scene);
        Assert.Equal("Hello, my name is Emma.", Text("m_envCharTextEn"));
        Assert.Equal("こんにちは、私の名前はエマです。", Text("m_envCharTextJp"));
        Assert.Contains("1_1", AudioSource.Played);

        app.Run("say Hello, my name is Emma.\nwait 4\ntap m_envGotoNext\nwait 4");
        Assert.Equal("I live in Tokyo.", Text("m_envCharTextEn"));
        app.Run("say I live in Osaka.\nwait 5");
        Assert.True(Shown("_onceMore"));
        app.Run("tap m_envGotoNext\nwait 4");
        Assert.Equal("I walk my dog every morning.", Text("m_envCharTextEn"));
        app.Run("say I walk my dog every morning.\nwait 4\ntap m_envGotoNext\nwait 8");

        Assert.Equal("ResultORG", app.Scene);
        Assert.Equal(3, PlayData.Instance.StudyEnd.questionsNum);
        Assert.Equal(2, PlayData.Instance.StudyEnd.correctNum);
    }

    [Fact]
    public void MicModeSwitchIsSavedAndPushToTalkReRecordHearAndQuitWork()
    {
        using var app = AtLesson(1);
        Start(app, 1);
        Assert.True(Shown("m_envAutoButton"));

        // The swipe switches auto to push to talk, and the setting is saved to the server.
        app.Run("swipe m_envToNormalModeButton right\nwait 3");
        Assert.False(PlayData.Instance.isVoiceRecognitionSwitchingEnabled);
        // After the switch, the server stores 0 as the account's voice recognition setting.
        Assert.Equal(0, app.Server.State.Account("S0001").VoiceRecognition);
        Assert.True(Shown("m_envPushToTalkButton"));
        Assert.False(Shown("m_envAutoButton"));

        // Nobody listens until the button is pushed; push, speak, release: judged.
        string prompt = Prompt;
        // In push to talk, speech before the button is pushed is reported as unheard and is not
        // judged.
        Assert.Contains("no one listens", app.Run($"say {Answers[prompt]}"));
        // Push opens the mic and End closes it; only then is the take judged.
        app.Run($"wait 1\ntap m_envPushToTalkButton\nwait 1\nsay {Answers[prompt]}\nwait 1\ntap m_envEndToTalkButton\nwait 3");
        Assert.True(PlayData.Instance.Score > 0);
        Assert.Equal("S", Text("_ranks[0]"));

        // Hear your own take, then the model again.
        app.Run("tap m_envPlayRecord\nwait 2");
        // The recorded take plays under the name record.
        Assert.Equal("record", AudioSource.Played.Last());
        int played = AudioSource.Played.Count;
        app.Run("tap m_envRepeatButton\nwait 3");
        Assert.Equal(played + 1, AudioSource.Played.Count);
        // Repeat plays exactly one more clip, the model's.
        Assert.EndsWith("_1_mp3", AudioSource.Played.Last());

        // Re-record, this time wrong.
        app.Run("tap m_envRecordButton\nwait 1\ntap m_envPushToTalkButton\nwait 1\nsay Good night\nwait 1\ntap m_envEndToTalkButton\nwait 4");
        Assert.Equal(-1f, PlayData.Instance.Score);
        Assert.True(Shown("_onceMore"));

        // Quit: the confirmation, cancelled, then accepted: back to the lesson list.
        var confirm = app.Run("tap m_envEndButton\nwait 1\nshow");
        // The end button opens a small OK/cancel popup with the quit question; cancel removes it
        // and the practice goes on.
        Assert.Contains("終了しますか?", confirm);
        app.Run("tap m_cancelButton\nwait 2");
        Assert.False(Shown("envision_speech_okcancel_small_popup(Clone)"));
        // OK leaves the practice for the StudyHome scene.
        app.Run("tap m_envEndButton\nwait 1\ntap m_okButton\nwait 8");
        Assert.Equal("StudyHome", app.Scene);
    }

    [Fact]
    public void TheEndReportsEachQuestionsResultAndTheServerWorksOutTheStudyEnd()
    {
        using var app = AtLesson(2);
        Start(app, 1);
        // This lesson's content has a timer, shown as m_Timer.
        Assert.True(Shown("m_Timer"));

        // The first question: a wrong try, then skipped; the second: right.
        string first = Prompt;
        // After a wrong try, the skip shows the right answer; the 7-second wait lets the screen
        // move on to the next question by itself.
        app.Run("say I like soccer.\nwait 6\ntap m_envSkipButton\nwait 1");
        Assert.True(Shown("m_envQuizAnswerObj"));
        Assert.Equal(Answers[first], Text("m_envQuizAnswerEN"));
        app.Run("wait 7");
        Assert.NotEqual(first, Prompt);
        // A right answer to the second and last question ends the lesson within the wait, with no
        // Next tap.
        app.Run($"say {Answers[Prompt]}\nwait 10");

        Assert.Equal("ResultORG", app.Scene);
        ORGEndRequest sent = PlayData.Instance.ORGEndRequest;
        Assert.Equal(509, sent.contentCase);
        Assert.Equal(5011, sent.contentID);
        Assert.Equal(PlayData.Instance.uuID, sent.uuid);
        // The skipped question keeps its -1 in the score list sent at the end.
        Assert.Equal(-1f, sent.scoreList[0]);
        Assert.True(sent.scoreList[1] > 0);
        StudyEnd end = PlayData.Instance.StudyEnd;
        Assert.Equal(2, end.questionsNum);
        Assert.Equal(1, end.correctNum);
        // One of two right gives medal 3.
        Assert.Equal(3, end.medal);
        Assert.Equal("自己紹介を英語で言おう", end.middleItemName);
        // The server counts one clear of content 5011 for the account.
        Assert.Equal(1, app.Server.State.Account("S0001").Progress[5011].ClearCnt);
    }

    [Fact]
    public void AttemptsScoreTheirMeanAndEachQuestionKeepsItsBestForTheEnd()
    {
        using var app = new App();
        app.Run("wait 1");
        PlayData data = PlayData.Instance;
        // uuID marks the lesson run: results collect under it until a new value appears.
        data.uuID = "lesson-1";
        data.PlayGameId = 5001;
        data.PlayGameInfo.isOrgCase = WebApiManager.OrganizationLessonListResponse.ContentCase.TRANSLATION_Words;

        data.QuestionNo = 1;
        // The score is the mean of the three measures times 100: (1 + 1 + 0.5) / 3 = 0.833, kept
        // as 83.
        data.SetQuestResult(1f, 1f, 0.5f);
        Assert.Equal(83f, data.Score);
        data.QuestionNo = 2;
        // Setting Score to -1 for question 2 records it as not yet right, after question 1's 83.
        data.Score = -1;
        Assert.Equal(new[] { 83f, -1f }, data.ORGEndRequest.scoreList);
        // The later try replaces the -1: a mean of 0.5 gives 50, so the list reads 83, 50.
        data.SetQuestResult(0.5f, 0.5f, 0.5f);
        data.Score = -1;
        Assert.Equal(new[] { 83f, 50f }, data.ORGEndRequest.scoreList);
        // Pronunciation and fluency are averaged over the kept questions: (1 + 0.5) / 2 = 0.75 and
        // (0.5 + 0.5) / 2 = 0.5.
        Assert.Equal(0.75f, data.ORGEndRequest.pronunciation, 3);
        Assert.Equal(0.5f, data.ORGEndRequest.fluency, 3);
        Assert.Equal("lesson-1", data.ORGEndRequest.uuid);
        // The content case TRANSLATION_Words is sent as 508.
        Assert.Equal(508, data.ORGEndRequest.contentCase);
        Assert.Equal(1, data.ORGEndRequest.lpt);

        // Question 3 skipped, question 4 wrong: the skipped one counts as wrong too.
        data.QuestionNo = 4;
        // Going from question 2 to question 4 fills question 3 with -1 as well.
        data.Score = -1;
        Assert.Equal(new[] { 83f, 50f, -1f, -1f }, data.ORGEndRequest.scoreList);

        // The next lesson's first attempt starts its own results.
        data.uuID = "lesson-2";
        // A new uuID with question 1 starts a fresh list and resets the averages to 0.
        data.QuestionNo = 1;
        data.Score = -1;
        Assert.Equal(new[] { -1f }, data.ORGEndRequest.scoreList);
        Assert.Equal(0f, data.ORGEndRequest.pronunciation);
    }

    [Fact]
    public void LettersAndScoreSpriteFollowTheScoresAtTheirBounds()
    {
        using var app = AtLesson(1);
        Start(app, 1);
        var screen = Object.FindObjectOfType<EnvisionSayItController>();

        void Evaluate(float p, float i, float f, float score)
        {
            PlayData.Instance.Pronunciation = p;
            PlayData.Instance.Impression = i;
            PlayData.Instance.Fluency = f;
            PlayData.Instance.Score = score;
            // Evaluation takes the score as an int and reads the three measures from PlayData.
            screen.Evaluation((int)score);
        }
        string Sprite() => GameObject.Find("_evaluation").GetComponent<Image>().sprite.name;

        // Measures on each side of 0.2, 0.4, 0.6 and 0.8: 0.19 is D, 0.2 and 0.39 are C, 0.4 and
        // 0.59 are B, 0.6 and 0.79 are A, 0.8 and 1 are S.
        Evaluate(0.19f, 0.2f, 0.39f, 29);
        Assert.Equal("D C C", Ranks);
        // Scores under 30 take sprite 0, 30 to 59 sprite 1, and 60 or over sprite 2.
        Assert.Equal("_evaluationSprites[0]", Sprite());
        Evaluate(0.4f, 0.59f, 0.6f, 30);
        Assert.Equal("B B A", Ranks);
        Assert.Equal("_evaluationSprites[1]", Sprite());
        Evaluate(0.79f, 0.8f, 1f, 59);
        Assert.Equal("A S S", Ranks);
        Assert.Equal("_evaluationSprites[1]", Sprite());
        Evaluate(1f, 1f, 1f, 60);
        Assert.Equal("_evaluationSprites[2]", Sprite());

        // A -1 score hides the letters and the sprite and shows the once-more mark, whatever the
        // measures are.
        Evaluate(1f, 1f, 1f, -1);
        Assert.True(Shown("_onceMore"));
        Assert.False(Shown("Pronunciation"));
        Assert.False(GameObject.Find("_evaluation").GetComponent<Image>().enabled);
    }

    [Fact]
    public void OlderScreensPushToTalkJudgesTheAnswerRightAndWrong()
    {
        using var app = new App();
        app.Run("wait 3");
        // With switching off, the mic's default status is push, as asserted below.
        PlayData.Instance.isVoiceRecognitionSwitchingEnabled = false;
        var mic = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/voice_recognition_layout_root"), GameObject.Find("uGuiCanvas").transform)
            .GetComponent<VoiceRecognitionManager>();
        var judged = new List<bool>();
        // What the owner screen does: the voice buttons follow the mic, the judging is the say-it check.
        mic.Callback_VoicePlayButtonSetValidAction = valid => { };
        mic.SetJudgeAction(() => mic.StartCoroutine(mic.JuliusCheckForSayIt(5001, 1, "Hello", "HELLO", text => { }, true, judged.Add)));
        app.Run("wait 1");
        // Question 1's dictionary is loaded and enabled before the mic is initialised and set to
        // its default status.
        Assert.True(mic.LoadJuliusDictionary(5001, new List<int> { 1 }));
        JuliusManager.Instance.EnableDictionary(JuliusManager.Instance.GetLoadDictionarys[0]);
        mic.MicOnOffButton_Init();
        mic.SetDefaultMicStatus();
        Assert.Equal(VoiceRecognitionManager.MicStatus.push, mic.m_micStatus);

        void PushSayRelease(string text)
        {
            var button = GameObject.Find("m_pushButton");
            PointerInput.Press(button);
            // Speech is given while the button is held; the release then starts the judging, which
            // the 2-second wait covers.
            app.Run($"wait 0.5\nsay {text}\nwait 1");
            PointerInput.Release(button);
            app.Run("wait 2");
        }

        PushSayRelease("Hello");
        Assert.Equal(new[] { true }, judged);
        Assert.True(PlayData.Instance.Score > 0);

        // The status is set back to its default before the second press.
        mic.SetDefaultMicStatus();
        PushSayRelease("Good evening");
        Assert.Equal(new[] { true, false }, judged);
        // The wrong answer is judged false and sets the score to -1.
        Assert.Equal(-1f, PlayData.Instance.Score);
    }
}
