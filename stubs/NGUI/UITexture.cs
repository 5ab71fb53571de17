// Stand-in for the NGUI interface kit's UITexture: a widget holding the texture it shows; draws nothing.
using UnityEngine;

public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;

    public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}
