using System.Collections;

/// <summary>
/// The club ranking of one spot's king-of-the-spot challenge; the first rank holds the spot.
/// </summary>
public class SpotRanks : TFCGameObject
{
    public int        spot_id {get; private set;}
    public ClubRank[] ranks   {get; private set;}

	/// <summary>
	/// True when the club has a rank at this spot. A null club (the player is no member) never is.
	/// </summary>
	public bool isClubInvolved(Club club)
	{
		if (club == null)
		{
			return false;
		}
		foreach (ClubRank cr in ranks)
		{
			if (cr.club.id == club.id)
			{
				return true;
			}
		}
		return false;
	}

	public override void FromJson (Hashtable data)
	{
		spot_id = (int)data["spot_id"];
		ranks = JsonHelper.ArrayFromJson<ClubRank>((ArrayList)data["ranks"]);
	}
}
