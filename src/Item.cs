/*
 * Wraps an item parsed from JSON, with its type resolved by id in LinkObjectsById. Usage, wear and
 * repair are handed to its Condition, and using a gadget also goes through the GameController.
 */
using System;
using System.Collections;
using UnityEngine;

public class Item : TFCGameObjectWithId
{
    public Item()
    {

    }

    public int count { get; private set; }
    [NotInJSON]
    public ItemType item_type { get; private set; }
    public int item_type_id { get; private set; }
    public bool can_equip { get; private set; }
    public Condition condition { get; set; }
    public bool needs_repair { get; private set; }
    public Pricing repair_price { get; private set; }

    public override void LinkObjectsById(IGlobalObjectsProvider globalObjects)
    {
        item_type = globalObjects.GetItemType(item_type_id);
    }

    public Hashtable GetUsage()
    {
        // Starts from the condition's usage table and adds this item's id under "item_id".
        // condition must be set, and FromJson sets it only when the key is present.
        Hashtable usage = condition.GetUsage();
        usage["item_id"] = id;
        return usage;
    }

    /// <summary>
    /// Without a GameController instance, only the condition decides, and a gadget can't be used.
    /// </summary>
    public bool CanUse()
    {
        GameController game = GameController.GetInstance();

        // item_type must already be linked, because its type is read whenever no controller
        // instance exists.
        return (condition.CanUse() && ((game == null) ? item_type.type != ItemType.Type.GADGET
                    : game.CanUseItem(this)));
    }

    public void Use()
    {
        if (this.CanUse())
        {
            condition.Use();

            // A gadget gets here only if CanUse saw a GameController instance, since without one
            // CanUse returns false for gadgets.
            if ((item_type.type == ItemType.Type.GADGET))
            {
                GameController.GetInstance().UseGadget(this);
            }
        }
    }

    public void Wear(float wear)
    {
        condition.Wear(wear);
    }

    public void Repair(float amount)
    {
        condition.Repair(amount);
    }

    public override string ToString()
    {
        return string.Format("[Item: id={0}\nitem_type:\n{1}\nCondition: {2}", id, item_type, condition);
    }

    public override void FromJson(Hashtable data)
    {
        count = (int)data["count"];
        item_type_id = (int)data["item_type_id"];
        can_equip = (bool)data["can_equip"];

        // condition, needs_repair and repair_price are optional and stay null or false when
        // absent. count, item_type_id, can_equip and id are unboxed directly and must be present.
        if (data.ContainsKey("condition"))
        {
            condition = JsonHelper.FromJson<Condition>((Hashtable)data["condition"]);
        }

        if (data.ContainsKey("needs_repair"))
        {
            needs_repair = (bool)data["needs_repair"];
        }

        if (data.ContainsKey("repair_price"))
        {
            repair_price = JsonHelper.FromJson<Pricing>((Hashtable)data["repair_price"]);
        }

        id = (int)data["id"];
    }
}
