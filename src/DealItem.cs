/*
 * Row for one deal requirement: fish name, caught weight against target weight, and a check or
 * arrow with open or completed colors. A null requirement hides the row.
 */
using UnityEngine;

public class DealItem : UIComponent
{
    public UILabel fishName;
    public UILabel progress;
    public UISprite check;
    public UISprite arrow;

    Color colOpen = new Color(0.2627451f, 0.16078432f, 0.09411765f);
    Color colCompleted = new Color(0.22745098f, 0.6666667f, 0.20784314f);

    void Start()
    {
        base.Start();
    }

    public void SetData(DealRequirement dr)
    {
        var cc = MonoSingleton<ConfigController>.GetInstance();
        if (dr != null)
        {
            var met = dr.met;
            base.gameObject.SetActive(true);
            // The localization key is the fish type in lower case with spaces removed; "Rainbow
            // Trout" becomes "rainbowtrout".
            fishName.text = Localization.Get(dr.fish_type.ToLower().Replace(" ", string.Empty));
            // has is divided by 100, floored, then divided by 10, so 1234 gives floor(12.34) = 12,
            // then 1.2. This rounds down to one decimal before GetLocalWeightKg. needs is simply
            // divided by 1000.
            var has = cc.GetLocalWeightKg(Mathf.Floor(dr.has / 100f) / 10f, 1, true);
            progress.text = has + "/" + cc.GetLocalWeightKg(dr.needs / 1000f, 1, true);
            progress.color = !met ? colOpen : colCompleted;
            check.cachedGameObject.SetActive(met);
            arrow.cachedGameObject.SetActive(!met);
            fishName.color = !met ? colOpen : colCompleted;
            return;
        }
        base.gameObject.SetActive(false);
    }

}
