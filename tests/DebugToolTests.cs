/*
 * Drives the app with newline-separated "wait/tap/type/swipe/say" commands to the first lesson's
 * translation and checks the score editor and recogniser level editor that appear there when
 * UnityEngine.Debug.isDebugBuild is set, then checks that the same path without the flag shows no
 * debug button. A second test loads the vocabulary game's start scene directly and checks that it
 * shows one of a fixed set of words. The debug flag is static, so the first test resets it in a
 * finally block before its normal-build half runs.
 */
using Project.Common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The debug build's tools on the practice screen: the score edit and the recogniser's level edit.</summary>
public class DebugToolTests
{
    /// <summary>
    /// Logs in as S0001 through the ID and password form and dismisses the two popups that follow;
    /// each wait gives the next screen time to load before the following tap.
    /// </summary>
    const string LogIn = "wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4\n";
    /// <summary>
    /// Meant to be appended after LogIn: it opens the first material's first unit, accepts it,
    /// closes the news and opens Lesson1.
    /// </summary>
    const string OpenLesson = "tap はじめての英会話/m_button\nwait 1\ntap はじめての英会話/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\ntap m_okButton\nwait 8\ntap _closeButton\nwait 1\ntap Lesson1\nwait 2\n";

    /// <summary>
    /// Throws if no active object has that name or it lacks a Text component, so it is only called
    /// where the element must be on screen.
    /// </summary>
    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

    [Fact]
    public void ScoreEditAndRecogniserLevelEditOpenOnTheTranslationInADebugBuild()
    {
        // Set before the App is built so the translation screen sees a debug build.
        UnityEngine.Debug.isDebugBuild = true;
        try
        {
            using var app = new App(withServer: true);
            app.Server.State.SetPaid("S0001", true);
            app.Run(LogIn + OpenLesson);
            app.Run("tap Content1/_button\nwait 3\ntap m_okButton\nwait 5\nshow");
            Assert.Equal("EnvisionTranslation", app.Scene);

            app.Run("tap ScenarioDebugButton\nwait 1");
            // Each slider starts at 100. The three left swipes below take them to their lowest
            // value, which is why the spoken "Hello" then scores 0.
            Assert.Equal("100", Text("m_pronunciationSlider/ValueText"));
            app.Run("swipe m_pronunciationSlider left\nswipe m_impressionSlider left\nswipe m_fluencySlider left\ntap DebugScore(Clone)/m_closeButton\nwait 1");
            Assert.Null(GameObject.Find("DebugScore(Clone)"));
            // The scores set there are the answer's, whatever is said.
            app.Run("say Hello\nwait 4");
            Assert.Equal(0f, PlayData.Instance.Score);

            app.Run("tap DebugJuliusVoiceLevel\nwait 1");
            Assert.Equal("2000", GameObject.Find("m_lvInputField").GetComponent<InputField>().text);
            // 40000 is above the level's range. Both the stored level and the field end up at
            // 32767, while 80 is kept as typed for DebugJuliusSoundZc.
            app.Run("type m_lvInputField 40000\ntype m_zcInputField 80\nwait 1");
            Assert.Equal(32767, PlayData.Instance.DebugJuliusSoundLv);
            Assert.Equal("32767", GameObject.Find("m_lvInputField").GetComponent<InputField>().text);
            Assert.Equal(80, PlayData.Instance.DebugJuliusSoundZc);
            app.Run("tap DebugJuliusVoiceLevelEdit(Clone)/m_closeButton\nwait 2");
            Assert.Null(GameObject.Find("DebugJuliusVoiceLevelEdit(Clone)"));
        }
        finally { UnityEngine.Debug.isDebugBuild = false; }

        // A normal build shows no score edit.
        using var normal = new App(withServer: true);
        normal.Server.State.SetPaid("S0001", true);
        // The same path as the debug half, with the flag now false.
        normal.Run(LogIn + OpenLesson + "tap Content1/_button\nwait 3\ntap m_okButton\nwait 5");
        Assert.Equal("EnvisionTranslation", normal.Scene);
        Assert.Null(GameObject.Find("ScenarioDebugButton"));
    }

    [Fact]
    public void QuickStartPlaysTheVocabularyGameOnItsFixedContent()
    {
        using var app = new App();
        // There is no server here: the scene is loaded directly. The test expects it to set
        // isOrganization and pick its word from the fixed list.
        app.Run("wait 3\nload VocabularyGameStart\nwait 4");
        Assert.True(PlayData.Instance.isOrganization);
        Assert.Contains(Text("wordText"), new[] { "apple", "dog", "cat", "book", "car", "bird" });
    }
}
