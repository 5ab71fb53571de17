using System.Collections;

/// <summary>
/// A fishing club: the name, emblem and description that FoundClub and EditClub send, and its
/// experience level.
/// </summary>
public class Club : TFCGameObjectWithId
{
    public string     name         {get; private set;}
    public string     emblem       {get; private set;}
    public string     description  {get; private set;}
    public Experience experience   {get; private set;}

	/// <summary>
	/// name and id are required; emblem, description and experience stay null when absent.
	/// </summary>
	public override void FromJson (Hashtable data)
	{
		name = (string)data["name"];
		emblem = (string)data["emblem"];
		description = (string)data["description"];
		if (data.ContainsKey("experience"))
		{
			experience = JsonHelper.FromJson<Experience>((Hashtable)data["experience"]);
		}
		id = (int)data["id"];
	}
}
