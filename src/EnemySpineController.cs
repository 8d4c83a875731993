/*
 * Wraps one SkeletonAnimation so EnemyAI can change animation on track 0 without restarting loops.
 * It can also play attacks stretched to an interval and mirror the skeleton through ScaleX. Start
 * finds the skeleton in children when none is assigned and applies one random skin.
 * FacingDirection reads the same ScaleX that SetFacing writes, which lets attack effects mirror
 * with the body.
 */
using UnityEngine;
using Spine.Unity;

public class EnemySpineController : MonoBehaviour
{
    [Header("Spine 组件引用")]
    public SkeletonAnimation skeletonAnimation;

    [Header("动画名称")]
    public string idleAnim = "待机";
    public string moveAnim = "移动";
    public string attackAnim = "攻击";
    public string deathAnim = "死亡";

    [Header("随机皮肤池")]
    [Tooltip("3种皮肤的名字")]
    public string[] randomSkins = new string[] { "皮肤1", "皮肤2", "皮肤3" };
    /// <summary>
    /// Remembers the last requested animation. PlayAttackAnimation also writes it, so a following
    /// SetAnimation(idleAnim) does replace the attack.
    /// </summary>
    private string currentAnimation;

    // 【暴露顶层朝向状态，直接读取 Spine 的水平镜像标识】
    public int FacingDirection => (skeletonAnimation != null && skeletonAnimation.skeleton.ScaleX < 0) ? -1 : 1;

    void Start()
    {
        if (skeletonAnimation == null)
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();

        // 出生瞬间摇号，赋予随机外观
        SetRandomSkin();
    }

    private void SetRandomSkin()
    {
        if (skeletonAnimation == null || randomSkins == null || randomSkins.Length == 0) return;

        // 1. 从你预设的皮肤名单里随机挑一个名字
        string pickedSkin = randomSkins[Random.Range(0, randomSkins.Length)];

        // 2. 【官方精准 API】先在骨骼数据里查找该名字对应的皮肤对象，然后用皮肤对象去换！
        Spine.Skin skinObject = skeletonAnimation.Skeleton.Data.FindSkin(pickedSkin);
        // Slots are reset to the setup pose after the skin change so attachments from the new skin
        // show, and Apply redraws the current animation on it.
        if (skinObject != null)
        {
            skeletonAnimation.Skeleton.SetSkin(skinObject);
     
            skeletonAnimation.Skeleton.SetSlotsToSetupPose();
            skeletonAnimation.AnimationState.Apply(skeletonAnimation.Skeleton);
        }
        else
        {
            Debug.LogWarning($"<color=red>找不到敌人皮肤：{pickedSkin}，请检查名字是否拼对！</color>");
        }
    }
    
    // ==========================================
    // 统一的切换动画接口
    // ==========================================
    public void SetAnimation(string animName, bool loop)
    {
        // Repeated calls with the same name are ignored.
        if (currentAnimation == animName) return; // 切同一个动画则直接return跳过，绝不会重置播放进度。
        skeletonAnimation.AnimationState.SetAnimation(0, animName, loop);
        currentAnimation = animName;
    }

    public void PlayIdle() => SetAnimation(idleAnim, true);
    public void PlayMove() => SetAnimation(moveAnim, true);
    public void PlayDeath() => SetAnimation(deathAnim, false);

    public void PlayAttackAnimation(float attackDuration)
    {
        if (skeletonAnimation == null) return;

        // 强制打断并播放攻击动画
        // 将动画播放倍率设为 (动画原时长 / 敌人真实攻击间隔时间)
        Spine.TrackEntry track = skeletonAnimation.AnimationState.SetAnimation(0, attackAnim, false);

        // TimeScale is the clip length divided by the attack interval. A 0.8 s clip with a 0.5 s
        // interval plays at 1.6×, so each swing fills its interval.
        if (track != null && track.Animation != null)
        {
            // 攻击间隔变长时，动画也会跟着等比例变慢
            track.TimeScale = track.Animation.Duration / attackDuration;
        }

        currentAnimation = attackAnim;
    }

    public void SetFacing(float directionX)
    {
        if (skeletonAnimation == null) return;

        // Values within ±0.01 keep the current facing, which avoids flipping when horizontal
        // movement is near zero.
        if (directionX > 0.01f)
            skeletonAnimation.Skeleton.ScaleX = 1f;
        else if (directionX < -0.01f)
            skeletonAnimation.Skeleton.ScaleX = -1f;
    }
}
