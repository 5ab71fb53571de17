/*
 * Fills a price widget from an offer's first price. In-game currencies show an icon and the
 * quantity as a whole number. Any other type shows the localized string; when the offer also has
 * base pricing, the new price appears beside the struck-out old one. GetOldText works out an old
 * price string from the discount factor in the pricing marker.
 */
using System;
using UnityEngine;

public class ItemPrice : MonoBehaviour
{
	private void Awake()
	{
		// Some price widgets have no discount labels, so the width is only cached when discountNew
		// is assigned.
		if (this.discountNew != null)
		{
			this.discountWidth = this.discountNew.width;
		}
	}

	public void SetData(Offer offer)
	{
		bool isRealMoney = false;
		ConfigController config = MonoSingleton<ConfigController>.GetInstance();
		// SOFTCURRENCY shows the cash icon and HARDCURRENCY the goldfish icon. Any other type is treated
		// as a localized real-money string.
		if (offer.pricing.prices[0].type == Amount.Type.SOFTCURRENCY)
		{
			this.iconGoldfish.gameObject.SetActive(false);
			this.iconCash.gameObject.SetActive(true);
		}
		else if (offer.pricing.prices[0].type == Amount.Type.HARDCURRENCY)
		{
			this.iconGoldfish.gameObject.SetActive(true);
			this.iconCash.gameObject.SetActive(false);
		}
		else
		{
			isRealMoney = true;
		}
		if (isRealMoney)
		{
			if (offer.base_pricing != null)
			{
				this.label.cachedGameObject.SetActive(false);
				this.discountNew.text = offer.pricing.prices[0].localized;
				this.discountNew.cachedGameObject.SetActive(true);
				bool showOldPrice = this.CheckStrikeThroughCurrency(offer.pricing.prices[0]);
				// IDR prices hide the old price and strike, and the new price takes 2 * discountWidth.
				// Other currencies keep 1 * discountWidth beside the struck-out old price.
				this.discountNew.width = ((!showOldPrice) ? 2 : 1) * this.discountWidth;
				this.discountOld.text = offer.base_pricing.prices[0].localized;
				this.discountOld.cachedGameObject.SetActive(showOldPrice);
				this.strike.cachedGameObject.SetActive(showOldPrice);
			}
			else
			{
				this.label.text = offer.pricing.prices[0].localized;
				this.label.cachedGameObject.SetActive(true);
				if (this.discountNew != null)
				{
					this.discountNew.cachedGameObject.SetActive(false);
				}
				if (this.discountOld != null)
				{
					this.discountOld.cachedGameObject.SetActive(false);
				}
				if (this.strike != null)
				{
					this.strike.cachedGameObject.SetActive(false);
				}
			}
		}
		else
		{
			// N0 groups digits using the configured culture: 12500 becomes 12,500 in an English
			// culture.
			this.label.text = offer.pricing.prices[0].quantity.ToString("N0", config.cultureInfo);
		}
	}

	private bool CheckStrikeThroughCurrency(Amount a)
	{
		// Returns false only for the IDR currency code.
		return !(a.currency == "IDR");
	}

	private string GetOldText(Offer o)
	{
		// The factor is the text after the first '|'; if there is no '|', IndexOf gives -1 and the
		// whole marker is parsed.
		float discountFactor = float.Parse(o.pricing.marker.Substring(o.pricing.marker.IndexOf("|") + 1));
		string localized = o.pricing.prices[0].localized;
		// Removing the separators and every digit leaves the currency symbol. Example: $4.99 gives
		// the symbol $ and the digits 499; with a factor of 0.8 the old price is ceil(499 / 0.8) /
		// 100 = 6.24, returned as $6.24 in an English culture because the symbol leads.
		string withoutLowDigits = localized.Replace(".", string.Empty).Replace(",", string.Empty).Replace("0", string.Empty).Replace("1", string.Empty).Replace("2", string.Empty)
			.Replace("3", string.Empty)
			.Replace("4", string.Empty);
		string currencySymbol = withoutLowDigits.Replace("5", string.Empty).Replace("6", string.Empty).Replace("7", string.Empty).Replace("8", string.Empty).Replace("9", string.Empty);
		string priceDigits = localized.Replace(".", string.Empty).Replace(",", string.Empty).Replace(currencySymbol, string.Empty).Replace(" ", string.Empty)
			.Trim();
		float newPriceCents = 0f;
		float.TryParse(priceDigits, out newPriceCents);
		float oldPrice = Mathf.Ceil(newPriceCents / discountFactor) / 100f;
		// A symbol that is not at the start of the localized price is placed after the number.
		if (localized.IndexOf(currencySymbol) != 0)
		{
			return oldPrice.ToString("F2", MonoSingleton<ConfigController>.GetInstance().cultureInfo) + currencySymbol;
		}
		return currencySymbol + oldPrice.ToString("F2", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
	}

	public UISprite iconCash;

	public UISprite iconGoldfish;

	public UILabel label;

	public UILabel discountNew;

	public UILabel discountOld;

	public UISprite strike;

	private int discountWidth;
}
