using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// Puts the transform and everything below it on the layer.
    /// </summary>
    public static void SetLayer(this Transform t, int layer)
    {
        t.gameObject.layer = layer;
        foreach (Transform child in t)
            child.SetLayer(layer);
    }
}
