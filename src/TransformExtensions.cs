using UnityEngine;

public static class TransformExtensions
{
    /// Puts the transform and everything below it on the layer.
    public static void SetLayer(this Transform t, int layer)
    {
        t.gameObject.layer = layer;
        foreach (Transform child in t)
            child.SetLayer(layer);
    }
}
