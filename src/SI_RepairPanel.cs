using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Repair-all panel of the gear box: sums the repair prices of the shown items that need repair
/// and repairs them all with one server call. listener runs when the repair has gone through.
/// </summary>
public class SI_RepairPanel : MonoBehaviour {

	public UILabel lblPrice;
	public UISprite iconCash;
	public UISprite iconGoldfish;
	public UIButton btnRepairAll;

	public Action listener { get; set; }

	private ArrayList alRepair = new ArrayList();
	private Amount.Type currency = Amount.Type.SOFTCURRENCY;
	private int totalPrice = 0;
	private Item[] items;

	void Awake() {
		UIEventListener.Get(btnRepairAll.gameObject).onClick = OnClickRepairAll;
	}

	/// <summary>
	/// Null means nothing is left to repair. The currency is that of the first repair price.
	/// </summary>
	public void SetData(Item[] items) {
		this.items = items;
		Count();
	}

	/// <summary>
	/// An item repaired from its card is whole again and drops out of the total.
	/// </summary>
	void Update() {
		Count();
	}

	/// <summary>
	/// Counts the items still worn.
	/// </summary>
	void Count() {
		alRepair.Clear();
		totalPrice = 0;
		if(items != null) {
			foreach(Item item in items) {
				if(item.needs_repair && item.condition.durability_left < 1f && item.item_type.repairable && item.repair_price != null && item.repair_price.prices.Length > 0) {
					if(alRepair.Count == 0) {
						currency = item.repair_price.prices[0].type;
					}
					alRepair.Add(item);
					totalPrice += item.repair_price.prices[0].quantity;
				}
			}
		}

		lblPrice.text = totalPrice.ToString("N0", ConfigController.GetInstance().cultureInfo);
		iconCash.gameObject.SetActive(currency != Amount.Type.HARDCURRENCY);
		iconGoldfish.gameObject.SetActive(currency == Amount.Type.HARDCURRENCY);
		btnRepairAll.isEnabled = alRepair.Count > 0;
	}

	void OnClickRepairAll(GameObject go) {
		if(alRepair.Count == 0) {
			return;
		}

		Wallet wallet = FishingClubInterface.GetInstance().player.wallet;
		int funds = currency == Amount.Type.HARDCURRENCY ? wallet.hard_currency : wallet.soft_currency;
		if(funds < totalPrice) {
			UIController.GetInstance().ShowModal("OUT_OF_MONEY", new int[]{ currency == Amount.Type.HARDCURRENCY ? 0 : 1, totalPrice });
			return;
		}

		ModalController mc = NGUITools.FindInParents<ModalController>(gameObject);
		mc.Deactivate();
		FishingClubInterface.GetInstance().Repair(ConfigController.GetInstance().CurrentSpot, new ArrayList(alRepair), (Wallet w) => {
			TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Sink, currency == Amount.Type.HARDCURRENCY ? "GOLDFISH" : "CASH", totalPrice, "repair", "repair_all");
			mc.Activate();
			listener();
		});
	}
}
