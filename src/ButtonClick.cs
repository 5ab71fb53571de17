using UnityEngine;

/// <summary>
/// Plays the cached button sound on a click or hover, while enabled.
/// </summary>
public class ButtonClick : MonoBehaviour
{
	public bool isEnabled = true;

	void OnClick()
	{
		if (isEnabled)
		{
			AudioController.GetInstance().PlayCachedSound("CommonSoundBundle/button.wav");
		}
	}

	void OnHover(bool over)
	{
		if (isEnabled && over)
		{
			AudioController.GetInstance().PlayCachedSound("CommonSoundBundle/button_hover.wav");
		}
	}
}
