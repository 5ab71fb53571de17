/*
 * Simulates and draws a fishing line as a chain of point-mass nodes running from the rod tip
 * (rodNooses[0]) to a hook, with an optional float or sinker (pose) partway along.
 * SetupLineForIdle, or CastToPoint through SetupLineForCast, builds the node array, and LateUpdate
 * then runs MyFixedUpdate each frame, which calls SimulatePhysics and turns pose and hook to
 * follow the line. The state picks the path. FakeCast flies the pose along an arc, and when its
 * timer runs out LateUpdate switches to FreeReelIn. FreeReelIn moves pose and hook against the
 * terrain and draws a sagging curve, HookedReelIn and PullOut lay the line straight to the hook,
 * and the remaining states run Verlet integration with distance links. spoolPosition is shared by
 * every path and marks how much line is still wound: nodes whose running position is negative sit
 * on the rod's local z axis and are drawn invisible.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BetterLineRenderer))]
public class LineController : MonoBehaviour 
{
	public delegate void CastCompleteCallback();
	
    public Transform[] rodNooses = null;  
    public BetterLineRenderer lineStub;

    [SerializeField]
    Transform groundHitPrefab;
	
	private enum State
	{
		/// <summary>
		/// Undefined makes LateUpdate return at once, so nothing moves or redraws. Snapped keeps
		/// simulating the chain after BreakLine has cut its links.
		/// </summary>
		Undefined, Idle, FakeCast, FreeReelIn, HookedReelIn, PullOut, Snapped
	}

	State state;
    /// <summary>
    /// Counts up in LateUpdate and is clamped to stateDuration when that is positive; only FakeCast
    /// acts when the timer reaches its duration.
    /// </summary>
    float stateTimer;
    float stateDuration;
    Vector3 castStartPosition;
    Vector3 castEndPosition;
    /// <summary>
    /// Peak height of the fake-cast arc, set in CastToPoint to distance / 8 with a random ±10%.
    /// </summary>
    float castHeight;
    Transform hook;
    /// <summary>
    /// Index of the hook's node; nodes from here on are laid out or read back to move the hook
    /// transform.
    /// </summary>
    int hookPosition;
    Transform pose;
    int posePosition;
    /// <summary>
    /// These masses are weights in the link solver's centroid, so heavier nodes move less when a
    /// link is corrected.
    /// </summary>
    const float POSE_MASS = 15f;
    const float HOOK_MASS = 10f;
    const float NODE_MASS = 0.1f;
    /// <summary>
    /// One point of the chain in Verlet form, where velocity is implied by pos - lastPos. attachTo
    /// and distance hold a rigid link to the previous node; a node with no link is never corrected
    /// and is drawn invisible.
    /// </summary>
    class Node {
    public Vector3 pos;
    public Vector3 lastPos;
    public Vector3 accel;
    public float mass;
    public bool onSpool;
    public bool floating;
    public Node attachTo = null;
    public float distance = 0f;
    }
    int numNodes;
    Node[] nodes = null;
    BetterLineRenderer lineRenderer;
    public Vector3 gravityAir = new Vector3( 0, -0.1f, 0 );
    public Vector3 gravityWater = new Vector3( 0, -0.02f, 0 );
    public Color lineColor = new Color( 0, 0, 0, 0.75f );
    public Color lineColorInWater = new Color( 0.25f, 0.25f, 0.5f, 0.75f );
    public Color colorInvisible = new Color( 0, 0, 0, 0 );
    public float dampenAir = 0.95f;
    public float dampenWater = 0.9f;
    public float stepSize = 1f;
    /// <summary>
    /// Physics sub-steps per frame in the Verlet path; each one advances Time.deltaTime /
    /// simIterations.
    /// </summary>
    int simIterations = 3;
    /// <summary>
    /// Running offset of the first node along the line. Node i sits at spoolPosition + i *
    /// stepSize, and a negative value means that node is still on the spool.
    /// </summary>
    float spoolPosition;
    /// <summary>
    /// Last amount passed to ReelIn; DrawLineToPose flattens the sag as it grows and removes it at
    /// 2 or more.
    /// </summary>
    float spoolPositionDelta;
    CastCompleteCallback castCompleteCallback;
	public bool simulate {get;set;}
	public const float MIN_LENGTH = 0.3f;
	public const float POSE_LENGTH = 0f;
	float _length = 0;
	public float length 
	{
		get
		{
			return _length;
		}
	}
	public int maxWeight {get;set;}
	public Vector3 surfaceCrossing {get;set;}
	public float currentLength 
	{get
		{
		// Length of line off the spool. With length 20 and spoolPosition -15 this gives 5.
		return length + spoolPosition;
		}
		set
		{
			// Clamps to [0, length] before storing the offset. With length 20, setting 25 stores 0
			// and setting -3 stores -20.
			spoolPosition = Mathf.Min(Mathf.Max(0f, value), length) - length;
		}
	}
	public bool UsePlumb {get;set;}
	public float PlumbSinkSpeed {get;set;}
	float mPoseDistance;
	public float PoseDistance
	{
		get
		{
		return mPoseDistance;
		}
		set
		{
		mPoseDistance = value;
		}
	}
	void Start()
	{
		lineRenderer = GetComponent<BetterLineRenderer>();
	}

    /// <summary>
    /// Resets state to Undefined, so the line stays idle until a setup call. The item gives the
    /// weight limit and full line length. With data present, the water colour is a 75/25 blend of a
    /// fixed blue-grey and the line colour; with null data both colours are clear.
    /// </summary>
    public void SetData(System.Collections.Hashtable data, Item item)
	{
	
	state = State.Undefined;
	if (item != null)
	{
		maxWeight = item.item_type.max_fish_weight;
		_length = item.item_type.length;
	}
	if (data != null)
    {
	lineColor = Util.ColorFromString( (string) data["color"] );
    lineColorInWater = Color.Lerp( new Color( 0.1f, 0.2f, 0.3f, 0.5f), lineColor, 0.25f );
	}
	else
	lineColor = lineColorInWater = Color.clear;
	
	}

    public void SetHook( Transform t )
    {
        hook = t;
    }

    public void SetPose( Transform t )
    {
        pose = t;
    }

    /// <summary>
    /// Copies every node into the renderer with a per-vertex colour, then redraws the stub through
    /// the rodNooses points in lineColor. inWater carries the previous node's medium, so a
    /// water-to-air transition can be spotted.
    /// </summary>
    void UpdateLineRenderer()
    {
        bool inWater = false;
	    for ( int i = 0; i < numNodes; i++ )
	    {   
	        bool lastInWater = inWater;
	        
	        Node node = nodes[ i ];
	        Color seg;
	        
	        // Node 0 never gets an attachTo, so the first vertex is always invisible, as are
	        // spooled nodes and nodes whose link BreakLine cut.
	        if( node.onSpool || node.attachTo == null )
	        {
	            seg = colorInvisible;
	        }
	        else if( node.pos.y <= 0 )
	        {
	            seg = lineColorInWater;
	            inWater = true;
	        }
	        else
	        {
	            seg = lineColor;
	            inWater = false;
	            
	            if( lastInWater ) // just transitioned above water
	            {
	                if( Random.value < 0.03f )
	                {
	                    Vector3 pos = nodes[ i ].pos;
	                    pos.y = 0;
	                }
	            }
	        }
	        
	        lineRenderer.SetPositionAndColor( i, nodes[ i ].pos, seg );
	    }
	    
	    lineRenderer.CheckUpdateMesh();
	    if (lineStub != null)
	    {
	    lineStub.SetVertexCount(rodNooses.Length);
	    for ( int i = 0; i < rodNooses.Length; i++ )
	    {   
		        lineStub.SetPositionAndColor(i, rodNooses[i].position, lineColor);
		     }
		     lineStub.CheckUpdateMesh();
	    }
    }

    /// <summary>
    /// Lays the nodes out directly rather than integrating them, along a sagging curve from rod tip
    /// to hook. Setting lastPos equal to pos leaves no stored velocity for the next Verlet step. It
    /// records the first node at or below y = 0 as surfaceCrossing and moves the pose onto its
    /// node. SimulatePhysics uses it for HookedReelIn and PullOut.
    /// </summary>
    public void DrawLineToHook()
    {
        float pos = spoolPosition;
        bool wroteSurfaceCrossing = false;
        GameController gc = GameController.GetInstance();
        for ( int i = 0; i < numNodes; i++ )
	    {
	        Node node = nodes[ i ];
	        
	        Vector3 local = rodNooses[0].InverseTransformPoint( node.pos );
	        // A negative running position means the node is still wound. It is parked on the rod's
	        // local z axis at that offset, behind the noose.
	        if( pos < 0 )
	        {
	            node.onSpool = true;
	            local.x = 0;
	            local.y = 0;
	            local.z = pos;
	            
	            node.pos = node.lastPos = rodNooses[0].TransformPoint( local );
	        }
	        else
	        {
	            node.onSpool = false;

	            // t runs from rod noose to hook, capped at 1 for the last nodes. The sag term 0.25 -
	            // (t - 0.5)^2 is zero at both ends and 0.25 in the middle. It is scaled by how far
	            // tension falls short of criticalMinTensionPoint, so the sag vanishes once tension
	            // reaches that point. At t = 0.5 with zero tension the drop is 0.375.
	            float t = Mathf.Min(1f, ( pos + stepSize ) / ( currentLength - stepSize ));
	            // With stepSize 1 and currentLength 10, the node at pos 3 gets t = 4 / 9, about
	            // 0.44 of the way to the hook.
	            node.pos = node.lastPos = Vector3.Lerp( rodNooses[0].position, hook.position, t ) + Vector3.down * ( 0.25f - ( t - 0.5f ) * ( t - 0.5f ) ) * 1.5f  * (Mathf.Max(0, gc.criticalMinTensionPoint-gc.tension))/gc.criticalMinTensionPoint; 
	            if( node.pos.y <= 0 && !wroteSurfaceCrossing )
	            {
	                surfaceCrossing = node.pos;
	                wroteSurfaceCrossing = true;
	            }
	        }
	        
	        pos += stepSize;
	    }
	    
	    UpdateLineRenderer();
	    
	    // Keeps the float on the straightened line; pose must be set.
	    pose.position = nodes[ posePosition ].pos;
    }

    /// <summary>
    /// Same spooled and deployed layout as DrawLineToHook, but the curve ends at the pose and the
    /// last node is pinned to the hook. Its sag is 0.25 - (t - 0.5)² times max(0, 2 -
    /// spoolPositionDelta), so with no reeling the midpoint drops 0.5, and reeling by 2 or more per
    /// call pulls it straight. SimulatePhysics uses it in FreeReelIn.
    /// </summary>
    public void DrawLineToPose()
    {
        float pos = spoolPosition;
        bool wroteSurfaceCrossing = false;

        for ( int i = 0; i < numNodes; i++ )
	    {
	        Node node = nodes[ i ];
	        
	        Vector3 local = rodNooses[0].InverseTransformPoint( node.pos );
	        if( pos < 0 )
	        {
	            node.onSpool = true;
	            local.x = 0;
	            local.y = 0;
	            local.z = pos;
	            
	            node.pos = node.lastPos = rodNooses[0].TransformPoint( local );
	        }
	        else
	        {
	            node.onSpool = false;
	            if(i<numNodes-1)
	            {

	            // With stepSize 1 and currentLength 11, the node at pos 6 gets t = 5 / 10 = 0.5
	            // and the full mid-line sag.
	            float t = Mathf.Min(1f, ( pos - stepSize ) / ( currentLength - 1f ));
	            node.pos = node.lastPos = Vector3.Lerp( rodNooses[0].position, pose.position, t ) + Vector3.down * ( 0.25f - ( t - 0.5f ) * ( t - 0.5f ) ) * Mathf.Max(0, 2f-spoolPositionDelta); 
	            }
	            else
	            {
	            node.pos = node.lastPos = hook.position;
	            }
	            if( node.pos.y <= 0 && !wroteSurfaceCrossing )
	            {
		            // The chance per call equals the frame time, so on average about one wave
		            // spawns per second while the line crosses the water.
		            if(Random.value<Time.deltaTime)
	                	GameController.GetInstance().MakeWaveAt(node.pos);
	                wroteSurfaceCrossing = true;
	            }
	        }
	        
	        pos += stepSize;
	    }

        UpdateLineRenderer();
    }
    
    /// <summary>
    /// A hook that has a BillboardHook component receives a target rotation for that component to
    /// apply; any other hook is rotated directly.
    /// </summary>
    void SetHookRotation( Quaternion r )
    {
        if( hook == null )
            return;
        
        BillboardHook bh = hook.GetComponent<BillboardHook>();
        if( bh != null )
        {
            bh.targetRotation = r;
        }
        else
        {
            hook.rotation = r;
        }
    }
    
    public Vector3 PullOutPosition { get; private set; }
    
    /// <summary>
    /// Advances the line one frame by state. PullOut and HookedReelIn return after a straight
    /// layout, FreeReelIn moves pose and hook by hand and draws to the pose, and every other state
    /// runs Verlet sub-steps.
    /// </summary>
    void SimulatePhysics()
    {
        if( state == State.PullOut )
        {
            // Eases toward a point straight below the rod tip at a depth equal to the deployed
            // length. The factor deltaTime * 5 closes a fixed share of the gap each frame, and the
            // sine terms add a small wobble.
            PullOutPosition = Vector3.Lerp( PullOutPosition, rodNooses[0].position + Vector3.down * ( spoolPosition + length ), Time.deltaTime * 5 );
            
            hook.position = PullOutPosition + Vector3.up * Mathf.Sin( Time.time * 11 ) * 0.005f + Vector3.right * Mathf.Sin( Time.time * 7 ) * 0.012f;
            SetHookRotation( Quaternion.identity );
            
            DrawLineToHook();
            return;
        }
    
	    if( state == State.HookedReelIn ) 
	    {
	        DrawLineToHook();
	        return;
	    }
	    
	    if( rodNooses[0] == null )
	    {
	        return;
	    }
	    
        GameController gameController;
        
        
        if( state == State.FreeReelIn )
	    {
	        Vector3 v;
            float newLength;
                
            Vector3 rodNoosePos = rodNooses[0].position;
            newLength = currentLength;
	        gameController = GameController.GetInstance();
    	    
    	    Terrain terrain = Terrain.activeTerrain;
            
	        // Sinker mode. The pose sinks at PlumbSinkSpeed but stays 0.1 above the terrain. If
	        // the action button is held or the sinker would pass the full line length, it is held
	        // on a sphere of radius currentLength around the rod tip. Otherwise line pays out to
	        // match its new distance, and the rod's reel-out speed is reported.
	        if(UsePlumb) // sinker
	        {
	            // gravity
                Vector3 oldHookPodPos;
                Vector3 hookPodPos;
                oldHookPodPos = hookPodPos = pose.position;
                float sink = PlumbSinkSpeed * Time.deltaTime;
                hookPodPos.y -= sink;

	            // find terrain under pose
                float groundHeight = terrain.transform.position.y + terrain.SampleHeight( hookPodPos ) + 0.1f;
                hookPodPos.y = Mathf.Max( hookPodPos.y, groundHeight );
                
                float newDistance;
                v = hookPodPos - rodNoosePos;
                newDistance = v.magnitude;
                
                Vector3 direction;
                direction = ( hookPodPos - rodNoosePos ).normalized;
                
                float speed;
                
                if( gameController.ActionButtonHeld() || newDistance >= this.length)
                {
                    newDistance = currentLength;
                    
                    hookPodPos = rodNoosePos + direction * newDistance;
                }
                else
                {           
                    // The speed is minus the length gained per second, plus 0.05, capped at 0. A
                    // gain of 0.1 over a 0.02 s frame gives -4.95, and a shrinking distance gives
                    // 0.
                    speed = Mathf.Min( 0, ( -( ( newDistance - currentLength ) / Time.deltaTime ) + 0.05f ) );
                    currentLength = newDistance;
                
                    gameController.rodController.reelOutSpeed = speed;
                }
                
                pose.position = hookPodPos;
                
                // While the sinker is at ground level and moving, a ground-hit effect spawns on
                // about one frame in five.
                if( hookPodPos.y <= groundHeight + 0.1f && hookPodPos != oldHookPodPos && Random.value < 0.2f ) {
                    GameObject.Instantiate( groundHitPrefab, hookPodPos, Quaternion.identity );
                }
                
                // tense line
        
                hookPodPos = Vector3.Lerp( hook.position, hookPodPos + 0.1f * direction + Vector3.up * 0.1f, Time.deltaTime * 5 );
                hookPodPos.y = Mathf.Max( hookPodPos.y, terrain.transform.position.y + terrain.SampleHeight( pose.position ) + 0.1f );

	            hook.position = hookPodPos;
	        }
	        else
	        {
	            // gravity
                Vector3 hookPodPos;
                hookPodPos = hook.position;
                float sink = PlumbSinkSpeed * Time.deltaTime;
                RaycastHit rcHit;
                int mask = ~LayerMask.GetMask("Water", "GUI");
                Vector3 groundBelow;
                if (Physics.SphereCast(hookPodPos, 0.1f, Vector3.down, out rcHit, sink, mask))
                {
                }
                else
                {
                    hookPodPos.y -= sink;
                    // find terrain under hook
                    groundBelow = terrain.transform.position;
                    hookPodPos.y = Mathf.Max(hookPodPos.y, groundBelow.y + terrain.SampleHeight(hookPodPos) + 0.1f);
                }
	            
	            // keep hook at least so close to pose or the line extended
                float rodToPoseDistance;
                v = hookPodPos - pose.position;
                Vector3 rodToPose = pose.position - rodNoosePos;
                rodToPoseDistance = rodToPose.magnitude;
                float newDistance = v.magnitude;
                float rodToPoseToHookDistance = rodToPoseDistance + newDistance;
                // If the button is held, or the hook strays past PoseDistance from the float, or
                // the path rod → float → hook exceeds the full length, the hook is pulled back
                // toward the float and no line pays out. With currentLength 10, a rod-to-float
                // distance of 7 and PoseDistance 5, the hook ends 3 from the float.
                if(gameController.ActionButtonHeld() || newDistance >= this.PoseDistance || rodToPoseToHookDistance >= this.length)
                {
                    
                    hookPodPos = pose.position + v.normalized * Mathf.Min(PoseDistance, Mathf.Max(0, currentLength - rodToPoseDistance));
 
                    gameController.rodController.reelOutSpeed = 0f;

                    // When the hook is within 0.1 of the float, the float is put on y = 0 at
                    // horizontal distance sqrt(currentLength² - rodHeight²) from the rod, toward
                    // its old position. currentLength 5 and rod height 3 give 4. If the line is
                    // shorter than the rod height, the root is NaN, the test fails, and the float
                    // lands straight below the rod tip.
                    if(newDistance < 0.1f)
                    {
                        v = (pose.position - rodNooses[0].position);
                        hookPodPos = rodNooses[0].position; 
                        hookPodPos.y = v.y = 0f;
                        v.Normalize();
                        float rodHeight = rodNooses[0].position.y;
                        newLength = Mathf.Sqrt(currentLength*currentLength - rodHeight*rodHeight);
                        if(newLength>Mathf.Epsilon)
                            hookPodPos+= newLength*v;
                        pose.position = hookPodPos;
                    }
                }
                else
                {
                    // Same reel-out speed rule as the sinker case, applied to the two-segment path
                    // length.
                    float speed = Mathf.Min(0, (-((rodToPoseToHookDistance - currentLength)/ Time.deltaTime) + 0.05f));
                    currentLength = rodToPoseToHookDistance;
                
                    gameController.rodController.reelOutSpeed = speed;
                }

                hook.position = hookPodPos;
 	        }
	        
	        DrawLineToPose();
	    } 
	    else
	    {
	        // Verlet path, used here by Idle, FakeCast and Snapped. Each sub-step integrates every
	        // node, corrects its link, then applies the spool, anchor and cast rules in index
	        // order.
	        for( int iterations = 0; iterations < simIterations; iterations++ )
	        {
	        float stepDelta = Time.deltaTime / simIterations;

	        float pos = spoolPosition; // reset pos before this iteration

	        for ( int i = 0; i < numNodes; i++ )
	        {   
	            Node node = nodes[ i ];
		        // Calculate the velocity at the node using quasi-Euler integration.
		        // F = ma, therefore a = F / m.
		        Vector3 currentPos = node.pos;
		        
		        Vector3 accel = node.accel + ( currentPos.y > 0 ? gravityAir : gravityWater );
		        
		        float dampen;
		        
		        if( state == State.PullOut )
		        {
		            dampen = dampenAir;
		        }
		        else if( currentPos.y <= 0 )
		        {
		            dampen = dampenWater;
		        }
		        else
		        {
		            dampen = dampenAir;
		        }
		        
		        // Verlet step: the new position is the old one plus the damped previous
		        // displacement plus the acceleration scaled by the sub-step time.
		        node.pos = node.pos + ( node.pos - node.lastPos ) * dampen + accel * stepDelta;
                node.lastPos = currentPos;
                
                node.accel = Vector3.zero;
		        
		        if( node.attachTo != null ) // if it's attached, authoritatively adjust it
		        {
					// for rigid lines
			        Node other = node.attachTo;
			        // The link is fixed by scaling both endpoints about their mass-weighted
			        // centroid by rigid / current distance. With rigid 1 and current 2, both move
			        // halfway toward the centroid, so their separation becomes 1 while the
			        // centroid stays put. Node 0's mass of 1000000 keeps the centroid almost on
			        // it, so the anchor barely moves. The 0.001 keeps the division finite when two
			        // nodes coincide.
			        float sqrRigidDistance = node.distance * node.distance;
			        Vector3 delta = node.pos - other.pos;
			        float sqrPreviousDistance = delta.sqrMagnitude;
			        float factorNewDistance = Mathf.Sqrt( sqrRigidDistance / ( sqrPreviousDistance + 0.001f ) ); // avoid divide by zero
			        float factorTotal = 1 - factorNewDistance;
			        float recipTotalMass = 1f / ( node.mass + other.mass );
		
					Vector3 centroid = ( node.mass * node.pos + other.mass * other.pos ) * recipTotalMass;
					node.pos = centroid * factorTotal + factorNewDistance * node.pos;
					other.pos = centroid * factorTotal + factorNewDistance * other.pos;
		        }

		        Vector3 localPoint = rodNooses[0].forward;
		        localPoint.y = 0;
		        localPoint.Normalize();
		        Quaternion rotation = Quaternion.LookRotation( localPoint );
		        Quaternion toLineRotation;
		        Vector3 eulers = rotation.eulerAngles;
	            toLineRotation = Quaternion.AngleAxis( -eulers.y, Vector3.up );
	            
	            Vector3 local = rodNooses[0].InverseTransformPoint( node.pos );
	            // During the cast, nodes still behind the noose are flattened onto the rod axis at
	            // their current depth and counted as spooled.
	            if( state == State.FakeCast && local.z < 0 )
	            {
	                node.onSpool = true;
                    local.x = 0;
                    local.y = 0;
                    node.pos = node.lastPos = rodNooses[0].TransformPoint( local );
                }
                else if( ( state == State.FreeReelIn || state == State.HookedReelIn || state == State.PullOut || state == State.Snapped ) && pos < 0 )
	            {
	                node.onSpool = true;
                    local.x = 0;
                    local.y = 0;
                    local.z = pos;
                    
                    node.pos = node.lastPos = rodNooses[0].TransformPoint( local );
                }
                else
                {
                    node.onSpool = false;

			        // Pins the first node to the rod tip every sub-step.
			        if(i == 0)
			            nodes[0].pos = rodNooses[0].position;
                }
                
		        // The float's node is driven along the cast arc. th = 1 - (2t - 1)² is 0 at both
		        // ends and 1 midway; at t = 0.25 it is 0.75 of castHeight.
		        if( state == State.FakeCast && i == posePosition )
		        {
	                float t = stateTimer / stateDuration;
	                float th = 1 - Mathf.Pow(-1 + t * 2, 2);
	                
	                node.pos = node.lastPos = Vector3.Lerp( castStartPosition, castEndPosition, t ) + Vector3.up * th * castHeight;
		        }

		        if( state == State.HookedReelIn ) // if when reeling we don't do this the line can suddenly jump
		        {
		            nodes[ hookPosition ].pos = hook.position;
		        }
		        
		        if( state == State.FreeReelIn || state == State.HookedReelIn )
		        {
				    // Floating nodes below the surface recover 10% of their depth each sub-step.
				    if( node.pos.y < 0 )
				    {
					    if( node.floating )
					    {
					        node.pos.y *= 0.9f;
					    }
				    }
				}
				
				pos += stepSize;
	        }
	        }
	        
	        UpdateLineRenderer();
    
		    // After all sub-steps the hook and float transforms follow their nodes.
		    if( hook )
		        hook.position = nodes[ hookPosition ].pos;
		
		    if( pose )
		    {
		        pose.position = nodes[ posePosition ].pos;
		    }
		}
    }
    
    /// <summary>
    /// Builds a short idle line hanging straight down from the rod tip. Its node count is the whole
    /// number of half-steps in MIN_LENGTH, and localStepSize2 spaces them evenly. Renderers are
    /// enabled even when there are no rodNooses and the method returns early. It ends in Idle with
    /// simulation on.
    /// </summary>
    public void SetupLineForIdle()
    {          

		EnableRenderers(true);
	
	    if(rodNooses == null || rodNooses.Length == 0)
	        return;
	        
	    float localLength = MIN_LENGTH - POSE_LENGTH;
	    float localStepSize = stepSize / 2;
	    	
	    numNodes = (int)(localLength / localStepSize);
	    
	    float localStepSize2 = localLength / ( numNodes );
	    
	    //---setup line
	    nodes = new Node[ numNodes ];
        lineRenderer.SetVertexCount( numNodes );
	    
	    Vector3 start = rodNooses[0].position;
	    
	    for( int i = 0; i < numNodes; i++ )
        {
	        nodes[ i ] = new Node();
            nodes[ i ].lastPos = nodes[ i ].pos = start + Vector3.down * localStepSize2 * i;            
            nodes[ i ].accel = Vector3.zero;
            nodes[ i ].mass = NODE_MASS;
            if( i > 0 )
            {
                nodes[ i ].attachTo = nodes[ i - 1 ];
                nodes[ i ].distance = localStepSize2;
            }
        }
        nodes[ 0 ].mass = 1000000;
        
        // setup poseNodePositions
        posePosition = numNodes * 3 / 10;
        hookPosition = numNodes - 1;

        if( pose != null )
            nodes[ posePosition ].mass = 1;
        nodes[ hookPosition ].mass = 1;
            
        state = State.Idle;
        simulate = true;
    }   
    /// <summary>
    /// Hides both renderers and empties the line, and LateUpdate skips all work until a setup call.
    /// </summary>
    public void SetStateUndefined()
    {
        EnableRenderers(false, false);
        state = State.Undefined;
        lineRenderer.SetVertexCount(0);
    }

    /// <summary>
    /// Builds the cast line from the full length with one node per stepSize, truncated, so 20 / 1
    /// gives 20 nodes, with the float at 16 and the hook at 19. Nodes start in a horizontal row
    /// behind the rod tip, with the last node at the tip and all marked as spooled. The float's
    /// index needs at least four nodes. The float node floats on water only when no sinker is used.
    /// </summary>
    public void SetupLineForCast()
    {
        Vector3 normal = rodNooses[0].forward;
        normal.y = 0;
        normal.Normalize();

	    numNodes = ( int ) ( length / stepSize );
	    
	    nodes = new Node[ numNodes ];
	    lineRenderer.SetVertexCount( numNodes ); 
	    
	    Vector3 start = rodNooses[0].position;
	    
	    for( int i = 0; i < numNodes; i++ )
        {
            nodes[ i ] = new Node();
            nodes[ i ].lastPos = nodes[ i ].pos = start - normal * ( ( numNodes - 1 - i ) * stepSize );
            nodes[ i ].accel = Vector3.zero;
            nodes[ i ].mass = NODE_MASS;
            nodes[ i ].onSpool = true;
            if( i > 0 )
            {
                nodes[ i ].attachTo = nodes[ i - 1 ];
                nodes[ i ].distance = stepSize;
            }
        }
	    
    	posePosition = numNodes - 4;
    	hookPosition = numNodes - 1;
    	
        nodes[ 0 ].mass = 1000000;
        
        nodes[ hookPosition ].mass = HOOK_MASS;
        
        if( pose != null )
        {
            nodes[ posePosition ].mass = POSE_MASS;
	        nodes[ posePosition ].floating = !UsePlumb;
        }
    }
    
    /// <summary>
    /// Raising the hook node's mass to 100 makes link corrections pull the line toward the hook
    /// rather than the hook toward the line.
    /// </summary>
    public void SetHooked()
    {
        state = State.HookedReelIn;
        nodes[ hookPosition ].mass = 100;
    }

    /// <summary>
    /// Runs the simulation, then points the float and hook along the segment leading into them,
    /// tilting them 70° and 90°. A zero-length segment falls back to world forward. The hook is
    /// left alone in HookedReelIn and PullOut, where it is placed elsewhere. Both indices must be
    /// at least 1.
    /// </summary>
    void MyFixedUpdate()
	{
		if(state!=State.Undefined)
		{
	        if( simulate )
	        {
	            SimulatePhysics();
	        }
	        
	        if( pose != null )
	        {
	            Vector3 localForward = nodes[ posePosition ].pos - nodes[ posePosition - 1 ].pos;
	            if(localForward.sqrMagnitude<Mathf.Epsilon)
	                localForward=Vector3.forward;
	            pose.rotation = Quaternion.LookRotation( localForward, Vector3.forward ) * Quaternion.AngleAxis( -70, Vector3.right );
	        }
	        
	        if( hook != null && state != State.HookedReelIn && state != State.PullOut  )
	        {
	            Vector3 localForward = nodes[ hookPosition ].pos - nodes[ hookPosition - 1 ].pos;
	            if(localForward.sqrMagnitude<Mathf.Epsilon)
	                localForward=Vector3.forward;
	          
	            SetHookRotation( Quaternion.LookRotation( localForward, Vector3.forward ) * Quaternion.AngleAxis( -90, Vector3.right ) );
	        }
        }
	}
	
	/// <summary>
	/// Only the reel states take in line. The floor -stepSize * posePosition puts the float's node
	/// exactly at the rod tip, so with stepSize 1 and float index 16 it cannot go below -16.
	/// </summary>
	public void ReelIn( float delta )
	{
	    if( state == State.FreeReelIn || state == State.HookedReelIn || state == State.PullOut )
	    {
	        spoolPosition = Mathf.Max( spoolPosition - delta, -stepSize * posePosition );
	        spoolPositionDelta = delta;
	    }
	}
	
	public bool IsReeledIn()
	{
	    // True once the float's node is within 2 units of the rod tip along the line. With
	    // stepSize 1 and float index 16, that is any spoolPosition below -14.
	    return ( state == State.FreeReelIn || state == State.HookedReelIn ) && spoolPosition + stepSize * posePosition < 2.0f;
	}
	
	public bool IsFullyReeledIn()
	{
		// True at the ReelIn floor, where the float's node has reached the rod tip.
		return spoolPosition <= -stepSize * posePosition;
	}
	
	/// <summary>
	/// Per-frame driver. It does nothing while paused, undefined, or without a rod controller.
	/// Otherwise it advances physics and the state timer, and ends a fake cast when the timer is
	/// full.
	/// </summary>
	void LateUpdate()
	{
		if(GameController.GetInstance().paused)
			return;
		if(state == State.Undefined || GameController.GetInstance().rodController == null )
		{
			return;
		}
	    MyFixedUpdate();
	    
	    stateTimer += Time.deltaTime;
	    
	    // With a duration of 0 the timer is not clamped. The test below is then always true, but
	    // only FakeCast acts on it.
	    if( stateDuration > 0 )
	    {
	        stateTimer = Mathf.Min( stateDuration, stateTimer );
	    }
	    
	    if( stateTimer >= stateDuration )
	    {
	        if( state == State.FakeCast )
	        {
	            if( pose != null )
				{		            
					GameController.GetInstance().MakeSplashAt( pose.position, false );
				}

	            // Pays out just the distance from the rod to the cast target. length 20 and
	            // distance 12 give -8, so currentLength is 12.
	            spoolPosition = -length + GameController.GetInstance().GetDistanceToRod( castEndPosition );
	            state = State.FreeReelIn;
	            
	            hook.position = pose.position + Vector3.down * 0.1f;
	            
	            if( castCompleteCallback != null )
	                castCompleteCallback.Invoke();
	        }
	    }
	}

    /// <summary>
    /// Starts a fake cast toward target. Its duration is sqrt(distance) * 0.6, so a 25-unit cast
    /// lasts 3 s, with a peak near 3.1. The callback fires from LateUpdate once the cast lands.
    /// </summary>
    public void CastToPoint( Vector3 target, CastCompleteCallback cb )
    {
        castCompleteCallback = cb;
        
        state = State.FakeCast;
        
        float distance = ( target - rodNooses[0].position ).magnitude;
        
        stateDuration = Mathf.Sqrt( distance ) * 0.6f; // cast duration

        
        stateTimer = 0;
        castStartPosition = rodNooses[0].position;
        castEndPosition = target;
        
        SetupLineForCast();
        simulate = true;
        
        castHeight = distance / 8f * UnityEngine.Random.Range( 0.9f, 1.1f );
    }

    /// <summary>
    /// The ease toward the point below the rod starts from the hook's current position.
    /// </summary>
    public void PullOut()
    {
        state = State.PullOut;        
        PullOutPosition = hook.position;
    }
    
    public void EnableRenderers( bool main, bool stub = true )
    {
        GetComponent<Renderer>().enabled = main;
        lineStub.GetComponent<Renderer>().enabled = stub;
    }
    
    /// <summary>
    /// Finds the first deployed node and cuts the links of the node two past it and the one after
    /// that. This isolates that node and frees the rest of the chain from the rod, and both cut
    /// nodes turn invisible. If the line is too short, nothing is cut, but the state still becomes
    /// Snapped.
    /// </summary>
    public void BreakLine()
    {
        int i = 0;
        
        while(i<nodes.Length && nodes[i].onSpool)
        {
            ++i;
        }
        
        i += 2;
        
        if( i < nodes.Length )
        {
            nodes[ i ].attachTo = null;
            
            if( i < nodes.Length - 1 )
                nodes[ i + 1 ].attachTo = null;
        }
        
        state = State.Snapped;
    }
    
    /// <summary>
    /// Editor gizmos: magenta for spooled nodes, cyan for deployed ones.
    /// </summary>
    void OnDrawGizmos()
    {
        for( int i = 0; i < numNodes; i++ )
        {
            Gizmos.color = nodes[ i ].onSpool ? Color.magenta : Color.cyan;
            Gizmos.DrawWireSphere( nodes[ i ].pos, 0.03f );
        }
    }
}
