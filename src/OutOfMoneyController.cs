/*
 * Shows a modal of currency packs for a player short of hard or soft currency. OnShow sorts the
 * currency offers into one list per mode, by the type of each offer's first position and in
 * ascending order of first price. It then picks three packs through GetOffers and hands them to
 * the CashOffer widgets. A completed payment, or OK on the payments-locked message, sets doClose,
 * and Update closes the modal on the next frame. Update also raises that message.
 */
using System;
using UnityEngine;

public class OutOfMoneyController : MonoBehaviour, IModalWindow
{
	public const int MODE_HARD = 0;

	public const int MODE_SOFT = 1;

	private const int VISIBLE_ITEMS = 3;

	public CashOffer[] cashOffer;

	public UILabel lblHeader;

	public UILabel lblText;

	private int mode;

	private FishingClubInterface _interface;

	private int neededAmount;

	/// <summary>
	/// Indexed by mode: MODE_HARD is 0 and MODE_SOFT is 1.
	/// </summary>
	private System.Collections.ArrayList[] offers;

	private bool doClose;

	private bool showPaymentLocked;

	public OutOfMoneyController()
	{
	}

	private void Awake()
	{
		_interface = FishingClubInterface.GetInstance();
		offers = new System.Collections.ArrayList[2];
	}

	private void Start()
	{
	}

	private void SortOffers()
	{
		for (int i = 0; i < 2; i++)
		{
			offers[i] = new System.Collections.ArrayList();
			foreach (Offer currency_offer in _interface.currency_offers)
			{
				if ((i == MODE_SOFT && currency_offer.positions[0].type == Amount.Type.SOFTCURRENCY) || (i == MODE_HARD && currency_offer.positions[0].type == Amount.Type.HARDCURRENCY))
				{
					bool inserted = false;
					// Inserts before the first offer that is strictly dearer, so equal prices keep
					// their order. Adding price 7 to 5, 10 gives 5, 7, 10.
					for (int j = 0; j < offers[i].Count; j++)
					{
						Offer offer = (Offer)offers[i][j];
						if (currency_offer.pricing.prices[0].quantity < offer.pricing.prices[0].quantity)
						{
							offers[i].Insert(j, currency_offer);
							inserted = true;
							break;
						}
					}
					if (!inserted)
					{
						offers[i].Add(currency_offer);
					}
				}
			}
		}
	}

	private void Update()
	{
		if (showPaymentLocked)
		{
			UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION, Localization.Get("paymentsLocked"), new int[1]
			{
				100
			}, new MessageBoxController.ButtonType[1]
			{
				MessageBoxController.ButtonType.GREEN
			}, new string[1]
			{
				Localization.Get("ok_UC")
			}, base.gameObject, NGUIText.Alignment.Left);
			showPaymentLocked = false;
		}
		if (doClose)
		{
			doClose = false;
			UIController.GetInstance().HideModal();
		}
	}

	public void OnShow(int[] param)
	{
		SortOffers();
		Offer[] packs = null;
		// Without a second value, neededAmount keeps what it held from the previous showing.
		if (param.Length > 1)
		{
			neededAmount = param[1];
		}
		if (param[0] == MODE_HARD)
		{
			mode = MODE_HARD;
			lblHeader.text = Localization.Get("noMoneyHeaderHard");
			lblText.text = Localization.Get("noMoneyTextHard");
			packs = GetOffers(MODE_HARD);
		}
		else if (param[0] == MODE_SOFT)
		{
			mode = MODE_SOFT;
			lblHeader.text = Localization.Get("noMoneyHeaderSoft");
			lblText.text = Localization.Get("noMoneyTextSoft");
			packs = GetOffers(MODE_SOFT);
		}
		for (int i = 0; i < Mathf.Min(packs.Length, cashOffer.Length); i++)
		{
			// The second argument is true only for the last widget that is filled.
			cashOffer[i].SetData(packs[i], i == Mathf.Min(packs.Length, cashOffer.Length) - 1);
			cashOffer[i].onPaymentComplete = OnPaymentComplete;
		}
		doClose = false;
		if (!MonoSingleton<Store>.GetInstance().CanMakePayments())
		{
			showPaymentLocked = true;
		}
	}

	private void OnPaymentComplete()
	{
		doClose = true;
	}

	private Offer[] GetOffers(int _mode)
	{
		Offer first = null;
		Offer largest = null;
		Offer second = null;
		for (int i = 0; i < offers[_mode].Count; i++)
		{
			Offer candidate = (Offer)offers[_mode][i];
			// Finds the cheapest offer whose quantity plus the current wallet reaches
			// neededAmount. The start is then clamped so that three offers follow from it. With 5
			// offers and a match at i=4, start becomes 2, giving offers 2, 3 and 4. A match at i=1
			// gives offers 1, 2 and 4.
			if (candidate.positions[0].quantity + ((_mode != MODE_SOFT) ? _interface.player.wallet.hard_currency : _interface.player.wallet.soft_currency) >= neededAmount)
			{
				int start = i;
				if (i > offers[_mode].Count - VISIBLE_ITEMS)
				{
					start = offers[_mode].Count - VISIBLE_ITEMS;
				}
				first = (Offer)offers[_mode][start];
				second = (Offer)offers[_mode][start + 1];
				largest = (Offer)offers[_mode][offers[_mode].Count - 1];
				break;
			}
		}
		// With no match, the result is the cheapest offer, the middle one (Count/2) and the
		// dearest.
		if (first == null)
		{
			first = (Offer)offers[_mode][0];
		}
		if (second == null)
		{
			second = (Offer)offers[_mode][offers[_mode].Count / 2];
		}
		if (largest == null)
		{
			largest = (Offer)offers[_mode][offers[_mode].Count - 1];
		}
		return new Offer[3]
		{
			first,
			second,
			largest
		};
	}

	private void OnColorButtonClick(ColorButton cb)
	{
		// Leaves for the shop, passing 7 for the soft mode and 6 for the hard mode.
		UIController.GetInstance().HideModal("SHOP_INVENTORY", new int[2]
		{
			(int)ShopInventoryController.Mode.SHOP,
			(mode != MODE_HARD) ? 7 : 6
		});
	}

	public void OnHide()
	{
	}

	public void SetData(TFCGameObject go)
	{
	}

	public bool HasSign()
	{
		return false;
	}

	public void OnMessageBoxClick(int id)
	{
		// 100 is the id passed with the payments-locked message box.
		if (id == 100)
		{
			doClose = true;
		}
	}
}
