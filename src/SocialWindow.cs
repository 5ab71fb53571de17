using UnityEngine;

/// <summary>
/// The club view of a player without a club: the NoMemberView (club list, founding a club, which
/// opens the CLUB window on its founding view) and the friend invitations.
/// </summary>
public class SocialWindow : ModalWindow
{
	public NoMemberView noMemberView;
	public InvitationsView invitationsView;

	protected override void Awake()
	{
		base.Awake();
		noMemberView.listener = OnChangeView;
	}

	public override void OnShow(int[] param)
	{
		noMemberView.SetData(FishingClubInterface.GetInstance().player);
		invitationsView.Refresh(GetComponent<ModalController>());
	}

	void OnChangeView(ClubController.View view)
	{
		UIController.GetInstance().HideModal("CLUB", new int[0]);
	}
}
