using System.Collections;

/// <summary>
/// A fish living in a fish area. `fish_type` stays null until LinkObjectsById resolves
/// `fish_type_id`. A fish not yet spawned appears after `spawns_in`.
/// </summary>
public class Fish : TFCGameObjectWithId
{
    public int fish_type_id { get; private set; }
    [NotInJSON]
    public FishType fish_type { get; private set; }
    public int fish_area_id { get; private set; }
    public int weight { get; private set; }
    public bool spawned { get; set; }
    public DHMS spawns_in { get; private set; }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        fish_type = globalObjects.GetFishType(fish_type_id);
    }

    /// <summary>
    /// spawns_in is read only for a fish that has not spawned yet.
    /// </summary>
    public override void FromJson(Hashtable data)
    {
        id = (int)data["id"];
        fish_type_id = (int)data["fish_type_id"];
        fish_area_id = (int)data["fish_area_id"];
        weight = (int)data["weight"];
        spawned = (bool)data["spawned"];
        if (!spawned)
        {
            spawns_in = JsonHelper.FromJson<DHMS>((Hashtable)data["spawns_in"]);
        }
    }
}
