/*
 * Drives a fishing rod through a state machine. SetState sets each state's duration, follow-up
 * state, reel speed and target bend. Update advances a timer each frame, poses the rod for the
 * current state, eases the bend toward its target, and switches to nextState when a timed state
 * runs out. A cast runs WhipBack, WhipForward and WhipEaseOut, hands the throw to the line
 * controller, then waits in Cast until CastIsComplete moves it to Reel. While reeling, TurnCrank
 * and HandleJerk set reelSpeed from input and game tension; that speed spins crank and spool and
 * reels the line in.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.ComponentModel;

public class RodController : MonoBehaviour {
	public delegate void CastCompleteCallback();

	/// <summary>
	/// Declaration order matters: IsThrowFinished treats every state from Cast on as finished, and
	/// AnimateCrankAndSpool compares against Reel, so inserting members shifts those checks.
	/// </summary>
	public enum State {
		Undefined,
		Idle,
		Targeting,
		WhipBack,
		WhipForward,
		WhipEaseOut,
		Cast,
		Reel,
		JerkStart,
		JerkHold,
		JerkRelease,
		PullOut
	}



	/// <summary>
	/// Element 0 is read by GetTopPos and GetDistanceTo, so the array needs at least one entry.
	/// </summary>
	[Description("All the nooses along the rod which the line runs through, starting on the top")]
	public Transform[] rodNooses;
	public Transform crankBase;
	public Transform crankBase2;

	public Transform spoolBase;
	public Transform glowingPart;
	public Transform spoolPartColored;
	public LineController lineController;
    
    /// <summary>
    /// Asset paths that Initialize loads; an empty value skips that clip.
    /// </summary>
    public string acCastUrl;
    public string acReelUrl;

    private AudioClip acCast;
	public AudioClip[] acBend;

    /// <summary>
    /// Degrees per second per unit of reelSpeed, applied to the spool and crank in
    /// AnimateCrankAndSpool.
    /// </summary>
    public float spoolSpeedFactor = 1000f;
    public float crankSpeedFactor = 500f;
    /// <summary>
    /// When false, the crank stays still through the cast states and turns only after the first
    /// second of Reel or in states after Reel.
    /// </summary>
    public bool crankMovesWhenCasting = true;

	/// <summary>
	/// Speed TurnCrank falls back to without input; Idle, Targeting and Reel reset it to 0.
	/// </summary>
	public float reelOutSpeed = 0f;

	/// <summary>
	/// X tilt in degrees of the aiming pose built in Start; idleAngle is the tilt used while Idle.
	/// </summary>
	public float restAngle = 60f;
	public float jerkAngle = 10f;
	public float attractionReelSpeedFactor = 0.5f;
	public float idleAngle = -220f;

	/// <summary>
	/// bendSpeed is the rate of the per-frame Lerp of currentBend toward targetBend;
	/// reelAcceleration is reelSpeed gained per second in TurnCrank.
	/// </summary>
	private float bendSpeed = 3f;
	private float reelAcceleration = 2f;
	private float timeFactor = 2f;
	private float bendDown = 0.5f;

	ConfigController ccConfig;
    
    public int castDistance { get; set; } // Max Range
	int maxWeight;
	public float reelSpeed { get; set; }

	private float _maxReelSpeed;

	// State Machine
	State state = State.Undefined;
	/// <summary>
	/// When stateDuration is positive, Update clamps stateTimer to it and switches to nextState
	/// once they are equal; a duration of 0 keeps the state until SetState is called from outside.
	/// </summary>
	State nextState = State.Undefined;
	float stateTimer;
	float stateDuration;

    public Vector3 targetPosition { get; set; }
	Quaternion targetRotation;

	/// <summary>
	/// Holds the bend and bendUp clips that SetBend samples to pose the rod.
	/// </summary>
	new Animation animation;
	float currentBend;
	float targetBend;

	Quaternion restRotation;
	Vector3 restPosition;
	Quaternion yRotation;

	Vector3 throwTarget;

	AudioSource aus;


	float currentAngleX;
	float baitSinkSpeed;

    /// <summary>
    /// Rod offset from the camera in camera space; portrait uses x 0.1 instead of 0.5, keeping the
    /// rod nearer the screen centre.
    /// </summary>
    public Vector3 AdjustedCameraPositionOffset
    {
        get
        {
            if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
            {
                return (new Vector3 (0.1f, -0.3f, 1.3f));
            }
            else
            {
                return (new Vector3 (0.5f, -0.3f, 1.3f));
            }
        }
    }

	const float TIME_WHIP_BACK = 0.5f;
	const float TIME_WHIP_FORWARD = .1f;
	const float TIME_WHIP_EASEOUT = 1f;

	const float TIME_JERK_START = .5f;
	const float TIME_JERK_RELEASE = 1.0f;

	const float PULLOUT_ANGLE = 15f;

	CastCompleteCallback castCompleteCallback;

	/// <summary>
	/// Puts the rod on the Rod layer and caches the audio source and child Animation;
	/// targetPosition starts at the spawn position.
	/// </summary>
	void Awake() 
    {
		transform.SetLayer(LayerMask.NameToLayer("Rod"));

		aus = GetComponent<AudioSource>();
        animation = GetComponentInChildren<Animation>();
        targetPosition = transform.position;
	}

    /// <summary>
    /// Sets the stored yaw and the current rotation together, so the idle pose is applied at once
    /// rather than through Update's Slerp.
    /// </summary>
    public void NeutralRotation(Vector3 forward)
    {
        yRotation = Quaternion.LookRotation (forward);
        transform.rotation = yRotation * Quaternion.AngleAxis (idleAngle, Vector3.right);
    }
    
    /// <summary>
    /// Reads sinkSpeed as a boxed double; a missing key or another type is swallowed and keeps the
    /// previous value.
    /// </summary>
    public virtual void SetBait(System.Collections.Hashtable data)
    {
		try {
            baitSinkSpeed = (float) (double) data["sinkSpeed"];
		} catch {}
    }
	

    public void SetData(Item item)
    {
		maxWeight = item.item_type.max_fish_weight;
		castDistance = item.item_type.max_cast_distance;
		_maxReelSpeed = item.item_type.reel_speed;
		
		ccConfig = FindObjectOfType<ConfigController> ();
	}

	public void SetLineColor( Color color )
	{
		if (spoolPartColored != null)
			spoolPartColored.GetComponent<Renderer> ().material.color = color;
	}

    /// <summary>
    /// Loads the cast clip, the reel clip (straight into the audio source) and six bend clips one
    /// after another, each waiting for the previous load to finish.
    /// </summary>
    public IEnumerator Initialize()
    {
        AssetBundleController abc = AssetBundleController.GetInstance ();

        if (!string.IsNullOrEmpty (acCastUrl))
            yield return StartCoroutine (abc.LoadAsset (acCastUrl, (Object obj) => {
                acCast = (AudioClip) obj;
            }));
        
        if (!string.IsNullOrEmpty (acReelUrl))
            yield return StartCoroutine (abc.LoadAsset (acReelUrl, (Object obj) => {
                aus.clip = (AudioClip) obj;
            }));

        acBend = new AudioClip [6];

        for (int i = 0; i < acBend.Length; ++i)
            yield return StartCoroutine (abc.LoadAsset ("SoundBundleIngame/bend" + (i + 1) + "_NEW.wav", (Object obj) => {
                acBend[i] = (AudioClip) obj;
            }));
    }

	/// <summary>
	/// restRotation is built from restAngle here, so changing restAngle after Start does not affect
	/// the aiming pose.
	/// </summary>
	void Start() 
    {
        restRotation = Quaternion.Euler(restAngle, 0, 0);
        restPosition = transform.position;
	}

	/// <summary>
	/// Retunes pitch and volume on every call but starts playback only when stopped, so TurnCrank's
	/// per-frame calls keep a single looping sound.
	/// </summary>
	void PlayReelSound(float pitch, float volume)
	{
		if (AudioController.GetInstance ().mute) {
			return;
		}

		aus.pitch = pitch;
		aus.loop = true;
        aus.volume = volume * AudioController.GetInstance().soundVolume;
		if (!aus.isPlaying) {
			aus.Play ();
		}
	}

	public void StopReelSound()
	{
		aus.Stop ();
	}

	/// <summary>
	/// Poses the rod by sampling bend or bendUp at the clamped normalized time and disabling it
	/// again, so the clip never plays by itself; currentBend keeps the unclamped amount, e.g. 1.4
	/// samples the last frame but stores 1.4.
	/// </summary>
	void SetBend(float amount, bool bendDown = true)
	{
		var bend = animation[!bendDown ? "bendUp" : "bend"];

		if (bend == null)
			return;

		bend.enabled = true;
		bend.weight = 1f;
		bend.normalizedTime = Mathf.Max(0, Mathf.Min(1, amount));
		animation.Sample();
		bend.enabled = false;

		currentBend = amount;
	}

	// Set our Y rotation axis to face towards a position
	public void LookAt(Vector3 target)
    {
        // Only the horizontal direction counts; the new yaw takes effect through Update, which
        // builds rotations from yRotation.
        Vector3 v = target - transform.position;
		v.y = 0;
		v.Normalize ();

		yRotation = Quaternion.LookRotation (v);
	}

	// Put our rod's top at camera position
	public void PositionToCam(Vector3 position, Quaternion targetRotation)
	{
        // While Idle the rod only gets a new target 0.3 lower, which Update applies with bobbing;
        // in other states it jumps there. restPosition comes from the transform afterwards, so in
        // Idle it keeps the old spot.
        if (state == State.Idle)
        {
            targetPosition = position + targetRotation * AdjustedCameraPositionOffset + Vector3.down * .3f;
        }
        else
        {
            Vector3 v = position + targetRotation * AdjustedCameraPositionOffset;

            transform.position = v;
            targetPosition = v;
        }

        restPosition = transform.position;
	}

	void AnimateCrankAndSpool()
    {
        Vector3 euler;

        // Crank speed drops to a quarter in JerkStart and rises fourfold in JerkRelease;
        // crankBase2 turns the opposite way.
        if (this.crankMovesWhenCasting || this.state > State.Reel || (this.state == State.Reel && this.stateTimer > 1.0f))
        {
            euler = crankBase.localRotation.eulerAngles;
            var crankSpeed = this.crankSpeedFactor;

            if (this.state == State.JerkStart)
                crankSpeed *= 0.25f;
            else if (this.state == State.JerkRelease)
                crankSpeed *= 4.0f;

            euler.y += Time.deltaTime * this.reelSpeed * crankSpeed;
            crankBase.localRotation = Quaternion.Euler (euler);

            if (crankBase2 != null)
            {
                euler = crankBase2.localRotation.eulerAngles;
                euler.y -= Time.deltaTime * this.reelSpeed * crankSpeed;
                crankBase2.localRotation = Quaternion.Euler (euler);
            }
       }


		// The spool always follows reelSpeed, including the negative speed set in WhipForward.
		euler = spoolBase.localRotation.eulerAngles;
		euler.y += Time.deltaTime * reelSpeed * spoolSpeedFactor;
		spoolBase.localRotation = Quaternion.Euler(euler);
	}

	/// <summary>
	/// Signed horizontal angle in degrees from the rod's forward to pos; with forward (0,0,1), an
	/// offset of (1,0,0) gives -90 and (-1,0,0) gives 90.
	/// </summary>
	float GetYAngle(Vector3 pos)
    {
        var rodPos = transform.position;
		var diff = new Vector3 (pos.x - rodPos.x, 0, pos.z - rodPos.z);
		var forward = new Vector3(transform.forward.x, 0, transform.forward.z);
		var cross = Vector3.Cross (new Vector3(diff.x, 0, diff.z), forward);

		return Vector3.Angle (diff, forward) * Mathf.Sign (cross.y);
	}

	IEnumerator PlayReelSoundAfterDelay(float seconds)
	{
		yield return new WaitForSeconds (seconds);
		PlayReelSound (2f, 0.2f);
	}

	public void EnableRenderers(bool enable) {
		foreach (Renderer r in this.GetComponentsInChildren<Renderer> ())
			r.enabled = enable;
	}

	/// <summary>
	/// Each call clears duration and follow-up first, so only WhipBack, WhipForward, WhipEaseOut,
	/// JerkStart and JerkRelease advance by themselves; the timer restarts and state is assigned
	/// last.
	/// </summary>
	public void SetState(State s)
	{
		stateDuration = 0;
		nextState = State.Undefined;

		switch (s) {
			case State.Idle:
				EnableRenderers (true);
				reelSpeed = 0f;
				reelOutSpeed = 0f;
				StopReelSound ();
				targetBend = 0f;
			lineController.SetupLineForIdle ();
				break;

			case State.Targeting:
				EnableRenderers (true);
				var cam = Camera.main.transform;
				// Assigned early so PositionToCam sees Targeting rather than Idle and moves the
				// rod directly.
				state = s;
                if (!GameController.GetInstance().IsUsingRadar)
                {
                    PositionToCam(cam.position, cam.rotation);
                }
				reelSpeed = 0f;
				reelOutSpeed = 0f;
				StopReelSound ();
				targetBend = 0f;
			lineController.SetupLineForIdle ();
				break;

			case State.WhipBack:
				// Pivot for the whip motion computed in Update.
				restPosition = transform.position;
			stateDuration = TIME_WHIP_BACK;
			nextState = State.WhipForward;
			break;

		case State.WhipForward:
			// The reel sound starts after the cast clip's length; reelSpeed -5 turns the spool
			// backward while line runs out.
			float t;
			if (acCast != null) {
				AudioController.GetInstance ().PlaySound (acCast);
				t = acCast.length;
			} else {
				t = 0;
			}
				

			reelSpeed = -5f;
			StartCoroutine (PlayReelSoundAfterDelay (t));
			stateDuration = TIME_WHIP_FORWARD;
			nextState = State.WhipEaseOut;
			break;

			case State.WhipEaseOut:

			// The line controller's completion callback stops the spool and notifies the caller of
			// Cast; the rod moves on to Cast after one second either way.
			lineController.CastToPoint (throwTarget,
				delegate {
					reelSpeed = 0;
					                 
					if (castCompleteCallback != null)
						castCompleteCallback ();
				});

			stateDuration = TIME_WHIP_EASEOUT;
			nextState = State.Cast;

			break;

			case State.Cast:
			
			break;

			case State.Reel:
				StopReelSound ();
				reelSpeed = 0;
				reelOutSpeed = 0;
				break;

			case State.JerkStart:
				stateDuration = TIME_JERK_START;
            // Bend follows tension with a floor of 0.2, e.g. tension 0.6 gives 0.45.
            SetTargetBend (Mathf.Max (0.2f, 0.75f * GameController.GetInstance ().tension));
				nextState = State.JerkHold;
				break;

			case State.JerkHold:
				
				break;

			case State.JerkRelease:
				targetBend = 0f;
				stateDuration = TIME_JERK_RELEASE;
				nextState = State.Reel;
			
				break;

			// Update reels the line in during PullOut at whatever reelSpeed holds, with either
			// sign.
			case State.PullOut:
				targetBend = .25f;
				lineController.PullOut ();

				break;
		}

		stateTimer = 0f;
		state = s;
	}

	public Vector3 GetTopPos()
    {
		return rodNooses [0].transform.position;
	}

	public Vector3 GetPos()
    {
		return transform.position;
	}

	public void Cast(Vector3 target, CastCompleteCallback cb)
    {
        throwTarget = target;
		castCompleteCallback = cb;
		SetState (State.WhipBack);
	}

	/// <summary>
	/// True from Cast onward by enum order, so it includes Reel and the jerk states.
	/// </summary>
	public bool IsThrowFinished()
    {
		return state >= State.Cast;
	}

	public bool IsBaitFlying()
    {
		return state == State.Cast;
	}

	public State GetState()
	{
		return state;
	}

	public void CastIsComplete()
    {
		SetState (State.Reel);
	}

	/// <summary>
	/// With input, or in JerkRelease even without it, reelSpeed rises by reelAcceleration per
	/// second up to a cap: the item's reel speed, or the attraction speed while in Reel. A nonzero
	/// overrideSpeed replaces the result either way.
	/// </summary>
	public void TurnCrank(bool input, float overrideSpeed = 0)
    {
		if (input || state == State.JerkRelease) {
			var gc = GameController.GetInstance ();

			float maxReelSpeed = state != State.Reel ? _maxReelSpeed : gc.attractionReelInSpeed;

			// reduce max reel speed in critical state:
			var critP = Mathf.Max (0, gc.tension - gc.criticalMinTensionPoint) / (1 - gc.criticalMinTensionPoint); // 0 if not in critical state, 0..1 between CMT and 100 tension
			maxReelSpeed *= Mathf.Lerp (1, gc.reelSpeedReductionAtMaxTension, critP);

            maxReelSpeed += gc.reelSpeedBoost;

            if (overrideSpeed != 0)
                reelSpeed = overrideSpeed;
            else
                // Reelspeed not exceeding our max for this reel instance
                reelSpeed = Mathf.Min(maxReelSpeed, reelSpeed + Time.deltaTime * reelAcceleration);
		} else {
			// Releasing input during reeling, start auto-releasing it
			if (overrideSpeed != 0)
                reelSpeed = overrideSpeed;
            else
                reelSpeed = reelOutSpeed;
		}

		// Play sound as per how fast we're moving
		float absReelSpeed = Mathf.Abs (reelSpeed);

		// Example: reelSpeed 2 with targetBend 0 gives 0.5 + 0.08 + 0.2 = 0.78; heavy bend lowers
		// it, never below 0.3.
		float basePitch = Mathf.Max(0.3f, 0.5f + absReelSpeed * 0.04f + (reelSpeed > 0 ? 0.2f : 0f) - targetBend * 0.5f);

		if (absReelSpeed != 0f)
			PlayReelSound (basePitch, 0.2f);
		else
			StopReelSound ();
	}

	/// <summary>
	/// TurnCrank runs first with the same input. Pressing in Reel starts a jerk, releasing in
	/// JerkStart or JerkHold releases it, and Update's timers then move JerkStart to JerkHold and
	/// JerkRelease back to Reel.
	/// </summary>
	public void HandleJerk(bool input)
	{
        TurnCrank(input); // can handle input by itself

        switch (state)
        {
            case State.Reel:

                if (input)
                    SetState(State.JerkStart);

                break;

            case State.JerkStart:

                if (!input)
                    SetState(State.JerkRelease);

                break;

            case State.JerkHold:

                if (!input)
                    SetState(State.JerkRelease);
                else
                    SetTargetBend(Mathf.Max(0.2f, 0.75f * GameController.GetInstance().tension));

                break;

            case State.JerkRelease:
			
                break;
        }
	}

	/// <summary>
	/// The bend sound plays only when the target crosses 0.25 upward, so a held high bend does not
	/// repeat it; acBend must already be filled by Initialize.
	/// </summary>
	void SetTargetBend(float bend)
	{
		if (bend >= 0.25f && targetBend < 0.25f)
			AudioController.GetInstance ().PlaySound (
				acBend[Random.Range(0, acBend.Length)]
			);
		
		targetBend = bend;
	}

	public float GetDistanceTo(Vector3 p)
	{
		return (rodNooses [0].position - p).magnitude;
	}

	/// <summary>
	/// Vertical sway of up to 0.01 units, following game time.
	/// </summary>
	private Vector3 Bobbing { get { return Vector3.up*Mathf.Sin(Time.time * 1.5f)*0.01f; }}

	public void Update()
    {
        if (GameController.GetInstance().paused)
            return;

        stateTimer += Time.deltaTime;

        // The clamp lets stateTimer equal stateDuration exactly, which the transition check at the
        // end of Update relies on.
        if (stateDuration > 0)
            stateTimer = Mathf.Min(stateDuration, stateTimer);

        switch ( state )
        {

            case State.Idle:

                var intendedIdleRot = yRotation * Quaternion.AngleAxis(idleAngle, Vector3.right);
                // A Slerp factor of deltaTime approaches the idle pose gradually without snapping
                // onto it.
                transform.rotation = Quaternion.Slerp(transform.rotation, intendedIdleRot, Time.deltaTime*1f);
                transform.position = targetPosition + Bobbing;

                break;

            case State.Targeting:
                var intendedRot = yRotation * restRotation;
                transform.rotation = Quaternion.Slerp (transform.rotation, intendedRot, Time.deltaTime * 1f);
				transform.position = targetPosition + Bobbing;
                
                break;

            case State.WhipBack:
			case State.WhipForward:
			case State.WhipEaseOut:
				Vector3 whipVector;

				{
					Vector3 v = new Vector3 (0.2f, -0.5f, 1f);
					whipVector = v.normalized;
				}


				float maxAngle = 120;

				float curAngle;

				// curAngle goes from 0 to -120 along a quarter sine in WhipBack, then cubically
				// from -120 to -30 in WhipForward, then from -30 back to 0 in WhipEaseOut, so each
				// phase starts where the previous one ended.
				if (state == State.WhipBack)
					curAngle = -Mathf.Sin ((stateTimer * Mathf.PI / 2) / stateDuration) * maxAngle;
				else if (state == State.WhipForward)
					curAngle = (-1f + Mathf.Pow (stateTimer, 3) / Mathf.Pow (stateDuration, 3) * 0.75f) * maxAngle;
				else
					curAngle = Mathf.Pow (stateDuration - stateTimer, 3) / Mathf.Pow (stateDuration, 3) * -0.25f * maxAngle;

                Quaternion curRot = Quaternion.AngleAxis(-curAngle / 4, Vector3.right);

				transform.rotation = yRotation * restRotation 
					* Quaternion.AngleAxis (curAngle, whipVector)
					* curRot;

				// The rod swings by -curAngle about the world up axis around a pivot one unit
				// behind restPosition along the aim direction; at curAngle 0 it sits exactly at
				// restPosition.
				Vector3 offVect = yRotation * restRotation * Vector3.forward * 1f;
				transform.position = restPosition - offVect + Quaternion.AngleAxis (-curAngle, Vector3.up) * offVect;
				break;

			case State.Reel:
				if (reelSpeed > 0)
					lineController.ReelIn (Time.deltaTime * reelSpeed);

                // currentBend is reset to 0.1 each frame before the bend easing below runs.
                SetBend (0.1f);
                transform.position = restPosition + Bobbing;

				break;

            case State.JerkStart:
			case State.JerkHold:
			case State.JerkRelease:
                Vector3 jerkVector;
                {
                    Vector3 v = new Vector3(1f, 0, 0);
                    jerkVector = v.normalized;
                }
				float maxJerkAngle = -90;

				// The tilt follows currentBend, e.g. a bend of 0.5 tilts the rod -45 degrees about
				// X, and the rod shifts along a vector tilted 60 degrees from its up direction.
				float jerkAngle = currentBend * maxJerkAngle;
				transform.rotation = yRotation * restRotation 
					* Quaternion.AngleAxis (jerkAngle, jerkVector);

				Vector3 vect = Quaternion.AngleAxis (-60, transform.right) * transform.up * 1f;
                transform.position = restPosition + Bobbing
                    + vect * currentBend;

				if (reelSpeed > 0)
					lineController.ReelIn (reelSpeed * Time.deltaTime);

				break;
			case State.PullOut:
				lineController.ReelIn (Time.deltaTime * reelSpeed);
				transform.position = restPosition + Bobbing;
				break;
		}
				
		AnimateCrankAndSpool ();

		// Eases toward targetBend each frame; SetBend stores the eased value, so the easing
		// continues from it on the next frame.
		if (currentBend != targetBend)
			SetBend (Mathf.Lerp (currentBend, targetBend, bendSpeed * Time.deltaTime));

		if (stateDuration > 0 && stateTimer == stateDuration && nextState != State.Undefined)
			SetState (nextState);
		}

	public void BreakRod()
	{
	}
}
