/*
 * Shows the uses left on an equipped gadget of the configured type, or a hook or bait for
 * HOOK_OR_BAIT. When the count changes, a "+n"/"-n" label rises and fades. Update calls FindItem
 * when the game enters Casting, or during ReelIn when nothing is held. It hides the slot once uses
 * reach zero. It compares the equipped item's uses_left with lastUses to start the delta
 * animation. A click opens the inventory modal when allowed. OnClickClose re-equips everything
 * except the shown item type and restarts play through GameController.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;

public class PermaGadget : UIComponent
{
	/// <summary>
	/// DELTA_TIME is how many seconds the delta label lives. DELTA_DISTANCE is how many local units
	/// it rises over that time.
	/// </summary>
	public const float DELTA_TIME = 2f;

	public const int DELTA_DISTANCE = 40;

	private const float CLOSE_TIME = 2f;

	public UILabel count;

	public OfferImage item;

	public UIButton btnClose;

	public UILabel delta;

	public UISprite background;

	private int currentUses;

	private int lastUses;

	private Color colNegative = new Color32(230, 52, 41, byte.MaxValue);

	private Color colPositive = new Color32(0, 160, 32, byte.MaxValue);

	private UISprite closeSprite;

	private bool overClose;

	private bool overGadget;

	private float tDelta;

	private Vector3 deltaPos;

	private UIController ui;

	private bool isClickable;

	private Color backgroundColor;

	private Camera uiCam;

	[SerializeField]
	private ItemType.GadgetType gadgetType;

	[SerializeField]
	private ItemType.Type itemType;

	[SerializeField]
	private UISprite deltaBack;

	private UIWidget widget;

	private bool isCloseMode;

	private float closeTimer;

	private bool isMouseDown;

	private GameController.State lastState;

	private GameController gc;

	private Item currentItem;

	private float deltaBackSize;

	private ItemPanel _parent;

	private int currentItemId = -1;

	private int currentId = -1;

	private string tooltip = string.Empty;

	public PermaGadget()
	{
	}

	private void Awake()
	{
		overClose = (overGadget = false);
		// A lastUses of -1 means there is no baseline yet. The first reading afterwards only
		// records the count.
		lastUses = -1;
		ui = UIController.GetInstance();
		if (delta != null)
		{
			deltaPos = delta.cachedTransform.localPosition;
			delta.alpha = 0f;
		}
		if (deltaBack != null)
		{
			deltaBackSize = deltaBack.width;
			deltaBack.alpha = 0f;
		}
		widget = GetComponent<UIWidget>();
		uiCam = NGUITools.FindCameraForLayer(25);
	}

	private new void Start()
	{
		base.Start();
	}

	private void SetCloseMode(bool b)
	{
		btnClose.gameObject.SetActive(b);
		isCloseMode = b;
		closeTimer = 0f;
		if (b)
		{
			btnClose.isEnabled = true;
		}
	}

	private void Update()
	{
		if (ui.IsModalViewVisible() || !ui.isViewActive || !ItemSlot.CanOpenShop())
		{
			isClickable = false;
		}
		else
		{
			isClickable = true;
		}
		if (gc == null)
		{
			gc = GameController.GetInstance();
		}
		if (gadgetType != ItemType.GadgetType.UNKNOWN && _interface != null && gc != null)
		{
			// Fires only on the frame the state changes into Casting.
			if (gc.state != lastState && gc.state == GameController.State.Casting)
			{
				FindItem();
			}
			if (currentItem != null && currentItem.condition.uses_left == 0)
			{
				SetVisible(false);
				currentItem = null;
				currentItemId = -1;
			}
			if (currentItem == null && gc.state == GameController.State.ReelIn)
			{
				FindItem();
			}
			lastState = gc.state;
		}
		if (_interface != null && _interface.equipped_items != null)
		{
			foreach (Item item in _interface.equipped_items)
			{
				if (item.item_type_id == currentItemId)
				{
					currentUses = item.condition.uses_left;
					if (lastUses == -1)
					{
						lastUses = currentUses;
					}
					else if (lastUses != currentUses && item.id == currentId)
					{
						int change = currentUses - lastUses;
						if (delta != null)
						{
							// If lastUses was 5 and currentUses is 4, the label reads "-1" in the
							// negative colour and the use sound plays.
							delta.text = ((change > 0) ? "+" : string.Empty) + change.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
							tDelta = DELTA_TIME;
							delta.cachedTransform.localPosition = deltaPos;
							delta.alpha = 1f;
							delta.color = ((change > 0) ? colPositive : colNegative);
							if (change < 0)
							{
								StartCoroutine(PlaySound("SoundBundleIngame/use_gadget.wav"));
							}
						}
						lastUses = currentUses;
						count.text = currentUses.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
						if (currentUses == 0)
						{
							currentItemId = -1;
							currentItem = null;
							SetVisible(false);
						}
					}
					break;
				}
			}
		}
		// The animation runs only while no modal is up and the parent panel is fully visible.
		// Otherwise the label is hidden, and tDelta keeps its value until it can resume.
		if (tDelta > 0f && !ui.IsModalViewVisible() && _parent != null && _parent.IsFullyVisible())
		{
			tDelta = Mathf.Max(0f, tDelta - Time.deltaTime);
			// At tDelta 1.5 the label sits 40 * (1 - 0.75) = 10 units up; at 0 it sits the full 40
			// units up.
			delta.cachedTransform.localPosition = new Vector3(deltaPos.x, deltaPos.y + DELTA_DISTANCE * (1f - tDelta / DELTA_TIME), 0f);
			// Alpha fades from 1 to 0 over the last second.
			if (tDelta < 1f)
			{
				delta.alpha = tDelta / 1f;
			}
			else
			{
				delta.alpha = 1f;
			}
			if (deltaBack != null)
			{
				if (tDelta > 1f && !delta.text.StartsWith("+"))
				{
					// During the first second (tDelta from 2 down to 1) the width follows 1 -
					// (2(tDelta-1) - 1)^2 of the full size. That is 0 at both ends and full at
					// 1.5. It applies only to labels that do not start with "+".
					deltaBack.width = Mathf.RoundToInt((1f - Mathf.Pow(-1f + (tDelta - 1f) / 1f * 2f, 2f)) * deltaBackSize);
					deltaBack.alpha = 1f;
				}
				else
				{
					deltaBack.alpha = 0f;
				}
			}
		}
		else
		{
			delta.alpha = 0f;
		}
	}

	public void SetData(Item _item, ItemPanel pa)
	{
		_parent = pa;
		// Only USES-type items set the count, image, ids and tooltip. Other items just hide the
		// count, but they still become currentItem.
		if (_item.condition.type == Condition.Type.USES)
		{
			currentUses = _item.condition.uses_left;
			count.text = currentUses.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
			item.SetImageFromURL(_item.item_type.image_url);
			currentItemId = _item.item_type_id;
			currentId = _item.id;
			tooltip = new StringBuilder().Append(_item.item_type.name).Append(" - ").Append(_item.item_type.description).ToString();
		}
		else
		{
			count.cachedGameObject.SetActive(false);
		}
		currentItem = _item;
	}

	protected override string GetTooltipText()
	{
		// Turns literal backslash-n sequences into line breaks. Returning null while a modal is up
		// suppresses the tooltip.
		string text = MonoSingleton<ConfigController>.GetInstance().FormatDescription(tooltip.Replace("\\n", "\n"));
		if (UIController.GetInstance().IsModalViewVisible())
		{
			text = null;
		}
		return text;
	}

	private void OnHoverClose(GameObject g, bool b)
	{
		overClose = b;
	}

	private void OnHover(bool b)
	{
	}

	private IEnumerator PlaySound(string s)
	{
		yield return StartCoroutine(MonoSingleton<AssetBundleController>.GetInstance().LoadAsset(s, delegate(UnityEngine.Object obj)
		{
			AudioController.GetInstance().PlaySound((AudioClip)obj);
		}));
	}

	private void OnClick()
	{
		if (isClickable)
		{
			UIController.GetInstance().ShowModal("SHOP_INVENTORY", new int[2]
			{
				(int)ShopInventoryController.Mode.INVENTORY,
				4
			});
		}
	}

	private void OnPress(bool b)
	{
		isMouseDown = b;
		if (!b)
		{
			closeTimer = 0f;
		}
	}

	private void OnClickClose()
	{
		// Shrinks the gadget and deactivates the view until re-equipping finishes and the callback
		// reactivates it.
		base.gameObject.transform.localScale = 0.0001f * Vector3.one;
		UIController.GetInstance().ActivateView(false, true);
		// Leaves out every equipped item whose type id matches the shown one.
		System.Collections.ArrayList keptItems = new System.Collections.ArrayList();
		foreach (Item item in _interface.equipped_items)
		{
			if (item.item_type_id != currentItemId)
			{
				keptItems.Add(item);
			}
		}
		Tooltip.Hide();
		StartCoroutine(PlaySound("CommonSoundBundle/ausruesten.wav"));
		_interface.Equip(MonoSingleton<ConfigController>.GetInstance().CurrentSpot, keptItems, delegate(Item[] items)
		{
			GameController.GetInstance().EquipItemsAndStart(items, delegate
			{
				UIController.GetInstance().ActivateView(true);
			});
		});
	}

	private void SetVisible(bool b)
	{
		count.cachedGameObject.SetActive(b);
		item.gameObject.SetActive(b);
	}

	private void FindItem()
	{
		bool isVisible = false;
		for (int i = 0; i < _interface.equipped_items.Length; i++)
		{
			// Matches a gadget of this gadgetType with uses left, or, for HOOK_OR_BAIT, any
			// non-gadget of itemType, where uses are not checked. The first match wins, and
			// lastUses is reset so the next reading becomes the baseline.
			if ((_interface.equipped_items[i].item_type.gadget_type == gadgetType && _interface.equipped_items[i].condition.uses_left > 0) || (_interface.equipped_items[i].item_type.type != ItemType.Type.GADGET && gadgetType == ItemType.GadgetType.HOOK_OR_BAIT && _interface.equipped_items[i].item_type.type == itemType))
			{
				SetData(_interface.equipped_items[i], _parent);
				isVisible = true;
				lastUses = -1;
				break;
			}
		}
		SetVisible(isVisible);
		if (!isVisible)
		{
			currentItem = null;
			currentItemId = -1;
		}
	}
}
