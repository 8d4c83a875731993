/*
 * Sells a randomly drawn stock of items. The first interaction draws up to stockCount distinct
 * items from itemPool by spawnWeight and caches them, so later visits show the same list; every
 * interaction passes that cache to UIManager with OnConfirmBuyFromUI as the buy callback. A
 * purchase is charged only after the inventory accepts the item, after which the item leaves the
 * cache and the UI is refreshed with the shorter list.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreBuilding : InteractableBase
{
    public int buildingID;

    [Header("商店道具池")]
    public List<ItemData> itemPool;

    /// <summary>
    /// Number of draws, not a guaranteed count: each draw removes its pick, so the stock never
    /// exceeds the number of non-null entries in itemPool.
    /// </summary>
    public int stockCount = 9;

    [HideInInspector]
    public List<ItemData> cachedStockData = new List<ItemData>();

    /// <summary>
    /// Once true the stock is never redrawn, so bought items stay gone for the rest of this
    /// building's life.
    /// </summary>
    [HideInInspector]
    public bool hasGeneratedStock = false;

    protected override void OnInteract()
    {
        // 检查库存是否已经生成过
        if (!hasGeneratedStock)
        {
            // 只有第一次进入时，才触发 stockCount 次盲盒抽卡，结果存入本地
            cachedStockData = GetWeightedRandomItems(stockCount);
            hasGeneratedStock = true;
            Debug.Log($"<color=yellow>商店首次进货，9次盲盒机会中，抽中了 {cachedStockData.Count} 件商品。</color>");
        }

        // 无论是不是第一次，都把当前的本地库存传给 UI 显示
        UIManager.Instance.ShowMerchantUI(cachedStockData, OnConfirmBuyFromUI);
    }

    private void OnConfirmBuyFromUI(ItemData itemToBuy)
    {
        if (itemToBuy == null) return;

        Debug.Log($"<color=orange>[商店排查 3]</color> 建筑成功接收到了购买请求！准备处理物品：{itemToBuy.itemName}");

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null)
        {
            Debug.LogError("<color=red>[商店排查 终止]</color> 错误：场景中找不到标签为 'Player' 的物体！");
            return;
        }

        PlayerStats stats = player.GetComponent<PlayerStats>();
        if (stats == null)
        {
            Debug.LogError("<color=red>[商店排查 终止]</color> 错误：玩家身上没有挂载 PlayerStats 脚本！");
            return;
        }

        Debug.Log($"<color=orange>[商店排查 4]</color> 玩家余额: {stats.money}, 物品价格: {itemToBuy.cost}");

        if (stats.money >= itemToBuy.cost)
        {
            Debug.Log($"<color=orange>[商店排查 5]</color> 余额充足，开始尝试放入背包...");

            // The item is added before money is taken, so a full inventory costs the player
            // nothing.
            bool success = InventoryManager.Instance.TryAddItem(itemToBuy);

            Debug.Log($"<color=orange>[商店排查 6]</color> 放入背包结果: {success}");

            if (success)
            {
                stats.ModifyMoney(-itemToBuy.cost);

                // <--- 购买成功后，只从本地缓存中移除该物品 --->
                cachedStockData.Remove(itemToBuy);

                Debug.Log($"<color=green>购买成功：{itemToBuy.itemName}</color>");

                // 告诉 UI 刷新，传入最新的、删掉已购买物品后的本地缓存
                UIManager.Instance.OnPurchaseSuccess(cachedStockData);

                // 第一次消费时的自动UI引导
                if (!stats.hasBoughtFirstItem)
                {
                    stats.hasBoughtFirstItem = true;
                    if (UIManager.Instance != null && UIManager.Instance.hudController != null)
                    {
                        UIManager.Instance.hudController.ShowFloatingText("点击背包按钮或按[I]键查看", Color.yellow, player.transform.position);
                    }
                }
            }
            else
            {
                Debug.LogWarning("<color=red>[商店排查 7]</color> 购买失败：背包已满或者 TryAddItem 返回了 false！");
            }
        }
        else
        {
            Debug.LogWarning("<color=red>[商店排查 5]</color> 购买失败：玩家余额不足！");
        }
    }

    private List<ItemData> GetWeightedRandomItems(int count)
    {
        List<ItemData> result = new List<ItemData>();

        // An empty or missing pool gives an empty stock; null entries are filtered out next so
        // they never use up a draw.
        if (itemPool == null || itemPool.Count == 0) return result;

        List<ItemData> availablePool = new List<ItemData>();
        foreach (var item in itemPool)
        {
            if (item != null) availablePool.Add(item);
        }

        if (availablePool.Count == 0) return result;

        for (int i = 0; i < count; i++)
        {
            if (availablePool.Count == 0) break;

            int totalWeight = 0;
            foreach (var item in availablePool)
            {
                totalWeight += item.spawnWeight;
            }

            // Random.Range with ints excludes the maximum, so with weights 1 and 3 the total is 4,
            // a roll of 0 picks the first item and rolls 1 to 3 pick the second. If every
            // remaining weight is 0 the roll is 0, nothing matches, and that draw adds nothing.
            int randomValue = Random.Range(0, totalWeight);
            int currentWeightSum = 0;
            ItemData selectedItem = null;

            foreach (var item in availablePool)
            {
                currentWeightSum += item.spawnWeight;
                if (randomValue < currentWeightSum)
                {
                    selectedItem = item;
                    break;
                }
            }

            if (selectedItem != null)
            {
                result.Add(selectedItem);
                // Removing the pick makes the draws without replacement, so the next total shrinks
                // by its weight; if itemPool lists the same item twice, the other copy can still
                // be drawn.
                availablePool.Remove(selectedItem);
            }
        }

        return result;
    }
}
