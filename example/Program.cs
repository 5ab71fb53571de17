// The host's part of the game: what the Unity player does. It builds the scenes, runs the frame loop,
// turns typed commands into input and prints the interface as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        string playerPrefsFile = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "game-playerprefs.json");
        GameService.GameServer.SettingsFile = Path.ChangeExtension(playerPrefsFile, ".server.json");
        Start(playerPrefsFile);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            if (words[0] == "quit") break;
            Console.WriteLine(Command(words[0], words.Skip(1).ToArray()));
        }
        PlayerPrefs.Save();
        return 0;
    }

    /// Starts the game as the player does: the scenes are registered and the loading scene loads.
    public static void Start(string playerPrefsFile)
    {
        Scene.Reset();
        PlayerPrefs.Open(playerPrefsFile);
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Loading);
        Scene.RunFrame(FrameTime);
    }

    /// Runs one typed command and answers what it did.
    public static string Command(string verb, params string[] args)
    {
        switch (verb)
        {
            case "wait":
                Wait(float.Parse(args[0], CultureInfo.InvariantCulture));
                return "time " + Time.time.ToString("F1", CultureInfo.InvariantCulture);
            case "click":
                return Deliver(args, go => UICamera.Click(go), "clicked ");
            case "press":
                return Deliver(args, go => UICamera.Press(go, true), "pressed ");
            case "release":
                return Deliver(args, go => UICamera.Press(go, false), "released ");
            case "point":
                Input.SimulateMouseMove(new Vector3(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture), 0f));
                return "pointer at " + Input.mousePosition;
            case "show":
                return Show();
            default:
                return "unknown command: " + verb;
        }
    }

    /// Runs frames at 30 per second for the given time.
    public static void Wait(float seconds)
    {
        for (float t = 0f; t < seconds - 0.0001f; t += FrameTime) Scene.RunFrame(FrameTime);
    }

    static string Deliver(string[] args, Func<GameObject, bool> deliver, string done)
    {
        string name = string.Join(" ", args);
        GameObject go = Find(name);
        if (go == null) return "no active object named " + name;
        return deliver(go) ? done + PathOf(go.transform) : name + " does not take input now";
    }

    /// The active object with that name, or whose path ends with that path; the one drawn on top wins.
    public static GameObject Find(string name)
    {
        return Object.FindObjectsOfType<Transform>()
            .Where(t => t.name == name || PathOf(t).EndsWith("/" + name) || PathOf(t) == name)
            .Select(t => t.gameObject)
            .LastOrDefault();
    }

    public static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    /// Each active label's path and text, and each active button and whether it is enabled.
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (UILabel label in Object.FindObjectsOfType<UILabel>())
            if (label.enabled && !string.IsNullOrEmpty(label.text))
                sb.AppendLine(PathOf(label.transform) + ": " + label.text.Replace("\n", " / "));
        foreach (UIButton button in Object.FindObjectsOfType<UIButton>())
            sb.AppendLine("[" + PathOf(button.transform) + "]" + (button.isEnabled ? "" : " (disabled)"));
        foreach (UIToggle toggle in Object.FindObjectsOfType<UIToggle>())
            sb.AppendLine("[" + PathOf(toggle.transform) + "] " + (toggle.value ? "on" : "off"));
        return sb.ToString().TrimEnd();
    }
}
