/*
 * Destroys its object destroyTime seconds after Start and, when isSingleFrame is set, also grows
 * it from its start scale toward targetScale over that time.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{
    [Header("销毁设置")]
    [Tooltip("特效存活时间。序列帧填动画长度，单帧填0.15")]
    public float destroyTime = 0.5f;

    [Header("单帧图片爆发效果 (序列帧请勿勾选)")]
    public bool isSingleFrame = false; // 是图片还是序列帧？
    public float targetScale = 1.5f;

    private SpriteRenderer sr;
    private Color startColor;
    private Vector3 startScale;
    private float timer = 0f;

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        
        // 记录初始状态
        if (sr != null) startColor = sr.color;
        startScale = transform.localScale;

        // 统一销毁
        Destroy(gameObject, destroyTime);
    }

    void Update()
    {
        // 如果选中了序列帧，Update 直接跳过，交给 Animator 管理
        if (!isSingleFrame) return;

        timer += Time.deltaTime;
        // Mathf.Lerp clamps t to 0..1, so the scale stops at targetScale. For example, with a 0.5
        // s life and a target of 1.5, at 0.25 s t is 0.5 and the scale is 1.25 times the start.
        float t = timer / destroyTime;

        // 1. 缩放 
        float currentScale = Mathf.Lerp(1f, targetScale, t);
        // Only x and y grow; z keeps its start value.
        transform.localScale = new Vector3(startScale.x * currentScale, startScale.y * currentScale, startScale.z);
    }
}
