using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static, as the engine's is: one game at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Starts the game as the example does and plays it with the example's commands. By default on a
/// fresh world as a new player (who goes straight into the game at spot 1); with newPlayer false as
/// the local returning player of the world (who gets the main menu). The engine's Random starts
/// from the same seed each time, so a test plays the same way on every run.
static class TestGame
{
    public static void Start(bool freshWorld = true, bool newPlayer = true)
    {
        Debug.quiet = true;
        Random.InitState(2);
        if (freshWorld)
        {
            GameService.GameServer.Reset();
            ChatService.ChatServer.Reset();
            ReplayRecorder.Reset();
        }
        Facebook.Unity.FB.LogOut();
        Facebook.Unity.FB.LocalUserId = newPlayer ? "new" + System.Guid.NewGuid().ToString("N") : "100001";
        Program.Start(Path.Combine(Path.GetTempPath(), System.Guid.NewGuid() + ".json"));
        Program.Wait(8);
    }

    public static string Do(string command, params string[] args) { return Program.Command(command, args); }

    /// The name of the window on top, or null when none is open.
    public static string Open() { ModalController top = UIController.GetInstance().GetCurrentModalView(); return top == null ? null : top.name; }

    /// Closes the window on top with its close button until none is open, as the player does; answers their names.
    public static System.Collections.Generic.List<string> CloseWindows()
    {
        var closed = new System.Collections.Generic.List<string>();
        for (string open = Open(); open != null; open = Open())
        {
            closed.Add(open);
            Do("click", open + "/btnClose");
            Program.Wait(1);
        }
        return closed;
    }

    /// Lands a spawned fish of the spot (of the kind named, if one is) through the game's server client, as a catch does.
    public static void Land(string kind = null)
    {
        FishingClubInterface api = FishingClubInterface.GetInstance();
        Fish[] fish = null;
        System.Func<Fish, bool> fits = f => f.spawned && (kind == null || f.fish_type.type == kind);
        while (fish == null || !fish.Any(fits))
        {
            api.Fish(0, new ArrayList(api.fishAreaInfos.Select(a => (object)a.id).ToList()), (t, f) => fish = f);
            Program.Wait(1);
        }
        api.CaughtFish(ConfigController.GetInstance().CurrentSpot, fish.First(fits), 10f, new ArrayList(), 0, (f, p) => { });
        Program.Wait(1);
    }
}
