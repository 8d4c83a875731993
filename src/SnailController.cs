/*
 * Runs a snail boss through three states: Chasing, Combat and Dead. While chasing, it walks toward
 * the player at a speed that grows with aliveTime, and on trigger contact it knocks NPCs and
 * enemies aside and hides the buildings it hits. Touching the player switches it to Combat and
 * runs a scripted dash sequence, which then starts a per-frame combat loop. That loop picks an
 * ultimate, a summon or a basic attack from timers, and applies the player's counterattacks to
 * tentacles before the snail. When either side's health reaches zero, ResolveCombat hands defeat
 * or victory to PlayerStats.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SnailController : MonoBehaviour
{
    [Header("追逐属性")]
    public Transform player; 
    /// <summary>
    /// Chase speed is (baseSpeed + aliveTime * speedAcceleration) * currentSpeedMultiplier. With
    /// the defaults, the snail moves at 5 units per second after 60 seconds of chasing.
    /// </summary>
    public float baseSpeed = 2f;
    public float speedAcceleration = 0.05f;
    public GameObject destroyEffectPrefab; // 撞毁时的特效预制体
    public int entityID; // 全局唯一ID，用于存档状态管理
    /// <summary>
    /// Set to maxHealth in Start. It is reduced directly by player hits in BossCombatRoutine and by
    /// ApplyDamageToBossDelayed.
    /// </summary>
    public float currentHealth;

    [Header("Boss 战斗基础属性")]
    public float maxHealth = 3000f; 
    public float bossCombatZoomSize = 10f; // Boss战时拉近的视野大小

    [Header("1. 普攻配置")]
    public float basicDamage = 15f;
    /// <summary>
    /// Used as an interval of 1 / basicAttackRate. A rate of 1 gives one swing per second; a rate
    /// of 2 gives a 0.5 s interval and a 0.5 s animation.
    /// </summary>
    public float basicAttackRate = 1f; // 攻速 (次/秒)

    [Header("2. 召唤触手配置")]
    public GameObject tentaclePrefab;
    /// <summary>
    /// Counted from the end of a summon, not its start, because the next summon time is set after
    /// the summon coroutine finishes.
    /// </summary>
    public float summonCooldown = 8f;

    [Header("3. 毁天灭地配置")]
    public float ultimateDamage = 50f;
    public float ultimateCooldown = 15f;
    /// <summary>
    /// Added to the player's next attack time and passed to ApplyBossStun, so the stun and the
    /// attack delay have the same length.
    /// </summary>
    public float ultimateStunDuration = 2f; // 大招附带的时停

    [Header("血条 UI")] 
    public GameObject healthBarRoot;
    public Image healthFill;
    public Image healthBufferFill;
    /// <summary>
    /// Lerp factor per frame for the lagging bar. At 60 fps with a value of 3, the bar closes about
    /// 5% of the remaining gap each frame.
    /// </summary>
    public float bufferSpeed = 3f;

    [Header("蜗牛音效")]
    public AudioClip sfxSnailMove;    // 蜗牛移动声
    public AudioClip sfxSnailAttack;  // 蜗牛攻击触手声
    public AudioClip sfxDestroyBuilding; // 建筑物被撞毁声
    private float snailMoveSoundTimer = 0f; // 移动音效节流计时器

    /// <summary>
    /// Values at or below 0.01 count as frozen: the move sound and the move animation are skipped
    /// while the snail is frozen.
    /// </summary>
    private float currentSpeedMultiplier = 1f; // 用于脑浆技能临时减速
    /// <summary>
    /// Holds the running StatusRoutine so a new ApplyStatus call can stop it.
    /// </summary>
    private Coroutine statusRoutine;

    // ==========================================
    // 内部运行时变量
    // ==========================================
    private enum State { Chasing, Combat, Dead }
    /// <summary>
    /// Starts in Chasing. OnTriggerEnter switches it to Combat and ResolveCombat sets Dead on
    /// victory; no code here switches it back to Chasing.
    /// </summary>
    private State currentState = State.Chasing;
    private float currentSpeed;
    /// <summary>
    /// Grows only while chasing, because Update returns before this point in any other state.
    /// </summary>
    [HideInInspector] public float aliveTime = 0f; // 追击时长，存档据此记录当前追击速度

    private SnailSpineController spine;
    private PlayerStats playerStats;
    private PlayerCombat playerCombat;
    /// <summary>
    /// Entries can become null or dead. They are pruned at the start of each combat iteration, and
    /// the player always attacks index 0.
    /// </summary>
    private List<TentacleMinion> activeTentacles = new List<TentacleMinion>();
    /// <summary>
    /// When true, Start keeps the current position instead of moving the snail 100 units to the
    /// player's left.
    /// </summary>
    [HideInInspector] public bool isLoadedFromSave = false;

    public bool IsDead() => currentState == State.Dead;

    void Start()
    {
        currentSpeed = baseSpeed;
        currentHealth = maxHealth; 
        spine = GetComponent<SnailSpineController>();
        
        if (player != null)
        {
            // Initial placement only happens in a fresh game; either load flag keeps the position
            // already set.
            if (!isLoadedFromSave && !SaveManager.NeedLoadSave)
            {
                // 初始位置：玩家左侧 100 单位
                transform.position = player.position + new Vector3(-100f, 0f, 0f);
            }
            
            playerStats = player.GetComponent<PlayerStats>();
            playerCombat = player.GetComponent<PlayerCombat>();
        }
    }

    void Update()
    {
        // ==========================================
        // 血条同步逻辑
        // ==========================================
        if (healthBarRoot != null)
        {
            // The health bar is shown only in Combat, so it is hidden during the chase and again
            // once the snail is Dead.
            bool shouldShowUI = (currentState == State.Combat);
            if (healthBarRoot.activeSelf != shouldShowUI)
            {
                healthBarRoot.SetActive(shouldShowUI);
            }

            if (shouldShowUI && healthFill != null)
            {
                // For example, 1500 of 3000 health gives a fill of 0.5.
                float targetPercent = currentHealth / maxHealth;
                healthFill.fillAmount = targetPercent; 
                
                if (healthBufferFill != null)
                {
                    // The buffer bar only lags when health falls. An increase snaps it to the
                    // target at once.
                    if (healthBufferFill.fillAmount > targetPercent)
                        healthBufferFill.fillAmount = Mathf.Lerp(healthBufferFill.fillAmount, targetPercent, Time.deltaTime * bufferSpeed);
                    else
                        healthBufferFill.fillAmount = targetPercent;
                }
            }
        }

        // Everything below runs only while chasing with a known player.
        if (player == null || currentState != State.Chasing) return;

        // ==========================================
        // 蜗牛移动音效
        // ==========================================
        if (snailMoveSoundTimer <= 0f)
        {
            // 玩家距离判断(<= 100) 与 速度是否被冻结的判断
            if (currentSpeedMultiplier > 0.01f && Vector3.Distance(transform.position, player.position) <= 100f)
            {
                AudioManager.Instance.PlaySFX(sfxSnailMove, 1f); 
            }
            // The timer resets every 2 seconds whether or not the sound played, so the distance
            // check runs at most once every 2 seconds.
            snailMoveSoundTimer = 2f; // 每隔2秒判定一次(只在条件符合时响起)
        }
        snailMoveSoundTimer -= Time.deltaTime;

        aliveTime += Time.deltaTime;
        // For example, aliveTime 40 gives 2 + 40 * 0.05 = 4, and a 0.5 slow effect halves that to
        // 2.
        currentSpeed = (baseSpeed + (aliveTime * speedAcceleration)) * currentSpeedMultiplier;

        Vector3 dir = player.position - transform.position;
        // The y component is zeroed before normalizing, so a height difference does not shorten
        // the horizontal step.
        dir.y = 0f;
        dir = dir.normalized;
        // Moves in world space, so the snail's own rotation does not bend the path.
        transform.Translate(dir * currentSpeed * Time.deltaTime, Space.World);

        if (spine != null)
        {
            // SetAnimation ignores a request for the animation already marked current, so calling
            // it every frame does not restart the move loop.
            if (currentSpeedMultiplier > 0.01f)
                spine.SetAnimation(spine.moveAnim, true);
            
            // Only the sign of dir.x matters here; values within ±0.01 leave the current facing
            // unchanged.
            spine.SetFacing(dir.x);
        }
    }

    /// <summary>
    /// Contacts are ignored outside Chasing, so collisions during combat or after death do nothing.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (currentState != State.Chasing) return;

        // ==========================================
        // 1. 撞中玩家：进入 Boss 战
        // ==========================================
        if (other.CompareTag("Player"))
        {
            Debug.Log("<color=red>蜗牛追上玩家！拉开距离进入 Boss 战！</color>");
            // The state changes before the dash starts, so further triggers during the sequence
            // fall through the guard above.
            currentState = State.Combat;
            StartCoroutine(DashAndStartBossRoutine());
        }
        // ==========================================
        // 2. 撞中建筑物：啃噬摧毁
        // ==========================================
        else if (other.CompareTag("Building"))
        {
            // 仅仅在 100 距离内才发出摧毁声 
            if (Vector3.Distance(transform.position, player.position) <= 100f && AudioManager.Instance != null && sfxDestroyBuilding != null)
            {
                AudioManager.Instance.PlaySFX(sfxDestroyBuilding, 1f);
            }

            // 1. 生成摧毁特效
            if (destroyEffectPrefab != null)
            {
                // The effect spawns at the building's position, not the snail's.
                Instantiate(destroyEffectPrefab, other.transform.position, Quaternion.identity);
            }

            // ==========================================
            // 核心逻辑：根据碰到的物体类型执行不同的隐藏逻辑
            // ==========================================
            // 优先尝试获取娱乐建筑
            EntertainmentBuilding ent = other.GetComponent<EntertainmentBuilding>();
            // Checks the collider's object, then its parents, then its children, so the collider
            // can sit anywhere in the building hierarchy.
            if (ent == null) ent = other.GetComponentInParent<EntertainmentBuilding>();
            if (ent == null) ent = other.GetComponentInChildren<EntertainmentBuilding>();

            if (ent != null)
            {
                // 如果玩家正站在游戏机里，强制提前弹出并重置摄像机
                if (ent.isPlayerInside)
                {
                    // The player is taken out of the building before its object is deactivated
                    // below.
                    ent.EjectPlayer();
                }
                
                // 只隐藏它的父物体 (Root 动态加载容器)
                if (ent.transform.parent != null)
                    ent.transform.parent.gameObject.SetActive(false);
                else
                    ent.gameObject.SetActive(false);
            }
            else
            {
                // 处理商铺建筑：隐藏其父物体
                StoreBuilding anyStore = other.GetComponent<StoreBuilding>();
                if (anyStore == null) anyStore = other.GetComponentInParent<StoreBuilding>();
                if (anyStore == null) anyStore = other.GetComponentInChildren<StoreBuilding>();

                // A store without a parent is not hidden through this branch; the else branch then
                // deactivates only the collided object.
                if (anyStore != null && anyStore.transform.parent != null)
                {
                    anyStore.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    // 兜底隐藏自身碰撞体
                    other.gameObject.SetActive(false);
                }
            }
        }
        // ==========================================
        // 3. 撞中 NPC & 随机敌人：向后弹飞
        // ==========================================
        else if (other.CompareTag("NPC") || other.CompareTag("Enemy"))
        {
            // 计算从蜗牛指向目标的单位方向
            Vector3 pushBackDir = other.transform.position - transform.position;
            // Flattened before normalizing, so the push vector keeps unit length when the target is
            // above or below.
            pushBackDir.y = 0f; // 压平方向向量，防止被弹飞到天上
            pushBackDir = pushBackDir.normalized;

            // 获取交互基类（NPC通常挂载此脚本）
            InteractableBase interactable = other.GetComponent<InteractableBase>();
            // Both components are checked independently, so an object carrying both receives two
            // knock-away calls.
            if (interactable != null)
            {
                interactable.TriggerKnockAway(pushBackDir);
            }

            // 获取敌人状态机（部分敌人采用EnemyAI体系）
            EnemyAI enemy = other.GetComponent<EnemyAI>();
            if (enemy != null)
            {
                enemy.TriggerKnockAway(pushBackDir);
            }
        }
    }

    /// <summary>
    /// Scripted opening of the fight. It sets the combat flags and makes enemies flee, then dashes
    /// the player 22 units away over 1 s. After a 0.2 s pause, the snail lunges in 0.4 s to 30
    /// units beside the player while the camera zooms. Both sides are turned to face each other,
    /// and after 0.5 s the combat loop starts.
    /// </summary>
    private IEnumerator DashAndStartBossRoutine()
    {
        // 开启 Boss 战模式
        if (playerCombat != null) playerCombat.isBossCombat = true;

        // 解除所有角色的建筑淡出
        BuildingFader.DisableCharacterFadesForBoss();

        // 所有敌人逃离 Boss
        foreach (EnemyAI enemy in FindObjectsByType<EnemyAI>())
        {
            if (enemy != null)
            {
                enemy.FleeFromBoss();
            }
        }

        PlayerControllerWASD playerMove = player.GetComponent<PlayerControllerWASD>();
        PlayerSpineController playerSpine = player.GetComponent<PlayerSpineController>();
        if (playerMove != null)
        {
            playerMove.HaltMovement(); // 清除残留速度，防止打斗时滑步
        }

        playerStats.isInCombat = true;

        // ==========================================
        // Act 1: 玩家冲刺拉开距离
        // ==========================================
        Vector3 dashDir = player.position - transform.position;
        dashDir.y = 0f;
        dashDir = dashDir.normalized;
        // When snail and player share the same x and z, the normalized vector is zero, so the dash
        // falls back to the right.
        if (dashDir == Vector3.zero) dashDir = Vector3.right; 

        // 切换冲刺动画
        if (playerSpine != null)
        {
            // The player faces right (ScaleX 1) when dashing toward positive x, otherwise left.
            playerSpine.skeletonAnimation.skeleton.ScaleX = dashDir.x > 0 ? 1 : -1;
            playerSpine.SetAnimation(playerSpine.moveAnim, true); 
        }

        Vector3 startPos = player.position;
        // For example, with the player at x=0 and the snail at x=-5, dashDir is (1,0,0) and the
        // dash ends at x=22.
        Vector3 targetPos = startPos + (dashDir * 22f);
        float dashTime = 1f;
        float elapsed = 0f;

        while (elapsed < dashTime)
        {
            // elapsed / dashTime stays below 1 inside the loop, so the line after the loop sets
            // the exact end point.
            player.position = Vector3.Lerp(startPos, targetPos, elapsed / dashTime);
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        player.position = targetPos; // 确保精准落位

        // 切回待机动画
        if (playerSpine != null)
        {
            float snailXDiff = transform.position.x - player.position.x;
            // After the dash, the player turns back toward the snail.
            playerSpine.skeletonAnimation.skeleton.ScaleX = snailXDiff > 0 ? 1 : -1;
            playerSpine.SetAnimation(playerSpine.idleAnim, true);
        }

        yield return new WaitForSeconds(0.2f); // 玩家先“气喘”一下，然后蜗牛才开始反扑

        // ==========================================
        // Act 2: 蜗牛快速冲到玩家身旁 (0.4s)
        // ==========================================
        float preferredDir = transform.position.x > player.position.x ? 1f : -1f;
        
        // preferredDir keeps the snail on the side it already occupies. For example, with the
        // player at x=22 and the snail at x=-5, it is -1 and the target is x=-8. The snail keeps
        // its own height and takes the player's z.
        Vector3 snailStartPos = transform.position;
        Vector3 snailTargetPos = new Vector3(player.position.x + (preferredDir * 30f), transform.position.y, player.position.z); 
        
        // 同步拉近摄像机缩放
        if (playerCombat.vcam != null)
        {
            // The zoom is applied in one step at the start of the lunge, not blended.
            playerCombat.vcam.Lens.OrthographicSize = bossCombatZoomSize;
        }

        float snailDashTime = 0.4f;
        float snailElapsed = 0f;
        while (snailElapsed < snailDashTime)
        {
            snailElapsed += Time.deltaTime;
            // Here elapsed grows before the Lerp, so the last step can pass a t above 1.
            // Vector3.Lerp clamps it, and the position is snapped afterwards anyway.
            transform.position = Vector3.Lerp(snailStartPos, snailTargetPos, snailElapsed / snailDashTime);
            yield return null;
        }

        transform.position = snailTargetPos;

        // 强制脸朝对方
        if (playerSpine != null)
        {
            // The player's ScaleX takes the snail's side, and the snail gets the opposite sign, so
            // the two face each other.
            playerSpine.skeletonAnimation.skeleton.ScaleX = preferredDir;
        }
        if (spine != null)
        {
            spine.SetFacing(-preferredDir); 
        }

        yield return new WaitForSeconds(0.5f); // 给双方 0.5 秒拉开架势

        // 启动战斗循环
        StartCoroutine(BossCombatRoutine());
    }

    /// <summary>
    /// Runs one iteration per frame until either side's health reaches zero. Each iteration
    /// performs at most one snail action, in the priority order ultimate, summon, basic attack.
    /// Then, if the player's cooldown has passed, it applies one player hit.
    /// </summary>
    private IEnumerator BossCombatRoutine()
    {
        currentState = State.Combat;
        
        playerStats.isInCombat = true;

        // 抹除由于跑演出带来的任何滑步末速度
        PlayerControllerWASD playerMove = player.GetComponent<PlayerControllerWASD>();
        if (playerMove != null)
        {
            playerMove.HaltMovement();
        }

        // The first summon is due 3 s after the loop starts, the first ultimate at 10 s, and the
        // first basic attack at 1 s.
        float nextSummonTime = Time.time + 3f; // 开局3秒后第一次召唤
        float nextUltimateTime = Time.time + 10f;
        float nextBasicAttackTime = Time.time + 1f;

        // 玩家攻击已冷却完毕时，开战后 0.1 秒即可出手
        if (playerCombat.nextAvailableAttackTime <= Time.time)
        {
            // A player cooldown that is still running is left as is; only an attack that is
            // already ready gets delayed to 0.1 s.
            playerCombat.nextAvailableAttackTime = Time.time + 0.1f; 
        }

        // Also exits when the player is killed by the ultimate or by delayed basic-attack damage.
        while (currentHealth > 0f && playerStats.currentHealth > 0f)
        {
            // 1. 清理死亡的触手引用
            activeTentacles.RemoveAll(t => t == null || t.IsDead());

            // 2. 优先级 1: 触发大招 (毁天灭地)
            if (Time.time >= nextUltimateTime)
            {
                // This waits for the whole ultimate, about 1.5 s, so the player's counterattack
                // step below does not run during it.
                yield return StartCoroutine(ExecuteUltimate());
                // The cooldown counts from the end of the ultimate. For example, an ultimate
                // starting at t=10 ends near t=11.5, so the next is due near t=26.5.
                nextUltimateTime = Time.time + ultimateCooldown;
                // 大招释放后重置普攻CD，避免瞬间补刀
                nextBasicAttackTime = Time.time + (1f / basicAttackRate);
            }
            // 3. 优先级 2: 触发召唤
            else if (Time.time >= nextSummonTime)
            {
                yield return StartCoroutine(ExecuteSummon());
                nextSummonTime = Time.time + summonCooldown;
                nextBasicAttackTime = Time.time + (1f / basicAttackRate);
            }
            // 4. 优先级 3: 普通推挤攻击
            else if (Time.time >= nextBasicAttackTime)
            {
                // The damage from this attack lands later, through ApplyDamageToPlayerDelayed. The
                // check below therefore sees only damage from earlier hits.
                ExecuteBasicAttack();
                AudioManager.Instance.PlaySFX(sfxSnailAttack, 1f); // 蜗牛触手攻击声
                nextBasicAttackTime = Time.time + (1f / basicAttackRate);
                
                // 普攻如果打死了玩家，立刻抽身结算
                if (playerStats.currentHealth <= 0f) break;
            }

            // 5. 玩家反击逻辑 (保持玩家打击体验与自动攻击一致)
            if (Time.time >= playerCombat.nextAvailableAttackTime)
            {
                // The player's interval is 1 / currentAttackRate; a rate of 2 gives one hit every
                // 0.5 s.
                playerCombat.nextAvailableAttackTime = Time.time + (1f / playerCombat.currentAttackRate);
                if (activeTentacles.Count > 0)
                {
                    // 先攻击列表中第一条触手
                    TentacleMinion target = activeTentacles[0];
                    // The oldest surviving tentacle takes the hit. A tentacle killed here stays in
                    // the list until pruning at the start of the next iteration.
                    target.TakeDamage(playerCombat.currentDamage);
                    
                    playerCombat.TriggerAttackVisualsBoss(target.transform, target.IsDead());
                }
                else
                {
                    // 触手被清理光了，玩家转头全心攻击蜗牛本体
                    currentHealth -= playerCombat.currentDamage;
                    
                    // The state is still Combat here, so a lethal hit is read from the health.
                    playerCombat.TriggerAttackVisualsBoss(transform, currentHealth <= 0f);
                }
            }

            // Yields one frame so the loop re-evaluates its timers against the next Time.time.
            yield return null; 
        }

        // 结算战局结果
        ResolveCombat();
    }

    // ==========================================
    // 战斗动作与特效
    // ==========================================
    private void ExecuteBasicAttack()
    {
        // The swing animation is stretched to one attack interval, and damage is scheduled at 40%
        // of it. With a rate of 1, the hit lands 0.4 s after the swing starts.
        float animDur = 1f / basicAttackRate;
        if (spine != null)
        {
            spine.PlayCombatAnim(spine.basicAttackAnim, animDur);
        }
        StartCoroutine(ApplyDamageToPlayerDelayed(basicDamage, animDur * 0.4f));
    }

    private IEnumerator ExecuteSummon()
    {
        Debug.Log("<color=cyan>蜗牛尝试召唤普通触手...</color>");
        
        // 容错处理：捕获动画系统可能抛出的错误（如果 Spine 动画名不匹配），防止中断协程
        try
        {
            // C# does not allow yield return inside a try block that has a catch clause. So only
            // the animation call is guarded, and the waits come after the block.
            if (spine != null)
            {
                spine.PlayCombatAnim(spine.summonAnim, 1f);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogWarning($"播放召唤动画时出错，但不影响召唤逻辑：{e.Message}");
        }
        
        // A summon takes 1 s in total: 0.5 s before the spawn and 0.5 s after it.
        yield return new WaitForSeconds(0.5f);

        // 召唤普通触手 (TentacleMinion)
        if (tentaclePrefab != null)
        {
            // The spawn point is random within ±10 units on x and z around the player, and 2 units
            // above.
            Vector3 spawnPos = player.position + new Vector3(Random.Range(-10f, 10f), 2f, Random.Range(-10f, 10f));
            GameObject t = Instantiate(tentaclePrefab, spawnPos, Quaternion.identity);
            // If the prefab has no TentacleMinion, a null entry is added here, and the next
            // pruning pass removes it.
            activeTentacles.Add(t.GetComponent<TentacleMinion>());
            Debug.Log($"<color=green>普通触手召唤成功！</color>");
        }
        else
        {
            Debug.LogWarning($"<color=red>无法召唤：蜗牛的 Tentacle Prefab 槽位为空！</color>");
        }

        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// The animation is stretched to 1.5 s. The hit and the stun land at 0.7 s, followed by three
    /// tentacles and a 0.8 s wait, so the coroutine also lasts about 1.5 s.
    /// </summary>
    private IEnumerator ExecuteUltimate()
    {
        if (spine != null)
        {
            spine.PlayCombatAnim(spine.ultimateAnim, 1.5f);
        }
        yield return new WaitForSeconds(0.7f);

        // 全屏大招直接扣除玩家大量生命
        playerStats.ModifyHealth(-ultimateDamage);
        
        // 强制时停 (推迟玩家下次攻击)
        playerCombat.nextAvailableAttackTime += ultimateStunDuration;
        // 玩家晕眩时长与时停一致
        playerStats.ApplyBossStun(ultimateStunDuration);

        // 大招余波召唤数只触手
        if (tentaclePrefab != null)
        {
            // Spawns three tentacles, each placed independently within the same ±10 unit range as
            // a normal summon.
            for (int i = 0; i < 3; i++)
            {
                Vector3 spawnPos = player.position + new Vector3(Random.Range(-10f, 10f), 2f, Random.Range(-10f, 10f));
                GameObject t = Instantiate(tentaclePrefab, spawnPos, Quaternion.identity);
                activeTentacles.Add(t.GetComponent<TentacleMinion>());
            }
        }

        yield return new WaitForSeconds(0.8f);
    }

    // ==========================================
    // 战斗与胜负判定 
    // ==========================================
    private void ResolveCombat()
    {
        // The combat flag is cleared for both outcomes before the winner is decided.
        playerStats.isInCombat = false;

        // The player's death is checked first, so if both sides reach zero together, the player's
        // defeat is the result.
        if (playerStats.currentHealth <= 0f)
        {
            // 玩家死亡
            playerStats.HandleBossDefeat();
        }
        else if (currentHealth <= 0f)
        {
            // 玩家胜利！
            currentState = State.Dead;
            // The death animation plays once, without looping.
            if (spine != null) spine.SetAnimation(spine.deathAnim, false);
            StartCoroutine(BossDeathRoutine());
        }
    }

    private IEnumerator BossDeathRoutine()
    {
        // Waits one frame before notifying the player's components.
        yield return null;
        Debug.Log("<color=yellow>蜗牛死亡，通知玩家胜利！</color>");

        // 通知玩家自身战斗组件战斗结束
        if (playerCombat != null)
        {
            playerCombat.isBossCombat = false;
            playerCombat.RestoreWorld();
        }
        BuildingFader.isBossFightActive = false;

        // 触发胜利逻辑
        if (playerStats != null)
        {
            playerStats.TriggerVictory();
        }
    }

    // ==========================================
    // 状态与延迟结算
    // ==========================================

    // 应用状态的外部接口 (例如被玩家脑浆子弹减速)
    public void ApplyStatus(float speedMult, float duration)
    {
        // Stopping the previous routine means the newest effect's multiplier and duration fully
        // replace the old ones.
        if (statusRoutine != null) StopCoroutine(statusRoutine);
        statusRoutine = StartCoroutine(StatusRoutine(speedMult, duration));
    }

    /// <summary>
    /// Overlapping calls share one multiplier; a new effect stops the running routine, so an
    /// earlier timer cannot restore 1 while a later effect is still running.
    /// </summary>
    private IEnumerator StatusRoutine(float speedMult, float duration)
    {
        currentSpeedMultiplier = speedMult;
        
        // The stun animation plays only for an effectively frozen multiplier (0.01 or below).
        if (speedMult <= 0.01f && spine != null)
        {
            spine.SetAnimation(spine.stunAnim, true);
        }
        
        yield return new WaitForSeconds(duration);
        
        currentSpeedMultiplier = 1f;
        // The move loop is restored only while still chasing, so an effect that ends during combat
        // does not override combat animations.
        if (spine != null && currentState == State.Chasing)
        {
            spine.SetAnimation(spine.moveAnim, true);
        }
    }

    /// <summary>
    /// State and health are checked again after the delay, so a hit scheduled before the fight
    /// ended is dropped.
    /// </summary>
    private IEnumerator ApplyDamageToPlayerDelayed(float damage, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (currentState == State.Combat && playerStats.currentHealth > 0f)
        {
            playerStats.ModifyHealth(-damage);
        }
    }

    private IEnumerator ApplyDamageToBossDelayed(float damage, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Damage is dropped if combat has ended or health is already gone. A lethal hit resolves
        // the fight immediately instead of waiting for the combat loop.
        if (currentState == State.Combat && currentHealth > 0f)
        {
            currentHealth -= damage;
            if (currentHealth <= 0f) ResolveCombat();
        }
    }

    private IEnumerator ApplyDamageToTentacleDelayed(TentacleMinion tentacle, float damage, float delay)
    {
        yield return new WaitForSeconds(delay);
        // The tentacle can be destroyed or killed during the delay, so it is checked again before
        // damage is applied.
        if (tentacle != null && !tentacle.IsDead())
        {
            tentacle.TakeDamage(damage);
        }
    }
}
