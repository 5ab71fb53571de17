using UnityEngine;

/// <summary>
/// The in-game menu: gear box, fish market, shop and map, with counters of what was newly
/// unlocked for the shop and the map.
/// </summary>
public class IngameMenu : MonoBehaviour
{
	public UIButton btnGearBox;
	public UIButton btnMarket;
	public UIButton btnShop;
	public UIButton btnMap;
	public UIButton btnQuests;
	public BackgroundLabel shopUnlockCount;
	public BackgroundLabel mapUnlockCount;

	private static IngameMenu _instance;

	public int shopUnlocks { get; private set; }
	public int mapUnlocks { get; private set; }

	public static IngameMenu GetInstance()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType(typeof(IngameMenu)) as IngameMenu;
		}
		return _instance;
	}

	void Awake()
	{
		_instance = this;
	}

	void Start()
	{
		UIEventListener.Get(btnGearBox.gameObject).onClick = OnClickButton;
		UIEventListener.Get(btnMarket.gameObject).onClick = OnClickButton;
		UIEventListener.Get(btnShop.gameObject).onClick = OnClickButton;
		UIEventListener.Get(btnMap.gameObject).onClick = OnClickButton;
		UIEventListener.Get(btnQuests.gameObject).onClick = OnClickButton;
		SetShopUnlockCount(shopUnlocks);
		SetMapUnlockCount(mapUnlocks);
	}

	/// <summary>
	/// The menu is offered while the player aims or lacks gear.
	/// </summary>
	public bool IsStateWithMenu(GameController.State state)
	{
		return state == GameController.State.Targeting || state == GameController.State.EquipmentMissing;
	}

	/// <summary>
	/// Something new waits in the menu: unlocks not yet seen or deals that can be closed.
	/// </summary>
	public bool HasNotification()
	{
		return shopUnlocks > 0 || mapUnlocks > 0 || FishingClubInterface.GetInstance().closable_deals > 0;
	}

	public void SetShopUnlockCount(int n)
	{
		shopUnlocks = n;
		shopUnlockCount.SetText(n.ToString());
		shopUnlockCount.SetActive(n > 0);
	}

	public void SetMapUnlockCount(int n)
	{
		mapUnlocks = n;
		mapUnlockCount.SetText(n.ToString());
		mapUnlockCount.SetActive(n > 0);
	}

	void OnClickButton(GameObject go)
	{
		UIController ui = UIController.GetInstance();
		if (go == btnGearBox.gameObject)
		{
			ui.ShowModal("SHOP_INVENTORY", new int[] { (int)ShopInventoryController.Mode.INVENTORY });
		}
		else if (go == btnMarket.gameObject)
		{
			HideHint();
			ui.ShowModal("FISHMARKET", null);
		}
		else if (go == btnShop.gameObject)
		{
			ui.ShowModal("SHOP_INVENTORY", new int[] { (int)ShopInventoryController.Mode.SHOP });
		}
		else if (go == btnMap.gameObject)
		{
			HideHint();
			ui.SetState(UILauncher.State.MAP, MonoSingleton<ConfigController>.GetInstance().CurrentLocation);
		}
		else if (go == btnQuests.gameObject)
		{
			ui.ShowModal("QUESTS", new int[0]);
		}
	}

	/// <summary>
	/// The hint pointing at the market or map button makes way for the hints of what it opens;
	/// the shop window stashes its hint itself.
	/// </summary>
	void HideHint()
	{
		Tutorial.GetInstance().HideEvent();
	}
}
