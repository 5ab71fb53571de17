using UnityEngine;

/// <summary>
/// The aim on the water. It sits where the middle of the view meets the water surface; for a cast
/// it is kept between minDistance and maxDistance from the spot. It is Valid where the water is
/// open (no land below the surface, nothing in the way) and, for a cast, inside the spot's fishing
/// sector. It also carries the fish radar's ring while the radar runs.
/// </summary>
public class CastingCursor : MonoBehaviour {
	public enum Mode {
		Casting,
		BoatTarget
	}

	public enum State {
		Valid,
		Invalid
	}

	public float minDistance = 3f;
	public float maxDistance = 30f;
	[Tooltip("Height of the water surface")]
	public float waterLevel = 0f;
	[Tooltip("Ring that shows the reach of the fish radar")]
	public Transform radarRing;
	[Tooltip("Seconds the radar ring takes to open or close")]
	public float radarFadeTime = 0.5f;

	public Mode mode = Mode.Casting;
	State _state = State.Invalid;
	public State state {
		get { return _state; }
	}

	float radarRadius;
	float radarTimeLeft;
	bool radarEnabled;
	// 0 closed, 1 fully open
	float radarOpen;

	/// <summary>
	/// The radar runs while it is enabled and its time is not used up.
	/// </summary>
	public bool RadarActive {
		get { return radarEnabled && radarTimeLeft > 0f; }
	}

	public void SetRadarParameters(float radius, float time) {
		radarRadius = radius;
		radarTimeLeft = time;
	}

	/// <summary>
	/// Turns the radar on or off. With animate the ring opens or closes over radarFadeTime,
	/// otherwise at once. The remaining radar time is kept, so enabling again resumes it.
	/// </summary>
	public void EnableRadar(bool enable, bool animate) {
		radarEnabled = enable;
		if (!animate) {
			radarOpen = RadarActive ? 1f : 0f;
		}
		UpdateRadarRing();
	}

	void Update() {
		Camera cam = AimCamera();
		if (cam != null) {
			Aim(cam);
		}

		if (radarEnabled) {
			radarTimeLeft = Mathf.Max(0f, radarTimeLeft - Time.deltaTime);
		}
		radarOpen = Mathf.MoveTowards(radarOpen, RadarActive ? 1f : 0f, Time.deltaTime / radarFadeTime);
		UpdateRadarRing();
	}

	void UpdateRadarRing() {
		radarRing.gameObject.SetActive(radarOpen > 0f);
		float diameter = 2f * radarRadius * radarOpen;
		radarRing.localScale = new Vector3(diameter, 1f, diameter);
	}

	// The player's view; on the nautical map the player camera is off and the map camera aims.
	// NGUI's cameras never aim.
	Camera AimCamera() {
		Camera cam = Camera.main;
		if (cam != null) {
			return cam;
		}
		foreach (Camera c in Camera.allCameras) {
			if (c.GetComponent<UICamera>() == null) {
				return c;
			}
		}
		return null;
	}

	void Aim(Camera cam) {
		Ray ray = cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
		Plane water = new Plane(Vector3.up, new Vector3(0f, waterLevel, 0f));
		float enter;
		bool onWater = water.Raycast(ray, out enter);
		Vector3 point = transform.position;
		if (onWater) {
			point = ray.GetPoint(enter);
		}

		GameController gc = GameController.GetInstance();
		Transform spot = gc != null ? gc.CurrentSpotTransform : null;

		if (mode == Mode.Casting) {
			// Above the horizon the aim goes as far as allowed along the view's heading.
			Vector3 center = spot != null ? spot.position : cam.transform.position;
			Vector3 offset = point - center;
			if (!onWater) {
				offset = ray.direction * maxDistance;
			}
			offset.y = 0f;
			if (offset.sqrMagnitude < 1e-6f) {
				offset = cam.transform.forward;
				offset.y = 0f;
			}
			float distance = Mathf.Clamp(offset.magnitude, minDistance, Mathf.Max(minDistance, maxDistance));
			point = center + offset.normalized * distance;
			point.y = waterLevel;
		} else if (!onWater) {
			_state = State.Invalid;
			return;
		}

		transform.position = point;

		bool valid = IsOpenWater(point) && !IsBlocked(cam.transform.position, point);
		if (valid && mode == Mode.Casting && spot != null) {
			valid = gc.IsInSpotsFishingArea(point);
		}
		_state = valid ? State.Valid : State.Invalid;
	}

	// Open water: the ground below lies at or under the surface.
	bool IsOpenWater(Vector3 p) {
		Terrain terrain = Terrain.activeTerrain;
		return terrain == null || terrain.transform.position.y + terrain.SampleHeight(p) <= waterLevel;
	}

	// Land or an object between the view and the point.
	bool IsBlocked(Vector3 from, Vector3 to) {
		Vector3 d = to - from;
		RaycastHit hit;
		return Physics.Raycast(from, d.normalized, out hit, d.magnitude - 0.1f);
	}
}
