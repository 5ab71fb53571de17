/// <summary>
/// Rewarded videos through the ads SDK. The game's audio is muted while a video plays and the
/// saved mute setting comes back afterwards.
/// </summary>
public class AdController
{
    public enum Result
    {
        NONE,
        FINISHED,
        SKIPPED,
        FAILED
    }

    const string GAME_ID = "fishing_club";
    const string PLACEMENT_REWARDED = "rewardedVideo";

    private static AdController _instance;

    public static AdController GetInstance()
    {
        if (_instance == null)
        {
            _instance = new AdController();
            Ads.Initialize(GAME_ID);
        }
        return _instance;
    }

    public bool IsSupported()
    {
        return Ads.isSupported;
    }

    public bool IsInitialized()
    {
        return Ads.isInitialized;
    }

    public bool IsAdReady()
    {
        return Ads.IsReady(PLACEMENT_REWARDED);
    }

    public void ShowIncentivized(delWatchedVideo callback)
    {
        AudioController audio = AudioController.GetInstance();
        audio.mute = true;
        Ads.Show(PLACEMENT_REWARDED, (AdShowResult res) =>
        {
            audio.RestoreMute();
            callback(res == AdShowResult.Finished ? Result.FINISHED : res == AdShowResult.Skipped ? Result.SKIPPED : Result.FAILED);
        });
    }
}
