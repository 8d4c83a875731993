/*
 * Serializable classes that together form one save record. GameSaveData holds player stats,
 * tutorial flags, play time and snail speed, base combat values, player and snail positions,
 * equipped item IDs, inventory entries and NPC progress. Chunks are saved by grid coordinates and
 * prefab name, each with its own list of stores and enemies.
 */
using System.Collections.Generic;
using UnityEngine;

// NPC推进专用
[System.Serializable]
public class NPCProgressPair
{
    public string uniqueID; // NPC身份证
    public int stageIndex;  // 当前任务进度索引
}

[System.Serializable]
public class EnemySaveData
{
    public int enemyID;
    /// <summary>
    /// Position is stored as three floats rather than a Vector3.
    /// </summary>
    public float x, y, z;
    public float curHP;
}

[System.Serializable]
public class StoreSaveData
{
    public int buildingID;            // 哪栋店
    public bool hasBeenOpened;        // 是玩家走近过（已刷新过）还是未探索
    /// <summary>
    /// One item ID for each shelf, in shelf order.
    /// </summary>
    public List<int> itemIDs = new List<int>(); // 记录它这 3 个货架上，分别上了什么牌子的道具
}

[System.Serializable]
public class InventorySaveItem
{
    public int index;   // 道具在哪个背包格子里 (0-7)
    public int itemID;  // 道具的身份证号
    /// <summary>
    /// The slot index lets a restored inventory put items back in their original cells, gaps
    /// included.
    /// </summary>
    public int count;   // 堆叠了几个
}

[System.Serializable]
public class ChunkSaveData
{
    public int gridX;
    public int gridY;         // 记录是和地图的哪个象限对上了
    public string prefabName; // 记录这块地当时的图纸名字 (防地图池抽风)

    public List<StoreSaveData> stores = new List<StoreSaveData>();
    public List<EnemySaveData> enemies = new List<EnemySaveData>();
}

[System.Serializable]
public class EnemyGrowthData
{
    public int enemyID; // 哪种敌人
    public float currentMaxHealth;
    public int currentDamage;
}

[System.Serializable]
public class GameSaveData
{
    // ================================================
    // 💡 绝对聚合架构：只在这里定义一次属性！永不冲突！
    // ================================================
    
    [Header("玩家状态")]
    public float currentHealth;
    public float currentSanity;
    public float maxHealth;
    public float maxSanity;
    public long money;
    public int level;
    public int currentExp;
    
    // 教程状态保存
    public bool hasFinishedTutorial;  // 是否已经跳过/完成了开局教学
    public bool hasBoughtFirstItem; // 是否已经采购过第一批货了

    [Header("动态难度与时间")]
    public float gamePlayTime;       // 存储运行时间统计
    public float snailCurrentSpeed;  // 存储追击速度实时标尺
    /// <summary>
    /// One entry per enemy type, holding that type's current maximum health and damage.
    /// </summary>
    public List<EnemyGrowthData> enemyGrowthStats = new List<EnemyGrowthData>();

    [Header("战斗与移动")]
    public float baseDamage;     // 对应 wpDamage
    public float baseAttackRate; // 对应 wpAttackRate
    public float baseMoveSpeed;  // 对应 wpMoveSpeed

    [Header("位置")]
    public float posX, posY, posZ;    // 玩家坐标
    public float snailX, snailY, snailZ; // 蜗牛坐标

    [Header("地图持久化")]
    public List<ChunkSaveData> savedChunks = new List<ChunkSaveData>();

    [Header("身上装备")]
    public int equippedWeaponID = -1;
    public int equippedSkinID = -1;
    public int equippedVehicleID = -1;

    [Header("背包与进度")]
    public List<InventorySaveItem> inventoryItems = new List<InventorySaveItem>();
    /// <summary>
    /// Progress is looked up by NPC uniqueID, with one stage index for each NPC.
    /// </summary>
    public List<NPCProgressPair> npcProgress = new List<NPCProgressPair>(); // NPC 进度

    public List<string> completedNPCs = new List<string>();

    public string activeNPCChainID;
}
