using UnityEngine;

/// <summary>
/// The rankings window: hands the list mode it is opened with (param[0], e.g. 2 for the club
/// list; none for the default list) to its RanksList, and closes with its close button. Its tabs
/// pick the list (friends, players, club members, clubs, the hourly contest) and the time scope.
/// </summary>
public class RankingWindow : ModalWindow
{
	public RanksList ranksList;

	private int mode;
	private int scope;

	public override void OnShow(int[] param)
	{
		mode = param != null && param.Length > 0 ? param[0] : 0;
		scope = RanksList.THIS_WEEK;
		Load();
	}

	public void ShowFriends()
	{
		mode = RanksList.MODE_FRIENDS;
		Load();
	}

	public void ShowPlayers()
	{
		mode = RanksList.MODE_ALL;
		Load();
	}

	public void ShowClubMembers()
	{
		mode = RanksList.MODE_CLUBMATES;
		Load();
	}

	public void ShowClubs()
	{
		mode = RanksList.MODE_CLUBS;
		Load();
	}

	public void ShowHourlyContest()
	{
		mode = RanksList.MODE_DAILYCONTEST;
		Load();
	}

	public void ShowThisWeek()
	{
		scope = RanksList.THIS_WEEK;
		Load();
	}

	public void ShowLastWeek()
	{
		scope = RanksList.LAST_WEEK;
		Load();
	}

	public void ShowAllTime()
	{
		scope = RanksList.ALL_TIME;
		Load();
	}

	private void Load()
	{
		ranksList.Load(GetComponent<ModalController>(), mode, scope, 0, true, false);
	}
}
