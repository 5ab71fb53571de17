using System.Globalization;
using UnityEngine;

/// <summary>
/// Tells the interface when the device's on-screen keyboard opens, with the screen area it
/// covers, and when it closes. The native keyboard plug-in sends its messages to this object,
/// which MonoSingleton names "Keyboard".
/// </summary>
public class Keyboard : MonoSingleton<Keyboard>
{
    public event KeyboardOpenedHandler Opened;
    public event KeyboardClosedHandler Closed;

    /// Message from the plug-in: the keyboard's frame as "x,y,width,height" in screen pixels.
    void KeyboardWillShow(string frame)
    {
        string[] v = frame.Split(',');
        Rect rect = new Rect(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture),
            float.Parse(v[2], CultureInfo.InvariantCulture), float.Parse(v[3], CultureInfo.InvariantCulture));
        if (Opened != null)
            Opened(rect);
    }

    /// Message from the plug-in once the keyboard has gone.
    void KeyboardWillHide()
    {
        if (Closed != null)
            Closed();
    }
}
