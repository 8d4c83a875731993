/*
 * Drives the game through keys, clicks, pointer moves and waits passed to Do, then checks three
 * features: entertainment buildings (price, hiding the player, rewards), their timed mini-games,
 * and the fading of buildings the player stands inside. Every test calls StartAndSkipOpening first
 * and NoExceptions last. Visit edits the map so the tiles ahead spawn one chosen chunk, then walks
 * the player into its building. RunGame starts a mini-game directly, with no building, and returns
 * the tier passed to its callback. Results are read from player stats, UI label texts and renderer
 * alphas.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Entertainment buildings, their mini-games and building see-through.
public class BuildingTests : Play
{
    /// <summary>
    /// Display is the player's child mesh renderer: its enabled flag shows whether the player is
    /// hidden, and its material alpha shows the see-through state.
    /// </summary>
    static Transform Player => Stats.transform;
    static MeshRenderer Display => Player.Find("Display").GetComponent<MeshRenderer>();
    static MiniGameController Games => The<MiniGameController>();
    /// <summary>
    /// Moves the player by setting the position directly, with y fixed at 0.5. The 0.1 s wait gives
    /// the game time to react, for example with trigger enter and exit, before any assert runs.
    /// </summary>
    void Walk(float x, float z) { Player.position = new Vector3(x, 0.5f, z); Do("wait 0.1"); }
    /// <summary>
    /// Polls about once a frame until done holds or max seconds of waiting pass, so max 4 allows
    /// about 240 waits. The final Assert fails the test if the condition never held.
    /// </summary>
    void Until(System.Func<bool> done, float max) { for (float t = 0; t < max && !done(); t += 1 / 60f) Do("wait 0.0167"); Assert.True(done()); }
    /// <summary>
    /// Picks the component of type T nearest to p by squared distance. First throws if no such
    /// component exists.
    /// </summary>
    static T Near<T>(Vector3 p) where T : Component =>
        Object.FindObjectsByType<T>().OrderBy(c => (c.transform.position - p).sqrMagnitude).First();

    // Fills the tiles ahead with one chunk kind (its building offering one project) and walks into
    // the building of tile (0, 3), which stands at (0, 0, 64).
    T Visit<T>(int chunk, string project = null) where T : Component
    {
        // Edits the chunk prefab itself, before the walk that spawns the tiles. The true argument
        // also finds an inactive building. FindAll keeps every project whose name matches exactly.
        if (project != null)
            GameAssets.ChunkPrefabs[chunk].GetComponentInChildren<EntertainmentBuilding>(true).allProjects =
                GameAssets.Projects.FindAll(p => p.projectName == project);
        MapManager map = The<MapManager>();
        // A fresh array of five zero weights, with only the chosen index at 1, leaves one chunk
        // kind that can be picked. The chunk must be 0 to 4 or the index throws. Zero NPC and
        // enemy chances keep those tiles empty.
        map.chunkWeights = new int[5];
        map.chunkWeights[chunk] = 1;
        map.npcChance = map.enemyChance = 0f;
        Walk(0, 60);
        Walk(0, 63);
        // The nearest T to the player is the building just entered: an EntertainmentBuilding or a
        // StoreBuilding in these tests.
        return Near<T>(Player.position);
    }

    /// <summary>
    /// Waits up to 4 s for the countdown to end and the sandbag button to show. The score label
    /// must then equal the click count, so every click has to score.
    /// </summary>
    void Punch(int times)
    {
        Until(() => Active("SandbagButton") != null, 4f);
        for (int i = 0; i < times; i++) Do("click SandbagButton");
        Assert.Equal($"分数: {times}", Text("MiniGameScore"));
    }

    /// <summary>
    /// Reads which stat the offer raises from its text. Expected values: max health 100 + 10 per
    /// tier, move speed 5 + 0.5 per tier, otherwise damage 5 + 2 per tier. For example, tier 2 of
    /// the health offer gives 120, and tier 0 leaves the base value.
    /// </summary>
    void AssertGymBoost(string offer, int tier)
    {
        if (offer.Contains("最大生命值")) Assert.Equal(100f + 10 * tier, Stats.maxHealth);
        else if (offer.Contains("移动速度")) Assert.Equal(5f + 0.5f * tier, Stats.GetComponent<PlayerControllerWASD>().baseMoveSpeed, 3);
        else Assert.Equal(5f + 2f * tier, Stats.GetComponent<PlayerCombat>().baseDamage, 3);
    }

    // ---------- 14 entertainment buildings ----------
    [Fact]
    public void GymVisitChargesHidesThePlayerAndRewardsByTier()
    {
        StartAndSkipOpening();
        Stats.currentSanity = 50f;
        Visit<EntertainmentBuilding>(3);
        long money = Stats.money;
        Do("key E");
        // Opening the building's panel with E pauses the game with a time scale of 0.
        Assert.Equal(0f, Time.timeScale);
        string offer = Text("FacilityBubbleText");
        Assert.Contains("健身房私教", offer);
        // Starting costs 1,000,000 and hides the player. The display and collider are switched
        // off, and the D key held for 3 s leaves the position unchanged.
        Do("click FacilityStartButton");
        Assert.Equal(money - 1_000_000, Stats.money);
        Assert.True(Stats.isEntertaining);
        Assert.False(Display.enabled);
        Assert.False(Stats.GetComponent<Collider>().enabled);
        Vector3 at = Player.position;
        Do("key D 3");
        Assert.Equal(at, Player.position);
        // Fifteen punches reach the passing tier. The 5 s wait lets the game end and show its
        // result, and the further 2.5 s lets the result close and the player return.
        Punch(15);
        Do("wait 5");
        Assert.Contains("表现及格", Text("MiniGameResultText"));
        Do("wait 2.5");
        Assert.False(Stats.isEntertaining);
        Assert.True(Display.enabled);
        Assert.True(Stats.GetComponent<Collider>().enabled);
        // Sanity goes from 50 to 60, the +10 of tier 1.
        Assert.Equal(60f, Stats.currentSanity, 0.5f); // no loss while inside
        Assert.Equal(1, Stats.questGymVisits);
        AssertGymBoost(offer, 1);
        NoExceptions();
    }

    [Fact]
    public void LeavingOrLackingMoneyCostsNothing()
    {
        StartAndSkipOpening();
        Visit<EntertainmentBuilding>(2, "洗浴中心");
        long money = Stats.money;
        // Leaving through the panel closes it, restores time and charges nothing.
        Do("key E", "click FacilityLeaveButton");
        Assert.Null(Active("FacilityPanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(money, Stats.money);
        // 1,999,999 is short of this project's price, so Start is refused: no charge, time keeps
        // running, no mini-game opens and the player stays visible.
        Stats.money = 1_999_999;
        Do("key E", "click FacilityStartButton");
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1_999_999, Stats.money);
        Assert.False(Stats.isEntertaining);
        Assert.True(Display.enabled);
        Assert.Null(Active("MiniGamePanel"));
        NoExceptions();
    }

    [Fact]
    public void GymTierScalesSanityAndBoost()
    {
        StartAndSkipOpening();
        Stats.currentSanity = 10f;
        Visit<EntertainmentBuilding>(3);
        Do("key E");
        string offer = Text("FacilityBubbleText");
        Do("click FacilityStartButton");
        // Tier 0 gives +5 sanity (10 to 15) and leaves the gym stat at base. The second visit
        // offers the same boost.
        Punch(14); // one short of passing
        Do("wait 5");
        Assert.Contains("精神值 +5", Text("MiniGameResultText"));
        Do("wait 2.5");
        Assert.Equal(15f, Stats.currentSanity, 0.5f);
        AssertGymBoost(offer, 0);
        float before = Stats.currentSanity;
        Do("key E", "click FacilityStartButton");
        // Thirty-five punches give the top tier, +20 sanity and the tier-2 boost. Both visits
        // count, including the one that failed.
        Punch(35);
        Do("wait 5");
        Assert.Contains("完美发挥", Text("MiniGameResultText"));
        Assert.Contains("精神值 +20", Text("MiniGameResultText"));
        Do("wait 2.5");
        Assert.Equal(before + 20f, Stats.currentSanity, 0.5f);
        Assert.Equal(2, Stats.questGymVisits);
        AssertGymBoost(offer, 2);
        NoExceptions();
    }

    [Fact]
    public void IdleProjectWaitsAndOverallsAddASecretManual()
    {
        StartAndSkipOpening();
        Stats.currentSanity = 50f;
        Visit<EntertainmentBuilding>(2, "发呆");
        // The idle project lasts about 3 s: still running at 2.9 s and over by 3.1 s, with +5
        // sanity (50 to 55).
        Do("key E", "click FacilityStartButton", "wait 2.9");
        Assert.True(Stats.isEntertaining);
        Do("wait 0.2");
        Assert.Equal(55f, Stats.currentSanity, 0.5f);
        Assert.DoesNotContain(GameAssets.SecretManuals, m => InventoryManager.Instance.HasItem(m, 1));
        InventoryManager.Instance.TryAddItem(GameAssets.Item("坤坤背带裤"));
        // Using the overalls item from the bag makes the next idle visit also add one of the
        // secret manuals. Sanity still rises by 5, to 60.
        Do("key I", "click BagSlot0", "click BagUseButton", "key I");
        Do("key E", "click FacilityStartButton", "wait 3.1");
        Assert.Contains(GameAssets.SecretManuals, m => InventoryManager.Instance.HasItem(m, 1));
        Assert.Equal(60f, Stats.currentSanity, 0.5f);
        NoExceptions();
    }

    [Fact]
    public void SnailCrushingTheBuildingEjectsThePlayerUnrewarded()
    {
        StartAndSkipOpening();
        Stats.currentSanity = 50f;
        EntertainmentBuilding gym = Visit<EntertainmentBuilding>(3);
        long money = Stats.money;
        Do("key E", "click FacilityStartButton");
        Punch(15);
        // The snail placed at z 67.5 lands on the building at (0, 0, 64). Its chunk's parent is
        // deactivated, and the player is ejected mid-game with no refund, no sanity reward and no
        // visit counted.
        The<SnailController>().transform.position = new Vector3(0f, 0.5f, 67.5f);
        Do("wait 0.1");
        Assert.False(gym.transform.parent.gameObject.activeSelf);
        Assert.False(Stats.isEntertaining);
        Assert.True(Display.enabled);
        Assert.Null(Active("MiniGamePanel"));
        Assert.Equal(money - 1_000_000, Stats.money);
        Do("wait 0.5");
        Assert.Equal(50f, Stats.currentSanity, 0.5f);
        Assert.Equal(0, Stats.questGymVisits);
        Assert.True(AudioManager.Instance.bgmSource.isPlaying); // the chase music goes on
        // A KFC game started directly ignores F presses made during the 3 s countdown, so the
        // score stays 0 after 3.6 s.
        Games.StartGame(GameAssets.Projects.Find(p => p.gameType == MiniGameType.KFC), null, t => { });
        Do("key F", "key F", "wait 3.6"); // pressed during the countdown
        Assert.Equal("分数: 0", Text("MiniGameScore"));
        NoExceptions();
    }

    // ---------- 15 mini-games ----------
    [Fact]
    public void KfcGameCountsDownTimesAndShowsThePredictedReward()
    {
        StartAndSkipOpening();
        Stats.currentSanity = 10f;
        Visit<EntertainmentBuilding>(2, "疯狂星期四");
        Do("key E", "click FacilityStartButton");
        Assert.Equal("KFC：狂按交互键吃炸鸡！", Text("MiniGameInstruction"));
        // The countdown shows 3 at first. The board appears only after the start text, about 3.6 s
        // in.
        Assert.Equal("3", Text("MiniGameCountdown"));
        Assert.Null(Active("KfcGame"));
        Do("wait 3.1");
        Assert.Equal("开始!", Text("MiniGameCountdown"));
        Do("wait 0.5");
        Assert.NotNull(Active("KfcGame"));
        for (int i = 0; i < 35; i++) Do("key F");
        Assert.Equal("分数: 35", Text("MiniGameScore"));
        Assert.Null(Active("Chicken3"));
        Do("wait 1");
        // About a second after the presses, the time bar must be between 30 and 60 percent full.
        float fill = Active("MiniGameTimeBar").GetComponent<UnityEngine.UI.Image>().fillAmount;
        Assert.InRange(fill, 0.3f, 0.6f);
        Do("wait 2.5");
        string result = Text("MiniGameResultText");
        Assert.Contains("完美发挥", result);
        Assert.Contains("最终得分: 35", result);
        // Thirty-five presses give the top tier and +30 sanity, so sanity goes from 10 to 40 once
        // the result closes.
        Assert.Contains("精神值 +30", result);
        Do("wait 2.5");
        Assert.Null(Active("MiniGamePanel"));
        Assert.Equal(40f, Stats.currentSanity, 0.5f);
        NoExceptions();
    }

    /// <summary>
    /// Overwrites the shared project's timeCost for the rest of the test, and passes null for the
    /// building. It waits up to 4 s for the board (the countdown), runs play, then waits up to
    /// seconds + 3 for the callback. Until asserts, so the returned tier is never the initial -1.
    /// </summary>
    int RunGame(MiniGameType type, string board, float seconds, System.Action play)
    {
        EntertainmentProject p = GameAssets.Projects.Find(x => x.gameType == type);
        p.timeCost = seconds;
        int tier = -1;
        Games.StartGame(p, null, t => tier = t);
        Until(() => Active(board) != null, 4f);
        play();
        Until(() => tier >= 0, seconds + 3f);
        return tier;
    }

    /// <summary>
    /// Parses the number after the first space of the score label; a label ending in -1 gives -1.
    /// </summary>
    static int Score => int.Parse(Text("MiniGameScore").Split(' ')[1]);

    [Fact]
    public void EachGameScoresByItsOwnRule()
    {
        StartAndSkipOpening();
        // internet cafe: a clicked ball scores, an ignored one expires
        RunGame(MiniGameType.InternetCafe, "CafeGame", 3f, () =>
        {
            Until(() => Active("Ball") != null, 1f);
            Do("click Ball");
            Assert.Equal(1, Score);
            Until(() => Active("Ball") != null, 1f);
            GameObject missed = Active("Ball");
            Do("wait 1.55");
            // An unclicked ball is gone after 1.55 s, and the score stays 1.
            Assert.True(missed == null);
            Assert.Equal(1, Score);
        });
        // bathhouse: a press inside a zone scores one, a miss costs two
        RunGame(MiniGameType.Bathhouse, "BathGame", 4f, () =>
        {
            // Maps a zone's x position to a slider value with x / 600 + 0.5, so x = 150 gives
            // 0.75. The press is made once the slider is within 0.02 of that value.
            float zone = Games.bathTargetZones[0].rectTransform.anchoredPosition.x / 600f + 0.5f;
            Until(() => Mathf.Abs(Games.bathProgressBar.value - zone) < 0.02f, 2f);
            Do("pointer 960 100");
            Assert.Equal(1, Score);
            Until(() => Games.bathProgressBar.value > 0.95f || Games.bathProgressBar.value < 0.05f, 2f);
            Do("pointer 960 100");
            // The second press is made near an end of the bar, away from the zone, so it misses
            // and costs two: 1 becomes -1.
            Assert.Equal(-1, Score);
        });
        // bar: every swipe wider than 300 px scores
        RunGame(MiniGameType.Bar, "BarGame", 2f, () =>
        {
            Do("pointer 500 500 0.05");
            int before = Score;
            // From x 500, the move to 700 covers 200 px and does not score. The moves to 1400 (700
            // px) and back to 500 (900 px) each score, for +2.
            Do("pointer 700 500 0.05", "pointer 1400 500 0.05", "pointer 500 500 0.05");
            Assert.Equal(before + 2, Score);
        });
        // ferris wheel: always the middle tier, whatever the score
        Assert.Equal(1, RunGame(MiniGameType.FerrisWheel, "FerrisGame", 1f, () => { }));
        Assert.Null(Active("MiniGamePanel"));
        NoExceptions();
    }

    [Fact]
    public void CafeAndBathhouseCanBePassedAndPlayedPerfectly()
    {
        StartAndSkipOpening();
        The<SnailController>().transform.position = Player.position - 1000f * Vector3.right; // the four games outlast its approach
        // clicks up to `balls` of the balls that appear
        int Cafe(int balls) => RunGame(MiniGameType.InternetCafe, "CafeGame", 5f, () =>
        {
            // Stops at 300 frames, when the board closes, or once the score reaches the target.
            // Cafe(4) must give tier 1, and Cafe(99) plays every ball for tier 2.
            for (int f = 0; f < 300 && Active("CafeGame") != null && Score < balls; f++) Do(Active("Ball") != null ? "click Ball" : "wait 0.0167");
        });
        // presses whenever the slider is on an open zone, up to `hits` times
        int Bath(int hits) => RunGame(MiniGameType.Bathhouse, "BathGame", 6f, () =>
        {
            for (int f = 0; f < 360 && Active("BathGame") != null && Score < hits; f++)
            {
                float v = Games.bathProgressBar.value;
                // A zone counts as open while its alpha is below 1. A press is made only within
                // 0.05 of an open zone's mapped slider value.
                bool onZone = Games.bathTargetZones.Any(z => z.color.a < 1f && Mathf.Abs(z.rectTransform.anchoredPosition.x / 600f + 0.5f - v) < 0.05f);
                Do(onZone ? "pointer 960 100" : "wait 0.0167");
            }
        });
        Assert.Equal((1, 2), (Cafe(4), Cafe(99)));
        Assert.Equal((1, 2), (Bath(5), Bath(99)));
        NoExceptions();
    }

    // ---------- 20 building see-through ----------
    [Fact]
    public void BuildingFadesWhilePlayerIsInside()
    {
        StartAndSkipOpening();
        StoreBuilding store = Visit<StoreBuilding>(1);
        SpriteRenderer wall = store.GetComponent<SpriteRenderer>();
        SpriteRenderer shade = store.transform.Find("SimpleShadow").GetComponent<SpriteRenderer>();
        // Inside the store, the wall alpha is 0.7, the shadow 0.28 (its normal 0.4 times 0.7) and
        // the player's display 0.5. All three return to normal after walking out to z 55.
        Assert.Equal(0.7f, wall.color.a, 3);
        Assert.Equal(0.28f, shade.color.a, 3);
        Assert.Equal(0.5f, Display.material.color.a, 3);
        Walk(0, 55);
        Assert.Equal(1f, wall.color.a, 3);
        Assert.Equal(0.4f, shade.color.a, 3);
        Assert.Equal(1f, Display.material.color.a, 3);
        NoExceptions();
    }

    [Fact]
    public void OverlappingBuildingsLetGoOnlyAtTheLastExit()
    {
        StartAndSkipOpening();
        StoreBuilding a = Visit<StoreBuilding>(1);
        StoreBuilding b = Near<StoreBuilding>(new Vector3(20, 0, 64));
        // Moves the second store's chunk to x 3 so the two buildings overlap. At x 1.5 the player
        // stands in both.
        b.transform.parent.position = new Vector3(3f, 0f, 64f);
        Walk(1.5f, 63);
        SpriteRenderer wa = a.GetComponent<SpriteRenderer>(), wb = b.GetComponent<SpriteRenderer>();
        Assert.Equal(0.7f, wb.color.a, 3);
        // At x -2 only the first store still holds the player: the second returns to full alpha
        // while the display stays at 0.5 until the last exit at x -10.
        Walk(-2f, 63);
        Assert.Equal(1f, wb.color.a, 3);
        Assert.Equal(0.7f, wa.color.a, 3);
        Assert.Equal(0.5f, Display.material.color.a, 3);
        Walk(-10f, 63);
        Assert.Equal(1f, wa.color.a, 3);
        Assert.Equal(1f, Display.material.color.a, 3);
        NoExceptions();
    }

    [Fact]
    public void VanishedNpcIsReleasedAndBossFightClearsFades()
    {
        StartAndSkipOpening();
        StoreBuilding store = Visit<StoreBuilding>(1);
        SpriteRenderer wall = store.GetComponent<SpriteRenderer>();
        Do("key F1", "click DebugNPC0", "key F1");
        NormalNPC npc = Near<NormalNPC>(Player.position + 10 * Vector3.right);
        // Each debug-spawned NPC is moved to (-2, 0.5, 65), inside the store. Its sprite and its
        // Spine skeleton both fade to 0.5.
        npc.transform.position = new Vector3(-2f, 0.5f, 65f);
        Do("wait 0.1");
        SpriteRenderer body = npc.transform.Find("Body").GetComponent<SpriteRenderer>();
        Spine.Unity.SkeletonAnimation spine = npc.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
        Assert.Equal(0.5f, body.color.a, 3);
        Assert.Equal(0.5f, spine.skeleton.A, 3);
        // Deactivating the NPC restores both alphas to 1. Destroying the second NPC inside the
        // store must not raise an exception.
        npc.gameObject.SetActive(false);
        Do("wait 0.1");
        Assert.Equal(1f, body.color.a, 3);
        Assert.Equal(1f, spine.skeleton.A, 3);
        Do("key F1", "click DebugNPC1", "key F1");
        NormalNPC other = Near<NormalNPC>(Player.position + 10 * Vector3.right);
        other.transform.position = new Vector3(-2f, 0.5f, 65f);
        Do("wait 0.1");
        Object.Destroy(other.gameObject); // destroyed inside: let go without touching it
        Do("wait 0.1");
        NoExceptions();

        Walk(0f, 55f);
        Assert.Equal(1f, wall.color.a, 3);
        Walk(2.9f, 63f);
        // The snail next to the player starts the boss fight. The wall fades to 0.15 while the
        // player's display stays fully opaque, including 1.2 s later.
        The<SnailController>().transform.position = new Vector3(5.8f, 0.5f, 63f);
        Do("wait 0.1");
        Assert.True(BuildingFader.isBossFightActive);
        Assert.Equal(0.15f, wall.color.a, 3);
        Assert.Equal(1f, Display.material.color.a, 3);
        Do("wait 1.2"); // dashed through the next building
        Assert.Equal(1f, Display.material.color.a, 3);
        NoExceptions();
    }
}
