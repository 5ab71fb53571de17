using System;
using UnityEngine;

/// <summary>
/// Sits on a grid inside a scroll view and scrolls it column by column: ScrollToIndex glides the
/// clipped panel until the given column is the first one shown, then calls onFinished.
/// </summary>
public class ScrollHandler : MonoBehaviour {

	public int simultaneouslyVisibleItems = 3;
	public float speed = 10f;

	public Action onFinished;

	private UIGrid grid;
	private UIPanel panel;
	private int targetIndex;
	private bool isScrolling = false;

	void Awake() {
		grid = GetComponent<UIGrid>();
		panel = NGUITools.FindInParents<UIPanel>(gameObject);
	}

	public void ScrollToIndex(int index) {
		targetIndex = index;
		isScrolling = true;
	}

	void Update() {
		if(!isScrolling) {
			return;
		}

		// Column i starts i cell widths right of the grid's left edge; the distance is from
		// there to the left edge of the clip window, both in the panel's space.
		Bounds b = NGUIMath.CalculateRelativeWidgetBounds(panel.cachedTransform, transform);
		Vector4 clip = panel.finalClipRegion;
		float distance = (clip.x - clip.z * 0.5f) - (b.min.x + targetIndex * grid.cellWidth);
		float step = distance * Mathf.Clamp01(speed * Time.deltaTime);
		if(Mathf.Abs(distance - step) < 0.5f) {
			step = distance;
			isScrolling = false;
		}
		MoveRelative(step);

		if(!isScrolling && onFinished != null) {
			onFinished();
		}
	}

	/// <summary>
	/// As NGUI scrolls: the panel moves by dx and its clip offset the other way, so the clip window
	/// stays on screen while the content slides under it.
	/// </summary>
	void MoveRelative(float dx) {
		Vector3 p = panel.cachedTransform.localPosition;
		panel.cachedTransform.localPosition = new Vector3(p.x + dx, p.y, p.z);
		Vector2 offset = panel.clipOffset;
		panel.clipOffset = new Vector2(offset.x - dx, offset.y);
	}
}
