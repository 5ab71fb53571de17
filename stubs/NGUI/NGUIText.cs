// Stand-in for the NGUI interface kit's NGUIText: text alignment and the [RRGGBB] colour code of NGUI's text markup.
using UnityEngine;

public static class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }

    /// The colour as NGUI's six-digit RRGGBB code (alpha is left out).
    public static string EncodeColor(Color c)
    {
        int rgb = 0xFFFFFF & (NGUIMath.ColorToInt(c) >> 8);
        return rgb.ToString("X6");
    }
}
