using UnityEngine;

/// <summary>
/// A hook drawn as a flat picture: it keeps the up axis of the rotation the line gives it and
/// turns about that axis to face the camera.
/// </summary>
public class BillboardHook : MonoBehaviour {
	[HideInInspector] public Quaternion targetRotation = Quaternion.identity;

	void Awake() {
		targetRotation = transform.rotation;
	}

	void LateUpdate() {
		Camera cam = Camera.main;
		Vector3 axis = targetRotation * Vector3.up;
		Vector3 toCamera = cam != null ? Vector3.ProjectOnPlane(cam.transform.position - transform.position, axis) : Vector3.zero;
		transform.rotation = toCamera.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(toCamera, axis) : targetRotation;
	}
}
