/*
 * Sends chat text typed on the device's touch keyboard. A click hides this widget, disables its
 * collider and opens the keyboard. While chat is connected, Update waits for the keyboard to
 * finish, queues any non-empty text and restores the widget.
 */
using UnityEngine;

public class MyChatInput : MonoBehaviour
{
    public ChatController chatController;

    BoxCollider bc;
    UIWidget widget;

    TouchScreenKeyboard kb = null;


    bool mIgnoreNextEnter = false;

    void Start()
    {
        bc = GetComponent<BoxCollider>();
        widget = GetComponent<UIWidget>();
    }

    public void OnClick()
    {
        widget.alpha = 0f;
        bc.enabled = false;

        kb = TouchScreenKeyboard.Open(string.Empty);
    }

    void Update()
    {
        if (Chat.IsInitialized && Chat.GetInstance().IsConnected)
            if (kb != null)
                if (kb.done)
                {
                    if (!string.IsNullOrEmpty(kb.text))
                    {
                        chatController.EnqueueMessage(kb.text);
                    }

                    widget.alpha = 1f;
                    bc.enabled = true;
                    kb = null;
                }
                else if (kb.text.Length > 250)
                {
                    // Longer input is cut back to 250 characters while the keyboard is still open.
                    kb.text = kb.text.Substring(0, 250);
                }
    }

    public void HideKeyboard()
    {
        if (kb != null)
            if (kb.active)
                kb.active = false;
    }

    public void SetEnabled(bool b)
    {
    }

    void MessageBox(string msg)
    {
        UIController.GetInstance().ShowMessageBox(MessageBoxController.Type.ERROR,
            msg, new int[1],
            new MessageBoxController.ButtonType[1] { MessageBoxController.ButtonType.GREEN },
            new string[1] { Localization.Get("continue_UC") }, null, NGUIText.Alignment.Left);
    }

    /// <summary>
    /// Splits on single spaces and ignores the first token: "a rare blue marlin" gives rarity
    /// "rare" and species "blue marlin". Tokens after the fourth are dropped, and fewer than three
    /// tokens give null for both.
    /// </summary>
    void ParseFishType(string text, out string rarity, out string species)
    {
        string[] args = text.Split(new char[] { ' ' });
        if (args.Length >= 3)            // rarity specified
        {
            rarity = args[1];
            species = args[2];
            if (args.Length > 3)
                species += " " + args[3];
        }
        else
        {
            rarity = null;
            species = null;
        }
    }
}
