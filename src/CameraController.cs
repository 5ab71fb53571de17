using UnityEngine;

/// <summary>
/// Moves and turns the camera toward its target position and rotation over time. Each frame it
/// closes the same share of the remaining way (set by speed), and snaps once it is close, so
/// IsResting tells when a move has ended. A rod handed over with the look target keeps its place
/// in front of the camera. On a boat the camera's GerstnerBob rides on the pose set here.
/// </summary>
public class CameraController : MonoBehaviour {
	[Tooltip("How quickly the camera closes in on its target, as a rate per second")]
	public float speed = 3f;
	[Tooltip("While set, the camera stays where it is and only moves when a move is forced")]
	public bool freeMove = false;

	const float REST_DISTANCE = 0.02f;
	const float REST_ANGLE = 0.2f;

	Vector3 targetPosition;
	Quaternion _targetRotation;
	Vector3? lookAtPoint;
	RodController rod;
	bool rodPlaced;
	Vector3 rodCamPosition;
	Quaternion rodCamRotation;

	/// <summary>
	/// Setting the rotation directly (dragging the view) ends looking at a point.
	/// </summary>
	public Quaternion targetRotation {
		get { return _targetRotation; }
		set {
			_targetRotation = value;
			lookAtPoint = null;
		}
	}

	public bool DepthOfField { get; private set; }
	public float FocusDistance { get; private set; }

	void OnEnable() {
		targetPosition = Position;
		_targetRotation = Rotation;
		lookAtPoint = null;
	}

	// The camera's own pose, without the bobbing of the waves.
	GerstnerBob Bob {
		get {
			GerstnerBob bob = GetComponent<GerstnerBob>();
			return bob != null && bob.enabled ? bob : null;
		}
	}

	Vector3 Position {
		get { GerstnerBob bob = Bob; return bob != null ? bob.basePos : transform.position; }
	}

	Quaternion Rotation {
		get { GerstnerBob bob = Bob; return bob != null ? bob.baseRot : transform.rotation; }
	}

	void SetPose(Vector3 position, Quaternion rotation) {
		GerstnerBob bob = Bob;
		if (bob != null) {
			bob.basePos = position;
			bob.baseRot = rotation;
		} else {
			transform.position = position;
			transform.rotation = rotation;
		}
	}

	/// <summary>
	/// Sets where the camera goes. In free-move mode only a forced move is taken. Returns whether
	/// the move was taken.
	/// </summary>
	public bool MoveTo(Vector3 position, bool force = false) {
		if (freeMove && !force) {
			return false;
		}
		targetPosition = position;
		if (lookAtPoint.HasValue) {
			AimAt(lookAtPoint.Value);
		}
		return true;
	}

	/// <summary>
	/// Turns the camera, over time, to look at a point from its target position. The rod given
	/// (or none) follows the camera from now on.
	/// </summary>
	public void DesiredLookAt(Vector3 point, RodController rodController = null) {
		lookAtPoint = point;
		AimAt(point);
		SetRodController(rodController);
	}

	/// <summary>
	/// Turns the camera to look at a point at once, from where it is now.
	/// </summary>
	public void LookAtNow(Vector3 point) {
		lookAtPoint = point;
		Vector3 dir = point - Position;
		if (dir.sqrMagnitude > 1e-6f) {
			_targetRotation = Quaternion.LookRotation(dir);
			SetPose(Position, _targetRotation);
		}
	}

	void AimAt(Vector3 point) {
		Vector3 dir = point - targetPosition;
		if (dir.sqrMagnitude > 1e-6f) {
			_targetRotation = Quaternion.LookRotation(dir);
		}
	}

	public void SetRodController(RodController rodController) {
		rod = rodController;
		rodPlaced = false;
	}

	public bool IsResting() {
		return (freeMove || (Position - targetPosition).sqrMagnitude <= REST_DISTANCE * REST_DISTANCE) &&
			Quaternion.Angle(Rotation, _targetRotation) <= REST_ANGLE;
	}

	public void EnableDepthOfField(bool enable) {
		DepthOfField = enable;
		UpdateFocus(Position);
	}

	void UpdateFocus(Vector3 position) {
		FocusDistance = DepthOfField && lookAtPoint.HasValue ? Vector3.Distance(position, lookAtPoint.Value) : 0f;
	}

	void Update() {
		float k = 1f - Mathf.Exp(-speed * Time.deltaTime);
		Vector3 position = Position;
		Quaternion rotation = Rotation;

		if (!freeMove) {
			position = (position - targetPosition).sqrMagnitude <= REST_DISTANCE * REST_DISTANCE ?
				targetPosition : Vector3.Lerp(position, targetPosition, k);
		}
		rotation = Quaternion.Angle(rotation, _targetRotation) <= REST_ANGLE ?
			_targetRotation : Quaternion.Slerp(rotation, _targetRotation, k);
		SetPose(position, rotation);

		// The rod is placed again only when the camera has moved.
		if (rod != null && (!rodPlaced || position != rodCamPosition || rotation != rodCamRotation)) {
			rod.PositionToCam(position, rotation);
			rodPlaced = true;
			rodCamPosition = position;
			rodCamRotation = rotation;
		}
		UpdateFocus(position);
	}
}
