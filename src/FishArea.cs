/*
 * Defines one fish area, a vertical cylinder of given radius and height that can place spawned
 * fish and can drift between waypoints inside a parent area. SetValuesFromInfo loads its size,
 * movement ranges and parent id. FindRandomStartLocation or SetStartLocationAndDelay then sets a
 * start point and wait, after which Update alternates between waiting a random delay and moving to
 * the next waypoint. SpawnFish creates FishController objects under a shared root transform at
 * random points above the terrain, and fishCount goes up there and down in RemoveFish.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
[Serializable]
public class FishArea : MonoBehaviour
{
    [Serializable]
    public class FishOccurence
    {
        public string type;
        public string rarity;
        public int count;
        public int minWeight;
        public int maxWeight;
        public int minXP;
        public int maxXP;
    }

    public float height = 4;
    public float radius = 10;

    public int fish_respawn_delay_sec = 1;

    public FishOccurence[] occurences;

    public int locationId;

    public int areaId;

    public float minDistance = 0.1f;
    public float maxDistance = 2f;
    public float minDelay = 30f;
    public float maxDelay = 300f;
    public float minSpeed = 1f;
    public float maxSpeed = 3f;

    public bool isShoalSpace;

    public FishArea parentArea;
    public int parentAreaId;

    /// <summary>
    /// Interpolation fraction from moveFrom (0) to moveTo (1) along the current leg.
    /// </summary>
    float currentPosition = 0;
    /// <summary>
    /// The delay after reach moveTo (randomly choose between minDelay and maxDelay)
    /// </summary>
    /// <value>The current delay.</value>
    public float currentDelay { get; set; }
    /// <summary>
    /// Fraction of the leg covered per second, not world units.
    /// </summary>
    float currentSpeed = 0;
    Vector3 moveFrom;
    Vector3 moveTo;
    public FishType[] fishTypes = null;
    int fishCount = 0;
    /// <summary>
    /// Area centre used by RandomPoint and Contains; kept in step with transform.position by the
    /// setters and by Update.
    /// </summary>
    Vector3 myPosition;
    Transform rootTransform;
    /// <summary>
    /// Cached in Start, so Contains uses the radius that was set at that time.
    /// </summary>
    float radiusSqr;

    public void Awake ()
    {
    }

    void Start ()
    {
        radiusSqr = radius * radius;
    }

    /// <summary>
    /// Tries up to 100 random points in the parent for one whose distance lies between minDistance
    /// and maxDistance times the parent radius; if none fits, the last try is used. Dividing by the
    /// distance makes currentPosition move at the chosen world speed: speed 2 over 10 units adds
    /// 0.2 per second, so the leg takes 5 seconds.
    /// </summary>
    void FindNextWaypoint()
    {
        moveFrom = myPosition;
        float dist = 0;
        for (int i = 0; i < 100; ++ i)
        {
            moveTo = parentArea.RandomPoint(height / 2f);

            dist = Vector3.Distance(moveFrom, moveTo);
            if (dist >= minDistance * parentArea.radius && dist <= maxDistance * parentArea.radius)
                break;
        }

        currentPosition = 0f;
        currentSpeed = UnityEngine.Random.Range(minSpeed, maxSpeed) / dist;
    }

    public void Update ()
    {
        if (parentArea == null)
            return;

        // Waiting phase: a waypoint is chosen only when the delay runs out, and movement starts on
        // the next frame.
        if (currentDelay > 0)
        {
            currentDelay -= Time.deltaTime;
            if (currentDelay <= 0)
                FindNextWaypoint();
        }
        else
        {
            Vector3 prevPosition = myPosition;
            currentPosition = Mathf.Min (1f, currentPosition + currentSpeed * Time.deltaTime);
            Vector3 newPosition = Vector3.Lerp (moveFrom, moveTo, currentPosition);
            transform.position = newPosition;
            myPosition = newPosition;

            Vector3 moveVector = myPosition - prevPosition;

            // Arriving at the waypoint starts a new random wait.
            if (currentPosition >= 1)
            {
                currentDelay = UnityEngine.Random.Range(minDelay, maxDelay);
            }
        }
    }

    /// <summary>
    /// Samples up to 20 points in the cylinder, with the vertical range shrunk by minHeight at each
    /// end: height 4 and minHeight 1 give offsets from -1 to 1. A point is accepted only when it
    /// lies at least 1 + minHeight above the active terrain; otherwise the area's own position is
    /// returned.
    /// </summary>
    public Vector3 RandomPoint (float minHeight = 0.0f)
    {
        Terrain t = Terrain.activeTerrain;
        for (int i = 0; i < 20; ++ i)
        {
            Vector2 r = UnityEngine.Random.insideUnitCircle * radius;
            Vector3 p = new Vector3(r.x, 
                                    UnityEngine.Random.Range (-height / 2 + minHeight, height / 2 - minHeight), 
                                    r.y);

            Vector3 abs = p + myPosition;

            // check the terrain height
            float terrainHeight = Terrain.activeTerrain.transform.position.y + Terrain.activeTerrain.SampleHeight(abs);
            if (terrainHeight <= abs.y - 1f - minHeight)
                return abs;
        }

        // failed to find space above terrain
        Debug.LogWarning("Cannot spawn fish in FishArea " + areaId, this);
        return transform.TransformPoint(Vector3.zero);
    }

    /// <summary>
    /// The horizontal check compares squared distances against radiusSqr, and the vertical check
    /// keeps points within half the height of the centre.
    /// </summary>
    public bool Contains(Vector3 p)
    {
        p -= myPosition;
        return p.x * p.x + p.z * p.z < radiusSqr &&
               p.y >= -height / 2 && p.y <= height / 2;
    }

    /// <summary>
    /// Unlike Contains, this works in the transform's local space and ignores the radius, testing
    /// only that the point is not below the area's bottom.
    /// </summary>
    public bool IsPointAbove(Vector3 p)
    {
        // depth check
        p = transform.InverseTransformPoint(p);
        return p.y >= -height / 2;
    }

    /// <summary>
    /// Arrays have a fixed size, so the entries are copied to a list, extended by one and turned
    /// back into an array.
    /// </summary>
    public void AddOccurence()
    {
        List<FishOccurence> occs;

        if (occurences == null)
        {
            occs = new List<FishOccurence>();
        }
        else
        {
            occs = new List<FishOccurence>(occurences);
        }

        occs.Add(new FishOccurence()); // new occurrence, no default values

        occurences = occs.ToArray();
    }

    /// <summary>
    /// Matches by id, not by reference.
    /// </summary>
    public bool HasFish(FishType type)
    {
        foreach (FishType t in fishTypes)
            if (t.id == type.id)
                return true;
        return false;
    }
    
    /// <summary>
    /// Returns null after logging if the fish, its type or the prefab is missing. Every fish from
    /// this area goes under one root object that is created on first use.
    /// </summary>
    public FishController SpawnFish(Fish fish, UnityEngine.Object visualPrefab)
    {
        if (fish == null)
        {
            Debug.LogError("Trying to spawn NULL fish!");
            return null;
        }

        if (fish.fish_type == null)
        {
            Debug.LogError("Fish " + fish.id + " has no fish_type!");
            return null;
        }

        if (visualPrefab == null)
        {
            Debug.LogError("FishType prefab is not loaded for " + fish.fish_type.rarity + " " + fish.fish_type.type);
            return null;
        }

        if (rootTransform == null)
        {
            rootTransform = new GameObject(gameObject.name + " Fish").transform;
        }

        GameObject go = new GameObject(string.Format("{0}gr {1} (ID {2})", fish.weight, fish.fish_type.name, fish.id));

        FishController fishController = go.AddComponent<FishController>();
        Transform t = go.transform;
        
        t.position = RandomPoint();
        // Random yaw only, so the fish stays level.
        t.rotation = Quaternion.AngleAxis(
            UnityEngine.Random.Range(0, 360),
            Vector3.up);
        
        go.layer = LayerMask.NameToLayer("NoReflection");
        go.transform.parent = rootTransform;
        
        fishController.fishArea = this;
        fishController.fish = fish;
        fishController.visualPrefab = visualPrefab;
        
        ++fishCount;

        return fishController;
    }

    /// <summary>
    /// Only lowers the count that HasFish() checks; the FishController object is left untouched.
    /// </summary>
    public void RemoveFish(FishController fc)
    {
        --fishCount;
    }

    public bool HasFish()
    {
        return fishCount > 0;
    }

    public void SetValuesFromInfo(FishAreaInfo info)
    {
        // Also resets moveFrom and myPosition so the next leg and later RandomPoint calls start
        // from the new centre.
        transform.position = moveFrom = myPosition = info.position.v;
        radius = info.radius;
        height = info.height;
        areaId = info.id;
        fishTypes = info.fish_types;
        minDelay = info.min_delay;
        maxDelay = info.max_delay;
        minSpeed = info.min_speed;
        maxSpeed = info.max_speed;
        minDistance = info.min_distance;
        maxDistance = info.max_distance;
        parentAreaId = info.parent_id;
    }

    public void FindRandomStartLocation()
    {
        if (parentArea == null)
            return;

        // All position fields point to the same start, so no leg is in progress during the initial
        // wait.
        transform.position = myPosition = moveFrom = moveTo = parentArea.RandomPoint(height / 2);

        // Random wait of 1 to maxDelay seconds before the first move.
        currentDelay = UnityEngine.Random.Range(1, maxDelay);
    }

    public void SetStartLocationAndDelay(Vector3 p, float delay)
    {
        // A delay of zero or less falls back to a random start; otherwise moveTo is left
        // unchanged, because FindNextWaypoint sets it before any movement.
        if (delay <= 0f)
        {
            FindRandomStartLocation();
            return;
        }

        if (parentArea == null)
            return;

        transform.position = myPosition = moveFrom = p;

        currentDelay = delay;
    }
}
