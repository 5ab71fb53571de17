using System.Collections;

/// <summary>
/// A Facebook friend of the player, offered in the friend selector for invitations.
/// </summary>
public class FacebookFriend : TFCGameObject
{
    /// <summary>
    /// The friend's Facebook id; the selector keys its choices by it.
    /// </summary>
    public string identifier {get; private set;}
    public string name       {get; private set;}

	public override void FromJson (Hashtable data)
	{
		identifier = (string)data["identifier"];
		name = (string)data["name"];
	}
}
