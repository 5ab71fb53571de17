using UnityEngine;

/// <summary>
/// Badge on a locked item card naming the level that unlocks it; 1 or less means no lock.
/// </summary>
public class LockBadge : MonoBehaviour
{
	public UILabel label;

	public void SetValue(int level)
	{
		label.text = level.ToString();
		gameObject.SetActive(level > 1);
	}
}
