using UnityEngine;

/// <summary>
/// A vertical list whose rows have their own heights: each active child is placed below the one
/// before it.
/// </summary>
public class UIVariableGrid : MonoBehaviour
{
	public float spacing = 0f;

	/// <summary>
	/// The height of all active rows with their spacing.
	/// </summary>
	public float CalculateHeight()
	{
		float height = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.gameObject.activeSelf)
			{
				height += NGUIMath.CalculateRelativeWidgetBounds(child, child).size.y + spacing;
			}
		}
		return height;
	}

	public void Reposition()
	{
		float y = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			Vector3 p = child.localPosition;
			child.localPosition = new Vector3(p.x, -y, p.z);
			y += NGUIMath.CalculateRelativeWidgetBounds(child, child).size.y + spacing;
		}
	}
}
