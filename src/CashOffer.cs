using System;
using UnityEngine;

/// <summary>
/// One currency pack of the out-of-money window. A click buys it: real-money packs through the
/// platform store, packs priced in game currency on the server. onPaymentComplete is called after
/// a successful purchase.
/// </summary>
public class CashOffer : MonoBehaviour
{
	public UILabel lblAmount;
	public UISprite iconCash;
	public UISprite iconGoldfish;
	public ItemPrice price;
	public GameObject separator;

	public Action onPaymentComplete;

	private Offer offer;

	/// <summary>
	/// The last card has no separator after it.
	/// </summary>
	public void SetData(Offer _offer, bool isLast)
	{
		offer = _offer;
		lblAmount.text = offer.positions[0].quantity.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
		iconCash.gameObject.SetActive(offer.positions[0].type == Amount.Type.SOFTCURRENCY);
		iconGoldfish.gameObject.SetActive(offer.positions[0].type == Amount.Type.HARDCURRENCY);
		price.SetData(offer);
		separator.SetActive(!isLast);
	}

	private void OnClick()
	{
		FishingClubInterface _interface = FishingClubInterface.GetInstance();
		ModalController mc = NGUITools.FindInParents<ModalController>(gameObject);
		Amount cost = offer.pricing.prices[0];

		if (cost.type == Amount.Type.MONEY)
		{
			mc.Deactivate();
			Store.GetInstance().PurchaseProduct(offer, (bool success) =>
			{
				mc.Activate();
				if (success)
				{
					onPaymentComplete();
				}
				else
				{
					UIController.GetInstance().ShowMessageBox(
						MessageBoxController.Type.ERROR,
						Localization.Get("productPurchaseError"),
						new int[1],
						new MessageBoxController.ButtonType[1] { MessageBoxController.ButtonType.GREEN },
						new string[] { Localization.Get("ok_UC") },
						null,
						NGUIText.Alignment.Left);
				}
			});
		}
		else if (_interface.player.wallet.CanAfford(offer.pricing))
		{
			mc.Deactivate();
			_interface.ShopBuyOffer(ConfigController.GetInstance().CurrentSpot, offer, false, (Wallet wallet) =>
			{
				TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Sink, cost.type == Amount.Type.HARDCURRENCY ? "GOLDFISH" : "CASH", cost.quantity, "purchase_offer", "offer_" + offer.id);
				mc.Activate();
				onPaymentComplete();
			});
		}
		else
		{
			// Too little of the paying currency: MODE_HARD asks for gold, MODE_SOFT for cash.
			UIController.GetInstance().ShowModal("OUT_OF_MONEY", new int[] { cost.type == Amount.Type.HARDCURRENCY ? OutOfMoneyController.MODE_HARD : OutOfMoneyController.MODE_SOFT, cost.quantity });
		}
	}
}
