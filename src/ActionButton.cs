using UnityEngine;

/// <summary>
/// The HUD action button. A press casts while targeting, strikes a biting fish while attracting
/// and sets the boat's target on the nautical map; holding it reels in.
/// </summary>
public class ActionButton : MonoBehaviour
{
	private static ActionButton _instance;

	private bool pressed;

	public static ActionButton GetInstance()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType(typeof(ActionButton)) as ActionButton;
		}
		return _instance;
	}

	void Awake()
	{
		_instance = this;
	}

	public bool IsButtonPressed()
	{
		return pressed;
	}

	void OnDisable()
	{
		pressed = false;
	}

	/// <summary>
	/// NGUI's press message: down on press, up on release.
	/// </summary>
	void OnPress(bool down)
	{
		pressed = down;
		if (!down)
		{
			return;
		}
		GameController gc = GameController.GetInstance();
		if (gc == null)
		{
			return;
		}
		TutorialController tc = TutorialController.GetInstance();
		switch (gc.state)
		{
		case GameController.State.Targeting:
			if (gc.CanCast())
			{
				gc.Cast();
				tc.ConfirmEvent(TutorialEvent.TEvent.MT_LEARN_CAST);
			}
			break;
		case GameController.State.Attracting:
			if (gc.CanStrike())
			{
				gc.Strike();
				tc.ConfirmEvent(TutorialEvent.TEvent.MT_LEARN_REEL);
			}
			break;
		case GameController.State.BoatTargeting:
			if (gc.TrySetBoatTarget())
			{
				tc.ConfirmNauticMapChain();
			}
			break;
		}
	}
}
