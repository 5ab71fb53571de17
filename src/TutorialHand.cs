using UnityEngine;

/// <summary>
/// This class controls the tutorial hand drawn on screen.
/// 
/// It provides support for:
/// - Tap and release aniamtion
/// - Tap and hold animation
/// - four directional swipe animation
/// - following a locked transform
/// </summary>
public class TutorialHand : MonoBehaviour 
{
	///////////////////////////////////////////////////////////////
	// constants //////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////
	private const float TIME_FINGER_UP = 0.3f;
	private const float TIME_FINGER_DOWN = 0.3f;
	private const float TIME_SWIPE = 1.0f;
	private const float SWIPE_AMP = 50;
	
	
	
	
	///////////////////////////////////////////////////////////////
	// Inspector properties ///////////////////////////////////////
	///////////////////////////////////////////////////////////////

	/// <summary>
	/// Open hand
	/// </summary>
	[SerializeField] private UISprite handUp;
	
	/// <summary>
	/// Closed hand
	/// </summary>
	[SerializeField] private UISprite handDown;
	
	/// <summary>
	/// Tap animation
	/// </summary>
	[SerializeField] private UISprite tapCircle;
	
	/// <summary>
	/// The main camera of the scene
	/// </summary>
	[SerializeField] private Camera uiCam;
	
	///////////////////////////////////////////////////////////////
	// Enums //////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////
	
	/// <summary>
	/// Animation types
	/// </summary>
	public enum State
	{
		/// <summary>
		/// Tap and release tap
		/// </summary>
		TAP,
		
		/// <summary>
		/// Tap and hold state
		/// </summary>
		TAP_HOLD,
		
		/// <summary>
		/// Swipe horizontal, left then right
		/// </summary>
		SWIPE_HORIZONTAL,
		
		/// <summary>
		/// Swipe vertical, up then down
		/// </summary>
		SWIPE_VERTICAL,
		
		/// <summary>
		/// Four point star swipe
		/// </summary>
		SWIPE_ALL
	};
	
	///////////////////////////////////////////////////////////////
	// Private properties /////////////////////////////////////////
	///////////////////////////////////////////////////////////////
	private UIWidget widget;
	private Transform cachedTransform;
	
	private float animTimer = 0;
	
	private State currentState;
	
	private Transform lockTransform;
	private Vector3 posDiff;
	private Vector3 currentPos;
	
	
	
	
	
	///////////////////////////////////////////////////////////////
	// Monobehaviour functions ////////////////////////////////////
	///////////////////////////////////////////////////////////////
	void Awake()
	{
		// Show and Hide need a UIWidget on this object.
		widget = GetComponent<UIWidget>();
	}
	
	
	
	
	
	///////////////////////////////////////////////////////////////
	// public functions ///////////////////////////////////////////
	///////////////////////////////////////////////////////////////
	
	/// <summary>
	/// Display the tutorial hand
	/// </summary>
	/// <param name='state'>
	/// Animation state
	/// </param>
	/// <param name='pos'>
	/// A vector of where to show the tutorial hand
	/// </param>
	/// <param name='angle'>
	/// A angle (degrees) of which to show the tutorial hand
	/// </param>
	public void Show(State state, Vector3 pos, float angle)
	{
		widget.alpha = 1;
		
		transform.position = pos;
		transform.localEulerAngles = new Vector3(0, 0, angle);
		handUp.alpha = 0;
		handDown.alpha = 0;
		tapCircle.alpha = 0;
		animTimer = 0;
		currentState = state;
		
		lockTransform = null;
		
		// The swipe centre starts at the shown position, in local space; SetLocalPos can move it.
		currentPos = transform.localPosition;
	}
	
	/// <summary>
	/// Hides the tutorial hand
	/// </summary>
	public void Hide()
	{
		// Only the alpha changes; Update keeps advancing the timer and following the target.
		widget.alpha = 0;
	}
	
	/// <summary>
	/// Sets the local position the swipe animation is centred on
	/// </summary>
	/// <param name='pos'>
	/// A vector of where to place the hand
	/// </param>
	public void SetLocalPos(Vector3 pos)
	{
		currentPos = pos;
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start(){
		cachedTransform = transform;
	}
	
	/// <summary>
	/// Called on every frame
	/// </summary>
	void Update()
	{
		animTimer += Time.deltaTime;
		
		// Tap and release aniamtion
		if(currentState == State.TAP)
		{
			// Position in a 0.6 s cycle: open hand for the first 0.3 s, closed hand for the rest.
			float t = Mathf.Repeat(animTimer, TIME_FINGER_UP + TIME_FINGER_DOWN);
				
			handUp.alpha = (t < TIME_FINGER_UP) ? 1 : 0;
			handDown.alpha = (t >= TIME_FINGER_UP) ? 1 : 0;
		
			// Fades from 1 at the press to 0 at the end of the cycle, e.g. 0.5 at t = 0.45.
			tapCircle.alpha = handDown.alpha * ((t >= TIME_FINGER_UP) ? (1 - (t - TIME_FINGER_UP) / TIME_FINGER_UP) : 0);
			// Grows from 0.8 at the press to 1.3 at the end of the cycle; values during the
			// open-hand phase are hidden by zero alpha.
			tapCircle.cachedTransform.localScale = Vector3.one * ((t - TIME_FINGER_UP) / TIME_FINGER_UP * 0.5f + 0.8f);
		}
		// Tap and hold animation
		else if(currentState == State.TAP_HOLD)
		{
			handUp.alpha = 0;
			handDown.alpha = 1;
			tapCircle.alpha = 1;
			// Pulses between 0.9 and 1.1 once per second.
			tapCircle.cachedTransform.localScale = Vector3.one * 
				(Mathf.Sin(animTimer * Mathf.PI * 2) * 0.1f + 1);
		}
		// Four directional swipe, or two for the horizontal and vertical swipes
		else if(currentState == State.SWIPE_ALL || currentState == State.SWIPE_HORIZONTAL || currentState == State.SWIPE_VERTICAL)
		{
			tapCircle.alpha = 0;
			// Picks one of four one-second slots, in the order left, right, up, down; index stays
			// within 0 to 3. The horizontal swipe cycles left and right, the vertical one up and down.
			int slots = (currentState == State.SWIPE_ALL) ? 4 : 2;
			int index = Mathf.FloorToInt(Mathf.Repeat(animTimer, slots*TIME_SWIPE) / TIME_SWIPE) + ((currentState == State.SWIPE_VERTICAL) ? 2 : 0);
			
			Vector3 swipeDir = Vector3.left;
			if(index == 1)
				swipeDir = Vector3.right;
			else if(index == 2)
				swipeDir = Vector3.up;
			else if(index == 3)
				swipeDir = Vector3.down;
			
			float t = Mathf.Repeat(Mathf.Repeat(animTimer, 4*TIME_SWIPE), TIME_SWIPE) / TIME_SWIPE;
			handDown.alpha = 1;
			handUp.alpha = 0;
			
			tapCircle.alpha = 1;
			tapCircle.cachedTransform.localScale = Vector3.one * 0.8f;
		
			// Adding index only flips the sign of the sine, so each swipe runs |sin(tπ)| out from
			// currentPos to SWIPE_AMP and back, e.g. t = 0.5 gives 50 units.
			cachedTransform.localPosition = currentPos + 
				swipeDir * Mathf.Abs(Mathf.Sin((index + t) * Mathf.PI)) * SWIPE_AMP;
		}
		
		// Update locked transform
		if(lockTransform != null)
		{
			// Runs after the animation, so a followed target overrides the swipe position.
			cachedTransform.position = lockTransform.position + posDiff;
		}
	}
	
	
	
	
	///////////////////////////////////////////////////////////////
	// helpers ////////////////////////////////////////////////////
	///////////////////////////////////////////////////////////////
	
	/// <summary>
	/// Makes the tutorial hand follow a transform, keeping its current offset
	/// </summary>
	/// <param name='_lt'>
	/// A specific transform to follow
	/// </param>
	public void SetLockTransform(Transform _lt)
	{
		lockTransform = _lt;
		// The offset is fixed at call time, and a null target throws here. Call this after Show,
		// which clears the target.
		posDiff = transform.position - lockTransform.position;
	}
}
