/*
 * Turns an error object from JSON into a GameError. FromJson reads the message, then maps the
 * "type" string to an index through a lazily built static table. It switches on that index to set
 * the Type and reads only the extra keys that this error type carries. All other fields stay at
 * their defaults, so a caller has to check type before relying on any of them. An instance can
 * also be built directly from a Type and a message, in which case no extra fields are set.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class GameError : TFCGameObject
{
    /// <summary>
    /// The order here matches the indices in typeMap. FromJson assigns each member by name inside
    /// the switch, so the numeric order only has to agree with that table.
    /// </summary>
    public enum Type
    {
        NOCONNECTION,
        ILLEGALGETPARAMETERS,
        UNMETREQUIREMENTS,
        INVALIDID,
        INVALIDJSON,
        INTERNAL,
        INVALIDAPITOKEN,
        INSUFFICIENTPOSSESSIONS,
        INVALIDSIGNATURE,
        INVALIDCLUBSTATE,
        UNSUPPORTEDCLIENTVERSION,
        PURCHASEIDEXPIRED,
        CLUBNAMETAKEN,
        INVALIDCLUBSTATUSCHANGE,
        CLUBFULL,
        TOKENEXCHANGE,
        RECEIPTVERIFICATIONFAILED,
        RECEIPTSERVEROFFLINE,
        SUCCESSORREQUIRED,
        INSUFFICIENTCURRENCY,
        INVALIDRECEIPT
    }

    /// <summary>
    /// Shared by all instances and built on the first FromJson call that sees a "type" string. It
    /// maps each type name to the case index used in the switch.
    /// </summary>
    private static Dictionary<string, int> typeMap;

    /// <summary>
    /// Leaves every field at its default, so type reads as NOCONNECTION, the first enum member,
    /// until something sets it.
    /// </summary>
    public GameError()
    {

    }

    /// <summary>
    /// Sets only type and message; every type-specific field stays null or zero.
    /// </summary>
    public GameError(Type type, string message)
    {
        this.type = type;
        this.message = message;
    }

    public Type type { get; private set; }
    public string message { get; private set; }
    public string[] parameters { get; private set; }
    public Requirement requirement { get; private set; }
    public string parameter { get; private set; }
    public int value { get; private set; }
    public string api_token { get; private set; }
    public Amount required { get; private set; }
    public string signature { get; private set; }
    public string version { get; private set; }
    public int purchase_id { get; private set; }
    public string club_name { get; private set; }
    public string from_status { get; private set; }
    public string to_status { get; private set; }
    public int max_members { get; private set; }
    public Club club { get; private set; }
    public Player[] members { get; private set; }

    public override void FromJson(Hashtable data)
    {
        // Read before the type check, so the message is kept even when the type is missing or
        // unknown. A missing key yields null.
        message = (string)data["message"];

        string typeString = (string)data["type"];
        // With no "type" key the method returns after reading the message, and type keeps its
        // prior value (NOCONNECTION on a new instance).
        if ((typeString != null))
        {
            int typeIndex;
            if ((GameError.typeMap == null))
            {
                // The capacity of 20 equals the number of entries added below. Each name is added
                // once, because Add throws on a duplicate key.
                Dictionary<string, int> map = new Dictionary<string, int>(20);
                map.Add("NOCONNECTION", 0);
                map.Add("ILLEGALGETPARAMETERS", 1);
                map.Add("UNMETREQUIREMENTS", 2);
                map.Add("INVALIDID", 3);
                map.Add("INVALIDJSON", 4);
                map.Add("INTERNAL", 5);
                map.Add("INVALIDAPITOKEN", 6);
                map.Add("INSUFFICIENTPOSSESSIONS", 7);
                map.Add("INVALIDSIGNATURE", 8);
                map.Add("INVALIDCLUBSTATE", 9);
                map.Add("UNSUPPORTEDCLIENTVERSION", 10);
                map.Add("PURCHASEIDEXPIRED", 11);
                map.Add("CLUBNAMETAKEN", 12);
                map.Add("INVALIDCLUBSTATUSCHANGE", 13);
                map.Add("CLUBFULL", 14);
                map.Add("TOKENEXCHANGE", 15);
                map.Add("RECEIPTVERIFICATIONFAILED", 16);
                map.Add("RECEIPTSERVEROFFLINE", 17);
                map.Add("SUCCESSORREQUIRED", 18);
                map.Add("INVALIDRECEIPT", 19);
                GameError.typeMap = map;
            }

            // A string that is not in the table skips the switch entirely, so type keeps whatever
            // value it already held and no extra field is read.
            if (GameError.typeMap.TryGetValue(typeString, out typeIndex))
            {
                switch (typeIndex)
                {
                    case (0):
                        {
                            type = Type.NOCONNECTION;
                            return;
                        }
                    case (1):
                        {
                            type = Type.ILLEGALGETPARAMETERS;
                            // The "parameters" JSON array is converted element by element into a
                            // string array.
                            parameters = JsonHelper.PrimitiveArrayFromJson<string>((ArrayList)data["parameters"]);
                            return;
                        }
                    case (2):
                        {
                            type = Type.UNMETREQUIREMENTS;
                            requirement = JsonHelper.FromJson<Requirement>((Hashtable)data["requirement"]);
                            return;
                        }
                    case (3):
                        {
                            type = Type.INVALIDID;
                            parameter = (string)data["parameter"];
                            // Unboxed straight from the Hashtable, so the key must hold a boxed
                            // int. A missing key gives null, and unboxing null throws.
                            value = (int)data["value"];
                            return;
                        }
                    case (4):
                        {
                            type = Type.INVALIDJSON;
                            return;
                        }
                    case (5):
                        {
                            type = Type.INTERNAL;
                            return;
                        }
                    case (6):
                        {
                            type = Type.INVALIDAPITOKEN;
                            api_token = (string)data["api_token"];
                            return;
                        }
                    case (7):
                        {
                            type = Type.INSUFFICIENTPOSSESSIONS;
                            required = JsonHelper.FromJson<Amount>((Hashtable)data["required"]);
                            return;
                        }
                    case (8):
                        {
                            type = Type.INVALIDSIGNATURE;
                            signature = (string)data["signature"];
                            return;
                        }
                    case (9):
                        {
                            type = Type.INVALIDCLUBSTATE;
                            club = JsonHelper.FromJson<Club>((Hashtable)data["club"]);
                            return;
                        }
                    case (10):
                        {
                            type = Type.UNSUPPORTEDCLIENTVERSION;
                            version = (string)data["version"];
                            return;
                        }
                    case (11):
                        {
                            type = Type.PURCHASEIDEXPIRED;
                            // Same unboxing rule as value above: purchase_id must be present as an
                            // int.
                            purchase_id = (int)data["purchase_id"];
                            return;
                        }
                    case (12):
                        {
                            type = Type.CLUBNAMETAKEN;
                            club_name = (string)data["club_name"];
                            return;
                        }
                    case (13):
                        {
                            type = Type.INVALIDCLUBSTATUSCHANGE;
                            from_status = (string)data["from_status"];
                            to_status = (string)data["to_status"];
                            // Both statuses are kept as raw strings, not parsed into any enum.
                            return;
                        }
                    case (14):
                        {
                            type = Type.CLUBFULL;
                            // max_members must be present as a boxed int, or the unboxing throws.
                            max_members = (int)data["max_members"];
                            return;
                        }
                    case (15):
                        {
                            type = Type.TOKENEXCHANGE;
                            return;
                        }
                    case (16):
                        {
                            type = Type.RECEIPTVERIFICATIONFAILED;
                            return;
                        }
                    case (17):
                        {
                            type = Type.RECEIPTSERVEROFFLINE;
                            return;
                        }
                    case (18):
                        {
                            type = Type.SUCCESSORREQUIRED;
                            // Each element of the "members" array becomes a Player.
                            members = JsonHelper.ArrayFromJson<Player>((ArrayList)data["members"]);
                            return;
                        }
                    case (19):
                        {
                            // Index 19 breaks out of the switch instead of returning. Every index
                            // from 0 to 18 returns inside the switch and the table holds no index
                            // above 19, so only INVALIDRECEIPT reaches the assignment below.
                            break;
                        }
                }
                type = Type.INVALIDRECEIPT;
                return;
            }
        }
    }
}
