using UnityEngine;

/// <summary>
/// Moves its GameObject's local position from "from" to "to".
/// </summary>
public class TweenGameObjectLocalPosition : TweenGameObject
{
	public Vector3 from;
	public Vector3 to;

	/// <summary>
	/// Reuses the GameObject's tween or adds one, and starts it from the beginning.
	/// </summary>
	public static void Begin(GameObject go, Vector3 from, Vector3 to, float duration, float delay, bool pingPong)
	{
		TweenGameObjectLocalPosition tween = go.GetComponent<TweenGameObjectLocalPosition>();
		if (tween == null)
		{
			tween = go.AddComponent<TweenGameObjectLocalPosition>();
		}
		tween.from = from;
		tween.to = to;
		tween.Restart(duration, delay, pingPong);
	}

	protected override void Apply(float t)
	{
		transform.localPosition = Vector3.Lerp(from, to, t);
	}
}
