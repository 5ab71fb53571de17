/*
 * Holds one page of rankings with its paging counters (page size, page number, page count, total
 * entries) and the PlayerRank entries parsed from the ranks list.
 */
using System.Collections;
using UnityEngine;

public class PlayerRankPage : TFCGameObject
{
    public int          page_size {get; private set;}
    public int          page {get; private set;}
    public int          pages {get; private set;}
    public int          total_entries {get; private set;}
    public PlayerRank[] ranks {get; private set;}

	public override void FromJson (Hashtable data)
	{
		page_size = (int)data["page_size"];
		page = (int)data["page"];
		pages = (int)data["pages"];
		total_entries = (int)data["total_entries"];
		ranks = JsonHelper.ArrayFromJson<PlayerRank>((ArrayList)data["ranks"]);
	}

}
