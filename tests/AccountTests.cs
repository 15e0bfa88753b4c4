/*
 * Drives the whole app through scripted commands (wait, tap, type, qr, load, show) against a test
 * server and checks logins, the saved account, the terms, the version check, QR codes and how
 * server error codes are handled. Each App.Run takes newline-separated commands, and show returns
 * a text dump of the screen that the assertions search.
 */
using Project.Common;
using Xunit;

/// <summary>Logins, the saved account, the terms, QR codes, and the web API's error handling.</summary>
public class AccountTests
{
    /// <summary>
    /// From the title, waits for the start screen and opens the ID and password login panel.
    /// </summary>
    const string ToLoginPanel = "wait 3\ntap _idPasswordLoginButton\nwait 3\n";

    static string LogIn(string id, string password) => $"type _loginIdField {id}\ntype _passwordField {password}\ntap _loginButton\nwait 2\n";

    [Fact]
    public void IdPasswordLoginAgreesToTermsReachesMaterialsAndIsRestoredAtNextStart()
    {
        using var refused = new App(withServer: true);
        // Logs in, then declines the terms with the cancel button, so the account stays unaccepted
        // and nothing is saved.
        refused.Run(ToLoginPanel + LogIn("S0002", "pass2345") + "tap OkButton\nwait 1\ntap m_cancelButton\nwait 6");
        Assert.Equal(0, refused.Server.State.Account("S0002").TermVer);
        Assert.True(UserDataSave.Instance.IsAccountCountNone());

        // A new app on the same persistent data and server acts as a restart; no saved account
        // means no terms are shown at start.
        using var app = new App(refused.PersistentPath, refused.Server);
        Assert.DoesNotContain("利用規約", app.Run("wait 6\nshow"));
        var shown = app.Run("tap _idPasswordLoginButton\nwait 3\n" + LogIn("S0001", "pass1234") + "tap OkButton\nwait 1\nshow\ntap m_okButton\nwait 4");
        Assert.Contains("利用規約", shown);
        Assert.Equal("OrganizationRegistList", app.Scene);
        Assert.Equal(1, app.Server.State.Account("S0001").TermVer);

        // A third start on the saved data goes straight back to the list without a login.
        using var restarted = new App(app.PersistentPath, app.Server);
        restarted.Run("wait 6");
        Assert.Equal("OrganizationRegistList", restarted.Scene);
    }

    [Fact]
    public void NewVersionPopupsStoreButtonOpensTheStoreAndTheLoginGoesOn()
    {
        string data = System.IO.Path.GetTempFileName();
        // The server's data file gets a minimum app version above any build, which forces the
        // update popup.
        System.IO.File.WriteAllText(data, System.IO.File.ReadAllText(StandIn.Server.StandInServer.DefaultDataFile).Replace("\"minAppVersion\": 0", "\"minAppVersion\": 99999999"));
        using var server = StandIn.Server.StandInServer.Start(dataFile: data);
        using var app = new App(server: server);
        Assert.Contains("ストアへ", app.Run(ToLoginPanel + LogIn("S0001", "pass1234") + "show"));
        var shown = app.Run("tap m_okButton\nwait 1\nshow");
        // The store button opens the market page of this app's identifier.
        Assert.Contains("market://details?id=" + UnityEngine.Application.identifier, UnityEngine.Application.OpenedUrls);
        Assert.DoesNotContain("ストアへ", shown);
        Assert.Contains("団体登録完了", shown);
    }

    [Fact]
    public void WrongPasswordAndEmptyFieldAreRefused()
    {
        using var app = new App(withServer: true);
        var empty = app.Run(ToLoginPanel + "tap _loginButton\nwait 1\nshow");
        Assert.Contains("ログインIDとパスワードを入力してください。", empty);
        // After dismissing the empty-field error, a wrong password shows the server's message with
        // its code.
        var wrong = app.Run("tap m_okButton\nwait 2\n" + LogIn("S0001", "nope") + "show");
        Assert.Contains("ログインIDまたはパスワードが正しくありません。\\n(-11020)", wrong);
        Assert.Equal("InputLogin", app.Scene);
    }

    [Fact]
    public void RetryCodeIsSentAgainAndTitleCodeLeadsBackToTitle()
    {
        using var app = new App(withServer: true);
        // The next login request fails once with this code; the client sends it again and the
        // login still completes.
        app.Server.State.FailNext("/api/account/login", -102, "certificate");
        app.Run(ToLoginPanel + LogIn("S0001", "pass1234"));
        Assert.Contains("団体登録完了", app.Run("show"));

        using var other = new App(withServer: true);
        // This code sends the app back to the title screen once its error popup is closed.
        other.Server.State.FailNext("/api/account/login", -11041, "もう一度はじめからやり直してください。");
        var shown = other.Run(ToLoginPanel + LogIn("S0001", "pass1234") + "show\ntap m_okButton\nwait 4");
        Assert.Contains("もう一度はじめからやり直してください。\\n(-11041)", shown);
        Assert.Equal("Title", other.Scene);
    }

    [Fact]
    public void QrCodesOfEachKindAreDecodedAndRouted()
    {
        using var app = new App(withServer: true);
        // A QR text in no known form leaves the title screen up with an error message.
        var foreign = app.Run("wait 3\ntap _qrLoginButton\nwait 3\nqr hello\nwait 2\nshow");
        Assert.Equal("OrganizationRegistTitle", app.Scene);
        Assert.Contains("二次元コードでは\\nございません", foreign);

        var known = app.Run("qr omtnc/org1/aff1/qr-0001\ntap m_okButton\nwait 4\nshow");
        Assert.Contains("団体登録完了", known);

        using var shared = new App(withServer: true);
        // A shared code with empty organisation and affiliation parts opens a class list.
        var classes = shared.Run("wait 3\ntap _qrLoginButton\nwait 3\nqr omtnc///qr-shared-01\nwait 4\ntap m_okButton\nwait 4\nshow");
        Assert.Contains("Text \"1年A組\"", classes);
        Assert.Contains("m_materialNameText \"はじめての英会話\"", shared.Run("tap _classButtonPrefab(Clone)\nwait 4\nshow"));

        using var fresh = new App(withServer: true);
        // A code with the new marker creates an account for its login id on the server.
        fresh.Run("wait 3\ntap _qrLoginButton\nwait 3\nqr omtnc/new/org1/aff1/qr-new-0002\nwait 4");
        Assert.NotNull(fresh.Server.State.AccountOfLoginId("qr-new-0002"));
        Assert.Contains("団体登録完了", fresh.Run("show"));

        fresh.Run("tap OkButton\nwait 1\ntap m_okButton\nwait 4");
        // On the material-add scene, a classroom QR code adds its material.
        var material = fresh.Run("load MaterialAddQR\nqr studyassist_classroom/1/mat-hash-01\nwait 3\nshow");
        Assert.Contains("英単語マスター", material);
    }
}
