using System.Collections;

/// <summary>
/// Top level of the map: a continent and its locations.
/// </summary>
public class Continent : TFCGameObjectWithId
{
    public Location[] locations  {get; private set;}

	/// <summary>
	/// Linking the continent links each location, and through them their spots.
	/// </summary>
	public override void LinkObjectsById (IGlobalObjectsProvider globalObjects)
	{
		for (int i = 0; i < locations.Length; i++)
		{
			locations[i].LinkObjectsById(globalObjects);
		}
	}

	public override void FromJson (Hashtable data)
	{
		locations = JsonHelper.ArrayFromJson<Location>((ArrayList)data["locations"]);
		id = (int)data["id"];
	}
}
