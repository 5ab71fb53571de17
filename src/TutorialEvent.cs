using UnityEngine;

/// <summary>
/// A tutorial hint as Tutorial shows it: the event, the values put into its text, and where the
/// hand points, kept so that a stashed hint can be shown again as it was.
/// </summary>
public class TutorialEvent
{
	public enum TEvent
	{
		NONE,
		// hints shown by the game's windows and controllers
		BAD_ITEM_COMBINATION,
		BAIT_TAB,
		BOAT_TARGET_ARRIVED,
		BOAT_TARGET_ON_LAND,
		BOAT_TARGET_TOO_FAR,
		BOAT_TARGET_TOO_SHALLOW,
		BOAT_TICKET_EXPIRED,
		CANCEL_ROUND,
		CASH_TAB,
		FIRST_KOTS_CHALLENGE,
		GADGET_TAB,
		GOLDFISH_TAB,
		HOOK_TAB,
		HOOK_TOO_HEAVY,
		INVENTORY,
		ITEM_REPAIRED_LINE,
		ITEM_REPAIRED_ROD,
		ITEM_UNEQUIPPED,
		LINE_TAB,
		NO_HEAVY_FISH,
		ROD_TAB,
		STRIKE_MISSED,
		TOURNAMENT_RESET,
		WELCOME_MAP,
		// the main tutorial's steps
		MT_BAIT_CATEGORY,
		MT_BUY_LINE,
		MT_BUY_ROD,
		MT_CATEGORY_BACK,
		MT_CLICK_MESSAGES,
		MT_CLOSE_DEAL,
		MT_CLOSE_INVENTORY,
		MT_CLOSE_MARKET,
		MT_CLOSE_QUEST,
		MT_CLOSE_SHOP,
		MT_CONFIRM_EQUIP,
		MT_CONTINUE_FISHING,
		MT_EQUIP_WORMS,
		MT_INVENTORY_BUTTON,
		MT_LEARN_CAST,
		MT_LEARN_REEL,
		MT_LINE_CATEGORY,
		MT_MAP_BUTTON,
		MT_MARKET_BUTTON,
		MT_MARKET_BUTTON2,
		MT_MOVE_CAMERA,
		MT_NAUTIC_DRAG,
		MT_NAUTIC_GO,
		MT_OPEN_MAINMENU_CLUBMSG,
		MT_OPEN_MENU,
		MT_OPEN_MENU_MAP,
		MT_OPEN_MENU_MARKET,
		MT_OPEN_MENU_MARKET2,
		MT_OPEN_MENU_SHOP,
		MT_REPAIR_GEAR,
		MT_ROD_CATEGORY,
		MT_SELL_ALL,
		MT_SHOP_BUTTON,
		MT_SPOT2,
		MT_WAIT_FOR_FISH
	}

	public TEvent             type          {get; private set;}
	public string[]           textInserts   {get; private set;}
	/// <summary>
	/// False until the hand is placed for this hint.
	/// </summary>
	public bool               hasFinger     {get; set;}
	public TutorialHand.State fingerState   {get; set;}
	public Vector3            fingerPos     {get; set;}
	public float              fingerAngle   {get; set;}
	public Transform          lockTransform {get; set;}

	public TutorialEvent(TEvent type, string[] textInserts)
	{
		this.type = type;
		this.textInserts = textInserts;
	}
}
