using UnityEngine;

/// <summary>
/// Brings up the interface of a freshly loaded location: the loading view while sign-in runs,
/// then the login menu or, once signed in, the main menu.
/// </summary>
public class UILauncher : MonoBehaviour
{
	public enum State
	{
		NONE,
		LOADING,
		LOGIN_MENU,
		MAIN_MENU,
		GAME,
		MAP,
		NAUTIC_MAP
	}

	void Start()
	{
		UIController ui = UIController.GetInstance();
		ui.SetState(State.LOADING);
		MonoSingleton<Authentication>.GetInstance().Initialize(() => {
			ui.SetState(FishingClubInterface.GetInstance().IsAuthenticated() ? State.MAIN_MENU : State.LOGIN_MENU);
		});
	}
}
