/*
 * Checks how the JSON decoder types its values and how the models built from the decoded
 * hashtables behave. Json swaps single quotes for double so the test text can be written inline,
 * then casts the top-level value to Hashtable. Models are filled through JsonHelper.FromJson or
 * through their own FromJson methods.
 */
using System;
using System.Collections;
using Xunit;

/// The JSON layer and the models as the server client uses them: text -> JSON.JsonDecode -> JsonHelper.
public class ModelTests
{
    static Hashtable Json(string text) { return (Hashtable)JSON.JsonDecode(text.Replace('\'', '"')); }

    [Fact]
    public void DecodesNumbersAndContainersAsTheModelsCastThem()
    {
        Hashtable h = Json("{'i': 7, 'big': 5000000000, 'f': 1.5, 'a': [1, 'x', null, true], 'o': {'k': -2}}");
        Assert.IsType<int>(h["i"]);
        // 5000000000 is too big for an int, so it decodes as long, while 7 stays an int.
        Assert.IsType<long>(h["big"]);
        Assert.IsType<double>(h["f"]);
        ArrayList a = Assert.IsType<ArrayList>(h["a"]);
        Assert.Equal(new object[] { 1, "x", null, true }, a.ToArray());
        Assert.Equal(-2, ((Hashtable)h["o"])["k"]);
        // Encoding and decoding again keeps the long value.
        Assert.Equal(h["big"], Json(JSON.JsonEncode(h))["big"]);
    }

    [Fact]
    public void ItemReadsOptionalKeysAndThrowsOnAMissingRequiredOne()
    {
        Item item = JsonHelper.FromJson<Item>(Json("{'id': 3, 'count': 2, 'item_type_id': 9, 'can_equip': true, 'condition': {'type': 'USES', 'uses': 5, 'uses_left': 1}}"));
        Assert.Equal(3, item.id);
        // needs_repair is absent from the text and reads as false.
        Assert.False(item.needs_repair);
        // With one use left, the item can still be used.
        Assert.True(item.condition.CanUse());
        // Reading throws when the required id is missing.
        Assert.ThrowsAny<Exception>(() => JsonHelper.FromJson<Item>(Json("{'count': 2, 'item_type_id': 9, 'can_equip': true}")));
    }

    [Fact]
    public void ItemTypeTakesDataBeforeTemplateAndTextsFromTheTemplate()
    {
        var rod = new ItemType();
        rod.FromJsonWithTemplate(Json("{'id': 4, 'max_cast_distance': 60}"),
            Json("{'id': 1, 'name': 'Rod', 'type': 'ROD', 'max_cast_distance': 40, 'max_fish_weight': 3000}"));
        Assert.Equal(4, rod.id);
        Assert.Equal("Rod", rod.name);
        Assert.Equal(ItemType.Type.ROD, rod.type);
        // The data's 60 overrides the template's 40; values missing from the data, such as 3000,
        // come from the template.
        Assert.Equal(60, rod.max_cast_distance);
        Assert.Equal(3000, rod.max_fish_weight);
    }

    [Fact]
    public void WalletCoversEveryCurrencyPriceButNotRealMoney()
    {
        Wallet w = JsonHelper.FromJson<Wallet>(Json("{'soft_currency': 100, 'hard_currency': 5}"));
        Pricing Price(string type, int q) { return JsonHelper.FromJson<Pricing>(Json("{'prices': [{'type': '" + type + "', 'quantity': " + q + "}], 'time_limited': false, 'quantity_limited': false, 'can_afford': true}")); }
        Assert.True(w.CanAfford(Price("SOFTCURRENCY", 100)));
        Assert.False(w.CanAfford(Price("SOFTCURRENCY", 101)));
        Assert.False(w.CanAfford(Price("HARDCURRENCY", 6)));
        // A MONEY price counts as affordable whatever the wallet holds.
        Assert.True(w.CanAfford(Price("MONEY", 999)));
    }

    [Fact]
    public void ConditionWearsUsesAndRepairs()
    {
        Condition line = JsonHelper.FromJson<Condition>(Json("{'type': 'DURABILITY', 'durability_left': 0.1}"));
        // After wearing 0.06 off 0.1, the line can no longer be used.
        line.Wear(0.06f);
        Assert.False(line.CanUse());
        line.Repair(2f);
        // A repair of 2 leaves durability at 1, not above it.
        Assert.Equal(1f, line.durability_left);
        Condition kit = JsonHelper.FromJson<Condition>(Json("{'type': 'USES', 'uses': 2, 'uses_left': 1}"));
        kit.Use();
        Assert.False(kit.CanUse());
        // Using the last of one remaining use leaves uses_left at 0 in the usage map.
        Assert.Equal(0, kit.GetUsage()["uses_left"]);
    }
}
