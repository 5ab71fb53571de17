/*
 * Enables the invite button each frame only while the friend selector reports a selection, and
 * passes refresh requests with their modal controller on to that selector.
 */
using UnityEngine;

public class InvitationsView : MonoBehaviour 
{
	public FriendSelector selector;
	public ColorButton btnInvite;

	private FishingClubInterface _interface;

	void Start ()
	{
		btnInvite.SetEnabled(false);
		btnInvite.SetEnabled(true);
	}
	
	void Update ()
	{
		btnInvite.SetEnabled(selector.GetSelectedCount() > 0);
	}

	private void OnColorButtonClick (ColorButton cb) {
		if (cb == btnInvite) {
		}
	}

	public void Refresh(ModalController _mc) {
		selector.Refresh(_mc);
	}
}
