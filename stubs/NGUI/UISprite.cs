// Stand-in for the NGUI interface kit's UISprite: a widget holding the name of its sprite; draws nothing.
using UnityEngine;

public class UISprite : UIWidget
{
    [SerializeField] string mSpriteName = "";

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
}
