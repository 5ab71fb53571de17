using UnityEngine;

/// <summary>
/// A label on a sprite that grows with the text, used for badges, stickers and counters.
/// </summary>
public class BackgroundLabel : MonoBehaviour
{
	public UILabel text;
	public UISprite background;
	/// <summary>
	/// Space between the text and the edge of the background.
	/// </summary>
	public int padding = 8;

	public void SetText(string s)
	{
		text.text = s;
		background.width = Mathf.RoundToInt(text.printedSize.x) + padding * 2;
	}

	public void SetActive(bool b)
	{
		gameObject.SetActive(b);
	}

	public void SetTextColor(Color c)
	{
		text.color = c;
	}

	public void SetBackgroundColor(Color c)
	{
		background.color = c;
	}

	public void SetAlpha(float a)
	{
		text.alpha = a;
		background.alpha = a;
	}
}
