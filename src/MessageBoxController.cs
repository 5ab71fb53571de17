using UnityEngine;

/// <summary>
/// The MESSAGEBOX window: a header, a text and one button per id. A click closes the box and
/// reports the button's id to the listener's OnMessageBoxClick.
/// </summary>
public class MessageBoxController : MonoBehaviour, IModalWindow
{
	public enum Type
	{
		INFORMATION,
		CONFIRMATION,
		ERROR
	}

	public enum ButtonType
	{
		GREEN,
		RED
	}

	public UILabel header;
	public UILabel text;
	/// <summary>
	/// Template button, copied once per id and laid out by the grid.
	/// </summary>
	public ColorButton buttonTemplate;
	public UIGrid buttonGrid;

	private GameObject listener;
	private int[] ids;
	private ColorButton[] buttons;
	/// <summary>
	/// False for the loading scene's box, which lives outside UIController's window stack.
	/// </summary>
	private bool isModal;
	private bool tutorialShown;

	/// <summary>
	/// Clears the buttons of an earlier box; the loading scene calls it before Show.
	/// </summary>
	public void Init()
	{
		isModal = false;
		tutorialShown = false;
		listener = null;
		ids = new int[0];
		if (buttons != null)
		{
			foreach (ColorButton b in buttons)
			{
				if (b != null)
				{
					b.transform.parent = null;
					Destroy(b.gameObject);
				}
			}
		}
		buttons = new ColorButton[0];
		buttonTemplate.gameObject.SetActive(false);
	}

	public void OnShow(int[] param)
	{
		Init();
		isModal = true;
	}

	public void OnHide()
	{
		if (isModal)
		{
			UIController.GetInstance().HideMessageBox();
		}
	}

	public void SetData(TFCGameObject data)
	{
	}

	public bool HasSign()
	{
		return false;
	}

	public void Show(Type type, string _text, int[] btnIds, ButtonType[] buttonTypes, string[] buttonCaptions, GameObject _listener, NGUIText.Alignment ta = NGUIText.Alignment.Left)
	{
		ShowCustom(Localization.Get("messageBox_" + type.ToString().ToLower()), _text, btnIds, buttonTypes, buttonCaptions, _listener);
	}

	public void ShowCustom(string _header, string _text, int[] btnIds, ButtonType[] buttonTypes, string[] buttonCaptions, GameObject _listener)
	{
		header.text = _header;
		text.text = _text;
		listener = _listener;
		ids = btnIds;
		buttons = new ColorButton[btnIds.Length];
		for (int i = 0; i < btnIds.Length; i++)
		{
			GameObject go = Instantiate(buttonTemplate.gameObject);
			go.name = "Button_" + i;
			go.transform.parent = buttonGrid.transform;
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			ColorButton cb = go.GetComponent<ColorButton>();
			cb.SetColor(buttonTypes[i] == ButtonType.RED ? ColorButton.ColorType.RED : ColorButton.ColorType.GREEN);
			cb.caption = buttonCaptions[i];
			cb.SetEnabled(true);
			buttons[i] = cb;
		}
		buttonGrid.Reposition();
		ModalController mc = GetComponent<ModalController>();
		if (mc != null)
		{
			mc.RefreshComponents();
		}
	}

	/// <summary>
	/// Points the tutorial at the confirmation of the first purchase.
	/// </summary>
	public void ShowTutorial(bool b)
	{
		tutorialShown = b;
		if (b)
		{
			TutorialController.GetInstance().ShowEvent(TutorialEvent.TEvent.MT_CONFIRM_EQUIP);
		}
	}

	void OnColorButtonClick(ColorButton cb)
	{
		int index = System.Array.IndexOf(buttons, cb);
		if (index < 0)
		{
			return;
		}
		if (tutorialShown)
		{
			TutorialController.GetInstance().ConfirmEvent(TutorialEvent.TEvent.MT_CONFIRM_EQUIP);
		}
		GameObject target = listener;
		int id = ids[index];
		// The box closes first, so what the listener opens or locks stays on top.
		if (isModal)
		{
			UIController.GetInstance().HideModal();
		}
		else
		{
			gameObject.SetActive(false);
		}
		if (target != null)
		{
			target.SendMessage("OnMessageBoxClick", id, SendMessageOptions.DontRequireReceiver);
		}
	}
}
