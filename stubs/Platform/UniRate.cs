// Stand-in for the app-rating prompt plug-in: it never asks the player to rate.
public class UniRate
{
    static UniRate instance;
    public static UniRate Instance { get { return instance ?? (instance = new UniRate()); } }
    public bool ShouldPromptForRating() { return false; }
    public void PromptIfNetworkAvailable() { }
}
