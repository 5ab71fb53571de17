using UnityEngine;
using System.Linq;

/// <summary>
/// A window that only shows what it is given: its title is its id's text, its text the level, trophy,
/// rewards, item or offer handed to SetData, its image the last screen capture (SNAPSHOT). Closes
/// with its close button.
/// </summary>
public class InfoWindow : ModalWindow
{
	public UILabel title;
	public UILabel text;
	public UITexture image;

	public override void OnShow(int[] param)
	{
		title.text = Localization.Get(name.Replace("(Clone)", string.Empty));
		text.text = string.Empty;
		image.mainTexture = UIController.GetInstance().lastScreenCapture;
	}

	public override void SetData(TFCGameObject data)
	{
		GameEvent e = data as GameEvent;
		if (e != null && e.experience != null)
		{
			text.text = e.experience.level.ToString();
		}
		else if (e != null && e.trophy_type != null)
		{
			text.text = e.trophy_type.name;
		}
		else if (e != null && e.rewards != null)
		{
			text.text = string.Join("\n", e.rewards.Select(r => r.quantity + " " + (r.item_type != null ? r.item_type.name : Localization.Get(r.type.ToString()))));
		}
		else if (data is Item)
		{
			text.text = ((Item)data).item_type.name + "\n" + ((Item)data).item_type.description;
		}
		else if (data is Offer)
		{
			text.text = ((Offer)data).name + "\n" + ((Offer)data).description;
		}
	}
}
