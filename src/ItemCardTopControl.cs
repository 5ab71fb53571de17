using System;
using UnityEngine;

// Token: 0x020006F2 RID: 1778
public class ItemCardTopControl : MonoBehaviour
{
	public ItemCardTopControl.Mode mode;

	// Token: 0x06003A2F RID: 14895 RVA: 0x00006875 File Offset: 0x00004A75
	private void Start()
	{
	}

	// Token: 0x06003A30 RID: 14896 RVA: 0x0012D5C9 File Offset: 0x0012B7C9
	private void SetMode(ItemCardTopControl.Mode _mode)
	{
		// Exactly one child stays active. SetData and SetOffer pick the mode; a condition type
		// they don't handle keeps the previous mode.
		this.durability.gameObject.SetActive(_mode == ItemCardTopControl.Mode.DURABILITY);
		this.uses.gameObject.SetActive(_mode == ItemCardTopControl.Mode.USES);
		this.price.gameObject.SetActive(_mode == ItemCardTopControl.Mode.PRICE);
		this.realPrice.gameObject.SetActive(_mode == ItemCardTopControl.Mode.REAL_PRICE);
		this.duration.gameObject.SetActive(_mode == ItemCardTopControl.Mode.DURATION);
	}

	// Token: 0x06003A31 RID: 14897 RVA: 0x0012D60C File Offset: 0x0012B80C
	public void SetData(Item item)
	{
		// INVALID conditions match no branch, so the card keeps whatever child was shown before.
		if (item.condition.type == Condition.Type.DURABILITY)
		{
			// The value is applied on the widget's next Update, so setting it before the mode
			// switch is harmless.
			this.durability.SetValue(item.condition.durability_left);
			this.SetMode(ItemCardTopControl.Mode.DURABILITY);
		}
		else if (item.condition.type == Condition.Type.USES)
		{
			this.SetMode(ItemCardTopControl.Mode.USES);
			this.uses.SetValues(item.condition.uses_left, item.condition.uses);
		}
		else if (item.condition.type == Condition.Type.DURATION)
		{
			this.SetMode(ItemCardTopControl.Mode.DURATION);
			this.duration.SetCondition(item.condition);
		}
	}

	// Token: 0x06003A32 RID: 14898 RVA: 0x0012D6A8 File Offset: 0x0012B8A8
	public void SetOffer(Offer offer)
	{
		// Only the first price decides the widget. MONEY gets its own ItemPrice instance
		// (realPrice); every other amount type uses price.
		if (offer.pricing.prices[0].type == Amount.Type.MONEY)
		{
			this.SetMode(ItemCardTopControl.Mode.REAL_PRICE);
			this.realPrice.SetData(offer);
		}
		else
		{
			this.SetMode(ItemCardTopControl.Mode.PRICE);
			this.price.SetData(offer);
		}
	}

	// Token: 0x040037F5 RID: 14325
	public ItemDurability durability;

	// Token: 0x040037F6 RID: 14326
	public ItemUses uses;

	// Token: 0x040037F7 RID: 14327
	public ItemPrice price;

	// Token: 0x040037F8 RID: 14328
	public ItemPrice realPrice;

	// Token: 0x040037F9 RID: 14329
	public ItemDuration duration;

	// Token: 0x020006F3 RID: 1779
	public enum Mode
	{
		// Token: 0x040037FC RID: 14332
		DURABILITY,
		// Token: 0x040037FD RID: 14333
		USES,
		// Token: 0x040037FE RID: 14334
		PRICE,
		// Token: 0x040037FF RID: 14335
		REAL_PRICE,
		// Token: 0x04003800 RID: 14336
		DURATION
	}
}
