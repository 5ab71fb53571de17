using UnityEngine;

// Token: 0x020006F4 RID: 1780
public class ItemDurability : MonoBehaviour
{
	// Token: 0x06003A34 RID: 14900 RVA: 0x0012D716 File Offset: 0x0012B916
	private void Awake()
	{
		// Captures the full-bar width before any Update shrinks the sprite. Every later width is a
		// fraction of this value.
		this.fullWidth = this.progressSprite.width;
	}

	// Token: 0x06003A35 RID: 14901 RVA: 0x0012D730 File Offset: 0x0012B930
	private void Update()
	{
		// The redraw happens once per SetValue call, not every frame.
		if (this.adjustValue)
		{
			// val is a 0..1 fraction. 0.25 sits halfway from red to yellow, 0.75 halfway from
			// yellow to green.
			if (this.val < 0.5f)
			{
				this.progressSprite.color = Color32.Lerp(this.cRed, this.cYellow, this.val / 0.5f);
			}
			else
			{
				this.progressSprite.color = Color32.Lerp(this.cYellow, this.cGreen, (this.val - 0.5f) / 0.5f);
			}
			this.progressSprite.width = (int)(this.val * this.fullWidth);
			// Floored, so 0.999 shows "99%". Only exactly 1 shows "100%".
			this.progress.text = Mathf.Floor(this.val * 100f) + "%";
			this.adjustValue = false;
		}
	}

	// Token: 0x06003A36 RID: 14902 RVA: 0x0012D809 File Offset: 0x0012BA09
	public void SetValue(float v)
	{
		this.val = v;
		this.adjustValue = true;
	}

	// Token: 0x040037FF RID: 14335
	private Color32 cGreen = new Color32(102, 204, 51, byte.MaxValue);

	// Token: 0x04003800 RID: 14336
	private Color32 cYellow = new Color32(245, 221, 0, byte.MaxValue);

	// Token: 0x04003801 RID: 14337
	private Color32 cRed = new Color32(byte.MaxValue, 0, 0, byte.MaxValue);

	// Token: 0x04003802 RID: 14338
	public UISprite progressSprite;

	// Token: 0x04003803 RID: 14339
	public UILabel progress;

	// Token: 0x04003804 RID: 14340
	private float fullWidth;

	// Token: 0x04003805 RID: 14341
	private bool adjustValue;

	// Token: 0x04003806 RID: 14342
	private float val;
}
