/*
 * Draws a time bar and a time label for a duration condition. SetCondition stores the condition,
 * shows either the active or the unused label, and marks the widget dirty. The next Update turns
 * both durations into seconds. While the condition is active it colours and sizes the bar by the
 * fraction left; otherwise it draws a full white bar. It then writes the same text to both labels.
 */
using UnityEngine;

public class ItemDuration : MonoBehaviour
{
	private void Awake()
	{
		this.fullWidth = this.progressSprite.width;
	}

	private void Update()
	{
		if (this.adjustValue)
		{
			float totalSeconds = this.condition.duration.days * 24 * 60 * 60 + this.condition.duration.hours * 60 * 60 + this.condition.duration.minutes * 60 + this.condition.duration.seconds;
			float secondsLeft = this.condition.duration_left.days * 24 * 60 * 60 + this.condition.duration_left.hours * 60 * 60 + this.condition.duration_left.minutes * 60 + this.condition.duration_left.seconds;
			if (this.condition.active)
			{
				// The cap at 1 keeps the bar from outgrowing its cached width. Example: 2 h total
				// with 30 min left gives 1800 / 7200 = 0.25, a colour halfway from red to yellow,
				// and a quarter-width bar.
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
			// An inactive condition shows its full duration and an active one the time left; only
			// the hours and minutes of that value appear in the text.
			DHMS duration = ((!this.condition.active) ? this.condition.duration : this.condition.duration_left);
			string timeText = duration.hours.ToString("D2") + ":" + duration.minutes.ToString("D2") + Localization.Get("abbrHour");
			this.duration_active.text = timeText;
			this.duration_unused.text = timeText;
			this.adjustValue = false;
		}
	}

	public void SetCondition(Condition c)
	{
		this.condition = c;
		this.adjustValue = true;
		this.duration_active.cachedGameObject.SetActive(c.active);
		this.duration_unused.cachedGameObject.SetActive(!c.active);
	}

	private Color32 cRed = new Color32(192, 36, 40, byte.MaxValue);

	private Color32 cYellow = new Color32(245, 221, 0, byte.MaxValue);

	private Color32 cGreen = new Color32(135, 197, 51, byte.MaxValue);

	public UISprite progressSprite;

	public UILabel duration_unused;

	public UILabel duration_active;

	private float fullWidth;

	private bool adjustValue;

	private Condition condition;
}
