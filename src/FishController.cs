/*
 * Runs one fish as a state machine. Unity's Update advances it, and the game controller's Tick
 * calls run the attraction and bite rolls while the game is attracting. SetState clears the timer
 * and applies each state's entry effects; Update counts the timer up and, when a timed state runs
 * out, moves to nextState. Movement goes through SwimAlongSpline, which asks FindNewSwimTarget for
 * a new point whenever its swim timer expires; that method uses CheckJumping and RandomPoint to
 * pick a reachable point. While hooked, Update trades tension, line length and stamina with the
 * GameController and rod controller, and the visual model exists only while IsVisible is true.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;


/// <summary>
/// The component's own transform is the fish's logical position and heading, even while no visual
/// model is spawned.
/// </summary>
public class FishController : MonoBehaviour
{
    /// <summary>
    /// WaitForRespawn and Strike are the only timed states; SetState gives them a duration and a
    /// nextState, and the others last until code changes them.
    /// </summary>
    public enum State
    {
        Undefined,
        WaitForRespawn,
        Swim,
        Attracted,
        Nibble,
        Strike,
        Hooked,
        PullOut,
        Removed
    }

    /// <summary>
    /// Declaration order matters because the code compares phases with &gt;, &gt;= and &lt;;
    /// Jumping and Landing count as airborne, and any value above None counts as a jump in
    /// progress.
    /// </summary>
    private enum JumpPhase
    {
        None,
        Surfacing,
        Jumping,
        Landing
    }

    /// <summary>
    /// Spawned when the fish first becomes visible; the result is cast to GameObject, so the prefab
    /// must be one.
    /// </summary>
    public Object visualPrefab;

    /// <summary>
    /// Null while the fish is hidden. The Nibble, Strike, Hooked and PullOut paths read its
    /// mouthTransform without a null check, so those states assume the model exists.
    /// </summary>
    private FishVisuals visualObject;

    private bool _isVisible;
    public bool IsVisible
    {
        get
        {
            return _isVisible;
        }
        // The requested value can be overridden: a fish waiting to respawn is forced hidden, and a
        // fish that is hooked or in the Jumping or Landing phase is forced visible.
        set
        {
            if (state == State.WaitForRespawn)
                value = false;
            else if (jumpPhase >= JumpPhase.Jumping || state == State.Hooked)
                value = true;

            // Only a real change restarts the clock that delays fading out.
            if (value != _isVisible)
            {
                timeSinceVisibilityChange = Time.time;
            }

            _isVisible = value;

            // The model is built once per visible period, positioned at the fish, parented to it
            // and put on a layer that reflections skip.
            if (_isVisible && visualObject == null)
            {
                var visualGO = Instantiate(visualPrefab, transform.position, Quaternion.identity) as GameObject;
                var visualTransform = visualGO.transform;
                visualTransform.parent = transform;
                visualTransform.SetLayer(LayerMask.NameToLayer("NoReflection"));

                // Scale grows with the cube root of weight, so a fish of weight 8 gets a factor of
                // 2 and is twice as large on each axis as one of weight 1.
                var sizeFactor = Mathf.Pow(fish.weight, 1f/3f);
                visualTransform.localScale = fish.fish_type.scaleFactor * sizeFactor;
                visualTransform.localRotation = Quaternion.identity;

                // Recomputes length, maxY and segment length from the scaled model, replacing the
                // values Start took from the bare transform.
                CalculateLength(visualTransform);

                visualObject = visualGO.GetComponent<FishVisuals>();
                visualObject.Rarity = fish.fish_type.rarity;

                // Distance from the pivot to the mouth plus a 0.1 margin, so the nibble check in
                // CheckAttractionAndNibble measures roughly to the mouth.
                nibbleRadius = (visualObject.mouthTransform.position - myTransform.position).magnitude + 0.1f;

                // Faces the model toward the current swim target as it appears; if the target
                // equals the position, the normalized vector is zero and the current heading is
                // used.
                var dir = (swimTargetPosition - ActualPosition).normalized;
                if (dir == Vector3.zero)
                {
                    dir = ActualForward;
                }
                myTransform.rotation = Quaternion.LookRotation(dir);
            }
            else if (!_isVisible && visualObject != null && Time.time > timeSinceVisibilityChange + 3f)
            {
                // The model fades only after the fish has been hidden for more than 3 seconds, and
                // only when this setter runs again after that.
                visualObject.FadeOut();
                visualObject = null;
            }
        }

    }

    /// <summary>
    /// SetState assigns this as its last step, so its switch still sees the previous state.
    /// </summary>
    public State state { get; set; }
    /// <summary>
    /// Held through a weak reference, so the fish does not keep the area alive; the getter returns
    /// null once the area has been collected.
    /// </summary>
    public FishArea fishArea
    {
        private get { return _fishArea.Target as FishArea; }
        set { _fishArea = new System.WeakReference(value);}
    }

    private System.WeakReference _fishArea;

    public Fish fish { get; set; }
    public Transform hookTransform { get; set; }

    private float _length;
    /// <summary>
    /// Counted down by one on each Swim tick in CheckAttractionAndNibble; while it is positive, no
    /// attraction roll happens.
    /// </summary>
    public int ticksBeforeNextAttraction {get; set;}

    /// <summary>
    /// Seconds in the current state. SetState zeroes it, and Update clamps it to stateDuration when
    /// that is positive.
    /// </summary>
    private float stateTimer;
    /// <summary>
    /// Zero means the state has no time limit.
    /// </summary>
    private float stateDuration;
    /// <summary>
    /// Distance to each new swim target: twice the fish length, so a length of 0.5 gives 1.
    /// </summary>
    private float splineSegmentLength = 1f;
    /// <summary>
    /// Seconds left before a new target is picked: the distance to the target divided by the target
    /// speed.
    /// </summary>
    private float swimTimer;

    private JumpPhase jumpPhase = JumpPhase.None;
    /// <summary>
    /// Set when a jump lands; CheckJumping waits 5 seconds after it before starting another jump.
    /// </summary>
    private float lastTimeJumped;
    private float jumpFrequency = 0.1f;
    /// <summary>
    /// Depth limit just below the surface. It is negative, so a model scale y of 1 gives -0.3 -
    /// 0.25 = -0.55.
    /// </summary>
    private float maxY = -0.5f;
    private float nibbleRadius = 0.2f;


    private Vector3 swimTargetPosition;
    /// <summary>
    /// Used as the heading while hidden, because a hidden fish's rotation is not updated.
    /// </summary>
    private Vector3 directionToSwimTarget;
    private Vector3 lastBaitPosition;

    /// <summary>
    /// currentSpeed eases toward currentTargetSpeed each frame. currentMaxSpeed is the hooked
    /// fish's stamina: it drains under tension and recovers when slack, between min_speed and
    /// max_speed.
    /// </summary>
    private float currentSpeed;
    private float currentTargetSpeed;
    private float currentMaxSpeed;

    /// <summary>
    /// Halved by LoseInterest(true) and restored to 1 by Reset; it multiplies the attraction
    /// chance.
    /// </summary>
    private float attractionChanceModifier;

    private State nextState;
    private bool cheatTeleport;
    /// <summary>
    /// Seconds the action button has been held, or the line run out, during the current hook;
    /// Hooked entry resets it.
    /// </summary>
    private float timerReelInPressed;
    /// <summary>
    /// Last attraction chance rolled. Negative values mark early exits: -1 no hook or hook above
    /// water, -2 cooldown, -3 jumping, -4 fish lighter than the hook's minimum.
    /// </summary>
    private float currentChance;
    /// <summary>
    /// Start time for the respawn countdown in SetState(WaitForRespawn).
    /// </summary>
    private float fishCreatedTime;
    private Transform myTransform;
    /// <summary>
    /// Set in Awake before any RandomPoint call, because the visibility raycast depends on it.
    /// </summary>
    private int layerMask;

    private void Log(string s)
    {
    }

    void Awake()
    {
        // Excludes the Water and GUI layers, so the raycast in RandomPoint only hits other
        // geometry.
        layerMask = ~(LayerMask.GetMask("Water", "GUI"));
        myTransform = transform;

    }

    /// <summary>
    /// Called from Start with the fish's own transform and again with the visual model's transform
    /// once that is spawned.
    /// </summary>
    void CalculateLength(Transform t)
    {
        maxY = 0;

        _length = t.localScale.z;

        // Use submerge logic instead.
        maxY = -t.localScale.y * 0.3f - 0.25f;

        splineSegmentLength = _length * 2f;

        if (_length == 0)
        {
            UnityEngine.Debug.LogError("Fish Length is 0!", gameObject);
        }
    }

    public float Length
    {
        get
        {
            return _length;
        }
    }

    /// <summary>
    /// The UnityEngine.Object bool check skips an area that is null or destroyed.
    /// </summary>
    public void RemoveFromFishArea()
    {
        if (fishArea)
        {
            fishArea.RemoveFish(this);
        }
    }

    /// <summary>
    /// Records the creation time before Reset, because Reset may enter WaitForRespawn, which counts
    /// from that time.
    /// </summary>
    void Start()
    {
        fishCreatedTime = Time.time;
        CalculateLength(transform);

        Reset();

    }

    /// <summary>
    /// Holds the Time.time of the last visibility change, not an elapsed time.
    /// </summary>
    float timeSinceVisibilityChange;

    /// <summary>
    /// Picks a point radius away from p, roughly along dir, spread by up to range degrees. It tries
    /// up to 20 candidates, and each rejection widens range by 5; if all 20 fail, it returns the
    /// point radius behind p.
    /// </summary>
    Vector3 RandomPoint(Vector3 p, Vector3 dir, float radius, float range)
    {
        var N = 20;
        int failCount = 0;

        var newPoint = p;
        // The horizontal axis across dir, used to pitch the direction; for a vertical dir the
        // cross product is zero, so -right is used instead.
        var cross = Vector3.Cross(dir, Vector3.up);
        if (cross == Vector3.zero)
            cross = -Vector3.right;

        // Each failure widens the spread, so a range of 10 allows a yaw of ±10 degrees on the
        // first try, ±15 on the second, and so on.
        for (; failCount < N; range += 5f, failCount++)
        {
            float angle;
            if (jumpPhase == JumpPhase.Surfacing)
            {
                // The integer overload excludes its upper bound, so a surfacing fish pitches by 10
                // to 19 degrees.
                angle = Random.Range(10, 20);
            }
            else if (jumpPhase >= JumpPhase.Jumping)
            {
                angle = 0f;
            }
            else
            {
                angle = Random.Range(-range / 2f, range / 2f);     
            }

            float angleY;
            if (jumpPhase >= JumpPhase.Jumping)
            {
                angleY = 0f;
            }
            else
            {
                angleY = Random.Range(-range, range);
            }

            newPoint = p + Quaternion.AngleAxis(angleY, Vector3.up) * Quaternion.AngleAxis(angle, cross) * (dir.normalized * radius);

            // maxY is negative, so a jump target sits above the water. With maxY -0.55 it lands
            // between 0.165 and 0.33; a landing target drops to 0.2 below maxY.
            if (jumpPhase == JumpPhase.Jumping)
            {
                newPoint.y = Random.Range(-maxY * 0.6f, -maxY * 0.3f);
            }
            else if (jumpPhase == JumpPhase.Landing)
            {
                newPoint.y = maxY - 0.2f;
            }

            // When no jump is under way, a point outside the area is rejected unless a hooked or
            // attracted fish is aiming at or below max(hook height, maxY), or a swimming fish that
            // is already outside is finding its way back.
            if (!(fishArea != null && fishArea.Contains(newPoint)) && jumpPhase == JumpPhase.None)
            {
                bool belowHook = (state == State.Hooked || state == State.Attracted) && newPoint.y <= Mathf.Max(hookTransform.position.y, maxY);
                bool swimmingOutside = state == State.Swim && !(fishArea != null && fishArea.Contains(p));
                if (!belowHook && !swimmingOutside)
                    continue;
            }

            var ter = Terrain.activeTerrain;
            // Rejects candidates less than 5 cm above the terrain.
            var y = ter.transform.position.y + ter.SampleHeight(newPoint);
            if (y > newPoint.y - 0.05f)
            {
                continue;
            }

            // The ray follows dir and not the candidate, so when it hits, every attempt is
            // rejected and the fallback point is used; hidden fish skip the test.
            if (IsVisible && Physics.Raycast(p, dir, Mathf.Max(radius, 1f), layerMask))
            {
                continue;
            }

            // A hooked fish must stay inside the fishing spot area.
            if (state == State.Hooked && !GameController.GetInstance().IsInSpotsFishingArea(newPoint))
            {
                continue;
            }

            break;
        }

        if (failCount >= N)
        {
            // Fallback: reverse along dir by radius.
            newPoint = p - radius * dir.normalized;
        }

        return newPoint;
    }

    /// <summary>
    /// Advances at most one phase per call, and callers call it once per new swim target, so each
    /// jump phase lasts one spline segment. Snake-like fish never jump, and a jump only starts
    /// within 3 units below maxY, outside Attracted and at least 5 seconds after the last landing.
    /// </summary>
    private void CheckJumping(float chance)
    {
        if (fish.fish_type.isSnakeLike)
            return;
        switch (jumpPhase)
        {
            case JumpPhase.None:
                if (state != State.Attracted && Time.time > lastTimeJumped + 5f && Random.value < chance)
                {
                    var pos = ActualPosition;
                    if (pos.y > maxY - 3f)
                    {
                        jumpPhase = JumpPhase.Surfacing;
                    }
                }
                break;
            case JumpPhase.Surfacing:
                if (ActualPosition.y >= maxY - 0.2f)
                {
                    jumpPhase = JumpPhase.Jumping;
                }
                break;
            case JumpPhase.Jumping:
                jumpPhase = JumpPhase.Landing;
                break;
            case JumpPhase.Landing:
                jumpPhase = JumpPhase.None;
                lastTimeJumped = Time.time;
                break;
        }
    }

    /// <summary>
    /// Returns the next swim point and sets currentTargetSpeed for the current state; in
    /// WaitForRespawn and Strike the fish's own position comes back unchanged.
    /// </summary>
    private Vector3 FindNewSwimTarget()
    {
        var dir = Vector3.zero;
        var newPoint = ActualPosition;
        var dirToTarget = ActualForward;

        float radius;

        switch (state)
        {
            case State.WaitForRespawn:
                break;
            case State.Swim:
            {
                    CheckJumping(0.005f);

                    if (jumpPhase >= JumpPhase.Jumping)
                    {
                        radius = splineSegmentLength * 0.75f;
                        // The integer Random.Range(2, 3) always returns 2, so an airborne fish
                        // moves at exactly twice max_speed.
                        currentTargetSpeed = fish.fish_type.max_speed * Random.Range(2, 3);
                    }
                    else
                    {
                        radius = splineSegmentLength;
                        currentTargetSpeed = fish.fish_type.avg_speed * Random.Range(0.95f, 1.05f);
                    }

                    if (jumpPhase >= JumpPhase.Jumping)
                    {
                        dir = dirToTarget;
                        dir.y = 0f;
                        dir = dir.normalized;
                        newPoint = RandomPoint(ActualPosition, dir, radius, 0f);
                    }
                    else if ((fishArea != null && fishArea.Contains(ActualPosition)) || jumpPhase == JumpPhase.Surfacing)
                    {
                        dir = dirToTarget;

                        newPoint = RandomPoint(ActualPosition, dir, radius, fish.fish_type.idleSwimAngleRange);
                    }
                    else if (fishArea != null)
                    {
                        dir = fishArea.transform.position - ActualPosition;
                        newPoint = RandomPoint(ActualPosition, dir, radius, 0f);
                    }
                    break;
            }
            case State.Attracted:
                {
                    newPoint = ActualPosition;

                    dir = (hookTransform.position - newPoint);
                    var dirN = dir.normalized;
                    var dist = (hookTransform.position - newPoint).magnitude;

                    // Slows down near the hook: at a distance of 1 the factor is 0.5, halfway from
                    // 0.05 to avg_speed, and at 2 or more the fish moves at full avg_speed.
                    currentTargetSpeed = Mathf.Lerp(0.05f, fish.fish_type.avg_speed, Mathf.Min(1, dist * 0.5f));
                    newPoint = RandomPoint(newPoint, dirN, Mathf.Min(dist, splineSegmentLength), 0f);
                    break;
                }
            case State.Nibble:
                // swim slowly around bait
                currentTargetSpeed = 0.01f;
                // Target is the hook pulled back by three quarters of the pivot-to-mouth offset,
                // kept at or below the surface.
                dir = (visualObject.mouthTransform.position - ActualPosition) * 0.75f;
                newPoint = hookTransform.position - dir;
                newPoint.y = Mathf.Min(newPoint.y, 0f);

                break;
            case State.Strike:
                break;
            case State.Hooked:
            {
                    var minSprintChanceModifier = GameController.GetInstance().minSprintChanceModifier;
                    
                    // Sprint chance falls with stamina: at full currentMaxSpeed it is
                    // sprint_chance, and at min_speed it is sprint_chance times
                    // minSprintChanceModifier; with 0.2 and 0.5, half stamina gives 0.2 × 0.75 =
                    // 0.15.
                    var sprintChance = fish.fish_type.sprint_chance * Mathf.Lerp(minSprintChanceModifier, 1f, Mathf.InverseLerp(fish.fish_type.min_speed, fish.fish_type.max_speed, currentMaxSpeed));
                    if (Random.value < sprintChance)
                    {
                        currentTargetSpeed = fish.fish_type.max_speed * Mathf.Max(1f, fish.fish_type.sprint_speed_modifier);
                    }
                    else
                    {
                        currentTargetSpeed = Random.Range(fish.fish_type.min_speed, currentMaxSpeed);
                    }

                    // The jump chance per new target is a quarter of the target speed, so a speed
                    // of 2 gives 0.5.
                    CheckJumping(currentTargetSpeed * 0.25f);

                    // Unlike Swim, any phase above None, including Surfacing, uses the shorter
                    // segment and doubled speed here.
                    if (jumpPhase > JumpPhase.None)
                    {
                        radius = splineSegmentLength * 0.75f;
                        currentTargetSpeed = fish.fish_type.max_speed * Random.Range(2, 3);
                    }
                    else
                    {
                        radius = splineSegmentLength;
                    }

                    newPoint = ActualPosition;

                    if (jumpPhase < JumpPhase.Jumping)
                    {
                        // Heads horizontally away from the rod tip, turned by a random angle.
                        // During the first 5 seconds of the hook the turn is capped at 90 degrees,
                        // so the fish does not swim back toward the rod.
                        dir = newPoint - GameController.GetInstance().GetRodTopPosition();
                        dir.y = 0f;
                        dir = dir.normalized;
                        float swimAngleRange;

                        if (stateTimer < 5f)
                        {
                            swimAngleRange = Mathf.Min(fish.fish_type.swim_angle_range, 90f);
                        }
                        else
                        {
                            swimAngleRange = fish.fish_type.swim_angle_range;
                        }

                        dir = Quaternion.AngleAxis(Random.Range( -swimAngleRange, swimAngleRange ), Vector3.up) * dir;
                        newPoint = RandomPoint(newPoint, dir, radius, 10f);
                    }
                    else
                    {
                        dir = ActualForward;
                        dir.y = 0f;
                        dir = dir.normalized;
                        newPoint = RandomPoint(newPoint, dir, radius, 0f);
                    }
                    break;
            }
        }

        return newPoint;
    }

    public Vector3 ActualPosition
    {
        set
        {
            myTransform.position = value;
        }
        get
        {
            return myTransform.position;
        }
    }

    /// <summary>
    /// Hidden fish never rotate, so their heading is the stored direction to the target.
    /// </summary>
    Vector3 ActualForward
    {
        get
        {
            if (!IsVisible)
                return directionToSwimTarget;
            return myTransform.forward;
        }
    }

    /// <summary>
    /// Eases the speed, picks a new target when the swim timer runs out, then moves. Hidden fish
    /// slide straight toward the target; visible fish turn toward it and advance along their own
    /// facing, so the path curves.
    /// </summary>
    void SwimAlongSpline()
    {
        var lastTickPosition = ActualPosition;

        // Closes 4 × deltaTime of the gap each frame, about 6.7% at 60 fps.
        currentSpeed = Mathf.Lerp(currentSpeed, currentTargetSpeed, Time.deltaTime * 4f);

        if (visualObject != null)
        {
            if (state == State.Hooked && !fish.fish_type.isSnakeLike)
            {
                // Animation speed is proportional to speed over the square root of weight: speed
                // 0.5 at weight 4 gives 100 when hooked and 25 otherwise, floored at 2 and 1
                // respectively.
                visualObject.SetSwimAnimationSpeed(Mathf.Max(2f, (currentSpeed * 400) / Mathf.Pow(fish.weight, 0.5f)));
            }
            else
            {
                visualObject.SetSwimAnimationSpeed(Mathf.Max(1f, (currentSpeed * 100) / Mathf.Pow(fish.weight, 0.5f)));
            }
        }

        // Behaviour

        swimTimer -= Time.deltaTime;

        if (swimTimer <= 0)
        {
            swimTargetPosition = FindNewSwimTarget();
            directionToSwimTarget = (swimTargetPosition - ActualPosition).normalized;
            // Time to reach the target at the target speed: a distance of 1 at 0.5 gives 2
            // seconds.
            swimTimer = (swimTargetPosition - ActualPosition).magnitude / currentTargetSpeed;
        }

        if (!IsVisible)
        {
            ActualPosition += directionToSwimTarget * currentSpeed * Time.deltaTime;
        }
        else
        {
            var dir = ActualForward;

            Vector3 toSpline = swimTargetPosition - ActualPosition;
            Vector3 toSplineN = toSpline.normalized;
            if (toSplineN == Vector3.zero)
                toSplineN = dir;

            // Angle between the heading and the target; the clamp keeps rounding from pushing Acos
            // out of its domain.
            float angleToStayOnSpline = Mathf.Acos(Mathf.Clamp(Vector3.Dot(dir, toSplineN), -1f, 1f));

            if (visualObject != null)
            {
                visualObject.SetBendAmount(dir, toSplineN, angleToStayOnSpline);
            }

            // Turns twice as fast while in the air.
            int rotateSpeed = jumpPhase <= JumpPhase.Surfacing ? 2 : 4;
            myTransform.rotation = Quaternion.Slerp(myTransform.rotation, Quaternion.LookRotation(toSplineN), Time.deltaTime * rotateSpeed);

            float moveSpeed;

            if (state == State.Attracted)
            {
                // An attracted fish moves only when roughly facing the target: it is at full speed
                // when aligned, at half speed at 45 degrees and stopped at 90 degrees or more.
                moveSpeed = Mathf.InverseLerp(Mathf.PI * 0.5f, 0f, angleToStayOnSpline);
            }
            else
            {
                moveSpeed = 1f;
            }

            myTransform.position += dir * currentSpeed * moveSpeed * Time.deltaTime;

            // Sink back
            Vector3 p = myTransform.position;
            // Anything above the surface sinks at 0.2 units per second.
            if (p.y > 0)
            {
                myTransform.position += Vector3.down * Time.deltaTime * 0.2f;
            }

            p = myTransform.position;
            // Splashes when the fish crosses y = 0 in either direction between frames.
            if (p.y > 0f && lastTickPosition.y <= 0f || p.y <= 0f && lastTickPosition.y > 0f)
            {
                GameController.GetInstance().MakeSplashAt(p, true);
            }
        }
    }

    /// <summary>
    /// Targets the current spot and clears attraction penalties and cooldown. The fish swims if
    /// already spawned and otherwise waits to respawn.
    /// </summary>
    public void Reset()
    {
        swimTargetPosition = myTransform.position;
        directionToSwimTarget = myTransform.forward;

        attractionChanceModifier = 1f;
        ticksBeforeNextAttraction = 0;

        if (fish != null && fish.spawned)
        {
            SetState(State.Swim);
        }
        else
        {
            SetState(State.WaitForRespawn);
        }
    }

    /// <summary>
    /// Clears the duration and nextState, applies entry effects for the new state, then resets the
    /// timer and assigns the state.
    /// </summary>
    public void SetState(State s)
    {
        GameController game = GameController.GetInstance();
        stateDuration = 0f;
        nextState = State.Undefined;
        switch (s)
        {
            case State.WaitForRespawn:
            {
                // Counts from creation: with totalTimeSeconds 30 and a fish created 12 seconds
                // ago, it waits 18. The 0.1 floor keeps the duration positive, so Update's expiry
                // check still fires.
                stateDuration = Mathf.Max(0.1f, fish.spawns_in.totalTimeSeconds - (Time.time - fishCreatedTime));
                Log(string.Format("Fish {0} ({1} {2}) will spawn in {3:0.0} seconds.", fish.id, fish.fish_type.rarity, fish.fish_type.name, stateDuration));
                nextState = State.Swim;
                break;
            }
            case State.Swim:
            {
                if (state == State.WaitForRespawn)
                {
                    // this is being respawned.
                    Log(string.Format("Fish {0} ({1} {2}) is respawning!", fish.id, fish.fish_type.rarity, fish.fish_type.name));
                }

                // The target is the current spot, so the fish only picks a real destination once
                // the swim timer next runs out.
                swimTargetPosition = ActualPosition;

                fish.spawned = true;
                break;
            }
            case State.Attracted:
                break;
            case State.Nibble:
                game.StopStrike();
                break;
            case State.Strike:
                game.StartStrike();
                // After strike_duration, the strike falls back to Nibble unless another state was
                // set first.
                stateDuration = fish.fish_type.strike_duration;
                nextState = State.Nibble;
                break;
            case State.Hooked:
                game.StopStrike();
                // A new hook starts the fish at full stamina.
                currentMaxSpeed = fish.fish_type.max_speed;
                timerReelInPressed = 0f;
                break;
            case State.PullOut:
                if (visualObject != null)
                {
                    visualObject.PlayStruggleAnimation();
                }
                break;
            case State.Removed:
                // Deactivating the object stops its Update calls.
                gameObject.SetActive(false);
                break;
        }
        stateTimer = 0f;
        state = s;
    }

    public void Update()
    {
        // While paused, timers and movement freeze because nothing below runs.
        if (GameController.GetInstance().paused)
        {
            return;
        }

        var lastStateTimer = stateTimer;
        stateTimer += Time.deltaTime;

        if (stateDuration > 0f)
        {
            // The clamp lets the equality check at the end of Update detect expiry exactly.
            stateTimer = Mathf.Min(stateDuration, stateTimer);
        }

        if ((state == State.Attracted || state == State.Nibble) && hookTransform)
        {
            // Lifting the hook out of the water ends attraction or nibbling and frees the game's
            // nibbling-fish slot.
            if (hookTransform.position.y > 0)
            {
                bool wasNibbling = state == State.Nibble;
                SetState(State.Swim);
                if (wasNibbling)
                {
                    GameController.GetInstance().SetNibblingFish(null);
                }
            }
        }

        switch (state)
        {
            case State.Swim:
            {
                SwimAlongSpline();
                if (IsVisible && myTransform.position.y > maxY - 0.1f)
                {
                    // Near the surface, waves appear with probability min(2 × deltaTime, 0.2) per
                    // frame, about two per second.
                    if (Random.value < Mathf.Min(Time.deltaTime * 2f, 0.2f))
                    {
                        GameController.GetInstance().MakeWaveAt(myTransform.position);
                    }
                }
                break;
            }
            case State.Attracted:
            {
                SwimAlongSpline();
                break;
            }
            case State.Strike:
            case State.Nibble:
            {
                {
                    Vector3 p = myTransform.position;
                    // Turns toward the hook while staying at or below maxY.
                    p.y = Mathf.Min(hookTransform.position.y, maxY);

                    Vector3 dir = hookTransform.position - p;
                    if (dir.sqrMagnitude < Mathf.Epsilon)
                    {
                        dir = Vector3.right;
                    }

                    myTransform.rotation = Quaternion.Lerp(myTransform.rotation, Quaternion.LookRotation(dir.normalized), Time.deltaTime * 3f);
                    // Moves so the mouth sits near the hook, offset by 95% of the pivot-to-mouth
                    // vector.
                    dir = hookTransform.position - (visualObject.mouthTransform.position - myTransform.position) * 0.95f;
                    dir.y = Mathf.Min(hookTransform.position.y, maxY);
                    if (state == State.Nibble)
                    {
                        // Bobs backward by 0 to 0.05 along the facing; |sin(7t)| repeats about
                        // every 0.45 seconds.
                        dir += (myTransform.forward * (Mathf.Abs(Mathf.Sin(Time.time * 7f)) * 0.05f - 0.05f));
                    }
                    myTransform.position = Vector3.Lerp(myTransform.position, dir, Time.deltaTime * 3f);
                }
                break;
            }
            case State.Hooked:
            {
                    SwimAlongSpline();

                    var game = GameController.GetInstance();
                    var line = game.lineController;

                    Vector3 dirToRod = myTransform.position - game.GetRodTopPosition();
                    Vector3 dirToRodN = dirToRod.normalized;

                    var dist = game.GetDistanceToRod(myTransform.position);
                    var dotPullLine = Vector3.Dot(myTransform.forward, dirToRodN);

                    // Positive when the fish faces away from the rod tip, so it is pulling against
                    // the line.
                    if (dotPullLine > 0)
                    {
                        // to avoid cheating -> check the tension part
                        float dividend = fish.weight * (currentSpeed + Mathf.Max(0f, game.rodController.reelSpeed));
                        // Tension rises with how directly the fish pulls, its weight, and its
                        // speed plus any positive reel speed, relative to the heaviest item
                        // weight, and is capped at 1.
                        float pullTension = Mathf.Min(1f, game.criticalMinTensionPoint + fish.fish_type.tension_offset + dotPullLine * dividend * game.fishImpulseFactor / game.GetMaxItemWeight());
                        
                        // Tension builds only while reeling or with the line fully out; during a
                        // jump the previous target tension is left as it was.
                        if (game.ActionButtonHeld() || dist >= line.length)
                        {
                            if (jumpPhase == JumpPhase.None)
                            {
                                game.targetTension = pullTension;
                            }
                            timerReelInPressed += Time.deltaTime;
                        }
                        else
                        {
                            game.targetTension = game.criticalMinTensionPoint;
                        }
                    }
                    else {
                        // Swimming toward the rod gives only the minimum tension while reeling,
                        // and none otherwise.
                        var tensionPull = game.criticalMinTensionPoint;
                        if (game.ActionButtonHeld())
                        {
                            game.targetTension = tensionPull;
                            timerReelInPressed += Time.deltaTime;
                        }
                        else
                        {
                            game.targetTension = 0;
                        }
                    }

                    var lastLength = line.currentLength;
                    if (dist > line.currentLength)
                    {
                        // Reeling or a fully paid-out line holds the fish on a sphere of the
                        // current length around the rod tip; otherwise the line pays out to follow
                        // the fish.
                        if (game.ActionButtonHeld() || dist >= line.length)
                        {
                            var pos = myTransform.position;
                            Vector3 oldPos = pos;
                            var r = game.GetRodTopPosition();
                            var posDiff = (pos - r);
                            var n = posDiff.normalized;
                            pos = r + n * lastLength;

                            // The constraint never lifts the fish above maxY; in that case the
                            // fish keeps its old height.
                            if (pos.y > maxY)
                            {
                                pos.y = oldPos.y;
                            }

                            // terrain collision prevention
                            var ter = Terrain.activeTerrain;
                            var terPos = ter.transform.position;
                            var y = terPos.y + ter.SampleHeight(pos) + 0.1f;
                            if (y > pos.y)
                            {
                                // Keeps the fish 0.1 above the terrain.
                                pos.y = y;
                            }


                            var delta = pos - myTransform.position;
                            myTransform.position = pos;

                            // Shifts the target by the same offset so the swim path keeps its
                            // shape.
                            swimTargetPosition += delta;

                            game.rodController.reelOutSpeed = 0f;
                        }
                        else
                        {
                            line.currentLength = Mathf.Min(dist, line.length);
                            // Negative payout rate: the line growing 0.1 in 0.02 seconds gives -5.
                            game.rodController.reelOutSpeed = -(line.currentLength-lastLength) / Time.deltaTime;
                        }
                    }

                    // Stamina recovers toward max_speed while tension is at or below the critical
                    // point, and otherwise drains, but never below min_speed.
                    if (game.tension <= game.criticalMinTensionPoint)
                    {
                        currentMaxSpeed = Mathf.Min(fish.fish_type.max_speed, currentMaxSpeed + fish.fish_type.speed_recover * Time.deltaTime);
                    }
                    else {
                        // Drain factor from 0 to 1: a fish at half its max speed with the reel at
                        // half rod speed gives 1.
                        var mul = Mathf.Min(1f, Mathf.Max(0f, currentSpeed / currentMaxSpeed + game.rodController.reelSpeed / game.currentRod.item_type.reel_speed));
                        
                        currentMaxSpeed = Mathf.Max(fish.fish_type.min_speed, currentMaxSpeed - fish.fish_type.speed_decrease * mul * Time.deltaTime);
                    }


                    // The hook follows the mouth, flipped 180 degrees around its forward axis.
                    hookTransform.position = visualObject.mouthTransform.position;
                    hookTransform.rotation = visualObject.mouthTransform.rotation * Quaternion.AngleAxis(180f, Vector3.forward);

                    if (Random.value < Time.deltaTime * 10f)
                    {
                        // Waves appear where the line meets the water, with probability 10 ×
                        // deltaTime per frame.
                        GameController.GetInstance().MakeWaveAt(line.surfaceCrossing);
                    }

                    if (myTransform.position.y >= maxY)
                    {
                        if (Random.value < Time.deltaTime * 0.5f)
                        {
                            GameController.GetInstance().MakeSplashAt(myTransform.position, true);
                        }
                    }
                    break;

            }
            case State.PullOut:
                break;

        }

        if (visualObject != null && state != State.PullOut)
        {
            // Bubbles appear only within 2 units of the surface.
            if (myTransform.position.y > -2f && Random.value < 0.02f * Time.deltaTime)
            {
                GameController.GetInstance().MakeBubbleAt(visualObject.mouthTransform.position);
            }
        }
        // Expiry of a timed state; it runs after the state logic, so that logic sees the full last
        // frame.
        if (stateDuration > 0f && stateTimer == stateDuration)
        {
            if (nextState != State.Undefined)
                SetState(nextState);
        }
    }

    /// <summary>
    /// Runs after the frame's hook movement. It pins a pulled-out or removed fish so its mouth
    /// stays at the hook, turns it nose-up with a 30 degrees per second spin, and splashes when it
    /// breaks the surface.
    /// </summary>
    public void LateUpdate()
    {
        switch (state)
        {
            case State.PullOut:
            case State.Removed:
                Vector3 oldPos = myTransform.position;

                Quaternion r = Quaternion.LookRotation(Vector3.up, -Vector3.forward) * Quaternion.AngleAxis(Time.time * 30f, Vector3.forward);
                myTransform.rotation = Quaternion.Lerp(myTransform.rotation, r, Time.deltaTime * 3f);
                myTransform.position = hookTransform.position + (myTransform.position - visualObject.mouthTransform.position);

                if (myTransform.position.y > 0f && oldPos.y <= 0f)
                {
                    GameController.GetInstance().MakeSplashAt(myTransform.position, true);
                }
                break;
        }
    }

    public Vector3 GetCenter()
    {
        return transform.position;
    }

    public void SetStraight()
    {
        if (visualObject != null)
        {
            visualObject.SetStraight();
        }
    }

    public void RestoreAnimation()
    {
        if (visualObject != null)
        {
            visualObject.RestoreAnimation();
        }
    }

    /// <summary>
    /// Returns the fish to Swim and plays the sound. With the flag set, attraction is halved each
    /// time: twice gives 0.25 until Reset.
    /// </summary>
    public void LoseInterest(bool reduceAttractionModifier = false)
    {
        GameController.GetInstance().PlayLoseInterestSound();
        SetState(State.Swim);
        if (reduceAttractionModifier)
        {
            attractionChanceModifier *= 0.5f;
        }
    }

    /// <summary>
    /// Rolls one tick of attraction: from Swim to Attracted, from Attracted to Nibble, and from
    /// Nibble to Strike, or back a step.
    /// </summary>
    void CheckAttractionAndNibble(GameController game, Item baitItem, Item hookItem)
    {
        float dist;

        switch (state)
        {
            case FishController.State.Swim:
            {
                    currentChance = 0f;
                    if (hookTransform == null || hookTransform.position.y > 0)
                    {
                        currentChance = -1f;
                        return;
                    }
                    if (ticksBeforeNextAttraction > 0)
                    {
                        --ticksBeforeNextAttraction;
                        currentChance = -2f;
                        return;
                    }
                    if (jumpPhase > FishController.JumpPhase.None)
                    {
                        currentChance = -3f;
                        return;
                    }

                    if (fish.weight < hookItem.item_type.min_fish_weight)
                    {
                        currentChance = -4f;
                        return;
                    }


                    bool movesBaitChance = (hookTransform.position - lastBaitPosition).sqrMagnitude > 0.015f;
                    lastBaitPosition = hookTransform.position;


                    // hook chance
                    float chance = hookItem.item_type.GetAttractionForFishType(fish.fish_type)
                                   + baitItem.item_type.GetAttractionForFishType(fish.fish_type);

                    // attraction fall off based on bait and hook
                    var attractRadius = baitItem.item_type.attraction_radius;

                    // Distance beyond the hook's attraction offset, floored at 0.
                    dist = Mathf.Max((hookTransform.position - myTransform.position).magnitude -
                                     (hookItem.item_type.attraction_radius_offset), 0);
                    // Falls off with distance: a radius of 4, distance 1 and fall-off 2 give 0.75²
                    // = 0.5625; beyond the radius the factor is 0.
                    float distFactor = dist > attractRadius ? 0f : Mathf.Pow((1 - Mathf.Min(attractRadius, dist) / attractRadius), 
                        baitItem.item_type.attraction_fall_off);
                    chance *= distFactor;
                    chance *= attractionChanceModifier;
                    currentChance = chance;

                    if (Random.value < chance)
                    {
                        GameController.GetInstance().PlayAttractSound();

                        SetState(FishController.State.Attracted);
                    }

                    break;
            }
            case FishController.State.Attracted:
            {
                    dist = (hookTransform.position - myTransform.position).magnitude;
                    // After 5 seconds attracted, the radius grows by 0.2 per second, up to 0.8
                    // extra at 9 seconds.
                    var correctedNibbleRadius = nibbleRadius + Mathf.Min(0.8f, Mathf.Max(0f, (stateTimer - 5f) * 0.2f)); // more leniency

                    if (jumpPhase == FishController.JumpPhase.None && dist <= correctedNibbleRadius && fish.weight >= hookItem.item_type.min_fish_weight)
                    {
                        // Only one fish may nibble at a time; another fish that reaches the hook
                        // then returns to Swim, and the lose-interest roll below still runs.
                        if (game.GetNibblingFish() == null)
                        {
                            game.PlayBiteSound(fish);

                            SetState(FishController.State.Nibble);
                            game.SetNibblingFish(this);
                            return;
                        }
                        else
                        {
                            // swim away from cheaters.
                            SetState(FishController.State.Swim);
                        }
                    }

                    if (Random.value < fish.fish_type.lose_interest_chance_attracted)
                    {
                        LoseInterest();
                    }
                    break;
            }
            case FishController.State.Nibble:
                // The bite is rolled first, and losing interest only when no bite happens; during
                // the tutorial a nibbling fish keeps nibbling.
                if (Random.value < fish.fish_type.bite_chance)
                {
                    SetState(FishController.State.Strike);
                }
                else if (Random.value < fish.fish_type.lose_interest_chance_nibble)
                {
                    if (!game.tutorialActive)
                    {
                        SetState(FishController.State.Attracted);
                        game.SetNibblingFish(null);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Acts only while the game is in the Attracting state.
    /// </summary>
    public void Tick(GameController game, RodController rod, Transform hook, Item baitItem, Item hookItem)
    {
        switch (game.state)
        {
            case GameController.State.Attracting:
                CheckAttractionAndNibble(game, baitItem, hookItem);
                break;
        }
    }

    public float GetCurrentStrengthNormalized()
    {
        // Stamina as 0 to 1: with min_speed 1, max_speed 3 and currentMaxSpeed 2, the result is
        // 0.5.
        return Mathf.InverseLerp(fish.fish_type.min_speed, fish.fish_type.max_speed, currentMaxSpeed);
    }

    public override string ToString()
    {
        return string.Format("{0}, state: {1}, position: {2}, jump phase: {3}, chance: {4}", gameObject.name, state, ActualPosition, jumpPhase, currentChance);
    }
}
