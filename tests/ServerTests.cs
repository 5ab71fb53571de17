/*
 * Exercises the server client as the started game leaves it, already signed in. Ask sends a call
 * and runs frames at 30 per second. It fails if the callback ran in the sending frame or has not
 * come within about a second. Refused does the same for calls the server turns down: it installs
 * errorListener, expects the success callback never to run, and checks that the same error is kept
 * as lastError. errorListener and lastError are shared client state, so each refused call replaces
 * the listener set before it.
 */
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
        // Replaces any earlier listener, so only this call's error is captured.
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
        // Map answers with the same array the client keeps as continents.
        Assert.Same(fc.continents, continents);
        Location lake = fc.GetLocation(1);
        Assert.Equal("Mill Lake", lake.name);
        Assert.Equal(new[] { 1, 2 }, lake.spots.Select(s => s.id));
        // A spot looked up by id is the same object as the one in its location's list.
        Assert.Same(fc.GetSpot(2), lake.spots[1]);
        Spot reeds = lake.spots[1];
        Assert.False(reeds.can_enter);
        // Spot 2 is locked and unlocks for 400.
        Assert.Equal(400, reeds.unlock.unlock_price.prices[0].quantity);
        Assert.False(fc.GetLocation(2).can_enter);
        // An unknown id gives null rather than throwing.
        Assert.Null(fc.GetSpot(99));
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void RefusedRequestsReachTheErrorListenerAsTheirType()
    {
        FishingClubInterface fc = Client();
        Offer safe = Ask<Offer[]>(cb => fc.Shop(fc.GetSpot(1), ShopTabType.Real_Money, cb)).Single(o => o.id == 203);
        // Offer 203 costs 80 hard currency and the player holds only 20, so the purchase is
        // refused and the wallet stays at 20.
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
        // The locked spot's unmet requirement needs 2.
        Assert.Equal(2, locked.requirement.needs);

        // a call with its own error callback gets the error there, not the listener
        GameError listened = null;
        // Set so the test can show the listener stays untouched.
        fc.errorListener = e => listened = e;
        GameError receipt = Ask<GameError>(cb => fc.ProcessReceiptAppStore("no receipt", cb));
        Assert.Equal(GameError.Type.RECEIPTVERIFICATIONFAILED, receipt.type);
        Assert.Null(listened);

        Ask<Player>(cb => fc.GetPlayer(cb));
        // A call that succeeds leaves lastError null.
        Assert.Null(fc.lastError);
        Assert.Empty(Scene.Errors);
    }
}
