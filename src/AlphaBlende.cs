using UnityEngine;

/// <summary>
/// The darkening layer under the top window: it is put just below that window's panels and
/// fades in; Hide fades it out. While paused the fade holds.
/// </summary>
public class AlphaBlende : MonoBehaviour
{
	private const float FADE_SPEED = 4f;

	public UIPanel panel;
	public UIWidget overlay;
	public float maxAlpha = 0.6f;

	public bool isPaused { get; set; }

	private float targetAlpha;

	public void Show(Transform window)
	{
		ZOffset z = window.GetComponent<ZOffset>();
		if (z != null)
		{
			panel.depth = z.GetZBase() - 1;
		}
		targetAlpha = maxAlpha;
		overlay.gameObject.SetActive(true);
	}

	public void Hide()
	{
		targetAlpha = 0;
	}

	void Update()
	{
		if (isPaused)
		{
			return;
		}
		overlay.alpha = Mathf.MoveTowards(overlay.alpha, targetAlpha, FADE_SPEED * Time.deltaTime);
		if (overlay.alpha == 0 && targetAlpha == 0)
		{
			overlay.gameObject.SetActive(false);
		}
	}
}
