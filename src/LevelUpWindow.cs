/// <summary>
/// The LEVEL_UP window: shows the new level as InfoWindow does and adds the item types and spots
/// that the level unlocked to the in-game menu's shop and map counts.
/// </summary>
public class LevelUpWindow : InfoWindow
{
	public override void SetData(TFCGameObject data)
	{
		base.SetData(data);
		GameEvent e = (GameEvent)data;
		IngameMenu menu = IngameMenu.GetInstance();
		if (menu != null)
		{
			menu.SetShopUnlockCount(menu.shopUnlocks + e.unlocked_item_types.Length);
			menu.SetMapUnlockCount(menu.mapUnlocks + e.unlocked_spots.Length);
		}
	}
}
