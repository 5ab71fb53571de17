/*
 * Drives the game end to end: each test starts it through TestGame.Start, clicks objects by their
 * scene path with TestGame.Do, lets game time pass with Program.Wait, and then reads the state of
 * controller singletons and open windows. Open gives the name of the window now showing, or null
 * when none is. The settings test restarts with freshWorld set to false so that what the server
 * stored carries over into the next start.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

/// The start, the main menu, the settings kept on the server and the server's events.
public class StartTests
{
    /// <summary>
    /// Yields null when no window is open, which the main-menu test relies on after closing the
    /// news.
    /// </summary>
    static string Open() { return TestGame.Open(); }

    [Fact]
    public void ANewPlayerGoesStraightIntoTheGame()
    {
        TestGame.Start();
        // With the default arguments the player is new, so the start skips the main menu and goes
        // straight into targeting at the first spot.
        Assert.Equal(UILauncher.State.GAME, UIController.GetInstance().GetState());
        Assert.Equal(GameController.State.Targeting, GameController.GetInstance().state);
        Assert.Equal("Spot_1", GameController.GetInstance().CurrentSpotTransform.name);
        // Past the earlier hints, the camera hint's hand swipes about the cursor's place on the screen.
        TutorialController tc = TutorialController.GetInstance();
        // Confirming these events and hiding the current hint moves the tutorial on, and the short
        // wait lets the camera hint appear.
        tc.ConfirmEvent(TutorialEvent.TEvent.MT_LEARN_CAST);
        tc.ConfirmInventoryChain();
        tc.ConfirmClubMessageChain();
        Tutorial.GetInstance().HideEvent();
        Program.Wait(0.1f);
        Assert.Equal(TutorialEvent.TEvent.MT_MOVE_CAMERA, Tutorial.GetInstance().GetCurrentEvent());
        Transform hand = Object.FindObjectOfType<TutorialHand>().transform;
        // The hand sits on a layer drawn by its own NGUI camera, so its screen point comes from
        // that camera, while the cursor goes through the main camera; both are then in screen
        // pixels, within 50 of each other.
        Vector2 at = NGUITools.FindCameraForLayer(hand.gameObject.layer).WorldToScreenPoint(hand.position);
        Assert.InRange(Vector2.Distance(at, Camera.main.WorldToScreenPoint(GameController.GetInstance().GetCursorTransform().position)), 0f, 50f);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void AServerErrorDuringTheStartShowsTheErrorBoxWhoseOkStartsOver()
    {
        // The finally brings the server back up even if Start throws, so later tests do not start
        // against a down server.
        GameService.GameServer.Down = true;
        try { TestGame.Start(); }
        finally { GameService.GameServer.Down = false; }
        Assert.Contains("the server is down", GameObject.Find("Loader/errorMessage").GetComponent<UILabel>().text);
        Assert.StartsWith("clicked", TestGame.Do("click", "Loader/MESSAGEBOX/buttonGrid/Button_0"));
        Program.Wait(8);
        Assert.Equal(GameController.State.Targeting, GameController.GetInstance().state);
    }

    [Fact]
    public void TheMainMenuOpensThePrizeThenTheNewsAndLeadsToItsWindowsAndTheGame()
    {
        TestGame.Start(newPlayer: false);
        Assert.Equal(UILauncher.State.MAIN_MENU, UIController.GetInstance().GetState());
        // A returning player sees the daily prize first, and claiming it must raise soft currency
        // before the news follows.
        Assert.Equal("DAILY_PRIZE(Clone)", Open());
        int cash = FishingClubInterface.GetInstance().player.wallet.soft_currency;
        TestGame.Do("click", "btnClaim");
        Program.Wait(1);
        Assert.True(FishingClubInterface.GetInstance().player.wallet.soft_currency > cash);
        Assert.Equal("NEWS(Clone)", Open());
        TestGame.Do("click", "NEWS(Clone)/btnClose");
        Program.Wait(1);
        Assert.Null(Open());

        TestGame.Do("click", "btnRankings");
        Program.Wait(1);
        Assert.Equal("RANKING(Clone)", Open());
        TestGame.Do("click", "RANKING(Clone)/btnClose");
        Program.Wait(1);
        TestGame.Do("click", "btnHelp");
        // Help leads to an opened URL instead of a window.
        Assert.NotNull(Application.lastOpenedURL);
        TestGame.Do("click", "btnStart");
        Program.Wait(8);
        Assert.Equal(UILauncher.State.GAME, UIController.GetInstance().GetState());
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void SettingsChangedInTheirWindowReachTheServerAtMostEveryFiveSecondsAndComeBackAtTheNextStart()
    {
        TestGame.Start(newPlayer: false);
        bool metric = ConfigController.GetInstance().isMetricSystem;
        UIController.GetInstance().ShowModal("SETTINGS");
        Program.Wait(1);
        TestGame.Do("click", "SETTINGS(Clone)/cbMetric");
        Assert.NotEqual(metric, ConfigController.GetInstance().isMetricSystem);
        TestGame.Do("click", "SETTINGS(Clone)/btnClose");
        Program.Wait(1);
        // Saved within a second or two of the settings change, this value is expected to be gone
        // at the next start, since saves reach the server at most every five seconds.
        ConfigController.GetInstance().SaveInt("second", 2);
        Program.Wait(1);
        TestGame.Start(freshWorld: false, newPlayer: false);
        UIController.GetInstance().ShowModal("SETTINGS");
        Program.Wait(1);
        Assert.NotEqual(metric, Program.Find("SETTINGS(Clone)/cbMetric").GetComponent<UIToggle>().value);
        Assert.Equal(-1, ConfigController.GetInstance().LoadInt("second", -1));
        ConfigController.GetInstance().SaveInt("second", 2);
        // Six seconds lets the next save go out, so the value survives this restart.
        Program.Wait(6);
        TestGame.Start(freshWorld: false, newPlayer: false);
        Assert.Equal(2, ConfigController.GetInstance().LoadInt("second", -1));
    }

    [Fact]
    public void EventsFromTheServerOpenTheirWindowsOneAfterTheOther()
    {
        TestGame.Start();
        FishingClubInterface api = FishingClubInterface.GetInstance();
        var opened = new System.Collections.Generic.List<string>();
        // Lands up to ten catches, stopping once the level-up window has opened, and keeps the
        // names of the windows closed after each catch in order.
        for (int i = 0; i < 10 && !opened.Contains("LEVEL_UP(Clone)"); i++)
        {
            TestGame.Land();
            opened.AddRange(TestGame.CloseWindows());
        }
        // The filter drops all other windows, so only the order of trophy before level-up is
        // checked.
        Assert.Equal(new[] { "TROPHY(Clone)", "LEVEL_UP(Clone)" }, opened.Where(o => o == "TROPHY(Clone)" || o == "LEVEL_UP(Clone)"));
        Assert.Equal(2, api.player.experience.level);
        // level 2 unlocks the pike hook and the spinner for the shop and spot 2 for the map
        Assert.Equal("2", IngameMenu.GetInstance().shopUnlockCount.text.text);
        Assert.Equal("1", IngameMenu.GetInstance().mapUnlockCount.text.text);
        Assert.True(Program.Find("UIController(Clone)/OpenCloseMenu").GetComponent<OpenCloseMenu>().marker.gameObject.activeSelf);
    }
}
