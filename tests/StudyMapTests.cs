/*
 * Logs in, edits the test server's progress for the account and adds a material, then runs
 * StudyMapApiData's request coroutines and checks the rates and per-unit and per-lesson stacks
 * they fill in. The server works the rates out, so the test only sets the inputs.
 */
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
        var account = app.Server.State.Account("S0001");
        // Content 5001 counts as cleared once, the only clear the rates below rest on.
        account.Progress[5001] = new StandIn.Server.Progress { ClearCnt = 1 };
        // Material 10's unit 11001 joins to the same digits as material 101's unit 1001.
        var unit = new StandIn.Server.Unit { Id = 11001, Lessons = { new StandIn.Server.Lesson { LessonNo = 1 } } };
        app.Server.State.Organization(account.Organization).Affiliation(account.Affiliations[0]).Materials.Add(new StandIn.Server.Material { Id = 10, Units = { unit } });
        var map = new GameObject("StudyMap").AddComponent<StudyMapApiData>();
        // The first three requests start in the same frame and all finish within the following
        // second.
        map.StartCoroutine(map.Major());
        map.StartCoroutine(map.Medium(101));
        map.StartCoroutine(map.Small(101, 1001));
        app.Run("wait 1");
        // Started after the first requests finished, so its stack key sits beside the 101_1001
        // one.
        map.StartCoroutine(map.Small(10, 11001));
        app.Run("wait 1");

        Assert.True(map.isSuccess);
        // One cleared content out of ten gives 10; the training rate uses five contents, giving
        // 20.
        Assert.Equal(100 / 10, map.totalClearRate);
        Assert.Equal(100 / 5, map.trainingClearRate);
        Assert.Equal(0, map.specialClearRate);
        var units = map.mediumStackDict["101"];
        Assert.Equal(new[] { 1001, 1002 }, units.Select(u => u.subContentsId));
        Assert.Equal(1, units[0].nextView);
        var lessons = map.smallStackDict["101_1001"];
        Assert.Equal((7, 1), (lessons[0].denominator, lessons[0].molecule));
        // The added unit's lesson has no contents, so its denominator is 0 and it does not fill
        // the 101_1001 entry.
        Assert.Equal(0, map.smallStackDict["10_11001"][0].denominator);
    }
}
