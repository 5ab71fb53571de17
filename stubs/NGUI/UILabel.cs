// Stand-in for the NGUI interface kit's UILabel: holds its text, colour and effect style; draws nothing.
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Effect mEffectStyle = Effect.None;

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public Effect effectStyle { get { return mEffectStyle; } set { mEffectStyle = value; } }

    /// The size of the text as printed: each glyph taken as half the font size wide, NGUI's [colour] tags not printed.
    public Vector2 printedSize
    {
        get
        {
            if (mText.Length == 0) return Vector2.zero;
            string shown = Regex.Replace(mText, @"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bius]|/?sub|/?sup)\]", "");
            string[] lines = shown.Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * mFontSize * 0.5f, lines.Length * mFontSize);
        }
    }
}
