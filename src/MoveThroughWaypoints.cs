using UnityEngine;

/// <summary>
/// Moves its object along the waypoints at a steady speed, turning smoothly toward the next one;
/// with loop it goes round again from the last to the first. Enabling it starts at the first
/// waypoint, which StartPosition and StartRotation describe.
/// </summary>
public class MoveThroughWaypoints : MonoBehaviour {
	public Transform[] waypoints;
	[Tooltip("Metres per second")]
	public float speed = 4f;
	[Tooltip("How quickly the heading follows the path")]
	public float turnSpeed = 1f;
	public bool loop = true;

	int next = 1;

	bool HasPath {
		get { return waypoints != null && waypoints.Length > 0; }
	}

	public Vector3 StartPosition {
		get { return HasPath ? waypoints[0].position : transform.position; }
	}

	/// <summary>
	/// Facing from the first waypoint to the second.
	/// </summary>
	public Quaternion StartRotation {
		get {
			if (!HasPath) {
				return transform.rotation;
			}
			if (waypoints.Length < 2 || waypoints[1].position == waypoints[0].position) {
				return waypoints[0].rotation;
			}
			return Quaternion.LookRotation(waypoints[1].position - waypoints[0].position);
		}
	}

	void OnEnable() {
		next = 1;
	}

	void Update() {
		if (!HasPath || waypoints.Length < 2 || next >= waypoints.Length) {
			return;
		}
		Vector3 target = waypoints[next].position;
		transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);

		Vector3 dir = target - transform.position;
		if (dir.sqrMagnitude > 1e-4f) {
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dir), turnSpeed * Time.deltaTime);
		}

		if (transform.position == target) {
			next++;
			if (next >= waypoints.Length && loop) {
				next = 0;
			}
		}
	}
}
