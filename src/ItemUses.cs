using UnityEngine;

/// <summary>
/// Uses left of an item out of its uses, as text and as a filled bar.
/// </summary>
public class ItemUses : MonoBehaviour
{
	public UILabel label;
	public UISprite bar;
	public int fullWidth = 60;

	public void SetValues(int left, int total)
	{
		label.text = left + "/" + total;
		bar.width = Mathf.RoundToInt(fullWidth * (total > 0 ? Mathf.Clamp01((float)left / total) : 0f));
	}
}
