using UnityEngine;

/// <summary>
/// Turning wait indicator shown while an image or a list loads.
/// </summary>
public class Spinner : MonoBehaviour
{
	/// <summary>
	/// Degrees per second.
	/// </summary>
	public float speed = 360f;

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void Update()
	{
		transform.Rotate(0, 0, -speed * Time.deltaTime);
	}
}
