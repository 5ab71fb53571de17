/*
 * Decides each frame which tutorial hint to show or close, based on game state, UI state and
 * equipment, and passes those decisions to Tutorial. A hint counts as done once ConfirmEvent
 * stores 1 under "TUT_" plus the event name in ConfigController; IsEventActive reads that flag
 * back, so confirmations outlast the session. Running and completed quest ids live in two lists
 * that mirror semicolon-separated strings in the same config store, and Update loads them once
 * after the config is ready. The single instance is created lazily from a Resources prefab, and
 * Update relies on Init and Start having already run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Gère l'affichage du tutorial et donne l'ordre au manager de l'afficher. C'est lui qui fait la liaison entre le code et le manager
/// </summary>
public class TutorialController : MonoBehaviour {

	public enum GameEvent{
		CATCH_ABORTED
	}
	
	public bool isQuest3InfoSet
	{ 
		get;
		set;
	}
	
	public bool isRodMissing
	{
		get;
		set;
	}
	
	public bool isLineMissing
	{
		get;
		set;
	}
	
	/// <summary>
	/// Set only by GetInstance, which also calls Init on the new instance.
	/// </summary>
	static TutorialController _instance;

	GameController _gameController;
	UIController _uiController;
	Tutorial _tutorial;
	ArrayList alQueue;

	int fishCount;
	/// <summary>
	/// Starts at -1 so the first Update that sees a player level always runs CheckTutorialLimits.
	/// After that, the stored level makes it rerun only when the level changes.
	/// </summary>
	int lastLevel = -1;

	FishingClubInterface _interface;
	
	/// <summary>
	/// Cursor position captured when the camera hint is shown; the close check compares the current
	/// cursor position against it.
	/// </summary>
	Vector3 cursorPos;
	
	/// <summary>
	/// Quest ids mirrored in config. hasQuestList marks that the one-time load has finished, and
	/// loadQuestList marks that it is in progress.
	/// </summary>
	List<int> runningQuests;
	List<int> completedQuests;
	bool hasQuestList;
	bool loadQuestList;

	/// <summary>
	/// Instantiating the prefab runs Awake before Init here, so alQueue and _uiController already
	/// exist when Init sets the tutorial state. DontDestroyOnLoad keeps the instance alive across
	/// scene loads.
	/// </summary>
	public static TutorialController GetInstance(){
		if ( _instance == null ) {
			GameObject go = (GameObject) Instantiate(Resources.Load("TutorialController"));
			_instance = go.GetComponent<TutorialController>();
			DontDestroyOnLoad( go );
			_instance.Init();
		}
		
		return _instance;
	}
	
	void Awake() {
		alQueue = new ArrayList();
		_uiController = UIController.GetInstance();
	}

	void Init(){
		_tutorial = Tutorial.GetInstance();
		
		isQuest3InfoSet = false;
		isLineMissing = isRodMissing = true;
		
		runningQuests = new List<int>();
		completedQuests = new List<int>();
		hasQuestList = loadQuestList = false;
	}

	/// <summary>
	/// _interface is assigned only here, so Update and the quest checks that use it depend on Start
	/// having run.
	/// </summary>
	void Start () {
		_interface = FishingClubInterface.GetInstance();
	}
	
	/// <summary>
	/// True only when the equipped items include at least one LINE and at least one ROD; other item
	/// types are ignored.
	/// </summary>
	bool HasRodAndLine()
	{
		bool hasLine = false;
		bool hasRod = false;
		
		foreach (Item item in _interface.equipped_items) {
			if (item.item_type.type == ItemType.Type.LINE) {
				hasLine = true;
			} else if(item.item_type.type == ItemType.Type.ROD) {
				hasRod = true;
			}
		}
		
		if (!hasRod) {
			return false;
		}
		
		if (!hasLine) {
			return false;
		}
		
		return true;
	}

	// Update is called once per frame
	void Update () {
		// Both singletons are fetched again every frame, so _gameController may be null until a
		// GameController exists; the checks below guard against that.
		_gameController = GameController.GetInstance();
		_tutorial = Tutorial.GetInstance();
		
		// Check if a Tutorial is already showing. Only launch a new tutorial when none is currently showed.
		if( _tutorial.GetCurrentEvent() == TutorialEvent.TEvent.NONE ) {
			ConfigController configController = MonoSingleton<ConfigController>.GetInstance();
					
			// Runs at most once: after the config reports it is loaded, the two saved strings are
			// parsed and hasQuestList blocks any later load.
			if (!hasQuestList && configController != null && configController.isConfigLoaded && !loadQuestList) {
				loadQuestList = true;
						
				string running = configController.LoadString("CC_RUNNING_QUESTS", string.Empty);
				string completed = configController.LoadString("CC_COMPLETED_QUESTS", string.Empty);
						
				if (running != null) {
					// "3;5" becomes [3, 5]. An empty string splits into one empty entry whose
					// parse throws and is skipped, so the list stays empty; any other non-numeric
					// entry is dropped the same way.
					string[] loaded_running = running.Split(';');
					runningQuests.Clear();
					for (int i = 0; i < loaded_running.Length; i++) {
						try {
							runningQuests.Add(int.Parse(loaded_running[i]));
						} catch {}
					}
				}
						
				if (completed != null) {
					string[] loaded_completed = completed.Split(';');
					completedQuests.Clear();
					for (int i = 0; i < loaded_completed.Length; i++) {
						try {
							completedQuests.Add(int.Parse(loaded_completed[i]));
						} catch {}
					}
				}
				
				hasQuestList = true;
				loadQuestList = false;
			} 
			
			// Check if a little tutorial needs to be shown because the user leveled up.
			if (_gameController != null && _interface != null && _interface.player != null
				&& _interface.player.experience != null && _interface.player.experience.level != lastLevel) {

				CheckTutorialLimits();
				
				lastLevel = _interface.player.experience.level;
			}
			
			// The in-game hints form an else-if chain, so at most one of the cast, wait, repair,
			// reel and camera branches runs per frame, in that priority order.
			if( _gameController != null && _gameController.state == GameController.State.Targeting &&
				IsEventActive(TutorialEvent.TEvent.MT_LEARN_CAST) && _gameController.CanCast() ) {
				
				ShowEvent(TutorialEvent.TEvent.MT_LEARN_CAST);
			} else if( _gameController != null && _gameController.state == GameController.State.Attracting &&
				        !_gameController.CanStrike() && IsEventActive(TutorialEvent.TEvent.MT_WAIT_FOR_FISH)) {
			
				ShowEvent(TutorialEvent.TEvent.MT_WAIT_FOR_FISH);
			} else if( _gameController != null && _gameController.state == GameController.State.Targeting &&
				_uiController.GetState() == UILauncher.State.GAME &&
				IsEventActive(TutorialEvent.TEvent.MT_REPAIR_GEAR) && !IsEventActive(TutorialEvent.TEvent.MT_SHOP_BUTTON) ) {
				
				// A rod or line that needs repair and has less than half its durability left
				// triggers the repair hint. This branch runs only after the shop button hint has
				// been confirmed.
				foreach (Item item in _interface.equipped_items){
					// Only line and rod may need repair
					if( item.needs_repair && item.condition.durability_left < 0.5f ) {
						if (item.item_type.type == ItemType.Type.LINE || item.item_type.type == ItemType.Type.ROD) {
							ShowEvent(TutorialEvent.TEvent.MT_REPAIR_GEAR);
						}
					}
				}
			} else if( _gameController != null && _gameController.CanStrike() && IsEventActive( TutorialEvent.TEvent.MT_LEARN_REEL )){
				ShowEvent( TutorialEvent.TEvent.MT_LEARN_REEL );
			} else if( _gameController != null && _gameController.state == GameController.State.Targeting &&
				_tutorial.GetCurrentEvent() == TutorialEvent.TEvent.NONE && !IsEventActive(TutorialEvent.TEvent.MT_INVENTORY_BUTTON) &&
			    IsEventActive(TutorialEvent.TEvent.MT_MOVE_CAMERA) ){
				// Pop up : need to move around & fix camera position
				ShowEvent( TutorialEvent.TEvent.MT_MOVE_CAMERA );
				// The cursor position is saved in world space for the close check below. The
				// finger is placed at the same point converted to screen coordinates.
				Transform tx = _gameController.GetCursorTransform();
				cursorPos = tx.position;
				// SetFingerScreenPos takes the cursor's own screen pixels.
				Vector3 pos = Camera.main.WorldToScreenPoint( tx.position );
				
				_tutorial.SetFinger( TutorialHand.State.SWIPE_ALL, pos, 0.0f );
				_tutorial.SetFingerScreenPos( pos );
			}
			
			// Club message hints are chosen apart from the chain above and only while
			// important_memberships is positive: one hint on the game screen, the next on the main
			// menu.
			if( _uiController.GetState() == UILauncher.State.GAME && _interface.important_memberships > 0 &&
			    IsEventActive(TutorialEvent.TEvent.MT_OPEN_MAINMENU_CLUBMSG)) {
				ShowEvent(TutorialEvent.TEvent.MT_OPEN_MAINMENU_CLUBMSG);
			} else if( _uiController.GetState() == UILauncher.State.MAIN_MENU && _interface.important_memberships > 0 && IsEventActive(TutorialEvent.TEvent.MT_CLICK_MESSAGES) ) {
				ShowEvent(TutorialEvent.TEvent.MT_CLICK_MESSAGES);
			}
		}else{
			// A tutorial is currently showing.
			// Check if the current tutorial need to be hidden ( because of the state change )
			if( _uiController.GetState() != UILauncher.State.GAME &&
			    _tutorial.GetCurrentEvent() != TutorialEvent.TEvent.MT_CLICK_MESSAGES && 
			    _uiController.GetState() != UILauncher.State.MAIN_MENU && 
				_uiController.GetState() != UILauncher.State.NAUTIC_MAP ){
				// Reached when the UI is on none of the game, main menu and nautic map screens and
				// the current hint is not the click-messages one. HideEvent closes the hint
				// without confirming it, so it can show again later.
				_tutorial.HideEvent();
			} else {
  				// Check for close messages
				if( _tutorial.GetCurrentEvent() == TutorialEvent.TEvent.MT_WAIT_FOR_FISH && _gameController != null && _gameController.CanStrike()){
					// Confirmed once a strike becomes possible, so the wait hint does not return.
					// The cast hint below is only hidden and can reappear.
					ConfirmEvent( TutorialEvent.TEvent.MT_WAIT_FOR_FISH );
				} else if( _tutorial.GetCurrentEvent() == TutorialEvent.TEvent.MT_LEARN_CAST && !_gameController.CanCast() ) {
					_tutorial.HideEvent();
				} else if( _tutorial.GetCurrentEvent() == TutorialEvent.TEvent.MT_MOVE_CAMERA ){
					// Leaving targeting, or moving the cursor away from the saved cursorPos,
					// confirms the hint. A screen change without movement only hides it.
					if(_gameController.state != GameController.State.Targeting || _gameController.GetCursorTransform().position != cursorPos ){
						// The camera have been moved, the tutorial is closed.
						ConfirmEvent( TutorialEvent.TEvent.MT_MOVE_CAMERA );
					} else if( UIController.GetInstance().GetState() != UILauncher.State.GAME ) {
						_tutorial.HideEvent();
					}
				} else if( _tutorial.GetCurrentEvent() == TutorialEvent.TEvent.MT_REPAIR_GEAR ){
					// Repeats the show condition: the hint is confirmed once no rod or line still
					// needs repair below half durability.
					bool needRepair = false;
					foreach( Item item in _interface.equipped_items ){
						if( item.needs_repair && item.condition.durability_left < 0.5f ) {
							if( item.item_type.type == ItemType.Type.ROD || item.item_type.type == ItemType.Type.LINE ) {
								needRepair = true;
								break;
							}
						}
					}
						
					if( !needRepair ) {
						ConfirmEvent(TutorialEvent.TEvent.MT_REPAIR_GEAR);
					}
				} else if( _tutorial.GetCurrentEvent() == TutorialEvent.TEvent.MT_CLICK_MESSAGES && _uiController.GetState() != UILauncher.State.MAIN_MENU){
					_tutorial.HideEvent();
				}
			}
		}
	}

	/// <summary>
	/// An event counts as active until its "TUT_" config flag is 1. The nine events listed below
	/// stay active whatever that flag says, so ShowEvent can display them any number of times.
	/// </summary>
	public bool IsEventActive( TutorialEvent.TEvent type ){
		bool isActive = true;
		if( MonoSingleton<ConfigController>.GetInstance().LoadInt( "TUT_"+type.ToString() , 0 ) == 1) {
			isActive = false;
		}
		
		if( type == TutorialEvent.TEvent.ITEM_REPAIRED_LINE ||
			type == TutorialEvent.TEvent.ITEM_REPAIRED_ROD ||
			type == TutorialEvent.TEvent.TOURNAMENT_RESET ||
			type == TutorialEvent.TEvent.BAD_ITEM_COMBINATION ||
			type == TutorialEvent.TEvent.NO_HEAVY_FISH ||
			type == TutorialEvent.TEvent.HOOK_TOO_HEAVY ||
			type == TutorialEvent.TEvent.BOAT_TARGET_TOO_FAR ||
			type == TutorialEvent.TEvent.BOAT_TARGET_TOO_SHALLOW ||
			type == TutorialEvent.TEvent.BOAT_TARGET_ON_LAND ) {
			isActive = true;
		}
		
		return isActive;
	}

	public void AddQueueEvent( TutorialEvent.TEvent te ){
		alQueue.Add(te);
	}

	/// <summary>
	/// Reads the "TUT_STEP_" counter, which defaults to -1. It reports step 1 when the counter is
	/// unset, or the stored value plus one otherwise; for example, a stored 3 gives 4. The
	/// analytics event is sent before the hint is displayed, and inactive events send nothing.
	/// </summary>
	public void ShowEvent( TutorialEvent.TEvent te , params string[] textInserts ){
		if( IsEventActive( te ) == true ) {
			int step = MonoSingleton<ConfigController>.GetInstance().LoadInt( "TUT_STEP_" , -1 );
			if( step == -1 ){
				step = 1;
			} else {
				step += 1;
			}
			
			TheFishingClub.Analytics.Analytics.CustomEvent("Tutorial:" + te.ToString(), step );
		
			Tutorial.GetInstance().ShowEvent( te , textInserts );
		}
	}

	public void IncFishCount(){
		this.fishCount++;
	}
	
	/// <summary>
	/// Any game event closes the hint currently shown without confirming it; the event value itself
	/// is not inspected.
	/// </summary>
	public void SendGameEvent( GameEvent ge ){
		if( _tutorial.GetCurrentEvent() != TutorialEvent.TEvent.NONE) {
			_tutorial.HideEvent();
		}
	}

	/// <summary>
	/// Saving the flag makes IsEventActive return false for this event from now on, except for the
	/// always-active events. The hint is hidden only if it is the one currently shown.
	/// </summary>
	public void ConfirmEvent(TutorialEvent.TEvent ev){
		MonoSingleton<ConfigController>.GetInstance().SaveInt( "TUT_"+ev.ToString() , 1 );
		
		if( _tutorial.GetCurrentEvent() == ev) {
			_tutorial.HideEvent();
		}
	}
	
	public void ConfirmInventoryChain(){
		ConfirmEvent(TutorialEvent.TEvent.MT_OPEN_MENU);
		ConfirmEvent(TutorialEvent.TEvent.MT_BAIT_CATEGORY);
		ConfirmEvent(TutorialEvent.TEvent.MT_INVENTORY_BUTTON);
		ConfirmEvent(TutorialEvent.TEvent.MT_EQUIP_WORMS);
		ConfirmEvent(TutorialEvent.TEvent.MT_CLOSE_INVENTORY);
	}

	public void ConfirmMapChain(){
		ConfirmEvent(TutorialEvent.TEvent.MT_SPOT2);
		ConfirmEvent(TutorialEvent.TEvent.MT_OPEN_MENU_MAP);		
		ConfirmEvent(TutorialEvent.TEvent.MT_MAP_BUTTON);
	}
	
	public void ConfirmControls(){
		ConfirmEvent(TutorialEvent.TEvent.MT_WAIT_FOR_FISH);
		ConfirmEvent(TutorialEvent.TEvent.MT_LEARN_CAST);
		ConfirmEvent(TutorialEvent.TEvent.MT_LEARN_REEL);
	}
	
	public void ConfirmCamera(){
		ConfirmEvent(TutorialEvent.TEvent.MT_MOVE_CAMERA);
	}

	public void ConfirmMarketChain(){
		ConfirmEvent(TutorialEvent.TEvent.MT_SELL_ALL);
		ConfirmEvent(TutorialEvent.TEvent.MT_OPEN_MENU_MARKET);
		ConfirmEvent(TutorialEvent.TEvent.MT_MARKET_BUTTON);
		ConfirmEvent(TutorialEvent.TEvent.MT_CLOSE_MARKET);
	}
	
	public void ConfirmShopChain(){
		ConfirmEvent(TutorialEvent.TEvent.MT_SHOP_BUTTON);
		ConfirmEvent(TutorialEvent.TEvent.MT_OPEN_MENU_SHOP);
		ConfirmEvent(TutorialEvent.TEvent.MT_ROD_CATEGORY);
		ConfirmEvent(TutorialEvent.TEvent.MT_LINE_CATEGORY);
		ConfirmEvent(TutorialEvent.TEvent.MT_CLOSE_SHOP);
		ConfirmEvent(TutorialEvent.TEvent.MT_CATEGORY_BACK);
		ConfirmEvent(TutorialEvent.TEvent.MT_CONFIRM_EQUIP);
	}
	
	public void ConfirmMakeDealChain(){
		ConfirmEvent( TutorialEvent.TEvent.MT_MARKET_BUTTON2 );
		ConfirmEvent( TutorialEvent.TEvent.MT_OPEN_MENU_MARKET2 );
		ConfirmEvent( TutorialEvent.TEvent.MT_CLOSE_DEAL );
	}
	
	public void ConfirmNauticMapChain() {
		ConfirmEvent( TutorialEvent.TEvent.MT_NAUTIC_DRAG );
		ConfirmEvent( TutorialEvent.TEvent.MT_NAUTIC_GO );
	}
	
	public void ConfirmFishCaught() {
		ConfirmEvent( TutorialEvent.TEvent.MT_CONTINUE_FISHING );
	}
	
	public void ConfirmClubMessageChain() {
		ConfirmEvent( TutorialEvent.TEvent.MT_OPEN_MAINMENU_CLUBMSG );
		ConfirmEvent( TutorialEvent.TEvent.MT_CLICK_MESSAGES );
	}

	/// <summary>
	/// Confirms six chains; the controls, camera, fish-caught and club message confirmations are
	/// not included.
	/// </summary>
	public void ConfirmAllChains(){
		ConfirmInventoryChain();
		ConfirmMakeDealChain();
		ConfirmMapChain();
		ConfirmMarketChain();
		ConfirmNauticMapChain();
		ConfirmShopChain();
	}
	
	/// <summary>
	/// Skips hints the player has outgrown by level. For example, level 6 confirms the close-quest
	/// hint and the inventory, shop and market chains, while the map chain is confirmed only above
	/// level 7.
	/// </summary>
	public void CheckTutorialLimits() {
		// Called when we want to check if some tutorials should be skipped. Always check.
		int level = FishingClubInterface.GetInstance().player.experience.level;
		if (level > 1) {
			ConfirmEvent(TutorialEvent.TEvent.MT_CLOSE_QUEST);
		}
		if (level >= 4) {
			ConfirmInventoryChain();
		}
		if (level > 7) {
			ConfirmMapChain();
		}
		if (level > 5) {
			ConfirmShopChain();
		}
		if (level > 5) {
			ConfirmMarketChain();
		}
	}
		
	/// <summary>
	/// Appends a new id and rewrites the whole list as a semicolon-separated string, so [3, 5] is
	/// saved as "3;5". A duplicate id changes nothing and saves nothing.
	/// </summary>
	public void AddRunningQuest(int questId) {
		if (!runningQuests.Contains(questId)) {
			runningQuests.Add(questId);
			string str = string.Empty;
			
			for (int i = 0; i < runningQuests.Count; i++) {
				if (i > 0)
					str += ";";
				str += string.Empty + runningQuests[i];
			}
			
			MonoSingleton<ConfigController>.GetInstance().SaveString("CC_RUNNING_QUESTS", str);
		}
	}
		
	public void RemoveRunningQuest(int questId) {
		// The quest is recorded as completed even if it was never running. A running one also
		// leaves the running list saved in config.
		AddCompletedQuest(questId);
		if (runningQuests.Contains(questId)) {
			runningQuests.Remove(questId);
			MonoSingleton<ConfigController>.GetInstance().SaveString("CC_RUNNING_QUESTS", string.Join(";", runningQuests));
		}
				
		return;
	}
		
	/// <summary>
	/// Uses the same format and duplicate rule as AddRunningQuest, stored under
	/// "CC_COMPLETED_QUESTS".
	/// </summary>
	void AddCompletedQuest(int questId) {
		if (!completedQuests.Contains(questId)) {
			completedQuests.Add(questId);
			string str = string.Empty;
					
			for (int i = 0; i < completedQuests.Count; i++) {
				if (i > 0)
					str += ";";
				str += string.Empty + completedQuests[i];
			}
					
			MonoSingleton<ConfigController>.GetInstance().SaveString("CC_COMPLETED_QUESTS", str);
		}
	}
		
	public bool IsQuestRunning(int questId) {
		return runningQuests.Contains(questId);
	}
		
	public bool IsQuestCompleted(int questId) {
		return completedQuests.Contains(questId);
	}
		
	/// <summary>
	/// True for a quest found in either list, whether it is still running or already completed.
	/// </summary>
	public bool WasQuestActivated(int questId) {
		return runningQuests.Contains(questId) || completedQuests.Contains(questId);
	}
	
	/// <summary>
	/// True while the shop button hint is pending and the market button hint is confirmed, once
	/// quest 3 is completed, quest 4 was started and the player is at least level 3.
	/// </summary>
	public bool IsShopTutActive() {
		return IsEventActive(TutorialEvent.TEvent.MT_SHOP_BUTTON) && !IsEventActive(TutorialEvent.TEvent.MT_MARKET_BUTTON) &&
		       IsQuestCompleted(3) && WasQuestActivated(4) && _interface.player != null && _interface.player.experience.level >= 3;
	}
	
	/// <summary>
	/// True while the map button hint is pending and the camera hint is confirmed, once quest 6 was
	/// started and the player is level 3 or higher.
	/// </summary>
	public bool IsMapTutActive() {
		return IsEventActive(TutorialEvent.TEvent.MT_MAP_BUTTON) && !IsEventActive(TutorialEvent.TEvent.MT_MOVE_CAMERA) &&
			   WasQuestActivated(6) && _interface.player != null && _interface.player.experience != null && _interface.player.experience.level >= 3;
	}
	
	/// <summary>
	/// True while the market button hint is pending and the map button hint is confirmed, once
	/// quest 3 was started; unlike the other two checks, it does not check the level.
	/// </summary>
	public bool IsMarketTutActive() {
		return IsEventActive(TutorialEvent.TEvent.MT_MARKET_BUTTON) && !IsEventActive(TutorialEvent.TEvent.MT_MAP_BUTTON) && WasQuestActivated(3);
	}

}
