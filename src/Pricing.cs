/*
 * Describes how something is priced: one or more price amounts, optional time and quantity limits,
 * an optional marker, and whether the player can afford it, with the missing amounts if not.
 * FromJson reads several fields only when a preceding flag enables them. LinkObjectsById links the
 * prices and any missing amounts.
 */
using System.Collections;

public class Pricing : TFCGameObject
{
	public int purchase_id { get; private set; }
	public string purchase_api { get; private set; }
	public string external_product_id { get; private set; }
    public Amount[] prices { get; private set; } // Many prices in case a purchase provides different currencies and quantities
    public bool time_limited { get; private set; }
    public DHMS duration_left { get; private set; }
	public bool quantity_limited { get; private set; }
	public bool sold_out { get; private set; }
    public int quantity_left { get; private set; }
    public int quantity { get; private set; }
    public string marker { get; private set; }
    public bool can_afford { get; private set; }
    public Amount[] missing_amounts { get; private set; } // Many currencies

	public override void LinkObjectsById (IGlobalObjectsProvider globalObjects)
	{
		for (int i = 0; i < prices.Length; i++)
		{
			prices[i].LinkObjectsById(globalObjects);
		}
		if (missing_amounts != null)
		{
			for (int i = 0; i < missing_amounts.Length; i++)
			{
				missing_amounts[i].LinkObjectsById(globalObjects);
			}
		}
	}

	public override void FromJson (Hashtable data)
	{
        if (data.ContainsKey("purchase_id"))
		{
            this.purchase_id = (int)data["purchase_id"];
		}
        this.purchase_api = (string) data["purchase_api"];
        this.external_product_id = (string) data["external_product_id"];
        this.prices = JsonHelper.ArrayFromJson<Amount>((ArrayList)data["prices"]);
        this.time_limited = (bool) data["time_limited"];
        // duration_left is read only for time-limited pricing and stays null otherwise.
        if (this.time_limited)
        {
            this.duration_left = JsonHelper.FromJson<DHMS>((Hashtable)data["duration_left"]);
        }
        this.quantity_limited = (bool) data["quantity_limited"];
        // Sold-out state and quantities are read only when quantity_limited is true; otherwise
        // they keep their defaults of false and 0 on a fresh instance.
        if (this.quantity_limited)
        {
            this.sold_out = (bool)data["sold_out"];
            this.quantity_left = (int)data["quantity_left"];
            this.quantity = (int)data["quantity"];
        }
		if (data.ContainsKey("marker"))
		{
			this.marker = (string)data["marker"];
		}
        this.can_afford = (bool) data["can_afford"];
        // missing_amounts is read only when the price cannot be afforded. This is why
        // LinkObjectsById checks it for null, while prices is linked unconditionally.
        if (!this.can_afford)
        {
            this.missing_amounts = JsonHelper.ArrayFromJson<Amount>((ArrayList) data["missing_amounts"]);
        }
	}
}
