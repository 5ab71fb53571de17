/*
 * Shows a scrolling, paged ranking of friends, clubmates, all players, clubs or the daily contest.
 * Load only records mode, scope and location and flags a reload; Update then sends the matching
 * request, and its callback builds rows through SetPlayerRanks or SetClubRanks and moves the
 * loaded window of positions in ScrollHandling. Scrollbar changes are flagged by
 * ChangeScrollPosition and checked in the next Update by NewScrollPos, which asks for the next or
 * previous page at either end. After rows change, Update repositions the grid and computes a
 * scrollbar value that LateUpdate applies a frame later.
 */
using UnityEngine;
using System;

public class RanksList : MonoBehaviour
{
	/// <summary>
	/// Modes pick which request Update sends; MODE_CLUBMATES_PRESIDENT loads clubmates with
	/// president-selection buttons.
	/// </summary>
	public const int MODE_FRIENDS = 0;
	public const int MODE_CLUBMATES = 1;
	public const int MODE_CLUBS = 2;
	public const int MODE_ALL = 3;
	public const int MODE_DAILYCONTEST = 4;
	public const int MODE_CLUBMATES_PRESIDENT = 5;
	/// <summary>
	/// Scope values: THIS_WEEK and CURRENT share 0, LAST_WEEK and PREVIOUS share 1, and ALL_TIME is
	/// 2.
	/// </summary>
	public const int THIS_WEEK = 0;
	public const int LAST_WEEK = 1;
	public const int CURRENT = 0;
	public const int PREVIOUS = 1;
	public const int ALL_TIME = 2;
	/// <summary>
	/// Rows per requested page; ScrollHandling keeps at most 60 positions, three pages, loaded at
	/// once.
	/// </summary>
	private const int PAGE_SIZE = 20;
	private const int MAX_PAGES = 3;
	private const int ITEMS_VISIBLE = 11;		// Max 11 items can be visible on the window
	
	public UIGrid rankingGrid;
	public GameObject rankItem;
	public UIPanel clipPanel;
	public Spinner spinner;
	public UILabel noRanking;
	public UIScrollBar scrollBar;
	
	/// <summary>
	/// Replaced in Reset by the current player's club id, or 0 outside any club.
	/// </summary>
	private int clubId = -1;
	private bool needsLoading;
	/// <summary>
	/// List position at the scrollbar when a load starts, used afterwards to put the bar back near
	/// the same row.
	/// </summary>
	private int lastScrollRank = -1;
	private PlayerRank[] ranks;
	private bool needsReposition = false;
	public delOnButtonListener buttonListener { get; set; }
	private bool showButton = true;
	public bool isLoading { get; set; }
	
	private FishingClubInterface _interface;

	private int currentMode;		// Friends or clubmates
	private int currentScope;		// This week or last week
	private int currentLocation;	// World for now (Japan, Asia, or World in XP)

	private ModalController parentMC;
	
	/// <summary>
	/// Counts scrollbar changes strictly between the ends; a page load at an end needs more than
	/// one, so a single jump to an end loads nothing.
	/// </summary>
	private int sbHasChanged;
	/// <summary>
	/// Zero-based positions from currentMinPos up to currentMaxPos are loaded as rows; totalCount
	/// is the entry count reported by the server.
	/// </summary>
	private int currentMaxPos;
	private int currentMinPos;
	private int totalCount;
	
	/// <summary>
	/// 1 for the next page, -1 for the previous one, 0 for a fresh load that clears the rows first.
	/// </summary>
	private int scrollDir;
	private bool isMyPosition;

	/// <summary>
	/// Suppresses the end-of-list check for one NewScrollPos call after the code moves the bar
	/// itself.
	/// </summary>
	private bool dontLoad;
	
	private bool isScrollEnabled;
	private float scrollValue;
	
	private UIScrollView dragPanel;
	private int adjustNeeded;
	
	private bool isPosChange;
	private bool forceScrollPos;
	/// <summary>
	/// -2 marks that no scrollbar value is waiting for LateUpdate.
	/// </summary>
	private float forceScrollbarSetting = -2f;
	private int scrollbarDelay = 0;
	
	public int clipLeft;
	public int clipRight;
	public int clipTop;
	public int clipBottom;
	
	void Awake() {
		_interface = FishingClubInterface.GetInstance();
		dragPanel = clipPanel.GetComponent<UIScrollView>();
		Reset();
	}

	/// <summary>
	/// Disabling saves the current value so NewScrollPos can snap the bar back to it, and turning
	/// off the bar's colliders stops dragging during a load.
	/// </summary>
	private void SetScrollbarEnabled(bool b) {
		if (!b)
			scrollValue = scrollBar.value;		// Save previous value
		BoxCollider[] bColliders = scrollBar.GetComponentsInChildren<BoxCollider>();
		foreach(BoxCollider bc in bColliders)
			bc.enabled = b;
		isScrollEnabled = b;
	}
	
	private void ChangeScrollPosition() {
		// Changes are ignored while a reposition is pending, since moving rows shifts the bar;
		// after ClearItems, forceScrollPos lets the next change through once.
		if (!needsReposition || forceScrollPos) {
			forceScrollPos = false;
			isPosChange = true;
		}
	}

	private void NewScrollPos() {
		UIProgressBar sb = scrollBar;
		if (!isScrollEnabled && sb.value != scrollValue) {				// Ignore changes caused by items jumping around when reposition
			sb.value = scrollValue;
			if (isLoading)
				isLoading = needsLoading = false;
		}
		float EPSILON = 0.001f;
		if (!isScrollEnabled) return;
		if (sb.value > EPSILON && sb.value < 1f - EPSILON)
			sbHasChanged ++;
		// At the bottom with entries past the window, the next page is requested; at the top with
		// positions before the window, the previous one. isLoading false makes Update send it.
		if (sb.value >= 1f - EPSILON && sbHasChanged > 1 && currentMaxPos < totalCount && !dontLoad) {
			sbHasChanged = 0;
			scrollDir = 1;
			needsLoading = true;
			isLoading = false;
		} else
		if (sb.value <= EPSILON && sbHasChanged > 1 && currentMinPos > 0 && !dontLoad) {
			sbHasChanged = 0;
			scrollDir = -1;
			needsLoading = true;
			isLoading = false;
		}
		dontLoad = false;
	}

	/// <summary>
	/// Mode, scope and location set to -1 make the next Load count as a change. EventDelegate.Set
	/// replaces any earlier onChange handler instead of adding another.
	/// </summary>
	public void Reset() {
		needsLoading = false;
		currentMode = currentScope = currentLocation = -1;
		scrollDir = 0;
		currentMaxPos = currentMinPos = 0;
		showButton = true;
		EventDelegate.Set(scrollBar.onChange, ChangeScrollPosition);
		
		scrollBar.value = 0f;
		
		if (_interface == null)
			_interface = FishingClubInterface.GetInstance();
		clubId = (_interface.player == null || !_interface.player.club_member)? 0 : _interface.player.club.id;
	}
	
	public void InitDimensions() {
	}
	
	// Use this for initialization
	void Start () {
		needsReposition = false;
	}
	
	public void SetClub(int id) {
		clubId = id;
	}

	private void HideLoading() {
		if (spinner != null)
			spinner.Hide();
		else
			LoadAnim.GetInstance().Hide();
	}

	// Update is called once per frame
	void Update () {
		// A pending scrollbar change is handled alone in its frame, before any load or reposition.
		if (isPosChange) {
			NewScrollPos();
			isPosChange = false;
			return;
		}
		// Counts down on each Update that reaches it, starting from the 2 set by CheckOwnPosition;
		// the value is moved by 0.0001 in the direction that stays inside the range and reapplied
		// so the scroll view refreshes its position.
		if (adjustNeeded > 0 && (--adjustNeeded) == 0) {
			if (scrollValue > 0.0001f)
				scrollValue -= 0.0001f;
			else
				scrollValue += 0.0001f;
			scrollBar.value = scrollValue;
			dragPanel.UpdatePosition();
		}
		if (needsLoading) {
			if (!isLoading) {
				if (spinner != null) {
					spinner.Show();
					// The scrollbar is locked only when a spinner exists; with the shared load
					// animation it stays usable.
					SetScrollbarEnabled(false);
				} else
					LoadAnim.GetInstance().Show();
				isLoading = true;
				// Calculate postion of current rank item based on scrollbar value
				lastScrollRank = (int) (currentMinPos + (currentMaxPos - currentMinPos) * scrollBar.value);
				if (scrollBar.value > 0.6f)	// If this is a forced update because player's position is shown, bring it up a little
					lastScrollRank -= ITEMS_VISIBLE;
				// Determine time scope
				FishingClubInterface.TimeScope tscope = FishingClubInterface.TimeScope.this_week;
				
				// The daily contest reuses the week scopes as this hour and last hour; all time
				// shows this hour too.
				if (currentMode == MODE_DAILYCONTEST) {
					if (currentScope != LAST_WEEK)
						tscope = FishingClubInterface.TimeScope.this_hour;
					else
						tscope = FishingClubInterface.TimeScope.last_hour;
				} else {
					if (currentScope == LAST_WEEK)
						tscope = FishingClubInterface.TimeScope.last_week;
					else if (currentScope == ALL_TIME)
						tscope = FishingClubInterface.TimeScope.all_time;
				}
				
				// Paged requests are one-based: going back asks for currentMinPos / PAGE_SIZE,
				// otherwise the page after currentMaxPos. Window 20 to 60 gives page 1 going up
				// and page 4 going down; a fresh load at 0 asks for page 1.
				if (currentMode == MODE_FRIENDS) {
					// Load friends list
					_interface.RankingsFriends(
						currentLocation,
						tscope,
						delegate(PlayerRank[] _ranks) {
							// Clear all items
							SetPlayerRanks(_ranks, true);
							// Friends arrive as one unpaged list. This runs after SetPlayerRanks
							// because its ClearItems resets the window to zero; the window then
							// covers the whole list without ScrollHandling.
							totalCount = currentMaxPos = _ranks.Length;
							isLoading = needsLoading = false;
							SetScrollbarEnabled(true);
							HideLoading();
						}
					);
				} else if (currentMode == MODE_CLUBMATES || currentMode == MODE_CLUBMATES_PRESIDENT) {
					// Load clubmate list
					_interface.RankingsClubMembers(
						clubId,
						currentLocation,
						tscope,
						PAGE_SIZE,
						scrollDir < 0? currentMinPos / PAGE_SIZE : currentMaxPos / PAGE_SIZE + 1,
						isMyPosition,
						delegate(PlayerRank[] _ranks, int page, int pages, int total_entries) {
							// The paged callbacks share this order: store the total, build the
							// rows, then let ScrollHandling move the window and re-enable
							// scrolling.
							totalCount = total_entries;
							SetPlayerRanks(_ranks, true);
							ScrollHandling(page);
							HideLoading();
						}
					);
				} else if (currentMode == MODE_ALL) {
					// Load all players list
					_interface.RankingsPlayers(
						currentLocation,		// Synchron with XPRevolution enum
						tscope,
						PAGE_SIZE,
						scrollDir < 0? currentMinPos / PAGE_SIZE : currentMaxPos / PAGE_SIZE + 1,
						isMyPosition,
						delegate(PlayerRank[] _ranks, int page, int pages, int total_entries) {
							totalCount = total_entries;
							SetPlayerRanks(_ranks, true);
							ScrollHandling(page);
							HideLoading();
						}
					);
				} else if (currentMode == MODE_CLUBS) {
					// Load all clubs list
					_interface.RankingsClubs(
						currentLocation,		// Synchron with XPRevolution enum
						clubId,
						tscope,
						PAGE_SIZE,
						scrollDir < 0? currentMinPos / PAGE_SIZE : currentMaxPos / PAGE_SIZE + 1,
						isMyPosition,
						delegate(ClubRank[] _ranks, int page, int pages, int total_entries) {
							totalCount = total_entries;
							SetClubRanks(_ranks);
							ScrollHandling(page);
							HideLoading();
						}
					);
				} else if (currentMode == MODE_DAILYCONTEST) {
					_interface.RankingsPlayers(
						currentLocation,		// Synchron with XPRevolution enum
						tscope,
						PAGE_SIZE,
						scrollDir < 0? currentMinPos / PAGE_SIZE : currentMaxPos / PAGE_SIZE + 1,
						isMyPosition,
						delegate(PlayerRank[] _ranks, int page, int pages, int total_entries) {
							totalCount = total_entries;
							// Contest scores are shown as plain numbers without a weight unit.
							SetPlayerRanks(_ranks, false);
							ScrollHandling(page);
							HideLoading();
						}
					);
				}
			}
			// Nothing else runs while a load is pending, so repositioning waits for the new rows.
			return;
		}
		if (needsReposition) {
			rankingGrid.Reposition();
			// Window 20 to 80 with 100 entries gives range 49; lastScrollRank 39 gives sPos 19 and
			// a bar value of about 0.39, keeping that row in view. A zero range falls back to 0.
			float range = Mathf.Min(currentMaxPos, totalCount) - currentMinPos - ITEMS_VISIBLE;
			float sPos = lastScrollRank - currentMinPos;
			UIController.GetInstance().RegisterNewComponents();
			needsReposition = false;
			forceScrollbarSetting = (range != 0f? sPos / range : 0f);
			scrollbarDelay = 1;
		}
	}

	private void LateUpdate() {
		// The first LateUpdate after a reposition only shows the panel again; the stored bar value
		// is applied on the next one.
		if (scrollbarDelay > 0) {
			scrollbarDelay--;
			if (scrollbarDelay == 0) {
				clipPanel.alpha = 1f;				// Blank screen delay to let all items fix their positions before displaying
			}
			return;
		}
		if (forceScrollbarSetting != -2f) {
			scrollBar.value = forceScrollbarSetting;
			dragPanel.UpdatePosition();
			forceScrollbarSetting = -2f;
		}
	}
	
	private void ScrollHandling(int page) {
		// Change scrollbar value
		if (scrollDir >= 0) {
			if (!isMyPosition) {
				currentMaxPos += PAGE_SIZE;
				if (currentMaxPos - currentMinPos > 60) {
					DeleteRanks(currentMinPos + 1);
					currentMinPos += PAGE_SIZE;
				}
			}
		} else if (scrollDir < 0 && !isMyPosition) {
			currentMinPos -= PAGE_SIZE;
			if (currentMaxPos - currentMinPos > 60) {
				DeleteRanks(currentMaxPos - PAGE_SIZE + 1);
				currentMaxPos -= PAGE_SIZE;
			}
		}
		
		// No players
		if (page == 0 && this.noRanking != null)
			noRanking.cachedGameObject.SetActive(true);
		
		// For a jump to the player's own position the returned page is one-based; page 3 sets the
		// window to 40–60. dontLoad keeps the bar move in CheckOwnPosition from loading another
		// page.
		if (isMyPosition && page > 0) {
			page--;
			currentMinPos = page * PAGE_SIZE;
			currentMaxPos = (page + 1) * PAGE_SIZE;
			isMyPosition = false;
			dontLoad = true;
			CheckOwnPosition();
		}
		isLoading = needsLoading = false;
		SetScrollbarEnabled(true);
		if (spinner != null)
			spinner.Hide();
		else
			LoadProgress.GetInstance().Hide();
	}
	
	private string GetRankName(int r) {
		// Rank 7 becomes "0000000007"; the padding makes name order match rank order, DeleteRanks
		// finds rows by this name and CheckOwnPosition parses it back.
		return r.ToString("D10").Replace(".", string.Empty).Replace(",", string.Empty);
	}
	
	private void DeleteRanks(int firstRank) {
		for (int i = 0; i < PAGE_SIZE; i++) {
			// GameObject.Find searches the whole scene by name; DestroyImmediate removes the row
			// at once so the following reposition no longer sees it.
			GameObject go = GameObject.Find(GetRankName(firstRank + i));
			if (go != null) {
				DestroyImmediate(go);
				needsReposition = true;
			}
		}
	}
	
	public void ClearItems() {
		// Hides the panel until LateUpdate shows it after the new rows are placed.
		clipPanel.alpha = 0f;
		dragPanel.ResetPosition();
		// childCount is read once and child 0 is destroyed each time, since DestroyImmediate
		// shifts the remaining children down.
		for (int childCount = rankingGrid.transform.childCount, j = 0; j < childCount; j++) {
			DestroyImmediate(rankingGrid.transform.GetChild(0).gameObject);
		}
		scrollBar.value = 0f;
		if (noRanking != null)
			noRanking.cachedGameObject.SetActive(false);
		forceScrollPos = true;
		currentMinPos = currentMaxPos = 0;
	}
	
	public void Load(ModalController mc, int mode, int scope, int location, bool _showButton, bool force, bool myPosition) {
		parentMC = mc;
		// Without force, a call with the same mode, scope and location only updates parentMC; the
		// request itself is sent later by Update.
		if (mode != currentMode || scope != currentScope || location != currentLocation || force) {
			currentMode = mode;
			currentScope = scope;
			currentLocation = location;
			needsLoading = true;
			isLoading = false;
			isMyPosition = myPosition;
			showButton = _showButton;
		}
	}
	
	public void Load(ModalController mc, int mode, int scope, int location, bool _showButton, bool myPosition) {
		Load(mc, mode, scope, location, _showButton, false, myPosition);
	}
	
	private void SetPlayerRanks(PlayerRank[] pr, bool showUnit) {
		if (scrollDir == 0)
			ClearItems();
		RankingItem[] items = CreateItems(pr.Length);
		for (int i = 0; i < items.Length; i++) {
			// index restarts at 0 on each page, but PAGE_SIZE is even, so the alternating
			// background stays in step across pages.
			items[i].SetData(pr[i], i, showButton, currentMode == MODE_CLUBMATES_PRESIDENT, showUnit);
			items[i].gameObject.name = GetRankName(pr[i].rank);
		}
		needsReposition = true;
	}
	
	private void SetClubRanks(ClubRank[] clr) {
		if (scrollDir == 0)
			ClearItems();
		RankingItem[] items = CreateItems(clr.Length);
		for (int i = 0; i < items.Length; i++) {
			items[i].SetData(clr[i], i, showButton);
			items[i].gameObject.name = GetRankName(clr[i].rank);
		}
		needsReposition = true;
	}
	
	private RankingItem[] CreateItems(int count) {
		RankingItem[] items = new RankingItem[count];
		for (int i = 0; i < count; i++) {
			GameObject iObj = GameObject.Instantiate(rankItem);
			UIWidget widget = iObj.GetComponent<UIWidget>();
			// Rows take the clip panel's left and right anchors so they span its width.
			widget.leftAnchor = clipPanel.leftAnchor;
			widget.rightAnchor = clipPanel.rightAnchor;
			Vector3 scale = iObj.transform.localScale;
			// Setting parent keeps the world scale, which alters localScale, so the prefab's own
			// scale is put back.
			iObj.transform.parent = rankingGrid.transform;
			iObj.transform.localScale = scale;		// Preserve original scale
			iObj.transform.localPosition = new Vector3(iObj.transform.localPosition.x, iObj.transform.localPosition.y, -6f);
			items[i] = iObj.GetComponent(typeof(RankingItem)) as RankingItem;
			items[i].listener = OnItemClick;
			items[i].presidentListener = OnPresidentClick;
			parentMC.AddComponent(iObj);
		}
		UIWidget grid = rankingGrid.GetComponent<UIWidget>();
		UIRect.AnchorPoint leftAnchor = grid.leftAnchor;
		UIRect.AnchorPoint rightAnchor = grid.rightAnchor;
		UIRect.AnchorPoint bottomAnchor = grid.bottomAnchor;
		UIRect.AnchorPoint topAnchor = grid.topAnchor;
		topAnchor.target = null;
		leftAnchor.target = rightAnchor.target = bottomAnchor.target = null;
		return items;
	}
	
	private void OnPresidentClick(PlayerInRanking player) {
		if (buttonListener != null)
			buttonListener(player);
	}
	
	private void OnItemClick(RankingItem.Type type, int id) {
		// Only club and person rows open a modal; president rows go through OnPresidentClick.
		if (type == RankingItem.Type.CLUB)
			UIController.GetInstance().ShowModal("CLUB", new int[] {id});
		else if (type == RankingItem.Type.PERSON)
			UIController.GetInstance().ShowModal("PROFILE", new int[] {id});
	}
	
	public bool CheckOwnPosition() {
		// With no more rows than fit in view there is nothing to scroll, so the result is true
		// without searching or flashing.
		if (rankingGrid.transform.childCount <= ITEMS_VISIBLE)
			return true;
		
		bool found = false;
		RankingItem[] items = rankingGrid.GetComponentsInChildren<RankingItem>(false);
		int rank = 0;
		foreach (RankingItem item in items) {
			// Player rows carry currentPlayer; club rows are matched against the current player's
			// club.
			if (item.currentPlayer != null) {
				if (item.currentPlayer.id == _interface.player.id) {
					found = true;
					rank = int.Parse(item.gameObject.name) - 1;
					item.Flash();
				}
			} else {
				if (_interface.player.club_member && _interface.player.club.id == item.currentClub.id) {
					found = true;
					rank = int.Parse(item.gameObject.name) - 1;
					item.Flash();
				}
			}
		}
		if (found) {
			// Window starting at 40 with own rank 47 gives position 46, 6 inside the window, 1
			// after leaving five rows above it; with 20 rows the bar goes to 1/9, about 0.11.
			rank -= currentMinPos;
			rank = Mathf.Min(items.Length - ITEMS_VISIBLE, Mathf.Max(0, rank - 5));
			dontLoad = true;
			scrollValue = rank / (float)(items.Length - ITEMS_VISIBLE);
			scrollBar.value = Mathf.Min(1f, Mathf.Max(0f, scrollValue));
			dragPanel.UpdateScrollbars(true);
			adjustNeeded = 2;
		}
		return found;
	}
}
