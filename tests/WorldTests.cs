/*
 * Checks the endless tile map, NPC quest chains, robber enemies, the snail boss, short-lived
 * effects and on-screen joysticks. Walk sets the player's transform and lets frames run, Debug
 * wraps clicks between two F1 presses, and Until and WaitFor poll frame by frame until a condition
 * holds. Map tiles are the MapManager's direct children on a 20-unit grid, so Tile(x, z) is the
 * child at (20x, 0, 20z). Debug spawns appear about 10 units to the player's right, which is where
 * Near searches.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Map, NPC quests, enemies, the snail, effect helpers and joysticks.
public class WorldTests : Play
{
    static Transform Player => Stats.transform;
    /// <summary>
    /// Each step waits 0.0167 s and counts 1/60 against max, so max 10 allows up to 600 steps. The
    /// final assert fails the test on timeout.
    /// </summary>
    void Until(System.Func<bool> done, float max) { for (float t = 0; t < max && !done(); t += 1 / 60f) Do("wait 0.0167"); Assert.True(done()); }
    static PlayerCombat Combat => Stats.GetComponent<PlayerCombat>();
    static InventoryManager Inv => InventoryManager.Instance;
    /// <summary>
    /// The height is pinned at 0.5. The 0.1 s wait lets the map and nearby objects react before
    /// asserts.
    /// </summary>
    void Walk(float x, float z) { Player.position = new Vector3(x, 0.5f, z); Do("wait 0.1"); }
    void Debug(params string[] buttons) { Do("key F1"); foreach (string b in buttons) Do("click " + b); Do("key F1"); }
    static T Near<T>(Vector3 p) where T : Component =>
        Object.FindObjectsByType<T>().OrderBy(c => (c.transform.position - p).sqrMagnitude).First();
    static IEnumerable<Transform> Tiles => The<MapManager>().transform.Cast<Transform>();
    /// <summary>
    /// The tile must sit exactly on the grid point, or First throws.
    /// </summary>
    static GameObject Tile(int x, int z) => Tiles.First(t => t.position == new Vector3(x * 20, 0, z * 20)).gameObject;
    /// <summary>
    /// NPCs are identified by the sprite name of their first child SpriteRenderer.
    /// </summary>
    static string[] Npcs => Object.FindObjectsByType<NormalNPC>().Select(n => n.GetComponentInChildren<SpriteRenderer>().sprite.name).ToArray();

    // ---------- 8 endless map ----------
    [Fact]
    public void MapKeepsNineTilesAroundThePlayerAndParksTheRest()
    {
        StartAndSkipOpening();
        GameObject west = Tile(-1, 0);
        Assert.Equal(9, Tiles.Count(t => t.gameObject.activeSelf));
        Walk(20, 0);
        // After moving to x = 20 the active columns are 0, 1 and 2 (x / 20).
        Assert.Equal(new[] { 0, 1, 2 }, Tiles.Where(t => t.gameObject.activeSelf).Select(t => (int)t.position.x / 20).Distinct().OrderBy(x => x));
        Assert.False(west.activeSelf);
        Walk(0, 0);
        Assert.True(west.activeSelf);
        // Column -1 was put to sleep and woken again, not rebuilt, so there are still 12 tiles: 9
        // active and one sleeping column of 3.
        Assert.Equal(12, Tiles.Count());
        NoExceptions();
    }

    [Fact]
    public void OldestSleepingTilesAreDestroyedPastTheLimit()
    {
        StartAndSkipOpening();
        The<MapManager>().maxSleepingChunks = 3;
        GameObject west = Tile(-1, 0), mid = Tile(0, 0);
        Walk(20, 0);
        Walk(40, 0);
        // At x = 40 columns -1 and 0 sleep (6 tiles) over the limit of 3. The older column -1 is
        // destroyed and column 0 stays asleep, leaving 9 + 3 = 12.
        Assert.True(west == null);
        Assert.False(mid == null || mid.activeSelf);
        Assert.Equal(12, Tiles.Count());
        Walk(0, 0);
        Assert.True(mid.activeSelf);
        // Coming back wakes column 0 and creates a new tile at (-1, 0).
        Assert.True(Tile(-1, 0).activeSelf);
        NoExceptions();
    }

    [Fact]
    public void ChunkWeightsPickTheTiles()
    {
        StartAndSkipOpening();
        MapManager map = The<MapManager>();
        map.chunkWeights = new[] { 0, 0, 0, 0, 1 };
        Walk(20, 0);
        // With weight only on the fifth entry, the new column at x = 40 is all merchant chunks.
        // With every weight at zero, the column at x = 60 is all plain chunks.
        Assert.All(Tiles.Where(t => t.position.x == 40), t => Assert.Equal("Chunk_Merchant(Clone)", t.name));
        map.chunkWeights = new[] { 0, 0, 0, 0, 0 };
        Walk(40, 0);
        Assert.All(Tiles.Where(t => t.position.x == 60), t => Assert.Equal("Chunk_Plain(Clone)", t.name));
        NoExceptions();
    }

    [Fact]
    public void SpawnsFollowChanceAndQuestFilters()
    {
        StartAndSkipOpening();
        MapManager map = The<MapManager>();
        map.npcChance = 1f; map.enemyChance = 0f;
        NPCProgressionManager.activeNPCChainID = "Kobe"; // Kobe's stage asks for a gym visit first
        // Steps of 200 (10 tiles) give a fully new 3 × 3 area each time. While Kobe's chain is
        // active and no gym visit has been made, nothing spawns even at npcChance 1.
        Walk(200, 0);
        Assert.Empty(Npcs);
        Stats.questGymVisits = 1;
        Walk(400, 0);
        Assert.Equal(new[] { "npc_科比" }, Npcs);
        NPCProgressionManager.UpdateInteractionTime("Kobe");
        // Recording an interaction puts Kobe on cooldown, so no NPC spawns.
        Walk(600, 0);
        Assert.Empty(Npcs);
        NPCProgressionManager.MarkNPCCompleted("Kobe");
        Walk(800, 0);
        // With Kobe's chain completed, the other chains' NPCs appear.
        Assert.Equal(new[] { "npc_熊二", "npc_鼠鼠", "npc_龙虾" }, Npcs.OrderBy(n => n, System.StringComparer.Ordinal));
        map.npcChance = 0f; map.enemyChance = 1f;
        Walk(1000, 0);
        Assert.Empty(Npcs);
        // The distinct parent transforms of all enemies number nine, the same as the active tiles.
        Assert.Equal(9, Object.FindObjectsByType<EnemyAI>().Select(e => e.transform.parent).Distinct().Count());
        NoExceptions();
    }

    // ---------- 16 NPC quests ----------
    NormalNPC MeetNpc(int i)
    {
        Debug("DebugNPC" + i);
        // The NPC is looked for 10 to the right. The player then stands 1.5 to its left on the
        // same z.
        NormalNPC n = Near<NormalNPC>(Player.position + 10 * Vector3.right);
        Walk(n.transform.position.x - 1.5f, n.transform.position.z);
        return n;
    }

    [Fact]
    public void NpcStageIsPaidThroughTheDialogue()
    {
        StartAndSkipOpening();
        NormalNPC npc = MeetNpc(0);
        long money = Stats.money;
        Do("key E");
        // The dialogue stops time (timeScale 0) until the panel closes.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("熊二", Text("NpcNameText"));
        Assert.Equal("俺哥的皮套被光头强扣下了，借俺一个亿赎回来？", Text("DialogueText"));
        Do("click DialogueNextButton");
        Assert.Equal("一个亿而已，拿去！", Text("DialogueThoughtText"));
        Do("click DialoguePlayerNextButton");
        Assert.Equal("支付", Active("AcceptButton").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Do("click AcceptButton");
        Assert.Equal("行，就这么办！", Text("DialogueThoughtText"));
        Do("click DialoguePlayerNextButton");
        Assert.Null(Active("DialoguePanel"));
        // Paying takes 100_000_000, moves XiongEr's chain to stage 1, hides the NPC and resumes
        // time.
        Assert.Equal(money - 100_000_000, Stats.money);
        Assert.Equal(1, NPCProgressionManager.GetNPCStage("XiongEr"));
        Assert.False(npc.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        NoExceptions();
    }

    [Fact]
    public void ConditionsGateAcceptRefusalCoolsDownAndAcceptLocksTheChain()
    {
        StartAndSkipOpening();
        Stats.money = 1;
        MeetNpc(0);
        Do("key E", "click DialogueNextButton", "click DialoguePlayerNextButton", "click AcceptButton");
        // With money at 1 the pay condition fails, so Accept cannot be pressed.
        Assert.False(Active("AcceptButton").GetComponent<Button>().interactable);
        Do("click RefuseButton");
        Assert.Equal("下次再说吧。", Text("DialogueThoughtText"));
        Do("click DialoguePlayerNextButton");
        Assert.Equal(0, NPCProgressionManager.GetNPCStage("XiongEr"));
        Assert.Equal(1, Stats.money);
        Assert.True(NPCProgressionManager.IsInCooldown("XiongEr", 10f));
        // Refusing leaves stage 0 and the money untouched, starts a cooldown and leaves no chain
        // active.
        Assert.Equal("", NPCProgressionManager.activeNPCChainID);
        MeetNpc(1); // Kobe asks for a gym visit first
        Do("key E", "click DialogueNextButton", "click DialoguePlayerNextButton");
        Assert.False(Active("AcceptButton").GetComponent<Button>().interactable);
        Do("click RefuseButton", "click DialoguePlayerNextButton");

        ItemData cabbage = GameAssets.Item("大白菜"), letter = GameAssets.Item("任务纪念信");
        Inv.TryAddItem(cabbage); Inv.TryAddItem(cabbage);
        Stats.questKills = 3;
        MeetNpc(2);
        Do("key E", "click DialogueNextButton", "click DialoguePlayerNextButton", "click RefuseButton", "click DialoguePlayerNextButton");
        // Two cabbages and questKills 3 are set first so that the later accept can succeed.
        Assert.True(Inv.HasItem(letter, 1)); // the refusal is compensated
        MeetNpc(2);
        Debug("DebugNPC1"); // Kobe waits out of reach
        Do("key E", "click DialogueNextButton", "click DialoguePlayerNextButton", "click AcceptButton", "click DialoguePlayerNextButton");
        Assert.False(Inv.HasItem(cabbage, 1));
        Assert.False(Inv.HasItem(letter, 2));
        // The accept takes the cabbages and the single letter, moves ShuShu's chain to stage 1,
        // makes it the active chain and resets questKills. No NormalNPC remains.
        Assert.Equal(1, NPCProgressionManager.GetNPCStage("ShuShu"));
        Assert.Equal("ShuShu", NPCProgressionManager.activeNPCChainID);
        Assert.Equal(0, Stats.questKills);
        Assert.Empty(Npcs);
        NoExceptions();
    }

    [Fact]
    public void FinalRewardIsClaimedOnceAndTheNpcRetires()
    {
        StartAndSkipOpening();
        // Chain "1" is restored at stage 4 and made active, so the NPC opens with its last
        // dialogue.
        NPCProgressionManager.RestoreProgress(new Dictionary<string, int> { { "1", 4 } }, null);
        NPCProgressionManager.activeNPCChainID = "1";
        NormalNPC npc = MeetNpc(3);
        Do("key E");
        Assert.Equal("你通过了全部考验。", Text("DialogueText"));
        Assert.True(GameObject.Find("NpcSpine").transform.localScale.x < 0f); // this NPC's portrait is mirrored
        Do("click DialogueNextButton", "click DialogueNextButton");
        Assert.Equal("收下礼物", Active("AcceptButton").GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        // The final stage offers only the gift and has no Refuse button.
        Assert.Null(Active("RefuseButton"));
        Do("click AcceptButton");
        Assert.Equal("合作愉快，再会！", Text("DialogueThoughtText"));
        Do("click DialoguePlayerNextButton");
        Assert.True(Inv.HasItem(GameAssets.Item("坤坤背带裤"), 1));
        Assert.True(Stats.hasLobsterEffect);
        // Claiming gives the item and the effect, marks chain "1" completed, clears the active
        // chain and hides the NPC.
        Assert.True(NPCProgressionManager.IsNPCCompleted("1"));
        Assert.Equal("", NPCProgressionManager.activeNPCChainID);
        Assert.False(npc.gameObject.activeSelf);
        Debug("DebugNPC3");
        // Spawning the same NPC again places none within 15 units of the player.
        Assert.DoesNotContain(Object.FindObjectsByType<NormalNPC>(), n => Vector3.Distance(n.transform.position, Player.position) < 15f);
        NoExceptions();
    }

    // ---------- 17 enemies ----------
    EnemyAI Foe(int group)
    {
        Debug("DebugEnemy" + group);
        return Near<EnemyAI>(Player.position + 10 * Vector3.right);
    }

    /// <summary>
    /// Stands 4 units left of the enemy on the same z.
    /// </summary>
    void Approach(EnemyAI e) => Walk(e.transform.position.x - 4f, e.transform.position.z);

    [Fact]
    public void DuelIsFoughtBothWaysAndTheDeadEnemyPays()
    {
        StartAndSkipOpening();
        Debug("DebugAttackButton", "DebugAttackButton"); // 25 damage: two punches for 30 health
        EnemyAI e = Foe(0);
        long money = Stats.money;
        Approach(e);
        Do("wait 1.2");
        Assert.True(Stats.isInCombat);
        Assert.Same(e, Combat.currentTarget);
        // The duel places the enemy 8 from the player.
        Assert.Equal(8f, Mathf.Abs(e.transform.position.x - Player.position.x), 1);
        Assert.True(e.healthBarRoot.activeSelf);
        Assert.True(e.healthFill.fillAmount < 0.5f);
        Assert.Equal(97f, Stats.currentHealth, 0.1f); // 3, grown a little since the start
        Do("wait 1");
        Assert.True(e.IsDead());
        Assert.Equal(20, Stats.currentExp);
        Assert.Equal(1, Stats.questKills);
        // The kill gives 20 experience, one quest kill and 50,000 money, and ends combat. The body
        // is hidden within 2 more seconds.
        Assert.Equal(money + 50_000, Stats.money);
        Assert.False(Stats.isInCombat);
        Do("wait 2");
        Assert.False(e.gameObject.activeSelf);
        NoExceptions();
    }

    [Fact]
    public void EnemyLosesTheTrailAndWalksHome()
    {
        StartAndSkipOpening();
        EnemyAI e = Foe(0); // 10 away: inside its aggro radius of 12
        Vector3 home = e.transform.position;
        // At 11.5 units the player is inside the aggro radius of 12.
        Walk(home.x - 11.5f, home.z); // out of dash reach: it runs after the player
        Do("wait 0.5");
        Assert.Contains(e, Combat.combatQueue);
        Assert.True(e.alertIcon.activeSelf);
        // Within 0.5 s the enemy is queued, shows its alert and has moved more than 1 toward the
        // player without starting a duel.
        Assert.True(home.x - e.transform.position.x > 1f);
        Assert.False(Stats.isInCombat);
        Walk(home.x - 60f, home.z);
        Do("wait 3");
        Assert.Empty(Combat.combatQueue);
        // After the player is 60 away for 3 s, the queue is empty and the enemy is back within 3
        // of home. The next second shows it standing still with the alert hidden.
        Assert.True(Vector3.Distance(e.transform.position, home) <= 3f);
        Vector3 rest = e.transform.position;
        Do("wait 1");
        Assert.Equal(rest, e.transform.position);
        Assert.False(e.alertIcon.activeSelf);
        int sounds = AudioManager.Instance.sfxSource.oneShotCount;
        Walk(home.x - 11.5f, home.z); // noticed again: the alert sounds once
        // Noticing the player again plays exactly one more one-shot, the alert.
        Assert.Equal(sounds + 1, AudioManager.Instance.sfxSource.oneShotCount);
        Assert.Equal("sfx_alert", AudioManager.Instance.sfxSource.lastOneShot.name);
        NoExceptions();
    }

    [Fact]
    public void RobbersSpawnedLaterOpenAtFullHealthAndHitHarder()
    {
        StartAndSkipOpening();
        Snail.transform.position = Player.position - 1000f * Vector3.right; // kept out of the way
        Do("wait 120");
        EnemyAI e = Foe(0);
        // After 120 s, 30 + 10 × 2 = 50 max health. The range allows for the time spent in the
        // opening.
        Assert.InRange(e.currentMaxHealth, 50f, 51f); // 30 + 10 a minute
        Assert.Equal(e.currentMaxHealth, e.currentHealth);
        Approach(e);
        Do("wait 1.2");
        // The first hit is 3 + 1 × 2 = 5.
        Assert.InRange(100f - Stats.currentHealth, 5f, 5.1f); // 3 + 1 a minute
        NoExceptions();
    }

    [Fact]
    public void QueuedRobbersHoldTheirSlotsAndDuelInTurn()
    {
        StartAndSkipOpening();
        // 1000 health keeps the player alive through the duels with all three robbers. The snail
        // is moved 1000 away so it stays out of the fight.
        Stats.maxHealth = Stats.currentHealth = 1000f; // a long duel
        Snail.transform.position = Player.position - 1000f * Vector3.right;
        EnemyAI[] group = Foe(2).transform.parent.GetComponentsInChildren<EnemyAI>();
        Do("wait 3");
        EnemyAI first = Combat.currentTarget;
        foreach (EnemyAI e in group.Where(e => e != first)) // waiting at side slots 12 and 16 from the player
        {
            // Queue index 1 waits at 8 + 4 = 12 and index 2 at 16. Waiting robbers do not show
            // health bars.
            Assert.Equal(8f + 4f * Combat.combatQueue.IndexOf(e), Mathf.Abs(e.transform.position.x - Player.position.x), 0.5f);
            Assert.False(e.healthBarRoot.activeSelf);
        }
        Until(() => first.IsDead(), 10f);
        Assert.True(Stats.isInCombat);
        // Combat lasts until every group member is dead, giving 3 quest kills.
        Until(() => group.All(e => e.IsDead()), 60f);
        Assert.False(Stats.isInCombat);
        Assert.Equal(3, Stats.questKills);
        NoExceptions();
    }

    [Fact]
    public void LosingADuelEndsTheGame()
    {
        StartAndSkipOpening();
        // 3 health is exactly one first hit, per the duel test.
        Stats.currentHealth = 3f;
        Approach(Foe(0));
        Do("wait 1.5");
        Assert.True(Stats.isDead);
        Assert.NotNull(Active("DefeatPanel"));
        Assert.Equal("你被歹徒击杀，抢救无效...", Text("DefeatReasonText"));
        NoExceptions();
    }

    [Fact]
    public void FleeingEnemyChargesItsPenaltyOnce()
    {
        StartAndSkipOpening();
        EnemyAI e = Foe(0);
        Approach(e);
        Do("wait 0.6");
        long money = Stats.money;
        e.SignalGroupFlee();
        e.SignalGroupFlee();
        // Two flee signals charge 2,000,000 only once, clear the queue and end combat.
        Assert.Equal(money - 2_000_000, Stats.money);
        Assert.Empty(Combat.combatQueue);
        Assert.False(Stats.isInCombat);
        e.TakeDamage(100f);
        // A fleeing enemy does not die from 100 damage, and it is hidden within 12 s.
        Assert.False(e.IsDead());
        Do("wait 12");
        Assert.False(e.gameObject.activeSelf);
        NoExceptions();
    }

    // ---------- 18 snail boss ----------
    SnailController Snail => The<SnailController>();

    [Fact]
    public void SnailCatchesThePlayerAndLosesTheBossFight()
    {
        StartAndSkipOpening();
        Combat.baseDamage = 3000f;
        // The stats are recalculated after baseDamage is raised to 3000.
        Stats.RecalculateEquipmentStats();
        SnailController s = Snail;
        s.transform.position = Player.position + new Vector3(-2.5f, 0f, 0f);
        Do("wait 0.1");
        Assert.True(Stats.isInCombat);
        Do("wait 1.1");
        Assert.Equal(22f, Player.position.x, 1);
        Do("wait 0.7");
        // The player ends up at x = 22 and the snail at 22 − 30 = -8.
        Assert.Equal(-8f, s.transform.position.x, 1); // 30 beyond the player, on its own side
        Assert.True(s.healthBarRoot.activeSelf);
        Do("wait 0.6");
        Assert.True(s.IsDead());
        Assert.NotNull(Active("VictoryPanel"));
        Assert.Equal("你击败了巨型蜗牛！百亿人生，从此无忧！", Text("VictoryText"));
        NoExceptions();
    }

    [Fact]
    public void SnailSpeedsUpAsTheChaseGoesOn()
    {
        StartAndSkipOpening();
        Transform s = Snail.transform;
        float x0 = s.position.x;
        Do("wait 1");
        float early = s.position.x - x0;
        Do("wait 19");
        float x1 = s.position.x;
        Do("wait 1");
        // After 20 s the snail covers about 1 more unit per second than at the start.
        Assert.Equal(early + 1f, s.position.x - x1, 1);
        NoExceptions();
    }

    [Fact]
    public void SnailCrushesBuildingsAndKnocksAwayCharacters()
    {
        StartAndSkipOpening();
        Debug("DebugNPC1", "DebugEnemy0");
        NormalNPC npc = Near<NormalNPC>(Player.position + 10 * Vector3.right);
        EnemyAI foe = Near<EnemyAI>(Player.position + 10 * Vector3.right);
        Walk(-40f, 0f);
        // The player is at -40, away from the scene. The snail is set down beside the spawned NPC
        // and robber.
        Snail.transform.position = new Vector3(10f, 0.5f, 1.5f);
        Do("wait 0.1");
        Assert.False(npc.GetComponent<Collider>().enabled);
        // The NPC loses its collider and the robber dies on contact.
        Assert.True(foe.IsDead());
        StoreBuilding store = Near<StoreBuilding>(Snail.transform.position);
        Snail.transform.position = store.transform.position + new Vector3(0f, 0.5f, 0f);
        Do("wait 0.1");
        // Crushing the store hides its parent and spawns the destroy effect, which is gone 4 s
        // later.
        Assert.False(store.transform.parent.gameObject.activeSelf);
        Assert.NotNull(Active("VFX_Destroy(Clone)"));
        Do("wait 4");
        Assert.False(foe.gameObject.activeSelf);
        Assert.False(npc.gameObject.activeSelf);
        Assert.Null(Active("VFX_Destroy(Clone)"));
        Assert.Equal(0, Stats.currentExp);
        // Kills by the snail give no experience and no quest kill.
        Assert.Equal(0, Stats.questKills);
        NoExceptions();
    }

    [Fact]
    public void BossSummonsTentaclesCastsItsUltimateAndCanKillThePlayer()
    {
        StartAndSkipOpening();
        Stats.maxHealth = Stats.currentHealth = 1000f;
        EnemyAI foe = Foe(0);
        SnailController s = Snail;
        s.transform.position = Player.position + new Vector3(-2.5f, 0f, 0f);
        Until(() => The<TentacleMinion>() != null, 10f);
        TentacleMinion first = The<TentacleMinion>();
        float bossHealth = s.currentHealth;
        Do("wait 2");
        Assert.Equal(bossHealth, s.currentHealth); // the player strikes the tentacle first
        // Over 2 s the boss keeps its health while the tentacle loses health.
        Assert.True(first.currentHealth < first.maxHealth);
        float health = 0f;
        // health keeps the last value before the stun, so the difference measures the stunning
        // hit.
        Until(() => { if (!Stats.isStunned) health = Stats.currentHealth; return Stats.isStunned; }, 10f);
        // The hit that stuns takes at least 50 health, and 3 tentacles are then present.
        Assert.True(health - Stats.currentHealth >= 50f);
        Assert.Equal(3, Object.FindObjectsByType<TentacleMinion>().Length);
        Stats.currentHealth = 1f;
        Until(() => Active("DefeatPanel") != null, 5f);
        Assert.Equal("你被巨型蜗牛一口吞下，百亿身家化为泡影...", Text("DefeatReasonText"));
        // The robber spawned before the fight is hidden by then.
        Assert.False(foe.gameObject.activeSelf); // ran off when the fight began
        NoExceptions();
    }

    // ---------- 25 effect helpers ----------
    GameObject WaitFor(string name)
    {
        // Up to 300 steps (about 5 s); the result is null if the object never appears.
        for (int i = 0; i < 300 && Active(name) == null; i++) Do("wait 0.0167");
        return Active(name);
    }

    [Fact]
    public void DuelEffectsAndBulletsClearThemselves()
    {
        StartAndSkipOpening();
        Inv.TryAddItem(GameAssets.Item("沙漠之鹰"));
        // The pistol is equipped through the bag menu before the duel so that the duel fires
        // bullets.
        Do("key I", "click BagSlot0", "click BagUseButton", "key I");
        EnemyAI e = Foe(0);
        Approach(e);
        GameObject muzzle = WaitFor("VFX_Muzzle(Clone)");
        Vector3 scale = muzzle.transform.localScale;
        GameObject bullet = Active("Bullet(Clone)");
        Assert.NotNull(bullet);
        Do("wait 0.1");
        Assert.True(muzzle.transform.localScale.y > scale.y);
        Do("wait 0.1");
        // Both the muzzle flash, which grew in y, and the bullet are destroyed within 0.2 s.
        Assert.True(muzzle == null);
        Assert.True(bullet == null);
        NoExceptions();
    }

    [Fact]
    public void ShadowsStayFlatAndStrayBulletsExpire()
    {
        StartAndSkipOpening();
        EnemyAI foe = Foe(0);
        Transform shadow = foe.transform.Find("BlobShadow");
        foe.TriggerKnockAway(Vector3.right);
        Do("wait 1");
        Assert.NotEqual(Quaternion.identity, foe.transform.rotation);
        // The knocked-away enemy is rotated while its shadow stays at Euler(90, 0, 0), within
        // 0.1°.
        Assert.True(Quaternion.Angle(Quaternion.Euler(90f, 0f, 0f), shadow.rotation) < 0.1f);

        GameObject far = new GameObject("Target");
        // 500 units away cannot be reached in the bullet's time, so b1 lasts 2 s and is destroyed
        // by 3.1 s.
        far.transform.position = Player.position + new Vector3(500f, 0f, 0f); // out of reach in 3 s
        GameObject b1 = Object.Instantiate(GameAssets.BulletPrefab, Player.position, Quaternion.identity);
        b1.GetComponent<BulletProjectile>().Setup(far.transform, 1f);
        GameObject b2 = Object.Instantiate(GameAssets.BulletPrefab, Player.position, Quaternion.identity);
        b2.GetComponent<BulletProjectile>().Setup(foe.transform, 1f);
        Do("wait 2");
        Assert.False(b1 == null);
        // The bullet aimed at the knocked-away enemy is destroyed within 2 s.
        Assert.True(b2 == null); // its target flew off and vanished
        Do("wait 1.1");
        Assert.True(b1 == null);
        NoExceptions();
    }

    // ---------- 26 joysticks ----------
    static T Stick<T>(Vector2 at) where T : Joystick
    {
        RectTransform area = Ui.Rect(typeof(T).Name, GameObject.Find("MenuCanvas").transform, at, new Vector2(400, 400));
        Image bg = Ui.Image("Background", area, at, new Vector2(200, 200));
        Image handle = Ui.Image("Handle", bg.transform, at, new Vector2(80, 80));
        // The object is inactive during AddComponent, so the stick's Awake and OnEnable run only
        // on SetActive(true), after background and handle are set.
        area.gameObject.SetActive(false);
        T stick = area.gameObject.AddComponent<T>();
        Ui.Set(stick, "background", bg.rectTransform);
        Ui.Set(stick, "handle", handle.rectTransform);
        area.gameObject.SetActive(true);
        return stick;
    }

    [Fact]
    public void JoystickPushesTheRigidbody()
    {
        VariableJoystick stick = Stick<VariableJoystick>(new Vector2(1500, 700));
        GameObject ball = new GameObject("Ball");
        JoystickPlayerExample ex = ball.AddComponent<JoystickPlayerExample>();
        ex.rb = ball.AddComponent<Rigidbody>();
        ex.rb.useGravity = false;
        ex.speed = 10f;
        ex.variableJoystick = stick;
        // The stick's area is centred at (1500, 700), so the pointer is 100 to the right with no
        // vertical part.
        Do("pointer 1600 700 0.5");
        Assert.Equal(5f, ex.rb.linearVelocity.x, 0);
        Assert.Equal(0f, ex.rb.linearVelocity.z);
        Assert.True(ball.transform.position.x > 0.5f);
        NoExceptions();
    }

    [Theory]
    [InlineData("Floating", 300f)]
    [InlineData("Dynamic", 380f)] // dragged 1.67 radii out: the base trails 0.67 radius after the finger
    public void FloatingAndDynamicSticksAppearUnderTheTouch(string kind, float baseX)
    {
        System.Environment.SetEnvironmentVariable("GAME_JOYSTICK", kind);
        try { StartAndSkipOpening(); }
        finally { System.Environment.SetEnvironmentVariable("GAME_JOYSTICK", null); }
        Transform bg = GameObject.Find("Joystick").transform.GetChild(0);
        float x = Player.position.x;
        Do("pointer 300 300 0.5 500 300");
        // The drag from 300 to 500 is 200 pixels, 1.67 radii with a radius of 120. The Floating
        // base stays at 300, and the Dynamic base is pulled to 500 − 120 = 380.
        Assert.Equal(new Vector3(baseX, 300f, 0f), bg.position); // it came to the touch, then hid on release
        Assert.False(bg.gameObject.activeSelf);
        Assert.True(Player.position.x > x + 1f);
        NoExceptions();
    }
}
