/*
 * One inventory slot holding an item and its count. It can stack only the same item, and only up
 * to that item's maxStack.
 */
using UnityEngine;

[System.Serializable]
public class InventorySlotData
{
    public ItemData itemData; // 装的是什么道具
    public int amount;        // 装了几个

    public InventorySlotData(ItemData data, int count)
    {
        itemData = data;
        amount = count;
    }

    public void AddAmount(int value) { amount += value; }
    /// <summary>
    /// The count is not clamped, so it can drop below zero.
    /// </summary>
    public void RemoveAmount(int value) { amount -= value; }

    // 判断能否堆叠的核心逻辑
    public bool CanAdd(ItemData data, int addAmount = 1)
    {
        // With amount 98 and maxStack 99, adding 1 returns true and adding 2 returns false. Any
        // different item returns false.
        return itemData == data && (amount + addAmount <= itemData.maxStack);
    }
}
