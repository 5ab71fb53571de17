/*
 * Describes a reward or price amount of one of six kinds, read from JSON and later linked to
 * shared item and fish type objects. FromJson picks the kind from the "type" string, reads only
 * the fields that kind uses, and reads the quantity for every kind. LinkObjectsById must run after
 * FromJson, because it looks up item_type and fish_type from the ids that FromJson stored.
 */
using System;
using System.Collections;
using TheFishingClub.Analytics;

public class Amount : TFCGameObject {

    // Enumerators

    public enum Type
    {
        SOFTCURRENCY,
        HARDCURRENCY,
        MONEY,
        ITEM,
        FISH,
        EXPERIENCE
    }

    // Properties

    public Amount.Type type { get; set; }

    public int quantity { get; set; }

    public string currency { get; private set; }

    public string localized { get; set; }

    // Object fields

    public int item_type_id { get; private set; }

    /// <summary>
    /// Not read from JSON; LinkObjectsById fills it from item_type_id, and fish_type below is
    /// filled the same way from fish_type_id.
    /// </summary>
    [NotInJSON]
    public ItemType item_type { get; private set; }

    public int fish_type_id { get; private set; }

    [NotInJSON]
    public FishType fish_type { get; private set; }

    public int rarity { get; private set; }

    // Constructors

    public Amount() { }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        fish_type = globalObjects.GetFishType(fish_type_id);
        item_type = globalObjects.GetItemType(item_type_id);
    }

    public override void FromJson(Hashtable data)
    {
        string type = (string)data["type"];
        // A missing or unrecognized type reads no type-specific fields and leaves this.type at its
        // default value, SOFTCURRENCY.
        if (type != null)
        {
            switch (type)
            {
                case "SOFTCURRENCY":
                    this.type = Type.SOFTCURRENCY;
                    break;
                case "HARDCURRENCY":
                    this.type = Type.HARDCURRENCY;
                    break;
                case "MONEY":
                    this.type = Type.MONEY;
                    currency = (string)data["currency"];
                    localized = (string)data["localized"];
                    break;
                case "ITEM":
                    this.type = Type.ITEM;
                    item_type_id = (int)data["item_type_id"];
                    break;
                case "FISH":
                    this.type = Type.FISH;
                    fish_type_id = (int)data["fish_type_id"];
                    rarity = (int)data["rarity"];
                    break;
                case "EXPERIENCE":
                    this.type = Type.EXPERIENCE;
                    break;
            }
        }

        // Read for every kind. If the key is missing, the unboxing cast throws.
        quantity = (int)data["quantity"];
    }
}
