/*
 * Tests the study home's my page, support menu, profile and help slides. Each test builds an App,
 * with a scripted server where accounts matter, and drives it with command strings. "show" returns
 * a text dump of the screen that the asserts search, and the server's State shows what the app
 * sent or changed. The helpers chain: AtStudyHome logs in and opens a material's first unit, and
 * AtMyPage and GeneralAtMyPage add the steps to the my page, so each test starts on the screen it
 * needs. Every App is disposed by using.
 */
using System;
using System.IO;
using System.Linq;
using Project.Common;
using Xunit;

/// <summary>Support menu, subscription, profile, help slides: the study home's my page and its "?".</summary>
public class MenuTests
{
    /// <summary>
    /// Stops after the login button. Callers append the popups that follow a successful login, or
    /// just "show" when the login is expected to fail.
    /// </summary>
    static string LogIn(string id, string password) =>
        $"wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField {id}\ntype _passwordField {password}\ntap _loginButton\nwait 2\n";

    /// <summary>An organisation account, made paid by the test, through its material's first unit to the study home.</summary>
    static App AtStudyHome(string id, string password, string material = "はじめての英会話")
    {
        var app = new App(withServer: true);
        // Made paid before login so the app sees a paid account once it reads the account's state.
        app.Server.State.SetPaid(id, true);
        // The material name is both the button's parent name and the unit list's parent name, so
        // one path template works for either account's material.
        app.Run(LogIn(id, password) + "tap OkButton\nwait 1\ntap m_okButton\nwait 4\n"
            + $"tap {material}/m_button\nwait 1\ntap {material}/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\n"
            + "tap m_okButton\nwait 8");
        return app;
    }

    /// <summary>S0001's my page, past the news.</summary>
    static App AtMyPage()
    {
        var app = AtStudyHome("S0001", "pass1234");
        // _closeButton dismisses the news shown on arriving at the study home.
        app.Run("tap _closeButton\nwait 1\ntap _myPageButton\nwait 3");
        return app;
    }

    /// <summary>The general account (no organisation; its own material) through the screens to the study home.</summary>
    static App GeneralAtStudyHome() => AtStudyHome("G0001", "pass5678", "英語はじめの一歩");

    /// <summary>The general account's study home, its first-login nickname entered from the random names, past the news, then the my page.</summary>
    static App GeneralAtMyPage(App app = null)
    {
        // Passing an App already at the study home lets a test look at the nickname prompt first
        // and then continue in the same session. Without one, a fresh general account is built.
        app ??= GeneralAtStudyHome();
        // m_randomButton fills the nickname from the random names; without it, m_okButton stays
        // off (see NicknameAskedAtFirstLoginIsSavedAndATooLongNameIsMarked).
        app.Run("tap m_randomButton\ntap m_okButton\nwait 4\ntap _closeButton\nwait 1\ntap _myPageButton\nwait 3");
        return app;
    }

    [Fact]
    public void DataRepairClearsTheCachedFiles()
    {
        using var app = AtMyPage();
        // Files are planted in the app's cache folder so the repair has something to remove,
        // including a subfolder that must go as a whole.
        string cache = FileUtil.GetCachePath();
        File.WriteAllText(Path.Combine(cache, "bundle_101.dat"), "bundle");
        Directory.CreateDirectory(Path.Combine(cache, "AudioCacheFile"));
        File.WriteAllText(Path.Combine(cache, "AudioCacheFile", "voice.wav"), "voice");

        var shown = app.Run("tap _supportButton\nwait 1\ntap m_dataRepairButton\nwait 1\ntap envision_home_okcancel_large_popup(Clone)/m_okButton\nwait 2\nshow");
        Assert.Contains("データ修復が完了しました", shown);
        // No file may remain at the top level, and the audio folder itself must be deleted, not
        // only emptied.
        Assert.Empty(Directory.GetFiles(cache));
        Assert.False(Directory.Exists(Path.Combine(cache, "AudioCacheFile")));
        // After a repair the button is turned off.
        Assert.Contains("m_dataRepairButton <button off>", app.Run("tap envision_home_ok_small_popup(Clone)/m_okButton\nwait 2\nshow"));
    }

    [Fact]
    public void InquiryOpensAMailWithTheAccountsDetails()
    {
        using var app = AtMyPage();
        var shown = app.Run("tap _supportButton\nwait 1\ntap m_inquiryButton\nwait 1\ntap m_okButton\nwait 1");
        // The mail is only visible as the "opened" line in the run output. Single throws if there
        // is no such line or more than one.
        string url = shown.Split('\n').Single(l => l.StartsWith("opened ")).Substring("opened ".Length).Trim();
        Assert.StartsWith("mailto:support@sample-learn.example?subject=", url);
        // The body follows "&body=" and is percent-encoded, so it is unescaped before the account
        // ID and the other details are searched for.
        string body = Uri.UnescapeDataString(url.Substring(url.IndexOf("&body=") + "&body=".Length));
        Assert.Contains("アカウントID：S0001", body);
        Assert.Contains("団体名：サンプル学園", body);
        Assert.Contains("端末：Stand-in Phone", body);
    }

    [Fact]
    public void LogoutEndsTheSessionAndForgetsTheSavedAccount()
    {
        using var app = AtMyPage();
        // Read before logout so the ended session can still be looked up on the server afterwards.
        string session = PlayData.Instance.SessionId;
        var shown = app.Run("tap _supportButton\nwait 1\ntap m_logoutButton\nwait 1\ntap envision_logout_popup(Clone)/m_okButton\nwait 3\nshow");
        Assert.Contains("ログアウトしました", shown);
        // Null means the server no longer maps the session to any account.
        Assert.Null(app.Server.State.SessionAccount(session));
        app.Run("tap envision_home_ok_small_popup(Clone)/m_okButton\nwait 6");
        Assert.Equal("Title", app.Scene);
        // The saved account list on the device is empty, so the title screen offers no remembered
        // login.
        Assert.True(UserDataSave.Instance.IsAccountCountNone());
    }

    [Fact]
    public void LogoutOfASessionTheServerEndedLogsInAgainAndLogsOut()
    {
        using var app = AtMyPage();
        var log = new StringWriter();
        // The server writes one line per request, in the form "METHOD path status code", to this
        // writer.
        app.Server.Log = log;
        // The server has ended the session (-101 on the logout): the app logs in again with the saved ID and password.
        app.Server.State.CloseSession(PlayData.Instance.SessionId);
        app.Run("tap _supportButton\nwait 1\ntap m_logoutButton\nwait 1\ntap envision_logout_popup(Clone)/m_okButton\nwait 4");
        // Only the first three non-empty lines are compared, so any calls made after the second
        // logout do not affect the test.
        var calls = log.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).Take(3).ToArray();
        Assert.Equal(new[] { "POST /api/account/logout 200 -101", "POST /api/account/login 200 0", "POST /api/account/logout 200 0" }, calls);
        // The app still leaves the study home after the retried logout.
        Assert.NotEqual("StudyHome", app.Scene);
    }

    [Fact]
    public void ClearingTheDeviceAccountForgetsItWithoutLoggingOut()
    {
        using var app = AtMyPage();
        string session = PlayData.Instance.SessionId;
        var shown = app.Run("tap _supportButton\nwait 1\ntap m_clearButton\nwait 1\ntap envision_home_okcancel_medium_popup(Clone)/m_okButton\nwait 2\nshow");
        Assert.Contains("端末内のアカウント情報を削除しました。", shown);
        Assert.True(UserDataSave.Instance.IsAccountCountNone());
        // The device forgets the user code, while the server session below still maps to the
        // account: clearing acts only on the device.
        Assert.Equal("", PlayData.Instance.UserCode);
        Assert.NotNull(app.Server.State.SessionAccount(session));
        app.Run("tap envision_home_ok_small_popup(Clone)/m_okButton\nwait 6");
        Assert.Equal("Title", app.Scene);
    }

    [Fact]
    public void GeneralAccountIsDeletedOnTheServer()
    {
        using var app = GeneralAtMyPage();
        // The first "show" captures the warning popup before OK is tapped; the second captures the
        // completion message.
        var shown = app.Run("tap _supportButton\nwait 1\ntap m_accountDeleteButton\nwait 1\nshow\ntap envision_home_okcancel_small2_popup(Clone)/m_okButton\nwait 3\nshow");
        Assert.Contains("アカウントを削除すると、学習の記録はすべて失われ", shown);
        Assert.Contains("アカウントを削除しました", shown);
        Assert.Null(app.Server.State.Account("G0001"));
        app.Run("tap envision_home_ok_small_popup(Clone)/m_okButton\nwait 6");
        Assert.Equal("Title", app.Scene);
        Assert.True(UserDataSave.Instance.IsAccountCountNone());
        // Logging in again with the deleted ID fails with the app's invalid-credentials message.
        // The doubled backslash matches a literal backslash-n in the dumped text.
        Assert.Contains("ログインIDまたはパスワードが正しくありません。\\n(-11020)", app.Run(LogIn("G0001", "pass5678") + "show"));
    }

    [Fact]
    public void OrganisationAccountSeesTheContractTextAndIsKept()
    {
        using var app = AtMyPage();
        // An organisation account gets a different popup with only an OK button, and its account
        // is left on the server.
        var shown = app.Run("tap _supportButton\nwait 1\ntap m_accountDeleteButton\nwait 1\nshow\ntap envision_home_ok_medium2_popup(Clone)/m_okButton\nwait 2");
        Assert.Contains("団体でご利用のアカウントは、アプリから削除できません。", shown);
        Assert.NotNull(app.Server.State.Account("S0001"));
        Assert.Equal("StudyHome", app.Scene);
    }

    [Fact]
    public void SubscriptionOfAnUnpaidAccountShowsItsTextAndOpensTheStore()
    {
        using var app = new App(withServer: true);
        // The account is not made paid, so the study home is reached by loading the scene directly
        // rather than through the unit selection.
        app.Run(LogIn("S0001", "pass1234") + "tap OkButton\nwait 1\ntap m_okButton\nwait 4\nload StudyHome\nwait 6\ntap m_okButton\nwait 2\ntap _myPageButton\nwait 3");
        var shown = app.Run("tap _purchaseButton\nwait 1\nshow\ntap m_okButton\nwait 2");
        Assert.Contains("プレミアムプランはご契約されていません。", shown);
        // The store link is built on the test server's Uri.
        Assert.Contains($"opened {app.Server.Uri}/store/subscriptions?package=jp.example.englishstudy", shown);
        Assert.False(PlayData.Instance.IsPaidAccount);
        // Seeing the text and opening the store changes neither the app's paid flag nor the
        // account's IsAzureTTS on the server.
        Assert.False(app.Server.State.Account("S0001").IsAzureTTS);
    }

    [Fact]
    public void ProfileIsSavedOnTheServer()
    {
        using var app = AtMyPage();
        // "a-1Ｂ2" is saved as "a12": the hyphen and the full-width letter are dropped, and the
        // ASCII letter and digits are kept.
        var shown = app.Run("tap _profileButton\nwait 1\ntype _inputFieldStudentCode a-1Ｂ2\ntype _inputFieldNickName たろう\ntap m_okButton\nwait 2\nshow");
        Assert.Equal("a12", app.Server.State.Account("S0001").StudentCode);
        Assert.Equal("たろう", app.Server.State.Account("S0001").NickName);
        Assert.Contains("_studentCodeText \"a12\"", shown);
        // A successful save leaves no code-change popup on screen.
        Assert.DoesNotContain("envision_mypage_studentcodechange_popup", shown);
    }

    [Fact]
    public void StudentCodeWithOtherCharactersIsAHarmlessMistake()
    {
        // At the first login the code is asked for before the lessons; a code with "-" is marked and not sent.
        using var app = AtStudyHome("S0002", "pass2345");
        // The first-login popup has its own fields. A code with "-" is kept in the field but
        // marked with sprite index 1, and nothing reaches the server.
        var marked = app.Run("show\ntype _inputCodeField ab-12\ntype _inputNicknameField はなこ\ntap m_okButton\nwait 1\nshow");
        Assert.Contains("_inputCodeField [input \"ab-12\"] (image _inputfieldSprites[1])", marked);
        Assert.Null(app.Server.State.Account("S0002").StudentCode);
        // Once the code is corrected, OK sends it and the lesson's contents appear.
        var home = app.Run("type _inputCodeField ab12\ntap m_okButton\nwait 8\nshow");
        Assert.Equal("ab12", app.Server.State.Account("S0002").StudentCode);
        Assert.DoesNotContain("organization_user_input_popup", home);
        Assert.Contains("Lesson 1 はじめまして", home);

        // In the change popup such characters are dropped as they are typed; nothing left is marked and not sent.
        var empty = app.Run("tap _closeButton\nwait 1\ntap _myPageButton\nwait 3\ntap _profileButton\nwait 1\ntype _inputFieldStudentCode -＃\ntap m_okButton\nwait 1\nshow");
        // Typing "-＃" leaves an empty code, which gets the error text while the server keeps
        // "ab12".
        Assert.Contains("_errorTextStudentCodeText \"※正しく入力してください\"", empty);
        Assert.Equal("ab12", app.Server.State.Account("S0002").StudentCode);
    }

    [Fact]
    public void NicknameAskedAtFirstLoginIsSavedAndATooLongNameIsMarked()
    {
        using var app = GeneralAtStudyHome();
        // Before any nickname is entered at first login, OK is off.
        Assert.Contains("m_okButton <button off>", app.Run("show"));
        GeneralAtMyPage(app);
        // The random nickname cannot be known in advance, so the later checks compare against
        // whatever the server stored.
        string registered = app.Server.State.Account("G0001").NickName;
        Assert.False(string.IsNullOrEmpty(registered));
        var marked = app.Run("tap _userNameButton\nwait 1\ntype _inputField とても長いなまえのユーザーです\ntap m_okButton\nwait 1\nshow");
        // A name that is too long is marked with sprite index 2, and the server keeps the earlier
        // name.
        Assert.Contains("(image _inputfieldSprites[2])", marked);
        Assert.Equal(registered, app.Server.State.Account("G0001").NickName);
        app.Run("type _inputField ケン\ntap m_okButton\nwait 2");
        Assert.Equal("ケン", app.Server.State.Account("G0001").NickName);
    }

    [Fact]
    public void HelpSlidesGoToTheLastPageAndClose()
    {
        using var app = AtStudyHome("S0001", "pass1234");
        var first = app.Run("tap _closeButton\nwait 1\ntap TutorialButton\nwait 1\nshow");
        Assert.Contains("m_titleText \"操作説明\"", first);
        Assert.Contains("Image (image LoginGuid_slide-03)", first);
        Assert.Contains("m_PageSlideButton <button>", first);
        var last = app.Run("tap m_PageSlideButton\nwait 5\nswipe envision_tutorial_slide(Clone) left\nwait 2\nshow");
        // Removing \r normalises line ends so the "\n" in the pattern matches. Page lines end in
        // "[ ]" or "[x]", and the last page being "[x]" means the final slide is current.
        Assert.Contains("Page(Clone) [ ]\n", last.Replace("\r", ""));
        Assert.EndsWith("[x]", last.Replace("\r", "").Split('\n').Last(l => l.Contains("Page")).Trim());
        // On the last slide the slide button is gone and OK is offered instead.
        Assert.DoesNotContain("m_PageSlideButton <button>", last);
        Assert.Contains("m_okButton <button>", last);
        app.Run("tap envision_tutorial_popup(Clone)/popup/m_okButton\nwait 2");
        var closed = app.Run("show");
        Assert.DoesNotContain("envision_tutorial_popup", closed);
    }
}
