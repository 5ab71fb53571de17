/*
 * Drives one modal window that works either as the player's gear inventory or as the shop, picked
 * by the first entry of the int array given to OnShow. OnShow resets caches and picks a starting
 * tab. Update then runs each frame while the window is visible: it turns a requested page into a
 * server request through FishingClubInterface, fills the UIGrid with reused or new ItemCards via
 * SetInventory or SetShopPage, and repositions and scrolls the grid. The loadPage/currentPage pair
 * drives reloads: setting currentPage to NONE makes the next Update load loadPage again. Equip
 * changes are collected in alEquipped by OnEquip and sent to the server by Equip when the
 * inventory closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopInventoryController : MonoBehaviour, IModalWindow {

	public enum Mode {INVENTORY, SHOP}

	public enum Page {NONE, ROD, LINE, HOOK, BAIT, GADGET, SPECIALS, HARDCURRENCY, SOFTCURRENCY, CLUBDEALS, HOTDEALS}

	/// <summary>
	/// Tab flags are powers of two, 2 raised to a tab's tabIndex, the same bit that EnableTabs
	/// tests against tabMask; for example TAB_BAIT 8 is 2^3, the bait tab at index 3.
	/// </summary>
	public const int TAB_ROD = 1;
	public const int TAB_LINE = 2;
	public const int TAB_HOOK = 4;
	public const int TAB_BAIT = 8;
	public const int TAB_GADGET = 16;
	public const int TAB_DEALS = 32;
	public const int TAB_HCURRENCY = 64;
	public const int TAB_SCURRENCY = 128;
	public const int TAB_HOTDEALS = 512;
	private const int MAX_GADGETS = 4;

	public UIGrid contentGrid;
	public GameObject itemCard;
	public SI_RepairPanel repairPanel;
	public GameObject filterPanel;
	public GameObject[] shopTabs;
	public UIPanel itemPanel;
	public UIButton btnNavigateLeft;
	public UIButton btnNavigateRight;
	public GameObject btnClose;
	public ItemTooltip itemTooltip;
	public ShopEffects effects;
	public UISprite backShop;
	public UISprite backInventory;
	public GameObject emptyMessage;
	[SerializeField] private UILabel emptyMessageLabel;
	[SerializeField] private ColorButton emptyMessageButton;
	public UIToggle cbShowAll;
	public UIScrollView scrollView;
	public BoxCollider[] tabCollider;
	public ColorButton btnShop;
	public ShopSelectionPanel categorySelection;
	public UIButton btnBack;
	public BackgroundLabel lblCategory;
	public UILabel header;
	public UIButton btnAddCash;
	public UIButton btnAddGoldfishes;
	public GameObject wallet;

	private Mode mode;
	/// <summary>
	/// currentPage is the page whose content is shown and loadPage is the page requested; Update
	/// loads content whenever the two differ.
	/// </summary>
	private Page currentPage = Page.NONE;
	private Page loadPage = Page.NONE;
	private FishingClubInterface _interface;
	private Item[] items;
	private Offer[] offers;
	/// <summary>
	/// isLoading stops Update from sending the same request again on later frames while loadContent
	/// waits for the server callback to clear it.
	/// </summary>
	private bool isLoading = false;
	private bool isFirstOpen = false;
	private bool loadContent = false;


	private ShopTab[] tabs;
	/// <summary>
	/// Tab index that OnShow asks for; the next visible Update opens it and resets this to -1.
	/// </summary>
	private int activateTab = -1;

	/// <summary>
	/// Working copy of the equipped items, edited by OnEquip and sent to the server by Equip, so
	/// the interface's own list is not changed until then.
	/// </summary>
	private ArrayList alEquipped;
	/// <summary>
	/// Cards filled for the current page, in the same order as the grid children.
	/// </summary>
	private ArrayList alItems;



	private bool needsReposition = false;
	private int forceColumnIndex = -1;
	private ScrollHandler scroller;
	/// <summary>
	/// columnIndex is the grid column passed to ScrollToIndex; maxColumnIndex is the highest column
	/// the right navigate button may reach.
	/// </summary>
	private int columnIndex = 0;
	private int maxColumnIndex = 0;
	private Vector4 panelClip;
	private int totalRepair = 0;
	/// <summary>
	/// Bit mask of enabled tabs; OnShow replaces this starting value with param[2] or 0x3FF.
	/// </summary>
	private int tabMask = 255;
	private bool wasAutoEquipped = false;
	private bool isVisible = false;
	/// <summary>
	/// Item type id whose offer the shop page scrolls to, taken from param[3]; 0 means no target.
	/// </summary>
	private int targetOffer = 0;
	private ModalController mc;
	private int currentTabIndex = 0;
	/// <summary>
	/// Last tab index opened per mode, reused when OnShow gets no explicit tab; lastTabIndex keeps
	/// the explicitly passed tab so the shop can send the player back to it.
	/// </summary>
	private int lastOpenedShop =-1;
	private int lastOpenedInventory = -1;
	private int lastTabIndex = 0;
	private bool forceReturnToInventory = false;
	/// <summary>
	/// Set by OnEquip; decides whether closing the inventory sends the equip request or just hides
	/// the modal.
	/// </summary>
	private bool sthHasChanged = false;
	private ItemType.Type currentItemType;
	/// <summary>
	/// Per-open caches of server results, cleared in OnShow; the shop reuses dictOffers when
	/// switching back to a tab.
	/// </summary>
	private Dictionary<ItemType.Type, Item[]> dictItems;
	private Dictionary<ShopTabType, Offer[]> dictOffers;
	private ShopTabType currentShopTab;
	private int cardWidth;
	private int cellWidth;
	private int cellHeight;
	private bool showLockedMessage;

	/// <summary>
	/// Caches the interface singleton and the child ShopTabs, and wires the scroll and repair
	/// callbacks. The clip region is stored so the panel offset can be restored later.
	/// </summary>
	void Awake() {
		_interface = FishingClubInterface.GetInstance();
		needsReposition = false;
		tabs = gameObject.GetComponentsInChildren<ShopTab>();
		activateTab = -1;
		alEquipped = new ArrayList();
		alItems = new ArrayList();
		scroller = contentGrid.GetComponent(typeof(ScrollHandler)) as ScrollHandler;
		if(btnNavigateLeft != null) {
			btnNavigateLeft.isEnabled = false;
			btnNavigateRight.isEnabled = false;
		}
		panelClip = itemPanel.finalClipRegion;
		repairPanel.listener = OnRepairAllCompleted;
		lastOpenedShop =-1;
		isVisible = false;
		scroller.onFinished = OnDragFinished;
		dictItems = new Dictionary<ItemType.Type, Item[]>();
		dictOffers = new Dictionary<ShopTabType, Offer[]>();
	}

	private void OnDragFinished() {
	}

	void Start() {
		loadPage = Page.NONE;
		isLoading = false;
		mc = GetComponent<ModalController>();
	}

	/// <summary>
	/// Runs when server content has arrived; it undoes the mc.Deactivate done in Update while
	/// loading and reapplies the tab mask.
	/// </summary>
	private void ActivateControls() {		
		mc.Activate();
		EnableTabs(tabMask);
		SetButtonStates();
	}

	/// <summary>
	/// Only the five gear pages have an item type; currency, specials and deal pages leave
	/// currentItemType as it was.
	/// </summary>
	private void SetCurrentItemType(Page p) {
		switch(p) {
			case Page.BAIT:
				currentItemType = ItemType.Type.BAIT;
				break;
			case Page.GADGET:
				currentItemType = ItemType.Type.GADGET;
				break;
			case Page.HOOK:
				currentItemType = ItemType.Type.HOOK;
				break;
			case Page.LINE:
				currentItemType = ItemType.Type.LINE;
				break;
			case Page.ROD:
				currentItemType = ItemType.Type.ROD;
				break;
		}
	}

	/// <summary>
	/// Both currency pages share the Real_Money offers; CLUBDEALS and NONE leave currentShopTab
	/// unchanged.
	/// </summary>
	private void SetCurrentShopTab(Page p) {
		switch(p) {
			case Page.BAIT:
				currentShopTab = ShopTabType.Bait;
				break;
			case Page.GADGET:
				currentShopTab = ShopTabType.Gadget;
				break;
			case Page.HOOK:
				currentShopTab = ShopTabType.Hook;
				break;
			case Page.LINE:
				currentShopTab = ShopTabType.Line;
				break;
			case Page.ROD:
				currentShopTab = ShopTabType.Rod;
				break;
			case Page.HARDCURRENCY:
			case Page.SOFTCURRENCY:
				currentShopTab = ShopTabType.Real_Money;
				break;
			case Page.SPECIALS:
				currentShopTab = ShopTabType.Special;
				break;
			case Page.HOTDEALS:
				currentShopTab = ShopTabType.Sale;
				break;
		}
	}

	/// <summary>
	/// Fills the grid from an inventory result. Existing grid children are reused in order, extra
	/// cards are created and leftovers destroyed.
	/// </summary>
	private void SetInventory(Item[] _items) {
		bool showAll = cbShowAll != null ? cbShowAll.value : true;
		// showAll is forced to true here, so FilterEquippableItems below receives false and shows
		// every card.
		showAll = true;
		dictItems[currentItemType] = _items;
		items = _items;

		if(contentGrid == null) {
			return;
		}

		int existing = contentGrid.transform.childCount;
		alItems.Clear();
		columnIndex = maxColumnIndex = 0;

		int count = 0;
		int usableInvItems = 0;
		int inventoryItems = 0;
		int spotItems = 0;


		bool foundAtInventory = false;
		bool foundAtSpot = false;

		foreach(Item item in items) {
			if(item == null) {
				continue;
			}

			ItemType.Type type = item.item_type.type;
			// Enum names are compared as strings, so ItemType ROD matches Page.ROD; items of other
			// types are skipped.
			if(type.ToString() == loadPage.ToString()) {
				count++;
				ItemCard card = null;

				// count is 1-based, so the card for the n-th matching item is child n-1 while that
				// many children exist.
				if(count > existing) {
					card = CreateCard();
				}
				else {
					card = contentGrid.transform.GetChild(count - 1).GetComponent(typeof(ItemCard)) as ItemCard;
				}

				alItems.Add(card);
				card.SetInventoryItem(item, CheckEquipped(item));

				// The card name holds a group letter and a three-digit counter: "a" for equippable
				// items usable at the spot, "h" for items that cannot be equipped, "z" for items
				// not usable at the spot; the third card, if not usable at the spot, becomes
				// "z003".
				string groupPrefix = "a";
				if(item.item_type.usable_at_spot==false) {
					groupPrefix = "z";
					spotItems++;
				} else if(item.can_equip == false) {
					groupPrefix = "h";
					inventoryItems++;
				} else {
					usableInvItems++;
				}
				card.gameObject.name = groupPrefix + count.ToString("D3");

				// Momentum grows 50 per started block of eight cards: 9 cards give ceil(9/8)*50 =
				// 100.
				scrollView.momentumAmount = Mathf.CeilToInt((float)count / 8) * 50;

				card.SetEquipListener(OnEquip);
				card.SetRepairListener(OnRepair);
				maxColumnIndex++;
				// Only the first equipped item found sets columnIndex, to its 1-based position
				// within its own group.
				if(columnIndex == 0) {
					foreach(Item it in _interface.equipped_items) {
						if(it.id == item.id) {
							columnIndex = groupPrefix == "a" ? usableInvItems : groupPrefix == "h" ? inventoryItems : spotItems;
							foundAtInventory = groupPrefix == "h";
							foundAtSpot = groupPrefix == "z";
							break;
						}
					}
				}
			}
		}
		// FilterEquippableItems writes columnIndex, so the value found above is saved and put
		// back.
		int savedColumnIndex = columnIndex;
		int equipCount = FilterEquippableItems(!showAll);
		columnIndex = savedColumnIndex;

		// The group offset is added and the position turned into a column of two cards; an
		// equipped item that is 2nd in group "h" after 5 usable items gives 2+5 = 7, then (7-1)/2
		// = 3.
		if(columnIndex != 0) {
			if(foundAtInventory) {
				columnIndex += usableInvItems;
			} else if(foundAtSpot) {
				columnIndex += usableInvItems+inventoryItems;
			}
			// the first 2 are visible
			columnIndex = (columnIndex - 1) / 2;
		}

		bool noItems = equipCount == 0;
		emptyMessage.SetActive(noItems);
		if(noItems) {
			emptyMessageButton.gameObject.SetActive(true);
			emptyMessageButton.SetEnabled(true);
			emptyMessageLabel.text = Localization.Get("inventoryNoItems");
		}

		//full screen?
		int halfCount = items.Length/2;
		if(halfCount < 4) {
			columnIndex = 0;
		} else {
			columnIndex = Mathf.Max(0, columnIndex);
		}

		//Remove any excess children
		for(int j=count;j<existing;j++) {
			if(contentGrid.transform.GetChild(j)!=null) {
				Destroy(contentGrid.transform.GetChild(j).gameObject);
			}
		}

		SetButtonStates();
		// Reposition and scrolling are done on the next Update, not here.
		needsReposition = true;
	}

	/// <summary>
	/// Filters offers for loadPage and fills the grid with shop cards, reusing children the same
	/// way SetInventory does.
	/// </summary>
	private void SetShopPage(Offer[] _offers, bool showAll = false) {
		// showAll is forced to false, so only offers available at the spot are kept.
		showAll = false;
		// Only the first result per tab is cached; later calls with another array do not replace
		// it.
		if(!dictOffers.ContainsKey(currentShopTab)) {
			dictOffers[currentShopTab] = _offers;
		}

		offers = _offers;

		if(!showAll) {
			ArrayList availableOffers = new ArrayList();
			if(offers != null) {
				foreach(Offer o in offers) {
					if(o.available_at_spot) {
						availableOffers.Add(o);
					}
				}
			}
			offers = (Offer[])availableOffers.ToArray(typeof(Offer));
		}
		alItems.Clear();

		int existing = contentGrid.transform.childCount;
		columnIndex = maxColumnIndex = 0;

		int count = 0;
		foreach(Offer offer in offers) {
			if(offer.available_at_spot == false && !showAll) {
				continue;
			}

			bool alreadyOwns = false;
			// On ROD and LINE pages, a single-item offer is hidden when the inventory already
			// holds an item of the same type id. Update loads the inventory before this runs when
			// it is still null.
			if(offer.positions.Length == 1 && offer.positions[0].type == Amount.Type.ITEM) {
				if(loadPage == Page.LINE || loadPage == Page.ROD) {
					foreach(Item item in _interface.inventory) {
						if(item.item_type_id == offer.positions[0].item_type_id) {
							alreadyOwns = true;
							break;
						}
					}
				}
			}

			if(alreadyOwns) {
				continue;
			}

			//hide any single offer that doesn't have the required item type
			//and all bundled offers
			bool isBundle = false;
			// A bundle is an offer with several positions, or one item position with a quantity
			// above 1.
			if(offer.positions.Length > 1 || (offer.positions[0].quantity > 1 && offer.positions[0].type == Amount.Type.ITEM)) {
				isBundle = true;
			}

			ItemType.Type itemType;
			Amount.Type posType;
			// Offers whose first position type name does not match the page, and all bundles, are
			// skipped unless the page is SPECIALS and the offer is a bundle, or the page is
			// HOTDEALS and the first position is not currency or payments are possible. In this
			// ITEM branch the currency test always passes, so HOTDEALS shows every item offer.
			if(offer.positions[0].type == Amount.Type.ITEM) {
				itemType = offer.positions[0].item_type.type;
				if(itemType.ToString()!=loadPage.ToString() || isBundle) {
					bool canShow = loadPage == Page.SPECIALS && isBundle;
					if (!canShow) {
						if(loadPage == Page.HOTDEALS)
						{
							if ((offer.positions[0].type != Amount.Type.HARDCURRENCY && offer.positions[0].type != Amount.Type.SOFTCURRENCY) || Store.GetInstance().CanMakePayments()) {
								canShow = true;
							}
						}
					}

					if (!canShow){
						continue;
					}
				}
			} else {
				// For non-item offers the Amount.Type name is matched, so HARDCURRENCY offers land
				// on the HARDCURRENCY page.
				posType = offer.positions[0].type;
				if(posType.ToString()!=loadPage.ToString() || isBundle) {
					bool canShow = loadPage == Page.SPECIALS && isBundle;
					if (!canShow) {
						if (loadPage == Page.HOTDEALS) {
							if ((offer.positions [0].type != Amount.Type.HARDCURRENCY && offer.positions [0].type != Amount.Type.SOFTCURRENCY) || Store.GetInstance().CanMakePayments()) {
								canShow = true;
							}
						}
					}

					if (!canShow) {
						continue;
					}
				}
			}
			count++;
			ItemCard card = null;

			if(count > existing) {
				card = CreateCard();
			}
			else {
				card = contentGrid.transform.GetChild(count-1).GetComponent(typeof(ItemCard)) as ItemCard;
			}

			card.gameObject.name = "a"+count.ToString("D3");

			alItems.Add(card);
			card.SetShopItem(offer);
			card.SetBuyCompleteListener(OnBuyComplete);
			maxColumnIndex++;
			// The first offer for the target item type sets the column, e.g. the 5th card gives
			// (5-1)/2 = 2.
			if(targetOffer != 0 && columnIndex == 0 && offer.positions[0].type == Amount.Type.ITEM && offer.positions[0].item_type_id == targetOffer) {
				columnIndex = (count - 1) / 2;
			}
		}

		emptyMessage.SetActive(count == 0);
		if(count == 0) {
			emptyMessageButton.gameObject.SetActive(false);
			emptyMessageLabel.text = Localization.Get("shopNoItems");
		}

		//full screen?
		int halfCount = offers.Length/2;
		if(halfCount < 4) {
			columnIndex = 0;
		} else {
			columnIndex = Mathf.Max(0, columnIndex-1);
		}

		//Remove any excess children
		for(int i=count;i<existing;i++) {
			Destroy(contentGrid.transform.GetChild(i).gameObject);
		}

		// Converts the card count to scrollable columns: 11 cards with maxPerLine 2 give 6
		// columns, and with 3 visible columns the last reachable index is 3.
		maxColumnIndex = Mathf.Max(0, Mathf.CeilToInt((float)maxColumnIndex/(float)contentGrid.maxPerLine) - scroller.simultaneouslyVisibleItems);

		SetButtonStates();
		scrollView.momentumAmount = Mathf.CeilToInt((float)count / 8) * 50;

		needsReposition = true;
	}

	/// <summary>
	/// Per-frame state machine, in this order: tutorial hints, payment buttons, pending tab,
	/// pending server load (returns early), grid reposition, then page change (returns early).
	/// Nothing runs past the singleton checks while the window is hidden.
	/// </summary>
	void Update() {
		if(_interface == null) {
			_interface = FishingClubInterface.GetInstance();
		}
		if(mc == null) {
			mc = GetComponent<ModalController>();
		}

		if(!isVisible) {
			return;
		}

		Tutorial tut = Tutorial.GetInstance();
		TutorialController tc = TutorialController.GetInstance();

		//tut events
		if(mode == Mode.SHOP && tc.IsShopTutActive()) {
			//first shop
			if(currentPage == Page.ROD && tc.isRodMissing==false && tc.isLineMissing && tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE && tc.IsEventActive(TutorialEvent.TEvent.MT_CATEGORY_BACK)) {
				tc.ShowEvent(TutorialEvent.TEvent.MT_CATEGORY_BACK);
				tut.SetFinger(TutorialHand.State.TAP, btnBack.transform.position, 45);
			}

			if(tc.isRodMissing==false && tc.isLineMissing==false && tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE && tc.IsEventActive(TutorialEvent.TEvent.MT_CLOSE_SHOP)) {
				tc.ShowEvent(TutorialEvent.TEvent.MT_CLOSE_SHOP);
				tut.SetFinger(TutorialHand.State.TAP, btnClose.transform.position, 315);
			}
		} else {
			// Looks for one specific bait type id among the pending equipped items to decide the
			// close-inventory hint.
			bool baitEquipped = false;
			for(int i=0;i<alEquipped.Count;i++) {
				if(((Item)alEquipped[i]).item_type_id == 26) {
					baitEquipped = true;
					break;
				}
			}
			if(baitEquipped) {
				if(tc.IsEventActive(TutorialEvent.TEvent.MT_CLOSE_INVENTORY) && tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE) {
					tc.ShowEvent(TutorialEvent.TEvent.MT_CLOSE_INVENTORY);
					tut.SetFinger(TutorialHand.State.TAP, btnClose.transform.position, 315);
				}
			} else {
				if(tut.GetCurrentEvent() ==TutorialEvent.TEvent.MT_CLOSE_INVENTORY) {
					//last action was selling bait, delete the shortcut
					tut.HideEvent();
				}
			}
		}

		// Currency purchase buttons stay disabled for as long as the store reports no payments.
		if(!Store.GetInstance ().CanMakePayments ()) {
			btnAddCash.isEnabled = false;
			btnAddGoldfishes.isEnabled = false;
		}

		// The tab asked for by OnShow is opened here, after OnShow has set mode and mask.
		if(activateTab != -1) {
			ActivateTab(activateTab);
			activateTab = -1;
		}

		// The locked-payments message flagged by OnShow is shown once and the flag cleared.
		if (showLockedMessage) {
			UIController.GetInstance ().ShowMessageBox (MessageBoxController.Type.INFORMATION, Localization.Get ("paymentsLocked"), new int[]{ 0 }, new MessageBoxController.ButtonType[] {MessageBoxController.ButtonType.GREEN}, new string[]{Localization.Get("ok_UC")}, null, NGUIText.Alignment.Left);
			showLockedMessage = false;
		}
		
		// While content is pending, the rest of Update is skipped; isLoading makes the request go
		// out once and the callback clears loadContent.
		if(loadContent) {
			if(!isLoading) {
				isLoading = true;
				// Modal input is turned off during the request, but the close button and allowed
				// tabs stay usable.
				mc.Deactivate();
				btnClose.GetComponent<UIButton>().isEnabled = true;
				EnableTabs(tabMask);
				if(mode == Mode.INVENTORY) {
					Spot currentSpotData = ConfigController.GetInstance().CurrentSpot;
					//First, get inventory request will force a load to occur if not already loaded
					_interface.Inventory(currentSpotData, currentItemType, delegate(Item[] _items) {
						loadContent = false;

						SetInventory(_items);
						ActivateControls();
					});
				} else if(mode == Mode.SHOP) {
					Spot sp = ConfigController.GetInstance().CurrentSpot;
					// Without a current spot the first spot of the first location of the first
					// continent is used.
					_interface.Shop(sp == null ? _interface.continents[0].locations[0].spots[0] : sp, currentShopTab, delegate(Offer[] _offers) {
						// SetShopPage needs the inventory for its already-owned check, so it is
						// loaded first when missing.
						if(_interface.inventory == null) {
							_interface.Inventory(sp == null ? _interface.continents[0].locations[0].spots[0] : sp, currentItemType, delegate(Item[] _items) {
								dictItems[currentItemType] = _items;
								loadContent = false;
								ActivateControls();
								SetShopPage(_offers, cbShowAll.value);
							});
						} else {
							loadContent = false;
							SetShopPage(_offers, cbShowAll != null ? cbShowAll.value : true);
							ActivateControls();
						}
					});
				}
			}
			return;
		}

		if(needsReposition) {
			// The grid widget's anchors are detached before Reposition lays out the cards.
			UIWidget widget = contentGrid.GetComponent<UIWidget>();
			if(widget != null) {
				widget.leftAnchor.target = null;
				widget.rightAnchor.target = null;
				widget.topAnchor.target = null;
				widget.bottomAnchor.target = null;
			}

			scrollView.ResetPosition();
			contentGrid.enabled = true;
			contentGrid.Reposition();
			scrollView.ResetPosition();
			// In the shop, dragging is off while the shop tutorial is active.
			scrollView.enabled = mode == Mode.SHOP ? !TutorialController.GetInstance().IsShopTutActive() : true;

			UIController.GetInstance().RegisterNewComponents();
			needsReposition = false;
			// Scrolls to the column worked out by SetInventory, SetShopPage or
			// FilterEquippableItems.
			scroller.ScrollToIndex(columnIndex);
		}

		// With no page requested, the page of the first toggled tab is used.
		if(loadPage == Page.NONE) {
			currentPage = Page.NONE;
			foreach(ShopTab tab in tabs) {
				UIToggle cb = tab.GetComponent<UIToggle>();
				if(cb.value) {
					loadPage = tab.page;
					break;
				}
			}
		}

		// Inventory pages are fetched from the server on each page change; shop pages use the
		// cached offers when the tab was already loaded.
		if(loadPage != currentPage) {
			if(mode == Mode.INVENTORY) {
				SetCurrentItemType(loadPage);
				currentPage = loadPage;
				loadContent = true;
				isLoading = false;
				return;
			} else if(mode == Mode.SHOP) {
				SetCurrentShopTab(loadPage);
				currentPage = loadPage;
				if(dictOffers.ContainsKey(currentShopTab)) {
					SetShopPage(dictOffers[currentShopTab], cbShowAll != null ? cbShowAll.value : true);
				} else {
					loadContent = true;
					isLoading = false;
				}
				return;
			} else {
				currentPage = loadPage;
				//Reset the panel's y position, since communication page doesn't need scrolling
				Vector3 p = itemPanel.cachedTransform.localPosition;
				if(contentGrid.arrangement == UIGrid.Arrangement.Horizontal) {
					itemPanel.cachedTransform.localPosition = new Vector3(p.x, 0, p.z);
					itemPanel.baseClipRegion = new Vector4(panelClip.x, panelClip.y+p.y, panelClip.z, panelClip.w);
					scrollView.ResetPosition();
				}

				panelClip = itemPanel.finalClipRegion;
			}

		}

		if(mc.isActive) {
			EnableTabs(tabMask);
		}
	}

	/// <summary>
	/// Matches by item instance id, so two items of the same type are told apart.
	/// </summary>
	bool CheckEquipped(Item item) {
		foreach(Item i in alEquipped) {
			if(i.id == item.id) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Instantiates the card prefab under the grid, gives unset ClipRanges the item panel for
	/// clipping, hooks hover and drag for the tooltip, and registers the card with the
	/// ModalController so it follows activation.
	/// </summary>
	private ItemCard CreateCard() {
		GameObject go = GameObject.Instantiate(itemCard);
		go.transform.parent = contentGrid.transform;
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		ItemCard card = go.GetComponent(typeof(ItemCard)) as ItemCard;

		ClipRange[] clips = go.GetComponentsInChildren<ClipRange>();
		foreach(ClipRange cr in clips) {
			if(cr.parentClipPanel == null) {
				cr.parentClipPanel = itemPanel;
			}
		}

		UIEventListener.Get(go).onHover += OnHoverCard;
		UIEventListener.Get(go).onDrag += OnDragCard;

		GetComponent<ModalController>().AddComponent(go);
		return card;
	}

	/// <summary>
	/// Destroys every grid child; used when the page shown changes so old cards do not linger.
	/// </summary>
	private void CleanGrid() {
		int existing = contentGrid.transform.childCount;
		for(int j=0;j<existing;j++) {
			Destroy(contentGrid.transform.GetChild(j).gameObject);
		}
	}

	/// <summary>
	/// Called by a tab toggle with its new state; only the toggle being switched on acts. SPECIALS
	/// and HOTDEALS are not mapped and give index -1.
	/// </summary>
	public void OnTabActivate(bool b, Page page) {
		if(!b) {
			return;
		}
		itemTooltip.ForceHide();
		forceColumnIndex = -1;
		loadPage = page;
		currentTabIndex = -1;
		if(page == Page.ROD) {
			currentTabIndex = 0;
		} else if(page == Page.LINE) {
			currentTabIndex = 1;
		} else if(page == Page.HOOK) {
			currentTabIndex = 2;
		} else if(page == Page.BAIT) {
			currentTabIndex = 3;
		} else if(page == Page.GADGET) {
			currentTabIndex = 4;
		} else if(page == Page.HARDCURRENCY) {
			currentTabIndex = 6;
		} else if(page == Page.SOFTCURRENCY) {
			currentTabIndex = 7;
		} else if(page == Page.CLUBDEALS) {
			currentTabIndex = 8;
		}

		ShowHelp(currentTabIndex);

		if(mode == Mode.INVENTORY) {
			lastOpenedInventory = currentTabIndex;
		} else {
			lastOpenedShop = currentTabIndex;
		}
	}

	/// <summary>
	/// Shop only. The shown hint is hidden first, then the hint for the tab appears if its tutorial
	/// event is still active; indexes 5 and 8 have none.
	/// </summary>
	void ShowHelp(int index) {
		if(mode != Mode.SHOP) {
			return;
		}
		//after the tut, start hidden
		Tutorial.GetInstance().HideEvent();

		if(index == 0) { //rod
			if(TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.ROD_TAB)) {
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.ROD_TAB);
			}
		} else if(index == 1) { //line
			if(TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.LINE_TAB)) {
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.LINE_TAB);
			}
		} else if(index == 2) { //hook
			if(TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.HOOK_TAB)) {
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.HOOK_TAB);
			}
		} else if(index == 3) { //bait
			if(TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.BAIT_TAB)) {
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.BAIT_TAB);
			}
		} else if(index == 4) { //gadget
			if(TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.GADGET_TAB)) {
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.GADGET_TAB);
			}
		} else if(index == 6) { //gold
			if(TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.GOLDFISH_TAB)) {
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.GOLDFISH_TAB);
			}
		} else if(index == 7) { // cash
			if(TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.CASH_TAB)) {
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.CASH_TAB);
			}
		}
	}

	/// <summary>
	/// param holds [0] mode, [1] tab index, [2] tab mask and [3] target item type id, each after
	/// the first being optional; {1, 0} opens the shop on rods, while a one-entry shop call shows
	/// the category selection.
	/// </summary>
	public void OnShow(int[] param) {
		dictItems.Clear();
		dictOffers.Clear();
		sthHasChanged = false;
		emptyMessage.SetActive(false);
		Tutorial.GetInstance().StashEvent();
		if(IngameMenu.GetInstance() != null) {
			IngameMenu.GetInstance().SetShopUnlockCount(0);
		}
		effects.Reset();
		CleanGrid();
		if(param[0] == (int)Mode.INVENTORY) {
			mode = Mode.INVENTORY;
			header.text = Localization.Get("gearBox_UC");
			UIController.GetInstance().SetSign(GetComponent<ModalController>(), SignController.State.INVENTORY, 0);

			for(int i=0;i<shopTabs.Length;i++) {
				shopTabs[i].SetActive(false);
			}

			if(TutorialController.GetInstance().IsEventActive(TutorialEvent.TEvent.INVENTORY)) {
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.INVENTORY);
			}

		} else if(param[0] == (int)Mode.SHOP) {
			mode = Mode.SHOP;
			repairPanel.gameObject.SetActive(false);
			header.text = Localization.Get("shop_UC");
			UIController.GetInstance().SetSign(GetComponent<ModalController>(), SignController.State.SHOP, 0);
			for(int i=0;i<shopTabs.Length;i++) {
				shopTabs[i].SetActive(true);
			}
		}
		wallet.SetActive(mode == Mode.SHOP);

		bool showSelection = mode == Mode.SHOP && param.Length == 1;
		categorySelection.SetActive(showSelection, mode);
		repairPanel.gameObject.SetActive(showSelection == false && mode == Mode.INVENTORY);
		lblCategory.SetActive(showSelection == false);
		if (showSelection) {
			emptyMessage.SetActive (false);
		}

		scrollView.ResetPosition();

		currentPage = Page.NONE;
		// An explicit tab in param[1] wins; otherwise the last tab opened in this mode is used, -1
		// meaning the category selection.
		activateTab = (param.Length > 1 ? param[1] : mode == Mode.SHOP ? lastOpenedShop : lastOpenedInventory);
		// Tabs 6 and 7 are the currency pages; when payments are unavailable the shop falls back
		// to the selection and Update shows the locked message.
		if(activateTab == 6 || activateTab == 7){//clicked from shop wallet buttons?
			if(Store.GetInstance().CanMakePayments() == false && mode == Mode.SHOP)
			{
				activateTab = -1;
				showSelection = true;
				categorySelection.SetActive(true, Mode.SHOP);
				lblCategory.SetActive(false);
				emptyMessage.SetActive(false);
				showLockedMessage = true;
			}
		}
		if(param.Length > 1) {
			lastTabIndex = activateTab;
		} else {
			lastTabIndex = -1;
		}

		if(mode == Mode.INVENTORY) {
			lastOpenedInventory = activateTab;
		} else {
			lastOpenedShop = activateTab;
		}

		if(activateTab == -1) {
			//show selection
			categorySelection.SetActive(true, mode);
			lblCategory.SetActive(false);
			btnBack.gameObject.SetActive(false);
			emptyMessage.SetActive(false);
		}

		if(param.Length > 2) {
			tabMask = param[2];
		} else {
			// 0x3FF sets bits 0 to 9, enabling tabs with tabIndex 0 through 9.
			tabMask = 0x3FF;//1023;
		}

		// alEquipped is rebuilt from the interface each time the window opens, dropping unsaved
		// edits from a previous open.
		alEquipped.Clear();
		if(_interface.equipped_items != null) {
			foreach(Item i in _interface.equipped_items) {
				alEquipped.Add(i);
			}
		}

		if(param.Length > 3) {
			targetOffer = param[3];
		} else {
			targetOffer = 0;
		}
		// Tabs 5 and 8 are hidden in the inventory.
		if(mode == Mode.INVENTORY) {
			foreach(ShopTab stab in tabs) {
				if(stab.tabIndex == 5 || stab.tabIndex == 8) {
					//hide specials and club deals
					stab.gameObject.SetActive(false);
				}
			}
		}

		wasAutoEquipped = false;
		// Lets Update start its work on the next frame.
		isVisible = true;
	}

	/// <summary>
	/// A tab is enabled when bit 2^tabIndex is set in flags: with 0x3FF, tab 9 tests 512 and is
	/// enabled. Tab 9 is shown only in the shop.
	/// </summary>
	private void EnableTabs(int flags) {
		foreach(ShopTab tab in tabs) {
			int tabBit = (int)Mathf.Pow(2, tab.tabIndex);
			tab.SetEnabled( (flags & tabBit) > 0);
			if(tab.tabIndex == 9) {
				tab.gameObject.SetActive(mode == Mode.SHOP);
			}
		}
	}

	/// <summary>
	/// Indexes 5 and 8 have no case, so no page change happens for them, though the index is still
	/// recorded. SetPage clears currentPage, which makes Update load the page.
	/// </summary>
	private void ActivateTab(int index) {
		currentTabIndex = index;
		switch(index) {
		case 0:
			SetPage(Page.ROD);
			break;
		case 1:
			SetPage(Page.LINE);
			break;
		case 2:
			SetPage(Page.HOOK);
			break;
		case 3:
			SetPage(Page.BAIT);
			break;
		case 4:
			SetPage(Page.GADGET);
			break;
		case 6:
			SetPage(Page.HARDCURRENCY);
			break;
		case 7:
			SetPage(Page.SOFTCURRENCY);
			break;
		}
		if(mode == Mode.INVENTORY) {
			lastOpenedInventory = index;
		} else {
			lastOpenedShop = index;
		}
		if(mode == Mode.SHOP) {
			ShowHelp(index);
		}
	}

	/// <summary>
	/// Starts a round when a purchase asked for immediate equipping, confirms the shop tutorial
	/// chain once rod and line are owned, and queues the hook-weight hint.
	/// </summary>
	public void OnHide() {
		itemTooltip.ForceHide();
		if(wasAutoEquipped) {
			GameController.GetInstance().StartRound();
		}
		Tutorial.GetInstance().HideEvent();

		TutorialController tc = TutorialController.GetInstance();
		if(tc.isLineMissing==false && tc.isRodMissing==false && tc.IsEventActive(TutorialEvent.TEvent.MT_ROD_CATEGORY)) {
			tc.ConfirmShopChain();
		}

		isVisible = false;

		CheckHookWeight();
	}

	/// <summary>
	/// In the inventory, unsaved equip changes go through Equip, which hides the modal after its
	/// sound. In the shop, a visit started from the inventory returns there on the remembered tab,
	/// or tab 0.
	/// </summary>
	public void OnClickClose() {
		if(mode == Mode.INVENTORY) {
			Tutorial tut = Tutorial.GetInstance();
			if(tut.GetCurrentEvent() == TutorialEvent.TEvent.MT_CLOSE_INVENTORY) {
				bool baitEquipped = false;
				for(int i=0;i<alEquipped.Count;i++) {
					Item item = (Item)alEquipped[i];
					if(item.item_type.type == ItemType.Type.BAIT && item.item_type_id == 26) {
						baitEquipped = true;
						break;
					}
				}
				if(baitEquipped) {
					TutorialController tc = TutorialController.GetInstance();
					tc.ConfirmInventoryChain();
				} 
				tut.HideEvent();
			}

			if(sthHasChanged) {
				Equip();
			} else {
				UIController.GetInstance().HideModal();
			}
		} else {
			if(forceReturnToInventory) {
				forceReturnToInventory = false;
				UIController.GetInstance().HideModal("SHOP_INVENTORY", new int[]{ 0, lastTabIndex == -1 ? 0 : lastTabIndex });
			} else {
				UIController.GetInstance().HideModal();
			}
		}
	}

	/// <summary>
	/// Sends the pending list to the server; the callback equips the returned items in the game and
	/// PlaySound(true) hides the modal once the clip is loaded.
	/// </summary>
	public void Equip() {
		if(alEquipped.Count > 0) {
			mc.Deactivate();
			_interface.Equip(ConfigController.GetInstance().CurrentSpot, alEquipped, delegate(Item[] items) {
				if(GameController.GetInstance() != null) {
					GameController.GetInstance().EquipItemsAndStart(items, delegate() {});
				}
				PlaySound(true);
			});
		}
	}

	private void CheckHookWeight() {
		if(_interface == null || _interface.equipped_items == null) {
			return;
		}

		float hookWeight = -1;
		float lineWeight = 100000;
		foreach(Item item in _interface.equipped_items) {
			if(item.item_type.type == ItemType.Type.HOOK) {
				hookWeight = item.item_type.max_fish_weight;
			} else if(item.item_type.type == ItemType.Type.ROD || item.item_type.type == ItemType.Type.LINE) {
				lineWeight = Mathf.Min(item.item_type.max_fish_weight, lineWeight);
			}
		}
		if(hookWeight != -1 && lineWeight != 100000 && hookWeight > lineWeight) {
			TutorialController.GetInstance().AddQueueEvent(TutorialEvent.TEvent.HOOK_TOO_HEAVY);
		}
	}

	private void PlaySound(bool hideAfterwards = false) {
		StartCoroutine (AssetBundleController.GetInstance ().LoadAsset ("CommonSoundBundle/ausruesten.wav", delegate(UnityEngine.Object obj) {
			AudioController.GetInstance ().PlaySound ((AudioClip)obj);
			if (hideAfterwards) {
				UIController.GetInstance ().HideModal ();
			}
		}));
	}

	/// <summary>
	/// Returns null when the item has no card on the current page.
	/// </summary>
	ItemCard FindCard(Item it) {
		foreach(ItemCard card in alItems) {
			if(card.GetItemId() == it.id) {
				return card;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Non-gadgets replace the equipped item of the same type. Gadgets being equipped first drop
	/// every equipped gadget of the same gadget_type, then one with the same item type id;
	/// unequipping a gadget drops it by id. The method returns true on every path.
	/// </summary>
	public bool OnEquip(Item item, bool b) {
		sthHasChanged = true;
		bool equip = true;

		if(item.item_type.type != ItemType.Type.GADGET) {
			//unequip previous type
			foreach(Item i in alEquipped) {
				if(i.item_type.type == item.item_type.type) {
					ItemCard card = FindCard(i);
					card.SetEquipBadge(false);
					card.Unequip();
					alEquipped.Remove(i);
					break;
				}
			}
			alEquipped.Add(item);
			FindCard(item).SetEquipBadge(true);
		} else {
			if(b) {
				// The index only advances when nothing was removed, so adjacent matching gadgets
				// are all dropped.
				for(int j=0;j<alEquipped.Count;) {
					Item i = (Item)alEquipped[j];
					if(i.item_type.type == ItemType.Type.GADGET && item.item_type.gadget_type == i.item_type.gadget_type) {
						ItemCard card = FindCard(i);
						card.SetEquipBadge(false);
						card.Unequip();
						alEquipped.RemoveAt(j);
					} else {
						j++;
					}
				}
				if(equip) {
					foreach(Item i in alEquipped) {
						if(i.item_type_id == item.item_type_id) {
							ItemCard card = FindCard(i);
							card.SetEquipBadge(false);
							card.Unequip();
							alEquipped.Remove(i);
							break;
						}
					}
					alEquipped.Add(item);
				}
			} else {
				//remove equipped item
				foreach(Item i in alEquipped) {
					if(i.id == item.id) {
						alEquipped.Remove(i);
						break;
					}
				}
			}
		}

		return equip;
	}

	public void OnRepair() {
	}

	/// <summary>
	/// Moves one column with no clamping here; SetButtonStates disables each button at its bound.
	/// </summary>
	private void OnNavigate(Button_Navigate.Direction dir) {
		columnIndex += dir == Button_Navigate.Direction.LEFT? -1 : 1;
		scroller.ScrollToIndex(columnIndex);
		SetButtonStates();
	}

	/// <summary>
	/// After a rod or line purchase the inventory is fetched again, and resetting currentPage makes
	/// Update rebuild the page from cached offers, so the owned-offer check hides what was just
	/// bought.
	/// </summary>
	private void OnBuyComplete(UISprite item, UITexture tex, bool equipImmediately, ItemType.Type it) {
		wasAutoEquipped = equipImmediately || wasAutoEquipped;
		if(it == ItemType.Type.ROD || it == ItemType.Type.LINE) {
			_interface.Inventory(ConfigController.GetInstance().CurrentSpot, currentItemType, delegate(Item[] _items) {
				
				loadPage = currentPage;
				currentPage = Page.NONE;
			});
		}

		SetButtonStates();
	}

	/// <summary>
	/// The left button needs a column before the current one; the right one needs columnIndex below
	/// maxColumnIndex.
	/// </summary>
	private void SetButtonStates() {
		if(btnNavigateLeft != null) {
			btnNavigateLeft.isEnabled = columnIndex > 0;
			btnNavigateRight.isEnabled = columnIndex < maxColumnIndex;
		}
	}

	public void SetData(TFCGameObject data) {
	}

	public int GetTotalRepairCosts() {
		return totalRepair;
	}

	public bool HasSign() {
		return false;
	}

	/// <summary>
	/// Refreshes every card's repair state, clears the repair panel and plays a sound once the clip
	/// is loaded.
	/// </summary>
	private void OnRepairAllCompleted() {
		for(int i=0;i<alItems.Count;i++) {
			ItemCard card = (ItemCard)alItems[i];
			card.UpdateRepair();
		}
		repairPanel.SetData(null);

		StartCoroutine(AssetBundleController.GetInstance().LoadAsset("CommonSoundBundle/cashregister.mp3", delegate(UnityEngine.Object obj) {
			AudioController.GetInstance().PlaySound((AudioClip)obj);
		}));
	}

	/// <summary>
	/// Sets the category title and tab index, then asks Update to load p by clearing currentPage.
	/// Pages without a case, such as CLUBDEALS, get an empty title key.
	/// </summary>
	private void SetPage(Page p) {
		string title = string.Empty;
		switch(p) {
		case Page.ROD:
			title = "rods_UC";
			currentTabIndex = 0;
			break;
		case Page.LINE:
			title = "lines_UC";
			currentTabIndex = 1;
			break;
		case Page.HOOK:
			title = "hooks_UC";
			currentTabIndex = 2;
			break;
		case Page.BAIT:
			title = "bait_UC";
			currentTabIndex = 3;
			break;
		case Page.GADGET:
			title = "gadgets_UC";
			currentTabIndex = 4;
			break;
		case Page.SOFTCURRENCY:
			title = "cash_UC";
			currentTabIndex = 7;
			break;
		case Page.HARDCURRENCY:
			title = "goldfishes_UC";
			currentTabIndex = 6;
			break;
		case Page.HOTDEALS:
			title = "hotDeals_UC";
			currentTabIndex = 8;
			break;
		case Page.SPECIALS:
			title = "sets_UC";
			currentTabIndex = 5;
			break;
		}

		lblCategory.SetActive(true);
		lblCategory.SetText(Localization.Get(title));
		loadPage = p;
		currentPage = Page.NONE;
		categorySelection.SetActive(false, mode);
		repairPanel.gameObject.SetActive(mode == Mode.INVENTORY);
		btnBack.gameObject.SetActive(true);
	}

	private void OnHoverCard(GameObject go, bool b) {
		if(b) {
			ItemCard card = go.GetComponent<ItemCard>();
			// Descriptions store line breaks as a literal backslash-n, turned into real newlines
			// before formatting.
			string desc = ConfigController.GetInstance().FormatDescription( card.GetDescription().Replace("\\n", "\n"));
			itemTooltip.Show(desc);
		} else {
			itemTooltip.Hide();
		}
	}

	private void OnDragCard(GameObject go, Vector2 v2) {
		itemTooltip.ForceHide();
	}
	
	/// <summary>
	/// Opens the shop on the current tab and flags that closing it should return to the inventory.
	/// </summary>
	private void OnColorButtonClick(ColorButton cb) {
		if(cb == btnShop) {
			forceReturnToInventory = true;
			UIController.GetInstance().HideModal("SHOP_INVENTORY", new int[]{ (int)Mode.SHOP, currentTabIndex});
		}
	}



	public void OnOpenMobileShop() {
		UIController.GetInstance().ShowModal("MOBILE_SHOP", new int[]{ (int)Mode.SHOP });
	}

	/// <summary>
	/// In the shop this expects the current tab's offers to be cached already.
	/// </summary>
	void OnToggleShowAll(GameObject go) {
		if(mode == Mode.INVENTORY) {
			FilterEquippableItems(!cbShowAll.value);
		} else if(mode == Mode.SHOP) {
			SetShopPage(dictOffers[currentShopTab], cbShowAll.value);
		}
	}

	/// <summary>
	/// With hide true, cards not usable at the spot are hidden. The first visible card whose type
	/// matches an equipped item sets the target column, e.g. the 5th visible card gives 5/2 = 2,
	/// clamped to maxColumnIndex. The repair panel gets only the visible items.
	/// </summary>
	int FilterEquippableItems(bool hide) {
		int visibleCount = 0;
		int gotoIndex = -1;
		ArrayList visibleItems = new ArrayList();
		foreach(ItemCard card in alItems) {
			Item it = card.GetItem();
			bool showCard = card.GetItem().item_type.usable_at_spot || !hide;
			card.Show(showCard);
			if(showCard) {
				visibleCount++;
				foreach(Item equipped in _interface.equipped_items) {
					if(equipped.item_type_id == it.item_type_id && gotoIndex == -1) {
						gotoIndex = (visibleCount) / 2;
					}
				}
				visibleItems.Add(it);
			}
		}
		if(gotoIndex == -1) {
			gotoIndex = 0;
		}
		maxColumnIndex = Mathf.Max(0, Mathf.CeilToInt((float)visibleCount/(float)contentGrid.maxPerLine) - scroller.simultaneouslyVisibleItems);
		columnIndex = Mathf.Min(gotoIndex, maxColumnIndex);
		needsReposition = true;

		repairPanel.SetData((Item[])visibleItems.ToArray(typeof (Item)));

		emptyMessage.SetActive(mode == Mode.INVENTORY && visibleCount == 0);

		return visibleCount;
	}

	/// <summary>
	/// Category buttons are told apart by GameObject name; an unknown name changes no page but
	/// still clears the grid.
	/// </summary>
	public void SelectCategory(GameObject go) {
		CleanGrid();
		if(go.name == "Rods") {
			SetPage(Page.ROD);
		} else if(go.name == "Lines") {
			SetPage(Page.LINE);
		} else if(go.name == "Hooks") {
			SetPage(Page.HOOK);
		} else if(go.name == "Bait") {
			SetPage(Page.BAIT);
		} else if(go.name == "Gadgets") {
			SetPage(Page.GADGET);
		} else if(go.name == "Sets") {
			SetPage(Page.SPECIALS);
		} else if(go.name == "HotDeals") {
			SetPage(Page.HOTDEALS);
		} else if(go.name == "Goldfish") {
			SetPage(Page.HARDCURRENCY);
		} else if(go.name == "Cash") {
			SetPage(Page.SOFTCURRENCY);
		}
		contentGrid.gameObject.SetActive(true);
	}

	/// <summary>
	/// Returns to the category selection: clears and hides the grid and hides the controls of a
	/// single category.
	/// </summary>
	public void OnClickBack() {
		Tutorial.GetInstance().HideEvent();
		CleanGrid();
		contentGrid.gameObject.SetActive(false);
		categorySelection.SetActive(true, mode);
		btnBack.gameObject.SetActive(false);
		lblCategory.SetActive(false);
		repairPanel.gameObject.SetActive(false);
		emptyMessage.SetActive(false);
	}

	/// <summary>
	/// Both wallet shortcuts open a currency page directly with no payment check.
	/// </summary>
	public void OnOpenCash() {
		SetPage(Page.SOFTCURRENCY);
	}

	public void OnOpenGoldfishes() {
		SetPage(Page.HARDCURRENCY);
	}

}
