/*
 * Runs a paid activity building. On Start it picks one project at random from allProjects and, for
 * a gym project, rolls which stat a visit raises. Interacting pauses time and hands the project to
 * UIManager with OnPlayerSelectedProject as the callback. An affordable choice starts
 * ProcessEntertainment, which hides and freezes the player, charges the cost, waits on a mini-game
 * or a fixed delay, then calls CompleteEntertainment to restore the player and grant rewards.
 * isPlayerInside is shared by that coroutine and EjectPlayer, which can end a visit early with no
 * reward.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class EntertainmentBuilding : InteractableBase
{
    public int buildingID;

    [Header("娱乐项目配置")]
    public List<EntertainmentProject> allProjects;

    [Header("龙虾赞助秘籍池")]
    [Tooltip("把人生阅历、健身法则、武力秘籍拖到这里")]
    public List<ItemData> secretManualPool;

    private EntertainmentProject myProject;

    [Header("视觉与UI")]
    [Tooltip("可以是玩家自己思考的立绘，或者是对应建筑的立绘")]
    public Sprite portrait;

    [Header("健身房专属提升数值")]
    public int gymHealthBoost = 10;
    public float gymSpeedBoost = 0.5f;
    public float gymAttackBoost = 2.0f;

    /// <summary>
    /// Stays -1 unless Start picked a gym project; with -1 the preview text and
    /// CompleteEntertainment match none of the three branches, so no stat is raised.
    /// </summary>
    private int currentGymBoostType = -1; // 本次游戏生效的属性类型 (0=血量, 1=速度, 2=攻击)

    /// <summary>
    /// Set while a visit is in progress; ProcessEntertainment checks it after waiting, so an
    /// EjectPlayer call in between suppresses the reward.
    /// </summary>
    [HideInInspector]
    public bool isPlayerInside = false;
    protected override void Start()
    {
        base.Start();

        if (allProjects != null && allProjects.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Count-1 can be chosen; the pick is kept for this object's lifetime.
            myProject = allProjects[Random.Range(0, allProjects.Count)];

            // 动态修改健身房的描述
            if (myProject != null && myProject.projectName.Contains("健身"))
            {
                // Yields 0, 1 or 2, rolled once, so every visit to this building raises the same
                // stat.
                currentGymBoostType = Random.Range(0, 3);
                string boostText = "";
                if (currentGymBoostType == 0) boostText = $"最大生命值 +{gymHealthBoost}";
                else if (currentGymBoostType == 1) boostText = $"移动速度 +{gymSpeedBoost}";
                else if (currentGymBoostType == 2) boostText = $"基础攻击力 +{gymAttackBoost}";

                // myProject's description is replaced, so the UI opened by OnInteract lists the
                // rolled bonus at its tier-1 amount.
                myProject.description = $"<b><color=green>【健身预期收益】</color></b>\n此次特训将提升：{boostText}";
            }
        }
    }

    protected override void OnInteract()
    {
        // A building with no projects configured, or whose pick was null, ignores interaction.
        if (myProject == null) return;

        // Time stops while the menu is open; each exit of OnPlayerSelectedProject, directly or
        // through ProcessEntertainment, sets timeScale back to 1.
        Time.timeScale = 0f;
        UIManager.Instance.ShowEntertainmentUI(myProject, portrait, OnPlayerSelectedProject);
    }

    private void OnPlayerSelectedProject(EntertainmentProject project)
    {
        // A null project is the cancel result from the UI; only time is restored because nothing
        // else has changed yet.
        if (project == null)
        {
            Time.timeScale = 1f;
            return;
        }

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        PlayerStats stats = player.GetComponent<PlayerStats>();

        // Affordability is checked here, but the money is taken inside the coroutine after the
        // player is hidden.
        if (stats.money < project.cost)
        {
            Debug.Log("<color=red>钱不够，没法消费！</color>");
            Time.timeScale = 1f;
            return;
        }

        // 将整个进入过程交给协程，以便处理小游戏等待
        StartCoroutine(ProcessEntertainment(project, player, stats));
    }

    // <--- 双层渲染器隐藏方案 --->
    private void SetPlayerVisualsActive(GameObject player, bool isActive)
    {
        if (player == null) return;

        // 项目里既有 2D SpriteRenderer，也有 3D MeshRenderer
        SpriteRenderer sr = player.GetComponentInChildren<SpriteRenderer>();
        if (sr != null) sr.enabled = isActive;

        MeshRenderer mr = player.GetComponentInChildren<MeshRenderer>();
        if (mr != null) mr.enabled = isActive;
    }

    private System.Collections.IEnumerator ProcessEntertainment(EntertainmentProject project, GameObject player, PlayerStats stats)
    {
        // Time must run again before waiting, because WaitForSeconds counts scaled time and would
        // never finish at a timeScale of 0.
        Time.timeScale = 1f;
        isPlayerInside = true;

        // 1. 隐藏玩家渲染，关闭碰撞，冻结速度
        SetPlayerVisualsActive(player, false);

        // With renderers and collider off the player is neither visible nor hittable;
        // CompleteEntertainment and EjectPlayer both turn these back on.
        Collider pCol = player.GetComponent<Collider>();
        if (pCol != null) pCol.enabled = false;

        PlayerControllerWASD moveScript = player.GetComponent<PlayerControllerWASD>();
        if (moveScript != null) moveScript.HaltMovement();

        stats.isEntertaining = true;
        stats.ModifyMoney(-project.cost);

        // Tier 1 is the neutral result and is kept when there is no mini-game, so a plain timed
        // visit pays the unscaled sanity reward and a single gym boost.
        int performanceResult = 1; // 默认中等表现

        // 判断是否需要运行极简的样板小游戏
        if (project.gameType != MiniGameType.None && UIManager.Instance.miniGameController != null)
        {
            bool miniGameFinished = false;

            // StartGame gets two callbacks: the first reports the final tier and releases the wait
            // loop below, the second builds preview text for a given tier.
            UIManager.Instance.miniGameController.StartGame(
                project,
                portrait,
                // 动作回调
                (tier) => {
                    performanceResult = tier;
                    miniGameFinished = true;
                },
                // 预期收益计算回调
                (tier) => {
                    // Mirrors the scaling in CompleteEntertainment: with a sanityReward of 10,
                    // tier 0 shows +5, tier 1 +10 and tier 2 +20; zero or negative rewards show
                    // unchanged for every tier.
                    float currentSanityPrediction = project.sanityReward;
                    // 表现折算：差打半分，优秀双倍
                    if (tier == 0) currentSanityPrediction = currentSanityPrediction > 0 ? currentSanityPrediction * 0.5f : currentSanityPrediction;
                    if (tier == 2) currentSanityPrediction = currentSanityPrediction > 0 ? currentSanityPrediction * 2.0f : currentSanityPrediction;

                    string statsDesc = $"<color=#333333>精神值 {(currentSanityPrediction >= 0 ? "+" : "")}{currentSanityPrediction}</color>";

                    // Tier 0 would multiply the boost to zero, so the gym line is added only for
                    // tiers 1 and 2, e.g. a gymHealthBoost of 10 previews +10 or +20.
                    if (project.projectName.Contains("健身") && tier > 0)
                    {
                        if (currentGymBoostType == 0) statsDesc += $"\n<color=#8E44AD>最大生命值 +{gymHealthBoost * tier}</color>";
                        else if (currentGymBoostType == 1) statsDesc += $"\n<color=#8E44AD>移动速度 +{gymSpeedBoost * tier}</color>";
                        else if (currentGymBoostType == 2) statsDesc += $"\n<color=#8E44AD>攻击力 +{gymAttackBoost * tier}</color>";
                    }

                    return statsDesc;
                }
            );

            // 等待样板游戏自动或手动结束
            while (!miniGameFinished)
            {
                // Polled every frame; if the flag was cleared the loop exits and the check after
                // it skips all rewards.
                if (!isPlayerInside) break;
                yield return null;
            }
        }
        else
        {
            // 没有触发小游戏，平淡地度过这段时间
            yield return new WaitForSeconds(project.timeCost);
        }

        // 游戏结束，触发实质奖励
        if (isPlayerInside)
        {
            // The base sanityReward is passed unscaled; the tier multiplier is applied inside
            // CompleteEntertainment.
            CompleteEntertainment(player, stats, project.sanityReward, performanceResult);
        }
    }

    // 底层结算逻辑，接受成绩表现作为系数
    private void CompleteEntertainment(GameObject player, PlayerStats stats, float baseReward, int performanceResult)
    {
        // Cleared first so a later EjectPlayer call returns early instead of restoring the player
        // a second time.
        isPlayerInside = false;

        // 恢复实体显示
        SetPlayerVisualsActive(player, true);

        Collider pCol = player.GetComponent<Collider>();
        if (pCol != null) pCol.enabled = true;

        PlayerControllerWASD moveScript = player.GetComponent<PlayerControllerWASD>();
        // Movement comes back by enabling the controller component.
        if (moveScript != null) moveScript.enabled = true;

        // <--- 秘籍赠送检测逻辑 --->
        // 检测是否穿着龙虾赠送的背带裤
        bool hasSkin = false;
        // Requires both the inventory manager and an equipped skin; the item name is compared as
        // an exact string.
        if (InventoryManager.Instance != null && InventoryManager.Instance.equippedSkin != null)
        {
            if (InventoryManager.Instance.equippedSkin.itemData.itemName == "坤坤背带裤")
            {
                hasSkin = true;
            }
        }

        // 如果穿了龙虾裤，且秘籍池不为空，额外掉率一本
        if (hasSkin && InventoryManager.Instance != null && secretManualPool != null && secretManualPool.Count > 0)
        {
            // One manual is drawn uniformly per completed visit; when TryAddItem reports no room
            // it is simply not given.
            ItemData manual = secretManualPool[Random.Range(0, secretManualPool.Count)];
            if (InventoryManager.Instance.TryAddItem(manual))
            {
                Debug.Log($"<color=cyan>由于 AI 龙虾的赞助，你额外获得了一本秘籍：【{manual.itemName}】！</color>");
            }
            else
            {
                Debug.LogWarning("<color=orange>龙虾想给你发秘籍，但是你的背包已经满了！</color>");
            }
        }

        stats.isEntertaining = false;

        // 表现结算折算倍率
        float finalSanity = baseReward;
        int finalTier = performanceResult;
        // Only positive rewards are scaled, so a sanity cost is never halved or doubled by
        // performance.
        if (performanceResult == 0) finalSanity = baseReward > 0 ? baseReward * 0.5f : baseReward;
        if (performanceResult == 2) finalSanity = baseReward > 0 ? baseReward * 2.0f : baseReward;

        // 健身产出
        if (myProject != null && myProject.projectName.Contains("健身"))
        {
            // The visit counter rises on any gym completion, including tier 0, which adds no stat
            // because each boost is multiplied by finalTier.
            stats.questGymVisits++;
            if (currentGymBoostType == 0)
            {
                // Current health rises by the same amount as the maximum, so tier 2 with a boost
                // of 10 adds 20 to both.
                stats.maxHealth += gymHealthBoost * finalTier;
                stats.currentHealth += gymHealthBoost * finalTier;
            }
            else if (currentGymBoostType == 1)
            {
                if (player.GetComponent<PlayerControllerWASD>() != null)
                    player.GetComponent<PlayerControllerWASD>().baseMoveSpeed += (gymSpeedBoost * finalTier);
            }
            else if (currentGymBoostType == 2)
            {
                if (player.GetComponent<PlayerCombat>() != null)
                    player.GetComponent<PlayerCombat>().baseDamage += (gymAttackBoost * finalTier);
            }

            // 因为基础累加属于跳过了装备检查，强制执行一次总收束
            stats.RecalculateEquipmentStats();
        }

        stats.ModifySanity(finalSanity);
    }

    public void EjectPlayer()
    {
        // Does nothing unless a visit is in progress, so destroying an empty building leaves the
        // player untouched.
        if (!isPlayerInside) return;

        Debug.Log($"<color=red>[Debug] 建筑 {gameObject.name} 被摧毁，正在强制踢出玩家！</color>");
        // Stopping the coroutine ends any wait before CompleteEntertainment runs, so an ejected
        // player gets no sanity, gym boost or manual, and the cost already paid stays spent.
        StopAllCoroutines();
        isPlayerInside = false;

        if (MiniGameController.Instance != null)
        {
            // Any running mini-game is told to stop too, since the coroutine waiting on it has
            // just been stopped.
            MiniGameController.Instance.ForceStop();
        }

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            // Restores the player the same way CompleteEntertainment does but grants nothing;
            // stats is null-checked because only isEntertaining needs it.
            PlayerStats stats = player.GetComponent<PlayerStats>();

            SetPlayerVisualsActive(player, true);

            Collider pCol = player.GetComponent<Collider>();
            if (pCol != null) pCol.enabled = true;

            PlayerControllerWASD moveScript = player.GetComponent<PlayerControllerWASD>();
            if (moveScript != null) moveScript.enabled = true;

            if (stats != null) stats.isEntertaining = false;
        }
    }
}
