using UnityEngine;

/// <summary>
/// The HUD label with the distance from the rod to the aim, the bait or the hooked fish, in the
/// player's units.
/// </summary>
public class LineDistance : MonoBehaviour {
	public UILabel label;

	float _distance;
	public float distance {
		get { return _distance; }
		set {
			_distance = value;
			label.text = MonoSingleton<ConfigController>.GetInstance().GetLocalDistance(value);
		}
	}

	public void Reset() {
		distance = 0f;
	}

	public void SetVisible(bool visible) {
		label.gameObject.SetActive(visible);
	}
}
