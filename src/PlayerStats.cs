using System;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// 玩家数值中心：生命、精神、金钱、等级经验与状态标记。其他系统直接读写这些字段，
/// 增减则走 Modify 系列方法，以便 HUD 飘字。
/// </summary>
public class PlayerStats : MonoBehaviour
{
    [Header("生命与精神")]
    public float maxHealth = 100f;
    public float currentHealth = 100f;
    public float maxSanity = 100f;
    public float currentSanity = 100f;
    public float sanityDecayPerSecond = 0.4f; // 精神值随时间流失，娱乐中不流失（约 3 分钟降到三成）

    [Header("财富与等级")]
    public long money = 10000000000L; // 开局身家百亿
    public int level = 1;
    public int currentExp = 0;
    public int maxExpToNextLevel = 100;
    public int expStepPerLevel = 50; // 每升一级，下一级所需经验增加的量

    [Header("统计")]
    public float currentPlayTime = 0f;
    public bool hasBoughtFirstItem = false;

    [Header("状态标记")]
    public bool isDead = false;
    public bool isStunned = false;
    public bool isInCombat = false;
    public bool isEntertaining = false;
    public bool isXiongDaShopUnlocked = false;
    public bool hasLobsterEffect = false;

    [Header("任务计数")]
    public int questKills = 0;
    public int questGymVisits = 0;

    [Header("HUD 头像")]
    public SkeletonDataAsset playerSkeletonData;
    public Sprite playerPortrait;

    public event Action OnLevelUp;

    private float damageReduction = 0f; // 装备防御带来的减伤比例 (0-1)
    private float stunEndTime;
    private bool isGameOver = false;
    private bool hasAppliedEquipment = false;

    void Start()
    {
        // 主菜单“继续游戏”会标记 NeedLoadSave，进入场景后由这里读档
        if (SaveManager.NeedLoadSave)
        {
            SaveManager.LoadGame();
            SaveManager.NeedLoadSave = false;
            // 存档只记录等级，升级门槛按等级补回
            maxExpToNextLevel += (level - 1) * expStepPerLevel;
        }
    }

    void Update()
    {
        // Applied on the first frame, after every Start: PlayerCombat.Start resets its current
        // damage to the base value, which would drop the bonus of gear restored from a save.
        if (!hasAppliedEquipment)
        {
            hasAppliedEquipment = true;
            RecalculateEquipmentStats();
        }

        if (isStunned && Time.time >= stunEndTime) isStunned = false;
        if (!isDead) currentPlayTime += Time.deltaTime;
        if (!isDead && !isEntertaining) ModifySanity(-sanityDecayPerSecond * Time.deltaTime);
    }

    public void ModifyHealth(float amount)
    {
        // 受伤先按装备防御减免
        if (amount < 0f) amount *= 1f - damageReduction;
        currentHealth = Mathf.Clamp(currentHealth + amount, 0f, maxHealth);

        if (UIManager.Instance != null && UIManager.Instance.hudController != null)
        {
            int shown = Mathf.RoundToInt(amount);
            if (shown < 0) UIManager.Instance.hudController.ShowFloatingText(shown.ToString(), Color.red, transform.position);
            else if (shown > 0) UIManager.Instance.hudController.ShowFloatingText($"+{shown}", Color.green, transform.position);
        }
    }

    public void ModifySanity(float amount)
    {
        currentSanity = Mathf.Clamp(currentSanity + amount, 0f, maxSanity);
    }

    public void ModifyMoney(long amount)
    {
        money += amount;
        if (UIManager.Instance != null && UIManager.Instance.hudController != null)
            UIManager.Instance.hudController.ShowMoneyChange(amount);
    }

    public void AddExp(int amount)
    {
        currentExp += amount;
        if (UIManager.Instance != null && UIManager.Instance.hudController != null)
            UIManager.Instance.hudController.ShowExpGain(amount, transform.position);

        // 可能一次连升多级：溢出的经验带入下一级
        while (currentExp >= maxExpToNextLevel)
        {
            currentExp -= maxExpToNextLevel;
            level++;
            maxExpToNextLevel += expStepPerLevel;
            currentHealth = maxHealth; // 升级回满血
            Debug.Log($"<color=yellow>[升级] 玩家升到 Lv.{level}！</color>");
            OnLevelUp?.Invoke();
        }
    }

    /// <summary>
    /// Sums the percentage bonuses of the equipped weapon, skin and vehicle and applies them on top
    /// of the base attack, attack rate and move speed; defence becomes the damage reduction.
    /// </summary>
    public void RecalculateEquipmentStats()
    {
        float attackPct = 0f, ratePct = 0f, defensePct = 0f, speedPct = 0f;
        isXiongDaShopUnlocked = false;

        InventoryManager inv = InventoryManager.Instance;
        if (inv != null)
        {
            foreach (InventorySlotData slot in new[] { inv.equippedWeapon, inv.equippedSkin, inv.equippedVehicle })
            {
                if (slot == null || slot.itemData == null) continue;
                attackPct += slot.itemData.attackBonusPct;
                ratePct += slot.itemData.attackRateBonusPct;
                defensePct += slot.itemData.defenseBonusPct;
                speedPct += slot.itemData.speedBonusPct;
            }

            // 穿着熊大皮肤时开放熊大专属商店
            if (inv.equippedSkin != null && inv.equippedSkin.itemData != null)
                isXiongDaShopUnlocked = inv.equippedSkin.itemData.skinEffect == ItemData.SkinEffectType.XiongDa;
        }

        PlayerCombat combat = GetComponent<PlayerCombat>();
        if (combat != null)
        {
            combat.currentDamage = combat.baseDamage * (1f + attackPct);
            combat.currentAttackRate = combat.baseAttackRate * (1f + ratePct);
        }

        PlayerControllerWASD move = GetComponent<PlayerControllerWASD>();
        if (move != null) move.moveSpeed = move.baseMoveSpeed * (1f + speedPct);

        damageReduction = Mathf.Clamp(defensePct, 0f, 1f);
    }

    public string GetCurrentSkinName()
    {
        InventoryManager inv = InventoryManager.Instance;
        if (inv != null && inv.equippedSkin != null && inv.equippedSkin.itemData != null)
            return inv.equippedSkin.itemData.itemName;
        return "default";
    }

    public void ApplyBossStun(float duration)
    {
        // 重叠的眩晕以最晚结束的为准
        if (Time.time + duration > stunEndTime) stunEndTime = Time.time + duration;
        isStunned = true;
        PlayerControllerWASD move = GetComponent<PlayerControllerWASD>();
        if (move != null) move.HaltMovement();
    }

    public void Die(string reason)
    {
        if (isDead) return;
        isDead = true;
        EndGame(false, reason);
    }

    public void HandleBossDefeat()
    {
        Die("你被巨型蜗牛一口吞下，百亿身家化为泡影...");
    }

    public void TriggerVictory()
    {
        EndGame(true, "你击败了巨型蜗牛！百亿人生，从此无忧！");
    }

    private void EndGame(bool isVictory, string reason)
    {
        // 结算只弹一次
        if (isGameOver) return;
        isGameOver = true;

        PlayerControllerWASD move = GetComponent<PlayerControllerWASD>();
        if (move != null) move.HaltMovement();

        // 结算面板用 unscaled 时间播放动画，世界在此冻结
        Time.timeScale = 0f;
        UIManager.Instance.ShowGameOver(isVictory, reason, currentPlayTime, level, money);
    }
}
