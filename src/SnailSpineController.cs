/*
 * Wraps a Spine SkeletonAnimation for the snail and plays every animation on track 0. SetAnimation
 * skips a request for the animation it last recorded. PlayCombatAnim plays a one-shot stretched to
 * a given duration and queues the move loop after it. SetFacing flips the skeleton's X scale.
 */
using UnityEngine;
using Spine.Unity;

public class SnailSpineController : MonoBehaviour
{
    [Header("Spine 组件引用")]
    public SkeletonAnimation skeletonAnimation;

    [Header("动画名称")]
    public string moveAnim = "移动";
    public string basicAttackAnim = "攻击";
    public string summonAnim = "召唤";
    public string ultimateAnim = "毁天灭地";
    public string stunAnim = "晕";
    public string deathAnim = "死亡";

    private string currentAnimation;

    void Start()
    {
        if (skeletonAnimation == null)
        {
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        }
    }

    /// <summary>
    /// 设置循环/待机动画
    /// </summary>
    public void SetAnimation(string animName, bool loop)
    {
        // The comparison uses the last recorded name, so a repeated request does not restart a
        // looping animation.
        if (currentAnimation == animName || skeletonAnimation == null) return;
        
        skeletonAnimation.AnimationState.SetAnimation(0, animName, loop);
        currentAnimation = animName;
    }

    /// <summary>
    /// 播放一次性战斗动画，并根据逻辑冷却时间 (duration) 进行动画速度匹配
    /// </summary>
    public void PlayCombatAnim(string animName, float duration)
    {
        if (skeletonAnimation == null) return;

        var track = skeletonAnimation.AnimationState.SetAnimation(0, animName, false);
        
        // 攻速动态匹配：将动画的播放速度 (TimeScale) 自动拉伸/压缩到与倒计时一致
        if (track != null && track.Animation != null)
        {
            // TimeScale equals clip length divided by duration. For example, a 2 s clip fitted
            // into 0.5 s plays at 4x speed.
            track.TimeScale = track.Animation.Duration / duration;
        }

        // 动作结束后自动轮转回移动循环
        skeletonAnimation.AnimationState.AddAnimation(0, moveAnim, true, 0);
        currentAnimation = animName;
    }

    /// <summary>
    /// 朝向控制 (向右为正朝向翻转 X=1，向左为负朝向 X=-1)
    /// </summary>
    public void SetFacing(float directionX)
    {
        if (skeletonAnimation == null) return;

        // Values within ±0.01 keep the current scale, so a near-zero direction does not flip the
        // sprite.
        if (directionX > 0.01f)
        {
            skeletonAnimation.skeleton.ScaleX = 1f;
        }
        else if (directionX < -0.01f)
        {
            skeletonAnimation.skeleton.ScaleX = -1f;
        }
    }
}
