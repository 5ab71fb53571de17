using UnityEngine;

/// <summary>
/// Tells the interface when the device's on-screen keyboard opens, with the screen area it
/// covers, and when it closes.
/// </summary>
public class Keyboard : MonoSingleton<Keyboard>
{
    public event KeyboardOpenedHandler Opened;
    public event KeyboardClosedHandler Closed;
}
