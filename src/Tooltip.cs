using UnityEngine;

/// <summary>
/// The one hover tooltip of the interface: a label with a background placed beside what is hovered.
/// </summary>
public class Tooltip : MonoBehaviour
{
	public UILabel label;
	public UIWidget background;

	private static Tooltip _instance;

	void Awake()
	{
		_instance = this;
		gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public static void Show(string text, Transform at)
	{
		if (_instance == null)
		{
			return;
		}
		_instance.label.text = text;
		_instance.background.width = Mathf.RoundToInt(_instance.label.printedSize.x) + 20;
		_instance.background.height = Mathf.RoundToInt(_instance.label.printedSize.y) + 20;
		_instance.transform.position = at.position;
		_instance.gameObject.SetActive(true);
	}

	public static void Hide()
	{
		if (_instance != null)
		{
			_instance.gameObject.SetActive(false);
		}
	}
}
