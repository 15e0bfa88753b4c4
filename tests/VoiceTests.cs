/*
 * Exercises voice playback, the synthesis cache, the on-device recogniser and the server
 * transcription. Each test starts coroutines or async calls on PlayData.Instance and then advances
 * the app with scripted waits so they can finish. Results come back through callbacks, the shared
 * AudioSource.Played list, files under the cache path and the PlayerPrefs total. Speaker runs
 * ModelManager.Init before loading the character, so its audio source exists when it is fetched.
 * Record leaves a finished recording whose file the transcription tests send.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Project.Common;
using UnityEngine;
using Xunit;

/// <summary>Hear a line, the voice cache, the recogniser and the speech-to-text API.</summary>
public class VoiceTests
{
    /// <summary>
    /// The script ends right after the login tap and a short wait, and the paid flag is already set
    /// by then, as the first test asserts.
    /// </summary>
    const string LogIn = "wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\n";

    /// <summary>The voice of a loaded character, as the lesson screens take it.</summary>
    static AudioSource Speaker(string charName = "EmmyTeacher")
    {
        ModelManager.Init();
        ModelManager.LoadAndCreateTexture(charName);
        return ModelManager.GetAudioSource(charName);
    }

    /// <summary>Runs VoiceManager.PlayVoice as the lesson screens do, a one-shot of the line's clip given when it has one; the result it reports.</summary>
    static bool? Hear(App app, string text, AudioSource audio, AudioClip clip = null)
    {
        bool? played = null;
        // The callback keeps the reported result, so null means the coroutine had not reported
        // yet. A null clip passes no playback delegate, which leaves VoiceManager to synthesize or
        // fail.
        PlayData.Instance.StartCoroutine(VoiceManager.PlayVoice("EmmyTeacher", text, audio, r => played = r,
            clip == null ? null : () => audio.PlayOneShot(clip, 1f)));
        // Half a second of app time is enough for these coroutines to reach their report.
        app.Run("wait 0.5");
        return played;
    }

    /// <summary>
    /// CacheTotal defaults to 0 when the key is absent. Each CacheList line is split on commas,
    /// with the file name in field 0 and the size in field 1.
    /// </summary>
    static string CacheFolder => Path.Combine(FileUtil.GetCachePath(), "AzureTTS");
    static int CacheTotal => PlayerPrefs.GetInt("Local_AzureTTSCacheSize", 0);
    static string[] CacheList => File.ReadAllLines(Path.Combine(FileUtil.GetCachePath(), "AudioCacheFile", "AzureTTSCache_Local"));

    [Fact]
    public void LineWithClipPlaysItAndWithoutOneOnlyAPaidAccountHearsSynthesis()
    {
        using var app = new App(withServer: true);
        app.Run(LogIn);
        Assert.False(PlayData.Instance.IsPaidAccount);
        var audio = Speaker();

        // Played records the clip's name, so a single entry shows the one-shot was used.
        Assert.True(Hear(app, "Nice to meet you.", audio, Resources.Load<AudioClip>("Sound/Voice/sayit_101_1")));
        Assert.Equal(new[] { "sayit_101_1" }, AudioSource.Played);

        // An unpaid account with no clip gets false, hears nothing new and gets no cache folder.
        Assert.False(Hear(app, "Nice to meet you.", audio));
        Assert.Single(AudioSource.Played);
        Assert.False(Directory.Exists(CacheFolder));

        using var paid = new App(withServer: true);
        paid.Server.State.SetPaid("S0001", true);
        paid.Run(LogIn);
        Assert.True(PlayData.Instance.IsPaidAccount);
        audio = Speaker();
        Assert.True(Hear(paid, "Nice to meet you.", audio));
        Assert.Single(AudioSource.Played);
        Assert.Single(Directory.GetFiles(CacheFolder));
        // "Nice to meet you." has 17 characters, and at 0.06 s each that gives 1.02 s. The earlier
        // half-second wait plus one more second passes that, so playback has stopped by the next
        // check.
        Assert.Equal(17 * 0.06f, VoiceManager.GetPlayTime(), 2);
        Assert.True(audio.isPlaying);
        paid.Run("wait 1");
        Assert.False(audio.isPlaying);
    }

    [Fact]
    public void SynthesizedLineIsCachedOnceAndTakenFromTheCacheNextTime()
    {
        using var app = new App();
        app.Run("wait 1");
        PlayData.Instance.IsPaidAccount = true;
        var audio = Speaker();
        Assert.True(Hear(app, "How are you today?", audio));
        // Waiting lets the first line finish before the same text is asked for again.
        app.Run("wait 2");
        Assert.True(Hear(app, "How are you today?", audio));
        Assert.Equal(2, AudioSource.Played.Count);
        // Two plays but one index line and one file show that the second play came from the cache.
        Assert.Single(CacheList);
        Assert.Single(Directory.GetFiles(CacheFolder));
    }

    [Fact]
    public void LineWithVoiceFileButNoBundleFallsBackToSynthesis()
    {
        using var app = new App();
        app.Run("wait 1");
        PlayData.Instance.IsPaidAccount = true;
        var audio = Speaker();
        bool? played = null;
        // With no bundle for this voice file, true together with one cache file shows the line was
        // synthesized instead.
        PlayData.Instance.StartCoroutine(VoiceManager.PlayVoice("71600001", "F01_001", DataManager.ScenarioType.ORG, "EmmyTeacher", "Good morning.", audio, r => played = r));
        app.Run("wait 0.5");
        Assert.True(played);
        Assert.Single(Directory.GetFiles(CacheFolder));
    }

    [Fact]
    public void CacheDropsTheOldestVoicesOnceItsLimitIsReached()
    {
        using var app = new App();
        app.Run("wait 1");
        PlayData.Instance.IsPaidAccount = true;
        // Each voice counts as 37 (1.2 s × 16000 × 2 bytes = 38,400 bytes). Two voices make 74,
        // and a third would make 111, which is over 100, so the oldest must go.
        PlayData.Instance.VoiceMaxCacheSize = 100;
        var audio = Speaker();
        // 20 characters: 1.2 s of 16 kHz 16-bit samples, 37 KB each.
        string[] lines = { "Where is the station", "I like green apples.", "See you next Monday." };
        Assert.True(Hear(app, lines[0], audio));
        // The name is captured now because the eviction removes it from the list.
        string oldest = CacheList[0].Split(',')[0];
        Assert.True(Hear(app, lines[1], audio));
        Assert.Equal(74, CacheTotal);

        Assert.True(Hear(app, lines[2], audio));
        Assert.Equal(74, CacheTotal);
        Assert.Equal(new[] { "37", "37" }, CacheList.Select(l => l.Split(',')[1]));
        Assert.DoesNotContain(oldest, CacheList.Select(l => l.Split(',')[0]));
        Assert.False(File.Exists(Path.Combine(CacheFolder, oldest)));
        Assert.Equal(2, Directory.GetFiles(CacheFolder).Length);

        VoiceSaveCapacityManager.DeleteCacheFile();
        AzureSpeechServiceManager.DeleteFiles();
        Assert.Equal(0, CacheTotal);
        Assert.False(Directory.Exists(CacheFolder));
    }

    [Fact]
    public void SpokenAnswerIsRecognisedAndJudgedRightOrWrong()
    {
        using var app = new App();
        app.Run("wait 1");
        // Before the recogniser is started, a spoken line has no listener, and the script output
        // says so.
        Assert.Contains("no one listens", app.Run("say hello"));
        var julius = JuliusManager.Instance;
        var answers = new List<string> { "I LIKE APPLES.", "I LIKE BANANAS." };

        // Push to talk: press, speak, release (the release stamps the end of speech and stops the recogniser).
        julius.Initialize();
        julius.ChangeTailmargin("I like apples.", false);
        Assert.True(julius.StartJulius(false));
        app.Run("wait 0.2\nsay I like apples!\nwait 0.5");
        Assert.Equal(JuliusManager.Status.Recognition, JuliusManager.GetStatus());
        // In push to talk the speech end is stamped by hand before Stop. Auto mode stamps it
        // itself, as checked further down.
        julius.GetResult().AddEventTime(JuliusResult.EventTime.SpeechStop, DateTime.Now);
        julius.Stop();
        app.Run("wait 0.2");
        // A manual stop returns to Initialize, while auto mode finishes at End.
        Assert.Equal(JuliusManager.Status.Initialize, JuliusManager.GetStatus());
        JuliusResult result = julius.GetResult();
        Assert.Equal("I like apples!", result.isPass2[0].GetStrResult());
        Assert.Equal(0, result.CheckAnser(answers));
        Assert.Equal(1f, result.GetPronunciation(answers[0]));

        // Auto mode: the recogniser ends by itself after the speech and stamps its end.
        julius.ChangeTailmargin("I like apples.", true);
        Assert.True(julius.StartJulius(false));
        app.Run("wait 0.2\nsay I like oranges\nwait 2");
        Assert.Equal(JuliusManager.Status.End, JuliusManager.GetStatus());
        result = julius.GetResult();
        Assert.NotEqual(DateTime.MinValue, result.GetEventTime(JuliusResult.EventTime.SpeechStop));
        Assert.Equal(-1, result.CheckAnser(answers));
        Assert.Equal(2f / 3f, result.GetPronunciation(answers[0]), 3);
    }

    [Fact]
    public void RecordingIsTranscribedByTheServerAndJudged()
    {
        using var app = new App(withServer: true);
        string path = Record(app, "I like green apples");
        var answers = new List<string> { "I like apples.", "I like green apples." };
        var whisper = new WhisperConnection();

        PlayData.Instance.StartCoroutine(whisper.WhisperRequest(path, answers));
        app.Run("wait 0.5");
        Assert.Equal("I like green apples", whisper.WhisperText);
        // The recogniser's text would match index 0, but the non-empty transcription wins and
        // matches index 1.
        Assert.Equal(1, whisper.CheckAnser(answers, whisper.WhisperText, "I LIKE APPLES"));

        var (heard, failed) = Ask(app, whisper, path, new List<string> { "Talk about food." });
        Assert.Null(failed);
        Assert.Equal("I like green apples", heard);
    }

    [Fact]
    public void UnreachedTranscriptionLeavesTheRecognisersTextToJudge()
    {
        using var app = new App();
        app.Run("wait 1");
        string path = Record(app, "See you");
        var answers = new List<string> { "SEE YOU" };
        var whisper = new WhisperConnection();

        PlayData.Instance.StartCoroutine(whisper.WhisperRequest(path, answers));
        app.Run("wait 0.5");
        // With no server the transcription stays empty.
        Assert.Equal("", whisper.WhisperText);
        // Given empty transcription, CheckAnser judges the recogniser's text, which matches index
        // 0.
        Assert.Equal(0, whisper.CheckAnser(answers, whisper.WhisperText, "SEE YOU"));

        var (heard, failed) = Ask(app, whisper, path, answers);
        Assert.Null(heard);
        // RequestAsync throws instead of returning, so heard stays null.
        Assert.IsType<Cysharp.Threading.Tasks.UnityWebRequestException>(failed);
    }

    /// <summary>Awaits RequestAsync as the AI conversation does (from the app's main thread); the text heard, or what it threw.</summary>
    static (string heard, Exception failed) Ask(App app, WhisperConnection whisper, string path, List<string> prompts)
    {
        string heard = null;
        Exception failed = null;
        // An async void local lets the test start the request without awaiting it. Catching inside
        // it is the only way its exception reaches the caller.
        async void Request()
        {
            try
            {
                heard = await whisper.RequestAsync(PlayData.Instance.GetApiNameSTT(), path, prompts);
            }
            catch (Exception e)
            {
                failed = e;
            }
        }
        // The call returns at its first await, and the wait lets the request finish on the app's
        // main thread.
        Request();
        app.Run("wait 0.5");
        return (heard, failed);
    }

    /// <summary>The recogniser's recording of the words, said in auto mode.</summary>
    static string Record(App app, string words)
    {
        JuliusManager.Instance.Initialize();
        JuliusManager.Instance.StartJulius(false);
        // Two seconds lets the recogniser end by itself after the words, which the End status
        // confirms.
        app.Run($"wait 0.2\nsay {words}\nwait 2");
        Assert.Equal(JuliusManager.Status.End, JuliusManager.GetStatus());
        return JuliusManager.Instance.GetResult().GetRecordingFilePath();
    }
}
