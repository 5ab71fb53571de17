using System.Collections;

/// <summary>
/// What a catch earned: the player's XP (with any booster), the club's XP and score in grams, and
/// whether it is the player's biggest or first fish of its species.
/// </summary>
public class CatchResult : TFCGameObject
{
    public BoostedValue xp { get; private set; }
    public int club_xp { get; private set; }
    public int club_grams { get; private set; }
    public bool biggest_catch { get; private set; }
    public bool first_type_catch { get; set; }

    public override void FromJson(Hashtable data)
    {
        xp = JsonHelper.FromJson<BoostedValue>((Hashtable)data["xp"]);
        club_xp = (int)data["club_xp"];
        club_grams = (int)data["club_grams"];
        biggest_catch = (bool)data["biggest_catch"];
        first_type_catch = (bool)data["first_type_catch"];
    }
}
