using UnityEngine;

/// <summary>
/// Turns its GameObject (world rotation, Euler angles) from "from" to "to".
/// </summary>
public class TweenGameObjectRotation : TweenGameObject
{
	public Vector3 from;
	public Vector3 to;

	protected override void Apply(float t)
	{
		transform.rotation = Quaternion.Euler(Vector3.Lerp(from, to, t));
	}
}
