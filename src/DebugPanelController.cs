/*
 * Gives testers cheat actions: F1 asks UIManager to toggle the debug panel, and public methods
 * raise player stats, force a level-up, fill the inventory, or spawn NPCs and enemies. Start hides
 * the panel and caches the player's components, found by the "Player" tag. Each stat method
 * retries that lookup when its cached component is null. SpawnNPC and SpawnEnemy both take their
 * position from GetSpawnPos, which places the new object 10 units to the side the player faces.
 * NPCs all use one shared prefab and get their identity from the NPCEventData entry picked by
 * index.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class DebugPanelController : MonoBehaviour
{
    [Header("UI 面板")]
    public GameObject panelUI;

    [Header("NPC 生成配置 (数据驱动)")]
    public GameObject baseNpcPrefab; // 统一使用的 NPC 基础 Prefab
    /// <summary>
    /// SpawnNPC uses its index argument directly into this array, and does nothing for an index out
    /// of range or a null entry.
    /// </summary>
    [Tooltip("按顺序: 0=熊二, 1=科比, 2=鼠鼠, 3=龙虾")]
    public NPCEventData[] npcDataList; 

    /// <summary>
    /// SpawnEnemy indexes this array the same way, with the same out-of-range and null-entry guard.
    /// </summary>
    [Header("敌人生成配置 (拖入预制体)")]
    [Tooltip("按顺序: 0=单人, 1=双人, 2=三人")]
    public GameObject[] enemyPrefabs;

    [Header("物品配置 (拖入所有ItemData)")]
    public ItemData[] allItems;

    /// <summary>
    /// Filled by FindPlayer and left null when no object with the Player tag exists at lookup time.
    /// </summary>
    private PlayerStats playerStats;
    private PlayerCombat playerCombat;
    private PlayerControllerWASD playerMove;

    void Start()
    {
        // 初始隐藏
        if (panelUI != null) panelUI.SetActive(false);
        FindPlayer();
    }

    void Update()
    {
        // 监听 F1 键呼出隐藏面板
        if (UnityEngine.InputSystem.Keyboard.current != null && UnityEngine.InputSystem.Keyboard.current.f1Key.wasPressedThisFrame)
        {
            // F1 is routed to UIManager.ToggleDebugPanel rather than to TogglePanel here. When
            // UIManager.Instance is null, the key press is ignored.
            if (UIManager.Instance != null)
                UIManager.Instance.ToggleDebugPanel();
        }
    }

    /// <summary>
    /// Flips the panel's own active flag, so repeated calls alternate between shown and hidden.
    /// </summary>
    public void TogglePanel()
    {
        if (panelUI != null)
            panelUI.SetActive(!panelUI.activeSelf);
    }

    /// <summary>
    /// Uses the first object found with the Player tag. If none is found, the previously cached
    /// components are left unchanged rather than cleared.
    /// </summary>
    private void FindPlayer()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            playerStats = player.GetComponent<PlayerStats>();
            playerCombat = player.GetComponent<PlayerCombat>();
            playerMove = player.GetComponent<PlayerControllerWASD>();
        }
    }

    // ==========================================
    // 玩家属性增益
    // ==========================================
    public void Add10Health()
    {
        if (playerStats == null) FindPlayer();
        // Both the maximum and the current value rise by 10. Equipment stats are then recalculated
        // on top of the new base maximum.
        playerStats.maxHealth += 10f;
        playerStats.ModifyHealth(10f);
        playerStats.RecalculateEquipmentStats();
        Debug.Log("<color=cyan>[Debug] 玩家最大生命和当前生命 +10</color>");
    }

    public void Add10Sanity()
    {
        if (playerStats == null) FindPlayer();
        playerStats.maxSanity += 10f;
        playerStats.ModifySanity(10f);
        Debug.Log("<color=cyan>[Debug] 玩家最大精神和当前精神 +10</color>");
    }

    public void Add10Attack()
    {
        if (playerCombat == null) FindPlayer();
        playerCombat.baseDamage += 10f;
        // The recalculation only runs when PlayerStats was found; it refreshes derived values
        // after the base damage changes.
        if (playerStats != null) playerStats.RecalculateEquipmentStats(); // 触发刷新显示
        Debug.Log("<color=cyan>[Debug] 玩家基础攻击力 +10</color>");
    }

    public void Add10Speed()
    {
        if (playerMove == null) FindPlayer();
        playerMove.baseMoveSpeed += 10f;
        if (playerStats != null) playerStats.RecalculateEquipmentStats();
        Debug.Log("<color=cyan>[Debug] 玩家基础移速 +10</color>");
    }

    public void ForceLevelUp()
    {
        if (playerStats == null) FindPlayer();
        // 计算还差多少经验升级
        int expNeeded = playerStats.maxExpToNextLevel - playerStats.currentExp;
        playerStats.AddExp(expNeeded);
        Debug.Log("<color=cyan>[Debug] 玩家强制升 1 级</color>");
    }

    // ==========================================
    // 物品赠送
    // ==========================================
    public void AddAllItems()
    {
        // Returns without logging when either the inventory manager or the item list is missing.
        if (InventoryManager.Instance == null || allItems == null) return;

        foreach (var item in allItems)
        {
            if (item != null)
            {
                // The result of TryAddItem is not checked, so the log line below is written
                // whether or not every item found a free slot.
                InventoryManager.Instance.TryAddItem(item);
            }
        }
        Debug.Log("<color=cyan>[Debug] 已将所有物品塞入背包空位</color>");
    }

    // ==========================================
    // 生成 NPC (传入索引 index)
    // ==========================================
    public void SpawnNPC(int index)
    {
        // Rejects a missing prefab, a missing list, an out-of-range index or a null data entry
        // before anything is instantiated.
        if (baseNpcPrefab == null || npcDataList == null || 
            index < 0 || index >= npcDataList.Length || 
            npcDataList[index] == null)
        {
            return;
        }

        // 生成到玩家面朝方向一侧
        Vector3 spawnPos = GetSpawnPos();
        GameObject npc = Instantiate(baseNpcPrefab, spawnPos, Quaternion.identity);
        // The shared prefab only becomes a specific NPC through Initialize. If it has no NormalNPC
        // component, the object stays in the scene uninitialized.
        NormalNPC npcComp = npc.GetComponent<NormalNPC>();
        if (npcComp != null)
        {
            npcComp.Initialize(npcDataList[index]);
        }
        Debug.Log($"<color=cyan>[Debug] 生成 NPC: {npcDataList[index].npcName}</color>");
    }

    // ==========================================
    // 生成 敌人 (传入索引 index)
    // ==========================================
    public void SpawnEnemy(int index)
    {
        if (enemyPrefabs == null || index < 0 || index >= enemyPrefabs.Length || enemyPrefabs[index] == null)
        {
            return;
        }

        // 生成到玩家面朝方向一侧
        Vector3 spawnPos = GetSpawnPos();
        Instantiate(enemyPrefabs[index], spawnPos, Quaternion.identity);
        Debug.Log($"<color=cyan>[Debug] 生成 敌人: {enemyPrefabs[index].name}</color>");
    }

    // 全局统一的生成坐标算法
    private Vector3 GetSpawnPos()
    {
        // Looks the player up again instead of using the cached fields. With no tagged player, the
        // spawn point falls back to the world origin.
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null) return Vector3.zero;

        // dir stays 1 (to the right) when the player has no PlayerSpineController. For example,
        // with FacingDirection -1 and the player at x=5, the spawn x is -5.
        int dir = 1;
        PlayerSpineController spineCtrl = player.GetComponent<PlayerSpineController>();
        if (spineCtrl != null)
        {
            dir = spineCtrl.FacingDirection;
        }

        // 在玩家面朝方向水平 10 单位处生成
        return player.transform.position + new Vector3(10f * dir, 0, 0); 
    }
}
