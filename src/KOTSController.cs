using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// King of the spot: keeps each spot's club ranks and challenge from the server's KOTS events,
/// raises the leading club's flag beside the current spot and announces the king on the HUD.
/// </summary>
public class KOTSController : MonoSingleton<KOTSController>
{
	private const string FLAGPOLE_PREFAB = "LocationsCommon/Prefabs/FlagPole.prefab";

	/// <summary>
	/// Set when a round starts: the current spot's king is announced again.
	/// </summary>
	public bool resetKotsMessage;

	private Dictionary<int, SpotRanks> spotRanks = new Dictionary<int, SpotRanks>();
	private Dictionary<int, KOTSChallenge> challenges = new Dictionary<int, KOTSChallenge>();
	/// <summary>
	/// Time.time when each spot's challenge came, as its timeLeft counts from then.
	/// </summary>
	private Dictionary<int, float> challengeReceived = new Dictionary<int, float>();
	private Spot currentSpot;
	private FlagPole flagPole;
	private bool loadingFlagPole;

	/// <summary>
	/// Called when a location scene starts: the flag pole went with the old scene. What the server
	/// told about the spots is kept.
	/// </summary>
	public void Reset()
	{
		StopAllCoroutines();
		flagPole = null;
		loadingFlagPole = false;
		currentSpot = null;
		resetKotsMessage = true;
	}

	/// <summary>
	/// Takes a KOTS_STATE, KOTS_CHALLENGE_STARTED or KOTS_CHALLENGE_ENDED event; news about the
	/// current spot is shown at once, with the camera turned to a flag that changes.
	/// </summary>
	public void SetState(GameEvent e)
	{
		int spotId = e.spotRanks.spot_id;
		spotRanks[spotId] = e.spotRanks;

		KOTSChallenge challenge;
		challenges.TryGetValue(spotId, out challenge);
		if (e.type == GameEvent.Type.KOTS_STATE && e.challenge != null)
		{
			challenges[spotId] = e.challenge;
			challengeReceived[spotId] = Time.time;
		}
		else if (e.type == GameEvent.Type.KOTS_CHALLENGE_STARTED && challenge != null)
		{
			challenge.state = KOTSChallenge.State.ACTIVE;
		}
		else if (e.type == GameEvent.Type.KOTS_CHALLENGE_ENDED && challenge != null)
		{
			challenge.state = KOTSChallenge.State.ENDED;
			challenge.winner = e.winning_club;
		}

		if (currentSpot != null && currentSpot.id == spotId)
		{
			ShowKingOfTheHillInfoForSpot(currentSpot, true, true);
		}
	}

	/// <summary>
	/// Moves the flag pole to the spot's flag position and raises the flag of the spot's leading
	/// club (lowers it when there is none).
	/// </summary>
	public void ShowKingOfTheHillInfoForSpot(Spot spot, bool showMessage, bool lookAtFlag)
	{
		currentSpot = spot;
		StartCoroutine(ShowInfo(spot, showMessage, lookAtFlag));
	}

	private IEnumerator ShowInfo(Spot spot, bool showMessage, bool lookAtFlag)
	{
		if (flagPole == null)
		{
			// Only the first caller loads the pole; later callers wait for it.
			if (!loadingFlagPole)
			{
				loadingFlagPole = true;
				yield return StartCoroutine(MonoSingleton<AssetBundleController>.GetInstance().LoadAsset(FLAGPOLE_PREFAB, delegate(Object prefab) {
					flagPole = Util.FindTransform(Instantiate(prefab)).GetComponent<FlagPole>();
				}));
				loadingFlagPole = false;
			}
			while (loadingFlagPole)
			{
				yield return null;
			}
		}

		// Another spot was entered meanwhile.
		if (spot != currentSpot)
		{
			yield break;
		}

		Transform place = GameObject.Find("Spot_" + spot.id).GetComponent<SpotController>().flagPolePosition;
		flagPole.transform.position = place.position;
		flagPole.transform.rotation = place.rotation;

		SpotRanks ranks;
		spotRanks.TryGetValue(spot.id, out ranks);
		bool kingChanged = flagPole.SetClubRanks(ranks != null ? ranks.ranks : new ClubRank[0]);

		if (kingChanged && lookAtFlag)
		{
			GameController.GetInstance().LookAtFlagPole(flagPole);
		}
		if (showMessage)
		{
			Announce(spot.id);
		}
	}

	void Update()
	{
		if (resetKotsMessage && currentSpot != null && flagPole != null)
		{
			resetKotsMessage = false;
			Announce(currentSpot.id);
		}
	}

	/// <summary>
	/// The HUD line for the spot: a running challenge with its time, the winner of the last one, or
	/// the leading club.
	/// </summary>
	private void Announce(int spotId)
	{
		SpeedFishingKotSController hud = SpeedFishingKotSController.GetInstance();
		if (hud == null)
		{
			return;
		}

		SpotRanks ranks;
		spotRanks.TryGetValue(spotId, out ranks);
		KOTSChallenge challenge;
		challenges.TryGetValue(spotId, out challenge);
		Club king = ranks != null && ranks.ranks.Length > 0 ? ranks.ranks[0].club : null;

		if (challenge != null && challenge.IsActive)
		{
			hud.ShowKotsMessage(string.Format(Localization.Get("kots_challenge_running"), king != null ? king.name : "-"), Mathf.Max(0, challenge.timeLeft - (int)(Time.time - challengeReceived[spotId])));
		}
		else if (challenge != null && challenge.state == KOTSChallenge.State.ENDED && challenge.winner != null)
		{
			hud.ShowKotsMessage(string.Format(Localization.Get("kots_challenge_won"), challenge.winner.name), 0);
		}
		else if (king != null)
		{
			hud.ShowKotsMessage(string.Format(Localization.Get("kots_king"), king.name), 0);
		}
		else
		{
			hud.ShowKotsMessage(Localization.Get("kots_no_king"), 0);
		}
	}
}
