/*
 * Holds an hourly tournament parsed from JSON as ids plus a start time. LinkObjectsById later
 * resolves those ids into a FishType and a Location.
 */
using System;
using System.Collections;

public class HourlyTournament : TFCGameObject
{
    public HourlyTournament()
    {

    }

    [NotInJSON]
    public Location location { get; private set; }
    public int location_id { get; private set; }
    public DateTime started_at { get; private set; }

    [NotInJSON]
    public FishType fish_type { get; private set; }
    public int fish_type_id { get; private set; }
    public bool or_better { get; private set; }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        // Both lookups always run, but only the location is linked further, and only when the
        // provider found one.
        fish_type = globalObjects.GetFishType(fish_type_id);
        location = globalObjects.GetLocation(location_id);

        if ((location != null))
        {
            location.LinkObjectsById(globalObjects);
        }
    }

    public override void FromJson(Hashtable data)
    {
        location_id = (int)data["location_id"];
        // started_at arrives as a string and is converted by JsonHelper.ToDateTime.
        started_at = JsonHelper.ToDateTime((string)data["started_at"]);
        fish_type_id = (int)data["fish_type_id"];
        or_better = (bool)data["or_better"];
    }
}
