/*
 * Plays the game's social features against servers that run in the same process as the game.
 * ChatServer.Connect opens extra player sessions that send and receive alongside the game's own
 * Chat, and GameService.GameServer exposes Later to shift its clock, Handle for raw requests, and
 * the Posts list. Each test begins either in the game with TestGame.Start or on the main menu
 * through MainMenu, then drives the UI with TestGame.Do, UICamera.Click and timed waits.
 * Facebook.Unity.FB.LocalUserId is switched to act as other logins, and As and Connect put it back
 * where needed.
 */
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using ChatService;
using UnityEngine;
using Xunit;

/// Chat, rankings, clubs and messages, friends, the rewarded video, profile and album, king of the
/// spot and player storage, played in the game as the example starts it.
public class SocialTests
{
    static string Open() { return TestGame.Open(); }

    /// <summary>
    /// Unlike the ShopTests helper, this one answers null when nothing is at the path. That lets
    /// assertions check whether a label exists, as the ContestTimer check does.
    /// </summary>
    static string Label(string path) { GameObject go = Program.Find(path); return go == null ? null : go.GetComponent<UILabel>().text; }

    /// <summary>
    /// Every ChatMessageItem in the scene becomes "name: message", so the lines of all chat tabs
    /// present are counted together.
    /// </summary>
    static string[] ChatLines() { return Object.FindObjectsOfType<ChatMessageItem>().Select(i => i.Message.playerName + ": " + i.Message.message).ToArray(); }

    /// Another player on the chat server, in the room named; answers the room's id.
    static int Join(ChatConnection c, string room)
    {
        // Only messages already queued on the connection are read. If none of them is a JOINED
        // message naming the room, Join answers 0.
        c.Join(room);
        string json; int id = 0;
        // The whole queue is drained, so any other queued messages are consumed along with the
        // join reply.
        while (c.Receive(out json))
            if (json.Contains("\"JOINED\"") && json.Contains("\"" + room + "\"")) id = int.Parse(Regex.Match(json, "room_id\":(\\d+)").Groups[1].Value);
        return id;
    }

    static void Land(string kind = null) { TestGame.Land(kind); }

    static void MainMenu()
    {
        // Starts as a returning player (newPlayer false). It then claims with btnClaim and closes
        // the news window, which leaves the main menu on top.
        TestGame.Start(newPlayer: false);
        TestGame.Do("click", "btnClaim");
        Program.Wait(2);
        TestGame.Do("click", "NEWS(Clone)/btnClose");
        Program.Wait(1);
    }

    [Fact]
    public void ChatConnectsJoinsReceivesSendsAndIgnoresThroughTheContextMenu()
    {
        TestGame.Start();
        Chat chat = Chat.GetInstance();
        Assert.True(chat.IsConnected);
        ChatConnection anna = ChatServer.GetInstance().Connect(2, "Anna", "100002", "en");
        // The second connection joins the English global room and the catches room. The room ids
        // it gets back are used for every send below.
        int global = Join(anna, "global_en"), catches = Join(anna, "catches");

        anna.Send(global, "hello there", null, 0, 0);
        Program.Wait(1);
        Assert.Contains("Anna: hello there", ChatLines());
        Assert.Equal("Anna: hello there", Label("CHAT/ticker/label"));

        // catches come into the language tab from rarity 1 on; the catches tab itself shows none but counts them
        anna.Send(catches, null, "roach", 300, 0);
        anna.Send(catches, null, "pike", 3200, 1);
        Program.Wait(1);
        // Two lines show: the greeting and the pike, which has rarity 1. The roach, sent with
        // rarity 0, stays out of the language tab.
        Assert.Equal(2, ChatLines().Length);
        Assert.StartsWith("Anna: caught a [208020]", ChatLines()[1]);

        // own text, typed on the keyboard that the chat field opens, goes out through the queue
        TestGame.Do("click", "CHAT/Input");
        Assert.StartsWith("typed on the keyboard", TestGame.Do("type", "CHAT/Input", "tight", "lines"));
        Program.Wait(1);
        string json; bool got = false;
        while (anna.Receive(out json)) got |= json.Contains("tight lines");
        Assert.True(got);

        // the chat's close leaves the window on top open
        TestGame.Do("click", "UIController(Clone)/ItemPanel/Slot0");
        TestGame.Do("click", "CHAT/btnClose");
        Program.Wait(0.5f);
        Assert.Equal("SHOP_INVENTORY(Clone)", Open());
        UIController.GetInstance().HideModal();
        Program.Wait(1);
        // the chat opened as a window and closed counts the lines that come in on its badge
        UIController.GetInstance().ShowModal("CHAT");
        Program.Wait(0.5f);
        TestGame.Do("click", "CHAT/btnClose");
        Program.Wait(0.5f);
        anna.Send(global, "still there?", null, 0, 0);
        Program.Wait(1);
        // One line arrives while the chat is closed, and the badge counts it as 1.
        Assert.Equal("1", Label("CHAT/badgeLabel"));
        // the in-game menu's open and close bring the closed chat back
        TestGame.Do("click", "OpenCloseMenu");
        Program.Wait(1);
        TestGame.Do("click", "OpenCloseMenu");
        Program.Wait(1);
        // An alpha of 1 means the chat panel is visible again after the menu opens and closes.
        Assert.Equal(1f, ChatController.GetInstance().GetComponent<UIPanel>().alpha);

        // the context menu of Anna's line ignores her
        ChatMessageItem line = Object.FindObjectsOfType<ChatMessageItem>().First(i => i.Message.playerId == 2);
        UICamera.Click(line.gameObject); // the lines share one path
        Program.Wait(0.2f);
        Assert.Equal("CHAT_CONTEXT_MENU(Clone)", Open());
        TestGame.Do("click", "CHAT_CONTEXT_MENU(Clone)/IgnoreSelectedPlayer");
        Program.Wait(0.5f);
        // The ignore takes effect as soon as the context-menu choice is made. The message box that
        // follows is only dismissed.
        Assert.True(chat.IsIgnored(2));
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Program.Wait(0.5f);
        Assert.Null(Open()); // the context menu closed with its choice
        anna.Send(global, "can you hear me", null, 0, 0);
        Program.Wait(1);
        Assert.DoesNotContain("Anna: can you hear me", ChatLines());
        TestGame.Do("click", "CHAT/Tabs/tabSettings");
        // The settings tab lists the ignored player with an unignore button, which lifts the
        // ignore.
        TestGame.Do("click", "IgnoredPlayerListItem(Clone)/btnUnignore");
        Assert.False(chat.IsIgnored(2));

        // the settings tab's filter for the language tab keeps a pike (rarity 1) out
        TestGame.Do("type", "CHAT/Settings/CatchesAll", "rare", "and", "rarer");
        TestGame.Do("click", "CHAT/Tabs/tabGlobal");
        Program.Wait(0.2f);
        int lines = ChatLines().Length;
        anna.Send(catches, null, "pike", 3200, 1);
        Program.Wait(1);
        // With the catches filter typed into the settings, a rarity 1 catch adds no line, so the
        // count stays the same.
        Assert.Equal(lines, ChatLines().Length);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ChatReportsAPlayerAfterTheConfirmationAndReconnectsAfterBeingDropped()
    {
        TestGame.Start();
        Player me = FishingClubInterface.GetInstance().player;
        ChatConnection anna = ChatServer.GetInstance().Connect(2, "Anna", "100002", "en");
        int global = Join(anna, "global_en");
        anna.Send(global, "buy gold cheap", null, 0, 0);
        Program.Wait(1);
        ChatMessageItem line = Object.FindObjectsOfType<ChatMessageItem>().First(i => i.Message.playerId == 2);
        UICamera.Click(line.gameObject); // the lines share one path
        Program.Wait(0.2f);
        TestGame.Do("click", "CHAT_CONTEXT_MENU(Clone)/ReportSelectedPlayer");
        Program.Wait(0.5f);
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Program.Wait(0.5f);
        // Single requires exactly one report, and the report records who reported, who was
        // reported and the message.
        ChatServer.ReportEntry report = ChatServer.GetInstance().reports.Single();
        Assert.Equal((me.id, 2, "buy gold cheap"), (report.reporterId, report.playerId, report.message));

        // a second session of the player drops the game's one; it connects again and joins again
        ChatServer.GetInstance().Connect(me.id, me.name, null, "en").Close();
        Program.Wait(1);
        Assert.False(Chat.GetInstance().IsConnected);
        // The 6-second wait allows the reconnect. The new player's message proves that the game
        // joined the global room again.
        Program.Wait(6);
        Assert.True(Chat.GetInstance().IsConnected);
        ChatConnection ben = ChatServer.GetInstance().Connect(3, "Ben", null, "en");
        ben.Send(Join(ben, "global_en"), "welcome back", null, 0, 0);
        Program.Wait(1);
        Assert.Contains("Ben: welcome back", ChatLines());
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void RankingsShowEachListAndScopeAndARowOpensTheProfileOrTheClub()
    {
        MainMenu();
        TestGame.Do("click", "btnRankings");
        Program.Wait(1);
        // Ranking rows are named by their zero-padded position, so "0000000001" is the first row.
        Assert.Equal("Anna", Label("rankingGrid/0000000001/_name"));
        TestGame.Do("click", "tabPlayers");
        Program.Wait(1);
        Assert.Equal(6, Object.FindObjectsOfType<RankingItem>().Length);
        TestGame.Do("click", "tabAllTime");
        Program.Wait(1);
        Assert.Equal("Anna", Label("rankingGrid/0000000001/_name"));
        TestGame.Do("click", "tabHourlyContest");
        Program.Wait(1);
        // without a club the club members list is empty, with no error
        TestGame.Do("click", "tabClubMembers");
        Program.Wait(1);
        // Without a club, the club members tab leaves the ranking window open with no rows.
        Assert.Equal("RANKING(Clone)", Open());
        Assert.Empty(Object.FindObjectsOfType<RankingItem>());
        TestGame.Do("click", "tabClubs");
        Program.Wait(1);
        Assert.Equal("Pike Masters", Label("rankingGrid/0000000001/_name"));
        TestGame.Do("click", "rankingGrid/0000000002/btnInfo");
        Program.Wait(1);
        Assert.Equal("CLUB(Clone)", Open());
        Assert.Equal("Lake Hunters", Label("CLUB(Clone)/panelHome/lblName"));
        // a join request leaves Join off and the window closable
        TestGame.Do("click", "CLUB(Clone)/panelHome/btnJoin");
        Program.Wait(1);
        // After the join request, the Join button's ColorButton reports itself disabled.
        Assert.False(Program.Find("CLUB(Clone)/panelHome/btnJoin").GetComponent<ColorButton>().IsEnabled());
        TestGame.Do("click", "CLUB(Clone)/btnClose");
        Program.Wait(1);
        Assert.Equal("RANKING(Clone)", Open());
        TestGame.Do("click", "tabFriends");
        Program.Wait(1);
        // Rows on the friends tab have no small info button; the profile button opens the other
        // player's profile.
        Assert.Null(Program.Find("rankingGrid/0000000002/btnInfoSmall"));
        TestGame.Do("click", "rankingGrid/0000000002/btnProfile");
        Program.Wait(1);
        Assert.Equal("PROFILE(Clone)", Open());
        Assert.Equal("Carla", Label("PROFILE(Clone)/profile/lblName"));
        // another player's profile leaves the signed-in player as it was
        Assert.Equal("Local Angler", FishingClubInterface.GetInstance().player.name);
        Assert.NotNull(FishingClubInterface.GetInstance().player.wallet);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void TheHourlyContestAfterAllTimeCountsTheFishOfTheHoursKindAsTheTournamentDoes()
    {
        TestGame.Start();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        GameService.GameServer server = GameService.GameServer.GetInstance();
        // Each call asks for the hourly tournaments again and waits 1 second. It then answers the
        // rank entry whose tournament is at location 1.
        HourlyTournamentRank Lake() { api.HourlyTournaments(() => { }); Program.Wait(1); return api.hourly_tournaments.hourly_tournament_ranks.First(r => r.hourly_tournament.location_id == 1); }
        // whatever the hour now, the server's clock moves on to 5 minutes into the lake's next perch hour
        System.DateTime now = System.DateTime.UtcNow + server.Later;
        // The server clock is moved to 5 minutes past the next hour. For example, a clock at
        // 14:37:20 moves to 15:05:00, so Later grows by 27 minutes 40 seconds.
        server.Later += now.Date.AddHours(now.Hour + 1).AddMinutes(5) - now;
        while (Lake().hourly_tournament.fish_type.type != "perch") server.Later += System.TimeSpan.FromHours(1);
        Land("perch");
        Land("perch");
        TestGame.CloseWindows();
        UIController.GetInstance().ShowModal("RANKING");
        Program.Wait(1);
        // The all-time tab is opened before the hourly tab, so the hourly list is loaded right
        // after a different list.
        TestGame.Do("click", "tabAllTime");
        Program.Wait(1);
        TestGame.Do("click", "tabHourlyContest");
        Program.Wait(1);
        RankingItem mine = Object.FindObjectsOfType<RankingItem>().First(i => i.currentPlayer.id == api.player.id);
        // The row and the server rank both count the two perch, so each shows a score of 2.
        Assert.Equal("2", mine.score.text);
        Assert.Equal(2, Lake().player_rank.score);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void TheWeeksContestTimerCountsDownAtTheGamesPace()
    {
        TestGame.Start();
        // Reads the first two characters of the days, hours and minutes labels as numbers. For
        // example, "01", "02" and "03" give 1×1440 + 2×60 + 3 = 1563 minutes.
        int Minutes() { return int.Parse(Label("ContestTimer/days").Substring(0, 2)) * 1440 + int.Parse(Label("ContestTimer/hours").Substring(0, 2)) * 60 + int.Parse(Label("ContestTimer/minutes").Substring(0, 2)); }
        int before = Minutes();
        Program.Wait(180);
        // In 180 seconds the count drops by 3, or by 4 when the reads fall on either side of an
        // extra minute boundary.
        Assert.InRange(before - Minutes(), 3, 4);
    }

    [Fact]
    public void TheFriendsListDoesNotLoadItselfAgainWhenScrolledToTheEnd()
    {
        MainMenu();
        TestGame.Do("click", "btnRankings");
        Program.Wait(1);
        int rows = Object.FindObjectsOfType<RankingItem>().Length;
        UIScrollBar bar = Program.Find("RANKING(Clone)/ranksList/scrollBar").GetComponent<UIScrollBar>();
        // The scroll bar is stepped to its end with short pauses. The row count must still match
        // the count taken before scrolling.
        foreach (float v in new[] { 0.3f, 0.6f, 0.9f, 1f }) { bar.value = v; Program.Wait(0.1f); }
        Program.Wait(1);
        Assert.Equal(rows, Object.FindObjectsOfType<RankingItem>().Length);
    }

    [Fact]
    public void AnInvitationAcceptedInTheMessageCenterMakesAMemberAndOneRefusedDoesNot()
    {
        MainMenu();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        TestGame.Do("click", "btnMessages");
        Program.Wait(1);
        Assert.Equal("You are invited to Pike Masters.", Label("MessageItem(Clone)/message"));
        TestGame.Do("click", "MessageItem(Clone)/btnAccept");
        Program.Wait(1);
        Assert.Equal("Pike Masters", api.player.club.name);
        Assert.Equal("You are now a member of Pike Masters.", Label("MessageItem(Clone)/message"));
        TestGame.Do("click", "MESSAGECENTER(Clone)/btnClose");
        Program.Wait(1);
        TestGame.Do("click", "btnFishingClub");
        Program.Wait(1);
        Assert.Equal("CLUB(Clone)", Open());
        // After accepting the invitation, the club window shows 3 of 20 members.
        Assert.Equal("3/20", Label("CLUB(Clone)/panelHome/lblMembers"));

        // The main menu is entered again through a new start, and the invitation is refused this
        // time.
        MainMenu();
        TestGame.Do("click", "btnMessages");
        Program.Wait(1);
        TestGame.Do("click", "MessageItem(Clone)/btnRefuse");
        Program.Wait(1);
        Assert.False(FishingClubInterface.GetInstance().player.club_member);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ThePickerScrollsToTheLastOfAnOddNumberOfFriends()
    {
        MainMenu();
        TestGame.Do("click", "btnFishingClub");
        Program.Wait(1);
        FriendSelector selector = Object.FindObjectOfType<FriendSelector>();
        // Seven friends are built through JsonHelper from hashtables that carry only an identifier
        // and a name.
        FacebookFriend[] friends = Enumerable.Range(1, 7).Select(i => JsonHelper.FromJson<FacebookFriend>(new Hashtable { { "identifier", "f" + i }, { "name", "Friend " + i } })).ToArray();
        selector.SetFriends(friends);
        selector.OnPress(true);
        // Five drags of 21 pixels each, 105 in total after one press, must bring the seventh
        // friend into the visible items.
        for (int i = 0; i < 5; i++) selector.OnDrag(new Vector2(0, 21));
        Assert.Contains("Friend 7", selector.friendItems.Where(f => f.gameObject.activeSelf).Select(f => f._name.text));
    }

    [Fact]
    public void TheRewardedVideoAfterACatchIsRedeemedOnTheServer()
    {
        TestGame.Start();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        Land();
        TestGame.CloseWindows();
        int cash = api.player.wallet.soft_currency;
        UIController.GetInstance().ShowModal("FISH_CAUGHT", new int[0]);
        // The 4-second wait gives the window time to show btnPlayAd. The click must answer
        // "clicked", and the video's reward raises cash by exactly 50.
        Program.Wait(4);
        Assert.StartsWith("clicked", TestGame.Do("click", "btnPlayAd"));
        Program.Wait(1);
        Assert.Equal(cash + 50, api.player.wallet.soft_currency);
        // The panelGotIt panel must be present after the reward.
        Assert.True(Program.Find("FISH_CAUGHT(Clone)/panelGotIt") != null);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void TheProfileAndTheAlbumOfAPlayerShow()
    {
        MainMenu();
        TestGame.Do("click", "btnProfile");
        Program.Wait(1);
        Assert.Equal("Local Angler", Label("PROFILE(Clone)/profile/lblName"));
        Assert.Equal("2", Label("PROFILE(Clone)/profile/lblCatches"));
        TestGame.Do("click", "PROFILE(Clone)/btnClose");
        Program.Wait(1);
        UIController.GetInstance().ShowModal("ALBUM", new int[] { 1, 1 });
        Program.Wait(1);
        Assert.Equal("PERCH", Object.FindObjectOfType<AlbumFishEpic>().fishName.text);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ACatchOfAClubMemberRaisesTheClubsFlagOverTheSpot()
    {
        TestGame.Start();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        // No club is king at the start. After a member of club 1 lands a catch, club 1 becomes
        // king of the spot.
        Assert.Equal("kots_no_king", Label("SpeedFishingKotSController/lblKots"));
        api.AcceptClubInvitation(1, m => { });
        Program.Wait(1);
        Land();
        Program.Wait(2);
        Assert.Equal(1, Object.FindObjectOfType<FlagPole>().currentKingClubId);
        Assert.Equal("Pike Masters", Label("FlagPole(Clone)_UI/ClubName"));
        // the new king opens a challenge at the spot
        Assert.StartsWith("Pike Masters leads the challenge 9:5", Label("SpeedFishingKotSController/lblKots"));
        // The ContestTimer minutes label must exist once the challenge has opened.
        Assert.NotNull(Label("ContestTimer/minutes"));
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void StoredValuesAreKeptUnderThePlayersPrefix()
    {
        TestGame.Start();
        int id = FishingClubInterface.GetInstance().player.id;
        SaveController save = SaveController.GetInstance();
        save.WriteInt("tip", 3);
        save.WriteString("name", "pike");
        // Keys are stored in PlayerPrefs as "TFC_", then the player id, then "_" and the key; the
        // tip written as 3 is read back from there.
        Assert.Equal(3, PlayerPrefs.GetInt("TFC_" + id + "_tip"));
        Assert.Equal("pike", save.ReadString("name"));
        // Missing keys read back as -1 for an int and null for a string.
        Assert.Equal(-1, save.ReadInt("missing"));
        Assert.Null(save.ReadString("missing"));
    }

    [Fact]
    public void ConnectingAnotherPlayersFacebookLoginLetsThePlayerChooseTheAccount()
    {
        MainMenu();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        // The main menu's Facebook connect, signed in to Facebook as that user.
        void Connect(string userId)
        {
            // Logs out and switches the local Facebook user before clicking connect, so the game
            // sees a login that belongs to another account.
            Facebook.Unity.FB.LogOut();
            Facebook.Unity.FB.LocalUserId = userId;
            Program.Wait(0.5f);
            TestGame.Do("click", "btnFacebookConnect");
            Program.Wait(0.5f);
            TestGame.Do("click", "btnConnect");
            Program.Wait(1);
        }
        Connect("100004"); // Carla's login
        Assert.Equal("chooseGameAccount", Label("CONNECT_PROFILE(Clone)/panelAccount/label"));
        Assert.Equal("Local Angler", Label("CONNECT_PROFILE(Clone)/panelAccount/grid/profile0/lblName"));
        Assert.Equal("Carla", Label("CONNECT_PROFILE(Clone)/panelAccount/grid/profile1/lblName"));
        TestGame.Do("click", "profile1/btnSelect");
        Program.Wait(0.5f);
        // Picking the second profile and answering no changes nothing. Picking the first profile
        // and answering yes keeps the current player.
        TestGame.Do("click", "btnNo");
        TestGame.Do("click", "profile0/btnSelect");
        TestGame.Do("click", "btnYes");
        Program.Wait(1);
        Assert.Equal("successProfileSelect", Label("CONNECT_PROFILE(Clone)/panelAccount/label"));
        Assert.Equal("Local Angler", api.player.name);
        TestGame.Do("click", "CONNECT_PROFILE(Clone)/btnClose");
        Program.Wait(1);
        Assert.Null(Open());
        // Once connected, the main menu no longer shows the Facebook connect button.
        Assert.Null(Program.Find("btnFacebookConnect"));
        // Local Angler, now with Carla's login, is not his own friend.
        TestGame.Do("click", "btnFishingClub");
        Program.Wait(1);
        // The friends list leaves out the login now tied to the player, so only one friend
        // remains.
        Assert.Equal(new[] { "Anna" }, Object.FindObjectOfType<FriendSelector>().friendItems.Where(f => f.gameObject.activeSelf).Select(f => f._name.text));
        TestGame.Do("click", "SOCIAL(Clone)/btnClose");
        Program.Wait(1);
        // Anna, picked through her login before her first sign-in, starts the game with the starting kit.
        Connect("100002");
        TestGame.Do("click", "profile1/btnSelect");
        TestGame.Do("click", "btnYes");
        Program.Wait(1);
        Assert.Equal("Anna", api.player.name);
        TestGame.Do("click", "CONNECT_PROFILE(Clone)/btnClose");
        Program.Wait(1);
        TestGame.Do("click", "btnStart");
        Program.Wait(8);
        // The switched-in player starts with a rod, a line, a hook and bait all equipped.
        foreach (ItemType.Type t in new[] { ItemType.Type.ROD, ItemType.Type.LINE, ItemType.Type.HOOK, ItemType.Type.BAIT })
            Assert.Contains(api.equipped_items, i => i.item_type.type == t);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void FriendsAreFoundBySearchPickedAndInvitedFromTheMainMenu()
    {
        MainMenu();
        TestGame.Do("click", "btnFishingClub");
        Program.Wait(1);
        FriendSelector selector = Object.FindObjectOfType<FriendSelector>();
        Assert.Equal(new[] { "Anna", "Carla" }, selector.friendItems.Where(f => f.gameObject.activeSelf).Select(f => f._name.text));
        TestGame.Do("click", "friend0/checkBox");
        Assert.Equal(1, selector.GetSelectedCount());
        // a search that hides the picked friend drops the pick
        selector.search.value = "ca";
        Assert.Equal(new[] { "Carla" }, selector.friendItems.Where(f => f.gameObject.activeSelf).Select(f => f._name.text));
        // Searching hides the picked friend, which drops the pick and brings the selected count to
        // 0.
        Assert.Equal(0, selector.GetSelectedCount());
        TestGame.Do("click", "friend0/checkBox");
        // GetFacebookFriends answers the login ids of the picked friends.
        Assert.Equal(new[] { "100004" }, selector.GetFacebookFriends());
        Program.Wait(0.2f);
        Assert.True(Program.Find("invitationsView/btnInvite").GetComponent<UIButton>().isEnabled);
        TestGame.Do("click", "SOCIAL(Clone)/btnClose");
        Program.Wait(1);
        TestGame.Do("click", "btnInviteFriends");
        Program.Wait(1);
        Assert.Equal("MESSAGEBOX(Clone)", Open());
        Assert.Equal("friendsInvitedSuccess", Label("MESSAGEBOX(Clone)/text"));
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ACatchIsPostedWhenSharingIsOnAndASnapshotOfItIsSharedWithAMessage()
    {
        TestGame.Start();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        Land();
        TestGame.CloseWindows();
        UIController.GetInstance().ShowModal("FISH_CAUGHT", new int[0]);
        Program.Wait(4);
        // The share box is clicked only when it is off, because a click flips it.
        if (!Program.Find("FISH_CAUGHT(Clone)/cbShare").GetComponent<UIToggle>().value) TestGame.Do("click", "cbShare");
        TestGame.Do("click", "btnSharePhoto");
        Program.Wait(1);
        Assert.Equal("SNAPSHOT(Clone)", Open());
        Program.Find("SNAPSHOT(Clone)/message").GetComponent<UIInput>().value = "look at this";
        TestGame.Do("click", "btnShare");
        Program.Wait(1);
        Assert.Equal("FISH_CAUGHT(Clone)", Open());
        TestGame.Do("click", "btnContinue");
        Program.Wait(1);
        string me = Facebook.Unity.FB.LocalUserId;
        // Posts keeps the order of sending. The shared image with its message comes first, and the
        // catch post follows once the window is continued.
        Assert.Equal(new[] { me + ": ShareImage look at this", me + ": PostCatch " + api.lastCatch.fish.id }, GameService.GameServer.GetInstance().Posts);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ACompletedQuestIsPostedWhenItsWindowClosesWithSharingOn()
    {
        TestGame.Start();
        Land();
        // Closes whatever window is on top until the quests window is on top.
        while (Open() != "QUESTS(Clone)") { TestGame.Do("click", Open() + "/btnClose"); Program.Wait(1); }
        // The click turns sharing on, so closing the window posts the completed quest.
        TestGame.Do("click", "QUESTS(Clone)/cbShare");
        TestGame.Do("click", "QUESTS(Clone)/btnClose");
        Program.Wait(1);
        Assert.Contains(Facebook.Unity.FB.LocalUserId + ": PostQuest 1", GameService.GameServer.GetInstance().Posts);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void APlayerWithoutAClubFoundsOneFromTheSocialWindow()
    {
        MainMenu();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        TestGame.Do("click", "btnFishingClub");
        Program.Wait(1);
        Assert.Equal("SOCIAL(Clone)", Open());
        TestGame.Do("click", "noMemberView/createClub");
        Program.Wait(1);
        Assert.Equal("CLUB(Clone)", Open());
        Assert.Null(Program.Find("btnJoin"));
        Program.Find("panelFound/inputName").GetComponent<UIInput>().value = "Early Birds";
        TestGame.Do("click", "panelFound/btnFound");
        Program.Wait(1);
        Assert.Equal("Early Birds", Label("CLUB(Clone)/panelHome/lblName"));
        Assert.Equal("1/20", Label("CLUB(Clone)/panelHome/lblMembers"));
        // The ranks label must start with a line of the form "position. weight unit" in lbs or oz.
        Assert.Matches("^\\d+\\. [\\d.]+ (lbs|oz)\n", Label("CLUB(Clone)/panelHome/lblRanks"));
        Assert.True(api.player.club_member);
        // After founding, the player is a member and can no longer found a club.
        Assert.False(api.can_found_club);
        Assert.Empty(Scene.Errors);
    }

    /// Another player, signed in with the Facebook login named, sends one request; answers the player's id.
    static int As(string facebookId, string action, string args)
    {
        // The current login is saved so it can be restored after the request.
        string me = Facebook.Unity.FB.LocalUserId;
        Facebook.Unity.FB.LocalUserId = facebookId;
        // Signing in as the other login produces the access token that the raw FacebookAuth
        // request sends to the server.
        Facebook.Unity.FB.LogInWithReadPermissions(null, r => { });
        GameService.GameServer server = GameService.GameServer.GetInstance();
        string auth = server.Handle("{\"action\":\"FacebookAuth\",\"access_token\":\"" + Facebook.Unity.AccessToken.CurrentAccessToken.TokenString + "\"}");
        // The api_token is taken from the auth reply. args is spliced in as JSON members without
        // braces, for example "\"club_id\":7".
        server.Handle("{\"action\":\"" + action + "\",\"api_token\":\"" + Regex.Match(auth, "api_token\":\"(\\w+)").Groups[1].Value + "\"," + args + "}");
        // Switching back and signing in again leaves later Facebook calls in the test acting as
        // the game's own user.
        Facebook.Unity.FB.LocalUserId = me;
        Facebook.Unity.FB.LogInWithReadPermissions(null, r => { });
        // The player id is taken from the auth reply, not from the reply to the action.
        return int.Parse(Regex.Match(auth, "\"player\":\\{\"id\":(\\d+)").Groups[1].Value);
    }

    [Fact]
    public void APresidentAcceptsRefusesInvitesBansEditsAndLeavesWithASuccessor()
    {
        MainMenu();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        Club club = null;
        api.FoundClub("Early Birds", "emblem_1", "", false, c => club = c);
        Program.Wait(1);
        // The first request is accepted in the message center. The second arrives after the center
        // has been opened once, so reopening it is needed to see it among three items.
        int eva = As("200001", "RequestClubMembership", "\"club_id\":" + club.id);
        TestGame.Do("click", "btnMessages");
        Program.Wait(1);
        TestGame.Do("click", "MessageItem(Clone)/btnAccept");
        Program.Wait(1);
        int finn = As("200002", "RequestClubMembership", "\"club_id\":" + club.id);
        TestGame.Do("click", "MESSAGECENTER(Clone)/btnClose");
        Program.Wait(1);
        TestGame.Do("click", "btnMessages");
        Program.Wait(1);
        Assert.Equal(3, Object.FindObjectsOfType<MessageItem>().Length);
        TestGame.Do("click", "MessageItem(Clone)/btnRefuse");
        Program.Wait(1);
        int members = 0;
        api.ShowClub(club.id, (c, m, max, ranks) => members = m);
        Program.Wait(1);
        // After one request is accepted and one refused, the club has 2 members: the president and
        // the accepted player.
        Assert.Equal(2, members);
        ClubMembership[] invited = null;
        api.InvitePlayerToClub(finn, 1, (m, p) => invited = m); // after a refused request
        api.BanPlayerFromClub(eva, 1, (m, p) => { });
        api.EditClub(club.id, "Dawn Anglers", "emblem_2", "Up at five", false, c => club = c);
        Program.Wait(1);
        api.ShowClub(club.id, (c, m, max, ranks) => members = m);
        Program.Wait(1);
        Assert.NotNull(invited);
        // The banned member leaves, and the invited player has not answered yet, so 1 member
        // remains.
        Assert.Equal(1, members);
        Assert.Equal("Dawn Anglers", club.name);

        // the president may leave a club with members only by picking one of them in the club's window
        As("200002", "AcceptClubInvitation", "\"club_id\":" + club.id);
        TestGame.CloseWindows();
        TestGame.Do("click", "btnFishingClub");
        Program.Wait(1);
        TestGame.Do("click", "CLUB(Clone)/panelHome/btnLeave");
        Program.Wait(1);
        // A president whose club still has members stays a member after the first leave click.
        Assert.True(api.player.club_member);
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Program.Wait(1);
        // Picking the other member as successor in the club window completes the leave, leaving no
        // window open.
        UICamera.Click(Object.FindObjectsOfType<RankingItem>().Single(i => i.currentPlayer.id == finn).btnPresident.gameObject);
        Program.Wait(1);
        Assert.False(api.player.club_member);
        Assert.Null(Open());
        Assert.True(api.can_found_club);
    }

    [Fact]
    public void WhenTheChallengeAndTheHourEndTheWinnersGetTheirRewardsAndTheResults()
    {
        TestGame.Start();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        api.AcceptClubInvitation(1, m => { });
        Program.Wait(1);
        GameService.GameServer server = GameService.GameServer.GetInstance();
        System.DateTime now = System.DateTime.UtcNow + server.Later; // the week's catches crown the king: the catch and the end share a week
        // The catch and the end must share a week, because the week's catches crown the king. When
        // the clock is late on Sunday, it moves 70 minutes into Monday first.
        if (now.DayOfWeek == System.DayOfWeek.Sunday && now.AddMinutes(70).DayOfWeek == System.DayOfWeek.Monday) server.Later += System.TimeSpan.FromMinutes(70);
        Land();
        Program.Wait(2);
        TestGame.CloseWindows();
        int cash = api.player.wallet.soft_currency;
        // Moving the clock 61 minutes ends the challenge and the hour. The wallet refresh then
        // brings in the reward window and at least 250 more cash.
        server.Later += System.TimeSpan.FromMinutes(61);
        api.UpdateWalletAfterClaim();
        Program.Wait(2);
        Assert.Equal("Pike Masters won the challenge", Label("SpeedFishingKotSController/lblKots"));
        Assert.Equal("KOTS_REWARD(Clone)", Open());
        Assert.True(api.player.wallet.soft_currency >= cash + 250);
        Assert.Empty(Scene.Errors);
    }
}
