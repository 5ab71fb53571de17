// What the game's scene files hold for the code, built in code: the loading scene and each location scene.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public const string Loading = "Loading";
    /// The spots stand on piers this high above the water, the height the game gives a hired boat's spot.
    const float PierHeight = 2.5f;

    /// Registers the loading scene and a scene for each location of the game's world.
    public static void Register()
    {
        SceneManager.RegisterBuilder(Loading, BuildLoading);
        foreach (int id in World.LocationIds())
        {
            int locationId = id;
            SceneManager.RegisterBuilder("Location_" + id, () => BuildLocation(locationId));
        }
    }

    /// Instantiates a definition as a scene object under its own name.
    static GameObject Spawn(string json)
    {
        GameObject prefab = Serialization.BuildDefinition(json.Replace('\'', '"'));
        GameObject go = Object.Instantiate(prefab);
        go.name = prefab.name;
        return go;
    }

    /// The Loader with its progress bar, error label and message box.
    public static void BuildLoading()
    {
        GameObject loader = Spawn("{'name': 'Loader', 'components': {'Loader': {'msgBox': null}}, 'children': [{'name': 'errorMessage', 'components': {'UILabel': {}}}]}");
        GameObject box = (GameObject)Object.Instantiate(Resources.Load("Windows/MESSAGEBOX"), loader.transform);
        box.name = "MESSAGEBOX";
        box.SetActive(false);
        loader.GetComponent<Loader>().msgBox = box.GetComponent<MessageBoxController>();
        loader.GetComponent<Loader>().errorMessage = loader.transform.Find("errorMessage").GetComponent<UILabel>();
    }

    /// The GameController with its camera and line, a Spot_<id> with its SpotController for each spot
    /// of the location, the terrain, the tension meter, the line distance, the water and the UILauncher.
    public static void BuildLocation(int locationId)
    {
        Spawn("{'name': 'Terrain', 'components': {'Terrain': {}}, 'position': [0, -5, 0]}");
        Spawn("{'name': 'Water', 'components': {'UnityStandardAssets.Water.WaterTile': {}, 'ROAM': {}}}");
        // A hidden spot is the hired boat's mobile spot, which the boat trip moves; the nautical map camera looks down.
        var mobile = World.Spots(locationId).Where(s => s.boat).Select(s => ", 'mobileSpot': 'Spot_" + s.id + "'").FirstOrDefault() ?? "";
        var mobileSpot = World.Spots(locationId).Where(s => s.boat).Select(s => ",{'name': 'Spot_" + s.id + "', 'position': [" + s.x + ", 0, " + s.z + "], 'components': {'SpotController': {'isOnBoat': true, 'isMobile': true, 'boat': 'Spot_" + s.id + "/Boat'}}, 'children': [{'name': 'Boat', 'components': {'GerstnerBob': {}, 'BoatTripAnimation': {}}}]}").FirstOrDefault() ?? "";
        Spawn("{'name': 'GameController', 'components': {'GameController': {'locationId': " + locationId + ", 'playerCamera': 'PlayerCamera', 'demoMovement': 'PlayerCamera', 'lineController': 'Line', 'nauticalMapCamera': 'NauticalMapCamera'" + mobile + "}}, 'children': ["
            + "{'name': 'PlayerCamera', 'tag': 'MainCamera', 'position': [0, 3, -10], 'components': {'Camera': {}, 'CameraController': {}, 'MoveThroughWaypoints': {}, 'GerstnerBob': {}}},"
            + "{'name': 'NauticalMapCamera', 'rotation': [90, 0, 0], 'components': {'Camera': {}}},"
            + "{'name': 'Line', 'components': {'LineController': {'stepSize': 0.1}}}" + mobileSpot + "]}");
        // A spot looks down onto the water 10 m ahead, where the game starts the casting cursor.
        string pitch = (Mathf.Asin(PierHeight / 10f) * Mathf.Rad2Deg).ToString(System.Globalization.CultureInfo.InvariantCulture);
        foreach (var spot in World.Spots(locationId).Where(s => !s.boat))
            Spawn("{'name': 'Spot_" + spot.id + "', 'position': [" + spot.x + ", " + PierHeight + ", " + spot.z + "], 'rotation': [" + pitch + ", " + spot.yaw + ", 0], 'components': {'SpotController': {'isOnBoat': false}}}");
        Spawn("{'name': 'TensionMeter', 'components': {'TensionMeter': {}}}");
        Spawn("{'name': 'LineDistance', 'components': {'LineDistance': {}}}");
        Spawn("{'name': 'UILauncher', 'components': {'UILauncher': {}}}");

    }
}

/// The world as the scene files lay it out: the locations and the places of their spots, the same
/// world that the game server's data describes.
public static class World
{
    public struct SpotPlace { public int id; public float x, z, yaw; public bool boat; }

    static System.Text.Json.JsonElement Seed()
    {
        using (var seed = typeof(GameService.GameServer).Assembly.GetManifestResourceStream("GameServer.seed.json"))
            return System.Text.Json.JsonDocument.Parse(seed).RootElement.Clone();
    }

    public static int[] LocationIds()
    {
        return Seed().GetProperty("locations").EnumerateArray().Select(l => l.GetProperty("id").GetInt32()).ToArray();
    }

    public static SpotPlace[] Spots(int locationId)
    {
        return Seed().GetProperty("spots").EnumerateArray()
            .Where(s => s.GetProperty("location_id").GetInt32() == locationId)
            .Select(s => new SpotPlace
            {
                id = s.GetProperty("id").GetInt32(),
                x = s.TryGetProperty("x", out var x) ? x.GetSingle() : 0f,
                z = s.TryGetProperty("z", out var z) ? z.GetSingle() : 0f,
                yaw = s.TryGetProperty("yaw", out var yaw) ? yaw.GetSingle() : 0f,
                boat = s.TryGetProperty("hidden", out var h) && h.GetBoolean(),
            }).ToArray();
    }
}
