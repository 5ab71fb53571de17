using UnityEngine;

/// <summary>
/// The loading overlay with a progress bar, shown while a spot's fish are spawned.
/// </summary>
public class LoadProgress : MonoBehaviour
{
	public GameObject panel;
	public ProgressBar bar;

	private static LoadProgress _instance;

	public static LoadProgress GetInstance()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType(typeof(LoadProgress)) as LoadProgress;
		}
		return _instance;
	}

	public bool IsVisible()
	{
		return panel.activeSelf;
	}

	public void Show()
	{
		bar.SetProgress(0);
		panel.SetActive(true);
	}

	public void Hide()
	{
		panel.SetActive(false);
	}

	public void SetProgress(float p)
	{
		bar.SetProgress(p);
	}
}
