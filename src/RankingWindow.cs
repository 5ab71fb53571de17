using UnityEngine;

/// <summary>
/// The rankings window: hands the list mode it is opened with (param[0], e.g. 2 for the club
/// list; none for the default list) to its RanksList, and closes with its close button.
/// </summary>
public class RankingWindow : ModalWindow
{
	public RanksList ranksList;

	public override void OnShow(int[] param)
	{
		int mode = param != null && param.Length > 0 ? param[0] : 0;
		ranksList.Load(GetComponent<ModalController>(), mode, 0, 0, true, false);
	}
}
