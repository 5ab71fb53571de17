using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Facebook friend picker. Friends show two per row in a fixed pool of items, paged by row.
/// Selections are kept per friend id in dStates and capped at MAX_SELECTS.
/// </summary>
public class FriendSelector : MonoBehaviour {
	
	private const int MAX_SELECTS = 50;

	public GameObject friendItem;
	public UIGrid friendsGrid;
	public UILabel selectionCount;
	public UIInput search;
	public UIScrollBar scrollbar;
	
	public FriendItem[] friendItems;
	private bool needsRefresh;
	private bool isLoading;
	private ModalController mc;
	private FishingClubInterface _interface;
	private string sFriendsSelected;
	private int selected;
	private ArrayList alFriends;
	private FacebookFriend[] friends;
	private int pos;
	private int maxPos;
	private string filter;
	private Dictionary<string, bool> dStates;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake() {
		dStates = new Dictionary<string, bool>();
		_interface = FishingClubInterface.GetInstance();
		sFriendsSelected = Localization.Get("friendsSelected");
		if ( search != null ) {
            EventDelegate.Set(search.onChange, OnSearchEntered);
		}
		alFriends = new ArrayList();
		foreach( FriendItem fi in friendItems ) {
			fi.listener = new delOnSelectedFriend(OnItemSelected);
		}
	}
	
	/// <summary>
	/// Raises the scrollbar change event.
	/// </summary>
	public void OnScrollbarChange() {
		if ( friends == null ) return;
		for( int i=0; i<friendItems.Length; i++) {
			// pos counts rows of two. At pos 3 with 8 items, friends 6 to 13 of the filtered list
			// are shown.
			if (pos* 2 + i < alFriends.Count) {
				FacebookFriend ff = (FacebookFriend) alFriends[pos * 2 + i];
				string id = ff.identifier;
				friendItems[i].SetData( ff, dStates.ContainsKey(id) && dStates[id] );
				friendItems[i].gameObject.SetActive(true);
			} else
				friendItems[i].gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Raises the search entered event.
	/// </summary>
	private void OnSearchEntered() {
		FilterFriends(UIInput.current.value);
		if ( scrollbar != null ) {
			scrollbar.value = 0f;	
		}
	}
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () {
	}
	
	/// <summary>
	/// Gets the selected count.
	/// </summary>
	/// <returns>
	/// The selected count.
	/// </returns>
	public int GetSelectedCount() {
		RefreshSelectionCount();
		return selected;
	}

	/// <summary>
	/// Clears the friends.
	/// </summary>
	private void ClearFriends() {
		search.label.text = string.Empty;
		foreach( FriendItem fi in friendItems ) {
			fi.Clear();
			fi.gameObject.SetActive(false);
		}
		// Drops every selection as well as the visible rows.
		this.dStates.Clear();
	}
	
	/// <summary>
	/// Loads the friends.
	/// </summary>
	/// <param name='isFirstTime'>
	/// Is first time.
	/// </param>
	private void LoadFriends(bool isFirstTime) {
		mc.Deactivate();
		
		_interface.GetFacebookFriends ( delegate( FacebookFriend[] fr ) {
			if ( fr != null ) {
				SetFriends ( fr );
			}
			// A null result (the error itself goes to the interface's error listener) unlocks the
			// window too, and Update does not request again.
			mc.Activate();
			needsRefresh = false;
			isLoading = false;
		});
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () {
		if ( needsRefresh && !isLoading ) {
			isLoading = true;
			LoadFriends(true);
		}
	}
	
	/// <summary>
	/// Sets the friends.
	/// </summary>
	/// <param name='_friends'>
	/// _friends.
	/// </param>
	public void SetFriends ( FacebookFriend[] _friends ) {
		ClearFriends();
		alFriends.Clear();
		this.friends = _friends;
		if ( scrollbar != null ) {
			scrollbar.value = 0f;
		}
		friendsGrid.repositionNow = true;
		FilterFriends(string.Empty);
	}
	
	/// <summary>
	/// Filters the friends.
	/// </summary>
	/// <param name='prefix'>
	/// Prefix.
	/// </param>
	private void FilterFriends( string prefix ) {
		alFriends.Clear();
		pos = 0;
		foreach ( FacebookFriend fbf in friends ) {
			// Case-insensitive prefix match. An empty filter keeps everyone.
			if ( string.IsNullOrEmpty(prefix) || fbf.name.ToLower().StartsWith(prefix.ToLower()) ) {
				alFriends.Add(fbf);
			} else {
				// Friends hidden by the filter lose their selection, so narrowing the search
				// lowers the count.
				this.dStates[fbf.identifier] = false;
			}
		}
		// Reset scroll down again to ensure the correct representation
		if ( scrollbar != null ) {
			scrollbar.value = 0f;
			BoxCollider[] colliders = scrollbar.GetComponentsInChildren<BoxCollider>(true);
			foreach ( BoxCollider bc in colliders ) {
				// The scrollbar takes input only when matches outnumber the item slots.
				bc.enabled = alFriends.Count > friendItems.Length;
			}
			// Uses integer halves: 8 slots and 21 matches give 4/10 = 0.4. With fewer than two
			// matches the divisor is 0; the float result is infinite and Min clamps it to 1.
			scrollbar.barSize = Mathf.Min((float)(friendItems.Length / 2) / (float)(alFriends.Count / 2), 1f);
			
			UIProgressBar.current = scrollbar;
			UIProgressBar.current = null;
			
		}
		// Offset of the last row: 20 matches and 8 slots give 10 - 4 = 6, which shows friends 12
		// to 19; 21 matches give 6.5, rounded up so the last friend shows.
		maxPos = Mathf.CeilToInt(Mathf.Max(0f, (float)alFriends.Count / 2 - (float)friendItems.Length / 2));
		OnScrollbarChange();

		RefreshSelectionCount();
	}
	
	/// <summary>
	/// Raises the item selected event.
	/// </summary>
	/// <param name='ff'>
	/// Ff.
	/// </param>
	/// <param name='b'>
	/// If set to <c>true</c> b.
	/// </param>
	private bool OnItemSelected( FacebookFriend ff, bool b ) {
		// Only new selections are refused at the cap. Unchecking still goes through.
		if ( selected == MAX_SELECTS ) {
			if ( b ) {
				string message = Localization.Get("notMoreThanMaxFriends").Replace("%", ""+MAX_SELECTS);
				UIController.GetInstance().ShowMessageBox(
					MessageBoxController.Type.INFORMATION,
					message,
					new int[] { 0 },
					new MessageBoxController.ButtonType[]
					{
						MessageBoxController.ButtonType.GREEN
					},
					new string[]
					{
						Localization.Get("ok_UC")
					},
					null 
				);
				return false;
			}
		}
		dStates[ff.identifier] = b;
		RefreshSelectionCount();
		return true;
	}
	
	/// <summary>
	/// Refreshes the selection count.
	/// </summary>
	private void RefreshSelectionCount() {
		// Recounted from dStates, so selections outside the visible rows are included.
		selected = 0;
		foreach ( string id in dStates.Keys ) {
			if ( dStates[id] ) selected++;
		}
		selectionCount.text = sFriendsSelected.Replace("%",""+selected.ToString( "N0", ConfigController.GetInstance().cultureInfo ));
	}
	
	/// <summary>
	/// Refresh the specified _mc.
	/// </summary>
	/// <param name='_mc'>
	/// MC.
	/// </param>
	public void Refresh ( ModalController _mc ) {
		this.mc = _mc;
		ClearFriends();
		if ( scrollbar != null ) {
			scrollbar.value = 0f;
		}
		needsRefresh = true;
		isLoading = false;
		RefreshSelectionCount();
	}

	#region Selected friends
	/// <summary>
	/// Gets the facebook friends.
	/// </summary>
	/// <returns>
	/// The facebook friends.
	/// </returns>
	public string[] GetFacebookFriends() {
	   	ArrayList al = new ArrayList(); 
		// Ids of the selected friends, in dictionary order, which is unspecified.
		foreach ( string id in dStates.Keys ) {
			if ( dStates[id] ) {
				al.Add(id);
			}
		}
		
		return (string[])al.ToArray(typeof(string));
	}
	#endregion
	
	/// <summary>
	/// Raises the request friend permission result event.
	/// </summary>
	/// <param name='json'>
	/// Json.
	/// </param>
	private void OnRequestFriendPermissionResult( string json ) {
		bool error = false;
		bool granted = false;
		
		Hashtable ht = (Hashtable)JSON.JsonDecode(json);
		// "error" takes precedence over "granted". A reply with neither key is treated as a
		// refusal.
		if ( ht.ContainsKey("error") ) {
			error = (bool)ht["error"];
		} else if ( ht.ContainsKey("granted") ) {
			granted = (bool)ht["granted"];
		}
		
		if ( error ) {
			UIController.GetInstance().HideModal();
            UIController.GetInstance().ShowMessageBox( 
				MessageBoxController.Type.INFORMATION, 
				Localization.Get("error_occured"),
				new int[]{0},
				new MessageBoxController.ButtonType[]{
					MessageBoxController.ButtonType.GREEN
				},
				new string[]{
					Localization.Get("ok_UC")
				},
				null,
				NGUIText.Alignment.Center
			);
		} else if ( granted ) {
			LoadFriends(false);
		} else {
			UIController.GetInstance().HideModal();
			UIController.GetInstance().ShowMessageBox( 
				MessageBoxController.Type.INFORMATION, 
				Localization.Get("permission_necessary"),
				new int[]{0},
				new MessageBoxController.ButtonType[]{
					MessageBoxController.ButtonType.GREEN
				},
				new string[]{
					Localization.Get("ok_UC")
				},
				null,
				NGUIText.Alignment.Center
			);
		}
	}

	[System.NonSerialized]
	float dragValue;

	/// <summary>
	/// Raises the drag event.
	/// </summary>
	/// <param name='delta'>
	/// Delta.
	/// </param>
	public void OnDrag(Vector2 delta) {
		var sensitivity = 20f;

		dragValue += delta.y;
		// Each 20 units of vertical drag moves one row, and the remainder carries over: 45 moves
		// one row and keeps 25. At either end the drag is not consumed.
		if (Mathf.Abs(dragValue) > sensitivity) {
			var direction = (int)Mathf.Sign(dragValue);
			if (direction < 0 && pos == 0 || direction > 0 && pos == maxPos) {
				return;
			}
			dragValue += -direction * sensitivity;
			pos += direction;
			
			OnScrollbarChange();
		}
	}

	/// <summary>
	/// Raises the press event.
	/// </summary>
	/// <param name='pressed'>
	/// Pressed.
	/// </param>
	public void OnPress(bool pressed) {
		// Runs on both press and release, so each gesture starts from zero.
		dragValue = 0;
	}
}
