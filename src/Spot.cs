using System.Collections;
using UnityEngine;

/// <summary>
/// A fishing spot of a location, as shown by a map needle and entered by GameController.
/// </summary>
public class Spot : TFCGameObjectWithId
{
    public string        name                      {get; private set;}
    public string        description               {get; private set;}
    public bool          can_enter                 {get; private set;}
    public bool          requirements_met          {get; private set;}
    public Requirement[] requirements              {get; private set;}
    public bool          unlockable                {get; private set;}
    public Lock          unlock                    {get; private set;}
    public bool          visible_on_map            {get; private set;}

	/// <summary>
	/// Links the requirements and, for an unlockable spot, the unlock price.
	/// </summary>
	public override void LinkObjectsById (IGlobalObjectsProvider globalObjects)
	{
		for (int i = 0; i < requirements.Length; i++)
		{
			requirements[i].LinkObjectsById(globalObjects);
		}
        if (unlock != null)
        {
            unlock.LinkObjectsById(globalObjects);
        }
	}

	/// <summary>
	/// As for Location, unlock is read only when unlockable is true and is otherwise null.
	/// </summary>
	public override void FromJson (Hashtable data)
	{
		name = (string)data["name"];
		description = (string)data["description"];
		can_enter = (bool)data["can_enter"];
		requirements_met = (bool)data["requirements_met"];
		requirements = JsonHelper.ArrayFromJson<Requirement>((ArrayList)data["requirements"]);
		unlockable = (bool)data["unlockable"];
		if (unlockable)
		{
			unlock = JsonHelper.FromJson<Lock>((Hashtable)data["unlock"]);
		}
		visible_on_map = (bool)data["visible_on_map"];
		id = (int)data["id"];
	}
}
