using UnityEngine;

/// <summary>
/// Sails the hired boat on a trip: CastOff speeds it up along its heading from rest (backing off
/// its mooring first when it leaves the shore), Arrive runs it in to a target and brings it to a
/// stop there at the end of the given time, Stop ends the motion. Both return where the boat
/// starts, for the camera to watch from.
/// </summary>
public class BoatTripAnimation : MonoBehaviour {
	[Tooltip("Speed in metres per second the boat reaches when under way")]
	public float cruiseSpeed = 10f;
	[Tooltip("How far the boat backs off its mooring before it heads out")]
	public float backOffDistance = 3f;

	enum Phase {
		None,
		CastOff,
		Arrive
	}

	Phase phase = Phase.None;
	float timer;
	float duration;
	Vector3 start;
	Vector3 heading;
	bool backOff;
	float runIn;

	public Vector3 CastOff(bool fromShore, float duration) {
		Begin(Phase.CastOff, duration);
		backOff = fromShore;
		return start;
	}

	public Vector3 Arrive(Transform target, float duration) {
		Vector3 forward = target.forward;
		forward.y = 0f;
		transform.rotation = Quaternion.LookRotation(forward.normalized);
		// Slowing evenly from cruise speed to a stop covers half the cruise distance.
		runIn = cruiseSpeed * duration * 0.5f;
		Vector3 end = target.position;
		end.y = Position.y;
		Begin(Phase.Arrive, duration);
		start = end - heading * runIn;
		transform.position = start;
		return start;
	}

	public void Stop() {
		phase = Phase.None;
	}

	void Begin(Phase p, float time) {
		phase = p;
		timer = 0f;
		duration = Mathf.Max(time, 0.01f);
		start = Position;
		heading = transform.forward;
		heading.y = 0f;
		heading.Normalize();
	}

	// Where the boat is, without the bobbing of the waves.
	Vector3 Position {
		get {
			GerstnerBob bob = GetComponent<GerstnerBob>();
			return bob != null && bob.enabled ? bob.basePos : transform.position;
		}
	}

	void Update() {
		if (phase == Phase.None) {
			return;
		}
		timer += Time.deltaTime;
		float u = Mathf.Clamp01(timer / duration);
		float s;
		if (phase == Phase.CastOff) {
			// Even acceleration to cruise speed over the duration, then on at cruise speed.
			float t = Mathf.Min(timer, duration);
			s = 0.5f * cruiseSpeed / duration * t * t + cruiseSpeed * Mathf.Max(0f, timer - duration);
			if (backOff) {
				s -= backOffDistance * Mathf.Sin(Mathf.PI * u);
			}
		} else {
			s = runIn * (1f - (1f - u) * (1f - u));
		}
		transform.position = start + heading * s;
	}
}
