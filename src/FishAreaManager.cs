using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using System.Text;

/// <summary>
/// Singleton that owns every spawned fish and fish area. Areas are keyed by area id and fish are
/// tracked in allFishes, so removal must go through RemoveFish to keep both in step.
/// </summary>
public class FishAreaManager : MonoSingleton<FishAreaManager>
{
    private Dictionary<int, FishArea> fishAreas = new Dictionary<int, FishArea>();
    private Dictionary<int, PositionAndDelay> fishAreaPositionsAndDelays = new Dictionary<int, PositionAndDelay>();
    private List<FishController> allFishes = new List<FishController>();
    private Dictionary<string, UnityEngine.Object> fishPrefabs = new Dictionary<string, UnityEngine.Object>();
    // Holds the highest weight of any fish that can spawn for each rarity and type
    private Dictionary<string, int> fishTypeMaxWeight = new Dictionary<string, int>(); 
    private float _fishAreasDistance = 0f;
    /// <summary>
    /// Written at the start of the saved positions blob. Changing it makes LoadFishAreaPositions
    /// reject all earlier saves, so every shoal starts at a random location again.
    /// </summary>
    private const string FISHAREA_POSITIONS_MAGIC = "TFC2016042001";

    private struct PositionAndDelay
    {
        public Vector3 pos;
        public float delay;

        public PositionAndDelay(Vector3 pos, float delay)
        {
            this.pos = pos;
            this.delay = delay;
        }
    }

    /// <summary>
    /// Positions are loaded here, before any GetFishAreas call, so child areas built later can
    /// reuse their saved start location and delay.
    /// </summary>
    public override void Init()
    {
        // Just load position data. It's needed for populating the bottom area...
        LoadFishAreaPositions();
    }

    public void ResetAfterSceneLoad()
    {
        // Clear out all fish from last location.
        allFishes.Clear();
        fishAreas.Clear();
        fishPrefabs.Clear();

        // Look for any loose fish areas in the scene.
        foreach (FishArea fishArea in UnityEngine.Object.FindObjectsOfType(typeof(FishArea)))
        {
            // Check all of the fish types and get max weights for each type.
            for (int i = 0; i < fishArea.occurences.Length; i++)
            {
                // Keys are lower-cased "rarity_type", the format GetFishTypeMaxWeight expects.
                // Prefab keys use "type_rarity" with the original case, so the two key sets are
                // not interchangeable.
                string fTypeKey = fishArea.occurences[i].rarity.ToLower() + "_" + fishArea.occurences[i].type.ToLower();
                int fWeight = fishArea.occurences[i].maxWeight;
                if (fishTypeMaxWeight.ContainsKey(fTypeKey))
                {
                    // Values are only raised, and this method never clears the dictionary, so the
                    // maximum carries over across scene loads.
                    fishTypeMaxWeight[fTypeKey] = Mathf.Max(fWeight, fishTypeMaxWeight[fTypeKey]);
                }
                else
                {
                    fishTypeMaxWeight[fTypeKey] = fWeight;
                }
            }

            // Destroy the fish area.
            UnityEngine.Object.Destroy(fishArea.gameObject);
        }
    }

    public void ResetFishAreas()
    {
        // Force refreshing of the fish areas.
        _fishAreasDistance = 0f;
    }

    public int GetFishTypeMaxWeight(string fishType)
    {
        // Asks the fish area manager what the weight limit currently is for
        // any spawned fish of that type.
        if (fishTypeMaxWeight.ContainsKey(fishType))
        {
            return fishTypeMaxWeight[fishType];
        }

        // An unknown key, including one with the wrong case or order, gives 0.
        return 0;
    }

    // Returns true if any fish that is heavier than minWeight is found within
    // the specified distance from hookPos
    public bool AnyFishHeavierNear(int minWeight, Vector3 hookPos, float dist)
    {
        // Both tests are inclusive. For dist 3 the squared limit is 9, and a fish of exactly
        // minWeight at exactly 3 counts.
        float _sqrDist = dist * dist;
        return allFishes.Any(fc => fc.fish.weight >= minWeight && (fc.ActualPosition - hookPos).sqrMagnitude <= _sqrDist);
    }

    private void FindOrCreateFishArea(FishAreaInfo faInfo, List<int> areaIds, List<FishArea> newAreas)
    {
        // Parent areas can be reached through several children, so ids are de-duplicated before
        // they go to the server.
        if (!areaIds.Contains(faInfo.id))
        {
            areaIds.Add(faInfo.id);
        }

        if (!fishAreas.ContainsKey(faInfo.id))
        {
            // Create a new Fish Area for this area info
            GameObject fishAreaObject = new GameObject("FishArea " + faInfo.id);
            FishArea fa = fishAreaObject.AddComponent(typeof(FishArea)) as FishArea;
            fa.SetValuesFromInfo(faInfo);
            fishAreas[fa.areaId] = fa;
            newAreas.Add(fa);
        }
        else
        {
            FishArea fa = fishAreas[faInfo.id];
            // Reactivates areas that PrepareFishAssetsAndStart disabled because they had no fish.
            fa.gameObject.SetActive(true);
        }
    }

    public FishController FindFish(string rarity, string species)
    {
        // Gives the first match in list order, not the nearest, or null. Rarity and species are
        // compared against lower-cased values, so callers must pass lower case.
        return allFishes.Where(f => f.fish.fish_type.rarity.ToLower() == rarity && f.fish.fish_type.type.ToLower() == species && f.state != FishController.State.WaitForRespawn).DefaultIfEmpty(null).First();
    }

    public FishController FindClosestFish(string rarity, string species, Vector3 position)
    {
        return allFishes.Where(f => f.fish.fish_type.rarity.ToLower() == rarity && f.fish.fish_type.type.ToLower() == species && f.state != FishController.State.WaitForRespawn).OrderBy(f => Vector3.Distance(f.ActualPosition, position)).DefaultIfEmpty(null).FirstOrDefault();
    }

    public FishController[] GetFishOnRadar(Vector3 radarPos, float poseDistance, float radarScanDepth, float radarRadius,  Item baitItem)
    {
        float radiusSqr = radarRadius * radarRadius;
        return allFishes.Where(fc =>
        {
            Vector3 pos = fc.ActualPosition;
            // Depth is checked on the real height, before the projection below changes pos.y.
            if (Mathf.Abs(pos.y - radarPos.y) > radarScanDepth)
            {
                return false;
            }

            // Fish lose interest in bait and use below 0.05f for ranking.
            if (baitItem != null &&  baitItem.item_type.GetAttractionForFishType(fc.fish.fish_type) < 0.05f)
            {
                return false;
            }

            // Project fish onto surface plane
            pos.y = -poseDistance;
            // After projection, any gap between radarPos.y and -poseDistance still counts toward
            // the radius. Only Swim fish are shown.
            return fc.state == FishController.State.Swim && (pos - radarPos).sqrMagnitude <= radiusSqr;
        }).ToArray();
    }

    private IEnumerator PrepareFishAssetsAndStart(Fish[] fish, Action startRound)
    {
        // Prefabs must be loaded first, because CreateNewFish spawns only the fish whose prefab
        // is loaded; a kind without an asset config entry is left out.
        yield return StartCoroutine(LoadFishPrefabs(fish));
        
        // Remove any fish that aren't in our new fish list.
        RemoveOldFish(fish);

        // Create any missing fish from the fish list.
        CreateNewFish(fish);

        // Any fish area that isn't a shoal space should be disabled if it doesn't have any current fish.
        var unusedAreas = fishAreas.Values.Where(area => !area.HasFish() && !area.isShoalSpace).ToArray();
        foreach (var ua in unusedAreas)
        {
            // Runs after spawning so that only areas still empty get hidden. Shoal parents stay
            // active.
            ua.gameObject.SetActive(false);
        }

        // Start throwing the line.
        if (startRound != null)
        {
            startRound();
        }
    }
    
    private void GetFish(List<int> areaIds, Action<Fish[]> callback)
    {
        long lastUpdate = 0;

        //Early exit if there are no fish areas to get
        if (areaIds.Count == 0)
        {
            // Called synchronously. The empty array then makes RemoveOldFish drop every fish.
            callback(new Fish[] { });
            return;
        }

        FishingClubInterface fci = FishingClubInterface.GetInstance();

        fci.Fish(
            lastUpdate,
            new ArrayList(areaIds),
            delegate (long newLastUpdate, Fish[] fish)
            {
                //Successsfully talking to server.
                callback(fish);
            });
    }  

    private void ShowProgress(float f)
    {
        LoadProgress li = LoadProgress.GetInstance();
        if (li != null)
        {
            if (!li.IsVisible())
            {
                li.Show();
            }

            li.SetProgress(f);
        }
    }

    private void HideProgress()
    {
        LoadProgress li = LoadProgress.GetInstance();
        if (li != null)
        {
            li.Hide();
        }
    }

    public IEnumerator LoadFishPrefabs(Fish[] fishes)
    {
        Dictionary<string, bool> prefabsToLoad = new Dictionary<string, bool>();

        // Gather up info about the prefabs that need to be loaded into memory
        for (int i = 0; i < fishes.Length; i++)
        {
            FishType fishType = fishes[i].fish_type;
            string key = fishType.type + "_" + fishType.rarity;
            if (!fishPrefabs.ContainsKey(key) && !prefabsToLoad.ContainsKey(key))
            {
                prefabsToLoad[key] = true;
            }
        }

        // Fixed from the first pass, so progress runs from 1/n to 1. When n is 0 no load runs, so
        // there is no division by zero.
        int numPrefabsToLoad = prefabsToLoad.Count;
        int prefabsLoaded = 0;

        // Loading progress bar...
        AssetBundleController abc = AssetBundleController.GetInstance();
        for (int i = 0; i < fishes.Length; i++)
        {
            FishType ft = fishes[i].fish_type;

            Hashtable asset_info = abc.GetAssetConfig("fish", ft.type);
            if (asset_info != null)
            {
                // Per-type settings are written into the FishType of each fish, even when its
                // prefab is already cached.
                ft.isSnakeLike = JsonHelper.SafeBool(asset_info, "isSnakeLike");
                ft.idleSwimAngleRange = JsonHelper.SafeFloat(asset_info, "idleSwimAngleRange");
            }

            string fTypeKey = ft.type + "_" + ft.rarity;
            asset_info = abc.GetAssetConfig("fish", fTypeKey);
            if (asset_info == null)
            {
                Debug.LogError("No Asset info found for " + fTypeKey);
                continue;
            }

            string asset_name = (string)asset_info["path"];

            ArrayList scaleData = (ArrayList)asset_info["scale"];
            // The "scale" entry must hold three values, read as x, y and z.
            ft.scaleFactor = new Vector3(JsonHelper.SafeFloat(scaleData[0]), JsonHelper.SafeFloat(scaleData[1]), JsonHelper.SafeFloat(scaleData[2]));

            // Repeats of a key in the same batch are skipped, because the yield above finishes
            // storing the first one before the loop moves on.
            if (!this.fishPrefabs.ContainsKey(fTypeKey))
            {
                yield return StartCoroutine(abc.LoadAsset(asset_name, delegate(UnityEngine.Object obj)
                {
                    FishController fc = ((GameObject)obj).GetComponent<FishController>();
                    fishPrefabs[fTypeKey] = obj;
                    prefabsLoaded++;
                    ShowProgress(prefabsLoaded / (float)numPrefabsToLoad);
                }));
            }
        }

        // Once we've retrieved all the fish, unload the fish bundles.
        abc.UnloadAssetBundle("FishBundle1");
        abc.UnloadAssetBundle("FishBundle2");
        abc.UnloadAssetBundle("FishBundle3");
        abc.UnloadAssetBundle("FishBundle4");

        HideProgress();
    }

    private UnityEngine.Object GetPrefabFor(Fish f)
    {
        FishType ft = f.fish_type;
        string key = ft.type + "_" + ft.rarity;
        return fishPrefabs[key];
    }

    public void CreateNewFish(Fish[] newFish)
    {
        int[] currentIds = this.allFishes.Select(fc => fc.fish.id).ToArray();
        int newCount = 0;
        for (int i = 0; i < newFish.Length; i++)
        {
            Fish fish = newFish[i];
            // Fish already spawned by id are kept as they are, and a fish whose prefab didn't load
            // is skipped. The area lookup throws if the server returns a fish for an area that was
            // not built.
            if (Array.IndexOf(currentIds, fish.id) == -1 && fishPrefabs.ContainsKey(fish.fish_type.type + "_" + fish.fish_type.rarity))
            {
                FishArea fa = fishAreas[fish.fish_area_id];
                allFishes.Add(fa.SpawnFish(fish, GetPrefabFor(fish)));
                newCount += 1;
            }
        }
    }

    public void RemoveFish(FishController fc)
    {
        // Order: drop from the list, detach from the area, then destroy the object.
        allFishes.Remove(fc);
        fc.RemoveFromFishArea();
        Destroy(fc.gameObject);
    }

    public void RemoveOldFish(Fish[] newFish)
    {
        List<FishController> toRemove;

        // If the new list is empty (happens when grid area is at max size) remove everything
        if (newFish == null)
        {
            // A copy, so RemoveFish can change allFishes while this loop runs. An empty array also
            // removes everything, because no id matches.
            toRemove = new List<FishController>(this.allFishes);
        }
        else
        {
            toRemove = new List<FishController>();
            
            // iterate over all old fish and find ones that don't appear in the new fish
            int[] fishIds = newFish.Select(f => f.id).ToArray();
            toRemove = allFishes.Where(fc => Array.IndexOf(fishIds, fc.fish.id) == -1).ToList();
        }        

        // destroy the old fish and remove them from the fish area
        foreach (var fc in toRemove)
        {
            RemoveFish(fc);
        }
    }

    public void GetFishAreas(SpotController spotController, float maxDistance, Action startRound)
    {
        // Areas only grow. A call with the same or a smaller distance just starts the round;
        // ResetFishAreas sets the limit back to 0 to force a rebuild. For example, 30 builds, 20
        // returns at once, 40 rebuilds.
        if (maxDistance <= _fishAreasDistance)
        {
            if (startRound != null)
            {
                startRound();
            }
            return;
        }

        _fishAreasDistance = maxDistance;

        // Test each of the fish areas and see if they should be reachable from this point.
        List<int> fishAreaIds = new List<int>();
        List<FishArea> newFishAreas = new List<FishArea>();

        FishingClubInterface fci = FishingClubInterface.GetInstance();
        for (int i = 0; i < fci.fishAreaInfos.Length; i++)
        {
            FishAreaInfo faInfo = fci.fishAreaInfos[i];
            FishAreaInfo faParent = fci.fishAreaInfos.Where(a => a.id == faInfo.parent_id).DefaultIfEmpty(null).FirstOrDefault();
            if (faParent != null)
            {
                // This overwrites the shared info in place, so the child takes the parent's
                // position in this and every later call.
                faInfo.position.v = faParent.position.v;
            }

            //If either the FishAreaInfo or its parent FishAreaInfo are within close enough, set up FishAreas for them
            if (spotController.CanReachFishArea(faInfo, maxDistance) || (faParent != null && spotController.CanReachFishArea(faParent, maxDistance)))
            {
                FindOrCreateFishArea(faInfo, fishAreaIds, newFishAreas);
                if (faParent != null)
                {
                    FindOrCreateFishArea(faParent, fishAreaIds, newFishAreas);
                }
            }
        }

        // Set up parent relationships and random fish start locations
        foreach (FishArea child in newFishAreas)
        {
            if (child.parentAreaId == 0)
            {
                continue;
            }

            if (fishAreas.ContainsKey(child.parentAreaId))
            {
                child.parentArea = fishAreas[child.parentAreaId];

                if (fishAreaPositionsAndDelays.ContainsKey(child.areaId))
                {
                    PositionAndDelay pos = fishAreaPositionsAndDelays[child.areaId];
                    child.SetStartLocationAndDelay(pos.pos, pos.delay);
                }
                else
                {
                    child.FindRandomStartLocation();
                }

                // Marks the parent so it is never disabled for having no fish of its own.
                fishAreas[child.parentAreaId].isShoalSpace = true;
            }
            else
            {
                Debug.LogError("FishArea " + child.areaId + ": Parent " + child.parentAreaId + " not found!");
            }
        }

        // Save the positions
        SaveFishAreaPositions();

        // Get the fish for this location.
        GetFish(fishAreaIds, (fish) => StartCoroutine(PrepareFishAssetsAndStart(fish, startRound)));
    }

    public void ResetFish(Transform hookTransform)
    {
        foreach (FishController fc in allFishes)
        {
            fc.Reset();
            fc.hookTransform = hookTransform;
        }
    }

    public void AllFishLoseInterest()
    {
        foreach (FishController fc in allFishes.Where(fc => fc.state == FishController.State.Attracted))
        {
            fc.LoseInterest(true);
        }
    }
    
    public void SaveFishAreaPositions()
    {
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        // Layout: magic string, int count, then per child area an int id and four floats (x, y, z,
        // delay). LoadFishAreaPositions must read the same order.
        writer.Write(FISHAREA_POSITIONS_MAGIC);
        
        // Only child areas, those with a nonzero parent id, have a start location worth keeping.
        FishArea[] childAreas = fishAreas.Values.Where(f => f.parentAreaId != 0).ToArray();
        writer.Write(childAreas.Length);

        long now = DateTime.UtcNow.Ticks;
        for (int i = 0; i < childAreas.Length; i++)
        {
            FishArea fa = childAreas[i];
            writer.Write(fa.areaId);

            Vector3 pos = fa.transform.position;
            fishAreaPositionsAndDelays[fa.areaId] = new PositionAndDelay(pos, fa.currentDelay);
            writer.Write(pos.x);
            writer.Write(pos.y);
            writer.Write(pos.z);
            writer.Write(fa.currentDelay);
        }

        byte[] data = stream.ToArray();
        PlayerPrefs.SetString("fisharea_positions", Convert.ToBase64String(data));
    }

    private void LoadFishAreaPositions()
    {
        this.fishAreaPositionsAndDelays.Clear();

        string sData = PlayerPrefs.GetString("fisharea_positions");
        if (string.IsNullOrEmpty(sData))
        {
            return;
        }

        try
        {
            BinaryReader fi = new BinaryReader(new MemoryStream(Convert.FromBase64String(sData)));
            string magic = fi.ReadString();
            if (magic != FISHAREA_POSITIONS_MAGIC)
            {
                // On any failure the catch logs it and keeps whatever entries were read before the
                // error. The rest fall back to random start locations.
                throw new UnityException("Unsupported file version: " + magic);
            }

            int childAreaCount = fi.ReadInt32();
            long now = DateTime.UtcNow.Ticks;
            for (int i = 0; i < childAreaCount; i++)
            {
                int areaId = fi.ReadInt32();
                Vector3 pos = Vector3.zero;
                pos.x = fi.ReadSingle();
                pos.y = fi.ReadSingle();
                pos.z = fi.ReadSingle();
                float delay = fi.ReadSingle();

                fishAreaPositionsAndDelays[areaId] = new PositionAndDelay(pos, delay);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("Cannot load FishArea positions: " + ex.Message);
            Debug.LogException(ex);
        }
    }

    public void Tick(GameController game, RodController rod, Transform hook, Item baitItem, Item hookItem)
    {
        bool fishVisible;
        Vector3 fishPos;
        Vector3 cameraPos = game.playerCamera.transform.position;

        // Create and compare with fish bounds to check if the fish's entire bounding box
        // is inside of the camera frustum. Equivalent to GeometryUtility.TestPlanesAABB.
        // https://unity3d.com/learn/tutorials/modules/intermediate/scripting/frustum-culling
        Plane[] frustumPlanes = GeometryUtility.CalculateFrustumPlanes(game.playerCamera);
        Bounds bounds = new Bounds();

        // The distance in metres that the player must be near the fish
        // while the underwater camera is engaged for it to be considered visible.
        int DistanceThreshold = !game.IsUsingRadar ? 50 : 100;
        // Distance threshold squared to save computation time when measuring the distance between
        // the camera and fish.
        int SqrDistanceThreshold = DistanceThreshold * DistanceThreshold;

        foreach (var fish in allFishes)
        {
            fishPos = fish.ActualPosition;
            bounds.center = fishPos;
            // A cube with side Length, centred on the fish.
            bounds.size = Vector3.one * fish.Length;

            // First check if the fish is within the camera's frustrum
            fishVisible = GeometryUtility.TestPlanesAABB(frustumPlanes, bounds);

            // If we're inside that frustum, do it only matters if we are within some distance,
            // since fish will always pass the test when deep underwater.
            if (fishVisible)
            {
                // Strict comparison, so a fish exactly at the threshold counts as not visible.
                fishVisible &= Vector3.SqrMagnitude(fishPos - cameraPos) < SqrDistanceThreshold;
            }

            // Set before fish.Tick, so the fish sees this frame's visibility.
            fish.IsVisible = fishVisible;

            fish.Tick(game, rod, hook, baitItem, hookItem);
        }
    }
}
