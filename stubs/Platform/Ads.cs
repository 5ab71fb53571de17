// Stand-in for the rewarded-video ads SDK: once initialised with a game id, its placements are ready and each video shown is watched to the end.
using System;

public enum AdShowResult { Finished, Skipped, Failed }

public static class Ads
{
    public static bool isSupported { get { return true; } }
    public static bool isInitialized { get; private set; }

    public static void Initialize(string id)
    {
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
        callback(AdShowResult.Finished);
    }
}
