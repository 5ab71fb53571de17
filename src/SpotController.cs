/*
 * Describes a fishing spot. Awake records the boat and buoy poses and creates default
 * camera-approach and flagpole transforms when none are assigned. EnterSpot builds the
 * moving-water mesh, spawns sealife and birds, and re-places the boat and buoy relative to the
 * spot's current pose; LeaveSpot removes the animals and birds. The sector tests decide whether a
 * point or a circular fish area lies within fishingAreaAngle around the spot's forward direction
 * and within a given distance.
 */
using UnityEngine;
using UnityStandardAssets.Water;

#pragma warning disable 0109

public class SpotController : MonoBehaviour {
	public Transform flagPolePosition;
	public bool isOnBoat;

	[Tooltip("Boat to drag along (for mobile spot)")]
	public GerstnerBob boat;
    
	[Tooltip("Buoy to drag along (for mobile spot)")]
	public GerstnerBob buoy;
	public bool isMobile = false;
    
    private Vector3 initialBoatPos;
    private Quaternion initialBoatRot;
    private Vector3 initialBuoyPos;
    private Quaternion initialBuoyRot;

	public GameObject[] sealife;
	public BirdFlockController[] birdFlocks;

	public Transform cameraApproachStart;
	public float minCastDistance = 3;

    public float fishingAreaAngle = 180f;
    public float visualizeCastDistance = 200f;
    public float catchViewAngle = 45f;

	/// <summary>
	/// EnterSpot applies the stored boat and buoy values as offsets rotated by the spot's rotation.
	/// </summary>
	public void Awake() {

		if (boat != null) {
			initialBoatPos = boat.transform.position;
            initialBoatRot = boat.transform.rotation;
		}
		if (buoy != null) {
			initialBuoyPos = buoy.transform.position;
            initialBuoyRot = buoy.transform.rotation;
		}

		if (cameraApproachStart == null) {
			GameObject g = new GameObject("Approach");
			Transform t = g.transform;
			// Three units behind the spot and parented to it, so it moves with the spot.
			t.position = transform.position + transform.forward * -3;
			t.parent = transform;

			cameraApproachStart = t;
		}

		if (flagPolePosition == null) {
			GameObject g = new GameObject(gameObject.name + " Flagpole");
			flagPolePosition = g.transform;
			// Four units ahead and ten to the right, facing back toward the spot; unlike the
			// approach point it is not parented.
			Vector3 pos = transform.position + transform.forward*4 + transform.right*10;
			g.transform.rotation = Quaternion.LookRotation(transform.position - pos);
			g.transform.position = pos;
		}
	}

	// Only neccessary when spot is moving
	//
	public void EnterSpot()
    {
        WaterTile roam = GameObject.FindObjectOfType<WaterTile>();

        if (roam) // Required by moving water
        {
            var roamGround = roam.GetComponent<ROAM>();
            
            if(roamGround != null)
            {
                // A line starting five units in front and running along the spot's right,
                // flattened to y 0.
                Vector3 wfStart = transform.position + transform.forward * 5, 
                    wfEnd = wfStart + transform.right;

                wfStart.y = wfEnd.y = 0;

                roamGround.CreateMeshFor(wfStart, wfEnd);
            }
        }

        if (sealife != null) {
			foreach (GameObject fs in sealife)
            {
                // Mobile spots move each sealife holder onto the spot before spawning.
                if (isMobile)
                    fs.transform.position = transform.position;

				foreach (PlaceRandomSealife prs in fs.GetComponents<PlaceRandomSealife>())
					prs.CreateAnimals();
            }
		}

        if (birdFlocks != null) {
			foreach (BirdFlockController birdFlockController in birdFlocks) {
				birdFlockController.SpawnBirds ();
			}
		}

		if (boat != null) {
            // Tweens are disabled so they cannot overwrite the pose set below.
            DisableComponent<TweenGameObjectPosition>(this.boat.gameObject);
            DisableComponent<TweenGameObjectRotation>(this.boat.gameObject);

			// transform.rotation = target rotation
            var intendedRot = this.transform.rotation * this.initialBoatRot;
            // Both the transform and the bob's base pose are set, with height forced to 0.
            boat.transform.rotation = boat.baseRot = intendedRot;

            var intendedPos = this.transform.position + this.transform.rotation * this.initialBoatPos;
            intendedPos.y = 0;
			boat.transform.position = boat.basePos = intendedPos;
		}


		if (buoy != null) {
			// Only the buoy's base pose is set; its transform is not moved here.
			var intendedRot = this.transform.rotation * this.initialBuoyRot;
            buoy.baseRot = intendedRot;

			var intendedPos = this.transform.position + this.transform.rotation * this.initialBuoyPos;
			intendedPos.y = 0;
			buoy.basePos = intendedPos;
		}		
	}

    private void DisableComponent<T>(GameObject obj) where T : MonoBehaviour
    {
        var comp = obj.GetComponent<T>();

        if (comp)
            comp.enabled = false;
    }

	// Only neccessary when spot is moving
	public void LeaveSpot()
	{
		if (sealife != null) {
			foreach (GameObject fs in sealife)
				foreach ( PlaceRandomSealife prs in fs.GetComponents<PlaceRandomSealife>() )
					prs.RemoveAnimals();
		}

		if (birdFlocks != null) {
			foreach (BirdFlockController birdFlockController in birdFlocks) {
				birdFlockController.RemoveBirds ();
			}
		}
	}

	/// <summary>
	/// Compares only the horizontal direction; with fishingAreaAngle 180, a point is inside when
	/// its signed angle from forward lies within -90 to 90, edges included.
	/// </summary>
	public bool IsPointInFishingSector(Vector3 pos)
    {
        var forward = this.transform.forward;
        var relPos = pos - this.transform.position;

        forward.y = relPos.y = pos.y = 0;

        forward.Normalize();
		relPos.Normalize ();

        float majorAngle = Vector3.Angle(forward, relPos);
        float dir = Mathf.Sign(Vector3.Dot(Vector3.up, Vector3.Cross(forward, relPos)));
		majorAngle *= dir;

		return majorAngle >= -fishingAreaAngle/2f && majorAngle <= fishingAreaAngle/2f;
	}

	public bool CanReachFishArea(FishArea fa, float maxDistance)
    {
		return CanReachFishArea (fa.transform.position, fa.radius, maxDistance);
	}

    public bool CanReachFishArea(FishAreaInfo faInfo, float maxDistance)
    {
        return CanReachFishArea(faInfo.position.v, faInfo.radius, maxDistance);
    }

    /// <summary>
    /// The edge distance counts the circle's radius, e.g. an area 110 away with radius 15 passes a
    /// maxDistance of 100 because 95 is within it. A centre inside the sector passes at once;
    /// otherwise the area must overlap the left or right edge line.
    /// </summary>
    private bool CanReachFishArea(Vector3 position, float radius, float maxDistance)
    {
        var us = this.transform;

		if (Vector3.Distance (position, us.position) - radius > maxDistance)
			return false;

		if (this.IsPointInFishingSector (position))
			return true;

        // Did not return yet, so angle is too great

        float majorAngle;
        float distToLine;
        float dir;

        // Left

        majorAngle = -fishingAreaAngle / 2f;
        Vector3 dir1 = Quaternion.AngleAxis(majorAngle, Vector3.up) * us.forward;

        // The magnitude of the cross product with a unit direction is the distance from the centre
        // to the sector's edge line. The area counts as reachable if it overlaps either edge line.
        distToLine = Vector3.Cross(dir1, position - us.position).magnitude;

        if (distToLine <= radius)
            return (true);

        // Right

        majorAngle = fishingAreaAngle / 2f;
        dir1 = Quaternion.AngleAxis(majorAngle, Vector3.up) * us.forward;

        distToLine = Vector3.Cross(dir1, position - us.position).magnitude;

        if (distToLine > radius)
            return (false);

        return (true);
    }
}
