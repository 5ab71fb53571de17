/*
 * Drives one equipment slot, showing the equipped item of itemType at position itemIndex among the
 * non-permanent items of that type. Each Update rescans the equipped items and compares the match
 * with currentItem from the previous scan. It then loads the picture, shows durability, uses or
 * time left, flashes a newly filled slot, animates a +N label when uses grow, colours the
 * background and decides whether the slot is clickable. Clicks open the shop inventory on the
 * type's tab or use a gadget. Hovering over a repairable item reports to the ItemPanel set by
 * SetParent, which Update also reads.
 */
using System;
using System.Collections;
using TheFishingClub.Analytics;
using UnityEngine;

public class ItemSlot : UIComponent
{
	/// <summary>
	/// Set by ItemPanel; OnHover calls it with the hover state and this slot's game object.
	/// </summary>
	public delOnShowRepair repairListener { get; set; }

	public void SetParent(ItemPanel _p)
	{
		this._parent = _p;
	}

	private void Awake()
	{
		this.ui = UIController.GetInstance();
		// The gain label starts hidden, and its current position becomes the base of its rise
		// animation.
		if (this.delta != null)
		{
			this.delta.alpha = 0f;
			this.deltaPos = this.delta.transform.localPosition;
		}
	}

	private void Start()
	{
		base.Start();
		this.click = base.GetComponent<ButtonClick>();
		this.conditionBar.SetVisible(false);
		this.pieces.SetActive(false);
		this.itemName = null;
		this.item.mainTexture = null;
		// The slot starts empty: no name, no picture, with the type's watermark and the click hint
		// shown.
		this.SetWatermark(true);
		this.spinner.Hide();
		this._collider = base.GetComponent<Collider>();
		this.widget = base.GetComponent<UIWidget>();
	}

	private void SetWatermark(bool activate)
	{
		// All five watermarks are hidden first, so at most the one for itemType ends up shown.
		this.watermark_rod.cachedGameObject.SetActive(false);
		this.watermark_line.cachedGameObject.SetActive(false);
		this.watermark_hook.cachedGameObject.SetActive(false);
		this.watermark_bait.cachedGameObject.SetActive(false);
		this.watermark_gadget.cachedGameObject.SetActive(false);
		if (activate)
		{
			switch (this.itemType)
			{
			case ItemType.Type.LINE:
				this.watermark_line.cachedGameObject.SetActive(true);
				break;
			case ItemType.Type.GADGET:
				this.watermark_gadget.cachedGameObject.SetActive(true);
				break;
			case ItemType.Type.BAIT:
				this.watermark_bait.cachedGameObject.SetActive(true);
				break;
			case ItemType.Type.ROD:
				this.watermark_rod.cachedGameObject.SetActive(true);
				break;
			case ItemType.Type.HOOK:
				this.watermark_hook.cachedGameObject.SetActive(true);
				break;
			}
		}
		this.clickHere.cachedGameObject.SetActive(activate);
	}

	private void OnEnable()
	{
		// currentItemId is -1 when the last scan found nothing. It starts at -2, but Start, which
		// runs after the first OnEnable, shows the watermark anyway.
		this.SetWatermark(this.currentItemId == -1);
		this.spinner.Hide();
	}

	private void Update()
	{
		// tFlash counts down from FLASH_TIME while a picture is shown and no modal is open;
		// (cos(k·t) + 1) / 2 keeps alpha within 0..1, and alpha is 1 once t reaches 0.
		if (this.item.mainTexture != null && this.tFlash > 0f && !UIController.GetInstance().IsModalViewVisible())
		{
			this.tFlash = Mathf.Max(0f, this.tFlash - Time.deltaTime);
			this.item.alpha = (Mathf.Cos(10.471975f * this.tFlash) + 1f) * 0.5f;
		}
		else if (this.tFlash == 0f)
		{
			this.item.alpha = 1f;
		}
		GameController game = GameController.GetInstance();
		this.tBlink += Time.deltaTime;
		if (this.currentItem == null)
		{
			// An empty gadget slot at itemIndex 1 is hidden while no non-permanent gadget is
			// equipped.
			this.widget.alpha = ((this.itemType != ItemType.Type.GADGET || this.itemIndex != 1 || this.currentItem != null || this.equippedGadgets != 0) ? 1f : 0f);
			if (this.itemType != ItemType.Type.GADGET)
			{
				// Blinks the hint once per second: tBlink 0 gives alpha 0.5, and tBlink 0.5 gives
				// 1.
				this.clickHere.alpha = (Mathf.Sin(Mathf.Repeat(this.tBlink, 1f) * 3.1415927f) + 1f) / 2f;
				this.clickHere.cachedGameObject.SetActive(true);
			}
			else
			{
				// Empty gadget slots are only shown while the game is in Targeting or
				// EquipmentMissing.
				this.widget.alpha = ((game.state == GameController.State.Targeting || game.state == GameController.State.EquipmentMissing) ? this.widget.alpha : 0f);
				this.clickHere.cachedGameObject.SetActive(this.widget.alpha == 1f);
			}
		}
		else if (this.currentItem != null && this.itemType == ItemType.Type.GADGET)
		{
			this.widget.alpha = 1f;
		}
		// Clicks are blocked while a modal is open and on the hidden gadget slot described above.
		this._collider.enabled = !UIController.GetInstance().IsModalViewVisible() && (!(this.itemType == ItemType.Type.GADGET) || this.itemIndex != 1 || this.currentItem != null || this.equippedGadgets != 0);
		// Over the 2 s of tDelta the label rises 40 units: tDelta 2 gives an offset of 0, 1 gives
		// 20 and 0 gives 40. It stays opaque for the first second and fades over the last. The
		// animation pauses while a modal is open or the panel is not fully visible.
		if (this.tDelta > 0f && !this.ui.IsModalViewVisible() && this._parent.IsFullyVisible())
		{
			this.tDelta = Mathf.Max(0f, this.tDelta - Time.deltaTime);
			this.delta.cachedTransform.localPosition = new Vector3(this.deltaPos.x, this.deltaPos.y + 40f * (1f - this.tDelta / 2f), 0f);
			if (this.tDelta < 1f)
			{
				this.delta.alpha = this.tDelta / 1f;
			}
			else
			{
				this.delta.alpha = 1f;
			}
		}
		if (this._interface.equipped_items != null)
		{
			int foundTypeId = -1;
			int typeIndex = 0;
			string foundName = null;
			Item item = null;
			bool itemChanged = false;
			// Counts matching items in list order, skipping permanent gadgets. Example: a gadget
			// slot with itemIndex 1 over [rod, permanent gadget, gadget A, gadget B] takes gadget
			// B.
			for (int i = 0; i < this._interface.equipped_items.Length; i++)
			{
				Item equipped = this._interface.equipped_items[i];
				if (equipped.item_type.type == this.itemType && (equipped.item_type.type != ItemType.Type.GADGET || !Gadget.IsPermanent(equipped.item_type.gadget_type)))
				{
					if (typeIndex == this.itemIndex)
					{
						if ((this.currentItem != null && this.currentItem.id != equipped.id) || this.currentItem == null)
						{
							itemChanged = true;
						}
						item = equipped;
						foundTypeId = equipped.item_type_id;
						foundName = equipped.item_type.name;
						break;
					}
					typeIndex++;
				}
			}
			// This count drives the hiding of gadget slot 1.
			this.equippedGadgets = 0;
			for (int j = 0; j < this._interface.equipped_items.Length; j++)
			{
				Item equipped = this._interface.equipped_items[j];
				if (equipped.item_type.type == ItemType.Type.GADGET && !Gadget.IsPermanent(equipped.item_type.gadget_type))
				{
					this.equippedGadgets++;
				}
			}
			// The item at this position is gone, so the slot goes back to its empty look.
			if (foundTypeId == -1 && this.currentItem != null)
			{
				this.spinner.Hide();
				this.currentItem = null;
				this.itemName = null;
				this.item.mainTexture = null;
				this.imageUrl = null;
				this.pieces.SetActive(false);
				this.conditionBar.SetVisible(false);
				this.SetWatermark(true);
			}
			else if (foundTypeId != -1)
			{
				// This compares references, so any other Item instance, even one with the same id,
				// reloads the picture.
				if (this.currentItem != item)
				{
					if (item != null)
					{
						this.LoadImage(item.item_type.image_url);
					}
					else
					{
						this.item.mainTexture = null;
					}
				}
				this.itemName = foundName;
				if (item.condition.type == Condition.Type.DURABILITY)
				{
					this.pieces.SetActive(false);
					this.conditionBar.SetVisible(true);
					// For a new item, the last value is taken from the item itself. For the same
					// instance, the bar is redrawn only when its durability has changed since the
					// last redraw.
					if (this.currentItem != item)
					{
						this.lastDurability = item.condition.durability_left;
					}
					if (item != this.currentItem || (this.currentItem != null && this.lastDurability != this.currentItem.condition.durability_left))
					{
						this.SetCondition(item);
						this.lastDurability = item.condition.durability_left;
					}
				}
				else
				{
					this.conditionBar.SetVisible(false);
					if (item.condition.type != Condition.Type.INVALID)
					{
						this.pieces.SetActive(true);
						if (item.condition.type == Condition.Type.USES)
						{
							if (item != this.currentItem || (this.currentItem != null && this.currentItem.condition.uses_left != item.condition.uses_left))
							{
								this.pieces.SetText(item.condition.uses_left.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo));
							}
						}
						else if (item.condition.type == Condition.Type.DURATION)
						{
							// Above one minute the text shows hours and minutes: 3725 s gives 62
							// minutes, 1 hour, and 01:02. At one minute or less it shows whole
							// seconds.
							this.secondsLeft = item.condition.duration_left.totalTimeSeconds;
							if (this.secondsLeft > 60f)
							{
								int minutesLeft = Mathf.FloorToInt(this.secondsLeft / 60f);
								int hoursLeft = Mathf.FloorToInt(minutesLeft / 60f);
								this.pieces.SetText(hoursLeft.ToString("D2") + ":" + (minutesLeft % 60).ToString("D2") + Localization.Get("abbrHour"));
							}
							else
							{
								this.pieces.SetText(((int)this.secondsLeft).ToString("N0") + Localization.Get("abbrSecond"));
								if (this.secondsLeft < 10f)
								{
									// Under 10 s the count blinks every half second: 9.3 s gives
									// 18, which is even, so the count is hidden; 9.6 s gives 19,
									// so it stays shown. pieces is activated again on every Update
									// before this check.
									if (Mathf.FloorToInt(this.secondsLeft / 0.5f) % 2 == 0)
									{
										this.pieces.SetActive(false);
									}
								}
							}
						}
					}
					else
					{
						this.pieces.SetActive(false);
					}
				}
			}
			// currentItem still holds the previous scan's item at this point. When that item kept
			// its type and its uses rose, the gain shows as +N for 2 s: 3 uses before and 8 now
			// give +5.
			if (this.currentItem != null && this.lastItemId == this.currentItem.item_type_id && this.currentItem.condition.type == Condition.Type.USES && this.currentItem.condition.uses_left > this.lastUses && this.delta != null)
			{
				this.tDelta = 2f;
				int usesGained = this.currentItem.condition.uses_left - this.lastUses;
				this.delta.text = "+" + usesGained.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
				this.delta.alpha = 0f;
			}
			if (this.currentItem != null)
			{
				this.lastUses = this.currentItem.condition.uses_left;
				this.lastItemId = this.currentItem.item_type_id;
			}
			else
			{
				this.lastUses = -1;
				this.lastItemId = -1;
			}
			this.currentItemId = foundTypeId;
			// lastItemId was just taken from the previous item, so this fires when the found type
			// differs. The watermark then follows whether the slot is empty, and a newly filled
			// slot flashes for FLASH_TIME.
			if (this.currentItemId != this.lastItemId)
			{
				this.SetWatermark(this.currentItemId == -1);
				if (this.currentItemId != -1)
				{
					this.tFlash = ItemSlot.FLASH_TIME;
				}
			}
			// A new item instance gets its bar or uses count right away.
			if (item != null && item != this.currentItem)
			{
				if (item.condition.type == Condition.Type.DURABILITY)
				{
					this.SetCondition(item);
				}
				else if (item.condition.type == Condition.Type.USES)
				{
					this.pieces.SetText(item.condition.uses_left.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo));
				}
			}
			// Stored last, so every check above compares against the previous scan.
			this.currentItem = item;
			this.UpdateColor(item);
			this.SetClickable();
		}
	}

	private void LoadImage(string url)
	{
		// The old picture is cleared, and the spinner stays until OnImageLoaded accepts this url.
		this.item.mainTexture = null;
		this.spinner.Show();
		this.imageUrl = url;
		ImageProxy.GetImage(url, new delOnImageLoaded(this.OnImageLoaded));
	}

	private void OnImageLoaded(Texture t, string url)
	{
		// A picture asked for an item the slot no longer shows is dropped.
		if (url != this.imageUrl)
		{
			return;
		}
		t.filterMode = FilterMode.Trilinear;
		this.item.mainTexture = t;
		this.spinner.Hide();
	}

	public void SetCondition(Item item)
	{
		this._condition = item.condition.durability_left;
		this.conditionBar.SetValue(this._condition);
	}

	private void UpdateColor(Item _item)
	{
		// While the view is inactive, the background is plain white at the slot's alpha.
		if (!this.ui.isViewActive)
		{
			this.background.color = Color.white;
			this.background.alpha = this.alpha;
			return;
		}
		if (_item != null)
		{
			Color color = this.equippedColor;
			// Lines and rods are tinted by state. A damaged, clickable one gets repairColor when
			// the item can be used and clickHereColor when it can't; under the pointer, a damaged
			// one gets hoverColor.
			if (_item.item_type.type == ItemType.Type.LINE || _item.item_type.type == ItemType.Type.ROD)
			{
				if (!this.isHover)
				{
					if (_item.condition.durability_left < 1f && this.isClickable)
					{
						if (_item.condition.CanUse())
						{
							color = this.repairColor;
						}
						else
						{
							color = this.clickHereColor;
						}
					}
					else
					{
						color = this.equippedColor;
					}
				}
				else
				{
					color = ((_item.condition.durability_left >= 1f) ? this.equippedColor : this.hoverColor);
				}
			}
			this.background.color = color;
		}
		else if (this.itemType == ItemType.Type.GADGET)
		{
			this.background.color = Color.white;
		}
		else
		{
			this.background.color = this.clickHereColor;
		}
		// A clickable gadget overrides the colour with activateColor and shows its key sprite;
		// every other case hides the key.
		if (this.isClickable)
		{
			if (_item != null && _item.item_type.type == ItemType.Type.GADGET)
			{
				this.background.color = this.activateColor;
				if (this.key != null)
				{
					this.key.cachedGameObject.SetActive(true);
				}
			}
			else if (this.key != null)
			{
				this.key.cachedGameObject.SetActive(false);
			}
		}
		else if (this.key != null)
		{
			this.key.cachedGameObject.SetActive(false);
		}
		this.background.alpha = this.alpha;
	}

	private void OpenShopInventory()
	{
		// Tab 0 covers rods and any type not listed; line is 1, hook 2, bait 3 and gadget 4.
		int tabIndex = 0;
		if (this.itemType == ItemType.Type.LINE)
		{
			tabIndex = 1;
		}
		else if (this.itemType == ItemType.Type.HOOK)
		{
			tabIndex = 2;
		}
		else if (this.itemType == ItemType.Type.BAIT)
		{
			tabIndex = 3;
		}
		else if (this.itemType == ItemType.Type.GADGET)
		{
			tabIndex = 4;
		}
		UIController.GetInstance().ShowModal("SHOP_INVENTORY", new int[] { (int)ShopInventoryController.Mode.INVENTORY, tabIndex });
	}

	private void OnClick()
	{
		if (this._interface == null)
		{
			this._interface = FishingClubInterface.GetInstance();
		}
		// A filled slot that is not clickable ignores clicks; an empty slot goes on to the shop
		// checks.
		if (!this.isClickable && this.currentItem != null)
		{
			return;
		}
		if (this.currentItem == null)
		{
			if (this.itemType != ItemType.Type.GADGET)
			{
				this.OpenShopInventory();
			}
			else if (ItemSlot.CanOpenShop())
			{
				this.OpenShopInventory();
			}
		}
		else if (this.currentItem.item_type.type == ItemType.Type.GADGET)
		{
			// Using a gadget sends an analytics event named Use:Gadget: followed by the item type
			// id.
			this.currentItem.Use();
			Analytics.CustomEvent(string.Format("Use:Gadget:{0:d}", this.currentItem.item_type_id), null);
		}
		else
		{
			this.OpenShopInventory();
		}
	}

	private bool CheckEquipped(Item it)
	{
		foreach (Item item in this._interface.equipped_items)
		{
			if (item.id == it.id)
			{
				return true;
			}
		}
		return false;
	}

	private void SwitchInventory()
	{
		// Looks for the next equippable item of the same type after the current one in inventory
		// order, wrapping round. Example: with length 5 and the current item at index 3, it checks
		// 4, 0, 1 and 2, never revisiting the current position. If the current item isn't in the
		// inventory, nothing happens.
		int inventoryIndex = -1;
		int equippedIndex = -1;
		for (int i = 0; i < this._interface.inventory.Length; i++)
		{
			if (this._interface.inventory[i].id == this.currentItem.id)
			{
				inventoryIndex = i;
				break;
			}
		}
		if (inventoryIndex != -1)
		{
			for (int j = 0; j < this._interface.equipped_items.Length; j++)
			{
				if (this._interface.equipped_items[j].id == this.currentItem.id)
				{
					equippedIndex = j;
					break;
				}
			}
			for (int k = 0; k < this._interface.inventory.Length - 1; k++)
			{
				inventoryIndex++;
				Item item = this._interface.inventory[inventoryIndex % this._interface.inventory.Length];
				if (item.id != this.currentItem.id && item.item_type.type == this.currentItem.item_type.type && item.can_equip && !this.CheckEquipped(item))
				{
					// The equipped list is copied with the found item at the current item's index
					// and sent with Equip for the current spot; the reply starts the game's
					// EquipItem coroutine.
					ArrayList equipment = new ArrayList();
					foreach (Item equipped in this._interface.equipped_items)
					{
						equipment.Add(equipped);
					}
					Item replaced = (Item)equipment[equippedIndex];
					equipment[equippedIndex] = item;
					this._interface.Equip(MonoSingleton<ConfigController>.GetInstance().CurrentSpot, equipment, delegate(Item[] items)
					{
						base.StartCoroutine(GameController.GetInstance().EquipItem(item));
					});
					break;
				}
			}
		}
	}

	private void OnHover(bool b)
	{
		// Slots that aren't clickable keep no hover state.
		if (!this.isClickable)
		{
			return;
		}
		this.isHover = b;
		// The panel is told about both hover start and hover end, but only while the item is
		// repairable.
		if (this.CheckRepair(this.currentItem))
		{
			this.repairListener(b, base.gameObject);
		}
	}

	private bool CheckRepair(Item item)
	{
		// Repairable means a durability item below full, of a repairable type, with a repair
		// price.
		return item != null && item.condition.type == Condition.Type.DURABILITY && item.condition.durability_left < 1f && item.item_type.repairable && item.repair_price != null;
	}

	protected override string GetTooltipText()
	{
		string text = string.Empty;
		// Precedence: first a repair prompt with the first repair price as a whole number, then
		// name and description, then the equip-or-buy hint when the shop can open, otherwise empty
		// text. Literal backslash-n pairs become line breaks.
		if (this.CheckRepair(this.currentItem) && this.isClickable)
		{
			text = Localization.Get("clickToRepair_colon") + this.currentItem.repair_price.prices[0].quantity.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo) + " " + Localization.Get("cash");
		}
		else if (this.currentItem != null)
		{
			text = this.itemName + " - " + this.currentItem.item_type.description;
		}
		else if (ItemSlot.CanOpenShop())
		{
			text = Localization.Get("clickToEquipOrBuy");
		}
		return MonoSingleton<ConfigController>.GetInstance().FormatDescription(text.Replace("\\n", "\n"));
	}

	public static bool CanOpenShop()
	{
		GameController.State state = GameController.GetInstance().state;
		// The shop only opens in EquipmentMissing, Targeting or BoatTargeting.
		return state == GameController.State.EquipmentMissing || state == GameController.State.Targeting || state == GameController.State.BoatTargeting;
	}

	private void SetClickable()
	{
		bool canClick = false;
		if (GameController.GetInstance() == null)
		{
			return;
		}
		if (this.itemType != ItemType.Type.GADGET)
		{
			if (ItemSlot.CanOpenShop())
			{
				canClick = true;
			}
		}
		else
		{
			// A gadget slot is clickable only when it holds an item of a usable gadget type that
			// can be used now.
			canClick = this.currentItem != null && Gadget.IsUsable(this.currentItem.item_type.gadget_type) && this.currentItem.CanUse();
		}
		if (!canClick)
		{
			this.isHover = false;
		}
		// Clicks also need the parent panel to be set, not blocked during repair, and the view to
		// be active; the ButtonClick follows the result.
		this.isClickable = canClick && this._parent != null && !this._parent.blockDuringRepair && this.ui.isViewActive;
		this.click.isEnabled = this.isClickable;
	}

	private const float FLASH_TIME = 3f;

	public ItemType.Type itemType;

	/// <summary>
	/// Position among the equipped items of itemType, excluding permanent gadgets, counted from 0.
	/// </summary>
	public int itemIndex;

	public ConditionBar conditionBar;

	public BackgroundLabel pieces;

	private float tDelta;

	[SerializeField]
	private UILabel delta;

	private Vector3 deltaPos;

	private string itemName;

	// The url of the picture asked for the item shown; null while the slot is empty.
	private string imageUrl;

	private Item currentItem;

	private float secondsLeft;

	public UISprite background;

	public UITexture item;

	public Spinner spinner;

	public UISprite watermark_rod;

	public UISprite watermark_line;

	public UISprite watermark_hook;

	public UISprite watermark_bait;

	public UISprite watermark_gadget;

	public UISprite key;

	public UILabel clickHere;

	private bool isClickable;

	private UIWidget widget;

	private Color lastColor;

	/// <summary>
	/// The background alpha applied on every UpdateColor path.
	/// </summary>
	private float alpha = 0.33f;

	private bool isHover;

	private Collider _collider;

	private ButtonClick click;

	private float tBlink;

	private float tFlash;

	private ItemPanel _parent;

	private UIController ui;

	private Color hoverColor = Color.white;

	private Color equippedColor = Color.white;

	private Color repairColor = Color.white;

	private Color activateColor = new Color(0.70980394f, 0.9607843f, 0.28235295f);

	private Color clickHereColor = Color.white;

	private int equippedGadgets;

	private float _condition = 1f;

	/// <summary>
	/// Starting at -2 keeps the first scan apart from -1, the value for nothing found.
	/// </summary>
	private int currentItemId = -2;

	private int lastItemId = -1;

	/// <summary>
	/// -1 here means the previous scan found no item.
	/// </summary>
	private int lastUses = -1;

	private float lastDurability = -1f;

	private float lastSecondsLeft = -1f;
}
