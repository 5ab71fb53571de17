/*
 * Renders one card for either a shop offer or an inventory item and handles the player's actions
 * on it. SetShopItem or SetInventoryItem picks the mode and fills the stickers, lock badges,
 * weight, image and action button; Activate and Deactivate toggle the buttons and colliders
 * gathered in Awake, so Awake must run before them. A click on the action button opens a
 * confirmation box that names this card as its target, and the chosen button id comes back through
 * OnMessageBoxClick, which calls the inherited _interface to buy or unlock and then notifies a
 * listener. Around each server call the parent ModalController is deactivated, and it is
 * reactivated in the callback. Every frame Update drives tutorial hints, recomputes whether the
 * action button is enabled, and copies changed item condition from the inventory.
 */
using UnityEngine;

using System.Collections;

/// <summary>
/// Use this for Shop and Inventory.
/// </summary>
public class ItemCard : UIComponent, IModalSubController
{
    /// <summary>
    /// Ids passed in the ShowMessageBox id arrays; the box hands the pressed one back to
    /// OnMessageBoxClick, so each id must stay distinct from the others.
    /// </summary>
    const int BTN_EQUIP_IMMEDIATELY = 100;
    const int BTN_DONT_EQUIP        = 110;
    const int BTN_BUY_LOCKED        = 120;

    const int BTN_UNLOCK_ITEM       = 130;

    const int BTN_BUY               = 140;
    /// <summary>
    /// Zero is also the id produced by the single-button boxes built with new int[1], and
    /// OnMessageBoxClick skips mc.Deactivate for it, so a refusal leaves the modal usable.
    /// </summary>
    const int BTN_DONT_BUY          = 0;

    /// <summary>
    /// Selects whether _offer or _item drives the card; Update, Show, OnClickInfo and
    /// OnColorButtonClick branch on it.
    /// </summary>
    enum Mode
    {
        SHOP            = 0,
        INVENTORY       = 1
    }

    Mode mode = Mode.SHOP;

    /// <summary>
    /// Shared by both modes; whatever SetButton sets, Update overwrites its enabled state every
    /// frame from isActive, isButtonEnabled and isSoldOut.
    /// </summary>
    public ColorButton  btnAction;
    public UIButton     btnGift;
    public UIButton     btnRepair;

    public UILabel      _name;

    /*
     * upper row: status
     */
    public GameObject      stickerJustUnlocked;

    public GameObject       stickerBestValue;

    public GameObject       stickerFlashsale;

    /// <summary>
    /// Shown only for quantity-limited offers; SetLimited also uses it for the sold-out state.
    /// </summary>
    public BackgroundLabel  stickerLimited;

    /// <summary>
    /// Each badge gets 1 when its category does not gate the card more strictly than the other; see
    /// SetLockBadgesOffer and SetLockBadges.
    /// </summary>
    public LockBadge        lockBadgePlayer;
    public LockBadge        lockBadgeClub;

    /*
     * middile row
     */
    public GameObject       weightSticker;
    public UILabel          weight;

    public UISprite     itemImage;
    public OfferImage   offerImage;

    /// <summary>
    /// Shown in place of btnAction by SetEquipBadge; Update reads its activeSelf to decide the worm
    /// tutorial step.
    /// </summary>
    public GameObject   equippedBadge;

    /*
     * bottom row
     */
    public ItemCardTopControl    control;
    public BackgroundLabel       pieces;

    /*
     * other stuff
     */
    public UISprite     redLayer;

    public UISprite     background;

	public UISprite		itemLock;

    bool                isJustUnlocked = false;
    bool                isBestValue = false;
    bool                isPopular = false;
    /// <summary>
    /// Toggled by clicks and Unequip; SetButton reads it to choose between equip and unequip
    /// captions, so it must be set before SetButton is called.
    /// </summary>
    bool                isEquipped = false;

    /// <summary>
    /// Set by SetInventoryItem and SetShopItem respectively; neither setter clears the other field.
    /// </summary>
    Item        _item;
    Offer       _offer;

    /// <summary>
    /// Invoked without null checks: _equipListener on inventory clicks, _repairListener after a
    /// repair and _buyCompleteListener after a purchase, so the owner must set the matching one
    /// before those actions happen.
    /// </summary>
    OnEquip             _equipListener;
    OnRepairItem        _repairListener;
    OnBuyComplete       _buyCompleteListener;

    /// <summary>
    /// Found in Awake and looked up again before buying or repairing; every Deactivate on it is
    /// paired with an Activate in the server or store callback.
    /// </summary>
    ModalController             mc;
    string                      currentRequestId = string.Empty;

    /// <summary>
    /// components to toggle with activation
    /// </summary>
    ArrayList					alColliders;
	ArrayList					alButtons;
	/// <summary>
	/// Collected including inactive children, so dimming in SetShopItem and restoring in
	/// SetInventoryItem reach widgets that are hidden at the time.
	/// </summary>
	UIWidget[]					widgets;

	/// <summary>
	/// The three flags are combined in Update: the action button is enabled only when the card is
	/// active, the content allows it and the offer is not sold out.
	/// </summary>
	bool 		isActive = false;
	bool 		isButtonEnabled = false;
    bool        isSoldOut = false;

    /// <summary>
    /// Enables the collected controls immediately; btnAction itself follows on the next Update once
    /// isActive is true.
    /// </summary>
    public void Activate ()
    {
        SetState(true);
		isActive = true;
    }

    public void Deactivate ()
    {
        SetState(false);
		isActive = false;
    }

	/// <summary>
	/// Sets the state of components.
	/// </summary>
	/// <param name="b">If set to <c>true</c> activate; otherwise deactivate.</param>
	void SetState(bool b)
	{
		// The loops advance i only when an entry is kept, because RemoveAt shifts the rest left;
		// for [A, null, B] the null at index 1 is removed and B, now at index 1, is handled next
		// without being skipped.
		int i;

		for (i = 0; i < alButtons.Count; )
		{
			UIButton but = (UIButton)alButtons[i];
			// Unity objects that were destroyed compare equal to null, which is how stale entries
			// are detected and dropped here.
			if (but != null)
			{
                // A ColorButton is toggled through its own SetEnabled; plain UIButtons get
                // isEnabled directly.
                ColorButton cb = but.GetComponent<ColorButton>();

                if (cb != null)
                {
                    cb.SetEnabled(b);
                }
                else
                {
				    but.isEnabled = b;
                }
                ++i;
			}
			else
			{
				alButtons.RemoveAt(i);
			}
		}

		for (i = 0; i < alColliders.Count; )
		{
			BoxCollider col = (BoxCollider)alColliders[i];
			if (col != null)
			{
				col.enabled = b;
				++i;
			}
			else
			{
				alColliders.RemoveAt(i);
			}
		}
	}

    void Awake ()
    {
        UIEventListener.Get(btnRepair.gameObject).onClick = OnClickRepair;
        mc = NGUITools.FindInParents<ModalController>(gameObject);

		alButtons = new ArrayList();
		alColliders = new ArrayList();

		// GetComponentsInChildren without the true argument only returns components on active
		// objects, so buttons or colliders that are inactive during Awake are never toggled by
		// SetState.
		BoxCollider[] cols = GetComponentsInChildren<BoxCollider>();
		UIButton[] buts = GetComponentsInChildren<UIButton>();

		foreach (BoxCollider col in cols)
		{
			alColliders.Add(col);
		}
		foreach (UIButton but in buts)
		{
			alButtons.Add(but);
		}

		// widgets is assigned only here, so this runs once per card.
		if (widgets == null)
		{
			widgets = GetComponentsInChildren<UIWidget>(true);
		}
    }

    void Start ()
    {
        // Runs UIComponent's Start first, then hides the just-unlocked sticker, which no other
        // shown code turns on.
        base.Start();
        SetJustUnlocked(false);
    }

    void Update ()
    {
		// In shop mode, tutorial hints depend on which starter item is missing; the rod check
		// comes first, so the line hint can only appear once the rod is no longer missing.
		if (mode == Mode.SHOP && _offer != null)
		{
				TutorialController tc = TutorialController.GetInstance();
				Tutorial	tut = Tutorial.GetInstance();

				if (tc.isRodMissing)
				{
					// Points the tutorial finger at this card's buy button only for offer id 3,
					// when both tutorial events are active, no other tutorial event is showing,
					// the current modal's name starts with SHOP_INVENTORY( and no message box is
					// open.
					if (_offer.id == 3 && 
					    tc.IsEventActive(TutorialEvent.TEvent.MT_ROD_CATEGORY)
					    && tc.IsEventActive(TutorialEvent.TEvent.MT_BUY_ROD)
					    && tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE
					    && UIController.GetInstance().GetCurrentModalView().name.StartsWith("SHOP_INVENTORY(")
						&& !UIController.GetInstance().IsMessageBoxVisible()
						&& tc.IsShopTutActive()
					    )
					{
						tc.ShowEvent(TutorialEvent.TEvent.MT_BUY_ROD);
						tut.SetFinger(TutorialHand.State.TAP, btnAction.transform.position, 0f, transform);
					}
				}
				else if (tc.isLineMissing)
				{
					// Same conditions as the rod hint, but for offer id 12 and the buy-line event.
					if (_offer.id == 12 && 
					    tc.IsEventActive(TutorialEvent.TEvent.MT_ROD_CATEGORY)
					    && tc.IsEventActive(TutorialEvent.TEvent.MT_BUY_LINE)
					    && tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE
					    && UIController.GetInstance().GetCurrentModalView().name.StartsWith("SHOP_INVENTORY(")
						&& !UIController.GetInstance().IsMessageBoxVisible()
						&& tc.IsShopTutActive()
					    )
					{
						tc.ShowEvent(TutorialEvent.TEvent.MT_BUY_LINE);
						tut.SetFinger(TutorialHand.State.TAP, btnAction.transform.position, 0f, transform);
					}
				}
		}
        else if (mode == Mode.INVENTORY && _item != null)
        {
            TutorialController tc = TutorialController.GetInstance();
            Tutorial tut = Tutorial.GetInstance();
            // For the bait item with type id 26, the finger appears while the item is not
            // equipped; once the equipped badge is active and the worm event is current, the hint
            // is hidden.
            if (_item.item_type.type == ItemType.Type.BAIT && _item.item_type_id == 26 && mode == Mode.INVENTORY)
            {
                // show the worm tut
                if (tc.IsEventActive(TutorialEvent.TEvent.MT_BAIT_CATEGORY) && tc.IsEventActive(TutorialEvent.TEvent.MT_EQUIP_WORMS) && tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE && UIController.GetInstance().GetCurrentModalView().name.StartsWith("SHOP_INVENTORY(") && !equippedBadge.activeSelf)
                {
                    tc.ShowEvent(TutorialEvent.TEvent.MT_EQUIP_WORMS);
                    tut.SetFinger(TutorialHand.State.TAP, btnAction.transform.position, 0f, transform);
                }
                else if (equippedBadge.activeSelf && tut.GetCurrentEvent() == TutorialEvent.TEvent.MT_EQUIP_WORMS)
                {
                    // we have selected this, so we can hide the tutorial
                    tut.HideEvent();
                }
            }
        }
        // Recomputed every frame, so it overrides the enabled state set elsewhere; a sold-out
        // offer stays disabled even after Activate.
        btnAction.SetEnabled(isActive && isButtonEnabled && !isSoldOut);

        // update
        if (_interface.inventory != null && _item != null)
        {
            // Keeps the card in step with inventory changes made elsewhere: when the entry with
            // the same id has different uses_left or durability_left, that entry replaces _item
            // and the bottom control is redrawn.
            foreach (Item inv in _interface.inventory)
            {
                if (inv.id == _item.id)
                {
                    if (inv.condition.uses_left != _item.condition.uses_left ||
                        inv.condition.durability_left != _item.condition.durability_left)
                    {
                        control.SetData(inv);
                        _item = inv;
                    }
                }
            }
        }
    }

    /**
     * Sets if shop item has been just unlocked
     */
    void SetJustUnlocked (bool b)
    {
        stickerJustUnlocked.SetActive(b);
    }

    /**
     * Sets if shop item is best Bundle
     */
    void SetBestValue (bool b)
    {
        stickerBestValue.SetActive(b);
    }

    /**
     * Sets if shop item is Flashsale Item
     */
    void SetFlashsale (bool b)
    {
        stickerFlashsale.SetActive(b);
    }

    /**
     * Sets if shop item is Limited Offer
     */
    void SetLimited (Offer o)
    {
        // Cleared first so that reusing the card for an unlimited offer does not keep an earlier
        // sold-out state.
        isSoldOut = false;
        if (o.pricing.quantity_limited)
        {
            // With quantity 10 and 3 left, the limitedQuantity text is formatted with 3 and 10;
            // with 0 left the sticker reads soldOut in white on red, and isSoldOut keeps the buy
            // button disabled through Update.
            if (o.pricing.quantity_left > 0)
            {
                stickerLimited.SetText(string.Format(Localization.Get("limitedQuantity"), o.pricing.quantity_left, o.pricing.quantity));
                stickerLimited.SetTextColor(new Color32(0x42, 0x21, 0x0B, 0xFF));
                stickerLimited.SetBackgroundColor(Color.white);
            }
            else
            {
                stickerLimited.SetText(Localization.Get("soldOut"));
                stickerLimited.SetTextColor(Color.white);
                stickerLimited.SetBackgroundColor(Color.red);
                isSoldOut = true;
            }
        }

        // Hides the sticker entirely for offers without a quantity limit.
        stickerLimited.SetActive(o.pricing.quantity_limited);
    }

    /// <summary>
    /// Returns {player level, club level} needed to unlock the type, where 1 means no lock in that
    /// category. A null type or a usable type returns {1, 1}; only unmet requirements count, and if
    /// several unmet ones share a category, the last one wins.
    /// </summary>
    public static int[] CheckForLock(ItemType it)
    {
        int [] lockedFor = {1, 1};  // Player, Club - the value specifies the level the player needs to be in this category for unlocking the item
        if (it != null && !it.can_use)
        {
            Requirement[]   reqs = it.requirements;
            if (reqs != null)
            {
                foreach (Requirement req in reqs)
                {
                    if (req.type == Requirement.Type.PLAYERLEVEL && !req.met)
                    {
                        lockedFor[0] = req.needs;
                    }
                    else if (req.type == Requirement.Type.CLUBLEVEL && !req.met)
                    {
                        lockedFor[1] = req.needs;
                    }
                }
            }
        }
        return lockedFor;
    }

    void SetLockBadgesOffer(Offer o)
    {
        int lockFromPlayer = 1;
        int lockFromClub = 1;
        int i = 0;
        // Unlike CheckForLock, this takes the highest needs across every item position, met or
        // not, and then clears any lock the player already satisfies. ITEM positions are expected
        // to carry a requirements array.
        for (i = 0; i < o.positions.Length; i++)
        {
            if (o.positions[i].type == Amount.Type.ITEM)
            {
                int j = 0;
                for (j = 0; j < o.positions[i].item_type.requirements.Length; j++)
                {
                    if (o.positions[i].item_type.requirements[j].type == Requirement.Type.PLAYERLEVEL)
                    {
                        lockFromPlayer = Mathf.Max(lockFromPlayer, o.positions[i].item_type.requirements[j].needs);
                    }

                    if (o.positions[i].item_type.requirements[j].type == Requirement.Type.CLUBLEVEL)
                    {
                        lockFromClub = Mathf.Max(lockFromClub, o.positions[i].item_type.requirements[j].needs);
                    }
                }
            }
        }

        FishingClubInterface f = FishingClubInterface.GetInstance();
        // A lock the player's current level already reaches is reset to 1; the club lock is reset
        // only for club members, so a non-member keeps any club level above 1.
        if (lockFromPlayer <= f.player.experience.level)
        {
            lockFromPlayer = 1;
        }
        if (f.player.club_member && lockFromClub <= f.player.club.experience.level)
        {
            lockFromClub = 1;
        }

        // Only the stricter category shows a level: with player 5 and club 1, the player badge
        // gets 5 and the club badge 1.
        lockBadgePlayer.SetValue(lockFromPlayer <= lockFromClub ? 1 : lockFromPlayer);
        lockBadgeClub.SetValue(lockFromClub <= lockFromPlayer ? 1 : lockFromClub);

        // The padlock image appears whenever either category still needs more than level 1.
        itemLock.cachedGameObject.SetActive(lockFromPlayer > 1 || lockFromClub > 1);
    }

    void SetLockBadges(ItemType it)
    {
        // the value specifies the level the player needs to be in this category for unlocking the item
        int [] lockedFor = CheckForLock(it);
        // Same rule as in SetLockBadgesOffer, applied to the pair returned by CheckForLock for a
        // single item type.
        lockBadgePlayer.SetValue(lockedFor[0] <= lockedFor[1] ? 1 : lockedFor[0]);
        lockBadgeClub.SetValue(lockedFor[1] <= lockedFor[0] ? 1 : lockedFor[1]);
        
        // did not use ? bc if only one lock was 1, we would only get the other
        itemLock.cachedGameObject.SetActive(lockedFor[0] != 1||lockedFor[1] != 1);
    }

    /// <summary>
    /// Both branches are empty, so the call only records the mode.
    /// </summary>
    void SetMode (Mode _mode)
    {
        if (_mode == Mode.INVENTORY)
        {
        }
        else if (_mode == Mode.SHOP)
        {
        }

        mode = _mode;
    }

    /// <summary>
    /// Expects at least one position; the first position's item type decides whether the offer is
    /// treated as an item offer or a currency/bundle offer.
    /// </summary>
    public void SetShopItem (Offer offer)
    {
        SetMode(Mode.SHOP);

        ItemType it = offer.positions[0].item_type;
        bool hasOneItemType = (it != null);
        // Weight is shown only for single-position offers, since SetItemTypeInfo receives
        // showWeight as positions.Length == 1.
        if (hasOneItemType)
        {
            SetItemTypeInfo(it, offer.positions.Length == 1);
        }
        else
        {
            SetOfferInfo(offer);
        }

        _name.text = ConfigController.GetInstance().FormatDescription(offer.name);

        SetOfferImage(offer);

        btnAction.caption = "buy_UC";
        btnAction.SetColor(ColorButton.ColorType.ORANGE);
        btnRepair.gameObject.SetActive(false);

        if (btnGift != null)
        {
            btnGift.gameObject.SetActive(false);
        }

        isEquipped = false;
        equippedBadge.SetActive(false);

        control.SetOffer(offer);

        if (hasOneItemType)
        {
            bool isBagOrPellet = false;
            // Several positions, or a quantity above one, suppress the uses or duration label,
            // since one figure would not describe the whole offer.
            if (offer.positions.Length > 1 || offer.positions[0].quantity > 1)
            {
                isBagOrPellet = true;
            }
            InitialCondition init = offer.positions[0].item_type.initial_condition;
            if (init.type == InitialCondition.Type.USES && !isBagOrPellet)
            {
				string pcsAbbr = Localization.Get("pcsAbbr");
                pieces.SetText(init.uses + " " + pcsAbbr);
                pieces.SetActive(true);
            }
            else if (init.type == InitialCondition.Type.DURATION && !isBagOrPellet)
            {
                string timeFormat;
                int hours = init.duration.hours;
                // Builds zero-padded hours and minutes, so 2 hours 5 minutes gives 02:05 followed
                // by the localized hour abbreviation.
                timeFormat = hours.ToString("D2") + ":" + init.duration.minutes.ToString("D2") + Localization.Get("abbrHour");
                pieces.SetText(timeFormat);
                pieces.SetActive(true);
            }
            else
            {
                pieces.SetActive(false);
            }

            SetLockBadgesOffer(offer);
        }
        else
        {
            // A null type makes CheckForLock return {1, 1}, so both badges show 1 and the padlock
            // is hidden.
            SetLockBadges(null);
        }

        // The markers are compared as exact strings, so any other marker text leaves both stickers
        // hidden.
        SetBestValue(offer.pricing.marker == "Best value!");
        SetFlashsale(offer.pricing.marker == "flashsale");
        SetLimited(offer);

        _offer = offer;

        // Reset to true on every setup, then cleared for purchases the store cannot process.
        isButtonEnabled = true;

        if (offer.positions[0].type == Amount.Type.HARDCURRENCY ||
            offer.positions[0].type == Amount.Type.MONEY)
        {
            // Currency and money offers go through the platform store; when it cannot take
            // payments, every widget, including inactive ones, is dimmed to half alpha and the
            // button stays disabled.
            if (!Store.GetInstance().CanMakePayments())
            {
                if (widgets != null)
                {
                    foreach (UIWidget w in widgets)
                    {
                        w.alpha = 0.5f;
                    }
                }

                isButtonEnabled = false;
            }
        }

        // The red overlay is only for inventory items, so shop cards always hide it.
        redLayer.cachedGameObject.SetActive(false);
    }

    public void SetInventoryItem (Item item, bool _isEquipped)
    {
        // Inventory items are never limited, so the sold-out flag is cleared before Update next
        // reads it.
        isSoldOut = false;

        _item = item;
        // Restores full alpha in case this card was dimmed by an earlier SetShopItem call.
        if (widgets != null)
        {
            foreach (UIWidget w in widgets)
            {
                w.alpha = 1f;
            }
        }


        SetMode(Mode.INVENTORY);

        SetItemTypeInfo(item.item_type, true);

        SetItemImage(item.item_type);

        // A count above one is appended, so a stack of 3 shows the name followed by (3); a count
        // of 0 or 1 shows the name alone.
        _name.text = ConfigController.GetInstance().FormatDescription(item.item_type.name + (item.count <= 1 ? string.Empty : " (" + item.count + ")"));

        // Gadgets never show the equipped badge, so btnAction stays visible for them even while
        // equipped.
        bool isKeepItNeeded = (item.item_type.type == ItemType.Type.GADGET);
        SetEquipBadge((_isEquipped && !isKeepItNeeded));
        isEquipped = _isEquipped;
        // Called after isEquipped is stored because SetButton reads it.
        SetButton();

        // The repair button appears only when the item needs repair and its type allows repair.
        btnRepair.gameObject.SetActive((item.needs_repair && item.item_type.repairable));

        if (btnGift != null)
        {
            btnGift.gameObject.SetActive(false);
        }

        control.SetData(item);

        pieces.SetActive(false);

        SetBestValue(false);

        SetFlashsale(false);

        // Items not usable at the current spot get the half-transparent red overlay and a widget
        // depth of 9 instead of 0.
        if (!_item.item_type.usable_at_spot)
        {
            redLayer.alpha = 0.5f;
            redLayer.cachedGameObject.active = true;
            GetComponent<UIWidget>().depth = 9;
        }
        else
        {
            redLayer.cachedGameObject.active = false;
            GetComponent<UIWidget>().depth = 0;
        }
        // ANDed with the value SetButton just produced, so usability at the spot can only turn the
        // button off, never on.
        isButtonEnabled = isButtonEnabled && _item.item_type.usable_at_spot;

        stickerLimited.SetActive(false);
    }

    private void SetItemTypeInfo (ItemType it, bool showWeight)
    {
        // Bait and gadgets never show a weight range; other types show it only when showWeight is
        // true.
        if (it.type != ItemType.Type.BAIT && it.type != ItemType.Type.GADGET && showWeight != false)
        {

            // The weights are divided by 1000 before being formatted as kilograms; only the max
            // call passes the extra true argument.
            string min_kg = ConfigController.GetInstance().GetLocalWeightKg(it.min_fish_weight / 1000f, 0);
            string max_kg = ConfigController.GetInstance().GetLocalWeightKg(it.max_fish_weight / 1000f, 0, true);
            // With a minimum of 0 only the maximum is shown, otherwise min-max, e.g. 500 and 5000
            // become the formatted 0.5 and 5.
            if (it.min_fish_weight > 0)
            {
                weight.text = min_kg + "-" + max_kg;
            }
            else
            {
                weight.text = max_kg;
            }
            weightSticker.SetActive(true);
        }
        else
        {
            weightSticker.SetActive(false);
        }

        // Lock badges are refreshed in both shop and inventory paths through this call.
        SetLockBadges(it);
    }

    /// <summary>
    /// Hides the sprite and lets offerImage load the type's picture from its URL, so the card
    /// always shows the remote image.
    /// </summary>
    private void SetItemImage (ItemType it)
    {
        itemImage.cachedGameObject.SetActive(false);
        offerImage.gameObject.SetActive(true);
        offerImage.SetImageFromURL(it.image_url);
    }

    /// <summary>
    /// Same switch as SetItemImage, but offerImage is filled from the whole offer.
    /// </summary>
    private void SetOfferImage (Offer o)
    {
        itemImage.cachedGameObject.SetActive(false);
        offerImage.gameObject.SetActive(true);
        offerImage.SetData(o);
    }

    /// <summary>
    /// Currency and bundle offers have no single item type, so weight and pieces labels are hidden.
    /// </summary>
    private void SetOfferInfo (Offer o)
    {
        weightSticker.SetActive(false);
        pieces.SetActive(false);
    }

    public void SetEquipListener (OnEquip listener)
    {
        _equipListener = listener;
    }

    public void SetRepairListener (OnRepairItem listener)
    {
        _repairListener = listener;
    }

    public void SetBuyCompleteListener (OnBuyComplete listener)
    {
        _buyCompleteListener = listener;
    }

    /// <summary>
    /// The action button and the equipped badge are kept mutually exclusive.
    /// </summary>
    public void SetEquipBadge (bool b)
    {
        btnAction.gameObject.SetActive(!b);
        equippedBadge.SetActive(b);
    }

    /// <summary>
    /// Unequip was unsuccessful? Let the card do it.
    /// </summary>
    public void Unequip ()
    {
        // Resets the flag and redraws the button without calling the equip listener, so the owner
        // can roll the card back when unequipping did not work.
        isEquipped = false;
        SetButton();
    }

    void OnMessageBoxClick (int id)
    {
		// Any id other than 0 locks the modal until the server callback calls mc.Activate.
		if (id != 0)
		{
        	mc.Deactivate();
		}

        // A plain buy, buy-and-equip and buying a locked item all use the same server call; the
        // bool argument asks the server to equip right away only for BTN_EQUIP_IMMEDIATELY.
        if (id == BTN_EQUIP_IMMEDIATELY || id == BTN_BUY || id == BTN_BUY_LOCKED)
        {
            // The callback logs the purchase, equips the items the interface now lists as equipped
            // when that was asked for, and then reports to _buyCompleteListener.
            _interface.ShopBuyOffer(ConfigController.GetInstance().CurrentSpot, _offer, (id == BTN_EQUIP_IMMEDIATELY), (Wallet wallet) =>
            {
                TrackBuyOffer(_offer);
                if (id == BTN_EQUIP_IMMEDIATELY)
                {
                    GameController.GetInstance().EquipItemsAndWait(_interface.equipped_items, () => { });
                    if (_offer.positions[0].type == Amount.Type.ITEM)
                    {
                        EquipAnalytics(_offer.positions[0].item_type, _offer.positions[0].item_type_id);
                    }
                }
                // The listener gets ROD or LINE only for a single-item offer of that type; every
                // other offer is reported as BYCATCH.
                ItemType.Type type = ItemType.Type.BYCATCH;
                if (_offer.positions.Length == 1 && _offer.positions[0].type == Amount.Type.ITEM)
                {
                    if (_offer.positions[0].item_type.type == ItemType.Type.LINE ||
                        _offer.positions[0].item_type.type == ItemType.Type.ROD)
                    {
                        type = _offer.positions[0].item_type.type;
                    }
                }

				mc.Activate();
                // The server image is passed only while it is visible, otherwise null.
                _buyCompleteListener(null, (offerImage.serverImage.cachedGameObject.activeSelf ? offerImage.serverImage : null), (id == BTN_EQUIP_IMMEDIATELY), type);
            });
        }
        else if (id == BTN_UNLOCK_ITEM)
        {
            // Funds are checked again when the unlock is confirmed. OUT_OF_MONEY gets MODE_HARD for
            // gold or MODE_SOFT otherwise, followed by the amount.
            if (CheckFunds(_item.item_type.unlock.unlock_price))
            {
                // After the unlock the refreshed inventory entry with the same id redraws this
                // card as not equipped.
                _interface.InventoryBuyUnlock(ConfigController.GetInstance().CurrentSpot, _item.item_type.unlock, (Wallet wallet) =>
                {
					TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Sink, _item.item_type.unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY ? "GOLDFISH" : "CASH", _item.item_type.unlock.unlock_price.prices[0].quantity, "purchase_unlock", "item_" + _item.item_type_id);
                    foreach (Item item in _interface.inventory)
                    {
                        if (item.id == _item.id)
                        {
                            SetInventoryItem(item, false);
                        }
                    }

					mc.Activate();
                });
            }
            else
            {
				// The OUT_OF_MONEY modal receives the mode for the first price's currency and the
				// pricing's total quantity.
				UIController.GetInstance().ShowModal(
					"OUT_OF_MONEY",
					new int[]{(_item.item_type.unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY) ? OutOfMoneyController.MODE_HARD : OutOfMoneyController.MODE_SOFT, _item.item_type.unlock.unlock_price.quantity});
            }
        }
    }

    int GetNewItemId (Item [] _new, Item [] _old)
    {
        foreach (Item n in _new)
        {
            foreach (Item o in _old)
            {
                if (o.id == n.id)
                {
                    return o.id;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// _interface is fetched lazily here because this can be reached before it is assigned.
    /// </summary>
    bool CheckFunds (Pricing p)
    {
        if (_interface == null)
        {
            _interface = FishingClubInterface.GetInstance();
        }

		// Passes if the wallet's own check succeeds, or if the balance of the first price's
		// currency covers the first price alone; with a 500 gold price and 600 hard currency this
		// returns true even when CanAfford is false.
		return (_interface.player.wallet.CanAfford (p) ||
            (p.prices[0].type == Amount.Type.HARDCURRENCY && _interface.player.wallet.hard_currency >= p.prices[0].quantity) ||
            (p.prices[0].type == Amount.Type.MONEY && _interface.player.wallet.soft_currency >= p.prices[0].quantity));
    }
    void TrackBuyOffer(Offer _offer)
    {
        // total is the first price and is used only in the non-money branch.
        int total = _offer.pricing.prices[0].quantity;
        // Money-priced offers buy currency, so they log a Source of cash or goldfish sized by the
        // first position; every other offer logs a Sink of its first price, e.g. 200 gold gives
        // GOLDFISH 200 with offer_ followed by the id.
        if (_offer.pricing.prices[0].type == Amount.Type.MONEY)
        {
            if (_offer.positions[0].type == Amount.Type.MONEY)
            {
                TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, "CASH", _offer.positions[0].quantity, "purchase_currency", _offer.name);
            }
            else if (_offer.positions[0].type == Amount.Type.HARDCURRENCY)
            {
                TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, "GOLDFISH", _offer.positions[0].quantity, "purchase_currency", _offer.name);
            }
        }
        else
        {
            TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Sink, _offer.pricing.prices[0].type == Amount.Type.HARDCURRENCY ? "GOLDFISH" : "CASH", total, "purchase_offer", "offer_" + _offer.id + "");
        }
    }

    bool CanEquipImmediately  (Offer offer)
    {
        // Checks the card's _offer rather than the argument; only item offers can be equipped
        // right away.
        if (_offer.positions[0].type != Amount.Type.ITEM)
        {
            return false;
        }
        ItemType it = _offer.positions[0].item_type;
        // Gadgets have extra limits: with 4 or more non-permanent gadgets equipped, or a boat hire
        // while already on a boat trip, the dialog falls back to plain buy/no.
        if (it.type == ItemType.Type.GADGET)
        {
            int temporaryGadgets = 0;
            foreach (Item equippedItem in _interface.equipped_items)
            {
                if (equippedItem.item_type.type == ItemType.Type.GADGET &&
                    !Gadget.IsPermanent(equippedItem.item_type.gadget_type))
                {
                    ++temporaryGadgets;
                }
            }
            if (temporaryGadgets >= 4)
            {
                return false;
            }
            // can't purchase/equip boathire in a boat
            if (it.gadget_type == ItemType.GadgetType.BOATHIRE && GameController.GetInstance().IsOnBoatTrip)
            {
                return false;
            }
        }
        return true;
    }

    void OnColorButtonClick (ColorButton btn)
    {
        // Looked up again so the later Deactivate and Activate calls reach the current parent
        // modal.
        mc = NGUITools.FindInParents<ModalController>(gameObject);

        if (mode == Mode.SHOP)
        {
            // Offers priced in game currency go through a confirmation box; money-priced ones go
            // straight to the platform store below.
            if (_offer.pricing.prices[0].type != Amount.Type.MONEY)
            {
                // Only the first position's item type is checked; a currency or bundle offer
                // without one counts as unlocked.
                int [] lockedFor = CheckForLock(_offer.positions[0].item_type);

                if (lockedFor[0] == 1 && lockedFor[1] == 1)
                {
                    if (CheckFunds(_offer.pricing))
                    {
                        string msg = Localization.Get("reallyBuy");
                        // The quantity uses N0 with the configured culture, so 1500 may read 1,500
                        // or 1.500 before the gold or cash tag.
                        msg = string.Format(msg, _offer.name, _offer.pricing.prices[0].quantity.ToString("N0", ConfigController.GetInstance().cultureInfo) + " " + (_offer.pricing.prices[0].type == Amount.Type.HARDCURRENCY ? "(gold)" : "(cash)"));

                        if (CanEquipImmediately(_offer))
                        {
                            UIController.GetInstance().ShowMessageBox(
                                MessageBoxController.Type.CONFIRMATION,
                                msg,
                                new int[] { BTN_BUY, BTN_EQUIP_IMMEDIATELY, BTN_DONT_BUY },
                                new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN, MessageBoxController.ButtonType.GREEN, MessageBoxController.ButtonType.RED },
                                new string[] { Localization.Get("yes_UC"), Localization.Get("yesAndEquip_UC"), Localization.Get("no_UC") },
                                gameObject,
                                NGUIText.Alignment.Left);
                            // The dialog's own tutorial is shown only for offers 3 and 12, the
                            // same offers that Update points the finger at.
                            UIController.GetInstance().GetCurrentModalView().GetComponent<MessageBoxController>().ShowTutorial((_offer.id == 3 || _offer.id == 12));
                        }
                        else
                        {
                            UIController.GetInstance().ShowMessageBox(
                                MessageBoxController.Type.CONFIRMATION,
                                msg,
                                new int[] { BTN_BUY, BTN_DONT_BUY },
                                new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN, MessageBoxController.ButtonType.RED },
                                new string[] { Localization.Get("yes_UC"), Localization.Get("no_UC") },
                                gameObject,
                                NGUIText.Alignment.Left);
                        }
                    }
                    else
                    {
                        // Before opening OUT_OF_MONEY the current tutorial hint is hidden and the
                        // shop tutorial chain is confirmed.
                        Tutorial.GetInstance().HideEvent();
                        TutorialController.GetInstance().ConfirmShopChain();
                        UIController.GetInstance().ShowModal(
                            "OUT_OF_MONEY",
                            new int[]{(_offer.pricing.prices[0].type == Amount.Type.HARDCURRENCY) ? OutOfMoneyController.MODE_HARD : OutOfMoneyController.MODE_SOFT, _offer.pricing.prices[0].quantity});
                    }
                }
                else
                {
                    // Locked items can still be bought; the dialog warns about the lock, and its
                    // buttons are ordered no first, yes second.
                    if (CheckFunds(_offer.pricing))
                    {
                        string msg = Localization.Get("reallyBuyLockedItem");
                        // A club lock replaces the text, with the required club level put in place
                        // of %.
                        if (lockedFor[1] != 1)
                        {
                            msg = Localization.Get("reallyBuyClubLockItem").Replace("%", string.Empty + lockedFor[1]);
                        }
                        // For a single unlockable item, the later unlock price is appended with
                        // its currency tag.
                        if (_offer.positions.Length == 1 && _offer.positions[0].type == Amount.Type.ITEM)
                        {
                            ItemType it = _offer.positions[0].item_type;
                            if (it.unlockable)
                            {
                                string laterUnlockExpl = "\n" + Localization.Get("laterUnlock");
                                string currency = (it.unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY) ? "(gold)" : "(cash)";
							    laterUnlockExpl = laterUnlockExpl.Replace("%", it.unlock.unlock_price.prices[0].quantity.ToString("N0", ConfigController.GetInstance().cultureInfo) + currency);

                                msg += laterUnlockExpl;
                            }
                        }
                        else if (_offer.positions.Length > 1)
                        {
                            // For a bundle locked only by player level, the gold unlock prices of
                            // its unlockable items are added; items unlocking for 50 and 30 gold
                            // give 80(gold), and a total of 0 adds nothing.
                            if (lockedFor[0] != 1 && lockedFor[1] == 1)
                            {
                                msg = Localization.Get("reallyBuyLockedBundle");
                                int expectedCost = 0;
                                foreach (Amount a in _offer.positions)
                                {
                                    if (a.type == Amount.Type.ITEM && a.item_type.unlockable && a.item_type.unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY)
                                    {
                                        expectedCost += a.item_type.unlock.unlock_price.prices[0].quantity;
                                    }
                                }
                                if (expectedCost > 0)
                                {
                                    string laterUnlockExpl = "\n" + Localization.Get("laterUnlockBundle");
                                    laterUnlockExpl = laterUnlockExpl.Replace("%", expectedCost.ToString("N0", ConfigController.GetInstance().cultureInfo) + "(gold)");

                                    msg += laterUnlockExpl;
                                }
                            }
                        }

                        Tutorial.GetInstance().HideEvent();
                        UIController.GetInstance().ShowMessageBox(
                            MessageBoxController.Type.CONFIRMATION,
                            msg,
                            new int[] { BTN_DONT_BUY, BTN_BUY_LOCKED },
                            new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.RED, MessageBoxController.ButtonType.GREEN },
                            new string[] { Localization.Get("no_UC"), Localization.Get("yes_UC") },
                            gameObject,
                            NGUIText.Alignment.Left);
                    }
                    else
                    {
                        Tutorial.GetInstance().HideEvent();
                        TutorialController.GetInstance().ConfirmShopChain();
                        UIController.GetInstance().ShowModal(
                            "OUT_OF_MONEY",
                            new int[]{(_offer.pricing.prices[0].type == Amount.Type.HARDCURRENCY) ? OutOfMoneyController.MODE_HARD : OutOfMoneyController.MODE_SOFT, _offer.pricing.prices[0].quantity});
                    }
                }
            }
            else
            {
                // platform purchase
                mc.Deactivate();

                // The callback reactivates the modal whether or not the purchase succeeded and
                // shows an error box only on failure.
                Store.GetInstance().PurchaseProduct(_offer, (bool success) =>
                {
                    mc.Activate();
                    if (!success)
                    {
                        // This is an error message that's shown if an error happened with an in app purchase.
                        Tutorial.GetInstance().HideEvent();
                        UIController.GetInstance().ShowMessageBox(
                            MessageBoxController.Type.ERROR,
                            Localization.Get("productPurchaseError"),
                            new int[1],
                            new MessageBoxController.ButtonType[1] { MessageBoxController.ButtonType.GREEN },
                            new string[] { Localization.Get("ok_UC") },
                            null,							// no callback for now
                            NGUIText.Alignment.Left);
                    }
                });

            }
        }

        else if (mode == Mode.INVENTORY)
        {
            if (!isEquipped)
            {
                // A type that cannot be used yet but is unlockable and not unlocked asks for
                // unlock confirmation instead of equipping.
                if (!_item.item_type.can_use && _item.item_type.unlockable && !_item.item_type.unlock.unlocked)
                {
                    /*
                     * unlock item handling
                     */
                    mc.Deactivate();

                    // The item name replaces % and the price is added after a blank line,
                    // unformatted, with a gold or cash tag.
                    string unlockText = Localization.Get("reallyUnlockItem").Replace("%", _item.item_type.name);
                    unlockText += "\n\n" + Localization.Get("price_colon") + " " + _item.item_type.unlock.unlock_price.prices[0].quantity + " " + (_item.item_type.unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY ? "(gold)" : "(cash)");
                    Tutorial.GetInstance().HideEvent();
                    UIController.GetInstance().ShowMessageBox(
                        MessageBoxController.Type.CONFIRMATION,
                        unlockText,
                        new int[] { BTN_DONT_BUY, BTN_UNLOCK_ITEM },
                        new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.RED, MessageBoxController.ButtonType.GREEN },
                        new string[] { Localization.Get("no_UC"), Localization.Get("yes_UC") },
                        gameObject,
                        NGUIText.Alignment.Left);
                }
                else if (!_equipListener(_item, true))
                {
                    // Reached when _equipListener returned false for the equip request made in the
                    // condition above; the player is told they have too many gadgets.
                    Tutorial.GetInstance().HideEvent();
                    UIController.GetInstance().ShowMessageBox(
                        MessageBoxController.Type.INFORMATION,
                        Localization.Get("tooManyGadgets"),
                        new int[1],
                        new MessageBoxController.ButtonType[1] { MessageBoxController.ButtonType.GREEN },
                        new string[] { Localization.Get("ok_UC") },
                        null,
                        NGUIText.Alignment.Left);
                }
                else
                {
                    // On a successful equip the card records it and redraws the button without
                    // waiting for any other update.
                    EquipAnalytics(_item.item_type, _item.item_type_id);
                    isEquipped = true;
                    SetButton();
                }
            }
            else
            {
                // The listener's result is ignored when unequipping; Unequip lets the owner revert
                // the card afterwards.
                _equipListener(_item, false);
                isEquipped = false;
                SetButton();
            }
        }
    }
    void EquipAnalytics(ItemType it, int itemTypeId)
    {
        string itemTypeString = it.type.ToString();
        // Capitalizes the enum name and pads the id, so ROD with type id 7 logs Equip:Rod:007.
        itemTypeString = itemTypeString.Substring(0,1).ToUpper()+itemTypeString.Substring(1).ToLower();
		TheFishingClub.Analytics.Analytics.CustomEvent("Equip:" + itemTypeString + ":" + itemTypeId.ToString("D3"), null);
    }
    /// <summary>
    /// Needs _item to be set; chooses caption, color, tooltip and isButtonEnabled for the inventory
    /// action button.
    /// </summary>
    void SetButton ()
    {
        // Locked, unlockable types get an enabled orange unlock button whose tooltip shows the
        // unlock price formatted with N0.
        if (!_item.item_type.can_use && _item.item_type.unlockable && !_item.item_type.unlock.unlocked)
        {
            btnAction.caption           = "unlock_UC";
            btnAction.color             = ColorButton.ColorType.ORANGE;
            btnAction.SetEnabled        ( true);
            isButtonEnabled             = true;
            btnAction.tooltip           = Localization.Get("unlockForCash_colon") + " " + _item.item_type.unlock.unlock_price.prices[0].quantity.ToString("N0", ConfigController.GetInstance().cultureInfo) + " " + (_item.item_type.unlock.unlock_price.prices[0].type == Amount.Type.HARDCURRENCY ? Localization.Get("goldfishes") : Localization.Get("cash"));
        }
        else
        {
            bool boatHire = false;
            //  outdated code that allows to have boathire and other gadgets at the time of the beta.
            if (mode == Mode.INVENTORY && _item.item_type.type == ItemType.Type.GADGET && _item.item_type.gadget_type == ItemType.GadgetType.BOATHIRE)
            {
                // Boat hires start with the normal equip or unequip look; the equipped boat hire
                // found below may then narrow it.
                btnAction.caption           = !isEquipped ? "equip_UC" : "unequip_UC";
                btnAction.color             = (!isEquipped ? ColorButton.ColorType.GREEN : ColorButton.ColorType.RED);
                isButtonEnabled             = true;
                boatHire = true;
                // Takes the first equipped item whose gadget type is boat hire, if the equipped
                // list exists.
                Item equipped = null;
                if (FishingClubInterface.GetInstance().equipped_items != null)
                {
                    foreach (Item i in FishingClubInterface.GetInstance().equipped_items)
                    {
                        if (i.item_type.gadget_type == ItemType.GadgetType.BOATHIRE)
                        {
                            equipped = i;
                            break;
                        }
                    }
                }
                if (equipped != null)
                {
                    // An active equipped boat hire shows equipped and is disabled; an inactive one
                    // can be unequipped with an orange button.
                    if (equipped.id == _item.id)
                    {
                        if (isEquipped)
                        {
                            if (equipped.condition.active)
                            {
                                // active items can't be unequipped
                                isButtonEnabled             = false;
                                btnAction.caption           = "equipped_UC";
                            }
                            else
                            {
                                //some items (like boathire) might no longer be active even though they are still part of the equipped gadget set
                                //This happens when you pay a bill. 
                                isButtonEnabled             = true;
                                btnAction.caption           = "unequip_UC";
                                btnAction.color             = ColorButton.ColorType.ORANGE;
                            }
                        }
                    }
                    else
                    {
                        // While a different boat hire is equipped, this one cannot be equipped.
                        isButtonEnabled             = false;
                    }
                }
            }
            // In the boat hire branch btnAction.SetEnabled is not called here, so the new
            // isButtonEnabled takes effect through Update on the next frame.
            if (!boatHire)
            {
                btnAction.caption           = !isEquipped ? "equip_UC" : "unequip_UC";
                btnAction.color             = (!isEquipped ? ColorButton.ColorType.GREEN : ColorButton.ColorType.RED);
                // Every other item is enabled exactly when the server marks it can_equip, and any
                // unlock tooltip is cleared.
                isButtonEnabled             = (_item != null && _item.can_equip);
                btnAction.SetEnabled        ( isButtonEnabled);
                btnAction.tooltip = null;
            }
        }
    }

    /// <summary>
    /// These getters read _item and so are only meaningful on a card set up in inventory mode.
    /// </summary>
    public int GetItemTypeId ()
    {
        return _item.item_type_id;
    }

    public int GetItemId ()
    {
        return _item.id;
    }

    public Item GetItem ()
    {
        return _item;
    }

    public int GetRepairPrice ()
    {
        if (_item != null &&
            _item.repair_price != null &&
            _item.repair_price.prices != null &&
            _item.repair_price.prices.Length > 0)
        {
            return _item.repair_price.prices[0].quantity;
        }
        // Returns -1 when there is no item or no first repair price.
        return -1;
    }

    void OnClickRepair (GameObject go)
    {
        // Checked before touching the modal, so an unaffordable repair only opens OUT_OF_MONEY,
        // with the currency mode of the first price and the total quantity.
        if (!_interface.player.wallet.CanAfford(_item.repair_price))
        {
			UIController.GetInstance().ShowModal(
				"OUT_OF_MONEY",
				new int[]{(_item.repair_price.prices[0].type == Amount.Type.HARDCURRENCY) ? OutOfMoneyController.MODE_HARD : OutOfMoneyController.MODE_SOFT, _item.repair_price.quantity});

            return;
        }

        mc = NGUITools.FindInParents<ModalController>(gameObject);
        mc.Deactivate();

        // The repair call takes a list, here with this single item.
        ArrayList itemsToRepair = new ArrayList();
        itemsToRepair.Add(_item);

        // The callback confirms the repair tutorial event, logs the type and padded type id, and
        // restores the item.
        _interface.Repair(ConfigController.GetInstance().CurrentSpot, itemsToRepair , (Wallet wallet) =>
        {
			TutorialController.GetInstance().ConfirmEvent(TutorialEvent.TEvent.MT_REPAIR_GEAR);
            TheFishingClub.Analytics.Analytics.CustomEvent("Repair:Inventory:" + _item.item_type.type + ":" + _item.item_type_id.ToString("D3"), null);

            foreach (Item inventoryItem in _interface.inventory)
            {
                if (inventoryItem.id == _item.id)
                {
                    Condition c = inventoryItem.condition;
                    // Durability is set to 1.0 in both the inventory entry and _item so the Update
                    // sync sees no difference and keeps the repaired value.
                    _item.condition.durability_left = c.durability_left = 1.0f;
                    control.SetData(_item);
                    btnRepair.gameObject.SetActive(false);
                    break;
                }
            }


            // Notifies the owner before the modal is reactivated.
            _repairListener();

            mc.Activate();
        });
    }

    public void UpdateRepair ()
    {
        // Only durability-based items are reset; items counted by uses are left unchanged.
        if (_item.condition.type == Condition.Type.DURABILITY)
        {
            _item.condition.durability_left = 1f;
            control.SetData(_item);
            btnRepair.gameObject.SetActive(false);
        }
    }

    public string GetDescription ()
    {
        string description = string.Empty;

        if (_item != null)
        {
            description = _item.item_type.name + "\n" + _item.item_type.description;
            // Items that cannot be equipped get the cantUseItem text, unless the red spot overlay
            // already marks them; an item card takes precedence over an offer.
            if (!_item.can_equip && !redLayer.cachedGameObject.activeSelf)
            {
                description = Localization.Get("cantUseItem");
            }
        }
        else if (_offer != null)
        {
            description = _offer.name + "\n" + _offer.description;
        }

        return description;
    }

    private void OnFacebookBuyComplete (string json)
    {
        // The payment result arrives as JSON, and the casts assume error, and on failure errorCode
        // and errorMessage, are present.
        Hashtable h = (Hashtable)JSON.JsonDecode(json);
        mc.Activate();

        if (!(bool)h["error"])
        {
            string signedRequest = (string)h["signedRequest"];

            // On success the modal is locked again while the server checks the signed request, and
            // after the server replies, the payer state is refreshed.
            mc.Deactivate();
            _interface.ShopFacebookPayResult(signedRequest, (status, positions) =>
            {
                mc.Activate();
                // Now we need to check the new PayerState of our player, as the ReceiptType may have changed
                ConfigController.GetInstance().SetPayer();
            });
        }
        else
        {
            int errorCode = (int)h["errorCode"];
            // One specific error code is reported as a cancelled payment with an analytics event
            // and shows no box; any other code shows an error box with the code and the message.
            if (errorCode != 1383010)
            {
                string errorMessage = (string)h["errorMessage"];

                UIController.GetInstance().ShowMessageBox(
                    MessageBoxController.Type.ERROR,
                    Localization.Get("fbBuyError") + "\n\n" + Localization.Get("errorCode") + " " + errorCode + "\n" + errorMessage,
                    new int[1],
                    new MessageBoxController.ButtonType[1],
                    new string[]{Localization.Get("ok_UC")},
                    null,
                    NGUIText.Alignment.Left);
            }
            else
            {
                _interface.ShopFacebookPaymentCancelled(currentRequestId, string.Empty + errorCode);
                TheFishingClub.Analytics.Analytics.CustomEvent("Payment:Cancelled", null);
            }
        }
    }

    public void Show (bool b)
    {
        bool wasShown = gameObject.activeSelf;
        gameObject.SetActive(b);

        // The image is retried only when the card turns from hidden to shown, using the offer's
        // URL in shop mode or the item type's URL otherwise, so the matching field must be set.
        if (b && !wasShown)
        {
            // toggling did on. if this shop item is coupled with an image, reload image
            // on shop view re-enter.
            this.offerImage.Retry(mode == Mode.SHOP ? _offer.image_url : _item.item_type.image_url);
        }
    }

    public void SetWidth (int x)
    {
        // Keeps the background's aspect ratio: 200 by 100 resized to 300 wide gives a ratio of 0.5
        // and a height of 150, and the card's BoxCollider is sized to match.
        float origRatio = (float)background.height / background.width;

        background.width = x;
        background.height = Mathf.RoundToInt(x * origRatio);
        BoxCollider bc = GetComponent<BoxCollider>();
        bc.size = new Vector3(background.width, background.height, 0);
    }

	public void OnClickInfo()
	{
		Tutorial.GetInstance().HideEvent();
		
		// The tooltip modal receives the offer in shop mode and the item in inventory mode.
		IModalWindow m = UIController.GetInstance().ShowModal("SHOP_INVENTORY_TOOLTIP");

		if (mode == Mode.SHOP)
		{
			m.SetData(_offer);
		}
		else
		{
			m.SetData(_item);
		}		
	}

    /// <summary>
    /// Shows the club lock explanation with a single button id of -1000, which no handler here
    /// checks, and no callback target.
    /// </summary>
    public void OnClickClubLock()
    {
        UIController.GetInstance().ShowMessageBox(
				MessageBoxController.Type.INFORMATION,
				Localization.Get("tooltip_clubLock"), 
				new int[]{-1000}, 
				new MessageBoxController.ButtonType[]{MessageBoxController.ButtonType.GREEN}, 
				new string[]{Localization.Get("ok_UC")},
				null,
				NGUIText.Alignment.Left);
    }

    /// <summary>
    /// Same info box as the club lock, with the player lock text.
    /// </summary>
    public void OnClickPlayerLock()
    {
        UIController.GetInstance().ShowMessageBox(
				MessageBoxController.Type.INFORMATION, 
				Localization.Get("tooltip_playerLock"),
				new int[]{-1000}, 
				new MessageBoxController.ButtonType[]{MessageBoxController.ButtonType.GREEN}, 
				new string[]{Localization.Get("ok_UC")},
				null,
				NGUIText.Alignment.Left);
    }
}
