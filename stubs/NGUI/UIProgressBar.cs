// Stand-in for the NGUI interface kit's UIProgressBar and UIScrollBar: a value from 0 to 1 whose changes run onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            if (current != null) return;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }
}

public class UIScrollBar : UIProgressBar
{
    [SerializeField] protected float mSize = 1f;

    /// The part of the whole that the bar's thumb covers, 0 to 1.
    public float barSize { get { return mSize; } set { mSize = Mathf.Clamp01(value); } }
}
