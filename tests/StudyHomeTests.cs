using Xunit;

/// <summary>The materials and their units, the paid-account check, the study home's lessons.</summary>
public class StudyHomeTests
{
    /// <summary>Logs in with the ID/password account and agrees to the terms: the material list shows.</summary>
    static App LoggedIn(bool paid = false)
    {
        var app = new App(withServer: true);
        if (paid) app.Server.State.SetPaid("S0001", true);
        app.Run("wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4");
        return app;
    }

    const string OpenFirstUnit = "tap はじめての英会話/m_button\nwait 1\ntap はじめての英会話/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\n";

    [Fact]
    public void UnpaidAccountStopsAtTheCheck()
    {
        using var app = LoggedIn();
        var shown = app.Run(OpenFirstUnit + "show");
        Assert.Contains("Unit 1 あいさつ", shown);
        Assert.Contains("この教材はご利用の端末に対応しておりません。", shown);
        app.Run("tap m_okButton\nwait 2");
        Assert.Equal("OrganizationRegistList", app.Scene);
    }

    [Fact]
    public void LockedMaterialCannotBeOpened()
    {
        using var app = LoggedIn();
        var shown = app.Run("tap 英会話ステップアップ/m_button\nwait 1\nshow");
        Assert.Contains("2099年4月1日からご利用いただけます", shown);
        Assert.DoesNotContain("envision_unit_content", shown);
    }

    [Fact]
    public void PaidAccountReachesTheLessonListGroupedAndNumbered()
    {
        using var app = LoggedIn(paid: true);
        var confirm = app.Run(OpenFirstUnit + "show");
        Assert.Contains("この教材の内容を学びますか？", confirm);
        var home = app.Run("tap m_okButton\nwait 8\nshow");
        Assert.Equal("StudyHome", app.Scene);
        Assert.Contains("Lesson 1 はじめまして", home);
        Assert.Contains("先生からのお知らせ", home);
        Assert.DoesNotContain("メンテナンスのお知らせ", home);

        var lesson = app.Run("tap _closeButton\nwait 1\ntap Lesson1\nwait 2\nshow");
        // 8 contents in 7 groups: the word cards' two entries (one a mode) make one lesson, so 7 numbers.
        Assert.Contains("Content7", lesson);
        Assert.DoesNotContain("Content8", lesson);
        Assert.Contains("\"ウォームアップ\"", lesson);
        Assert.Contains("\"チャレンジ\"", lesson);
    }
}
