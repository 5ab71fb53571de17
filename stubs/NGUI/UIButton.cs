// Stand-in for the NGUI interface kit's UIWidgetContainer and UIButton: a click runs the button's onClick list unless it is disabled.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
    /// True when the object has no collider or an enabled one, the way NGUI checks whether it takes events.
    protected bool isColliderEnabled
    {
        get
        {
            Collider c = GetComponent<Collider>();
            return c == null || c.enabled;
        }
    }
}

public class UIButton : UIWidgetContainer
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    /// Off when the behaviour or its collider is off; setting it switches the collider, as NGUI does (or the behaviour when there is none).
    public bool isEnabled
    {
        get { return enabled && isColliderEnabled; }
        set
        {
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            else enabled = value;
        }
    }

    void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}
