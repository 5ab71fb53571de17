using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Loads the game's asset bundles, named by the server's bundle list, when something first needs
/// them. An asset path names its bundle in its first part ("SoundBundleIngame/bite_NEW.wav");
/// bundle names are compared without regard to case. Also answers the per-asset settings
/// (prefab paths, scales, colours) shipped in the AssetConfig resource.
/// </summary>
public class AssetBundleController : MonoSingleton<AssetBundleController>
{
    /// <summary>
    /// The server's bundle list by lower-case name; null until it has arrived.
    /// </summary>
    Dictionary<string, AssetBundleInfo> bundles;
    bool isListRequested;
    Hashtable assetConfig;

    /// <summary>
    /// Progress of the running LoadLocation, from 0 to 1.
    /// </summary>
    public float BundleLoadProgress { get; private set; }

    public override void Init()
    {
        assetConfig = (Hashtable)JSON.JsonDecode(Resources.Load<TextAsset>("AssetConfig").text);
    }

    /// <summary>
    /// Loads the location's bundle, then its scene.
    /// </summary>
    public void LoadLocation(int locationId)
    {
        // A list request that failed (the server error box offers a retry) is sent again.
        if (bundles == null)
            isListRequested = false;
        StartCoroutine(LoadLocationRoutine(locationId));
    }

    IEnumerator LoadLocationRoutine(int locationId)
    {
        BundleLoadProgress = 0f;
        yield return StartCoroutine(WaitForBundleList());
        BundleLoadProgress = 0.5f;
        yield return StartCoroutine(LoadBundle("location" + locationId));
        BundleLoadProgress = 1f;
        SceneManager.LoadScene("Location_" + locationId);
    }

    /// <summary>
    /// Loads the asset from its bundle and hands it to the callback; null when the bundle is not
    /// in the server's list.
    /// </summary>
    public IEnumerator LoadAsset(string path, Action<Object> callback)
    {
        string bundleName = path.Substring(0, path.IndexOf('/'));
        yield return StartCoroutine(LoadBundle(bundleName));

        AssetBundleInfo info;
        if (bundles.TryGetValue(bundleName.ToLowerInvariant(), out info) && info.bundle != null)
            callback(info.bundle.LoadAsset(path, AssetType(path)));
        else
            callback(null);
    }

    /// <summary>
    /// The settings of an asset: "fish" by fish type or "type_RARITY", "items" by item type id
    /// with a part ("rod", "line", "hook"). Null where the config has no entry.
    /// </summary>
    public Hashtable GetAssetConfig(string category, string key, string part = null)
    {
        Hashtable entries = (Hashtable)assetConfig[category];
        Hashtable config = entries != null ? (Hashtable)entries[key] : null;
        if (config == null || part == null)
            return config;
        return (Hashtable)config[part];
    }

    public void UnloadAssetBundle(string bundleName)
    {
        AssetBundleInfo info;
        if (bundles != null && bundles.TryGetValue(bundleName.ToLowerInvariant(), out info) && info.bundle != null)
        {
            info.bundle.Unload(false);
            info.bundle = null;
        }
    }

    IEnumerator WaitForBundleList()
    {
        if (!isListRequested)
        {
            isListRequested = true;
            FishingClubInterface.GetInstance().GetAssetBundleList((AssetBundleInfo[] list) => {
                var byName = new Dictionary<string, AssetBundleInfo>();
                foreach (AssetBundleInfo info in list)
                    byName[info.name.ToLowerInvariant()] = info;
                bundles = byName;
            });
        }
        while (bundles == null)
            yield return null;
    }

    IEnumerator LoadBundle(string bundleName)
    {
        yield return StartCoroutine(WaitForBundleList());

        AssetBundleInfo info;
        if (!bundles.TryGetValue(bundleName.ToLowerInvariant(), out info))
        {
            Debug.LogError("Asset bundle " + bundleName + " is not in the bundle list");
            yield break;
        }
        while (info.isLoading)
            yield return null;
        if (info.bundle == null)
        {
            info.isLoading = true;
            // The url is where the bundle's file is; its file name is the bundle's name.
            info.bundle = AssetBundle.LoadFromFile(info.url);
            info.isLoading = false;
        }
    }

    /// <summary>
    /// The kind of asset that the path's file extension names; prefabs and the rest load as
    /// plain objects.
    /// </summary>
    static Type AssetType(string path)
    {
        switch (Path.GetExtension(path).ToLowerInvariant())
        {
        case ".wav":
        case ".mp3":
        case ".ogg":
            return typeof(AudioClip);
        case ".png":
        case ".jpg":
        case ".tga":
            return typeof(Texture2D);
        case ".mat":
            return typeof(Material);
        default:
            return typeof(Object);
        }
    }
}
