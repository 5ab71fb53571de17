/*
 * Sends each game action synchronously through the GameServer instance and queues the JSON answer
 * with the frame that sent it. Update later releases only replies from earlier frames, so a
 * callback never runs in the frame that made the call. A successful reply first goes through
 * ParseJsonResponse, which copies every known key into the inherited fields and the id tables;
 * only then does the callback run, so it reads fresh state such as _player or _equipped_items.
 * Error replies skip parsing and go to the call's own handler or the shared listener. The id
 * tables serve IGlobalObjectsProvider, so parsed objects resolve ids into shared types, spots and
 * locations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameService;

/// <summary>
/// The game's client for the game server. Each call writes its request as JSON, the server answers
/// with JSON; the reply is parsed into the fields the getters read and the callback runs on the
/// main thread in a later frame. The client also keeps the shared game data (item, fish and trophy
/// types, locations, spots, fish areas) that server objects refer to by id.
/// </summary>
public class FishingClubInterfaceServer : FishingClubInterface, IGlobalObjectsProvider
{
	/// <summary>
	/// A reply waits here until a frame after the one that sent the request.
	/// </summary>
	class Reply
	{
		/// <summary>
		/// Time.frameCount when the request was sent; Update releases the reply only once
		/// frameCount has moved past it.
		/// </summary>
		public int frame;
		/// <summary>
		/// The server's raw JSON answer, decoded only when the reply is released.
		/// </summary>
		public string text;
		public Action<Hashtable> callback;
		public Action<GameError> onError;
	}

	private GameServer server;
	private string apiToken;
	/// <summary>
	/// Kept in send order, and frames never decrease along it, so Update can stop at the first
	/// reply that is not yet due.
	/// </summary>
	private Queue<Reply> replies = new Queue<Reply>();

	/// <summary>
	/// These tables are keyed by id and overwritten by each reply that carries the list; entries
	/// are never removed, not even by Initialize.
	/// </summary>
	private Dictionary<int, ItemType> itemTypes = new Dictionary<int, ItemType>();
	/// <summary>
	/// The first table seen for each item type id; later tables for that id are passed together
	/// with this first one to FromJsonWithTemplate.
	/// </summary>
	private Dictionary<int, Hashtable> itemTypeTemplates = new Dictionary<int, Hashtable>();
	private Dictionary<int, FishType> fishTypes = new Dictionary<int, FishType>();
	private Dictionary<int, TrophyType> trophyTypes = new Dictionary<int, TrophyType>();
	private Dictionary<int, Spot> spots = new Dictionary<int, Spot>();
	private Dictionary<int, Location> locations = new Dictionary<int, Location>();

	public override bool IsAuthenticated()
	{
		// A session exists once some reply carried api_token; Initialize clears it again.
		return apiToken != null;
	}

	/// <summary>
	/// Opens the connection anew: the session ends and pending replies are dropped.
	/// </summary>
	public override void Initialize()
	{
		server = GameServer.GetInstance();
		apiToken = null;
		// Pending replies are dropped without running their callbacks or error handlers.
		replies.Clear();
	}

	void Update()
	{
		// Only replies sent in an earlier frame are due: a call made in frame 10 is handled in the
		// first Update of frame 11 or later. A callback that makes a new call enqueues it with the
		// current frame, so that reply waits for the next frame instead of running in this loop.
		while (replies.Count > 0 && replies.Peek().frame < Time.frameCount)
		{
			Reply reply = replies.Dequeue();
			// The top level of every reply is cast to a table; replies are decoded here and not
			// when they arrive.
			Hashtable data = (Hashtable)JSON.JsonDecode(reply.text);
			if (data.ContainsKey("error"))
			{
				GameError error = JsonHelper.FromJson<GameError>((Hashtable)data["error"]);
				// _lastError keeps the most recent error until a later reply succeeds.
				_lastError = error;
				if (reply.onError != null)
				{
					reply.onError(error);
				}
				else if (errorListener != null)
				{
					// With neither handler set the error is only recorded in _lastError.
					errorListener(error);
				}
				// An error reply never reaches ParseJsonResponse or the success callback.
				continue;
			}
			_lastError = null;
			// State is updated before the callback so the callback can read it, such as
			// _player.wallet after a purchase.
			ParseJsonResponse(data);
			if (reply.callback != null)
			{
				reply.callback(data);
			}
		}
	}

	/// <summary>
	/// Sends the action with its parameters. The reply reaches `callback` after ParseJsonResponse,
	/// an error reaches `onError` if given, else the errorListener.
	/// </summary>
	void Call(string action, Hashtable parameters, Action<Hashtable> callback, Action<GameError> onError = null)
	{
		// A call made before Initialize sets up the connection on first use.
		if (server == null)
		{
			Initialize();
		}
		// Action and token travel in the same table as the parameters, so a parameter named action
		// or api_token is overwritten.
		parameters["action"] = action;
		// Null before sign-in; the encoder then writes JSON null.
		parameters["api_token"] = apiToken;
		Reply reply = new Reply();
		// Stamped before the server answers; server.Handle returns the answer text at once, and
		// only delivery to the callback is deferred.
		reply.frame = Time.frameCount;
		reply.text = server.Handle(JSON.JsonEncode(parameters));
		reply.callback = callback;
		reply.onError = onError;
		replies.Enqueue(reply);
	}

	static Hashtable Params(params object[] pairs)
	{
		Hashtable h = new Hashtable();
		// Pairs alternate key and value: Params("club_id", 7) gives {club_id: 7}. An odd count
		// throws on the last key, since pairs[i + 1] is out of range.
		for (int i = 0; i < pairs.Length; i += 2)
		{
			h[pairs[i]] = pairs[i + 1];
		}
		return h;
	}

	static Hashtable AtSpot(Spot spot, params object[] pairs)
	{
		Hashtable h = Params(pairs);
		// A null spot is sent as spot id 0.
		h["spot_id"] = spot != null ? spot.id : 0;
		return h;
	}

	/// <summary>
	/// The usage state of each item, as the server takes it over.
	/// </summary>
	static ArrayList Usage(ArrayList items)
	{
		ArrayList usage = new ArrayList();
		foreach (Item item in items)
		{
			// Null entries are skipped, so the list can be shorter than items.
			if (item != null)
			{
				usage.Add(item.GetUsage());
			}
		}
		return usage;
	}

	static ArrayList Ids(ArrayList objects)
	{
		ArrayList ids = new ArrayList();
		// Every element must be a TFCGameObjectWithId or the foreach cast throws; input order is
		// kept.
		foreach (TFCGameObjectWithId o in objects)
		{
			ids.Add(o.id);
		}
		return ids;
	}

	/// <summary>
	/// Builds the objects from a JSON list and links each through this client's tables, so within
	/// ParseJsonResponse it must run after the tables of the same reply are filled.
	/// </summary>
	T[] Linked<T>(ArrayList list) where T : TFCGameObject, new()
	{
		T[] array = JsonHelper.ArrayFromJson<T>(list);
		// A null result is returned as it is, with nothing linked.
		if (array != null)
		{
			foreach (T o in array)
			{
				o.LinkObjectsById(this);
			}
		}
		return array;
	}

	T Linked<T>(Hashtable data) where T : TFCGameObject, new()
	{
		// Same for one object; a null result is returned without linking.
		T o = JsonHelper.FromJson<T>(data);
		if (o != null)
		{
			o.LinkObjectsById(this);
		}
		return o;
	}

	Offer[] MakeOffers(ArrayList list)
	{
		// One offer per table, in JSON order, built by StaticObjectsProvider and then linked
		// against this client's tables.
		Offer[] offers = new Offer[list.Count];
		for (int i = 0; i < list.Count; i++)
		{
			offers[i] = StaticObjectsProvider.GetInstance().MakeOfferWith((Hashtable)list[i]);
			offers[i].LinkObjectsById(this);
		}
		return offers;
	}

	/// <summary>
	/// Fills the state from every part of a reply that it carries. Types come before what refers
	/// to them, the map before the fish areas, events last.
	/// </summary>
	public override void ParseJsonResponse(Hashtable data)
	{
		// A token in any reply replaces the session token, and every later call sends it.
		if (data.ContainsKey("api_token"))
		{
			apiToken = (string)data["api_token"];
		}
		if (data.ContainsKey("item_types"))
		{
			foreach (Hashtable h in (ArrayList)data["item_types"])
			{
				int id = (int)h["id"];
				// Only the first table per id becomes the template.
				if (!itemTypeTemplates.ContainsKey(id))
				{
					itemTypeTemplates[id] = h;
				}
				ItemType type = new ItemType();
				type.FromJsonWithTemplate(h, itemTypeTemplates[id]);
				itemTypes[id] = type;
			}
		}
		if (data.ContainsKey("fish_types"))
		{
			foreach (FishType t in JsonHelper.ArrayFromJson<FishType>((ArrayList)data["fish_types"]))
			{
				fishTypes[t.id] = t;
			}
		}
		if (data.ContainsKey("trophy_types"))
		{
			foreach (TrophyType t in JsonHelper.ArrayFromJson<TrophyType>((ArrayList)data["trophy_types"]))
			{
				trophyTypes[t.id] = t;
			}
		}
		// Item types link only after the fish and trophy types of the same reply are stored, so
		// lookups during linking see them; every stored item type is relinked, not only the new
		// ones.
		if (data.ContainsKey("item_types"))
		{
			foreach (ItemType t in itemTypes.Values)
			{
				t.LinkObjectsById(this);
			}
		}
		// Spots are stored before the continents link, so spot lookups during that linking see
		// this reply's spots.
		if (data.ContainsKey("spots"))
		{
			foreach (Spot s in JsonHelper.ArrayFromJson<Spot>((ArrayList)data["spots"]))
			{
				spots[s.id] = s;
			}
		}
		if (data.ContainsKey("continents"))
		{
			// The map is replaced whole; every location is indexed before any continent links, so
			// a link can find a location on another continent.
			_continents = JsonHelper.ArrayFromJson<Continent>((ArrayList)data["continents"]);
			foreach (Continent c in _continents)
			{
				foreach (Location l in c.locations)
				{
					locations[l.id] = l;
				}
			}
			foreach (Continent c in _continents)
			{
				c.LinkObjectsById(this);
			}
		}
		if (data.ContainsKey("global_catches"))
		{
			_globalCatches = (int)data["global_catches"];
		}
		if (data.ContainsKey("player"))
		{
			_player = JsonHelper.FromJson<Player>((Hashtable)data["player"]);
		}
		// A wallet without a known player is dropped; the player is read first, so a reply
		// carrying both puts the wallet on the new player.
		if (data.ContainsKey("wallet") && _player != null)
		{
			_player.wallet = JsonHelper.FromJson<Wallet>((Hashtable)data["wallet"]);
		}
		if (data.ContainsKey("client_settings"))
		{
			_client_settings = (string)data["client_settings"];
		}
		if (data.ContainsKey("currency_offers"))
		{
			_currency_offers = MakeOffers((ArrayList)data["currency_offers"]);
		}
		if (data.ContainsKey("repair_offers"))
		{
			_repair_offers = MakeOffers((ArrayList)data["repair_offers"]);
		}
		if (data.ContainsKey("promo_offers"))
		{
			_promo_offers = MakeOffers((ArrayList)data["promo_offers"]);
		}
		if (data.ContainsKey("can_receive_promo"))
		{
			CanPlayerReceivePromo = (bool)data["can_receive_promo"];
		}
		if (data.ContainsKey("equipped_items"))
		{
			// Equipped items and inventory are replaced whole and linked against the types stored
			// above.
			_equipped_items = Linked<Item>((ArrayList)data["equipped_items"]);
		}
		if (data.ContainsKey("inventory"))
		{
			_inventory = Linked<Item>((ArrayList)data["inventory"]);
		}
		if (data.ContainsKey("fish_area_infos"))
		{
			// GetFishAreaInfo searches this array.
			_fishAreaInfos = Linked<FishAreaInfo>((ArrayList)data["fish_area_infos"]);
		}
		if (data.ContainsKey("total_sc_value_of_unsold_fish"))
		{
			_total_sc_value_of_unsold_fish = (int)data["total_sc_value_of_unsold_fish"];
		}
		if (data.ContainsKey("deals"))
		{
			_deals = JsonHelper.ArrayFromJson<Deal>((ArrayList)data["deals"]);
		}
		if (data.ContainsKey("closable_deals"))
		{
			_closable_deals = (int)data["closable_deals"];
		}
		if (data.ContainsKey("sellable_fish"))
		{
			_sellableFish = JsonHelper.ArrayFromJson<SellableCatch>((ArrayList)data["sellable_fish"]);
		}
		if (data.ContainsKey("catch"))
		{
			_lastCatch = Linked<Catch>((Hashtable)data["catch"]);
			// catch_result and bycatch are read whenever catch is present.
			_lastCatchResult = JsonHelper.FromJson<CatchResult>((Hashtable)data["catch_result"]);
			_lastBycatchCaught = Linked<Bycatch>((Hashtable)data["bycatch"]);
		}
		if (data.ContainsKey("video_ad_reward"))
		{
			_video_ad_reward = Linked<VideoAdReward>((Hashtable)data["video_ad_reward"]);
		}
		if (data.ContainsKey("club_member_ranks_pages"))
		{
			PlayerRankPage[] pages = JsonHelper.ArrayFromJson<PlayerRankPage>((ArrayList)data["club_member_ranks_pages"]);
			// Only the first page is kept; an empty list clears it.
			_club_member_ranks = pages.Length > 0 ? pages[0] : null;
		}
		if (data.ContainsKey("important_memberships"))
		{
			_important_memberships = (int)data["important_memberships"];
		}
		if (data.ContainsKey("can_found_club"))
		{
			_can_found_club = (bool)data["can_found_club"];
		}
		if (data.ContainsKey("quests_for_list"))
		{
			_player_quests_for_list = Linked<PlayerQuest>((ArrayList)data["quests_for_list"]);
		}
		if (data.ContainsKey("hourly_tournaments"))
		{
			_hourly_tournaments = Linked<HourlyTournaments>((Hashtable)data["hourly_tournaments"]);
		}
		if (data.ContainsKey("remaining_time"))
		{
			_remaining_time = JsonHelper.FromJson<DHMS>((Hashtable)data["remaining_time"]);
		}
		if (data.ContainsKey("can_claim_daily_prize"))
		{
			_can_claim_daily_prize = (bool)data["can_claim_daily_prize"];
		}
		if (data.ContainsKey("news_pages"))
		{
			_newsPages = JsonHelper.ArrayFromJson<NewsPage>((ArrayList)data["news_pages"]);
		}
		if (data.ContainsKey("ad_info"))
		{
			_ad_info = JsonHelper.FromJson<AdInfo>((Hashtable)data["ad_info"]);
		}
		if (data.ContainsKey("countries"))
		{
			MobileShopCountries = JsonHelper.PrimitiveArrayFromJson<string>((ArrayList)data["countries"]);
			// country is read only together with countries and is what the MobileShop callback
			// reports as the selected country.
			MobileShopSelectedCountry = (string)data["country"];
		}
		if (data.ContainsKey("events"))
		{
			foreach (Hashtable h in (ArrayList)data["events"])
			{
				// Events come last so their links and state changes see everything else in this
				// reply.
				GameEvent ev = Linked<GameEvent>(h);
				if (ev.offer != null)
				{
					ev.offer.LinkObjectsById(this);
				}
				if (ev.type == GameEvent.Type.PLAYERLEVELUP || ev.type == GameEvent.Type.CLUBLEVELUP)
				{
					// Parsed as ev.can_found_club || (_can_found_club && club level-up): a player
					// level-up sets the flag from the event alone, and a club level-up can only
					// raise it. With the flag true and an event value false, a player level-up
					// gives false and a club level-up keeps true.
					_can_found_club = ev.can_found_club || _can_found_club && ev.type == GameEvent.Type.CLUBLEVELUP;
				}
				if (ev.type == GameEvent.Type.PLAYERQUESTCOMPLETED || ev.type == GameEvent.Type.PLAYERQUESTNEW)
				{
					// Quest events replace the quest list with the one they carry.
					_player_quests_for_list = ev.quests_for_list;
				}
				if (ev.wallet != null && _player != null)
				{
					_player.wallet = ev.wallet;
				}
				// Experience on a club level-up event never replaces the player's experience.
				if (ev.experience != null && _player != null && ev.type != GameEvent.Type.CLUBLEVELUP)
				{
					_player.experience = ev.experience;
				}
				AddEvent(ev);
			}
		}
	}

	// ---- IGlobalObjectsProvider: unknown ids give null ----

	Spot IGlobalObjectsProvider.GetSpot(int id)
	{
		Spot s;
		spots.TryGetValue(id, out s);
		return s;
	}

	Location IGlobalObjectsProvider.GetLocation(int id)
	{
		Location l;
		locations.TryGetValue(id, out l);
		return l;
	}

	public ItemType GetItemType(int id)
	{
		ItemType t;
		itemTypes.TryGetValue(id, out t);
		return t;
	}

	/// <summary>
	/// An unlocked type is the same template, refreshed by the reply that unlocked it.
	/// </summary>
	public ItemType GetUnlockedItemType(int id)
	{
		return GetItemType(id);
	}

	public FishType GetFishType(int id)
	{
		FishType t;
		fishTypes.TryGetValue(id, out t);
		return t;
	}

	public TrophyType GetTrophyType(int id)
	{
		TrophyType t;
		trophyTypes.TryGetValue(id, out t);
		return t;
	}

	public FishAreaInfo GetFishAreaInfo(int id)
	{
		// Linear search over the last fish_area_infos list; null before any reply carried one.
		return _fishAreaInfos == null ? null : _fishAreaInfos.FirstOrDefault(a => a.id == id);
	}

	// ---- sign-in and start ----

	public override void FacebookAuth(string access_token, string currency_code, Action callback)
	{
		// The callback ignores the reply; any token in it is stored by ParseJsonResponse before
		// the callback runs.
		Call("FacebookAuth", Params("access_token", access_token, "currency_code", currency_code), data => callback());
	}

	public override void GameCenterAuth(Hashtable info, Action callback)
	{
		Call("GameCenterAuth", Params("info", info), data => callback());
	}

	public override void GooglePlayAuth(Hashtable info, Action callback)
	{
		Call("GooglePlayAuth", Params("info", info), data => callback());
	}

	/// <summary>
	/// Links a Facebook login to the signed-in player. When the login belongs to another player
	/// and chosenPlayerId is 0, success is false and both players come back for the choice.
	/// </summary>
	public override void FacebookAdditionalAuth(string access_token, int chosenPlayerId, Action<bool, Player, Player> callback)
	{
		// The two players here are parsed but neither linked nor stored.
		Call("FacebookAdditionalAuth", Params("access_token", access_token, "chosen_player_id", chosenPlayerId), data =>
			callback((bool)data["success"], JsonHelper.FromJson<Player>((Hashtable)data["current_player"]), JsonHelper.FromJson<Player>((Hashtable)data["existing_player"])));
	}

	public override void SetGameCenterFriends(ArrayList friends, Action callback)
	{
		// Both friend sources use the same SetFriends action; only where the list comes from
		// differs.
		Call("SetFriends", Params("friends", friends), data => callback());
	}

	public override void SetGooglePlayFriends(ArrayList friends, Action callback)
	{
		Call("SetFriends", Params("friends", friends), data => callback());
	}

	public override void SetPushNotificationToken(string token)
	{
		// No callback: success is silent and an error goes to the errorListener.
		Call("SetPushNotificationToken", Params("token", token), null);
	}

	/// <summary>
	/// The player, the shared types and the offers; the callback gets the offers sold in the store.
	/// </summary>
	public override void Startup(Action<Player, Offer[]> callback)
	{
		// _player is already set by ParseJsonResponse when the callback runs; the store offers are
		// read only here and not kept.
		Call("Startup", Params(), data => callback(_player, MakeOffers((ArrayList)data["store_offers"])));
	}

	public override void GetPlayer(Action<Player> callback)
	{
		Call("GetPlayer", Params(), data => callback(_player));
	}

	public override void PlayerProfile(int id, Action<Player> callback)
	{
		// The profile is parsed without linking and leaves _player unchanged.
		Call("PlayerProfile", Params("player_id", id), data => callback(JsonHelper.FromJson<Player>((Hashtable)data["profile"])));
	}

	public override void GetFacebookFriends(Action<FacebookFriend[]> callback)
	{
		Call("GetFacebookFriends", Params(), data =>
		{
			_facebook_friends = JsonHelper.ArrayFromJson<FacebookFriend>((ArrayList)data["facebook_friends"]);
			callback(_facebook_friends);
		});
	}

	public override void Map(Action<Continent[]> callback)
	{
		// Continents come from _continents; a reply without continents yields the earlier map, or
		// null if none was ever loaded.
		Call("Map", Params(), data => callback(_continents));
	}

	public override void MapBuyUnlock(Lock unlock, Action<Continent[]> callback)
	{
		Call("MapBuyUnlock", Params("purchase_id", unlock.unlock_price.purchase_id), data => callback(_continents));
	}

	public override void GetAssetBundleList(Action<AssetBundleInfo[]> callback)
	{
		Call("GetAssetBundleList", Params(), data => callback(JsonHelper.ArrayFromJson<AssetBundleInfo>((ArrayList)data["asset_bundles"])));
	}

	public override void SaveClientSettings(string settings)
	{
		// Stored locally before sending, so the getters see the new settings even when the save
		// fails.
		_client_settings = settings;
		Call("SaveClientSettings", Params("settings", settings), null);
	}

	public override void UpdateWalletAfterClaim()
	{
		// Made only for its effect: any wallet in the reply updates _player.wallet in
		// ParseJsonResponse.
		Call("Wallet", Params(), null);
	}

	// ---- shop ----

	/// <summary>
	/// The store offers priced for the country (the server's default when it sells nothing there).
	/// </summary>
	public override void MobileShop(string country, Action<string, MobileOffer[]> callback)
	{
		// The selected country comes from the country key that ParseJsonResponse read from this
		// reply.
		Call("MobileShop", Params("country", country), data => callback(MobileShopSelectedCountry, Linked<MobileOffer>((ArrayList)data["mobile_offers"])));
	}

	public override void Shop(Spot spot, ShopTabType tab, Action<Offer[]> callback)
	{
		// The tab is sent as its enum name.
		Call("Shop", AtSpot(spot, "tab", tab.ToString()), data => callback(MakeOffers((ArrayList)data["offers"])));
	}

	public override void ShopBuyOffer(Spot spot, Offer offer, bool equipItems, Action<Wallet> callback)
	{
		// The callback reads _player.wallet, so it needs a loaded player; the wallet is current if
		// this reply carried a wallet or wallet events.
		Call("ShopBuyOffer", AtSpot(spot, "offer_id", offer.id, "equip", equipItems), data => callback(_player.wallet));
	}

	public override void ShopBuyUnlock(Spot spot, Lock unlock, Action<Wallet> callback)
	{
		Call("ShopBuyUnlock", AtSpot(spot, "purchase_id", unlock.unlock_price.purchase_id), data => callback(_player.wallet));
	}

	/// <summary>
	/// Facebook payments: the product address and the request id that the payment dialog needs.
	/// </summary>
	public override void ShopFacebookOfferDetails(Offer offer, Action<string, string> callback)
	{
		Call("ShopFacebookOfferDetails", Params("offer_id", offer.id), data => callback((string)data["product_url"], (string)data["request_id"]));
	}

	public override void MobileShopFacebookOfferDetails(MobileOffer offer, Action<string, string, string> callback)
	{
		Call("MobileShopFacebookOfferDetails", Params("purchase_id", offer.purchase_id), data =>
			callback((string)data["product_url"], (string)data["request_id"], (string)data["currency"]));
	}

	public override void ShopFacebookPayResult(string pay_signed_request, Action<string, Amount[]> callback)
	{
		Call("ShopFacebookPayResult", Params("signed_request", pay_signed_request), data => callback((string)data["status"], Linked<Amount>((ArrayList)data["positions"])));
	}

	public override void ShopFacebookPaymentCancelled(string request_id, string error_code)
	{
		Call("ShopFacebookPaymentCancelled", Params("request_id", request_id, "error_code", error_code), null);
	}

	/// <summary>
	/// The callback gets the error, or null when the receipt was accepted and its goods credited.
	/// </summary>
	public override void ProcessReceiptAppStore(string receipt, Action<GameError> callback)
	{
		// The same delegate serves both paths, null on success and the GameError on failure, so
		// receipt errors never reach the errorListener.
		Call("ProcessReceiptAppStore", Params("receipt", receipt), data => callback(null), callback);
	}

	public override void ProcessReceiptGooglePlay(string productId, string token, Action<GameError> callback)
	{
		Call("ProcessReceiptGooglePlay", Params("product_id", productId, "token", token), data => callback(null), callback);
	}

	// ---- gear ----

	/// <summary>
	/// inventory keeps every owned item; the callback gets those of the type.
	/// </summary>
	public override void Inventory(Spot spot, ItemType.Type type, Action<Item[]> callback)
	{
		// The request carries no type; the filtering happens here, over the _inventory that this
		// reply refreshed.
		Call("Inventory", AtSpot(spot), data => callback(_inventory.Where(i => i.item_type.type == type).ToArray()));
	}

	public override void InventoryBuyUnlock(Spot spot, Lock unlock, Action<Wallet> callback)
	{
		Call("InventoryBuyUnlock", AtSpot(spot, "purchase_id", unlock.unlock_price.purchase_id), data => callback(_player.wallet));
	}

	public override void InventoryUseItems(Spot spot, ArrayList itemsUsed, Action<Item[]> callback)
	{
		// The callback gets the equipped items as this reply left them.
		Call("InventoryUseItems", AtSpot(spot, "usage", Usage(itemsUsed)), data => callback(_equipped_items));
	}

	/// <summary>
	/// The items are the whole set to wear; the callback gets what the server equipped.
	/// </summary>
	public override void Equip(Spot spot, ArrayList items, Action<Item[]> callback)
	{
		Call("Equip", AtSpot(spot, "item_ids", Ids(items)), data => callback(_equipped_items));
	}

	public override void EquipItemType(Spot spot, int item_type_id, Action<Item[]> callback)
	{
		Call("EquipItemType", AtSpot(spot, "item_type_id", item_type_id), data => callback(_equipped_items));
	}

	public override void Repair(Spot spot, ArrayList items, Action<Wallet> callback)
	{
		Call("Repair", AtSpot(spot, "item_ids", Ids(items)), data => callback(_player.wallet));
	}

	// ---- fishing ----

	/// <summary>
	/// Enters the spot: its fish areas and the equipped items.
	/// </summary>
	public override void SpotInfo(Spot spot, Action<Item[]> callback)
	{
		Call("SpotInfo", AtSpot(spot), data => callback(_equipped_items));
	}

	public override void Fish(long last_update, ArrayList areaIds, Action<long, Fish[]> callback)
	{
		// The reply's last_update is read with SafeLong and handed to the callback for use as the
		// marker of the next call.
		Call("Fish", Params("last_update", last_update, "area_ids", areaIds), data =>
			callback(JsonHelper.SafeLong(data, "last_update"), Linked<Fish>((ArrayList)data["fish"])));
	}

	public override void LostFish(Spot spot, Fish fish, ArrayList itemsUsed, Action<Item[]> callback)
	{
		Call("LostFish", AtSpot(spot, "fish_id", fish.id, "usage", Usage(itemsUsed)), data => callback(_equipped_items));
	}

	/// <summary>
	/// Reports the landed fish; the reply fills the catch, its result and bycatch, and the callback
	/// gets the fish that replaces it and the club member ranks.
	/// </summary>
	public override void CaughtFish(Spot spot, Fish fish, float time, ArrayList itemsUsed, int clubMemberRanksPage, Action<Fish[], PlayerRankPage[]> callback)
	{
		// The catch itself is not passed on; ParseJsonResponse stores it in _lastCatch,
		// _lastCatchResult and _lastBycatchCaught.
		Call("CaughtFish", AtSpot(spot, "fish_id", fish.id, "time", time, "usage", Usage(itemsUsed), "club_member_ranks_page", clubMemberRanksPage), data =>
			callback(Linked<Fish>((ArrayList)data["new_fish"]), JsonHelper.ArrayFromJson<PlayerRankPage>((ArrayList)data["club_member_ranks_pages"])));
	}

	public override void RedeemVideoAd(Action callback)
	{
		Call("RedeemVideoAd", Params(), data =>
		{
			// The pending reward is cleared only after the server confirms; an error leaves it in
			// place.
			_video_ad_reward = null;
			callback();
		});
	}

	// ---- fish market ----

	public override void FishMarket(Spot spot, Action<SellableCatch[]> callback)
	{
		// The list is _sellableFish as refreshed by this reply.
		Call("FishMarket", AtSpot(spot), data => callback(_sellableFish));
	}

	public override void SellAllFish(Spot spot, ArrayList gadgetsUsed, Action<BoostedValue> callback)
	{
		// The revenue is parsed from this reply only and not stored.
		Call("SellAllFish", AtSpot(spot, "gadget_ids", Ids(gadgetsUsed)), data => callback(JsonHelper.FromJson<BoostedValue>((Hashtable)data["revenue"])));
	}

	public override void CloseDeal(Spot spot, Deal deal, ArrayList catches, ArrayList gadgetsUsed, Action<BoostedValue> callback)
	{
		// Catches and gadgets are sent as id lists in their given order.
		Call("CloseDeal", AtSpot(spot, "deal_id", deal.id, "catch_ids", Ids(catches), "gadget_ids", Ids(gadgetsUsed)), data =>
			callback(JsonHelper.FromJson<BoostedValue>((Hashtable)data["revenue"])));
	}

	// ---- rankings ----

	public override void RankingsFriends(int location_id, TimeScope scope, Action<PlayerRank[]> callback)
	{
		// The scope enum is sent by name.
		Call("RankingsFriends", Params("location_id", location_id, "scope", scope), data =>
		{
			// The friends ranking is kept in _friends as well as passed on.
			_friends = JsonHelper.ArrayFromJson<PlayerRank>((ArrayList)data["ranks"]);
			callback(_friends);
		});
	}

	public override void RankingsPlayers(int location_id, TimeScope scope, int page_size, int page, bool around, PagedPlayerRankCallback callback)
	{
		Call("RankingsPlayers", Params("location_id", location_id, "scope", scope, "page_size", page_size, "page", page, "around", around), data => PlayerPage(data, callback));
	}

	public override void RankingsClubMembers(int club_id, int location_id, TimeScope scope, int page_size, int page, bool around, PagedPlayerRankCallback callback)
	{
		Call("RankingsClubMembers", Params("club_id", club_id, "location_id", location_id, "scope", scope, "page_size", page_size, "page", page, "around", around), data => PlayerPage(data, callback));
	}

	void PlayerPage(Hashtable data, PagedPlayerRankCallback callback)
	{
		// Shared by both player rankings; page, pages and total_entries are unboxed as int.
		callback(JsonHelper.ArrayFromJson<PlayerRank>((ArrayList)data["ranks"]), (int)data["page"], (int)data["pages"], (int)data["total_entries"]);
	}

	public override void RankingsClubs(int location_id, int club_id, TimeScope scope, int page_size, int page, bool around, PagedClubRankCallback callback)
	{
		Call("RankingsClubs", Params("location_id", location_id, "club_id", club_id, "scope", scope, "page_size", page_size, "page", page, "around", around), data =>
			callback(JsonHelper.ArrayFromJson<ClubRank>((ArrayList)data["ranks"]), (int)data["page"], (int)data["pages"], (int)data["total_entries"]));
	}

	// ---- clubs ----

	public override void FoundClub(string name, string emblem, string description, bool with_premium_emblems, Action<Club> callback)
	{
		// The club comes from the player parsed in this or an earlier reply.
		Call("FoundClub", Params("name", name, "emblem", emblem, "description", description, "premium", with_premium_emblems), data => callback(_player.club));
	}

	/// <summary>
	/// The callback gets the club, its member count and limit, and its ranks this week, last week
	/// and of all time.
	/// </summary>
	public override void ShowClub(int club_id, Action<Club, int, int, ClubRank[]> callback)
	{
		// The club and its counts are parsed from this reply only and not stored.
		Call("ShowClub", Params("club_id", club_id), data => callback(JsonHelper.FromJson<Club>((Hashtable)data["club"]), (int)data["members"], (int)data["max_members"],
			JsonHelper.ArrayFromJson<ClubRank>((ArrayList)data["ranks"])));
	}

	public override void EditClub(int club_id, string name, string emblem, string description, bool with_premium_emblems, Action<Club> callback)
	{
		Call("EditClub", Params("club_id", club_id, "name", name, "emblem", emblem, "description", description, "premium", with_premium_emblems), data => callback(_player.club));
	}

	ClubMembership[] Memberships(Hashtable data)
	{
		return JsonHelper.ArrayFromJson<ClubMembership>((ArrayList)data["memberships"]);
	}

	/// <summary>
	/// Two overloads; the callback's delegate type picks whether the club member rank pages are
	/// passed along with the memberships.
	/// </summary>
	void MembershipCall(string action, Hashtable parameters, Action<ClubMembership[]> callback)
	{
		Call(action, parameters, data => callback(Memberships(data)));
	}

	void MembershipCall(string action, Hashtable parameters, Action<ClubMembership[], PlayerRankPage[]> callback)
	{
		Call(action, parameters, data => callback(Memberships(data), JsonHelper.ArrayFromJson<PlayerRankPage>((ArrayList)data["club_member_ranks_pages"])));
	}

	public override void InvitePlayerToClub(int player_id, int clubMemberRanksPage, Action<ClubMembership[], PlayerRankPage[]> callback)
	{
		MembershipCall("InvitePlayerToClub", Params("player_id", player_id, "club_member_ranks_page", clubMemberRanksPage), callback);
	}

	public override void RequestClubMembership(int club_id, Action<ClubMembership[]> callback)
	{
		MembershipCall("RequestClubMembership", Params("club_id", club_id), callback);
	}

	public override void RefuseClubInvitation(int club_id, Action<ClubMembership[]> callback)
	{
		MembershipCall("RefuseClubInvitation", Params("club_id", club_id), callback);
	}

	public override void AcceptClubInvitation(int club_id, Action<ClubMembership[]> callback)
	{
		MembershipCall("AcceptClubInvitation", Params("club_id", club_id), callback);
	}

	public override void RefuseRequestToJoinClub(int player_id, Action<ClubMembership[]> callback)
	{
		MembershipCall("RefuseRequestToJoinClub", Params("player_id", player_id), callback);
	}

	public override void AcceptRequestToJoinClub(int player_id, int clubMemberRanksPage, Action<ClubMembership[], PlayerRankPage[]> callback)
	{
		MembershipCall("AcceptRequestToJoinClub", Params("player_id", player_id, "club_member_ranks_page", clubMemberRanksPage), callback);
	}

	/// <summary>
	/// A president leaving a club with other members names the successor.
	/// </summary>
	public override void LeaveClub(int successor_id, Action<ClubMembership[]> callback)
	{
		MembershipCall("LeaveClub", Params("successor_id", successor_id), callback);
	}

	public override void BanPlayerFromClub(int player_id, int clubMemberRanksPage, Action<ClubMembership[], PlayerRankPage[]> callback)
	{
		MembershipCall("BanPlayerFromClub", Params("player_id", player_id, "club_member_ranks_page", clubMemberRanksPage), callback);
	}

	public override void GetClubMemberships(Action<ClubMembership[]> callback)
	{
		MembershipCall("GetClubMemberships", Params(), callback);
	}

	// ---- profile, prizes, quests, sharing ----

	public override void Trophies(int player_id, Action<Trophy[]> callback)
	{
		// Trophies and album entries are linked so their type ids resolve.
		Call("Trophies", Params("player_id", player_id), data => callback(Linked<Trophy>((ArrayList)data["trophies"])));
	}

	public override void GetAlbum(int player_id, Action<AlbumEntry[]> callback)
	{
		Call("GetAlbum", Params("player_id", player_id), data => callback(Linked<AlbumEntry>((ArrayList)data["album"])));
	}

	/// <summary>
	/// Claims today's prize when it is still open; the days come back with today's marked.
	/// </summary>
	public override void GetDailyPrizes(Action<DailyPrize[]> callback)
	{
		Call("GetDailyPrizes", Params(), data => callback(Linked<DailyPrize>((ArrayList)data["daily_prizes"])));
	}

	public override void GetQuests(Spot spot, Action<PlayerQuest[]> callback)
	{
		Call("GetQuests", AtSpot(spot), data => callback(Linked<PlayerQuest>((ArrayList)data["quests"])));
	}

	/// <summary>
	/// Buys the quest done; the callback gets it completed and the quests now open.
	/// </summary>
	public override void BuyQuestUnlock(Spot spot, Lock unlock, Action<PlayerQuest, PlayerQuest[]> callback)
	{
		// The completed quest comes from the quest key; the open list is _player_quests_for_list,
		// which this reply may have set directly or through quest events.
		Call("BuyQuestUnlock", AtSpot(spot, "purchase_id", unlock.unlock_price.purchase_id), data => callback(Linked<PlayerQuest>((Hashtable)data["quest"]), _player_quests_for_list));
	}

	/// <summary>
	/// The sharing calls answer whether the post was made and whether it needs the publish
	/// permission first.
	/// </summary>
	public override void ShareImage(string message, byte[] image_data, Action<bool, bool> callback)
	{
		// The image bytes go as Base64 text inside the JSON; a null array throws before the call
		// is made.
		Call("ShareImage", Params("message", message, "image", Convert.ToBase64String(image_data)), data => callback((bool)data["success"], (bool)data["needs_permission"]));
	}

	public override void PostCatch(int fish_id, Action<bool, bool> callback)
	{
		Call("PostCatch", Params("fish_id", fish_id), data => callback((bool)data["success"], (bool)data["needs_permission"]));
	}

	public override void PostQuest(int quest_id, Action<bool, bool> callback)
	{
		Call("PostQuest", Params("quest_id", quest_id), data => callback((bool)data["success"], (bool)data["needs_permission"]));
	}

	public override void HourlyTournaments(Action callback)
	{
		// The tournament data arrives in _hourly_tournaments through ParseJsonResponse; the
		// callback only signals that it is ready.
		Call("HourlyTournaments", Params(), data => callback());
	}
}
