using UnityEngine;

/// <summary>
/// A left or right paging button: a click sends OnNavigate with its direction up to the window.
/// </summary>
public class Button_Navigate : MonoBehaviour {

	public enum Direction {LEFT, RIGHT}

	public Direction direction;

	void OnClick() {
		if(GetComponent<UIButton>().isEnabled) {
			SendMessageUpwards("OnNavigate", direction, SendMessageOptions.DontRequireReceiver);
		}
	}
}
