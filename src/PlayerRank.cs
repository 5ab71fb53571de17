/*
 * Pairs a rank position and score with the ranked player's entry, parsed from a nested player
 * table into PlayerInRanking.
 */
using System.Collections;
using UnityEngine;

public class PlayerRank : TFCGameObject
{
    public int               rank {get; private set;}
    public long              score {get; private set;}
	public PlayerInRanking   player {get; private set;}

	public override void FromJson (Hashtable data)
	{
		rank = (int)   data["rank"];
		score = JsonHelper.SafeLong(data, "score");
		player = JsonHelper.FromJson<PlayerInRanking>((Hashtable)data["player"]);
	}

}
