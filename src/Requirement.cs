using System.Collections;

/// <summary>
/// A condition for entering a place or using an item: `needs` is the level or quest id required,
/// `met` tells whether the player fulfils it.
/// </summary>
public class Requirement : TFCGameObject
{
    public enum Type
    {
        PLAYERLEVEL,
        CLUBLEVEL,
        PLAYERCOMPLETEDQUEST
    }

    public Type type { get; private set; }
    public int needs { get; private set; }
    public bool met { get; private set; }

    public override void FromJson(Hashtable data)
    {
        switch ((string)data["type"])
        {
            case "PLAYERLEVEL":
                type = Type.PLAYERLEVEL;
                break;
            case "CLUBLEVEL":
                type = Type.CLUBLEVEL;
                break;
            case "PLAYERCOMPLETEDQUEST":
                type = Type.PLAYERCOMPLETEDQUEST;
                break;
        }
        needs = (int)data["needs"];
        met = (bool)data["met"];
    }
}
