using UnityEngine;

/// <summary>
/// The map view: the world map and one map per location. A location needle opens that location's
/// map, a spot needle enters the spot; Back goes from a location map to the world map and from
/// there back to fishing.
/// </summary>
public class MapTable : MonoBehaviour
{
	public Map worldMap;
	public Map[] locationMaps;
	public UIButton btnBack;

	private static MapTable _instance;

	private Map current;
	private bool moving;

	public static MapTable GetInstance()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType(typeof(MapTable)) as MapTable;
		}
		return _instance;
	}

	void Awake()
	{
		_instance = this;
		worldMap.SetListener(OnChangeMap);
		foreach (Map m in locationMaps)
		{
			m.SetListener(OnChangeMap);
		}
		UIEventListener.Get(btnBack.gameObject).onClick = OnClickBack;
	}

	/// <summary>
	/// Each map keeps its controls locked while it moves; they unlock when it has moved in.
	/// </summary>
	void Update()
	{
		if (current == null)
		{
			return;
		}
		if (current.IsMoving())
		{
			moving = true;
		}
		else if (moving)
		{
			moving = false;
			if (!UIController.GetInstance().IsModalViewVisible())
			{
				EnableEverything();
			}
		}
	}

	/// <summary>
	/// Opens the location's map, or the world map for null.
	/// </summary>
	public void Init(Location l)
	{
		Open(l != null ? GetLocationMap(l.id) : worldMap);
	}

	public Map GetCurrentMap()
	{
		return current;
	}

	public void EnableEverything()
	{
		if (current != null)
		{
			current.Activate();
		}
	}

	public void DisableEverything()
	{
		if (current != null)
		{
			current.GetComponent<ModalController>().Deactivate(false);
		}
	}

	Map GetLocationMap(int locationId)
	{
		foreach (Map m in locationMaps)
		{
			if (m.locationId == locationId)
			{
				return m;
			}
		}
		return worldMap;
	}

	void Open(Map map)
	{
		if (current != null && current != map)
		{
			current.MoveOut();
		}
		current = map;
		current.Reset();
		current.MoveIn(true);
	}

	void OnChangeMap(MapNeedle needle)
	{
		if (needle.mode == Map.Type.WORLD)
		{
			Open(GetLocationMap(needle.locationId));
			return;
		}
		FishingClubInterface api = FishingClubInterface.GetInstance();
		ConfigController cc = MonoSingleton<ConfigController>.GetInstance();
		Spot spot = api.GetSpot(needle.locationId);
		if (current.locationId == cc.CurrentLocation.id)
		{
			UIController.GetInstance().SetState(UILauncher.State.GAME);
			GameController.GetInstance().EnterSpot(spot);
		}
		else
		{
			// Another location's spot: its scene is loaded and the game resumes there at that spot.
			cc.CurrentLocation = api.GetLocation(current.locationId);
			cc.CurrentSpot = spot;
			UIController.GetInstance().SetState(UILauncher.State.LOADING);
			MonoSingleton<AssetBundleController>.GetInstance().LoadLocation(current.locationId);
		}
	}

	void OnClickBack(GameObject go)
	{
		if (current != worldMap)
		{
			Open(worldMap);
		}
		else
		{
			current.MoveOut();
			UIController.GetInstance().SetState(UILauncher.State.GAME);
		}
	}
}
