/*
 * Plays the market, map, quest, daily-prize and news screens through the game's own UI. It reads
 * labels and button states by scene path, and reads money from the player's wallet on
 * FishingClubInterface. Tests start either a fresh game or a returning player, click UI paths with
 * TestGame.Do, and wait fixed numbers of seconds for windows and server answers. Ask turns a
 * callback-style server call into a value by running frames until the callback fires. LandAllFish
 * uses Ask to land catches directly, and CloseEventWindows then dismisses the modal windows those
 * catches raise, so the HUD buttons can be clicked. DealPicker is tested alone, with catches and
 * deals built from hashtables.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

/// The fish market, the map, quests, the daily prize and news.
public class MarketMapQuestTests
{
    /// <summary>
    /// Read on every use, so it always returns whatever GetInstance currently gives.
    /// </summary>
    static FishingClubInterface Api { get { return FishingClubInterface.GetInstance(); } }
    /// <summary>
    /// Name of the window now open, or null when none is open; tests compare it with clone names.
    /// </summary>
    static string Open() { return TestGame.Open(); }
    static string Text(string path) { return Program.Find(path).GetComponent<UILabel>().text; }
    static bool Enabled(string path) { return Program.Find(path).GetComponent<UIButton>().isEnabled; }
    static int Cash { get { return Api.player.wallet.soft_currency; } }

    /// <summary>
    /// Waits at most 300 steps of 0.1 s, about 30 s, then fails if the callback never came. If the
    /// callback already ran inside call, the loop does not wait at all.
    /// </summary>
    static T Ask<T>(Action<Action<T>> call)
    {
        bool done = false;
        T result = default(T);
        call(r => { result = r; done = true; });
        for (int i = 0; i < 300 && !done; i++) Program.Wait(0.1f);
        Assert.True(done);
        return result;
    }

    /// The returning player past the prize and the news, in the game at spot 1.
    static void StartReturning()
    {
        // A returning player first sees the daily prize and then the news, so these clicks dismiss
        // them in that order before starting at the spot.
        TestGame.Start(newPlayer: false);
        TestGame.Do("click", "btnClaim");
        Program.Wait(2);
        TestGame.Do("click", "NEWS(Clone)/btnClose");
        Program.Wait(1);
        TestGame.Do("click", "btnStart");
        // Eight seconds for the game to come up before later steps click HUD buttons.
        Program.Wait(8);
    }

    /// Lands every fish that swims at the current spot now, through the game's own server calls.
    static void LandAllFish()
    {
        Spot spot = ConfigController.GetInstance().CurrentSpot;
        // Only fish marked spawned are landed. Each catch waits for its answer before the next is
        // sent, so the calls never overlap.
        Fish[] fish = Ask<Fish[]>(cb => Api.Fish(0, new ArrayList { 1, 2 }, (t, f) => cb(f)));
        foreach (Fish f in fish.Where(f => f.spawned))
            Ask<Fish[]>(cb => Api.CaughtFish(spot, f, 10f, new ArrayList(), 1, (n, p) => cb(n)));
    }

    static void CloseEventWindows()
    {
        // At most ten rounds of hiding the top modal and waiting a second; it stops as soon as
        // nothing is open.
        for (int i = 0; i < 10 && Open() != null; i++) { UIController.GetInstance().HideModal(); Program.Wait(1); }
    }

    [Fact]
    public void TheMarketClosesADealWithThePickedCatchesAndSellsTheRestAfterConfirming()
    {
        TestGame.Start();
        LandAllFish();
        Program.Wait(1);
        CloseEventWindows();
        TestGame.Do("click", "btnMarket");
        Program.Wait(2);
        Assert.Equal("FISHMARKET(Clone)", Open());
        // The label must show the unsold total formatted with group separators in the game's
        // culture.
        Assert.Equal(Api.total_sc_value_of_unsold_fish.ToString("N0", ConfigController.GetInstance().cultureInfo), Text("FISHMARKET(Clone)/totalValue"));
        Assert.True(Enabled("btnSellAllFish"));
        // The first deal the server marks closable; the make-deal button should pay its boosted
        // value.
        Deal deal = Api.deals.First(d => d.can_close);
        Assert.True(Enabled("btnMakeDeal"));
        int cash = Cash;
        TestGame.Do("click", "btnMakeDeal");
        Program.Wait(2);
        // Closing the deal pays the boosted value, not the base value, and removes the deal from
        // the list.
        Assert.Equal(cash + deal.sc.boosted_value, Cash);
        Assert.DoesNotContain(Api.deals, d => d.id == deal.id);

        cash = Cash;
        // Read after the deal, so it leaves out the fish the deal took.
        int rest = Api.total_sc_value_of_unsold_fish;
        Assert.True(rest > 0);
        TestGame.Do("click", "btnSellAllFish");
        Program.Wait(1);
        Assert.Equal("MESSAGEBOX(Clone)", Open());
        // Button_0 confirms the sale; nothing is sold before this click.
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Program.Wait(2);
        Assert.Equal(cash + rest, Cash);
        // With everything sold, the total reads "0" and sell-all turns off.
        Assert.Equal("0", Text("FISHMARKET(Clone)/totalValue"));
        Assert.False(Enabled("btnSellAllFish"));
        TestGame.Do("click", "FISHMARKET(Clone)/btnClose");
        Program.Wait(1);
        Assert.Null(Open());
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void DealPickerTakesTheLightestCatchThatCoversWhatIsMissingElseTheHeaviest()
    {
        // Each catch's id equals its weight, so the weights in a result identify which catches
        // were picked.
        SellableCatch C(string t, int w) { var h = new Hashtable { ["id"] = w, ["fish_type"] = t, ["weight"] = w }; var c = new SellableCatch(); c.FromJson(h); return c; }
        Deal D(params object[] req)
        {
            var reqs = new ArrayList();
            // Requirements come as pairs of fish type and needed weight, and each starts with
            // nothing held and unmet.
            for (int i = 0; i < req.Length; i += 2) reqs.Add(new Hashtable { ["fish_type"] = req[i], ["needs"] = req[i + 1], ["has"] = 0, ["met"] = false });
            var d = new Deal(); d.FromJson(new Hashtable { ["id"] = 1, ["sc"] = new Hashtable { ["value"] = 0, ["boost_percent"] = 0, ["boosted_value"] = 0 }, ["requirements"] = reqs, ["can_close"] = true }); return d;
        }
        SellableCatch[] catches = { C("roach", 300), C("roach", 700), C("roach", 900), C("perch", 400), C("perch", 1600) };
        var picker = new DealPicker();
        // Roach needs 600: the 300 is too small and the 900 is heavier than needed, so only the
        // 700 is picked.
        Assert.Equal(new[] { 700 }, picker.PickCatchesForDeal(catches, D("roach", 600)).Cast<SellableCatch>().Select(c => c.weight));
        // Roach needs 1100: no single roach covers it, so the heaviest, 900, goes first and leaves
        // 200 missing, which the lightest, 300, covers.
        Assert.Equal(new[] { 900, 300 }, picker.PickCatchesForDeal(catches, D("roach", 1100)).Cast<SellableCatch>().Select(c => c.weight));
        // Each requirement is filled on its own: roach 400 takes the 700, since 300 is too little,
        // and perch 1200 takes the 1600. The results follow the order of the requirements.
        Assert.Equal(new[] { 700, 1600 }, picker.PickCatchesForDeal(catches, D("roach", 400, "perch", 1200)).Cast<SellableCatch>().Select(c => c.weight));
        // All the roach together weigh 1900, short of 2000, so nothing is picked; the eel has no
        // catches at all.
        Assert.Null(picker.PickCatchesForDeal(catches, D("roach", 2000)));
        Assert.Null(picker.PickCatchesForDeal(catches, D("eel", 1)));
    }

    [Fact]
    public void TheMapShowsNeedlesAndCardsUnlocksASpotAfterConfirmingAndEntersIt()
    {
        TestGame.Start();
        TestGame.Do("click", "btnMap");
        Program.Wait(3);
        Assert.Equal(UILauncher.State.MAP, UIController.GetInstance().GetState());
        Assert.Equal("Jetty", Text("Location1/spot1/MapNeedle(Clone)/kotsInfo/label"));
        Assert.Equal("Pike Masters", Text("MapTable/Leaderboard/club1/_name"));

        TestGame.Do("click", "spot2/MapNeedle(Clone)");
        Program.Wait(1);
        Assert.Equal("Reed Bay", Text("Location1/info/paperLocked/locationName"));
        int cash = Cash;
        // Cleared so the check below sees only the events from the unlock.
        AnalyticsSink.events.Clear();
        Assert.StartsWith("clicked", TestGame.Do("click", "Location1/info/paperLocked/unlock"));
        Program.Wait(1);
        Assert.Equal("MESSAGEBOX(Clone)", Open());
        // Button_1 confirms here, and the unlock costs 400, the price the server lists for spot 2.
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_1");
        Program.Wait(2);
        Assert.Equal(cash - 400, Cash);
        Assert.True(Api.GetSpot(2).can_enter);
        // The event name joins the sink, the currency, the purchase kind and the spot id.
        Assert.Contains(AnalyticsSink.events, e => e.name == "Sink:CASH:purchase_unlock:spot_2");
        Assert.Equal("Reed Bay", Text("Location1/paperUnlocked/locationName"));

        TestGame.Do("click", "Location1/paperUnlocked/enter");
        Program.Wait(5);
        Assert.Equal(UILauncher.State.GAME, UIController.GetInstance().GetState());
        Assert.Equal("Spot_2", GameController.GetInstance().CurrentSpotTransform.name);

        // On the world map the player's lake rings orange and the river is locked; at level 3 it opens.
        void WorldMap() { TestGame.Do("click", "btnMap"); Program.Wait(3); TestGame.Do("click", "btnBack"); Program.Wait(2); }
        // Each needle is clicked twice: the first click shows the card and the second enters.
        void Enter(string needle, float seconds) { TestGame.Do("click", needle); TestGame.Do("click", needle); Program.Wait(seconds); }
        WorldMap();
        // The orange ring, (233, 131, 56), marks the location the player is at.
        Assert.Equal(new Color32(233, 131, 56, 255), (Color32)Program.Find("location1/MapNeedle(Clone)/ring").GetComponent<UISprite>().color);
        Enter("location1/MapNeedle(Clone)", 3);
        Enter("spot2/MapNeedle(Clone)", 5);
        // Lands fish and closes the windows that follow, up to 30 times, until the player reaches
        // level 3.
        for (int i = 0; i < 30 && Api.player.experience.level < 3; i++) { TestGame.Land(); TestGame.CloseWindows(); }
        WorldMap();
        Enter("location2/MapNeedle(Clone)", 3);
        // Entering the second location's needle switches the map to location id 2.
        Assert.Equal(2, MapTable.GetInstance().GetCurrentMap().locationId);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void UnlockingASpotThePlayerCannotAffordOpensOutOfMoney()
    {
        TestGame.Start();
        Offer rod = Ask<Offer[]>(cb => Api.Shop(Api.GetSpot(1), ShopTabType.Rod, cb)).First(o => o.name == "Reed Rod");
        Ask<Wallet>(cb => Api.ShopBuyOffer(Api.GetSpot(1), rod, false, cb));
        // After the rod, the wallet can no longer cover the 400 unlock.
        Assert.True(Cash < 400);
        TestGame.Do("click", "btnMap");
        Program.Wait(3);
        TestGame.Do("click", "spot2/MapNeedle(Clone)");
        TestGame.Do("click", "Location1/info/paperLocked/unlock");
        Program.Wait(1);
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_1");
        Program.Wait(1);
        // Confirming without enough money opens the out-of-money window, and the spot stays
        // locked.
        Assert.Equal("OUT_OF_MONEY(Clone)", Open());
        Assert.False(Api.GetSpot(2).can_enter);
    }

    [Fact]
    public void AnotherLocationsSpotLoadsThatLocationsSceneAndResumesThere()
    {
        StartReturning();
        TestGame.Do("click", "btnMap");
        Program.Wait(3);
        TestGame.Do("click", "btnBack");
        Program.Wait(2);
        TestGame.Do("click", "location2/MapNeedle(Clone)");
        // The first click shows this location's card but does not enter it.
        Assert.Equal("Stone River", Text("WorldMap/paperUnlocked/locationName"));
        TestGame.Do("click", "location2/MapNeedle(Clone)");
        Program.Wait(3);
        Assert.Equal(2, MapTable.GetInstance().GetCurrentMap().locationId);
        TestGame.Do("click", "spot7/MapNeedle(Clone)");
        TestGame.Do("click", "spot7/MapNeedle(Clone)");
        // Ten seconds, since another location's scene has to load.
        Program.Wait(10);
        Assert.Equal(2, ConfigController.GetInstance().CurrentLocation.id);
        Assert.Equal("Spot_7", GameController.GetInstance().CurrentSpotTransform.name);
        Assert.Equal(UILauncher.State.GAME, UIController.GetInstance().GetState());
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void TheSpotsQuestsPageAndAQuestIsSkippedByBuyingIt()
    {
        StartReturning();
        TestGame.Do("click", "btnQuests");
        Program.Wait(2);
        Assert.Equal("QUESTS(Clone)", Open());
        Assert.Equal("First Bite", Text("QUESTS(Clone)/questName"));
        // The index label joins the localization key with the quest's position and the count.
        Assert.Equal("quest_UC 1/2", Text("QUESTS(Clone)/questIndex"));
        Assert.False(Enabled("QUESTS(Clone)/navigation/btnNavigateLeft"));
        // The first quest has no skip button.
        Assert.Null(Program.Find("QUESTS(Clone)/btnSkip"));
        TestGame.Do("click", "QUESTS(Clone)/navigation/btnNavigateRight");
        Program.Wait(1);
        Assert.Equal("Roach Season", Text("QUESTS(Clone)/questName"));
        Assert.Equal("quest_UC 2/2", Text("QUESTS(Clone)/questIndex"));
        Assert.False(Enabled("QUESTS(Clone)/navigation/btnNavigateRight"));

        int cash = Cash;
        TestGame.Do("click", "QUESTS(Clone)/btnSkip");
        Program.Wait(1);
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_1");
        Program.Wait(2);
        Assert.Null(Open());
        // After the skip, cash is 300 lower and then 150 higher, a net 150 less.
        Assert.Equal(cash - 300 + 150, Cash);
        // Only quest 1 is still in the list.
        Assert.Equal(new[] { 1 }, Api.player_quests_for_list.Select(q => q.quest_id));
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ACompletedAndANewQuestShowFromTheirEventsWithTheirRewards()
    {
        TestGame.Start();
        LandAllFish();
        Program.Wait(1);
        // Hides the other windows, up to ten tries, until the quest window comes up.
        for (int i = 0; i < 10 && Open() != "QUESTS(Clone)"; i++) { UIController.GetInstance().HideModal(); Program.Wait(1); }
        Assert.Equal("First Bite", Text("QUESTS(Clone)/questName"));
        // The first reward slot shows a quantity of 100.
        Assert.Equal("100", Text("QUESTS(Clone)/rewardGrid/re0/quantity"));
        // Shared, and the snapshot closed, the window stays usable with no arrows for its one quest.
        Assert.StartsWith("clicked", TestGame.Do("click", "QUESTS(Clone)/btnShare"));
        Program.Wait(1);
        Assert.StartsWith("clicked", TestGame.Do("click", "SNAPSHOT(Clone)/btnShare"));
        Program.Wait(1);
        Assert.Equal("QUESTS(Clone)", Open());
        Assert.Null(Program.Find("btnNavigateRight"));
        Assert.StartsWith("clicked", TestGame.Do("click", "QUESTS(Clone)/btnClose"));
        Program.Wait(1);
        // Steps past the completed First Bite window until a window for another quest opens.
        for (int i = 0; i < 10 && (Open() != "QUESTS(Clone)" || Text("QUESTS(Clone)/questName") == "First Bite"); i++) { UIController.GetInstance().HideModal(); Program.Wait(1); }
        Assert.Equal("Perch Hunter", Text("QUESTS(Clone)/questName"));
        Assert.True(Program.Find("QUESTS(Clone)/newBadge").activeSelf);
        Assert.Null(Program.Find("QUESTS(Clone)/btnShare"));
        // The perch landed already finish it; closed, it leaves the running quests kept for the next start.
        for (int i = 0; i < 10 && (Open() != "QUESTS(Clone)" || Text("QUESTS(Clone)/questName") != "Big Pike"); i++) { TestGame.Do("click", Open() + "/btnClose"); Program.Wait(1); }
        // An empty string means no running quests are saved.
        Assert.Equal("", ConfigController.GetInstance().LoadString("CC_RUNNING_QUESTS", null));
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void TheDailyPrizeMarksTodayInTheFirstSlotAndClaimPaysIt()
    {
        TestGame.Start(newPlayer: false);
        Assert.Equal("DAILY_PRIZE(Clone)", Open());
        Assert.Equal("1", Text("DAILY_PRIZE(Clone)/prize0/lblDay"));
        // Only the first slot carries today's marker; the check below skips slot 0 and requires
        // that none of the rest do.
        Assert.True(Program.Find("prize0/todayMarker").activeSelf);
        Assert.Equal(new[] { "2", "3", "4", "5" }, new[] { 1, 2, 3, 4 }.Select(i => Text("DAILY_PRIZE(Clone)/prize" + i + "/lblDay")));
        Assert.False(GameObject.Find("DAILY_PRIZE(Clone)").GetComponentsInChildren<PrizeItem>().Skip(1).Any(p => p.todayMarker.activeSelf));
        int cash = Cash;
        TestGame.Do("click", "btnClaim");
        Program.Wait(1);
        // Claiming day 1 pays 100.
        Assert.Equal(cash + 100, Cash);
    }

    [Fact]
    public void NewsPagesThroughUnreadPagesAndOnlyUnreadOnesComeBack()
    {
        TestGame.Start(newPlayer: false);
        TestGame.Do("click", "btnClaim");
        Program.Wait(2);
        Assert.Equal("NEWS(Clone)", Open());
        Assert.Equal("1/2", Text("NEWS(Clone)/newsIndex"));
        Assert.False(Enabled("NEWS(Clone)/btnLeft"));
        // Showing page 1 marks NEWS_1 as 1, while NEWS_2 keeps the default of -1 until its page is
        // shown.
        Assert.Equal(1, ConfigController.GetInstance().LoadInt("NEWS_1", -1));
        Assert.Equal(-1, ConfigController.GetInstance().LoadInt("NEWS_2", -1));
        TestGame.Do("click", "NEWS(Clone)/btnRight");
        Program.Wait(1);
        Assert.Equal("2/2", Text("NEWS(Clone)/newsIndex"));
        Assert.True(Enabled("NEWS(Clone)/btnLeft"));
        Assert.False(Enabled("NEWS(Clone)/btnRight"));
        Assert.Equal(1, ConfigController.GetInstance().LoadInt("NEWS_2", -1));
        TestGame.Do("click", "NEWS(Clone)/btnLeft");
        Program.Wait(1);
        Assert.Equal("1/2", Text("NEWS(Clone)/newsIndex"));
        TestGame.Do("click", "NEWS(Clone)/btnClose");
        Program.Wait(1);
        // With both pages read, the news no longer asks to show.
        Assert.False(NewsController.GetInstance().CheckVisibility());
        Assert.Empty(Scene.Errors);
    }
}
