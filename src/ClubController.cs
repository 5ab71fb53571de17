using UnityEngine;

/// <summary>
/// The CLUB window. HOME shows a club (param[0] is its id) with its level, members and weekly
/// ranks, and lets the player ask to join it or leave it; FOUND founds a new club.
/// </summary>
public class ClubController : MonoBehaviour, IModalWindow
{
	public enum View
	{
		HOME,
		FOUND
	}

	public GameObject panelHome;
	public GameObject panelFound;
	public UILabel lblName;
	public UILabel lblDescription;
	public UILabel lblLevel;
	public UILabel lblMembers;
	public UILabel lblRanks;
	public ColorButton btnJoin;
	public ColorButton btnLeave;
	public ColorButton btnFound;
	public ColorButton btnClose;
	public RanksList ranksList;
	public UIInput inputName;
	public UIInput inputDescription;
	public string emblem = "emblem_1";

	private FishingClubInterface _interface;
	private ModalController mc;
	private Club club;
	private bool isLoading;

	public void OnShow(int[] param)
	{
		_interface = FishingClubInterface.GetInstance();
		mc = GetComponent<ModalController>();
		if (param != null && param.Length > 0)
		{
			LoadClub(param[0]);
		}
		else
		{
			SetView(View.FOUND);
		}
	}

	public void OnHide()
	{
	}

	public void SetData(TFCGameObject data)
	{
	}

	public bool HasSign()
	{
		return false;
	}

	public void SetView(View view)
	{
		panelHome.SetActive(view == View.HOME);
		panelFound.SetActive(view == View.FOUND);
		if (view == View.FOUND)
		{
			inputName.value = string.Empty;
			inputDescription.value = string.Empty;
			btnFound.SetEnabled(true);
		}
	}

	/// <summary>
	/// Ends a request the server refused (a club name already taken), so the form can be sent again.
	/// </summary>
	public void ResetLoading()
	{
		isLoading = false;
		btnFound.SetEnabled(true);
		mc.Activate();
	}

	/// <summary>
	/// Lists the club mates with a button each; the one picked is president when the player leaves.
	/// </summary>
	public void PickSuccessor()
	{
		panelHome.SetActive(false);
		ranksList.gameObject.SetActive(true);
		ranksList.buttonListener = (PlayerInRanking successor) => Leave(successor.id);
		ranksList.Load(mc, RanksList.MODE_CLUBMATES_PRESIDENT, RanksList.THIS_WEEK, 0, true, false);
	}

	/// <summary>
	/// The window stays free: a president with other members who names no successor is refused
	/// (SUCCESSORREQUIRED), which opens the pick of a successor.
	/// </summary>
	void Leave(int successorId)
	{
		_interface.LeaveClub(successorId, (ClubMembership[] memberships) => {
			UIController.GetInstance().HideModal();
		});
	}

	void LoadClub(int clubId)
	{
		SetView(View.HOME);
		isLoading = true;
		mc.Deactivate();
		_interface.ShowClub(clubId, (Club c, int members, int maxMembers, ClubRank[] ranks) => {
			isLoading = false;
			club = c;
			lblName.text = c.name;
			lblDescription.text = c.description;
			lblLevel.text = c.experience.level.ToString();
			lblMembers.text = members + "/" + maxMembers;
			string ranksText = string.Empty;
			foreach (ClubRank r in ranks)
			{
				ranksText += r.rank + ". " + MonoSingleton<ConfigController>.GetInstance().GetLocalWeightG(r.score) + "\n";
			}
			lblRanks.text = ranksText;
			Player p = _interface.player;
			bool isOwnClub = p.club_member && p.club != null && p.club.id == c.id;
			btnJoin.gameObject.SetActive(!p.club_member);
			btnLeave.gameObject.SetActive(isOwnClub);
			mc.Activate();
		});
	}

	void OnColorButtonClick(ColorButton cb)
	{
		if (isLoading)
		{
			return;
		}
		if (cb == btnClose)
		{
			UIController.GetInstance().HideModal();
		}
		else if (cb == btnJoin)
		{
			// The window stays free while the request goes, so one the server refuses (a request
			// already sent) leaves it usable.
			btnJoin.SetEnabled(false);
			_interface.RequestClubMembership(club.id, (ClubMembership[] memberships) => { });
		}
		else if (cb == btnLeave)
		{
			Leave(0);
		}
		else if (cb == btnFound && inputName.value.Trim().Length > 0)
		{
			isLoading = true;
			btnFound.SetEnabled(false);
			mc.Deactivate();
			_interface.FoundClub(inputName.value.Trim(), emblem, inputDescription.value, false, (Club c) => {
				LoadClub(c.id);
			});
		}
	}
}
