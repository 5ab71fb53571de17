/*
 * Parses a game event from JSON and later resolves its id references. FromJson maps the "type"
 * string to an index through a lazily built static table, sets the matching Type and reads only
 * the keys that event carries. Every other field stays null, zero or false. LinkObjectsById works
 * only on fields that FromJson filled, so it has to run afterwards with an IGlobalObjectsProvider.
 * It links each nested object that is present and turns unlocked_item_type_ids and trophy_type_id
 * into unlocked_item_types and trophy_type. Those two resolved values exist only after that call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameEvent : TFCGameObject
{
    /// <summary>
    /// The order matches the indices in typeMap. FromJson assigns each member by name, so the
    /// numeric order only needs to agree with that table.
    /// </summary>
    public enum Type
    {
        FISHCAUGHT,
        ITEMDESTROYED,
        ITEMREPAIRED,
        ITEMSPAWNED,
        ITEMUNEQUIPPED,
        PLAYERLEVELUP,
        TROPHYRECEIVED,
        CLUBLEVELUP,
        WEEKLYTOURNAMENTRESET,
        PLAYERQUESTCOMPLETED,
        PLAYERQUESTNEW,
        HOURLYTOURNAMENTRESULT,
        HOURLYTOURNAMENTSTART,
        TRIALPAYCOMPLETE,
        KOTS_STATE,
        KOTS_CHALLENGE_STARTED,
        KOTS_CHALLENGE_ENDED,
        KOTS_CHALLENGE_REWARDS
    }

    /// <summary>
    /// Built on the first FromJson call that has a type string, and shared by all instances. It
    /// maps 18 names to the indices 0 to 17.
    /// </summary>
    private static Dictionary<string, int> typeMap;

    public GameEvent()
    {
    }

    /// <summary>
    /// Unlike most fields, type, item and rewards have public setters, so they can change after
    /// parsing.
    /// </summary>
    public Type type { get; set; }
    public Fish fish { get; private set; }
    public Item item { get; set; }
    public Experience experience { get; private set; }
    public Amount[] rewards { get; set; }
    public int[] unlocked_item_type_ids { get; private set; }

    /// <summary>
    /// Filled by LinkObjectsById from unlocked_item_type_ids, never by FromJson.
    /// </summary>
    [NotInJSON]
    public ItemType[] unlocked_item_types { get; private set; }
    public Spot[] unlocked_spots { get; private set; }
    public Location[] unlocked_locations { get; private set; }
    public Wallet wallet { get; private set; }
    public Offer offer { get; private set; }
    public int trophy_type_id { get; private set; }
    public TrophyType trophy_type { get; private set; }
    public FacebookStoryFeed facebook_story_feed { get; private set; }
    public bool can_found_club { get; private set; }
    public PlayerQuest quest { get; private set; }
    public PlayerQuest[] quests_for_list { get; private set; }
    public HourlyTournament tournament { get; private set; }
    public DHMS remaining_time { get; private set; }
    public HourlyTournamentRank hourly_tournament_rank { get; private set; }
    public HourlyTournaments current_tournaments { get; private set; }
    public SpotRanks spotRanks { get; private set; }
    public KOTSChallenge challenge { get; private set; }
    public bool canStartChallenge { get; private set; }
    public Club winning_club { get; private set; }

    /// <summary>
    /// Each event type fills only some fields, so every branch checks its field for null first and
    /// skips whatever FromJson left unset.
    /// </summary>
    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        if ((fish != null))
        {
            fish.LinkObjectsById(globalObjects);
        }

        if ((item != null))
        {
            item.LinkObjectsById(globalObjects);
        }

        if ((rewards != null))
        {
            // As parsed, rewards comes from PLAYERLEVELUP, TROPHYRECEIVED, HOURLYTOURNAMENTRESULT
            // or KOTS_CHALLENGE_REWARDS, and each Amount links its own references.
            foreach (Amount amount in rewards)
            {
                amount.LinkObjectsById(globalObjects);
            }
        }

        // Only KOTS_STATE sets challenge, and only when the "challenge" key exists, so both the
        // challenge and its rewards list are null-checked.
        if(challenge!=null && challenge.rewards != null)
        {
            foreach(Amount am in challenge.rewards)
            {
                am.LinkObjectsById(globalObjects);
            }
        }

        if ((unlocked_item_type_ids != null))
        {
            // The resolved array has the same length and order as the ids. For example, ids [4, 9]
            // give a two-element array holding the types for 4 and 9. Each result is linked at
            // once without a null check, so the provider must return an object for every id.
            unlocked_item_types = new ItemType[unlocked_item_type_ids.Length];
            for (int i = 0; (i < unlocked_item_type_ids.Length); i = (i + 1))
            {
                ItemType itemType = (unlocked_item_types[i] = globalObjects.GetUnlockedItemType(unlocked_item_type_ids[i]));
                itemType.LinkObjectsById(globalObjects);
            }
        }

        if ((unlocked_spots != null))
        {
            foreach (Spot spot in unlocked_spots)
            {
                spot.LinkObjectsById(globalObjects);
            }
        }

        if ((unlocked_locations != null))
        {
            foreach (Location location in unlocked_locations)
            {
                location.LinkObjectsById(globalObjects);
            }
        }

        // Zero, the default, means no trophy. Only TROPHYRECEIVED reads trophy_type_id, and only a
        // positive id is looked up.
        if ((trophy_type_id > 0))
        {
            // Only the trophy type is looked up here; it is not linked any further.
            trophy_type = globalObjects.GetTrophyType(trophy_type_id);
        }

        if ((quest != null))
        {
            quest.LinkObjectsById(globalObjects);
        }

        if ((quests_for_list != null))
        {
            // Each quest in the list links its own references, in addition to the single quest
            // above.
            for (int i = 0; (i < quests_for_list.Length); i = (i + 1))
            {
                quests_for_list[i].LinkObjectsById(globalObjects);
            }
        }

        if ((hourly_tournament_rank != null))
        {
            hourly_tournament_rank.LinkObjectsById(globalObjects);
        }

        if ((tournament != null))
        {
            tournament.LinkObjectsById(globalObjects);
        }

        if ((current_tournaments != null))
        {
            current_tournaments.LinkObjectsById(globalObjects);
        }

    }

    public override void FromJson(Hashtable data)
    {
        // Without a "type" key nothing is read, and on a new instance type stays at its default,
        // FISHCAUGHT.
        string typeString = (string)data["type"];
        if ((typeString != null))
        {
            int typeIndex;
            if ((GameEvent.typeMap == null))
            {
                Dictionary<string, int> map = new Dictionary<string, int>(18);
                map.Add("FISHCAUGHT", 0);
                map.Add("ITEMDESTROYED", 1);
                map.Add("ITEMREPAIRED", 2);
                map.Add("ITEMSPAWNED", 3);
                map.Add("ITEMUNEQUIPPED", 4);
                map.Add("PLAYERLEVELUP", 5);
                map.Add("TROPHYRECEIVED", 6);
                map.Add("CLUBLEVELUP", 7);
                map.Add("WEEKLYTOURNAMENTRESET", 8);
                map.Add("PLAYERQUESTCOMPLETED", 9);
                map.Add("PLAYERQUESTNEW", 10);
                map.Add("HOURLYTOURNAMENTRESULT", 11);
                map.Add("HOURLYTOURNAMENTSTART", 12);
                map.Add("TRIALPAYCOMPLETE", 13);
                map.Add("KOTS_STATE", 14);
                map.Add("KOTS_CHALLENGE_STARTED", 15);
                map.Add("KOTS_CHALLENGE_ENDED", 16);
                map.Add("KOTS_CHALLENGE_REWARDS", 17);
                GameEvent.typeMap = map;
            }

            // An unknown type string matches no entry, so the method returns without setting type
            // or any payload field.
            if (GameEvent.typeMap.TryGetValue(typeString, out typeIndex))
            {
                switch (typeIndex)
                {
                    case (0):
                        {
                            type = Type.FISHCAUGHT;
                            fish = JsonHelper.FromJson<Fish>((Hashtable)data["fish"]);
                            return;
                        }
                    case (1):
                        {
                            type = Type.ITEMDESTROYED;
                            item = JsonHelper.FromJson<Item>((Hashtable)data["item"]);
                            // The offer is optional. When the key is present, the offer is built
                            // through the StaticObjectsProvider singleton rather than through
                            // JsonHelper.
                            if (data.ContainsKey("offer"))
                            {
                                offer = StaticObjectsProvider.GetInstance().MakeOfferWith((Hashtable)data["offer"]);
                            }

                            return;
                        }
                    case (2):
                        {
                            type = Type.ITEMREPAIRED;
                            item = JsonHelper.FromJson<Item>((Hashtable)data["item"]);
                            return;
                        }
                    case (3):
                        {
                            type = Type.ITEMSPAWNED;
                            item = JsonHelper.FromJson<Item>((Hashtable)data["item"]);
                            return;
                        }
                    case (4):
                        {
                            // This event carries no payload, so item stays null.
                            type = Type.ITEMUNEQUIPPED;
                            return;
                        }
                    case (5):
                        {
                            type = Type.PLAYERLEVELUP;
                            experience = JsonHelper.FromJson<Experience>((Hashtable)data["experience"]);
                            rewards = JsonHelper.ArrayFromJson<Amount>((ArrayList)data["rewards"]);
                            // Only the ids are parsed here; LinkObjectsById turns them into
                            // unlocked_item_types.
                            unlocked_item_type_ids = JsonHelper.PrimitiveArrayFromJson<int>((ArrayList)data["unlocked_item_type_ids"]);
                            unlocked_spots = JsonHelper.ArrayFromJson<Spot>((ArrayList)data["unlocked_spots"]);
                            unlocked_locations = JsonHelper.ArrayFromJson<Location>((ArrayList)data["unlocked_locations"]);
                            // Unboxed directly, so a level-up event must include can_found_club as
                            // a bool, or the cast throws.
                            can_found_club = (bool)data["can_found_club"];
                            facebook_story_feed = JsonHelper.FromJson<FacebookStoryFeed>((Hashtable)data["facebook_story_feed"]);
                            wallet = JsonHelper.FromJson<Wallet>((Hashtable)data["wallet"]);
                            return;
                        }
                    case (6):
                        {
                            type = Type.TROPHYRECEIVED;
                            // Only the id is stored, and it must be a boxed int. trophy_type is
                            // resolved later in LinkObjectsById.
                            trophy_type_id = (int)data["trophy_type_id"];
                            rewards = JsonHelper.ArrayFromJson<Amount>((ArrayList)data["rewards"]);
                            return;
                        }
                    case (7):
                        {
                            type = Type.CLUBLEVELUP;
                            experience = JsonHelper.FromJson<Experience>((Hashtable)data["experience"]);
                            facebook_story_feed = JsonHelper.FromJson<FacebookStoryFeed>((Hashtable)data["facebook_story_feed"]);
                            wallet = JsonHelper.FromJson<Wallet>((Hashtable)data["wallet"]);
                            return;
                        }
                    case (8):
                        {
                            type = Type.WEEKLYTOURNAMENTRESET;
                            return;
                        }
                    case (9):
                        {
                            type = Type.PLAYERQUESTCOMPLETED;
                            quest = JsonHelper.FromJson<PlayerQuest>((Hashtable)data["quest"]);
                            // Besides the completed quest, this event carries the full quest list
                            // along with the new wallet and experience.
                            quests_for_list = JsonHelper.ArrayFromJson<PlayerQuest>((ArrayList)data["quests_for_list"]);
                            wallet = JsonHelper.FromJson<Wallet>((Hashtable)data["wallet"]);
                            experience = JsonHelper.FromJson<Experience>((Hashtable)data["experience"]);
                            return;
                        }
                    case (10):
                        {
                            type = Type.PLAYERQUESTNEW;
                            quest = JsonHelper.FromJson<PlayerQuest>((Hashtable)data["quest"]);
                            quests_for_list = JsonHelper.ArrayFromJson<PlayerQuest>((ArrayList)data["quests_for_list"]);
                            return;
                        }
                    case (11):
                        {
                            type = Type.HOURLYTOURNAMENTRESULT;
                            hourly_tournament_rank = JsonHelper.FromJson<HourlyTournamentRank>((Hashtable)data["hourly_tournament_rank"]);
                            // current_tournaments and hourly_tournament_rank are both linked later
                            // by LinkObjectsById.
                            current_tournaments = JsonHelper.FromJson<HourlyTournaments>((Hashtable)data["current_tournaments"]);
                            rewards = JsonHelper.ArrayFromJson<Amount>((ArrayList)data["rewards"]);
                            wallet = JsonHelper.FromJson<Wallet>((Hashtable)data["wallet"]);
                            return;
                        }
                    case (12):
                        {
                            type = Type.HOURLYTOURNAMENTSTART;
                            tournament = JsonHelper.FromJson<HourlyTournament>((Hashtable)data["tournament"]);
                            // remaining_time is parsed but never linked, because it is not touched
                            // in LinkObjectsById.
                            remaining_time = JsonHelper.FromJson<DHMS>((Hashtable)data["remaining_time"]);
                            return;
                        }
                    case (13):
                        {
                            type = Type.TRIALPAYCOMPLETE;
                            return;
                        }
                    case (14):
                        {
                            type = Type.KOTS_STATE;
                            spotRanks = JsonHelper.FromJson<SpotRanks>((Hashtable)data["spotRanks"]);
                            // challenge is optional, but canStartChallenge below is unboxed
                            // directly and must be present.
                            if (data.ContainsKey("challenge")) {
                                challenge = JsonHelper.FromJson<KOTSChallenge>((Hashtable)data["challenge"]);
                            }

                            canStartChallenge = (bool)data["canStartChallenge"];

                            return;
                        }
                    case (15):
                        {
                            type = Type.KOTS_CHALLENGE_STARTED;
                            spotRanks = JsonHelper.FromJson<SpotRanks>((Hashtable)data["spotRanks"]);
                            return;
                        }
                    case (16):
                        {
                            type = Type.KOTS_CHALLENGE_ENDED;
                            spotRanks = JsonHelper.FromJson<SpotRanks>((Hashtable)data["spotRanks"]);
                            // winning_club is parsed here but is not linked in LinkObjectsById.
                            winning_club = JsonHelper.FromJson<Club>((Hashtable)data["winning_club"]);
                            return;
                        }
                    case (17):
                        {
                            // Index 17 breaks instead of returning. Every other index returns
                            // inside the switch, so only KOTS_CHALLENGE_REWARDS reaches the code
                            // after it.
                            break;
                        }
                }
                type = Type.KOTS_CHALLENGE_REWARDS;
                spotRanks = JsonHelper.FromJson<SpotRanks>((Hashtable)data["spotRanks"]);
                // These rewards are linked in LinkObjectsById in the same way as the other rewards
                // lists.
                rewards = JsonHelper.ArrayFromJson<Amount>((ArrayList)data["rewards"]);
                return;
            }
        }

    }
}
