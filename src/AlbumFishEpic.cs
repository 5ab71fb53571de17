/*
 * Fills an album card with a fish's name, its biggest catch's weight and date, and its
 * description, or with placeholders when no entry is given. SetData stores the image URL and
 * raises a flag. The next Update starts the download through ImageProxy, but only while the object
 * is active in the hierarchy. OnImageLoaded shows the texture only if the returned URL still
 * matches the last one requested.
 */
using UnityEngine;

public class AlbumFishEpic : MonoBehaviour 
{
    public UITexture fishPhoto;
    public UISprite fishEmpty;
    public UILabel fishName;
    public UILabel data;
    public UILabel story;
    public Spinner spinner;

    private bool loadImage;
    private string lastImage;

    public void SetData(AlbumEntry fish)
    {
        var configController = ConfigController.GetInstance();

        fishPhoto.cachedGameObject.SetActive(false);
        fishEmpty.cachedGameObject.SetActive(true);

        if (fish != null)
        {
            spinner.Show();
            loadImage = true;
            lastImage = fish.fish_type.image_url;
           
            fishName.text = fish.fish_type.name.ToUpper();
            // The stored weight is divided by 1000 before formatting, so 2500 becomes 2.5 kg. The
            // date uses the configured culture's short pattern.
            data.text = Localization.Get("catchWeight_colon").ToUpper() + " " + configController.GetLocalWeightKg(fish.biggest_catch.fish.weight / 1000f, 1, true) + " | " +
                            Localization.Get("catchDate_colon").ToUpper() + " " + fish.biggest_catch.caught_at.ToString(configController.cultureInfo.DateTimeFormat.ShortDatePattern, configController.cultureInfo);                 
            story.text = fish.fish_type.description;
        }
        else
        {
            // Drops a request still pending for the previous fish, so its photo never comes back.
            spinner.Hide();
            loadImage = false;
            lastImage = null;
            fishName.text = "?";
            data.text = "---";
            story.text = string.Empty;
        }
    }

    void Update( ) 
    {
        if (loadImage)
        {
            // The flag is cleared before the activity check, so an inactive card does not retry on
            // later frames until SetData runs again.
            loadImage = false;
            if (gameObject.activeInHierarchy)
                ImageProxy.GetImage(lastImage, OnImageLoaded);
        }
    }

    void OnImageLoaded(Texture tex, string url)
    {
        // The spinner is hidden even when a stale response is then ignored.
        spinner.Hide();
        if (url.Contains("?"))
        {
            // The query string is cut before comparing, so ".../a.png?v=2" matches ".../a.png".
            url = url.Substring(0, url.IndexOf("?"));
        }
        if (url != lastImage)
        {
            return;
        }

        fishPhoto.mainTexture = tex;
        fishPhoto.mainTexture.filterMode = FilterMode.Trilinear;
        fishPhoto.cachedGameObject.SetActive(true);
        fishEmpty.cachedGameObject.SetActive(false);
    }
}
