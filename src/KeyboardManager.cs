/*
 * Callback signatures for keyboard closing, and for keyboard opening with a Unity Rect.
 */
using UnityEngine;

public delegate void KeyboardClosedHandler();

public delegate void KeyboardOpenedHandler( Rect rect );
