// Stand-in for the NGUI interface kit's UIRoot and UIAnchor: markers of the interface's root and of anchored objects; they compute nothing here.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
}

public class UIAnchor : MonoBehaviour
{
}
