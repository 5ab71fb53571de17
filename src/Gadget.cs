using UnityEngine;

public class Gadget : MonoBehaviour {
	

	/// <summary>
	/// Determines whether this instance is usable the specified gt.
	/// </summary>
	/// <param name='gt'>
	/// If set to <c>true</c> gt.
	/// </param>
	public static bool IsUsable(ItemType.GadgetType gt) {
		// Only fish radar and boat hire are usable, and only in the Targeting state. Every other
		// type returns false.
		bool b = false;
		GameController.State state = GameController.GetInstance().state;


		switch (gt) {
		case ItemType.GadgetType.FISHRADAR:
		case ItemType.GadgetType.BOATHIRE:
			if (state == GameController.State.Targeting) {
				b = true;
			}
			break;
				
		default:
			b = false;
			break;
		}
		return b;
	}
	
	
	/// <summary>
	/// Determines whether this instance is permanent the specified gt.
	/// </summary>
	/// <param name='gt'>
	/// If set to <c>true</c> gt.
	/// </param>
	public static bool IsPermanent(ItemType.GadgetType gt) {
		// The listed types are permanent; all others are not.
		switch (gt) {
			
		case ItemType.GadgetType.REELBOOSTER:
		case ItemType.GadgetType.LINEREPAIRKIT:
		case ItemType.GadgetType.RODREPAIRKIT:
		case ItemType.GadgetType.XPBOOSTER:
		case ItemType.GadgetType.PLUMB:
		case ItemType.GadgetType.FLOATER:
			return true;

		default:
			return false;
		}
	}

}
