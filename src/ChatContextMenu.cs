using UnityEngine;

/// <summary>
/// The CHAT_CONTEXT_MENU window opened on a chat line: shows the sender's name; its
/// ChatContextMenuItems act on message through cc.
/// </summary>
public class ChatContextMenu : MonoBehaviour, IModalWindow
{
  [SerializeField]
  private UILabel lblPlayerName;

  public ChatController cc;

  private ChatMessage _message;

  public ChatMessage message
  {
    get { return _message; }
    set
    {
      _message = value;
      lblPlayerName.text = _message.playerName;
    }
  }

  public void OnShow(int[] param)
  {
    lblPlayerName.text = string.Empty;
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
}
