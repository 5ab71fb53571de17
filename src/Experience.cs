using System.Collections;

/// <summary>
/// Level and experience points of a player or a club.
/// </summary>
public class Experience : TFCGameObject
{
    public int level { get; private set; }
    public int xp { get; private set; }

    public override void FromJson(Hashtable data)
    {
        level = (int)data["level"];
        xp = (int)data["xp"];
    }
}
