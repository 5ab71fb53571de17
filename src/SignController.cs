using UnityEngine;

/// <summary>
/// The hanging sign naming where the player is: the spot, or the window open over it. A window
/// hangs the sign at its ModalController's signHook.
/// </summary>
public class SignController : MonoBehaviour
{
	public enum State
	{
		AT_THE_SPOT,
		FISHMARKET,
		INVENTORY,
		QUESTS,
		SHOP
	}

	public UIWidget sign;
	public UILabel title;

	private Vector3 homePosition;
	private bool hasState;
	private State currentState;
	private int currentParam;

	void Awake()
	{
		homePosition = sign.cachedTransform.position;
	}

	/// <summary>
	/// Shows state on the sign; false when the sign already shows it, so the caller keeps no
	/// second entry for it. For AT_THE_SPOT, param is the spot id.
	/// </summary>
	public bool SetState(ModalController mc, State state, int param)
	{
		if (mc != null && mc.signHook != null)
		{
			sign.cachedTransform.position = mc.signHook.position;
		}
		else
		{
			sign.cachedTransform.position = homePosition;
		}
		if (hasState && state == currentState && param == currentParam)
		{
			return false;
		}
		hasState = true;
		currentState = state;
		currentParam = param;
		if (state == State.AT_THE_SPOT)
		{
			// Spot id 0 means the current spot.
			Spot spot = param != 0 ? FishingClubInterface.GetInstance().GetSpot(param) : ConfigController.GetInstance().CurrentSpot;
			title.text = spot != null ? spot.name : string.Empty;
		}
		else
		{
			title.text = Localization.Get("sign_" + state.ToString().ToLower());
		}
		return true;
	}

	public void Show()
	{
		sign.cachedGameObject.SetActive(true);
	}

	public void Hide()
	{
		sign.cachedGameObject.SetActive(false);
	}

	public UIWidget GetCurrentSign()
	{
		return sign;
	}
}
