// Stand-in for the NGUI interface kit's NGUIMath: colour packing, pivot offsets and widget bounds computed from the widgets' sizes and transforms.
using UnityEngine;

public static class NGUIMath
{
    /// Packs a colour as 0xRRGGBBAA.
    public static int ColorToInt(Color c)
    {
        int v = 0;
        v |= Mathf.RoundToInt(c.r * 255f) << 24;
        v |= Mathf.RoundToInt(c.g * 255f) << 16;
        v |= Mathf.RoundToInt(c.b * 255f) << 8;
        v |= Mathf.RoundToInt(c.a * 255f);
        return v;
    }

    /// The pivot as a fraction of a widget's size, from (0, 0) at the bottom left to (1, 1) at the top right.
    public static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        float x = pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom ? 0.5f
            : pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight ? 1f : 0f;
        float y = pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right ? 0.5f
            : pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight ? 1f : 0f;
        return new Vector2(x, y);
    }

    /// The world-space bounds of the enabled, active widgets at and below the transform.
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        if (trans == null) return new Bounds(Vector3.zero, Vector3.zero);
        return Encapsulate(trans, null, trans.position);
    }

    /// The bounds of the enabled, active widgets at and below content, in the space of relativeTo.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
        return Encapsulate(content, relativeTo, relativeTo.InverseTransformPoint(content.position));
    }

    static Bounds Encapsulate(Transform content, Transform relativeTo, Vector3 empty)
    {
        bool any = false;
        Vector3 min = Vector3.zero, max = Vector3.zero;
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            foreach (Vector3 corner in w.worldCorners)
            {
                Vector3 p = relativeTo != null ? relativeTo.InverseTransformPoint(corner) : corner;
                min = any ? Vector3.Min(min, p) : p;
                max = any ? Vector3.Max(max, p) : p;
                any = true;
            }
        }
        if (!any) return new Bounds(empty, Vector3.zero);
        var b = new Bounds(min, Vector3.zero);
        b.Encapsulate(max);
        return b;
    }
}
