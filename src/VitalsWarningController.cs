/*
 * Drives two screen warning overlays, a red one from health and a purple one from sanity, together
 * with their sounds. Each frame, Update turns the stat's fraction of its maximum into an overlay
 * strength. That strength rises as the value falls below a low threshold, and the overlay's pulse
 * sound starts below a lower critical threshold. Start clears both overlays, then begins a 0.8
 * second real-time grace period during which Update does nothing. The two overlays are handled
 * separately, so one being missing or quiet does not affect the other.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 【精神体力警告系统总管】
/// 监听玩家数值，驱动红血（生命）和紫雾（精神）特效，并集成心跳与低语闪屏。
/// </summary>
public class VitalsWarningController : MonoBehaviour
{
    public PlayerStats playerStats; // 拖拽你们的玩家数据单例
    
    [Header("红血警告 (生命值)")]
    [Tooltip("低于此百分比，血边开始出现")]
    [Range(0f, 1f)] public float lowHealthThreshold = 0.35f;
    [Tooltip("低于此百分比，开始闪烁并播放心跳")]
    [Range(0f, 1f)] public float healthCriticalThreshold = 0.2f;
    public ScreenDamage healthWarning;

    [Header("紫雾警告 (精神值)")]
    [Tooltip("低于此百分比，紫雾开始出现")]
    [Range(0f, 1f)] public float lowSanityThreshold = 0.3f;
    [Tooltip("低于此百分比，开始闪烁并播放耳语")]
    [Range(0f, 1f)] public float sanityCriticalThreshold = 0.15f;
    public ScreenDamage sanityWarning;

    // 出生宽限期锁，防止读档瞬间误报
    private bool isBootingUp = true; 

    void Start()
    {
        // 初始强制清零
        if (healthWarning != null)
        {
            healthWarning.UpdateContinuousDamage(0f, false);
            if (healthWarning.bloodyFrame != null) healthWarning.bloodyFrame.enabled = false;
        }
        if (sanityWarning != null)
        {
            sanityWarning.UpdateContinuousDamage(0f, false);
            if (sanityWarning.bloodyFrame != null) sanityWarning.bloodyFrame.enabled = false;
        }
        
        StartCoroutine(BootUpGracePeriod());
    }

    /// <summary>
    /// 模组功能：防误闪保护
    /// 在游戏开始或切换大场景的瞬间，数值读取存在延迟，给个0.8秒隔离期
    /// </summary>
    private IEnumerator BootUpGracePeriod()
    {
        // A real-time wait, so the grace period still ends when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(0.8f);
        isBootingUp = false;
    }

    void Update()
    {
        // 宽限期内，或者没有 playerStats 时，静默：直接退出
        if (isBootingUp || playerStats == null) return;

        // 严防除以0
        if (playerStats.maxHealth <= 0f || playerStats.maxSanity <= 0f) return;

        // ==========================================--------------------------
        // 1. 核心生理跳动组件 (红血系统计算)
        // ==========================================--------------------------
        if (healthWarning != null)
        {
            // With the default 0.35 threshold, 25 of 100 health gives 0.25, an alpha of 1 -
            // 0.25/0.35 ≈ 0.29, and since 0.25 is above 0.2 there is no heartbeat.
            float hp_percent = playerStats.currentHealth / playerStats.maxHealth;
            
            // 是否已经跌破了该浮出血框的防线
            if (hp_percent <= lowHealthThreshold && playerStats.currentHealth > 0)
            {
                // 计算底层基础透明度
                float baseAlpha = 1f - (hp_percent / lowHealthThreshold); 
                bool triggerHeartbeat = (hp_percent <= healthCriticalThreshold);
                
                // Alpha climbs from 0 at the threshold toward 1 as health nears zero. At exactly
                // zero health, the else branch clears the overlay instead.
                healthWarning.UpdateContinuousDamage(baseAlpha, triggerHeartbeat);
                
                // 脉搏音效控制
                if (triggerHeartbeat && healthWarning.pulseSound != null)
                {
                    // The isPlaying check keeps the sound from restarting every frame.
                    if (!healthWarning.pulseSound.isPlaying) healthWarning.pulseSound.Play();
                }
                else if (!triggerHeartbeat && healthWarning.pulseSound != null)
                {
                    // 回到临界线以上，关掉音效
                    healthWarning.pulseSound.Stop(); 
                }
            }
            else
            {
                // 【健康兜底逻辑】如果大于设定阈值，彻底切断所有状态并在此终止红血
                healthWarning.UpdateContinuousDamage(0f, false);
                
                // 主动熄灭血框（防止动画残留）
                if (healthWarning.bloodyFrame != null) healthWarning.bloodyFrame.enabled = false;
                
                // 停止心跳声
                if (healthWarning.pulseSound != null) healthWarning.pulseSound.Stop(); 
            }
        }

        // ==========================================--------------------------
        // 2. 紫雾耳边控制系统 (绝对隔离，不会相互打断)
        // ==========================================--------------------------
        if (sanityWarning != null)
        {
            // Unlike health, zero sanity still counts here, so at zero the purple overlay gets
            // full alpha 1 with the whisper sound on.
            float san_percent = playerStats.currentSanity / playerStats.maxSanity;

            if (san_percent <= lowSanityThreshold)
            {
                // With the defaults, sanity 10 of 100 gives 0.1, an alpha of 1 - 0.1/0.3 ≈ 0.67,
                // and 0.1 ≤ 0.15 turns the whisper on.
                float baseAlpha = 1f - (san_percent / lowSanityThreshold);
                bool triggerSinging = (san_percent <= sanityCriticalThreshold);

                // 由于它调用的是自己的对象，它被计算后，绝无任何机会影响上面的红血 healthWarning 对象
                sanityWarning.UpdateContinuousDamage(baseAlpha, triggerSinging);

                // 耳语声安全绑定
                if (triggerSinging && sanityWarning.pulseSound != null)
                {
                    if (!sanityWarning.pulseSound.isPlaying) sanityWarning.pulseSound.Play();
                }
                else if (!triggerSinging && sanityWarning.pulseSound != null)
                {
                    // Stop runs every frame between the two thresholds, so the sound ends as soon
                    // as sanity rises above the critical line.
                    sanityWarning.pulseSound.Stop();
                }
            }
            else
            {
                // 满员兜底守护
                sanityWarning.UpdateContinuousDamage(0f, false);
                
                // Besides zeroing alpha, this disables the frame outright, as Start does.
                if (sanityWarning.bloodyFrame != null) sanityWarning.bloodyFrame.enabled = false;
                if (sanityWarning.pulseSound != null) sanityWarning.pulseSound.Stop();
            }
        }
    }
}
