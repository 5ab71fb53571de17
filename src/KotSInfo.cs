using UnityEngine;

/// <summary>
/// The king-of-the-spot mark on a map needle or the nautical map: shown only for a spot it was
/// allowed for, and faded with its needle.
/// </summary>
public class KotSInfo : MonoBehaviour
{
	public UILabel label;
	public UIWidget[] widgets;

	/// <summary>
	/// Shows the mark for the spot, titled with the spot's name.
	/// </summary>
	public void AllowActive(int spotId)
	{
		Spot spot = FishingClubInterface.GetInstance().GetSpot(spotId);
		label.text = spot != null ? spot.name : string.Empty;
		gameObject.SetActive(true);
	}

	public void SetAlpha(float a)
	{
		foreach (UIWidget w in widgets)
		{
			w.alpha = a;
		}
	}

	public void Reset()
	{
		gameObject.SetActive(false);
	}
}
