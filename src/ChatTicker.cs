using UnityEngine;

/// <summary>
/// Shows the newest chat message in one line for showTime seconds, then fades it out.
/// </summary>
public class ChatTicker : MonoBehaviour
{
  private const float FADE_TIME = 1f;

  [SerializeField]
  private UILabel label;
  [SerializeField]
  private float showTime = 5f;

  private float tShow;

  void Awake()
  {
    label.alpha = 0f;
  }

  void Update()
  {
    if (tShow > 0)
    {
      tShow = Mathf.Max(0f, tShow - Time.deltaTime);
      label.alpha = Mathf.Min(1f, tShow / FADE_TIME);
    }
  }

  public void AddChatMessageItem(ChatMessage msg)
  {
    label.text = string.IsNullOrEmpty(msg.playerName) ? msg.message : msg.playerName + ": " + msg.message;
    label.alpha = 1f;
    tShow = showTime + FADE_TIME;
  }
}
