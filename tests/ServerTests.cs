using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

/// The server client as the game joins it: FishingClubInterface.GetInstance() after the game has signed in,
/// each call answered by the game server stand-in a frame later and parsed into the client's state.
public class ServerTests
{
    static FishingClubInterface Client()
    {
        TestGame.Start();
        return FishingClubInterface.GetInstance();
    }

    /// Sends a call and runs frames until its callback comes; the callback never runs in the sending frame.
    static T Ask<T>(Action<Action<T>> call)
    {
        bool done = false;
        T result = default(T);
        call(r => { result = r; done = true; });
        Assert.False(done);
        for (int i = 0; i < 30 && !done; i++) Program.Wait(1f / 30f);
        Assert.True(done, "no answer");
        return result;
    }

    static GameError Refused(FishingClubInterface fc, Action<Action<object>> call)
    {
        GameError error = null;
        bool answered = false;
        fc.errorListener = e => error = e;
        call(r => answered = true);
        for (int i = 0; i < 30 && error == null; i++) Program.Wait(1f / 30f);
        Assert.False(answered);
        Assert.NotNull(error);
        Assert.Same(error, fc.lastError);
        return error;
    }

    [Fact]
    public void SignInFillsThePlayerAndTheLinkedMapAndMapAnswersIt()
    {
        FishingClubInterface fc = Client();
        Assert.True(fc.IsAuthenticated());
        Assert.Equal("Angler 7", fc.player.name);
        Assert.Equal(1, fc.player.experience.level);
        Assert.Equal(500, fc.player.wallet.soft_currency);
        Assert.Equal(20, fc.player.wallet.hard_currency);

        Continent[] continents = Ask<Continent[]>(cb => fc.Map(cb));
        Assert.Same(fc.continents, continents);
        Location lake = fc.GetLocation(1);
        Assert.Equal("Mill Lake", lake.name);
        Assert.Equal(new[] { 1, 2 }, lake.spots.Select(s => s.id));
        Assert.Same(fc.GetSpot(2), lake.spots[1]);
        Spot reeds = lake.spots[1];
        Assert.False(reeds.can_enter);
        Assert.Equal(400, reeds.unlock.unlock_price.prices[0].quantity);
        Assert.False(fc.GetLocation(2).can_enter);
        Assert.Null(fc.GetSpot(99));
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ShopOffersAreBoughtFromTheWalletAndTheItemEquipped()
    {
        FishingClubInterface fc = Client();
        Spot jetty = fc.GetSpot(1);
        Offer[] hooks = Ask<Offer[]>(cb => fc.Shop(jetty, ShopTabType.Hook, cb));
        Assert.Equal(new[] { 105, 106 }, hooks.Select(o => o.id));
        Offer small = hooks[0];
        Assert.Equal(3, small.positions[0].item_type.id);
        int hooksBefore = fc.inventory.Count(i => i.item_type_id == 3);

        Wallet wallet = Ask<Wallet>(cb => fc.ShopBuyOffer(jetty, small, false, cb));
        Assert.Equal(460, wallet.soft_currency);
        Assert.Same(wallet, fc.player.wallet);
        Item bought = fc.inventory.Where(i => i.item_type_id == 3).OrderBy(i => i.id).Last();
        Assert.Equal(hooksBefore + 1, fc.inventory.Count(i => i.item_type_id == 3));
        Assert.Equal("Small Hook", bought.item_type.name);
        Assert.DoesNotContain(fc.equipped_items, i => i.id == bought.id);

        ArrayList set = new ArrayList(fc.equipped_items.Where(i => i.item_type.type != ItemType.Type.HOOK).Append(bought).ToArray());
        Item[] equipped = Ask<Item[]>(cb => fc.Equip(jetty, set, cb));
        Assert.Contains(equipped, i => i.id == bought.id);
        Assert.Single(equipped, i => i.item_type.type == ItemType.Type.HOOK);
        Assert.Same(fc.equipped_items, equipped);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ALandedFishIsACatchWithXpThatTheMarketBuysIntoTheWallet()
    {
        FishingClubInterface fc = Client();
        Spot jetty = fc.GetSpot(1);
        Item[] equipped = Ask<Item[]>(cb => fc.SpotInfo(jetty, cb));
        Assert.Equal(new[] { ItemType.Type.ROD, ItemType.Type.LINE, ItemType.Type.BAIT, ItemType.Type.HOOK }, equipped.Select(i => i.item_type.type).OrderBy(t => t));
        Assert.Equal(new[] { 1, 2 }, fc.fishAreaInfos.Select(a => a.id));

        Fish[] fish = Ask<Tuple<long, Fish[]>>(cb => fc.Fish(0, new ArrayList { 1, 2 }, (t, f) => cb(Tuple.Create(t, f)))).Item2;
        Assert.Equal(7, fish.Length);
        Assert.All(fish, f => Assert.NotNull(f.fish_type));
        Fish landed = fish.First(f => f.spawned);
        int xpBefore = fc.player.experience.xp;
        // the seed's xp and price a kilo of each fish type
        var seed = new System.Collections.Generic.Dictionary<int, int[]> { [1] = new[] { 10, 40 }, [7] = new[] { 12, 60 }, [9] = new[] { 25, 80 }, [11] = new[] { 40, 150 }, [8] = new[] { 80, 250 } };

        // the reply's events are queued before the callback runs (the interface takes them a frame later)
        GameEvent questDone = null;
        GameEvent[] questsNew = null;
        bool trophy = false;
        Fish[] next = Ask<Fish[]>(cb => fc.CaughtFish(jetty, landed, 12f, new ArrayList(), 1, (f, pages) =>
        {
            questDone = fc.findEvent(GameEvent.Type.PLAYERQUESTCOMPLETED, false);
            questsNew = fc.findEvents(GameEvent.Type.PLAYERQUESTNEW);
            trophy = fc.hasQueuedEvent(GameEvent.Type.TROPHYRECEIVED);
            cb(f);
        }));
        Assert.Equal(1, questDone.quest.quest_id);
        Assert.True(questDone.quest.completed);
        Assert.Equal(2, Assert.Single(questsNew).quest.quest_id);
        Assert.Equal(new[] { 2 }, fc.player_quests_for_list.Select(q => q.quest_id));
        Assert.True(trophy);
        Assert.Single(next);
        Assert.False(next[0].spawned);
        Assert.Equal(landed.fish_area_id, next[0].fish_area_id);
        Assert.Equal(landed.id, fc.lastCatch.fish.id);
        Assert.Same(landed.fish_type, fc.lastCatch.fish.fish_type);
        Assert.True(fc.lastCatchResult.first_type_catch);
        int xp = seed[landed.fish_type_id][0] + landed.weight / 100;
        Assert.Equal(xp, fc.lastCatchResult.xp.boosted_value);
        // the first catch also completes the quest "First Bite" (+20 xp)
        Assert.Equal(xpBefore + xp + 20, fc.player.experience.xp);

        SellableCatch[] sellable = Ask<SellableCatch[]>(cb => fc.FishMarket(jetty, cb));
        Assert.Equal(landed.weight, Assert.Single(sellable).weight);
        int value = landed.weight * seed[landed.fish_type_id][1] / 1000;
        Assert.Equal(value, fc.total_sc_value_of_unsold_fish);
        Assert.Equal(3, fc.deals.Length);
        int sc = fc.player.wallet.soft_currency;

        BoostedValue revenue = Ask<BoostedValue>(cb => fc.SellAllFish(jetty, new ArrayList(), cb));
        Assert.Equal(value, revenue.boosted_value);
        Assert.Equal(sc + value, fc.player.wallet.soft_currency);
        Assert.Empty(fc.sellableFish);
        Assert.Equal(0, fc.total_sc_value_of_unsold_fish);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void RankingsComeInPagesAndAClubInvitationIsAccepted()
    {
        FishingClubInterface fc = Client();
        Tuple<PlayerRank[], int, int, int> Page(int page, bool around)
        {
            return Ask<Tuple<PlayerRank[], int, int, int>>(cb => fc.RankingsPlayers(1, FishingClubInterface.TimeScope.all_time, 2, page, around, (r, p, n, t) => cb(Tuple.Create(r, p, n, t))));
        }
        // all time at Mill Lake: Anna 4300 g, Carla 2900, Ben 2870, Local Angler 830, Dario 750, Emil 450, the new player 0
        var second = Page(2, false);
        Assert.Equal(new[] { "Ben", "Local Angler" }, second.Item1.Select(r => r.player.name));
        Assert.Equal(new[] { 3, 4 }, second.Item1.Select(r => r.rank));
        Assert.Equal(2870, second.Item1[0].score);
        Assert.Equal(Tuple.Create(2, 4, 7), Tuple.Create(second.Item2, second.Item3, second.Item4));
        var mine = Page(1, true);
        Assert.Equal(4, mine.Item2);
        PlayerRank me = Assert.Single(mine.Item1);
        Assert.Equal(fc.player.id, me.player.id);
        Assert.Equal(7, me.rank);

        // a new player is invited by the club "Pike Masters"
        ClubMembership invitation = Assert.Single(Ask<ClubMembership[]>(cb => fc.GetClubMemberships(cb)));
        Assert.Equal(ClubMembership.Status.INVITED, invitation.status);
        Assert.False(invitation.is_for_club);
        Assert.Equal("Pike Masters", invitation.club.name);
        Assert.Equal(1, fc.important_memberships);
        Assert.Equal(ClubMembership.Status.MEMBER, Assert.Single(Ask<ClubMembership[]>(cb => fc.AcceptClubInvitation(invitation.club.id, cb))).status);
        Assert.Equal(0, fc.important_memberships);
        Assert.True(fc.player.club_member);
        Assert.Equal(1, fc.player.club.id);

        GameError again = Refused(fc, cb => fc.AcceptClubInvitation(1, m => cb(m)));
        Assert.Equal(GameError.Type.INVALIDCLUBSTATUSCHANGE, again.type);
        Assert.Equal("MEMBER", again.from_status);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void QuestsDailyPrizesAndNewsPages()
    {
        FishingClubInterface fc = Client();
        PlayerQuest quest = Assert.Single(Ask<PlayerQuest[]>(cb => fc.GetQuests(fc.GetSpot(1), cb)));
        Assert.Equal("First Bite", quest.name);
        Assert.False(quest.completed);
        Assert.Equal(new[] { Amount.Type.SOFTCURRENCY, Amount.Type.EXPERIENCE }, quest.rewards.Select(a => a.type));

        Assert.True(fc.can_claim_daily_prize);
        DailyPrize[] days = Ask<DailyPrize[]>(cb => fc.GetDailyPrizes(cb));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, days.Select(d => d.day));
        Assert.True(days[0].rewarded_today && days[0].just_rewarded);
        Assert.Equal(100, days[0].rewards[0].quantity);
        Assert.False(fc.can_claim_daily_prize);
        Assert.Equal(500, fc.player.wallet.soft_currency);
        fc.UpdateWalletAfterClaim();
        Program.Wait(0.1f);
        Assert.Equal(600, fc.player.wallet.soft_currency);
        DailyPrize[] later = Ask<DailyPrize[]>(cb => fc.GetDailyPrizes(cb));
        Assert.True(later[0].rewarded_today);
        Assert.DoesNotContain(later, d => d.just_rewarded);
        Program.Wait(0.1f);
        Assert.Equal(600, fc.player.wallet.soft_currency);

        Assert.Equal(new[] { "Welcome to the club", "Stone River is open" }, fc.newsPages.Select(n => n.name));
        Assert.Equal(new DateTime(2024, 5, 20, 10, 0, 0), fc.newsPages[1].published_on.ToUniversalTime());
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void RefusedRequestsReachTheErrorListenerAsTheirType()
    {
        FishingClubInterface fc = Client();
        Offer safe = Ask<Offer[]>(cb => fc.Shop(fc.GetSpot(1), ShopTabType.Real_Money, cb)).Single(o => o.id == 203);
        GameError poor = Refused(fc, cb => fc.ShopBuyOffer(fc.GetSpot(1), safe, false, w => cb(w)));
        Assert.Equal(GameError.Type.INSUFFICIENTPOSSESSIONS, poor.type);
        Assert.Equal(Amount.Type.HARDCURRENCY, poor.required.type);
        Assert.Equal(80, poor.required.quantity);
        Assert.Equal(20, fc.player.wallet.hard_currency);

        GameError unknown = Refused(fc, cb => fc.PlayerProfile(999, p => cb(p)));
        Assert.Equal(GameError.Type.INVALIDID, unknown.type);
        Assert.Equal("player_id", unknown.parameter);
        Assert.Equal(999, unknown.value);

        GameError locked = Refused(fc, cb => fc.SpotInfo(fc.GetSpot(2), i => cb(i)));
        Assert.Equal(GameError.Type.UNMETREQUIREMENTS, locked.type);
        Assert.Equal(2, locked.requirement.needs);

        // a call with its own error callback gets the error there, not the listener
        GameError listened = null;
        fc.errorListener = e => listened = e;
        GameError receipt = Ask<GameError>(cb => fc.ProcessReceiptAppStore("no receipt", cb));
        Assert.Equal(GameError.Type.RECEIPTVERIFICATIONFAILED, receipt.type);
        Assert.Null(listened);

        Ask<Player>(cb => fc.GetPlayer(cb));
        Assert.Null(fc.lastError);
        Assert.Empty(Scene.Errors);
    }
}
