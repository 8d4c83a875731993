/*
 * Each frame this reads the player's stats component and fills the health, sanity and experience
 * bars with those ratios, and it also refreshes the money label and the portrait. When the snail
 * leaves the screen, an edge arrow points toward it. Warning texts for health or sanity at or
 * below warningThreshold pulse on a sine wave. Other code calls the public methods to show short
 * popups: an interaction prompt that fades in, holds and fades out, a money delta that drifts
 * upward, and floating texts spawned from a prefab above a world position. The prompt and the
 * money popup each keep one coroutine handle, so a new call stops the running animation before
 * starting again.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HUDController : MonoBehaviour
{
    [Header("UI 根节点与按钮")]
    public GameObject hudPanel;
    public GameObject pauseButton;

    [Header("低状态警告提示")]
    public TextMeshProUGUI lowHealthWarningText;
    public TextMeshProUGUI lowSanityWarningText;
    /// <summary>
    /// Ratio of current to max at or below which a warning text shows; with 0.3, health of 30 out
    /// of 100 already triggers it.
    /// </summary>
    public float warningThreshold = 0.3f;
    /// <summary>
    /// Multiplies Time.time inside the sine, so one pulse lasts 2π / blinkSpeed seconds; at 0 the
    /// sine stays 0 and alpha holds at 0.5.
    /// </summary>
    public float blinkSpeed;

    [Header("顶栏信息")]
    public Image playerPortraitImage;
    public Spine.Unity.SkeletonGraphic playerSpinePortrait;
    public TextMeshProUGUI moneyText;

    [Header("动态飘字提示")]
    public TextMeshProUGUI moneyDeltaText;       // 金币增减飘字
    public GameObject expFloatingPrefab;         // 经验增减飘字预制件
    public Transform floatingTextContainer;      // 底层的飘字载体
    /// <summary>
    /// Handle of the running money popup, kept so that only one money delta animates at a time.
    /// </summary>
    private Coroutine moneyCoroutine;

    [Header("血量条 (带缓冲)")]
    public Image healthFill;
    public Image healthBufferFill;
    /// <summary>
    /// Each frame the buffer bar closes Time.deltaTime * bufferSpeed of its remaining gap to the
    /// health bar.
    /// </summary>
    public float bufferSpeed = 3f;

    [Header("精神值与经验条")]
    public Image sanityFill;
    public Image expFill;

    [Header("蜗牛警告系统")]
    public TextMeshProUGUI warningDistanceText;
    public RectTransform warningArrow;

    [Header("场景引用")]
    public Transform player;
    public Transform snail;

    // --- 暴露玩家数据给外部使用 ---
    public PlayerStats playerStats { get; private set; }

    [Header("交互提示 UI")]
    public GameObject interactPromptObj;      // 提示面板（包含一个 CanvasGroup）
    private Coroutine promptFadeRoutine;      // 动画协程引用
    private bool isPromptVisible = false;

    // --- 核心 API：供玩家或 UIManager 调用 ---
    public void TriggerInteractPrompt()
    {
        if (interactPromptObj == null) return;

        // 开启新的协程逻辑前，先停掉旧的
        if (promptFadeRoutine != null) StopCoroutine(promptFadeRoutine);

        // Restarting always replays the full fade-in, hold and fade-out, so repeated calls while
        // the player stays in range keep the prompt lit.
        promptFadeRoutine = StartCoroutine(TransientPromptRoutine());
    }

    // --- 核心 API：强行剥夺提示，玩家离开时调用 ---
    public void ForceHidePrompt()
    {
        // An inactive prompt means the cycle already finished or never ran, so no fade-out is
        // started.
        if (interactPromptObj == null || !interactPromptObj.activeSelf) return;

        if (promptFadeRoutine != null) StopCoroutine(promptFadeRoutine);
        promptFadeRoutine = StartCoroutine(FadeOutOnlyRoutine());
    }

    private IEnumerator TransientPromptRoutine()
    {
        interactPromptObj.SetActive(true);
        CanvasGroup cg = interactPromptObj.GetComponent<CanvasGroup>();
        // Adds a CanvasGroup on first use so the alpha fades have something to drive.
        if (cg == null) cg = interactPromptObj.AddComponent<CanvasGroup>();

        // 1. 极速淡入
        float elapsed = 0f;
        float startAlpha = cg.alpha; // 以防在渐隐时又被调用，从当前透明度开始弹起
        while (elapsed < 0.15f)
        {
            elapsed += Time.deltaTime;
            // Mathf.Lerp clamps its factor, so the last frame's overshoot past 0.15 s cannot push
            // alpha beyond 1.
            cg.alpha = Mathf.Lerp(startAlpha, 1f, elapsed / 0.15f);
            yield return null;
        }
        cg.alpha = 1f;

        // 2. 停留面板 (保持亮 0.8 秒)
        yield return new WaitForSeconds(0.8f);

        // 3. 缓慢淡出
        elapsed = 0f;
        while (elapsed < 1.5f)
        {
            elapsed += Time.deltaTime;
            cg.alpha = Mathf.Lerp(1f, 0f, elapsed / 1.5f);
            yield return null;
        }
        cg.alpha = 0f;
        // Deactivating at the end makes a later ForceHidePrompt return early.
        interactPromptObj.SetActive(false);
    }

    // 带当前透明度基础的淡出逻辑，加速退出以免挡路
    private IEnumerator FadeOutOnlyRoutine()
    {
        CanvasGroup cg = interactPromptObj.GetComponent<CanvasGroup>();
        // Without a CanvasGroup there is no alpha to fade, so the prompt is hidden at once.
        if (cg == null) { interactPromptObj.SetActive(false); yield break; }

        float elapsed = 0f;
        float startAlpha = cg.alpha;
        // 加速消失（0.2秒淡出）
        while (elapsed < 0.2f)
        {
            elapsed += Time.deltaTime;
            cg.alpha = Mathf.Lerp(startAlpha, 0f, elapsed / 0.2f);
            yield return null;
        }
        cg.alpha = 0f;
        interactPromptObj.SetActive(false);
    }
    void Start()
    {
        // 自动绑定玩家和蜗牛 (如果你没在 Inspector 里拖线的话)
        if (player == null) player = GameObject.FindGameObjectWithTag("Player")?.transform;
        // A tagged player without a PlayerStats component still leaves playerStats null.
        if (player != null) playerStats = player.GetComponent<PlayerStats>();

        if (snail == null) snail = GameObject.FindGameObjectWithTag("Snail")?.transform;

        // Forces the HUD visible at scene start whatever its active state in the scene.
        hudPanel.SetActive(true);
        if (pauseButton != null)
        {
            Button pBtn = pauseButton.GetComponent<Button>();
            if (pBtn != null)
            {
                // 清空旧按钮上的所有控制权
                pBtn.onClick.RemoveAllListeners();

                // 绑定新的控制权
                pBtn.onClick.AddListener(() =>
                {
                    // The button only forwards to UIManager, which owns the pause state.
                    UIManager.Instance.TogglePauseMenu();
                });
            }
            else
            {
                Debug.LogError("暂停按钮上没有找到 Button 组件！");
            }
        }
    }

    void Update()
    {
        if (playerStats != null)
        {
            // 1. 玩家头像更新 (支持原生图片 与 Spine 动图镜像切换)
            if (playerSpinePortrait != null && playerStats.playerSkeletonData != null)
            {
                // 如果当前头像没有绑定玩家的 Spine 数据，隐藏原生图片并启用 Spine 头像
                if (playerSpinePortrait.skeletonDataAsset != playerStats.playerSkeletonData)
                {
                    if (playerPortraitImage != null) playerPortraitImage.gameObject.SetActive(false);
                    playerSpinePortrait.gameObject.SetActive(true);

                    playerSpinePortrait.skeletonDataAsset = playerStats.playerSkeletonData;
                    // Initialize(true) rebuilds the graphic from the new data asset; it runs only
                    // when the asset reference differs, not every frame.
                    playerSpinePortrait.Initialize(true);
                }

                // 直接使用玩家数据算出的皮肤名（如 "Space_Armor_Bring_On"）
                string preciseClassSkinName = playerStats.GetCurrentSkinName();

                // 皮肤名变化时才刷新
                if (playerSpinePortrait.initialSkinName != preciseClassSkinName)
                {
                    // The name is recorded before the lookup, so a skin that FindSkin cannot find
                    // is not looked up again on later frames.
                    playerSpinePortrait.initialSkinName = preciseClassSkinName;
                    var skeleton = playerSpinePortrait.Skeleton;
                    var newSkin = skeleton.Data.FindSkin(preciseClassSkinName);

                    if (newSkin != null)
                    {
                        skeleton.SetSkin(newSkin);
                    }

                    // Resets slot attachments to the setup pose so parts from the previous skin do
                    // not linger.
                    skeleton.SetSlotsToSetupPose();
                    // Update(0f) 立即刷新 Skeleton 的显示
                    playerSpinePortrait.Update(0f);
                }
            }
            else if (playerPortraitImage != null && playerStats.playerPortrait != null)
            {
                playerPortraitImage.sprite = playerStats.playerPortrait;
            }

            // 2. 金币更新
            if (moneyText != null) moneyText.text = playerStats.money.ToString("N0");

            // 3. 进度条百分比计算
            float hPercent = playerStats.currentHealth / playerStats.maxHealth;

            float sPercent = playerStats.currentSanity / playerStats.maxSanity;
            // The float cast makes the division floating point, so 30 of 100 gives 0.3 rather than
            // 0 when both values are integers.
            float ePercent = (float)playerStats.currentExp / playerStats.maxExpToNextLevel;

            // 赋值给原生进度条
            if (healthFill != null) healthFill.fillAmount = hPercent;
            if (sanityFill != null) sanityFill.fillAmount = sPercent;
            if (expFill != null) expFill.fillAmount = ePercent;

            // 4. 血量缓冲条 (延迟追赶动画)
            if (healthBufferFill != null && healthFill != null)
            {
                if (healthBufferFill.fillAmount > healthFill.fillAmount)
                {
                    // After damage the buffer starts above the health bar and eases down; e.g.
                    // health falling from 0.8 to 0.5 with bufferSpeed 3 at 60 fps closes 5% of the
                    // 0.3 gap in the first frame, taking the buffer from 0.8 to 0.785.
                    healthBufferFill.fillAmount = Mathf.Lerp(healthBufferFill.fillAmount, healthFill.fillAmount, Time.deltaTime * bufferSpeed);
                }
                else
                {
                    // When health rises or holds, the buffer snaps to the health bar, so the
                    // trailing effect only shows after damage.
                    healthBufferFill.fillAmount = healthFill.fillAmount;
                }
            }
        }

        // 5. 蜗牛警示箭头更新
        if (player != null && snail != null)
        {
            UpdateSnailWarning();
        }

        // 6. 低状态预警文本：持续恒定闪烁
        UpdateWarningTexts();
    }

    private void UpdateSnailWarning()
    {
        // Full 3D world distance, shown with one decimal.
        float distanceToSnail = Vector3.Distance(player.position, snail.position);
        if (warningDistanceText != null)
            warningDistanceText.text = string.Format("Distance: {0:F1}m", distanceToSnail);

        if (warningArrow == null) return;

        Vector3 screenPoint = Camera.main.WorldToScreenPoint(snail.position);
        Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);

        // Edge pixels count as off-screen; on a 1920-wide screen both x = 0 and x = 1920 show the
        // arrow.
        bool isOffScreen = screenPoint.x <= 0 || screenPoint.x >= Screen.width || screenPoint.y <= 0 || screenPoint.y >= Screen.height;
        warningArrow.gameObject.SetActive(isOffScreen);

        if (isOffScreen)
        {
            Vector3 direction = (screenPoint - screenCenter).normalized;
            // The angle is measured from the screen center to the snail's projected point; a point
            // straight right gives 0°, straight up 90°.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            warningArrow.rotation = Quaternion.Euler(0, 0, angle);

            float margin = 50f;
            Vector3 arrowPos = screenPoint;
            // Each axis is clamped separately, so the arrow sits at the nearest spot inside a
            // 50-pixel inset; on 1920x1080 a snail projected at (2500, 300) puts the arrow at
            // (1870, 300).
            arrowPos.x = Mathf.Clamp(arrowPos.x, margin, Screen.width - margin);
            arrowPos.y = Mathf.Clamp(arrowPos.y, margin, Screen.height - margin);
            warningArrow.position = arrowPos;
        }
    }
    public void ShowMoneyChange(long amount)
    {
        if (moneyDeltaText == null) return;
        // The new routine resets text, color and position, so nothing carries over from a stopped
        // one.
        if (moneyCoroutine != null) StopCoroutine(moneyCoroutine);
        moneyCoroutine = StartCoroutine(MoneyDeltaRoutine(amount));
    }

    private IEnumerator MoneyDeltaRoutine(long amount)
    {
        moneyDeltaText.gameObject.SetActive(true);
        // Zero gets no plus sign and falls into the red branch.
        moneyDeltaText.text = amount > 0 ? $"+{amount}" : amount.ToString();
        moneyDeltaText.color = amount > 0 ? Color.green : Color.red;

        // Starts 40 units below the money label and rises 40 over 1.5 s while alpha goes from 1 to
        // 0, ending level with the label.
        Vector3 startPos = moneyText.transform.position + Vector3.down * 40f;
        float elapsed = 0f;
        float duration = 1.5f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            moneyDeltaText.transform.position = startPos + Vector3.up * (40f * t);
            moneyDeltaText.color = new Color(moneyDeltaText.color.r, moneyDeltaText.color.g, moneyDeltaText.color.b, 1f - t);
            yield return null;
        }
        moneyDeltaText.gameObject.SetActive(false);
    }

    public void ShowExpGain(int amount, Vector3 worldPos)
    {
        if (expFloatingPrefab == null || floatingTextContainer == null) return;

        // Each call spawns its own instance, so several gains can float at once; ExpDeltaRoutine
        // destroys each when it finishes.
        GameObject floatObj = Instantiate(expFloatingPrefab, floatingTextContainer);
        // The 3-unit upward offset places the text above the source rather than at its pivot.
        Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos + new Vector3(0, 3f, 0));
        floatObj.transform.position = screenPos;

        TextMeshProUGUI txt = floatObj.GetComponent<TextMeshProUGUI>();
        if (txt != null)
        {
            txt.text = $"+{amount} EXP";
            // Fixed gold-yellow color for experience text.
            txt.color = new Color(1f, 0.8f, 0f, 1f);
        }

        StartCoroutine(ExpDeltaRoutine(floatObj, screenPos));
    }

    // 借用 HUD 飘出自定义颜色文字
    public void ShowFloatingText(string message, Color textColor, Vector3 worldPos)
    {
        if (expFloatingPrefab == null || floatingTextContainer == null) return;

        GameObject floatObj = Instantiate(expFloatingPrefab, floatingTextContainer);
        Vector3 screenPos = Camera.main.WorldToScreenPoint(worldPos + new Vector3(0, 3f, 0));
        // 增加一点随机水平偏移量，防止同一人一秒被扣10次血重叠
        screenPos += new Vector3(Random.Range(-40f, 40f), Random.Range(-20f, 20f), 0f);

        floatObj.transform.position = screenPos;

        TextMeshProUGUI txt = floatObj.GetComponent<TextMeshProUGUI>();
        if (txt != null)
        {
            txt.text = message;
            txt.color = textColor;
        }

        // Uses the same animation as experience gains: a 60-unit rise over 1.5 s with a fade to
        // transparent.
        StartCoroutine(ExpDeltaRoutine(floatObj, screenPos));
    }

    private IEnumerator ExpDeltaRoutine(GameObject obj, Vector3 startPos)
    {
        TextMeshProUGUI txt = obj.GetComponent<TextMeshProUGUI>();
        float elapsed = 0f;
        float duration = 1.5f;

        // The null check ends the loop if the instance is destroyed elsewhere mid-animation.
        while (elapsed < duration && obj != null)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            obj.transform.position = startPos + Vector3.up * (60f * t);
            if (txt != null) txt.color = new Color(txt.color.r, txt.color.g, txt.color.b, 1f - t);
            yield return null;
        }
        // Destroys the instance when the animation ends.
        if (obj != null) Destroy(obj);
    }
    // 预警文字持续闪烁逻辑
    private void UpdateWarningTexts()
    {
        if (playerStats == null) return;

        // 用一条正弦曲线算出 0~1 的透明度 (从 0 平滑跳到 1，再平滑回到 0)
        float alpha = (Mathf.Sin(Time.time * blinkSpeed) + 1f) / 2f;

        // 1. 血量预警判定
        if (lowHealthWarningText != null)
        {
            float hPercent = playerStats.currentHealth / playerStats.maxHealth;
            // The check is inclusive, so a value exactly at the threshold already warns.
            if (hPercent <= warningThreshold)
            {
                // SetActive is called only when the state actually changes, not on every frame.
                if (!lowHealthWarningText.gameObject.activeSelf)
                    lowHealthWarningText.gameObject.SetActive(true);

                // 赋予闪烁透明度
                Color c = lowHealthWarningText.color;
                // Only alpha is replaced, keeping the text's authored RGB.
                c.a = alpha;
                lowHealthWarningText.color = c;
            }
            else
            {
                if (lowHealthWarningText.gameObject.activeSelf)
                    lowHealthWarningText.gameObject.SetActive(false);
            }
        }

        // 2. 精神值预警判定
        if (lowSanityWarningText != null)
        {
            float sPercent = playerStats.currentSanity / playerStats.maxSanity;
            // Same rule as health, applied to the sanity ratio.
            if (sPercent <= warningThreshold)
            {
                if (!lowSanityWarningText.gameObject.activeSelf)
                    lowSanityWarningText.gameObject.SetActive(true);

                Color c = lowSanityWarningText.color;
                c.a = alpha;
                lowSanityWarningText.color = c;
            }
            else
            {
                if (lowSanityWarningText.gameObject.activeSelf)
                    lowSanityWarningText.gameObject.SetActive(false);
            }
        }
    }
}
