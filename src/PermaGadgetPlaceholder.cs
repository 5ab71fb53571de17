/*
 * An empty gadget slot shown at half opacity when the inventory can be opened. A click opens the
 * inventory modal with the same mode and value that PermaGadget uses.
 */
using UnityEngine;

public class PermaGadgetPlaceholder : MonoBehaviour
{
	private UIController ui;

	private UISprite sprite;

	public PermaGadgetPlaceholder()
	{
	}

	private void Awake()
	{
		ui = UIController.GetInstance();
		sprite = GetComponent<UISprite>();
	}

	private void Update()
	{
		// Hidden under the same three conditions that make a PermaGadget unclickable.
		sprite.alpha = ((ui.IsModalViewVisible() || !ui.isViewActive || !ItemSlot.CanOpenShop()) ? 0f : 0.5f);
	}

	private void OnClick()
	{
		if (!ui.IsModalViewVisible() && ui.isViewActive && ItemSlot.CanOpenShop())
		{
			UIController.GetInstance().ShowModal("SHOP_INVENTORY", new int[2]
			{
				(int)ShopInventoryController.Mode.INVENTORY,
				4
			});
		}
	}
}
