// Stand-in for the NGUI interface kit's UIPopupList: a list of items with the chosen value; a click opens it, choosing a value closes it and runs onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mSelectedItem;

    /// Whether a click has opened the list (nothing is drawn; the host chooses by setting value).
    public bool isOpen { get; private set; }

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            isOpen = false;
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }

    void OnClick()
    {
        if (enabled && isColliderEnabled) isOpen = !isOpen;
    }
}
