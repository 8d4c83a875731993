using UnityEngine;

// 不强制 RequireComponent，让脚本更自由
public class BlobShadow : MonoBehaviour
{
    [Header("对齐设置")]
    public float groundY = 0.01f; 

    private Transform parentTransform;
    private Quaternion fixedRotation;
    private Vector3 position;

    void Start()
    {
        // The shadow tracks the parent it had at Start; if it has no parent, LateUpdate does
        // nothing.
        parentTransform = transform.parent;
        // 锁定影子的“躺平”姿态
        fixedRotation = Quaternion.Euler(90f, 0f, 0f);
    }

    /// <summary>
    /// Runs after movement and animation so the rotation and scale set here are the final values
    /// for the frame.
    /// </summary>
    void LateUpdate()
    {
        if (parentTransform == null) return;

        // 1. 姿态锁定：永远躺平
        transform.rotation = fixedRotation;

        // 2. 阴影黑魔法：不管父物体怎么缩放或翻转(localScale 变负数)，
        // 我们用 Mathf.Abs 强行取绝对值(取正数)，确保影子不变形、不翻转！
        Vector3 pScale = parentTransform.lossyScale;
        // Each local axis takes the sign of the parent's world scale, so the world scale stays
        // positive.
        transform.localScale = new Vector3(
            Mathf.Abs(transform.localScale.x) * Mathf.Sign(pScale.x),
            Mathf.Abs(transform.localScale.y) * Mathf.Sign(pScale.y),
            Mathf.Abs(transform.localScale.z) * Mathf.Sign(pScale.z)
        );
    }
}
