using System.Collections;
using UnityEngine;

/// <summary>
/// Server description of a fish area: where it lies, which fish types live in it and how they
/// move. FishAreaManager builds a FishArea from it.
/// </summary>
public class FishAreaInfo : TFCGameObjectWithId
{
    public Position   position      {get; private set;}
    public float      radius        {get; private set;}
    public float      height        {get; private set;}
    public int[]      fish_type_ids {get; private set;}
    [NotInJSON]
    public FishType[] fish_types    {get; private set;}
    public float      min_delay     {get; private set;}
    public float      max_delay     {get; private set;}
    public float      min_speed     {get; private set;}
    public float      max_speed     {get; private set;}
    public float      min_distance  {get; private set;}
    public float      max_distance  {get; private set;}
    /// <summary>
    /// 0 for an area without a parent.
    /// </summary>
    public int        parent_id     {get; private set;}

	/// <summary>
	/// fish_types is rebuilt from fish_type_ids in the same order.
	/// </summary>
	public override void LinkObjectsById (IGlobalObjectsProvider globalObjects)
	{
		fish_types = new FishType[fish_type_ids.Length];
		for (int i = 0; i < fish_type_ids.Length; i++)
		{
			fish_types[i] = globalObjects.GetFishType(fish_type_ids[i]);
		}
	}

	/// <summary>
	/// parent_id is optional; every other key is required.
	/// </summary>
	public override void FromJson (Hashtable data)
	{
		position = JsonHelper.FromJson<Position>((Hashtable)data["position"]);
		radius = JsonHelper.SafeFloat(data, "radius");
		height = JsonHelper.SafeFloat(data, "height");
		fish_type_ids = JsonHelper.PrimitiveArrayFromJson<int>((ArrayList)data["fish_type_ids"]);
		min_delay = JsonHelper.SafeFloat(data, "min_delay");
		max_delay = JsonHelper.SafeFloat(data, "max_delay");
		min_speed = JsonHelper.SafeFloat(data, "min_speed");
		max_speed = JsonHelper.SafeFloat(data, "max_speed");
		min_distance = JsonHelper.SafeFloat(data, "min_distance");
		max_distance = JsonHelper.SafeFloat(data, "max_distance");
		parent_id = JsonHelper.SafeInt(data, "parent_id");
		id = (int)data["id"];
	}
}
