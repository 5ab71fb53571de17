/*
 * Represents a location with its spots, access flags, requirements, optional unlock lock and image
 * URLs, filled by FromJson and then resolved by LinkObjectsById. FromJson stores only spot ids.
 * Linking turns each id into a Spot fetched from the global objects and links that spot in turn,
 * so FromJson must run first.
 */
using System.Collections;
using UnityEngine;

public class Location : TFCGameObjectWithId
{
    public string        name                      {get; private set;}
    public string        description               {get; private set;}
    public int           spots_total               {get; private set;}
    public int           spots_accessible          {get; private set;}
    public bool          can_enter                 {get; private set;}
    public bool          requirements_met          {get; private set;}
    public Requirement[]  requirements             {get; private set;}
    public bool          unlockable                { get; private set; }
    public Lock unlock { get; private set; }
	public string        map_image_url             {get; private set;}
	public string        mobile_map_image_url      {get; private set;}
	public string		fish_dealer_image_url { get; private set; }
	public string		mobile_fish_dealer_image_url { get; private set; }

	/// <summary>
	/// spots is built from spot_ids during linking rather than parsed, hence the NotInJSON mark.
	/// </summary>
	[NotInJSON]
	public Spot[]			spots {get; private set;}
	public int[]			spot_ids {get; private set;}

	public override void LinkObjectsById (IGlobalObjectsProvider globalObjects)
	{
		// A fresh array sized to spot_ids is allocated on each call, so relinking replaces the
		// previous spots; spot_ids must not be null here.
		spots = new Spot[spot_ids.Length];
		for (int i = 0; i < spot_ids.Length; i++)
		{
			spots[i] = globalObjects.GetSpot(spot_ids[i]);
			spots[i].LinkObjectsById(globalObjects);
		}
        if (unlock != null)
        {
            unlock.LinkObjectsById(globalObjects);
        }
    }
	
	public override void FromJson (Hashtable data)
	{
		name = (string)data["name"];
		description = (string)data["description"];
		spots_total = (int)data["spots_total"];
		spots_accessible = (int)data["spots_accessible"];
		can_enter = (bool)data["can_enter"];
		requirements_met = (bool)data["requirements_met"];
		requirements = JsonHelper.ArrayFromJson<Requirement>((ArrayList)data["requirements"]);
		unlockable = (bool)data["unlockable"];
		// The unlock table is only read when unlockable is true; otherwise unlock stays null and
		// linking skips it.
		if (unlockable)
		{
			unlock = JsonHelper.FromJson<Lock>((Hashtable)data["unlock"]);
		}
		spot_ids = JsonHelper.PrimitiveArrayFromJson<int>((ArrayList)data["spot_ids"]);
		id = (int)data["id"];
		map_image_url = (string)data["map_image_url"];
		mobile_map_image_url = (string)data["mobile_map_image_url"];
		fish_dealer_image_url = (string)data["fish_dealer_image_url"];
		mobile_fish_dealer_image_url = (string)data["mobile_fish_dealer_image_url"];
	}
}
