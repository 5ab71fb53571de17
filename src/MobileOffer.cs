/*
 * Pairs a store purchase id with a price and the amount it grants. Both amounts need FromJson
 * before LinkObjectsById, which does not check them for null.
 */
using System;
using System.Collections;
using Object = System.Object;

public class MobileOffer : TFCGameObject
{
    public string       purchase_id {get; private set;} // The purchaseId should match the one we pass to the purchasing stores
	public Amount price { get; private set; }
    public Amount position { get; private set; }

	public override void LinkObjectsById (IGlobalObjectsProvider globalObjects)
	{
		this.price.LinkObjectsById(globalObjects);
        this.position.LinkObjectsById(globalObjects);
	}

	public override string ToString()
	{
		// price.quantity is scaled by 0.01 and shown with two decimals, so 199 prints as 1.99
		// followed by the currency.
		return string.Format("{0:0.00} {1} -> {2} {3}",
		                     price.quantity * 0.01f, price.currency,
		                     position.quantity, position.type);
	}

	public override void FromJson (Hashtable data)
	{
        this.purchase_id = (string) data["purchase_id"];
		this.price = JsonHelper.FromJson<Amount>((Hashtable)data["price"]);
        this.position = JsonHelper.FromJson<Amount>((Hashtable)data["position"]);
	}
}
