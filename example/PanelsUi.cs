/*
 * Builds the game scene's full-screen panels as UI objects and assigns them to the fields of their
 * controller components. Each panel gets its own controller GameObject under a shared 1920 by 1080
 * holder. Build creates the holder, then the backpack, shop, dialogue, facility and mini-game
 * panels, and last links the HUD into the backpack and shop controllers. Parts the game toggles
 * later, such as menus, detail boxes, buttons and result boxes, are built active, filled with
 * their children, then switched off. The player's skeleton is kept in a static field because the
 * dialogue and facility builders read it after Build sets it.
 */
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The GameScene's full-screen panels as the scene file holds them: backpack (InventoryManager),
// shop (MerchantController), NPC dialogue, entertainment facility and the mini-games.
static class PanelsUi
{
    /// <summary>
    /// All positions here are in a 1920 by 1080 layout, and Mid is its centre.
    /// </summary>
    static readonly Vector2 Mid = new Vector2(960, 540);
    static readonly Vector2 CellSize = new Vector2(100, 100), IconSize = new Vector2(80, 80);
    /// <summary>
    /// Tabs and TabNames are parallel: index i gives the label and the object name of the tab for
    /// the i-th category.
    /// </summary>
    static readonly string[] Tabs = { "消耗品", "武器", "皮肤", "载具" }; // ItemData.ItemCategory order
    static readonly string[] TabNames = { "Consumable", "Weapon", "Skin", "Vehicle" };
    public const int StockCells = 9; // StoreBuilding.stockCount

    /// <summary>
    /// Falls back to a fresh Art.Skeleton() when there is no world, player, PlayerStats or skeleton
    /// data, so the player Spine graphics always get data. playerSkeleton must be set here, before
    /// BuildDialogue and BuildFacility read it.
    /// </summary>
    public static void Build(Transform canvas, World world, List<GameObject> roots)
    {
        PlayerStats stats = world != null && world.player != null ? world.player.GetComponent<PlayerStats>() : null;
        playerSkeleton = stats != null && stats.playerSkeletonData != null ? stats.playerSkeletonData : Art.Skeleton();
        Transform holder = Ui.Rect("PanelControllers", canvas, Mid, new Vector2(1920, 1080));
        BuildInventory(holder);
        BuildMerchant(holder);
        BuildDialogue(holder);
        BuildFacility(holder);
        BuildMiniGames(holder);
        // The HUD is also searched among inactive children. When none is found, the backpack and
        // shop keep their HUD fields unset.
        HUDController hud = canvas.GetComponentInChildren<HUDController>(true);
        if (hud != null) LinkHud(holder, hud.hudPanel, hud.pauseButton);
    }

    // The HUD objects the backpack and shop hide/show (null-checked by the game, so optional).
    static void LinkHud(Transform holder, GameObject hudPanel, GameObject pauseButton)
    {
        InventoryManager inv = holder.GetComponentInChildren<InventoryManager>(true);
        inv.hudPanel = hudPanel; inv.pauseButton_HUD = pauseButton;
        holder.GetComponentInChildren<MerchantController>(true).pauseButton_HUD = pauseButton;
    }

    /// <summary>
    /// Creates a child GameObject of the holder that carries only the controller; the builders then
    /// fill the controller's fields.
    /// </summary>
    static T Controller<T>(string name, Transform holder) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(holder, false);
        return go.AddComponent<T>();
    }

    static TextMeshProUGUI Label(Button b) => b.GetComponentInChildren<TextMeshProUGUI>(true);

    /// <summary>
    /// Places cells row by row, downward from topLeft. With 5 columns and a step of 110, index 7 is
    /// column 2, row 1, so it lands at topLeft + (220, -110).
    /// </summary>
    static Vector2 GridPos(Vector2 topLeft, int i, int cols, float step) =>
        topLeft + new Vector2((i % cols) * step, -(i / cols) * step);

    // A grid cell as the code finds it: its own Image, an "Icon" child, optionally an "AmountText" child.
    static GameObject Cell(string name, Transform parent, Vector2 pos, DragDropSlot.SlotType type, int index, bool button, bool amount)
    {
        // The icon starts fully transparent. The show command lists only Icons with alpha above 0,
        // so an untouched cell reads as empty.
        Image bg = Ui.Image(name, parent, pos, CellSize, Art.Sprite("slot_frame", 100, 100));
        // Only clickable cells get a Button and a click sound. The shop's backpack cells are built
        // without them.
        if (button) { bg.gameObject.AddComponent<Button>(); bg.gameObject.AddComponent<UIButtonSound>(); }
        DragDropSlot drag = bg.gameObject.AddComponent<DragDropSlot>();
        drag.type = type;
        drag.slotIndex = index;
        Image icon = Ui.Image("Icon", bg.transform, pos, IconSize);
        icon.color = new Color(1, 1, 1, 0);
        if (amount)
        {
            TextMeshProUGUI amt = Ui.Text("AmountText", bg.transform, "", pos + new Vector2(30, -35));
            // The amount text ignores raycasts, so presses reach the cell underneath; it also
            // starts inactive.
            amt.raycastTarget = false;
            amt.gameObject.SetActive(false);
        }
        return bg.gameObject;
    }

    static void BuildInventory(Transform holder)
    {
        InventoryManager inv = Controller<InventoryManager>("InventoryManager", holder);
        GameObject panel = inv.inventoryPanel = Ui.Panel("InventoryPanel", holder, false);
        Transform p = panel.transform;
        Ui.Text("BagTitle", p, "背包", new Vector2(960, 1020));

        // Right: category tabs and the 25-cell grid.
        inv.tabButtons = new Button[Tabs.Length];
        for (int i = 0; i < Tabs.Length; i++)
            inv.tabButtons[i] = Ui.Button("BagTab" + TabNames[i], p, Tabs[i], new Vector2(1050 + i * 130, 900));
        // The grid rect is centred on its cells. Five columns from x 1050 at step 110 reach 1490,
        // giving a centre of 1270. Five rows from y 740 reach 300, giving a centre of 520.
        RectTransform grid = Ui.Rect("BagGrid", p, new Vector2(1270, 520), new Vector2(560, 560));
        inv.slotsContainer = grid;
        // The cell count follows InventoryManager.maxGridSlots as it stands on the new component,
        // five per row.
        for (int i = 0; i < inv.maxGridSlots; i++)
            Cell("BagSlot" + i, grid, GridPos(new Vector2(1050, 740), i, 5, 110), DragDropSlot.SlotType.Inventory, i, true, true);

        // Floating use/drop menu beside a clicked cell.
        GameObject menu = inv.floatingMenu = Ui.Image("BagFloatingMenu", p, new Vector2(1600, 500), new Vector2(160, 130)).gameObject;
        inv.useButton = Ui.Button("BagUseButton", menu.transform, "使用", new Vector2(1600, 530));
        inv.useButtonText = Label(inv.useButton);
        inv.dropButton = Ui.Button("BagDropButton", menu.transform, "丢弃", new Vector2(1600, 470));
        menu.SetActive(false);

        GameObject detail = inv.itemDetailPanel = Ui.Image("ItemDetailPanel", p, new Vector2(1700, 250), new Vector2(360, 200)).gameObject;
        inv.itemDetailNameText = Ui.Text("ItemDetailName", detail.transform, "", new Vector2(1700, 320));
        inv.itemDetailDescText = Ui.Text("ItemDetailDesc", detail.transform, "", new Vector2(1700, 240));
        detail.SetActive(false);

        // Left: equipment slots (click unequips, drop equips) and the stats text.
        inv.weaponSlotBtn = EquipSlot("EquipWeaponSlot", p, new Vector2(250, 800), DragDropSlot.SlotType.Weapon, "武器", out inv.weaponSlotIcon);
        inv.skinSlotBtn = EquipSlot("EquipSkinSlot", p, new Vector2(400, 800), DragDropSlot.SlotType.Skin, "皮肤", out inv.skinSlotIcon);
        inv.vehicleSlotBtn = EquipSlot("EquipVehicleSlot", p, new Vector2(550, 800), DragDropSlot.SlotType.Vehicle, "载具", out inv.vehicleSlotIcon);
        inv.statsText = Ui.Text("BagStatsText", p, "", new Vector2(400, 500));
        inv.returnButton = Ui.Button("BagReturnButton", p, "返回", new Vector2(150, 1000)).gameObject;

        // XiongDa stat shop: the entrance shows once the XiongDa skin is worn.
        inv.xiongDaEntranceBtn = Ui.Button("XiongDaShopButton", p, "熊大商店", new Vector2(400, 200)).gameObject;
        inv.xiongDaEntranceBtn.SetActive(false);
        GameObject xd = inv.xiongDaShopPanel = Ui.Image("XiongDaShopPanel", p, Mid, new Vector2(700, 500)).gameObject;
        Transform x = xd.transform;
        Ui.Text("XiongDaTitle", x, "熊大的神秘商店", new Vector2(960, 740));
        // These labels are formatted once from the controller's current xd cost and add values.
        // Changing those fields later does not update the text.
        inv.xiongDaBuyAttackBtn = Ui.Button("XiongDaBuyAttackButton", x, $"攻击力 +{inv.xdAttackAdd} (${inv.xdAttackCost})", new Vector2(960, 620));
        inv.xiongDaBuySanityBtn = Ui.Button("XiongDaBuySanityButton", x, $"精神上限 +{inv.xdSanityAdd} (${inv.xdSanityCost})", new Vector2(960, 520));
        inv.xiongDaBuyHPBtn = Ui.Button("XiongDaBuyHPButton", x, $"生命上限 +{inv.xdHPAdd} (${inv.xdHPCost})", new Vector2(960, 420));
        inv.xiongDaReturnBtn = Ui.Button("XiongDaReturnButton", x, "返回", new Vector2(960, 330));
        xd.SetActive(false);
    }

    /// <summary>
    /// Relies on Cell naming its icon child "Icon". The label is a sibling placed 75 above the
    /// slot, not a child of it.
    /// </summary>
    static Button EquipSlot(string name, Transform parent, Vector2 pos, DragDropSlot.SlotType type, string label, out Image icon)
    {
        GameObject slot = Cell(name, parent, pos, type, 0, true, false);
        Ui.Text(name + "Label", parent, label, pos + new Vector2(0, 75));
        icon = slot.transform.Find("Icon").GetComponent<Image>();
        return slot.GetComponent<Button>();
    }

    static void BuildMerchant(Transform holder)
    {
        MerchantController m = Controller<MerchantController>("MerchantController", holder);
        GameObject panel = m.merchantShopPanel = Ui.Panel("MerchantPanel", holder, false);
        Transform p = panel.transform;
        Ui.Text("ShopTitle", p, "商店", new Vector2(960, 1020));
        m.shop_playerMoneyText = Ui.Text("ShopMoneyText", p, "", new Vector2(300, 960));

        // Left: the backpack as drop targets for a purchase.
        RectTransform bag = Ui.Rect("ShopBagGrid", p, new Vector2(330, 520), new Vector2(560, 560));
        m.shop_playerInventoryGrid = bag;
        // Always 25 cells, five per row, with backpack indices 0 to 24. They have no Button, so
        // they only act as drop targets.
        for (int i = 0; i < 25; i++)
            Cell("ShopBagSlot" + i, bag, GridPos(new Vector2(110, 740), i, 5, 110), DragDropSlot.SlotType.Inventory, i, false, true);

        // Right: the stock, clicked or dragged onto a backpack cell.
        RectTransform stock = Ui.Rect("ShopStockGrid", p, new Vector2(1600, 600), new Vector2(340, 340));
        m.shop_storeGrid = stock;
        // Nine stock cells in three columns from (1490, 710). The middle cell lands at (1600,
        // 600), which is the grid rect's centre.
        for (int i = 0; i < StockCells; i++)
            Cell("ShopCell" + i, stock, GridPos(new Vector2(1490, 710), i, 3, 110), DragDropSlot.SlotType.Merchant, i, true, false);

        // Middle: preview and confirm.
        GameObject d = m.shop_detailConfirmArea = Ui.Image("ShopDetail", p, new Vector2(960, 520), new Vector2(420, 560)).gameObject;
        Transform t = d.transform;
        m.shop_detail_Icon = Ui.Image("ShopDetailIcon", t, new Vector2(960, 700), new Vector2(120, 120));
        m.shop_detail_Name = Ui.Text("ShopDetailName", t, "", new Vector2(960, 600));
        m.shop_detail_Description = Ui.Text("ShopDetailDesc", t, "", new Vector2(960, 520));
        m.shop_detail_PriceText = Ui.Text("ShopDetailPrice", t, "", new Vector2(960, 440));
        m.shop_detail_ConfirmBuyButton = Ui.Button("BuyButton", t, "购买", new Vector2(880, 330));
        m.shop_detail_CancelButton = Ui.Button("ShopCancelButton", t, "取消", new Vector2(1040, 330));
        d.SetActive(false);

        m.returnButton_FullScreen = Ui.Button("ShopCloseButton", p, "返回", new Vector2(150, 1000)).gameObject;
    }

    /// <summary>
    /// Set by Build and read by the dialogue and facility builders; it keeps its value between
    /// Build calls.
    /// </summary>
    static SkeletonDataAsset playerSkeleton;

    // A Spine portrait, hidden: the code shows static portraits instead (and the NPC's skeleton when it has one).
    static SkeletonGraphic Spine(string name, Transform parent, Vector2 pos, SkeletonDataAsset data)
    {
        // Raycasts are off so this graphic never blocks clicks on the panel behind it.
        SkeletonGraphic g = Ui.Rect(name, parent, pos, new Vector2(400, 600)).gameObject.AddComponent<SkeletonGraphic>();
        g.skeletonDataAsset = data;
        g.raycastTarget = false;
        g.gameObject.SetActive(false);
        return g;
    }

    /// <summary>
    /// Each call creates new sprites, so the dialogue and facility controllers hold separate sprite
    /// objects with the same names.
    /// </summary>
    static void Portraits(out Sprite def, out Sprite tongYi, out Sprite kobe, out Sprite beiDaiKu)
    {
        def = Art.Sprite("portrait_default", 400, 600);
        tongYi = Art.Sprite("portrait_痛衣", 400, 600);
        kobe = Art.Sprite("portrait_科比", 400, 600);
        beiDaiKu = Art.Sprite("portrait_背带裤", 400, 600);
    }

    static void BuildDialogue(Transform holder)
    {
        DialogueController dc = Controller<DialogueController>("DialogueController", holder);
        GameObject panel = dc.dialoguePanel = Ui.Panel("DialoguePanel", holder, false);
        Transform p = panel.transform;

        // Right: the NPC (Spine when its data has a skeleton, else the sprite).
        dc.npcPortraitImage = Ui.Image("NpcPortrait", p, new Vector2(1500, 600), new Vector2(400, 600));
        // Starts with null data, unlike the player's graphic, which gets the skeleton chosen in
        // Build.
        dc.npcSpineGraphic = Spine("NpcSpine", p, new Vector2(1500, 600), null);
        dc.npcNameText = Ui.Text("NpcNameText", p, "", new Vector2(1500, 280));
        // The code hides the text's parent while the player speaks, so the text sits in its own box.
        Transform box = Ui.Image("NpcTextBox", p, new Vector2(1200, 180), new Vector2(900, 200)).transform;
        dc.dialogueText = Ui.Text("DialogueText", box, "", new Vector2(1200, 180));
        dc.continueButton = Ui.Button("DialogueNextButton", p, "继续", new Vector2(1700, 80));

        // Left: the player, with the thought bubble.
        dc.playerPortraitImage = Ui.Image("DialoguePlayerPortrait", p, new Vector2(400, 600), new Vector2(400, 600));
        dc.playerSpineGraphic = Spine("DialoguePlayerSpine", p, new Vector2(400, 600), playerSkeleton);
        GameObject bubble = dc.playerThoughtBubble = Ui.Image("DialogueThoughtBubble", p, new Vector2(550, 950), new Vector2(700, 160)).gameObject;
        dc.playerThoughtText = Ui.Text("DialogueThoughtText", bubble.transform, "", new Vector2(550, 950));
        bubble.SetActive(false);
        dc.playerContinueButton = Ui.Button("DialoguePlayerNextButton", p, "继续", new Vector2(850, 850));
        dc.playerContinueButton.gameObject.SetActive(false);

        // The label references are kept alongside each button, and both buttons start hidden.
        dc.acceptButton = Ui.Button("AcceptButton", p, "接受", new Vector2(800, 420));
        dc.acceptButtonText = Label(dc.acceptButton);
        dc.refuseButton = Ui.Button("RefuseButton", p, "拒绝", new Vector2(1120, 420));
        dc.refuseButtonText = Label(dc.refuseButton);
        dc.acceptButton.gameObject.SetActive(false);
        dc.refuseButton.gameObject.SetActive(false);

        Portraits(out dc.portrait_Default, out dc.portrait_TongYi, out dc.portrait_Kobe, out dc.portrait_BeiDaiKu);
    }

    static void BuildFacility(Transform holder)
    {
        FacilityController fc = Controller<FacilityController>("FacilityController", holder);
        GameObject panel = fc.interactionScreen = Ui.Panel("FacilityPanel", holder, false);
        Transform p = panel.transform;
        // Uses the same portrait layout as the dialogue panel: NPC at x 1500 and player at x 400,
        // each 400 by 600.
        fc.portraitImage = Ui.Image("FacilityPortrait", p, new Vector2(1500, 600), new Vector2(400, 600));
        Transform bubble = Ui.Image("FacilityBubble", p, new Vector2(960, 750), new Vector2(700, 400)).transform;
        fc.bubbleText = Ui.Text("FacilityBubbleText", bubble, "", new Vector2(960, 750));
        fc.playerPortraitImage = Ui.Image("FacilityPlayerPortrait", p, new Vector2(400, 600), new Vector2(400, 600));
        fc.playerSpineGraphic = Spine("FacilityPlayerSpine", p, new Vector2(400, 600), playerSkeleton);
        fc.acceptButton = Ui.Button("FacilityStartButton", p, "开始", new Vector2(820, 400));
        fc.refuseButton = Ui.Button("FacilityLeaveButton", p, "离开", new Vector2(1100, 400));
        Portraits(out fc.portrait_Default, out fc.portrait_TongYi, out fc.portrait_Kobe, out fc.portrait_BeiDaiKu);
    }

    /// <summary>
    /// Every game container covers the same 1200 by 700 area centred at (960, 480), with a
    /// background sprite of that size as its Image.
    /// </summary>
    static GameObject Container(string name, Transform parent, string bg) =>
        Ui.Image(name, parent, new Vector2(960, 480), new Vector2(1200, 700), Art.Sprite(bg, 1200, 700)).gameObject;

    static void BuildMiniGames(Transform holder)
    {
        MiniGameController mg = Controller<MiniGameController>("MiniGameController", holder);
        GameObject panel = mg.miniGamePanel = Ui.Panel("MiniGamePanel", holder, false);
        Transform p = panel.transform;

        // One container per game, each with its background as its Image.
        GameObject cafe = mg.cafeContainer = Container("CafeGame", p, "bg_cafe");
        GameObject gym = mg.gymContainer = Container("GymGame", p, "bg_gym");
        GameObject kfc = mg.kfcContainer = Container("KfcGame", p, "bg_kfc");
        GameObject bath = mg.bathContainer = Container("BathGame", p, "bg_bath");
        GameObject bar = mg.barContainer = Container("BarGame", p, "bg_bar");
        GameObject ferris = mg.ferrisContainer = Container("FerrisGame", p, "bg_ferris");

        // Internet cafe: balls are built in code; the target template stays unused in the scene.
        mg.qteGamepadIcon = Art.Sprite("qte_gamepad", 70, 70);
        mg.qteBackgroundSprite = Art.Sprite("qte_ball", 100, 100);
        // The template is an inactive child of the cafe container.
        mg.internetCafeTargetPrefab = Ui.Image("CafeTargetTemplate", cafe.transform, Mid, CellSize, mg.qteBackgroundSprite).gameObject;
        mg.internetCafeTargetPrefab.SetActive(false);

        // Gym: the sandbag is a button wired to OnSandbagClicked.
        Button sandbag = Ui.Button("SandbagButton", gym.transform, "沙袋", new Vector2(960, 480));
        sandbag.GetComponent<Image>().sprite = Art.Sprite("sandbag", 200, 400);
        // Sandbag hits reach the controller through this listener on the button's onClick.
        sandbag.onClick.AddListener(mg.OnSandbagClicked);
        mg.sandbagRect = sandbag.GetComponent<RectTransform>();

        // KFC: the portrait eats on F or the eat button; chickens vanish every ten bites.
        mg.holdingChickenSprite = Art.Sprite("kfc_holding", 300, 400);
        mg.eatingChickenSprite = Art.Sprite("kfc_eating", 300, 400);
        mg.kfcPlayerPortrait = Ui.Image("KfcPortrait", kfc.transform, new Vector2(700, 480), new Vector2(300, 400), mg.holdingChickenSprite);
        // Four background chickens in a row at x 1050, 1160, 1270 and 1380.
        mg.bgChickens = new GameObject[4];
        for (int i = 0; i < 4; i++)
            mg.bgChickens[i] = Ui.Image("Chicken" + i, kfc.transform, new Vector2(1050 + i * 110, 300), CellSize, Art.Sprite("chicken", 100, 100)).gameObject;
        Ui.Button("KfcEatButton", kfc.transform, "吃! (F)", new Vector2(960, 200)).onClick.AddListener(mg.OnKFCEatButtonClicked);

        // Bathhouse: a bouncing slider over a 600-wide bar with three target zones; press anywhere.
        mg.bathProgressBar = Ui.Slider("BathSlider", bath.transform, new Vector2(960, 480), 0f);
        mg.bathBarRect = Ui.Rect("BathBar", bath.transform, new Vector2(960, 480), new Vector2(600, 40));
        // Three zones at x 810, 960 and 1110 on a bar spanning 660 to 1260, so they sit a quarter,
        // half and three quarters of the way along.
        mg.bathTargetZones = new Image[3];
        for (int i = 0; i < 3; i++)
            mg.bathTargetZones[i] = Ui.Image("BathZone" + i, mg.bathBarRect, new Vector2(810 + i * 150, 480), new Vector2(60, 40), Art.Sprite("bath_zone", 60, 40));

        // Bar: hold the pointer and move it sideways to shake.
        mg.barShakerRect = Ui.Image("BarShaker", bar.transform, new Vector2(960, 480), new Vector2(150, 300), Art.Sprite("shaker", 150, 300)).rectTransform;
        Ui.Image("FerrisView", ferris.transform, new Vector2(960, 480), new Vector2(600, 600), Art.Sprite("ferris_wheel", 600, 600));
        // All six containers are switched off once their children exist.
        foreach (GameObject c in new[] { cafe, gym, kfc, bath, bar, ferris }) c.SetActive(false);

        // Shared: instruction, score, countdown, time bar, result with the predicted reward.
        mg.instructionText = Ui.Text("MiniGameInstruction", p, "", new Vector2(960, 960));
        mg.scoreText = Ui.Text("MiniGameScore", p, "", new Vector2(1700, 960));
        mg.timeProgressBar = Ui.Bar("MiniGameTimeBar", p, new Vector2(960, 880), Color.yellow);
        mg.countdownText = Ui.Text("MiniGameCountdown", p, "", Mid);
        mg.countdownText.gameObject.SetActive(false);
        GameObject result = mg.resultPanel = Ui.Image("MiniGameResultPanel", p, Mid, new Vector2(700, 450)).gameObject;
        mg.resultText = Ui.Text("MiniGameResultText", result.transform, "", Mid);
        result.SetActive(false);

        mg.sfxClick = Art.Clip("sfx_click", 0.2f);
        mg.sfxPunchBall = Art.Clip("sfx_punch_ball", 0.3f);
        mg.sfxSandbag = Art.Clip("sfx_sandbag", 0.3f);
        mg.sfxEatChicken = Art.Clip("sfx_eat_chicken", 0.3f);
        // The shake clip lasts 2 s. The bathhouse music and ferris wheel sound last 30 s each,
        // longer than any project's time cost, which is at most 6 s.
        mg.sfxShakeBar = Art.Clip("sfx_shake_bar", 2f);
        mg.bgmBathhouse = Art.Clip("bgm_bathhouse", 30f);
        mg.sfxFerrisWheel = Art.Clip("sfx_ferris_wheel", 30f);
    }
}
