/*
 * Records whether something is unlocked and, if not, the price to unlock it, and links that
 * price's ids to global objects on request.
 */
using System.Collections;

public class Lock : TFCGameObject
{
    public bool unlocked { get; private set; }
    public Pricing unlock_price { get; private set; }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        if (unlock_price != null)
        {
            unlock_price.LinkObjectsById(globalObjects);
        }        
    }

    public override void FromJson(Hashtable data)
    {
        // A missing unlocked key leaves it false, so the price is then read as if the lock were
        // still closed.
        if (data.ContainsKey("unlocked"))
        {
            unlocked = (bool)data["unlocked"];            
        }

        if (!unlocked)
        {
            unlock_price = JsonHelper.FromJson<Pricing>((Hashtable)data["unlock_price"]);
        }
    }
}
