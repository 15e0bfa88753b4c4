using Project.Common;
using Project.Home;
using ToolSystem.Gfx;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The shop-interior view of the general user's home, of the owner's shop or a friend's.</summary>
public class HomeTests
{
    static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

    /// <summary>The home (the general user's, loaded directly) with its home page shown.</summary>
    static App AtHome()
    {
        var app = new App();
        app.Run("wait 3\nload Home\nwait 2");
        return app;
    }

    /// <summary>Opens a page as the home's own buttons would (they are missing, so nothing in the app opens the view pages).</summary>
    static void Open(App app, HomeManager.PageType page)
    {
        HomeManager.Instance().PageJump(page);
        app.Run("wait 2");
    }

    [Fact]
    public void OwnersViewShowsTheShopAndBackPutsTheRoomBackInViewModeAtHome()
    {
        using var app = AtHome();
        PlayData.Instance.isStoreNo = 12;
        PlayData.Instance.isStoreName = "えいごカフェ";
        Open(app, HomeManager.PageType.View);
        var shown = app.Run("show");
        Assert.Equal("11", GameObject.Find("m_storeNo").GetComponent<UguiInfoImageComponent>().View.AnimName);
        Assert.Equal("えいごカフェ", Text("m_storeName"));
        // The page opens with no interior's name, so there is nothing to speak.
        Assert.Contains("m_voiceButton <button off>", shown);

        var shop = ShopEditManager.Instance;
        shop.isInteriorController.isInteriorView.SetView(InteriorView.Edit.EditItem);
        shop.m_selectedItemIdOnMap = 3;
        app.Run("tap m_backButton\nwait 2");
        Assert.Equal(InteriorView.Edit.View, shop.isInteriorController.isInteriorView.isEdit);
        Assert.True(shop.isInteriorController.isInteriorView.isFurnitureMove);
        Assert.Equal(-1, shop.m_selectedItemIdOnMap);
        Assert.Equal(HomeManager.PageType.Home, HomeManager.Instance().GetNowPage());
        Assert.NotNull(GameObject.Find("Home(Clone)"));
        Assert.Null(GameObject.Find("View(Clone)"));
    }

    [Fact]
    public void FriendsViewShowsTheirShopAndItsRoom_BackTakesTheRoomAwayAndGoesToTheListItCameFrom()
    {
        using var app = AtHome();
        var friend = HomeManager.Instance().isHomeApiControer;
        friend.shopNo = 3;
        friend.shopName = "ともだちの店";
        friend.isInteriorData = new InteriorData();
        Open(app, HomeManager.PageType.FriendView);
        Assert.Equal("02", GameObject.Find("m_storeNo").GetComponent<UguiInfoImageComponent>().View.AnimName);
        Assert.Equal("ともだちの店", Text("m_storeName"));
        var rooms = ShopEditManager.Instance.isInteriorViewController;
        Assert.Same(friend.isInteriorData, rooms.isInteriorView.isInteriorData);

        // The room stays while the page fades out and goes once the friend list is shown.
        app.Run("tap m_backButton\nwait 0.2");
        Assert.NotNull(GameObject.Find("FriendInterior"));
        app.Run("wait 2");
        Assert.Null(GameObject.Find("FriendInterior"));
        Assert.Null(rooms.isInteriorView);
        Assert.Equal(HomeManager.PageType.Friend, HomeManager.Instance().GetNowPage());

        // A visit from the guild member list goes back there, once.
        PlayData.Instance.isGuildMemberView = true;
        Open(app, HomeManager.PageType.FriendView);
        app.Run("tap m_backButton\nwait 2");
        Assert.Equal(HomeManager.PageType.GuildMember, HomeManager.Instance().GetNowPage());
        Assert.False(PlayData.Instance.isGuildMemberView);
        Assert.NotNull(GameObject.Find("GuildMember(Clone)"));
    }
}
