// Stand-in for the NGUI interface kit's NGUITools: helpers to find components and cameras and to switch objects on and off.
using UnityEngine;

public static class NGUITools
{
    /// The component on the object or the nearest of its parents, active or not.
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T comp = t.gameObject.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    /// The camera that draws the layer: an interface camera first, then the main camera, then any enabled one.
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (UICamera uc in UICamera.list)
        {
            Camera c = uc.cachedCamera;
            if (c != null && (c.cullingMask & mask) != 0) return c;
        }
        Camera main = Camera.main;
        if (main != null && (main.cullingMask & mask) != 0) return main;
        foreach (Camera c in Camera.allCameras)
            if (c.enabled && (c.cullingMask & mask) != 0) return c;
        return null;
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }
}
