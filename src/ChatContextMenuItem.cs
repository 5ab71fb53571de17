using UnityEngine;

/// <summary>
/// An entry of the chat context menu. handler names the ChatController method that the click
/// calls with message (IgnoreSelectedPlayer, ReportSelectedPlayer, ShowSelectedPlayerProfile);
/// "Cancel" just closes the menu.
/// </summary>
public class ChatContextMenuItem : UIComponent
{
  public string handler;
  public bool disableForOwnPlayer;
  public ChatMessage message;

  public override void SetEnabled(bool b)
  {
    base.SetEnabled(b);
    GetComponent<UIButton>().isEnabled = b;
  }

  void OnClick()
  {
    if (!GetComponent<UIButton>().isEnabled)
      return;

    ChatController cc = NGUITools.FindInParents<ChatContextMenu>(gameObject).cc;
    if (handler == "Cancel")
      cc.CloseContextMenu(true);
    else
      cc.gameObject.SendMessage(handler, message);
  }
}
