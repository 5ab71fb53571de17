using System.Collections;

/// <summary>
/// One fish species a fishmonger deal asks for: `needs` grams of `fish_type` (the species name),
/// of which the player's unsold catches weigh `has`.
/// </summary>
public class DealRequirement : TFCGameObject
{
    public string fish_type { get; private set; }
    public int needs { get; private set; }
    public int has { get; private set; }
    public bool met { get; private set; }

    public override void FromJson(Hashtable data)
    {
        fish_type = (string)data["fish_type"];
        needs = (int)data["needs"];
        has = (int)data["has"];
        met = (bool)data["met"];
    }
}
