/*
 * Registers builders for the MainMenu and GameScene scenes with Host and attaches
 * Commands.OnSceneLoaded to scene loading. Each builder loads GameAssets, creates its roots
 * inactive through Root, adds components and fills their fields, then activates all roots at the
 * end, so Unity runs Awake and OnEnable only after the wiring is complete. GameScene first builds
 * the World, whose player, snail and virtual camera the UI builders read, then builds the canvas
 * controllers and hands them to UIManager, and activates the world's roots before its own.
 * Controllers made by PanelsUi are looked up afterwards through Find rather than returned.
 */
using System.Collections.Generic;
using Spine.Unity;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The two scenes as their scene files hold them: each root is built inactive, its components added
// and their Inspector fields set, then all roots are activated.
static class Scenes
{
    /// <summary>
    /// Shared tints: Red and Pale for the HUD health fill and its buffer, Purple for sanity, Gold
    /// for experience; Red and Purple also tint the vitals overlays.
    /// </summary>
    static readonly Color Red = new Color(0.85f, 0.15f, 0.15f), Pale = new Color(1f, 0.85f, 0.85f),
        Purple = new Color(0.55f, 0.3f, 0.85f), Gold = new Color(1f, 0.8f, 0f);

    public static void Register()
    {
        GameAssets.Load();
        // Removing before adding leaves exactly one subscription however often Register runs.
        SceneManager.sceneLoaded -= Commands.OnSceneLoaded;
        SceneManager.sceneLoaded += Commands.OnSceneLoaded;
        Host.RegisterScene("MainMenu", MainMenu);
        Host.RegisterScene("GameScene", GameScene);
    }

    static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        // Inactive from the start, so components added to this root or its children get no Awake
        // until ActivateAll enables it.
        go.SetActive(false);
        return go;
    }

    static GameObject Events()
    {
        GameObject go = Root("EventSystem");
        go.AddComponent<UnityEngine.EventSystems.EventSystem>();
        return go;
    }

    /// <summary>
    /// Roots are enabled in list order.
    /// </summary>
    static void ActivateAll(IEnumerable<GameObject> roots) { foreach (GameObject r in roots) r.SetActive(true); }

    // The persistent music/sound manager; in a scene loaded after another one, this copy destroys itself.
    static GameObject Audio()
    {
        GameObject go = Root("AudioManager");
        AudioManager am = go.AddComponent<AudioManager>();
        // Two separate sources, one for music and one for effects, neither of which plays by
        // itself when enabled.
        am.bgmSource = go.AddComponent<AudioSource>();
        am.bgmSource.playOnAwake = false;
        am.sfxSource = go.AddComponent<AudioSource>();
        am.sfxSource.playOnAwake = false;
        am.sfxBuyItem = Art.Clip("sfx_buy", 0.5f);
        am.sfxUIClick = Art.Clip("sfx_click", 0.1f);
        am.relaxedBGMPlaylist = new[] { Art.Clip("bgm_relaxed_1", 90f), Art.Clip("bgm_relaxed_2", 100f), Art.Clip("bgm_relaxed_3", 110f) };
        am.tenseBGM = Art.Clip("bgm_tense", 60f);
        am.combatBGM = Art.Clip("bgm_combat", 60f);
        am.bossBGM = Art.Clip("bgm_boss", 120f);
        return go;
    }

    static GameObject MenuCamera()
    {
        GameObject go = Root("Main Camera");
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        go.transform.position = new Vector3(0, 10, -10);
        return go;
    }

    // ---------------- MainMenu ----------------
    static void MainMenu()
    {
        GameAssets.Load();
        List<GameObject> roots = new List<GameObject> { MenuCamera(), Events(), Audio() };
        GameObject canvas = Ui.Canvas("MenuCanvas");
        roots.Add(canvas);
        Transform c = canvas.transform;

        MainMenuController menu = canvas.AddComponent<MainMenuController>();
        menu.mainMenuBGM = Art.Clip("bgm_main_menu", 120f);
        GameObject main = menu.mainMenuPanel = Ui.Panel("MainMenuPanel", c, true);
        Transform m = main.transform;
        // The start, settings and quit buttons go to the controller as fields, while Continue and
        // Restart are wired here straight to its click handlers.
        menu.startButton = Ui.Button("StartButton", m, "开始游戏", new Vector2(960, 660));
        Ui.Button("ContinueButton", m, "继续游戏", new Vector2(960, 570)).onClick.AddListener(menu.OnStartGameClicked);
        Ui.Button("RestartButton", m, "重新开始", new Vector2(960, 480)).onClick.AddListener(menu.OnRestartGameClicked);
        menu.settingsButton = Ui.Button("SettingsButton", m, "设置", new Vector2(960, 390));
        menu.quitButton = Ui.Button("QuitButton", m, "退出游戏", new Vector2(960, 300));

        GameObject settings = menu.settingsPanel = Ui.Panel("SettingsPanel", c, false);
        Transform s = settings.transform;
        // The settings controller sits on the settings panel itself; both sliders start at 0.5.
        SettingsMenuController sm = settings.AddComponent<SettingsMenuController>();
        Ui.Text("SettingsTitle", s, "设置", new Vector2(960, 800));
        Ui.Text("MusicLabel", s, "音乐音量", new Vector2(700, 620));
        sm.musicSlider = Ui.Slider("MusicSlider", s, new Vector2(1060, 620), 0.5f);
        Ui.Text("SFXLabel", s, "音效音量", new Vector2(700, 520));
        sm.sfxSlider = Ui.Slider("SFXSlider", s, new Vector2(1060, 520), 0.5f);
        sm.backButton = Ui.Button("SettingsCloseButton", s, "返回", new Vector2(960, 360));

        ActivateAll(roots);
    }

    // ---------------- GameScene ----------------
    static void GameScene()
    {
        GameAssets.Load();
        // The World is built first because the HUD, vitals, joystick and tutorial code below read
        // its player, snail and virtual camera.
        World world = World.Build();
        List<GameObject> roots = new List<GameObject> { Events(), Audio() };

        GameObject canvas = Ui.Canvas("GameCanvas");
        roots.Add(canvas);
        Transform c = canvas.transform;
        PlayerStats stats = world.player.GetComponent<PlayerStats>();

        GameObject mgr = Ui.Rect("UIManager", c, new Vector2(960, 540), new Vector2(1920, 1080)).gameObject;
        // UIManager sits on a full-screen 1920 by 1080 rect; each builder below returns the
        // controller that is assigned to it.
        UIManager ui = mgr.AddComponent<UIManager>();
        ui.hudController = Hud(c, world);
        ui.pauseMenuController = Pause(c);
        ui.gameOverController = GameOver(c);
        ui.monologueController = Monologue(c);
        ui.debugPanelController = DebugPanel(c);
        // Vitals and MobileControls wire themselves to the player and are not handed to UIManager.
        Vitals(c, stats);
        MobileControls(c, world);

        GameObject tut = Root("TutorialManager");
        roots.Add(tut);
        TutorialManager tm = tut.AddComponent<TutorialManager>();
        // The tutorial gets a camera follow script only when the world has a virtual camera.
        if (world.virtualCamera != null) tm.cameraFollowScript = world.virtualCamera.GetComponent<CinemachineCamera>();

        // PanelsUi may build under the canvas or append more roots; the four controllers it
        // creates are recovered by type.
        PanelsUi.Build(c, world, roots);
        ui.dialogueController = Find<DialogueController>(canvas, roots);
        ui.facilityController = Find<FacilityController>(canvas, roots);
        ui.merchantController = Find<MerchantController>(canvas, roots);
        ui.miniGameController = Find<MiniGameController>(canvas, roots);

        // World roots are activated before the scene's own roots.
        ActivateAll(world.roots);
        ActivateAll(roots);
    }

    // A controller PanelsUi built, under the canvas or in one of its extra roots.
    static T Find<T>(GameObject canvas, List<GameObject> roots) where T : Component
    {
        // Passing true includes inactive objects, so controllers on panels built hidden are still
        // found.
        T hit = canvas.GetComponentInChildren<T>(true);
        // The loop keeps scanning but assigns only while nothing has been found, so the canvas
        // wins first, then the earliest root in list order; if nothing holds T, the result is
        // null.
        foreach (GameObject r in roots) if (hit == null) hit = r.GetComponentInChildren<T>(true);
        return hit;
    }

    static HUDController Hud(Transform c, World world)
    {
        GameObject go = Ui.Rect("HUD", c, new Vector2(960, 540), new Vector2(1920, 1080)).gameObject;
        HUDController hud = go.AddComponent<HUDController>();
        GameObject panel = hud.hudPanel = Ui.Rect("HUDPanel", go.transform, new Vector2(960, 540), new Vector2(1920, 1080)).gameObject;
        Transform p = panel.transform;
        hud.player = world.player.transform;
        // The snail is optional; without one, the HUD's snail field stays unset.
        if (world.snail != null) hud.snail = world.snail.transform;

        hud.playerPortraitImage = Ui.Image("PlayerPortrait", p, new Vector2(80, 1000), new Vector2(120, 120), Art.Sprite("portrait", 120, 120));
        SkeletonGraphic spine = hud.playerSpinePortrait = Make<SkeletonGraphic>("PlayerSpinePortrait", p, new Vector2(80, 1000), new Vector2(120, 120));
        // The Spine portrait takes the same spot as the image portrait and starts hidden.
        spine.gameObject.SetActive(false);
        hud.moneyText = Ui.Text("MoneyText", p, "", new Vector2(420, 1040));
        hud.moneyDeltaText = Ui.Text("MoneyDeltaText", p, "", new Vector2(420, 1000));
        hud.moneyDeltaText.gameObject.SetActive(false);

        // Back, buffer and fill share one center; because they are created in that order, the red
        // fill draws over the pale buffer, which draws over the black back.
        Ui.Image("HealthBarBack", p, new Vector2(380, 990), new Vector2(360, 28)).color = Color.black;
        hud.healthBufferFill = Ui.Bar("HealthBuffer", p, new Vector2(380, 990), Pale);
        hud.healthFill = Ui.Bar("HealthFill", p, new Vector2(380, 990), Red);
        hud.sanityFill = Ui.Bar("SanityFill", p, new Vector2(380, 950), Purple);
        hud.expFill = Ui.Bar("ExpFill", p, new Vector2(380, 915), Gold);
        hud.lowHealthWarningText = Warning("LowHealthWarning", p, "生命值过低！", new Vector2(380, 870));
        hud.lowSanityWarningText = Warning("LowSanityWarning", p, "精神值过低！", new Vector2(380, 830));
        hud.blinkSpeed = 6f;

        hud.warningDistanceText = Ui.Text("SnailDistanceText", p, "", new Vector2(960, 1040));
        hud.warningArrow = Ui.Image("SnailArrow", p, new Vector2(960, 980), new Vector2(60, 40), Art.Sprite("arrow", 60, 40)).rectTransform;

        hud.floatingTextContainer = Ui.Rect("FloatingTextContainer", p, new Vector2(960, 540), new Vector2(1920, 1080));
        // The floating-text template is parented under Host.PrefabRoot rather than the HUD, so it
        // serves as a prefab; turning off raycastTarget stops its clones from catching pointer
        // clicks.
        TextMeshProUGUI floating = Ui.Text("FloatingText", Host.PrefabRoot, "", Vector2.zero);
        floating.raycastTarget = false;
        hud.expFloatingPrefab = floating.gameObject;

        GameObject prompt = hud.interactPromptObj = Ui.Image("InteractPrompt", p, new Vector2(960, 300), new Vector2(300, 60)).gameObject;
        // The prompt carries a CanvasGroup and its label as a child, and starts hidden.
        prompt.AddComponent<CanvasGroup>();
        Ui.Text("InteractPromptText", prompt.transform, "按 E 交互", new Vector2(960, 300));
        prompt.SetActive(false);

        hud.pauseButton = Ui.Button("PauseButton", p, "暂停", new Vector2(1840, 1030)).gameObject;
        return hud;
    }

    static TextMeshProUGUI Warning(string name, Transform p, string text, Vector2 pos)
    {
        TextMeshProUGUI t = Ui.Text(name, p, text, pos);
        t.color = Color.red;
        t.gameObject.SetActive(false);
        return t;
    }

    static T Make<T>(string name, Transform parent, Vector2 pos, Vector2 size) where T : Component =>
        Ui.Rect(name, parent, pos, size).gameObject.AddComponent<T>();

    static PauseMenuController Pause(Transform c)
    {
        // The pause, monologue and debug controllers sit on full-screen rects made by Make, with
        // their panels as children.
        PauseMenuController pm = Make<PauseMenuController>("PauseMenu", c, new Vector2(960, 540), new Vector2(1920, 1080));
        GameObject panel = pm.pauseMenuPanel = Ui.Panel("PausePanel", pm.transform, false);
        Transform p = panel.transform;
        Ui.Text("PauseTitle", p, "游戏暂停", new Vector2(960, 820));
        pm.resumeButton = Ui.Button("ResumeButton", p, "继续游戏", new Vector2(960, 660));
        pm.returnMenuButton = Ui.Button("MenuButton", p, "保存并返回主菜单", new Vector2(960, 570));
        Ui.Text("PauseMusicLabel", p, "音乐音量", new Vector2(700, 440));
        pm.musicSlider = Ui.Slider("PauseMusicSlider", p, new Vector2(1060, 440), 0.5f);
        Ui.Text("PauseSFXLabel", p, "音效音量", new Vector2(700, 360));
        pm.sfxSlider = Ui.Slider("PauseSFXSlider", p, new Vector2(1060, 360), 0.5f);
        return pm;
    }

    static GameOverController GameOver(Transform c)
    {
        GameObject go = Ui.Rect("GameOver", c, new Vector2(960, 540), new Vector2(1920, 1080)).gameObject;
        GameOverController go2 = go.AddComponent<GameOverController>();
        // The CanvasGroup covering both result panels is handed to the controller.
        go2.canvasGroup = go.AddComponent<CanvasGroup>();
        GameObject win = go2.victoryPanel = Ui.Panel("VictoryPanel", go.transform, false);
        Ui.Text("VictoryTitle", win.transform, "胜利！", new Vector2(960, 800));
        go2.victoryMainText = Ui.Text("VictoryText", win.transform, "", new Vector2(960, 600));
        go2.victoryReturnButton = Ui.Button("VictoryReturnButton", win.transform, "返回主菜单", new Vector2(960, 360));
        GameObject lose = go2.defeatPanel = Ui.Panel("DefeatPanel", go.transform, false);
        Ui.Text("DefeatTitle", lose.transform, "你失败了", new Vector2(960, 800));
        go2.defeatReasonText = Ui.Text("DefeatReasonText", lose.transform, "", new Vector2(960, 600));
        go2.defeatReturnButton = Ui.Button("DefeatReturnButton", lose.transform, "返回主菜单", new Vector2(960, 360));
        go.SetActive(false); // ShowResult activates it
        return go2;
    }

    static MonologueController Monologue(Transform c)
    {
        MonologueController mc = Make<MonologueController>("Monologue", c, new Vector2(960, 540), new Vector2(1920, 1080));
        GameObject panel = mc.monologuePanel = Ui.Panel("MonologuePanel", mc.transform, false);
        // The monologue panel's background is turned black.
        panel.GetComponent<Image>().color = Color.black;
        mc.monologueText = Ui.Text("MonologueText", panel.transform, "", new Vector2(960, 540));
        mc.continueButton = Ui.Button("MonologueNextButton", panel.transform, "继续", new Vector2(1700, 120));
        return mc;
    }

    static DebugPanelController DebugPanel(Transform c)
    {
        DebugPanelController dp = Make<DebugPanelController>("DebugPanel", c, new Vector2(960, 540), new Vector2(1920, 1080));
        // The debug panel reads the shared GameAssets lists, and the button loops below iterate
        // over these arrays.
        dp.baseNpcPrefab = GameAssets.NpcPrefab;
        dp.npcDataList = GameAssets.NpcEvents.ToArray();
        dp.enemyPrefabs = GameAssets.EnemyGroups;
        dp.allItems = GameAssets.Items.ToArray();
        GameObject panel = dp.panelUI = Ui.Image("DebugPanelUI", dp.transform, new Vector2(1650, 560), new Vector2(520, 900)).gameObject;
        Transform p = panel.transform;
        int row = 0;
        // Btn lays buttons out in two columns using a running count: even counts at x 1530, odd
        // counts at 1780, with y dropping 80 for each pair, so counts 0, 1 and 2 land at
        // (1530,960), (1780,960) and (1530,880).
        void Btn(string name, string label, UnityEngine.Events.UnityAction action)
        {
            Ui.Button(name, p, label, new Vector2(row % 2 == 0 ? 1530 : 1780, 960 - (row / 2) * 80)).onClick.AddListener(action);
            row++;
        }
        Btn("DebugHealthButton", "生命 +10", dp.Add10Health);
        Btn("DebugSanityButton", "精神 +10", dp.Add10Sanity);
        Btn("DebugAttackButton", "攻击 +10", dp.Add10Attack);
        Btn("DebugSpeedButton", "移速 +10", dp.Add10Speed);
        Btn("DebugLevelButton", "升一级", dp.ForceLevelUp);
        Btn("DebugItemsButton", "全部物品", dp.AddAllItems);
        // k copies i on each pass, because a lambda capturing the shared for-loop variable would
        // see its final value, the array length, when clicked.
        for (int i = 0; i < dp.npcDataList.Length; i++) { int k = i; Btn("DebugNPC" + i, "生成 " + dp.npcDataList[i].npcName, () => dp.SpawnNPC(k)); }
        string[] groups = { "单人", "双人", "三人" };
        // The first three enemy groups are labelled by size, and any further group by its index.
        for (int i = 0; i < dp.enemyPrefabs.Length; i++) { int k = i; Btn("DebugEnemy" + i, "敌人 " + (i < 3 ? groups[i] : i.ToString()), () => dp.SpawnEnemy(k)); }
        return dp;
    }

    // Two full-screen frames (red for health, purple for sanity) with their heartbeat/whisper sounds.
    static void Vitals(Transform c, PlayerStats stats)
    {
        VitalsWarningController vw = Make<VitalsWarningController>("VitalsWarning", c, new Vector2(960, 540), new Vector2(1920, 1080));
        vw.playerStats = stats;
        // The heartbeat goes with the red health overlay, the whisper with the purple sanity
        // overlay.
        vw.healthWarning = Overlay("HealthOverlay", vw.transform, Red, Art.Clip("sfx_heartbeat", 1f));
        vw.sanityWarning = Overlay("SanityOverlay", vw.transform, Purple, Art.Clip("sfx_whisper", 2f));
    }

    static ScreenDamage Overlay(string name, Transform parent, Color color, AudioClip clip)
    {
        Image frame = Ui.Image(name, parent, new Vector2(960, 540), new Vector2(1920, 1080), Art.Sprite("frame_" + name, 192, 108));
        // The frame starts fully transparent in its tint colour and ignores raycasts, so it never
        // blocks input beneath it.
        frame.color = new Color(color.r, color.g, color.b, 0f);
        frame.raycastTarget = false;
        ScreenDamage sd = frame.gameObject.AddComponent<ScreenDamage>();
        sd.bloodyFrame = frame;
        // The pulse sound loops but does not start on enable.
        sd.pulseSound = frame.gameObject.AddComponent<AudioSource>();
        sd.pulseSound.clip = clip;
        sd.pulseSound.loop = true;
        sd.pulseSound.playOnAwake = false;
        return sd;
    }

    // The on-screen joystick driving the player (its touch area bottom left, the stick at 220,220), and
    // the mobile interact/backpack buttons. GAME_JOYSTICK picks the stick: Fixed (default), Floating or Dynamic.
    static void MobileControls(Transform c, World world)
    {
        RectTransform area = Ui.Rect("Joystick", c, new Vector2(240, 240), new Vector2(480, 480));
        Image bg = Ui.Image("JoystickBackground", area, new Vector2(220, 220), new Vector2(240, 240), Art.Sprite("joystick_bg", 240, 240));
        Image handle = Ui.Image("JoystickHandle", bg.transform, new Vector2(220, 220), new Vector2(100, 100), Art.Sprite("joystick_handle", 100, 100));
        handle.raycastTarget = false;
        string kind = System.Environment.GetEnvironmentVariable("GAME_JOYSTICK");
        // Any value other than Floating or Dynamic, including unset, gives a FixedJoystick.
        Joystick joy = kind == "Floating" ? area.gameObject.AddComponent<FloatingJoystick>()
            : kind == "Dynamic" ? area.gameObject.AddComponent<DynamicJoystick>() : (Joystick)area.gameObject.AddComponent<FixedJoystick>();
        // Ui.Set fills the joystick's background and handle by member name with the rects built
        // above.
        Ui.Set(joy, "background", bg.rectTransform);
        Ui.Set(joy, "handle", handle.rectTransform);
        // The player's controller is given this joystick as its input.
        world.player.GetComponent<PlayerControllerWASD>().joystick = joy;

        MobileButton<MobileInteractButton>("InteractButton", c, "交互", new Vector2(1760, 200), 160);
        MobileButton<MobileInventoryButton>("BackpackButton", c, "背包", new Vector2(1580, 120), 120);
    }

    static void MobileButton<T>(string name, Transform c, string label, Vector2 pos, int size) where T : Component
    {
        Image img = Ui.Image(name, c, pos, new Vector2(size, size), Art.Sprite("btn_" + name, size, size));
        // The button's art is named btn_ plus the button name, and T goes on the image object.
        img.gameObject.AddComponent<T>();
        // The label sits at the same position and ignores raycasts, so taps land on the image.
        Ui.Text("Text", img.transform, label, pos).raycastTarget = false;
    }
}
