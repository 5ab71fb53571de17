using UnityEngine;
using System.Reflection;

/// <summary>
/// Coloured caption button beside a UIButton. Its click is reported as OnColorButtonClick(this)
/// to the nearest window above it that handles it.
/// </summary>
[RequireComponent(typeof(UIButton), typeof(BoxCollider))]
public class ColorButton : MonoBehaviour
{
	public enum ColorType
	{
		GREEN,
		RED,
		ORANGE
	}

	public UISprite background;
	public UILabel label;
	/// <summary>
	/// Tooltip text shown while hovered; null shows none.
	/// </summary>
	public string tooltip;

	private UIButton button;
	private string _caption;
	private ColorType _color;
	private bool isEnabled = true;

	/// <summary>
	/// Localization key of the label.
	/// </summary>
	public string caption
	{
		get { return _caption; }
		set
		{
			_caption = value;
			label.text = Localization.Get(value);
		}
	}

	public ColorType color
	{
		get { return _color; }
		set { SetColor(value); }
	}

	public void SetColor(ColorType c)
	{
		_color = c;
		ApplySprite();
	}

	public void SetEnabled(bool b)
	{
		isEnabled = b;
		if (button == null)
		{
			button = GetComponent<UIButton>();
		}
		if (button != null)
		{
			button.isEnabled = b;
		}
		ApplySprite();
	}

	public bool IsEnabled()
	{
		return isEnabled;
	}

	void ApplySprite()
	{
		background.spriteName = "btn_" + (isEnabled ? _color.ToString().ToLower() : "disabled");
	}

	void OnHover(bool over)
	{
		if (over && !string.IsNullOrEmpty(tooltip))
		{
			Tooltip.Show(tooltip, transform);
		}
		else
		{
			Tooltip.Hide();
		}
	}

	/// <summary>
	/// NGUI's click message, which reaches this component beside the UIButton.
	/// </summary>
	void OnClick()
	{
		if (!isEnabled)
		{
			return;
		}
		Tooltip.Hide();
		// Only the nearest handler hears the click, so a list item's button doesn't reach the
		// window that holds the list.
		for (Transform t = transform; t != null; t = t.parent)
		{
			foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
			{
				if (mb != this && mb.GetType().GetMethod("OnColorButtonClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null)
				{
					t.gameObject.SendMessage("OnColorButtonClick", this, SendMessageOptions.DontRequireReceiver);
					return;
				}
			}
		}
	}
}
