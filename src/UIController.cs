/*
 * Acts as the single persistent UI hub for the game. GetInstance finds or creates it, keeps it
 * across scene loads and runs Init once, which must happen before any stack or queue is touched.
 * SetState switches whole groups of scene objects for the login, menu, map, nautical map, game and
 * loading screens. Modal windows live on modalViewStack with the top at the end: ShowModal pushes
 * and layers them by z, and HideModal pops them and hands input back to the window below or to the
 * base ModalController on this object. Each Update drains game events into eventQueue and shows at
 * most one per frame, and only while no modal is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using TheFishingClub.Analytics;

public class UIController : MonoBehaviour
{
	/// <summary>
	/// Lowest z base for any id in TOP_WINDOWS; ShowModal raises such a window to this value when
	/// its computed base is lower.
	/// </summary>
	private const int TOP_Z = 650;

	public int MIN_WIDTH;
	public int MIN_HEIGHT;

	/// <summary>
	/// Each group is active only in the matching UILauncher state, and SetState toggles it. The
	/// four groups other than loadingComponents keep their previous activation while the state is
	/// NAUTIC_MAP.
	/// </summary>
	public GameObject[] mapComponents;
	public GameObject[] gameComponents;
	public GameObject[] loginComponents;
	public GameObject[] menuComponents;
	public GameObject[] loadingComponents;

	/// <summary>
	/// nauticMapRemove is active in every state except NAUTIC_MAP, and nauticMapAdd only in
	/// NAUTIC_MAP.
	/// </summary>
	public GameObject[] nauticMapRemove;
	public GameObject[] nauticMapAdd;

	public KotSInfo nauticalKotsInfo;

	/// <summary>
	/// Init indexes these prefabs by GameObject name into dDialogPrefabs, so an id passed to
	/// ShowModal must equal one of these names. With duplicate names the last entry wins.
	/// </summary>
	public GameObject[] modalComponents;

	public SignController signController;
	public AlphaBlende alphaBlende;
	[SerializeField]
	private Transform[] nauticalMapArrows;
	
	/// <summary>
	/// ShowModal compares its id against both lists: ids in TOP_WINDOWS get a z base of at least
	/// TOP_Z, and ids in FULLSCREEN turn game rendering off while open.
	/// </summary>
	private string[] TOP_WINDOWS = { "MESSAGECENTER", "DAILY_PRIZE", "FISH_CAUGHT", "NEWS" };
	private string[] FULLSCREEN = { "ALBUM", "CLUB", "PROFILE", "DAILY_PRIZE", "FISHMARKET", "MESSAGECENTER", "QUESTS", "RANKING", "SETTINGS", "SHOP_INVENTORY", "SOCIAL" };

	/// <summary>
	/// Several methods set this flag, and Update clears it and calls SetHoverListeners, so the
	/// refresh runs at most once per frame however often it is requested.
	/// </summary>
	private bool needRegisterRefresh = true;

	/// <summary>
	/// Recomputed on every read through CheckMouseOver, so it reflects the modal stack and state at
	/// that moment.
	/// </summary>
	public bool isMouseOverUI
	{
		get 
		{
			return CheckMouseOver();
		}
	}

	public bool isViewActive
	{
		get
		{
			return _isViewActive;
		}
	}

	public Texture2D lastScreenCapture { get; set; }
	public String lastSharedDialogue { get; set; }

	/// <summary>
	/// Open modal GameObjects, with the top window last. An empty stack is what lets Update
	/// dispatch queued events and lets ResumeUI reactivate the base controller.
	/// </summary>
	private ArrayList modalViewStack;

	[SerializeField]
	private MainMenu mainMenu;

	/// <summary>
	/// GameEvents waiting to be shown. Update only looks at index 0, so an event that is not
	/// removed holds back everything behind it.
	/// </summary>
	private ArrayList eventQueue;

	/// <summary>
	/// Events held back while allowXPBarUpdate is false. They move to eventQueue in arrival order
	/// once it turns true again.
	/// </summary>
	private List<GameEvent> blockedEvents;

	private FishingClubInterface _interface;
	private bool _mouseOverUI;
	public Camera _camera;
	public bool allowXPBarUpdate { get; set; }

	public bool allowEvents;

	private bool _isViewActive;
	
	private ModalController baseModalController;
	private UILauncher.State currentState;
	
	/// <summary>
	/// Flat list of sign pairs: each successful SetSign appends a state and then its int parameter,
	/// so the current sign is the last two entries.
	/// </summary>
	private static ArrayList signStack = new ArrayList();

	private static UIController _instance = null;

	/// <summary>
	/// Z base first read for each modal id; later opens of the same id reuse it.
	/// </summary>
	private Dictionary<string, int> zCoords;

	/// <summary>
	/// Set only by ActivateView(false, true). While set, ResumeUI will not reactivate the base
	/// ModalController.
	/// </summary>
	private bool forceDisable;
	private Dictionary<string, GameObject> dDialogPrefabs;
	private bool isMessageBoxVisible;

	/// <summary>
	/// Set by HideAllModals and handled on the next Update, which empties the modal stack and
	/// switches to MAIN_MENU.
	/// </summary>
	private bool forceMenu;

	/// <summary>
	/// GameController state from the previous Update, used to react only when the state changes.
	/// </summary>
	private GameController.State lastState;

	//Rating
	public bool allowRating { get; set; }
	/// <summary>
	/// Only ever set to true in this class, so the rating prompt is requested at most once for this
	/// instance.
	/// </summary>
	private bool ratingVisible;

	/// <summary>
	/// Lazy accessor. It prefers a UIController already in the scene and otherwise instantiates the
	/// "UIController" resource prefab. DontDestroyOnLoad and Init run only on the call that fills
	/// _instance.
	/// </summary>
	public static UIController GetInstance()
	{
		if ( _instance == null )
		{
			UIController _gui = FindObjectOfType(typeof(UIController)) as UIController;
			if( _gui != null )
			{
				_instance = _gui;
			}
			else
			{
				GameObject go = (GameObject) Instantiate( Resources.Load( "UIController" ) );
				_instance = go.GetComponent<UIController>();
			}
			
			DontDestroyOnLoad( _instance.gameObject );
			_instance.Init();
		}
		return _instance;
	}

	/// <summary>
	/// Deferred request; the refresh happens in the next Update.
	/// </summary>
	public void RegisterNewComponents()
	{
		needRegisterRefresh = true;
	}
	
	private void SetHoverListeners()
	{
	}

	/// <summary>
	/// Subscribes through NGUI's UIEventListener so hovering obj updates _mouseOverUI. Calling it
	/// twice for the same object subscribes twice.
	/// </summary>
	public void AddGameObjectToHoverListeners( GameObject obj )
	{
		UIEventListener.Get(obj).onHover += OnHoverEvent;
	}
	
	private void OnHoverEvent( GameObject go, bool b )
	{
		_mouseOverUI = b;
	}
	
	/// <summary>
	/// Receives NGUI's hover notification for this object itself and records it the same way as
	/// OnHoverEvent.
	/// </summary>
	private void OnHover(bool b)
	{
		_mouseOverUI = b;
	}

	/// <summary>
	/// The CHAT prefab is switched on here because ShowModal uses that object directly instead of
	/// cloning it. allowEvents depends on a GameController existing at init time, and Update shows
	/// no queued events while it is false. OnError is registered as the interface's error listener.
	/// </summary>
	private void Init()
	{
		isMessageBoxVisible = false;
		allowRating = false;		
		modalViewStack = new ArrayList();
		if(modalComponents != null){
			dDialogPrefabs = new Dictionary<string, GameObject>();
			foreach(GameObject window in modalComponents){
				if(window != null){

					dDialogPrefabs[window.name] = window;
					if(window.name == "CHAT"){
						window.SetActive(true);	
					}
				}
			}
		}
		
		needRegisterRefresh = true;
		eventQueue = new ArrayList();
		blockedEvents = new List<GameEvent>();
		_interface = FishingClubInterface.GetInstance();
		_interface.errorListener = new delOnCommError( OnError );
		allowEvents = GameController.GetInstance() != null;
		
		zCoords = new Dictionary<string, int>();
		
		forceDisable = false;

		_isViewActive = true;
		allowXPBarUpdate = true;
	}

	public void ClearState()
	{
		SetState(UILauncher.State.NONE);
	}

	/// <summary>
	/// The LOADING check runs before currentState is overwritten at the end, so it tests the state
	/// being left. The load animation and progress bar are hidden on every call except the early
	/// return.
	/// </summary>
	public void SetState( UILauncher.State state, Location l = null )
	{
		if(currentState == UILauncher.State.LOADING)
		{
			TextNotification.GetInstance().ResetInstance();
		}
		// A player with zero XP asking for the main menu while no game runs is sent straight into
		// a game instead. The return skips all toggling, and currentState stays as it was.
		if(state == UILauncher.State.MAIN_MENU && _interface != null && _interface.player != null && mainMenu != null
		   && _interface.player.experience.xp == 0 && !mainMenu.isGameRunning){
			mainMenu.StartGame();
			return;
		}

		if(state == UILauncher.State.MAIN_MENU)
		{
			HideModal();
		}

		foreach(GameObject go in this.nauticMapRemove)
		{
			if(go!=null)
				go.SetActive(state!=UILauncher.State.NAUTIC_MAP);
		}

		foreach(GameObject go in this.nauticMapAdd)
		{
			if(go!=null)
				go.SetActive(state==UILauncher.State.NAUTIC_MAP);
		}

		// NAUTIC_MAP acts as an overlay: only the nautical lists and the KotS lock change, and the
		// map, game, menu and login groups keep their current activation.
		if(state!=UILauncher.State.NAUTIC_MAP)
		{
			foreach( GameObject go in mapComponents )
			{
				if(go!=null)
				{
					go.SetActive( state == UILauncher.State.MAP );
				}
			}
			
			foreach( GameObject go in gameComponents )
			{
				if(go!=null)
				{
					go.SetActive( state == UILauncher.State.GAME );
				}
			}
			
			foreach( GameObject go in menuComponents )
			{
				if(go!=null)
					go.SetActive( state == UILauncher.State.MAIN_MENU );
			}
			
			foreach( GameObject go in loginComponents )
			{
				if(go!=null)
					go.SetActive( state == UILauncher.State.LOGIN_MENU );
			}
			
			
			// Extra per-state setup after the groups are toggled. Entering MAP resets the unlock
			// counter and initialises the map table with the optional location l.
			if( state == UILauncher.State.GAME )
			{
				_mouseOverUI = false;
			}
			else if( state == UILauncher.State.MAP )
			{
				IngameMenu inGameMenu = IngameMenu.GetInstance();
				if(inGameMenu != null)
					inGameMenu.SetMapUnlockCount(0);

				MapTable map = MapTable.GetInstance();
				if(map != null)
					map.Init(l);
			}
			else if( state == UILauncher.State.LOGIN_MENU )
			{
				WelcomeController wc = WelcomeController.GetInstance();
				if(wc != null)
					wc.OnShow(new int[0]);
			}
			else if( state == UILauncher.State.NONE )
			{
				TextNotification n = TextNotification.GetInstance ();
				if(n != null)
					n.Clear ();
			}
		}
		else
		{
			ShowNauticalKotsLock();
		}
		LoadAnim loadAnim = LoadAnim.GetInstance ();
		if (loadAnim != null)
			loadAnim.Hide ();

		LoadProgress loadProgress = LoadProgress.GetInstance ();
		if (loadProgress != null) loadProgress.Hide ();

		foreach(GameObject go in loadingComponents)
		{
			if(go!=null)
				go.SetActive(state == UILauncher.State.LOADING);
		}
		
		// Stored last, so the LOADING check at the top of the next call sees the state being left.
		currentState = state;
	}

	public UILauncher.State GetState()
	{
		return currentState;
	}

	void Start()
	{
	}
	
	/// <summary>
	/// Linear scan of eventQueue only; events parked in blockedEvents are not found.
	/// </summary>
	public bool hasQueuedEvent( GameEvent.Type type )
	{
		return eventQueue.Cast<GameEvent>().Any(ev => ev.type == type);
	}

	/// <summary>
	/// True when any of the four event types that open a modal or notification is waiting in
	/// eventQueue.
	/// </summary>
	public bool CheckSCEvent()
	{
		if(hasQueuedEvent(GameEvent.Type.PLAYERLEVELUP) || hasQueuedEvent(GameEvent.Type.TROPHYRECEIVED) || hasQueuedEvent(GameEvent.Type.PLAYERQUESTCOMPLETED) || hasQueuedEvent(GameEvent.Type.HOURLYTOURNAMENTRESULT))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Steps run in a fixed order each frame: forced close to the menu, reaction to GameController
	/// state changes, hover refresh, XP bar gating, pulling new events, releasing blocked ones,
	/// then dispatching at most one event. allowRating is cleared last.
	/// </summary>
	void Update()
	{		
		// Pops every window from the top down. CHAT is closed through its ChatController instead
		// of being destroyed, and windows without a ModalController are only deactivated.
		if( forceMenu )
		{
			while( modalViewStack.Count > 0 )
			{
				GameObject modal = (GameObject)modalViewStack[modalViewStack.Count - 1];
				ModalController mc = modal.GetComponent<ModalController>();
				if( mc != null )
				{
					if(modal.name != "CHAT")
					{
						mc.Hide();
						Destroy(mc.gameObject);
					}
					else
					{
						modal.GetComponent<ChatController>().CloseChat();
					}
				}
				else
				{
					modal.SetActive(false);
				}
				modalViewStack.RemoveAt(modalViewStack.Count - 1);
			}
			
			forceMenu = false;
			SetState( UILauncher.State.MAIN_MENU );
			return;
		}
	
		// Entering EquipmentMissing, Targeting or BoatTargeting hands input back through ResumeUI.
		// Leaving Targeting for any other state deactivates the base controller and hides the load
		// animation.
		if (GameController.GetInstance () != null) {
			GameController.State state = GameController.GetInstance ().state;
			if (state != lastState) {
				if (state == GameController.State.EquipmentMissing || 
				    state == GameController.State.Targeting || 
				    state == GameController.State.BoatTargeting) {
					ResumeUI ();

				} else if (lastState == GameController.State.Targeting) {

					if (baseModalController == null) {
						baseModalController = GetComponent<ModalController> ();
					}
					baseModalController.Deactivate ();
					LoadAnim.GetInstance().Hide();
				}
			}
			lastState = state;
		}
		
		
		if( needRegisterRefresh )
		{
			needRegisterRefresh = false;
			SetHoverListeners();
		}	
		
		// XP bar updates stop during Casting and resume on Escape, ItemsBroke, NoCatch or
		// Targeting. Every other state keeps the previous value.
		if( GameController.GetInstance () != null && GameController.GetInstance ().state == GameController.State.Casting) {
			allowXPBarUpdate = false;
		} else if (GameController.GetInstance () != null) {
			if (GameController.GetInstance ().state == GameController.State.Escape || GameController.GetInstance ().state == GameController.State.ItemsBroke ||
				GameController.GetInstance ().state == GameController.State.NoCatch || GameController.GetInstance().state == GameController.State.Targeting) {
				allowXPBarUpdate = true;
			}
		}
		
		// Drains every event the interface has ready. KotS events bypass the block so
		// speed-fishing state stays current during a cast.
		while( _interface != null && _interface.eventsAvailable )
		{
			GameEvent _event = _interface.nextEvent;
			if (allowXPBarUpdate || 
			    _event.type == GameEvent.Type.KOTS_STATE ||
			    _event.type == GameEvent.Type.KOTS_CHALLENGE_STARTED ||
			    _event.type == GameEvent.Type.KOTS_CHALLENGE_REWARDS ||
			    _event.type == GameEvent.Type.KOTS_CHALLENGE_ENDED){
				eventQueue.Add(_event);
			} else {
				blockedEvents.Add( _event );
			}
		}

		// Releases held events in order behind anything already queued. For example, queue [K] and
		// blocked [A, B] become queue [K, A, B].
		if(allowXPBarUpdate && blockedEvents.Count > 0){
			while(blockedEvents.Count > 0){
				eventQueue.Add(blockedEvents[0]);
				blockedEvents.RemoveAt(0);
			}
		}

		// At most one event per frame, and only when no modal is open. Each event that opens a
		// window pushes onto the stack, so the next event waits until that window is closed.
		if( eventQueue != null && modalViewStack != null && eventQueue.Count > 0 && modalViewStack.Count == 0 && allowEvents )
		{
			GameEvent _event = (GameEvent)eventQueue[0];		
			bool removeEvent = true;
			
			switch( _event.type )
			{
			// Broken lines and rods get the GEAR_BROKEN window. An expired boat hire gets a ticket
			// message. Other non-gadget items get an auto-equip message only if an equipped item
			// has the same type, and the break stops after the first match. Other gadgets show
			// nothing.
			case GameEvent.Type.ITEMDESTROYED:
				if (_event.item.item_type.type == ItemType.Type.LINE || _event.item.item_type.type == ItemType.Type.ROD) {
					ShowModal("GEAR_BROKEN", null).SetData(_event);
				} else if (_event.item.item_type.type != ItemType.Type.GADGET || _event.item.item_type.gadget_type == ItemType.GadgetType.BOATHIRE) {
					if (_event.item.item_type.gadget_type == ItemType.GadgetType.BOATHIRE) {
						GetInstance ().ShowMessageBox (MessageBoxController.Type.INFORMATION, Localization.Get ("boatTicketExpired"), new int[]{0}, new MessageBoxController.ButtonType[]{MessageBoxController.ButtonType.GREEN}, new string[]{Localization.Get("ok_UC")}, null);
					} else {
						foreach (Item equipped_item in _interface.equipped_items) {
							if (equipped_item.item_type.type == _event.item.item_type.type) {
								GetInstance ().ShowMessageBox (MessageBoxController.Type.INFORMATION, Localization.Get ("autoEquip_" + _event.item.item_type.type.ToString().ToLower()), new int[]{0}, new MessageBoxController.ButtonType[]{MessageBoxController.ButtonType.GREEN}, new string[]{Localization.Get("ok_UC")}, null);
								break;
							}
						}
					}
				}
				break;
				
				
			// Both level-up events report an analytics progression step, such as "level_12" for
			// level 12, before opening their window.
			case GameEvent.Type.PLAYERLEVELUP:
				Analytics.ProgressionEvent (ProgressionStatus.Completed, "player_level", "level_" + _event.experience.level);
				ShowModal("LEVEL_UP", null).SetData(_event);
				break;
			case GameEvent.Type.CLUBLEVELUP:
				Analytics.ProgressionEvent (ProgressionStatus.Completed, "club_level", "level_" + _event.experience.level);
				ShowModal("CLUB_LEVEL_UP", null).SetData(_event);
				break;

			case GameEvent.Type.TROPHYRECEIVED:
				ShowModal("TROPHY", null).SetData(_event);
				break;
			// Consumed without showing anything.
			case GameEvent.Type.ITEMSPAWNED:
				break;
			case GameEvent.Type.WEEKLYTOURNAMENTRESET:
				TutorialController.GetInstance ().AddQueueEvent( TutorialEvent.TEvent.TOURNAMENT_RESET );
				break;
			case GameEvent.Type.ITEMREPAIRED:
				if(_event.item.item_type.type == ItemType.Type.LINE)
				{
					TutorialController.GetInstance().AddQueueEvent( TutorialEvent.TEvent.ITEM_REPAIRED_LINE);
				}
				else if(_event.item.item_type.type == ItemType.Type.ROD)
				{
					TutorialController.GetInstance().AddQueueEvent( TutorialEvent.TEvent.ITEM_REPAIRED_ROD);
				}
				break;
			case GameEvent.Type.ITEMUNEQUIPPED:
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.ITEM_UNEQUIPPED, new string[]{_event.item.item_type.name});
				break;
			// Quest events are shown only in the Targeting or EquipmentMissing state. Otherwise
			// they stay at the head of the queue, and because only index 0 is dispatched, every
			// later event waits until the player returns to one of those states.
			case GameEvent.Type.PLAYERQUESTCOMPLETED:
				// Shows the completed quest only while the player is fishing
				if(GameController.GetInstance() != null)
				{
					if(GameController.GetInstance().state == GameController.State.Targeting  || GameController.GetInstance().state == GameController.State.EquipmentMissing)
					{
						Analytics.ProgressionEvent (ProgressionStatus.Completed, "quest", "quest_" + _event.quest.quest_id);
						ShowModal ("QUESTS", new int[]{1}).SetData (_event.quest);
					}// else dont add event
					else
					{
						removeEvent = false;
					}
				}
				else
				{
					removeEvent = false;
				}
				break;
			case GameEvent.Type.PLAYERQUESTNEW:
				if(GameController.GetInstance() != null)
				{
					if(GameController.GetInstance().state == GameController.State.Targeting  || GameController.GetInstance().state == GameController.State.EquipmentMissing)
					{
						Analytics.ProgressionEvent (ProgressionStatus.Started, "quest", "quest_" + _event.quest.quest_id);
						ShowModal ("QUESTS", new int[]{2}).SetData (_event.quest);
					}// else dont add event
					else
					{
						removeEvent = false;
					}
				}
				else
				{
					removeEvent = false;
				}
				break;
				
			case GameEvent.Type.HOURLYTOURNAMENTSTART:
				SpeedFishingKotSController tourCtrl = SpeedFishingKotSController.GetInstance();
				if(tourCtrl != null){
					tourCtrl.Notify(_event);
				}
				break;
			case GameEvent.Type.HOURLYTOURNAMENTRESULT:
				break;
				
			// Deactivates the view first. The box's button id 555 sends OnMessageBoxClick back to
			// ActivateView(true). Only rewards[0] is read, so the event must carry at least one
			// reward. The quantity is formatted with N0 in the configured culture, so 12500 shows
			// with group separators such as "12,500".
			case GameEvent.Type.TRIALPAYCOMPLETE:
				ActivateView(false);
				Amount r = _event.rewards[0];
				TheFishingClub.Analytics.Analytics.ResourceEvent(TheFishingClub.Analytics.ResourceFlowType.Source, r.type == Amount.Type.HARDCURRENCY ? "GOLDFISH" : "CASH", r.quantity, "purchase_offerwall", string.Empty);
				ShowMessageBox(MessageBoxController.Type.INFORMATION, Localization.Get("trialpayReward_UC") + ":\n\n(" + (r.type == Amount.Type.HARDCURRENCY ? "gold" : "cash") + ") " + r.quantity.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo) + " " + Localization.Get(r.type == Amount.Type.HARDCURRENCY ? "goldfishes_UC" : "cash_UC"), new int[1]{555}, new MessageBoxController.ButtonType[1]{MessageBoxController.ButtonType.GREEN}, new string[1]{Localization.Get("claim_UC")}, base.gameObject, NGUIText.Alignment.Center);
				break;

			// The first-challenge tutorial is queued only when the player's club is involved and
			// the challenge is on the spot currently configured.
			case GameEvent.Type.KOTS_CHALLENGE_STARTED:
				if(_event.spotRanks.isClubInvolved(_interface.player.club) && MonoSingleton<ConfigController>.GetInstance().CurrentSpot != null && _event.spotRanks.spot_id == MonoSingleton<ConfigController>.GetInstance().CurrentSpot.id){
					TutorialController.GetInstance().AddQueueEvent( TutorialEvent.TEvent.FIRST_KOTS_CHALLENGE );
				}

				SpeedFishingKotSController sfCtrl = SpeedFishingKotSController.GetInstance();
				if(sfCtrl != null){
					sfCtrl.Notify(_event);
				}
				break;
			case GameEvent.Type.KOTS_STATE:
			case GameEvent.Type.KOTS_CHALLENGE_ENDED:
				SpeedFishingKotSController ctrl = SpeedFishingKotSController.GetInstance();
				if(ctrl != null){
					ctrl.Notify(_event);
				}
				break;
				
			case GameEvent.Type.KOTS_CHALLENGE_REWARDS:
				// The sound loads asynchronously in its own coroutine, so the window opens without
				// waiting for it.
				StartCoroutine(PlaySound("SoundBundleIngame/kots_win.wav"));

				//The player has received kots rewards for a recent speed fishing challenge
				ShowModal("KOTS_REWARD", new int[0]).SetData(_event);
				break;
			}
			
			// Events left in place are tried again on the next frame.
			if (removeEvent) { eventQueue.RemoveAt(0); }
		} 
		else if (eventQueue != null && modalViewStack != null && eventQueue.Count == 0 && modalViewStack.Count == 0 && _interface != null && _interface.lastCatch != null)
		{	// Fishingview with last catch
			// When nothing is queued or open and the last catch was rare or legendary, the rating
			// prompt is requested if UniRate agrees and allowRating is set.
			if (_interface.lastCatch.fish.fish_type.rarity.ToLower() == "rare" || _interface.lastCatch.fish.fish_type.rarity.ToLower() == "legendary")
			{
				if (UniRate.Instance.ShouldPromptForRating() && !ratingVisible && allowRating) {
					ratingVisible = true;
					UniRate.Instance.PromptIfNetworkAvailable();
				}
			}
		}

		// Any state other than Targeting clears allowRating, so it must be set again while
		// targeting before a prompt can appear.
		GameController gameCtrl = GameController.GetInstance ();
		if (gameCtrl == null || gameCtrl.state != GameController.State.Targeting) {
			allowRating = false;
		}
	}

	/// <summary>
	/// Loads the clip from the asset bundle and plays it in the load callback.
	/// </summary>
	IEnumerator PlaySound( string file )
	{
		yield return StartCoroutine(MonoSingleton<AssetBundleController>.GetInstance().LoadAsset(file, (UnityEngine.Object asset) => { AudioController.GetInstance().PlaySound((AudioClip)asset); }));	
	}
	
	/// <summary>
	/// Keeps the base ModalController on this object active only in the EquipmentMissing, Targeting
	/// and BoatTargeting states, and only when no modal is open and forceDisable is clear. In other
	/// states it is deactivated. Without a GameController or a base controller it does nothing.
	/// </summary>
	private void ResumeUI(){
		if(baseModalController == null){
			baseModalController = GetComponent<ModalController>();
		}
		GameController gameCtrl = GameController.GetInstance();
		if(gameCtrl != null && baseModalController != null){
			if(gameCtrl.state != GameController.State.EquipmentMissing && gameCtrl.state != GameController.State.Targeting && gameCtrl.state != GameController.State.BoatTargeting){
				if(baseModalController.isActive){
					baseModalController.Deactivate(false);
				}
			} else {
				if(modalViewStack.Count == 0 && !baseModalController.isActive && !forceDisable){
					baseModalController.Activate();
				}
			}
		}
	}
	
	/// <summary>
	/// Despite its name, this replaces the top window: it pops it with sign restoration, then opens
	/// id with param.
	/// </summary>
	public void HideModal( string id, int[] param )
	{
		HideModal();
		ShowModal( id, param );
	}

	public void HideModal( )
	{
		HideModal(true);
	}

	public void AddEvent( GameEvent ge )
	{
		eventQueue.Add( ge );
	}

	/// <summary>
	/// Deferred; Update performs the close on its next frame.
	/// </summary>
	public void HideAllModals()
	{
		forceMenu = true;
	}
	
	/// <summary>
	/// Game rendering is switched back on first, since a FULLSCREEN window may have turned it off.
	/// The top window's OnHide runs before it is destroyed, or deactivated when it has no
	/// ModalController. CHAT is popped but neither hidden nor destroyed.
	/// </summary>
	public void HideModal( bool restoreSign, bool ignoreSignHandling = false ){	
		GameController.GetInstance ().EnableGameRendering (true);
		GameObject modal = null;

		
		//Remove top window from stack
		if( modalViewStack.Count > 0 ){
			modal = (GameObject)modalViewStack[modalViewStack.Count - 1];
			
			IModalWindow modalWin = modal.GetComponent(typeof(IModalWindow)) as IModalWindow;
			modalWin.OnHide();
			
			// restoreSign true pops this window's sign pair and re-applies the one below. false
			// without ignoreSignHandling drops the pair without re-applying. ignoreSignHandling
			// with false leaves signStack untouched.
			if(modalWin.HasSign() && restoreSign != false)
			{
				RestoreLastSign();
			}
			else if(modalWin.HasSign() && !restoreSign && !ignoreSignHandling)
			{
				signStack.RemoveRange(signStack.Count-2, 2);
			}
			
			ModalController mc = modal.GetComponent<ModalController>();
			if( mc != null )
			{

				if(modal.name != "CHAT")
				{
					mc.Hide();
					Destroy(mc.gameObject);
				}
			}
			else
			{
				modal.SetActive(false);
			}
			
			modalViewStack.RemoveAt(modalViewStack.Count - 1);
		}
		
		// When the stack ends up empty, next stays this GameObject, so the final Activate targets
		// the base ModalController.
		GameObject next = this.gameObject;
		//maintain top window from stack
		if( modalViewStack.Count > 0 )
		{
			next = (GameObject)modalViewStack[modalViewStack.Count - 1];	

			alphaBlende.Show(next.transform);
			
			// An inactive window below is popped too, recursively. When it is the same GameObject
			// just popped, which CHAT can be because it is reused rather than cloned, the
			// recursive call skips sign handling.
			if( !next.activeSelf )
			{
				HideModal((next != modal),(next == modal));
				return;
			}
		}
		else
		{

			// With no window left, hover is cleared, the alpha layer is hidden, the map is
			// re-enabled when in MAP, and the view is reactivated, which also unpauses the game.
			_mouseOverUI = false;

			if(alphaBlende != null)
				alphaBlende.Hide();

			if(currentState == UILauncher.State.MAP){
				FindObjectOfType< MapTable > ().EnableEverything();
			}

			ActivateView( true );
		}
		
		((ModalController)next.GetComponent(typeof(ModalController))).Activate();

		
		//Resume fishing on last modal window
		if( GameController.GetInstance() != null && modalViewStack.Count == 0)
		{
			// Fishing resumes only after the last window closes.
			ResumeUI();
			GameController.GetInstance().paused = false;
		}
	}

	public void ActivateView( bool b ){
		ActivateView(b,false);
	}
	/// <summary>
	/// Switches the ModalController of the top window, or of this object when none is open. The map
	/// table follows only when no window is open in the MAP state. Deactivating pauses the game and
	/// activating unpauses it. forceDisable is reassigned on every call, so any activation clears
	/// it before ResumeUI runs.
	/// </summary>
	public void ActivateView( bool b, bool _forceDisable ){
		GameObject modal = this.gameObject;
		
		if( modalViewStack.Count > 0 )
		{
			modal = (GameObject)modalViewStack[modalViewStack.Count - 1];
		}
		
		if( b )
		{
			((ModalController)modal.GetComponent(typeof(ModalController))).Activate();
		}
		else
		{
			((ModalController)modal.GetComponent(typeof(ModalController))).Deactivate();
		}
		
		if( modalViewStack.Count == 0 && currentState == UILauncher.State.MAP )
		{
			MapTable map = (MapTable)FindObjectOfType(typeof(MapTable));
			if( map )
			{
				if(b)
				{
					map.EnableEverything();
				}
				else
				{
					map.DisableEverything();
				}
			}
		}
		
		forceDisable = _forceDisable == true && b == false;
		
		if( GameController.GetInstance() != null )
		{
			if(b)
			{
				ResumeUI();
			}
			GameController.GetInstance().paused = !b;
		}

		_isViewActive = b;
	}
	
	/// <summary>
	/// The window below is deactivated before the new one opens. CHAT is shown from its single
	/// instance, and any other id is cloned from dDialogPrefabs under this transform at the origin
	/// with unit scale. id must be a key of dDialogPrefabs. OnShow receives param before the z base
	/// is set.
	/// </summary>
	public IModalWindow ShowModal( string id, params int[] param )
	{
		IModalWindow win = null;
		
		ActivateView( false );

		GameObject window = null;
		if(id == "CHAT")
		{
			window = dDialogPrefabs["CHAT"];
		}
		else
		{
			window = Instantiate(dDialogPrefabs[id]);
		
			Transform tr = window.transform;
			tr.parent = this.transform;
			tr.localPosition = Vector3.zero;
			tr.localScale = Vector3.one;
		}

		IModalWindow modal = window.GetComponent(typeof(IModalWindow)) as IModalWindow;
		
		ModalController mc = window.GetComponent<ModalController>();
		if( mc != null )
		{
			mc.Show();
			mc.Activate();
		}
		ZOffset offset = window.GetComponent<ZOffset>();
		
		modal.OnShow( param );
		
		// The first base read for an id is cached and reused, even if the window's own ZOffset
		// changes later, as a reused CHAT object's can. Above another window the cached value is
		// replaced anyway: for example, a top window with max z 320 gives 325, and for NEWS that
		// is then raised to 650.
		int zBase = offset.GetZBase();
		if(zCoords.ContainsKey(id))
		{
			zBase = zCoords[id];
		}
		else
		{
			zCoords[id] = zBase;
		}
		if( modalViewStack.Count > 0 )
		{
			GameObject parent = (GameObject)modalViewStack[modalViewStack.Count - 1];
			int nextZ = parent.GetComponent<ZOffset>().GetZMax();
			zBase = nextZ + 5;
		}

		foreach( string key in TOP_WINDOWS )
		{
			if(key == id && zBase < TOP_Z)
			{
				zBase = TOP_Z;
			}		
		}

		offset.SetZBase(zBase);

		modalViewStack.Add( window );

		alphaBlende.Show(window.transform);
		
		win = window.GetComponent(typeof(IModalWindow)) as IModalWindow;

		if(TextNotification.GetInstance() != null)
		{
			TextNotification.GetInstance().FadeOut();
		}
		// Coroutines cannot start on an inactive object, so the open sound is skipped when this
		// object is inactive in the hierarchy.
		if( gameObject.activeInHierarchy )
		{
			StartCoroutine(MonoSingleton<AssetBundleController>.GetInstance().LoadAsset("CommonSoundBundle/open_dialogue.wav", (UnityEngine.Object asset) => { AudioController.GetInstance().PlaySound((AudioClip)asset); }));
		}
		for(int i = 0; i < FULLSCREEN.Length; i++){
			if(FULLSCREEN[i] == id){
				GameController.GetInstance ().EnableGameRendering(false);
			}
		}
		needRegisterRefresh = true;
		
		return win;
	}

	public void ShowAlphaBlende(Transform t)
	{
		alphaBlende.Show(t);
	}
	public void HideAlphaBlende()
	{
		alphaBlende.Hide();
		_mouseOverUI = false;
	}

	/// <summary>
	/// The state and its parameter are recorded only when the sign controller accepts the change.
	/// </summary>
	public void SetSign( ModalController mc, SignController.State state, int param = 0 )
	{
		if(signController.SetState( mc, state, param ))
		{
			signStack.Add( state );
			signStack.Add( param );
		}
	}
	
	public void ShowSign()
	{
		signController.Show();
	}
	
	public void HideSign()
	{	
		signController.Hide();
	}
	
	/// <summary>
	/// Drops the top pair and re-applies the new top one without a controller. For example, [A, 1,
	/// B, 2] becomes [A, 1], and A is shown with 1.
	/// </summary>
	private void RestoreLastSign()
	{
		if( signStack.Count > 0 )
		{
			signStack.RemoveRange(signStack.Count-2, 2);
			if( signStack.Count > 0 )
			{
				signController.SetState( null, (SignController.State)signStack[signStack.Count-2], (int)signStack[signStack.Count-1] );
			}
		}
	}
	
	/// <summary>
	/// An open modal or the MAP state counts as the pointer being over UI regardless of hover.
	/// Otherwise it uses recorded hover or any object NGUI reports as hovered.
	/// </summary>
	private bool CheckMouseOver()
	{	
		bool mouseOverUI = false;
		
		if( modalViewStack.Count > 0 || currentState == UILauncher.State.MAP)
		{
			mouseOverUI = true;
		}
		else 
		{
			mouseOverUI = _mouseOverUI || ( UICamera.hoveredObject != null );
		}

		return mouseOverUI;
	}

	//Message Box
	public void ShowMessageBox(MessageBoxController.Type type, string text, int[] btnIds, MessageBoxController.ButtonType[] buttonTypes, string[] buttonCaptions, GameObject _listener = null, NGUIText.Alignment ta = NGUIText.Alignment.Left){
		// Opens the MESSAGEBOX window with a single zero parameter and then fills it. The visible
		// flag is cleared only by HideMessageBox, not when the window is popped.
		MessageBoxController mc = (MessageBoxController)ShowModal("MESSAGEBOX", new int[1]);
		mc.Show(type, text, btnIds, buttonTypes, buttonCaptions, _listener, ta);
		isMessageBoxVisible = true;
	}
	
	/// <summary>
	/// Same as ShowMessageBox, but with a caller-supplied header and without type or alignment.
	/// </summary>
	public void ShowCustomMessageBox(string header, string text, int[] btnIds, MessageBoxController.ButtonType[] buttonTypes, string[] buttonCaptions, GameObject _listener){
		MessageBoxController mc = (MessageBoxController)ShowModal("MESSAGEBOX", new int[1]);
		mc.ShowCustom(header, text, btnIds, buttonTypes, buttonCaptions, _listener);
		isMessageBoxVisible = true;
	}

	public void HideMessageBox(){
		isMessageBoxVisible = false;
	}
	// END Message Box
	
	
	public Camera GetCamera()
	{
		return _camera;
	}

	public bool IsModalViewVisible()
	{
		return modalViewStack.Count > 0;
	}

	//Return current modal view
	public ModalController GetCurrentModalView()
	{
		// Returns null when no window is open.
		if (modalViewStack.Count > 0) {
			return ((GameObject)modalViewStack[modalViewStack.Count - 1]).GetComponent<ModalController>();
		}
		return null;
	}
	
	/// <summary>
	/// Button ids 555, 100 and 140 match boxes opened in this class for the trial reward, the
	/// restart after a fatal error and the outdated client. Any id without a branch does nothing.
	/// </summary>
	private void OnMessageBoxClick( int id )
	{
		if( id == 666 ){
			
		} else if (id == 100) {
			ResetToAuthentication();
		} else if (id == 123) {
			_interface.UpdateWalletAfterClaim();
		} else if (id == 124) {
			AudioController.GetInstance().RestoreMute();
		} else if (id == 555) {
			// Player should receive trialpay reward here
			ActivateView(true);
			_interface.GetPlayer((Player pl) => {});
			
		} else if (id == 140) {
			Application.Quit();
		}
	
	}

	/// <summary>
	/// Closes only the top window, clears the screen and deactivates the view, then reinitialises
	/// authentication. Its callback opens the login menu or the main menu depending on whether the
	/// player is authenticated.
	/// </summary>
	private void ResetToAuthentication() {
		if(IsModalViewVisible()){
			HideModal();
		}
		GetInstance().SetState(UILauncher.State.NONE);
		ActivateView(false);

		Authentication auth = MonoSingleton<Authentication>.GetInstance();
		auth.Initialize(() => {
			if(!FishingClubInterface.GetInstance().IsAuthenticated()){
				SetState(UILauncher.State.LOGIN_MENU);	
			}
			else
			{
				SetState( UILauncher.State.MAIN_MENU );
			}
		});
	}

	/// <summary>
	/// The message key is "error_" plus the error type. Club status changes append the from and to
	/// statuses, and CLUBFULL inserts max_members into the text. The default, INTERNAL,
	/// INVALIDAPITOKEN and INVALIDSIGNATURE types add a restart line and button 100, which leads to
	/// ResetToAuthentication. An outdated client gets only its own box with button 140, which
	/// quits. Receipt errors show nothing, and an empty localised text shows no box.
	/// </summary>
	public void OnError( GameError error )
	{
		string msg = Localization.Get("error_" + error.type);
		if(error.type == GameError.Type.INVALIDCLUBSTATUSCHANGE)
		{
			msg = Localization.Get("error_" + error.type + "_" + error.from_status + "_" + error.to_status);
		}
		else if(error.type == GameError.Type.CLUBFULL)
		{
			msg = String.Format(Localization.Get("error_" + error.type), error.max_members);
		}
		
		bool resetInstance = false;
		switch(error.type)
		{
		case default(GameError.Type):
		case GameError.Type.INTERNAL:
		case GameError.Type.INVALIDAPITOKEN:
		case GameError.Type.INVALIDSIGNATURE:
			resetInstance = true;
			break;
		case GameError.Type.UNSUPPORTEDCLIENTVERSION:
			ShowMessageBox(MessageBoxController.Type.ERROR, Localization.Get("clientOutdated"), new int[1]{140}, new MessageBoxController.ButtonType[1], new string[1]{Localization.Get("ok_UC")}, base.gameObject);
			break;
		case GameError.Type.RECEIPTSERVEROFFLINE:
		case GameError.Type.RECEIPTVERIFICATIONFAILED:
			return;
		}
		
		if(!string.IsNullOrEmpty(msg) && error.type != GameError.Type.UNSUPPORTEDCLIENTVERSION)
		{
			ShowMessageBox(MessageBoxController.Type.ERROR, msg + (!resetInstance ? string.Empty : "\n" + Localization.Get("error_restart")), new int[1]{ !resetInstance ? 0 : 100}, new MessageBoxController.ButtonType[1], new string[1]{Localization.Get("ok_UC")}, base.gameObject);
			
			// Club follow-ups run after the box opens and expect a ClubController in the scene.
			if(error.type == GameError.Type.CLUBNAMETAKEN){
				ClubController cc = FindObjectOfType(typeof(ClubController)) as ClubController;
				cc.ResetLoading();
			}
			else if(error.type == GameError.Type.SUCCESSORREQUIRED){
				(FindObjectOfType(typeof(ClubController)) as ClubController).PickSuccessor();
			}
		}
	}

	public void ResetMouseOverUI()
	{
		_mouseOverUI = false;
	}

	public void PauseAlphaLayer( bool b )
	{
		alphaBlende.isPaused = b;
	}

	public void CaptureSnapshot( GameObject goInvisible, IModalWindow win, Transform t )
	{
		// Captures asynchronously; OnScreenshotComplete receives the texture.
		StartCoroutine(CaptureWindow( goInvisible, win, t, OnScreenshotComplete ));
	}

	/// <summary>
	/// goInvisible is hidden and the end of the frame awaited so ReadPixels reads a finished frame
	/// without it. When a sign is showing, the union of both rectangles is captured: sign (10, 400,
	/// 200, 100) and window (50, 100, 300, 350) give x 10, y 100, width 340 and height 400.
	/// </summary>
	private IEnumerator CaptureWindow( GameObject goInvisible, IModalWindow win, Transform t, delSnapshotComplete listener )
	{
		goInvisible.SetActive(false);
		yield return new WaitForEndOfFrame();
		Rect rSign = new Rect(0,0,0,0);
		if(win.HasSign())
		{
			rSign = GetTransformScreenBounds(signController.GetCurrentSign().transform);
		}
		Rect rd = GetTransformScreenBounds(t);
		Rect r = new Rect(0,0,0,0);
		if(rSign.width > 0)
		{
			r = new Rect(Mathf.RoundToInt(Mathf.Min(rSign.x, rd.x)),
			             Mathf.RoundToInt(Mathf.Min(rSign.y, rd.y)),
			             Mathf.RoundToInt(Mathf.Max(Mathf.Max(rSign.x+rSign.width,rd.x+rd.width) - Mathf.Min(rSign.x, rd.x))),
			             Mathf.RoundToInt(Mathf.Max(Mathf.Max(rSign.y+rSign.height,rd.y+rd.height) - Mathf.Min(rSign.y, rd.y))));
		}
		else
		{
			r = rd;
		}
		Texture2D tex = new Texture2D((int)r.width, (int)r.height, TextureFormat.RGB24, true);
		tex.ReadPixels( r, 0, 0 );
		tex.Apply();
		goInvisible.SetActive(true);
		listener(tex);
	}

	/// <summary>
	/// Scroll views under t are switched off while the widget bounds are measured and switched back
	/// on afterwards. The world bounds' corners go through NGUI's current camera to screen space,
	/// giving a rectangle anchored at the bottom-left corner.
	/// </summary>
	public Rect GetTransformScreenBounds(Transform t)
	{
		UIScrollView[] scrolls = t.GetComponentsInChildren<UIScrollView>();
		if(scrolls != null)
		{
			foreach(UIScrollView scroll in scrolls)
			{
				scroll.gameObject.SetActive(false);
			}
		}

		
		Bounds bnds = NGUIMath.CalculateAbsoluteWidgetBounds(t);
		
		Vector3 topLeft = UICamera.currentCamera.WorldToScreenPoint(new Vector3(bnds.center.x - bnds.size.x/2, bnds.center.y + bnds.size.y/2, 0));
		Vector3 topRight = UICamera.currentCamera.WorldToScreenPoint(new Vector3(bnds.center.x + bnds.size.x/2, bnds.center.y + bnds.size.y/2, 0));
		Vector3 bottomLeft = UICamera.currentCamera.WorldToScreenPoint(new Vector3(bnds.center.x - bnds.size.x/2, bnds.center.y - bnds.size.y/2, 0));
		
		float sX = bottomLeft.x;
		float sY = bottomLeft.y;
		float sW = topRight.x - topLeft.x;
		float sH = topLeft.y - bottomLeft.y;
		
		Rect rScreen = new Rect(sX,sY,sW,sH);

		if(scrolls != null)
		{
			for(int x = 0; x < scrolls.Length; x++)
			{
				scrolls[x].gameObject.SetActive(true);
			}
		}

		return rScreen;
	}

	/// <summary>
	/// Expects a window to be open, since GetCurrentModalView returns null otherwise. Its name is
	/// kept in lastSharedDialogue before SNAPSHOT opens on top.
	/// </summary>
	private void OnScreenshotComplete( Texture2D tex )
	{
		lastScreenCapture = tex;
		lastSharedDialogue = GetCurrentModalView ().name;
		ShowModal ("SNAPSHOT", null);
	}

	public void OnCancelNauticMap()
	{
		GameController gameCtrl = GameController.GetInstance ();
		// Closes boat target selection and returns the game to Targeting.
		gameCtrl.CloseBoatTargetSelection(GameController.State.Targeting);
	}

	/// <summary>
	/// The HUD's cancel button: aborts the round while attracting or reeling.
	/// </summary>
	public void OnCancelRound()
	{
		GameController.GetInstance().CancelRound();
	}
	
	public void ShowNauticalMapArrows(bool[] arrows)
	{	
	}

	private void ShowNauticalKotsLock()
	{
		// Runs whenever SetState enters NAUTIC_MAP.
		nauticalKotsInfo.AllowActive(12);
	}
	
	
	/**
	 * MessageBox 
	 */
	
	public bool IsMessageBoxVisible()
	{
		// Reflects only ShowMessageBox, ShowCustomMessageBox and HideMessageBox calls, not whether
		// the window is still on the stack.
		return isMessageBoxVisible;
	}
}
