/*
 * Shows the info paper beside a map needle and handles buying a spot unlock from it. SetSpot or
 * SetLocation picks which paper is visible and fills it, SetPosition places the panel beside the
 * needle, and the button opens a confirmation box whose answer arrives in OnMessageBoxClick. A
 * confirmed, affordable purchase goes through FishingClubInterface, and the returned map data
 * refreshes both this panel and the needle set by SetNeedle.
 */
using System;
using UnityEngine;

public class NeedleInfo : MonoBehaviour
{
    public MapPaper paperLocked;
    public MapPaper paperUnlocked;
    public MapPaperSecret paperSecret;

    public Transform posLeft;       // paper left position ref
    public Transform posRight;      // paper right position ref
    public Transform posBottom;     // paper bottom position ref

    /// <summary>
    /// The paper currently chosen by SetSpot or SetLocation.
    /// </summary>
    MapPaper paper;             
    Spot _spot;

    MapNeedle currentNeedle;

    public GameObject panelInfo;

    ColorButton colorButton;

    void Awake()
    {
        ClearInfo();
    }

    public void SetNeedle(MapNeedle needle)
    {
        currentNeedle = needle;
    }

    public void SetSpot(Spot s)
    {
        ClearInfo();
        panelInfo.SetActive(false);

        // A spot the player can enter gets the unlocked paper, and one with unmet requirements
        // gets the locked paper. A spot that cannot be entered but meets its requirements shows
        // neither paper, since ClearInfo hid both.
        if (s.can_enter)
        {
            paper = paperUnlocked;
            paperUnlocked.gameObject.SetActive(true);
            paperUnlocked.SetInfo(s);
        }
        else if (!s.requirements_met)
        {
            paper = paperLocked;
            paperLocked.gameObject.SetActive(true);
            paperLocked.SetInfo(s);
        }

        _spot = s;
    }

    public void SetActive(bool b)
    {
        if (paper != null)
        {
        }
    }

    public void SetLocation(Location l, int minLevel)
    {
        ClearInfo();
        panelInfo.SetActive(false);

        paper = paperUnlocked;
        paperUnlocked.gameObject.SetActive(true);
        paperUnlocked.SetInfo(l, minLevel);
    }

    public void ClearInfo()
    {
        paperLocked.gameObject.SetActive(false);
        paperUnlocked.gameObject.SetActive(false);
    }

    public void ShowHelp()
    {
        paperLocked.gameObject.SetActive(false);
        paperUnlocked.gameObject.SetActive(false);
        panelInfo.SetActive(true);
    }

    string GetUnlockPrice(Lock l)
    {
        // Shows only the first listed price: 1500 in hard currency reads as the price label, then
        // 1,500 and (gold); any other currency type reads (cash).
        Amount a = l.unlock_price.prices[0];
        return Localization.Get("price_colon") + " " + a.quantity.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo) + " " + (a.type == Amount.Type.HARDCURRENCY ? "(gold)" : "(cash)");
    }

    public void SetPosition(Vector3 worldPos, NeedlePlaceholder.PaperSide side)
    {
        // A paper on the right of the needle is aligned by its left reference point, and vice
        // versa, so the reference lands exactly on worldPos. For example, worldPos (5,0,0) with
        // posLeft at (2,0,0) moves the whole panel by (3,0,0).
        Transform goalRef = (side == NeedlePlaceholder.PaperSide.RIGHT) ? posLeft : posRight;
        // prevent changing z - fix for 3dtext
        float z = transform.localPosition.z;
        Vector3 moveBy = worldPos - goalRef.position;
        transform.position += moveBy;
        // Restoring the captured local z keeps the panel's depth unchanged after the world-space
        // move.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, z);
    }


    void OnColorButtonClick(ColorButton cb)
    {
        colorButton = cb;

        if (_spot != null)
        {
            // Button ids are 0 for no and 100 for yes; passing gameObject routes the choice to
            // OnMessageBoxClick.
            UIController.GetInstance().ShowMessageBox(
                MessageBoxController.Type.CONFIRMATION,
                Localization.Get("reallyUnlockSpot").Replace("%", _spot.name) +
                "\n\n" + GetUnlockPrice(_spot.unlock),
                new int[2] { 0, 100 },
                new MessageBoxController.ButtonType[2] { 
                    MessageBoxController.ButtonType.RED,
                    MessageBoxController.ButtonType.GREEN
                },
                new string[2] { Localization.Get("no_UC"), Localization.Get("yes_UC") }, gameObject, NGUIText.Alignment.Left);
        }
    }

    void OnMessageBoxClick(int id)
    {
        FishingClubInterface _interface = FishingClubInterface.GetInstance();

        if (id == 100)
        {
            if (_spot != null)
            {
                // An unaffordable price opens the out-of-money modal with 0 for hard currency or 1
                // otherwise, followed by the required quantity.
                if (!_interface.player.wallet.CanAfford(_spot.unlock.unlock_price))
                {
                    bool toGoldfish = _spot.unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY;
                    UIController.GetInstance().ShowModal("OUT_OF_MONEY",
                        new int[2] { (toGoldfish ? 0 : 1), _spot.unlock.unlock_price.prices[0].quantity });
                }
                else if (_spot.unlockable)
                {
                    // The button is disabled during the request and re-enabled once the returned
                    // data contains this spot.
                    colorButton.SetEnabled(false);

                    _interface.MapBuyUnlock(_spot.unlock, (continents) =>
                    {
                        TheFishingClub.Analytics.Analytics.ResourceEvent(
                            TheFishingClub.Analytics.ResourceFlowType.Sink,
                            ((_spot.unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY) ? "GOLDFISH" : "CASH"),
                            _spot.unlock.unlock_price.prices[0].quantity, "purchase_unlock", "spot_" + _spot.id);

                        // The response carries the whole map, so the spot with the same id is
                        // searched for in every continent and location, and its new state
                        // refreshes the needle and this panel.
                        foreach (Continent c in continents)
                            foreach (Location l in c.locations)
                                foreach (Spot s in l.spots)
                                {
                                    if (s.id == _spot.id)
                                    {
                                        colorButton.SetEnabled(true);
                                        currentNeedle.ClearInfo();
                                        currentNeedle.SetSpot(s);
                                        SetSpot(s);
                                        SetActive(true);
                                    }
                                }
                    });
                }
            }
        }
    }
}
