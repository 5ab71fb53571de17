using System.Collections;
using TheFishingClub.Analytics;

/// <summary>
/// Encapsulates a Unity asset bundle.
/// Can be downloaded from the server on along with asset bundle index downloaded from the server.
/// </summary>
public class AssetBundleInfo : TFCGameObject
{
    public string name { get; private set; }

    public string url { get; private set; }

    public int version { get; set; }

    /// <summary>
    /// Runtime state only, excluded from JSON.
    /// </summary>
    [NotInJSON]
    public bool isLoading { get; set; }

    [NotInJSON]
    public UnityEngine.AssetBundle bundle { get; set; }

    public AssetBundleInfo() { }

    /// <summary>
    /// A name-only instance keeps url null and version 0 until FromJson fills them.
    /// </summary>
    public AssetBundleInfo(string name)
    {
        this.name = name;
    }

    public override void FromJson(Hashtable data)
    {
        name = (string)data["name"];
        url = (string)data["url"];
        version = (int)data["version"];
    }
}
