using UnityEngine;

/// <summary>
/// The profile of the player whose id it is opened with (param[0]), shown in its PlayerProfile.
/// </summary>
public class ProfileWindow : ModalWindow
{
	public PlayerProfile profile;

	public override void OnShow(int[] param)
	{
		FishingClubInterface.GetInstance().PlayerProfile(param[0], (Player p) =>
		{
			profile.SetPlayer(p, false, false, false);
		});
	}
}
