using UnityEngine;

/// <summary>
/// Shows one reward Amount: an icon for cash, goldfish or XP, the server image for an item or a
/// fish, and the quantity grouped in the configured culture.
/// </summary>
public class QuestRewardItem : MonoBehaviour
{
    public UISprite iconCash;
    public UISprite iconGoldfish;
    public UISprite iconXp;
    public UITexture image;
    public UILabel quantity;

    public void SetReward(Amount reward)
    {
        iconCash.gameObject.SetActive(reward.type == Amount.Type.SOFTCURRENCY);
        iconGoldfish.gameObject.SetActive(reward.type == Amount.Type.HARDCURRENCY);
        iconXp.gameObject.SetActive(reward.type == Amount.Type.EXPERIENCE);
        image.gameObject.SetActive(false);

        var culture = MonoSingleton<ConfigController>.GetInstance().cultureInfo;
        quantity.text = reward.quantity.ToString("N0", culture);
        if (reward.type == Amount.Type.ITEM)
        {
            ImageProxy.GetImage(reward.item_type.image_url, OnImageLoaded);
        }
        else if (reward.type == Amount.Type.FISH)
        {
            ImageProxy.GetImage(reward.fish_type.image_url, OnImageLoaded);
        }
        else if (reward.type == Amount.Type.MONEY)
        {
            // Real money carries its price text already formatted.
            quantity.text = reward.localized;
        }
    }

    private void OnImageLoaded(Texture tex, string url)
    {
        image.mainTexture = tex;
        image.gameObject.SetActive(true);
    }
}
