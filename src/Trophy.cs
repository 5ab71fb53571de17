using System.Collections;

/// <summary>
/// A trophy a player has received. `trophy_type` stays null until LinkObjectsById resolves
/// `trophy_type_id`.
/// </summary>
public class Trophy : TFCGameObject
{
    public int        trophy_type_id {get; private set;}
    [NotInJSON]
    public TrophyType trophy_type    {get; private set;}

	public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
	{
		trophy_type = globalObjects.GetTrophyType(trophy_type_id);
	}

	public override void FromJson (Hashtable data)
	{
		trophy_type_id = (int)data["trophy_type_id"];
	}
}
