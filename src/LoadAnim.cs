using UnityEngine;

/// <summary>
/// The global wait animation shown while a window waits for the server.
/// </summary>
public class LoadAnim : MonoBehaviour
{
	public Spinner spinner;

	private static LoadAnim _instance;

	public static LoadAnim GetInstance()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType(typeof(LoadAnim)) as LoadAnim;
		}
		return _instance;
	}

	public void Show()
	{
		spinner.Show();
	}

	public void Hide()
	{
		spinner.Hide();
	}
}
