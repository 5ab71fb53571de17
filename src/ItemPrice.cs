using System;
using UnityEngine;

// Token: 0x020006FA RID: 1786
public class ItemPrice : MonoBehaviour
{
	// Token: 0x06003A5C RID: 14940 RVA: 0x0012E123 File Offset: 0x0012C323
	private void Awake()
	{
		if (this.discountNew != null)
		{
			// Base width for the discounted label. It is doubled when no old price is shown.
			this.discountWidth = this.discountNew.width;
		}
	}

	// Token: 0x06003A5D RID: 14941 RVA: 0x0012E14C File Offset: 0x0012C34C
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
			// With base_pricing present, the new price goes in discountNew and the old price in
			// discountOld. The discount branch assumes those labels exist, unlike the branch
			// below.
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
				// These labels are optional on some price widgets, hence the checks.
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
			// Grouped by the config culture, e.g. 12500 reads "12,500" in an English culture.
			this.label.text = offer.pricing.prices[0].quantity.ToString("N0", config.cultureInfo);
		}
	}

	// Token: 0x06003A5E RID: 14942 RVA: 0x0012E3D8 File Offset: 0x0012C5D8
	private bool CheckStrikeThroughCurrency(Amount a)
	{
		return !(a.currency == "IDR");
	}

	// Token: 0x06003A5F RID: 14943 RVA: 0x0012E3F0 File Offset: 0x0012C5F0
	private string GetOldText(Offer o)
	{
		float discountFactor = float.Parse(o.pricing.marker.Substring(o.pricing.marker.IndexOf("|") + 1));
		string localized = o.pricing.prices[0].localized;
		string withoutLowDigits = localized.Replace(".", string.Empty).Replace(",", string.Empty).Replace("0", string.Empty).Replace("1", string.Empty).Replace("2", string.Empty)
			.Replace("3", string.Empty)
			.Replace("4", string.Empty);
		string currencySymbol = withoutLowDigits.Replace("5", string.Empty).Replace("6", string.Empty).Replace("7", string.Empty).Replace("8", string.Empty).Replace("9", string.Empty);
		string priceDigits = localized.Replace(".", string.Empty).Replace(",", string.Empty).Replace(currencySymbol, string.Empty).Replace(" ", string.Empty)
			.Trim();
		float newPriceCents = 0f;
		float.TryParse(priceDigits, out newPriceCents);
		float oldPrice = Mathf.Ceil(newPriceCents / discountFactor) / 100f;
		if (localized.IndexOf(currencySymbol) != 0)
		{
			return oldPrice.ToString("F2", MonoSingleton<ConfigController>.GetInstance().cultureInfo) + currencySymbol;
		}
		return currencySymbol + oldPrice.ToString("F2", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
	}

	// Token: 0x04003822 RID: 14370
	public UISprite iconCash;

	// Token: 0x04003823 RID: 14371
	public UISprite iconGoldfish;

	// Token: 0x04003824 RID: 14372
	public UILabel label;

	// Token: 0x04003825 RID: 14373
	public UILabel discountNew;

	// Token: 0x04003826 RID: 14374
	public UILabel discountOld;

	// Token: 0x04003827 RID: 14375
	public UISprite strike;

	// Token: 0x04003828 RID: 14376
	private int discountWidth;
}
