/*
 * Runs the in-game menu toggle button. OnClickButton reverses the menu and chat tweens and swaps
 * the sprite. Update closes the menu when the game enters a state that has no menu. While no modal
 * is up, Update also advances the tutorial in two cases. When the menu is fully open (OnMenuOpen
 * after opening), it shows or confirms the step for the inventory, market, shop, map or second
 * market button. When the menu is closed in Targeting, it shows the matching "open menu" hint.
 * Each branch confirms the earlier chains before showing its own event. The marker shows while the
 * button is enabled and the menu has a notification.
 */
using System;
using UnityEngine;

public class OpenCloseMenu : UIComponent
{
	public UISprite open;

	public UIPlayTween tweenMenu;

	public UIPlayTween tweenChat;

	public UISprite marker;

	private bool isOpen;

	private IngameMenu menu;

	private GameController gc;

	private GameController.State currentState;

	private UIController uc;

	private Tutorial tut;

	private TutorialController tc;

	private bool isLoading;

	private ChatController chat;

	private bool isFullyOpen;

	private UIButton btn;

	public OpenCloseMenu()
	{
	}

	private void Awake()
	{
		marker.gameObject.SetActive(false);
	}

	protected override void Start()
	{
		base.Start();
		menu = IngameMenu.GetInstance();
		btn = GetComponent<UIButton>();
		gc = GameController.GetInstance();
		// Playing tweenMenu forward is the closed position, matching what OnClickButton does when
		// closing.
		tweenMenu.Play(true);
		uc = UIController.GetInstance();
		tut = Tutorial.GetInstance();
		tc = TutorialController.GetInstance();
		chat = ChatController.GetInstance();
		tweenChat.Play(true);
		tweenChat.Play(false);
		// The last call sets the starting direction: backward, as for a closed menu, when chat is
		// available; otherwise forward.
		tweenChat.Play(!chat.IsChatAvailable);
		open.spriteName = "btn_menu";
	}

	/// <summary>
	/// True when any equipped BAIT item has item_type_id 26. When it holds, the inventory hint is
	/// skipped and its chain is confirmed instead.
	/// </summary>
	private bool CheckWormsEquipped()
	{
		for (int i = 0; i < _interface.equipped_items.Length; i++)
		{
			if (_interface.equipped_items[i].item_type.type == ItemType.Type.BAIT && _interface.equipped_items[i].item_type_id == 26)
			{
				return true;
			}
		}
		return false;
	}

	private void Update()
	{
		gc = GameController.GetInstance();
		// Triggers when leaving a state that has a menu for one without, or when the menu is open
		// in a state without one. The isOpen check is needed because OnClickButton toggles.
		if ((menu.IsStateWithMenu(currentState) && !menu.IsStateWithMenu(gc.state)) || (isOpen && !menu.IsStateWithMenu(gc.state)))
		{
			if (isOpen)
			{
				OnClickButton();
			}
		}
		currentState = gc.state;
		if (tut == null)
		{
			tut = Tutorial.GetInstance();
		}
		if (tc == null)
		{
			tc = TutorialController.GetInstance();
		}
		// Tutorial handling waits until all three singletons are available.
		if (tut == null || tc == null || gc == null)
		{
			return;
		}
		if (!uc.IsModalViewVisible())
		{
			if (isFullyOpen)
			{
				if (tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE)
				{
					if (tc.IsEventActive(TutorialEvent.TEvent.MT_INVENTORY_BUTTON) && tc.WasQuestActivated(2))
					{
						if (!CheckWormsEquipped())
						{
							tc.ShowEvent(TutorialEvent.TEvent.MT_INVENTORY_BUTTON);
						}
						else
						{
							tc.ConfirmInventoryChain();
						}
					}
					else if (tc.IsMarketTutActive())
					{
						tc.ConfirmCamera();
						tc.ConfirmControls();
						tc.ConfirmInventoryChain();
						tc.ConfirmMapChain();
						tc.ShowEvent(TutorialEvent.TEvent.MT_MARKET_BUTTON);
					}
					else if (tc.IsShopTutActive() && !isLoading)
					{
						// isLoading stops later frames from starting another pair of inventory
						// requests before these callbacks finish.
						isLoading = true;
						tc.ConfirmCamera();
						tc.ConfirmControls();
						tc.ConfirmInventoryChain();
						tc.ConfirmMapChain();
						tc.ConfirmMarketChain();
						_interface.Inventory(MonoSingleton<ConfigController>.GetInstance().CurrentSpot, ItemType.Type.ROD, delegate(Item[] items)
						{
							for (int j = 0; j < items.Length; j++)
							{
								// Finding a rod of type id 3, or a line of type id 12, clears the
								// matching missing flag. The shop hint shows while either flag is
								// still set.
								if (items[j].item_type_id == 3)
								{
									tc.isRodMissing = false;
									break;
								}
							}
							_interface.Inventory(MonoSingleton<ConfigController>.GetInstance().CurrentSpot, ItemType.Type.LINE, delegate(Item[] lineItems)
							{
								for (int i = 0; i < lineItems.Length; i++)
								{
									if (lineItems[i].item_type_id == 12)
									{
										tc.isLineMissing = false;
										break;
									}
								}
								if (tc.isRodMissing || tc.isLineMissing)
								{
									tc.ShowEvent(TutorialEvent.TEvent.MT_SHOP_BUTTON);
								}
								else
								{
									tc.ConfirmShopChain();
								}
								isLoading = false;
								tc.isQuest3InfoSet = true;
							});
						});
					}
					else if (tc.IsMapTutActive())
					{
						tc.ConfirmCamera();
						tc.ConfirmControls();
						tc.ConfirmInventoryChain();
						// At spot id 1 the map hint is shown; at any other spot the map chain is
						// confirmed instead.
						if (MonoSingleton<ConfigController>.GetInstance().CurrentSpot.id == 1)
						{
							tc.ShowEvent(TutorialEvent.TEvent.MT_MAP_BUTTON);
						}
						else
						{
							tc.ConfirmMapChain();
						}
					}
					else if (tc.IsEventActive(TutorialEvent.TEvent.MT_MARKET_BUTTON2) && _interface.closable_deals > 0 && tc.WasQuestActivated(4))
					{
						tc.ConfirmCamera();
						tc.ConfirmControls();
						tc.ConfirmMarketChain();
						tc.ShowEvent(TutorialEvent.TEvent.MT_MARKET_BUTTON2);
					}
				}
			}
			else if (!isOpen && gc.state == GameController.State.Targeting && tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE)
			{
				if (tc.IsEventActive(TutorialEvent.TEvent.MT_OPEN_MENU) && tc.WasQuestActivated(2))
				{
					tc.ConfirmControls();
					if (!CheckWormsEquipped())
					{
						tc.ShowEvent(TutorialEvent.TEvent.MT_OPEN_MENU);
					}
					else
					{
						tc.ConfirmInventoryChain();
					}
				}
				else if (tc.IsMarketTutActive())
				{
					tc.ConfirmCamera();
					tc.ConfirmControls();
					tc.ConfirmInventoryChain();
					tc.ConfirmMapChain();
					tc.ShowEvent(TutorialEvent.TEvent.MT_OPEN_MENU_MARKET);
				}
				else if (tc.IsEventActive(TutorialEvent.TEvent.MT_OPEN_MENU_SHOP) && tc.IsShopTutActive())
				{
					tc.ConfirmCamera();
					tc.ConfirmControls();
					tc.ConfirmInventoryChain();
					tc.ConfirmMapChain();
					tc.ConfirmMarketChain();
					tc.ShowEvent(TutorialEvent.TEvent.MT_OPEN_MENU_SHOP);
				}
				else if (tc.IsMapTutActive())
				{
					tc.ConfirmCamera();
					tc.ConfirmControls();
					tc.ConfirmInventoryChain();
					if (MonoSingleton<ConfigController>.GetInstance().CurrentSpot.id == 1)
					{
						tc.ShowEvent(TutorialEvent.TEvent.MT_OPEN_MENU_MAP);
					}
					else
					{
						tc.ConfirmMapChain();
					}
				}
				else if (tc.IsEventActive(TutorialEvent.TEvent.MT_OPEN_MENU_MARKET2) && _interface.closable_deals > 0)
				{
					tc.ConfirmCamera();
					tc.ConfirmControls();
					tc.ConfirmMarketChain();
					tc.ShowEvent(TutorialEvent.TEvent.MT_OPEN_MENU_MARKET2);
				}
			}
		}
		marker.cachedGameObject.SetActive(btn.isEnabled && menu.HasNotification());
	}

	public void OnClickButton()
	{
		// Clearing isFullyOpen makes the open-menu tutorial branch wait for the next OnMenuOpen.
		isFullyOpen = false;
		tut.HideEvent();
		if (isOpen)
		{
			if (chat.IsChatAvailable)
			{
				tweenChat.Play(false);
			}
			tweenMenu.Play(true);
		}
		else
		{
			if (chat.IsChatAvailable)
			{
				tweenChat.Play(true);
			}
			tweenMenu.Play(false);
		}
		isOpen = !isOpen;
		open.spriteName = ((!isOpen) ? "btn_menu" : "btn_chat");
	}

	/// <summary>
	/// Ignored unless the menu is open, so a call that arrives after the menu was closed again has
	/// no effect.
	/// </summary>
	public void OnMenuOpen()
	{
		if (isOpen)
		{
			isFullyOpen = true;
		}
	}
}
