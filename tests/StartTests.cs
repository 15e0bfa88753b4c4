/*
 * Drives the app with a text script of waits, taps and typing, where show returns the on-screen
 * objects as text, and then checks the scene name and the scene controller's change flag.
 */
using Project.Common;
using Xunit;

/// <summary>The start, the title screen and scene changes with each transition.</summary>
public class StartTests
{
    [Fact]
    public void BootWithoutSavedAccountReachesTitle()
    {
        var app = new App();
        var shown = app.Run("wait 3\nshow");
        Assert.Equal("Title", app.Scene);
        Assert.Contains("_qrLoginButton <button>", shown);
        Assert.False(SceneController.Instance.isChangeScene);
    }

    [Fact]
    public void TitleLeadsToIdPasswordLogin()
    {
        var app = new App();
        var shown = app.Run("wait 3\ntap _idPasswordLoginButton\nwait 3\nshow");
        Assert.Equal("InputLogin", app.Scene);
        Assert.Contains("_inputLogin", shown);
        Assert.DoesNotContain("_inputLoginGeneral", shown);
    }

    [Theory]
    [InlineData(SceneChanger.TransType.Base)]
    [InlineData(SceneChanger.TransType.Loading)]
    [InlineData(SceneChanger.TransType.EnvisionTalkStart)]
    [InlineData(SceneChanger.TransType.EnvisionTalkEnd)]
    [InlineData(SceneChanger.TransType.Non)]
    public void SceneChangeWithEachTransitionLandsAndEnds(SceneChanger.TransType type)
    {
        var app = new App();
        app.Run("wait 3");
        // LoadScene is called directly instead of through a tap, so the change flag must already
        // be set here, before any wait lets the transition run.
        SceneChanger.LoadScene(SceneChanger.Scene.InputLogin, type);
        Assert.True(SceneController.Instance.isChangeScene);
        app.Run("wait 5");
        Assert.Equal("InputLogin", app.Scene);
        Assert.False(SceneController.Instance.isChangeScene);
        // Zero children under the controller shows that nothing from the transition stays after
        // landing.
        Assert.Equal(0, SceneController.Instance.transform.childCount);
    }
}
