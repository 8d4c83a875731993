/*
 * Runs one enemy through a state machine driven from Update. Idle waits until the player is within
 * aggroRadius. Chase joins the shared PlayerCombat queue, and the enemy at its head either walks
 * closer or dashes to an 8-unit duel spot; AutoCombatRoutine then trades timed hits until one side
 * reaches zero health. Return walks back to the spawn point once the player gets far enough away.
 * Flee and knock-away move the transform directly with the agent disabled. Death pays money,
 * experience and a kill count through PlayerStats, then hides the object after two seconds.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;

public class EnemyAI : MonoBehaviour
{
    [Header("数据配置")]
    public EnemyData myData;

    [Header("视觉提示")]
    public GameObject alertIcon;

    [Header("血条 UI")]
    public GameObject healthBarRoot;
    public UnityEngine.UI.Image healthFill;
   
    public UnityEngine.UI.Image healthBufferFill;
    public float bufferSpeed = 3f; // 缓冲条的减少速度

    /// <summary>
    /// Dead is also used for knocked-away enemies, so IsDead reports true for them even though no
    /// reward was paid.
    /// </summary>
    private enum State { Idle, Chase, Return, Combat, Dead, Flee }
    private State currentState = State.Idle;

    private Transform playerTransform;
    private PlayerStats playerStats;
    private PlayerCombat playerCombat;
    private EnemySpineController spine;
    private Vector3 spawnPoint;

    /// <summary>
    /// Public so that save loading can write it before Start runs; any value above zero survives
    /// Start in place of full health.
    /// </summary>
    public float currentHealth;
    private NavMeshAgent agent;
    public float currentMaxHealth;
    /// <summary>
    /// Set once in Start from base damage plus time growth; PerformEnemyAttack passes it to the
    /// bullet and subtracts it from the player.
    /// </summary>
    [HideInInspector] public float currentDamage;
    public bool IsDead() => currentState == State.Dead;

    void Start()
    {
        if (alertIcon != null) alertIcon.SetActive(false);

        // Runs before spawnPoint is recorded, so a lifted enemy also returns to the lifted height.
        if (transform.position.y <= 0.1f)
        {
            transform.position = new Vector3(transform.position.x, 0.5f, transform.position.z);
        }

        spine = GetComponent<EnemySpineController>();
        agent = GetComponent<NavMeshAgent>();
        if (agent != null)
        {
            agent.speed = myData.moveSpeed;
            // The agent only moves the body; facing is shown by flipping the Spine ScaleX, so the
            // agent must not rotate the transform or realign its up axis.
            agent.updateRotation = false; 
            agent.updateUpAxis = false;   
        }
        
        // 读档还原的敌人在 Start 之前已被写入存档血量，新生成的为 0
        float savedHealth = currentHealth;

        // 记录生成蜗仔的游戏分钟数
        if (myData != null)
        {
            // 将当前游戏时间从 秒转换为 分钟
            float gameMinutes = Time.time / 60f;
            
            // 计算当前蜗仔应该获得的血量和攻击力加成 (游戏分钟数 * 每分钟增量)
            float healthBonus = gameMinutes * myData.healthGrowthPerMinute;
            float attackBonus = gameMinutes * myData.attackGrowthPerMinute;

            // 通过临时变量记录它们本次的专属数值
            currentMaxHealth = myData.maxHealth + healthBonus;
            // Growth uses time since the game started, so later spawns are tougher: at Time.time
            // 180 s with default data, gameMinutes is 3, max health is 50 + 3 × 10 = 80 and damage
            // is 5 + 3 × 1 = 8.
            currentHealth = currentMaxHealth;
            
            currentDamage = myData.damage + attackBonus;
        }

        // 记录生成点，并按难度系数设置血量
        spawnPoint = transform.position;
        // The difficulty multiplier scales max health only, after growth is added; currentDamage
        // is left unscaled.
        currentMaxHealth *= myData.difficultyMultiplier;
        // A saved value of 0 cannot be told apart from a fresh spawn, so it gets full health.
        currentHealth = savedHealth > 0 ? savedHealth : currentMaxHealth;

        // The player is looked up once by tag; if none is found, playerTransform stays null and
        // Update never gets past the Flee and state-machine guards.
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            playerTransform = playerObj.transform;
            playerStats = playerObj.GetComponent<PlayerStats>();
            playerCombat = playerObj.GetComponent<PlayerCombat>();
        } 
    }

    void Update()
    {
        // 血条仅在战斗状态显示，并刷新填充比例
        if (healthBarRoot != null)
        {
            // The bar is visible only while dueling, so it hides as soon as the state leaves
            // Combat, including on death.
            bool shouldShow = (currentState == State.Combat);
            if (healthBarRoot.activeSelf != shouldShow) healthBarRoot.SetActive(shouldShow);

            if (shouldShow && healthFill != null)
            {
                // For example, 40 of 80 health gives 0.5. The main fill snaps to this value while
                // the buffer fill trails behind it.
                float targetRatio = currentHealth / currentMaxHealth;
                healthFill.fillAmount = targetRatio;

                // 双层缓冲动画逻辑
                if (healthBufferFill != null)
                {
                    // Lerp by deltaTime × bufferSpeed closes a fraction of the gap each frame: at
                    // 60 fps and speed 3, about 5 percent. The buffer therefore eases toward the
                    // main fill and never overshoots it.
                    if (healthBufferFill.fillAmount > targetRatio)
                    {
                        // 缩减时：缓冲条慢慢跟随主血条
                        healthBufferFill.fillAmount = Mathf.Lerp(healthBufferFill.fillAmount, targetRatio, Time.deltaTime * bufferSpeed);
                    }
                    else
                    {
                        // 加血时：缓冲条瞬间跟随（因为血量变多了，没必要做缩减动画）
                        healthBufferFill.fillAmount = targetRatio;
                    }
                }
            }
        }

        // The health bar logic above still runs for dead enemies, which lets it hide the bar.
        if (currentState == State.Dead) return;

        UpdateAnimationsAndFacing();

        // Flee 状态下，成群结队飞速飘逸溜走
        if (currentState == State.Flee)
        {
            if (playerTransform != null)
            {
                Vector3 directionAway = transform.position - playerTransform.position;
                directionAway.y = 0f;
                directionAway = directionAway.normalized;
                // If the enemy stands exactly on the player in x and z, the normalized vector is
                // zero; this fallback keeps the flight moving.
                if (directionAway == Vector3.zero) directionAway = Vector3.right;

                // 向后狂奔逃跑
                transform.Translate(directionAway * myData.moveSpeed * 3.0f * Time.deltaTime, Space.World);

                // 跑太远后自动隐藏
                if (Vector3.Distance(transform.position, playerTransform.position) > 100f)
                {
                    // Deactivating fires OnDisable, which removes this enemy from the combat
                    // queue.
                    gameObject.SetActive(false);
                }
            }
            // Flee never reaches the agent code below, because the agent was disabled when fleeing
            // began.
            return; 
        }

        // While dueling, position and timing belong to the dash and combat coroutines, so Update
        // leaves the agent alone.
        if (playerTransform == null || currentState == State.Combat || agent == null) return;

        // 如果蜗仔被箱子/矿井物理弹飞，导致 NavMeshAgent 脱离了平面，先强制复位
        if (!agent.isOnNavMesh)
        {
            // Recovery: the enemy snaps to the nearest NavMesh point within 2 units and skips
            // pathing this frame. If no point is found, it retries every frame.
            agent.velocity = Vector3.zero;
            NavMeshHit hit;
            // 尝试在当前位置附近 2 米内找回寻路点
            if (NavMesh.SamplePosition(transform.position, out hit, 2.0f, NavMesh.AllAreas))
            {
                transform.position = hit.position;
                agent.Warp(hit.position); // 瞬间传送回主路的正确位置
            }
            return; // 还没找回平面前，不执行寻路
        }

        // Aggro uses flat x/z distance to the player's center. Leashing and chasing use
        // interactionDistance below, which is 3D and measured to the player collider's surface
        // when one exists.
        Vector2 enemyPos = new Vector2(transform.position.x, transform.position.z);
        Vector2 playerPos = new Vector2(playerTransform.position.x, playerTransform.position.z);
        float distanceToPlayerCenter = Vector2.Distance(enemyPos, playerPos);

        // ==========================================
        // 计算与玩家贴脸时的精准真实距离
        // ==========================================
        float interactionDistance = Vector3.Distance(transform.position, playerTransform.position);
        Collider playerCollider = playerTransform.GetComponent<Collider>();
        if (playerCollider != null)
        {
            // 改为计算到玩家碰撞体表面最近点的距离
            interactionDistance = Vector3.Distance(transform.position, playerCollider.ClosestPoint(transform.position));
        }

        switch (currentState)
        {
            case State.Idle:
                agent.isStopped = true;
                agent.velocity = Vector3.zero;
                // playerStats is used here without a null check. A stunned player cannot be
                // noticed, so the enemy stays idle.
                if (distanceToPlayerCenter <= myData.aggroRadius && !playerStats.isStunned)
                {
                    // 发现玩家瞬间触发严厉的快速警戒音效！
                    if (myData.alertSFX != null)
                    {
                        AudioManager.Instance.PlaySFX(myData.alertSFX, 1.0f);
                    }
                    // 触发头上的警戒提示表情
                    if (alertIcon != null)
                    {
                        alertIcon.SetActive(true);
                        // 1.5秒后自动隐藏
                        StartCoroutine(HideAlertIconRoutine());
                    }

                    // The coroutine is started before the state changes, so the icon hides 1.5 s
                    // later unless StopAllCoroutines cancels it first.
                    currentState = State.Chase;
                }
                break;

            case State.Chase:
                if (agent.isStopped) agent.isStopped = false;

                // 使用玩家表面距离来判断脱战
                if (interactionDistance > myData.aggroRadius * 1.5f && playerCombat.currentTarget != this)
                {
                    // The player's current target never leashes. With aggroRadius 6, any other
                    // enemy gives up beyond 9 units and leaves the queue.
                    playerCombat.RemoveFromCombatQueue(this);
                    currentState = State.Return;
                    // Returning here skips HandleChaseAndQueue, so the enemy does not rejoin the
                    // queue in the same frame.
                    return;
                }

                // 执行追击与阵型排列
                HandleChaseAndQueue(interactionDistance);
                break;
       
            case State.Return:
                agent.isStopped = false;
                // The destination is reissued every frame of Return.
                agent.SetDestination(spawnPoint);

                Vector2 targetSpawnPos = new Vector2(spawnPoint.x, spawnPoint.z);
                float pathDist = Vector2.Distance(enemyPos, targetSpawnPos);

                // return 状态到达寻路点的判定门槛
                // 如果离终点小于 3.0f（比贴脸更近），或者仅剩最后一小段时卡住了，才判定到家
                if (!agent.pathPending && (pathDist <= 3.0f || (pathDist <= 6.0f && agent.velocity.magnitude < 0.4f)))
                {
                    // Home is reached within 3 units, or within 6 units when speed has dropped
                    // below 0.4 (stuck near the end). pathPending prevents a stale zero velocity
                    // before the path exists from counting as stuck.
                    agent.ResetPath();
                    agent.velocity = Vector3.zero;
                    currentState = State.Idle;
                }
                break;
        }
    }

    /// <summary>
    /// Hides the alert icon 1.5 s after Idle spots the player.
    /// </summary>
    private IEnumerator HideAlertIconRoutine()
    {
        yield return new WaitForSeconds(1.5f);
        if (alertIcon != null) alertIcon.SetActive(false);
    }

    // ==========================================
    // 每一帧计算速度/方向来更新 Spine 动画与朝向
    // ==========================================
    private void UpdateAnimationsAndFacing()
    {
        // Called every frame for living enemies. It picks the Flee, Combat or movement branch and
        // falls back to idle.
        if (spine == null) return;

        // 分支 A：当处于逃跑（Flee）状态时，强制播放跑步动画，朝向背离玩家的反方向
        if (currentState == State.Flee && playerTransform != null)
        {
            spine.SetAnimation(spine.moveAnim, true);

            Vector3 directionAway = (transform.position - playerTransform.position).normalized;
            spine.SetFacing(directionAway.x);
            return;
        }

        // 分支 B：当处于战斗状态时，只翻转朝向玩家（动画由 AutoCombatRoutine 专门控制）
        if (currentState == State.Combat && playerTransform != null)
        {
            // In Combat only the facing is set here; idle and attack animations come from
            // AutoCombatRoutine and PlayAttackAnimation.
            spine.SetFacing(playerTransform.position.x - transform.position.x);
            return;
        }

        // 其余状态（正常追击、返回、闲逛）：只要有真实物理移动速度就播放跑步动画
        if (agent != null && agent.velocity.magnitude > 0.1f)
        {
            // Agent velocity both triggers the run animation and decides facing. The 0.1 threshold
            // keeps tiny drift from counting as movement.
            spine.SetAnimation(spine.moveAnim, true);
            spine.SetFacing(agent.velocity.x);
            return;
        }

        if (currentState != State.Combat)
        {
            spine.SetAnimation(spine.idleAnim, true);
        }
    }

    /// <summary>
    /// Runs the duel loop, checking both sides' timers every frame. Each attack's damage lands in
    /// its own coroutine after 40 percent of the attacker's interval. With attackRate 2, the
    /// interval is 0.5 s and damage lands 0.2 s after the swing starts. The player's movement is
    /// halted, and the fight ends when either health reaches zero or the state leaves Combat.
    /// </summary>
    private IEnumerator AutoCombatRoutine()
    {
        currentState = State.Combat;
        playerStats.isInCombat = true;

        PlayerControllerWASD pControl = playerTransform.GetComponent<PlayerControllerWASD>();
        if (pControl != null) pControl.HaltMovement();

        if (spine != null) spine.SetAnimation(spine.idleAnim, true);

        float myNextAttackTime = Time.time + 0.3f;
        // The enemy's first swing waits 0.3 s. A player timer that has already elapsed is moved to
        // 0.1 s, so the player swings first.
        if (playerCombat.nextAvailableAttackTime <= Time.time)
            playerCombat.nextAvailableAttackTime = Time.time + 0.1f;

        while (currentHealth > 0 && playerStats.currentHealth > 0 && currentState == State.Combat)
        {
            // 1. 敌人攻击
            if (Time.time >= myNextAttackTime)
            {
                float actualDuration = 1.0f / myData.attackRate;

                if (spine != null)
                {
                    spine.PlayAttackAnimation(actualDuration);
                }

                // 开启 0.4 倍伤害时长的【独立延迟协程】来精准对齐特效与扣血判定
                StartCoroutine(PerformEnemyAttack(actualDuration * 0.4f));

                myNextAttackTime = Time.time + actualDuration;
                // Damage is still pending at this point, so this check only catches a player
                // already at zero.
                if (playerStats.currentHealth <= 0) break;
            }

            // 2. 玩家攻击
            if (Time.time >= playerCombat.nextAvailableAttackTime)
            {
                // nextAvailableAttackTime lives on PlayerCombat and is shared, so setting it here
                // paces the player's attacks.
                playerCombat.nextAvailableAttackTime = Time.time + (1.0f / playerCombat.currentAttackRate);
                float playerActualDuration = 1.0f / playerCombat.currentAttackRate; // 缓存玩家当前实际攻击间隔

                playerCombat.TriggerAttackVisuals(this);
                StartCoroutine(ApplyPlayerDamageDelayed(playerCombat.currentDamage, playerActualDuration * 0.4f));
            }

            yield return null;
        }

        // Reached only when a health value ran out. If the state was changed elsewhere, nothing is
        // resolved here.
        if (currentState == State.Combat)
        {
            ResolveCombat();
        }
    }

    // ==========================================
    // 【独立协程：专门核算敌人的攻击特效与扣血时序】
    // ==========================================
    private IEnumerator PerformEnemyAttack(float delay)
    {
        // After the delay, the strike is cancelled if the duel ended or the player is stunned or
        // dead. Otherwise it plays sound, spawns the effect and bullet, and subtracts
        // currentDamage.
        yield return new WaitForSeconds(delay);

        // 防呆判定：如果特效飞出前，战局已结束或玩家被击晕/死亡，则不出伤害也不生成武器
        if (currentState != State.Combat || playerStats == null || playerStats.isStunned || playerStats.currentHealth <= 0)
        {
            yield break;
        }
        // 攻击音效
        if (myData != null && myData.attackSFX != null)
        {
            AudioManager.Instance.PlaySFX(myData.attackSFX, 1.0f);
        }

        // 通过查阅 Spine 顶层标志位，判定蜗仔当前面朝左还是右 (1 或 -1)
        int facing = (spine != null) ? spine.FacingDirection : 1;

        // 1. 计算生成位姿：蜗仔躯干中心 = 自身底盘坐标 + 向上高度 0.5f
        Vector3 enemyBodyCenter = transform.position + new Vector3(0f, 0.5f, 0f);

        // 2. 动态计算生成世界坐标
        // 公式：生成坐标 = 蜗仔躯干中心 + (X偏移量 * 朝向系数) + (Y偏移 + Z偏移)
        Vector3 minorOffset = new Vector3(myData.vfxOffset.x * facing, myData.vfxOffset.y, myData.vfxOffset.z);
        // With the default offset (0.6, 0, 0) and the enemy facing left (−1), the spawn point is
        // position + (−0.6, 0.5, 0).
        Vector3 finalSpawnPos = enemyBodyCenter + minorOffset;

        // 3. 存在特效预制件才创建
        if (myData.attackVfxPrefab != null)
        {
            // 特效固定平躺在地面坐标系中
            Quaternion vfxRotation = Quaternion.Euler(90, 0, 0);
            // The 90-degree X rotation lays the effect flat in the ground plane. Scale X is then
            // mirrored by facing.
            GameObject vfx = GameObject.Instantiate(myData.attackVfxPrefab, finalSpawnPos, vfxRotation);

            // 自动镜像翻转：特效方向跟随蜗仔朝向
            vfx.transform.localScale = new Vector3(facing * Mathf.Abs(vfx.transform.localScale.x), vfx.transform.localScale.y, vfx.transform.localScale.z);
        }


        // 发射枪弹
        if (myData.bulletPrefab != null && playerTransform != null)
        {
            GameObject bulletObj = GameObject.Instantiate(myData.bulletPrefab, finalSpawnPos, Quaternion.Euler(90, 0, 0));
            BulletProjectile bullet = bulletObj.GetComponent<BulletProjectile>();
            // The health subtraction below happens here whether or not a bullet prefab exists.
            if (bullet != null) bullet.Setup(playerTransform, currentDamage);
        }

        // 物理扣血
        playerStats.ModifyHealth(-currentDamage);

        // 如果玩家身亡，蜗仔胜利，立刻切入战局结算
        if (playerStats.currentHealth <= 0 && currentState == State.Combat)
        {
            // The winning enemy resolves immediately, without waiting for AutoCombatRoutine's next
            // loop check.
            ResolveCombat();
        }
    }

    /// <summary>
    /// Player death is checked first and leaves this enemy in Idle. If neither health is at zero,
    /// nothing happens.
    /// </summary>
    private void ResolveCombat()
    {
        if (playerStats.currentHealth <= 0)
        {
            playerStats.Die("你被歹徒击杀，抢救无效...");
            currentState = State.Idle;
        }
        else if (currentHealth <= 0)
        {
            DieAndGiveReward();
        }
    }

    public void SignalGroupFlee()
    {
        // Guarding Dead and Flee keeps a repeated signal from charging the penalty twice.
        if (currentState == State.Dead || currentState == State.Flee) return;

        // 扣除玩家的赔偿金
        if (playerStats != null)
        {
            playerStats.ModifyMoney(-myData.penaltyMoney);
        }

        // 切断该敌人自身的追杀与等待协程，专职执行飞奔物理位移
        StopAllCoroutines();
        // StopAllCoroutines ends AutoCombatRoutine without ResolveCombat, so a duel that is
        // interrupted gives no reward.
        StartFleeProcedure();
    }

    private void StartFleeProcedure()
    {
        currentState = State.Flee;

        // 彻底切断路径锁定
        if (agent != null)
        {
            // Flee moves by Translate in Update, so the agent must be off to stop it from pulling
            // the transform back.
            agent.enabled = false;
        }

        // 从战局中半途剔除
        if (playerCombat != null)
        {
            playerCombat.RemoveFromCombatQueue(this);
        }
    }

    /// <summary>
    /// Damage taken outside a duel wakes Idle or Return enemies into Chase. Combat and Chase states
    /// are left unchanged.
    /// </summary>
    public void TakeDamage(float damageAmount)
    {
        if (currentState == State.Dead || currentState == State.Flee) return;

        currentHealth -= damageAmount;

        if (currentHealth <= 0)
        {
            DieAndGiveReward();
        }
        else
        {
            // 被击中时自动苏醒
            if (currentState == State.Idle || currentState == State.Return)
            {
                currentState = State.Chase;
            }
        }
    }

    private void DieAndGiveReward()
    {
        // Prevents a second reward when TakeDamage and delayed player damage both bring health to
        // zero.
        if (currentState == State.Dead) return;

        currentState = State.Dead;
        // Stops the combat loop and any pending strikes before the vanish coroutine is started
        // below.
        StopAllCoroutines();

        if (playerCombat != null)
        {
            playerCombat.RemoveFromCombatQueue(this);
        }

        // 死亡时斩断身体，禁止再触发战局扣血计费
        if (agent != null && agent.isOnNavMesh)
        {
            // Only touched while on the NavMesh, since stopping an agent that is off the mesh is
            // not allowed.
            agent.isStopped = true;
            agent.velocity = Vector3.zero;
        }
        Collider col = GetComponent<Collider>();
        if (col != null) col.enabled = false;

        playerStats.ModifyMoney(myData.rewardMoney);
        playerStats.AddExp(myData.rewardExp);
        playerStats.questKills++; // 只有蜗仔自然战死在战局中，才增加常规击杀数

        // 死亡动画处理
        if (spine != null)
        {
            spine.SetAnimation(spine.deathAnim, false);
        }

        // 2秒后自动安静地瘫软隐藏
        StartCoroutine(VanishAfterDeathRoutine());
    }

    /// <summary>
    /// Waits 2 s for the death animation, then deactivates; deactivation also runs OnDisable.
    /// </summary>
    private IEnumerator VanishAfterDeathRoutine()
    {
        yield return new WaitForSeconds(2.0f); // 等待 Spine 死亡动画播放结束
        gameObject.SetActive(false);
    }

    // ==========================================
    // 外部调用：单人飞机神秘大嘴鱼 Boss 吸干血量后，赶走剩余的野怪
    // ==========================================
    public void FleeFromBoss()
    {
        // Unlike SignalGroupFlee, this path charges no penalty and does not itself remove the
        // enemy from the combat queue.
        if (currentState == State.Dead || currentState == State.Flee) return;

        StopAllCoroutines(); // 切断该蜗仔原本的待机发呆或追击协程
       
        currentState = State.Flee; // 直接强制变身为速度放大 3.0f 倍的无情溜走（Flee）状态

        // 挂断导航寻路代理
        if (agent != null) agent.enabled = false;
    }

    // ==========================================
    // 外部调用：无情法则搅局狗复出，强行将对方吸走/弹飞的终极判定
    // ==========================================
    public void TriggerKnockAway(Vector3 hitDirection)
    {
        // Entering Dead makes Update return early and blocks further damage. No reward is paid on
        // this path.
        if (currentState == State.Dead) return;

        currentState = State.Dead; // 锁死死亡状态，防止导航二次追击纠正
        StopAllCoroutines();       // 强制停掉所有协程逻辑（包括战斗和待机发呆）

        // 将自己从战局连坐队列中强制抹掉
        if (playerCombat != null)
        {
            playerCombat.RemoveFromCombatQueue(this);
        }

        if (agent != null) agent.enabled = false; // 强行挂断导航代理，切断所有原本设定的动作

        Collider col = GetComponent<Collider>();
        if (col != null) col.enabled = false;

        // 启动高速飞旋动画协程
        StartCoroutine(KnockAwayRoutine(hitDirection));

    }

    /// <summary>
    /// Any deactivation, whether by flight distance, death or knockaway, clears this enemy from the
    /// player's queue.
    /// </summary>
    private void OnDisable()
    {
        if (playerCombat != null)
        {
            playerCombat.RemoveFromCombatQueue(this);
        }
    }

    // 协程：执行极度夸张的无情高速飞行动画
    private IEnumerator KnockAwayRoutine(Vector3 hitDirection)
    {
        // Flies the body along a 25-unit arc for 2.5 s while spinning and shrinking to zero scale,
        // then deactivates it.
        float duration = 2.5f; // 总飞行时长 2.5 秒
        float elapsed = 0f;

        Vector3 startPos = transform.position;
        Vector3 startScale = transform.localScale;

        // 1. 计算抛飞的方向：在击打方向上叠加 -2 到 2 的随机水平偏移
        Vector3 randomOffset = new Vector3(Random.Range(-2f, 2f), 0f, Random.Range(-2f, 2f));
        // A random sideways offset of up to ±2 units spreads multiple knocked enemies apart.
        Vector3 finalDir = (hitDirection + randomOffset).normalized;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float percent = elapsed / duration;

            // A. 水平与垂直抛物线位置
            Vector3 horizontalMove = finalDir * 25f * percent;
            // A sine arc: height peaks at 15 when percent is 0.5 and returns to 0 at the end.
            Vector3 verticalMove = new Vector3(0, Mathf.Sin(percent * Mathf.PI) * 15.0f, 0);

            transform.position = startPos + horizontalMove + verticalMove;

            // B. 疯狂的 360 度飞速翻滚旋转动画
            transform.Rotate(0f, 0f, 1500f * Time.deltaTime, Space.Self);

            // C. 越飞越小直至消失
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, percent);

            // On the final frame, percent can pass 1, but the object is hidden right after.
            yield return null;
        }

        // 飞行完毕隐藏物体
        gameObject.SetActive(false);
    }

    // ==========================================
    // 阵型 A：待命排队，按队列序号站到玩家侧面
    // ==========================================
    private void WaitInLineOrderly()
    {
        // Enemy at queue index 0, or not in the queue, returns without moving. Others stand beside
        // the player at 8 + 4 × index units; index 2 stands 16 units to the side the enemy is
        // already on.
        if (!agent.enabled) agent.enabled = true;
        if (agent.isStopped) agent.isStopped = false;

        int myIndex = playerCombat.combatQueue.IndexOf(this);
        if (myIndex <= 0) return;

        // 自动计算它具体属于玩家的左侧还是右侧
        float sideMultiplier = (transform.position.x > playerTransform.position.x) ? 1f : -1f;

        // 每个后排者向侧面多平移 4 米，确保彻底解除物理挤压
        Vector3 sideSlot = playerTransform.position + new Vector3(sideMultiplier * (8f + myIndex * 4f), 0f, 0f);
        agent.SetDestination(sideSlot);

        // 转换为走路动画
        if (spine != null) spine.SetAnimation(spine.moveAnim, true);
    }

    /// <summary>
    /// Tries a point 8 units from the player on the enemy's own side, then on the opposite side,
    /// using a NavMesh raycast from the player. If both are blocked, it samples near the right-hand
    /// point.
    /// </summary>
    private Vector3 FindBestCombatSpot()
    {
        float combatDistance = 8.0f;

        // 记录敌人当前位于玩家的哪一侧
        float playerSide = (transform.position.x > playerTransform.position.x) ? 1f : -1f;

        float[] sideCandidates = { playerSide, -playerSide };

        foreach (float side in sideCandidates)
        {
            Vector3 candidateSpot = playerTransform.position + new Vector3(side * combatDistance, 0f, 0f);

            NavMeshHit blockingHit;
            bool hasObstacle = NavMesh.Raycast(playerTransform.position, candidateSpot, out blockingHit, NavMesh.AllAreas);

            if (!hasObstacle) return candidateSpot;

            Debug.Log("<color=red>[避让] 发现建筑阻挡，尝试另一侧...</color>");
        }

        // 保底
        NavMeshHit hit;
        NavMesh.SamplePosition(playerTransform.position + Vector3.right * combatDistance, out hit, combatDistance, NavMesh.AllAreas);
        return hit.position;
    }

    /// <summary>
    /// Disables the player's controller and this agent, then over 0.4 s slides both bodies into an
    /// 8-unit standoff. It turns the player to face the enemy, enters Combat and starts
    /// AutoCombatRoutine.
    /// </summary>
    private IEnumerator PerformCombatDash()
    {
        PlayerControllerWASD pControl = playerTransform.GetComponent<PlayerControllerWASD>();
        if (pControl != null)
        {
            pControl.HaltMovement();
            pControl.enabled = false;
        }

        if (agent != null) agent.enabled = false;

        // 【自动抢占专属安全对决点】
        // 这个点位于玩家左或右 8 米处，且导航网格上无阻挡
        float combatDistance = 8.0f;
        // The player's target lies 8 units from combatPos along the direction to the player's
        // current position, so the pair ends exactly combatDistance apart.
        Vector3 combatPos = FindBestCombatSpot();

        // 玩家位置：从对决点沿指向玩家的方向保持 8 米距离
        Vector3 playerPos = combatPos + (playerTransform.position - combatPos).normalized * combatDistance;

        float elapsed = 0f;
        float duration = 0.4f;
        Vector3 startEnemy = transform.position;
        Vector3 startPlayer = playerTransform.position;

        if (playerCombat.vcam != null)
        {
            // Zooms the camera for the duel as soon as the dash begins.
            playerCombat.vcam.Lens.OrthographicSize = playerCombat.combatZoomSize;
        }

        // Vector3.Lerp clamps progress at 1, so a last frame that overshoots causes no harm; the
        // assignments after the loop snap both bodies exactly.
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float progress = elapsed / duration;
            transform.position = Vector3.Lerp(startEnemy, combatPos, progress);
            playerTransform.position = Vector3.Lerp(startPlayer, playerPos, progress);
            yield return null;
        }

        transform.position = combatPos;
        playerTransform.position = playerPos;

        PlayerSpineController playerSpine = playerTransform.GetComponent<PlayerSpineController>();
        // Spine ScaleX 1 faces right, so the player turns toward whichever side the enemy ended
        // on.
        if (playerSpine != null && playerSpine.skeletonAnimation != null)
        {
            // 主角瞬间调头直视对峙正前方
            playerSpine.skeletonAnimation.Skeleton.ScaleX = (transform.position.x > playerTransform.position.x) ? 1f : -1f;
        }

        currentState = State.Combat;
        Debug.Log($"<color=green>[对决] {name} 冲刺就位，战斗开始！</color>");

        StartCoroutine(AutoCombatRoutine());
    }

    // ==========================================
    // 状态机核心：阵型判定与挤压剥离调度器
    // ==========================================
    private void HandleChaseAndQueue(float dist)
    {
        // Joins the shared queue every frame. Only the head enemy, with no current target, closes
        // in; everyone else lines up.
        playerCombat.RequestJoinCombat(this);

        // 只有排在第 0 位的先锋兵才允许趋近冲刺！
        if (playerCombat.currentTarget == null && playerCombat.combatQueue[0] == this)
        {
            // Beyond 8 units of surface distance, the head enemy walks toward the player. Within
            // 8, it claims currentTarget and dashes.
            if (dist > 8.0f)
            {
                agent.SetDestination(playerTransform.position);
                if (spine != null) spine.SetAnimation(spine.moveAnim, true);
            }
            else
            {
                // 毫无止歇地一次性直接发车
                playerCombat.currentTarget = this;
                // Setting currentTarget first keeps other enemies from dashing in the same frame.
                StartCoroutine(PerformCombatDash());
                return;
            }
        }
        else if (playerCombat.currentTarget != this)
        {
            // The current target, which has already dashed, falls through with nothing to do.
            WaitInLineOrderly();
        }
        
    }

    // 被玩家攻击延迟调用的扣血逻辑（含零血拦截）
    private IEnumerator ApplyPlayerDamageDelayed(float damage, float delay)
    {
        // The delay matches the player's swing. After it, damage is skipped if the duel ended or
        // health is already gone; otherwise, falling to zero or below calls DieAndGiveReward.
        yield return new WaitForSeconds(delay);

        // 如果延迟过程中战局结束，或已经没血，阻断扣血
        if (currentState != State.Combat || currentHealth <= 0) yield break;

        currentHealth -= damage;

        if (currentHealth <= 0)
        {
            DieAndGiveReward();
        }
    }
}
