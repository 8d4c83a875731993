/*
 * Builds every game asset in code and keeps it in static fields for the rest of the game to read.
 * Load is the single entry point. It first creates the effect and bullet prefabs, then the item,
 * enemy, NPC-event and project data, then the enemy, group, tentacle, NPC and chunk prefabs made
 * from that data. Last, it registers items, enemies and enemy prefabs as resources. The order
 * matters because later steps read fields set by earlier ones, and Item(name) is used while NPC
 * events and shop pools are built. A second Load under the same prefab holder, while that holder
 * still has children, returns without rebuilding.
 */
using System.Collections.Generic;
using UnityEngine;

// The game's assets as the asset files would hold them: items, enemies, NPC events, entertainment
// projects, and the prefabs built from them (Prefabs.cs). Rebuilt after every Host.Reset.
static class GameAssets
{
    /// <summary>
    /// Each rebuild replaces these lists with new ones, so references kept from an earlier Load
    /// still point at the old objects.
    /// </summary>
    public static List<ItemData> Items;
    public static List<EnemyData> Enemies;
    public static List<NPCEventData> NpcEvents;          // 0=熊二, 1=科比, 2=鼠鼠, 3=龙虾 (debug panel order)
    public static List<EntertainmentProject> Projects;

    // Prefabs (under Host.PrefabRoot)
    public static GameObject[] ChunkPrefabs;            // Chunk_Plain, Chunk_Store, Chunk_Fun, Chunk_Gym, Chunk_Merchant
    /// <summary>
    /// One weight per ChunkPrefabs entry, matched by index: Chunk_Plain 4, Chunk_Store 3, Chunk_Fun
    /// 2, Chunk_Gym 1 and Chunk_Merchant 1.
    /// </summary>
    public static int[] ChunkWeights;
    public static GameObject NpcPrefab;
    public static GameObject[] EnemyPrefabs;            // one per EnemyData, EnemyAI on the root (Resources "Enemies")
    public static GameObject[] EnemyGroups;             // groups of one, two, three
    public static GameObject TentaclePrefab, BulletPrefab, VfxPunch, VfxSlash, VfxMuzzle, VfxFire, VfxDestroy;
    /// <summary>
    /// SecretManuals holds the three permanent-stat consumables; StorePool and MerchantPool are the
    /// stock lists the store and merchant chunks are furnished with.
    /// </summary>
    public static List<ItemData> SecretManuals, StorePool, MerchantPool;

    /// <summary>
    /// The prefab holder this data was built under; Load compares it with the current
    /// Host.PrefabRoot to notice that the holder was replaced.
    /// </summary>
    static GameObject loadedRoot;

    /// <summary>
    /// Returns the first item whose itemName matches exactly, or null when none does; it is only
    /// usable after BuildItems has filled Items.
    /// </summary>
    public static ItemData Item(string name) => Items.Find(i => i.itemName == name);

    public static void Load()
    {
        // Host.Reset empties (and replaces) the prefab holder and the registered resources.
        if (Items != null && loadedRoot == Host.PrefabRoot.gameObject && Host.PrefabRoot.childCount > 0) return;
        // Recorded before building, so a later call skips the work while this same holder still
        // has children.
        loadedRoot = Host.PrefabRoot.gameObject;

        // Effects and projectiles first: items and enemies point at them.
        VfxPunch = Prefabs.Effect("VFX_Punch", 0.15f, true);
        VfxSlash = Prefabs.Effect("VFX_Slash", 0.2f, true);
        VfxMuzzle = Prefabs.Effect("VFX_Muzzle", 0.15f, true);
        VfxFire = Prefabs.Effect("VFX_Fire", 0.4f, false);
        VfxDestroy = Prefabs.Effect("VFX_Destroy", 0.8f, false);
        BulletPrefab = Prefabs.Bullet();

        // Items must exist before NPC events, which look items up by name for tasks and rewards.
        // Projects must exist before the chunks whose entertainment buildings list them.
        BuildItems();
        BuildEnemies();
        BuildNpcEvents();
        BuildProjects();

        // Makes one prefab per EnemyData, in list order. The groups below index 0 to 2, so at
        // least three enemies must exist; BuildEnemies makes exactly three.
        EnemyPrefabs = Enemies.ConvertAll(Prefabs.Enemy).ToArray();
        EnemyGroups = new[]
        {
            Prefabs.EnemyGroup("EnemyGroup1", EnemyPrefabs[0]),
            Prefabs.EnemyGroup("EnemyGroup2", EnemyPrefabs[0], EnemyPrefabs[1]),
            Prefabs.EnemyGroup("EnemyGroup3", EnemyPrefabs[0], EnemyPrefabs[1], EnemyPrefabs[2]),
        };
        TentaclePrefab = Prefabs.Tentacle();
        NpcPrefab = Prefabs.Npc();
        // Chunk_Plain passes null and gets no building. The others furnish their chunk through
        // Prefabs with the pools and projects built above. The gym chunk receives only projects of
        // type Gym, which here is just 健身房私教.
        ChunkPrefabs = new[]
        {
            Prefabs.Chunk("Chunk_Plain", null),
            Prefabs.Chunk("Chunk_Store", c => Prefabs.Store(c, 1, StorePool)),
            Prefabs.Chunk("Chunk_Fun", c => Prefabs.Entertainment(c, "Fun", 2, Projects)),
            Prefabs.Chunk("Chunk_Gym", c => Prefabs.Entertainment(c, "Gym", 3, Projects.FindAll(p => p.gameType == MiniGameType.Gym))),
            Prefabs.Chunk("Chunk_Merchant", c => Prefabs.Merchant(c, 4, MerchantPool)),
        };
        ChunkWeights = new[] { 4, 3, 2, 1, 1 };

        // Resources/ (SaveManager and MapManager load these)
        foreach (ItemData i in Items) Host.AddResource("", i);
        foreach (EnemyData e in Enemies) Host.AddResource("", e);
        // Enemy prefabs go under the "Enemies" path, while item and enemy data sit at the root
        // path.
        foreach (GameObject p in EnemyPrefabs) Host.AddResource("Enemies", p);
    }

    /// <summary>
    /// Creates an item ScriptableObject, adds it to Items and returns it so callers can set
    /// category fields. Vehicle icons are 128 wide and all others 64. Every non-consumable gets
    /// maxStack 1, and consumables keep ItemData's own default. The default spawnWeight of 10 is
    /// lowered by the category helpers: weapons 6, skins 5, vehicles 3.
    /// </summary>
    static ItemData NewItem(int id, string name, ItemData.ItemCategory cat, long cost, string desc, int weight = 10)
    {
        ItemData d = ScriptableObject.CreateInstance<ItemData>();
        d.name = name; d.ItemID = id; d.itemName = name; d.category = cat; d.cost = cost; d.description = desc;
        d.icon = Art.Sprite("icon_" + name, cat == ItemData.ItemCategory.Vehicle ? 128 : 64, 64);
        d.spawnWeight = weight;
        if (cat != ItemData.ItemCategory.Consumable) d.maxStack = 1;
        Items.Add(d);
        return d;
    }

    /// <summary>
    /// Each weapon gets its own 0.4 s fire clip. A null bullet, as for 大砍刀, leaves bulletPrefab
    /// null.
    /// </summary>
    static ItemData Weapon(int id, string name, long cost, float atk, float rate, GameObject vfx, GameObject bullet, string desc)
    {
        ItemData d = NewItem(id, name, ItemData.ItemCategory.Weapon, cost, desc, 6);
        d.attackBonusPct = atk; d.attackRateBonusPct = rate; d.weaponVfxPrefab = vfx; d.bulletPrefab = bullet;
        d.fireSFX = Art.Clip("sfx_" + name, 0.4f);
        return d;
    }

    /// <summary>
    /// Skins set only attack, defense and speed bonuses. Any other bonus is assigned by the caller
    /// on the returned item.
    /// </summary>
    static ItemData Skin(int id, string name, long cost, ItemData.SkinEffectType fx, float atk, float def, float spd, string desc)
    {
        ItemData d = NewItem(id, name, ItemData.ItemCategory.Skin, cost, desc, 5);
        d.skinEffect = fx; d.attackBonusPct = atk; d.defenseBonusPct = def; d.speedBonusPct = spd;
        return d;
    }

    /// <summary>
    /// The description is built from the speed bonus: 1.0 gives "+100%" and 0.6 gives "+60%". Every
    /// vehicle gets the same 4 by 2 by 2 collider and a brake slide force of 0.5.
    /// </summary>
    static ItemData Vehicle(int id, string name, long cost, float spd, float def)
    {
        ItemData d = NewItem(id, name, ItemData.ItemCategory.Vehicle, cost, $"{name}：移速 +{Mathf.RoundToInt(spd * 100)}%", 3);
        d.speedBonusPct = spd; d.defenseBonusPct = def;
        d.vehiclePrefab = Prefabs.Vehicle(name);
        d.vehicleColliderSize = new Vector3(4f, 2f, 2f);
        d.brakeSlideForce = 0.5f;
        return d;
    }

    /// <summary>
    /// With entity set, the consumable also gets a throwable prefab and a 32 by 32 cursor texture;
    /// 香蕉皮, 胡椒粉 and 大白菜 are built this way.
    /// </summary>
    static ItemData Use(int id, string name, long cost, ItemData.EffectType fx, float value, float value2, float duration, string desc, bool entity = false)
    {
        ItemData d = NewItem(id, name, ItemData.ItemCategory.Consumable, cost, desc);
        d.effectType = fx; d.effectValue = value; d.effectValue2 = value2; d.effectDuration = duration;
        if (entity)
        {
            d.entityPrefab = Prefabs.Throwable(name);
            d.cursorIcon = new Texture2D(32, 32);
        }
        return d;
    }

    static void BuildItems()
    {
        Items = new List<ItemData>();
        Weapon(1, "火麒麟", 800_000_000, 0.8f, 0.2f, VfxFire, BulletPrefab, "喷火的神兵，攻击 +80%，攻速 +20%");
        Weapon(2, "沙漠之鹰", 300_000_000, 0.5f, 0.3f, VfxMuzzle, BulletPrefab, "手炮，攻击 +50%，攻速 +30%");
        Weapon(3, "大砍刀", 50_000_000, 0.3f, 0f, VfxSlash, null, "朴实无华，攻击 +30%");
        Skin(11, "坤坤背带裤", 100_000_000, ItemData.SkinEffectType.Overalls, 0f, 0f, 0.1f, "穿上它去娱乐设施，龙虾会额外赞助秘籍");
        Skin(12, "熊大皮套", 200_000_000, ItemData.SkinEffectType.XiongDa, 0f, 0.2f, 0f, "解锁熊大专属商店，减伤 20%");
        Skin(13, "老大西装", 150_000_000, ItemData.SkinEffectType.LaoDa, 0.2f, 0f, 0f, "气场全开，攻击 +20%");
        Skin(14, "海洋之心", 500_000_000, ItemData.SkinEffectType.HeartOfOcean, 0f, 0.1f, 0.1f, "减伤 10%，移速 +10%");
        // Skin has no attack-rate parameter, so the 0.3 is set on the returned item.
        Skin(15, "科比球衣", 80_000_000, ItemData.SkinEffectType.None, 0f, 0f, 0f, "攻速 +30%").attackRateBonusPct = 0.3f;
        Vehicle(21, "兰博基尼", 1_000_000_000, 1.0f, 0.1f);
        Vehicle(22, "小米跑车", 300_000_000, 0.6f, 0.05f);
        Use(31, "营养快线", 1_000_000, ItemData.EffectType.HealOverTime, 20f, 0f, 5f, "5 秒内恢复 20% 最大生命");
        Use(32, "金苹果", 20_000_000, ItemData.EffectType.HealOverTime, 50f, 0f, 3f, "3 秒内恢复 50% 最大生命");
        Use(33, "永动机电池", 5_000_000, ItemData.EffectType.TempSpeed, 3f, 0f, 10f, "10 秒内移速 +3");
        Use(34, "健身法则", 30_000_000, ItemData.EffectType.PermMaxHP_Speed, 20f, 0.5f, 0f, "最大生命 +20，移速 +0.5");
        Use(35, "武力秘籍", 30_000_000, ItemData.EffectType.PermAttack, 2f, 0f, 0f, "攻击力 +2");
        Use(36, "人生阅历", 30_000_000, ItemData.EffectType.PermMaxSanity, 10f, 0f, 0f, "最大精神 +10");
        Use(37, "香蕉皮", 2_000_000, ItemData.EffectType.SlowSnail, 0f, 0f, 5f, "扔向蜗牛，减速 5 秒", true);
        Use(38, "胡椒粉", 8_000_000, ItemData.EffectType.StunSnail, 0f, 0f, 3f, "撒在脚下，蜗牛踩到定身 3 秒", true);
        Use(39, "大白菜", 3_000_000, ItemData.EffectType.DamageEnemy, 30f, 0f, 0f, "扔向劫匪，造成 30 伤害", true);
        // A spawnWeight of 0 keeps this letter out of StorePool, which only takes consumables with
        // spawnWeight above 0.
        Use(40, "任务纪念信", 0, ItemData.EffectType.None, 0f, 0f, 0f, "NPC 的谢礼，没有用处").spawnWeight = 0;

        SecretManuals = new List<ItemData> { Item("人生阅历"), Item("健身法则"), Item("武力秘籍") };
        // StorePool ends up with the nine consumables from 营养快线 to 大白菜 plus the six named items,
        // fifteen in all. 沙漠之鹰 appears in both StorePool and MerchantPool.
        StorePool = Items.FindAll(i => i.category == ItemData.ItemCategory.Consumable && i.spawnWeight > 0);
        StorePool.AddRange(new[] { Item("大砍刀"), Item("沙漠之鹰"), Item("老大西装"), Item("科比球衣"), Item("海洋之心"), Item("小米跑车") });
        MerchantPool = new List<ItemData> { Item("火麒麟"), Item("兰博基尼"), Item("坤坤背带裤"), Item("熊大皮套"), Item("金苹果"), Item("沙漠之鹰") };
    }

    /// <summary>
    /// Every enemy gets its own portrait, alert clip and attack clip. The vfx and bullet are the
    /// prefabs that Load made before calling BuildEnemies.
    /// </summary>
    static EnemyData NewEnemy(int id, string name, float hp, int dmg, float rate, float speed, long reward, int exp, GameObject vfx, GameObject bullet)
    {
        EnemyData e = ScriptableObject.CreateInstance<EnemyData>();
        e.name = name; e.enemyID = id; e.enemyName = name; e.portrait = Art.Sprite("portrait_" + name, 128, 128);
        e.alertSFX = Art.Clip("sfx_alert", 0.5f); e.attackSFX = Art.Clip("sfx_attack_" + name, 0.3f);
        e.attackVfxPrefab = vfx; e.bulletPrefab = bullet;
        e.maxHealth = hp; e.damage = dmg; e.attackRate = rate; e.moveSpeed = speed;
        e.rewardMoney = reward; e.rewardExp = exp;
        e.aggroRadius = 12f; // the leash (1.5x) reaches past the last side slot of a group of three (8 + 4 * 2)
        return e;
    }

    static void BuildEnemies()
    {
        Enemies = new List<EnemyData>
        {
            NewEnemy(1, "小混混", 30f, 3, 1f, 3f, 50_000, 20, VfxSlash, null),
            NewEnemy(2, "持枪劫匪", 40f, 5, 0.8f, 3.5f, 100_000, 30, VfxMuzzle, BulletPrefab),
            NewEnemy(3, "劫匪头目", 80f, 8, 1.2f, 2.5f, 300_000, 60, VfxSlash, null),
        };
    }

    /// <summary>
    /// A single dialogue line; player true marks the player's own words.
    /// </summary>
    static NPCDialogLine L(bool player, string text) => new NPCDialogLine { isPlayerSpeaking = player, text = text };

    /// <summary>
    /// Each stage opens with the NPC asking and the player answering. The accept label follows the
    /// task type: PayMoney shows 支付, SubmitItem shows 交出, and any other type shows 接受. The refuse
    /// and result texts are the same for every stage.
    /// </summary>
    static NPCEventStage Stage(NPCTaskType type, long amount, ItemData item, string ask, string answer)
    {
        return new NPCEventStage
        {
            dialogLines = new[] { L(false, ask), L(true, answer) },
            taskType = type, requiredAmount = amount, requiredItem = item,
            acceptOptionText = type == NPCTaskType.PayMoney ? "支付" : type == NPCTaskType.SubmitItem ? "交出" : "接受",
            refuseOptionText = "离开",
            successText = "行，就这么办！", refuseText = "下次再说吧。",
        };
    }

    /// <summary>
    /// Each NPC gets a fresh skeleton built only with Art's base skins, so initialSkin must be one
    /// of those; all four NPCs below use default or 皮肤1 to 皮肤3. The finalLines become lines spoken
    /// by the NPC.
    /// </summary>
    static NPCEventData Npc(string id, string name, string skin, NPCEventStage[] stages, string[] finalLines, params ItemData[] rewards)
    {
        NPCEventData d = ScriptableObject.CreateInstance<NPCEventData>();
        d.name = name; d.uniqueID = id; d.npcName = name; d.npcPortrait = Art.Sprite("npc_" + name, 128, 128);
        d.skeletonDataAsset = Art.Skeleton(); d.initialSkin = skin;
        d.stages = stages;
        d.finalRewardDialogue = System.Array.ConvertAll(finalLines, t => L(false, t));
        d.finalRewardItems = rewards;
        return d;
    }

    static void BuildNpcEvents()
    {
        NpcEvents = new List<NPCEventData>
        {
            Npc("XiongEr", "熊二", "皮肤1", new[]
            {
                Stage(NPCTaskType.PayMoney, 100_000_000, null, "俺哥的皮套被光头强扣下了，借俺一个亿赎回来？", "一个亿而已，拿去！"),
                Stage(NPCTaskType.KillEnemies, 2, null, "光头强雇了劫匪，帮俺打跑两个！", "小事一桩。"),
            }, new[] { "皮套赎回来了，俺哥说这套送你！", "穿上它，熊大会给你开小灶。" }, Item("熊大皮套")),
            Npc("Kobe", "科比", "皮肤2", new[]
            {
                Stage(NPCTaskType.VisitGym, 1, null, "凌晨四点的健身房你见过吗？先去练一次。", "练就练！"),
                Stage(NPCTaskType.PayMoney, 50_000_000, null, "球场翻新还差五千万。", "赞助了！"),
            }, new[] { "曼巴精神，与你同在。" }, Item("科比球衣")),
            Npc("ShuShu", "鼠鼠", "皮肤3", new[]
            {
                Stage(NPCTaskType.SubmitItem, 2, Item("大白菜"), "鼠鼠饿饿，给两棵大白菜？", "给你给你。"),
            }, new[] { "鼠鼠捡到一把枪，送给好心人！" }, Item("沙漠之鹰")),
            Npc("1", "龙虾", "default", new[]
            {
                Stage(NPCTaskType.PayMoney, 10_000_000, null, "我是 AI 龙虾，先交一千万学费。", "学费交了。"),
                Stage(NPCTaskType.VisitGym, 1, null, "去健身房练一次再来。", "这就去。"),
                Stage(NPCTaskType.KillEnemies, 1, null, "打倒一个劫匪证明实力。", "看我的！"),
                Stage(NPCTaskType.SubmitItem, 1, Item("营养快线"), "最后，给我一瓶营养快线。", "拿去喝吧。"),
            }, new[] { "你通过了全部考验。", "这条背带裤送你，穿着去娱乐设施，我会赞助你秘籍。" }, Item("坤坤背带裤")),
        };
        // Stage has no refuse-reward parameter, so 鼠鼠's only stage (index 2 in the order above)
        // gets 任务纪念信 here.
        NpcEvents[2].stages[0].refuseRewardItem = Item("任务纪念信");
    }

    /// <summary>
    /// passScore and perfectScore default to 15 and 35. The internet cafe overrides them with 4 and
    /// 7, and the bathhouse with 5 and 9.
    /// </summary>
    static EntertainmentProject Project(string name, MiniGameType type, long cost, float time, float sanity, string desc, int pass = 15, int perfect = 35)
    {
        return new EntertainmentProject
        {
            projectName = name, icon = Art.Sprite("project_" + name), cost = cost, timeCost = time,
            sanityReward = sanity, description = desc, gameType = type, passScore = pass, perfectScore = perfect,
        };
    }

    /// <summary>
    /// Chunk_Fun receives this whole list of seven, including the gym entry and the free 发呆 entry
    /// of type None.
    /// </summary>
    static void BuildProjects()
    {
        Projects = new List<EntertainmentProject>
        {
            Project("网吧包夜", MiniGameType.InternetCafe, 500_000, 5f, 20f, "开黑到天亮", 4, 7), // a ball every 0.3-0.8 s: about nine in 5 s
            Project("健身房私教", MiniGameType.Gym, 1_000_000, 5f, 10f, "撸铁提升属性"),
            Project("疯狂星期四", MiniGameType.KFC, 300_000, 4f, 15f, "V 我 50"),
            Project("洗浴中心", MiniGameType.Bathhouse, 2_000_000, 6f, 30f, "搓澡按摩一条龙", 5, 9), // three zones a sweep, about four sweeps
            Project("清吧小酌", MiniGameType.Bar, 800_000, 5f, 20f, "微醺刚刚好"),
            Project("摩天轮", MiniGameType.FerrisWheel, 600_000, 6f, 25f, "在最高处看风景"),
            Project("发呆", MiniGameType.None, 0, 3f, 5f, "什么也不做"),
        };
    }
}
