/*
 * Covers the silent-mode warning that a lesson's start popup shows, and the Android path that
 * plays a clip on the alarm stream. The first case drives the logged-in app by script, from the
 * lesson list into a content's popup and back again. The second case calls the player directly and
 * reads the Java calls recorded in AndroidJavaObject.Calls, so the order of init, load and play
 * can be checked.
 */
using System.IO;
using System.Linq;
using Project.Common;
using UnityEngine;
using Xunit;

/// <summary>The lesson popups' silent-mode warning with its speaker test and "don't show again"; the Android
/// alarm-stream player and the version code, through the Java bridge.</summary>
public class SilentModeTests
{
    const string LogIn = "wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4\n";
    const string OpenLesson = "tap はじめての英会話/m_button\nwait 1\ntap はじめての英会話/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\ntap m_okButton\nwait 8\ntap _closeButton\nwait 1\ntap Lesson1\nwait 2\n";

    /// <summary>
    /// Find sees only active objects, so a hidden part reads as not shown.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name) != null;

    [Fact]
    public void WarningPlaysTheSpeakerTestAndDontShowAgainHidesItOnTheNextPopup()
    {
        using var app = new App(withServer: true);
        app.Server.State.SetPaid("S0001", true);
        app.Run(LogIn + OpenLesson + "tap Content1/_button\nwait 3");
        Assert.True(Shown("SilentModeHeads"));

        int played = AudioSource.Played.Count;
        // The speaker test adds one played clip and swaps its button for a playing indicator until
        // the clip ends, which the 6-second wait covers.
        app.Run("tap _speakerTestBtn\nwait 0.5");
        Assert.Equal(played + 1, AudioSource.Played.Count);
        Assert.True(Shown("_playingUI"));
        Assert.False(Shown("_speakerTestBtn"));
        app.Run("wait 6");
        Assert.True(Shown("_speakerTestBtn"));
        Assert.False(Shown("_playingUI"));

        // Ticking the toggle before cancelling keeps the choice; reopening the same content then
        // shows the plain popup with its OK button and no warning.
        app.Run("tap _confirmationToggle\ntap m_cancelButton\nwait 3\ntap Content1/_button\nwait 3");
        Assert.True(Shown("m_okButton"));
        Assert.False(Shown("SilentModeHeads"));
    }

    [Fact]
    public void AlarmStreamPlaysAClipOnlyOnceLoadedAtTheAlarmVolume_VersionCodeComesFromThePackage()
    {
        using var app = new App();
        app.Run("wait 1");
        var player = AndroidSilentModePlay.Instance();
        var clip = AudioClip.Create("beep", 100, 1, 8000, false);
        bool loaded = false;
        // The clip is written as a wav under the cache's SilentPhoneme folder, named from the clip
        // with a _temp suffix, and the callback runs once the sound has loaded.
        player.InitFromAudioClip(clip, () => loaded = true);
        Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "SilentPhoneme", "beep_temp.wav")));
        player.Play(0.8f);
        // Before the load callback has run, Play issues no SoundPool.play.
        Assert.DoesNotContain(AndroidJavaObject.Calls, c => c.StartsWith("android.media.SoundPool.play"));

        app.Run("wait 0.1");
        Assert.True(loaded);
        player.Play(0.8f);
        // The alarm stream at 5 of 7, times 0.8.
        Assert.Equal("android.media.SoundPool.play(1, 0.5714286, 0.5714286, 1, 0, 1)", AndroidJavaObject.Calls.Last(c => c.StartsWith("android.media.SoundPool.play")));
        player.Release();
        player.DeleteAudioClipAsWav();
        // Release then DeleteAudioClipAsWav leaves the folder with no files.
        Assert.Empty(Directory.GetFiles(Path.Combine(Application.temporaryCachePath, "SilentPhoneme")));

        // The version code is read from the package info through the Java bridge; this package
        // reports 1.
        Assert.Equal(1, AndroidVersion.GetVersionCode());
    }
}
