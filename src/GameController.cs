/*
 * Runs one fishing location. It loads shared prefabs and sounds, moves the camera to a spot and
 * equips rod, line, hook, bait and gadgets from the server's equipment list. It then drives each
 * round as a state machine: targeting, casting, attracting, reeling, then catch or escape, with a
 * separate boat-trip branch. SetState does each state's entry work and may arm a timed follow-up
 * through stateDuration and nextState, which Update fires once stateTimer passes it. Update also
 * routes input, runs per-state camera and line work and calls a once-per-second Tick that advances
 * the fish, wears rod and line and draws radar blips. Rounds start when EquipItems' fish-area
 * callback calls StartRound, and end by reporting used items to the server, whose reply re-equips
 * items and starts the next round.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TheFishingClub.Analytics;

public class GameController : MonoBehaviour {

	public Camera playerCamera;
	public LineController lineController;

	public CastingCursor castingCursor { get; set; }
	public Transform posePrefab { get; set; }
	public Transform plumbPrefab { get; set; }
	[Tooltip("Prefab for repair particle effect")]
	public string prefabRepairEffectPath;
	public Transform prefabRadarBlip { get; set; }
	public Transform prefabRadarBlipMinisub { get; set; }
    public ParticleWaterRipples waterEffects { get; set; }
	
	/// <summary>
	/// Which Location is this?
	/// </summary>
	[Tooltip("Which Location is this?")]
	public int locationId = 1;
	[SerializeField] protected string castingCursorPrefabPath = "LocationsCommon/Prefabs/CastingCursor.prefab";
	[SerializeField] protected string posePrefabPath = "LocationsCommon/Prefabs/Pose.prefab";
	[SerializeField] protected string plumbPrefabPath = "LocationsCommon/Prefabs/Senkblei.prefab";
    public string waterEffectsPrefabPath = "LocationsCommon/Prefabs/WaterEffects.prefab";

    protected FishAreaManager fishAreaManager;
	protected KOTSController kotsController;
	protected Transform prefabRepairEffect;

	/// <summary>
	/// Holds at most one item per non-gadget type (rod, line, hook, bait). EquipItems replaces the
	/// whole dictionary, so a type missing from the new equipment list becomes unequipped. Gadgets
	/// are tracked separately in gadgetsUsed and currentPlumb.
	/// </summary>
	Dictionary<ItemType.Type, Item> currentItems = new Dictionary<ItemType.Type, Item>();
	/// <summary>
	/// Returns null for a type that is not equipped, so each of the current* properties below can
	/// be null and callers test it before use.
	/// </summary>
	Item GetCurrentItem(ItemType.Type type) {
		return currentItems.ContainsKey(type) ? currentItems[type] : null ;
	}
	public Item currentRod {
		get { return GetCurrentItem(ItemType.Type.ROD); }
	}
	public Item currentLine {
		get { return GetCurrentItem(ItemType.Type.LINE); }
	}
	public Item currentBait {
		get { return GetCurrentItem(ItemType.Type.BAIT); }
	}
	public Item currentHook {
		get { return GetCurrentItem(ItemType.Type.HOOK); }
	}

	// The list of items that were used successfully during this attraction.
	// These will be removed from inventory once the round has concluded.
	List<Item> gadgetsUsed = new List<Item>();
	
	private string buildVersion;
	
	/// <summary>
	/// Update adds frame time to tickTimer and calls Tick once per full second, subtracting the
	/// interval each time so leftover time carries into the next frame.
	/// </summary>
	private const float TICK_INTERVAL = 1f;
	private float tickTimer = 0f;
	
	private FishingClubInterface api;
	private Transform hookObject;
	private Transform poseObject;
	private Transform plumbObject;
	private Item currentPlumb;
	/// <summary>
	/// These store the item type id whose rod or hook model is currently instantiated, with 0
	/// meaning none. EquipItem compares against them to skip reloading a model that is already
	/// loaded.
	/// </summary>
	private int rodAssetLoaded;
	private int hookAssetLoaded;
	
	/// <summary>
	/// _state is the current state. nextState and stateDuration form a timed transition: when
	/// stateDuration is above 0 and stateTimer reaches it, Update calls SetState(nextState).
	/// SetState resets all three.
	/// </summary>
	State _state = State.Undefined;
	State nextState = State.Undefined;
	float stateTimer = 0f;
	float stateDuration = 0f;
	
	private FishController fishNibbling;
	/// <summary>
	/// Set by StartStrike and cleared by StopStrike. Strike only succeeds while it is true and a
	/// fish is nibbling during Attracting.
	/// </summary>
	private bool canStrike = false;
	private FishController fishHooked;
	
	/// <summary>
	/// Filled once by LoadGameAssets. A clip stays null if its asset fails to load or, for the boat
	/// clips, if the location does not load them.
	/// </summary>
	private AudioClip acHook;
	private AudioClip acBreakRod;
	private AudioClip[] acBreakLine;
	private AudioClip[] acAttract;
	private int attractSoundIndex;
	private AudioClip acLoseInterest;
	private AudioClip[] acBite;
	private AudioClip acAmbience;
	private AudioClip acIngameMusic;
	private AudioClip acStrikePrompt;
	private AudioClip acReelLoop;
	private AudioClip acReelLoopSpecial;
	private AudioClip acCatchStinger;
	private AudioClip acCatchSpecialStinger;
	private AudioClip acEscapeStinger;
	private AudioClip acSonarPing;

	private AudioClip acSonarOn;
	private AudioClip acSonarOff;
	
	private AudioClip acRepairRod;
	private AudioClip acRepairLine;
	private AudioClip acWearRod;
	private AudioClip acWearLine;
	
	private AudioClip acBoatCastOff;
	private AudioClip acBoatArrive;

	[Tooltip("Speed of the reel-in while no fish is hooked")]
	public float attractionReelInSpeed = 1f;
	[Tooltip("This is a multiplier for the fish's current impulse in the tension calculation")]
	public float fishImpulseFactor = 2f;

	[Header("Tension")]
	[Tooltip("How quickly the tension increases to a higher value")]
	public float tensionChangeSpeed = 0.6f;
	[Tooltip("How quickly the tension falls to the left marker when the LMB is not pressed")]
	public float tensionFalloffSpeed = 0.6f;
	[Tooltip("How quickly the tension decreases to zero when below the left marker")]
	public float tensionFishEscapeCountdownSpeed = 0.1f;
	[Tooltip("How quickly the tension meter beats when a fish is nibbling.")]
	public float tensionTwitchSpeed = 10f;
	
	/// <summary>
	/// previousSpotController keeps the spot left on the last MoveCameraToSpot, so
	/// EnterSpotWithItems can tell when the player just came off a mobile (boat) spot.
	/// </summary>
	Transform currentSpotTransform;
	SpotController currentSpotController, previousSpotController;
	int numSpotsAtLocation;
	
	// The accumulated time spent reeling in a hooked fish
	float reelInTime = 0;
	bool freeLookMode = false;
	GameObject uiRoot;
	TensionMeter tensionMeter;
	LineDistance lineDistance;
	/// <summary>
	/// Counts strike prompts in the current targeting cycle. It is reset in SetupTargeting, and
	/// StopStrike ends the round with Escape once it equals maxStrikes and no fish is hooked.
	/// </summary>
	int numStrikes = 0;
	/// <summary>
	/// True while EquipItems is running. StartRoundInternal waits on it so a round never begins
	/// with half-equipped gear.
	/// </summary>
	bool equippingItems = false;
	
	[Header("Boat Hire")]
	[SerializeField] SpotController mobileSpot;
	[SerializeField] Camera nauticalMapCamera;
	[SerializeField] Transform nauticalMapPin;
	/// <summary>
	/// Point on the y = 0 plane under the mouse in the nautical map camera, recomputed each frame
	/// in BoatTargeting for dragging the map.
	/// </summary>
	Vector3 nauticalMapPos;
	bool ticketReuseTutorialShown = false;

	[Header("Demo Camera")]
	[SerializeField] MoveThroughWaypoints demoMovement;

	/// <summary>
	/// One-shot callback stored by EquipItemsAndWait or EquipItemsAndStart. StartRoundInternal
	/// invokes it and then clears it.
	/// </summary>
	System.Action notifyReady = null;
	CameraController cameraController;
	/// <summary>
	/// The last point the camera was aimed at while targeting. DelayAndLookAtPreviousTarget and
	/// ResetCamera restore or update it.
	/// </summary>
	Vector3 lastCameraTarget;
	/// <summary>
	/// A stateTimer value after which the active tutorial hint is hidden. 0 means no pending hide,
	/// and it is reset to 0 once the hint is hidden.
	/// </summary>
	float clearTutorialTime;
	/// <summary>
	/// Camera position for the boat animation. It is computed in BoatCastOff and BoatArrive from
	/// the boat's returned position and used every frame by LookAtBoat.
	/// </summary>
	Vector3 lastBoatPosition;
	
	[Header("Fish Finder")]
	[Tooltip("Prefab for fish radar blips")]
	public string prefabRadarBlipPath = "LocationsCommon/Prefabs/RadarBlip.prefab";
	[Tooltip("Prefab for fish radar blips")]
	[SerializeField] protected string prefabRadarBlipMinisubPath = "LocationsCommon/Prefabs/RadarBlipPrefabMinisub.prefab";
	[SerializeField] float blipSizeMin = 5f;
	[SerializeField] float blipSizeMax = 25f;
	[SerializeField] float blipWeightMin = 100f;
	[SerializeField] float blipWeightMax = 100000f;
	/// <summary>
	/// Radar settings. radarRadius and radarFilterFish come from the fish radar item in UseGadget,
	/// and radarScanDepth is 100 with a plumb and 10 otherwise.
	/// </summary>
	float radarRadius = 0f;
	float radarScanDepth = 10f;
	bool radarFilterFish = false;
	/// <summary>
	/// Where the casting cursor or radar camera should look. It stays null until first set, and
	/// SetupFishRadarCamera falls back to 20 units ahead of the spot when it is null.
	/// </summary>
	Vector3? castingCursorLookAt = null;
	
	// count ticks for random stuff
	int tickCount = 0;
	
	/// <summary>
	/// Defaults restored at the start of every EquipItems. A plumb or floater gadget then overrides
	/// them, and SetupPoseOrPlumb passes them to the line controller.
	/// </summary>
	float plumbSinkSpeed = 0.5f;
	float poseDistance = 0.5f;
	int frameCountAvg;
	
	/// <summary>
	/// Make sure the emergency repair popup for rod or line is shown at most once per reel-in.
	/// ReelIn entry and a manual repair kit clear them again.
	/// </summary>
	bool emergencyLineRepairWasShown = false;
	bool emergencyRodRepairWasShown = false;
	
	/// <summary>
	/// Set when a new spot is entered and cleared at the end of EquipItems, so an already loaded
	/// rod is repositioned only after a spot change.
	/// </summary>
	bool changedSpot = false;
	
	// durability condition
	[Tooltip("Maximum durability loss on the scale at start of the critical area")]
	public float maxGreenDurabilityLossFactor = 0.5f;
	[Tooltip("Start of the critical tension loss area on the scale")]
	public float criticalMinTensionPoint = 0.15f;
	[Tooltip("Start of the critical tension on the scale")]
	public float criticalMaxTensionPoint = 0.85f;
	[Tooltip("Durability interval for floating warning text, 0.1 meaning every 10%")]
	public float durabilityLossWarningInterval = 0.1f;
	[Tooltip("How much the reel speed is reduced at 100% tension, scales quadratically down to full speed at 0% tension")]
	public float reelSpeedReductionAtMaxTension = 0.2f;
	[Tooltip("Number of strikes before the fish escapes")]
	public int maxStrikes = 3;
	[Tooltip("Lowest sprint_chance modifier when fish has completely tired")]
	public float minSprintChanceModifier = 0.5f;
	/// <summary>
	/// Accumulated time the action button is held while attracting with no bite. It rises at 1x and
	/// falls at 3x frame time, and at 4 seconds Update makes all fish lose interest.
	/// </summary>
	float timeFreeReelIn = 0f;
	
	[Tooltip("Name of the ambient loop asset")]
	public string ambienceAudioName = "SoundBundleIngame/lake_ambience_NEW.wav";
	[Tooltip("Relative Volume of ambient loop")]
	public float ambienceVolume = 1f;
	
	[Tooltip("Name of the ingame idle music")]
	public string ingameAudioName = "SoundBundleIngame/ingame_schwarzhecht.wav";
	[Tooltip("Relative Volume of music loop")]
	public float ingameMusicVolume = 0.5f;
	
	[Tooltip("Name of the catch stinger")]
	public string catchStingerName = "SoundBundle1/catch_stinger_new.WAV";
	[Tooltip("Name of the escape stinger")]
	public string escapeStingerName = "SoundBundle1/escape_stinger_NEW.wav";
	
	[Header("Visual Quality")]
	[Tooltip("Tree draw distances for each level")]
	public int[] treeDrawDistances = new int[] { 680, 720, 720, 1100 };
	
	// XXX: this assumes all location fit 2000x2000m, so the center is at 1000, 1000!
	// this is used to find the correct direction of the dock
	[SerializeField] Vector3 islandCenter = new Vector3(1000, 0, 1000);

	float _lastFPSMeasureTime;
	float _lastFPSAvgBeforeSwitch;
	int _frameCountAvg;
	float fpsMeasureInterval = 10f;

	/// <summary>
	/// Set in Awake, so GetInstance returns null until this component has awoken and afterwards
	/// returns the most recently awoken controller.
	/// </summary>
	static GameController _instance = null;

	#region Interface
	public static GameController GetInstance() {
		return _instance;
	}
	
	bool _paused;
	/// <summary>
	/// Only unpausing has side effects: it re-enables the chat UI, restarts the FPS measurement and
	/// refreshes item data from the server's equipment. Setting true just stops Update's game
	/// logic.
	/// </summary>
	public bool paused {
		get { return _paused; }
		set {
			_paused = value;

			ChatController chatController = ChatController.GetInstance();
			if (chatController != null && !_paused) {
				chatController.EnableUI(true);
			}
			if (!_paused) {
				_lastFPSMeasureTime = 0; // reset this to make sure the low quality switch is delayed
				UpdateCurrentItemsFromEquipment();
			}
		}
	}

	/// <summary>
	/// Read-only outside the class. All changes go through SetState, which stores the new value
	/// only after the state's entry code has run.
	/// </summary>
	public State state {
		get { return _state; }
	}

    /// <summary>
    /// Smoothed reel tension. CalculateTension moves it toward targetTension each frame, and
    /// UpdateDurabilities reads it to decide how fast rod and line wear.
    /// </summary>
    float _tension;
    public float tension {
        get { return _tension; }
    }
    public float targetTension { get; set; } // gets clamped between criticalMinTensionPoint and 1
	public RodController rodController { get; set; }
	public Spot currentSpot { get; set; }
	public Transform CurrentSpotTransform { get { return currentSpotTransform; } }
	public bool tutorialActive { get; set; }
    /// <summary>
    /// Reset to 0 for each targeting phase, and set from a reel booster's reel_speed_bonus in
    /// UseGadget.
    /// </summary>
    public float reelSpeedBoost { get; private set; }
    public bool IsUsingRadar { get; set; }
	/// <summary>
	/// True only when a plumb gadget is equipped. It selects the plumb instead of the float in
	/// SetupPoseOrPlumb and HidePoseOrPlumb, and it suppresses float wave effects.
	/// </summary>
	public bool IsBottomFishing { get; private set; }
	#endregion

	#region Initialization
	private void Log(string s) {
	}

	/// <summary>
	/// Unloads the previous location bundle, registers this instance and resets the shared
	/// fish-area and KOTS managers before any other code uses them. cameraController must be
	/// assigned before StartDemoMode, which disables it.
	/// </summary>
	private void Awake() {
		// unload old location asset bundle
		MonoSingleton<AssetBundleController>.GetInstance().UnloadAssetBundle("location" + locationId);
		Resources.UnloadUnusedAssets();

		_instance = this;

		fishAreaManager = MonoSingleton<FishAreaManager>.GetInstance();
		fishAreaManager.ResetAfterSceneLoad();

		kotsController = MonoSingleton<KOTSController>.GetInstance();
		kotsController.Reset();
		
		cameraController = playerCamera.GetComponent<CameraController>();
		
		StartDemoMode();
	}
	
	// Use this for initialization
	private void Start () {
		// The version text asset must exist in Resources. Initialization then continues
		// asynchronously in Initialize.
		buildVersion = (Resources.Load("version", typeof(TextAsset)) as TextAsset).text;
		api = FishingClubInterface.GetInstance();
        StartCoroutine(Initialize());

		// Counts every SpotController in the scene at start.
		numSpotsAtLocation = FindObjectsOfType(typeof(SpotController)).Length;
	}
	
	/// <summary>
	/// Drops to Undefined so Update's per-state logic stops, leaves the current spot and clears the
	/// spawned fish.
	/// </summary>
	public void Shutdown() {
		SetState(State.Undefined);

		if (currentSpotTransform) {
			currentSpotTransform.GetComponent<SpotController>().LeaveSpot();
		}
		fishAreaManager.RemoveOldFish(null);
	}
	
	/// <summary>
	/// Linear scan that returns the first item of the given type, or null when none matches.
	/// </summary>
	Item FindItem(Item[] items, ItemType.Type type) {
		for(int i = 0; i < items.Length; i++) {
			if(items[i].item_type.type == type) {
				return items[i];
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first equipped gadget of the given kind regardless of its condition, or null
	/// when none is equipped.
	/// </summary>
	Item FindGadget(ItemType.GadgetType type) {
		foreach (Item item in api.equipped_items) {
			if (item.item_type.type == ItemType.Type.GADGET && item.item_type.gadget_type == type) {
				return item;
			}
		}
		return null;
	}
	#endregion
	
	/// <summary>
	/// Loads each prefab and sound one after another, waiting on every load. The casting cursor and
	/// water effects are instantiated immediately, while the pose, plumb and radar prefabs are only
	/// stored. SetupPoseOrPlumb and MakeRadarBlips depend on these being done first.
	/// </summary>
	private IEnumerator LoadGameAssets() {
		AssetBundleController abc = MonoSingleton<AssetBundleController>.GetInstance();
		
		// load prefabs
		Log("Loading common game assets");

		yield return StartCoroutine(abc.LoadAsset(castingCursorPrefabPath, delegate(Object obj) {
			castingCursor = Util.FindComponent<CastingCursor>(Instantiate(obj, Vector3.zero, Quaternion.identity)); 
		}));
		
		yield return StartCoroutine(abc.LoadAsset(posePrefabPath, delegate(Object obj) {
			posePrefab = Util.FindTransform(obj);
		}));
		
		yield return StartCoroutine(abc.LoadAsset(plumbPrefabPath, delegate(Object obj) {
			plumbPrefab = Util.FindTransform(obj);
		}));
		
		yield return StartCoroutine(abc.LoadAsset(prefabRadarBlipPath, delegate(Object obj) {
			prefabRadarBlip = Util.FindTransform(obj);
		}));
		
		yield return StartCoroutine(abc.LoadAsset(prefabRadarBlipMinisubPath, delegate(Object obj) {
			prefabRadarBlipMinisub = Util.FindTransform(obj);
		}));
		
		yield return StartCoroutine(abc.LoadAsset(waterEffectsPrefabPath, delegate(Object obj) {
            waterEffects = Util.FindComponent<ParticleWaterRipples>(Instantiate(obj, Vector3.zero, Quaternion.identity));
        }));

		Log("Loading Sounds");
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/sfx_hook.mp3", delegate(Object obj) {
			acHook = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/rodWoodBreaks_NEW.wav", delegate(Object obj) {
			acBreakRod = obj as AudioClip;
		}));

		// The arrays are created before their loads because the load callbacks write into fixed
		// indices.
		acBreakLine = new AudioClip[2];
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/lineSnaps_1_NEW.wav", delegate(Object obj) {
			acBreakLine[0] = obj as AudioClip;
		}));
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/lineSnaps_2_NEW.wav", delegate(Object obj) {
			acBreakLine[1] = obj as AudioClip;
		}));

		acAttract = new AudioClip[2];
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/attract_1_NEW.wav", delegate(Object obj) {
			acAttract[0] = obj as AudioClip;
		}));
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/attract_2_NEW.wav", delegate(Object obj) {
			acAttract[1] = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/reject.wav", delegate(Object obj) {
			acLoseInterest = obj as AudioClip;
		}));

		// Ambience and music are optional. An empty name skips the load and leaves the clip null,
		// which StartMusicAndAmbience and SetState check for.
		if (!string.IsNullOrEmpty(ambienceAudioName)) {
			yield return StartCoroutine(abc.LoadAsset(ambienceAudioName, delegate(Object obj) {
				acAmbience = obj as AudioClip;
			}));
		}

		if (!string.IsNullOrEmpty(ingameAudioName)) {
			yield return StartCoroutine(abc.LoadAsset(ingameAudioName, delegate(Object obj) {
				acIngameMusic = obj as AudioClip;
			}));
		}
		
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/reel_loop_NEW.wav", delegate(Object obj) {
			acReelLoop = obj as AudioClip;
		}));
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/reel_loop_bigfish.wav", delegate(Object obj) {
			acReelLoopSpecial = obj as AudioClip;
		}));

		acBite = new AudioClip[3];
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/bite_NEW.wav", delegate(Object obj) {
			acBite[0] = obj as AudioClip;
		}));
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/bite_big.wav", delegate(Object obj) {
			acBite[1] = obj as AudioClip;
		}));
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/bite_special.wav", delegate(Object obj) {
			acBite[2] = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/strike_prompt_NEW.wav", delegate(Object obj) {
			acStrikePrompt = obj as AudioClip;
		}));
		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/catch_special_stinger.WAV", delegate(Object obj) {
			acCatchSpecialStinger = obj as AudioClip;
		}));
		
		yield return StartCoroutine(abc.LoadAsset(catchStingerName, delegate(Object obj) {
			acCatchStinger = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset(escapeStingerName, delegate(Object obj) {
			acEscapeStinger = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/sonar_NEW.wav", delegate(Object obj) {
			acSonarPing = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/sonar_on.wav", delegate(Object obj) {
			acSonarOn = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/sonar_off.wav", delegate(Object obj) {
			acSonarOff = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/leine_reparieren.wav", delegate(Object obj) {
			acRepairLine = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/rute_reparieren.wav", delegate(Object obj) {
			acRepairRod = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/leine_schlechter.wav", delegate(Object obj) {
			acWearLine = obj as AudioClip;
		}));

		yield return StartCoroutine(abc.LoadAsset("SoundBundleIngame/rute_schlechter.wav", delegate(Object obj) {
			acWearRod = obj as AudioClip;
		}));

		// On every other location acBoatCastOff and acBoatArrive stay null.
		if (locationId == 2) { // boat tripping is only on german location so far
			yield return StartCoroutine(abc.LoadAsset("SoundBundle2/Boot_start.wav", delegate(Object obj) {
				acBoatCastOff = obj as AudioClip;
			}));

			yield return StartCoroutine(abc.LoadAsset("SoundBundle2/Boot_stop.wav", delegate(Object obj) {
				acBoatArrive = obj as AudioClip;
			}));
		}
	}
	
	/// <summary>
	/// Always plays the clip at attractSoundIndex at half volume on the sound-effect channel.
	/// </summary>
	public void PlayAttractSound() {
		AudioController.GetInstance().PlaySound(AudioController.Channel.SoundEffect, acAttract[attractSoundIndex], false, 0.5f);
	}
	
	public void PlayLoseInterestSound() {
	}
	
	public void PlayBiteSound(Fish fish) {
		// Maps the fish's rarity index to one of the three bite clips by halving it and clamping
		// to 0..2. For example, index 3 gives 3 / 2 = 1, and index 5 gives 2.
		int index = Mathf.Clamp(FishType.GetRarityIndex(fish.fish_type.rarity) / 2, 0, acBite.Length - 1);
		AudioController.GetInstance().PlaySound(acBite[index]);
	}
	
	/// <summary>
	/// Applies tree draw distances, waits for all assets, and only when the config already holds a
	/// current spot starts audio, moves the camera there and enters StartupComplete.
	/// StartupComplete then calls EnterSpot.
	/// </summary>
	private IEnumerator Initialize() {
		VisualQuality.TreeDrawDistances = treeDrawDistances;
		VisualQuality.Apply();

        yield return StartCoroutine(LoadGameAssets());
		
		if (MonoSingleton<ConfigController>.GetInstance().CurrentSpot != null) {
			StartMusicAndAmbience();
			MoveCameraToSpot(MonoSingleton<ConfigController>.GetInstance().CurrentSpot);
			ShowChat();
			SetState(State.StartupComplete);
		}
	}
	
	/// <summary>
	/// Does nothing when no ChatController exists.
	/// </summary>
	void ShowChat() {
		ChatController chat = ChatController.GetInstance();
		if (chat != null) {
			chat.IsChatAvailable = true;
			chat.OpenChat(false);
		}
	}

	/// <summary>
	/// Finds the scene object named "Spot_" plus the spot id and makes it the current spot. It
	/// places the camera at the spot's approach start and glides it to the spot center at slow
	/// speed 0.3. It also re-anchors the rod and resets the line, and it returns the spot
	/// transform.
	/// </summary>
	Transform MoveCameraToSpot(Spot spot) {
		Transform t = GameObject.Find("Spot_" + spot.id).transform;
		currentSpotTransform = t;
		
		// Must run before currentSpotController is overwritten so the previous spot can still be
		// checked in EnterSpotWithItems.
		previousSpotController = currentSpotController;
		currentSpotController = currentSpotTransform.GetComponent<SpotController>();
		if (currentSpotController == null) {
			Debug.LogError(name+": Spot needs a SpotController component!", this);
		}
		
		Vector3 spotCenter = currentSpotTransform.position;
		Vector3 cameraStart = currentSpotController.cameraApproachStart.position;

		// The cursor stays hidden until SetupTargeting or BoatTargeting shows it again.
		castingCursor.gameObject.SetActive(false);
		
		playerCamera.transform.position = cameraStart;
		playerCamera.transform.rotation = currentSpotController.cameraApproachStart.rotation;
		cameraController.speed = 0.3f;
		cameraController.MoveTo(spotCenter);
		cameraController.DesiredLookAt(currentSpotTransform.position + currentSpotTransform.forward * 10f);
		
		// Camera bobbing is enabled only on boat spots.
		GerstnerBob gb = playerCamera.GetComponent<GerstnerBob>();
		if (gb) {
			gb.enabled = currentSpotController.isOnBoat;
		}

		if (rodController != null) {
			rodController.PositionToCam(spotCenter, currentSpotTransform.rotation);
		}

		if (lineController != null) {
			lineController.SetStateUndefined();
		}
		
		return t;
	}
	
	/// <summary>
	/// Places the cursor 10 units ahead of the spot, flattened to the water plane at y = 0, at unit
	/// scale.
	/// </summary>
	void ResetCastingCursor() {
		Vector3 startPos = currentSpotTransform.position + currentSpotTransform.forward * 10f;
		startPos.y = 0f;

		castingCursor.transform.position = startPos;
		castingCursor.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Entry point for moving to a spot. It ends demo mode, finds the tension meter and line
	/// distance UI once, resets UI and gear, leaves the old spot and moves the camera. It then asks
	/// the server for spot info, and the reply continues in EnterSpotWithItems.
	/// </summary>
	public void EnterSpot(Spot spot) {
		Log("Enter Spot " + spot.id);
		StopDemoMode();
		
		// These UI components are looked up lazily on the first spot entry and then reused.
		if (tensionMeter == null) {
			tensionMeter = FindObjectOfType(typeof(TensionMeter)) as TensionMeter;
			tensionMeter.twitchSpeed = tensionTwitchSpeed;
		}
		if (lineDistance == null) {
			lineDistance = FindObjectOfType(typeof(LineDistance)) as LineDistance;
			lineDistance.Reset();
		}
		
		TextNotification.GetInstance().Clear();

		Spot sp = spot;
		MonoSingleton<ConfigController>.GetInstance().CurrentSpot = sp;
		currentSpot = sp;

		// reset UI
		UIController ui = UIController.GetInstance();
		ui.HideSign();
		ui.SetSign(null, SignController.State.AT_THE_SPOT, spot.id);
		ui.SetState(UILauncher.State.NONE);

		// reset fishing gear
		SetGearVisible(false);
		ui.HideAlphaBlende();
		// Leave the old spot before MoveCameraToSpot replaces currentSpotTransform, or the old
		// SpotController would never be told.
		if (currentSpotTransform != null) {
			currentSpotTransform.GetComponent<SpotController>().LeaveSpot();
		}
		
		Transform newSpot = MoveCameraToSpot(spot);
		currentSpotController.EnterSpot();
		castingCursor.minDistance = currentSpotController.minCastDistance;
		
		ShowChat();

		// The equipment passed to the callback is not used further down. EnterSpotWithItems equips
		// api.equipped_items instead.
		api.SpotInfo(spot, delegate(Item[] equippedItems) {
            StartCoroutine(EnterSpotWithItems(spot, equippedItems));
        });
	}

	/// <summary>
	/// Runs after the server's spot reply. It shows boat tutorials, resets fish areas, re-joins
	/// chat for the new spot and location, refreshes KOTS info, and equips items with startRound
	/// set so the round starts once fish areas are ready.
	/// </summary>
	private IEnumerator EnterSpotWithItems(Spot spot, Item[] equippedItems) {
		// Waits until the boat arrival animation state has passed before entering the spot.
		while (state == State.BoatArrive) {
			yield return 0;
		}

		// The ticket reuse hint is shown once per controller lifetime when arriving on the mobile
		// spot, and hidden again after 10 seconds of the next state. Leaving a mobile spot without
		// a usable boat hire shows the expiry hint instead.
		if (currentSpotController.isMobile) {
			if (!ticketReuseTutorialShown) {
				ticketReuseTutorialShown = true;
				TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.BOAT_TARGET_ARRIVED);
				clearTutorialTime = 10f;
			}
		} else if (previousSpotController != null && previousSpotController.isMobile && !HasEquippedItemOfType(ItemType.GadgetType.BOATHIRE)) {
			// dynamically show this tutorial once the boat trip has ended
			TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.BOAT_TICKET_EXPIRED);
		}

		fishAreaManager.ResetFishAreas();

		// Tells the next EquipItems to reposition an already loaded rod for this spot.
		changedSpot = true;
		Chat.GetInstance().Reconnect();
		Chat.GetInstance().EnterSpot(spot.id, MonoSingleton<ConfigController>.GetInstance().CurrentLocation.id);

		// reset KOTS
		kotsController.ShowKingOfTheHillInfoForSpot(currentSpot, false, false);

		StartCoroutine(EquipItems(api.equipped_items, true));
	}
	
	/// <summary>
	/// Usually called as the fish-area callback from EquipItems. The coroutine does the actual
	/// waiting and setup.
	/// </summary>
	public void StartRound() {
		StartCoroutine(StartRoundInternal());
	}
	
	/// <summary>
	/// True only when an item of that type is equipped and its condition allows use.
	/// </summary>
	bool CanUseItem(ItemType.Type type) {
		return currentItems.ContainsKey(type) && currentItems[type].condition.CanUse();
	}
	
	/// <summary>
	/// Waits for equipping and for the camera to come to rest. It then resets the cursor and camera
	/// aim, clears this round's gadgets and fish, and fires notifyReady once. It stops early if a
	/// boat trip expired; otherwise it shows gear and decides between Targeting and
	/// EquipmentMissing.
	/// </summary>
	private IEnumerator StartRoundInternal() {
		// Make sure all items are equipped before proceeding
		while (equippingItems) {
			yield return null;
		}

		cameraController.speed = 3f;
		// Speed 3 makes the camera settle quickly before targeting starts.
		while (!cameraController.IsResting()) {
			yield return null;
		}
		ResetCastingCursor();
		LookAtCastingCursor();

		if (rodController != null && !IsUsingRadar) {
			cameraController.SetRodController(rodController);
		}
		
		gadgetsUsed.Clear();
		
		// Clearing these fields forgets the fish without removing it from the fish-area manager.
		// ResetFish does the removal.
		fishNibbling = fishHooked = null;
		if (notifyReady != null)
        {
            notifyReady();
            notifyReady = null;
		}
		
		// CheckBoatTripExpired already moves the player to another spot, whose own equip cycle
		// will start a new round.
		if (CheckBoatTripExpired()) {
			yield break;
		}
		
		SetGearVisible(true);
		UIController.GetInstance().SetState(UILauncher.State.GAME);
		CheckIfEquipmentIsUsable();
	}
	
	/// <summary>
	/// A round can start only when rod, line, hook and bait are all equipped and usable. Otherwise
	/// the EquipmentMissing state reports what is lacking.
	/// </summary>
	void CheckIfEquipmentIsUsable() {
		if (CanUseItem(ItemType.Type.ROD) && 
		    CanUseItem(ItemType.Type.LINE) &&
		    CanUseItem(ItemType.Type.HOOK) &&
		    CanUseItem(ItemType.Type.BAIT)) {
			// The meter scale is based on the weaker of line and rod. For example, a line rated
			// 5000 and a rod rated 8000 give 1/5000.
			tensionMeter.weightScale = 1f / Mathf.Min(currentLine.item_type.max_fish_weight, currentRod.item_type.max_fish_weight);
			SetState(State.Targeting);
		}
		else {
			SetState(State.EquipmentMissing);
		}
	}

	void CheckItemCombination() {
		float minWeight = currentHook.item_type.min_fish_weight;
		if (!currentBait.item_type.attractions.Any(a => {
			if (a.fish_type == null) {
				return false;
			}
			string fishKey = a.fish_type.rarity.ToLower() + "_" + a.fish_type.type.ToLower();
			return a.attraction >= 0.005f && fishAreaManager.GetFishTypeMaxWeight(fishKey) >= minWeight;
		})) {
			TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.BAD_ITEM_COMBINATION, currentHook.item_type.name, currentBait.item_type.name);
		}
	}

	/// <summary>
	/// Runs once, 10 seconds into Attracting. A hook with min_fish_weight 0 skips the check.
	/// Otherwise, if no fish at least that heavy is within 30 units of the hook, a message box is
	/// shown with the player nick and hook name substituted.
	/// </summary>
	void CheckHeavyFish() {
		int minWeight = currentHook.item_type.min_fish_weight;
		// Clearing this stops a pending tutorial hide from closing the message shown below.
		clearTutorialTime = 0;
		if (minWeight == 0) {
			return;
		}

		Vector3 target = hookObject.transform.position;
		if (!fishAreaManager.AnyFishHeavierNear(minWeight, target, 30f)) {
			string message = Localization.Get("tut_noHeavyFish");
			message = message.Replace("%FN", FishingClubInterface.GetInstance().player.nick_name).Replace("%P1%", currentHook.item_type.name);
			UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.INFORMATION, message, new [] { 0 }, new [] { MessageBoxController.ButtonType.GREEN}, new [] { Localization.Get("ok_UC") } );
		}
	}
	
	/// <summary>
	/// The target position is the spot position plus the rod's camera offset rotated into the
	/// spot's frame. The rod transform starts one unit below that target.
	/// </summary>
	void SetRodPositionOnCurrentSpot() {
		//rod is always placed on the fix position and rotated rotated to look for the target
		rodController.targetPosition = currentSpotTransform.position + currentSpotTransform.rotation * rodController.AdjustedCameraPositionOffset;
		rodController.NeutralRotation(currentSpotTransform.forward);
		rodController.transform.position = rodController.targetPosition + Vector3.down;
	}
	
	/// <summary>
	/// Instantiates the rod prefab from the asset bundle, places it at the spot, and waits for the
	/// rod's own Initialize. Only after that are the nooses handed to the line controller and the
	/// rod aimed at the cursor in Idle.
	/// </summary>
	private IEnumerator LoadRod(string rodAssetName) {
		AssetBundleController abc = MonoSingleton<AssetBundleController>.GetInstance();

		Object rodPrefab = null;
		yield return StartCoroutine(abc.LoadAsset(rodAssetName, delegate(Object obj) {
			rodPrefab = obj;
		}));
		
		GameObject rod = Instantiate(rodPrefab) as GameObject;
		rodController = rod.GetComponent<RodController>();

		SetRodPositionOnCurrentSpot();

        yield return StartCoroutine(rodController.Initialize());

		rodController.lineController = lineController;
		lineController.rodNooses = rodController.rodNooses;

		rodController.LookAt(castingCursor.transform.position);
		rodController.SetState(RodController.State.Idle);
	}
	
	/// <summary>
	/// The new hook is hidden until SetGearVisible(true) activates it.
	/// </summary>
	private IEnumerator LoadHook(string hookAssetName) {
		AssetBundleController abc = MonoSingleton<AssetBundleController>.GetInstance();

		Object hookPrefab = null;
		yield return StartCoroutine(abc.LoadAsset(hookAssetName, delegate(Object obj) {
			hookPrefab = obj;
		}));
		
		GameObject hook = Instantiate(hookPrefab, Vector3.zero, Quaternion.identity) as GameObject;
		hookObject = hook.transform;

		hookObject.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Weight limit comes from the line controller only, not from the rod or hook.
	/// </summary>
	public float GetMaxItemWeight() {
		return lineController.maxWeight;
	}
	
	/// <summary>
	/// Called after a catch. It loads prefabs for the server's replacement fish, spawns them, then
	/// re-equips the current equipment without starting a round.
	/// </summary>
	private IEnumerator ReplaceFishAndItems(Fish[] newFish) {
		yield return StartCoroutine(fishAreaManager.LoadFishPrefabs(newFish));
		
		fishAreaManager.CreateNewFish(newFish);
		yield return StartCoroutine(EquipItems(api.equipped_items));
	}
	
	/// <summary>
	/// Files a non-gadget item into currentItems and applies its asset and stats. Rods and hooks
	/// reload models only when the item type id changed. Lines update line data, and plumb or
	/// floater gadgets set bottom-fishing parameters. Each branch recomputes the cursor's max cast
	/// distance or pose setup because items may arrive in any order.
	/// </summary>
	public IEnumerator EquipItem(Item item) {
		Log("Equipping item " + item);
		AssetBundleController abc = MonoSingleton<AssetBundleController>.GetInstance();

		// gadgets must not be filed into currentItems,
		// otherwise the attraction impulse of all gadgets is mixed up.
		if (item.item_type.type != ItemType.Type.GADGET) {
			currentItems[item.item_type.type] = item;
		}
		
		switch(item.item_type.type) {
		case ItemType.Type.ROD:
			// A rod of the same item type keeps its model and, after a spot change, is only moved.
			// Otherwise the old model is destroyed and the new asset path is read from the items
			// config.
			if (rodAssetLoaded == 0 || rodAssetLoaded != item.item_type.id) {
				RemoveRodModel();
				
				yield return StartCoroutine(LoadRod((string)abc.GetAssetConfig("items", "" + item.item_type.id, "rod")["path"]));
				rodAssetLoaded = item.item_type.id;
			} else {
                if (changedSpot) {
					SetRodPositionOnCurrentSpot();
                }
            }
			rodController.SetData(item);
			if (lineController != null) {
				rodController.SetLineColor(lineController.lineColor);
				// Casting range is the shorter of rod cast distance and line length. For example,
				// a rod at 40 and a line at 25 give 25.
				castingCursor.maxDistance = Mathf.Min(rodController.castDistance, lineController.length);
			} else {
				castingCursor.maxDistance = rodController.castDistance;
			}
			break;
		case ItemType.Type.LINE:
			lineController.SetData(abc.GetAssetConfig("items", "" + item.item_type.id, "line"), item);
			if (rodController != null) {
				rodController.SetLineColor(lineController.lineColor);
				castingCursor.maxDistance = Mathf.Min(rodController.castDistance, lineController.length);
			} else {
				castingCursor.maxDistance = lineController.length;
			}
			SetupPoseOrPlumb();
			break;
		case ItemType.Type.HOOK:
			if (hookAssetLoaded == 0 || hookAssetLoaded != item.item_type.id) {
				RemoveHookModel();
				
				string hookAssetName = (string)abc.GetAssetConfig("items", "" + item.item_type.id, "hook")["path"];
				yield return StartCoroutine(LoadHook(hookAssetName));
				hookAssetLoaded = item.item_type.id;
			}
			lineController.SetHook(hookObject);
			break;
		case ItemType.Type.GADGET:
			// A plumb reuses reel_speed_bonus as sink speed and enables bottom fishing with a deep
			// radar scan. A floater reuses reel_speed_bonus as sink speed and repairs_percent as
			// pose distance.
			if (item.item_type.gadget_type == ItemType.GadgetType.PLUMB) {
				currentPlumb = item;
				IsBottomFishing = true;
				plumbSinkSpeed = item.item_type.reel_speed_bonus;
				radarScanDepth = 100f;
			} else if (item.item_type.gadget_type == ItemType.GadgetType.FLOATER) {
				plumbSinkSpeed = item.item_type.reel_speed_bonus;
				poseDistance = item.item_type.repairs_percent;
				currentPlumb = item;
				radarScanDepth = 10f;
			}
			SetupPoseOrPlumb();
			break;
		}
	}
	
	// Report the kits as used so the server removes repaired items.
	// This is called after finishing a round.
	public void ReportUsedKits(System.Action<Item[]> callback) {
		System.Collections.ArrayList usedGadgets = new System.Collections.ArrayList();
		Item rodKit = FindUsedGadgetOfType(ItemType.GadgetType.RODREPAIRKIT);
		if (rodKit != null) {
			usedGadgets.Add(rodKit);
		}

		Item lineKit = FindUsedGadgetOfType(ItemType.GadgetType.LINEREPAIRKIT);
		if (lineKit != null) {
			usedGadgets.Add(lineKit);
		}

		api.InventoryUseItems(currentSpot, usedGadgets, delegate(Item[] items) {
			UpdateCurrentItemsFromEquipment();
            callback.Invoke(items);
        });
	}
	
	// Get a list(Item-arrays) of all items used up in this round. This includes
	// baits, hook, line and gadgets that contributed to the attraction this round.
	System.Collections.ArrayList GetUsedItems() {
		// Contains the current non-gadget items followed by every gadget recorded in gadgetsUsed.
		System.Collections.ArrayList usedItems = new System.Collections.ArrayList();
		usedItems.AddRange(currentItems.Values);
		usedItems.AddRange(gadgetsUsed);
		return usedItems;
	}
	
	/// <summary>
	/// Removes and returns the first used gadget of that kind. Returning straight after Remove
	/// keeps the foreach from advancing over the changed list.
	/// </summary>
	Item FindUsedGadgetOfType(ItemType.GadgetType type) {
		foreach (Item item in gadgetsUsed) {
			if (item.item_type.gadget_type == type) {
				gadgetsUsed.Remove(item);
				return item;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Only updates the data portion of the items (actually everything but the asset)
	/// </summary>
	public void UpdateCurrentItemsFromEquipment() {
		Item[] items = FishingClubInterface.GetInstance().equipped_items;
		if (items == null) {
			return;
		}
		
		foreach (Item item in items) {
			if (item.item_type.type != ItemType.Type.GADGET) {
				if (state == State.ReelIn) {
					// keep current condition, will be updated on catch/escape anyway
					if (currentItems.ContainsKey(item.item_type.type)) {
						Item oldItem = currentItems[item.item_type.type];
						item.condition = oldItem.condition;
					}
					else {
						Debug.LogWarning("No item of type "+item.item_type.type+" seems to be equipped?!");
					}
				}
				currentItems[item.item_type.type] = item;
			}
			else {
				// Matches a used gadget by id. DefaultIfEmpty(null) makes First return null
				// instead of throwing when the gadget was not used this round.
				Item gadget = gadgetsUsed.Where(usedGadget => item.id == usedGadget.id).DefaultIfEmpty(null).First();
				if (gadget != null) {
					if (state == State.ReelIn) {
						item.condition = gadget.condition;
					}
					gadgetsUsed.Remove(gadget);
					gadgetsUsed.Add(item);
				}
			}
		}
		
		// Lets a repaired or newly equipped item end the EquipmentMissing state without a full
		// re-equip.
		if (state == State.EquipmentMissing) {
			CheckIfEquipmentIsUsable();
		}
	}
	
	/// <summary>
	/// Puts the rod into Idle and waits a second before hiding both the float and the plumb.
	/// </summary>
	private IEnumerator LowerRod() {
		if (rodController != null) {
			rodController.SetState(RodController.State.Idle);
			yield return new WaitForSeconds(1f);
			HidePoseOrPlumb(true);
		}
	}
	
	/// <summary>
	/// Detaches pose, plumb and line before destroying the rod, and clears rodAssetLoaded so the
	/// next rod item always loads a model.
	/// </summary>
	void RemoveRodModel() {
		if (rodController != null) {
			HidePoseOrPlumb(true);
			if (lineController != null) {
				lineController.SetStateUndefined();
			}
			Destroy(rodController.gameObject);
			rodController = null;
			rodAssetLoaded = 0;
		}
	}
	
	void RemoveHookModel() {
		if (hookObject != null) {
			Destroy(hookObject.gameObject);
			hookObject = null;
			hookAssetLoaded = 0;
		}
	}
	
	void RemoveLine() {
		lineController.SetData(null, null);
	}
	
	/// <summary>
	/// Both store notifyReady for StartRoundInternal. Only EquipItemsAndStart passes startRound, so
	/// only it begins a round once fish areas are fetched.
	/// </summary>
	public void EquipItemsAndWait(Item[] items, System.Action notifyReady) {
		this.notifyReady = notifyReady;
		StartCoroutine(EquipItems(items));
	}
	
	public void EquipItemsAndStart(Item[] items, System.Action notifyReady) {
		this.notifyReady = notifyReady;
		StartCoroutine(EquipItems(items, true));
	}
	
	/// <summary>
	/// Re-equips from scratch. It resets gadget-driven fishing parameters, lowers the old rod,
	/// rebuilds currentItems item by item and plays a repair sound and effect if rod or line
	/// durability rose. It then fetches fish areas within the usable cast range and optionally
	/// starts a round.
	/// </summary>
	public IEnumerator EquipItems(Item[] items, bool startRound = false) {
		equippingItems = true;
		IsBottomFishing = false;
		poseDistance = 0.5f;
		plumbSinkSpeed = 0.5f;
		radarScanDepth = 10f;
		SetState(State.Undefined);
        
		Log(string.Format("Equipping {0} new items", items.Length));
		
		castingCursor.gameObject.SetActive(false);
		
		// Remembering id and durability lets the code detect a repair. The same item id returning
		// with more durability_left plays the repair sound. The rod is checked first, so at most
		// one repair sound plays.
		float oldRodDurability = 0f;
		int oldRodId = 0;
		if (currentRod != null) {
			oldRodId = currentRod.id;
			oldRodDurability = currentRod.condition.durability_left;
		}

		float oldLineDurability = 0f;
		int oldLineId = 0;
		if (currentLine != null) {
			oldLineId = currentLine.id;
			oldLineDurability = currentLine.condition.durability_left;
		}
		
		// Lowering is only needed when a rod was already equipped.
		if (oldRodId != 0) {
			yield return StartCoroutine(LowerRod());
		}

		if (lineController != null) {
			lineController.SetStateUndefined();
		}
		
		// Equipping a list without a hook leaves the previous hook model in the scene, so it is
		// removed after the loop.
		Item previousHook = currentHook;
		currentItems = new Dictionary<ItemType.Type, Item>();
		currentPlumb = null;
		foreach (Item item in items) {
			yield return StartCoroutine(EquipItem(item));
		}
		if (previousHook != null && currentHook == null) {
			RemoveHookModel();
		}
		
		// HookFish hides the hook renderer while a fish is hooked, so it is turned back on here.
		if (hookObject != null) {
			hookObject.GetComponentInChildren<Renderer>().enabled = true;
		}
		
		bool wasRepaired;
		if (currentRod != null && currentRod.id == oldRodId && currentRod.condition.durability_left > oldRodDurability) {
			AudioController.GetInstance().PlaySound(acRepairRod);
			wasRepaired = true;
		} else if (currentLine != null && currentLine.id == oldLineId && currentLine.condition.durability_left > oldLineDurability) {
			AudioController.GetInstance().PlaySound(acRepairLine);
			wasRepaired = true;
		} else {
			wasRepaired = false;
		}

		if (wasRepaired) {
			RepairEffect();
		}

		SetupPoseOrPlumb();
		
		equippingItems = false;
		changedSpot = false;

		// The fish-area range is the shorter of rod max cast distance and line length, with 30 for
		// whichever is missing. For example, a rod of 60 and a line of 45 give 45, and no rod or
		// line gives 30.
		fishAreaManager.GetFishAreas(currentSpotController,
		                             Mathf.Min(currentRod == null ? 30 : currentRod.item_type.max_cast_distance,
		                                       currentLine == null ? 30 : currentLine.item_type.length),
		                             startRound ? (System.Action)StartRound : null);
	}
	
	/// <summary>
	/// Objects are hidden by moving them to the world origin, not by deactivating them. With force
	/// both go there; otherwise only the one not used by the current mode does.
	/// </summary>
	void HidePoseOrPlumb(bool force) {
		if (poseObject != null && (force || IsBottomFishing)) {
			poseObject.transform.position = Vector3.zero;
		}
		if (plumbObject != null && (force || !IsBottomFishing)) {
			plumbObject.transform.position = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Creates the float and plumb once from the loaded prefabs. It attaches the one matching
	/// IsBottomFishing to the line, parks the other at the origin and copies sink speed and pose
	/// distance to the line controller.
	/// </summary>
	void SetupPoseOrPlumb() {
		if (poseObject == null) {
			poseObject = Instantiate(posePrefab);
		}
		if (plumbObject == null) {
			plumbObject = Instantiate(plumbPrefab);
		}

		if (lineController != null) {
			lineController.SetPose(IsBottomFishing ? plumbObject : poseObject);
			if (IsBottomFishing && poseObject != null) {
				poseObject.transform.position = Vector3.zero;
			} else if (!IsBottomFishing && plumbObject != null) {
				plumbObject.transform.position = Vector3.zero;
			}
			lineController.UsePlumb = IsBottomFishing;
			lineController.PlumbSinkSpeed = plumbSinkSpeed;
			lineController.PoseDistance = poseDistance;
		}

		HidePoseOrPlumb(false);
	}
	
	#region Idle Phase
	/// <summary>
	/// Aims camera and rod at the cursor and remembers that point for later restores. In radar mode
	/// no rod is given to the camera.
	/// </summary>
	void LookAtCastingCursor() {
		Vector3 lookAt = castingCursor.transform.position;
		lastCameraTarget = lookAt;
		cameraController.DesiredLookAt(lookAt, IsUsingRadar ? null : rodController);
		if (rodController != null) {
			rodController.LookAt(lookAt);
		}
		castingCursorLookAt = lookAt;
	}
	
	/// <summary>
	/// Looks up at a point 2 units above the pole, then after 5 seconds returns to the previous
	/// target if still in Targeting.
	/// </summary>
	public void LookAtFlagPole(FlagPole flagPole)
    {
        if (flagPole == null) {
            return;
        }
        
		Vector3 lookAt = flagPole.transform.position + new Vector3(0f, 2f, 0f);
		cameraController.DesiredLookAt(lookAt);
		StartCoroutine(DelayAndLookAtPreviousTarget());
	}

	IEnumerator DelayAndLookAtPreviousTarget() {
		yield return new WaitForSeconds(5f);
		if (state != State.Targeting) {
			yield break;
		}
		Vector3 target = lastCameraTarget;
		cameraController.DesiredLookAt(target, IsUsingRadar ? null : rodController);
		if (rodController != null) {
			rodController.LookAt(target);
		}
	}
	#endregion // Idle Phase

	#region Reeling
	/// <summary>
	/// Keeps the camera at the spot while it and the rod follow the hooked fish.
	/// </summary>
	void LookAtHookedFish() {
		if (fishHooked == null) {
			return;
		}
		Vector3 lookAt = fishHooked.transform.position;
		cameraController.MoveTo(currentSpotTransform.position, false);
		cameraController.DesiredLookAt(lookAt);
		rodController.LookAt(lookAt);
	}
	
	/// <summary>
	/// Puts the camera 3 units from the bait toward the spot and 2 units up. It keeps the camera at
	/// least 2 units above the terrain height at that point, then looks at the bait.
	/// </summary>
	void LookAtBait() {
		if (hookObject == null) {
			Debug.LogError("Trying to look at bait, but hookObject is null!"+
			               "\nState: "+state+
			               "\nCurrent Hook Item: "+currentHook+
			               "\nCurrent Bait Item: "+currentBait+"\n");
			return;
		}
		if (currentSpotTransform == null) {
			Debug.LogError("Trying to look at bait, but currentSpotTransform is null!"+
			               "\nState: "+state+"\n");
			return;
		}
		Vector3 baitPosition = hookObject.transform.position;
		Vector3 diff = currentSpotTransform.position - baitPosition;
		diff.y = 0;
		diff = diff.normalized * 3f + Vector3.up * 2f;
		Vector3 cameraPos = baitPosition + diff;
		
		Terrain terrain = Terrain.activeTerrain;
		// Terrain.activeTerrain must exist in the scene for this step.
		cameraPos.y = Mathf.Max(cameraPos.y, terrain.transform.position.y + terrain.SampleHeight(cameraPos) + 2f);
		
		bool movedTo = cameraController.MoveTo(cameraPos);
		// The attraction mouse-look offset is cleared only once, on the first successful move
		// after entering Attracting.
		if (movedTo && resetAttractionMouseLook) {
			resetAttractionMouseLook = false;
			attractionMouseLook = Vector2.zero;
		}
		cameraController.DesiredLookAt(baitPosition);
	}
	
	/// <summary>
	/// Moves the camera to the precomputed lastBoatPosition and snaps the view onto the boat each
	/// frame during the boat states.
	/// </summary>
	void LookAtBoat() {
		cameraController.MoveTo(lastBoatPosition, true);
		Vector3 boatPos = mobileSpot.boat.transform.position;
		cameraController.LookAtNow(boatPos);
	}
	
	Vector2 attractionMouseLook;
	bool resetAttractionMouseLook = false;
	
	bool hasTakenSnapshot = false;
	/// <summary>
	/// Renders the hooked fish once into a 512x512 texture stored in LastCatchSnapshot. A temporary
	/// camera copied from the player camera is disabled so it draws only on the explicit Render
	/// call. The previous snapshot texture is destroyed, and the active render target is restored
	/// afterwards.
	/// </summary>
	void TakeSnapshot() {
		hasTakenSnapshot = true;
		RenderTexture old_rt = RenderTexture.active;
		GameObject go = new GameObject("Snapshot Camera");
		Camera c = go.AddComponent<Camera>();
		c.CopyFrom(playerCamera);
		// Aspect 1 matches the square render texture.
		c.aspect = 1;
		c.enabled = false;
		
		fishHooked.SetStraight();
		Vector3 fishPos = fishHooked.GetCenter();
		// The fish is straightened and the camera placed at 1.1 fish lengths along its negative
		// right axis, looking at its center.
		Vector3 camPos = fishPos - fishHooked.transform.right * fishHooked.Length * 1.1f;
		c.transform.position = camPos;
		c.transform.rotation = Quaternion.LookRotation((fishPos - camPos).normalized, Vector3.up);

		RenderTexture rt = RenderTexture.GetTemporary(512, 512, 16);
		if (rt != null) {
			c.targetTexture = rt;
			RenderTexture.active = rt;
			c.Render();
			
			Texture2D image = new Texture2D(rt.width, rt.height, TextureFormat.RGB24, true);
			image.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
			image.Apply();
			
			if (LastCatchSnapshot != null) {
				Destroy(LastCatchSnapshot);
			}
			LastCatchSnapshot = image;
			
			RenderTexture.active = old_rt;
			RenderTexture.ReleaseTemporary(rt);
		}
		
		Destroy(go);
		fishHooked.RestoreAnimation();
	}
	
	public Texture2D LastCatchSnapshot { get; private set; }
	
	/// <summary>
	/// Frames the landed fish below the rod tip. The camera distance is chosen so 0.9 of the fish
	/// length fits half the field of view. The prevStateTimer argument lets timed events fire
	/// exactly once when stateTimer crosses their threshold.
	/// </summary>
	void LookAtCatch(float prevStateTimer = 0f) {
		if(fishHooked == null) {
			return;
		}
		Vector3 fishPos = GetRodTopPosition();
		Vector3 pullOutPosition = lineController.PullOutPosition;
		
		fishPos.y = pullOutPosition.y - fishHooked.Length * 0.5f;
		Vector3 diff = Quaternion.AngleAxis(currentSpotController.catchViewAngle, Vector3.up) * -rodController.transform.forward;
		diff.y = 0;
		// For a 60 degree field of view, sin(30°) = 0.5, so a 1 m fish gives a distance of 0.9 /
		// 0.5 = 1.8 m.
		float distance = fishHooked.Length * 0.9f / Mathf.Sin(playerCamera.fieldOfView / 2.0f * Mathf.Deg2Rad);
		diff = diff.normalized * distance;
		// diff.y is zero after flattening, so this always lifts the camera 0.5 above the fish
		// height.
		diff.y = Mathf.Max(diff.y, 0.5f);
		
		cameraController.MoveTo(fishPos + diff);
		cameraController.DesiredLookAt(fishPos);

		// Depth of field turns on as stateTimer crosses 1.5 s. Because of the else-if, the
		// snapshot is taken on a later frame once stateTimer reaches 3 s, and only once per catch.
		if (stateTimer >= 1.5f && prevStateTimer < 1.5f) {
			cameraController.EnableDepthOfField(true);
		}
		else if (stateTimer >= 3.0f && !hasTakenSnapshot) {
			TakeSnapshot();
		}
	}

	/// <summary>
	/// Returns the camera to the spot and aims at a water-level point 10 units ahead.
	/// </summary>
	void ResetCamera() {
		Vector3 startPos = currentSpotTransform.position + currentSpotTransform.forward * 10f;
		startPos.y = 0f;

		cameraController.MoveTo(currentSpotTransform.position, true);
		cameraController.DesiredLookAt(startPos, rodController);
        lastCameraTarget = startPos;
	}

	/// <summary>
	/// Zeroes tension and fish strength on the meter and stops the nibble twitch.
	/// </summary>
	void ResetTensionMeter() {
		tensionMeter.tension = 0f;
		tensionMeter.fishStrength = 0f;
		tensionMeter.StopTwitching();
		lineDistance.Reset();
	}
	#endregion
	
	/// <summary>
	/// Each loop plays only if its clip loaded, at the volumes configured on this component.
	/// </summary>
	public void StartMusicAndAmbience() {
		if (acAmbience != null) {
			AudioController.GetInstance().PlaySound(AudioController.Channel.Ambience, acAmbience, true, ambienceVolume);
		}
		
		if (acIngameMusic != null) {
			AudioController.GetInstance().PlaySound(AudioController.Channel.Music, acIngameMusic, true, ingameMusicVolume);
		}
	}
	
	/// <summary>
	/// Does nothing unless prefabRepairEffect is set. The effect is attached to whichever of rod
	/// and hook exist.
	/// </summary>
	void RepairEffect() {
		if (prefabRepairEffect != null) {
			Transform repairEffect = Instantiate(prefabRepairEffect);
			RepairEffect re = repairEffect.GetComponent<RepairEffect>();
			if (rodController != null) {
				re.SetRodController(rodController);
			}
			if (hookObject != null) {
				re.SetHookTransform(hookObject);
			}
		}
	}

	/// <summary>
	/// Starts tension at criticalMinTensionPoint, clears fish, strike count and reel boost, and
	/// shows the cursor in casting mode with radar matching IsUsingRadar.
	/// </summary>
	void SetupTargeting() {
		targetTension = _tension = criticalMinTensionPoint;
		ResetFish();
		numStrikes = 0;
		reelSpeedBoost = 0;
		rodController.SetState(RodController.State.Targeting);
		castingCursor.gameObject.SetActive(true);
		castingCursor.mode = CastingCursor.Mode.Casting;
		castingCursor.EnableRadar(IsUsingRadar, false);
		TextNotification.GetInstance().FadeOut();
	}
	
	/// <summary>
	/// Lifts the camera 60 units above and 15 behind the spot for a top-down radar view.
	/// </summary>
	void SetupFishRadarCamera() {
		cameraController.MoveTo(currentSpotTransform.position + Vector3.up * 60f + currentSpotTransform.forward * -15f, true);
		if (!castingCursorLookAt.HasValue) {
			castingCursorLookAt = currentSpotTransform.position + currentSpotTransform.forward * 20f;
		}
		cameraController.DesiredLookAt(castingCursorLookAt.Value);
	}

	/// <summary>
	/// Switches to the nautical map camera and UI. It centers the map on the scene object "Spot_12"
	/// flattened to y = 0, using a fixed fallback point when that lies at the origin. The result is
	/// clamped to the map and the camera placed 800 units above it.
	/// </summary>
	void OpenBoatTargetSelection() {
		playerCamera.gameObject.SetActive(false);
		nauticalMapCamera.gameObject.SetActive(true);
		UIController.GetInstance().SetState(UILauncher.State.NAUTIC_MAP);
		
		Vector3 initialPos = GameObject.Find("Spot_12").transform.position; // XXX: hard coded number!
		initialPos.y = 0;
		if (initialPos == Vector3.zero) {
			initialPos = new Vector3(1000f, 0, 415f);
		}
		bool[] arrows;
		initialPos = ClampToCamera(initialPos, out arrows);
		UIController.GetInstance().ShowNauticalMapArrows(arrows);
		nauticalMapCamera.transform.position = initialPos + Vector3.up * 800;
		if (currentSpotTransform) {
			nauticalMapPin.position = currentSpotTransform.position;
		}
	}
	
	/// <summary>
	/// Succeeds only when the cursor is at a valid spot. The mobile spot is moved there at height
	/// 2.5 and turned to face islandCenter. The map then closes into BoatCastOff and the boat hire
	/// is reported to the server straight away.
	/// </summary>
	public bool TrySetBoatTarget() {
		if (castingCursor.state == CastingCursor.State.Valid) {
			// take position from casting cursor: valid positions should also be alright for boat target
			Vector3 position = castingCursor.transform.position;
			position.y = 2.5f;

			Transform boatTarget = mobileSpot.transform;
			boatTarget.position = position;
			boatTarget.rotation = Quaternion.LookRotation((islandCenter - position).normalized);
			
			nauticalMapPin.position = position;
			
			CloseBoatTargetSelection(State.BoatCastOff);
			ReportGadgetUse(FindGadget(ItemType.GadgetType.BOATHIRE));
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Restores the player camera and game UI, then enters the given state, Targeting by default.
	/// </summary>
	public void CloseBoatTargetSelection(State state = State.Targeting) {
		playerCamera.gameObject.SetActive(true);
		nauticalMapCamera.gameObject.SetActive(false);
		UIController.GetInstance().SetState(UILauncher.State.GAME);

		SetState(state);
	}
	
	/// <summary>
	/// Gear visibility is switched through the camera's culling mask for the "Rod" and "Line"
	/// layers. The line is set to undefined or idle to match, and the hook and float objects are
	/// toggled.
	/// </summary>
	void SetGearVisible(bool visible) {
		// One bit per layer, combined. OR-ing shows both layers and AND-ing with the complement
		// hides both.
		int layerMask = (1 << LayerMask.NameToLayer("Rod")) + (1 << LayerMask.NameToLayer("Line"));
		if (visible) {
			playerCamera.cullingMask |= layerMask;
		} else {
			playerCamera.cullingMask &= ~layerMask;
		}

		if (lineController != null) {
			if (!visible) {
				lineController.SetStateUndefined();
			} else {
				lineController.SetupLineForIdle();
			}
		}
		if (hookObject) {
			hookObject.gameObject.SetActive(visible);
		}
		if (poseObject) {
			poseObject.gameObject.SetActive(visible);
		}
	}

	public bool CanCast() {
		return state == State.Targeting && castingCursor.state == CastingCursor.State.Valid;
	}

	public void Cast() {
		if (CanCast()) {
			SetState(State.Casting);
		}
	}
	
	/// <summary>
	/// A strike needs an Attracting state, a nibbling fish and an open strike window from
	/// StartStrike.
	/// </summary>
	public bool CanStrike() {
		return state == State.Attracting && fishNibbling != null && canStrike;
	}
	
	public void Strike()
	{
		if (CanStrike()) {
			HookFish(fishNibbling);
		}
	}
	
	/// <summary>
	/// The default value has complete false. Only the constructor, called from the CaughtFish
	/// reply, sets it true, which ends the wait in WaitForCatchResult.
	/// </summary>
	struct CaughtFishResult {
		public bool complete;
		public Fish fish;
		public Fish[] newFish;
		public PlayerRankPage[] pages;
		
		public CaughtFishResult(Fish fish, Fish[] newFish, PlayerRankPage[] pages) {
			complete = true;
			this.fish = fish;
			this.newFish = newFish;
			this.pages = pages;
		}
	}

	CaughtFishResult caughtFishResult;

	/// <summary>
	/// Consumes hook, bait and plumb and any XP or SC booster. It saves fish-area positions before
	/// the server call and sends the catch with reel time and used items. It returns at once; the
	/// result arrives later in caughtFishResult.
	/// </summary>
	public bool CatchFish(FishController fc = null) {
		if (fc != null) {
			fishHooked = fc;
		}
		if (fishHooked == null) {
			return false;
		}
		
		currentHook.Use();
		currentBait.Use();
		if (currentPlumb != null) {
			currentPlumb.Use();
		}
		
		TryToUseItem(ItemType.GadgetType.XPBOOSTER);
		TryToUseItem(ItemType.GadgetType.SCBOOSTER);

        //XXX: Important, so that we have the positions, that were set when we found the fish
        //     we need them to detect hook up exploits
        fishAreaManager.SaveFishAreaPositions();
		
		Fish fishToCatch = fishHooked.fish;
		// Resetting first makes WaitForCatchResult wait for this request's reply and not reuse the
		// previous catch.
		caughtFishResult = new CaughtFishResult();
		int retry = 1; // request the fish only twice - server wouldn't allow retrieving the same fish more than 3 times
		api.CaughtFish(
			currentSpot, fishToCatch, reelInTime, GetUsedItems(),
			retry,
			delegate (Fish[] newFish, PlayerRankPage[] _pages) {
			caughtFishResult = new CaughtFishResult(fishToCatch, newFish, _pages);
		});
		
		return true;
	}
    /// <summary>
    /// Polls each frame until the server reply arrives, showing the weighing message once after one
    /// second. It then posts chat catch messages, clears fish, spawns the replacement fish and
    /// re-equips items, and opens the FISH_CAUGHT modal.
    /// </summary>
    IEnumerator WaitForCatchResult() {
        float t = Time.time + 1;
        bool notificationShown = false;
        while(!caughtFishResult.complete) {
            if(!notificationShown && Time.time >= t) {
                TextNotification notification = TextNotification.GetInstance();
                if(notification != null) {
                    notification.WeighFishMessage();
                }
                notificationShown = true;
            }
            yield return null;
        }

		ChatController chatController = ChatController.GetInstance();
		if (chatController != null) {
			// Fish with a rarity index of 1 or more get an extra catch message of kind 2 before
			// the standard kind 1 message.
			if (FishType.GetRarityIndex(caughtFishResult.fish.fish_type.rarity) >= 1) {
				chatController.EnqueueCatchMessage(2, caughtFishResult.fish);
			}
			chatController.EnqueueCatchMessage(1, caughtFishResult.fish);
		}

        ResetFish();
        StartCoroutine(ReplaceFishAndItems(caughtFishResult.newFish));

        UIController.GetInstance().ShowModal("FISH_CAUGHT");

	}
	
	/// <summary>
	/// Resets the timed transition and drag flag, then runs the entry code for the new state. Cases
	/// that end on their own set nextState and stateDuration so Update advances them. Chains run
	/// ItemsBroke→Escape→EscapeComplete, Catch→CatchComplete, NoCatch→NoCatchComplete→Targeting and
	/// BoatCastOff→BoatArrive→BoatArriveComplete.
	/// </summary>
	public void SetState(State state) {
		stateDuration = 0;
		nextState = State.Undefined;
		stateTimer = 0;
		mouseTargetDragging = false;

		switch (state) {
		case State.StartupComplete:
			Spot spot = MonoSingleton<ConfigController>.GetInstance().CurrentSpot;
			if (spot != null) {
				EnterSpot(spot);
			}
			break;
		case State.EquipmentMissing:
			if (acIngameMusic != null) {
				AudioController.GetInstance().PlaySound(AudioController.Channel.Music, acIngameMusic, true, ingameMusicVolume);
			}
			if (rodController != null) {
				rodController.SetState(RodController.State.Idle);
			}
			// Only the first missing or unusable item is reported, checked in the order rod, line,
			// hook. If those three pass, bait is assumed to be the missing one.
			List<ItemType.Type> missingTypes = new List<ItemType.Type>();
			if (currentRod == null || !currentRod.condition.CanUse()) {
				missingTypes.Add(ItemType.Type.ROD);
			} else if (currentLine == null || !currentLine.condition.CanUse()) {
				missingTypes.Add(ItemType.Type.LINE);
			} else if (currentHook == null || !currentHook.condition.CanUse()) {
				missingTypes.Add(ItemType.Type.HOOK);
			} else {
				missingTypes.Add(ItemType.Type.BAIT);
			}
			if (!tutorialActive)
				TextNotification.GetInstance().EquipItemsMessage(missingTypes.ToArray());
			break;
		case State.Targeting:
			if (acIngameMusic != null) {
				AudioController.GetInstance().PlaySound(AudioController.Channel.Music, acIngameMusic, true, ingameMusicVolume);
			}
			TextNotification.GetInstance().Clear();
			kotsController.resetKotsMessage = true;
			// Radar mode uses the overhead camera; otherwise the camera returns to the spot.
			if (IsUsingRadar) {
				SetupFishRadarCamera();
			} else {
				cameraController.MoveTo(currentSpotTransform.position, true);
			}
			SetupTargeting();

			lineDistance.SetVisible(true);
			break;
		case State.Casting:
			lineDistance.SetVisible(false);
			UIController.GetInstance().HideSign();
			cameraController.MoveTo(currentSpotTransform.position, true);
			castingCursor.EnableRadar(false, true);
			castingCursor.gameObject.SetActive(false);
			if (IsUsingRadar) {
				AudioController.GetInstance().PlaySound(AudioController.Channel.SoundEffect, acSonarOff, false, 0.2f);
			}
			IsUsingRadar = false;
			// Sends the distance from rod to cursor with the casting event.
			Analytics.CustomEvent("Attraction:Casting", GetDistanceToRod(castingCursor.transform.position));
			TextNotification.GetInstance().FadeOut();
			LookAtCastingCursor();
			// The rod calls back when the cast finishes, and that callback moves on to Attracting.
			rodController.Cast(castingCursor.transform.position, () => SetState(State.Attracting));
			ReplayController.StartRecording();
			break;
		case State.Attracting:
			ChatController chatController = ChatController.GetInstance();
			if (chatController != null)
				chatController.EnableUI(true);
			lineDistance.SetVisible(true);
			tensionMeter.SetVisible(true);
			rodController.SetState(RodController.State.Reel);
			resetAttractionMouseLook = true;
			break;
		// Entering ReelIn clears fish state, reel timers and the emergency popup flags. HookFish
		// sets fishHooked only after this call, so it survives.
		case State.ReelIn:
			ResetFish();
			reelInTime = 0;
			timeFreeReelIn = 0;
			emergencyRodRepairWasShown = emergencyLineRepairWasShown = false;
			break;
		// Waits 3 seconds before the escape sequence.
		case State.ItemsBroke:
			nextState = State.Escape;
			stateDuration = 3f;
			break;
		case State.Escape:
			UIController.GetInstance().ShowSign();
			AudioController.GetInstance().Stop(AudioController.Channel.Music);
			AudioController.GetInstance().PlayJingle(acEscapeStinger, true);
			tensionMeter.SetVisible(false);
			lineDistance.SetVisible(false);
			if (!tutorialActive)
				TextNotification.GetInstance().FishGotAwayMessage();
			// The escape lasts exactly as long as the stinger clip, which must have loaded.
			stateDuration = acEscapeStinger.length;
			nextState = State.EscapeComplete;
			break;
		case State.EscapeComplete:
			TextNotification.GetInstance().Clear();
			ResetTensionMeter();
			ResetCamera();
			// An escaped hooked fish uses up hook, bait and plumb and is reported as lost. With no
			// hooked fish only the bait is used. In both cases the server reply re-equips and
			// starts the next round.
			if (fishHooked != null) {
				currentHook.Use();
				currentBait.Use();
				if (currentPlumb != null) {
					currentPlumb.Use();
				}
				api.LostFish(currentSpot, fishHooked.fish, GetUsedItems(), delegate(Item[] items) {
					StartCoroutine(EquipItems(items, true));
				});
				Analytics.CustomEvent(string.Format("Reeling:FishEscaped:{0:d}", fishHooked.fish.fish_type.id));
			} else {
				currentBait.Use();
				api.InventoryUseItems(currentSpot, GetUsedItems(), delegate(Item[] items) {
					StartCoroutine(EquipItems(items, true));
				});
			}
			break;
		case State.Catch:
			hasTakenSnapshot = false;
			TextNotification.GetInstance().Clear();
			// The catch sequence lasts 2 seconds less than the stinger, with a separate stinger
			// for EPIC fish.
			if(fishHooked.fish.fish_type.rarity == "EPIC") {
				AudioController.GetInstance().PlayJingle(acCatchSpecialStinger, true);
				stateDuration = acCatchSpecialStinger.length - 2f;
			} else {
				AudioController.GetInstance().PlayJingle(acCatchStinger, true);
				stateDuration = acCatchStinger.length - 2f;
			}
			tensionMeter.SetVisible(false);
			lineDistance.SetVisible(false);
			rodController.SetState(RodController.State.PullOut);
            fishHooked.SetState(FishController.State.PullOut);
			nextState = State.CatchComplete;
			// fishHooked must be set here. CatchFish sends the server request while the pull-out
			// animation plays.
			CatchFish();
			break;
		case State.CatchComplete:
			cameraController.EnableDepthOfField(false);
			UIController.GetInstance().ShowSign();
			ResetTensionMeter();
			RemoveHookedFish();
			ResetCamera();
			rodController.SetState(RodController.State.Idle);
            // The next round starts only after the server reply, through ReplaceFishAndItems.
            StartCoroutine(WaitForCatchResult());
			break;
		case State.NoCatch:
			UIController.GetInstance().ShowSign();
			AudioController.GetInstance().PlayJingle(acEscapeStinger, false);
			tensionMeter.SetVisible(false);
			lineDistance.SetVisible(false);
			if (fishNibbling != null) {
				SetNibblingFish(null);
			}
			rodController.SetState(RodController.State.PullOut);
			// Leaves NoCatch after 0.1 s, then waits 3 s in NoCatchComplete before targeting
			// again.
			stateDuration = 0.1f;
			nextState = State.NoCatchComplete;
			break;
		case State.NoCatchComplete:
			ResetTensionMeter();
			ResetCamera();
			stateDuration = 3f;
			nextState = State.Targeting;
			break;
		case State.BoatTargeting:
			OpenBoatTargetSelection();
			castingCursor.gameObject.SetActive(true);
			castingCursor.mode = CastingCursor.Mode.BoatTarget;
			castingCursor.EnableRadar(false, false);

			TutorialController tc = TutorialController.GetInstance();
			Tutorial tutorial = Tutorial.GetInstance();
			// The drag hint appears only when the tutorial event is active and no other hint is
			// showing, with a finger shown at screen center.
			if (tc.IsEventActive(TutorialEvent.TEvent.MT_NAUTIC_DRAG) && tutorial.GetCurrentEvent() == TutorialEvent.TEvent.NONE) {
				tutorial.ShowEvent(TutorialEvent.TEvent.MT_NAUTIC_DRAG);
				tutorial.SetFingerScreenPos(new Vector3(Screen.width / 2, Screen.height / 2, 0));
			}
			break;
		case State.BoatCastOff:
			stateDuration = 3f;
			nextState = State.BoatArrive;
			castingCursor.gameObject.SetActive(false);
			// CastOff returns a boat position. The camera is placed 10 units behind and 3 above
			// it, and gear is hidden for the 3 second trip.
			lastBoatPosition = mobileSpot.boat.GetComponent<BoatTripAnimation>().CastOff(!IsOnBoatTrip, stateDuration);
			lastBoatPosition += mobileSpot.boat.transform.forward * -10f + Vector3.up * 3f;
			SetGearVisible(false);
			AudioController.GetInstance().PlaySound(acBoatCastOff);
			break;
		case State.BoatArrive:
			stateDuration = 3f;
			nextState = State.BoatArriveComplete;
			// The arrival camera sits 30 ahead, 20 to the right and 3 above the boat's returned
			// position.
			lastBoatPosition = mobileSpot.boat.GetComponent<BoatTripAnimation>().Arrive(mobileSpot.transform, stateDuration * 1f);
			lastBoatPosition += mobileSpot.boat.transform.forward * 30f + mobileSpot.boat.transform.right * 20f + Vector3.up * 3f;
			AudioController.GetInstance().PlaySound(acBoatArrive);
			break;
		case State.BoatArriveComplete:
			mobileSpot.boat.GetComponent<BoatTripAnimation>().Stop();
			// Enters the spot the api returns for id 12, then shows gear again.
			EnterSpot(api.GetSpot(12));
			SetGearVisible(true);
			break;
		}
		_state = state;
	}
	
	/// <summary>
	/// Aborts only from Attracting or ReelIn. It stops the replay and music and resets the UI and
	/// camera. While attracting, used items are reported without a fish. While reeling, hook, bait
	/// and plumb are consumed, the fish swims off and is reported as lost. Either server reply
	/// re-equips and starts a new round.
	/// </summary>
	public void CancelRound() {
		if (state != State.Attracting && state != State.ReelIn) {
			return;
		}
		ReplayController.StopRecording(false);
		TutorialController.GetInstance().SendGameEvent(TutorialController.GameEvent.CATCH_ABORTED);
		AudioController.GetInstance().Stop(AudioController.Channel.Music);
		AudioController.GetInstance().PlayJingle(acEscapeStinger, true);
		ResetTensionMeter();
		tensionMeter.SetVisible(false);
		lineDistance.SetVisible(false);
		ResetCamera();
		UIController.GetInstance().ShowSign();
		castingCursor.gameObject.SetActive(false);
		if (state == State.Attracting) {
			SetState(State.Undefined);
			ResetFish();
			api.InventoryUseItems(currentSpot, GetUsedItems(), delegate(Item[] items) {
				StartCoroutine(EquipItems(items, true));
			});
			Analytics.CustomEvent("Reeling:Abort:Attraction", lineDistance.distance);
		} else {
			currentHook.Use();
			currentBait.Use();
			if (currentPlumb != null) {
				currentPlumb.Use();
			}
			fishHooked.SetState(FishController.State.Swim);
			SetState(State.Undefined);
			api.LostFish(currentSpot, fishHooked.fish, GetUsedItems(), delegate(Item[] items) {
				fishHooked = null;
				ResetFish();
				StartCoroutine(EquipItems(items, true));
			});
			Analytics.CustomEvent("Reeling:Abort:Hooked", lineDistance.distance);
			TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.CANCEL_ROUND);
		}
	}
	
	/// <summary>
	/// Removes the fish from the fish-area manager as well as clearing the reference.
	/// </summary>
	void RemoveHookedFish() {
		if (fishHooked != null) {
			fishAreaManager.RemoveFish(fishHooked);
			fishHooked = null;
		}
	}
	
	/// <summary>
	/// Clears hooked and nibbling fish and lets the fish-area manager reset its fish relative to
	/// the hook.
	/// </summary>
	void ResetFish() {
		Log("ResetFish");

		RemoveHookedFish();
		SetNibblingFish(null);
		fishAreaManager.ResetFish(hookObject);
	}
	
	/// <summary>
	/// Thin wrappers over Unity's mouse input, used by the camera and map drag code.
	/// </summary>
	public bool GetMouseButtonDown(int n) {
		return Input.GetMouseButtonDown(n);
	}
	public bool GetMouseButtonUp(int n) {
		return Input.GetMouseButtonUp(n);
	}
	public bool GetMouseButton(int n) {
		return Input.GetMouseButton(n);
	}
	
	/// <summary>
	/// The action button is the on-screen control for reeling and jerking.
	/// </summary>
	public bool ActionButtonHeld() {
		return ActionButton.GetInstance().IsButtonPressed();
	}
	
	/// <summary>
	/// Hooks the nibbling fish unless it is heavier than the hook's max_fish_weight. A too-heavy
	/// fish swims away, its ticksBeforeNextAttraction is set to int.MaxValue and a message is
	/// shown. On success the state becomes ReelIn, the line length jumps to the fish distance, and
	/// the reel loop is chosen by rarity.
	/// </summary>
	void HookFish(FishController fc) {
		
		SetNibblingFish(null);
		
		if (fc.fish.weight > currentHook.item_type.max_fish_weight) {
			// wow, this is too heavy! you escaped because your hook can't stand the weight!
			fc.ticksBeforeNextAttraction = int.MaxValue;
			fc.SetState(FishController.State.Swim);
			TextNotification.GetInstance().FishTooHeavyMessage();
			Analytics.CustomEvent(string.Format("Attraction:FishEscaped:{0:d}", fc.fish.fish_type.id));
		} else {
			
			// Hides the hook mesh while the fish carries it. EquipItems turns it back on.
			hookObject.GetComponentInChildren<Renderer>().enabled = false;
			
			SetState(State.ReelIn);
			fishHooked = fc;
            fishHooked.SetState(FishController.State.Hooked);
			lineController.currentLength = GetDistanceToRod(fishHooked.transform.position);
			lineController.SetHooked();
			
			AudioController.GetInstance().PlaySound(acHook);
			AudioController.GetInstance().Stop(AudioController.Channel.Music);
			// Rarity index below 3 uses the normal reel loop; higher uses the special one.
			AudioController.GetInstance().PlayMusic(FishType.GetRarityIndex(fc.fish.fish_type.rarity) < 3 ? acReelLoop : acReelLoopSpecial);
			
			Analytics.CustomEvent(string.Format("Attraction:Hooked:{0:d}", fishHooked.fish.fish_type.id));
			
			// init boosters
			foreach (Item item in FishingClubInterface.GetInstance().equipped_items) {
				ItemType.GadgetType type = item.item_type.gadget_type;
				if (type == ItemType.GadgetType.REELBOOSTER) {
					item.Use();
				}
			}
   		}
	}
	
	void TurnTargetCam(float angle) {
		// avoid pivot targeting the player
		Vector3 forward = cameraController.targetRotation * currentSpotTransform.forward;
		float currentAngle = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
		if (angle < 0f) {
			angle = Mathf.Max(angle, Mathf.Min(0f, -90f - currentAngle));
		} else {
			angle = Mathf.Min(angle, Mathf.Max(0f, 90f - currentAngle));
		}
		cameraController.targetRotation = Quaternion.AngleAxis(angle, Vector3.up) * cameraController.targetRotation;
	}
	
	enum Gesture {
		None,
		SwipeLeft,
		SwipeRight,
		SwipeUp,
		SwipeDown,
		Tap,
		DoubleTap
	}
	
	Vector2 swipeStart;
	float timeLastTap = 0;
	
	Gesture currentGesture = Gesture.None;
	
	float swipeThreshold = 40;
	float doubleTapThreshold = 0.3f;
	
	void calculateGesture() {
		currentGesture = Gesture.None;
		if (Input.touchCount != 1) {
			return;
		}
		Touch touch = Input.GetTouch(0);
		if (touch.phase == TouchPhase.Began) {
			swipeStart = touch.position;
		}
		else if (touch.phase == TouchPhase.Ended) {
			Vector2 diff = touch.position - swipeStart;
			if (diff.magnitude > swipeThreshold) 
			{
				if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y)) 
				{
					currentGesture = (diff.x > 0 ? Gesture.SwipeRight : Gesture.SwipeLeft);
				} 
				else 
				{
					currentGesture = (diff.y > 0 ? Gesture.SwipeUp : Gesture.SwipeDown);
				}
			} 
			else 
			{
				if (Time.time < timeLastTap + doubleTapThreshold) 
				{
					currentGesture = Gesture.DoubleTap;
				} 
				else 
				{
					currentGesture = Gesture.Tap;
				}
				timeLastTap = Time.time;
			}
		}
	}
	
	Vector3 mouseTargetDragStart;
	/// <summary>
	/// Drag state shared by the camera drag and the nautical map. mouseTargetDragStart holds a ray
	/// direction for the camera and a map point for the nautical map.
	/// </summary>
	bool mouseTargetDragging = false;
	bool mouseTargetHasDragged = false;
	
	/// <summary>
	/// Rotates the camera by the angle between the pressed ray and the current mouse ray, so the
	/// point grabbed on mouse-down stays under the cursor. The roll is then removed.
	/// </summary>
	void DragCameraView() {
		if (GetMouseButtonDown(0)) {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			mouseTargetDragStart = ray.direction;
			mouseTargetDragging = true;
			mouseTargetHasDragged = false;
		} else if (GetMouseButtonUp(0)) {
			mouseTargetDragging = false;
		}
		
		if (GetMouseButton(0) && mouseTargetDragging) {
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			// FromToRotation gives the turn needed to bring the current ray back onto the start
			// ray. Applying it to the camera rotation drags the view.
			Quaternion q = Quaternion.FromToRotation(ray.direction, mouseTargetDragStart);
			Vector3 dir = q.eulerAngles;
			if (dir.sqrMagnitude > Mathf.Epsilon) {
				mouseTargetHasDragged = true;
			}
			q *= playerCamera.transform.rotation;
			Vector3 qEuler = q.eulerAngles;
			// Zeroing z removes roll that the combined rotation can introduce.
			qEuler.z = 0f;
			q.eulerAngles = qEuler;
			
			cameraController.targetRotation = q;
		}
	}
	
	/// <summary>
	/// Per-state input. Targeting aims the rod and allows dragging once the camera rests.
	/// Attracting cranks and tracks free reel time. NoCatch and Catch crank until fully reeled.
	/// ReelIn jerks during the first second or while the button is held. BoatTargeting drags the
	/// nautical map and drives its tutorial hints.
	/// </summary>
	void HandleInput() {
		switch (state) {
		case State.Targeting:
			if (!cameraController.IsResting()) {
				return;
			}
			rodController.LookAt(castingCursor.transform.position);

				DragCameraView();
			if (clearTutorialTime > 0 && stateTimer >= clearTutorialTime) {
				clearTutorialTime = 0;
				Tutorial.GetInstance().HideEvent();
			}
			break;
		case State.Attracting:
			// While held, timeFreeReelIn grows at real time. When released it shrinks three times
			// as fast, never below 0.
			if (ActionButtonHeld()) {
				rodController.TurnCrank(true);
				timeFreeReelIn += Time.deltaTime;
			} else {
				rodController.TurnCrank(false);
				timeFreeReelIn = Mathf.Max(0, timeFreeReelIn - Time.deltaTime * 3f);
			}

				DragCameraView();
			break;
		case State.NoCatch:
		case State.Catch:
			rodController.TurnCrank(!lineController.IsFullyReeledIn());
			break;
		case State.ReelIn:
			rodController.HandleJerk(stateTimer < 1f || ActionButtonHeld());
			break;
		case State.BoatTargeting: {
			// Projects the mouse onto the y = 0 plane seen by the map camera.
			Ray ray = nauticalMapCamera.ScreenPointToRay(Input.mousePosition);
			float dist;
			Plane plane = new Plane(Vector3.up, Vector3.zero);
			plane.Raycast(ray, out dist);
			nauticalMapPos = ray.GetPoint(dist);
			
			if (clearTutorialTime > 0 && stateTimer >= clearTutorialTime) {
				clearTutorialTime = 0;
				Tutorial.GetInstance().HideEvent();
			}

			// Either mouse button starts or ends a map drag.
			if (GetMouseButtonDown(1) || GetMouseButtonDown(0)) {
				mouseTargetDragStart = nauticalMapPos;
				mouseTargetDragging = true;
				mouseTargetHasDragged = false;
			} else if (GetMouseButtonUp(1) || GetMouseButtonUp(0)) {
				mouseTargetDragging = false;
			}

			if (GetMouseButton(1) || GetMouseButton(0)) {
				
				if (mouseTargetDragging) {
					Vector3 delta = nauticalMapPos - mouseTargetDragStart;
					if (delta.sqrMagnitude > Mathf.Epsilon) {
						mouseTargetHasDragged = true;

						Tutorial tut = Tutorial.GetInstance();
						TutorialController tc = TutorialController.GetInstance();
						if (tut.GetCurrentEvent() == TutorialEvent.TEvent.MT_NAUTIC_DRAG) {
							tut.HideEvent();
						} else if (tut.GetCurrentEvent() == TutorialEvent.TEvent.NONE &&
						           tc.IsEventActive(TutorialEvent.TEvent.MT_NAUTIC_GO) &&
						           castingCursor.state == CastingCursor.State.Valid) {
							tc.ShowEvent(TutorialEvent.TEvent.MT_NAUTIC_GO);
						} else if (tut.GetCurrentEvent() == TutorialEvent.TEvent.MT_NAUTIC_GO &&
						           castingCursor.state == CastingCursor.State.Invalid) {
							tut.HideEvent();
						}
					}
					MoveNauticalMap(delta);
				}
			}
			break;
		}}
	}
	
	/// <summary>
	/// Moves the map camera opposite to the drag so the map follows the pointer. It clamps the
	/// position, updates the edge arrows and shows the new coordinates.
	/// </summary>
	public void MoveNauticalMap(Vector3 delta) {
		
		Vector3 newPosition = nauticalMapCamera.transform.position - delta;
		
		bool[] arrows;
		newPosition = ClampToCamera(newPosition, out arrows);
		UIController.GetInstance().ShowNauticalMapArrows(arrows);

		nauticalMapCamera.transform.position = newPosition;
		TextNotification.GetInstance().BoatTargetCoordinates(newPosition);
	}
	
	/// <summary>
	/// Clamps x and z to the map minus a 75 unit border, so both stay within 75..1925. Each arrow
	/// flag is true while there is still room to move toward that edge, in the order left, right,
	/// down, up.
	/// </summary>
	Vector3 ClampToCamera(Vector3 p, out bool[] arrows) {
		float height = nauticalMapCamera.orthographicSize * 2;
		float width = height * Screen.width / Screen.height;
		float terrainSize = 2000;
		float border = 75; 
		
		float maxX = terrainSize - border;
		float minX = border;
		float maxZ = terrainSize - border;
		float minZ = border;
		
		p.x = Mathf.Min(maxX, Mathf.Max(p.x, minX));
		p.z = Mathf.Min(maxZ, Mathf.Max(p.z, minZ));
		
		arrows = new bool[] { p.x > minX, p.x < maxX, p.z > minZ, p.z < maxZ };

		return p;
	}
	
	/// <summary>
	/// Any equipped item matching the gadget kind counts, as long as its condition is usable.
	/// </summary>
	bool HasEquippedItemOfType(ItemType.GadgetType type) {
		return api.equipped_items.Any(item => item.item_type.gadget_type == type && item.condition.CanUse());
	}
	
	/// <summary>
	/// Consumes the first usable equipped gadget of that kind and returns whether one was found.
	/// </summary>
	bool TryToUseItem(ItemType.GadgetType type) {
		foreach (Item item in api.equipped_items) {
			if (item.item_type.gadget_type == type && item.condition.CanUse()) {
				item.Use();
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Runs once per tick while reeling. Wear grows with tension: 0 below criticalMinTensionPoint,
	/// full above criticalMaxTensionPoint, and linear up to maxGreenDurabilityLossFactor in
	/// between. With the defaults, tension 0.5 gives 0.5 × (0.35 / 0.7) = 0.25. Rod and line then
	/// wear by factor × fish weight ÷ item max weight × durability_modifier.
	/// </summary>
	void UpdateDurabilities() {
		float lossFactor;
		if (_tension > criticalMaxTensionPoint) {
			lossFactor = 1;
		}
		else if (_tension > criticalMinTensionPoint) {
			lossFactor = maxGreenDurabilityLossFactor * Mathf.InverseLerp(criticalMinTensionPoint, criticalMaxTensionPoint, _tension);
		}
		else {
			lossFactor = 0;
		}
		
		bool breakSomething = false;
		
		// For example, a loss factor of 0.25, a 2000 weight fish and a 4000 rod give 0.125 before
		// the durability modifier.
		float usage = lossFactor * fishHooked.fish.weight / currentRod.item_type.max_fish_weight;
		float oldDurability = currentRod.condition.durability_left;
		currentRod.Wear(usage * currentRod.condition.durability_modifier);
		float newDurability = currentRod.condition.durability_left;
		// Below the usable threshold, the first time without a repair kit the game pauses and
		// shows the DANGER modal after reporting used kits. It returns before the line is worn
		// this tick. Later it auto-repairs with a kit if one exists, and otherwise the rod breaks.
		if (newDurability < Condition.MIN_DURABILITY_TO_USE) {
			if (!HasEquippedItemOfType(ItemType.GadgetType.RODREPAIRKIT) && !emergencyRodRepairWasShown) {
				// If we don't have a repair kit, pause and show the story popup
				paused = true;
				emergencyRodRepairWasShown = true;
				ReportUsedKits(delegate (Item[] items) {
					UIController.GetInstance().ShowModal("DANGER", 0);
				});
				return;
			}

			if (TryToUseItem(ItemType.GadgetType.RODREPAIRKIT)) {
				// Congratulations! You have a repair kit and we auto-repaired your rod!
			} else {
				AudioController.GetInstance().PlaySound(acBreakRod);
				rodController.BreakRod();
				breakSomething = true;
				Analytics.CustomEvent("Reeling:RodBroken");
			}
		} else {
			// A warning fires each time durability crosses a multiple of
			// durabilityLossWarningInterval. For example, 0.52 to 0.49 gives floors 5 and 4 with
			// 0.1, so it warns. The text is held back in the tutorial and in the first 5 seconds,
			// but the sound still plays.
			if (oldDurability < 1 && Mathf.Floor(oldDurability / durabilityLossWarningInterval) != Mathf.Floor(newDurability / durabilityLossWarningInterval)) {
				if (!tutorialActive && stateTimer > 5f) {
					TextNotification.GetInstance().ItemDamageMessage(currentRod);
				}
				AudioController.GetInstance().PlaySound(acWearRod);
			}
		}
		
		usage = lossFactor * fishHooked.fish.weight / currentLine.item_type.max_fish_weight;
		oldDurability = currentLine.condition.durability_left;
		currentLine.Wear(usage * currentLine.condition.durability_modifier);
		newDurability = currentLine.condition.durability_left;
		if (newDurability < Condition.MIN_DURABILITY_TO_USE) {
			if (!HasEquippedItemOfType(ItemType.GadgetType.LINEREPAIRKIT) && !emergencyLineRepairWasShown) {
				// If we don't have a repair kit, pause and show the story popup
				paused = true;
				emergencyLineRepairWasShown = true;
				ReportUsedKits(delegate (Item[] items) {
					UIController.GetInstance().ShowModal("DANGER", 1);
				});
				return;
			}

			if (TryToUseItem(ItemType.GadgetType.LINEREPAIRKIT)) {
				// Congratulations! You have a repair kit and we auto-repaired your line!
			} else {
				AudioController.GetInstance().PlaySound(acBreakLine[Random.Range(0,2)]);
				lineController.BreakLine();
				breakSomething = true;
				Analytics.CustomEvent("Reeling:LineBroken");
			}
		} else {
			if (oldDurability < 1 && Mathf.Floor(oldDurability / durabilityLossWarningInterval) != Mathf.Floor(newDurability / durabilityLossWarningInterval)) {
				if (!tutorialActive && stateTimer > 5f) {
					TextNotification.GetInstance().ItemDamageMessage(currentLine);
				}
				AudioController.GetInstance().PlaySound(acWearLine);
			}
		}
		
		// A break lets the fish swim free and goes through ItemsBroke into the escape sequence.
		if (breakSomething) {
			SetState(State.ItemsBroke);
			fishHooked.SetState(FishController.State.Swim);
		}
	}
	
	/// <summary>
	/// Places a blip at water level, sized by fish weight and colored by species. Weights at or
	/// below 100 get size 5, at or above 100000 get 25, and for example 50050 gives 15.
	/// </summary>
	void CreateBlip(Object prefab, Vector3 pos, float weight, string fishType) {
		pos.y = 0.05f;
		Transform blip = Instantiate(prefab, pos, Quaternion.identity) as Transform;
		blip.GetComponent<ParticleSystem>().startSize = Mathf.Lerp(blipSizeMin, blipSizeMax, Mathf.InverseLerp(blipWeightMin, blipWeightMax, weight));
		Color c = FishType.GetSpeciesColor(fishType);
		c.a = 1f;
		blip.GetComponent<ParticleSystem>().startColor = c;
	}
	
	/// <summary>
	/// Scans around the cursor at the pose depth with the current radar radius and depth,
	/// optionally filtered by the current bait. A ping sounds on every second tick when any fish is
	/// found.
	/// </summary>
	void MakeRadarBlips() {
		Vector3 targetPos = castingCursor.transform.position;
		targetPos.y = -poseDistance;
        FishController[] fishOnRadar = fishAreaManager.GetFishOnRadar(targetPos, poseDistance, radarScanDepth, radarRadius, radarFilterFish ? currentBait : null);
		foreach (FishController fish in fishOnRadar) {
			CreateBlip(fish.fish.fish_type.type == "MINISUB" ? prefabRadarBlipMinisub : prefabRadarBlip, fish.ActualPosition, fish.fish.weight, fish.fish.fish_type.type);
		}
		if (fishOnRadar.Length > 0 && tickCount % 2 == 0) {
			AudioController.GetInstance().PlaySound(AudioController.Channel.SoundEffect, acSonarPing, false, 0.2f);
		}
	}
	
	/// <summary>
	/// Once-per-second game step. The fish-area manager always ticks. Durability wear runs only
	/// while reeling with a hooked fish, and radar blips only while targeting with the radar on.
	/// </summary>
	void Tick() {
        tickCount++;

		fishAreaManager.Tick(this, rodController, hookObject, currentBait, currentHook);
		
		if (state == State.ReelIn) {
			if (fishHooked != null) {
				UpdateDurabilities();
			}
		} else if (state == State.Targeting && IsUsingRadar) {
			MakeRadarBlips();					
		}
	}

	/// <summary>
	/// Moves _tension toward targetTension at tensionChangeSpeed when rising and
	/// tensionFalloffSpeed when falling. Below criticalMinTensionPoint it first falls at falloff
	/// speed down to that point, then drains slowly toward 0. With the defaults the last stretch
	/// from 0.15 to 0 takes 1.5 s.
	/// </summary>
	void CalculateTension() {
		// if target tension drops below the critical threshold, (which is the fish's escape condition)
		// the tension rests around this threshold by a bit
		if (targetTension < criticalMinTensionPoint) {
			if (_tension > criticalMinTensionPoint) {
				_tension = Mathf.Max(0, _tension - tensionFalloffSpeed * Time.deltaTime);
			} else {
				_tension = Mathf.Max(0, _tension - tensionFishEscapeCountdownSpeed * Time.deltaTime);
			}
		} else if (targetTension > _tension) {
			_tension = Mathf.Min(targetTension, _tension + tensionChangeSpeed * Time.deltaTime);
		} else {
			_tension = Mathf.Max(targetTension, _tension - tensionFalloffSpeed * Time.deltaTime);
		}
		tensionMeter.tension = _tension;

		if (fishHooked) {
			lineDistance.distance = GetDistanceToRod(fishHooked.transform.position);
			tensionMeter.fishStrength = fishHooked.GetCurrentStrengthNormalized();

			// Vibrates every frame while tension is at 0.96 or more, if the config allows it.
			if (_tension >= 0.96f) {
				if (MonoSingleton<ConfigController>.GetInstance().canVibrate) {
					Handheld.Vibrate();
				}
			}
		}
	}

	/// <summary>
	/// These effect helpers do nothing until the water effects prefab has loaded.
	/// </summary>
	public void MakeWaveAt(Vector3 p) {
		if (waterEffects != null) {
			waterEffects.Wave(p);
		}
	}
	
	public void MakeBubbleAt(Vector3 p) {
		if (waterEffects != null) {
			waterEffects.Bubble(p);
		}
	}

	public void MakeSplashAt(Vector3 p, bool big) {
		if (waterEffects != null) {
			if (big) {
				waterEffects.BigSplash(p);
			} else {
				waterEffects.Splash(p);
			}
		}
	}

	public void MakeFlatSplashAt(Vector3 p) {
		if (waterEffects != null) {
			waterEffects.FlatSplash(p);
		}
	}
	
	/// <summary>
	/// True when the hook is within 0.5 units plus the hooked fish's length of the rod tip's point
	/// at water level. It compares squared distances; for example, a 0.8 fish gives d = 1.3, so the
	/// threshold is 1.69.
	/// </summary>
	bool IsHookBelowRodTop() {
		if (hookObject == null || rodController == null) {
			return false;
		}
		Vector3 hookPos = hookObject.transform.position;
		Vector3 rodTopPos = rodController.GetTopPos();
		rodTopPos.y = 0;
		float d = 0.5f;
		if (fishHooked != null) {
			d += fishHooked.Length;
		}
		return (hookPos - rodTopPos).sqrMagnitude < d * d;
	}
	
	/// <summary>
	/// Each frame it handles input, runs the current state's logic, fires any due ticks and finally
	/// any timed state change. Nothing past the frame counter runs while paused or before a rod is
	/// loaded.
	/// </summary>
	void Update() {
		
		_frameCountAvg++;
		
		if (paused) {
			return;
		}
		
		if (rodController == null) {
			// no line -> no fishing
			return;
		}
		
		{
            // prevStateTimer lets the checks below fire once as stateTimer crosses a threshold.
            float prevStateTimer = stateTimer;
            stateTimer += Time.deltaTime;

            HandleInput();
        
            switch (state) {
                case GameController.State.Targeting:
                    if (castingCursor.state == CastingCursor.State.Valid) {
                        lineDistance.distance = GetDistanceToRod(castingCursor.transform.position);
                    }

                    // fish radar expired
                    if (IsUsingRadar && !castingCursor.RadarActive) {
                        // When the cursor's radar time has run out, it leaves radar mode and
                        // re-enters Targeting to restore the normal camera and cursor.
                        AudioController.GetInstance().PlaySound(AudioController.Channel.SoundEffect, acSonarOff, false, 0.2f);
                        IsUsingRadar = false;
                        ResetCastingCursor();
                        SetState(State.Targeting);
                        LookAtCastingCursor();
                    }
                    
                    // Checked every targeting frame, so an expired boat hire moves the player off
                    // the boat spot.
                    CheckBoatTripExpired();
                    break;
                case State.Casting:
                    // The camera follows the cast only after 3 seconds.
                    if (stateTimer > 3f) {
                        LookAtBait();
                    }
                    break;
                case State.Attracting:
                    lineDistance.distance = GetDistanceToRod(hookObject.transform.position);
                    // About Time.deltaTime × 0.02 chance per frame, roughly one wave per 50
                    // seconds, at the float.
                    if (!IsBottomFishing && waterEffects != null && UnityEngine.Random.value < Time.deltaTime * 0.02f) {
                        waterEffects.Wave(poseObject.position);
                    }

                    // The camera follows the bait unless the player is dragging the view without
                    // reeling.
                    if (!mouseTargetDragging || ActionButtonHeld()) {
                        LookAtBait();
                    }
                    // A hook reeled back to the rod tip without a bite ends the attempt as
                    // NoCatch.
                    if (IsHookBelowRodTop()) {
                        SetState(State.NoCatch);
                    }
                    // Holding reel for 4 seconds of net time scares off all fish.
                    if (timeFreeReelIn >= 4) {
                        fishAreaManager.AllFishLoseInterest();
                    }
                    if (prevStateTimer < 10f && stateTimer >= 10f) {
                        CheckHeavyFish();
                    } else if (clearTutorialTime > 0 && stateTimer >= clearTutorialTime) {
                        clearTutorialTime = 0;
                        Tutorial.GetInstance().HideEvent();
                    }
                    break;
                case State.ReelIn:
                    reelInTime += Time.deltaTime;
                    CalculateTension();
                    LookAtHookedFish();
                    if(IsHookBelowRodTop()) {
                        SetState(State.Catch);
                    }
                    // 5 seconds into reeling, RARE, EPIC and LEGENDARY fish each get their own
                    // message.
                    if(fishHooked != null && prevStateTimer < 5.0f && stateTimer >= 5.0f) {
                        switch(fishHooked.fish.fish_type.rarity) {
                            case "RARE":
                                TextNotification.GetInstance().HookingRareMessage();
                                break;
                            case "EPIC":
                                TextNotification.GetInstance().HookingEpicMessage();
                                break;
                            case "LEGENDARY":
                                TextNotification.GetInstance().HookingLegendaryMessage();
                                break;
                        }
                    }
                    break;
                case GameController.State.NoCatch:
                case GameController.State.Catch:
                    if (lineController != null && rodController != null) {
                        // Cranks at double speed until 0.5 of line is left, then stops the reel.
                        if (lineController.currentLength > 0.5f) {
                            rodController.TurnCrank(true, 2f);
                        } else {
                            rodController.reelSpeed = rodController.reelOutSpeed = 0f;
                            rodController.StopReelSound();
                        }

                        if (fishHooked != null && lineController.currentLength < 1.5f) {
                            LookAtCatch(prevStateTimer);
                        }
                    }
                    break;
                case GameController.State.BoatCastOff:
                case GameController.State.BoatArrive:
                    LookAtBoat();
                    break;
            }
            {
                tickTimer += Time.deltaTime;
                // A long frame can fire several ticks; for example, 2.3 s of backlog runs two
                // ticks and keeps 0.3 s.
                while (tickTimer >= TICK_INTERVAL) {
                    Tick();
                    tickTimer -= TICK_INTERVAL;
                }
            }
            {
                // Runs after the per-state logic, so a state set earlier this frame starts with a
                // fresh timer and cannot expire in the same frame.
                if (stateDuration > 0 && stateTimer >= stateDuration && nextState != State.Undefined) {
                    SetState(nextState);
                }
            }
            
            frameCountAvg++;
		}
	}
	
	/// <summary>
	/// Returns 0 without a rod, otherwise the rod's own distance measure.
	/// </summary>
	public float GetDistanceToRod(Vector3 p) {
		if (rodController == null) {
			return 0;
		}
		return rodController.GetDistanceTo(p);
	}
	
	public bool IsInSpotsFishingArea(Vector3 p) {
		return currentSpotController.IsPointInFishingSector(p);
	}
	
	public Vector3 GetRodTopPosition() {
		if (rodController != null) {
			return rodController.GetTopPos();
		} else {
			return Vector3.zero;
		}
	}

	public Vector3 GetHookPosition() {
		if (hookObject != null) {
			return hookObject.transform.position;
		} else {
			return Vector3.zero;
		}
	}
	
	public FishController GetNibblingFish() {
		return fishNibbling;
	}
	
	/// <summary>
	/// Starting a twitch scales it by the fish weight; null stops it.
	/// </summary>
	public void SetNibblingFish(FishController fish) {
		fishNibbling = fish;
		if (fish != null) {
			tensionMeter.StartTwitching(fish.fish.weight);
		} else {
			tensionMeter.StopTwitching();
		}
	}
	
	/// <summary>
	/// Opens the strike window and counts the prompt toward maxStrikes. It plays a sound, may
	/// vibrate, and shows the pull hint outside tutorials.
	/// </summary>
	public void StartStrike() {
		canStrike = true;
		numStrikes++;

		AudioController.GetInstance().PlaySound(acStrikePrompt);
		if (MonoSingleton<ConfigController>.GetInstance().canVibrate) {
			Handheld.Vibrate();
		}

		if (!tutorialActive) {
			TextNotification.GetInstance().PullMessage();
		}
	}
	
	public void StopStrike() {
        canStrike = false;
        TextNotification.GetInstance().FadeOut();
		
		// Restarts the twitch for the same nibbling fish, or stops it if there is none.
		SetNibblingFish(fishNibbling);
		
		// With the default 3, the third missed strike window sends the fish away and escapes.
		if (fishHooked == null && numStrikes == maxStrikes) {
			if (fishNibbling != null) {
				fishNibbling.SetState(FishController.State.Swim);
				Analytics.CustomEvent(string.Format("Attraction:FishEscaped:{0:d}", fishNibbling.fish.fish_type.id));
			}
			SetState(State.Escape);
			TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.STRIKE_MISSED);
		}
    }
    
    /// <summary>
    /// Radar is usable only while targeting without radar already on, and boat hire only while
    /// targeting. Every other item is always allowed.
    /// </summary>
    public bool CanUseItem(Item item) {
        if (item.item_type.type == ItemType.Type.GADGET) {
            if (item.item_type.gadget_type == ItemType.GadgetType.FISHRADAR) {
                return !IsUsingRadar && state == State.Targeting;
            } else if (item.item_type.gadget_type == ItemType.GadgetType.BOATHIRE) {
				return state == State.Targeting;
			}
        }
        return true;
    }
    
    // Consume the item if the server should be informed after attraction. We make repairs
    // effective immediately, but we still need to inform the server. This doesn't count time,
	// so we can keep it until after attraction.
	void ReportGadgetUse(Item item) {
        // Fish radar and boat hire are sent to the server at once and equipment refreshed. Any
        // other gadget is added to gadgetsUsed once, for reporting after the round.
        if (item.item_type.gadget_type == ItemType.GadgetType.FISHRADAR ||
		    item.item_type.gadget_type == ItemType.GadgetType.BOATHIRE) {
			// server-side time-limited items are immediate
			System.Collections.ArrayList items = new System.Collections.ArrayList();
			items.Add(item);
            api.InventoryUseItems(currentSpot, items, delegate(Item[] _items) {
                UpdateCurrentItemsFromEquipment();
            });
        }
		else if (!gadgetsUsed.Contains(item)) {
			gadgetsUsed.Add(item);
		}
    }

	/// <summary>
	/// True when the current spot is the mobile boat spot.
	/// </summary>
	public bool IsOnBoatTrip {
		get {
			return currentSpotController != null && currentSpotController.isMobile;
		}
	}

    /// <summary>
    /// Applies a gadget. Repair kits restore repairs_percent hundredths of durability at once (25
    /// gives 0.25) and re-arm the emergency popup. A reel booster sets reelSpeedBoost. Radar turns
    /// on the overhead view and blips. Boat hire opens the map while targeting. Other gadgets are
    /// only recorded.
    /// </summary>
    public void UseGadget(Item item) {
        switch (item.item_type.gadget_type) {
            case ItemType.GadgetType.RODREPAIRKIT:
                // immediate repair, but we still need to consume the item after attraction
                ReportGadgetUse(item);
                currentRod.Repair(item.item_type.repairs_percent * 0.01f);
                AudioController.GetInstance().PlaySound(acRepairRod);
                RepairEffect();
                emergencyRodRepairWasShown = false;
                break;
            case ItemType.GadgetType.LINEREPAIRKIT:
                ReportGadgetUse(item);
                currentLine.Repair(item.item_type.repairs_percent * 0.01f);
                AudioController.GetInstance().PlaySound(acRepairLine);
                RepairEffect();
                emergencyLineRepairWasShown = false;
                break;
            case ItemType.GadgetType.REELBOOSTER:
                // used a bit different
                ReportGadgetUse(item);
                reelSpeedBoost = item.item_type.reel_speed_bonus;
                break;
            case ItemType.GadgetType.FISHRADAR:
                if (!IsUsingRadar && state == State.Targeting) {
					ReportGadgetUse(item);
					IsUsingRadar = true;
					AudioController.GetInstance().PlaySound(acSonarOn);
					castingCursorLookAt = null;
					SetupFishRadarCamera();
					// The radar item reuses reel_speed_bonus as radius, repairs_percent as
					// duration, and any positive sc_boost_percent as the bait filter switch.
					radarRadius = item.item_type.reel_speed_bonus;
					float time = item.item_type.repairs_percent;
					radarFilterFish = item.item_type.sc_boost_percent > 0;
					castingCursor.SetRadarParameters(radarRadius, time);
					castingCursor.EnableRadar(true, true);
					TextNotification.GetInstance().FishRadarMessage();
                }
                break;
			case ItemType.GadgetType.BOATHIRE:
				if (state == State.Targeting) {
					SetState(State.BoatTargeting);
				}
				break;
			default:
                ReportGadgetUse(item);
                break;
        }
	}
	
	void SetFreeLookMode(bool freeLook) {
		freeLookMode = freeLook;
		cameraController.freeMove = freeLook;
		if (uiRoot == null) {
			uiRoot = ((UIRoot)FindObjectOfType(typeof(UIRoot))).gameObject;
		}
		uiRoot.GetComponentInChildren<Camera>().enabled = !freeLook;
		castingCursor.gameObject.SetActive(!freeLook);
		TextNotification.GetInstance().gameObject.SetActive(!freeLook);
	}
	
	
	/// <summary>
	/// If the player is on the boat spot without a usable boat hire, it leaves the state machine
	/// and enters the spot the api returns for id 7, returning true.
	/// </summary>
	bool CheckBoatTripExpired() {
		if (IsOnBoatTrip && !HasEquippedItemOfType(ItemType.GadgetType.BOATHIRE)) {
			SetState(State.Undefined);
			EnterSpot(api.GetSpot(7)); // XXX: hard coded return spot!
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hands the camera to the waypoint mover at its start pose. EnterSpot calls StopDemoMode to
	/// give control back to the camera controller.
	/// </summary>
	public void StartDemoMode() {
		SetState(State.Undefined);
		cameraController.enabled = false;
		demoMovement.enabled = true;
		playerCamera.transform.position = demoMovement.StartPosition;
		playerCamera.transform.rotation = demoMovement.StartRotation;
	}
	
	public void StopDemoMode() {
		demoMovement.enabled = false;
		cameraController.enabled = true;
	}
	
	public Transform GetCursorTransform() {
		return castingCursor.transform;
	}
	
	public void EnableGameRendering(bool enabled) {
	}

	/// <summary>
	/// Round flow: StartupComplete and EquipmentMissing or Targeting, then Casting, Attracting and
	/// ReelIn. It ends through Catch, Escape or NoCatch and their Complete states. The Boat states
	/// form a separate trip that ends by entering a spot.
	/// </summary>
	public enum State {
		Undefined,
		StartupComplete,
		EquipmentMissing,
		Targeting,
		Casting,
		Attracting,
		ReelIn,
		NoCatch,
		NoCatchComplete,
		Escape,
		EscapeComplete,
		Catch,
		CatchComplete,
		ItemsBroke,
		BoatTargeting,
		BoatCastOff,
		BoatArrive,
		BoatArriveComplete
	}
}
