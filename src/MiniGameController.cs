/*
 * Runs a timed mini-game session on one shared panel. StartGame stores the project and callbacks,
 * resets state and starts GameFlowRoutine, which shows the instructions and a 3-2-1 countdown,
 * opens the container for the project's game type and then counts down timeCost seconds. While
 * that timer runs, Update sends each frame to the cafe, KFC, bathhouse or bar logic, gym and KFC
 * clicks arrive through public handlers, and every point goes through AddScore. When time runs
 * out, SettleGameRoutine picks a tier from 0 to 2, shows the result, restores lobby music where it
 * was replaced and reports the tier through the callback. ForceStop ends a session at any point
 * without reporting anything.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using UnityEngine.InputSystem;

/// <summary>
/// 文件总结：小游戏核心控制中心。
/// 通过背景图挂载方案配置各小游戏的动态元素（如鸡和沙袋）。
/// </summary>
public class MiniGameController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, and IsPlaying reads the session flag through it.
    /// </summary>
    public static MiniGameController Instance;

    [Header("全局 UI 引用")]
    public GameObject miniGamePanel;
    public TextMeshProUGUI instructionText;
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI countdownText;
    public Image timeProgressBar;
    public GameObject resultPanel;
    public TextMeshProUGUI resultText;

    [Header("各游戏专属容器 (将各自的背景图直接作为该容器的 Image 组件)")]
    public GameObject cafeContainer;
    public GameObject gymContainer;
    public GameObject kfcContainer;
    public GameObject bathContainer;
    public GameObject barContainer;
    public GameObject ferrisContainer;

    [Header("--- 健身房配置 ---")]
    public RectTransform sandbagRect; 
    /// <summary>
    /// Handle to the running squash effect, so a new punch can stop the previous one before it
    /// finishes.
    /// </summary>
    private Coroutine sandbagPunchRoutine;

    [Header("--- KFC 配置 ---")]
    public Image kfcPlayerPortrait; 
    public Sprite holdingChickenSprite; 
    public Sprite eatingChickenSprite; 
    
    public GameObject[] bgChickens;

    /// <summary>
    /// Seconds left showing eatingChickenSprite; UpdateKFC swaps back to holdingChickenSprite when
    /// it reaches zero.
    /// </summary>
    private float kfcEatTimer;
    /// <summary>
    /// Eats counted for hiding background chickens, at ten per chicken; it is set back to 1 once
    /// every chicken is gone.
    /// </summary>
    private int kfcClickCount;

    [Header("--- 网吧配置 ---")]
    public GameObject internetCafeTargetPrefab; 
    public Sprite qteGamepadIcon;        
    public Sprite qteBackgroundSprite;   

    [Header("--- 洗浴中心配置 ---")]
    public Slider bathProgressBar;       
    public RectTransform bathBarRect;
    /// <summary>
    /// Largest allowed distance, in slider units from 0 to 1, between the moving value and a zone
    /// centre for a press to count; with 0.08, a zone at 0.4 accepts values from 0.32 to 0.48.
    /// </summary>
    public float bathHitTolerance = 0.08f;
    /// <summary>
    /// A value of +1 moves the bath slider toward 1 and -1 toward 0; UpdateBathhouse flips it at
    /// each end.
    /// </summary>
    private int bathDirection = 1;         
    public Image[] bathTargetZones;      
    
    /// <summary>
    /// Zone centres in slider units, one per zone, rerolled by RefreshBathZones; bathZoneCompleted
    /// marks which zones have been hit this round.
    /// </summary>
    private float[] bathZonePositions = new float[3];
    private bool[] bathZoneCompleted = new bool[3];
    private float bathSliderValue;
    
    [Header("--- 酒吧配置 ---")]
    public RectTransform barShakerRect;
    /// <summary>
    /// Captured when the bar game opens; the shaker is clamped to 300 units either side of this
    /// point and drifts back to it when released.
    /// </summary>
    private Vector3 barShakerStartPos;
    
    [Header("--- 音效库 ---")]
    public AudioClip sfxClick;
    public AudioClip sfxPunchBall;
    public AudioClip sfxSandbag;
    public AudioClip sfxEatChicken;
    public AudioClip sfxShakeBar;
    public AudioClip bgmBathhouse;
    public AudioClip sfxFerrisWheel;
    /// <summary>
    /// True while the looping shake sound is on, so UpdateBar starts and stops it once per press
    /// instead of every frame.
    /// </summary>
    private bool isBarSoundPlaying = false;

    // 暴露全局状态
    public static bool IsPlaying => Instance != null && Instance.isGameActive;

    // 内部状态变量
    private bool isGameActive;
    private int currentScore;
    private EntertainmentProject currentProject;
    /// <summary>
    /// Receives the tier (0, 1 or 2) after the result screen; ForceStop does not call it.
    /// </summary>
    private Action<int> onGameFinished;
    /// <summary>
    /// Seconds left in the play phase; it stays at 0 during the countdown, which keeps Update idle.
    /// </summary>
    private float gameTimer;

    /// <summary>
    /// Seconds until the next cafe ball; UpdateCafe counts it down and rerolls it to 0.3–0.8 after
    /// each spawn.
    /// </summary>
    private float cafeSpawnTimer;
    /// <summary>
    /// Pointer position from the previous bar frame, which UpdateBar measures horizontal motion
    /// against.
    /// </summary>
    private Vector3 lastMousePos;
    /// <summary>
    /// Horizontal pointer travel gathered while the shaker is held; each time it passes 300 it
    /// scores 1 and starts again from 0.
    /// </summary>
    private float shakeAccumulator;
    /// <summary>
    /// Optional; given the tier, it returns text that is added under the score on the result panel.
    /// </summary>
    private Func<int, string> onGetRewardText;

    /// <summary>
    /// Hides the panel at load and registers with UIManager if one exists at this point.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        miniGamePanel.SetActive(false);
        if (UIManager.Instance != null)
        {
            UIManager.Instance.miniGameController = this;
        }
    }

    /// <summary>
    /// 启动小游戏核心接口。
    /// </summary>
    public void StartGame(EntertainmentProject project, Sprite portrait, Action<int> callback, Func<int, string> getRewardText = null)
    {
        currentProject = project;
        onGameFinished = callback;
        onGetRewardText = getRewardText;
        // Score, timer and active flag are reset before the coroutine starts so Update and button
        // handlers see a fresh game; a timer left by a forced stop would let Update run during the
        // countdown.
        currentScore = 0;
        gameTimer = 0f;
        isGameActive = true;

        miniGamePanel.SetActive(true);
        resultPanel.SetActive(false);
        
        // All six containers are switched off, so only the one for the new game type is shown, and
        // only after the countdown, by ActivateGameContainer.
        cafeContainer.SetActive(false);
        gymContainer.SetActive(false);
        kfcContainer.SetActive(false);
        bathContainer.SetActive(false);
        barContainer.SetActive(false);
        ferrisContainer.SetActive(false);

        // Not awaited: StartGame returns at once and the result arrives later through callback.
        StartCoroutine(GameFlowRoutine());
    }

    private IEnumerator GameFlowRoutine()
    {
        SetInstructionText();

        countdownText.gameObject.SetActive(true);
        // Shows 3, 2 and 1 for one second each, then the start text for half a second, so play
        // begins 3.5 s after StartGame.
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            yield return new WaitForSeconds(1f);
        }
        countdownText.text = "开始!";
        yield return new WaitForSeconds(0.5f);
        countdownText.gameObject.SetActive(false);

        ActivateGameContainer();

        // Setting the timer here is what lets Update begin running the game logic.
        gameTimer = currentProject.timeCost;
        UpdateScoreUI();

        // Ends when the time is used up or when isGameActive is cleared; only the first case goes
        // on to settlement.
        while (gameTimer > 0 && isGameActive)
        {
            gameTimer -= Time.deltaTime;
            if (timeProgressBar != null)
            {
                // Fraction of time left; for example, 12 s left of a 30 s timeCost fills 0.4 of
                // the bar.
                timeProgressBar.fillAmount = gameTimer / currentProject.timeCost;
            }
            yield return null;
        }

        if (isGameActive)
        {
            StartCoroutine(SettleGameRoutine());
        }
    }

    /// <summary>
    /// Besides showing the container, resets the per-game state that must be fresh when play
    /// starts: KFC clicks and chickens, bath zones, and the bar's rest position and pointer
    /// reference.
    /// </summary>
    private void ActivateGameContainer()
    {
        switch (currentProject.gameType)
        {
            case MiniGameType.InternetCafe:
                cafeContainer.SetActive(true);
                break;
            case MiniGameType.Gym:
                gymContainer.SetActive(true);
                break;
            case MiniGameType.KFC:
                kfcContainer.SetActive(true);
                kfcClickCount = 0;
                if (bgChickens != null)
                {
                    foreach(var g in bgChickens) if(g!=null) g.SetActive(true);
                }
                if (kfcPlayerPortrait != null)
                {
                    kfcPlayerPortrait.sprite = holdingChickenSprite;
                }
                break;
            case MiniGameType.Bathhouse:
                // Bathhouse and Ferris wheel replace the BGM for the whole game; SettleGameRoutine
                // and ForceStop switch back to the global playlist for these two types and for
                // Bar.
                AudioManager.Instance.PlayBGM(bgmBathhouse, true, true);
                bathContainer.SetActive(true);
                RefreshBathZones();
                break;
            case MiniGameType.Bar:
                barContainer.SetActive(true);
                if (barShakerRect != null)
                {
                    barShakerStartPos = barShakerRect.anchoredPosition;
                }
                if (Pointer.current != null)
                {
                    // Seeding the reference point keeps the jump from wherever the pointer was
                    // before from counting as a shake on the first frame.
                    lastMousePos = Pointer.current.position.ReadValue();
                }
                break;
            case MiniGameType.FerrisWheel:
                AudioManager.Instance.PlayBGM(sfxFerrisWheel, true, true);
                ferrisContainer.SetActive(true);
                break;
        }
    }

    /// <summary>
    /// Starts a new round of three bath zones: i=0 picks from 0.1–0.3, i=1 from 0.35–0.55 and i=2
    /// from 0.6–0.8, so the zones never overlap and stay in left-to-right order.
    /// </summary>
    private void RefreshBathZones()
    {
        for (int i = 0; i < 3; i++)
        {
            bathZoneCompleted[i] = false;
            bathZonePositions[i] = UnityEngine.Random.Range(0.1f + i * 0.25f, 0.3f + i * 0.25f);

            // A zone without an assigned image still exists and can still be hit; only its visuals
            // are skipped.
            if (bathTargetZones.Length > i && bathTargetZones[i] != null)
            {
                // The dim alpha marks a zone still to be hit; UpdateBathhouse makes it opaque once
                // hit.
                bathTargetZones[i].color = new Color(1f, 1f, 1f, 0.3f); 
                if (bathBarRect != null)
                {
                    float barWidth = bathBarRect.rect.width;
                    // Maps slider units to a horizontal offset from the anchor, with 0.5 at 0; on
                    // an 800-wide bar, 0.2 gives -240.
                    float localPos = (bathZonePositions[i] - 0.5f) * barWidth;
                    bathTargetZones[i].rectTransform.anchoredPosition = new Vector2(localPos, 0f);
                }
            }
        }
    }

    private void SetInstructionText()
    {
        switch (currentProject.gameType)
        {
            case MiniGameType.InternetCafe:
                instructionText.text = "网吧：快速点击出现的小球！";
                break;
            case MiniGameType.Gym:
                instructionText.text = "健身房：疯狂点击沙袋！";
                break;
            case MiniGameType.KFC:
                instructionText.text = "KFC：狂按交互键吃炸鸡！";
                break;
            case MiniGameType.Bathhouse:
                instructionText.text = "洗浴：到达虚影的时候点击屏幕！";
                break;
            case MiniGameType.Bar:
                instructionText.text = "酒吧：长按调酒杯疯狂左右摇晃！";
                break;
            case MiniGameType.FerrisWheel:
                instructionText.text = "摩天轮：欣赏美景，放松心情...";
                break;
        }
    }

    private void Update()
    {
        // Also stays idle during the countdown and after the timer ends, because gameTimer is 0 or
        // below then; Gym and FerrisWheel have no per-frame logic here.
        if (!isGameActive || gameTimer <= 0) return;
        switch (currentProject.gameType)
        {
            case MiniGameType.InternetCafe: UpdateCafe(); break;
            case MiniGameType.KFC: UpdateKFC(); break;
            case MiniGameType.Bathhouse: UpdateBathhouse(); break;
            case MiniGameType.Bar: UpdateBar(); break;
        }
    }

    /// <summary>
    /// Builds a clickable ball in code every 0.3–0.8 s, at a random spot within ±400 by ±200 of the
    /// cafe container's centre.
    /// </summary>
    private void UpdateCafe()
    {
        cafeSpawnTimer -= Time.deltaTime;
        if (cafeSpawnTimer <= 0f)
        {
            GameObject ball = new GameObject("Ball", typeof(RectTransform), typeof(Image), typeof(Button));
            ball.transform.SetParent(cafeContainer.transform, false);
            
            RectTransform rt = ball.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(100f, 100f);
            rt.anchoredPosition = new Vector2(UnityEngine.Random.Range(-400f, 400f), UnityEngine.Random.Range(-200f, 200f));

            Image img = ball.GetComponent<Image>();
            if (qteBackgroundSprite != null) img.sprite = qteBackgroundSprite;
            img.color = new Color(0.2f, 0.6f, 1f, 0.8f); 

            if (qteGamepadIcon != null)
            {
                GameObject iconObj = new GameObject("Icon", typeof(RectTransform), typeof(Image));
                iconObj.transform.SetParent(ball.transform, false);
                RectTransform iconRt = iconObj.GetComponent<RectTransform>();
                iconRt.sizeDelta = new Vector2(70f, 70f);
                Image iconImg = iconObj.GetComponent<Image>();
                iconImg.sprite = qteGamepadIcon;
                iconImg.color = Color.white; 
                // The icon ignores raycasts, so clicks on it reach the ball's button underneath.
                iconImg.raycastTarget = false;
            }

            Button btn = ball.GetComponent<Button>();
            // A click scores 1 and removes the ball at once; the listener goes with the ball.
            btn.onClick.AddListener(() => { 
                if (AudioManager.Instance != null && sfxPunchBall != null) AudioManager.Instance.PlaySFX(sfxPunchBall);
                AddScore(1); 
                Destroy(ball); 
            });

            // A ball left unclicked disappears after 1.5 s with no penalty.
            Destroy(ball, 1.5f);
            cafeSpawnTimer = UnityEngine.Random.Range(0.3f, 0.8f);
        }
    }

    public void OnSandbagClicked()
    {
        AudioManager.Instance.PlaySFX(sfxSandbag);

        if (!isGameActive || currentProject.gameType != MiniGameType.Gym) return;
        AddScore(1);
        // Stopping the running effect first keeps two routines from writing the sandbag's scale at
        // the same time; the new one restarts from the squash.
        if (sandbagPunchRoutine != null) StopCoroutine(sandbagPunchRoutine);
        if (sandbagRect != null)
        {
            sandbagPunchRoutine = StartCoroutine(PunchEffectRoutine(sandbagRect));
        }
    }

    /// <summary>
    /// Squashes the target wider and shorter for 0.05 s, stretches it for 0.05 s, then returns it
    /// to normal scale.
    /// </summary>
    private IEnumerator PunchEffectRoutine(RectTransform target)
    {
        target.localScale = new Vector3(1.1f, 0.85f, 1f);
        yield return new WaitForSeconds(0.05f);
        target.localScale = new Vector3(0.95f, 1.05f, 1f);
        yield return new WaitForSeconds(0.05f);
        target.localScale = Vector3.one;
    }

    /// <summary>
    /// Ends the 0.05 s eat flash by restoring the holding sprite, and eases the portrait's 1.1 pop
    /// back toward normal scale at rate 15 per second.
    /// </summary>
    private void UpdateKFC()
    {
        if (kfcEatTimer > 0f)
        {
            kfcEatTimer -= Time.deltaTime;
            if (kfcEatTimer <= 0f && kfcPlayerPortrait != null)
            {
                kfcPlayerPortrait.sprite = holdingChickenSprite;
            }
        }

        if (kfcPlayerPortrait != null && kfcPlayerPortrait.transform.localScale.x > 1f)
        {
            kfcPlayerPortrait.transform.localScale = Vector3.Lerp(kfcPlayerPortrait.transform.localScale, Vector3.one, Time.deltaTime * 15f);
        }

        // 按键 "F" 触发吃鸡
        if (Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame)
        {
            OnKFCEatButtonClicked();
        }
    }

    /// <summary>
    /// Each eat scores 1, flashes the eating sprite with a 1.1 pop, and hides background chickens
    /// one per ten eats.
    /// </summary>
    public void OnKFCEatButtonClicked()
    {
        if (!isGameActive || currentProject.gameType != MiniGameType.KFC) return;
        if (AudioManager.Instance != null && sfxEatChicken != null) AudioManager.Instance.PlaySFX(sfxEatChicken);
        AddScore(1);
        kfcClickCount++;

        if (kfcPlayerPortrait != null)
        {
            kfcPlayerPortrait.sprite = eatingChickenSprite; 
            kfcPlayerPortrait.transform.localScale = new Vector3(1.1f, 1.1f, 1f); 
        }
        kfcEatTimer = 0.05f; 
        if (bgChickens != null && bgChickens.Length > 0)
        {
            // Each chicken stands for ten eats: clicks 1–10 give index 0 and clicks 11–20 give
            // index 1. With three chickens, the 31st click gives 3, which takes the else branch.
            int chickenEatenCount = (kfcClickCount - 1) / 10;

            if (chickenEatenCount < bgChickens.Length)
            {
                GameObject chicken = bgChickens[chickenEatenCount];
                if (chicken != null)
                {
                    chicken.SetActive(false);
                }
            }
            else
            {
                // Restarting at 1 counts this click as the first of a new cycle while all chickens
                // are shown again; the next click, at count 2, hides chicken 0.
                kfcClickCount = 1;
                foreach(var g in bgChickens) if(g!=null) g.SetActive(true);
            }
        }
    }

    private void UpdateBathhouse()
    {
        if (bathProgressBar == null) return;

        // Slider speed in units per second grows with score: at 0 points it is 0.6, so one sweep
        // takes about 1.7 s, and at 20 points it is 0.8. Misses lower the score and so slow it
        // down.
        float speed = 0.6f + (currentScore * 0.01f);
        bathSliderValue += speed * Time.deltaTime * bathDirection;

        // Clamping at the ends and reversing makes the value sweep back and forth between 0 and 1.
        if (bathSliderValue >= 1f)
        {
            bathSliderValue = 1f;
            bathDirection = -1;
        }
        else if (bathSliderValue <= 0f)
        {
            bathSliderValue = 0f;
            bathDirection = 1;
        }
        bathProgressBar.value = bathSliderValue;

        bool pressed = false;
        // A press anywhere counts as the attempt, not only a press on the bar.
        if (Pointer.current != null && Pointer.current.press.wasPressedThisFrame)
        {
            pressed = true;
        }

        if (pressed)
        {
            bool hitAny = false;
            // At most one zone scores per press: the first one not yet hit that lies within
            // tolerance.
            for (int i = 0; i < 3; i++)
            {
                if (!bathZoneCompleted[i] && Mathf.Abs(bathSliderValue - bathZonePositions[i]) <= bathHitTolerance)
                {
                    hitAny = true;
                    bathZoneCompleted[i] = true;
                    AddScore(1);

                    if (bathTargetZones.Length > i && bathTargetZones[i] != null)
                    {
                        bathTargetZones[i].color = new Color(1f, 1f, 1f, 1f); 
                        StartCoroutine(ZoneHitEffectRoutine(bathTargetZones[i].rectTransform));
                    }
                    break; 
                }
            }

            if (!hitAny)
            {
                // A press that hits no open zone costs 2 points, so the score can drop below zero.
                AddScore(-2);
            }

            // Once all three zones are hit, a new round is rolled at once.
            if (bathZoneCompleted[0] && bathZoneCompleted[1] && bathZoneCompleted[2])
            {
                RefreshBathZones();
            }
        }
    }

    /// <summary>
    /// Briefly enlarges a hit zone to 1.4 times its size for 0.1 s.
    /// </summary>
    private IEnumerator ZoneHitEffectRoutine(RectTransform rt)
    {
        if (rt == null) yield break;
        rt.localScale = new Vector3(1.4f, 1.4f, 1f);
        yield return new WaitForSeconds(0.1f);
        rt.localScale = Vector3.one;
    }

    private void UpdateBar()
    {
        bool mousePressed = false;
        Vector2 mousePos = Vector2.zero;

        if (Pointer.current != null)
        {
            // isPressed reports the held state every frame, unlike wasPressedThisFrame, which the
            // bathhouse uses.
            mousePressed = Pointer.current.press.isPressed;
            mousePos = Pointer.current.position.ReadValue();
        }

        if (mousePressed)
        {
            if (!isBarSoundPlaying)
            {
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.PlayBGM(sfxShakeBar, true, true);
                }
                isBarSoundPlaying = true;
            }

            // Only the size of the horizontal motion counts, so left and right both add; dragging
            // 120 one way and then 200 back gives 320 and scores one point.
            float dx = Mathf.Abs(mousePos.x - lastMousePos.x);
            shakeAccumulator += dx;

            if (barShakerRect != null)
            {
                // The shaker follows the pointer's signed horizontal movement but stays within 300
                // units of its start position.
                float offsetX = barShakerRect.anchoredPosition.x + (mousePos.x - lastMousePos.x);
                float clampedX = Mathf.Clamp(offsetX, barShakerStartPos.x - 300f, barShakerStartPos.x + 300f);
                barShakerRect.anchoredPosition = new Vector2(clampedX, barShakerRect.anchoredPosition.y);
            }

            lastMousePos = mousePos;

            // Any travel beyond 300 is dropped when the accumulator resets.
            if (shakeAccumulator > 300f)
            {
                AddScore(1);
                shakeAccumulator = 0f;
            }
        }
        else
        {
            if (isBarSoundPlaying)
            {
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.StopBGM();
                }
                isBarSoundPlaying = false;
            }

            if (barShakerRect != null)
            {
                // Eases back toward the rest position at rate 5 per second while the shaker is not
                // held.
                barShakerRect.anchoredPosition = Vector2.Lerp(barShakerRect.anchoredPosition, barShakerStartPos, Time.deltaTime * 5f);
            }
            // Tracking the pointer while released keeps the next press from counting the movement
            // made in between.
            lastMousePos = mousePos;
        }
    }

    /// <summary>
    /// The single path for score changes; negative amounts are allowed, as with bathhouse misses.
    /// </summary>
    public void AddScore(int amount)
    {
        currentScore += amount;
        UpdateScoreUI();
    }

    private void UpdateScoreUI()
    {
        scoreText.text = $"分数: {currentScore}";
    }

    private IEnumerator SettleGameRoutine()
    {
        // Cleared first, so Update stops and the click handlers ignore input while the result is
        // shown.
        isGameActive = false;

        int tier = 0; 
        string tierText = "<color=#C0392B>表现糟糕...</color>";

        // The Ferris wheel has no scoring and always settles at tier 1.
        if (currentProject.gameType == MiniGameType.FerrisWheel)
        {
            tier = 1;
            tierText = "<color=#2980B9>心旷神怡</color>";
        }
        else
        {
            // Perfect is checked first, so with passScore 10 and perfectScore 20, a score of 25
            // gives tier 2, 15 gives tier 1 and 9 stays at tier 0.
            if (currentScore >= currentProject.perfectScore)
            {
                tier = 2;
                tierText = "<color=#8E44AD>完美发挥！！</color>";
            }
            else if (currentScore >= currentProject.passScore)
            {
                tier = 1;
                tierText = "<color=#27AE60>表现及格</color>";
            }
        }

        string rewardDescription = "";
        if (onGetRewardText != null)
        {
            rewardDescription = "\n\n" + onGetRewardText(tier);
        }

        resultPanel.SetActive(true);
        resultText.text = $"{tierText}\n<color=#333333>最终得分: {currentScore}</color>{rewardDescription}";

        // The result stays on screen for 2.5 s of scaled time before the panel closes and the
        // callback runs.
        yield return new WaitForSeconds(2.5f);
        
        // 退出小游戏时，先停止小游戏的特殊 BGM，然后再恢复全局大厅音乐
        if (currentProject.gameType == MiniGameType.Bathhouse || currentProject.gameType == MiniGameType.FerrisWheel || currentProject.gameType == MiniGameType.Bar)
        {
            if (AudioManager.Instance != null)
            {
                AudioManager.Instance.StopBGM();
                AudioManager.Instance.StartGlobalPlaylist();
            }
        }
        isBarSoundPlaying = false;

        miniGamePanel.SetActive(false);
        // The callback runs last, after the panel is hidden and the music restored.
        onGameFinished?.Invoke(tier);
    }

    /// <summary>
    /// Ends the session at once: halts this object's countdown, timer, settlement and effect
    /// coroutines, restores lobby music for the three types that changed it, and hides the panel.
    /// No tier is given.
    /// </summary>
    public void ForceStop()
    {
        StopAllCoroutines();
        isGameActive = false;
        
        // currentProject is null if no game has been started yet.
        if (currentProject != null)
        {
            if (currentProject.gameType == MiniGameType.Bathhouse || currentProject.gameType == MiniGameType.FerrisWheel || currentProject.gameType == MiniGameType.Bar)
            {
                if (AudioManager.Instance != null)
                {
                    AudioManager.Instance.StopBGM();
                    AudioManager.Instance.StartGlobalPlaylist();
                }
            }
        }
        isBarSoundPlaying = false;

        miniGamePanel.SetActive(false);
    }
}
