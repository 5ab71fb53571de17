using UnityEngine;

/// <summary>
/// The login menu shown while the player isn't signed in: Play signs in again and, once signed
/// in, opens the main menu.
/// </summary>
public class WelcomeController : MonoBehaviour
{
	public UIButton btnPlay;

	private static WelcomeController _instance;

	public static WelcomeController GetInstance()
	{
		if (_instance == null)
		{
			_instance = FindObjectOfType(typeof(WelcomeController)) as WelcomeController;
		}
		return _instance;
	}

	void Awake()
	{
		_instance = this;
		UIEventListener.Get(btnPlay.gameObject).onClick = OnClickPlay;
	}

	public void OnShow(int[] param)
	{
		btnPlay.isEnabled = true;
	}

	void OnClickPlay(GameObject go)
	{
		btnPlay.isEnabled = false;
		MonoSingleton<Authentication>.GetInstance().Initialize(() => {
			btnPlay.isEnabled = true;
			if (FishingClubInterface.GetInstance().IsAuthenticated())
			{
				UIController.GetInstance().SetState(UILauncher.State.MAIN_MENU);
			}
		});
	}
}
