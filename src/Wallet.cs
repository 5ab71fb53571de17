using System.Collections;

/// <summary>
/// The player's balances: soft currency (coins) and hard currency (gold).
/// </summary>
public class Wallet : TFCGameObject
{
    public int soft_currency { get; private set; }
    public int hard_currency { get; private set; }

    /// <summary>
    /// Every soft and hard currency price must be covered by the balance. Real-money prices are
    /// paid through the store and never limit.
    /// </summary>
    public bool CanAfford(Pricing pricing)
    {
        foreach (Amount price in pricing.prices)
        {
            if ((price.type == Amount.Type.SOFTCURRENCY && soft_currency < price.quantity) ||
                (price.type == Amount.Type.HARDCURRENCY && hard_currency < price.quantity))
            {
                return false;
            }
        }
        return true;
    }

    public override void FromJson(Hashtable data)
    {
        soft_currency = (int)data["soft_currency"];
        hard_currency = (int)data["hard_currency"];
    }
}
