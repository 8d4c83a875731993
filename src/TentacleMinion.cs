/*
 * A fixed minion plays a spawn animation, queues a looping idle, then from Start runs one
 * coroutine. Every 1/attackRate seconds that coroutine faces the player, plays the attack and, 0.2
 * s later, subtracts damage from PlayerStats. TakeDamage destroys the object at zero health, which
 * ends the coroutine with it.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections; // 必须引用 IEnumerator

public class TentacleMinion : MonoBehaviour
{
    [Header("触手属性")]
    public int entityID;    // 供死亡模块核实分数的核心身份证
    public float maxHealth = 30f;
    public float damage = 5f;
    /// <summary>
    /// With the default 3, each cycle waits about 0.33 s and then 0.2 s more before the hit, so
    /// damage lands roughly every 0.53 s.
    /// </summary>
    public float attackRate = 3f; // 攻速很快

    [Header("音效配置")]
    public AudioClip sfxTentacleAttack; // 这里替换成你的“触手连续拍打”短音效

    [Header("动画名称")]
    public string spawnAnim = "出现";
    public string idleAnim = "出现——待机";
    public string attackAnim = "攻击";

    [HideInInspector] public float currentHealth;

    private SkeletonAnimation spine;
    private PlayerStats playerStats;

    void Start()
    {
        currentHealth = maxHealth;
        spine = GetComponentInChildren<SkeletonAnimation>();

        if (spine != null)
        {
            spine.AnimationState.SetAnimation(0, spawnAnim, false);
            // A delay of 0 on AddAnimation queues the idle to start when the spawn clip ends.
            spine.AnimationState.AddAnimation(0, idleAnim, true, 0f);
        }

        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        // Without a tagged player, playerStats stays null and the combat loop never runs.
        if (playerObj != null) playerStats = playerObj.GetComponent<PlayerStats>();

        StartCoroutine(CombatRoutine());
    }

    public bool IsDead() => currentHealth <= 0;

    public void TakeDamage(float amount)
    {
        currentHealth -= amount;
        if (currentHealth <= 0) Destroy(gameObject);
    }

    private IEnumerator CombatRoutine()
    {
        // The loop exits when the minion or the player runs out of health.
        while (currentHealth > 0 && playerStats != null && playerStats.currentHealth > 0)
        {
            // 1. 计算触手自身的动态间隔等待
            yield return new WaitForSeconds(1.0f / attackRate);

            // A stunned player skips this attack but the loop keeps waiting, so attacks resume
            // once the stun ends.
            if (!IsDead() && !playerStats.isStunned)
            {
                // 播放攻击动画并覆盖待机
                if (spine != null)
                {
                    // The skeleton flips to face the player with ScaleX: positive means the player
                    // is to the right.
                    float toPlayerX = playerStats.transform.position.x - transform.position.x;
                    spine.Skeleton.ScaleX = (toPlayerX > 0) ? 1 : -1;

                    // ==========================================
                    // 调取全局音频管理器，触发极速拍打音效
                    // ==========================================
                    if (AudioManager.Instance != null && sfxTentacleAttack != null)
                    {
                        AudioManager.Instance.PlaySFX(sfxTentacleAttack, 1.0f);
                    }

                    spine.AnimationState.SetAnimation(0, attackAnim, false);
                    spine.AnimationState.AddAnimation(0, idleAnim, true, 0f);
                }

                // 动画开始 0.2 秒后打出伤害（模拟拍过去的瞬间）
                yield return new WaitForSeconds(0.2f);
                // Checked again after the 0.2 s wait in case the minion died during it.
                if (!IsDead()) playerStats.ModifyHealth(-damage);
            }
        }
    }
}
