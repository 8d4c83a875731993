/*
 * Plays the game through its menus with xUnit facts, driving clicks, keys, sliders, drags and
 * waits through Do and reading UI objects back by name. The facts cover the main and pause menus,
 * volume settings that outlast a relaunch, which music plays as the snail's distance and combat
 * change, and saving on the return to the menu with Continue restoring each field. They also check
 * the defeat and victory panels. The save lives in one JSON file under the persistent data path.
 * Relaunch and SaveManager.ResetAllStatics let a fact check what survives a restart. Stores and
 * Chunks flatten shops and active map pieces into sorted strings so before and after states
 * compare in one assert.
 */
using System.IO;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : Play
{
    /// <summary>
    /// The save path; facts test only whether this file exists, to see if a return to the menu
    /// wrote it or a restart or defeat removed it.
    /// </summary>
    static string SaveFile => Path.Combine(Application.persistentDataPath, "billionaire_snail_save.json");
    static string Scene => SceneManager.GetActiveScene().name;
    static AudioManager Audio => AudioManager.Instance;
    /// <summary>
    /// Name of the clip the music source is playing, or null when it is silent, so asserts compare
    /// tracks by clip name.
    /// </summary>
    static string Music => Audio.bgmSource.isPlaying ? Audio.bgmSource.clip.name : null;
    static Transform Snail => The<SnailController>().transform;
    static Transform Player => Stats.transform;

    /// <summary>
    /// Pauses, goes back to the main menu and waits 0.1 s for the scene switch; in these facts that
    /// return writes the save file.
    /// </summary>
    void SaveToMenu() => Do("click PauseButton", "click MenuButton", "wait 0.1");
    // The program is closed and started again on the same save folder.
    static void Relaunch() { Host.Reset(); Scenes.Register(); SceneManager.LoadScene("MainMenu"); Host.Frame(); Host.Frame(); }

    // 1
    [Fact]
    public void MainMenuSettingsQuitAndStart()
    {
        // The main menu and settings panels swap, so exactly one is active; both directions are
        // checked.
        Assert.NotNull(Active("MainMenuPanel"));
        Assert.Null(Active("SettingsPanel"));
        Do("click SettingsButton");
        Assert.NotNull(Active("SettingsPanel"));
        Assert.Null(Active("MainMenuPanel"));
        Do("click SettingsCloseButton");
        Assert.NotNull(Active("MainMenuPanel"));
        Assert.Null(Active("SettingsPanel"));
        // Quit is seen only through Application.quitRequested; the menu stays up, so Start can
        // still be clicked afterwards.
        Do("click QuitButton");
        Assert.True(Application.quitRequested);
        Do("click StartButton", "wait 0.5");
        Assert.Equal("GameScene", Scene);
        // Start lands on the first line of the opening monologue.
        Assert.Equal("嘶……头好痛....这里哪？我不是躺在床上刷手机吗？", Text("MonologueText"));
        NoExceptions();
    }

    [Fact]
    public void ContinueLoadsOnlyAnExistingSaveAndRestartDeletesIt()
    {
        // No save yet: continue starts a new game with the opening.
        Do("click ContinueButton", "wait 0.5");
        Assert.NotNull(Active("MonologuePanel"));
        // Time is frozen at 0 while the opening is on screen.
        Assert.Equal(0f, Time.timeScale);
        // Relaunch so the second half begins from a fresh main menu with no save.
        Relaunch();

        StartAndSkipOpening();
        // Money starts at 10,000,000,000, so after -1234 the loaded value must be 9,999,998,766.
        Stats.ModifyMoney(-1234);
        SaveToMenu();
        Assert.Equal("MainMenu", Scene);
        Assert.True(File.Exists(SaveFile));

        // A loaded game skips the opening: no monologue, time running, inventory unlocked, pause
        // button shown and the pending-load flag cleared once applied.
        Do("click ContinueButton", "wait 0.3");
        Assert.Equal(10_000_000_000L - 1234, Stats.money);
        Assert.Null(Active("MonologuePanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(TutorialManager.IsInventoryLocked);
        Assert.NotNull(Active("PauseButton"));
        Assert.False(SaveManager.NeedLoadSave);

        SaveToMenu();
        // Restart deletes the save and starts afresh, with the full 10,000,000,000 and the opening
        // shown again.
        Do("click RestartButton", "wait 0.5");
        Assert.False(File.Exists(SaveFile));
        Assert.Equal(10_000_000_000L, Stats.money);
        Assert.NotNull(Active("MonologuePanel"));
        NoExceptions();
    }

    [Fact]
    public void NewGameAfterTheMenuStartsEveryQuestAfresh()
    {
        StartAndSkipOpening();
        // A quest chain is advanced and made active, then left through the menu; a new game must
        // reset its stage to 0 and the active chain to empty.
        NPCProgressionManager.AdvanceNPCStage("XiongEr"); NPCProgressionManager.activeNPCChainID = "XiongEr";
        SaveToMenu();
        StartAndSkipOpening();
        Assert.Equal(0, NPCProgressionManager.GetNPCStage("XiongEr"));
        Assert.Equal("", NPCProgressionManager.activeNPCChainID);
        NoExceptions();
    }

    // 2
    [Fact]
    public void VolumeSlidersSetAudioAndSettingsPersist()
    {
        // Settings sliders write straight to the AudioManager; music volume also reaches the bgm
        // source, compared to 3 decimal places.
        Do("click SettingsButton", "slider MusicSlider 0.2", "slider SFXSlider 0.3");
        Assert.Equal(0.2f, Audio.musicVolume);
        Assert.Equal(0.2f, Audio.bgmSource.volume, 3);
        Assert.Equal(0.3f, Audio.sfxVolume);

        // After a relaunch the volumes are read back into the AudioManager and shown again on the
        // settings sliders.
        Relaunch();
        Assert.Equal(0.2f, Audio.musicVolume);
        Assert.Equal(0.3f, Audio.sfxVolume);
        Assert.Equal(0.2f, Audio.bgmSource.volume, 3);
        Do("click SettingsButton");
        Assert.Equal(0.2f, Active("MusicSlider").GetComponent<Slider>().value);
        Assert.Equal(0.3f, Active("SFXSlider").GetComponent<Slider>().value);
        Do("click SettingsCloseButton");

        // The pause menu's sliders show the same stored value and drive the same AudioManager
        // fields.
        StartAndSkipOpening();
        Do("click PauseButton");
        Assert.Equal(0.2f, Active("PauseMusicSlider").GetComponent<Slider>().value);
        Do("slider PauseMusicSlider 0.7", "slider PauseSFXSlider 0.9");
        Assert.Equal(0.7f, Audio.musicVolume);
        Assert.Equal(0.7f, Audio.bgmSource.volume, 3);
        Assert.Equal(0.9f, Audio.sfxVolume);
        NoExceptions();
    }

    // 3
    [Fact]
    public void MusicFollowsTheGameAndButtonsClick()
    {
        // The first AudioManager is kept so later asserts can prove it survives scene loads as the
        // same, single instance.
        AudioManager first = Audio;
        Assert.Equal("bgm_main_menu", Music);
        StartAndSkipOpening();
        Assert.Same(first, Audio);
        Assert.Single(Object.FindObjectsByType<AudioManager>(FindObjectsSortMode.None));
        Assert.Equal("bgm_tense", Music); // the snail starts 100 units away
        // 300 units away gives relaxed music and 50 units tense music; each new relaxed stretch
        // takes the next relaxed track, 1, then 2, then 3.
        Snail.position = Player.position + new Vector3(-300f, 0f, 0f);
        Do("wait 0.1");
        Assert.Equal("bgm_relaxed_1", Music);
        Snail.position = Player.position + new Vector3(-50f, 0f, 0f);
        Do("wait 0.1");
        Assert.Equal("bgm_tense", Music);
        Snail.position = Player.position + new Vector3(-300f, 0f, 0f);
        Do("wait 0.1");
        Assert.Equal("bgm_relaxed_2", Music);

        // The last one-shot is the click of the Resume button, played at the new SFX volume of
        // 0.4.
        Do("click PauseButton", "slider PauseSFXSlider 0.4", "click ResumeButton");
        Assert.Equal("sfx_click", Audio.sfxSource.lastOneShot.name);
        Assert.Equal(0.4f, Audio.sfxSource.lastOneShotVolume, 3);

        // F1 opens and closes the debug panel around spawning a robber, then the player walks
        // right into it; combat music is polled for up to 5 s to start and up to 15 s to end.
        Do("key F1", "click DebugEnemy0", "key F1", "key D 1");
        for (int i = 0; i < 50 && Music != "bgm_combat"; i++) Do("wait 0.1");
        Assert.Equal("bgm_combat", Music);
        for (int i = 0; i < 150 && Music == "bgm_combat"; i++) Do("wait 0.1");
        Assert.Equal(20, Stats.currentExp); // the robber is beaten
        Assert.Equal("bgm_relaxed_3", Music);

        // The menu plays its own track; Continue keeps the same AudioManager and resumes with the
        // first relaxed track.
        SaveToMenu();
        Assert.Equal("bgm_main_menu", Music);
        Do("click ContinueButton", "wait 0.1");
        Assert.Same(first, Audio);
        Assert.Single(Object.FindObjectsByType<AudioManager>(FindObjectsSortMode.None));
        Assert.Equal("bgm_relaxed_1", Music);

        // The snail on top of the player brings the boss music.
        Snail.position = Player.position;
        Do("wait 0.1");
        Assert.Equal("bgm_boss", Music);
        NoExceptions();
    }

    [Fact]
    public void GreyedOutButtonStaysSilent()
    {
        StartAndSkipOpening();
        // A debug NPC is spawned, reached and spoken to with E; the dialogue is clicked through,
        // using whichever next button is up, for at most 10 steps until Accept appears.
        Do("key F1", "click DebugNPC2", "key F1", "key D 1.7", "key E");
        for (int i = 0; i < 10 && Active("AcceptButton") == null; i++)
            Do(Active("DialogueNextButton") != null ? "click DialogueNextButton" : "click DialoguePlayerNextButton");
        // Clicking the greyed-out Accept plays no one-shot and leaves the button in place, while
        // Refuse plays exactly one click sound.
        int clicks = Audio.sfxSource.oneShotCount;
        Do("click AcceptButton");
        Assert.Equal(clicks, Audio.sfxSource.oneShotCount);
        Assert.NotNull(Active("AcceptButton"));
        Do("click RefuseButton");
        Assert.Equal(clicks + 1, Audio.sfxSource.oneShotCount);
        Assert.Equal("sfx_click", Audio.sfxSource.lastOneShot.name);
        NoExceptions();
    }

    // 21
    [Fact]
    public void ReturnToMenuSavesAndContinueRestoresEveryField()
    {
        StartAndSkipOpening();
        Do("key S 2.9", "key E", "click ShopCloseButton"); // the store south of the start draws its stock
        // At least one store reports its stock as generated after the visit.
        Assert.Contains("True", Stores());
        // Debug buttons raise every stat and fill the bag, then each stat is moved off its default
        // so a field left at the default on load would show.
        Do("key F1", "click DebugHealthButton", "click DebugSanityButton", "click DebugAttackButton", "click DebugSpeedButton",
           "click DebugLevelButton", "click DebugItemsButton", "key F1");
        Stats.ModifyHealth(-40f); Stats.ModifySanity(-25f); Stats.AddExp(30); Stats.ModifyMoney(-777); Stats.hasBoughtFirstItem = true;
        InventoryManager inv = InventoryManager.Instance;
        // Slot gives the first bag index holding an item of the category; the drags equip a
        // weapon, skin and vehicle from those indices.
        int Slot(ItemData.ItemCategory c) => System.Array.FindIndex(inv.inventoryArray, s => s?.itemData != null && s.itemData.category == c);
        Do("key I", $"drag BagSlot{Slot(ItemData.ItemCategory.Weapon)} EquipWeaponSlot", $"drag BagSlot{Slot(ItemData.ItemCategory.Skin)} EquipSkinSlot",
           $"drag BagSlot{Slot(ItemData.ItemCategory.Vehicle)} EquipVehicleSlot", "key I", "key D 0.5");
        NPCProgressionManager.AdvanceNPCStage("XiongEr"); NPCProgressionManager.MarkNPCCompleted("KeBi"); NPCProgressionManager.activeNPCChainID = "XiongEr";
        Do("click PauseButton");
        // One child under VehicleContainer means the vehicle is being ridden.
        Assert.Equal(1, Player.Find("VehicleContainer").childCount);

        PlayerStats s0 = Stats; PlayerCombat c0 = s0.GetComponent<PlayerCombat>(); PlayerControllerWASD m0 = s0.GetComponent<PlayerControllerWASD>();
        // Anonymous objects compare by value, so one Assert.Equal checks every listed field, the
        // equipped item IDs and the bag written as "IDxamount" or "-" per slot.
        var was = new { s0.maxHealth, s0.currentHealth, s0.maxSanity, s0.money, s0.level, s0.currentExp, s0.maxExpToNextLevel,
            s0.hasBoughtFirstItem, c0.baseDamage, c0.baseAttackRate, c0.currentDamage, m0.baseMoveSpeed, m0.moveSpeed,
            w = inv.equippedWeapon.itemData.ItemID, k = inv.equippedSkin.itemData.ItemID, v = inv.equippedVehicle.itemData.ItemID,
            bag = string.Join(",", inv.inventoryArray.Select(x => x == null ? "-" : x.itemData.ItemID + "x" + x.amount)) };
        // Play time and sanity are kept out of the snapshot and compared with a 0.1 tolerance
        // after loading.
        float playTime = s0.currentPlayTime, sanity = s0.currentSanity;
        Vector3 pos = Player.position, snail = Snail.position;
        string chunks = Chunks(), stores = Stores();

        Do("click MenuButton", "wait 0.1");
        Assert.Equal("MainMenu", Scene);
        SaveManager.ResetAllStatics(); // as in a fresh run of the program
        Do("click ContinueButton", "wait 0.05");

        PlayerStats s1 = Stats; PlayerCombat c1 = s1.GetComponent<PlayerCombat>(); PlayerControllerWASD m1 = s1.GetComponent<PlayerControllerWASD>();
        inv = InventoryManager.Instance;
        var now = new { s1.maxHealth, s1.currentHealth, s1.maxSanity, s1.money, s1.level, s1.currentExp, s1.maxExpToNextLevel,
            s1.hasBoughtFirstItem, c1.baseDamage, c1.baseAttackRate, c1.currentDamage, m1.baseMoveSpeed, m1.moveSpeed,
            w = inv.equippedWeapon.itemData.ItemID, k = inv.equippedSkin.itemData.ItemID, v = inv.equippedVehicle.itemData.ItemID,
            bag = string.Join(",", inv.inventoryArray.Select(x => x == null ? "-" : x.itemData.ItemID + "x" + x.amount)) };
        Assert.Equal(was, now);
        Assert.Equal(playTime, s1.currentPlayTime, 0.1f);
        Assert.Equal(sanity, s1.currentSanity, 0.1f);
        // The player must return within 0.01 units; the snail gets a looser 0.5.
        Assert.True(Vector3.Distance(pos, Player.position) < 0.01f);
        Assert.True(Vector3.Distance(snail, Snail.position) < 0.5f);
        // Map pieces, store stock and quest progress must match what was captured before leaving.
        Assert.Equal(chunks, Chunks());
        Assert.Equal(stores, Stores());
        Assert.Equal(1, NPCProgressionManager.GetNPCStage("XiongEr"));
        Assert.True(NPCProgressionManager.IsNPCCompleted("KeBi"));
        Assert.Equal("XiongEr", NPCProgressionManager.activeNPCChainID);
        Assert.Equal(1, Player.Find("VehicleContainer").childCount); // riding the saved vehicle again
        NoExceptions();
    }

    [Fact]
    public void ContinueKeepsTheSnailsChaseSpeed()
    {
        StartAndSkipOpening();
        The<SnailController>().aliveTime = 60f; // a minute into the chase: 2 + 60 * 0.05 = 5 units a second
        // Closing returns how much the snail–player gap shrinks over one second; the player stands
        // still, so this is the snail's speed.
        float Closing() { float d = Vector3.Distance(Snail.position, Player.position); Do("wait 1"); return d - Vector3.Distance(Snail.position, Player.position); }
        float before = Closing();
        SaveToMenu();
        Do("click ContinueButton", "wait 0.05");
        // The closing speed after Continue must match within 0.2, so the chase's aliveTime has to
        // come back from the save.
        Assert.Equal(before, Closing(), 0.2f);
        NoExceptions();
    }

    [Fact]
    public void ContinueKeepsARobbersWoundsAndLeavesTheFallenOneDead()
    {
        StartAndSkipOpening();
        // The snail is put 1000 units left of the player, away from the robbers.
        Snail.position = Player.position - 1000f * Vector3.right;
        // Robbers lists active EnemyAI placed under the MapManager, nearest first; the two nearest
        // become the wounded one and the fallen one.
        EnemyAI[] Robbers() => Object.FindObjectsByType<EnemyAI>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
            .Where(e => e.GetComponentInParent<MapManager>() != null).OrderBy(e => Vector3.Distance(e.transform.position, Player.position)).ToArray();
        EnemyAI[] before = Robbers();
        EnemyAI hurt = before[0], fallen = before[1];
        hurt.TakeDamage(12f); // as a thrown item does
        fallen.TakeDamage(1000f);
        long money = Stats.money;
        float health = hurt.currentHealth;
        Vector3 at = hurt.transform.position;
        SaveToMenu(); // within the fallen one's 2 s on the ground
        Do("click ContinueButton", "wait 0.05");
        EnemyAI[] after = Robbers();
        // After loading there is one robber fewer; the wounded one is found by its position within
        // 0.5 units and keeps its lowered health, and money is unchanged.
        Assert.Equal(before.Length - 1, after.Length);
        EnemyAI again = after.Single(e => Vector3.Distance(e.transform.position, at) < 0.5f);
        Assert.Equal(health, again.currentHealth);
        Assert.True(again.currentHealth < again.currentMaxHealth);
        Assert.Equal(money, Stats.money);
        Do("key F1", "click DebugEnemy0", "key F1", "wait 0.05"); // a robber spawned afterwards opens at full health
        // The debug-spawned robber is the only EnemyAI not under the MapManager.
        EnemyAI fresh = Object.FindObjectsByType<EnemyAI>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Single(e => e.GetComponentInParent<MapManager>() == null);
        Assert.Equal(fresh.currentMaxHealth, fresh.currentHealth);
        NoExceptions();
    }

    // 22
    [Fact]
    public void PauseMenuFreezesResumesAndSavesOnReturn()
    {
        StartAndSkipOpening();
        Do("click PauseButton");
        Assert.NotNull(Active("PausePanel"));
        Assert.Equal(0f, Time.timeScale);
        Vector3 at = Player.position;
        // Holding D while paused must not move the player.
        Do("key D 0.5");
        Assert.Equal(at, Player.position);
        Do("click ResumeButton");
        Assert.Null(Active("PausePanel"));
        Assert.Equal(1f, Time.timeScale);
        // The pause button toggles: a second click closes the panel and restores time.
        Do("click PauseButton", "click PauseButton");
        Assert.Null(Active("PausePanel"));
        Assert.Equal(1f, Time.timeScale);
        // Going to the menu from pause sets timeScale back to 1 and writes the save.
        Do("click PauseButton", "click MenuButton", "wait 0.1");
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(File.Exists(SaveFile));
        NoExceptions();
    }

    [Fact]
    public void PauseIsRefusedAndNothingIsSavedOnceDead()
    {
        StartAndSkipOpening();
        Do("click PauseButton");
        Stats.Die("倒下了");
        // After death the menu button neither leaves the scene nor saves, and pause cannot reopen,
        // leaving the defeat panel up.
        Do("click MenuButton");
        Assert.Equal("GameScene", Scene);
        Assert.False(File.Exists(SaveFile));
        Do("click ResumeButton", "click PauseButton");
        Assert.Null(Active("PausePanel"));
        Assert.NotNull(Active("DefeatPanel"));
        NoExceptions();
    }

    // 23
    [Fact]
    public void DefeatPanelAnimatesInAndReturnClearsTheSave()
    {
        // A save is made and loaded first, and the boss flag and an active chain are set, so the
        // defeat return can be seen clearing them.
        StartAndSkipOpening();
        SaveToMenu();
        Do("click ContinueButton", "wait 0.1");
        Assert.True(File.Exists(SaveFile));
        BuildingFader.isBossFightActive = true;
        NPCProgressionManager.activeNPCChainID = "XiongEr";

        Stats.Die("你被歹徒击杀，抢救无效...");
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(Active("DefeatPanel"));
        Assert.Null(Active("VictoryPanel"));
        Assert.Equal("你被歹徒击杀，抢救无效...", Text("DefeatReasonText"));
        CanvasGroup fade = Active("GameOver").GetComponent<CanvasGroup>();
        Transform panel = Active("DefeatPanel").transform;
        // At 0.3 s the fade is about half in and the panel still sits below its place; by 0.7 s
        // both have settled at alpha 1 and the origin.
        Do("wait 0.3");
        Assert.InRange(fade.alpha, 0.4f, 0.6f);
        Assert.InRange(panel.localPosition.y, -20f, -5f);
        Do("wait 0.4");
        Assert.Equal(1f, fade.alpha);
        Assert.Equal(Vector3.zero, panel.localPosition);

        // Returning from defeat restores time, deletes the save and clears the boss, snail-fade
        // and chain state.
        Do("click DefeatReturnButton", "wait 0.1");
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(File.Exists(SaveFile));
        Assert.False(BuildingFader.isBossFightActive);
        Assert.False(BuildingFader.allowSnailFade);
        Assert.Equal("", NPCProgressionManager.activeNPCChainID);
        NoExceptions();
    }

    [Fact]
    public void VictoryShowsOnceAndALaterDeathDoesNotReplaceIt()
    {
        StartAndSkipOpening();
        // Victory comes first, so the later Die must not bring up the defeat panel; after 0.7 s
        // the victory fade is complete.
        Stats.TriggerVictory();
        Stats.Die("迟到的死亡");
        Do("wait 0.7");
        Assert.NotNull(Active("VictoryPanel"));
        Assert.Null(Active("DefeatPanel"));
        Assert.Equal("你击败了巨型蜗牛！百亿人生，从此无忧！", Text("VictoryText"));
        Assert.Equal(1f, Active("GameOver").GetComponent<CanvasGroup>().alpha);
        Do("click VictoryReturnButton", "wait 0.1");
        Assert.Equal("MainMenu", Scene);
        NoExceptions();
    }

    /// <summary>
    /// Joins each store's position, stock flag and stocked item IDs, sorted so the order in which
    /// stores are found does not matter.
    /// </summary>
    static string Stores() => string.Join(";", Object.FindObjectsByType<StoreBuilding>(FindObjectsSortMode.None)
        .Select(b => b.transform.position + ":" + b.hasGeneratedStock + ":" + string.Join(",", b.cachedStockData.Select(i => i.ItemID))).OrderBy(x => x));

    static string Chunks()
    {
        // Lists the map's active children by name and position, sorted, so the loaded map layout
        // can be compared with the saved one.
        Transform map = The<MapManager>().transform;
        var list = new System.Collections.Generic.List<string>();
        for (int i = 0; i < map.childCount; i++) { Transform c = map.GetChild(i); if (c.gameObject.activeSelf) list.Add(c.name + c.position); }
        list.Sort();
        return string.Join(";", list);
    }
}
