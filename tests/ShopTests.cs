/*
 * Drives the running game through its shop, gear box, out-of-money window and in-game menu. It
 * clicks scene paths through TestGame.Do and lets real time pass with Program.Wait. It then checks
 * the wallet, inventory and equipped items held by the FishingClubInterface singleton, along with
 * the labels on the item cards. The card helpers always read the modal window that is currently on
 * top, so they only work while such a window is open. A shop or gear box page must first be
 * reached with OpenOn, which clicks a menu button and then a category. Every test starts with
 * TestGame.Start, and most end by requiring Scene.Errors to be empty.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

/// The shop, the gear box, the out-of-money window and the in-game menu.
public class ShopTests
{
    /// <summary>
    /// Fetched anew on every use rather than cached, so each assertion sees whatever instance
    /// GetInstance returns at that moment.
    /// </summary>
    static FishingClubInterface Fc { get { return FishingClubInterface.GetInstance(); } }
    static string Open() { return TestGame.Open(); }
    /// <summary>
    /// The game must answer with a reply starting "clicked", so a path that matches nothing fails
    /// right here instead of in a later assertion. The wait that follows (2 seconds by default)
    /// gives the window time to react before the next check.
    /// </summary>
    static void Click(string path, float wait = 2) { Assert.StartsWith("clicked", TestGame.Do("click", path)); Program.Wait(wait); }
    /// <summary>
    /// Reads the text of the UILabel on the object at the path, so the path must lead to an object
    /// that carries one.
    /// </summary>
    static string Label(string path) { return Program.Find(path).GetComponent<UILabel>().text; }

    /// The cards of the top window, by the name they show.
    static ItemCard[] Cards()
    {
        // Looks only under scrollView/contentGrid of the current modal view, so a shop or gear box
        // window has to be on top.
        Transform grid = UIController.GetInstance().GetCurrentModalView().transform.Find("scrollView/contentGrid");
        // Inactive cards are filtered out, so hidden cards neither appear in Names nor match in
        // Card.
        return grid.GetComponentsInChildren<ItemCard>().Where(c => c.gameObject.activeSelf).ToArray();
    }
    /// <summary>
    /// Single throws when no visible card or more than one shows the name, so every lookup also
    /// asserts that the name is unique on the page.
    /// </summary>
    static ItemCard Card(string name) { return Cards().Single(c => c._name.text == name); }
    static string[] Names() { return Cards().Select(c => c._name.text).ToArray(); }
    /// <summary>
    /// Clicks the card's action button by its scene path and waits 1 second by default, which is
    /// shorter than Click's own default.
    /// </summary>
    static void ClickCard(string name, float wait = 1) { Click(Program.PathOf(Card(name).btnAction.transform), wait); }

    /// Opens the shop or gear box from the in-game menu on a category.
    static void OpenOn(string menuButton, string category)
    {
        Click("UIController(Clone)/IngameMenu/" + menuButton);
        Click("SHOP_INVENTORY(Clone)/categorySelection/" + category);
    }

    /// <summary>
    /// Single requires exactly one equipped item of the given type, so this also checks that no
    /// slot holds two items.
    /// </summary>
    static Item Equipped(ItemType.Type type) { return Fc.equipped_items.Single(i => i.item_type.type == type); }

    [Fact]
    public void TheShopSellsAfterTheConfirmAndBuyAndEquipWearsThePurchase()
    {
        TestGame.Start();
        OpenOn("btnShop", "Hooks");
        Assert.Equal(new[] { "Small Hook", "Pike Hook" }, Names());
        // With a starting wallet of 500, this 40 price is what takes the wallet to 460 after the
        // purchase below.
        Assert.Equal("40", Card("Small Hook").control.price.label.text);
        Assert.Equal("30 pcsAbbr", Card("Small Hook").pieces.text.text);
        int oldHook = Equipped(ItemType.Type.HOOK).id;

        // The first click opens a confirmation that is declined, which proves nothing is charged
        // before the player confirms.
        ClickCard("Small Hook");
        Assert.Equal("MESSAGEBOX(Clone)", Open());
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_2");    // no
        Assert.Equal(500, Fc.player.wallet.soft_currency);
        ClickCard("Small Hook");
        // Button_1 is the yes-and-equip choice, offered because this item is not locked; compare
        // the locked line in the third test, where the same button reads plain yes.
        Assert.Equal("yesAndEquip_UC", Label("MESSAGEBOX(Clone)/buttonGrid/Button_1/label"));
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_1");
        Assert.Equal(460, Fc.player.wallet.soft_currency);
        // After a single purchase the inventory holds two items of type id 3, and the equipped
        // hook's id differs from the one recorded before buying.
        Assert.Equal(2, Fc.inventory.Count(i => i.item_type_id == 3));
        Assert.NotEqual(oldHook, Equipped(ItemType.Type.HOOK).id);
        // a cash pack for gold, whose position is no item
        Click("SHOP_INVENTORY(Clone)/btnBack");
        // A cash pack is bought from the Cash page and confirmed with Button_0: the wallet goes
        // from 460 to 1460.
        Click("SHOP_INVENTORY(Clone)/categorySelection/Cash");
        ClickCard("Cash Bag");
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_0");    // yes
        Assert.Equal(1460, Fc.player.wallet.soft_currency);
        Click("SHOP_INVENTORY(Clone)/btnClose");
        // Open answers null when no modal window is left, and the game returns to its Targeting
        // state.
        Assert.Null(Open());
        Assert.Equal(GameController.State.Targeting, GameController.GetInstance().state);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void EachPageShowsItsOwnOffersAndLocksThoseAboveThePlayersLevel()
    {
        TestGame.Start();
        OpenOn("btnShop", "Rods");
        // the owned Reed Rod is not offered again; the Carbon Rod needs level 3
        Assert.Equal(new[] { "Carbon Rod" }, Names());
        // The player lock badge shows the required level, while the club badge stays hidden.
        Assert.Equal("3", Card("Carbon Rod").lockBadgePlayer.label.text);
        Assert.False(Card("Carbon Rod").lockBadgeClub.gameObject.activeSelf);
        // For item type 5, CheckForLock answers {3, 1}, whose first entry matches the level 3
        // shown on the Carbon Rod badge. For item type 1 it answers {1, 1}.
        Assert.Equal(new[] { 3, 1 }, ItemCard.CheckForLock(((IGlobalObjectsProvider)Fc).GetItemType(5)));
        Assert.Equal(new[] { 1, 1 }, ItemCard.CheckForLock(((IGlobalObjectsProvider)Fc).GetItemType(1)));

        Click("SHOP_INVENTORY(Clone)/btnBack");
        Click("SHOP_INVENTORY(Clone)/categorySelection/Gadgets");
        // single gadgets only: the boat ticket is sold at the river, the promos are elsewhere
        Assert.Equal(new[] { "Reel Booster", "Line Repair Kit", "Rod Repair Kit", "XP Booster", "Cash Booster", "Fish Radar", "Plumb", "Floater" }, Names());
        // A timed gadget shows a duration in its pieces label in place of a count.
        Assert.Equal("00:10abbrHour", Card("Fish Radar").pieces.text.text);
        Click("SHOP_INVENTORY(Clone)/btnBack");
        Click("SHOP_INVENTORY(Clone)/categorySelection/Sets");
        Assert.Equal(new[] { "Pike Set", "Worm Box" }, Names());
        // A set hides its pieces label and carries stickers: best value, flash sale, and a limited
        // count shown as "10 of 10 left".
        Assert.False(Card("Worm Box").pieces.gameObject.activeSelf);
        Assert.True(Card("Pike Set").stickerBestValue.activeSelf);
        Assert.True(Card("Worm Box").stickerFlashsale.activeSelf);
        Assert.Equal("10 of 10 left", Card("Worm Box").stickerLimited.text.text);
        Click("SHOP_INVENTORY(Clone)/btnBack");
        Click("SHOP_INVENTORY(Clone)/categorySelection/Goldfish");
        // Goldfish packs show a real-money price on control.realPrice rather than on
        // control.price.
        Assert.Equal("$1.99", Card("Goldfish Bowl").control.realPrice.label.text);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void ALockedItemIsBoughtUnlockedInTheGearBoxAndEquippedOnClose()
    {
        TestGame.Start();
        OpenOn("btnShop", "Lines");
        // The Braided Line needs level 4 here, so the purchase goes through as a locked buy.
        Assert.Equal("4", Card("Braided Line").lockBadgePlayer.label.text);
        ClickCard("Braided Line");
        // the locked buy offers no equip: no, yes
        Assert.Equal("yes_UC", Label("MESSAGEBOX(Clone)/buttonGrid/Button_1/label"));
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_1");
        // The wallet falls from 500 to 150 with no equip offered, and afterwards the Lines page of
        // the shop lists nothing.
        Assert.Equal(150, Fc.player.wallet.soft_currency);
        Assert.Empty(Names());
        Click("SHOP_INVENTORY(Clone)/btnClose");

        // The same window opens as the gear box, named by its header, and the bought line waits
        // there behind an unlock button.
        OpenOn("btnGearBox", "Lines");
        Assert.Equal("gearBox_UC", Label("SHOP_INVENTORY(Clone)/header"));
        Assert.Equal("unlock_UC", Card("Braided Line").btnAction.caption);
        Assert.False(Card("Mono Line").btnAction.gameObject.activeSelf);   // equipped: the badge shows
        ClickCard("Braided Line");
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_1");
        // Unlocking is paid in hard currency and leaves 5, after which the card's action turns
        // into equip.
        Assert.Equal(5, Fc.player.wallet.hard_currency);
        Assert.Equal("equip_UC", Card("Braided Line").btnAction.caption);
        ClickCard("Braided Line");
        // Equipping in the gear box only flips the card's caption. The server-side equipped line
        // stays Mono Line until the window closes.
        Assert.Equal("unequip_UC", Card("Braided Line").btnAction.caption);
        Assert.Equal("Mono Line", Equipped(ItemType.Type.LINE).item_type.name);  // sent only on close
        // The longer 4-second wait gives time for the equipment sent on close to come back. After
        // it, both FishingClubInterface and GameController's currentLine show the new line.
        Click("SHOP_INVENTORY(Clone)/btnClose", 4);
        Assert.Null(Open());
        Assert.Equal("Braided Line", Equipped(ItemType.Type.LINE).item_type.name);
        Assert.Equal("Braided Line", GameController.GetInstance().currentLine.item_type.name);
        Assert.Equal(GameController.State.Targeting, GameController.GetInstance().state);
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void AGadgetIsEquippedAndUnequippedInTheGearBox()
    {
        TestGame.Start();
        // A gadget toggles between equip and unequip on its card. Like the line in the previous
        // test, the change reaches equipped_items only after the window closes.
        OpenOn("btnGearBox", "Gadgets");
        Assert.Equal("equip_UC", Card("Line Repair Kit").btnAction.caption);
        ClickCard("Line Repair Kit");
        Assert.Equal("unequip_UC", Card("Line Repair Kit").btnAction.caption);
        Click("SHOP_INVENTORY(Clone)/btnClose", 4);
        Assert.Contains(Fc.equipped_items, i => i.item_type_id == 11);

        OpenOn("btnGearBox", "Gadgets");
        ClickCard("Line Repair Kit");
        Assert.Equal("equip_UC", Card("Line Repair Kit").btnAction.caption);
        Click("SHOP_INVENTORY(Clone)/btnClose", 4);
        Assert.DoesNotContain(Fc.equipped_items, i => i.item_type_id == 11);
        // Once the gadget is removed, four equipped items remain.
        Assert.Equal(4, Fc.equipped_items.Length);
        Assert.Empty(Scene.Errors);
    }

    /// Wears the equipped rod and line as the fishing does and reports it to the server.
    static void Wear(float rod, float line)
    {
        // Wear is applied locally to the current rod and line first, and then the pair is reported
        // through InventoryUseItems for the current spot.
        GameController gc = GameController.GetInstance();
        gc.currentRod.Wear(rod);
        gc.currentLine.Wear(line);
        bool done = false;
        // The callback only sets done. The 0.5-second wait must be long enough for the reply to
        // arrive, or the assertion that follows fails.
        Fc.InventoryUseItems(ConfigController.GetInstance().CurrentSpot, new ArrayList { gc.currentRod, gc.currentLine }, items => done = true);
        Program.Wait(0.5f);
        Assert.True(done);
    }

    [Fact]
    public void WornGearIsRepairedOneByOneOrAllAtOnce()
    {
        TestGame.Start();
        // Both the rod and the line are worn to half before the gear box opens, so both have
        // something to repair.
        Wear(0.5f, 0.5f);
        OpenOn("btnGearBox", "Rods");
        ItemCard rod = Card("Reed Rod");
        Assert.True(rod.btnRepair.gameObject.activeSelf);
        // At half wear the rod's repair price is 50, and the repair panel's total shows the same
        // 50 while only the Rods page is open.
        Assert.Equal(50, rod.GetRepairPrice());
        Assert.Equal("50", Label("SHOP_INVENTORY(Clone)/repairPanel/lblPrice"));
        Click(Program.PathOf(rod.btnRepair.transform));
        // A single repair costs 50, taking the wallet from 500 to 450. The rod's durability goes
        // back to 1 (100%) and its repair button disappears.
        Assert.Equal(450, Fc.player.wallet.soft_currency);
        Assert.False(rod.btnRepair.gameObject.activeSelf);
        Assert.Equal("100%", rod.control.durability.progress.text);
        Assert.Equal(1f, Fc.inventory.Single(i => i.item_type_id == 1).condition.durability_left);
        // The panel total becomes 0 and repair-all is disabled, even though the line is still
        // worn. The total therefore covers only the page being shown.
        Assert.Equal("0", Label("SHOP_INVENTORY(Clone)/repairPanel/lblPrice"));
        Assert.False(Program.Find("SHOP_INVENTORY(Clone)/repairPanel/btnRepairAll").GetComponent<UIButton>().isEnabled);
        Click("SHOP_INVENTORY(Clone)/btnClose", 4);

        OpenOn("btnGearBox", "Lines");
        // On the Lines page the worn line makes the total 30. Repair-all pays it, taking the
        // wallet from 450 to 420.
        Assert.Equal("30", Label("SHOP_INVENTORY(Clone)/repairPanel/lblPrice"));
        Click("SHOP_INVENTORY(Clone)/repairPanel/btnRepairAll");
        Assert.Equal(420, Fc.player.wallet.soft_currency);
        Assert.False(Card("Mono Line").btnRepair.gameObject.activeSelf);
        Assert.Equal("0", Label("SHOP_INVENTORY(Clone)/repairPanel/lblPrice"));
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void TooLittleMoneyOpensOutOfMoneyWithTheThreeFittingOffersAndTheWayToTheirTab()
    {
        TestGame.Start();
        OpenOn("btnShop", "Rods");
        // The price is above the cash on hand, so the out-of-money window opens instead of a
        // confirmation. Its header names soft currency and it lists three cash offers.
        ClickCard("Carbon Rod");   // 900 cash, 500 owned
        Assert.Equal("OUT_OF_MONEY(Clone)", Open());
        Assert.Equal("noMoneyHeaderSoft", Label("OUT_OF_MONEY(Clone)/lblHeader"));
        Assert.Equal(new[] { "1,000", "5,500", "12,000" }, new[] { 0, 1, 2 }.Select(i => Label("OUT_OF_MONEY(Clone)/offer" + i + "/lblAmount")));
        Assert.Equal("10", Label("OUT_OF_MONEY(Clone)/offer0/price/label"));
        Click("OUT_OF_MONEY(Clone)/btnClose");
        // Closing the out-of-money window returns to the shop, which is still open underneath.
        Assert.Equal("SHOP_INVENTORY(Clone)", Open());

        Click("SHOP_INVENTORY(Clone)/btnBack");
        Click("SHOP_INVENTORY(Clone)/categorySelection/Gadgets");
        // Gold starts at 20. The first booster costs 10 (20 to 10) and the second costs 10 (10 to
        // 0). A third gadget costing 6 then opens the gold version of the out-of-money window.
        ClickCard("Cash Booster");   // 10 gold of 20: confirmed
        Assert.Equal("MESSAGEBOX(Clone)", Open());
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Assert.Equal(10, Fc.player.wallet.hard_currency);
        ClickCard("XP Booster");     // 10 gold of 10: confirmed
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_0");
        ClickCard("Reel Booster");   // 6 gold of 0: the gold offers
        Assert.Equal("noMoneyHeaderHard", Label("OUT_OF_MONEY(Clone)/lblHeader"));
        Assert.Equal(new[] { "50", "275", "600" }, new[] { 0, 1, 2 }.Select(i => Label("OUT_OF_MONEY(Clone)/offer" + i + "/lblAmount")));
        Assert.Equal("$1.99", Label("OUT_OF_MONEY(Clone)/offer0/price/label"));
        // a real-money pack goes to the store, which answers unpaid
        Click("OUT_OF_MONEY(Clone)/offer0", 1);
        // The store answers a real-money offer with a purchase error, so the hard currency stays
        // at 0.
        Assert.Equal("productPurchaseError", Label("MESSAGEBOX(Clone)/text"));
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Assert.Equal(0, Fc.player.wallet.hard_currency);

        // The window's shop button leads straight to the Goldfish category, whose three packs lead
        // to the same purchase error.
        Click("OUT_OF_MONEY(Clone)/btnShop");
        Assert.Equal("SHOP_INVENTORY(Clone)", Open());
        Assert.Equal("goldfishes_UC", Label("SHOP_INVENTORY(Clone)/lblCategory/text"));
        Assert.Equal(new[] { "Goldfish Bowl", "Goldfish Pond", "Goldfish Lake" }, Names());
        ClickCard("Goldfish Pond");
        Assert.Equal("productPurchaseError", Label("MESSAGEBOX(Clone)/text"));
        Assert.Empty(Scene.Errors);
    }

    [Fact]
    public void WhenTheStoreCannotPayTheCurrencyPagesGiveThePaymentsLockedMessage()
    {
        TestGame.Start();
        // With the store's object destroyed, Store.GetInstance answers an instance whose
        // CanMakePayments is false.
        Object.DestroyImmediate(Store.GetInstance().gameObject);    // a store that never set up
        Assert.False(Store.GetInstance().CanMakePayments());
        // With payments unavailable, asking for the out-of-money window shows the paymentsLocked
        // message box instead.
        UIController.GetInstance().ShowModal("OUT_OF_MONEY", new int[] { 0, 6 });
        Program.Wait(1);
        Assert.Equal("paymentsLocked", Label("MESSAGEBOX(Clone)/text"));
        Click("MESSAGEBOX(Clone)/buttonGrid/Button_0");
        Assert.Null(Open());

        OpenOn("btnShop", "Rods");
        // The add-goldfish button and the goldfish cards' action buttons are disabled, although
        // the packs are still listed.
        Assert.False(Program.Find("SHOP_INVENTORY(Clone)/btnAddGoldfishes").GetComponent<UIButton>().isEnabled);
        Click("SHOP_INVENTORY(Clone)/btnBack");
        Click("SHOP_INVENTORY(Clone)/categorySelection/Goldfish");
        Assert.Equal(new[] { "Goldfish Bowl", "Goldfish Pond", "Goldfish Lake" }, Names());
        Assert.False(Card("Goldfish Bowl").btnAction.IsEnabled());
        Click("SHOP_INVENTORY(Clone)/btnClose");
        // Asked to open the shop with these arguments while payments are unavailable, the game
        // shows the paymentsLocked message, and the shop's category selection is still shown.
        UIController.GetInstance().ShowModal("SHOP_INVENTORY", new int[] { 1, 7 });
        Program.Wait(1);
        Assert.Equal("paymentsLocked", Label("MESSAGEBOX(Clone)/text"));
        Assert.True(Program.Find("SHOP_INVENTORY(Clone)/categorySelection/Rods").activeInHierarchy);
    }

    [Fact]
    public void TheInGameMenuOpensClosesAndLeadsToGearBoxMarketShopAndMap()
    {
        TestGame.Start();
        OpenCloseMenu toggle = Program.Find("UIController(Clone)/OpenCloseMenu").GetComponent<OpenCloseMenu>();
        Transform menu = Program.Find("UIController(Clone)/IngameMenu").transform;
        // The menu sits at y -300 when closed and 0 when open. The toggle swaps its sprite between
        // btn_menu and btn_chat on each click.
        Assert.Equal(-300f, menu.localPosition.y);
        Click("UIController(Clone)/OpenCloseMenu", 1);
        Assert.Equal("btn_chat", toggle.open.spriteName);
        Assert.Equal(0f, menu.localPosition.y);
        Click("UIController(Clone)/OpenCloseMenu", 1);
        Assert.Equal("btn_menu", toggle.open.spriteName);
        Assert.Equal(-300f, menu.localPosition.y);

        Click("UIController(Clone)/IngameMenu/btnGearBox");
        Assert.Equal("gearBox_UC", Label("SHOP_INVENTORY(Clone)/header"));
        // The gear box hides the Sets category, and the shop hides its own btnShop.
        Assert.False(Program.Find("SHOP_INVENTORY(Clone)/categorySelection").transform.Find("Sets").gameObject.activeSelf);
        Click("SHOP_INVENTORY(Clone)/btnClose");
        Click("UIController(Clone)/IngameMenu/btnShop");
        Assert.Equal("shop_UC", Label("SHOP_INVENTORY(Clone)/header"));
        Assert.False(Program.Find("SHOP_INVENTORY(Clone)").GetComponent<ShopInventoryController>().btnShop.gameObject.activeInHierarchy);
        Click("SHOP_INVENTORY(Clone)/btnClose");
        Click("UIController(Clone)/IngameMenu/btnMarket");
        Assert.Equal("FISHMARKET(Clone)", Open());
        UIController.GetInstance().HideModal();
        Program.Wait(1);

        // the marker follows the deals that can be closed, the shop count goes once the shop opened
        Assert.Equal(Fc.closable_deals > 0, toggle.marker.gameObject.activeSelf);
        IngameMenu.GetInstance().SetShopUnlockCount(2);
        Program.Wait(0.1f);
        Assert.True(toggle.marker.gameObject.activeSelf);
        Assert.Equal("2", IngameMenu.GetInstance().shopUnlockCount.text.text);
        Click("UIController(Clone)/IngameMenu/btnShop");
        Assert.False(IngameMenu.GetInstance().shopUnlockCount.gameObject.activeSelf);
        Click("SHOP_INVENTORY(Clone)/btnClose");
        Assert.Equal(Fc.closable_deals > 0, toggle.marker.gameObject.activeSelf);

        // The longer 3-second wait lets the map state take over from the game before the state is
        // read.
        Click("UIController(Clone)/IngameMenu/btnMap", 3);
        Assert.Equal(UILauncher.State.MAP, UIController.GetInstance().GetState());
        Assert.Empty(Scene.Errors);
    }
}
