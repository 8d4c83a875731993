/*
 * Exercises the shops, the backpack, consumables and throwables, and the skin-gated stat shop by
 * sending UI commands and reading InventoryManager cells, PlayerStats and PlayerCombat afterwards.
 * OpenStore walks the player onto the nearest plain StoreBuilding and presses E, so the shop tests
 * start with the merchant panel open and can index ShopCell names through the store's
 * cachedStockData. Bag cell indices and BagSlot or ShopBagSlot numbers match one to one, so the
 * number in a command is the index read back through Cell.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 10 (shops), 11 (backpack), 12 (consumables and throwables), 13 (XiongDa stat shop).
public class ShopTests : Play
{
    /// <summary>
    /// The money a new game starts with, as the first shop test checks against the money label.
    /// </summary>
    const long Rich = 10_000_000_000L;
    static InventoryManager Inv => InventoryManager.Instance;
    static InventorySlotData Cell(int i) => Inv.inventoryArray[i];
    static ItemData Item(string n) => GameAssets.Item(n);
    static PlayerCombat Combat => Stats.GetComponent<PlayerCombat>();
    /// <summary>
    /// Alpha values the tests rely on: 1 for a shown item, 0.5 for a purchase preview, 0.3 for a
    /// cell greyed by a tab, and 0 for an empty cell.
    /// </summary>
    static float IconAlpha(string slot) => GameObject.Find(slot).transform.Find("Icon").GetComponent<Image>().color.a;
    static string Label(string button) => GameObject.Find(button).GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
    /// <summary>
    /// Each add is asserted, so a bag filling up by accident fails at the add itself.
    /// </summary>
    static void Add(string n, int times = 1) { for (int i = 0; i < times; i++) Assert.True(Inv.TryAddItem(Item(n))); }

    StoreBuilding OpenStore()
    {
        StartAndSkipOpening();
        Vector3 me = Stats.transform.position;
        StoreBuilding s = Object.FindObjectsByType<StoreBuilding>(FindObjectsSortMode.None)
            .Where(b => b.GetType() == typeof(StoreBuilding)).OrderBy(b => (b.transform.position - me).sqrMagnitude).First();
        // The wait lets the store notice the player before E is pressed.
        Stats.transform.position = s.transform.position + Vector3.up * 0.5f;
        Do("wait 0.05", "key E");
        Assert.NotNull(Active("MerchantPanel"));
        return s;
    }

    // ---------- 10 shops ----------

    [Fact]
    public void StoreItemIsPreviewedThenBoughtIntoTheBackpack()
    {
        StoreBuilding store = OpenStore();
        Assert.Equal("$" + Rich, Text("ShopMoneyText"));
        ItemData a = store.cachedStockData[0];
        Do("click ShopCell0");
        Assert.Equal(a.itemName, Text("ShopDetailName"));
        Assert.Equal($"价格: ${a.cost}", Text("ShopDetailPrice"));
        // Buying takes the cost, puts the item in the first free cell (0), removes it from the
        // stock and closes the detail view.
        Do("click BuyButton");
        Assert.Equal(Rich - a.cost, Stats.money);
        Assert.Same(a, Cell(0).itemData);
        Assert.Equal("$" + Stats.money, Text("ShopMoneyText"));
        Assert.DoesNotContain(a, store.cachedStockData);
        Assert.Null(Active("ShopDetail"));

        // The stock list shifted after the purchase, so index 0 now holds the former second item.
        ItemData b = store.cachedStockData[0];
        Do("drag ShopCell0 ShopBagSlot7");
        // The drag previews the item at half alpha on empty cell 7, and the purchase then goes to
        // cell 7 instead of the first free cell.
        Assert.Equal(0.5f, IconAlpha("ShopBagSlot7"));
        Do("click BuyButton");
        Assert.Same(b, Cell(7).itemData);
        Do("click ShopCloseButton");
        Assert.Null(Active("MerchantPanel"));
        NoExceptions();
    }

    [Fact]
    public void StockIsDrawnOnceFromTheWeightedPool()
    {
        StoreBuilding store = OpenStore();
        var first = store.cachedStockData.ToList();
        // Nine distinct items, all from itemPool.
        Assert.Equal(9, first.Count);
        Assert.Equal(9, first.Distinct().Count());
        Assert.All(first, i => Assert.Contains(i, store.itemPool));
        Do("click ShopCloseButton", "key E");
        // Closing and reopening shows the same items in the same order, so the stock is not drawn
        // again.
        Assert.Equal(first, store.cachedStockData);
        Assert.Equal(first[8].icon, GameObject.Find("ShopCell8").transform.Find("Icon").GetComponent<Image>().sprite);
        NoExceptions();
    }

    [Fact]
    public void BuyIsRefusedWithoutMoneyOrSpace()
    {
        StoreBuilding store = OpenStore();
        // stack is the first stock item with maxStack above 1, and other is the first one that is
        // not stack. First throws if the stock has no stackable item.
        ItemData stack = store.cachedStockData.First(i => i.maxStack > 1), other = store.cachedStockData.First(i => i != stack);
        // One short of the price: the label shows the warning, and Buy leaves the money, the bag
        // and the stock unchanged.
        Stats.money = other.cost - 1;
        Do($"click ShopCell{store.cachedStockData.IndexOf(other)}");
        Assert.Contains("余额不足", Text("ShopDetailPrice"));
        Do("click BuyButton");
        Assert.Equal(other.cost - 1, Stats.money);
        Assert.Null(Cell(0));
        Assert.Contains(other, store.cachedStockData);

        Stats.money = Rich;
        Inv.TryAddItem(stack);
        // With the stack in cell 0 and 24 non-stacking knives, the bag has no free cell left.
        Add("大砍刀", 24); // the bag is full
        Do($"click ShopCell{store.cachedStockData.IndexOf(other)}", "click BuyButton");
        Assert.Equal(Rich, Stats.money);
        Assert.Contains(other, store.cachedStockData);
        // The stackable item still joins its cell 0 stack, giving 2.
        Do($"click ShopCell{store.cachedStockData.IndexOf(stack)}", "click BuyButton"); // still stacks
        Assert.Equal(Rich - stack.cost, Stats.money);
        Assert.Equal(2, Cell(0).amount);
        NoExceptions();
    }

    [Fact]
    public void DragOntoATakenCellFallsBackToAFreeOneAndCombatClosesTheShop()
    {
        StoreBuilding store = OpenStore();
        // The knives take cells 0 and 1. Closing and pressing E reopens the shop with the bag view
        // refreshed.
        Add("大砍刀", 2);
        Do("click ShopCloseButton", "key E");
        ItemData a = store.cachedStockData.First(i => i.itemName != "大砍刀");
        Do($"drag ShopCell{store.cachedStockData.IndexOf(a)} ShopBagSlot1");
        Assert.Equal(1f, IconAlpha("ShopBagSlot1")); // no preview over another item
        // Dropped onto a taken cell, the purchase falls back to the first free cell, 2.
        Do("click BuyButton");
        Assert.Equal("大砍刀", Cell(1).itemData.itemName);
        Assert.Same(a, Cell(2).itemData);
        Do("drag ShopCell0 ShopBagSlot9", "click ShopCancelButton");
        Assert.Null(Active("ShopDetail"));
        // Cancelling clears the preview on empty cell 9 back to alpha 0.
        Assert.Equal(0f, IconAlpha("ShopBagSlot9"));
        Stats.isInCombat = true;
        // Setting the combat flag closes the merchant panel within the short wait.
        Do("wait 0.05");
        Assert.Null(Active("MerchantPanel"));
        NoExceptions();
    }

    // ---------- 11 backpack ----------

    [Fact]
    public void BackpackOpensByKeyButtonAndReturnAndEquipsFromTheMenu()
    {
        Do("click StartButton", "wait 0.5", "key I");
        Assert.Null(Active("InventoryPanel")); // locked during the opening
        StartAndSkipOpening();
        Do("key I");
        Assert.NotNull(Active("InventoryPanel"));
        // The open backpack stops time (timeScale 0), and Return sets it back to 1.
        Assert.Equal(0f, Time.timeScale);
        Do("click BagReturnButton");
        Assert.Null(Active("InventoryPanel"));
        Assert.Equal(1f, Time.timeScale);
        // The pointer press at (1580, 120) is the on-screen button named in the test.
        Do("pointer 1580 120");
        Assert.NotNull(Active("InventoryPanel"));
        Do("key I");
        Assert.Null(Active("InventoryPanel"));

        Do("key F1", "click DebugItemsButton", "key F1", "key I");
        Assert.Equal(1f, IconAlpha("BagSlot0"));
        // Attack starts at 5. Equipping the weapon in cell 0 raises it to 9 and empties the cell.
        Assert.Contains("攻击力: 5", Text("BagStatsText"));
        Do("click BagSlot0");
        Assert.Equal("装备", Label("BagUseButton"));
        Assert.Equal("火麒麟", Text("ItemDetailName"));
        Do("click BagUseButton");
        Assert.Equal("火麒麟", Inv.equippedWeapon.itemData.itemName);
        Assert.Null(Cell(0));
        Assert.Contains("攻击力: 9", Text("BagStatsText"));
        NoExceptions();
    }

    [Fact]
    public void StacksFillToTheMaxThenANewCellAndGearNeverStacks()
    {
        StartAndSkipOpening();
        Add("营养快线", 100);
        Add("大砍刀", 2);
        // 100 drinks split 99 + 1 over cells 0 and 1. The two knives take separate cells 2 and 3.
        Assert.Equal(99, Cell(0).amount);
        Assert.Equal(1, Cell(1).amount);
        Assert.Equal("大砍刀", Cell(3).itemData.itemName);
        Do("key I");
        Assert.Equal("x99", Text("AmountText"));
        NoExceptions();
    }

    [Fact]
    public void DragMergesWhatFitsAndSwapsOtherwise()
    {
        StartAndSkipOpening();
        ItemData drink = Item("营养快线");
        Add("营养快线", 104); // 99 | 5
        // Cell 0 is already at 99, so nothing fits and the cells swap to 5 | 99.
        Do("key I", "drag BagSlot1 BagSlot0"); // full target: swap
        Assert.Equal(new[] { 5, 99 }, new[] { Cell(0).amount, Cell(1).amount });
        // 94 of the 99 fill the 5 up to 99, and 5 stay behind in cell 1.
        Do("drag BagSlot1 BagSlot0"); // 94 fit
        Assert.Equal(new[] { 99, 5 }, new[] { Cell(0).amount, Cell(1).amount });
        Inv.ConsumeSpecificItem(drink, 95); // 4 | 5
        // 5 onto 4 fits whole: cell 0 becomes 9 and cell 1 empties.
        Do("drag BagSlot1 BagSlot0");
        Assert.Equal(9, Cell(0).amount);
        Assert.Null(Cell(1));
        Add("大砍刀");
        // The knife lands in free cell 1. A different item cannot merge, so it swaps with the
        // drinks.
        Do("drag BagSlot1 BagSlot0");
        Assert.Equal("大砍刀", Cell(0).itemData.itemName);
        Assert.Equal(9, Cell(1).amount);
        // Onto an empty cell the stack simply moves.
        Do("drag BagSlot1 BagSlot6");
        Assert.Null(Cell(1));
        Assert.Equal(9, Cell(6).amount);
        NoExceptions();
    }

    [Fact]
    public void TabsGreyOtherKindsAndTheirCellsOpenNoMenu()
    {
        StartAndSkipOpening();
        Add("营养快线");
        Add("大砍刀");
        Do("key I", "click BagTabWeapon");
        // The weapon tab greys the drink in cell 0 to 0.3 and leaves the knife at 1.
        Assert.Equal(0.3f, IconAlpha("BagSlot0"), 3);
        Assert.Equal(1f, IconAlpha("BagSlot1"));
        Do("click BagSlot0");
        Assert.Null(Active("BagFloatingMenu"));
        Do("click BagSlot1");
        Assert.NotNull(Active("BagFloatingMenu"));
        // Closing and reopening the bag resets the tab, so cell 0 is shown at full alpha again.
        Do("key I", "key I");
        Assert.Equal(1f, IconAlpha("BagSlot0"));
        NoExceptions();
    }

    [Fact]
    public void EquipSwapsIntoTheSameCellAndUnequipNeedsRoom()
    {
        StartAndSkipOpening();
        Add("大砍刀");
        Add("沙漠之鹰");
        Add("营养快线");
        // The second drag puts the pistol on the weapon slot and sends the knife back to cell 1,
        // the cell the pistol left. Damage is 7.5 with it, against 5 bare-handed.
        Do("key I", "drag BagSlot0 EquipWeaponSlot", "drag BagSlot1 EquipWeaponSlot");
        Assert.Equal("沙漠之鹰", Inv.equippedWeapon.itemData.itemName);
        Assert.Equal("大砍刀", Cell(1).itemData.itemName);
        Assert.Equal(7.5f, Combat.currentDamage, 3);
        Do("drag BagSlot1 EquipSkinSlot"); // wrong slot
        Assert.Equal("大砍刀", Cell(1).itemData.itemName);
        Do("drag EquipWeaponSlot BagSlot1"); // onto another weapon: swap
        Assert.Equal("大砍刀", Inv.equippedWeapon.itemData.itemName);
        Assert.Equal("沙漠之鹰", Cell(1).itemData.itemName);
        // Cell 0 is free since the first drag, so the unequipped knife goes there.
        Do("drag EquipWeaponSlot BagSlot2"); // onto a drink: first free cell
        Assert.Null(Inv.equippedWeapon);
        Assert.Equal("大砍刀", Cell(0).itemData.itemName);
        Assert.Equal(5f, Combat.currentDamage, 3);
        Do("drag BagSlot1 EquipWeaponSlot", "click EquipWeaponSlot"); // cell 0 holds a weapon: the first free cell
        Assert.Null(Inv.equippedWeapon);
        Assert.Equal("大砍刀", Cell(0).itemData.itemName);
        Assert.Equal("沙漠之鹰", Cell(1).itemData.itemName);

        // Cell 0 empties again. 98 drinks join the single one in cell 2 to make 99, and 23 knives
        // fill every remaining cell, so unequipping finds no room.
        Do("drag BagSlot0 EquipWeaponSlot");
        Add("营养快线", 98);
        Add("大砍刀", 23); // full
        Do("click EquipWeaponSlot");
        Assert.Equal("大砍刀", Inv.equippedWeapon.itemData.itemName);
        Do("click BagSlot2", "click BagDropButton");
        // Dropping from the 99 in cell 2 leaves 98.
        Assert.Equal(98, Cell(2).amount);
        NoExceptions();
    }

    // ---------- 12 consumables and throwables ----------

    [Fact]
    public void ConsumablesHealOverTimeSpeedUpForAWhileAndRaiseStats()
    {
        StartAndSkipOpening();
        Do("key F1", "click DebugItemsButton", "key F1");
        Stats.currentHealth = 50f;
        Do("key I");
        // These cells hold the consumables from the debug item set.
        foreach (int i in new[] { 10, 12, 13, 14, 15 }) Do($"click BagSlot{i}", "click BagUseButton");
        Do("click BagReturnButton");
        Assert.All(new[] { 10, 12, 13, 14, 15 }, i => Assert.Null(Cell(i)));
        // From fresh values of 100 health, 5 attack and a speed of 5, the items raise max health
        // to 120, max sanity to 110, attack to 7 and speed to 5.5, and add a temporary bonus of 3.
        Assert.Equal(120f, Stats.maxHealth);
        Assert.Equal(110f, Stats.maxSanity);
        Assert.Equal(7f, Combat.currentDamage, 3);
        Assert.Equal(5.5f, Stats.GetComponent<PlayerControllerWASD>().moveSpeed, 3);
        Assert.Equal(3f, Stats.GetComponent<PlayerControllerWASD>().tempSpeedBonus, 3);
        Do("wait 5.2");
        Assert.InRange(Stats.currentHealth, 89f, 91f); // 50 + 20 (max up) + 20 % of 100
        Do("wait 5");
        // By 10.2 s the temporary speed bonus has run out.
        Assert.Equal(0f, Stats.GetComponent<PlayerControllerWASD>().tempSpeedBonus, 3);
        NoExceptions();
    }

    [Fact]
    public void BananaThrownSlowsTheSnailAndPepperAtTheFeetStopsIt()
    {
        StartAndSkipOpening();
        Transform snail = The<SnailController>().transform;
        The<MapManager>().enemyChance = 0f; // no robber on the way starts a duel
        Add("香蕉皮");
        Add("胡椒粉");
        // The player stands 12 along +x from the snail. The first second of movement, measured
        // after a 0.5 s settle, is the unslowed baseline.
        Stats.transform.position = snail.position + new Vector3(12f, 0f, 0f);
        Do("wait 0.5");
        float x = snail.position.x;
        Do("wait 1");
        float free = snail.position.x - x;
        Do("key I", "click BagSlot0", "click BagUseButton");
        Assert.Null(Active("InventoryPanel"));
        Assert.True(Combat.isAimingThrow);
        // The panel closes and aiming begins. The pointer at (150, 540) throws the banana and uses
        // up cell 0.
        Do("wait 0.3", "pointer 150 540", "wait 1");
        Assert.Null(Cell(0));
        x = snail.position.x;
        Do("wait 1");
        // While slowed the snail covers 40 % to 65 % of its free distance.
        Assert.InRange(snail.position.x - x, free * 0.4f, free * 0.65f);
        Stats.transform.position = snail.position + new Vector3(30f, 0f, 0f);
        Do("wait 4"); // the slow wears off
        // Waiting 30 ahead lets the slow wear off before the player returns to 10 ahead.
        Stats.transform.position = snail.position + new Vector3(10f, 0f, 0f);

        Do("key I", "click BagSlot1", "click BagUseButton");
        Assert.Null(Active("InventoryPanel"));
        Assert.Null(Cell(1));
        ItemEntity pepper = The<ItemEntity>();
        Assert.Equal(Stats.transform.position.x, pepper.transform.position.x, 3);
        // The pepper is placed at the player's x, at height 0.1.
        Assert.Equal(0.1f, pepper.transform.position.y, 3);
        // Moving the player 8 further on leaves the pepper in the snail's path.
        Stats.transform.position += new Vector3(8f, 0f, 0f);
        int frames = 0;
        while (pepper != null && frames++ < 600) Do("wait 0.016");
        // The loop above allows about 601 steps of 0.016 s for the pepper to be consumed.
        Assert.True(pepper == null); // the snail stepped on it
        x = snail.position.x;
        Do("wait 1");
        Assert.Equal(x, snail.position.x, 3);
        NoExceptions();
    }

    [Fact]
    public void CabbageHitsAnEnemyAndAClickOnUiCancelsTheAim()
    {
        StartAndSkipOpening();
        Add("大白菜", 2);
        Do("key F1", "click DebugEnemy0", "key F1");
        EnemyAI enemy = Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None).OrderBy(e => (e.transform.position - Stats.transform.position).sqrMagnitude).First();
        // With "ui on" the throw click is taken as a UI click: aiming stops and both cabbages
        // stay.
        Do("key I", "click BagSlot0", "click BagUseButton", "wait 0.3", "ui on", "pointer 1635 540", "ui off");
        Assert.False(Combat.isAimingThrow);
        Assert.Equal(2, Cell(0).amount);
        Do("key I", "click BagSlot0", "click BagUseButton", "wait 0.3", "pointer 1635 540", "wait 1");
        Assert.Equal(1, Cell(0).amount);
        // The second throw at the same point uses one cabbage and kills the enemy.
        Assert.True(enemy.IsDead());
        NoExceptions();
    }

    // ---------- 13 XiongDa stat shop ----------

    [Fact]
    public void XiongDaSkinUnlocksTheStatShop()
    {
        StartAndSkipOpening();
        Add("熊大皮套");
        Do("key I");
        // Without the skin equipped the shop button does not exist.
        Assert.Null(Active("XiongDaShopButton"));
        Do("drag BagSlot0 EquipSkinSlot", "click XiongDaShopButton", "click XiongDaBuyAttackButton",
           "click XiongDaBuySanityButton", "click XiongDaBuyHPButton");
        // The three purchases together take 300_000_000, and each adds 1 to attack, max sanity and
        // max health.
        Assert.Equal(Rich - 300_000_000, Stats.money);
        Assert.Equal(6f, Combat.currentDamage, 3);
        Assert.Equal(101f, Stats.maxSanity);
        Assert.Equal(101f, Stats.maxHealth);
        Assert.Contains("生命值: 101 / 101", Text("BagStatsText"));
        Do("click XiongDaReturnButton");
        Assert.Null(Active("XiongDaShopPanel"));
        NoExceptions();
    }

    [Fact]
    public void XiongDaShopNeedsMoneyAndGoesWithTheSkin()
    {
        StartAndSkipOpening();
        Add("熊大皮套");
        Add("老大西装");
        Do("key I", "drag BagSlot0 EquipSkinSlot", "click XiongDaShopButton");
        Stats.money = 99_999_999;
        // With 99_999_999 both purchases are refused, leaving money, attack and health as they
        // were.
        Do("click XiongDaBuyAttackButton", "click XiongDaBuyHPButton", "click XiongDaReturnButton");
        Assert.Equal(99_999_999, Stats.money);
        Assert.Equal(5f, Combat.currentDamage, 3);
        Assert.Equal(100f, Stats.maxHealth);
        Do("click EquipSkinSlot"); // taken off
        Assert.Null(Active("XiongDaShopButton"));
        Assert.Equal(0f, IconAlpha("EquipSkinSlot"));
        // Clicking the skin slot unequips the skin back into bag cell 0 and removes the shop
        // button.
        Assert.Equal(1f, IconAlpha("BagSlot0"));
        Do("drag BagSlot0 EquipSkinSlot", "drag BagSlot1 EquipSkinSlot"); // replaced by another skin
        Assert.Null(Active("XiongDaShopButton"));
        // Replacing the skin with another one removes the button and clears the unlock flag.
        Assert.False(Stats.isXiongDaShopUnlocked);
        NoExceptions();
    }
}
