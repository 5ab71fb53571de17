// Stand-in for the NGUI interface kit's UIScrollView: moves its clipped panel over the content's bounds and keeps its scroll bars in step.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Horizontal;
    public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
    public float momentumAmount = 35f;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;

    bool mIgnoreCallbacks;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }
    bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
    bool canMoveVertically { get { return movement != Movement.Horizontal; } }

    /// The bounds of the content's widgets in the scroll view's space.
    Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    void Start()
    {
        if (horizontalScrollBar != null) EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
        if (verticalScrollBar != null) EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
        UpdateScrollbars(true);
    }

    void OnScrollBar()
    {
        if (mIgnoreCallbacks) return;
        mIgnoreCallbacks = true;
        float x = horizontalScrollBar != null ? horizontalScrollBar.value : 0f;
        float y = verticalScrollBar != null ? verticalScrollBar.value : 0f;
        SetDragAmount(x, y, false);
        mIgnoreCallbacks = false;
    }

    /// Moves the content so that it shows the start given by the content pivot (the top left by default).
    public void ResetPosition()
    {
        if (!gameObject.activeInHierarchy) return;
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        SetDragAmount(pv.x, 1f - pv.y, false);
        SetDragAmount(pv.x, 1f - pv.y, true);
    }

    /// Moves the content to where the scroll bars' values say.
    public void UpdatePosition()
    {
        if (mIgnoreCallbacks || (horizontalScrollBar == null && verticalScrollBar == null)) return;
        mIgnoreCallbacks = true;
        Vector2 pv = NGUIMath.GetPivotOffset(contentPivot);
        float x = horizontalScrollBar != null ? horizontalScrollBar.value : pv.x;
        float y = verticalScrollBar != null ? verticalScrollBar.value : 1f - pv.y;
        SetDragAmount(x, y, false);
        UpdateScrollbars(true);
        mIgnoreCallbacks = false;
    }

    /// Shows the part of the content given by x (0 left, 1 right) and y (0 top, 1 bottom); with
    /// updateScrollbars it only moves the clip window (the scroll bars are updated), otherwise the panel moves with it.
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        UIPanel p = panel;
        Bounds b = bounds;
        if (b.min.x == b.max.x || b.min.y == b.max.y) return;
        Vector4 clip = p.finalClipRegion;
        float hx = clip.z * 0.5f, hy = clip.w * 0.5f;
        float left = b.min.x + hx, right = b.max.x - hx, bottom = b.min.y + hy, top = b.max.y - hy;
        float ox = Mathf.Lerp(left, right, x), oy = Mathf.Lerp(top, bottom, y);
        if (!updateScrollbars)
        {
            Vector3 pos = transform.localPosition;
            if (canMoveHorizontally) pos.x += clip.x - ox;
            if (canMoveVertically) pos.y += clip.y - oy;
            transform.localPosition = pos;
        }
        Vector2 co = p.clipOffset;
        if (canMoveHorizontally) co.x += ox - clip.x;
        if (canMoveVertically) co.y += oy - clip.y;
        p.clipOffset = co;
        if (updateScrollbars) UpdateScrollbars(false);
    }

    /// Sets the scroll bars' values and sizes from where the clip window lies over the content.
    public void UpdateScrollbars(bool recalculateBounds)
    {
        Bounds b = bounds;
        Vector4 clip = panel.finalClipRegion;
        bool was = mIgnoreCallbacks;
        mIgnoreCallbacks = true;
        if (horizontalScrollBar != null && b.size.x > 0f)
        {
            float viewMin = clip.x - clip.z * 0.5f, viewMax = clip.x + clip.z * 0.5f;
            UpdateScrollbar(horizontalScrollBar, viewMin - b.min.x, b.max.x - viewMax, b.size.x, clip.z, false);
        }
        if (verticalScrollBar != null && b.size.y > 0f)
        {
            float viewMin = clip.y - clip.w * 0.5f, viewMax = clip.y + clip.w * 0.5f;
            UpdateScrollbar(verticalScrollBar, viewMin - b.min.y, b.max.y - viewMax, b.size.y, clip.w, true);
        }
        mIgnoreCallbacks = was;
    }

    static void UpdateScrollbar(UIProgressBar bar, float contentMin, float contentMax, float contentSize, float viewSize, bool inverted)
    {
        if (viewSize < contentSize)
        {
            contentMin = Mathf.Clamp01(contentMin / contentSize);
            contentMax = Mathf.Clamp01(contentMax / contentSize);
        }
        else
        {
            contentMin = Mathf.Clamp01(-contentMin / contentSize);
            contentMax = Mathf.Clamp01(-contentMax / contentSize);
        }
        float padding = contentMin + contentMax;
        bar.value = inverted ? (padding > 0.001f ? 1f - contentMin / padding : 0f) : (padding > 0.001f ? contentMin / padding : 1f);
        if (bar is UIScrollBar sb) sb.barSize = 1f - padding;
    }
}
