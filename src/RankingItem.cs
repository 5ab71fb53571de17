/*
 * Drives one row of a ranking list, showing either a club or a player. The parent list calls one
 * of the SetData overloads to fill the labels, rank badges, background and buttons, and to record
 * which club or player the row stands for. Button clicks then report that id through listener, or
 * hand the player to presidentListener. Each frame Update fades a flash started by Flash, rebuilds
 * the score text when the metric setting changes and, in president selection, re-checks the
 * president button. Activate and Deactivate switch the child buttons and colliders collected in
 * Awake.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Receives the row's type and the player or club id when a row's profile or info button is
/// clicked.
/// </summary>
public delegate void delOnClickRankItem(RankingItem.Type type, int id);

public class RankingItem : MonoBehaviour, IModalSubController
{
	public enum Type { PERSON = 0, CLUB, PRESIDENT }
	
	private const float FLASH_TIME = 1f;
	
	private Type currentType = Type.PERSON;
	public UILabel _name;		// Person or club name
	public UILabel score;
	public UITexture photo;		// Person thumbnail
	public UISprite clubEmblem;	// Club emblem thumbnail
	public UISprite photoBack;
	public UISprite badge1;		// Trophy1 for person
	public UISprite badge2;		// Trophy2 for person
	public UISprite badge3;		// Trophy3 for person
	public UISprite badge;		// Badge for club
	public UILabel rank;
	public UISprite back;
	
	public ColorButton btnProfile;
	public ColorButton btnInfo;
	public ColorButton btnPresident;
	public UIButton btnInfoSmall;

	/// <summary>
	/// Longest club name shown before it is cut and followed by "..."; zero or less turns
	/// truncation off.
	/// </summary>
	public int maxNameChars = 0;

	private ArrayList alButtons;
	private ArrayList alColliders;

	public void Activate () {SetState(true);}
	public void Deactivate () {SetState(false);}

	/// <summary>
	/// Walks both lists with a manual index so entries for destroyed components, which Unity
	/// compares equal to null, are removed in place; the index only advances when an entry is kept.
	/// Buttons carrying a ColorButton are switched through SetEnabled, the others through
	/// isEnabled.
	/// </summary>
	private void SetState(bool b) {
		for (int i = 0; i < alButtons.Count; ) {
			UIButton button = (UIButton)alButtons[i];
			if (button != null) {
				ColorButton cbutton = button.GetComponent<ColorButton>();
				if (cbutton != null)
					cbutton.SetEnabled(b);
				else
					button.isEnabled = b;
				i++;
			} else {
				alButtons.RemoveAt(i);
			}
		}
		for (int i = 0; i < alColliders.Count; ) {
			BoxCollider bc = (BoxCollider)alColliders[i];
			if (bc != null) {
				bc.enabled = b;
				i++;
			} else {
				alColliders.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// GetComponentsInChildren without the inactive flag skips components on inactive objects, so
	/// children inactive at Awake are not switched by Activate or Deactivate.
	/// </summary>
	void Awake() {
		alButtons = new ArrayList();
		alColliders = new ArrayList();
		BoxCollider[] boxColliders = GetComponentsInChildren<BoxCollider>();
		UIButton[] buttons = GetComponentsInChildren<UIButton>();
		foreach (BoxCollider bc in boxColliders)
			alColliders.Add(bc);
		foreach (UIButton bt in buttons)
			alButtons.Add(bt);
		if (btnInfoSmall != null)
			UIEventListener.Get(btnInfoSmall.gameObject).onClick = OnClickSmallInfo;
	}

	// Use this for initialization
	void Start () {
	}

	public delOnClickRankItem listener { get; set; }
	public delOnClickPresident presidentListener { get; set; }
	
	public Club currentClub { get; set; }
	public PlayerInRanking currentPlayer { get; set; }
	
	private int index;
	
	private float tFlash = 0f;
	
	private FishingClubInterface _interface;
	private bool isOwn = false;

	/// <summary>
	/// Metric setting the score text was last rendered with; Update compares it to the current
	/// setting, and _score and _showUnit hold what is needed to rebuild the text.
	/// </summary>
	private bool isMetric;
	private long _score = 0;
	private bool _showUnit = false;
	
	/// <summary>
	/// Set by the player overload; while true, Update re-evaluates the president button every
	/// frame.
	/// </summary>
	bool selectNewPresident = false;
	bool isSelfPresident = false;
	
	Color COLOR_YELLOW = new Color32( 255, 195, 74, 255 );
	Color COLOR_GREEN = new Color32( 28, 171, 0, 255 );
	
	// Update is called once per frame
	void Update () {
		// Flash
		if (tFlash > 0f) {
			// tFlash counts down from FLASH_TIME to zero, so the ratio runs from 1 to 0 and the
			// background fades from yellow back to green; 0.25 s into a one second flash the ratio
			// is 0.75.
			tFlash = Mathf.Max(0f, tFlash - Time.deltaTime);
			back.color = Color.Lerp(COLOR_GREEN, COLOR_YELLOW, tFlash / FLASH_TIME);
			if (tFlash == 0f) {
			}
		}
		
		if (isMetric != MonoSingleton<ConfigController>.GetInstance().isMetricSystem) {
			score.text = _showUnit ?
				MonoSingleton<ConfigController>.GetInstance().GetLocalWeightG(_score) :
				_score.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
			isMetric = MonoSingleton<ConfigController>.GetInstance().isMetricSystem;
		}

		if (selectNewPresident) {
			// The president button stays off on the current player's own row and while any message
			// box is visible.
			btnPresident.SetEnabled(!isSelfPresident && UIController.GetInstance().IsMessageBoxVisible() == false);
		}
	}
	
	/// <summary>
	/// Fills the row for a club; the score is always shown with its weight unit, and the row turns
	/// green when it is the current player's own club.
	/// </summary>
	public void SetData(ClubRank cr, int _index, bool showButton) {
		_interface = FishingClubInterface.GetInstance();
		isMetric = MonoSingleton<ConfigController>.GetInstance().isMetricSystem;
		
		index = _index;
		if (clubEmblem != null)
			clubEmblem.cachedGameObject.SetActive(true);
		if (photoBack != null)
			photoBack.cachedGameObject.SetActive(false);
		if (photo != null)
			photo.cachedGameObject.SetActive(false);
		
		ConfigController cc = MonoSingleton<ConfigController>.GetInstance();

 		isOwn = _interface.player.club_member && cr.club.id == _interface.player.club.id;
		if (back != null) {
			// Only even rows and the own row draw a background, giving alternating stripes; a
			// non-own club at index 3 stays bare.
			back.enabled = (index % 2 == 0 || isOwn);
			if (isOwn)
				back.color = COLOR_GREEN;
		}
		string clubName = cr.club.name;
		// With maxNameChars 10, a 16-character name keeps its first 10 characters plus "...".
		if (maxNameChars > 0 && clubName.Length > maxNameChars)
			clubName = clubName.Substring(0, maxNameChars) + "...";
		_name.text = clubName;
		_score = cr.score;
		_showUnit = true;
		score.text = cc.GetLocalWeightG(cr.score);
		
		if (badge1 != null)
			badge1.gameObject.SetActive(cr.rank == 1);
		if (badge2 != null)
			badge2.gameObject.SetActive(cr.rank == 2);
		if (badge3 != null)
			badge3.gameObject.SetActive(cr.rank == 3);
		rank.text = cr.rank.ToString("N0", cc.cultureInfo);
		// The first three ranks show a trophy instead of the number; when this layout has no
		// trophy sprites, the number is shown for every rank.
		rank.gameObject.SetActive(cr.rank > 3 || badge1 == null);
		if (badge != null) badge.gameObject.SetActive(cr.rank > 3 || badge1 == null);

		// Club rows hide the profile and president buttons; only the info button depends on
		// showButton.
		if (btnProfile != null)
			btnProfile.gameObject.SetActive(false);
		if (btnPresident != null)
			btnPresident.gameObject.SetActive(false);
		if (btnInfo != null)
			btnInfo.gameObject.SetActive(showButton);
		
		currentClub = cr.club;
		currentType = Type.CLUB;
		currentPlayer = null;
	}
	
	/// <summary>
	/// Fills the row for a player. newPresident switches the row to president selection, showing
	/// the president button instead of the profile button; showUnit picks between a weight with
	/// unit and a plain grouped number.
	/// </summary>
	public void SetData(PlayerRank pr, int index, bool showButton, bool newPresident, bool showUnit) {
		selectNewPresident = newPresident;
		
		_interface = FishingClubInterface.GetInstance();
		bool isOnline = false;
		ChatController chatCtrl = ChatController.GetInstance();
		Chat chat = Chat.GetInstance();
		// A player counts as online only when chat is available and reports a positive status for
		// that id; online rows get the same green background as the own row.
		isOnline = (chatCtrl != null && chatCtrl.IsChatAvailable && chat != null && chat.GetOnlineStatus(pr.player.id) > 0);
		if (clubEmblem != null)
			clubEmblem.cachedGameObject.SetActive(false);
		if (photoBack != null)
			photoBack.cachedGameObject.SetActive(true);
		
		ConfigController cc = MonoSingleton<ConfigController>.GetInstance();
		isOwn = _interface.player.id == pr.player.id;

		back.enabled = (index % 2 == 0 || isOwn || isOnline);

		if (isOwn || isOnline) {
			back.color = COLOR_GREEN;
		}

		_name.text = pr.player.name;
		_score = pr.score;
		score.text = showUnit ? cc.GetLocalWeightG(pr.score) : pr.score.ToString("N0", MonoSingleton<ConfigController>.GetInstance().cultureInfo);
		_showUnit = showUnit;
		badge1.gameObject.SetActive(pr.rank == 1);
		badge2.gameObject.SetActive(pr.rank == 2);
		badge3.gameObject.SetActive(pr.rank == 3);
		rank.text = pr.rank.ToString("N0", cc.cultureInfo);
		rank.gameObject.SetActive(pr.rank > 3);
		badge.gameObject.SetActive(pr.rank > 3);
		
		btnProfile.gameObject.SetActive(showButton && !newPresident);
		btnInfo.gameObject.SetActive(false);
		btnPresident.gameObject.SetActive(newPresident);
		isSelfPresident = (pr.player.id == FishingClubInterface.GetInstance().player.id);
		btnPresident.SetEnabled(pr.player.id != FishingClubInterface.GetInstance().player.id);
		currentPlayer = pr.player;
		// The photo is filled later by OnImageLoaded, which hides it when no texture arrives.
		pr.player.GetImage(OnImageLoaded);
		currentType = newPresident ? Type.PRESIDENT : Type.PERSON;
		currentClub = null;
	}
	
	/// <summary>
	/// Only restarts the countdown; Update does the fading, so a second call mid-flash starts again
	/// at full yellow.
	/// </summary>
	public void Flash() {
		tFlash = FLASH_TIME;
	}
	
	private void OnImageLoaded (Texture img, string url) {
		photo.mainTexture = img;
		photo.cachedGameObject.SetActive(img != null);
	}
	
	/// <summary>
	/// Profile and info report the player or club id together with the row type; the president
	/// button hands the whole player to presidentListener.
	/// </summary>
	private void OnColorButtonClick(ColorButton cb) {
		if (cb == btnProfile)
			listener(currentType, currentPlayer.id);
		else if (cb == btnInfo)
			listener(currentType, currentClub.id);
		else if (cb == btnPresident)
			presidentListener(currentPlayer);
	}
	
	private void OnClickSmallInfo(GameObject o) {
		listener(currentType, currentClub.id);
	}
}
