/*
 * Drives a map panel of type WORLD, LOCATION or SPOT that slides up into view and back down. Awake
 * places one MapNeedle at each NeedlePlaceholder child, keyed by the placeholder's locationId.
 * Update does nothing else until continent data exists; it then calls Refresh once to fill the
 * needles. After that, MoveIn raises a flag that Update turns into an eased slide up to
 * upperBorder over MOVE_TIME, optionally dropping the needles. MoveOut either snaps the panel to
 * lowerLimit or slides it back down. The ModalController is deactivated in every moving frame.
 * Hover and click callbacks from the needles select a needle or pass it to the listener while the
 * map is still.
 */
using UnityEngine;
using System.Collections.Generic;

public class Map : UIComponent {
	public enum Type {
		WORLD,
		LOCATION,
		SPOT
	}
	
	public Type type = Type.WORLD;
	
	public int locationId;
	
	private const float MOVE_TIME = 0.5f;
	public Transform lowerLimit;
	public Transform lowerBorder;
	public GameObject mapNeedle;
	public NeedleInfo info;

	[SerializeField] private string musicPath;

	[SerializeField] private UIWidget map;
	[SerializeField] private Spinner mapSpinner;

	/// <summary>
	/// Keys are placeholder locationIds. On LOCATION maps these keys are matched against spot ids.
	/// A duplicate id replaces the earlier dictionary entry, but the earlier needle object stays in
	/// the scene.
	/// </summary>
	private Dictionary<int, MapNeedle> needles;
	/// <summary>
	/// While false, Update only waits for data and skips all movement logic.
	/// </summary>
	private bool gotData = false;

	private OnChangeMap listener;
	private Vector3 targetPos;
	private float upperBorder;
	/// <summary>
	/// 1 means sliding in, -1 sliding out, 0 still.
	/// </summary>
	private int moveDir = 0;
	private float moveTime = 0;
	/// <summary>
	/// A pending slide-in request, picked up by the first Update after data has arrived.
	/// </summary>
	private bool doMoveIn = false;
	private bool isVisible = false;
	private ModalController mc;
	private MapNeedle lastNeedle = null;
	/// <summary>
	/// The off-screen rest position, taken from lowerLimit in Start. Both slides are measured from
	/// it.
	/// </summary>
	private Vector3 outPos;
	/// <summary>
	/// The position at the moment an animated MoveOut begins; the slide down starts from its
	/// height.
	/// </summary>
	private Vector3 maxPos;
	private bool hasPreloadStarted;
	private bool dropNeedlesImmediately;

	Spot[] currentSpots;

	void Awake()
	{
		mc = GetComponent<ModalController>();
		var mapNeedlePlaceholders = transform.GetComponentsInChildren<NeedlePlaceholder> ();
		needles = new Dictionary<int, MapNeedle>();

		foreach( var needlePlaceholder in mapNeedlePlaceholders ) {
			GameObject go = Instantiate( mapNeedle );
			MapNeedle needle = go.GetComponent<MapNeedle>();
			var scale = go.transform.localScale;
			// Changing parent keeps the world scale by altering localScale, so the prefab's
			// localScale is saved beforehand and restored afterwards.
			go.transform.parent = needlePlaceholder.transform.parent;
			go.transform.localScale = scale;
			needle.SetReference( map );
			go.transform.localPosition = needlePlaceholder.transform.localPosition;
			needle.mode = needlePlaceholder.mode;
			needle.locationId = needlePlaceholder.locationId;
			needle.paperSide = needlePlaceholder.paperSide;
			needles[needle.locationId] = needle;
			needles[needle.locationId].SetListener(new needleClicked(OnNeedleClicked), new needleHover(OnNeedleHover));
		}

		currentSpots = null;
	}

	// Use this for initialization
	void Start () {
		base.Start ();
		gotData = false;
		outPos = lowerLimit.position;
		// Starts hidden: the panel is snapped below the screen and its controller is deactivated.
		MoveOut( true );
		mc.Deactivate();
	}

	public void SetUpperBorder( float _upperBorder )
	{
		upperBorder = _upperBorder;
	}

	/// <summary>
	/// Clearing gotData makes the next Update call Refresh again with fresh data.
	/// </summary>
	public void Reset() {
		gotData = false;
		if( info != null ) { 
			info.ClearInfo();
			info.SetActive( false );
		}
		lastNeedle = null;
	}

	private void Refresh() {
		GetNeedles();
		InitData();
		isVisible = false;
		lastNeedle = null;
	}

	/// <summary>
	/// A forced call snaps to lowerLimit at once and marks the map hidden. Otherwise a slide down
	/// from the current position is started, and isVisible only becomes false when it finishes in
	/// Update.
	/// </summary>
	public void MoveOut( bool force = false ) {
		if( force ) {
			mc.Deactivate();
			transform.position = lowerLimit.position;
			moveDir = 0;
			ResetNeedles(false);
			isVisible = false;
		}
		else {
			mc.RefreshComponents();
			mc.Deactivate ();
			moveDir = -1;
			moveTime = MOVE_TIME;
			maxPos = transform.position;
		}
		// In both modes every needle loses its info and is made fully transparent.
		foreach( MapNeedle needle in needles.Values ) {
			needle.ClearInfo();
			needle.SetAlpha( 0 );
		}
		if( info != null ) { 
			info.ClearInfo();
			info.SetActive( false );
		}
		lastNeedle = null;
	}
	
	/// <summary>
	/// Non-world maps look up locationId in the first continent and load that location's map image
	/// behind a spinner. If no location matches, no image is requested. Music comes from the common
	/// sound bundle only when musicPath is set.
	/// </summary>
	public void MoveIn( bool dropNeedles ) {

		if( type != Type.WORLD ) {
			_interface = FishingClubInterface.GetInstance();
			for(int i = 0; i < _interface.continents[0].locations.Length; i++) {
				if(_interface.continents[0].locations[i].id == locationId) {
					mapSpinner.Show ();
					ImageProxy.GetImage (_interface.continents[0].locations[i].mobile_map_image_url, OnMapLoaded);
					break;
				}
			}
		}

		dropNeedlesImmediately = dropNeedles;
		doMoveIn = true;

		if(!string.IsNullOrEmpty(musicPath)) {
			StartCoroutine(MonoSingleton<AssetBundleController>.GetInstance().LoadAsset("commonsoundbundle/" + musicPath + ".wav", (Object obj) => {
				AudioController.GetInstance().PlayMusic((AudioClip)obj);
			}
			));
		}
	}

	/// <summary>
	/// The map widget is cast to UITexture here, so it must be one whenever an image is loaded.
	/// </summary>
	private void OnMapLoaded( Texture tex, string url ) {
		mapSpinner.Hide ();
		((UITexture)map).mainTexture = tex;
	}

	/// <summary>
	/// Cancels a pending or running slide but leaves the position and isVisible as they are.
	/// </summary>
	public void ResetMovement() {
		doMoveIn = false;
		moveDir = 0;
		moveTime = 0;
	}
	
	private void GetNeedles() {
		ResetNeedles(false);
	}
	
	/// <summary>
	/// Every needle is cleared and reset. Needles are only re-initialised when activate is true,
	/// which Refresh never passes.
	/// </summary>
	private void ResetNeedles(bool activate) {
		foreach( MapNeedle needle in needles.Values ) {
			needle.ClearInfo();
			needle.Reset(activate);
			if(activate) {
				needle.Init(false);
			}
		}
	}

	/// <summary>
	/// On WORLD maps, each location of each continent must have a needle with its id, because the
	/// dictionary indexer throws on a missing key. LOCATION maps only fill needles that exist for
	/// their spots and remember those spots for DropNeedles. SPOT maps set nothing.
	/// </summary>
	public void InitData() {
		if( type == Type.WORLD ) {
			foreach( Continent continent in _interface.continents ) {
				foreach( Location location in continent.locations ) {
					needles[location.id].SetLocation(location);
				}
			}
		}
		else if( type == Type.LOCATION ) {
			foreach( Continent continent in _interface.continents ) {
				foreach( Location location in continent.locations) {
					if(location.id == locationId ) {
						currentSpots = location.spots;
						foreach(Spot spot in location.spots) {
							if(needles.ContainsKey(spot.id)) {
								needles[spot.id].SetSpot(spot);
							}
						}
					}
				}
			}
		}
	}

	void Update() {
		// When the map is at rest and shown on screens wider than 600 pixels, it is pulled so that
		// lowerBorder meets lowerLimit, capped at upperBorder.
		if( moveDir == 0 && isVisible ) {
			Vector3 lowerBorderPos = lowerBorder.transform.position;
			//Hack: Snap the map lower limit to the diferences between the limit and the lowest viewable point of the map
			if (lowerBorderPos.y != lowerLimit.transform.position.y && moveDir == 0 && Screen.width> 600) {
				// For example, with lowerBorder at y -3 and lowerLimit at y -5, the difference is
				// 2 and the map moves down by 2. A negative difference raises it, but never above
				// upperBorder.
				transform.position = new Vector3(outPos.x, Mathf.Min(upperBorder, transform.position.y-(lowerBorder.transform.position.y-lowerLimit.transform.position.y)), 0);
			}
		}

		//Hack: Keep trying getData until it gets until it has it all
		if( !gotData ) {
			if(_interface.continents != null) {
				Refresh();
				gotData = true;
			}
			return;
		}

		if( doMoveIn ) {
			mc.Deactivate();
			moveDir = 1;
			moveTime = MOVE_TIME;

			if(dropNeedlesImmediately) { 
				int dropIndex = 0;
				foreach( MapNeedle needle in needles.Values ) {
					needle.Drop(dropIndex++);
				}
			}
			doMoveIn = false;
		}

		if( moveDir != 0 ) {
			mc.Deactivate();
			// moveTime is clamped at 0 so the last frame reaches exactly the end position and the
			// completion check below can fire.
			moveTime = Mathf.Max(0, moveTime-Time.deltaTime);
			if( moveDir == 1 ) {
				// Ease-out. With MOVE_TIME 0.5 and 0.25 seconds left, progress is 1 - 0.5² = 0.75.
				float progress = 1 - Mathf.Pow(moveTime/MOVE_TIME, 2);
				Vector3 start = outPos;
				// The target keeps outPos's x and z and takes upperBorder as its height.
				Vector3 target = start + new Vector3( 0, upperBorder - outPos.y, 0 );
				Vector3 current = Vector3.Lerp( start, target, progress );
				transform.position = current;
				Vector3 lowerBorderPos = lowerBorder.transform.position;
				//Hack: The position of the anchor will be moved so that lowerLimit and lowerBorder are overlapped
				if(lowerBorderPos.y > lowerLimit.transform.position.y) {
					current.y = current.y - (lowerBorder.transform.position.y-lowerLimit.transform.position.y);
					transform.position = current;
				}
			}
			else {
				// Ease-in back to outPos, starting from maxPos's height. With 0.25 of 0.5 seconds
				// left, progress is 0.5² = 0.25.
				float progress = Mathf.Pow(1-moveTime/MOVE_TIME, 2);
				transform.position = Vector3.Lerp( outPos + new Vector3( 0, maxPos.y-outPos.y, 0 ), outPos, progress );
			}

			if( moveTime == 0 ) {
				// The map only becomes visible after a slide in. A finished slide out marks it
				// hidden.
				isVisible = moveDir > 0;
				moveDir = 0;
			}
		}
	}

	/// <summary>
	/// Needles drop with increasing indices. On a visible LOCATION map where no spot can be
	/// entered, the needle with the lowest unlock level shows its tooltip. Because the search
	/// starts at 1000, a needle whose level is 1000 or higher is never picked.
	/// </summary>
	public void DropNeedles() {
		int dropIndex = 0;
		foreach( MapNeedle needle in needles.Values ) {
			needle.ClearInfo();
			needle.Drop(dropIndex++);
		}

		if( isVisible && type == Type.LOCATION && currentSpots != null ) {
			bool hasUnlockedSpots = false;
			foreach( Spot spot in currentSpots ) {
				hasUnlockedSpots = hasUnlockedSpots || spot.can_enter;
			}
			if(!hasUnlockedSpots) {
				int lowestUnlock = 1000;
				MapNeedle lowestNeedle = null;
				foreach(MapNeedle needle in needles.Values) {
					int level = needle.GetUnlockLevel();
					if(level < lowestUnlock) {
						lowestUnlock = level;
						lowestNeedle = needle;
					}
				}
				if(lowestNeedle != null) {
					lowestNeedle.ShowTooltip();
				}
			}
		}
	}

	/// <summary>
	/// Also true while a slide-in request waits for Update, so clicks are refused until the move
	/// has finished.
	/// </summary>
	public bool IsMoving() {
		return doMoveIn || moveTime != 0;
	}

	/// <summary>
	/// Clicks are ignored while sliding. The listener additionally needs IsMoving to be false,
	/// which also covers a pending slide-in.
	/// </summary>
	private void OnNeedleClicked( MapNeedle needle ) {
		if( moveDir == 0 ) {
			if(Tutorial.GetInstance().GetCurrentEvent() == TutorialEvent.TEvent.WELCOME_MAP) {
				Tutorial.GetInstance().HideEvent();
			}
			if( info != null ) {
				info.ClearInfo();
			}
			if( listener != null ) {
				if(!IsMoving()) {
					listener(needle);
				}
			}
		}
	}

	/// <summary>
	/// A second hover on the already selected needle enters it through ClickEnter. Hovering another
	/// needle deactivates the previous one and selects the new one. While moving, only the info is
	/// cleared.
	/// </summary>
	private void OnNeedleHover( MapNeedle needle ) {
		if( moveDir == 0 ) {	
			if( lastNeedle != null ) {
				if(lastNeedle == needle) {
					ClickEnter ();
					return;
				}
				else {	
					lastNeedle.SetActive( false, info );
				}
			}
			needle.SetActive( true, info );
			lastNeedle = needle;
		}
		else {
			info.ClearInfo();
		}
	}

	public void SetListener( OnChangeMap _listener ) {
		listener = _listener;
	}

	public void Activate() {
		mc.Activate();
	}

	/// <summary>
	/// Needs a selected needle, because lastNeedle is used without a null check.
	/// </summary>
	public void ClickEnter() {
		lastNeedle.OnDoubleClick ();
	}


}
