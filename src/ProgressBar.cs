using UnityEngine;

/// <summary>
/// A bar filled from the left to the given fraction of its full width.
/// </summary>
public class ProgressBar : MonoBehaviour
{
	public UIWidget bar;
	public int fullWidth = 400;

	public void SetProgress(float p)
	{
		bar.width = Mathf.RoundToInt(fullWidth * Mathf.Clamp01(p));
	}
}
