using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Project.Common;
using StandIn.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The AI conversation started from its popup, held turn by turn with feedback to its end, resumed after
/// the app was closed, its log, and quitting, retrying and cancelling it with the ticket given back; and the rules
/// they rest on (the medal and score of the end, the tickets, the backup, an NG word's turn, the CLAUDE type's
/// request signing and reply parsing).
/// </summary>
public class AiTalkTests
{
    const string LogIn = "wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4\n";
    const string OpenUnit = "tap はじめての英会話/m_button\nwait 1\ntap はじめての英会話/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\ntap m_okButton\nwait 8\ntap _closeButton\nwait 1\n";
    /// <summary>Lesson 1's AI conversation (content 5004, Lindsey, three turns) and lesson 2's (5012, Alicia, two turns).</summary>
    const string OpenTalk3 = "tap Lesson1\nwait 2\ntap Content4/_button\nwait 3\n";
    const string OpenTalk2 = "tap Lesson2\nwait 2\ntap Content2/_button\nwait 3\n";

    /// <summary>The paid account (the unit's download needs it) logged in, its unit's study home open.</summary>
    static App AtStudyHome(StandInServer server = null, string persistentPath = null)
    {
        var app = new App(persistentPath, server, withServer: server == null);
        app.Server.State.SetPaid("S0001", true);
        app.Run(LogIn + OpenUnit);
        return app;
    }

    static Account S0001(App app) => app.Server.State.Account("S0001");
    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    static bool Shown(string name) => GameObject.Find(name) != null;
    static string Partner => Text("m_upperTalkTextEn");

    /// <summary>Lets the app's polling loops (Task.Delay, on the real clock) see a tap, then runs the frames.</summary>
    static void RealTimeWait(App app, string commands)
    {
        Thread.Sleep(300);
        app.Run(commands);
    }

    static List<ScenarioData.ScenarioDetails> Log => PlayData.Instance.m_talkLogList;

    [Fact]
    public void ThePopupShowsTheCharacterAsksTheAgeAndOkSpendsATicketAndOpensTheTalk()
    {
        using var app = new App(withServer: true);
        app.Server.State.SetPaid("S0001", true);
        S0001(app).AgeConfirmationFlag = 1;
        app.Run(LogIn + OpenUnit + OpenTalk3);

        Assert.Equal("PortalModal", app.Scene);
        Assert.Equal("AIと話そう", Text("m_contentsName"));
        Assert.Equal("リンジー", Text("m_characterName"));
        Assert.Equal("m_CharacterList[3]", GameObject.Find("m_characterImage").GetComponent<Image>().sprite.name);
        Assert.Equal(4, PlayData.Instance.m_playCharacterID);
        // The ticket to be used and those held (as the last start handed them out), no resume notice.
        Assert.True(Shown("m_useRegularTicket"));
        Assert.False(Shown("m_RecoveryText"));
        Assert.Equal(PlayData.Instance.remainingTicket.ToString(), Text("m_haveRegularTicket/Text"));

        // The account asks for the age: the answer is saved, and the popup is not asked again.
        Assert.True(Shown("envision_age_confirmation_popup(Clone)"));
        app.Run("tap m_okButton\nwait 2");
        Assert.Equal(2, S0001(app).AgeSetting);
        Assert.Equal(2, PlayData.Instance.AgeSetting);
        Assert.False(Shown("envision_age_confirmation_popup(Clone)"));

        app.Run("tap m_ok\nwait 10");
        Assert.Equal("EnvisionAITalk", app.Scene);
        Assert.Equal(2, S0001(app).Tickets);
        Assert.Equal(1, S0001(app).ExTickets);
        Assert.Equal(2, PlayData.Instance.remainingTicket);
        Assert.Equal(1, PlayData.Instance.exTicket);
        Assert.Equal("Lindsey", Text("m_speekerText"));
        Assert.Equal("Hello! I'm Lindsey. What do you like to do after school?", Partner);
        Assert.True(Shown("charImageObjects/LindseyRender"));
        // A backup with the start's uuid is there from the start, and the server knows the talk.
        PlayData.AIRetryData backUp = PlayData.Instance.ReadBackUpData(11, 101, 5004);
        Assert.Equal(PlayData.Instance.uuID, backUp.uuid);
        Assert.Equal("Lindsey", backUp.CharaName);
        Assert.Contains(PlayData.Instance.uuID, S0001(app).AiTalks.Keys);
    }

    [Fact]
    public void TwoTurnsWithFeedbackToTheEndWithItsScoreAndMedal()
    {
        using var app = AtStudyHome();
        app.Run(OpenTalk2 + "tap m_ok\nwait 10");
        Assert.Equal("Hello! I'm Alicia. What is your name?", Partner);

        // The learner's words are taken up, the next question asked, the feedback logged.
        app.Run("say My name is Ken\nwait 8");
        Assert.Equal("My name is Ken", Text("m_underTalkText"));
        Assert.Equal("Oh, your name is Ken! What do you like?", Partner);
        ScenarioData.ScenarioDetails said = Log.Single(l => l.Name == "Player");
        Assert.Equal(4, said.grammarScore);
        Assert.Equal(3, said.contentScore);
        Assert.Equal("（訳）My name is Ken", said.JapaneseText);
        Assert.False(string.IsNullOrEmpty(said.convertingString));
        ScenarioData.ScenarioDetails feedback = Log.Single(l => l.Name == "Feedback");
        Assert.Equal("よい答えです！理由も加えてみましょう。", feedback.feedBackText);
        Assert.Equal("My name is Ken_._", feedback.pointEnglishText);
        Assert.Equal("（訳）Hello! I'm Alicia. What is your name?", Log[0].JapaneseText);
        Assert.Equal(2, PlayData.Instance.ReadBackUpData(11, 101, 5012).TalkLogList.Count(l => l.Name == "Alicia"));

        // The last turn ends the talk: the closing line, then the result reported and the result screen.
        app.Run("say I like soccer and music\nwait 20");
        Assert.Equal("ResultORG", app.Scene);
        Assert.Equal("Thank you for chatting with me!", Log.Last().EnglishText);
        Assert.Equal("話してくれてありがとう！", Log.Last().JapaneseText);
        WebApiManager.AiTalkGameEndApiRequest end = PlayData.Instance.AiTalkGameEndApiRequest;
        Assert.Equal(2, end.speechCount);
        Assert.Equal(2, end.maxSpeech);
        Assert.Equal(70, end.totalScore);
        Assert.Equal(2, end.medal);
        Assert.Equal(6, PlayData.Instance.AITalk_SC_Score);
        Assert.Equal(8, PlayData.Instance.AITalk_SG_Score);
        Assert.Equal(new[] { 1, 2, 1, 2, 1 }, PlayData.Instance.GameResult.chatGPTPhonemeList.Select(p => p.part));
        Assert.Equal(1, S0001(app).Progress[5012].ClearCnt);
        Assert.Equal(2, S0001(app).Progress[5012].Medal);
        Assert.Empty(S0001(app).AiTalks);
        Assert.False(PlayData.Instance.IsReadBackUpData(11, 101, 5012));
        Assert.Equal("", PlayData.Instance.uuID);
    }

    [Fact]
    public void ATalkLeftAfterTwoTurnsResumesWithItsLogAndCountAfterTheAppIsOpenedAgain()
    {
        string device = Path.Combine(Path.GetTempPath(), "app-tests", Guid.NewGuid().ToString("N"));
        using var server = StandInServer.Start();
        using (var first = AtStudyHome(server, device))
        {
            first.Run(OpenTalk3 + "tap m_ok\nwait 10\nsay I like playing tennis after school\nwait 8\nsay Because it is fun\nwait 8");
            Assert.Equal("Oh, because it is fun! What do you like to do on weekends?", Partner);
        }
        int tickets = server.State.Account("S0001").Tickets;

        // The app opened again: the saved account logs in, and the material list offers the talk.
        using var app = new App(device, server);
        app.Run("wait 6");
        Assert.Equal("OrganizationRegistList", app.Scene);
        Assert.Equal("はじめての英会話|Unit 1 あいさつ|Lesson 1 はじめまして", Text("m_materialInfoText"));
        Assert.Equal("AIと話そう", Text("m_lessonInfoText"));
        Assert.Equal("リンジー", Text("envision_aitalk_return_modal(Clone)/m_characterName"));

        app.Run("tap m_ok\nwait 14");
        Assert.Equal("EnvisionAITalk", app.Scene);
        Assert.Equal("Oh, because it is fun! What do you like to do on weekends?", Partner);
        Assert.Equal(new[] { "Lindsey", "Player", "Feedback", "Lindsey", "Player", "Feedback", "Lindsey" }, Log.Select(l => l.Name));
        Assert.Equal(2, PlayData.Instance.AITalk_SpeechCount);
        Assert.Equal(4, PlayData.Instance.GameResult.chatGPTPhonemeList.Count);

        // The third turn (push to talk now: the start that set auto was not made again) is the last.
        app.Run("tap m_talkButton\nwait 1\nsay I play video games with my brother\nwait 2\ntap m_endTalkButton\nwait 20");
        Assert.Equal("ResultORG", app.Scene);
        Assert.Equal(3, PlayData.Instance.AiTalkGameEndApiRequest.speechCount);
        Assert.Equal(3, PlayData.Instance.AiTalkGameEndApiRequest.maxSpeech);
        Assert.Equal(tickets, server.State.Account("S0001").Tickets);
        Assert.Equal(1, server.State.Account("S0001").Progress[5004].ClearCnt);
        Assert.Empty(PlayData.Instance.GetBackUpDataFils());
    }

    [Fact]
    public void TheLogShowsEachLineWithItsScoresAndAdviceAndReplaysTheVoices()
    {
        using var app = AtStudyHome();
        app.Run(OpenTalk3 + "tap m_ok\nwait 10\nsay I like playing tennis after school\nwait 8");
        var log = app.Run("tap m_menuButton\nwait 1\ntap m_logButton\nwait 2\nshow");

        Assert.Contains("CharName \"Lindsey\"", log);
        Assert.Contains("SentenceEN \"Hello! I'm Lindsey. What do you like to do after school?\"", log);
        Assert.Contains("SentenceJP \"（訳）Hello! I'm Lindsey. What do you like to do after school?\"", log);
        // The learner's line: 5 + 5 gives the most stars; the feedback with its point and advice, marked words bold.
        Assert.Contains("EvaluationImage (image _evaluationImage[4])", log);
        Assert.Contains("TotalScoreText \"10\"", log);
        Assert.Contains("SentenceFB \"すばらしい！はっきりとした、よくまとまった答えでした。\"", log);
        Assert.Contains("SentencePointEN \"I like playing tennis after school<b><color=#FD8C00>.</color></b>\"", log);
        Assert.Contains("SentenceADVEN \"I <b><color=#FD8C00>really enjoy</color></b> playing tennis after school.\"", log);
        // The talk waits while the log is open.
        Assert.Equal(EnvisionAITalkButtonController.Status.Stop, UnityEngine.Object.FindObjectOfType<EnvisionAITalkButtonController>().GetScenarioStatus());

        // The learner's own recording, the partner's line, the advice: each plays.
        app.Run("tap Player/voiceIcon\nwait 3");
        Assert.Equal("record", AudioSource.Played.Last());
        int played = AudioSource.Played.Count;
        app.Run("tap Npc/voiceIcon\nwait 4");
        Assert.Equal(played + 1, AudioSource.Played.Count);
        app.Run("tap ADVVoiceIcon\nwait 4");
        Assert.Equal(played + 2, AudioSource.Played.Count);

        // Closed, the talk listens again.
        app.Run("tap m_envCloseButton\nwait 2");
        Assert.False(Shown("root_envision_quest_conv_log_layout_root(Clone)"));
        Assert.Equal(EnvisionAITalkButtonController.Status.Speak, UnityEngine.Object.FindObjectOfType<EnvisionAITalkButtonController>().GetScenarioStatus());
        app.Run("say Because it is fun\nwait 8");
        Assert.Equal("Oh, because it is fun! What do you like to do on weekends?", Partner);

        // Push to talk: a voice replayed in the log, the talk button works again once the log is closed.
        using var push = AtStudyHome();
        push.Run(OpenTalk2 + "tap m_micBtn\nwait 1\ntap m_pushButton\nwait 1\ntap m_backButton\nwait 1\ntap m_ok\nwait 10\ntap m_talkButton\nwait 1\nsay My name is Ken\nwait 2\ntap m_endTalkButton\nwait 8");
        push.Run("tap m_menuButton\nwait 1\ntap m_logButton\nwait 2\ntap Npc/voiceIcon\nwait 4\ntap m_envCloseButton\nwait 2");
        Assert.True(GameObject.Find("m_talkButton").GetComponent<Button>().interactable);
        push.Run("tap m_talkButton\nwait 1\nsay I like soccer and music\nwait 2\ntap m_endTalkButton\nwait 20");
        Assert.Equal("I like soccer and music", Log.Last(l => l.Name == "Player").EnglishText);
        Assert.Equal(2, Log.Count(l => l.Name == "Feedback"));
    }

    [Fact]
    public void RetryAfterFailedExchangesQuitKeepsTheTalkAndCancelGivesTheTicketBack()
    {
        using var app = AtStudyHome();
        app.Run(OpenTalk3 + "tap m_ok\nwait 10");
        Assert.Equal(2, S0001(app).Tickets);

        // Five failed sends: the retry popup; リトライ sends again.
        for (int i = 0; i < 5; i++) app.Server.State.FailNext("/v1/chat/completions", 503, "busy");
        app.Run("say I like playing tennis after school\nwait 3");
        RealTimeWait(app, "wait 2");
        Assert.Equal("接続が混雑しているようです。\n少し時間をおいてから再度お試しください。", Text("envision_okcancel_middle_blue_popup(Clone)/m_bodyText"));
        Assert.Equal("リトライ", Text("envision_okcancel_middle_blue_popup(Clone)/m_okButtonName"));
        app.Run("tap m_okButton\nwait 2");
        RealTimeWait(app, "wait 6");
        Assert.Equal("Oh, you like playing tennis after school! Why do you like it?", Partner);

        // Quit, confirmed: the lessons; the talk stays (its backup, its ticket).
        app.Run("tap m_menuButton\nwait 1\ntap m_quitButton\nwait 1");
        Assert.Equal("終了しますか?", Text("m_subTitleText"));
        app.Run("tap m_okButton\nwait 6");
        Assert.Equal("StudyHome", app.Scene);
        Assert.True(PlayData.Instance.IsReadBackUpData(11, 101, 5004));
        Assert.Single(S0001(app).AiTalks);

        // Its popup now offers to go on, with no ticket to spend.
        app.Run("tap Content4/_button\nwait 3");
        Assert.True(Shown("m_RecoveryText"));
        Assert.False(Shown("m_ticketGroup"));
        app.Run("tap m_ok\nwait 12");
        Assert.Equal(2, S0001(app).Tickets);
        Assert.Equal("Oh, you like playing tennis after school! Why do you like it?", Partner);

        // An answer the feedback can't score (no words), three times: the talk is stopped and its ticket given back.
        app.Run("say 123\nwait 6");
        RealTimeWait(app, "wait 2");
        Assert.Equal("システムで一時的な問題が発生いたしました。\nチケットをお返しいたしますので、\n恐れ入りますが再度お試しください。", Text("popup_error(Clone)/m_bodyText"));
        app.Run("tap m_okButton\nwait 2");
        RealTimeWait(app, "wait 6");
        Assert.Equal("StudyHome", app.Scene);
        Assert.Equal(3, S0001(app).Tickets);
        Assert.Empty(S0001(app).AiTalks);
        Assert.False(PlayData.Instance.IsReadBackUpData(11, 101, 5004));
        Assert.Equal("", PlayData.Instance.uuID);
    }

    [Fact]
    public void MedalAndScoreFollowTheShareSpokenAndTheScoresAtTheirBounds()
    {
        using var app = AtStudyHome();
        app.Run(OpenTalk2);
        Account account = S0001(app);
        Content content = app.Server.State.ContentOf(account, 5012, 619);

        // (turns spoken of 10, SC + SG) → (score, medal): 50% spoken or more: 80 → 1, 60 → 2, 50 → 3, else 5;
        // 25% to 50%: a score of 25 or more 5, else 4; under 25%: 4.
        var cases = new (int spoken, int sc, int sg, int score, int medal)[]
        {
            (10, 40, 40, 80, 1), (10, 40, 39, 79, 2), (10, 30, 30, 60, 2), (10, 30, 29, 59, 3),
            (5, 13, 12, 50, 3), (5, 12, 12, 48, 5), (4, 5, 5, 25, 5), (4, 5, 4, 22, 4), (2, 10, 10, 100, 4),
        };
        foreach (var c in cases)
        {
            app.Run("load EnvisionAITalk\nwait 1");
            string uuid = Guid.NewGuid().ToString();
            lock (app.Server.State.Sync) account.AiTalks[uuid] = new AiTalkStudy { Content = content, Ticket = "" };
            PlayData.Instance.uuID = uuid;
            PlayData.Instance.AITalk_SpeechCount = c.spoken;
            PlayData.Instance.AITalk_MaxSpeech = 10;
            PlayData.Instance.AITalk_SC_Score = c.sc;
            PlayData.Instance.AITalk_SG_Score = c.sg;
            var main = UnityEngine.Object.FindObjectOfType<EnvisionAITalkMainController>();
            main.StartCoroutine(main.CommandEnd());
            app.Run("wait 3");

            WebApiManager.AiTalkGameEndApiRequest end = PlayData.Instance.AiTalkGameEndApiRequest;
            Assert.Equal((c.score, c.medal), (end.totalScore, end.medal));
            Assert.Equal(c.spoken, end.speechCount);
            Assert.Equal(uuid, end.uuid);
            Assert.DoesNotContain(uuid, account.AiTalks.Keys);
        }
        // The server keeps each end and the best medal.
        Assert.Equal(cases.Length, account.Progress[5012].ClearCnt);
        Assert.Equal(1, account.Progress[5012].Medal);
    }

    [Fact]
    public void NoTicketLeftRefusesTheStartAndAnExtraTicketIsSpentWhenNoRegularOneIs()
    {
        using var app = AtStudyHome();
        S0001(app).Tickets = 0;

        // No regular ticket: the extra one is spent.
        app.Run(OpenTalk3 + "tap m_ok\nwait 10");
        Assert.Equal("EnvisionAITalk", app.Scene);
        Assert.Equal(0, S0001(app).ExTickets);
        Assert.Equal(0, PlayData.Instance.exTicket);
        app.Run("tap m_menuButton\nwait 1\ntap m_quitButton\nwait 1\ntap m_okButton\nwait 6");

        // Another lesson's talk: starting it drops the one left unfinished, once confirmed; then no ticket is left.
        app.Run("tap _backBtn\nwait 2\n" + OpenTalk2);
        Assert.True(Shown("m_useRegularTicket"));
        Assert.Equal("0", Text("m_haveRegularTicket/Text"));
        app.Run("tap m_ok\nwait 2");
        Assert.StartsWith("AIと話そう" + Environment.NewLine + "の学習途中のデータがあります。", Text("envision_okcancel_middle_blue_popup(Clone)/m_bodyText"));
        app.Run("tap m_okButton\nwait 3");
        Assert.Empty(PlayData.Instance.GetBackUpDataFils());
        Assert.Equal("チケットがありません。\n(-14010)", Text("envision_ok_medium_popup(Clone)/m_bodyText"));
        app.Run("tap envision_ok_medium_popup(Clone)/m_okButton\nwait 6");
        Assert.Equal("StudyHome", app.Scene);
        Assert.DoesNotContain(S0001(app).AiTalks.Values, t => t.Content.Id == 5012);
        Assert.Empty(PlayData.Instance.GetBackUpDataFils());
    }

    [Fact]
    public void BackupKeepsTheTalkUnderItsIdsAndTheCharacterIsRecordedIntoIt()
    {
        using var app = new App();
        app.Run("wait 1");
        PlayData data = PlayData.Instance;
        data.isAffiliationID = 11;
        data.isTeachingMaterialsID = 101;
        data.PlayGameInfo.smallItem.id = 5004;
        data.GameResultClear();
        data.AddChatGPTPhonemeInfo(new ChatGPTPhonemeInfo { part = 1, recognitionText = "Hello!" });
        var messages = new List<ChatGPTConnection.ChatGPTMessageModel>
        {
            new ChatGPTConnection.ChatGPTMessageModel { role = "system", content = "prompt" },
            new ChatGPTConnection.ChatGPTMessageModel { role = "assistant", content = "{\"text\":\"Hello!\",\"emotion\":0}" },
        };
        var log = new List<ScenarioData.ScenarioDetails> { new ScenarioData.ScenarioDetails { Name = "Lindsey", EnglishText = "Hello!", JapaneseText = "こんにちは！" } };
        var characters = new List<WebApiManager.OrganizationLessonListResponse.CharacterList> { new WebApiManager.OrganizationLessonListResponse.CharacterList { characterId = 4, characterNameEn = "Lindsey", characterNameJp = "リンジー" } };
        data.WriteBackUpData(messages, log, 1, 1, "AIと話そう", "Lindsey", false, "Unit 1", "Lesson 1", characters, "uuid-1");

        // Named after the affiliation, material and content ids: the resume reads them back from the name.
        string file = Assert.Single(data.GetBackUpDataFils());
        Assert.Equal("AITalk_11_101_5004.json", Path.GetFileName(file));
        Assert.True(data.IsReadBackUpData(11, 101, 5004));
        Assert.False(data.IsReadBackUpData(11, 101, 5012));
        Assert.Null(data.ReadBackUpData(11, 101, 5012));

        data.WriteBackUpCharaData(11, 101, 5004, "Alicia");
        PlayData.AIRetryData read = data.ReadBackUpData(11, 101, 5004);
        Assert.Equal("Alicia", read.CharaName);
        Assert.Equal(new[] { "system", "assistant" }, read.MessageList.Select(m => m.role));
        Assert.Equal("こんにちは！", read.TalkLogList.Single().JapaneseText);
        Assert.Equal((1, 1, false), (read.Count, read.Part, read.isEndCheck));
        Assert.Equal("Hello!", read.ChatGPTPhonemeList.Single().recognitionText);
        Assert.Equal(("uuid-1", "AIと話そう", "Unit 1", "Lesson 1"), (read.uuid, read.Title, read.bookName, read.unitName));
        Assert.Equal("リンジー", read.charaInfoList.Single().characterNameJp);
        Assert.Equal("Alicia", data.TargetReadBackUpData(file).CharaName);

        data.DeleteBackUpData(11, 101, 5004);
        Assert.Empty(data.GetBackUpDataFils());
    }

    [Fact]
    public void NgWordTurnsAreHiddenUnscoredAndAnsweredWithAKindLine()
    {
        using var app = AtStudyHome();
        app.Run(OpenTalk3 + "tap m_ok\nwait 10\nsay I like playing tennis after school\nwait 8");
        app.Run("say You are stupid\nwait 8");
        Assert.Equal("······", Text("m_underTalkText"));
        Assert.Contains(Partner, new[] { "Let's use kind words. Can you say it another way?", "Hmm, let's talk about something else." });
        ScenarioData.ScenarioDetails ng = Log.Last(l => l.Name == "Player");
        Assert.True(ng.isNGWord);
        Assert.Equal("······", ng.EnglishText);
        Assert.Equal(1, PlayData.Instance.AITalk_SpeechCount);
        // The NG line's advice carries no points (not the line before's).
        ChatGPTPhonemeInfo line = PlayData.Instance.GameResult.chatGPTPhonemeList.Last(p => p.part == 2);
        Assert.True(line.isNgWord);
        Assert.Equal(0, line.sentenceScore);
        Assert.All(line.SentenceAIAdvicesList, a => Assert.Equal(0, a.grammarPoint + a.contentPoint));

        // A Japanese NG word: the line shows nothing.
        app.Run("say ばか\nwait 20");
        Assert.Equal("ResultORG", app.Scene);
        Assert.Equal("", Log.Last(l => l.Name == "Player").EnglishText);
        Assert.Equal(1, PlayData.Instance.AiTalkGameEndApiRequest.speechCount);
    }

    // ---- the CLAUDE type: its host is the model provider's, so its exchange is not run; its pieces are ----

    static readonly BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
    static object Call(object target, string method, params object[] args) => target.GetType().GetMethod(method, Private).Invoke(target, args);

    /// <summary>The app logged in, with the conversation and feedback types set to CLAUDE.</summary>
    static App WithClaude()
    {
        var app = new App(withServer: true);
        app.Run(LogIn);
        var settings = typeof(PlayData).GetField("m_llmSettings", Private);
        var loaded = typeof(PlayData).GetProperty("LLM", Private).GetValue(PlayData.Instance);
        foreach (string part in new[] { "talk", "feedback" })
        {
            var setting = loaded.GetType().GetField(part).GetValue(loaded);
            setting.GetType().GetField("type").SetValue(setting, "CLAUDE");
        }
        Assert.Equal(PlayData.LLMMODEL.CLAUDE, PlayData.Instance.GetLLMType());
        return app;
    }

    static string Hex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
    static byte[] Hmac(byte[] key, string data) { using (var h = new HMACSHA256(key)) return h.ComputeHash(Encoding.UTF8.GetBytes(data)); }

    [Fact]
    public void ClaudeRequestIsBuiltAndSignedWithTheKeysTheLoginCarries()
    {
        using var app = WithClaude();
        string logFile = Path.Combine(Path.GetTempPath(), "aitalk-claude-" + Guid.NewGuid().ToString("N") + ".log");
        Debug.LogPath = logFile;
        // A region with a space: the address can't be made, so the request is built and signed, then fails
        // before any connection.
        var claude = new ClaudeConnection("You are Lindsey.", "Say goodbye.", "weekends?", new Dictionary<int, int>(), 3, 0.7f, "test region", "talk-model-1:0", "jp");
        Assert.Equal("STANDINACCESSKEY0001", typeof(ClaudeConnection).GetField("_accessKey", Private).GetValue(claude));
        Assert.Equal("standin/secret/access/key/0001", typeof(ClaudeConnection).GetField("_secretKey", Private).GetValue(claude));
        Assert.Equal(3, PlayData.Instance.AITalk_MaxSpeech);

        var messages = new List<ChatGPTConnection.ChatGPTMessageModel> { new ChatGPTConnection.ChatGPTMessageModel { role = "user", content = "I like tennis." } };
        var guardrail = new ClaudeConnection.GuardrailConfig { GuardrailIdentifier = "standin-guardrail", GuardrailVersion = "1" };
        var sent = (Cysharp.Threading.Tasks.UniTask<string>)Call(claude, "InvokeClaudeWithHistoryAsync", messages, "You are Lindsey.", "jp.talk-model-1:0", 0.7f, guardrail);
        Assert.Throws<UriFormatException>(() => sent.GetAwaiter().GetResult());

        // What the code logged: the body, and the canonical request the signature is made from.
        string After(string text, string mark) { string rest = text.Substring(text.IndexOf(mark) + mark.Length); return rest.Substring(rest.IndexOf("Log: ") + 5); }
        string log = File.ReadAllText(logFile);
        string body = After(log, "Log: Request Body:").Split('\n')[0];
        var json = JObject.Parse(body);
        Assert.Equal("model-api-1", (string)json["anthropic_version"]);
        Assert.Equal(512, (int)json["max_tokens"]);
        Assert.Equal("You are Lindsey.", (string)json["system"]);
        Assert.Equal("I like tennis.", (string)json["messages"][0]["content"]);

        string[] lines = After(log, "=== Canonical Request ===").Split('\n').Take(10).ToArray();
        // POST, the model's path (its ':' encoded), no query, the headers signed (sorted; the host of the region,
        // the time, the guardrail), their names, the body's hash.
        Assert.Equal("POST", lines[0]);
        Assert.Equal("/model/jp.talk-model-1%3A0/invoke", lines[1]);
        Assert.Equal("", lines[2]);
        Assert.Matches(@"^host:[a-z-]+\.test region\.[a-z.]+$", lines[3]);
        Assert.Matches(@"^x-[a-z]+-date:\d{8}T\d{6}Z$", lines[4]);
        Assert.EndsWith("-guardrailidentifier:standin-guardrail", lines[5]);
        Assert.EndsWith("-guardrailversion:1", lines[6]);
        Assert.Equal("", lines[7]);
        Assert.Equal(string.Join(";", lines.Skip(3).Take(4).Select(l => l.Split(':')[0])), lines[8]);
        using (var sha = SHA256.Create()) Assert.Equal(Hex(sha.ComputeHash(Encoding.UTF8.GetBytes(body))), lines[9]);

        // The signature: HMAC chained from the scheme's prefix and the secret through the date, the region, the
        // service and the scheme's terminator, then over what is signed.
        string service = (string)typeof(ClaudeConnection).GetField("_service", Private).GetValue(claude);
        string toSign = "20260101T000000Z\n20260101/test region/" + service + "/aws4_request\n" + Call(claude, "ComputeSha256Hash", Encoding.UTF8.GetBytes(string.Join("\n", lines)));
        byte[] key = Hmac(Hmac(Hmac(Hmac(Encoding.UTF8.GetBytes("AWS4" + "standin/secret/access/key/0001"), "20260101"), "test region"), service), "aws4_request");
        Assert.Equal(Hex(Hmac(key, toSign)), Call(claude, "ComputeSignature", "20260101", toSign));
    }

    [Fact]
    public void ClaudeFeedbackReplyIsReadFromItsFencedJsonAndAnIncompleteOneIsRefused()
    {
        using var app = WithClaude();
        var claude = new ClaudeConnection(3, 0.2f, null, null, "ap-northeast-1", "feedback-model-1", "jp", "jp");
        string Reply(string text) => new JObject { ["content"] = new JArray(new JObject { ["type"] = "text", ["text"] = text }) }.ToString();

        var fenced = (Dictionary<string, string>)Call(claude, "ConvertingDictionary", Reply("```json\n{\"SG\": \"4\", \"SC\": \" 3 \", \"FB\": \"Good answer!\", \"CR\": \"I like _tennis_.\"}\n```"));
        Assert.Equal(new[] { "SG", "SC", "FB", "CR" }, fenced.Keys);
        Assert.Equal("Good answer!", fenced["FB"]);
        // A reply that isn't quite JSON is read entry by entry.
        var loose = (Dictionary<string, string>)Call(claude, "ConvertingDictionary", Reply("{\"SG\":\"5\",\"SC\":\"2\",\"FB\":\"Nice\"]}"));
        Assert.Equal(("5", "2", "Nice]"), (loose["SG"], loose["SC"], loose["FB"]));
        Assert.Null(Call(claude, "ConvertingDictionary", Reply("")));
        var refused = Assert.Throws<TargetInvocationException>(() => Call(claude, "ConvertingDictionary", Reply("no scores today")));
        Assert.IsType<KeyNotFoundException>(refused.InnerException);

        Assert.Equal("Hello, World! 12", claude.ConvertToHalfWidth("Ｈｅｌｌｏ,　 Ｗｏｒｌｄ！ １２"));
    }
}
