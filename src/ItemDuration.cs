using UnityEngine;

// Token: 0x020006F5 RID: 1781
public class ItemDuration : MonoBehaviour
{
	// Token: 0x06003A38 RID: 14904 RVA: 0x0012D819 File Offset: 0x0012BA19
	private void Awake()
	{
		// Full width is stored once. Inactive items draw at this width, active ones at a fraction
		// of it.
		this.fullWidth = this.progressSprite.width;
	}

	// Token: 0x06003A39 RID: 14905 RVA: 0x0012D834 File Offset: 0x0012BA34
	private void Update()
	{
		if (this.adjustValue)
		{
			// Both durations are reduced to seconds. Example: 0 d 2 h 0 m 0 s gives 7200.
			float totalSeconds = this.condition.duration.days * 24 * 60 * 60 + this.condition.duration.hours * 60 * 60 + this.condition.duration.minutes * 60 + this.condition.duration.seconds;
			float secondsLeft = this.condition.duration_left.days * 24 * 60 * 60 + this.condition.duration_left.hours * 60 * 60 + this.condition.duration_left.minutes * 60 + this.condition.duration_left.seconds;
			if (this.condition.active)
			{
				// Capped at 1 so a remaining time above the total never overdraws the bar. 1800 s
				// left of 7200 gives 0.25, a red-to-yellow shade.
				float fractionLeft = Mathf.Min(1f, secondsLeft / totalSeconds);
				if (fractionLeft < 0.5f)
				{
					this.progressSprite.color = Color32.Lerp(this.cRed, this.cYellow, fractionLeft / 0.5f);
				}
				else
				{
					this.progressSprite.color = Color32.Lerp(this.cYellow, this.cGreen, (fractionLeft - 0.5f) / 0.5f);
				}
				this.progressSprite.width = (int)(fractionLeft * this.fullWidth);
			}
			else
			{
				this.progressSprite.color = Color.white;
				this.progressSprite.width = (int)this.fullWidth;
			}
			// An active item shows time left; an unused one shows its full duration.
			DHMS duration = ((!this.condition.active) ? this.condition.duration : this.condition.duration_left);
			// Only hours and minutes appear, so days are not shown. 1 d 3 h 5 m reads "03:05" plus
			// the hour suffix.
			string timeText = duration.hours.ToString("D2") + ":" + duration.minutes.ToString("D2") + Localization.Get("abbrHour");
			this.duration_active.text = timeText;
			this.duration_unused.text = timeText;
			this.adjustValue = false;
		}
	}

	// Token: 0x06003A3A RID: 14906 RVA: 0x0012DAA4 File Offset: 0x0012BCA4
	public void SetCondition(Condition c)
	{
		this.condition = c;
		this.adjustValue = true;
		// Only one label is visible, chosen by active; both receive the same text.
		this.duration_active.cachedGameObject.SetActive(c.active);
		this.duration_unused.cachedGameObject.SetActive(!c.active);
	}

	// Token: 0x04003807 RID: 14343
	private Color32 cRed = new Color32(192, 36, 40, byte.MaxValue);

	// Token: 0x04003808 RID: 14344
	private Color32 cYellow = new Color32(245, 221, 0, byte.MaxValue);

	// Token: 0x04003809 RID: 14345
	private Color32 cGreen = new Color32(135, 197, 51, byte.MaxValue);

	// Token: 0x0400380A RID: 14346
	public UISprite progressSprite;

	// Token: 0x0400380B RID: 14347
	public UILabel duration_unused;

	// Token: 0x0400380C RID: 14348
	public UILabel duration_active;

	// Token: 0x0400380D RID: 14349
	private float fullWidth;

	// Token: 0x0400380E RID: 14350
	private bool adjustValue;

	// Token: 0x0400380F RID: 14351
	private Condition condition;
}
