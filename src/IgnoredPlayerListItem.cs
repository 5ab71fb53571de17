using UnityEngine;

/// <summary>
/// One ignored player in the chat settings; its button takes the player off the ignore list.
/// </summary>
public class IgnoredPlayerListItem : MonoBehaviour
{
  [SerializeField]
  private UILabel lblName;
  [SerializeField]
  private UIButton btnUnignore;

  private ChatMessage message;

  public ChatMessage Message
  {
    get { return message; }
    set
    {
      message = value;
      lblName.text = message.playerName;
    }
  }

  void Awake()
  {
    UIEventListener.Get(btnUnignore.gameObject).onClick = OnClickUnignore;
  }

  public void SetContainer(Transform container)
  {
    transform.parent = container;
  }

  void OnClickUnignore(GameObject go)
  {
    NGUITools.FindInParents<ChatController>(gameObject).UnignorePlayer(message.playerId);
  }
}
