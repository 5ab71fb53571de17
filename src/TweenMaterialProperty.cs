using UnityEngine;

/// <summary>
/// Moves a float property of a renderer's material from "from" to "to".
/// </summary>
public class TweenMaterialProperty : TweenGameObject
{
	public Renderer target;
	public string property;
	public float from;
	public float to;

	/// <summary>
	/// Reuses the GameObject's tween or adds one, and starts it from the beginning.
	/// </summary>
	public static void Begin(GameObject go, Renderer target, string property, float from, float to, float duration, float delay, bool pingPong)
	{
		TweenMaterialProperty tween = go.GetComponent<TweenMaterialProperty>();
		if (tween == null)
		{
			tween = go.AddComponent<TweenMaterialProperty>();
		}
		tween.target = target;
		tween.property = property;
		tween.from = from;
		tween.to = to;
		tween.Restart(duration, delay, pingPong);
	}

	protected override void Apply(float t)
	{
		target.material.SetFloat(property, Mathf.Lerp(from, to, t));
	}
}
