/*
 * Draws a durability bar from a fraction passed to SetValue. The change is applied once, in the
 * next Update, which sets the bar colour, sets its width to that fraction of the width cached in
 * Awake, and writes a floored percent label.
 */
using UnityEngine;

public class ItemDurability : MonoBehaviour
{
	private void Awake()
	{
		this.fullWidth = this.progressSprite.width;
	}

	private void Update()
	{
		if (this.adjustValue)
		{
			// Example: val 0.25 gives a colour halfway from red to yellow, a bar a quarter of
			// fullWidth wide, and the text 25%.
			if (this.val < 0.5f)
			{
				this.progressSprite.color = Color32.Lerp(this.cRed, this.cYellow, this.val / 0.5f);
			}
			else
			{
				this.progressSprite.color = Color32.Lerp(this.cYellow, this.cGreen, (this.val - 0.5f) / 0.5f);
			}
			this.progressSprite.width = (int)(this.val * this.fullWidth);
			this.progress.text = Mathf.Floor(this.val * 100f) + "%";
			this.adjustValue = false;
		}
	}

	public void SetValue(float v)
	{
		this.val = v;
		this.adjustValue = true;
	}

	private Color32 cGreen = new Color32(102, 204, 51, byte.MaxValue);

	private Color32 cYellow = new Color32(245, 221, 0, byte.MaxValue);

	private Color32 cRed = new Color32(byte.MaxValue, 0, 0, byte.MaxValue);

	public UISprite progressSprite;

	public UILabel progress;

	private float fullWidth;

	private bool adjustValue;

	private float val;
}
