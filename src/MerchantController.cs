/*
 * Runs a full-screen merchant shop. ShowMerchantUI takes a stock list and a purchase callback,
 * opens the panel, and fills the player-inventory grid from InventoryManager and the store grid
 * from that stock. Clicking a store slot or dragging it onto an inventory slot selects an item,
 * fills the detail area and stores a target slot in InventoryManager.pendingBuyTargetIndex, which
 * the inventory refresh draws as a half-transparent preview. Confirming passes the selected item
 * to the callback, and OnPurchaseSuccess takes the updated stock, clears the selection and redraws
 * both grids. Returning, or combat starting while the panel is open, cancels the pending buy and
 * hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class MerchantController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; if several instances exist, the last one to wake is the one kept here.
    /// </summary>
    public static MerchantController Instance;

    [Header("商人商店界面根面板")]
    public GameObject merchantShopPanel;     // 指向 Canvas 下的商店根空物体
    public GameObject pauseButton_HUD;       // 右上角的小战斗暂停按钮
    public GameObject returnButton_FullScreen; // 在商店全屏内一直存在的返回按钮

    [Header("商店左侧：我的背包区")]
    public TextMeshProUGUI shop_playerMoneyText;
    public Transform shop_playerInventoryGrid;

    [Header("商店右侧：商品区")]
    public Transform shop_storeGrid;

    [Header("商店中间：详情确认")]
    public GameObject shop_detailConfirmArea;
    public Image shop_detail_Icon;
    public TextMeshProUGUI shop_detail_Name;
    public TextMeshProUGUI shop_detail_Description;
    public TextMeshProUGUI shop_detail_PriceText;
    public Button shop_detail_ConfirmBuyButton;
    public Button shop_detail_CancelButton;

    /// <summary>
    /// Held by reference, not copied; store slot i always maps to currentStoreStock[i].
    /// </summary>
    private List<ItemData> currentStoreStock;
    /// <summary>
    /// Set by ShowMerchantUI; OnClickedConfirmBuy only invokes it, and this class itself changes
    /// neither money nor inventory.
    /// </summary>
    private Action<ItemData> onConfirmBuyAction;
    /// <summary>
    /// Null means nothing is pending, which also stops the inventory grid from drawing a preview.
    /// </summary>
    private ItemData selectedItemToBuy;
    private PlayerStats playerStats;

    /// <summary>
    /// Captured once in Start; each stays zero if its grid had no children, which makes the scaled
    /// icons zero-sized.
    /// </summary>
    private Vector2 shopStoreSlotSize;
    private Vector2 shopInvSlotSize;
    private Vector2 shopDetailSlotSize;
    [Header("特定物品定制比例")]
    public Vector2 lamboScaleMultiplier = new Vector2(1.2f, 0.8f); // 比如：宽度增大 20%，高度缩小 20%！你可以自己改这俩数

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Looked up once; if no tagged player is found, playerStats stays null and ShowMerchantUI
        // returns without opening.
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null) playerStats = playerObj.GetComponent<PlayerStats>();

        // 绑定按钮事件
        if (shop_detail_ConfirmBuyButton != null)
        {
            // RemoveAllListeners only drops listeners added from script, so Inspector-assigned
            // ones still run alongside this handler.
            shop_detail_ConfirmBuyButton.onClick.RemoveAllListeners();
            shop_detail_ConfirmBuyButton.onClick.AddListener(OnClickedConfirmBuy);
        }
        if (shop_detail_CancelButton != null)
        {
            shop_detail_CancelButton.onClick.RemoveAllListeners();
            shop_detail_CancelButton.onClick.AddListener(CancelPendingBuy);
        }

        // 绑定全屏模式内部的返回按钮
        if (returnButton_FullScreen != null)
        {
            Button returnBtn = returnButton_FullScreen.GetComponent<Button>();
            if (returnBtn != null)
            {
                returnBtn.onClick.RemoveAllListeners();
                returnBtn.onClick.AddListener(OnClickedReturnFromFullScreen);
            }
        }

        // 游戏初始状态下，全屏商店隐藏
        merchantShopPanel.SetActive(false);

        // Read before any refresh calls SetNativeSize on these icons, so the sizes are those of
        // the authored layout.
        if (shop_storeGrid.childCount > 0)
        {
            shopStoreSlotSize = shop_storeGrid.GetChild(0).Find("Icon").GetComponent<RectTransform>().sizeDelta;
        }
        if (shop_playerInventoryGrid.childCount > 0)
        {
            shopInvSlotSize = shop_playerInventoryGrid.GetChild(0).Find("Icon").GetComponent<RectTransform>().sizeDelta;
        }
        if (shop_detail_Icon != null)
        {
            shopDetailSlotSize = shop_detail_Icon.rectTransform.sizeDelta;
        }
    }

    /// <summary>
    /// Polled every frame; once isInCombat is true, the return handler hides the panel, so the log
    /// fires once per close.
    /// </summary>
    private void Update()
    {
        // 战斗中断拦截
        if (merchantShopPanel != null && merchantShopPanel.activeSelf)
        {
            if (playerStats != null && playerStats.isInCombat)
            {
                Debug.Log("<color=red>遇袭！强制关闭商店！</color>");
                OnClickedReturnFromFullScreen();
            }
        }
    }

    public void ShowMerchantUI(List<ItemData> merchantStock, Action<ItemData> onConfirmBuyCallback)
    {
        // Without PlayerStats there is no money to show, so the shop does not open.
        if (playerStats == null) return;

        // 激活全局商店的背景根面板
        merchantShopPanel.SetActive(true);
        
        // 激活模式内的返回按钮（因为我们背景透明，把按钮作为模块交给外界动态管控）
        if (returnButton_FullScreen != null) returnButton_FullScreen.SetActive(true);

        currentStoreStock = merchantStock;
        onConfirmBuyAction = onConfirmBuyCallback;
        // Clearing the selection and the pending index means a reopened shop starts with no
        // preview and the detail area hidden.
        selectedItemToBuy = null;

        if (InventoryManager.Instance != null)
        {
            InventoryManager.Instance.pendingBuyTargetIndex = -1;
        }

        shop_playerMoneyText.text = $"${playerStats.money}";
        RefreshShopPlayerInventoryGrid();
        RefreshShopStoreGrid();
        shop_detailConfirmArea.SetActive(false);
    }

    /// <summary>
    /// Shared by drag and click: selects the stock item, records a valid target slot, fills the
    /// detail area and redraws the inventory grid to show the preview.
    /// </summary>
    public void OnDragItemToInventory(int merchantSourceIndex, int invTargetIndex)
    {
        if (currentStoreStock == null || merchantSourceIndex >= currentStoreStock.Count) return;

        selectedItemToBuy = currentStoreStock[merchantSourceIndex];

        if (InventoryManager.Instance != null)
        {
            if (invTargetIndex >= 0 && invTargetIndex < InventoryManager.Instance.maxGridSlots)
            {
                InventorySlotData targetSlot = InventoryManager.Instance.inventoryArray[invTargetIndex];
                // A slot is accepted when empty or when CanAdd reports room for one unit; if
                // CanAdd returns false, or the index is outside 0..maxGridSlots-1 like the -1 a
                // click passes, the pending index is -1.
                if (targetSlot == null || targetSlot.CanAdd(selectedItemToBuy, 1))
                {
                    InventoryManager.Instance.pendingBuyTargetIndex = invTargetIndex;
                }
                else
                {
                    InventoryManager.Instance.pendingBuyTargetIndex = -1; 
                }
            }
            else
            {
                InventoryManager.Instance.pendingBuyTargetIndex = -1;
            }
        }

        shop_detail_Icon.sprite = selectedItemToBuy.icon;
        // The four listed names get the captured detail size times the multiplier; every other
        // item takes its sprite's native size.
        if (selectedItemToBuy.itemName == "兰博基尼" || selectedItemToBuy.itemName == "AE86" || selectedItemToBuy.itemName == "小米跑车" || selectedItemToBuy.itemName == "铁皮车") 
        {
            shop_detail_Icon.rectTransform.sizeDelta = shopDetailSlotSize * lamboScaleMultiplier;
        }
        else 
        {
            shop_detail_Icon.SetNativeSize();
        }
        shop_detail_Name.text = selectedItemToBuy.itemName;
        shop_detail_Description.text = selectedItemToBuy.description;
        
        // 价格与余额对比提示
        if (playerStats != null && playerStats.money < selectedItemToBuy.cost)
        {
            shop_detail_PriceText.text = $"<color=red>价格: ${selectedItemToBuy.cost} (余额不足)</color>";
        }
        else
        {
            shop_detail_PriceText.text = $"价格: ${selectedItemToBuy.cost}";
        }
        
        shop_detailConfirmArea.SetActive(true);

        RefreshShopPlayerInventoryGrid();
    }

    /// <summary>
    /// A click has no inventory target, so the pending index is cleared and -1 is passed, giving a
    /// detail view with no preview slot.
    /// </summary>
    private void OnClickedStoreItem(int index)
    {
        if (InventoryManager.Instance != null)
        {
            InventoryManager.Instance.pendingBuyTargetIndex = -1;
        }
        OnDragItemToInventory(index, -1);
    }

    /// <summary>
    /// After the two null checks it only invokes the callback; the detail area stays open until
    /// OnPurchaseSuccess or a cancel.
    /// </summary>
    private void OnClickedConfirmBuy()
    {
        Debug.Log($"<color=cyan>[商店排查 1]</color> 点击了确认购买按钮！当前选中的物品: {(selectedItemToBuy != null ? selectedItemToBuy.itemName : "空")}");

        if (selectedItemToBuy == null)
        {
            Debug.LogError("<color=red>[商店排查 终止]</color> 错误：选中的物品为空，无法购买！");
            return;
        }

        if (onConfirmBuyAction == null)
        {
            Debug.LogError("<color=red>[商店排查 终止]</color> 错误：回调函数为空！请检查 UIManager 是否成功把参数传了过来！");
            return;
        }

        Debug.Log("<color=cyan>[商店排查 2]</color> 准备呼叫 StoreBuilding 处理扣款...");
        onConfirmBuyAction.Invoke(selectedItemToBuy);
    }

    /// <summary>
    /// Also called on return, so closing the shop always drops the selection and the preview.
    /// </summary>
    private void CancelPendingBuy()
    {
        shop_detailConfirmArea.SetActive(false);
        selectedItemToBuy = null;
        if (InventoryManager.Instance != null)
        {
            InventoryManager.Instance.pendingBuyTargetIndex = -1;
        }
        RefreshShopPlayerInventoryGrid();
    }

    private void RefreshShopPlayerInventoryGrid()
    {
        if (InventoryManager.Instance == null) return;

        InventorySlotData[] backpackItems = InventoryManager.Instance.inventoryArray;
        int slotCount = shop_playerInventoryGrid.childCount;
        // -1 matches no slot index, so no preview is drawn.
        int tIndex = InventoryManager.Instance.pendingBuyTargetIndex;

        for (int i = 0; i < slotCount; i++)
        {
            Transform slotTransform = shop_playerInventoryGrid.GetChild(i);
            Image iconImage = slotTransform.Find("Icon").GetComponent<Image>();
            TextMeshProUGUI amountText = slotTransform.Find("AmountText")?.GetComponent<TextMeshProUGUI>();

            // The preview overrides whatever the backpack holds in that slot, drawn at half alpha
            // with its count hidden.
            if (i == tIndex && selectedItemToBuy != null)
            {
                iconImage.sprite = selectedItemToBuy.icon;
                if (selectedItemToBuy.itemName == "兰博基尼" || selectedItemToBuy.itemName == "AE86" || selectedItemToBuy.itemName == "铁皮车" || selectedItemToBuy.itemName == "小米跑车") {
                    iconImage.rectTransform.sizeDelta = shopInvSlotSize * lamboScaleMultiplier;
                }
                else {
                    iconImage.SetNativeSize();
                }
                iconImage.color = new Color(1, 1, 1, 0.5f);
                if (amountText != null) amountText.gameObject.SetActive(false);
            }
            else if (i < backpackItems.Length && backpackItems[i] != null && backpackItems[i].itemData != null)
            {
                iconImage.sprite = backpackItems[i].itemData.icon;
                // The listed items get a set size; other backpack icons go back to native size, as in
                // the store grid.
                if (backpackItems[i].itemData.itemName == "兰博基尼" || backpackItems[i].itemData.itemName == "AE86" || backpackItems[i].itemData.itemName == "铁皮车" || backpackItems[i].itemData.itemName == "小米跑车") {
                    iconImage.rectTransform.sizeDelta = shopInvSlotSize * lamboScaleMultiplier;
                }
                else {
                    iconImage.SetNativeSize();
                }
                iconImage.color = Color.white;
                if (amountText != null)
                {
                    // A stack of one shows no count; only amounts above one show "xN".
                    amountText.text = backpackItems[i].amount > 1 ? $"x{backpackItems[i].amount}" : "";
                    amountText.gameObject.SetActive(backpackItems[i].amount > 1);
                }
            }
            else
            {
                // Empty slots keep their Image component but are made fully transparent instead of
                // disabled.
                iconImage.sprite = null;
                iconImage.color = new Color(1, 1, 1, 0);
                if (amountText != null) amountText.gameObject.SetActive(false);
            }
        }
    }

    private void RefreshShopStoreGrid()
    {
        int gridCount = shop_storeGrid.childCount;
        for (int i = 0; i < gridCount; i++)
        {
            Transform slotTransform = shop_storeGrid.GetChild(i);
            Button slotButton = slotTransform.GetComponent<Button>();
            // Each store slot must carry a Button and an "Icon" child with an Image.
            Image icon = slotTransform.Find("Icon").GetComponent<Image>();

            // Cleared on every refresh so repeated refreshes do not pile click handlers onto one
            // slot.
            slotButton.onClick.RemoveAllListeners();

            if (i < currentStoreStock.Count)
            {
                ItemData stockItem = currentStoreStock[i];
                icon.sprite = stockItem.icon;
                if (stockItem.itemName == "兰博基尼" || stockItem.itemName == "铁皮车" || stockItem.itemName == "小米跑车" || stockItem.itemName == "AE86") {
                    // Store icons for the listed names are sized from the inventory slot size
                    // times the multiplier.
                    icon.rectTransform.sizeDelta = shopInvSlotSize * lamboScaleMultiplier;
                }
                else {
                    icon.SetNativeSize();
                }
                icon.color = Color.white;

                // A C# for loop shares one variable across iterations, so capturing i directly
                // would give every button the final value; the local copy fixes each button's own
                // index.
                int index = i;
                slotButton.onClick.AddListener(() => OnClickedStoreItem(index));
            }
            else
            {
                icon.sprite = null;
                icon.color = new Color(1, 1, 1, 0);
            }
        }
    }

    public void OnPurchaseSuccess(List<ItemData> updatedStoreStock)
    {
        // After the sound, the detail area is hidden and the selection cleared before the grids
        // are redrawn.
        AudioManager.Instance.PlaySFX(AudioManager.Instance.sfxBuyItem, 1f);

        shop_detailConfirmArea.SetActive(false);
        selectedItemToBuy = null;

        if (playerStats != null)
        {
            shop_playerMoneyText.text = $"${playerStats.money}";
        }

        // Redrawn with no selection, so the preview vanishes and the slot shows what
        // InventoryManager now holds.
        RefreshShopPlayerInventoryGrid();
        
        // The stock is swapped before the store refresh so slot indexes line up with the new list.
        currentStoreStock = updatedStoreStock;
        RefreshShopStoreGrid();
    }

    public void OnClickedReturnFromFullScreen()
    {
        // Cancelling first hides the detail area and resets the pending index to -1 before the
        // panel itself is hidden.
        CancelPendingBuy();

        // 彻底关闭全屏容器
        merchantShopPanel.SetActive(false);

        // 右上角按钮恢复显示
        if (pauseButton_HUD != null) pauseButton_HUD.SetActive(true);
    }
}
