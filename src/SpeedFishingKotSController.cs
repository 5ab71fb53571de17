using UnityEngine;

/// <summary>
/// HUD lines for the timed contests: the hourly speed-fishing tournament and the current spot's
/// king-of-the-spot news, each with its time counting down. KOTS events go on to KOTSController.
/// </summary>
public class SpeedFishingKotSController : MonoBehaviour
{
	[SerializeField]
	private UILabel lblTournament;
	[SerializeField]
	private UILabel lblKots;

	private HourlyTournament tournament;
	private float tournamentEnd;
	private string kotsText;
	private float challengeEnd;

	public static SpeedFishingKotSController GetInstance()
	{
		// Searches the scene on each call; null while no HUD holds one.
		return FindObjectOfType(typeof(SpeedFishingKotSController)) as SpeedFishingKotSController;
	}

	/// <summary>
	/// Takes HOURLYTOURNAMENTSTART and the KOTS state events.
	/// </summary>
	public void Notify(GameEvent e)
	{
		if (e.type == GameEvent.Type.HOURLYTOURNAMENTSTART)
		{
			tournament = e.tournament;
			tournamentEnd = Time.time + e.remaining_time.totalTimeSeconds;
		}
		else
		{
			MonoSingleton<KOTSController>.GetInstance().SetState(e);
		}
	}

	/// <summary>
	/// Shows the king-of-the-spot line; with challengeSecondsLeft above 0 the challenge's time
	/// follows it.
	/// </summary>
	public void ShowKotsMessage(string text, int challengeSecondsLeft)
	{
		kotsText = text;
		challengeEnd = Time.time + challengeSecondsLeft;
	}

	void Update()
	{
		float tournamentLeft = tournamentEnd - Time.time;
		bool tournamentRunning = tournament != null && tournamentLeft > 0;
		lblTournament.gameObject.SetActive(tournamentRunning);
		if (tournamentRunning)
		{
			string fish = "fish_type.name." + tournament.fish_type.type.ToLower() + "-" + tournament.fish_type.rarity.ToLower();
			lblTournament.text = string.Format(Localization.Get("speedfishing_running"), Localization.Get(fish), FormatTime(tournamentLeft));
		}

		lblKots.gameObject.SetActive(kotsText != null);
		if (kotsText != null)
		{
			float challengeLeft = challengeEnd - Time.time;
			lblKots.text = challengeLeft > 0 ? kotsText + " " + FormatTime(challengeLeft) : kotsText;
		}
	}

	/// <summary>
	/// Minutes and seconds, e.g. 125.4 s gives "2:05".
	/// </summary>
	private static string FormatTime(float seconds)
	{
		int s = Mathf.CeilToInt(seconds);
		return string.Format("{0}:{1:00}", s / 60, s % 60);
	}
}
