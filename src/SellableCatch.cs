using System.Collections;

/// <summary>
/// An unsold catch at the fish market: its species name and weight in grams.
/// </summary>
public class SellableCatch : TFCGameObjectWithId
{
    public string fish_type { get; private set; }
    public int weight { get; private set; }

    public override void FromJson(Hashtable data)
    {
        id = (int)data["id"];
        fish_type = (string)data["fish_type"];
        weight = (int)data["weight"];
    }
}
