/*
 * Streams a square grid of map tiles around the player: it creates, hides and destroys tile
 * objects as the player crosses tile boundaries, and it puts an NPC or enemy on some new tiles.
 * Start and Update turn the player's x/z position into a grid cell and call UpdateMapChunks
 * whenever that cell changes. UpdateMapChunks fills missing cells through GenerateChunkAt, which
 * either wakes a hidden tile or instantiates a weighted-random prefab and rolls for an event.
 * activeChunks and sleepingChunks never hold the same cell, and a cell's NPC record is removed
 * only when its tile is evicted or a save is loaded. InitializeFromSave replaces all of this
 * state, and ForceSyncPlayerGridPos must follow it so Update does not rebuild around a stale cell.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Unity.AI.Navigation;

public class MapManager : MonoBehaviour
{
    [Header("随机刷新配置")]
    public GameObject normalNpcPrefab;
    /// <summary>
    /// One entry is picked uniformly per enemy event; a null or empty array makes enemy events
    /// spawn nothing.
    /// </summary>
    public GameObject[] enemyPrefabs;

    [Header("NPC数据池")]
    public List<NPCEventData> allNpcEvents;
    /// <summary>
    /// Passed unchanged to NPCProgressionManager.IsInCooldown when SpawnNormalNPC filters
    /// candidates.
    /// </summary>
    public float npcSpawnCooldown = 10f; 

    [Header("刷新概率 (0-1)")]
    [Range(0f, 1f)] public float npcChance = 0.15f;
    [Range(0f, 1f)] public float enemyChance = 0.25f;

    [Header("地图区块设置")]
    public GameObject[] chunkPrefabs;
    [Tooltip("与上方区块一一对应的生成权重。数值越大出现概率越高。")]
    public int[] chunkWeights;
    /// <summary>
    /// World units per grid cell on x and z; cell (gx, gy) is placed at (gx * chunkSize, 0, gy *
    /// chunkSize).
    /// </summary>
    public float chunkSize = 20f;
    /// <summary>
    /// Cells kept active on each side of the player's cell; a radius r keeps (2r+1)² tiles, so 1
    /// keeps 3x3 = 9.
    /// </summary>
    public int viewRadius = 1; 
    
    [Header("区块休眠与内存保护")]
    public int maxSleepingChunks = 50; // 限制缓存数量，防止移动端内存爆炸
    private bool isFirstChunk = true;
    /// <summary>
    /// True only during the first UpdateMapChunks call in Start, so only the starting cell skips
    /// the event roll.
    /// </summary>
    private bool isGameStart = true;

    [Header("玩家引用")]
    public Transform player;
    private Vector2Int startGridPos;
    private Vector2Int currentPlayerGridPos;
    
    // 区块ID绑定记录器
    private Dictionary<Vector2Int, string> chunkSpawnRecord = new Dictionary<Vector2Int, string>();

    /// <summary>
    /// Tiles currently enabled, keyed by grid cell. SaveManager reads this field by name through
    /// reflection, so renaming it breaks saving.
    /// </summary>
    private Dictionary<Vector2Int, GameObject> activeChunks = new Dictionary<Vector2Int, GameObject>();
    
    // 休眠管理
    private Dictionary<Vector2Int, GameObject> sleepingChunks = new Dictionary<Vector2Int, GameObject>();
    private Queue<Vector2Int> sleepingOrder = new Queue<Vector2Int>(); // 用于 FIFO 销毁旧区块

    private enum ChunkEventType { None, NPC, Enemy }

    /// <summary>
    /// Falls back to the scene object named Player when no reference is assigned. isGameStart is
    /// cleared only after the first build, so the starting tile stays free of NPCs and enemies.
    /// </summary>
    void Start()
    {
        if (player == null) player = GameObject.Find("Player").transform;
        // With chunkSize 20, x = 29 gives 1.45 and cell 1, while x = 31 gives cell 2, so
        // boundaries lie halfway between tile origins. Mathf.RoundToInt rounds exact halves to
        // even, so x = 10 maps to 0 but x = 30 maps to 2.
        int gridX = Mathf.RoundToInt(player.position.x / chunkSize);
        int gridY = Mathf.RoundToInt(player.position.z / chunkSize);
        startGridPos = new Vector2Int(gridX, gridY);
        currentPlayerGridPos = startGridPos;
        UpdateMapChunks();
        isGameStart = false;
    }

    void Update()
    {
        int gridX = Mathf.RoundToInt(player.position.x / chunkSize);
        int gridY = Mathf.RoundToInt(player.position.z / chunkSize);
        Vector2Int newGridPos = new Vector2Int(gridX, gridY);

        // Rebuilding only when the cell changes keeps tile activation and the NavMesh rebuild off
        // the per-frame path.
        if (newGridPos != currentPlayerGridPos)
        {
            currentPlayerGridPos = newGridPos;
            UpdateMapChunks();
        }
    }

    /// <summary>
    /// 检查NPC ID是否在玩家可视的3x3范围内已存在（去重核心）
    /// </summary>
    private bool IsEntityAlreadyActiveIn3x3(string npcUniqueID)
    {
        // Only records of active tiles are checked. Records of hidden tiles stay in
        // chunkSpawnRecord but are ignored here, so an NPC whose tile is hidden can appear again
        // on a new tile.
        foreach (var pos in activeChunks.Keys)
        {
            if (chunkSpawnRecord.ContainsKey(pos) && chunkSpawnRecord[pos] == npcUniqueID)
            {
                return true; // 发现重复！
            }
        }
        return false;
    }
    
    private void UpdateMapChunks()
    {
        List<Vector2Int> requiredChunks = new List<Vector2Int>();

        // 1. 生成/唤醒当前视野需要的区块
        for (int x = -viewRadius; x <= viewRadius; x++)
        {
            for (int y = -viewRadius; y <= viewRadius; y++)
            {
                Vector2Int targetGridPos = new Vector2Int(currentPlayerGridPos.x + x, currentPlayerGridPos.y + y);
                requiredChunks.Add(targetGridPos);

                // Cells already active are left alone; GenerateChunkAt chooses between waking a
                // hidden tile and creating a new one.
                if (!activeChunks.ContainsKey(targetGridPos))
                {
                    GenerateChunkAt(targetGridPos);
                }
            }
        }

        // 2. 回收不再需要的区块（休眠机制）
        List<Vector2Int> chunksToSleep = new List<Vector2Int>();
        // Removal from activeChunks waits for the second loop, because changing a Dictionary while
        // enumerating it throws.
        foreach (var chunk in activeChunks)
        {
            if (!requiredChunks.Contains(chunk.Key))
            {
                chunk.Value.SetActive(false); // 休眠，不销毁！
                // The guard keeps a cell from being queued twice in sleepingOrder.
                if (!sleepingChunks.ContainsKey(chunk.Key))
                {
                    sleepingChunks.Add(chunk.Key, chunk.Value);
                    sleepingOrder.Enqueue(chunk.Key);
                }

                // --- 内存优化：FIFO 销毁 ---
                if (sleepingChunks.Count > maxSleepingChunks)
                {
                    // A woken tile leaves the queue, so the dequeued position is the oldest
                    // sleeping one.
                    Vector2Int oldestPos = sleepingOrder.Dequeue();
                    // With maxSleepingChunks 50, hiding the 51st tile destroys the earliest hidden
                    // one and leaves 50. The key check skips a dequeued cell that no longer has a
                    // hidden tile.
                    if (sleepingChunks.ContainsKey(oldestPos))
                    {
                        Destroy(sleepingChunks[oldestPos]);
                        sleepingChunks.Remove(oldestPos);
                        
                        if (chunkSpawnRecord.ContainsKey(oldestPos))
                        {
                            chunkSpawnRecord.Remove(oldestPos); // 释放对应的NPC标记槽
                        }
                    }
                }

                chunksToSleep.Add(chunk.Key);
            }
        }

        foreach (var pos in chunksToSleep)
        {
            activeChunks.Remove(pos);
        }

        // 3. 实时寻路重构
        NavMeshSurface surface = GetComponent<NavMeshSurface>();
        // Rebuilt after every cell change so navigation follows the tiles just enabled and
        // disabled; with no NavMeshSurface on this object, no rebuild happens.
        if (surface != null)
        {
            surface.BuildNavMesh(); 
        }
    }

    private void GenerateChunkAt(Vector2Int gridPos)
    {
        Vector3 spawnPos = new Vector3(gridPos.x * chunkSize, 0, gridPos.y * chunkSize);

        // 尝试唤醒休眠区块
        if (sleepingChunks.ContainsKey(gridPos))
        {
            // The wake path returns early, so a woken tile keeps its prefab and existing entities
            // and never rolls a new event.
            GameObject chunk = sleepingChunks[gridPos];
            chunk.SetActive(true); // 唤醒
            // Its position leaves sleepingOrder too, so eviction never dequeues a woken tile.
            sleepingOrder = new Queue<Vector2Int>(System.Linq.Enumerable.Where(sleepingOrder, p => p != gridPos));
            sleepingChunks.Remove(gridPos);
            activeChunks.Add(gridPos, chunk);
            return;
        }

        // 初始化地图
        int selectedIndex = 0;
        // Weights {3, 1, 6} total 10. A ticket from 0 to 2 selects index 0, 3 selects index 1, and
        // 4 to 9 select index 2.
        if (chunkWeights != null && chunkWeights.Length == chunkPrefabs.Length)
        {
            int totalWeight = 0;
            foreach (int weight in chunkWeights) totalWeight += weight;

            int randomTicket = Random.Range(0, totalWeight);
            int currentSum = 0;

            for (int i = 0; i < chunkPrefabs.Length; i++)
            {
                currentSum += chunkWeights[i];
                if (randomTicket < currentSum)
                {
                    selectedIndex = i;
                    break;
                }
            }
        }
        else
        {
            // Random.Range with ints excludes the upper bound, so every prefab index is reachable
            // and none is out of range.
            selectedIndex = Random.Range(0, chunkPrefabs.Length);
        }

        GameObject newChunk = Instantiate(chunkPrefabs[selectedIndex], spawnPos, Quaternion.identity);
        newChunk.transform.SetParent(this.transform);
        activeChunks.Add(gridPos, newChunk);
        
        // A tile with no SpawnPoints child, or one with no children, gets no event at all.
        Transform spawnPoints = newChunk.transform.Find("SpawnPoints");
        if (spawnPoints == null || spawnPoints.childCount == 0) return;

        // Game Start 保护
        if (isGameStart && gridPos == startGridPos) return;

        ChunkEventType eventType = ChunkEventType.None;
        // With the default chances, a roll of 0.10 gives an NPC, 0.30 gives an enemy, and 0.70
        // gives nothing.
        float dice = Random.value;
        if (dice < npcChance) eventType = ChunkEventType.NPC;
        else if (dice < npcChance + enemyChance) eventType = ChunkEventType.Enemy;

        if (eventType != ChunkEventType.None)
        {
            int randomPointIndex = Random.Range(0, spawnPoints.childCount);
            Vector3 entityPos = spawnPoints.GetChild(randomPointIndex).position;
            // The height is fixed at 0.5 whatever the spawn point's own y.
            entityPos.y = 0.5f; 

            switch (eventType)
            {
                case ChunkEventType.NPC:
                    SpawnNormalNPC(newChunk.transform, entityPos, gridPos);
                    break;
                case ChunkEventType.Enemy:
                    SpawnEnemyGroup(newChunk.transform, entityPos);
                    break;
            }
        }
    }

    /// <summary>
    /// Places one enemy prefab, parented to the tile, so it is hidden, woken and destroyed with
    /// that tile.
    /// </summary>
    private void SpawnEnemyGroup(Transform parent, Vector3 pos)
    {
        if (enemyPrefabs == null || enemyPrefabs.Length == 0) return;
        int randomIndex = Random.Range(0, enemyPrefabs.Length);
        // 地图不控制具体怪物数量，只生成一个空的怪物家AI容器
        Instantiate(enemyPrefabs[randomIndex], pos, Quaternion.identity, parent);
    }

    /// <summary>
    /// Builds a list of NPC data that pass de-duplication, the active chain, completion, cooldown
    /// and stage checks, then picks one at random. Returns false and spawns nothing when no entry
    /// qualifies.
    /// </summary>
    private bool SpawnNormalNPC(Transform parent, Vector3 pos, Vector2Int gridPos)
    {
        // “按需智能生成”：先过滤出当前可刷出的NPC，再从中随机挑选
        PlayerStats stats = player.GetComponent<PlayerStats>();
        List<NPCEventData> candidates = new List<NPCEventData>();

        foreach (var data in allNpcEvents)
        {
            // 检查去重
            if (IsEntityAlreadyActiveIn3x3(data.uniqueID)) continue;
            
            // 只有玩家触发了链条接受执行，才允许同链条的NPC在后续地图区块继续刷出
            if (!string.IsNullOrEmpty(NPCProgressionManager.activeNPCChainID) && 
                NPCProgressionManager.activeNPCChainID != data.uniqueID) continue;

            // 检查冷却
            if (NPCProgressionManager.IsNPCCompleted(data.uniqueID) || 
                NPCProgressionManager.IsInCooldown(data.uniqueID, npcSpawnCooldown)) continue;

            int stageIndex = NPCProgressionManager.GetNPCStage(data.uniqueID);

            // 检查玩家进度是否真的符合且可以继续
            if (stageIndex < data.stages.Length && stats != null)
            {
                NPCEventStage stage = data.stages[stageIndex];
                if (stage.taskType == NPCTaskType.KillEnemies && stats.questKills < stage.requiredAmount) continue;
                if (stage.taskType == NPCTaskType.VisitGym && stats.questGymVisits < stage.requiredAmount) continue;
            }

            candidates.Add(data);
        }

        // 只有在真正需要需要帮助的玩家时，才会在地图生成NPC
        if (candidates.Count > 0)
        {
            NPCEventData selectedData = candidates[Random.Range(0, candidates.Count)];
            // The record is written before instantiation and overwrites any earlier entry for this
            // cell, so later de-duplication checks see this ID.
            chunkSpawnRecord[gridPos] = selectedData.uniqueID; // 登记占位
            
            GameObject npcObj = Instantiate(normalNpcPrefab, pos, Quaternion.identity, parent);
            NormalNPC npcScript = npcObj.GetComponent<NormalNPC>();
            npcScript.Initialize(selectedData);
            return true;
        }

        return false;
    }
    
    // 存档系统：从存档还原区块
    public void InitializeFromSave(List<ChunkSaveData> savedData, Dictionary<int, ItemData> itemDict)
    {
        // 1. 清空当前环境
        foreach (GameObject chunk in activeChunks.Values) Destroy(chunk);
        // Hidden tiles are destroyed as well, and sleepingOrder is cleared with them, so no stale
        // cell can be dequeued later.
        foreach (GameObject chunk in sleepingChunks.Values) Destroy(chunk);
        activeChunks.Clear();
        sleepingChunks.Clear();
        sleepingOrder.Clear();
        chunkSpawnRecord.Clear(); // 旧区块的NPC已随之销毁，存档不还原NPC

        // 加载所有怪物预制体以备手工反序列化使用
        GameObject[] allEnemyPrefabs = Resources.LoadAll<GameObject>("Enemies");

        // 2. 使用存档极速还原
        foreach (var cData in savedData)
        {
            Vector2Int pos = new Vector2Int(cData.gridX, cData.gridY);
            Vector3 spawnPos = new Vector3(cData.gridX * chunkSize, 0, cData.gridY * chunkSize);
            // Matches by prefab name, which relies on SaveManager stripping the "(Clone)" suffix
            // before saving.
            GameObject targetPrefab = System.Array.Find(chunkPrefabs, p => p.name == cData.prefabName);

            if (targetPrefab != null)
            {
                // Restored tiles go straight into activeChunks; no hidden tiles are rebuilt.
                GameObject newChunk = Instantiate(targetPrefab, spawnPos, Quaternion.identity, this.transform);
                activeChunks.Add(pos, newChunk);

                // 还原商店状态
                StoreBuilding[] stores = newChunk.GetComponentsInChildren<StoreBuilding>();
                foreach (var store in stores)
                {
                    // Stores are matched by buildingID; a store with no saved entry keeps the
                    // state it has in the prefab.
                    StoreSaveData sData = cData.stores.Find(sd => sd.buildingID == store.buildingID);
                    if (sData != null)
                    {
                        store.hasGeneratedStock = sData.hasBeenOpened;
                        // The stock is cleared before refilling, and item IDs missing from
                        // itemDict are skipped.
                        store.cachedStockData.Clear();
                        if (sData.hasBeenOpened)
                        {
                            foreach (int id in sData.itemIDs)
                                if (itemDict.TryGetValue(id, out ItemData itemData)) store.cachedStockData.Add(itemData);
                        }
                    }
                }

                // 还原怪物状态
                foreach (var eData in cData.enemies)
                {
                    if (eData.curHP <= 0) continue; // 存档时已倒下的敌人不再复活
                    // Looks up the prefab by the enemyID on its EnemyAI data; saved enemies with
                    // no matching prefab are not restored.
                    GameObject enemyPrefab = System.Array.Find(allEnemyPrefabs, p => p.GetComponent<EnemyAI>().myData.enemyID == eData.enemyID);
                    if (enemyPrefab != null)
                    {
                        Vector3 ePos = new Vector3(eData.x, eData.y, eData.z);
                        GameObject newEnemy = Instantiate(enemyPrefab, ePos, Quaternion.identity, newChunk.transform);
                        EnemyAI enemyAI = newEnemy.GetComponent<EnemyAI>();
                        // Health is set after instantiation, so it replaces whatever value the
                        // prefab started with.
                        enemyAI.currentHealth = eData.curHP;
                    }
                }
            }
            else Debug.LogWarning("未能找到对应的区块预制体: " + cData.prefabName + "，请检查名字是否一致。");
        }

        NavMeshSurface surface = GetComponent<NavMeshSurface>();
        if (surface != null) surface.BuildNavMesh();
    }

    // 独立的方法来更新Grid坐标，供SaveManager直接调用
    public void ForceSyncPlayerGridPos(Vector3 loadedPos)
    {
        // Uses the same rounding as Update. No rebuild is called, so when this cell matches the
        // restored tiles, Update sees no change.
        int gridX = Mathf.RoundToInt(loadedPos.x / chunkSize);
        int gridY = Mathf.RoundToInt(loadedPos.z / chunkSize);
        currentPlayerGridPos = new Vector2Int(gridX, gridY);
    }
}
