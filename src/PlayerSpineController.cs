using UnityEngine;
using Spine.Unity;

/// <summary>
/// 主角 Spine 表现：待机/移动循环、按攻速拉伸的攻击动作、朝向，以及跟随已装备皮肤换装。
/// </summary>
public class PlayerSpineController : MonoBehaviour
{
    [Header("Spine 组件引用")]
    public SkeletonAnimation skeletonAnimation;

    [Header("动画名称")]
    public string idleAnim = "待机";
    public string moveAnim = "移动";

    [Header("实时状态")]
    public bool isDriving = false; // 骑车时动画由 VehicleController 接管

    private string currentAnimation;
    private string currentSkinName;
    private PlayerStats playerStats;

    // 与敌人一致：直接读取 Spine 的水平镜像 (1 朝右，-1 朝左)
    public int FacingDirection => (skeletonAnimation != null && skeletonAnimation.skeleton.ScaleX < 0) ? -1 : 1;

    void Start()
    {
        if (skeletonAnimation == null)
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
        playerStats = GetComponent<PlayerStats>();
    }

    void Update()
    {
        if (skeletonAnimation == null || playerStats == null) return;

        // 皮肤名变化时才换装（与 HUD 头像同一套皮肤名）
        string skinName = playerStats.GetCurrentSkinName();
        if (skinName == currentSkinName) return;
        currentSkinName = skinName;

        Spine.Skin newSkin = skeletonAnimation.Skeleton.Data.FindSkin(skinName);
        if (newSkin != null)
        {
            skeletonAnimation.Skeleton.SetSkin(newSkin);
        }
        else
        {
            Debug.LogWarning($"<color=red>找不到主角皮肤：{skinName}</color>");
        }

        // Resets slots so the new skin's attachments replace the old ones, then reapplies the
        // current animation at once.
        skeletonAnimation.Skeleton.SetSlotsToSetupPose();
        skeletonAnimation.AnimationState.Apply(skeletonAnimation.Skeleton);
    }

    public void SetAnimation(string animName, bool loop)
    {
        // 同名动画直接跳过，避免每帧重播
        if (currentAnimation == animName || skeletonAnimation == null) return;

        skeletonAnimation.AnimationState.SetAnimation(0, animName, loop);
        currentAnimation = animName;
    }

    /// <summary>
    /// actionName is the equipped weapon's name, or 拳击 when unarmed; the clip is stretched to
    /// fill one attack interval and then queues back to idle.
    /// </summary>
    public void PlayAttackAnimation(string actionName, float attackInterval)
    {
        if (skeletonAnimation == null) return;

        Spine.TrackEntry track = skeletonAnimation.AnimationState.SetAnimation(0, actionName, false);
        if (track != null && track.Animation != null)
        {
            // 攻速匹配：例如 1 秒的动作在 0.5 秒间隔下以 2 倍速播放
            track.TimeScale = track.Animation.Duration / attackInterval;
        }

        skeletonAnimation.AnimationState.AddAnimation(0, idleAnim, true, 0);
        // Recorded so a later SetAnimation switches away from the attack instead of being skipped.
        currentAnimation = actionName;
    }

    public void SetFacing(float directionX)
    {
        if (skeletonAnimation == null) return;

        // ±0.01 以内保持原朝向，避免竖直移动时来回翻转
        if (directionX > 0.01f) skeletonAnimation.Skeleton.ScaleX = 1f;
        else if (directionX < -0.01f) skeletonAnimation.Skeleton.ScaleX = -1f;
    }
}
