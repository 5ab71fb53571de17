/*
 * Stores a 3D point as three floats read from JSON and exposes them as a Vector3 through v.
 */
using System.Collections;
using UnityEngine;

public class Position : TFCGameObject
{
    public float x {get; set;}
    public float y {get; set;}
    public float z {get; set;}

	/// <summary>
	/// v builds a new Vector3 on each read, so changing the returned struct leaves x, y and z
	/// untouched; assign v to update them.
	/// </summary>
	[NotInJSON]	
	public Vector3 v { get { return new Vector3(x,y,z); } set { x = value.x; y = value.y; z = value.z; }}
	
	public override void FromJson (Hashtable data)
	{
		x = JsonHelper.SafeFloat(data, "x");
		y = JsonHelper.SafeFloat(data, "y");
		z = JsonHelper.SafeFloat(data, "z");
	}
}
