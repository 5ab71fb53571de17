/*
 * Declares the client's whole server API as an abstract MonoBehaviour. A concrete subclass
 * implements the request methods and stores server results in the protected fields, which the
 * read-only properties here expose. GetInstance lazily builds one persistent instance from a
 * prefab and hands that same component to every caller. Subclasses queue GameEvent objects through
 * AddEvent, and callers poll, search and drain them through the event members. Continents must be
 * loaded before GetLocation or GetSpot can find anything.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


public abstract class FishingClubInterface : MonoBehaviour
{
	/// <summary>
	/// Static and set once by GetInstance, so every caller shares the same server component.
	/// </summary>
	private static FishingClubInterface _instance = null;
	/// <summary>
	/// This class never assigns these cache fields; subclasses fill them. The properties below
	/// return the field itself, so a caller that edits a returned array edits the cache.
	/// </summary>
	protected Continent[] 			_continents;
	protected Player 				_player;
	protected PlayerRank[] 			_friends;
	protected FacebookFriend[] 		_facebook_friends;
	protected PlayerRankPage 		_club_member_ranks; // always same page
	protected int 					_globalCatches;
	protected Offer[] 				_currency_offers;
	protected Offer[] 				_repair_offers;
	protected Offer[] 				_promo_offers;
	protected Item[] 				_equipped_items;
	protected Item[] 				_inventory;
	protected FishAreaInfo[] 		_fishAreaInfos;
	protected int 					_total_sc_value_of_unsold_fish;
	protected Deal[] 				_deals;
	protected DHMS 					_remaining_time;
	protected SellableCatch[] 		_sellableFish;
	protected Catch 				_lastCatch;
	protected CatchResult 			_lastCatchResult;
	protected Bycatch 				_lastBycatchCaught;
	protected int 					_important_memberships;
	protected int 					_closable_deals;
	protected string 				_client_settings;
	protected PlayerQuest[] 		_player_quests_for_list;
	protected HourlyTournaments 	_hourly_tournaments;
	protected bool 					_can_claim_daily_prize;
	protected VideoAdReward			_video_ad_reward;
	protected GameError				_lastError;

	/// <summary>
	/// A public field, so callers attach a handler directly; nothing in this class invokes it.
	/// </summary>
	public delOnCommError errorListener;

	protected bool					_can_found_club;
	protected NewsPage[]			_newsPages;
	protected AdInfo				_ad_info;

	
	/// <summary>
	/// Every abstract member except IsAuthenticated returns void. Requests report through their
	/// callback parameter. Members without a callback, such as SaveClientSettings or
	/// SetPushNotificationToken, hand nothing back.
	/// </summary>
	public abstract bool IsAuthenticated();

	public abstract void Initialize();	
	public abstract void ParseJsonResponse ( Hashtable data );
	public abstract void Startup(System.Action<Player, Offer[]> callback);
	public abstract void GetPlayer (System.Action<Player> callback);
	public abstract void GetFacebookFriends (System.Action<FacebookFriend[]> callback);
	public abstract void Map(System.Action<Continent[]> callback);

	public abstract void MapBuyUnlock(Lock unlock, System.Action<Continent[]> callback);
	
	public abstract void MobileShop(string country, System.Action<string, MobileOffer[]> callback);
	public abstract void Shop(Spot spot, ShopTabType tab, System.Action<Offer[]> callback);
	public abstract void ShopBuyOffer(Spot spot, Offer offer, bool equipItems, System.Action<Wallet> callback);
	public abstract void ShopFacebookOfferDetails(Offer offer, System.Action<string, string> callback);
	public abstract void ShopFacebookPayResult(string pay_signed_request, System.Action<string, Amount[]> callback);
	public abstract void ShopFacebookPaymentCancelled(string request_id, string error_code);
	public abstract void MobileShopFacebookOfferDetails(MobileOffer offer, System.Action<string, string, string> callback);
	public abstract void ShopBuyUnlock(Spot spot, Lock unlock, System.Action<Wallet> callback);

	public abstract void Inventory(Spot spot, ItemType.Type type, System.Action<Item[]> callback);
	public abstract void InventoryBuyUnlock(Spot spot, Lock unlock, System.Action<Wallet> callback);
	public abstract void InventoryUseItems(Spot spot, ArrayList itemsUsed, System.Action<Item[]> callback);
	public abstract void Equip ( Spot spot, ArrayList items, System.Action<Item[]> callback );
	public abstract void EquipItemType ( Spot spot, int item_type_id, System.Action<Item[]> callback );
	public abstract void Repair ( Spot spot, ArrayList items, System.Action<Wallet> callback );
	
	public abstract void SpotInfo(Spot spot, System.Action<Item[]> callback);
	public abstract void Fish(long last_update, ArrayList areaIds, System.Action<long, Fish[]> callback);
	
	public abstract void LostFish(Spot spot, Fish fish, ArrayList itemsUsed, System.Action<Item[]> callback);
	/// <summary>
	/// Like InvitePlayerToClub, AcceptRequestToJoinClub and BanPlayerFromClub, it takes a
	/// club-member ranking page number and returns PlayerRankPage arrays alongside its main result.
	/// </summary>
	public abstract void CaughtFish(Spot spot, Fish fish, float time, ArrayList itemsUsed, int clubMemberRanksPage, System.Action<Fish[], PlayerRankPage[]> callback);
	
	public abstract void FishMarket(Spot spot, System.Action<SellableCatch[]> callback);
	public abstract void SellAllFish ( Spot spot, ArrayList gadgetsUsed, System.Action<BoostedValue> callback);
	public abstract void CloseDeal(Spot spot, Deal deal, ArrayList catches, ArrayList gadgetsUsed, System.Action<BoostedValue> callback);

	public abstract void PlayerProfile(int id, System.Action<Player> callback);
	public abstract void RankingsFriends(int location_id, TimeScope scope, System.Action<PlayerRank[]> callback);
	/// <summary>
	/// The paged ranking calls take page_size and page, and report through dedicated callback
	/// delegate types instead of System.Action.
	/// </summary>
	public abstract void RankingsPlayers(int location_id, TimeScope scope, int page_size, int page, bool around, PagedPlayerRankCallback callback);
	public abstract void RankingsClubMembers(int club_id, int location_id, TimeScope scope, int page_size, int page, bool around, PagedPlayerRankCallback callback);
	public abstract void RankingsClubs(int location_id, int club_id, TimeScope scope, int page_size, int page, bool around, PagedClubRankCallback callback);
	public abstract void FoundClub(string name, string emblem, string description, bool with_premium_emblems, System.Action<Club> callback);
	public abstract void ShowClub(int club_id, System.Action<Club, int, int, ClubRank[]> callback);
	public abstract void EditClub(int club_id, string name, string emblem, string description, bool with_premium_emblems, System.Action<Club> callback);
	public abstract void InvitePlayerToClub(int player_id, int clubMemberRanksPage, System.Action<ClubMembership[], PlayerRankPage[]> callback);
	public abstract void RequestClubMembership(int club_id, System.Action<ClubMembership[]> callback);
	public abstract void RefuseClubInvitation(int club_id, System.Action<ClubMembership[]> callback);
	public abstract void AcceptClubInvitation(int club_id, System.Action<ClubMembership[]> callback);
	public abstract void RefuseRequestToJoinClub(int player_id, System.Action<ClubMembership[]> callback);
	public abstract void AcceptRequestToJoinClub(int player_id, int clubMemberRanksPage, System.Action<ClubMembership[], PlayerRankPage[]> callback);
	public abstract void LeaveClub(int successor_id, System.Action<ClubMembership[]> callback);
	public abstract void BanPlayerFromClub(int player_id, int clubMemberRanksPage, System.Action<ClubMembership[], PlayerRankPage[]> callback);
	public abstract void GetClubMemberships(System.Action<ClubMembership[]> callback);

	public abstract void Trophies(int player_id, System.Action<Trophy[]> callback);
	public abstract void GetAssetBundleList(System.Action<AssetBundleInfo[]> callback);
	public abstract void GetDailyPrizes(System.Action<DailyPrize[]> callback);
	public abstract void UpdateWalletAfterClaim();
	public abstract void SaveClientSettings(string settings);
	public abstract void GetAlbum(int player_id, System.Action<AlbumEntry[]> callback);
	public abstract void GetQuests(Spot spot, System.Action<PlayerQuest[]> callback);
	public abstract void BuyQuestUnlock(Spot spot, Lock unlock, System.Action<PlayerQuest, PlayerQuest[]> callback);
	public abstract void ShareImage(string message, byte[] image_data, System.Action<bool, bool> callback);
	public abstract void PostCatch(int fish_id, System.Action<bool, bool> callback);
	public abstract void PostQuest(int quest_id, System.Action<bool, bool> callback);
	public abstract void RedeemVideoAd(System.Action callback);
	public abstract void HourlyTournaments(System.Action callback);

	public abstract void GameCenterAuth(Hashtable info, System.Action callback);

	public abstract void SetGameCenterFriends(ArrayList friends, System.Action callback);

	public abstract void FacebookAuth(string access_token, string currency_code, System.Action callback);

	public abstract void FacebookAdditionalAuth(string access_token, int chosenPlayerId, System.Action<bool,Player,Player> callback);

	public abstract void ProcessReceiptAppStore(string receipt, System.Action<GameError> callback);

	public abstract void SetPushNotificationToken(string token);

	public abstract void ProcessReceiptGooglePlay(string productId, string token, System.Action<GameError> callback);
	public abstract void GooglePlayAuth(Hashtable info, System.Action callback);

	public abstract void SetGooglePlayFriends(ArrayList friends, System.Action callback);

	/// <summary>
	/// Passed as the scope argument to each of the four Rankings methods.
	/// </summary>
	public enum TimeScope
	{
		this_week,
		last_week,
		all_time,
		this_hour,
		last_hour,
	}

	/// <summary>
	/// The first call instantiates the "FishingClubInterfaceServer" prefab from a Resources folder
	/// and keeps its FishingClubInterface component; later calls return that cached component. This
	/// class is abstract, so the concrete subclass is whichever one that prefab carries, and
	/// GetComponent finds it through the base type.
	/// </summary>
	public static FishingClubInterface GetInstance()
    {
        if (_instance == null)
        {
            GameObject go = Instantiate(Resources.Load("FishingClubInterfaceServer")) as GameObject;
            go.name = "FishingClubInterface";
			// HideAndDontSave keeps the object out of the hierarchy and out of scene saving.
			// DontDestroyOnLoad keeps it alive across scene loads, so the cached _instance stays
			// usable.
			go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            _instance = go.GetComponent<FishingClubInterface>();
        }

        return _instance;
    }
	
	public Continent[] continents {
		get {
			return _continents;
		}
	}
	
	/// <summary>
	/// Linear search over every continent's locations, returning the first id match or null. It
	/// requires _continents to be set; a null array makes the foreach throw NullReferenceException.
	/// </summary>
	public Location GetLocation(int locationId) {
		foreach (Continent c in _continents)
		foreach (Location l in c.locations)
			if (l.id == locationId)
				return l;
		return null;
	}
	
	/// <summary>
	/// Same search one level deeper. It returns null both before continents are loaded and when no
	/// spot has the id.
	/// </summary>
	public Spot GetSpot(int spotId) {
		if (_continents == null)
			return null;
		foreach (Continent c in _continents)
		foreach (Location l in c.locations)
		foreach (Spot s in l.spots)
			if (s.id == spotId)
				return s;
		return null;
	}

	// ---------------------------------
	
	public Player player {
		get { return _player; }
	}

	public PlayerRank[] friend_ranks {
		get { return _friends; }
	}

	public FacebookFriend[] facebook_friends {
		get { return _facebook_friends; }
	}
	
	public PlayerRankPage club_member_ranks {
		get { return _club_member_ranks; }
	}

	public int globalCatches {
		get { return _globalCatches; }
	}
	
	public Offer[] currency_offers {
		get { return _currency_offers; }
	}
	
	public Offer[] repair_offers {
		get { return _repair_offers; }
	}

	/// <summary>
	/// Unlike the cached values, this flag and IsAdblockerActive are public auto-properties that
	/// any caller can set.
	/// </summary>
	public bool CanPlayerReceivePromo {
		get;set;
	}
	
	public Offer[] promo_offers {
		get { return _promo_offers; }
	}
	
	public Item[] equipped_items {
		get { return _equipped_items; }
	}
	
	public Item[] inventory {
		get { return _inventory; }
	}
	
	public FishAreaInfo[] fishAreaInfos {
		get { return _fishAreaInfos; }
	}

	public int total_sc_value_of_unsold_fish {
		get { return _total_sc_value_of_unsold_fish; }
	}

	public Deal[] deals {
		get { return _deals; }
	}
	
	public DHMS remaining_time {
		get { return _remaining_time; }
	}
	
	public SellableCatch[] sellableFish {
		get { return _sellableFish; }
	}
	
	public Catch lastCatch {
		get { return _lastCatch; }
	}
	
	public CatchResult lastCatchResult {
		get { return _lastCatchResult; }
	}

	public Bycatch lastBycatchCaught {
		get { return _lastBycatchCaught; }
	}
	
	public int important_memberships {
		get { return _important_memberships; }
	}
	
	public int closable_deals {
		get { return _closable_deals; }
	}
	
	public string client_settings {
		get { return _client_settings; }
	}
	
	public PlayerQuest[] player_quests_for_list {
		get { return _player_quests_for_list; }
	}

	public HourlyTournaments hourly_tournaments {
		get { return _hourly_tournaments; }
	}

	public bool can_claim_daily_prize {
		get { return _can_claim_daily_prize; }
	}

	public VideoAdReward video_ad_reward
	{
		get { return _video_ad_reward; }
	}

	public GameError lastError
	{
		get { return _lastError; }
	}

	/// <summary>
	/// Only subclasses can write the mobile shop country data.
	/// </summary>
	public string MobileShopSelectedCountry { get; protected set; }

	public string[] MobileShopCountries{ get; protected set; }

	#region Events

	/// <summary>
	/// First-in, first-out queue: only subclasses add through AddEvent, while any caller can count,
	/// search, take or remove entries.
	/// </summary>
	private Queue<GameEvent> _events = new Queue<GameEvent>();

	protected void AddEvent(GameEvent ev)
	{
		_events.Enqueue(ev);
	}

	public int EventsInQueue {
		get {
			return _events.Count;
		}
	}

	public bool eventsAvailable {
		get {
			return _events.Count > 0;
		}
	}

	/// <summary>
	/// Reading this property removes the head event. On an empty queue, Dequeue throws
	/// InvalidOperationException, so check eventsAvailable first.
	/// </summary>
	public GameEvent nextEvent {
		get {
			return _events.Dequeue();
		}
	}

	/// <summary>
	/// Only inspects the queue and removes nothing.
	/// </summary>
	public bool hasQueuedEvent(GameEvent.Type type)
	{
		return _events.Any(ev => ev.type == type);
	}

	/// <summary>
	/// Returns the oldest queued event of the given type, or null. With remove set, it rebuilds the
	/// queue from the other entries in their original order. For example, with [A:x, B:y, C:x],
	/// findEvent(x, true) returns A and leaves [B, C]; C stays even though it also matches.
	/// </summary>
	public GameEvent findEvent(GameEvent.Type type, bool remove)
	{
		var ev = _events.Where(e => e.type == type).DefaultIfEmpty(null).First();
		if (ev != null) {
			if (remove) {
				// ToList takes a snapshot before Clear, because the Where query is lazy and would
				// otherwise enumerate the already emptied queue.
				var otherEvents = _events.Where(e => e != ev).ToList();
				_events.Clear();
				foreach (var other in otherEvents)
					_events.Enqueue(other);
			}
		}
		return ev;
	}
		
	/// <summary>
	/// Copies all matching events, oldest first, into a new array and leaves the queue untouched.
	/// </summary>
	public GameEvent[] findEvents(GameEvent.Type type)
	{
		return _events.Where(e => e.type == type).ToArray();
	}
	#endregion	

	// Clubs
	public bool can_found_club {
		get { return _can_found_club; }
	}

	// News
	public NewsPage[] newsPages {
		get { return _newsPages; }
	}

	// Ad info

	public AdInfo ad_info
	{
		get { return _ad_info; }
	}

	public bool IsAdblockerActive { get; set; }
}
