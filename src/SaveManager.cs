/*
 * Writes the game state to a single JSON file in the persistent data folder and reads it back into
 * the running scene. SaveGame gathers player stats, combat and movement values, player and snail
 * positions, enemy growth values, MapManager's active tiles with their stores and enemies,
 * inventory and equipment, and NPC progress into a GameSaveData, then serializes it with
 * JsonUtility. LoadGame restores in a fixed order: the map first through
 * MapManager.InitializeFromSave, then stats, equipment, enemy assets, NPC progress and tutorial
 * flags, and positions last so MapManager's grid cell can be synced to the player's final
 * position. ResetAllStatics and DeleteSave clear the static flags, which otherwise survive scene
 * loads.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using UnityEngine.AI;

public static class SaveManager
{
    public static bool NeedLoadSave = false; 
    /// <summary>
    /// There is a single save slot: each SaveGame overwrites this file, and DeleteSave removes it.
    /// </summary>
    private static string SavePath => Application.persistentDataPath + "/billionaire_snail_save.json";

    public static bool HasSave() => File.Exists(SavePath);

    // --- 保存游戏 ---
    public static void SaveGame()
    {
        GameSaveData data = new GameSaveData();
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        // FindObjectsInactive.Include lets the snail be found even while its object is disabled.
        SnailController snailCtrl = Object.FindFirstObjectByType<SnailController>(FindObjectsInactive.Include);
        GameObject snailObj = snailCtrl != null ? snailCtrl.gameObject : null;

        // Without a Player-tagged object, nothing is written and any existing file is left as it
        // was.
        if (playerObj == null) return;

        PlayerStats stats = playerObj.GetComponent<PlayerStats>();
        PlayerCombat combat = playerObj.GetComponent<PlayerCombat>();
        PlayerControllerWASD controller = playerObj.GetComponent<PlayerControllerWASD>();
        InventoryManager inv = InventoryManager.Instance;

        // 1. 基础属性
        data.currentHealth = stats.currentHealth; data.currentSanity = stats.currentSanity;
        data.maxHealth = stats.maxHealth; data.maxSanity = stats.maxSanity;
        data.money = stats.money; data.level = stats.level; data.currentExp = stats.currentExp;
        // Always true here, so LoadGame's tutorial-skipping branch runs for every save this method
        // writes.
        data.hasFinishedTutorial = true; 
        data.gamePlayTime = stats.currentPlayTime;
        data.hasBoughtFirstItem = stats.hasBoughtFirstItem;

        // 2. 战斗与移速属性
        data.baseDamage = combat.baseDamage;
        data.baseAttackRate = combat.baseAttackRate;
        if (controller != null) data.baseMoveSpeed = controller.baseMoveSpeed;

        // 3. 坐标
        data.posX = playerObj.transform.position.x; data.posY = playerObj.transform.position.y; data.posZ = playerObj.transform.position.z;
        if (snailObj != null)
        {
            data.snailX = snailObj.transform.position.x; data.snailY = snailObj.transform.position.y; data.snailZ = snailObj.transform.position.z;
            // With baseSpeed 2, aliveTime 30 and speedAcceleration 0.1, this stores 5. LoadGame
            // writes that value back into baseSpeed, so the growth so far is folded into the base.
            if(snailCtrl != null) data.snailCurrentSpeed = snailCtrl.baseSpeed + snailCtrl.aliveTime * snailCtrl.speedAcceleration; // 不含香蕉的临时减速
        }

        // 4. 怪物数据
        data.enemyGrowthStats.Clear();
        // An empty path loads every EnemyData asset under any Resources folder. Their current
        // maxHealth and damage are saved so LoadGame can write them back onto the same assets.
        EnemyData[] allEnemies = Resources.LoadAll<EnemyData>("");
        if (allEnemies.Length == 0) Debug.LogWarning("【警告】未在 Resources 文件夹中找到任何敌人数据，难度将不会保存！");
        
        foreach (var e in allEnemies)
        {
            data.enemyGrowthStats.Add(new EnemyGrowthData { enemyID = e.enemyID, currentMaxHealth = e.maxHealth, currentDamage = e.damage });
        }

        // 5. 大地图与背包存档
        MapManager mapManager = Object.FindFirstObjectByType<MapManager>();
        if (mapManager != null)
        {
            data.savedChunks.Clear();
            // GetField depends on the private field name activeChunks in MapManager. Only active
            // tiles are saved, so hidden tiles and their contents are lost on load.
            var chunksField = mapManager.GetType().GetField("activeChunks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var activeChunks = chunksField.GetValue(mapManager) as Dictionary<Vector2Int, GameObject>;

            if (activeChunks != null)
            {
                foreach (var pair in activeChunks)
                {
                    ChunkSaveData cData = new ChunkSaveData();
                    cData.gridX = pair.Key.x; cData.gridY = pair.Key.y;
                    // Instantiate appends "(Clone)" to names; removing it lets InitializeFromSave
                    // match the name against chunkPrefabs.
                    cData.prefabName = pair.Value.name.Replace("(Clone)", "").Trim();

                    StoreBuilding[] stores = pair.Value.GetComponentsInChildren<StoreBuilding>();
                    foreach (var store in stores)
                    {
                        StoreSaveData sData = new StoreSaveData { buildingID = store.buildingID };
                        sData.hasBeenOpened = store.hasGeneratedStock;
                        // Only opened stores carry item IDs, and null stock entries are skipped.
                        if (store.hasGeneratedStock)
                            foreach (var item in store.cachedStockData) if (item != null) sData.itemIDs.Add(item.ItemID);
                        cData.stores.Add(sData);
                    }

                    EnemyAI[] enemies = pair.Value.GetComponentsInChildren<EnemyAI>();
                    foreach (var enemy in enemies)
                    {
                        // Every enemy is saved, including those with no health left;
                        // InitializeFromSave skips any with curHP at or below 0.
                        cData.enemies.Add(new EnemySaveData { enemyID = enemy.myData.enemyID, x = enemy.transform.position.x, y = enemy.transform.position.y, z = enemy.transform.position.z, curHP = enemy.currentHealth });
                    }
                    data.savedChunks.Add(cData);
                }
            }
        }

        if (inv != null)
        {
            data.inventoryItems.Clear();
            // The slot index is stored so items return to the same grid positions; empty slots are
            // left out.
            for (int i = 0; i < inv.maxGridSlots; i++)
            {
                InventorySlotData slot = inv.inventoryArray[i];
                if (slot != null && slot.itemData != null && slot.amount > 0)
                {
                    data.inventoryItems.Add(new InventorySaveItem { index = i, itemID = slot.itemData.ItemID, count = slot.amount });
                }
            }
            // The ?. operator guards an empty equipment slot, and the ID field is left unset when
            // nothing is equipped.
            if (inv.equippedWeapon?.itemData != null) data.equippedWeaponID = inv.equippedWeapon.itemData.ItemID;
            if (inv.equippedSkin?.itemData != null) data.equippedSkinID = inv.equippedSkin.itemData.ItemID;
            if (inv.equippedVehicle?.itemData != null) data.equippedVehicleID = inv.equippedVehicle.itemData.ItemID;
        }

        // 6. NPC 任务进度保存
        data.npcProgress.Clear();
        // JsonUtility cannot serialize a Dictionary, so the progress map is flattened into a list
        // of pairs.
        var progressDict = NPCProgressionManager.GetAllProgress();
        foreach (var pair in progressDict) data.npcProgress.Add(new NPCProgressPair { uniqueID = pair.Key, stageIndex = pair.Value });
        data.completedNPCs = NPCProgressionManager.GetAllCompleted();
        data.activeNPCChainID = NPCProgressionManager.activeNPCChainID;

        // The second argument makes JsonUtility write indented, human-readable JSON.
        File.WriteAllText(SavePath, JsonUtility.ToJson(data, true));
        Debug.Log("<color=green>【存档系统】全量保存成功！</color>");
    }

    // --- 加载游戏 ---
    public static void LoadGame()
    {
        // Without a save file, loading does nothing and the scene keeps its current state.
        if (!HasSave()) return;
        GameSaveData data = JsonUtility.FromJson<GameSaveData>(File.ReadAllText(SavePath));

        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        SnailController snailCtrl = Object.FindFirstObjectByType<SnailController>(FindObjectsInactive.Include);
        GameObject snailObj = snailCtrl != null ? snailCtrl.gameObject : null;
        
        // Set before anything else is restored, so the snail can tell this run came from a save.
        if (snailCtrl != null) snailCtrl.isLoadedFromSave = true;

        PlayerStats stats = playerObj.GetComponent<PlayerStats>();
        InventoryManager inv = InventoryManager.Instance;

        ItemData[] items = Resources.LoadAll<ItemData>("");
        if (items.Length == 0) Debug.LogError("【存档错误】未在 Resources 文件夹找到 ItemData，背包无法恢复！");
        
        Dictionary<int, ItemData> itemDict = new Dictionary<int, ItemData>();
        // Keyed by ItemID; if two assets share an ID, the later one wins. The same dictionary
        // feeds store restoration in MapManager.
        foreach (var it in items) itemDict[it.ItemID] = it;

        // 1. 场景与地图
        MapManager mapManager = Object.FindFirstObjectByType<MapManager>();
        // The map is rebuilt before the player moves, and its grid cell is synced only after the
        // position is restored below.
        if (mapManager != null) mapManager.InitializeFromSave(data.savedChunks, itemDict);

        // 2. 还原基础属性
        stats.maxHealth = data.maxHealth; stats.maxSanity = data.maxSanity;
        stats.currentHealth = data.currentHealth; stats.currentSanity = data.currentSanity;
        stats.money = data.money; stats.level = data.level; stats.currentExp = data.currentExp;
        stats.currentPlayTime = data.gamePlayTime;
        stats.hasBoughtFirstItem = data.hasBoughtFirstItem;

        // 3. 还原战斗与基础移速
        PlayerCombat combat = playerObj.GetComponent<PlayerCombat>();
        // Only positive saved values replace the current ones, so a zero from a missing field
        // keeps the component's own value.
        if (combat != null) { if (data.baseDamage > 0) combat.baseDamage = data.baseDamage; if (data.baseAttackRate > 0) combat.baseAttackRate = data.baseAttackRate; }
        PlayerControllerWASD controller = playerObj.GetComponent<PlayerControllerWASD>();
        if (controller != null && data.baseMoveSpeed > 0) controller.baseMoveSpeed = data.baseMoveSpeed;

        // 4. 背包与装备
        if (inv != null)
        {
            // The fresh array drops whatever the inventory held, and each saved item goes back to
            // its stored index.
            inv.inventoryArray = new InventorySlotData[inv.maxGridSlots];
            foreach (var item in data.inventoryItems) if (itemDict.TryGetValue(item.itemID, out ItemData itemData)) inv.inventoryArray[item.index] = new InventorySlotData(itemData, item.count);

            // An ID of -1 means nothing is equipped; unknown IDs are also skipped.
            if (data.equippedWeaponID != -1 && itemDict.TryGetValue(data.equippedWeaponID, out ItemData w)) inv.equippedWeapon = new InventorySlotData(w, 1);
            // The equipped skin also replaces the player portrait with the skin's icon.
            if (data.equippedSkinID != -1 && itemDict.TryGetValue(data.equippedSkinID, out ItemData s)) { inv.equippedSkin = new InventorySlotData(s, 1); stats.playerPortrait = s.icon; }
            if (data.equippedVehicleID != -1 && itemDict.TryGetValue(data.equippedVehicleID, out ItemData v))
            {
                inv.equippedVehicle = new InventorySlotData(v, 1);
                VehicleController vc = playerObj.GetComponent<VehicleController>();
                if (vc != null) vc.SwitchVehicle(v);
            }

            inv.RefreshUI();
        }
        // Runs after all equipment is assigned, so derived stats include the restored gear.
        stats.RecalculateEquipmentStats();

        // 5. 还原全局怪物配置
        EnemyData[] allEnemies = Resources.LoadAll<EnemyData>("");
        Dictionary<int, EnemyData> enemyDict = new Dictionary<int, EnemyData>();
        foreach (var e in allEnemies) enemyDict[e.enemyID] = e;
        // Growth values are written onto the shared EnemyData assets, so every enemy that reads
        // them afterward uses the saved difficulty.
        foreach (var growth in data.enemyGrowthStats) if (enemyDict.TryGetValue(growth.enemyID, out EnemyData enemyData)) { enemyData.maxHealth = growth.currentMaxHealth; enemyData.damage = growth.currentDamage; }

        // 6. 还原 NPC 进度
        Dictionary<string, int> npcProgressDict = new Dictionary<string, int>();
        foreach (var p in data.npcProgress) npcProgressDict[p.uniqueID] = p.stageIndex;
        NPCProgressionManager.RestoreProgress(npcProgressDict, data.completedNPCs);
        NPCProgressionManager.activeNPCChainID = data.activeNPCChainID; 

        // 7. 还原教程与新手保护状态
        if (data.hasFinishedTutorial)
        {
            // Stopping the tutorial's coroutines and disabling it keeps its scripted steps from
            // running over a loaded game.
            TutorialManager tutorial = Object.FindFirstObjectByType<TutorialManager>();
            if (tutorial != null) { tutorial.StopAllCoroutines(); tutorial.enabled = false; TutorialManager.IsInventoryLocked = false; }
            BuildingFader.allowSnailFade = true;

            // 防止从存档进入时，蜗牛因为 UI 隐藏所执行的 FadeOutIntro 而导致 Spine 彻底变白消失！
            if (snailObj != null)
            {
                // The snail is reactivated first, so the agent check in the position step below
                // can see it as active.
                snailObj.SetActive(true);
                var snailScript = snailObj.GetComponent<SnailSpineController>();
                
                // 直接存取 Spine 2D 动画组件
                if (snailScript != null && snailScript.skeletonAnimation != null && snailScript.skeletonAnimation.skeleton != null)
                {
                    snailScript.skeletonAnimation.skeleton.A = 1f; // 强制恢复 Alpha 通道至 1 (不透明)
                }
            }
            
            if (AudioManager.Instance != null) AudioManager.Instance.StartGlobalPlaylist();
        }

        // 8. 精准坐标回放
        CharacterController cc = playerObj.GetComponent<CharacterController>();
        // The CharacterController is disabled during the move, because an enabled one can
        // overwrite a direct change to the transform.
        if (cc != null) cc.enabled = false;
        playerObj.transform.position = new Vector3(data.posX, data.posY, data.posZ);
        if (cc != null) cc.enabled = true;

        // 强行修正 MapManager 的内部记录坐标，避免警报式误刷新
        if (mapManager != null) mapManager.ForceSyncPlayerGridPos(playerObj.transform.position);

        // 9. 蜗牛坐标回放
        if (snailObj != null)
        {
            CharacterController snailCC = snailObj.GetComponent<CharacterController>();
            NavMeshAgent agent = snailObj.GetComponent<NavMeshAgent>();
            // Both movers are disabled before the teleport so neither one pulls the snail back to
            // its old position.
            if (snailCC != null) snailCC.enabled = false;
            if (agent != null) agent.enabled = false;

            Vector3 snailPos = new Vector3(data.snailX, data.snailY, data.snailZ);
            snailObj.transform.position = snailPos;

            // 同步 Agent，防止寻路系统回退
            if (agent != null && snailObj.activeInHierarchy) { agent.enabled = true; agent.Warp(snailPos); }
            // The CharacterController is re-enabled only after the agent has been warped to the
            // new position.
            if (snailCC != null) snailCC.enabled = true;

            // Receives the speed SaveGame computed, so the snail resumes at its saved pace.
            if (snailCtrl != null) snailCtrl.baseSpeed = data.snailCurrentSpeed;
        }
    }

    public static void ResetAllStatics()
    {
        // Static fields outlive scene loads, so these flags and the NPC progress stay set until
        // they are cleared here.
        NeedLoadSave = false; BuildingFader.allowSnailFade = false; BuildingFader.isBossFightActive = false;
        NPCProgressionManager.RestoreProgress(null, null); NPCProgressionManager.activeNPCChainID = "";
        Debug.Log("<color=white>[系统] 所有静态变量已重置，清理内存状态完成。</color>");
    }

    public static void DeleteSave() 
    { 
        // The file is removed only if it exists, and the statics are reset either way.
        if (HasSave()) File.Delete(SavePath); 
        ResetAllStatics(); 
    }
}
