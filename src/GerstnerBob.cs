using UnityEngine;

/// <summary>
/// Rides an object on the waves: each frame it sits at basePos, lifted and shifted by the sum of
/// three Gerstner waves, and tilted with the slope of the water there. When anything else moves
/// the transform, that place becomes the new base.
/// </summary>
public class GerstnerBob : MonoBehaviour {
	[Tooltip("Height of the longest wave in metres; the shorter ones are lower")]
	public float amplitude = 0.15f;
	[Tooltip("Length of the longest wave in metres")]
	public float waveLength = 14f;
	[Tooltip("Sharpness of the crests, 0 gives plain sine waves")]
	public float steepness = 0.5f;
	[Tooltip("How much the object follows the slope of the water, 0 keeps it upright")]
	public float tilt = 1f;

	[HideInInspector] public Vector3 basePos;
	[HideInInspector] public Quaternion baseRot = Quaternion.identity;

	// direction (x, z), share of the length, share of the height
	static readonly Vector4[] waves = {
		new Vector4(1f, 0f, 1f, 1f),
		new Vector4(0.6f, 0.8f, 0.61f, 0.5f),
		new Vector4(-0.45f, 0.89f, 0.37f, 0.3f)
	};

	Vector3 lastPos;
	Quaternion lastRot;

	void OnEnable() {
		basePos = lastPos = transform.position;
		baseRot = lastRot = transform.rotation;
	}

	// The waves' share is taken off again, unless someone else has placed the object meanwhile.
	void OnDisable() {
		if (transform.position == lastPos) {
			transform.position = basePos;
		}
		if (transform.rotation == lastRot) {
			transform.rotation = baseRot;
		}
	}

	void LateUpdate() {
		if (transform.position != lastPos) {
			basePos = transform.position;
		}
		if (transform.rotation != lastRot) {
			baseRot = transform.rotation;
		}

		Vector3 offset = Vector3.zero;
		Vector3 normal = Vector3.up;
		float t = Time.time;
		foreach (Vector4 w in waves) {
			float k = 2f * Mathf.PI / (waveLength * w.z);
			float a = amplitude * w.w;
			float omega = Mathf.Sqrt(9.81f * k);
			float phase = k * (w.x * basePos.x + w.y * basePos.z) - omega * t;
			float cos = Mathf.Cos(phase);
			float sin = Mathf.Sin(phase);
			offset += new Vector3(steepness * a * w.x * cos, a * sin, steepness * a * w.y * cos);
			normal -= new Vector3(w.x * k * a * cos, steepness * k * a * sin, w.y * k * a * cos);
		}

		Quaternion slope = Quaternion.FromToRotation(Vector3.up, Vector3.Lerp(Vector3.up, normal.normalized, tilt));
		transform.position = lastPos = basePos + offset;
		transform.rotation = lastRot = slope * baseRot;
	}
}
