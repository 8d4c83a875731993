/*
 * Checks the opening cutscene and the in-game HUD through xUnit facts that drive input with Do and
 * read UI objects by name. The opening test follows the monologue, the camera pan to the snail and
 * back, and control being handed to the player. The HUD tests cover the money text and its deltas,
 * the health, sanity and exp bars, the snail distance and off-screen arrow, the interaction
 * prompt, low-vitals warnings and screen overlays with their pulse sound, and the F1 debug panel.
 * Most facts begin with StartAndSkipOpening, and Fill, Alpha and Pulse read an active object's
 * Image fill, Image alpha and AudioSource.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OpeningHudTests : Play
{
    static Transform Player => Stats.transform;
    static Transform Snail => The<SnailController>().transform;
    static Vector3 Cam => Camera.main.transform.position;
    static float Fill(string name) => Active(name).GetComponent<Image>().fillAmount;
    static float Alpha(string name) => Active(name).GetComponent<Image>().color.a;
    static AudioSource Pulse(string name) => Active(name).GetComponent<AudioSource>();

    // 4
    [Fact]
    public void OpeningFreezesTimeTalksAndPansToTheSnailAndBack()
    {
        Do("click StartButton", "wait 0.5");
        // offset is the camera's distance from the player, so the pan should stop at the snail
        // plus the same offset.
        Vector3 home = Cam, offset = home - Player.position, snail = Snail.position;
        Assert.Equal(0f, Time.timeScale);
        Assert.True(TutorialManager.IsInventoryLocked);
        Assert.Null(Active("PauseButton"));
        Assert.Equal("嘶……头好痛....这里哪？我不是躺在床上刷手机吗？", Text("MonologueText"));
        Do("click MonologueNextButton");
        Assert.Null(Active("MonologuePanel"));
        // Cinemachine is off during the pan; after 1 s the camera is at the snail, and 2.7 s later
        // it is home with the next line showing.
        Assert.False(The<Unity.Cinemachine.CinemachineCamera>().enabled);
        Do("wait 1");
        Assert.True(Vector3.Distance(snail + offset, Cam) < 0.01f);
        Do("wait 2.7");
        Assert.True(Vector3.Distance(home, Cam) < 0.01f);
        Assert.Equal("我的发！这么大一只蜗牛，它是吃金坷垃长大的吗？", Text("MonologueText"));
        // Input during the opening moves neither the snail nor the player.
        Do("key D 0.5");
        Assert.Equal(snail, Snail.position);
        Assert.Equal(home - offset, Player.position);
        // Six more clicks reach the last line, and time stays frozen until it is dismissed.
        for (int i = 0; i < 6; i++) Do("click MonologueNextButton");
        Assert.Equal("路上应该会碰到不少随机事件，都去尝试了解一下吧！", Text("MonologueText"));
        Assert.Equal(0f, Time.timeScale);
        // Closing the last line hands control back: time runs, the inventory unlocks, pause shows,
        // snail fading is allowed and Cinemachine is on again.
        Do("click MonologueNextButton");
        Assert.Null(Active("MonologuePanel"));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(TutorialManager.IsInventoryLocked);
        Assert.NotNull(Active("PauseButton"));
        Assert.True(BuildingFader.allowSnailFade);
        Assert.True(The<Unity.Cinemachine.CinemachineCamera>().enabled);
        Do("key D 0.5");
        Assert.True(Player.position.x > 1f);
        NoExceptions();
    }

    // 6
    [Fact]
    public void HudShowsMoneyBarsSnailAndPrompt()
    {
        StartAndSkipOpening();
        // Money shows thousands separators; a -2500 change shows a signed delta that is gone
        // within 1.6 s.
        Assert.Equal("10,000,000,000", Text("MoneyText"));
        Stats.ModifyMoney(-2500);
        Do("wait 0.1");
        Assert.Equal("9,999,997,500", Text("MoneyText"));
        Assert.Equal("-2500", Text("MoneyDeltaText"));
        Do("wait 1.5");
        Assert.Null(Active("MoneyDeltaText"));
        // From 100 health, -50 gives a fill of 0.5; sanity 100 - 20 gives 0.8, within 0.01 as it
        // wears; 40 exp gives 0.4 plus a floating "+40 EXP".
        Stats.ModifyHealth(-50f);
        Stats.ModifySanity(-20f);
        Stats.AddExp(40);
        Do("wait 0.1");
        Assert.Equal(0.5f, Fill("HealthFill"));
        Assert.Equal(0.8f, Fill("SanityFill"), 0.01f);
        Assert.Equal(0.4f, Fill("ExpFill"));
        Assert.Contains(Object.FindObjectsByType<TMPro.TextMeshProUGUI>(FindObjectsSortMode.None), t => t.text == "+40 EXP");
        float d = Vector3.Distance(Player.position, Snail.position);
        // The distance label uses one decimal place.
        Assert.Equal($"Distance: {d:F1}m", Text("SnailDistanceText"));
        Assert.NotNull(Active("SnailArrow"));
        // The player walks right toward a debug NPC to show the prompt, then walks on past it
        // until the prompt hides.
        Do("key F1", "click DebugNPC0", "key F1", "key D 1.7");
        Assert.NotNull(Active("InteractPrompt"));
        Do("key D 1.5", "wait 0.5");
        Assert.Null(Active("InteractPrompt"));
        Do("click PauseButton");
        Assert.NotNull(Active("PausePanel"));
        NoExceptions();
    }

    [Fact]
    public void SanityWearsDownOverTimeUntilTheWarningShows()
    {
        StartAndSkipOpening();
        Assert.True(Stats.currentSanity > 99.8f); // the opening froze it
        Do("key D 10");
        Assert.Equal(96f, Stats.currentSanity, 0.2f); // 0.4 a second
        // While paused for 3 s sanity does not wear.
        Do("click PauseButton", "wait 3");
        Assert.Equal(96f, Stats.currentSanity, 0.2f);
        Do("click ResumeButton");
        // Sanity set to 30.2 shows no warning; one more second at 0.4 a second takes it to 29.8,
        // below 30, and the warning appears.
        Stats.ModifySanity(30.2f - Stats.currentSanity);
        Do("wait 0.1");
        Assert.Null(Active("LowSanityWarning"));
        Do("wait 1");
        Assert.NotNull(Active("LowSanityWarning"));
        NoExceptions();
    }

    [Fact]
    public void HealthBufferLagsOnDamageAndSnapsOnHeal()
    {
        StartAndSkipOpening();
        // The buffer trails the fill: 0.02 s after the hit it is still between 0.9 and 0.99, and
        // after 3 s it has caught up to 0.5; healing moves both to 0.8 at once.
        Stats.ModifyHealth(-50f);
        Do("wait 0.02");
        Assert.InRange(Fill("HealthBuffer"), 0.9f, 0.99f);
        Do("wait 3");
        Assert.InRange(Fill("HealthBuffer"), 0.5f, 0.51f);
        Stats.ModifyHealth(30f);
        Do("wait 0.02");
        Assert.Equal(0.8f, Fill("HealthFill"), 4);
        Assert.Equal(0.8f, Fill("HealthBuffer"), 4);
        NoExceptions();
    }

    [Fact]
    public void LowVitalsWarningsBlinkAtAndBelowThirtyPercent()
    {
        StartAndSkipOpening();
        // At 31 health and sanity neither warning shows; at 30 both do, so 30% itself counts as
        // low.
        Stats.ModifyHealth(-69f);
        Stats.ModifySanity(-69f);
        Do("wait 0.1");
        Assert.Null(Active("LowHealthWarning"));
        Assert.Null(Active("LowSanityWarning"));
        Stats.ModifyHealth(-1f);
        Stats.ModifySanity(-1f);
        Do("wait 0.1");
        TMPro.TextMeshProUGUI warn = Active("LowHealthWarning").GetComponent<TMPro.TextMeshProUGUI>();
        Assert.NotNull(Active("LowSanityWarning"));
        // The warning's alpha changes within 0.25 s, which is the blink; healing to 80 hides only
        // the health warning.
        float a = warn.color.a;
        Do("wait 0.25");
        Assert.NotEqual(a, warn.color.a);
        Stats.ModifyHealth(50f);
        Do("wait 0.05");
        Assert.Null(Active("LowHealthWarning"));
        Assert.NotNull(Active("LowSanityWarning"));
        NoExceptions();
    }

    [Fact]
    public void SnailArrowPointsToAnOffScreenSnailOnly()
    {
        StartAndSkipOpening();
        // 60 units left: the arrow points 180° and sits at x 50; 60 units along z: 90° at y 1030;
        // 8 units right is on screen, so the arrow hides.
        Snail.position = Player.position + new Vector3(-60f, 0f, 0f);
        Do("wait 0.05");
        RectTransform arrow = Active("SnailArrow").GetComponent<RectTransform>();
        Assert.Equal(180f, arrow.rotation.eulerAngles.z, 1);
        Assert.Equal(50f, arrow.position.x, 1);
        Snail.position = Player.position + new Vector3(0f, 0f, 60f);
        Do("wait 0.05");
        Assert.Equal(90f, arrow.rotation.eulerAngles.z, 1);
        Assert.Equal(1030f, arrow.position.y, 1);
        Snail.position = Player.position + new Vector3(8f, 0f, 0f);
        Do("wait 0.02");
        Assert.Null(Active("SnailArrow"));
        NoExceptions();
    }

    [Fact]
    public void MoneyDeltaIsGreenForGainsAndFloatingTextsFade()
    {
        StartAndSkipOpening();
        // Gains show "+100" in green and losses "-5" in red on the same delta text.
        Stats.ModifyMoney(100);
        Do("wait 0.02");
        TMPro.TextMeshProUGUI delta = Active("MoneyDeltaText").GetComponent<TMPro.TextMeshProUGUI>();
        Assert.Equal("+100", delta.text);
        Assert.True(delta.color.g > 0.9f && delta.color.r < 0.1f);
        Stats.ModifyMoney(-5);
        Do("wait 0.02");
        Assert.Equal("-5", delta.text);
        Assert.True(delta.color.r > 0.9f && delta.color.g < 0.1f);
        // A health loss adds a floating "-10" that is removed within 1.6 s.
        Stats.ModifyHealth(-10f);
        Do("wait 0.02");
        Transform floats = Active("FloatingTextContainer").transform;
        Assert.Equal("-10", floats.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text);
        Do("wait 1.6");
        Assert.Equal(0, floats.childCount);
        NoExceptions();
    }

    // 7
    [Fact]
    public void VitalsOverlaysRiseWithLossAndPulseWhenCritical()
    {
        StartAndSkipOpening();
        Do("wait 0.1");
        // At 25% health alpha is 1 - 0.25/0.35 ≈ 0.286 with no pulse; at 15% the pulse plays and
        // alpha swings between half and all of 1 - 0.15/0.35 ≈ 0.571.
        Assert.Equal(0f, Alpha("HealthOverlay"));
        Stats.ModifyHealth(-75f);
        Do("wait 0.05");
        Assert.Equal(1f - 0.25f / 0.35f, Alpha("HealthOverlay"), 3);
        Assert.False(Pulse("HealthOverlay").isPlaying);
        Stats.ModifyHealth(-10f);
        Do("wait 0.05");
        Assert.InRange(Alpha("HealthOverlay"), 0.5f * (1f - 0.15f / 0.35f) - 0.001f, 1f - 0.15f / 0.35f + 0.001f);
        Assert.True(Pulse("HealthOverlay").isPlaying);
        // Sanity at 15.2% fogs the screen without whispers.
        Stats.ModifySanity(15.2f - Stats.currentSanity);
        Do("wait 0.05");
        Assert.True(Alpha("SanityOverlay") > 0f);
        Assert.False(Pulse("SanityOverlay").isPlaying);
        Do("wait 1"); // worn below the critical 15%: the whispers start
        Assert.True(Pulse("SanityOverlay").isPlaying);
        // A full heal clears the health overlay, disables its Image and stops its pulse, while the
        // sanity pulse keeps playing.
        Stats.ModifyHealth(100f);
        Do("wait 0.05");
        Assert.Equal(0f, Alpha("HealthOverlay"));
        Assert.False(Active("HealthOverlay").GetComponent<Image>().enabled);
        Assert.False(Pulse("HealthOverlay").isPlaying);
        Assert.True(Pulse("SanityOverlay").isPlaying);
        Stats.ModifySanity(-Stats.currentSanity); // worn to 0: full fog, still whispering
        Do("wait 0.05");
        // At zero sanity, alpha stays within pulseDepth of 1.
        float depth = Active("SanityOverlay").GetComponent<ScreenDamage>().pulseDepth;
        Assert.InRange(Alpha("SanityOverlay"), 1f - depth - 0.001f, 1f);
        Assert.True(Active("SanityOverlay").GetComponent<Image>().enabled);
        Assert.True(Pulse("SanityOverlay").isPlaying);
        Stats.ModifySanity(100f);
        Do("wait 0.05");
        Assert.Equal(0f, Alpha("SanityOverlay"));
        Assert.False(Pulse("SanityOverlay").isPlaying);
        NoExceptions();
    }

    [Fact]
    public void VitalsOverlaysStayQuietInTheGraceTimeAndAtZero()
    {
        StartAndSkipOpening();
        // Health 10 and sanity 80 are saved; just after Continue the health overlay stays clear
        // and silent, and within 0.6 s more it shows and pulses.
        Stats.ModifyHealth(-90f);
        Stats.ModifySanity(-20f); // 80%: no fog
        Do("click PauseButton", "click MenuButton", "wait 0.1", "click ContinueButton", "wait 0.3");
        Assert.Equal(10f, Stats.currentHealth);
        Assert.Equal(0f, Alpha("HealthOverlay"));
        Assert.False(Pulse("HealthOverlay").isPlaying);
        Do("wait 0.6");
        Assert.True(Alpha("HealthOverlay") > 0f);
        Assert.True(Pulse("HealthOverlay").isPlaying);
        Assert.Equal(0f, Alpha("SanityOverlay"));
        Stats.ModifySanity(20f - Stats.currentSanity); // 20%: fog without whispers
        Do("wait 0.05");
        // At 20% sanity alpha is 1 - 0.2/0.3 ≈ 0.333, with no whispers.
        Assert.Equal(1f - 0.2f / 0.3f, Alpha("SanityOverlay"), 0.001f);
        Assert.False(Pulse("SanityOverlay").isPlaying);
        // Health dropping to zero clears the health overlay and stops its pulse.
        Stats.ModifyHealth(-10f);
        Do("wait 0.05");
        Assert.Equal(0f, Alpha("HealthOverlay"));
        Assert.False(Pulse("HealthOverlay").isPlaying);
        NoExceptions();
    }

    // 24
    [Fact]
    public void F1DebugPanelGrantsStatsItemsAndSpawns()
    {
        StartAndSkipOpening();
        Assert.Null(Active("DebugPanelUI"));
        // 40 exp is earned first, so the level button can be seen discarding it.
        Stats.AddExp(40);
        // Walking left turns the player, which decides the side debug spawns appear on.
        Do("key A 0.3", "key F1");
        Assert.NotNull(Active("DebugPanelUI"));
        Do("click DebugHealthButton", "click DebugSanityButton", "click DebugAttackButton", "click DebugSpeedButton", "click DebugLevelButton", "click DebugItemsButton");
        // The stat buttons bring max and current health and max sanity to 110, damage and move
        // speed to 15, and the items button fills one slot per GameAssets item.
        Assert.Equal((110f, 110f, 110f), (Stats.maxHealth, Stats.currentHealth, Stats.maxSanity));
        Assert.Equal(110f, Stats.currentSanity, 0.5f); // less what has worn off since
        PlayerCombat combat = Stats.GetComponent<PlayerCombat>();
        Assert.Equal((15f, 15f), (combat.baseDamage, combat.currentDamage));
        Assert.Equal(15f, Stats.GetComponent<PlayerControllerWASD>().moveSpeed);
        Assert.Equal((2, 0, 150), (Stats.level, Stats.currentExp, Stats.maxExpToNextLevel)); // one level, leftover exp dropped
        Assert.Equal(GameAssets.Items.Count, InventoryManager.Instance.inventoryArray.Count(x => x != null));
        Do("click DebugNPC1", "click DebugEnemy0");
        Vector3 side = Player.position + new Vector3(-10f, 0f, 0f); // beside the player, on the side it faces
        Assert.Contains(Object.FindObjectsByType<NormalNPC>(FindObjectsSortMode.None), n => Vector3.Distance(n.transform.position, side) < 0.6f);
        Assert.Contains(Object.FindObjectsByType<EnemyAI>(FindObjectsSortMode.None), e => Vector3.Distance(e.transform.position, side) < 0.6f);
        Do("key F1");
        Assert.Null(Active("DebugPanelUI"));
        NoExceptions();
    }
}
