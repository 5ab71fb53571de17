using System.Globalization;
using UnityEngine;

public static class Util
{
    /// <summary>
    /// The transform of a GameObject or of a component's GameObject, such as Instantiate returns.
    /// </summary>
    public static Transform FindTransform(Object obj)
    {
        GameObject go = obj as GameObject;
        return go != null ? go.transform : ((Component)obj).transform;
    }

    /// <summary>
    /// The first T on the object or below it.
    /// </summary>
    public static T FindComponent<T>(Object obj) where T : Component
    {
        return FindTransform(obj).GetComponentInChildren<T>(true);
    }

    /// <summary>
    /// Reads a hex colour "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
    /// </summary>
    public static Color ColorFromString(string s)
    {
        string hex = s.TrimStart('#');
        uint v = uint.Parse(hex, NumberStyles.HexNumber);
        if (hex.Length == 6)
            v = (v << 8) | 0xFF;
        return new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
    }

    public static void Log(string message)
    {
        Debug.Log(message);
    }
}
