using UnityEngine;

/// <summary>
/// The plain window of the ids that have no controller of their own: it hands what it is given to
/// its parts (the subclasses) and closes with its close button.
/// </summary>
public abstract class ModalWindow : MonoBehaviour, IModalWindow
{
	public UIButton btnClose;

	protected virtual void Awake()
	{
		UIEventListener.Get(btnClose.gameObject).onClick = OnClickClose;
	}

	public virtual void OnShow(int[] param)
	{
	}

	public virtual void OnHide()
	{
	}

	public virtual void SetData(TFCGameObject data)
	{
	}

	public bool HasSign()
	{
		return false;
	}

	void OnClickClose(GameObject go)
	{
		UIController.GetInstance().HideModal();
	}
}
