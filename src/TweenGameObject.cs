using UnityEngine;

/// <summary>
/// The time of the TweenGameObject... tweens: after delay seconds the value runs from "from" to
/// "to" over duration seconds; with pingPong it keeps going back and forth. It disables itself at
/// the end.
/// </summary>
public abstract class TweenGameObject : MonoBehaviour
{
	public float duration = 1f;
	public float delay;
	public bool pingPong;

	private float time;

	protected void Restart(float duration, float delay, bool pingPong)
	{
		this.duration = duration;
		this.delay = delay;
		this.pingPong = pingPong;
		time = 0f;
		enabled = true;
	}

	/// <summary>
	/// Sets the value at t, from 0 ("from") to 1 ("to").
	/// </summary>
	protected abstract void Apply(float t);

	void Update()
	{
		time += Time.deltaTime;
		if (time < delay)
		{
			return;
		}

		float t = duration > 0f ? (time - delay) / duration : 1f;
		if (pingPong)
		{
			t = Mathf.PingPong(t, 1f);
		}
		else if (t >= 1f)
		{
			t = 1f;
			enabled = false;
		}
		Apply(t);
	}
}
