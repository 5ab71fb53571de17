/*
 * Shows an integer badge whose background and label are hidden for zero or negative values, while
 * the text and stored value still update.
 */
using UnityEngine;

public class CounterIndex : MonoBehaviour
{
    public UIWidget back;
    public UILabel label;

    int _value;
    public int value
    {
        get
        {
            return _value;
        }
    }

    public void SetValue(int v)
    {
        back.enabled = v > 0;
        label.enabled = v > 0;
        label.text = v.ToString();
        _value = v;
    }
}
