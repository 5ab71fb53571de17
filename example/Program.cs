// The host's part of the game: what the Unity player does. It runs the frame loop and reads commands.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    const float FrameTime = 1f / 30f;

    public static int Main(string[] args)
    {
        Scene.Reset();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            switch (words[0])
            {
                case "wait":
                    Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "quit":
                    return 0;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }
        return 0;
    }

    /// Runs frames at 30 per second for the given time.
    static void Wait(float seconds)
    {
        for (float t = 0f; t < seconds; t += FrameTime) Scene.RunFrame(FrameTime);
        Console.WriteLine("time " + Time.time.ToString("F1", CultureInfo.InvariantCulture));
    }
}
