using System.Collections;

/// <summary>
/// The Facebook story that the server prepares for a level up: the link post's fields.
/// </summary>
public class FacebookStoryFeed : TFCGameObject
{
    public string link        {get; private set;}
    public string name        {get; private set;}
    public string caption     {get; private set;}
    public string description {get; private set;}
    public string picture     {get; private set;}

	public override void FromJson (Hashtable data)
	{
		link = (string)data["link"];
		name = (string)data["name"];
		caption = (string)data["caption"];
		description = (string)data["description"];
		picture = (string)data["picture"];
	}
}
