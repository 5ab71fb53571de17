/*
 * Modal shown when a rod (param 0) or line (param 1) is about to break. After OnShow, Update reads
 * the gadget inventory once. It then either offers to equip the matching repair kit with the
 * smallest share of uses left, or, when none is owned or a promo applies, shows an offer to buy
 * one. Buy and repair clicks disable the buttons until the server replies and close the modal on
 * success. The promo state read in OnShow picks the offer list, the buy caption and the visibility
 * of the special offer panel.
 */
using UnityEngine;
using System.Collections;

public class DangerController : MonoBehaviour, IModalWindow
{
    public int REPAIRKIT_ROD_ID;
    public int REPAIRKIT_LINE_ID;
    public GameObject panelBuy;
    public GameObject panelRepair;
    public UILabel breakMessage;
    public UILabel usesLeft;
    public UILabel price;
    public UISprite goldfish;
    public UISprite cash;
    public OfferImage offerImage;
    public OfferImage itemImage;
    public ColorButton cbBuy;
    public ColorButton cbRepair;
    public ColorButton cbNoThanks;
    public GameObject specialOfferPanel;
    public UILabel free;
    FishingClubInterface _interface;
    Offer offer;
    Item item;
    bool enableButton;
    int _type;
    bool isPromo;
    bool needsLoading;
    bool isLoading;
    ModalController mc;

    void Start()
    {
        mc = GetComponent<ModalController>();
    }

    void Update()
    {

        if (needsLoading)
        {
            if (!isLoading)
            {
                isLoading = true;
                offer = FindOffer(_type);
                // quote starts above any normal uses_left / uses ratio, so the first matching kit
                // sets it. Because the test is <=, a later kit with an equal ratio replaces an
                // earlier one. For example, kits at 3/10 and 1/5 give 0.3 then 0.2, so the second
                // kit is chosen.
                var quote = 10f;
                Item _it = null;
                mc.Deactivate();
                _interface.Inventory(MonoSingleton<ConfigController>.GetInstance().CurrentSpot, ItemType.Type.GADGET, (Item[] _items) =>
                {
                    foreach (var i in _items)
                    {
                        // _type 1 matches line kits and _type 0 matches rod kits; any other value
                        // matches nothing. FindOffer uses the same mapping.
                        if ((i.item_type.gadget_type == ItemType.GadgetType.LINEREPAIRKIT && _type == 1) || (i.item_type.gadget_type == ItemType.GadgetType.RODREPAIRKIT && _type == 0))
                        {
                            if ((float)i.condition.uses_left / (float)i.condition.uses <= quote)
                            {
                                quote = (float)i.condition.uses_left / (float)i.condition.uses;
                                _it = i;
                                
                            }
                        }
                    }
                    mc.Activate();
                    // In promo mode the buy view is shown even when a suitable kit is already
                    // owned.
                    if (_it != null && !isPromo)
                    {
                        item = _it;
                        ShowRepairView(_it);
                    }
                    else
                    {
                        ShowBuyView(offer);
                    }

                    // Buttons become usable only after the inventory reply. Clearing needsLoading
                    // ends the load branch, so later frames reach the button logic below.
                    enableButton = true;
                    needsLoading = false;
                });
            }
            return;
        }
        // The visible button is enabled only when enableButton is set and this window is the
        // current modal. A modal opened on top, such as out of money, leaves it disabled.
        var enabled = enableButton && UIController.GetInstance().GetCurrentModalView().gameObject == gameObject;
        if (panelBuy.activeSelf)
        {
            cbBuy.SetEnabled(enabled);
        }
        else
        {
            cbRepair.SetEnabled(enabled);
        }
    }

    /// <summary>
    /// Loads the warning sound through the asset bundle controller and plays it from the load
    /// callback.
    /// </summary>
    IEnumerator PlaySound()
    {
        var cl = "CommonSoundBundle/warnung.wav";
        yield return StartCoroutine(MonoSingleton<AssetBundleController>.GetInstance().LoadAsset(cl, (UnityEngine.Object clip) =>
        {
            AudioController.GetInstance().PlaySound((AudioClip)clip);
        }));
    }

    public void OnShow(int[] param)
    {
        _interface = FishingClubInterface.GetInstance();
        isPromo = _interface.CanPlayerReceivePromo;
        // Any param[0] other than 0 gets the line message, matching how _type is read elsewhere.
        breakMessage.text = Localization.Get(param[0] == 0 ? "aboutToBreakRod" : "aboutToBreakLine");
        panelBuy.SetActive(false);
        panelRepair.SetActive(false);
        SetPromo();
        needsLoading = true;
        isLoading = false;
        _type = param[0];
        if (isPromo)
        {
            TheFishingClub.Analytics.Analytics.CustomEvent("Promo:Shown");
        }
    }

    void SetPromo()
    {
        // Hides the special offer panel by shrinking it to near-zero scale instead of deactivating
        // it.
        specialOfferPanel.transform.localScale = !isPromo ? Vector3.one * 0.0001f : Vector3.one;
    }

    /// <summary>
    /// Returns the first offer with any position whose gadget type is the kit for this type. It
    /// searches promo offers in promo mode and repair offers otherwise, and returns null when
    /// nothing matches.
    /// </summary>
    Offer FindOffer(int type)
    {
        var offers = _interface.repair_offers;
        if (isPromo)
        {
            offers = _interface.promo_offers;
        }
        foreach (var p in offers)
        {
            foreach (var a in p.positions)
            {
                if ((a.item_type.gadget_type == ItemType.GadgetType.RODREPAIRKIT && type == 0) || (a.item_type.gadget_type == ItemType.GadgetType.LINEREPAIRKIT && type == 1))
                {
                    return p;
                }
            }
        }
        return null;
    }

    void ShowRepairView(Item it)
    {
        panelRepair.SetActive(true);
        var str = Localization.Get("usesLeft_UC");
        // Replaces "%" in the localized text with uses left, formatted with the configured
        // culture.
        usesLeft.text = str.Replace("%", it.condition.uses_left.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo));
        itemImage.SetImageFromURL(it.item_type.image_url);
    }

    void ShowBuyView(Offer offer)
    {
        panelBuy.SetActive(true);
        offerImage.SetData(offer);
        // Only the first price is shown. Money uses its localized string; other types use the
        // quantity with "N0", so 1500 in an en-US culture reads "1,500". The goldfish icon appears
        // for hard currency and the cash icon for soft currency, with neither shown for money.
        var amt = offer.pricing.prices[0];

        var value = amt.type != Amount.Type.MONEY ? amt.quantity.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo) : amt.localized;
        goldfish.cachedGameObject.SetActive(amt.type == Amount.Type.HARDCURRENCY);
        cash.cachedGameObject.SetActive(amt.type == Amount.Type.SOFTCURRENCY);
        price.text = value;
        cbBuy.caption = !isPromo ? "buy_UC" : "getIt_UC";
    }

    public void OnHide()
    {
    }

    public void SetData(TFCGameObject data)
    {
    }

    public bool HasSign()
    {
        return false;
    }

    public void OnColorButtonClick(ColorButton cb)
    {
        ModalController mc = GetComponent<ModalController>();
        if (cb == cbBuy)
        {
            enableButton = false;
            // When the wallet cannot cover the price, the out-of-money modal gets 0 for hard
            // currency or 1 otherwise, plus the price quantity. Buttons are re-enabled at once
            // because no request was sent.
            if (!_interface.player.wallet.CanAfford(offer.pricing))
            {
                UIController.GetInstance().ShowModal("OUT_OF_MONEY", new int[]
                {
offer.pricing.prices [0].type == Amount.Type.HARDCURRENCY ? 0 : 1, offer.pricing.prices [0].quantity
                });
                enableButton = true;
                return;
            }
            else
            {
                mc.Deactivate();
                _interface.ShopBuyOffer(MonoSingleton<ConfigController>.GetInstance().CurrentSpot, offer, true, (Wallet wallet) =>
                {
                    mc.Activate();
                    TheFishingClub.Analytics.Analytics.CustomEvent("Repair:EmergencyBuy:" + (_type == 0 ? "Rod" : "Line"), null);
                    UIController.GetInstance().HideModal();
                });
            }
        }
        else if (cb == cbRepair)
        {
            enableButton = false;
            mc.Deactivate();
            // Equip is sent every currently equipped item plus the chosen kit. After the reply,
            // the game controller refreshes its current items from the equipment.
            var aList = new System.Collections.ArrayList();
            foreach (var i in _interface.equipped_items)
            {
                aList.Add(i);
            }
            aList.Add(item);
            _interface.Equip(MonoSingleton<ConfigController>.GetInstance().CurrentSpot, aList, (Item[] items) =>
            {
                TheFishingClub.Analytics.Analytics.CustomEvent("Repair:EmergencyInventory:" + (_type == 0 ? "Rod" : "Line"), null);
                mc.Activate();
                enableButton = true;
                UIController.GetInstance().HideModal();
                GameController.GetInstance().UpdateCurrentItemsFromEquipment();
            });

        }
        else if (cb == cbNoThanks)
        {
            TheFishingClub.Analytics.Analytics.CustomEvent("Promo:Cancelled");
            UIController.GetInstance().HideModal();
        }
    }

    /// <summary>
    /// Re-activates the modal and buttons, then logs that the promotion completed.
    /// </summary>
    void OnFacebookPromotionComplete()
    {
        ModalController mc = GetComponent<ModalController>();
        mc.Activate();
        enableButton = true;
        TheFishingClub.Analytics.Analytics.CustomEvent("Promo:Completed");
    }
}
