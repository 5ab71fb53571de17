using System.Collections;

/// <summary>
/// What watching a rewarded video after a catch gives; the catch screen offers the first reward.
/// </summary>
public class VideoAdReward : TFCGameObject
{
    public Amount[] rewards {get; private set;}

	public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
	{
		foreach (Amount amount in rewards)
		{
			amount.LinkObjectsById(globalObjects);
		}
	}

	public override void FromJson (Hashtable data)
	{
		rewards = JsonHelper.ArrayFromJson<Amount>((ArrayList)data["rewards"]);
	}
}
