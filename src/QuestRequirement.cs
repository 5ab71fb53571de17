/*
 * Wraps one quest requirement with its deduction and completion flags and a description. All four
 * keys are read directly, and LinkObjectsById expects requirement to have been parsed.
 */
using System.Collections;
using UnityEngine;

public class QuestRequirement : TFCGameObject
{
	public Requirement requirement { get; set; }
	public bool        needs_deduction {get; set;}
    public bool        completed {get; set;}
    public string      description {get; set;}

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        requirement.LinkObjectsById(globalObjects);
    }

	public override void FromJson (Hashtable data)
	{
		requirement = JsonHelper.FromJson<Requirement>((Hashtable)data["requirement"]);
	    needs_deduction = (bool) data["needs_deduction"];
        completed = (bool)data["completed"];
	    description = (string) data["description"];
	}
}
