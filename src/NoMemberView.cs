/*
 * Gives a player who is in no club two buttons. One opens the RANKING modal in club-list mode; the
 * other asks listener to switch to the club HOME view.
 */
using UnityEngine;

public class NoMemberView : MonoBehaviour
{
	public ColorButton showClubList;

	public ColorButton createClub;

	public delOnChangeView listener;

	public NoMemberView()
	{
	}

	private void Update()
	{
		// Read every frame, so the create button follows can_found_club whenever it changes.
		createClub.SetEnabled(FishingClubInterface.GetInstance().can_found_club);
	}

	private void OnColorButtonClick(ColorButton cb)
	{
		if (cb == showClubList)
		{
			UIController.GetInstance().ShowModal("RANKING", new int[1]
			{
				RanksList.MODE_CLUBS
			});
		}
		else if (cb == createClub)
		{
			listener(ClubController.View.HOME);
		}
	}

	private void Start()
	{
	}

	public void SetData(Player p)
	{
	}
}
