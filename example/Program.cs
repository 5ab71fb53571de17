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
        // The Facebook user who signs in: the seed's returning player, unless another is given.
        if (args.Length > 1) Facebook.Unity.FB.LocalUserId = args[1];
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
            case "drag":
                float[] xy = args.Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray();
                Drag(new Vector2(xy[0], xy[1]), new Vector2(xy[2], xy[3]));
                return "dragged to " + Input.mousePosition;
            case "type":
                return Type(args[0], string.Join(" ", args.Skip(1)));
            case "facebook":
                // The player picks another account in the login dialog: the session ends, the next login is USERID.
                Facebook.Unity.FB.LogOut();
                Facebook.Unity.FB.LocalUserId = args[0];
                return "signed out of Facebook; the next Facebook login is " + args[0];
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

    /// A finger goes down at one point, moves to the other over a few frames, rests there for a
    /// second (the view keeps turning while it is held) and comes up.
    static void Drag(Vector2 from, Vector2 to)
    {
        const int moveFrames = 10, restFrames = 30;
        Vector2 last = from;
        for (int i = 0; i <= moveFrames + restFrames + 1; i++)
        {
            Vector2 at = Vector2.Lerp(from, to, Mathf.Clamp01((float)i / moveFrames));
            bool up = i == moveFrames + restFrames + 1;
            Input.SimulateMouseMove(at);
            Input.SimulateMouseButton(0, !up);
            Input.SimulateTouch(new Touch { position = at, deltaPosition = at - last, tapCount = 1,
                phase = i == 0 ? TouchPhase.Began : up ? TouchPhase.Ended : at != last ? TouchPhase.Moved : TouchPhase.Stationary });
            last = at;
            Scene.RunFrame(FrameTime);
        }
    }

    /// Types text as the player does: into the phone's keyboard while one is open, else into the
    /// named input field (its value, then Return), or picks the entry of the named popup list.
    static string Type(string name, string text)
    {
        GameObject go = Find(name);
        if (go == null) return "no active object named " + name;
        TouchScreenKeyboard keyboard = TouchScreenKeyboard.lastOpened;
        if (keyboard != null && keyboard.active && !keyboard.done)
        {
            keyboard.text = text;
            keyboard.done = true;
            keyboard.active = false;
            return "typed on the keyboard: " + text;
        }
        UIInput input = go.GetComponent<UIInput>();
        if (input != null)
        {
            input.value = text;
            input.Submit();
            return "typed into " + PathOf(go.transform) + ": " + text;
        }
        UIPopupList list = go.GetComponent<UIPopupList>();
        if (list == null) return name + " takes no text";
        if (!list.items.Contains(text)) return "no entry " + text + " in " + string.Join(", ", list.items);
        list.value = text;
        return "selected " + text + " in " + PathOf(go.transform);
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

    /// What can be seen of the active interface: each label with its path and text, each progress
    /// bar and durability bar with its value, each popup list with its chosen entry, and each button
    /// and whether it is enabled.
    public static string Show()
    {
        var sb = new StringBuilder();
        foreach (UILabel label in Object.FindObjectsOfType<UILabel>())
            if (label.enabled && !string.IsNullOrEmpty(label.text) && Alpha(label.transform) > 0f)
                sb.AppendLine(PathOf(label.transform) + ": " + label.text.Replace("\n", " / "));
        foreach (UIProgressBar bar in Object.FindObjectsOfType<UIProgressBar>())
            if (!(bar is UIScrollBar) && Alpha(bar.transform) > 0f)
                sb.AppendLine(PathOf(bar.transform) + " = " + bar.value.ToString("F2", CultureInfo.InvariantCulture));
        foreach (ConditionBar bar in Object.FindObjectsOfType<ConditionBar>())
            if (Alpha(bar.transform) > 0f)
                sb.AppendLine(PathOf(bar.transform) + " = " + ((float)bar.bar.width / bar.fullWidth).ToString("F2", CultureInfo.InvariantCulture));
        foreach (UIPopupList list in Object.FindObjectsOfType<UIPopupList>())
            if (Alpha(list.transform) > 0f)
                sb.AppendLine(PathOf(list.transform) + " = " + list.value);
        foreach (UIButton button in Object.FindObjectsOfType<UIButton>())
            if (Alpha(button.transform) > 0f)
                sb.AppendLine("[" + PathOf(button.transform) + "]" + (button.isEnabled ? "" : " (disabled)"));
        foreach (UIToggle toggle in Object.FindObjectsOfType<UIToggle>())
            if (Alpha(toggle.transform) > 0f)
                sb.AppendLine("[" + PathOf(toggle.transform) + "] " + (toggle.value ? "on" : "off"));
        return sb.ToString().TrimEnd();
    }

    /// How much of an object shows: its own and its parents' alpha multiplied, as NGUI's final alpha.
    static float Alpha(Transform t)
    {
        float alpha = 1f;
        for (; t != null; t = t.parent)
            foreach (UIRect rect in t.GetComponents<UIRect>()) alpha *= rect.alpha;
        return alpha;
    }
}
