using System.Collections;

/// <summary>
/// One day of the daily prize calendar.
/// </summary>
public class DailyPrize : TFCGameObject
{
    public int      day            {get; private set;}
    public Amount[] rewards        {get; private set;}
    /// <summary>
    /// This is the prize of today's claim.
    /// </summary>
    public bool     rewarded_today {get; private set;}
    /// <summary>
    /// Today's prize was granted by this very request, so the window shows itself.
    /// </summary>
    public bool     just_rewarded  {get; private set;}

	public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
	{
		foreach (Amount amount in rewards)
		{
			amount.LinkObjectsById(globalObjects);
		}
	}

	public override void FromJson (Hashtable data)
	{
		day = (int)data["day"];
		rewards = JsonHelper.ArrayFromJson<Amount>((ArrayList)data["rewards"]);
		rewarded_today = (bool)data["rewarded_today"];
		just_rewarded = (bool)data["just_rewarded"];
	}
}
