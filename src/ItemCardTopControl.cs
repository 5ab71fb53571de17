/*
 * Shows one of five header widgets on an item card: durability, uses, duration, price or
 * real-money price. SetData picks the widget by the item's condition type, and SetOffer picks it
 * by the type of the offer's first price. Each calls SetMode, which turns on only the widget for
 * that mode, turns off the other four, and hands the data to the widget it chose.
 */
using System;
using UnityEngine;

public class ItemCardTopControl : MonoBehaviour
{
	public ItemCardTopControl.Mode mode;

	private void Start()
	{
	}

	private void SetMode(ItemCardTopControl.Mode _mode)
	{
		this.durability.gameObject.SetActive(_mode == ItemCardTopControl.Mode.DURABILITY);
		this.uses.gameObject.SetActive(_mode == ItemCardTopControl.Mode.USES);
		this.price.gameObject.SetActive(_mode == ItemCardTopControl.Mode.PRICE);
		this.realPrice.gameObject.SetActive(_mode == ItemCardTopControl.Mode.REAL_PRICE);
		this.duration.gameObject.SetActive(_mode == ItemCardTopControl.Mode.DURATION);
	}

	public void SetData(Item item)
	{
		// A condition type other than these three changes nothing, so whichever widget was shown
		// before stays active.
		if (item.condition.type == Condition.Type.DURABILITY)
		{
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

	public void SetOffer(Offer offer)
	{
		// Only the first price is checked: MONEY goes to realPrice, and every other amount type
		// goes to price.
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

	public ItemDurability durability;

	public ItemUses uses;

	public ItemPrice price;

	public ItemPrice realPrice;

	public ItemDuration duration;

	public enum Mode
	{
		DURABILITY,
		USES,
		PRICE,
		REAL_PRICE,
		DURATION
	}
}
