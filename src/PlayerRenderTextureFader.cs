using UnityEngine;

/// <summary>
/// 主角由相机渲染到 RenderTexture 再显示在一块面片上，Spine 的 skeleton.A 对它无效，
/// 所以建筑遮挡时由 BuildingFader 调这里改面片材质的透明度。
/// </summary>
public class PlayerRenderTextureFader : MonoBehaviour
{
    [Header("显示 RenderTexture 的面片")]
    public Renderer displayRenderer;

    void Awake()
    {
        if (displayRenderer == null) displayRenderer = GetComponentInChildren<MeshRenderer>();
    }

    public void SetAlpha(float alpha)
    {
        Color c = displayRenderer.material.color;
        c.a = alpha;
        displayRenderer.material.color = c;
    }
}
