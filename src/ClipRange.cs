using UnityEngine;

/// <summary>
/// Keeps a clickable part of a scrolled item from taking clicks while it lies outside the visible
/// area of parentClipPanel: its collider is on only inside the panel's clip region.
/// </summary>
public class ClipRange : MonoBehaviour {

	public UIPanel parentClipPanel;

	private Collider col;

	void Awake() {
		col = GetComponent<Collider>();
	}

	void LateUpdate() {
		if(parentClipPanel == null) {
			return;
		}

		// The clip region is centre (x, y) and size (z, w) in the panel's own space.
		Vector4 clip = parentClipPanel.finalClipRegion;
		Vector3 p = parentClipPanel.cachedTransform.InverseTransformPoint(transform.position);
		col.enabled = Mathf.Abs(p.x - clip.x) <= clip.z * 0.5f && Mathf.Abs(p.y - clip.y) <= clip.w * 0.5f;
	}
}
