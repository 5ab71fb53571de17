// Stand-in for the rewarded-video ads SDK: once initialised with a game id, its placements are ready and each video shown is watched to the end.
using System;
using System.Collections.Generic;

public enum AdShowResult { Finished, Skipped, Failed }

public static class Ads
{
    public static bool isSupported { get { return true; } }
    public static bool isInitialized { get; private set; }
    public static string gameId { get; private set; }
    /// The placements shown, in order.
    public static readonly List<string> shown = new List<string>();

    public static void Initialize(string id)
    {
        gameId = id;
        isInitialized = !string.IsNullOrEmpty(id);
    }

    public static bool IsReady(string placementId)
    {
        return isInitialized && !string.IsNullOrEmpty(placementId);
    }

    public static void Show(string placementId, Action<AdShowResult> callback)
    {
        if (!IsReady(placementId))
        {
            callback(AdShowResult.Failed);
            return;
        }
        shown.Add(placementId);
        callback(AdShowResult.Finished);
    }
}
