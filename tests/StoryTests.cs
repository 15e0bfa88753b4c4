using Project.Common;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>A story played line by line to its end, or given up part-way; the server hears which.</summary>
public class StoryTests
{
    const string LogIn = "wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4\n";

    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

    /// <summary>The paid account at its study home, no content picked: the play game id 0 names the sample story (nothing in the app opens the scene).</summary>
    static App AtStory()
    {
        var app = new App(withServer: true);
        app.Server.State.SetPaid("S0001", true);
        app.Run(LogIn + "tap はじめての英会話/m_button\nwait 4");
        app.Run("load Story\nwait 3");
        return app;
    }

    [Fact]
    public void StoryPlaysEachLineAndItsEndIsSentBeforeTheResult()
    {
        using var app = AtStory();
        Assert.Equal("Emmy", Text("_nameText"));
        Assert.Equal("Hi! I'm Emmy. Welcome to our school.", Text("_englishText"));
        int played = AudioSource.Played.Count;
        Assert.NotEqual(0, played);

        app.Run("tap _nextButton\nwait 1");
        Assert.Equal(played + 1, AudioSource.Played.Count);
        Assert.Equal("はじめまして。ジョンです。", Text("_japaneseText"));
        app.Run("tap _nextButton\nwait 1\ntap _nextButton\nwait 4");
        Assert.Equal("Result", app.Scene);
        Assert.Equal(1, app.Server.State.Account("S0001").Progress[0].ClearCnt);
    }

    [Fact]
    public void RetireKeepsThePartOnTheServerAndGoesHome_AMissingStoryGoesHomeToo()
    {
        using var app = AtStory();
        app.Run("tap _nextButton\nwait 1\ntap _retireButton\nwait 4");
        Assert.Equal(2, app.Server.State.Account("S0001").StoryRetireParts[0]);
        // An organisation's home is the study home.
        Assert.Equal("StudyHome", app.Scene);

        PlayData.Instance.PlayGameId = 99;
        var shown = app.Run("load Story\nwait 3\nshow");
        Assert.Contains("シナリオデータの読込に失敗しました。", shown);
        app.Run("tap m_okButton\nwait 4");
        Assert.Equal("StudyHome", app.Scene);
    }
}
