using UnityEngine;

/// <summary>
/// The SNAPSHOT window: shows the last screen capture and shares it with the message typed below
/// it on the player's Facebook feed through the game server.
/// </summary>
public class SnapshotWindow : InfoWindow
{
	public UIInput message;

	public void OnClickShare()
	{
		GetComponent<ModalController>().Deactivate();
		FishingClubInterface.GetInstance().ShareImage(message.value, UIController.GetInstance().lastScreenCapture.EncodeToPNG(), (bool success, bool needsPermission) => {
			GetComponent<ModalController>().Activate();
			UIController.GetInstance().HideModal();
		});
	}
}
