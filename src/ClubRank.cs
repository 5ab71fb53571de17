using System.Collections;

/// <summary>
/// A club's place in a club ranking, the club counterpart of PlayerRank.
/// </summary>
public class ClubRank : TFCGameObject
{
    public int   rank  {get; private set;}
    public long  score {get; private set;}
	public Club  club  {get; private set;}

	public override void FromJson (Hashtable data)
	{
		rank = (int)data["rank"];
		score = JsonHelper.SafeLong(data, "score");
		club = JsonHelper.FromJson<Club>((Hashtable)data["club"]);
	}
}
