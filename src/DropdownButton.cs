/*
 * Forwards a click to a target popup list one frame later: OnClick sets a flag, then Update
 * selects the target and sends it OnClick.
 */
using UnityEngine;

public class DropdownButton : MonoBehaviour
{

    public UIPopupList target;
    bool sendClick = false;

    void OnClick()
    {
        sendClick = true;
    }

    void Update()
    {
        if (sendClick)
        {
            UICamera.selectedObject = target.gameObject;
            target.gameObject.SendMessage("OnClick", target.gameObject);
            sendClick = false;
        }
    }
}
