/*
 * Checks screen parts by driving a scripted App into a paid account's study home, then tapping,
 * waiting and swiping by object path and reading back scale, layout, text and sprite state. The
 * older quest list cells, mode cell and time bar are cloned straight from their Resources prefabs
 * under the canvas and given their data through SetRole, as their owner screen would. Each cell's
 * tap callback appends to a local list, so the order and content of the hand-backs can be
 * compared. Each case's App is disposed at its end by its using declaration.
 */
using System.Collections.Generic;
using Project.Common;
using ToolSystem.Gfx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Project.Common.WebApiManager;

/// <summary>
/// The screen parts the screens carry (the practice letterbox's scaling, the story header's retire button, the
/// news's fold-open notice) and the older study home's quest list (its cells, the press a scroll cancels, the mode
/// cell's tab) and time gauge, which no screen builds now: a test makes them as their owner would.
/// </summary>
public class ScreenPartsTests
{
    /// <summary>
    /// Script of the login: pick the ID and password login, type the account and password, then
    /// dismiss two confirmation dialogs; each wait gives the next scene time to load before the
    /// following tap.
    /// </summary>
    const string LogIn = "wait 3\ntap _idPasswordLoginButton\nwait 3\ntype _loginIdField S0001\ntype _passwordField pass1234\ntap _loginButton\nwait 2\ntap OkButton\nwait 1\ntap m_okButton\nwait 4\n";
    /// <summary>
    /// Opens the first course's unit from its list and accepts the start popup; the long wait
    /// covers the study home's load.
    /// </summary>
    const string OpenUnit = "tap はじめての英会話/m_button\nwait 1\ntap はじめての英会話/m_envUnitContentLayoutGroup/envision_unit_content(Clone)/_button\nwait 1\ntap m_okButton\nwait 8\n";

    static App AtStudyHome()
    {
        // The account is made paid on the server before the script runs, so it is already paid
        // when the login reads it.
        var app = new App(withServer: true);
        app.Server.State.SetPaid("S0001", true);
        app.Run(LogIn + OpenUnit);
        return app;
    }

    /// <summary>
    /// Loads the prefab by its Resources path and clones it under parent; the clone's name gains
    /// the (Clone) suffix that the finds by path rely on.
    /// </summary>
    static T Make<T>(string prefab, Transform parent) => Object.Instantiate(Resources.Load<GameObject>(prefab), parent).GetComponent<T>();
    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
    /// <summary>
    /// Reads the view on the named object, whose AnimName and enabled flag stand for the icon a
    /// cell shows.
    /// </summary>
    static ViewBase View(string name) => GameObject.Find(name).GetComponent<UguiInfoComponent>().View;

    [Fact]
    public void TranslationLetterboxIsStretchedToTheCanvasReferenceSize()
    {
        using var app = AtStudyHome();
        // Closes the study home's popup, picks the first lesson and starts its first content,
        // which opens the translation practice scene.
        app.Run("tap _closeButton\nwait 1\ntap Lesson1\nwait 2\ntap Content1/_button\nwait 3\ntap m_okButton\nwait 5");
        Assert.Equal("EnvisionTranslation", app.Scene);
        // 1080x1920 over the letterbox's 100x100.
        Assert.Equal(new Vector3(10.8f, 19.2f, 1f), GameObject.Find("LetterBox").transform.localScale);
    }

    [Fact]
    public void StoryHeaderButtonOpensOneStudyRetireScreen()
    {
        using var app = AtStudyHome();
        // The header is tapped twice, so the single popup controller shows that a second press
        // does not stack another retire popup.
        app.Run("load Story\nwait 3\ntap HeaderButton\nwait 1\ntap HeaderButton\nwait 1");
        var canvas = GameObject.Find("uGuiCanvas").transform;
        Assert.NotNull(canvas.Find("envision_study_retire_popup(Clone)"));
        Assert.Single(Object.FindObjectsOfType<Envision_PopupController>());
    }

    [Fact]
    public void NewsNoticeFoldsOpenAndShutAndIgnoresTapsWhileMoving()
    {
        using var app = AtStudyHome();
        // Found before any tap, so the same row's layout and rect are watched through both folds.
        var row = GameObject.Find("_newsPrefab(Clone)");
        var rect = (RectTransform)row.transform;
        var layout = row.GetComponent<VerticalLayoutGroup>();
        app.Run("tap _newsPrefab(Clone)/m_button\nwait 1");
        // Open state: top padding 0, row height 200 and the shutting label; the shut state
        // asserted below is padding -200 and height 100.
        Assert.Equal((0, 200f, "閉じる"), (layout.padding.top, rect.sizeDelta.y, Text("m_buttonText")));
        // Shutting takes frames; a tap meanwhile does nothing.
        Assert.Contains("m_button <button off>", app.Run("tap _newsPrefab(Clone)/m_button\nshow"));
        // A tap after the fold has ended is accepted and shuts the row.
        app.Run("tap _newsPrefab(Clone)/m_button\nwait 1");
        Assert.Equal((-200, 100f, "開く"), (layout.padding.top, rect.sizeDelta.y, Text("m_buttonText")));
        // Once shut, the button is interactable again, ending the lock that the tap in motion met.
        Assert.True(row.GetComponentInChildren<Button>().interactable);
    }

    [Fact]
    public void OlderQuestListCellsShowTheirRowAndHandItBackWhenTapped()
    {
        using var app = new App();
        // With no server, the app only waits for its first scene, whose canvas the cells are
        // parented under.
        app.Run("wait 3");
        var content = Make<ScrollRect>("Prefabs/UI/StudyHome/quest_list", GameObject.Find("uGuiCanvas").transform).content;
        var tapped = new List<string>();

        var unit = Make<StudyHome_L_CellButtonController>("Prefabs/UI/StudyHome/quest_unit_cell", content);
        // Row 23 is passed; the icon cycles through 20, so 23 mod 20 = 3 shows as "03", and the
        // tap hands back the unit with 23, giving "Unit 123".
        unit.SetRole(new OrganizationUnitListResponse.UnitList { unitTitle = "Unit 1" }, (u, i) => tapped.Add(u.unitTitle + i), true, 23);
        var lesson = Make<StudyHome_M_CellButtonController>("Prefabs/UI/StudyHome/quest_lesson_cell", content);
        // Lesson 205 shows 205 mod 100 = 5 as "5", and progress 3 of 4 gives the label "3/4" and a
        // fill of 0.75.
        lesson.SetRole(new OrganizationLessonListResponse.LessonList { title = "Lesson", lessonNo = 205, progressMolecule = 3, progressDenominator = 4 }, (l, i) => tapped.Add(l.title + i), 2);
        var item = Make<StudyHome_S_CellButtonController>("Prefabs/UI/StudyHome/quest_content_cell", content);
        // clearCnt 2 and maxCnt 5 form the label "2/5"; mode 1 and status 1 select the icons
        // asserted as "04" and "03".
        item.SetRole(new OrganizationLessonListResponse.ContentList { title = "Reading", contentNo = 7, contentCase = 403, mode = 1, status = 1, clearCnt = 2, maxCnt = 5 }, (c, i) => tapped.Add(c.title + i), false, 3);
        var group = Make<BtCellButtonController>("Prefabs/UI/StudyHome/quest_affiliation_cell", content);
        // The affiliation cell's design size, wider than the 500x85 base.
        ((RectTransform)group.transform).sizeDelta = new Vector2(600, 85);
        // SetRole2 calls back with the affiliation alone and no row index, so its entry in the
        // list is just the affiliation name.
        group.SetRole2(new OrganizationLoginResponse2.AffiliationClass2 { OrganizationName = "A校", affiliationName = "1年" }, a => tapped.Add(a.affiliationName), true);
        // One frame lets the cells apply their data before the reads.
        app.Run("wait 1");

        // A child unit's icon cycles through 20; a lesson above 100 shows its last two digits; a content's mode
        // and status pick its icons.
        Assert.Equal(("Unit 1", "03"), (Text("quest_unit_cell(Clone)/buttonLabel"), View("quest_unit_cell(Clone)/iconData").AnimName));
        Assert.Equal(("5", "3/4", 0.75f), (Text("quest_lesson_cell(Clone)/lessonNo"), Text("quest_lesson_cell(Clone)/gaugeLabel"), GameObject.Find("_fill").GetComponent<Image>().fillAmount));
        Assert.False(View("quest_lesson_cell(Clone)/complete").enabled);
        Assert.Equal(("2/5", "04", "03"), (Text("quest_content_cell(Clone)/tblItem"), View("quest_content_cell(Clone)/isTblMode").AnimName, View("quest_content_cell(Clone)/tblJudgeImage").AnimName));
        Assert.Equal("A校", Text("quest_affiliation_cell(Clone)/buttonLabel"));
        // The resized cell is scaled in x only, while y keeps 1.
        Assert.Equal(1.17f, group.transform.localScale.x, 3);
        Assert.Equal(1f, group.transform.localScale.y);

        // The lesson cell is tapped on its root, the others on their m_button child, one after
        // another in this order.
        app.Run("tap quest_unit_cell(Clone)/m_button\ntap quest_lesson_cell(Clone)\ntap quest_content_cell(Clone)/m_button\ntap quest_affiliation_cell(Clone)/m_button");
        // Each callback appends title plus row: "Unit 1" with 23, "Lesson" with 2, "Reading" with
        // 3, then the affiliation name.
        Assert.Equal(new[] { "Unit 123", "Lesson2", "Reading3", "1年" }, tapped);
    }

    [Fact]
    public void APressOnAListCellIsCancelledOnlyWhenTheListScrollsPastTheBoundary()
    {
        using var app = new App();
        app.Run("wait 3");
        var list = Make<ScrollRect>("Prefabs/UI/StudyHome/quest_list", GameObject.Find("uGuiCanvas").transform);
        // The height the list's layout would give its content; the view shows 100 of it.
        list.content.sizeDelta = new Vector2(100, 1100);
        var tapped = new List<int>();
        var cell = Make<StudyHome_S_CellButtonController>("Prefabs/UI/StudyHome/quest_content_cell", list.content);
        // Row 1 is what the press hands back when it counts.
        cell.SetRole(new OrganizationLessonListResponse.ContentList { title = "Reading" }, (c, i) => tapped.Add(i), false, 1);
        app.Run("wait 1");

        // At the top, dragging down doesn't move the list: the press counts.
        app.Run("swipe quest_content_cell(Clone) down");
        Assert.Equal(new[] { 1 }, tapped);
        // Dragging up scrolls it 0.4 of the way, past the 0.1 boundary.
        app.Run("swipe quest_content_cell(Clone) up");
        // A 400 drag over the 1000 range moves the normalized position from 1 to 0.6, a change of
        // 0.4 past the 0.1 boundary, so this press is cancelled and tapped still holds one entry.
        Assert.Equal(0.6f, list.verticalNormalizedPosition, 3);
        Assert.Single(tapped);
    }

    [Fact]
    public void ModeCellOpensItsTabWhileHeldUnlessHidden()
    {
        using var app = new App();
        app.Run("wait 3");
        // Built alone under the canvas; SetRole gives the label that its tab shows.
        var mode = Make<PushOpenLayoutController>("Prefabs/UI/StudyHome/quest_mode_cell", GameObject.Find("uGuiCanvas").transform);
        mode.SetRole("Learn");
        app.Run("wait 1");
        var button = GameObject.Find("quest_mode_cell(Clone)/m_button");
        var tab = View("quest_mode_cell(Clone)/tabData");

        // Press and release are sent separately rather than as a tap, since the tab shows only
        // while the pointer is held.
        UnityEngine.EventSystems.PointerInput.Press(button);
        app.Run("wait 0.1");
        // While held, the tab plays "00" with its label set, and a black filter object is active.
        Assert.Equal(("00", "Learn"), (tab.AnimName, Text("tabLabel")));
        Assert.NotNull(GameObject.Find("blackFilter"));
        UnityEngine.EventSystems.PointerInput.Release(button);
        app.Run("wait 0.1");
        // On release the tab returns to "non" and the filter is no longer found among active
        // objects.
        Assert.Equal("non", tab.AnimName);
        Assert.Null(GameObject.Find("blackFilter"));

        // SetView(false) hides the cell's tab, so a later press leaves it at "non".
        mode.SetView(false);
        UnityEngine.EventSystems.PointerInput.Press(button);
        app.Run("wait 0.1");
        Assert.Equal("non", tab.AnimName);
    }

    [Fact]
    public void TimebarShrinksWithTheTimeLeftAndChangesSpriteNearTheEnd()
    {
        using var app = new App();
        app.Run("wait 3");
        // No game resets this bar, so it stays full until Reset starts its count.
        var bar = Make<Timebar>("Prefabs/UI/timebar", GameObject.Find("uGuiCanvas").transform);
        app.Run("wait 1");
        var mask = (RectTransform)GameObject.Find("maskObj").transform;
        // It waits until its game resets it.
        Assert.Equal(100f, mask.sizeDelta.x);

        bar.Reset();
        string half = app.Run("wait 5\nshow");
        // After 5 seconds the mask, 100 wide, is down to 50 and the first image keeps its first
        // sprite.
        Assert.Equal(50f, mask.sizeDelta.x, 0);
        Assert.Contains("gageImage1 (image gageSprite1)", half);
        // Under the 3 seconds left, both images take the second sprite.
        string late = app.Run("wait 3\nshow");
        // Halved at 5 seconds means, at that steady rate, 2 seconds are left after 8 in all, under
        // the 3-second mark.
        Assert.Contains("gageImage1 (image gageSprite2)", late);
        Assert.Contains("gageImage2 (image gageSprite2)", late);
    }
}
