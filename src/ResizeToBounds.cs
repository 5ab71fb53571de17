/*
 * Keeps a rectangle sized to the chosen widget's width and height, read at Start and by
 * RecalculateBounds and exposed through size; ExecuteInEditMode makes Start run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]

public class ResizeToBounds : MonoBehaviour
{
	public UIWidget widgetToResize;
	private BoxCollider myCollider;
	public Vector4 padding = Vector4.zero;
	public Vector2 size {
		get { return new Vector2(bounds.width, bounds.height); }
	}
	Rect bounds = new Rect (0f, 0f, 0f, 0f);

	// Use this for initialization
	void Start () {
		RecalculateBounds();
	}
	
	public void RecalculateBounds() {
		if (widgetToResize == null)
			return;
		bounds = new Rect (0f, 0f, widgetToResize.width, widgetToResize.height);
	}
}
