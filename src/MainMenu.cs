/*
 * Runs the main menu screen. Each frame, Update enables or disables every menu button depending on
 * whether a loading screen or modal is up. It also shows the Facebook connect button only while
 * the player is not logged in, refreshes the unread-message badge, and opens the daily-prize modal
 * or the news modal once. OnClick sends a clicked button's GameObject to its action. StartGame
 * restores the saved location and spot from PlayerPrefs into ConfigController and then enters that
 * spot. InviteFriends and its callback are static and share the ModalController through a static
 * field, so the menu can be reactivated when the invite dialog returns. Start must run before
 * Update, which reads the cached uic, mc and _interface.
 */
using UnityEngine;
using Facebook.Unity;
using System;

public class MainMenu : MonoBehaviour {

	// App link for Facebook invites dialog
	private const string APP_LINK = "https://fb.me/YOUR_APP_LINK_ID";
	
	public UIButton btnStart;
	public UIButton btnMessages;
	public UIButton btnRankings;
	public UIButton btnProfile;
	public UIButton btnFishingClub;
	public UIButton btnInviteFriends;
	public UIButton btnContinue;
	public UIButton btnSettings;
	public UIButton btnHelp;
	public UIButton btnFacebookConnect;

	public BackgroundLabel messageIndicator;
	public UIGrid buttonGrid;


	/// <summary>
	/// Cached in Start and fetched again in StartGame; supplies the unread count, the daily prize
	/// flag, the continents and the player.
	/// </summary>
	private FishingClubInterface _interface;
	private UIController uic;
	/// <summary>
	/// Starts at -1 so that the first Update differs from any non-negative count and always sets
	/// the badge.
	/// </summary>
	private int lastMessageCount = -1;
	/// <summary>
	/// Set by StartGame. It stops the daily prize modal from opening once a game has started.
	/// </summary>
	public bool isGameRunning;
	/// <summary>
	/// The news modal opens at most once, in the first frame where no modal is visible and the
	/// daily prize branch is not taken.
	/// </summary>
	private bool showNews = true;


	/// <summary>
	/// Ensures the daily prize modal is requested at most once for this component. StartGame also
	/// sets it so the prize cannot appear after play begins.
	/// </summary>
	private bool hasClaimed = false;

	private Authentication auth;

	private ModalController mc;

	/// <summary>
	/// Static copies let the static OnFriendsInvited callback reach the controller. The delegate is
	/// created on first use and reused after that.
	/// </summary>
	private static ModalController _mc;
	private static FacebookDelegate<IAppInviteResult> _onInviteFriendsDelegate;

	// Use this for initialization
	void Awake () {
	}

	void Start () {
		_interface = FishingClubInterface.GetInstance();
		uic = UIController.GetInstance();
		mc = GetComponent<ModalController>();
	}
	
	// Update is called once per frame
	void Update () {
		bool showingLoading = LoadProgress.GetInstance().IsVisible();
		// The menu counts as blocked while UIController shows a modal view or while this menu's
		// own ModalController is inactive, for example while InviteFriends has deactivated it.
		bool showingModal = uic.IsModalViewVisible() || !mc.isActive;

		btnStart.isEnabled = !showingLoading && !showingModal;
		btnContinue.isEnabled = !showingLoading && !showingModal;
		btnMessages.isEnabled = !showingLoading && !showingModal;
		btnRankings.isEnabled = !showingLoading && !showingModal;
		btnProfile.isEnabled = !showingLoading && !showingModal;
		btnFishingClub.isEnabled = !showingLoading && !showingModal;
		btnInviteFriends.isEnabled = !showingLoading && !showingModal;
		btnSettings.isEnabled = !showingLoading && !showingModal;
		btnHelp.isEnabled = !showingLoading && !showingModal;

		// The Authentication singleton is requested again every frame until it returns non-null.
		// Until then the connect button stays hidden.
		if (auth == null)
			auth = MonoSingleton<Authentication>.GetInstance();

		btnFacebookConnect.gameObject.SetActive(auth != null && !auth.IsFacebookLoggedIn());
		btnFacebookConnect.isEnabled = !showingLoading && !showingModal;

		//check messages
		int current = _interface.important_memberships;//unread
		//Show how many messages
		if( current != lastMessageCount ) {
			messageIndicator.SetText(current.ToString("N0"));
			messageIndicator.SetActive(current > 0);
		}
		lastMessageCount = current;

		// The daily prize has priority. News is only considered in frames where the prize branch
		// is not taken.
		if(_interface.can_claim_daily_prize && !hasClaimed && !isGameRunning)
		{
			UIController.GetInstance().ShowModal("DAILY_PRIZE");
			hasClaimed = true;
		}
		else if(showNews && !uic.IsModalViewVisible())
		{
			showNews = false;
			uic.ShowModal ("NEWS");
		}
	}

	void OnEnable()
	{
		// Demo mode is started every time the menu object is enabled.
		GameController.GetInstance ().StartDemoMode ();
	}

	public void StartGame()
	{
		_interface = FishingClubInterface.GetInstance();
		btnStart.gameObject.SetActive(false);
		btnContinue.gameObject.SetActive(true);
		buttonGrid.Reposition();
		isGameRunning = true;
		// Marking the prize as claimed here keeps the daily prize modal from interrupting the game
		// that is starting.
		hasClaimed = true;
		
		UIController.GetInstance().SetState(UILauncher.State.GAME, null);
		ConfigController cc = MonoSingleton<ConfigController>.GetInstance ();
		
		// When no location has been saved, location id 1 is used.
		int lastLocationId = PlayerPrefs.GetInt("LASTLOCATION", 1);

		// Only the first continent is searched. If no location matches, CurrentLocation keeps
		// whatever value it had before.
		for(int i = 0; i < _interface.continents[0].locations.Length; i++) {
			if(_interface.continents[0].locations[i].id == lastLocationId) {
				cc.CurrentLocation = _interface.continents[0].locations[i];
				break;
			}
		}
		
		int lastSpotId = PlayerPrefs.GetInt("LASTSPOT", -1);

		// A saved spot 12 at location 2 is replaced by spot 7 before the lookup.
		if(lastLocationId == 2 && lastSpotId == 12) {
			lastSpotId = 7;
		}
		
		// -1 means no spot was saved, so the location's first spot is used. If a saved id matches
		// no spot, CurrentSpot is left unchanged.
		if(lastSpotId != -1) {
			for(int i = 0; i < cc.CurrentLocation.spots.Length; i++) {
				if(cc.CurrentLocation.spots[i].id == lastSpotId) {
					cc.CurrentSpot = cc.CurrentLocation.spots[i];
					break;
				}
			}
		} else {
			cc.CurrentSpot = cc.CurrentLocation.spots[0];
		}
		
		GameController.GetInstance().EnterSpot(cc.CurrentSpot);
	}

	/// <summary>
	/// The clicked object is compared with each button's GameObject, and only the first match acts.
	/// Objects that match no button are ignored.
	/// </summary>
	public void OnClick(GameObject go)
	{
		if(go == btnStart.gameObject) {
			StartGame();
		}
		else if(go == btnContinue.gameObject)
		{
			// Continue re-enters the spot already held by ConfigController and does not read
			// PlayerPrefs again.
			UIController.GetInstance().SetState(UILauncher.State.GAME, null);
			GameController.GetInstance().EnterSpot(MonoSingleton<ConfigController>.GetInstance().CurrentSpot);
		}
		else if(go == btnMessages.gameObject)
		{
			Tutorial.GetInstance().HideEvent();
			// Opening messages also dismisses the current tutorial event and confirms the club
			// message chain before the message center opens with 0.
			TutorialController.GetInstance().ConfirmClubMessageChain();
			UIController.GetInstance().ShowModal("MESSAGECENTER", 0);
		}
		else if(go == btnInviteFriends.gameObject)
		{
			// Invites need a Facebook login. Without one, an information box with a single green
			// OK button is shown instead.
			if(MonoSingleton<Authentication>.GetInstance().IsFacebookLoggedIn()) 
			{
				mc.RefreshComponents();
				InviteFriends(mc);
			} 
			else 
			{
				UIController.GetInstance().ShowMessageBox( MessageBoxController.Type.INFORMATION, Localization.Get("onlyAvailableWithFacebook"), new int[1], new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN }, new string[] { Localization.Get("ok_UC") }, null, NGUIText.Alignment.Left);
			}
		}
		else if(go == btnRankings.gameObject)
		{
			UIController.GetInstance().ShowModal("RANKING");
		}
		else if(go == btnProfile.gameObject)
		{
			UIController.GetInstance().ShowModal("PROFILE", _interface.player.id);
		}
		else if(go == btnSettings.gameObject)
		{
			UIController.GetInstance().ShowModal("SETTINGS");
		}
		else if(go == btnHelp.gameObject)
		{
			Application.OpenURL("https://help.example");
		}
		else if(go == btnFacebookConnect.gameObject)
		{
			UIController.GetInstance().ShowModal("CONNECT_PROFILE");
		}
		else if(go == btnFishingClub.gameObject)
		{
			// Club members open their own club's modal. Everyone else gets the SOCIAL modal with
			// 0.
			if (_interface.player.club_member) {
				UIController.GetInstance().ShowModal("CLUB", _interface.player.club.id);
			}
			else {
				UIController.GetInstance().ShowModal("SOCIAL", 0);
			}
		}
	}

	/// <summary>
	/// Deactivates the given ModalController before opening the invite dialog. Because Update
	/// treats an inactive controller as a showing modal, the menu buttons stay disabled until
	/// OnFriendsInvited reactivates it.
	/// </summary>
	public static void InviteFriends(ModalController mc) {
		_mc = mc;
		_mc.Deactivate();
		Uri uri = new Uri(APP_LINK);
		if (_onInviteFriendsDelegate == null) {
			_onInviteFriendsDelegate = new FacebookDelegate<IAppInviteResult>(OnFriendsInvited);
		}

		FB.Mobile.AppInvite(uri, null, _onInviteFriendsDelegate);
	}
	
	/// <summary>
	/// A cancelled invite shows nothing. Otherwise an empty error gives the success message, and a
	/// non-empty error gives an error box with the error text appended after a blank line. The
	/// stored controller is reactivated in every case where it is set.
	/// </summary>
	private static void OnFriendsInvited(IAppInviteResult res) {
		if (!res.Cancelled) {
			string message = string.Empty;
			MessageBoxController.Type mbType = MessageBoxController.Type.INFORMATION;
			if (string.IsNullOrEmpty(res.Error)) {
				message = Localization.Get("friendsInvitedSuccess");
			}
			else {
				message = Localization.Get("friendsInvitedError") + "\n\n" + res.Error;
				mbType = MessageBoxController.Type.ERROR;
			}

			UIController.GetInstance().ShowMessageBox(mbType, message, new int[1], new MessageBoxController.ButtonType[] { MessageBoxController.ButtonType.GREEN }, new string[] { Localization.Get("ok_UC") }, null, NGUIText.Alignment.Left);
		}
		if (_mc != null) {
			_mc.Activate();
		}
	}
}
