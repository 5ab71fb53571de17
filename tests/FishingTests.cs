using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// Fishing in the location scene: enter a spot, cast, bite and strike, fight, land or lose the fish,
/// gear in danger and broken, gadgets and the HUD equipment, played with the HUD action button as the example does.
public class FishingTests
{
    const string Action = "UIController(Clone)/ActionButton";
    static GameController Game { get { return GameController.GetInstance(); } }
    static string Open() { return TestGame.Open(); }

    /// Runs frames until the condition holds or the time is up; answers whether it held.
    static bool WaitFor(Func<bool> done, float seconds)
    {
        for (float t = 0; t < seconds; t += 0.1f) { if (done()) return true; Program.Wait(0.1f); }
        return done();
    }

    static void StartAndCast(int seed)
    {
        // Seeded before the start, which places the fish, so a round plays the same each time.
        UnityEngine.Random.InitState(seed);
        TestGame.Start();
        Cast();
    }

    static void Cast()
    {
        // The view, which looks at the water 10 m ahead, is dragged up to the fish areas further out.
        TestGame.Do("drag", "640", "360", "640", "160");
        Assert.StartsWith("clicked", TestGame.Do("click", Action));
        Assert.Equal(GameController.State.Casting, Game.state);
        Assert.True(WaitFor(() => Game.state == GameController.State.Attracting, 10));
    }

    /// Holds the button while the tension is below the line, releases it above.
    static void Fight(float holdBelow, float seconds)
    {
        bool held = false;
        WaitFor(() =>
        {
            if (Game.state != GameController.State.ReelIn || Open() != null) return true;
            bool want = Game.tension < holdBelow;
            if (want != held) { held = want; TestGame.Do(held ? "press" : "release", Action); }
            return false;
        }, seconds);
        if (held) TestGame.Do("release", Action);
    }

    static void StrikeWhenPrompted()
    {
        Assert.True(WaitFor(() => Game.CanStrike(), 120));
        TestGame.Do("click", Action);
    }

    [Fact]
    public void TheSpotIsEnteredWithItsGearAndFishAndACastLandsInAttracting()
    {
        UnityEngine.Random.InitState(2);
        TestGame.Start();
        // Before the drag the cursor holds where the game starts it, 10 m down the spot's view.
        Assert.InRange(Vector3.Distance(Game.castingCursor.transform.position, Game.CurrentSpotTransform.position), 9.5f, 10.5f);
        Cast();
        Assert.Equal("Spot_1", Game.CurrentSpotTransform.name);
        foreach (ItemType.Type t in new[] { ItemType.Type.ROD, ItemType.Type.LINE, ItemType.Type.HOOK, ItemType.Type.BAIT })
            Assert.Contains(FishingClubInterface.GetInstance().equipped_items, i => i.item_type.type == t);
        Assert.Equal(7, UnityEngine.Object.FindObjectsOfType<FishController>().Length);
        Assert.Equal("20", GameObject.Find("UIController(Clone)/ItemPanel/Slot3/pieces/text").GetComponent<UILabel>().text);
        // The hook lies out at the cursor's distance and the line follows it.
        Assert.InRange(Game.lineController.currentLength, 30f, 41f);
        // A slot flashes for 3 s when its item changes, not for ever.
        Assert.Equal(1f, GameObject.Find("UIController(Clone)/ItemPanel/Slot0").GetComponent<ItemSlot>().item.alpha);
        Assert.Equal("Jetty", GameObject.Find("UIController(Clone)/Sign/title").GetComponent<UILabel>().text);
        // While waiting for a bite the button does nothing.
        Assert.False(Game.CanStrike());
        TestGame.Do("click", Action);
        Assert.Equal(GameController.State.Attracting, Game.state);
        // Fish of a kind and rarity that the asset config lacks are left out; the others load and spawn.
        FishAreaManager areas = MonoSingleton<FishAreaManager>.GetInstance();
        Fish[] fish = UnityEngine.Object.FindObjectsOfType<FishController>().Select(f => f.fish).ToArray();
        FishType odd = fish[0].fish_type;
        odd.FromJsonWithTemplate(new System.Collections.Hashtable { { "rarity", "RARE" } }, new System.Collections.Hashtable { { "name", odd.name } });
        areas.RemoveOldFish(null);
        areas.StartCoroutine(areas.LoadFishPrefabs(fish));
        Program.Wait(1);
        areas.CreateNewFish(fish);
        Assert.Equal(fish.Count(f => f.fish_type != odd), UnityEngine.Object.FindObjectsOfType<FishController>().Length);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void AStruckFishIsReeledInLandedReportedAndShownThenContinueStartsTheNextRound()
    {
        StartAndCast(2);
        var api = FishingClubInterface.GetInstance();
        int xp = api.player.experience.xp;
        StrikeWhenPrompted();
        Assert.Equal(GameController.State.ReelIn, Game.state);
        // Reeled in to 10 m and let go, the line goes slack: it sags between rod and hook and ends at the hook, not above it.
        Assert.True(WaitFor(() => { TestGame.Do(Game.tension < 0.75f && Game.lineController.currentLength > 10 ? "press" : "release", Action); return Game.tension < 0.1f; }, 60));
        Vector3[] v = Game.lineController.GetComponent<MeshFilter>().mesh.vertices;
        Vector3 end = Game.lineController.transform.TransformPoint((v[v.Length - 1] + v[v.Length - 2]) / 2);
        Assert.InRange(end.y - UnityEngine.Object.FindObjectOfType<BillboardHook>().transform.position.y, -0.0005f, 0.0005f);
        float rod = Game.currentRod.condition.durability_left, line = Game.currentLine.condition.durability_left;
        Fight(0.75f, 90);
        Assert.True(Game.currentRod.condition.durability_left < rod && Game.currentLine.condition.durability_left < line);
        Assert.True(WaitFor(() => Open() == "FISH_CAUGHT(Clone)", 15));
        Program.Wait(2);
        string shown = Program.Show();
        Assert.Contains("FISH_CAUGHT(Clone)/fish: " + api.lastCatch.fish.fish_type.name, shown);
        Assert.Contains("FISH_CAUGHT(Clone)/xp: +" + api.lastCatchResult.xp.boosted_value + "XP", shown);
        // The player comes back with the answer, the catch's XP added (and any quest reward).
        Assert.True(api.player.experience.xp >= xp + api.lastCatchResult.xp.boosted_value);
        Assert.Equal("19", GameObject.Find("UIController(Clone)/ItemPanel/Slot3/pieces/text").GetComponent<UILabel>().text);
        // With the video setting on (as it starts), the catch offers its video, whose share opens the replay's sharing.
        Assert.True(WaitFor(() => Program.Find("FISH_CAUGHT(Clone)/btnShareVideo")?.GetComponent<UIButton>().isEnabled == true, 5));
        TestGame.Do("click", "FISH_CAUGHT(Clone)/btnShareVideo");
        Assert.Contains(AnalyticsSink.events, e => e.name == "ShareVideo");
        TestGame.Do("click", "FISH_CAUGHT(Clone)/btnContinue");
        Program.Wait(1);
        while (Open() != null) { UIController.GetInstance().HideModal(); Program.Wait(1); }
        Assert.True(WaitFor(() => Game.state == GameController.State.Targeting, 10));
        Assert.Empty(Scene.Errors);
    }

    static string Notification() { return GameObject.Find("UIController(Clone)/TextNotification/label").GetComponent<UILabel>().text; }
    static string Bait() { return GameObject.Find("UIController(Clone)/ItemPanel/Slot3/pieces/text").GetComponent<UILabel>().text; }

    [Fact]
    public void AFishNotStruckEscapesAndTheBaitUseReachesTheServerWhileAnEmptyHookReeledBackCostsNothing()
    {
        StartAndCast(2);
        Assert.True(WaitFor(() => Game.CanStrike(), 120));
        Assert.Equal("notification_pull", Notification());
        Assert.True(WaitFor(() => Game.state == GameController.State.Escape, 30));
        Assert.Equal("notification_fishGotAway", Notification());
        Assert.True(WaitFor(() => Game.state == GameController.State.Targeting, 10));
        Assert.Equal("19", Bait());
        Assert.Equal(19, FishingClubInterface.GetInstance().equipped_items.First(i => i.item_type.type == ItemType.Type.BAIT).condition.uses_left);

        TestGame.Do("click", Action);
        Assert.True(WaitFor(() => Game.state == GameController.State.Attracting, 10));
        TestGame.Do("press", Action);
        Assert.True(WaitFor(() => Game.state == GameController.State.NoCatch, 60));
        TestGame.Do("release", Action);
        Assert.True(WaitFor(() => Game.state == GameController.State.Targeting, 10));
        Assert.Null(Open());
        Assert.Equal("19", Bait());
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void AWornLineOpensDangerAndWithoutARepairItSnapsGearBrokenWantsMoreMoneyAndMissingOutLeavesTheRoundWaitingForALine()
    {
        TestGame.Start();
        // Three rods leave 50 of the 500, less than a new line's 80.
        for (int i = 0; i < 3; i++) Buy(ShopTabType.Rod, "Reed Rod");
        Cast();
        Game.currentLine.Wear(0.93f);
        StrikeWhenPrompted();
        Fight(2f, 60);
        Assert.Equal("DANGER(Clone)", Open());
        Assert.True(Game.paused);
        string shown = Program.Show();
        Assert.Contains("DANGER(Clone)/breakMessage: aboutToBreakLine", shown);
        TestGame.Do("click", "DANGER(Clone)/cbNoThanks");
        Assert.True(WaitFor(() => Game.state == GameController.State.ItemsBroke, 3));
        // The line is reported with what little is left; the server destroys it and offers another.
        Assert.True(WaitFor(() => Open() == "GEAR_BROKEN(Clone)", 25));
        Assert.Contains("GEAR_BROKEN(Clone)/gearBroken: yourLineBroke", Program.Show());
        TestGame.Do("click", "GEAR_BROKEN(Clone)/getOffer");
        Program.Wait(1);
        Assert.Equal("OUT_OF_MONEY(Clone)", Open());
        UIController.GetInstance().HideModal();
        Program.Wait(1);
        TestGame.Do("click", "GEAR_BROKEN(Clone)/missOut");
        Program.Wait(3);
        Assert.Null(Open());
        Assert.Equal(GameController.State.EquipmentMissing, Game.state);
        Assert.Equal("equipMissing_line", Notification());
        // The emptied line slot shows its watermark again.
        Assert.NotNull(Program.Find("UIController(Clone)/ItemPanel/Slot1/watermark_line"));
        Assert.Equal(50, Soft());
        Assert.Empty(Scene.Errors);
    }

    static FishingClubInterface Api { get { return FishingClubInterface.GetInstance(); } }
    static Item Equipped(ItemType.GadgetType g) { return Api.equipped_items.FirstOrDefault(i => i.item_type.type == ItemType.Type.GADGET && i.item_type.gadget_type == g); }
    static int Soft() { return Api.player.wallet.soft_currency; }

    [Fact]
    public void AWornOutRodBreaksTheLossIsReportedAndGearBrokenSellsTheReplacementForTheNextRound()
    {
        StartAndCast(2);
        Game.currentRod.Wear(0.93f);
        StrikeWhenPrompted();
        Fight(2f, 60);
        Assert.Equal("DANGER(Clone)", Open());
        Assert.Contains("DANGER(Clone)/breakMessage: aboutToBreakRod", Program.Show());
        TestGame.Do("click", "DANGER(Clone)/cbNoThanks");
        Assert.True(WaitFor(() => Game.state == GameController.State.ItemsBroke, 3));
        // LostFish reports the rod with what little is left; the server destroys it and offers another.
        Assert.True(WaitFor(() => Open() == "GEAR_BROKEN(Clone)", 20));
        Assert.DoesNotContain(Api.equipped_items, i => i.item_type.type == ItemType.Type.ROD);
        Assert.True(WaitFor(() => Game.state == GameController.State.EquipmentMissing, 5));
        string shown = Program.Show();
        Assert.Contains("GEAR_BROKEN(Clone)/gearBroken: yourRodBroke", shown);
        Assert.Contains("GEAR_BROKEN(Clone)/priceTag/text: 150", shown);
        TestGame.Do("click", "GEAR_BROKEN(Clone)/getOffer");
        Program.Wait(1);
        Assert.Equal(350, Soft());
        TestGame.Do("click", "GEAR_BROKEN(Clone)/btnClose");
        Assert.True(WaitFor(() => Game.state == GameController.State.Targeting, 10));
        Assert.Null(Open());
        Assert.Equal(1f, Game.currentRod.condition.durability_left);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void DangerRepairsTheLineWithTheOwnedKitWhichIsUsedUpAndReportedWithTheCatch()
    {
        StartAndCast(2);
        // Once the promo is had, DANGER offers an owned kit instead of the promo.
        Api.ShopBuyOffer(Game.currentSpot, Api.promo_offers.First(o => o.name == "Rod Kit Promo"), false, w => { });
        Game.currentLine.Wear(0.93f);
        StrikeWhenPrompted();
        Fight(2f, 60);
        Assert.Equal("DANGER(Clone)", Open());
        DangerController danger = UnityEngine.Object.FindObjectOfType<DangerController>();
        Assert.True(WaitFor(() => danger.panelRepair.activeSelf, 3));
        Assert.Equal("1 USES LEFT", danger.usesLeft.text);
        Assert.False(danger.panelBuy.activeSelf);
        TestGame.Do("click", "DANGER(Clone)/panelRepair/cbRepair");
        Assert.True(WaitFor(() => Open() == null, 3));
        Assert.False(Game.paused);
        Item kit = Equipped(ItemType.GadgetType.LINEREPAIRKIT);
        Assert.NotNull(kit);
        // The next second the kit mends the line by its 50 % and the fight goes on.
        Assert.True(WaitFor(() => Game.currentLine.condition.durability_left > 0.4f, 3));
        Assert.Equal(0, kit.condition.uses_left);
        Fight(0.75f, 90);
        Assert.True(WaitFor(() => Open() == "FISH_CAUGHT(Clone)", 15));
        Assert.Null(Equipped(ItemType.GadgetType.LINEREPAIRKIT));
        Assert.DoesNotContain(Api.inventory ?? new Item[0], i => i.item_type.gadget_type == ItemType.GadgetType.LINEREPAIRKIT);
        Assert.Equal(Game.currentLine.condition.durability_left, Api.equipped_items.First(i => i.item_type.type == ItemType.Type.LINE).condition.durability_left);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void DangerSellsARodKitWhichIsEquippedAndMendsTheRod()
    {
        StartAndCast(2);
        Game.currentRod.Wear(0.93f);
        StrikeWhenPrompted();
        Fight(2f, 60);
        DangerController danger = UnityEngine.Object.FindObjectOfType<DangerController>();
        Assert.True(WaitFor(() => danger.panelBuy.activeSelf, 3));
        Assert.Equal("180", danger.price.text);
        Assert.Null(Program.Find("DANGER(Clone)/panelRepair/cbRepair"));
        TestGame.Do("click", "DANGER(Clone)/panelBuy/cbBuy");
        Assert.True(WaitFor(() => Open() == null, 3));
        Assert.Equal(320, Soft());
        Assert.True(WaitFor(() => Game.currentRod.condition.durability_left > 0.4f, 3));
        Assert.Equal(0, Equipped(ItemType.GadgetType.RODREPAIRKIT).condition.uses_left);
        Assert.Equal(GameController.State.ReelIn, Game.state);
        Assert.Empty(Scene.Errors);
    }

    /// Buys a shop offer of the spot, equipped, as the shop's "buy and equip" does.
    static void Buy(ShopTabType tab, string name)
    {
        Offer offer = null;
        Api.Shop(Game.currentSpot, tab, offers => offer = offers.First(o => o.name == name));
        Program.Wait(0.2f);
        Api.ShopBuyOffer(Game.currentSpot, offer, true, w => { });
        Program.Wait(0.2f);
    }

    static string Slot(int n) { return GameObject.Find("UIController(Clone)/ItemPanel/Slot" + n + "/pieces/text").GetComponent<UILabel>().text; }

    [Fact]
    public void TheReelAndXpBoostersShowOnTheHudTheReelBoosterIsUsedAtTheHookAndTheXpBoosterAtTheCatchBothReportedAndTheXpBoosted()
    {
        UnityEngine.Random.InitState(2);
        TestGame.Start();
        Buy(ShopTabType.Gadget, "Reel Booster");
        Buy(ShopTabType.Gadget, "XP Booster");
        Cast();
        StrikeWhenPrompted();
        Assert.Equal(0.5f, Game.reelSpeedBoost);
        Assert.Equal(4, Equipped(ItemType.GadgetType.REELBOOSTER).condition.uses_left);
        Assert.Equal(5, Equipped(ItemType.GadgetType.XPBOOSTER).condition.uses_left);
        Fight(0.75f, 90);
        Assert.True(WaitFor(() => Open() == "FISH_CAUGHT(Clone)", 15));
        Assert.Equal(50, Api.lastCatchResult.xp.boost_percent);
        // The server's copies come back with a use less each.
        Assert.Equal(4, Equipped(ItemType.GadgetType.REELBOOSTER).condition.uses_left);
        Assert.Equal(4, Equipped(ItemType.GadgetType.XPBOOSTER).condition.uses_left);
        // Both sit in the grid of permanent gadgets with their uses, which is built anew only on a change.
        GameObject xp = GameObject.Find("UIController(Clone)/ItemPanel/gadgetGrid/1_pg");
        Assert.Equal("4", GameObject.Find("UIController(Clone)/ItemPanel/gadgetGrid/1_pg/count").GetComponent<UILabel>().text);
        Program.Wait(0.1f);
        Assert.False(xp == null);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void TheHudShowsTheGearAndGadgetsASlotClickOpensTheGearBoxOrStartsTheRadarWhoseBlipsShowAndTheCashBoosterCountsItsUseAndRaisesTheSale()
    {
        UnityEngine.Random.InitState(2);
        TestGame.Start();
        Buy(ShopTabType.Gadget, "Cash Booster");
        Buy(ShopTabType.Gadget, "Fish Radar");
        Buy(ShopTabType.Gadget, "Line Repair Kit");
        Program.Wait(1);
        // A kit sits in the grid of permanent gadgets with its uses.
        Assert.Equal("1", GameObject.Find("UIController(Clone)/ItemPanel/gadgetGrid/0_pg/count").GetComponent<UILabel>().text);
        Assert.Equal("30", Slot(2));
        Assert.Equal("3", Slot(4));
        Assert.Equal("00:10abbrHour", Slot(5));
        TestGame.Do("click", "UIController(Clone)/ItemPanel/Slot0");
        Assert.Equal("SHOP_INVENTORY(Clone)", Open());
        UIController.GetInstance().HideModal();
        Program.Wait(1);
        TestGame.Do("click", "UIController(Clone)/ItemPanel/Slot5");
        Assert.True(Game.IsUsingRadar);
        Assert.Equal("notification_fishRadar", Notification());
        Program.Wait(3);
        Assert.True(Equipped(ItemType.GadgetType.FISHRADAR).condition.active);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "RadarBlip(Clone)");
        // The cash booster counts a use at the catch, on the HUD and on the server.
        Cast();
        StrikeWhenPrompted();
        Fight(0.75f, 90);
        Assert.True(WaitFor(() => Open() == "FISH_CAUGHT(Clone)", 15));
        Assert.Equal("2", Slot(4));
        Assert.Equal(2, Equipped(ItemType.GadgetType.SCBOOSTER).condition.uses_left);
        // The market hands in no booster; the catch landed with it sells for its 25 % more.
        BoostedValue revenue = null;
        Api.SellAllFish(Game.currentSpot, new System.Collections.ArrayList(), v => revenue = v);
        Program.Wait(1);
        Assert.Equal(25, revenue.boost_percent);
        Assert.Equal(revenue.value * 125 / 100, revenue.boosted_value);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void AtThePierAFishTooHeavyForTheHookSlipsOffTheRoundIsCancelledAndABoatTicketSailsToTheMapsTargetAndBackWhenItsTimeIsUp()
    {
        // The returning player (level 3) at the pier, where tickets are sold.
        TestGame.Start(newPlayer: false);
        foreach (string b in new[] { "btnClaim", "NEWS(Clone)/btnClose", "btnStart", "btnMap", "btnBack", "location2/MapNeedle(Clone)", "location2/MapNeedle(Clone)", "spot7/MapNeedle(Clone)", "spot7/MapNeedle(Clone)" })
        { TestGame.Do("click", b); Program.Wait(b == "btnStart" || b.StartsWith("spot7") ? 5 : 2); }
        Assert.Equal("Spot_7", Game.CurrentSpotTransform.name);
        // A fish of the pier, too heavy for the small hook, slips off the strike.
        Cast();
        Assert.True(WaitFor(() => Game.CanStrike(), 120));
        FishController fish = Game.GetNibblingFish();
        Assert.True(fish.fish.weight > Game.currentHook.item_type.max_fish_weight);
        TestGame.Do("click", Action);
        Assert.Equal("notification_fishTooHeavy", Notification());
        Assert.Equal(GameController.State.Attracting, Game.state);
        Assert.Null(Game.GetNibblingFish());
        Assert.Equal(int.MaxValue, fish.ticksBeforeNextAttraction);
        // The HUD's cancel button ends the round.
        TestGame.Do("click", "btnCancelRound");
        Assert.True(WaitFor(() => Game.state == GameController.State.Targeting, 10));
        Buy(ShopTabType.Gadget, "Boat Ticket");
        Assert.Equal("00:15abbrHour", Slot(4));
        TestGame.Do("click", "UIController(Clone)/ItemPanel/Slot4");
        Assert.Equal(GameController.State.BoatTargeting, Game.state);
        Assert.Equal(UILauncher.State.NAUTIC_MAP, UIController.GetInstance().GetState());
        TestGame.Do("click", "btnCancelNauticMap");
        Assert.Equal(GameController.State.Targeting, Game.state);
        Assert.Null(GameObject.Find("UIController(Clone)/NauticalKotsInfo"));
        TestGame.Do("click", "UIController(Clone)/ItemPanel/Slot4");
        Program.Wait(0.5f);
        TestGame.Do("click", Action);
        Assert.Equal(GameController.State.BoatCastOff, Game.state);
        Assert.True(WaitFor(() => Game.state == GameController.State.Targeting, 15));
        Assert.Equal("Spot_12", Game.CurrentSpotTransform.name);
        Assert.True(Game.IsOnBoatTrip);
        Assert.True(Equipped(ItemType.GadgetType.BOATHIRE).condition.active);
        // The ticket's time runs down on the HUD; when it is up the boat goes back by itself.
        for (int i = 0; i < 60; i++) Scene.RunFrame(1f);
        Assert.Equal("00:13abbrHour", Slot(4));
        for (int i = 0; i < 900 && Game.CurrentSpotTransform.name == "Spot_12"; i++) Scene.RunFrame(1f);
        Program.Wait(2);
        Assert.Contains("MESSAGEBOX(Clone)/text: boatTicketExpired", Program.Show());
        TestGame.Do("click", "MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Assert.True(WaitFor(() => Game.state == GameController.State.Targeting && Game.CurrentSpotTransform.name == "Spot_7", 10));
        Assert.False(Game.IsOnBoatTrip);
        Assert.Empty(Scene.Errors);
    }
}
