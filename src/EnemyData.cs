using UnityEngine;

[CreateAssetMenu(fileName = "NewEnemy", menuName = "百亿蜗牛/劫匪数据")]
public class EnemyData : ScriptableObject
{
    public int enemyID;    // 有什么用：存档系统靠这个编号记录杀过谁。
    public string enemyName; // 有什么用：界面显示。
    public Sprite portrait;  // 有什么用：允许你在编辑器拖入敌人的半身像，保留 2.5D 质感。

    [Header("音效")]
    public AudioClip alertSFX;
    public AudioClip attackSFX; // 有什么用：允许每个蜗仔拥有不同风格的枪声。

    [Header("视觉表现")]
    [Tooltip("敌人攻击时产生的特效")]
    public GameObject attackVfxPrefab; // 枪口火花/刀光特效
    public GameObject bulletPrefab;    // 子弹飞弹

    [Header("难度预留")]
    public float difficultyMultiplier = 1f;

    [Header("战斗属性")]
    public float maxHealth = 50f;
    /// <summary>
    /// The base attack; an enemy hits with this plus its growth per minute (EnemyAI.currentDamage).
    /// </summary>
    public int damage = 5;
    public float attackRate = 1f;

    [Header("寻路与警戒")]
    public float moveSpeed = 3f; // 有什么用：影响劫匪跑得有多快。

    public float aggroRadius = 6f; // 有什么用：越大越好打，劫匪会从远处就朝你冲过来。越小越难打，靠得很近了他才发现你。
    public float attackRange = 1.5f; // 有什么用：劫匪站多近才会挥刀。

    [Header("结算数值")]
    public long rewardMoney = 50000;  // 有什么用：打败劫匪给你的真金白银。
    /// <summary>
    /// Deducted from the player each time an enemy flees through SignalGroupFlee.
    /// </summary>
    public long penaltyMoney = 2000000; // 有什么用：劫匪逃走时扣除的赔偿金。

    public int rewardExp = 10;        // 有什么用：变强用的经验值。
 
    [Tooltip("游戏每进行1分钟，该类敌人额外增加的最大生命值")]
    public float healthGrowthPerMinute = 10f; // 敌人的成长系数（每分钟+10血）

    [Tooltip("游戏每进行1分钟，该类敌人额外增加的攻击力")]
    public float attackGrowthPerMinute = 1.0f; // 敌人的攻击成长系数（每分钟+1攻）

    [Tooltip("特效生成位置偏移 (以敌人面朝右侧为基准)")]
    public Vector3 vfxOffset = new Vector3(0.6f, 0f, 0f); // 默认X=0.6。面朝左边时会自动翻转X偏移。
}
