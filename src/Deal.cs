using System.Collections;

/// <summary>
/// A fishmonger deal: selling the required weights of the listed species earns `sc`, the regular
/// price plus the deal's bonus. `can_close` is true when every requirement is met.
/// </summary>
public class Deal : TFCGameObjectWithId
{
    public BoostedValue sc { get; private set; }
    public DealRequirement[] requirements { get; private set; }
    public bool can_close { get; private set; }

    public override void FromJson(Hashtable data)
    {
        id = (int)data["id"];
        sc = JsonHelper.FromJson<BoostedValue>((Hashtable)data["sc"]);
        requirements = JsonHelper.ArrayFromJson<DealRequirement>((ArrayList)data["requirements"]);
        can_close = (bool)data["can_close"];
    }
}
