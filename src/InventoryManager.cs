/*
 * Keeps a fixed grid of inventory cells and three equipment slots (weapon, skin, vehicle), and
 * drives the Unity UI that shows them. Items enter through TryAddItem. HandleDragDrop moves them
 * between cells, the equip slots and the merchant. They leave through ConsumeItem,
 * ConsumeSpecificItem or equipping. Most changes to inventoryArray or the equipped fields end with
 * RefreshUI, which redraws icons, dimming and counts from that data, and UpdateStatsText, which
 * reads the player's stat components. Awake allocates the array and wires every button, and Start
 * finds the player's components that equipping, effects and the stat text rely on.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; with more than one instance, the one whose Awake ran last is kept.
    /// </summary>
    public static InventoryManager Instance;

    /// <summary>
    /// inventoryArray is indexed by cell, and null marks an empty cell. Awake discards anything the
    /// Inspector held and allocates maxGridSlots empty cells.
    /// </summary>
    [Header("核心数据 (定长数组)")]
    public InventorySlotData[] inventoryArray;
    /// <summary>
    /// Read in Awake to size inventoryArray, so it must be set before the component wakes.
    /// RefreshUI indexes slotIcons at every index below this value, so slotsContainer needs at
    /// least this many children.
    /// </summary>
    public int maxGridSlots = 25;

    [Header("UI 根面板")]
    public GameObject inventoryPanel;
    public GameObject hudPanel;
    /// <summary>
    /// Shown only while the panel is open; Awake replaces any click listeners on it with
    /// ToggleInventory.
    /// </summary>
    public GameObject returnButton;
    public GameObject pauseButton_HUD;

    // 缓存物品图片的默认尺寸
    [Header("UI 默认尺寸缓存")]
    private Vector2 defaultSlotSize;
    /// <summary>
    /// Captured once in Awake from the weapon icon and reused as the base size for any equip-slot
    /// icon that is not given its native size.
    /// </summary>
    private Vector2 defaultEquipSlotSize;

    /// <summary>
    /// Cell a new purchase should land in, or -1 for none. TryAddItem uses it only when no existing
    /// stack took the item and that cell is empty; every other path that reaches the placement step
    /// resets it to -1.
    /// </summary>
    [HideInInspector]
    public int pendingBuyTargetIndex = -1;

    /// <summary>
    /// Multiplied component-wise with a cached default size for the four listed vehicle names. A
    /// 100×100 default with (1.2, 0.6) gives a 120×60 icon.
    /// </summary>
    [Header("特定物品定制比例")]
    [Tooltip("专门用于调整兰博基尼的显示比例，X是宽倍率，Y是高倍率")]
    public Vector2 lamboScaleMultiplier = new Vector2(1.2f, 0.6f);

    [Header("右侧：分类 Tab 与网格")]
    public Button[] tabButtons;
    /// <summary>
    /// Each child needs an Icon child with an Image and its own Button component; an AmountText
    /// child is optional.
    /// </summary>
    public Transform slotsContainer;
    private Image[] slotIcons;
    private TextMeshProUGUI[] slotAmounts;

    /// <summary>
    /// When showAllItems is true, every item is opaque and clickable; otherwise only items of
    /// currentTab are. Opening the panel resets to show all, and a tab button switches to filtered
    /// mode.
    /// </summary>
    private ItemData.ItemCategory currentTab;
    private bool showAllItems = true;

    [Header("悬浮操作菜单")]
    public GameObject floatingMenu;
    public Button useButton;
    public TextMeshProUGUI useButtonText;
    public Button dropButton;
    /// <summary>
    /// Cell whose floating menu is open, or -1. RefreshUI resets it, so any redraw cancels the
    /// selection.
    /// </summary>
    private int selectedSlotIndex = -1;

    [Header("左侧：装备槽引用")]
    public Button weaponSlotBtn;
    public Image weaponSlotIcon;
    public Button skinSlotBtn;
    public Image skinSlotIcon;
    public Button vehicleSlotBtn;
    public Image vehicleSlotIcon;

    [Header("左侧：已装备数据")]
    public InventorySlotData equippedWeapon;
    public InventorySlotData equippedSkin;
    public InventorySlotData equippedVehicle;

    [Header("物品详情面板")]
    public GameObject itemDetailPanel;
    public TextMeshProUGUI itemDetailNameText;
    public TextMeshProUGUI itemDetailDescText;

    [Header("左侧：属性文本")]
    public TextMeshProUGUI statsText;
    /// <summary>
    /// Looked up in Start from the Player-tagged object; the stat text, item effects and shop
    /// purchases read or change them.
    /// </summary>
    private PlayerStats playerStats;
    private PlayerCombat playerCombat;
    private PlayerControllerWASD playerMove;

    [Header("熊大专属商店")]
    public GameObject xiongDaEntranceBtn;
    public GameObject xiongDaShopPanel;
    public Button xiongDaBuyAttackBtn;
    public Button xiongDaBuySanityBtn;
    public Button xiongDaBuyHPBtn;
    public Button xiongDaReturnBtn;

    [Header("熊大商店数据 (从Excel导入)")]
    public long xdAttackCost = 100000000;
    public float xdAttackAdd = 1f;
    public long xdSanityCost = 100000000;
    public float xdSanityAdd = 1f;
    public long xdHPCost = 100000000;
    public float xdHPAdd = 1f;

    void Awake()
    {
        Instance = this;
        // RefreshUI later walks indices below maxGridSlots in both this array and slotIcons, so
        // the two sizes must line up.
        inventoryArray = new InventorySlotData[maxGridSlots];

        // Each child is cached once here. A missing Icon child throws and stops Awake; a missing
        // AmountText only leaves a null entry that RefreshUI skips.
        slotIcons = new Image[slotsContainer.childCount];
        slotAmounts = new TextMeshProUGUI[slotsContainer.childCount];
        for (int i = 0; i < slotsContainer.childCount; i++)
        {
            Transform slot = slotsContainer.GetChild(i);
            slotIcons[i] = slot.Find("Icon").GetComponent<Image>();

            Transform amtTransform = slot.Find("AmountText");
            if (amtTransform != null)
                slotAmounts[i] = amtTransform.GetComponent<TextMeshProUGUI>();

            // Copied to a local so each listener captures its own cell index, not the loop
            // variable's final value.
            int index = i;
            slot.GetComponent<Button>().onClick.AddListener(() => OnSlotClicked(index));
        }

        // 在切换 Tab 前，保存 Inspector 里设置的完美大小
        if (slotIcons.Length > 0 && slotIcons[0] != null)
            defaultSlotSize = slotIcons[0].rectTransform.sizeDelta;
        // Read before RefreshUI can call SetNativeSize on this icon, so it keeps the size set in
        // the scene.
        if (weaponSlotIcon != null)
            defaultEquipSlotSize = weaponSlotIcon.rectTransform.sizeDelta;

        for (int i = 0; i < tabButtons.Length; i++)
        {
            int index = i;
            // Button i selects the category whose enum value is i, so tabButtons must follow the
            // ItemCategory order.
            tabButtons[i].onClick.AddListener(() => SwitchTab((ItemData.ItemCategory)index));
        }

        if (returnButton != null)
        {
            Button rBtn = returnButton.GetComponent<Button>();
            if (rBtn != null)
            {
                rBtn.onClick.RemoveAllListeners(); // 强制清除外部残留的监听
                rBtn.onClick.AddListener(ToggleInventory);
            }
        }

        // Clicking an equipment slot unequips into cell 0; if cell 0 is taken, the first empty
        // cell is used instead, and a click never swaps with the item in cell 0.
        if (weaponSlotBtn != null) weaponSlotBtn.onClick.AddListener(() => UnequipItemToSpecificSlot(ItemData.ItemCategory.Weapon, 0, false));
        if (skinSlotBtn != null) skinSlotBtn.onClick.AddListener(() => UnequipItemToSpecificSlot(ItemData.ItemCategory.Skin, 0, false));
        if (vehicleSlotBtn != null)
            vehicleSlotBtn.onClick.AddListener(() => UnequipItemToSpecificSlot(ItemData.ItemCategory.Vehicle, 0, false));
        // Both start hidden. The panel's active state is what ToggleInventory flips, and what
        // TryAddItem and ConsumeItem check before redrawing.
        floatingMenu.SetActive(false);
        inventoryPanel.SetActive(false);

        // --- 熊大商店初始化 ---
        if (xiongDaEntranceBtn != null)
        {
            Button xdBtn = xiongDaEntranceBtn.GetComponent<Button>();
            xdBtn.onClick.AddListener(OpenXiongDaShop);
        }
        if (xiongDaReturnBtn != null) xiongDaReturnBtn.onClick.AddListener(CloseXiongDaShop);

        // The numbers 1, 2 and 3 select attack, sanity and health in BuyXiongDaStat.
        if (xiongDaBuyAttackBtn != null) xiongDaBuyAttackBtn.onClick.AddListener(() => BuyXiongDaStat(1));
        if (xiongDaBuySanityBtn != null) xiongDaBuySanityBtn.onClick.AddListener(() => BuyXiongDaStat(2));
        if (xiongDaBuyHPBtn != null) xiongDaBuyHPBtn.onClick.AddListener(() => BuyXiongDaStat(3));

        if (xiongDaShopPanel != null) xiongDaShopPanel.SetActive(false);
    }

    // ==========================================
    // ================ 核心逻辑 =================
    // ==========================================

    void Start()
    {
        // Runs after every Awake. Without a Player-tagged object, the three references stay null
        // and UpdateStatsText returns early.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            playerStats = player.GetComponent<PlayerStats>();
            playerCombat = player.GetComponent<PlayerCombat>();
            playerMove = player.GetComponent<PlayerControllerWASD>();
            // Rebuilds the stat text on every level-up, even while the panel is closed.
            playerStats.OnLevelUp += UpdateStatsText;
        }
    }

    void Update()
    {
        // 引导期间锁定背包快捷键（按 I 无响应）
        if (TutorialManager.IsInventoryLocked) return;
        if ((Keyboard.current != null && Keyboard.current.iKey.wasPressedThisFrame) || MobileInventoryButton.WasPressedThisFrame)
            ToggleInventory();
    }

    // 尝试往背包添加物品
    public bool TryAddItem(ItemData item)
    {
        // 1. 优先堆叠进入已有的消耗品格子
        if (item.maxStack > 1)
        {
            // Stackable items first try existing cells in index order; a cell qualifies when its
            // CanAdd accepts one more unit of this item.
            for (int i = 0; i < maxGridSlots; i++)
            {
                if (inventoryArray[i] != null && inventoryArray[i].CanAdd(item, 1))
                {
                    // 打印正在堆叠的格子与数量
                    Debug.Log($"格索引 {i}: 物品={inventoryArray[i].itemData.itemName}, 数量={inventoryArray[i].amount}");

                    // Adds one unit and returns before the reset below, so pendingBuyTargetIndex
                    // stays set when the item merges into an existing stack.
                    inventoryArray[i].AddAmount(1);
                    if (inventoryPanel.activeSelf) RefreshUI(); // 如果面板开着就刷新
                    return true;
                }
            }
        }

        // 如果有指定的购买格子，优先放过去
        if (pendingBuyTargetIndex >= 0 && pendingBuyTargetIndex < maxGridSlots && inventoryArray[pendingBuyTargetIndex] == null)
        {
            // The target must be in range and still empty. With a target of 7, a free cell 7 gets
            // the item even if cells 0 to 6 are also free.
            inventoryArray[pendingBuyTargetIndex] = new InventorySlotData(item, 1);
            pendingBuyTargetIndex = -1; // 放完立刻清除标记，不准遗留！
            if (inventoryPanel.activeSelf) RefreshUI();
            return true;
        }

        // 如果程序走到这里，说明没能放到指定格子（被挤了），也要重置标记！
        pendingBuyTargetIndex = -1;

        // 2. 寻找空格子 (包含：不可堆叠物、装备、或没有空间的消耗品)
        for (int i = 0; i < maxGridSlots; i++)
        {
            // The first null cell in index order receives a new one-unit slot.
            if (inventoryArray[i] == null)
            {
                inventoryArray[i] = new InventorySlotData(item, 1);
                if (inventoryPanel.activeSelf) RefreshUI();
                return true;
            }
        }

        // Reached only when every cell holds something; the item is not stored and the caller gets
        // false.
        Debug.Log("<color=red>背包已满！</color>");
        pendingBuyTargetIndex = -1; // 包满了没放进去，也要重置
        return false;
    }

    // 处理拖拽逻辑的入口
    public void HandleDragDrop(DragDropSlot source, DragDropSlot target)
    {
        // --- 从商店拖出物品到背包 ---
        if (source.type == DragDropSlot.SlotType.Merchant && target.type == DragDropSlot.SlotType.Inventory)
        {
            // Merchant-to-grid drops pass both indices to MerchantController, and this path
            // returns before the RefreshUI at the end.
            if (MerchantController.Instance != null)
            {
                MerchantController.Instance.OnDragItemToInventory(source.slotIndex, target.slotIndex);
            }
            return;
        }

        if (source.type == DragDropSlot.SlotType.Inventory && target.type == DragDropSlot.SlotType.Inventory)
        {
            InventorySlotData sourceSlot = inventoryArray[source.slotIndex];
            InventorySlotData targetSlot = inventoryArray[target.slotIndex];

            if (sourceSlot == null) return;

            // Equal ItemData references in a stackable target merge. With maxStack 5, a target of
            // 3 and a source of 4, space is 2, so the target becomes 5 and the source keeps 2. A
            // full target or a different item swaps the cells; a null target turns the swap into a
            // plain move.
            if (targetSlot != null && targetSlot.itemData == sourceSlot.itemData && targetSlot.itemData.maxStack > 1)
            {
                int space = targetSlot.itemData.maxStack - targetSlot.amount;
                if (space > 0)
                {
                    int amountToMove = Mathf.Min(space, sourceSlot.amount);
                    targetSlot.AddAmount(amountToMove);
                    sourceSlot.RemoveAmount(amountToMove);
                    // A source emptied by the merge is set to null, so no zero-amount slot stays
                    // in the grid.
                    if (sourceSlot.amount <= 0) inventoryArray[source.slotIndex] = null;
                }
                else
                {
                    inventoryArray[source.slotIndex] = targetSlot;
                    inventoryArray[target.slotIndex] = sourceSlot;
                }
            }
            else
            {
                inventoryArray[source.slotIndex] = targetSlot;
                inventoryArray[target.slotIndex] = sourceSlot;
            }
        }
        else if (source.type == DragDropSlot.SlotType.Inventory)
        {
            InventorySlotData sourceSlot = inventoryArray[source.slotIndex];
            if (sourceSlot == null) return;

            // Equipping happens only when the item's category matches the slot it was dropped on;
            // a mismatch changes nothing but still redraws.
            if (target.type == DragDropSlot.SlotType.Weapon && sourceSlot.itemData.category == ItemData.ItemCategory.Weapon)
            {
                EquipItemFromSlot(source.slotIndex);
            }
            else if (target.type == DragDropSlot.SlotType.Skin && sourceSlot.itemData.category == ItemData.ItemCategory.Skin)
            {
                EquipItemFromSlot(source.slotIndex);
            }
            else if (target.type == DragDropSlot.SlotType.Vehicle && sourceSlot.itemData.category == ItemData.ItemCategory.Vehicle)
            {
                EquipItemFromSlot(source.slotIndex);
            }
        }
        else if (target.type == DragDropSlot.SlotType.Inventory)
        {
            // Maps the dragged-from equip slot to its category. Any other source type keeps
            // Consumable, which matches no equipped field, so the unequip call returns without
            // effect.
            ItemData.ItemCategory sourceCategory = ItemData.ItemCategory.Consumable;
            if (source.type == DragDropSlot.SlotType.Weapon) sourceCategory = ItemData.ItemCategory.Weapon;
            else if (source.type == DragDropSlot.SlotType.Skin) sourceCategory = ItemData.ItemCategory.Skin;
            else if (source.type == DragDropSlot.SlotType.Vehicle) sourceCategory = ItemData.ItemCategory.Vehicle;

            // Uses the default swap behaviour: dropping onto a cell that holds the same category
            // equips that item instead of unequipping into a free cell.
            UnequipItemToSpecificSlot(sourceCategory, target.slotIndex);
        }

        // Redraws on every path except the merchant one, including drops that changed nothing.
        RefreshUI();
    }

    /// <summary>
    /// Puts a one-unit copy of the cell's item into its category's equip field and takes one unit
    /// off the cell. Any previously equipped slot is written back into that same cell. The grid is
    /// not redrawn here; callers run RefreshUI afterwards.
    /// </summary>
    private void EquipItemFromSlot(int invIndex)
    {
        InventorySlotData slot = inventoryArray[invIndex];
        ItemData itemToEquip = slot.itemData;
        InventorySlotData oldEquipSlot = null;

        if (itemToEquip.category == ItemData.ItemCategory.Weapon)
        {
            if (equippedWeapon != null && equippedWeapon.itemData != null) oldEquipSlot = equippedWeapon;
            equippedWeapon = new InventorySlotData(itemToEquip, 1);
        }
        else if (itemToEquip.category == ItemData.ItemCategory.Skin)
        {
            if (equippedSkin != null && equippedSkin.itemData != null) oldEquipSlot = equippedSkin;
            equippedSkin = new InventorySlotData(itemToEquip, 1);

            // The equipped skin's icon becomes the player's portrait; unequipping a skin leaves
            // the portrait unchanged.
            if (playerStats != null) playerStats.playerPortrait = itemToEquip.icon;
        }
        // --- 处理载具装备 ---
        else if (itemToEquip.category == ItemData.ItemCategory.Vehicle)
        {
            if (equippedVehicle != null && equippedVehicle.itemData != null) oldEquipSlot = equippedVehicle;
            equippedVehicle = new InventorySlotData(itemToEquip, 1);

            // 触发载具实际变化（模型、速度、图层）
            if (playerStats != null)
            {
                VehicleController vc = playerStats.GetComponent<VehicleController>();
                if (vc != null)
                {
                    vc.SwitchVehicle(itemToEquip);
                }
            }
        }

        // The removal runs before the old equipment is placed. Equipping a lone sword while an axe
        // is equipped first empties the cell, then puts the axe there.
        slot.RemoveAmount(1);
        if (slot.amount <= 0) inventoryArray[invIndex] = null;
        if (oldEquipSlot != null) inventoryArray[invIndex] = oldEquipSlot;

        // Recomputed after the equip fields change, so the calculation sees the new gear; the stat
        // text follows.
        if (playerStats != null) playerStats.RecalculateEquipmentStats();
        UpdateStatsText();
    }

    // 脱下装备时，清空装备槽，并把物品送入你拖拽瞄准的背包格子里
    private void UnequipItemToSpecificSlot(ItemData.ItemCategory category, int targetInvIndex, bool swapOnSameCategory = true)
    {
        // The equipped slot object itself goes into the grid with its data and amount. The equip
        // field is cleared only after placement succeeds.
        InventorySlotData unequipSlot = null;

        // 1. 判断你要脱的是哪个装备，并拿在手里
        if (category == ItemData.ItemCategory.Weapon && equippedWeapon != null && equippedWeapon.itemData != null)
        {
            unequipSlot = equippedWeapon;
        }
        else if (category == ItemData.ItemCategory.Skin && equippedSkin != null && equippedSkin.itemData != null)
        {
            unequipSlot = equippedSkin;
        }
        else if (category == ItemData.ItemCategory.Vehicle && equippedVehicle != null && equippedVehicle.itemData != null)
        {
            unequipSlot = equippedVehicle;
        }

        if (unequipSlot == null) return; // 如果手插空气没装备，直接退出

        // 2. 核心逻辑：检查你拖拽的目标格子里有没有别的东西
        if (inventoryArray[targetInvIndex] != null && inventoryArray[targetInvIndex].itemData != null)
        {
            // 【情况A：手上已经穿了衣服，又把脱下的这件拖到了另一件上面】
            // 这就变成了“换装”动作。
            if (swapOnSameCategory && inventoryArray[targetInvIndex].itemData.category == category)
            {
                // EquipItemFromSlot equips the target's item and writes the currently equipped
                // slot into that cell, so the two trade places.
                EquipItemFromSlot(targetInvIndex); // 直接把你拖到目标格子里的那件换上！（原地完成换装）
                return; // 此时不需要脱原来的衣服了，直接跳出
            }
            else
            {
                // 【情况B：普通脱下，但你拖到的目标格子里有别的东西（比如你脱下兰博基尼，却往物品格子里拖了一瓶蜗牛）】
                // 解决办法：让脱下的这件衣服自动寻找背包中“任意一个真正的空格子”
                bool foundOtherSpace = false;
                // The fallback ignores the chosen cell and takes the first null cell in index
                // order.
                for (int i = 0; i < maxGridSlots; i++)
                {
                    if (inventoryArray[i] == null)
                    {
                        inventoryArray[i] = unequipSlot;
                        foundOtherSpace = true;
                        break;
                    }
                }

                // 如果背包竟然一格空的都没有了（极端满包状态）
                if (!foundOtherSpace)
                {
                    // Returning here leaves the item equipped and skips the stat recalculation and
                    // the redraw.
                    Debug.LogWarning("<color=red>背包已满，无法脱下装备！</color>");
                    return; // 禁止脱装备
                }
            }
        }
        else
        {
            // 【情况C：你直接把脱下的东西，放到了一个完全真正的空格子干净的格子里】
            inventoryArray[targetInvIndex] = unequipSlot;
        }

        // 3. 脱下成功后，把装备插槽清空
        if (category == ItemData.ItemCategory.Weapon)
        {
            equippedWeapon = null;
        }
        else if (category == ItemData.ItemCategory.Skin)
        {
            equippedSkin = null;
        }
        else if (category == ItemData.ItemCategory.Vehicle)
        {
            equippedVehicle = null;
            // Only the vehicle gets an outside reset when cleared; the weapon and skin fields are
            // simply nulled.
            if (playerStats != null)
            {
                VehicleController vc = playerStats.GetComponent<VehicleController>();
                if (vc != null)
                {
                    vc.SwitchVehicle(null); //  通知小车重置为默认状态
                }
            }
        }

        // 4. 最后刷新数值显示
        if (playerStats != null) playerStats.RecalculateEquipmentStats();
        UpdateStatsText();
        RefreshUI();
    }

    // --- 开关背包 ---
    public void ToggleInventory()
    {
        // The panel's active state is the only open flag. Opening sets Time.timeScale to 0, resets
        // the filter to show all and redraws; closing sets it back to 1.
        bool newState = !inventoryPanel.activeSelf;
        inventoryPanel.SetActive(newState);
        // When both are assigned, the HUD pause button and the return button are shown
        // alternately, so only one is visible at a time.
        if (pauseButton_HUD != null) pauseButton_HUD.SetActive(!newState);
        if (returnButton != null) returnButton.SetActive(newState);

        if (newState)
        {
            Time.timeScale = 0;
            showAllItems = true;
            UpdateStatsText();
            RefreshUI();
        }
        else Time.timeScale = 1;
    }

    /// <summary>
    /// Turns filtering on; RefreshUI dims items outside newTab, and OnSlotClicked ignores them.
    /// </summary>
    public void SwitchTab(ItemData.ItemCategory newTab) { showAllItems = false; currentTab = newTab; RefreshUI(); }

    // 将数据直接写入左侧装备槽
    public void RefreshUI()
    {
        // Closing the menu and clearing the selection here means any redraw, including one from a
        // pickup while open, cancels an open menu.
        if (floatingMenu != null) floatingMenu.SetActive(false);
        selectedSlotIndex = -1;

        // 1. 刷新右侧格子 (按索引遍历)
        for (int i = 0; i < maxGridSlots; i++)
        {
            InventorySlotData slot = inventoryArray[i];
            if (slot != null && slot.itemData != null)
            {
                slotIcons[i].sprite = slot.itemData.icon;
                // The four listed vehicle names get the cached default size scaled by
                // lamboScaleMultiplier; every other icon takes its sprite's native pixel size.
                if (slot.itemData.itemName == "兰博基尼" || slot.itemData.itemName == "铁皮车" || slot.itemData.itemName == "AE86" || slot.itemData.itemName == "小米跑车")
                {
                    slotIcons[i].rectTransform.sizeDelta = defaultSlotSize * lamboScaleMultiplier;
                }
                else
                {
                    slotIcons[i].SetNativeSize();
                }

                //  高光直接在这里点亮或变灰
                if (showAllItems || slot.itemData.category == currentTab) slotIcons[i].color = Color.white;
                else slotIcons[i].color = new Color(1, 1, 1, 0.3f);

                // Counts show only above 1: an amount of 3 shows x3, and a single item shows
                // nothing.
                if (slotAmounts[i] != null)
                {
                    slotAmounts[i].text = slot.amount > 1 ? $"x{slot.amount}" : "";
                    slotAmounts[i].gameObject.SetActive(slot.amount > 1);
                }
            }
            else
            {
                // Empty cells keep their Image component but become fully transparent.
                slotIcons[i].sprite = null;
                slotIcons[i].color = new Color(1, 1, 1, 0);
                if (slotAmounts[i] != null) slotAmounts[i].gameObject.SetActive(false);
            }
        }

        // 2. 独立刷新装备槽 (防止被放入背包格子遍历循环影响)
        if (weaponSlotIcon != null)
        {
            bool active = equippedWeapon != null && equippedWeapon.itemData != null;
            weaponSlotIcon.sprite = active ? equippedWeapon.itemData.icon : null;
            weaponSlotIcon.color = active ? Color.white : new Color(1, 1, 1, 0);
            // Only the one listed name is exempt here: that icon falls back to the cached frame
            // size, and every other weapon icon takes its native size.
            if (active)
            {
                // 只有当装备名字不是“兰博基尼”时，才放大它！
                if (equippedWeapon.itemData.itemName != "兰博基尼")
                {
                    weaponSlotIcon.SetNativeSize();
                }
                else
                {
                    // 如果是兰博基尼，就把它强制恢复成 Inspector 里设置的标准画框大小！
                    weaponSlotIcon.rectTransform.sizeDelta = defaultEquipSlotSize;
                }
            }
        }

        // Follows the same rule as the weapon slot: the one listed name uses the cached frame
        // size, and everything else its native size.
        if (skinSlotIcon != null)
        {
            bool active = equippedSkin != null && equippedSkin.itemData != null;
            skinSlotIcon.sprite = active ? equippedSkin.itemData.icon : null;
            skinSlotIcon.color = active ? Color.white : new Color(1, 1, 1, 0);
            if (active)
            {
                if (equippedSkin.itemData.itemName != "兰博基尼")
                {
                    skinSlotIcon.SetNativeSize();
                }
                else
                {
                    skinSlotIcon.rectTransform.sizeDelta = defaultEquipSlotSize;
                }
            }
        }

        // --- 载具槽刷新 ---
        if (vehicleSlotIcon != null)
        {
            bool active = equippedVehicle != null && equippedVehicle.itemData != null;
            vehicleSlotIcon.sprite = active ? equippedVehicle.itemData.icon : null;
            vehicleSlotIcon.color = active ? Color.white : new Color(1, 1, 1, 0);
            if (active)
            {
                //  如果是这几种跑车，按 Inspector 里设定的大小乘以定制比例！
                if (equippedVehicle.itemData.itemName == "兰博基尼" || equippedVehicle.itemData.itemName == "铁皮车" || equippedVehicle.itemData.itemName == "AE86" || equippedVehicle.itemData.itemName == "小米跑车")
                {
                    // With a cached 80×80 frame and the default multiplier, the vehicle icon
                    // becomes 96×48.
                    vehicleSlotIcon.rectTransform.sizeDelta = defaultEquipSlotSize * lamboScaleMultiplier;
                }
                else
                {
                    vehicleSlotIcon.SetNativeSize();
                }
            }
        }
        // --- 刷新熊大商店入口按钮 ---
        if (xiongDaEntranceBtn != null && playerStats != null)
        {
            // Visibility follows the player's unlock flag, so the entrance appears only after a
            // redraw that sees it set.
            xiongDaEntranceBtn.SetActive(playerStats.isXiongDaShopUnlocked);

        }
    }

    /// <summary>
    /// Rebuilds the whole stats block. Apart from the playerStats check, it dereferences
    /// playerCombat, playerMove and statsText, so all three must be set.
    /// </summary>
    void UpdateStatsText()
    {
        if (playerStats == null) return;
        // Sanity is rounded to a whole number for display; the other values print as stored.
        statsText.text =
            $"<size=120%><b>Lv: {playerStats.level}</b></size>\n" +
            $"<color=#FFD700>EXP: {playerStats.currentExp} / {playerStats.maxExpToNextLevel}</color>\n\n" +
            $"生命值: {playerStats.currentHealth} / {playerStats.maxHealth}\n" +
            $"精神值: {Mathf.RoundToInt(playerStats.currentSanity)} / {playerStats.maxSanity}\n" +
            $"攻击力: {playerCombat.currentDamage}\n" +
            $"移速: {playerMove.moveSpeed}";
    }

    /// <summary>
    /// Opens the action menu only for a cell that holds an item visible under the current filter;
    /// empty and dimmed cells ignore clicks.
    /// </summary>
    private void OnSlotClicked(int index)
    {
        InventorySlotData slot = inventoryArray[index];
        if (slot == null || slot.itemData == null) return;
        if (!showAllItems && slot.itemData.category != currentTab) return;

        selectedSlotIndex = index;
        Transform slotTransform = slotsContainer.GetChild(index);
        // The menu sits at a fixed offset of 60 right and 40 down from the cell's position.
        floatingMenu.transform.position = slotTransform.position + new Vector3(60, -40, 0);
        floatingMenu.SetActive(true);

        // Consumables get the use label and every other category the equip label, matching the
        // branch UseSelectedItem takes.
        useButtonText.text = (slot.itemData.category == ItemData.ItemCategory.Consumable) ? "使用" : "装备";

        // Listeners are cleared before adding, so repeated clicks don't pile up handlers and one
        // press runs one action.
        useButton.onClick.RemoveAllListeners();
        useButton.onClick.AddListener(UseSelectedItem);

        dropButton.onClick.RemoveAllListeners();
        dropButton.onClick.AddListener(DropSelectedItem);

        // 显示右侧详情面板
        if (itemDetailPanel != null) itemDetailPanel.SetActive(true);
        if (itemDetailNameText != null) itemDetailNameText.text = slot.itemData.itemName;
        if (itemDetailDescText != null) itemDetailDescText.text = slot.itemData.description;
    }

    /// <summary>
    /// Takes one unit from the selected cell through ConsumeItem; nothing is spawned in the world.
    /// </summary>
    private void DropSelectedItem()
    {
        if (selectedSlotIndex == -1) return;
        ConsumeItem(inventoryArray[selectedSlotIndex]);
    }

    private void UseSelectedItem()
    {
        if (selectedSlotIndex == -1) return;
        InventorySlotData slot = inventoryArray[selectedSlotIndex];
        ItemData item = slot.itemData;

        // Consumables apply their effect; any other category is equipped from the selected cell.
        if (item.category == ItemData.ItemCategory.Consumable)
        {
            // Throwable effects close the panel, which restores time, and hand the slot to
            // PrepareThrow. No unit is removed here, and the redraw below is skipped.
            if (item.effectType == ItemData.EffectType.SlowSnail || item.effectType == ItemData.EffectType.DamageEnemy)
            {
                ToggleInventory();
                playerCombat.PrepareThrow(slot);
                return;
            }
            if (item.effectType == ItemData.EffectType.StunSnail)
            {
                // SpawnPhysicalItem toggles the panel itself, so the panel closes before the item
                // appears at the player and one unit is consumed.
                SpawnPhysicalItem(item, false, Vector3.zero);
                ConsumeItem(slot);
            }
            else
            {
                ApplyInstantEffect(item);
                ConsumeItem(slot);
            }
        }
        else EquipItemFromSlot(selectedSlotIndex);

        RefreshUI(); UpdateStatsText();
    }

    // 消耗时针对具体索引格子减 1
    public void ConsumeItem(InventorySlotData slot)
    {
        // Cells are matched by slot reference, not by item type, so other stacks of the same item
        // are untouched. Every cell holding this reference is cleared once it is empty; a slot not
        // in the grid only loses the unit.
        slot.RemoveAmount(1);
        // 如果这瓶药扔没了，在当前的 inventoryArray 里，把这个具体的格子清空为 null
        if (slot.amount <= 0)
        {
            for (int i = 0; i < maxGridSlots; i++)
            {
                if (inventoryArray[i] == slot) // 使用引用相等判断，精准定位那个格子
                {
                    inventoryArray[i] = null;
                    Debug.Log($"格子 {i} 已彻底清空并设为 null");
                }
            }
        }
        if (inventoryPanel.activeSelf) RefreshUI();
        // The stat text is rebuilt even when the panel is hidden.
        UpdateStatsText();
    }

    private void SpawnPhysicalItem(ItemData item, bool isThrown, Vector3 targetPos)
    {
        // Toggles rather than closes, so it hides the panel only when called while it is open, as
        // UseSelectedItem does.
        ToggleInventory();
        GameObject itemObj = Instantiate(item.entityPrefab, playerStats.transform.position, Quaternion.identity);
        ItemEntity itemScript = itemObj.GetComponent<ItemEntity>();
        if (itemScript != null) itemScript.Initialize(item, isThrown, targetPos);
    }

    private void ApplyInstantEffect(ItemData item)
    {
        Vector3 pPos = playerStats.transform.position;
        // The HUD can be absent; effects still apply, and only the floating text is skipped.
        HUDController hud = UIManager.Instance?.hudController;

        // Effect types without a case here do nothing.
        switch (item.effectType)
        {
            case ItemData.EffectType.PermMaxHP_Speed:
                // The first value is truncated to an int before adding, so 12.7 adds 12 to both
                // max and current health.
                playerStats.maxHealth += (int)item.effectValue;
                playerStats.currentHealth += (int)item.effectValue;
                playerMove.baseMoveSpeed += item.effectValue2;

                // 立刻刷新一遍动态装备属性
                if (playerStats != null) playerStats.RecalculateEquipmentStats();

                if (hud != null)
                {
                    if (item.effectValue > 0) hud.ShowFloatingText($"最大生命值 +{item.effectValue}", Color.green, pPos);
                    if (item.effectValue2 > 0) hud.ShowFloatingText($"移动速度 +{item.effectValue2}", Color.cyan, pPos);
                }
                break;
            case ItemData.EffectType.PermAttack:
                playerCombat.baseDamage += item.effectValue;

                // 同理，刷新装备属性
                if (playerStats != null) playerStats.RecalculateEquipmentStats();

                if (hud != null) hud.ShowFloatingText($"攻击力 +{item.effectValue}", new Color(1f, 0.5f, 0f), pPos);
                break;
            case ItemData.EffectType.PermMaxSanity:
                playerStats.maxSanity += item.effectValue;
                playerStats.currentSanity += item.effectValue;
                if (hud != null) hud.ShowFloatingText($"最大精神值 +{item.effectValue}", new Color(0.7f, 0.3f, 1f), pPos);
                break;
            case ItemData.EffectType.HealOverTime:
                // The total is a percentage of max health: max 200 with effectValue 25 heals 50
                // over effectDuration seconds.
                StartCoroutine(HealOverTimeRoutine(playerStats.maxHealth * (item.effectValue / 100f), item.effectDuration));
                break;
            case ItemData.EffectType.TempSpeed:
                StartCoroutine(TempSpeedRoutine(item.effectValue, item.effectDuration));
                break;
        }
    }

    /// <summary>
    /// Sums amounts over every cell holding this ItemData, so split stacks count together; a count
    /// of 0 or less always returns true.
    /// </summary>
    public bool HasItem(ItemData item, int count)
    {
        int total = 0;
        for (int i = 0; i < maxGridSlots; i++)
        {
            if (inventoryArray[i] != null && inventoryArray[i].itemData == item)
                total += inventoryArray[i].amount;
        }
        return total >= count;
    }

    public void ConsumeSpecificItem(ItemData item, int count)
    {
        // Removes units from matching cells in index order, emptying smaller stacks as it meets
        // them. Stacks of 2 and 5 with a count of 4 clear the first and leave 3 in the second.
        // Availability is not checked: with fewer units than count, every matching cell is
        // cleared, which is why HasItem exists alongside it.
        int toRemove = count;
        for (int i = 0; i < maxGridSlots; i++)
        {
            InventorySlotData slot = inventoryArray[i];
            if (slot != null && slot.itemData == item)
            {
                if (slot.amount >= toRemove)
                {
                    slot.RemoveAmount(toRemove);
                    if (slot.amount <= 0) inventoryArray[i] = null;
                    break;
                }
                else
                {
                    toRemove -= slot.amount;
                    inventoryArray[i] = null;
                }
            }
        }
        if (inventoryPanel.activeSelf) RefreshUI();
        UpdateStatsText();
    }

    IEnumerator HealOverTimeRoutine(float totalHeal, float duration)
    {
        // Heals in whole points. Healing accumulates each frame, and the integer part is applied
        // once it reaches 1. For example, 50 over 10 seconds is 5 per second, about 0.08 per frame
        // at 60 frames per second, so a point lands about every 12 frames.
        float healPerSecond = totalHeal / duration;
        float elapsed = 0;
        float fractionalHeal = 0;
        // Uses scaled deltaTime, so the heal stalls while the open inventory has time paused. A
        // duration of 0 or less skips the loop, and nothing is healed.
        while (elapsed < duration)
        {
            fractionalHeal += healPerSecond * Time.deltaTime;
            if (fractionalHeal >= 1f)
            {
                int amountToHeal = Mathf.FloorToInt(fractionalHeal);
                // 使用可以抛出数字的方法恢复血量
                playerStats.ModifyHealth(amountToHeal);
                fractionalHeal -= amountToHeal;
            }
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The break limits this to a single pass, adding one point when more than 0.1 of a point
        // was left over.
        while (fractionalHeal > 0.1f)
        {
            // 使用可以抛出数字的方法恢复血量
            playerStats.ModifyHealth(1f);
            break;
        }
    }

    IEnumerator TempSpeedRoutine(float speedBoost, float duration)
    {
        // The same amount is added and later removed, so overlapping boosts stack and unwind
        // independently. WaitForSeconds uses scaled time, so time paused by the inventory extends
        // the boost.
        playerMove.tempSpeedBonus += speedBoost;
        yield return new WaitForSeconds(duration);
        playerMove.tempSpeedBonus -= speedBoost;
    }

    // ==========================================
    // ============== 熊大专属商店 ===============
    // ==========================================

    public void OpenXiongDaShop()
    {
        // Only shows the shop panel; it neither pauses time nor touches the inventory panel.
        if (xiongDaShopPanel != null) xiongDaShopPanel.SetActive(true);
    }

    public void CloseXiongDaShop()
    {
        if (xiongDaShopPanel != null) xiongDaShopPanel.SetActive(false);
    }

    void BuyXiongDaStat(int type)
    {
        // An unknown type keeps the cost at 0 and then matches no stat branch.
        long cost = 0;

        // 从面板变量中获取对应的费用
        if (type == 1) cost = xdAttackCost;
        else if (type == 2) cost = xdSanityCost;
        else if (type == 3) cost = xdHPCost;

        // The purchase needs playerStats and money of at least the cost; otherwise the click does
        // nothing.
        if (playerStats != null && playerStats.money >= cost)
        {
            playerStats.ModifyMoney(-cost);
            if (AudioManager.Instance != null) AudioManager.Instance.PlaySFX(AudioManager.Instance.sfxBuyItem, 1f);

            // 按照 Excel 导入的数值进行加成
            if (type == 1)
            {
                playerCombat.baseDamage += xdAttackAdd;
            }
            else if (type == 2)
            {
                playerStats.maxSanity += xdSanityAdd;
                playerStats.currentSanity += xdSanityAdd;
            }
            else if (type == 3)
            {
                playerStats.maxHealth += xdHPAdd;
                playerStats.currentHealth += xdHPAdd;
            }

            // Runs after the base value changes, as the instant item effects also do, and is
            // followed by a stat text rebuild; the grid is not redrawn.
            playerStats.RecalculateEquipmentStats();
            UpdateStatsText();
        }
    }
}
