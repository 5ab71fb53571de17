using UnityEngine;

/// <summary>
/// One line of the chat list: the sender and the text of a ChatMessage, on a background shown
/// for every other line. A click opens the context menu for the sender.
/// </summary>
public class ChatMessageItem : MonoBehaviour
{
  [SerializeField]
  private UILabel lblName;
  [SerializeField]
  private UILabel lblText;
  [SerializeField]
  private UISprite background;

  private ChatMessage message;

  public ChatMessage Message
  {
    get { return message; }
    set
    {
      message = value;
      lblName.text = string.IsNullOrEmpty(message.playerName) ? string.Empty : message.playerName + ":";
      lblText.text = message.message;
    }
  }

  public void SetIndex(int index)
  {
    background.enabled = index % 2 == 0;
  }

  public void SetContainer(Transform container)
  {
    transform.parent = container;
  }

  void OnClick()
  {
    NGUITools.FindInParents<ChatController>(gameObject).OpenContextMenu(this);
  }
}
