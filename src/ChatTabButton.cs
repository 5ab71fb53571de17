using UnityEngine;

/// <summary>
/// A tab of the chat window. roomIndex is the room slot it shows (-1 for the settings view with
/// the ignored players); a click selects it while the tab is enabled.
/// </summary>
public class ChatTabButton : UIComponent
{
  /// <summary>
  /// Room slots, in the order of ChatController's rooms array.
  /// </summary>
  public enum Type
  {
    GLOBAL,
    CLUB,
    OPERATOR
  }

  public int roomIndex;

  public override void SetEnabled(bool b)
  {
    base.SetEnabled(b);
    GetComponent<UIButton>().isEnabled = b;
  }

  void OnClick()
  {
    if (GetComponent<UIButton>().isEnabled)
      NGUITools.FindInParents<ChatController>(gameObject).SelectRoom(roomIndex);
  }
}
