using UnityEngine;

/// <summary>
/// The message center: refreshes its MessagesView when opened and closes with its close button.
/// </summary>
public class MessageCenterWindow : ModalWindow
{
	public MessagesView messagesView;

	public override void OnShow(int[] param)
	{
		messagesView.Refresh(GetComponent<ModalController>());
	}
}
