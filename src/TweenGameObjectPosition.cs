using UnityEngine;

/// <summary>
/// Moves its GameObject's world position from "from" to "to".
/// </summary>
public class TweenGameObjectPosition : TweenGameObject
{
	public Vector3 from;
	public Vector3 to;

	protected override void Apply(float t)
	{
		transform.position = Vector3.Lerp(from, to, t);
	}
}
