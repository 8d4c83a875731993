/*
 * Asset that describes an item: its identity and price, category, consumable effect and values,
 * skin mechanic, percentage bonuses, weapon visuals, throwable or trap prefab and cursor, vehicle
 * collider settings, spawn weight and stack limit. ItemEntity reads the effect type, duration and
 * value when a thrown or placed item touches something, and InventorySlotData reads maxStack.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewItem", menuName = "百亿蜗牛/道具数据 (Item Data)")]
public class ItemData : ScriptableObject
{
    public int ItemID;
    public string itemName;
    public Sprite icon;
    [TextArea(2, 4)]
    public string description;
    /// <summary>
    /// Stored as long, the same type as the coin cost of entertainment projects and the saved
    /// money.
    /// </summary>
    public long cost;

    public enum ItemCategory { Consumable, Weapon, Skin, Vehicle }

    [Header("背包显示与堆叠")]
    public ItemCategory category;

    [Header("道具效果 (针对'Consumable'消耗品)")]
    public EffectType effectType; // 在 Inspector 中显示为下拉菜单
    
    [Tooltip("效果持续时间（秒）")]
    public float effectDuration;
    [Tooltip("主效果数值。注：金苹果这里填百分比，如填50代表恢复50%最大生命值")]
    public float effectValue = 0f;

    // 副效果数值（健身法则：回血 effectValue + 速度 effectValue2）
    [Tooltip("副效果数值。用于双属性道具（如健身法则：主属性填生命，副属性填移速）")]
    public float effectValue2 = 0f; 
    public enum EffectType 
    { 
        None, 
        HealOverTime,     // 基础回血类：营养快线、肉类、巧克力奶
        TempSpeed,        // 基础移速类：永动机电池、有机蛋白块
        PermMaxHP_Speed,  // 双属性：健身法则（主属性加生命，副属性加速度）
        PermAttack,       // 基础攻击类：玩具手枪、墨水桶（可做永久增益）
        PermMaxSanity,    // 基础理智类：新婚快乐、斩Q刀 (永久加上限)
        SlowSnail,        // 减速蜗牛类 (如香蕉皮)
        StunSnail,        // 定身蜗牛类 (如胡椒粉)
        DamageEnemy       // 敌人伤害类 (如大白菜)
    }

    public enum SkinEffectType { None, Overalls, LaoDa, XiongDa, HeartOfOcean }
    [Header("皮肤专属机制")]
    public SkinEffectType skinEffect;

    [Header("装备与载具加成 (填小数，如0.1代表10%)")]
    public float attackBonusPct = 0f;     // 攻击力增幅 (例如 0.1 = 10%)
    // 攻击频率增幅 (例如 0.1 = 频率快10%)
    public float attackRateBonusPct = 0f; 
    public float defenseBonusPct = 0f;    // 防御/减伤增幅
    public float speedBonusPct = 0f;      // 移速增幅

    [Header("武器视觉表现 (仅武器 Weapon 填写)")]
    [Tooltip("近战的刀光，或者远程的枪口火焰")]
    public GameObject weaponVfxPrefab;
    [Tooltip("远程武器的子弹预制体 (如果是近战武器，这里留空即可)")]
    public GameObject bulletPrefab;
    [Tooltip("特效生成位置偏移 (以玩家面朝右侧为基准)")]
    public Vector3 vfxOffset = new Vector3(0.8f, 0f, 0f); 
    [Tooltip("攻击音效")]
    public AudioClip fireSFX; // 枪声或挥砍音效

    [Header("物理/投掷道具专属")]
    [Tooltip("如果是投掷物或陷阱，这里放入对应的 Prefab")]
    public GameObject entityPrefab; 
    [Tooltip("使用该道具时，鼠标指针会变成这个图案（如西瓜/香蕉图标）")]
    public Texture2D cursorIcon; 

    [Header("载具专属配置")]
    public GameObject vehiclePrefab; // 载具预制体
    /// <summary>
    /// Default collider size for a vehicle, as X, Y and Z.
    /// </summary>
    public Vector3 vehicleColliderSize = new Vector3(3.5f, 5f, 10f);
    public Vector3 vehicleColliderOffset = new Vector3(0f, 0f, 0f);
    public float brakeSlideForce = 0.5f;
    [Header("刷新概率权重")]
    public int spawnWeight = 10;

    /// <summary>
    /// CanAdd checks every stack against this limit, so 99 items fill one slot by default.
    /// </summary>
    public int maxStack = 99;
}
