using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 全屏警告边框（红血 / 紫雾）。VitalsWarningController 每帧传入强度与是否心跳；
/// 强度为 0 时边框完全透明。
/// </summary>
public class ScreenDamage : MonoBehaviour
{
    [Header("边框图片")]
    public Image bloodyFrame;

    [Header("心跳 / 耳语音效")]
    public AudioSource pulseSound; // 播放与停止由 VitalsWarningController 控制

    [Header("脉冲设置")]
    public float pulseSpeed = 6f;      // 跳动频率 (弧度/秒)
    [Range(0f, 1f)] public float pulseDepth = 0.5f; // 跳动时透明度最多降低的比例

    public void UpdateContinuousDamage(float intensity, bool isPulsing)
    {
        if (bloodyFrame == null) return;

        float alpha = Mathf.Clamp(intensity, 0f, 1f);
        if (alpha > 0f)
        {
            // The controller switches the Image off when it clears, so it is switched back on here.
            bloodyFrame.enabled = true;
            // 心跳：在 (1 - pulseDepth) 到 1 倍之间起伏
            if (isPulsing) alpha *= 1f - pulseDepth * Mathf.Abs(Mathf.Sin(Time.time * pulseSpeed));
        }

        Color c = bloodyFrame.color;
        c.a = alpha;
        bloodyFrame.color = c;
    }
}
