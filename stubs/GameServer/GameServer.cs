// Stands in for the game's server: answers the client's JSON requests from state kept in memory, seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameService;

public class GameServer
{
    static GameServer instance;

    public static GameServer GetInstance()
    {
        if (instance == null) instance = new GameServer();
        return instance;
    }

    /// Starts the world afresh from the seed (a test's new game).
    public static void Reset() { instance = null; }

    /// Where each player's client settings are kept between runs (the host names it); without it they stay in memory.
    public static string SettingsFile;
    /// While true the server is down (a test's own call): every request fails.
    public static bool Down;
    /// What players posted to their Facebook feeds through the server: "facebook id: action fish, quest or message".
    public readonly List<string> Posts = new List<string>();
    /// How far a test's own call has moved the server's clock on for the hours and the challenges.
    public TimeSpan Later;
    readonly DateTime started = DateTime.UtcNow;
    double clock;
    float lastFrameTime;

    /// The server's time runs with the frames of the game it serves (the host's clock, so that a
    /// run plays the same way every time), from when it started; a test may move it on with Later.
    DateTime Now
    {
        get
        {
            float t = UnityEngine.Time.unscaledTime;
            clock += t >= lastFrameTime ? t - lastFrameTime : t; // a new start of the game restarts its clock
            lastFrameTime = t;
            return started + TimeSpan.FromSeconds(clock) + Later;
        }
    }
    /// A king-of-the-spot challenge: started at a spot when a catch gives it a new leading club.
    class Challenge { public int spotId; public DateTime ends; }
    readonly List<Challenge> challenges = new List<Challenge>();

    /// A request the server refuses; the client turns `error` into a GameError.
    class Refusal : Exception
    {
        public JsonObject error;
        public Refusal(string type, JsonObject extra = null)
        {
            error = extra ?? new JsonObject();
            error["type"] = type;
            error["message"] = type.ToLowerInvariant();
        }
    }

    class Item { public int id, typeId, usesLeft; public float durability = 1f; public DateTime? activeSince; }
    class CatchRec { public int id, fishId, typeId, locationId, areaId, weight, boost; public DateTime at; public bool sold; }
    class FishRec { public int id, areaId, typeId, weight; public DateTime spawnAt; }
    class Deal { public int id, index; }
    class Club { public int id, xp, presidentId; public string name, emblem, description; public List<int> members = new List<int>(); }
    class Membership { public int playerId, clubId; public string status; public bool forClub; }

    class Player
    {
        public int id, xp, sc, hc, clubId, prizeDay, tournamentsWon;
        public string name, facebookId, deviceId, settings = "";
        public DateTime joined = DateTime.UtcNow;
        public DateTime? lastPrize;
        public long hourSeen;
        public bool promoBought, adReward;
        public List<Item> items = new List<Item>();
        public List<int> equipped = new List<int>();
        public List<CatchRec> catches = new List<CatchRec>();
        public HashSet<int> unlocked = new HashSet<int>();
        public HashSet<int> questsDone = new HashSet<int>();
        public Dictionary<int, int[]> questProgress = new Dictionary<int, int[]>();
        public HashSet<int> trophies = new HashSet<int>();
        public List<Deal> deals = new List<Deal>();
        public int nextDeal;
        public JsonArray events = new JsonArray();
    }

    readonly JsonObject seed;
    readonly Random random = new Random(1);
    readonly List<Player> players = new List<Player>();
    readonly List<Club> clubs = new List<Club>();
    readonly List<Membership> memberships = new List<Membership>();
    readonly List<FishRec> fish = new List<FishRec>();
    readonly Dictionary<string, int> sessions = new Dictionary<string, int>();
    readonly Dictionary<int, int> offersSold = new Dictionary<int, int>();
    int nextId = 1000;
    Player me;
    int spotOfRequest; // the spot_id of the request being answered, 0 when it names none

    GameServer()
    {
        using (Stream s = typeof(GameServer).Assembly.GetManifestResourceStream("GameServer.seed.json"))
        using (StreamReader r = new StreamReader(s))
            seed = JsonNode.Parse(r.ReadToEnd()).AsObject();
        foreach (JsonNode c in Arr("clubs"))
        {
            Club club = new Club { id = I(c["id"]), name = (string)c["name"], emblem = (string)c["emblem"], description = (string)c["description"], xp = I(c["xp"]), presidentId = I(c["president_id"]) };
            club.members.AddRange(c["member_ids"].AsArray().Select(m => I(m)));
            clubs.Add(club);
        }
        foreach (JsonNode p in Arr("players"))
        {
            Player pl = new Player { id = I(p["id"]), name = (string)p["name"], xp = I(p["xp"]), facebookId = (string)p["facebook_id"], joined = Now.AddDays(-100) };
            Club club = clubs.FirstOrDefault(c => c.members.Contains(pl.id));
            pl.clubId = club != null ? club.id : 0;
            foreach (JsonNode c in p["catches"].AsArray())
                pl.catches.Add(new CatchRec { id = ++nextId, fishId = ++nextId, locationId = I(c[0]), typeId = I(c[1]), weight = I(c[2]), at = Now.AddHours(-I(c[3])), sold = true });
            players.Add(pl);
        }
    }

    /// Answers one request: {"action": ..., "api_token": ..., parameters} in, the reply or {"error": ...} out.
    public string Handle(string request)
    {
        if (Down) return "{\"error\":{\"type\":\"INTERNAL\",\"message\":\"the server is down\"}}";
        JsonObject q = JsonNode.Parse(request).AsObject();
        string action = (string)q["action"];
        JsonObject r = new JsonObject();
        try
        {
            me = null;
            spotOfRequest = I(q["spot_id"]);
            if (!action.EndsWith("Auth") && action != "GetAssetBundleList") // the bundles load before sign-in
            {
                int id;
                string token = (string)q["api_token"];
                if (token == null || !sessions.TryGetValue(token, out id))
                    throw new Refusal("INVALIDAPITOKEN", new JsonObject { ["api_token"] = token });
                me = players.First(p => p.id == id);
                EndChallenges(); // its rewards' event carries no wallet the client reads: the hour's results then tell the new one
                CheckHour();
                Expire();
            }
            int level = me != null ? Level(me.xp) : 0;
            Answer(action, q, r);
            if (me != null && level != 0 && Level(me.xp) != level)
            {
                r["item_types"] = new JsonArray(Arr("item_types").Select(ItemTypeJson).ToArray());
                MapJson(r);
            }
            if (me != null && me.events.Count > 0)
            {
                r["events"] = me.events;
                me.events = new JsonArray();
            }
        }
        catch (Refusal e)
        {
            if (me != null) me.events.Clear();
            r = new JsonObject { ["error"] = e.error };
        }
        catch (Exception e)
        {
            r = new JsonObject { ["error"] = new JsonObject { ["type"] = "INTERNAL", ["message"] = e.Message } };
        }
        return r.ToJsonString();
    }

    void Answer(string action, JsonObject q, JsonObject r)
    {
        switch (action)
        {
        case "FacebookAuth":
            SignIn(r, FacebookId((string)q["access_token"]), null);
            break;
        case "GameCenterAuth":
        case "GooglePlayAuth":
            string device = (string)q["info"]?["device_id"];
            if (string.IsNullOrEmpty(device)) throw Illegal("device_id");
            SignIn(r, null, device);
            break;
        case "FacebookAdditionalAuth":
            LinkFacebook(q, r);
            break;
        case "Startup":
            r["player"] = PlayerJson(me, true);
            r["item_types"] = new JsonArray(Arr("item_types").Select(ItemTypeJson).ToArray());
            r["fish_types"] = new JsonArray(Arr("fish_types").Select(FishTypeJson).ToArray());
            r["trophy_types"] = new JsonArray(Arr("trophy_types").Select(t => (JsonNode)new JsonObject { ["id"] = I(t["id"]), ["name"] = (string)t["name"], ["description"] = (string)t["description"], ["image_url"] = "trophies/" + I(t["id"]) + ".png" }).ToArray());
            r["currency_offers"] = Offers(o => o["currency"] != null, 0);
            r["repair_offers"] = Offers(o => o["repair"] != null, 0);
            r["promo_offers"] = Offers(o => o["promo"] != null, 0);
            r["store_offers"] = Offers(o => o["product"] != null, 0);
            r["can_receive_promo"] = !me.promoBought;
            r["client_settings"] = me.settings;
            r["can_claim_daily_prize"] = me.lastPrize != Now.Date;
            r["news_pages"] = Arr("news").DeepClone();
            JsonNode ad = seed["ad"];
            r["ad_info"] = new JsonObject { ["valid_from"] = Iso(me.joined), ["valid_until"] = Iso(me.joined.AddDays(I(ad["days"]))), ["image_url"] = (string)ad["image_url"], ["button_text"] = (string)ad["button_text"], ["client_params"] = (string)ad["client_params"] };
            r["hourly_tournaments"] = Tournaments();
            r["remaining_time"] = Dhms(WeekStart().AddDays(7) - Now);
            Market(r);
            Memberships(r);
            Equipment(r);
            r["quests_for_list"] = QuestList();
            break;
        case "GetPlayer":
            r["player"] = PlayerJson(me, true);
            break;
        case "Wallet":
            r["wallet"] = WalletJson();
            break;
        case "PlayerProfile":
            r["profile"] = PlayerJson(FindPlayer(I(q["player_id"])), false);
            break;
        case "Map":
            MapJson(r);
            r["global_catches"] = players.Sum(p => p.catches.Count);
            r["remaining_time"] = Dhms(WeekStart().AddDays(7) - Now);
            break;
        case "MapBuyUnlock":
        case "ShopBuyUnlock":
        case "InventoryBuyUnlock":
        case "BuyQuestUnlock":
            BuyUnlock(I(q["purchase_id"]), r);
            break;
        case "Shop":
            r["offers"] = Offers(o => InTab(o, (string)q["tab"]), I(q["spot_id"]));
            break;
        case "ShopBuyOffer":
            BuyOffer(I(q["offer_id"]), I(q["spot_id"]), (bool)q["equip"], r);
            break;
        case "ShopFacebookPayResult":
            throw new Refusal("INVALIDSIGNATURE", new JsonObject { ["signature"] = ((string)q["signed_request"] ?? "").Split('.')[0] });
        case "Inventory":
        case "SpotInfo":
        case "Equip":
        case "EquipItemType":
        case "InventoryUseItems":
        case "Repair":
        case "LostFish":
            Gear(action, q, r);
            break;
        case "Fish":
            JsonArray list = new JsonArray();
            foreach (JsonNode a in q["area_ids"].AsArray())
                foreach (FishRec f in AreaFish(I(a)))
                    list.Add(FishJson(f));
            r["last_update"] = Now.Ticks / TimeSpan.TicksPerMillisecond;
            r["fish"] = list;
            break;
        case "CaughtFish":
            CaughtFish(q, r);
            break;
        case "FishMarket":
            Market(r);
            break;
        case "SellAllFish":
            List<CatchRec> unsold = me.catches.Where(c => !c.sold).ToList();
            if (unsold.Count == 0) throw Illegal("catches");
            int value = unsold.Sum(Value);
            Sell(unsold, value, 0, Ids(q["gadget_ids"]), r);
            break;
        case "CloseDeal":
            CloseDeal(q, r);
            break;
        case "RankingsFriends":
        case "RankingsPlayers":
        case "RankingsClubMembers":
            PlayerRanking(action, q, r);
            break;
        case "RankingsClubs":
            ClubRanking(q, r);
            break;
        case "FoundClub":
        case "EditClub":
        case "ShowClub":
            ClubAction(action, q, r);
            break;
        case "InvitePlayerToClub":
        case "RequestClubMembership":
        case "RefuseClubInvitation":
        case "AcceptClubInvitation":
        case "RefuseRequestToJoinClub":
        case "AcceptRequestToJoinClub":
        case "LeaveClub":
        case "BanPlayerFromClub":
        case "GetClubMemberships":
            MembershipAction(action, q, r);
            break;
        case "GetAlbum":
            r["album"] = new JsonArray(FindPlayer(I(q["player_id"])).catches.GroupBy(c => c.typeId).Select(g =>
            {
                CatchRec big = g.OrderByDescending(c => c.weight).First();
                return (JsonNode)new JsonObject { ["fish_type_id"] = g.Key, ["count"] = g.Count(), ["biggest_catch"] = CatchJson(big) };
            }).ToArray());
            break;
        case "GetAssetBundleList":
            r["asset_bundles"] = new JsonArray(Arr("asset_bundles").Select(b => (JsonNode)new JsonObject { ["name"] = (string)b, ["url"] = "bundles/" + (string)b, ["version"] = 1 }).ToArray());
            break;
        case "GetDailyPrizes":
            DailyPrizes(r);
            break;
        case "SaveClientSettings":
            me.settings = (string)q["settings"];
            if (SettingsFile != null)
            {
                JsonObject all = KeptSettings();
                all[me.facebookId ?? me.deviceId] = me.settings;
                File.WriteAllText(SettingsFile, all.ToJsonString());
            }
            break;
        case "GetFacebookFriends":
            r["facebook_friends"] = new JsonArray((me.facebookId != null ? Arr("facebook_friends") : new JsonArray()).Where(f => (string)f != me.facebookId).Select(f =>
            {
                Player p = players.FirstOrDefault(x => x.facebookId == (string)f);
                return (JsonNode)new JsonObject { ["identifier"] = (string)f, ["name"] = p != null ? p.name : (string)f };
            }).ToArray());
            break;
        case "GetQuests":
            r["quests"] = QuestList(LocationOf(I(q["spot_id"])));
            break;
        case "PostCatch":
        case "PostQuest":
        case "ShareImage":
            if (action == "PostCatch" && !me.catches.Any(c => c.fishId == I(q["fish_id"]))) throw Invalid("fish_id", I(q["fish_id"]));
            if (action == "PostQuest" && !me.questsDone.Contains(I(q["quest_id"]))) throw Invalid("quest_id", I(q["quest_id"]));
            r["success"] = me.facebookId != null;
            r["needs_permission"] = me.facebookId == null;
            if (me.facebookId != null) Posts.Add(me.facebookId + ": " + action + " " + (q["fish_id"] ?? q["quest_id"] ?? q["message"]));
            break;
        case "RedeemVideoAd":
            if (!me.adReward) throw Illegal("video_ad");
            me.adReward = false;
            Grant(Arr("video_ad_reward"));
            r["wallet"] = WalletJson();
            break;
        case "HourlyTournaments":
            r["hourly_tournaments"] = Tournaments();
            break;
        case "ProcessReceiptAppStore":
        case "ProcessReceiptGooglePlay":
            throw new Refusal("RECEIPTVERIFICATIONFAILED");
        default:
            throw Illegal("action");
        }
    }

    // ---- sign-in ----

    string FacebookId(string token)
    {
        Facebook.Unity.AccessToken t = Facebook.Unity.AccessToken.CurrentAccessToken;
        if (t == null || t.TokenString != token) throw new Refusal("TOKENEXCHANGE");
        return t.UserId;
    }

    void SignIn(JsonObject r, string facebookId, string deviceId)
    {
        me = players.FirstOrDefault(p => facebookId != null ? p.facebookId == facebookId : p.deviceId == deviceId);
        if (me == null)
        {
            int id = players.Max(p => p.id) + 1;
            me = new Player { id = id, name = "Angler " + id, facebookId = facebookId, deviceId = deviceId };
            players.Add(me);
        }
        StartingKit();
        JsonNode kept = KeptSettings()[me.facebookId ?? me.deviceId];
        if (kept != null) me.settings = (string)kept;
        string token = Guid.NewGuid().ToString("N");
        sessions[token] = me.id;
        r["api_token"] = token;
        r["player"] = PlayerJson(me, true);
    }

    /// A new player, or a player of the seed signed in or picked for the first time, gets the starting kit.
    void StartingKit()
    {
        if (me.items.Count > 0) return;
        JsonNode n = seed["new_player"];
        me.sc = I(n["wallet"][0]);
        me.hc = I(n["wallet"][1]);
        foreach (JsonNode t in n["item_type_ids"].AsArray()) AddItem(I(t));
        foreach (JsonNode t in n["equipped"].AsArray()) me.equipped.Add(me.items.First(i => i.typeId == I(t)).id);
        if (me.clubId != I(n["invited_by_club"])) // a seed member of that club isn't invited to it
            memberships.Add(new Membership { playerId = me.id, clubId = I(n["invited_by_club"]), status = "INVITED" });
    }

    /// The client settings kept in SettingsFile by Facebook user or device: none without the file.
    JsonObject KeptSettings()
    {
        return SettingsFile != null && File.Exists(SettingsFile) ? JsonNode.Parse(File.ReadAllText(SettingsFile)).AsObject() : new JsonObject();
    }

    void LinkFacebook(JsonObject q, JsonObject r)
    {
        int id;
        string token = (string)q["api_token"];
        if (token == null || !sessions.TryGetValue(token, out id)) throw new Refusal("INVALIDAPITOKEN", new JsonObject { ["api_token"] = token });
        me = FindPlayer(id);
        string fb = FacebookId((string)q["access_token"]);
        Player other = players.FirstOrDefault(p => p.facebookId == fb && p != me);
        int chosen = I(q["chosen_player_id"]);
        if (other != null && chosen == 0)
        {
            r["success"] = false;
            r["current_player"] = PlayerJson(me, true);
            r["existing_player"] = PlayerJson(other, false);
            return;
        }
        if (other != null)
        {
            if (chosen != me.id && chosen != other.id) throw Invalid("chosen_player_id", chosen);
            other.facebookId = null;
            me = FindPlayer(chosen);
            sessions[token] = me.id;
            StartingKit();
        }
        me.facebookId = fb;
        r["success"] = true;
        r["current_player"] = PlayerJson(me, true);
        r["player"] = PlayerJson(me, true);
    }

    // ---- static data ----

    JsonArray Arr(string key) { return seed[key].AsArray(); }
    static int I(JsonNode n) { return n == null ? 0 : (int)n; }
    static string Iso(DateTime t) { return t.ToString("yyyy-MM-ddTHH:mm:ssZ"); }
    JsonNode ItemType(int id) { return Arr("item_types").FirstOrDefault(t => I(t["id"]) == id); }
    JsonNode FishType(int id) { return Arr("fish_types").FirstOrDefault(t => I(t["id"]) == id); }
    JsonNode Spot(int id) { return Arr("spots").FirstOrDefault(s => I(s["id"]) == id); }
    JsonNode Area(int id) { return Arr("fish_areas").FirstOrDefault(a => I(a["id"]) == id); }
    JsonNode FindOffer(int id) { return Arr("offers").FirstOrDefault(o => I(o["id"]) == id); }
    int LocationOf(int spotId) { JsonNode s = Spot(spotId); return s == null ? 0 : I(s["location_id"]); }

    Player FindPlayer(int id)
    {
        Player p = players.FirstOrDefault(x => x.id == id);
        if (p == null) throw Invalid("player_id", id);
        return p;
    }

    static Refusal Illegal(string parameter) { return new Refusal("ILLEGALGETPARAMETERS", new JsonObject { ["parameters"] = new JsonArray(parameter) }); }
    static Refusal Invalid(string parameter, int value) { return new Refusal("INVALIDID", new JsonObject { ["parameter"] = parameter, ["value"] = value }); }

    static JsonObject Dhms(TimeSpan t)
    {
        if (t < TimeSpan.Zero) t = TimeSpan.Zero;
        return new JsonObject { ["days"] = t.Days, ["hours"] = t.Hours, ["minutes"] = t.Minutes, ["seconds"] = t.Seconds };
    }

    static TimeSpan Span(JsonNode d) { return new TimeSpan(I(d["days"]), I(d["hours"]), I(d["minutes"]), I(d["seconds"])); }

    DateTime WeekStart()
    {
        DateTime today = Now.Date;
        return today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
    }

    JsonNode FishTypeJson(JsonNode t)
    {
        JsonObject o = seed["fish_defaults"].DeepClone().AsObject();
        foreach (var kv in t.AsObject()) o[kv.Key] = kv.Value.DeepClone();
        o["description"] = (string)t["name"];
        return o;
    }

    JsonNode ItemTypeJson(JsonNode t)
    {
        JsonObject o = t.DeepClone().AsObject();
        int id = I(t["id"]);
        o["description"] = (string)t["name"];
        o["image_url"] = "items/" + id + ".png";
        o["can_use"] = Met(t) || me.unlocked.Contains(3000 + id);
        o["requirements"] = Requirements(I(t["level"]));
        o["unlockable"] = t["unlock_price"] != null;
        // Usable at the request's spot unless the item type's offer is sold only at other spots.
        o["usable_at_spot"] = spotOfRequest == 0 || !Arr("offers").Any(x => x["spot_ids"] != null && x["positions"].AsArray().Count == 1
            && I(x["positions"][0]["item_type_id"]) == id && !x["spot_ids"].AsArray().Any(s => I(s) == spotOfRequest));
        if (t["unlock_price"] != null) o["unlock"] = Lock(3000 + id, t["unlock_price"].AsArray());
        return o;
    }

    int Level(int xp, int scale = 1)
    {
        return Arr("levels").Count(l => I(l) * scale <= xp);
    }

    JsonArray Requirements(int level)
    {
        JsonArray a = new JsonArray();
        if (level > 1) a.Add(new JsonObject { ["type"] = "PLAYERLEVEL", ["needs"] = level, ["met"] = Level(me.xp) >= level });
        return a;
    }

    bool Met(JsonNode node) { return Level(me.xp) >= Math.Max(1, I(node["level"])); }

    JsonObject Lock(int purchaseId, JsonArray prices)
    {
        bool open = me.unlocked.Contains(purchaseId);
        JsonObject l = new JsonObject { ["unlocked"] = open };
        if (!open) l["unlock_price"] = Pricing(purchaseId, prices, null);
        return l;
    }

    // ---- wallet and prices ----

    JsonObject WalletJson() { return new JsonObject { ["soft_currency"] = me.sc, ["hard_currency"] = me.hc }; }

    int Balance(string type) { return type == "SOFTCURRENCY" ? me.sc : type == "HARDCURRENCY" ? me.hc : int.MaxValue; }

    JsonObject Amount(JsonNode a, int quantity)
    {
        string type = (string)a["type"] ?? "ITEM";
        JsonObject o = new JsonObject { ["type"] = type, ["quantity"] = quantity };
        if (type == "ITEM") o["item_type_id"] = I(a["item_type_id"]);
        if (type == "MONEY")
        {
            o["currency"] = "USD";
            o["localized"] = "$" + (quantity / 100) + "." + (quantity % 100).ToString("D2");
        }
        return o;
    }

    JsonObject Pricing(int purchaseId, JsonArray prices, string product)
    {
        JsonArray missing = new JsonArray();
        foreach (JsonNode p in prices)
            if (Balance((string)p["type"]) < I(p["quantity"]))
                missing.Add(Amount(p, I(p["quantity"]) - Balance((string)p["type"])));
        JsonObject o = new JsonObject
        {
            ["purchase_id"] = purchaseId, ["purchase_api"] = product != null ? "store" : "wallet", ["external_product_id"] = product,
            ["prices"] = new JsonArray(prices.Select(p => (JsonNode)Amount(p, I(p["quantity"]))).ToArray()),
            ["time_limited"] = false, ["quantity_limited"] = false, ["can_afford"] = missing.Count == 0
        };
        if (missing.Count > 0) o["missing_amounts"] = missing;
        return o;
    }

    void Pay(JsonArray prices)
    {
        foreach (JsonNode p in prices)
        {
            int lack = I(p["quantity"]) - Balance((string)p["type"]);
            if (lack > 0) throw new Refusal("INSUFFICIENTPOSSESSIONS", new JsonObject { ["required"] = Amount(p, lack) });
        }
        foreach (JsonNode p in prices)
        {
            if ((string)p["type"] == "SOFTCURRENCY") me.sc -= I(p["quantity"]);
            if ((string)p["type"] == "HARDCURRENCY") me.hc -= I(p["quantity"]);
        }
    }

    /// Adds amounts to the player: currency to the wallet, items to the inventory, experience.
    List<Item> Grant(JsonArray amounts)
    {
        List<Item> added = new List<Item>();
        foreach (JsonNode a in amounts)
        {
            int n = I(a["quantity"]);
            switch ((string)a["type"] ?? "ITEM")
            {
            case "SOFTCURRENCY": me.sc += n; break;
            case "HARDCURRENCY": me.hc += n; break;
            case "EXPERIENCE": AddXp(n); break;
            case "ITEM": for (int i = 0; i < n; i++) added.Add(AddItem(I(a["item_type_id"]))); break;
            }
        }
        return added;
    }

    JsonArray Amounts(JsonArray amounts)
    {
        return new JsonArray(amounts.Select(a => (JsonNode)Amount(a, I(a["quantity"]))).ToArray());
    }

    // ---- player ----

    JsonObject PlayerJson(Player p, bool own)
    {
        Club club = clubs.FirstOrDefault(c => c.id == p.clubId);
        DateTime week = WeekStart();
        JsonObject o = new JsonObject
        {
            ["id"] = p.id, ["nick_name"] = p.name, ["name"] = p.name, ["avatar_url"] = "avatars/" + p.id + ".png", ["default_avatar"] = true,
            ["club_member"] = club != null, ["experience"] = new JsonObject { ["level"] = Level(p.xp), ["xp"] = p.xp },
            ["catch_count"] = p.catches.Count, ["catch_weight"] = p.catches.Sum(c => (long)c.weight),
            ["catch_weight_last_week"] = p.catches.Where(c => c.at >= week.AddDays(-7) && c.at < week).Sum(c => (long)c.weight),
            ["hourly_tournaments_won"] = p.tournamentsWon, ["joined_on"] = Iso(p.joined), ["is_payer"] = false // no payment passes the purchase check
        };
        if (club != null) o["club"] = ClubJson(club);
        if (own) o["wallet"] = new JsonObject { ["soft_currency"] = p.sc, ["hard_currency"] = p.hc };
        return o;
    }

    void AddXp(int xp)
    {
        int before = Level(me.xp);
        me.xp += xp;
        for (int level = before + 1; level <= Level(me.xp); level++)
        {
            int reward = I(seed["level_reward"]) * level;
            me.sc += reward;
            JsonObject map = new JsonObject();
            MapJson(map);
            me.events.Add(new JsonObject
            {
                ["type"] = "PLAYERLEVELUP", ["experience"] = new JsonObject { ["level"] = level, ["xp"] = me.xp },
                ["rewards"] = new JsonArray(new JsonObject { ["type"] = "SOFTCURRENCY", ["quantity"] = reward }),
                ["unlocked_item_type_ids"] = new JsonArray(Arr("item_types").Where(t => I(t["level"]) == level).Select(t => (JsonNode)I(t["id"])).ToArray()),
                ["unlocked_spots"] = new JsonArray(map["spots"].AsArray().Where(s => I(Spot(I(s["id"]))["level"]) == level).Select(s => s.DeepClone()).ToArray()),
                ["unlocked_locations"] = new JsonArray(map["continents"][0]["locations"].AsArray().Where(l => I(Arr("locations").First(x => I(x["id"]) == I(l["id"]))["level"]) == level).Select(l => l.DeepClone()).ToArray()),
                ["can_found_club"] = CanFoundClub(), ["wallet"] = WalletJson()
            });
        }
    }

    bool CanFoundClub() { return me.clubId == 0 && Level(me.xp) >= I(seed["found_club_level"]); }

    // ---- map ----

    void MapJson(JsonObject r)
    {
        JsonArray spots = new JsonArray();
        foreach (JsonNode s in Arr("spots"))
        {
            JsonObject o = new JsonObject
            {
                ["id"] = I(s["id"]), ["name"] = (string)s["name"], ["description"] = (string)s["description"], ["can_enter"] = CanEnter(s),
                ["requirements_met"] = Met(s), ["requirements"] = Requirements(I(s["level"])), ["unlockable"] = s["unlock_price"] != null,
                ["visible_on_map"] = s["hidden"] == null
            };
            if (s["unlock_price"] != null) o["unlock"] = Lock(1000 + I(s["id"]), s["unlock_price"].AsArray());
            spots.Add(o);
        }
        JsonArray locations = new JsonArray();
        foreach (JsonNode l in Arr("locations"))
        {
            int id = I(l["id"]);
            JsonObject o = new JsonObject
            {
                ["id"] = id, ["name"] = (string)l["name"], ["description"] = (string)l["description"],
                ["spots_total"] = l["spot_ids"].AsArray().Count, ["spots_accessible"] = l["spot_ids"].AsArray().Count(s => CanEnter(Spot(I(s)))),
                ["can_enter"] = CanEnter(l), ["requirements_met"] = Met(l), ["requirements"] = Requirements(I(l["level"])),
                ["unlockable"] = l["unlock_price"] != null, ["spot_ids"] = l["spot_ids"].DeepClone(),
                ["map_image_url"] = "maps/" + id + ".png", ["mobile_map_image_url"] = "maps/" + id + "_m.png",
                ["fish_dealer_image_url"] = "dealers/" + id + ".png", ["mobile_fish_dealer_image_url"] = "dealers/" + id + "_m.png"
            };
            if (l["unlock_price"] != null) o["unlock"] = Lock(2000 + id, l["unlock_price"].AsArray());
            locations.Add(o);
        }
        r["continents"] = new JsonArray(Arr("continents").Select(c => (JsonNode)new JsonObject
        {
            ["id"] = I(c["id"]),
            ["locations"] = new JsonArray(c["location_ids"].AsArray().Select(id => locations.First(l => I(l["id"]) == I(id)).DeepClone()).ToArray())
        }).ToArray());
        r["spots"] = spots;
    }

    /// A place opens at its level or, when it has an unlock price, once bought; a spot also needs its location open.
    bool CanEnter(JsonNode place)
    {
        bool isSpot = place["location_id"] != null;
        int key = (isSpot ? 1000 : 2000) + I(place["id"]);
        bool open = Met(place) || me.unlocked.Contains(key);
        return open && (!isSpot || CanEnter(Arr("locations").First(l => I(l["id"]) == I(place["location_id"]))));
    }

    void BuyUnlock(int purchaseId, JsonObject r)
    {
        int kind = purchaseId / 1000, id = purchaseId % 1000;
        JsonNode target = kind == 1 ? Spot(id) : kind == 2 ? Arr("locations").FirstOrDefault(l => I(l["id"]) == id)
            : kind == 3 ? ItemType(id) : kind == 4 ? Arr("quests").FirstOrDefault(x => I(x["id"]) == id) : null;
        if (target == null || target["unlock_price"] == null) throw Invalid("purchase_id", purchaseId);
        if (me.unlocked.Contains(purchaseId) || (kind == 4 && me.questsDone.Contains(id))) throw Illegal("purchase_id");
        Pay(target["unlock_price"].AsArray());
        me.unlocked.Add(purchaseId);
        if (kind == 4)
        {
            r["quest"] = CompleteQuest(target, false);
            r["quests_for_list"] = QuestList();
        }
        MapJson(r);
        if (kind == 3) r["item_types"] = new JsonArray(ItemTypeJson(target));
        Equipment(r);
        r["wallet"] = WalletJson();
    }

    // ---- offers ----

    JsonArray Offers(Func<JsonNode, bool> which, int spotId)
    {
        return new JsonArray(Arr("offers").Where(which).Select(o => (JsonNode)OfferJson(o, spotId)).ToArray());
    }

    JsonObject OfferJson(JsonNode o, int spotId)
    {
        int level = o["positions"].AsArray().Max(p => I(ItemType(I(p["item_type_id"]))?["level"]));
        bool met = Level(me.xp) >= level;
        bool here = o["spot_ids"] == null || spotId == 0 || o["spot_ids"].AsArray().Any(s => I(s) == spotId);
        JsonObject pricing = Pricing(I(o["id"]), o["prices"].AsArray(), (string)o["product"]);
        if (o["marker"] != null) pricing["marker"] = (string)o["marker"];
        if (o["limited"] != null)
        {
            // A limited offer's stock is shared by all players.
            int left = I(o["limited"]) - offersSold.GetValueOrDefault(I(o["id"]));
            pricing["quantity_limited"] = true; pricing["quantity"] = I(o["limited"]); pricing["quantity_left"] = left; pricing["sold_out"] = left <= 0;
        }
        JsonObject j = new JsonObject
        {
            ["id"] = I(o["id"]), ["name"] = (string)o["name"], ["description"] = (string)o["name"], ["image_url"] = "offers/" + I(o["id"]) + ".png",
            ["pricing"] = pricing, ["positions"] = Amounts(o["positions"].AsArray()), ["available_at_spot"] = here,
            ["can_buy"] = met && here && (o["promo"] == null || !me.promoBought) && (bool)pricing["can_afford"], ["requirements_met"] = met, ["requirements"] = Requirements(level)
        };
        if (o["base_prices"] != null) j["base_pricing"] = Pricing(I(o["id"]), o["base_prices"].AsArray(), null);
        return j;
    }

    bool InTab(JsonNode o, string tab)
    {
        JsonArray pos = o["positions"].AsArray();
        if (tab == "Real_Money") return o["currency"] != null;
        if (o["currency"] != null || o["promo"] != null) return false;
        if (tab == "Sale") return o["base_prices"] != null;
        bool bundle = pos.Count > 1 || I(pos[0]["quantity"]) > 1;
        if (tab == "Special") return bundle;
        JsonNode t = ItemType(I(pos[0]["item_type_id"]));
        return !bundle && t != null && string.Equals((string)t["type"], tab, StringComparison.OrdinalIgnoreCase);
    }

    void BuyOffer(int offerId, int spotId, bool equip, JsonObject r)
    {
        JsonNode o = FindOffer(offerId);
        if (o == null) throw Invalid("offer_id", offerId);
        JsonObject offer = OfferJson(o, spotId);
        if (o["product"] != null || !(bool)offer["available_at_spot"] || (o["promo"] != null && me.promoBought)) throw Illegal("offer_id");
        // A locked offer can be bought; its items can be equipped once the level is reached or the item type unlocked.
        Pay(o["prices"].AsArray());
        if (o["promo"] != null) me.promoBought = true;
        offersSold[offerId] = offersSold.GetValueOrDefault(offerId) + 1;
        List<Item> added = Grant(o["positions"].AsArray());
        if (equip && added.Count > 0) EquipItem(added[0]);
        Equipment(r);
        r["wallet"] = WalletJson();
        r["can_receive_promo"] = !me.promoBought;
    }

    // ---- gear ----

    Item AddItem(int typeId)
    {
        JsonNode t = ItemType(typeId);
        if (t == null) throw Invalid("item_type_id", typeId);
        Item item = new Item { id = ++nextId, typeId = typeId, usesLeft = I(t["initial_condition"]?["uses"]) };
        me.items.Add(item);
        return item;
    }

    Item Owned(int id)
    {
        Item item = me.items.FirstOrDefault(i => i.id == id);
        if (item == null) throw Invalid("item_id", id);
        return item;
    }

    string Kind(Item item) { return (string)ItemType(item.typeId)["type"]; }
    string Cond(Item item) { return (string)ItemType(item.typeId)["initial_condition"]?["type"] ?? "NONE"; }

    bool CanEquip(Item item)
    {
        JsonNode t = ItemType(item.typeId);
        return Kind(item) != "BYCATCH" && (Met(t) || me.unlocked.Contains(3000 + item.typeId));
    }

    /// Equips the item in place of the equipped one of its kind; gadgets sit beside each other, one per gadget type.
    void EquipItem(Item item)
    {
        if (!CanEquip(item)) throw new Refusal("UNMETREQUIREMENTS", new JsonObject { ["requirement"] = Requirements(I(ItemType(item.typeId)["level"]))[0].DeepClone() });
        string gadget = (string)ItemType(item.typeId)["gadget_type"];
        me.equipped.RemoveAll(id => { Item e = Owned(id); return Kind(e) == Kind(item) && (string)ItemType(e.typeId)["gadget_type"] == gadget; });
        me.equipped.Add(item.id);
    }

    TimeSpan Left(Item item)
    {
        TimeSpan d = Span(ItemType(item.typeId)["initial_condition"]["duration"]);
        return item.activeSince == null ? d : d - (Now - item.activeSince.Value);
    }

    JsonObject ItemJson(Item item)
    {
        JsonNode t = ItemType(item.typeId);
        JsonNode ic = t["initial_condition"];
        string cond = Cond(item);
        JsonObject c = new JsonObject { ["type"] = cond };
        if (cond == "DURABILITY")
        {
            c["durability_left"] = item.durability;
            c["durability_modifier"] = (float)ic["durability_modifier"];
        }
        else if (cond == "USES")
        {
            c["uses"] = I(ic["uses"]);
            c["uses_left"] = item.usesLeft;
        }
        else if (cond == "DURATION")
        {
            c["duration"] = ic["duration"].DeepClone();
            c["duration_left"] = Dhms(Left(item));
            c["active"] = item.activeSince != null;
        }
        JsonObject o = new JsonObject { ["id"] = item.id, ["count"] = 1, ["item_type_id"] = item.typeId, ["can_equip"] = CanEquip(item), ["condition"] = c };
        if (cond == "DURABILITY" && t["repairable"] != null)
        {
            o["needs_repair"] = item.durability < 1f;
            o["repair_price"] = Pricing(0, new JsonArray(new JsonObject { ["type"] = "SOFTCURRENCY", ["quantity"] = RepairCost(item) }), null);
        }
        return o;
    }

    int RepairCost(Item item) { return (int)Math.Ceiling((1f - item.durability) * I(ItemType(item.typeId)["repair_cost"])); }

    void Equipment(JsonObject r)
    {
        Expire(); // a time-limited item runs out by the clock, used or not
        r["equipped_items"] = new JsonArray(me.equipped.Select(id => (JsonNode)ItemJson(Owned(id))).ToArray());
        r["inventory"] = new JsonArray(me.items.Select(i => (JsonNode)ItemJson(i)).ToArray());
    }

    /// Takes over the state the client reports for the items it used: durability, uses left, a started duration.
    void Use(JsonNode usage)
    {
        if (usage == null) return;
        foreach (JsonNode u in usage.AsArray())
        {
            Item item = Owned(I(u["item_id"]));
            string cond = Cond(item);
            if (cond == "DURABILITY") item.durability = Math.Clamp((float)u["durability_left"], 0f, 1f);
            if (cond == "USES") item.usesLeft = Math.Min(item.usesLeft, I(u["uses_left"]));
            if (cond == "DURATION" && u["active"] != null && (bool)u["active"] && item.activeSince == null) item.activeSince = Now;
        }
        Expire();
    }

    /// Below this durability the client can't use a rod or line, and breaks it.
    const float MinDurability = 0.05f;

    /// Removes used-up items: no durability, no uses or no time left. Each gives an ITEMDESTROYED event, a rod or
    /// line with an offer to replace it, and another owned item of the same kind takes its place.
    void Expire()
    {
        foreach (Item item in me.items.ToList())
        {
            string cond = Cond(item);
            if (!(cond == "DURABILITY" && item.durability < MinDurability || cond == "USES" && item.usesLeft <= 0 || cond == "DURATION" && Left(item) <= TimeSpan.Zero))
                continue;
            JsonObject ev = new JsonObject { ["type"] = "ITEMDESTROYED", ["item"] = ItemJson(item) };
            me.items.Remove(item);
            bool wasEquipped = me.equipped.Remove(item.id);
            string kind = Kind(item);
            JsonNode offer = Arr("offers").FirstOrDefault(o => o["positions"].AsArray().Count == 1 && I(o["positions"][0]["item_type_id"]) == item.typeId);
            if ((kind == "ROD" || kind == "LINE") && offer != null) ev["offer"] = OfferJson(offer, 0);
            Item next = me.items.FirstOrDefault(i => i.typeId == item.typeId && CanEquip(i)) ?? me.items.FirstOrDefault(i => kind != "GADGET" && Kind(i) == kind && CanEquip(i));
            if (wasEquipped && next != null) EquipItem(next);
            me.events.Add(ev);
        }
    }

    void Gear(string action, JsonObject q, JsonObject r)
    {
        int spotId = I(q["spot_id"]);
        switch (action)
        {
        case "SpotInfo":
            JsonNode spot = Spot(spotId);
            if (spot == null) throw Invalid("spot_id", spotId);
            if (!CanEnter(spot))
                throw new Refusal("UNMETREQUIREMENTS", new JsonObject { ["requirement"] = new JsonObject { ["type"] = "PLAYERLEVEL", ["needs"] = I(spot["level"]), ["met"] = Met(spot) } });
            r["fish_area_infos"] = new JsonArray(Arr("fish_areas").Where(a => I(a["spot_id"]) == spotId).Select(a => (JsonNode)new JsonObject
            {
                ["id"] = I(a["id"]), ["position"] = new JsonObject { ["x"] = I(spot["x"]) + I(a["dx"]), ["y"] = -1.5, ["z"] = I(a["dz"]) },
                ["radius"] = I(a["radius"]), ["height"] = 3, ["fish_type_ids"] = a["fish_type_ids"].DeepClone(),
                ["min_delay"] = 2, ["max_delay"] = 6, ["min_speed"] = 0.3, ["max_speed"] = 1.2, ["min_distance"] = 2, ["max_distance"] = I(a["radius"])
            }).ToArray());
            me.events.Add(KotsState(spotId));
            break;
        case "Equip":
            List<Item> items = Ids(q["item_ids"]).Select(Owned).ToList();
            if (items.GroupBy(i => Kind(i) + (string)ItemType(i.typeId)["gadget_type"]).Any(g => g.Count() > 1)) throw Illegal("item_ids");
            me.equipped.Clear();
            items.ForEach(EquipItem);
            break;
        case "EquipItemType":
            Item owned = me.items.FirstOrDefault(i => i.typeId == I(q["item_type_id"]));
            if (owned == null) throw Invalid("item_type_id", I(q["item_type_id"]));
            EquipItem(owned);
            break;
        case "Repair":
            List<Item> worn = Ids(q["item_ids"]).Select(Owned).Where(i => Cond(i) == "DURABILITY" && ItemType(i.typeId)["repairable"] != null).ToList();
            if (worn.Count == 0) throw Illegal("item_ids");
            Pay(new JsonArray(new JsonObject { ["type"] = "SOFTCURRENCY", ["quantity"] = worn.Sum(RepairCost) }));
            foreach (Item i in worn)
            {
                i.durability = 1f;
                me.events.Add(new JsonObject { ["type"] = "ITEMREPAIRED", ["item"] = ItemJson(i) });
            }
            r["wallet"] = WalletJson();
            break;
        default:
            Use(q["usage"]);
            break;
        }
        if (action == "Inventory") r["item_types"] = new JsonArray(Arr("item_types").Select(ItemTypeJson).ToArray());
        Equipment(r);
    }

    static IEnumerable<int> Ids(JsonNode a) { return a == null ? Enumerable.Empty<int>() : a.AsArray().Select(x => I(x)).ToList(); }

    // ---- fish ----

    IEnumerable<FishRec> AreaFish(int areaId)
    {
        JsonNode area = Area(areaId);
        if (area == null) throw Invalid("area_id", areaId);
        while (fish.Count(f => f.areaId == areaId) < I(area["count"])) Spawn(area, Now);
        return fish.Where(f => f.areaId == areaId).ToList();
    }

    /// A new fish of the area: its kind drawn by the kinds' spawn weights, its weight within the kind's range.
    FishRec Spawn(JsonNode area, DateTime at)
    {
        List<JsonNode> kinds = area["fish_type_ids"].AsArray().Select(t => FishType(I(t))).ToList();
        int roll = random.Next(kinds.Sum(k => I(k["spawn"])));
        JsonNode kind = kinds.First(k => (roll -= I(k["spawn"])) < 0);
        FishRec f = new FishRec { id = ++nextId, areaId = I(area["id"]), typeId = I(kind["id"]), weight = random.Next(I(kind["min_weight"]), I(kind["max_weight"]) + 1), spawnAt = at };
        fish.Add(f);
        return f;
    }

    JsonObject FishJson(FishRec f)
    {
        bool spawned = f.spawnAt <= Now;
        JsonObject o = new JsonObject { ["id"] = f.id, ["fish_type_id"] = f.typeId, ["fish_area_id"] = f.areaId, ["weight"] = f.weight, ["spawned"] = spawned };
        if (!spawned) o["spawns_in"] = Dhms(f.spawnAt - Now);
        return o;
    }

    static JsonObject CatchJson(CatchRec c)
    {
        return new JsonObject { ["fish"] = new JsonObject { ["id"] = c.fishId, ["fish_type_id"] = c.typeId, ["fish_area_id"] = c.areaId, ["weight"] = c.weight, ["spawned"] = true }, ["caught_at"] = Iso(c.at) };
    }

    /// The equipped booster of the gadget type that is running (or has uses left), or null.
    Item Booster(string gadgetType, IEnumerable<int> offered)
    {
        return me.items.FirstOrDefault(i => (me.equipped.Contains(i.id) || offered.Contains(i.id)) && (string)ItemType(i.typeId)["gadget_type"] == gadgetType
            && (Cond(i) == "USES" ? i.usesLeft > 0 && offered.Contains(i.id) : i.activeSince != null && Left(i) > TimeSpan.Zero));
    }

    /// The booster of the gadget type that the client reports a use of (fewer uses left than held here), or null.
    Item Used(string gadgetType, JsonNode usage)
    {
        JsonNode u = usage?.AsArray().FirstOrDefault(x => x["uses_left"] != null && (string)ItemType(Owned(I(x["item_id"])).typeId)["gadget_type"] == gadgetType
            && I(x["uses_left"]) < Owned(I(x["item_id"])).usesLeft);
        return u == null ? null : Owned(I(u["item_id"]));
    }

    void CaughtFish(JsonObject q, JsonObject r)
    {
        int spotId = I(q["spot_id"]), fishId = I(q["fish_id"]);
        FishRec f = fish.FirstOrDefault(x => x.id == fishId && I(Area(x.areaId)["spot_id"]) == spotId && x.spawnAt <= Now);
        if (f == null) throw Invalid("fish_id", fishId);
        Item xpBooster = Used("XPBOOSTER", q["usage"]), cashBooster = Used("SCBOOSTER", q["usage"]);
        Use(q["usage"]);
        fish.Remove(f);
        FishRec next = Spawn(Area(f.areaId), Now.AddSeconds(20));
        JsonNode kind = FishType(f.typeId);
        bool first = !me.catches.Any(c => c.typeId == f.typeId);
        bool biggest = !first && me.catches.Where(c => c.typeId == f.typeId).Max(c => c.weight) < f.weight;
        CatchRec rec = new CatchRec { id = ++nextId, fishId = f.id, typeId = f.typeId, areaId = f.areaId, locationId = LocationOf(spotId), weight = f.weight, at = Now,
            boost = cashBooster != null ? I(ItemType(cashBooster.typeId)["sc_boost_percent"]) : 0 };
        int king = King(spotId);
        me.catches.Add(rec);
        bool challenge = King(spotId) != king && King(spotId) != 0 && !challenges.Any(c => c.spotId == spotId);
        if (challenge) challenges.Add(new Challenge { spotId = spotId, ends = Now.AddSeconds(I(seed["kots_challenge"]["seconds"])) });
        me.events.Add(KotsState(spotId));
        if (challenge) players.ForEach(p => p.events.Add(new JsonObject { ["type"] = "KOTS_CHALLENGE_STARTED", ["spotRanks"] = KotsState(spotId)["spotRanks"].DeepClone() }));

        int xp = I(kind["xp"]) + f.weight / 100;
        Item booster = xpBooster ?? Booster("XPBOOSTER", new int[0]);
        int boost = booster != null ? I(ItemType(booster.typeId)["xp_boost_percent"]) : 0;
        int boosted = xp * (100 + boost) / 100;
        AddXp(boosted);

        Club club = clubs.FirstOrDefault(c => c.id == me.clubId);
        int clubXp = club != null ? boosted / 2 : 0;
        if (club != null)
        {
            int before = Level(club.xp, 10);
            club.xp += clubXp;
            if (Level(club.xp, 10) > before)
                me.events.Add(new JsonObject { ["type"] = "CLUBLEVELUP", ["experience"] = new JsonObject { ["level"] = Level(club.xp, 10), ["xp"] = club.xp }, ["wallet"] = WalletJson() });
        }

        JsonObject bycatch = null;
        if (random.NextDouble() < (double)seed["bycatch_chance"])
        {
            JsonNode[] kinds = Arr("item_types").Where(t => (string)t["type"] == "BYCATCH").ToArray();
            JsonNode b = kinds[random.Next(kinds.Length)];
            int n = random.Next(I(b["reward"]["min"]), I(b["reward"]["max"]) + 1);
            JsonArray amount = new JsonArray(new JsonObject { ["type"] = (string)b["reward"]["type"], ["quantity"] = n });
            Grant(amount);
            bycatch = new JsonObject { ["id"] = ++nextId, ["item_type_id"] = I(b["id"]), ["amount"] = amount[0].DeepClone() };
        }

        foreach (JsonNode t in Arr("trophy_types"))
            if (!me.trophies.Contains(I(t["id"])) && (t["catches"] != null ? me.catches.Count >= I(t["catches"]) : (string)kind["rarity"] == (string)t["rarity"]))
            {
                me.trophies.Add(I(t["id"]));
                JsonArray reward = new JsonArray(new JsonObject { ["type"] = "SOFTCURRENCY", ["quantity"] = I(t["reward"]) });
                Grant(reward);
                me.events.Add(new JsonObject { ["type"] = "TROPHYRECEIVED", ["trophy_type_id"] = I(t["id"]), ["rewards"] = reward });
            }

        QuestProgress(rec);
        me.adReward = true;

        r["catch"] = CatchJson(rec);
        r["catch_result"] = new JsonObject
        {
            ["xp"] = new JsonObject { ["value"] = xp, ["boost_percent"] = boost, ["boosted_value"] = boosted },
            ["club_xp"] = clubXp, ["club_grams"] = club != null ? f.weight : 0, ["biggest_catch"] = biggest, ["first_type_catch"] = first
        };
        r["bycatch"] = bycatch;
        r["new_fish"] = new JsonArray(FishJson(next));
        r["video_ad_reward"] = new JsonObject { ["rewards"] = Amounts(Arr("video_ad_reward")) };
        r["club_member_ranks_pages"] = club != null ? MemberPages(club, q) : new JsonArray();
        r["player"] = PlayerJson(me, true);
        Equipment(r);
        r["closable_deals"] = DealsJson().Count(d => (bool)d["can_close"]);
    }

    // ---- market ----

    int Value(CatchRec c) { return c.weight * I(FishType(c.typeId)["price"]) / 1000; }

    JsonArray DealsJson()
    {
        JsonArray seedDeals = Arr("deals");
        while (me.deals.Count < I(seed["open_deals"])) me.deals.Add(new Deal { id = ++nextId, index = me.nextDeal++ % seedDeals.Count });
        List<CatchRec> unsold = me.catches.Where(c => !c.sold).ToList();
        return new JsonArray(me.deals.Select(d =>
        {
            JsonNode sd = seedDeals[d.index];
            int value = 0;
            JsonArray reqs = new JsonArray();
            foreach (JsonNode q in sd["requirements"].AsArray())
            {
                JsonNode kind = Arr("fish_types").First(t => (string)t["type"] == (string)q["fish_type"]);
                int has = unsold.Where(c => c.typeId == I(kind["id"])).Sum(c => c.weight);
                value += I(q["needs"]) * I(kind["price"]) / 1000;
                reqs.Add(new JsonObject { ["fish_type"] = (string)q["fish_type"], ["needs"] = I(q["needs"]), ["has"] = has, ["met"] = has >= I(q["needs"]) });
            }
            int bonus = I(sd["bonus"]);
            return (JsonNode)new JsonObject
            {
                ["id"] = d.id, ["sc"] = new JsonObject { ["value"] = value, ["boost_percent"] = bonus, ["boosted_value"] = value * (100 + bonus) / 100 },
                ["requirements"] = reqs, ["can_close"] = reqs.All(x => (bool)x["met"])
            };
        }).ToArray());
    }

    void Market(JsonObject r)
    {
        List<CatchRec> unsold = me.catches.Where(c => !c.sold).ToList();
        r["sellable_fish"] = new JsonArray(unsold.Select(c => (JsonNode)new JsonObject { ["id"] = c.id, ["fish_type"] = (string)FishType(c.typeId)["type"], ["weight"] = c.weight }).ToArray());
        r["total_sc_value_of_unsold_fish"] = unsold.Sum(Value);
        JsonArray deals = DealsJson();
        r["closable_deals"] = deals.Count(d => (bool)d["can_close"]);
        r["deals"] = deals;
    }

    /// Pays the value of the catches, raised by a cash booster that the client hands in, or else by the boost of the
    /// catches landed with a cash booster in use (weighted by their value), and marks them sold.
    void Sell(List<CatchRec> catches, int value, int bonus, IEnumerable<int> gadgets, JsonObject r)
    {
        Item booster = Booster("SCBOOSTER", gadgets);
        int worth = catches.Sum(Value);
        int boost = booster != null ? I(ItemType(booster.typeId)["sc_boost_percent"]) : worth > 0 ? catches.Sum(c => Value(c) * c.boost) / worth : 0;
        if (booster != null) booster.usesLeft--;
        int total = value * (100 + bonus) / 100;
        int boosted = total * (100 + boost) / 100;
        me.sc += boosted;
        catches.ForEach(c => c.sold = true);
        Expire();
        r["revenue"] = new JsonObject { ["value"] = total, ["boost_percent"] = boost, ["boosted_value"] = boosted };
        r["wallet"] = WalletJson();
        Market(r);
        Equipment(r);
    }

    void CloseDeal(JsonObject q, JsonObject r)
    {
        DealsJson();
        Deal deal = me.deals.FirstOrDefault(d => d.id == I(q["deal_id"]));
        if (deal == null) throw Invalid("deal_id", I(q["deal_id"]));
        List<CatchRec> picked = Ids(q["catch_ids"]).Select(id => me.catches.FirstOrDefault(c => c.id == id && !c.sold) ?? throw Invalid("catch_ids", id)).ToList();
        JsonNode sd = Arr("deals")[deal.index];
        int value = 0;
        foreach (JsonNode req in sd["requirements"].AsArray())
        {
            JsonNode kind = Arr("fish_types").First(t => (string)t["type"] == (string)req["fish_type"]);
            if (picked.Where(c => c.typeId == I(kind["id"])).Sum(c => c.weight) < I(req["needs"])) throw Illegal("catch_ids");
            value += I(req["needs"]) * I(kind["price"]) / 1000;
        }
        me.deals.Remove(deal);
        Sell(picked, value, I(sd["bonus"]), Ids(q["gadget_ids"]), r);
    }

    // ---- rankings ----

    long Score(Player p, int locationId, string scope)
    {
        DateTime now = Now, week = WeekStart(), hour = now.Date.AddHours(now.Hour);
        DateTime from = scope == "this_week" ? week : scope == "last_week" ? week.AddDays(-7) : scope == "this_hour" ? hour : scope == "last_hour" ? hour.AddHours(-1) : DateTime.MinValue;
        DateTime to = scope == "last_week" ? week : scope == "last_hour" ? hour : DateTime.MaxValue;
        // An hour ranks as its tournaments do: the fish of the hour's kind caught at its location.
        if (scope.EndsWith("_hour"))
            return (locationId > 0 ? new[] { locationId } : Arr("locations").Select(l => I(l["id"]))).Max(l => (long)HourCount(p, l, from.Ticks / TimeSpan.TicksPerHour));
        return p.catches.Where(c => (locationId <= 0 || c.locationId == locationId) && c.at >= from && c.at < to).Sum(c => (long)c.weight);
    }

    JsonObject RankedPlayer(Player p)
    {
        Club club = clubs.FirstOrDefault(c => c.id == p.clubId);
        JsonObject o = new JsonObject { ["id"] = p.id, ["name"] = p.name, ["level"] = Level(p.xp), ["avatar_url"] = "avatars/" + p.id + ".png", ["default_avatar"] = true, ["club_member"] = club != null };
        if (club != null)
        {
            o["club_president"] = club.presidentId == p.id;
            o["club_member_count"] = club.members.Count;
        }
        return o;
    }

    JsonNode PlayerRankJson(Player p, int rank, long score)
    {
        return new JsonObject { ["rank"] = rank, ["score"] = score, ["player"] = RankedPlayer(p) };
    }

    /// One page of a ranking: with `around`, the page that holds `mine`.
    void Page<T>(List<T> all, int size, int page, bool around, JsonObject r, Func<T, int, JsonNode> entry, T mine)
    {
        size = Math.Max(1, size);
        int pages = Math.Max(1, (all.Count + size - 1) / size);
        if (around && all.IndexOf(mine) >= 0) page = all.IndexOf(mine) / size + 1;
        page = Math.Clamp(page, 1, pages);
        r["ranks"] = new JsonArray(all.Skip((page - 1) * size).Take(size).Select(x => entry(x, all.IndexOf(x) + 1)).ToArray());
        r["page_size"] = size;
        r["page"] = page;
        r["pages"] = pages;
        r["total_entries"] = all.Count;
    }

    void PlayerRanking(string action, JsonObject q, JsonObject r)
    {
        int location = I(q["location_id"]);
        string scope = (string)q["scope"];
        List<Player> list = players;
        if (action == "RankingsFriends")
        {
            HashSet<string> fb = me.facebookId != null ? new HashSet<string>(Arr("facebook_friends").Select(f => (string)f)) : new HashSet<string>();
            list = players.Where(p => p == me || p.facebookId != null && fb.Contains(p.facebookId)).ToList();
        }
        if (action == "RankingsClubMembers")
        {
            Club club = clubs.FirstOrDefault(c => c.id == I(q["club_id"]));
            // Club 0 is the client's word for no club: no club mates.
            if (club == null && I(q["club_id"]) != 0) throw Invalid("club_id", I(q["club_id"]));
            list = club == null ? new List<Player>() : club.members.Select(FindPlayer).ToList();
        }
        list = list.OrderByDescending(p => Score(p, location, scope)).ThenBy(p => p.id).ToList();
        Page(list, action == "RankingsFriends" ? list.Count : I(q["page_size"]), I(q["page"]), (bool?)q["around"] == true, r,
            (p, rank) => PlayerRankJson(p, rank, Score(p, location, scope)), me);
    }

    /// The requested page of the club's members by this week's catch weight.
    JsonArray MemberPages(Club club, JsonObject q)
    {
        JsonObject page = new JsonObject();
        Page(club.members.Select(FindPlayer).OrderByDescending(p => Score(p, 0, "this_week")).ToList(), 10, Math.Max(1, I(q["club_member_ranks_page"])), false,
            page, (p, rank) => PlayerRankJson(p, rank, Score(p, 0, "this_week")), me);
        return new JsonArray(page);
    }

    long ClubScore(Club c, int location, string scope) { return c.members.Sum(m => Score(FindPlayer(m), location, scope)); }

    void ClubRanking(JsonObject q, JsonObject r)
    {
        int location = I(q["location_id"]);
        string scope = (string)q["scope"];
        List<Club> list = clubs.OrderByDescending(c => ClubScore(c, location, scope)).ThenBy(c => c.id).ToList();
        Page(list, I(q["page_size"]), I(q["page"]), (bool)q["around"], r,
            (c, rank) => new JsonObject { ["rank"] = rank, ["score"] = ClubScore(c, location, scope), ["club"] = ClubJson(c) }, clubs.FirstOrDefault(c => c.id == I(q["club_id"])));
    }

    // ---- hourly tournaments ----

    long HourKey() { return Now.Ticks / TimeSpan.TicksPerHour; }

    JsonObject Tournament(int locationId, long hourKey)
    {
        List<int> kinds = Arr("fish_areas").Where(a => LocationOf(I(a["spot_id"])) == locationId).SelectMany(a => a["fish_type_ids"].AsArray().Select(t => I(t))).Distinct().OrderBy(t => t).ToList();
        return new JsonObject { ["location_id"] = locationId, ["started_at"] = Iso(new DateTime(hourKey * TimeSpan.TicksPerHour, DateTimeKind.Utc)), ["fish_type_id"] = kinds[(int)(hourKey % kinds.Count)], ["or_better"] = false };
    }

    /// How many fish of the hour's kind the player caught at the location in that hour (the tournaments here are never or_better).
    int HourCount(Player p, int locationId, long hourKey)
    {
        int kind = I(Tournament(locationId, hourKey)["fish_type_id"]);
        return p.catches.Count(c => c.locationId == locationId && c.typeId == kind && c.at.Ticks / TimeSpan.TicksPerHour == hourKey);
    }

    /// The players by the fish of the hour's kind they caught at the location, most first.
    List<KeyValuePair<Player, int>> TournamentRanks(JsonObject t, long hourKey)
    {
        return players.Select(p => new KeyValuePair<Player, int>(p, HourCount(p, I(t["location_id"]), hourKey))).Where(kv => kv.Value > 0).OrderByDescending(kv => kv.Value).ToList();
    }

    JsonObject TournamentRank(int locationId, long hourKey)
    {
        JsonObject t = Tournament(locationId, hourKey);
        List<KeyValuePair<Player, int>> ranks = TournamentRanks(t, hourKey);
        int i = ranks.FindIndex(kv => kv.Key == me);
        return new JsonObject { ["hourly_tournament"] = t, ["player_rank"] = PlayerRankJson(me, i + 1, i >= 0 ? ranks[i].Value : 0) };
    }

    JsonObject Tournaments()
    {
        long hour = HourKey();
        int level = I(seed["tournament_level"]);
        return new JsonObject
        {
            ["hourly_tournament_ranks"] = new JsonArray(Arr("locations").Select(l => (JsonNode)TournamentRank(I(l["id"]), hour)).ToArray()),
            ["remaining_time"] = Dhms(new DateTime((hour + 1) * TimeSpan.TicksPerHour) - Now), ["can_participate"] = Level(me.xp) >= level, ["required_xp_level"] = level
        };
    }

    /// When a new hour has begun since the player's last request: the results of the hour before, with prizes
    /// for the first three, and the start of the new tournaments.
    void CheckHour()
    {
        long hour = HourKey();
        if (me.hourSeen == hour) return;
        long last = me.hourSeen;
        me.hourSeen = hour;
        if (last == 0) return;
        foreach (JsonNode l in Arr("locations"))
        {
            JsonObject rank = TournamentRank(I(l["id"]), last);
            int place = I(rank["player_rank"]["rank"]);
            if (place <= 0) continue;
            JsonArray prizes = Arr("tournament_rewards");
            JsonArray rewards = new JsonArray();
            if (place <= prizes.Count) rewards.Add(new JsonObject { ["type"] = "SOFTCURRENCY", ["quantity"] = I(prizes[place - 1]) });
            Grant(rewards);
            if (place == 1) me.tournamentsWon++;
            me.events.Add(new JsonObject { ["type"] = "HOURLYTOURNAMENTRESULT", ["hourly_tournament_rank"] = rank, ["current_tournaments"] = Tournaments(), ["rewards"] = rewards, ["wallet"] = WalletJson() });
        }
        me.events.Add(new JsonObject { ["type"] = "HOURLYTOURNAMENTSTART", ["tournament"] = Tournament(I(Arr("locations")[0]["id"]), hour), ["remaining_time"] = Tournaments()["remaining_time"].DeepClone() });
    }

    // ---- king of the spot ----

    /// The clubs at a spot by this week's catch weight of their members there; the first is the king.
    JsonObject KotsState(int spotId)
    {
        DateTime week = WeekStart();
        List<KeyValuePair<Club, long>> order = clubs.Select(c => new KeyValuePair<Club, long>(c, c.members.Select(FindPlayer).SelectMany(p => p.catches)
            .Where(x => x.areaId != 0 && I(Area(x.areaId)["spot_id"]) == spotId && x.at >= week).Sum(x => (long)x.weight))).Where(kv => kv.Value > 0).OrderByDescending(kv => kv.Value).ToList();
        JsonObject state = new JsonObject
        {
            ["type"] = "KOTS_STATE", ["canStartChallenge"] = false,
            ["spotRanks"] = new JsonObject { ["spot_id"] = spotId, ["ranks"] = new JsonArray(order.Select((kv, i) => (JsonNode)new JsonObject { ["rank"] = i + 1, ["score"] = kv.Value, ["club"] = ClubJson(kv.Key) }).ToArray()) }
        };
        Challenge running = challenges.FirstOrDefault(c => c.spotId == spotId);
        if (running != null)
            state["challenge"] = new JsonObject { ["state"] = "ACTIVE", ["rewards"] = Amounts(seed["kots_challenge"]["rewards"].AsArray()), ["timeLeft"] = (int)Math.Ceiling((running.ends - Now).TotalSeconds) };
        return state;
    }

    /// The spot's leading club, 0 when none.
    int King(int spotId)
    {
        JsonArray ranks = KotsState(spotId)["spotRanks"]["ranks"].AsArray();
        return ranks.Count > 0 ? I(ranks[0]["club"]["id"]) : 0;
    }

    /// Challenges whose time is up: every player learns the winner, the leading club; its members get the rewards.
    void EndChallenges()
    {
        foreach (Challenge c in challenges.Where(c => Now >= c.ends).ToList())
        {
            challenges.Remove(c);
            JsonNode ranks = KotsState(c.spotId)["spotRanks"];
            Club winner = clubs.FirstOrDefault(x => x.id == King(c.spotId));
            Player was = me;
            foreach (Player p in players)
            {
                p.events.Add(new JsonObject { ["type"] = "KOTS_CHALLENGE_ENDED", ["spotRanks"] = ranks.DeepClone(), ["winning_club"] = winner != null ? ClubJson(winner) : null });
                if (winner == null || !winner.members.Contains(p.id)) continue;
                me = p;
                Grant(seed["kots_challenge"]["rewards"].AsArray());
                p.events.Add(new JsonObject { ["type"] = "KOTS_CHALLENGE_REWARDS", ["spotRanks"] = ranks.DeepClone(), ["rewards"] = Amounts(seed["kots_challenge"]["rewards"].AsArray()), ["wallet"] = WalletJson() });
            }
            me = was;
        }
    }

    // ---- clubs ----

    JsonObject ClubJson(Club c)
    {
        return new JsonObject { ["id"] = c.id, ["name"] = c.name, ["emblem"] = c.emblem, ["description"] = c.description, ["experience"] = new JsonObject { ["level"] = Level(c.xp, 10), ["xp"] = c.xp } };
    }

    Club FindClub(int id)
    {
        Club c = clubs.FirstOrDefault(x => x.id == id);
        if (c == null) throw Invalid("club_id", id);
        return c;
    }

    Club MyClub(bool president)
    {
        Club c = clubs.FirstOrDefault(x => x.id == me.clubId);
        if (c == null || (president && c.presidentId != me.id)) throw new Refusal("INVALIDCLUBSTATE", new JsonObject { ["club"] = c != null ? ClubJson(c) : null });
        return c;
    }

    void ClubAction(string action, JsonObject q, JsonObject r)
    {
        if (action == "ShowClub")
        {
            Club c = FindClub(I(q["club_id"]));
            r["club"] = ClubJson(c);
            r["members"] = c.members.Count;
            r["max_members"] = I(seed["club_max_members"]);
            r["ranks"] = new JsonArray(new[] { "this_week", "last_week", "all_time" }.Select(s =>
            {
                List<Club> order = clubs.OrderByDescending(x => ClubScore(x, 0, s)).ThenBy(x => x.id).ToList();
                return (JsonNode)new JsonObject { ["rank"] = order.IndexOf(c) + 1, ["score"] = ClubScore(c, 0, s), ["club"] = ClubJson(c) };
            }).ToArray());
            return;
        }
        string name = ((string)q["name"] ?? "").Trim();
        if (name.Length == 0) throw Illegal("name");
        Club club = action == "FoundClub" ? null : MyClub(true);
        if (club != null && club.id != I(q["club_id"])) throw Invalid("club_id", I(q["club_id"]));
        if (clubs.Any(c => c != club && string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase))) throw new Refusal("CLUBNAMETAKEN", new JsonObject { ["club_name"] = name });
        if (club == null)
        {
            if (!CanFoundClub()) throw new Refusal("INVALIDCLUBSTATE", new JsonObject { ["club"] = null });
            club = new Club { id = clubs.Max(c => c.id) + 1, presidentId = me.id };
            club.members.Add(me.id);
            clubs.Add(club);
            me.clubId = club.id;
            memberships.Where(m => m.playerId == me.id && (m.status == "INVITED" || m.status == "REQUESTED")).ToList().ForEach(m => m.status = m.status == "INVITED" ? "INVITATION_CANCELLED" : "REQUEST_CANCELLED");
        }
        club.name = name;
        club.emblem = (string)q["emblem"];
        club.description = (string)q["description"];
        r["club"] = ClubJson(club);
        r["player"] = PlayerJson(me, true);
        r["can_found_club"] = CanFoundClub();
    }

    /// Refuses a status change that the club rules don't allow.
    static void Check(Membership m, string to)
    {
        string from = m == null ? "NONE" : m.status;
        bool ok = to == "INVITED" ? from != "MEMBER" && from != to
            : to == "REQUESTED" ? from != "MEMBER" && from != to && from != "BANNED"
            : to == "MEMBER" || to.EndsWith("REFUSED") ? from == (m.forClub ? "REQUESTED" : "INVITED")
            : from == "MEMBER";
        if (!ok) throw new Refusal("INVALIDCLUBSTATUSCHANGE", new JsonObject { ["from_status"] = from, ["to_status"] = to });
    }

    void Open(Membership m, int playerId, int clubId, string status, bool forClub)
    {
        Check(m, status);
        if (m == null) memberships.Add(new Membership { playerId = playerId, clubId = clubId, status = status, forClub = forClub });
        else { m.status = status; m.forClub = forClub; }
    }

    Membership Find(int playerId, int clubId)
    {
        Membership m = memberships.LastOrDefault(x => x.playerId == playerId && x.clubId == clubId);
        if (m == null && clubs.Any(c => c.id == clubId && c.members.Contains(playerId)))
            memberships.Add(m = new Membership { playerId = playerId, clubId = clubId, status = "MEMBER" });
        return m;
    }

    void Join(Player p, Club c)
    {
        if (p.clubId != 0) throw new Refusal("INVALIDCLUBSTATE", new JsonObject { ["club"] = ClubJson(FindClub(p.clubId)) });
        if (c.members.Count >= I(seed["club_max_members"])) throw new Refusal("CLUBFULL", new JsonObject { ["max_members"] = I(seed["club_max_members"]) });
        c.members.Add(p.id);
        p.clubId = c.id;
        foreach (Membership m in memberships.Where(x => x.playerId == p.id && x.clubId != c.id && (x.status == "INVITED" || x.status == "REQUESTED")))
            m.status = m.status == "INVITED" ? "INVITATION_CANCELLED" : "REQUEST_CANCELLED";
    }

    void Leave(Player p, Club c, string status)
    {
        Membership m = Find(p.id, c.id);
        Check(m, status);
        m.status = status;
        c.members.Remove(p.id);
        p.clubId = 0;
        if (c.members.Count == 0) clubs.Remove(c);
    }

    void MembershipAction(string action, JsonObject q, JsonObject r)
    {
        int playerId = I(q["player_id"]), clubId = I(q["club_id"]);
        switch (action)
        {
        case "InvitePlayerToClub":
            Club mine = MyClub(true);
            FindPlayer(playerId);
            Open(Find(playerId, mine.id), playerId, mine.id, "INVITED", false);
            break;
        case "RequestClubMembership":
            FindClub(clubId);
            Open(Find(me.id, clubId), me.id, clubId, "REQUESTED", true);
            break;
        case "RefuseClubInvitation":
        case "AcceptClubInvitation":
            Membership invitation = Find(me.id, clubId);
            if (invitation == null || invitation.forClub) throw Invalid("club_id", clubId);
            string answer = action == "AcceptClubInvitation" ? "MEMBER" : "INVITATION_REFUSED";
            Check(invitation, answer);
            if (answer == "MEMBER") Join(me, FindClub(clubId));
            invitation.status = answer;
            break;
        case "RefuseRequestToJoinClub":
        case "AcceptRequestToJoinClub":
            Club own = MyClub(true);
            Membership request = Find(playerId, own.id);
            if (request == null || !request.forClub) throw Invalid("player_id", playerId);
            string reply = action == "AcceptRequestToJoinClub" ? "MEMBER" : "REQUEST_REFUSED";
            Check(request, reply);
            if (reply == "MEMBER") Join(FindPlayer(playerId), own);
            request.status = reply;
            break;
        case "LeaveClub":
            Club left = MyClub(false);
            if (left.presidentId == me.id && left.members.Count > 1)
            {
                int successor = I(q["successor_id"]);
                if (!left.members.Contains(successor) || successor == me.id)
                    throw new Refusal("SUCCESSORREQUIRED", new JsonObject { ["members"] = new JsonArray(left.members.Where(m => m != me.id).Select(m => (JsonNode)PlayerJson(FindPlayer(m), false)).ToArray()) });
                left.presidentId = successor;
            }
            Leave(me, left, "LEFT");
            r["player"] = PlayerJson(me, true);
            break;
        case "BanPlayerFromClub":
            Club ruled = MyClub(true);
            if (playerId == me.id || !ruled.members.Contains(playerId)) throw Invalid("player_id", playerId);
            Leave(FindPlayer(playerId), ruled, "BANNED");
            break;
        }
        if (action.EndsWith("ToClub") || action.StartsWith("AcceptRequest") || action.StartsWith("Ban"))
            r["club_member_ranks_pages"] = MemberPages(MyClub(false), q);
        if (action.StartsWith("Accept")) r["player"] = PlayerJson(me, true);
        Memberships(r);
    }

    /// The messages of the player: each membership of the player's own, and, for a president, each of the club's
    /// other players (for the club); the open ones are invitations to the player and requests to the club.
    void Memberships(JsonObject r)
    {
        Club club = clubs.FirstOrDefault(c => c.id == me.clubId && c.presidentId == me.id);
        List<Membership> open = memberships.Where(m => m.status == "INVITED" && !m.forClub && m.playerId == me.id
            || m.status == "REQUESTED" && m.forClub && club != null && m.clubId == club.id).ToList();
        List<Membership> shown = memberships.Where(m => (m.playerId == me.id || club != null && m.clubId == club.id) && clubs.Any(c => c.id == m.clubId)).ToList();
        r["memberships"] = new JsonArray(shown.Select(m => (JsonNode)new JsonObject
        {
            ["status"] = m.status, ["player"] = RankedPlayer(FindPlayer(m.playerId)), ["club"] = ClubJson(FindClub(m.clubId)), ["is_for_club"] = m.playerId != me.id
        }).ToArray());
        r["important_memberships"] = open.Count;
        r["can_found_club"] = CanFoundClub();
    }

    // ---- daily prizes ----

    void DailyPrizes(JsonObject r)
    {
        DateTime today = Now.Date;
        JsonArray days = Arr("daily_prizes");
        bool now = me.lastPrize != today;
        if (now)
        {
            me.prizeDay = me.lastPrize == today.AddDays(-1) ? me.prizeDay % days.Count + 1 : 1;
            me.lastPrize = today;
            Grant(days[me.prizeDay - 1].AsArray());
        }
        r["daily_prizes"] = new JsonArray(days.Select((d, i) => (JsonNode)new JsonObject
        {
            ["day"] = i + 1, ["rewards"] = Amounts(d.AsArray()), ["rewarded_today"] = i + 1 == me.prizeDay, ["just_rewarded"] = now && i + 1 == me.prizeDay
        }).ToArray());
        r["can_claim_daily_prize"] = false;
        Equipment(r);
    }

    // ---- quests ----

    bool Active(JsonNode quest)
    {
        return !me.questsDone.Contains(I(quest["id"])) && (quest["after"] == null || me.questsDone.Contains(I(quest["after"]))) && Met(quest);
    }

    JsonArray QuestList(int locationId = 0)
    {
        return new JsonArray(Arr("quests").Where(x => Active(x) && (locationId == 0 || x["location_id"] == null || I(x["location_id"]) == locationId)).Select(x => (JsonNode)QuestJson(x)).ToArray());
    }

    JsonObject QuestJson(JsonNode quest)
    {
        int id = I(quest["id"]);
        int[] progress;
        me.questProgress.TryGetValue(id, out progress);
        bool done = me.questsDone.Contains(id);
        JsonArray tasks = quest["tasks"].AsArray();
        JsonObject o = new JsonObject
        {
            ["quest_id"] = id, ["name"] = (string)quest["name"], ["icon_url"] = "quests/" + id + ".png", ["completed"] = done,
            ["avatar_url"] = "quests/" + id + "_avatar.png", ["mobile_avatar_url"] = "quests/" + id + "_avatar_m.png", ["description"] = (string)quest["description"],
            ["quest_requirements"] = new JsonArray(tasks.Select((t, i) => (JsonNode)new JsonObject
            {
                ["requirement"] = new JsonObject { ["type"] = "PLAYERLEVEL", ["needs"] = Math.Max(1, I(quest["level"])), ["met"] = Met(quest) },
                ["needs_deduction"] = false, ["completed"] = done || progress != null && progress[i] >= I(t["count"]), ["description"] = (string)t["description"]
            }).ToArray()),
            ["rewards"] = Amounts(quest["rewards"].AsArray()), ["unlockable"] = quest["unlock_price"] != null && !done
        };
        if (quest["unlock_price"] != null && !done) o["unlock"] = Lock(4000 + id, quest["unlock_price"].AsArray());
        return o;
    }

    void QuestProgress(CatchRec c)
    {
        foreach (JsonNode quest in Arr("quests").Where(Active).ToList())
        {
            JsonArray tasks = quest["tasks"].AsArray();
            int id = I(quest["id"]);
            if (!me.questProgress.ContainsKey(id)) me.questProgress[id] = new int[tasks.Count];
            int[] progress = me.questProgress[id];
            for (int i = 0; i < tasks.Count; i++)
                if ((tasks[i]["fish_type_id"] == null || I(tasks[i]["fish_type_id"]) == c.typeId) && c.weight >= I(tasks[i]["min_weight"]))
                    progress[i] = Math.Min(progress[i] + 1, I(tasks[i]["count"]));
            if (tasks.Select((t, i) => progress[i] >= I(t["count"])).All(x => x)) CompleteQuest(quest, true);
        }
    }

    /// Completes the quest, grants its rewards and announces the quests it opens.
    JsonObject CompleteQuest(JsonNode quest, bool announce)
    {
        List<JsonNode> before = Arr("quests").Where(Active).ToList();
        me.questsDone.Add(I(quest["id"]));
        Grant(quest["rewards"].AsArray());
        JsonObject done = QuestJson(quest);
        if (announce)
            me.events.Add(new JsonObject { ["type"] = "PLAYERQUESTCOMPLETED", ["quest"] = done.DeepClone(), ["quests_for_list"] = QuestList(), ["wallet"] = WalletJson(), ["experience"] = new JsonObject { ["level"] = Level(me.xp), ["xp"] = me.xp } });
        foreach (JsonNode next in Arr("quests").Where(x => Active(x) && !before.Contains(x)))
            me.events.Add(new JsonObject { ["type"] = "PLAYERQUESTNEW", ["quest"] = QuestJson(next), ["quests_for_list"] = QuestList() });
        return done;
    }
}
