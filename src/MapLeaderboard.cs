/*
 * Shows this week's club ranking for the current location in a fixed set of RankingItem rows.
 * Update follows ConfigController.CurrentLocation, and a new location or re-enabling the object
 * marks the data as needed. One RankingsClubs request runs at a time, guarded by isLoading. Its
 * callback fills as many rows as there are ranks and hides the rest. Clicking a row opens that
 * club's modal.
 */
using UnityEngine;

public class MapLeaderboard : MonoBehaviour {
	
	public RankingItem[] rankItems;
	
	public ColorButton btnAction;
	
	/// <summary>
	/// isLoading blocks repeat requests while one is in flight. needsLoading is set on enable or on
	/// a location change and cleared by the callback.
	/// </summary>
	private bool isLoading = false;
	private bool needsLoading = false;
	
	private FishingClubInterface _interface;
	private int currentLocationId;
	private ConfigController cc;
	
	// Use this for initialization
	void Awake () {
		_interface = FishingClubInterface.GetInstance ();
		cc = MonoSingleton<ConfigController>.GetInstance ();
		// -1 means no location is known yet, and Update requests nothing until one is set.
		currentLocationId = -1;
	}

	void Start()
	{
		foreach (RankingItem item in rankItems) 
		{
			item.gameObject.SetActive(false);
			item.listener = OnInfoClick;
		}

		if (btnAction != null) 
		{
			btnAction.SetEnabled (true);
		}
	}
	
	public void OnEnable() {
		Clear();
		isLoading = false;
		needsLoading = true;
	}
	
	/// <summary>
	/// Repeating the same id does nothing. A new id clears isLoading, so a request for it starts on
	/// the next Update even if an earlier one is still pending.
	/// </summary>
	public void SetCurrentLocation( int locationId ) {
		if( locationId == currentLocationId ) {
			return;
		}
		currentLocationId = locationId;
		needsLoading = true;
		isLoading = false;
	}

	private void Clear() {
		for( int i = 0; i < rankItems.Length; i++ ) {
			rankItems[i].gameObject.SetActive( false );
		}
	}
	
	// Update is called once per frame
	void Update () {
		if( cc.CurrentLocation != null ) {
			SetCurrentLocation( cc.CurrentLocation.id );
		}
		if( needsLoading && !isLoading && currentLocationId != -1 ) {
			isLoading = true;

			// Passes rankItems.Length to the request. In the callback, row i shows rank i when
			// that rank exists; with 5 rows and 3 ranks, rows 3 and 4 are hidden.
			_interface.RankingsClubs (currentLocationId, 0, FishingClubInterface.TimeScope.this_week, rankItems.Length, 1, false, delegate(ClubRank[] _ranks, int page, int pages, int total_entries) {
				for( int i = 0; i < rankItems.Length; i++ ) {
					if( i < _ranks.Length ) {
						rankItems[i].SetData( _ranks[i], i, true );
						rankItems[i].gameObject.SetActive( true );
					}
					else {
						rankItems[i].gameObject.SetActive( false );
					}
				}
				isLoading = false;
				needsLoading = false;
			});
		}
	}
	
	private void OnInfoClick( RankingItem.Type type, int id ) {
		UIController.GetInstance().ShowModal("CLUB", id);
	}
	
	private void OnColorButtonClick( ColorButton cb ) {
		if( cb == btnAction ) {
			UIController.GetInstance().ShowModal("RANKING");
		}
	}

	/// <summary>
	/// Enabling the object runs OnEnable, which clears the rows and flags a reload. The optional
	/// location then switches the board to that location.
	/// </summary>
	public void Show(bool b, Location l = null)
	{
		gameObject.SetActive(b);

		if( l != null ) {
			SetCurrentLocation( l.id );
		}
	}
}
