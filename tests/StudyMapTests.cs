using System.Linq;
using Project.Common;
using Project.Home;
using UnityEngine;
using Xunit;

/// <summary>The study map's rates, worked out by the server from the learner's results.</summary>
public class StudyMapTests
{
    [Fact]
    public void RatesFollowTheClearedContents()
    {
        using var app = new App(withServer: true);
        app.Run("wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4");
        // The clear goes in after login, so the map's requests below already count it.
        app.Server.State.Account("S0001").Progress[5001] = new StandIn.Server.Progress { ClearCnt = 1 };
        var map = new GameObject("StudyMap").AddComponent<StudyMapApiData>();
        // The three requests run side by side; the wait lets all of them finish.
        map.StartCoroutine(map.Major());
        map.StartCoroutine(map.Medium(101));
        map.StartCoroutine(map.Small(101, 1001));
        app.Run("wait 1");

        Assert.True(map.isSuccess);
        // 1 content cleared out of 10 gives a total rate of 10; out of the 5 training ones, 20.
        Assert.Equal(100 / 10, map.totalClearRate);
        Assert.Equal(100 / 5, map.trainingClearRate);
        Assert.Equal(0, map.specialClearRate);
        // Units are keyed by their material's id as a string.
        var units = map.mediumStackDict["101"];
        Assert.Equal(new[] { 1001, 1002 }, units.Select(u => u.subContentsId));
        Assert.Equal(1, units[0].nextView);
        // Lessons are keyed by the material id followed by the unit id.
        var lessons = map.smallStackDict["1011001"];
        // 7 contents in the lesson, 1 of them cleared.
        Assert.Equal((7, 1), (lessons[0].denominator, lessons[0].molecule));
    }
}
