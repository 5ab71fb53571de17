/*
 * Modal that fetches daily prizes when shown and fills the prize slots. OnShow hides the panel and
 * sets a load flag; Update sends one request. The callback reveals the panel only if a prize was
 * just rewarded, and otherwise closes the modal at once. A color button click logs a claim, closes
 * the modal and refreshes the wallet.
 */
using UnityEngine;

public class DailyPrizeController : MonoBehaviour, IModalWindow
{
    public PrizeItem[] prizeItems;
    public UIPanel panel;

    bool isLoading;
    bool needsLoading;
    FishingClubInterface _interface;
    Vector3 pos;

    void Awake()
    {
        _interface = FishingClubInterface.GetInstance();
    }

    void Start()
    {

    }

    void Update()
    {
        if (needsLoading)
        {
            // isLoading stays true after the request, and needsLoading is never cleared, so only
            // one request goes out per OnShow.
            if (!isLoading)
            {
                isLoading = true;
                _interface.GetDailyPrizes((DailyPrize[] prizes) =>
                {
                    var hasJustRewarded = false;
                    // Slot 0 is kept for today's rewarded prize, and the other prizes fill slots
                    // from 1 in order. Prizes past the last slot are ignored.
                    var currentIndex = 1;
                    // Only the first prizeItems.Length prizes are examined; later ones are skipped
                    // even if rewarded. For example, with seven slots and day 3 rewarded today,
                    // slot 0 gets day 3 and slots 1 to 6 get days 1, 2, 4, 5, 6 and 7.
                    for (var i = 0; i < prizes.Length; i++)
                    {
                        if (i < prizeItems.Length)
                        {
                            if (prizes[i].rewarded_today)
                            {
                                // If several prizes are marked rewarded today, each is tracked,
                                // but only the last one stays in slot 0.
                                prizeItems[0].SetData(prizes[i]);
                                TrackPrize(prizes[i]);
                            }
                            else if (currentIndex < prizeItems.Length)
                            {
                                prizeItems[currentIndex++].SetData(prizes[i]);

                            }
                            hasJustRewarded = hasJustRewarded || prizes[i].just_rewarded;
                        }
                    }

                    if (hasJustRewarded)
                    {
                        TheFishingClub.Analytics.Analytics.CustomEvent("Enter:DailyPrize");
                        panel.alpha = 1f;
                    }
                    else
                    {
                        UIController.GetInstance().HideModal();
                    }

                });
            }
            return;
        }
    }

    /// <summary>
    /// Logs only the first reward, and only when it is hard currency or money. Other reward types
    /// are not logged. The day number is passed as a string.
    /// </summary>
    void TrackPrize(DailyPrize dp)
    {
        if (dp.rewards.Length > 0)
        {
            if (dp.rewards[0].type == Amount.Type.HARDCURRENCY)
            {
                TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, "GOLDFISH", dp.rewards[0].quantity, "dailyprize_reward", dp.day + string.Empty);
            }
            else
            {
                if (dp.rewards[0].type == Amount.Type.MONEY)
                {
                    TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, "CASH", dp.rewards[0].quantity, "dailyprize_reward", dp.day + string.Empty);
                }
            }
        }
    }

    void OnColorButtonClick(ColorButton cb)
    {
        TheFishingClub.Analytics.Analytics.CustomEvent("Claim:DailyPrize");
        UIController.GetInstance().HideModal();
        _interface.UpdateWalletAfterClaim();
    }

    public void OnShow(int[] param)
    {
        isLoading = false;
        needsLoading = true;
        pos = transform.localPosition;
        // The panel stays invisible until the callback decides whether to show it.
        panel.alpha = 0f;
    }

    public void OnHide()
    {
        UIController.GetInstance().ShowSign();
    }

    public void SetData(TFCGameObject data)
    {
    }

    public bool HasSign()
    {
        return false;
    }

}
