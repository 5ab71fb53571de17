using UnityEngine;

/// <summary>
/// Description box of the hovered shop or gear box card. It fades in after a short hover and
/// fades out; a drag hides it at once.
/// </summary>
public class ItemTooltip : MonoBehaviour
{
	private const float DELAY = 0.3f;
	private const float FADE_SPEED = 5f;

	public UIWidget box;
	public UILabel label;

	private float delay;
	private float targetAlpha;

	public void Show(string text)
	{
		label.text = text;
		delay = DELAY;
		targetAlpha = 1;
		box.cachedGameObject.SetActive(true);
	}

	public void Hide()
	{
		targetAlpha = 0;
	}

	public void ForceHide()
	{
		targetAlpha = 0;
		box.alpha = 0;
		box.cachedGameObject.SetActive(false);
	}

	void Update()
	{
		if (delay > 0)
		{
			delay -= Time.deltaTime;
			return;
		}
		box.alpha = Mathf.MoveTowards(box.alpha, targetAlpha, FADE_SPEED * Time.deltaTime);
		if (box.alpha == 0 && targetAlpha == 0)
		{
			box.cachedGameObject.SetActive(false);
		}
	}
}
