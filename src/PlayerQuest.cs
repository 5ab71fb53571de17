/*
 * Holds a player's quest: its id, texts, images, completion flag, requirements, rewards and
 * optional unlock lock. FromJson reads most fields only when their keys are present.
 * LinkObjectsById then links the requirements, rewards and lock, checking each for null since any
 * may be absent.
 */
using System.Collections;
using UnityEngine;

public class PlayerQuest : TFCGameObject
{
    public int        quest_id {get; private set;}
    public string     name {get; private set;}
    public string     icon_url {get; private set;}
    public bool       completed {get; private set;}
    public string     avatar_url {get; private set;}
    public string     mobile_avatar_url {get; private set;}
    public string     description {get; private set;}
    public QuestRequirement[]    quest_requirements {get; private set;}
    public Amount[]   rewards {get; private set;}
    public bool       unlockable { get; private set; }
    public Lock unlock { get; private set; }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        if (quest_requirements != null)
        {
            for (var i = 0; i < quest_requirements.Length; i++)
            {
                quest_requirements[i].LinkObjectsById(globalObjects);
            }
        }

        if (rewards != null)
        {
            for (var i = 0; i < rewards.Length; i++)
            {
                rewards[i].LinkObjectsById(globalObjects);
            }
        }

        if (unlock != null)
        {
            unlock.LinkObjectsById(globalObjects);
        }
    }

	public override void FromJson (Hashtable data)
	{
		// quest_id, name and icon_url are required; quest_id is unboxed directly and must be an
		// int.
		quest_id = (int)data["quest_id"];
		name = (string)data["name"];
		icon_url = (string)data["icon_url"];
		completed = JsonHelper.SafeBool(data, "completed");
		if (data.ContainsKey("avatar_url"))
		{
			avatar_url = (string)data["avatar_url"];
		}
        if (data.ContainsKey("mobile_avatar_url"))
        {
            mobile_avatar_url = (string)data["mobile_avatar_url"];
        }
        if (data.ContainsKey("description"))
		{
			description = (string)data["description"];
		}
		// Absent requirements or rewards leave the arrays null, which LinkObjectsById skips.
		if (data.ContainsKey("quest_requirements"))
		{
			quest_requirements = JsonHelper.ArrayFromJson<QuestRequirement>((ArrayList)data["quest_requirements"]);
		}
		if (data.ContainsKey("rewards"))
		{
			rewards = JsonHelper.ArrayFromJson<Amount>((ArrayList)data["rewards"]);
		}
		// unlockable goes through SafeBool with a key name, and the unlock table is read only when
		// the result is true; otherwise unlock stays null.
		unlockable = JsonHelper.SafeBool(data, "unlockable");
		if (unlockable)
		{
			unlock = JsonHelper.FromJson<Lock>((Hashtable)data["unlock"]);
		}
	}

}
