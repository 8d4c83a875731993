/*
 * Creates a tinted child copy of this object's sprite at Start, placed at an offset, scaled and
 * sorted under the original. Each LateUpdate then multiplies the shadow's alpha by the main
 * sprite's alpha, so fades on the main sprite carry over to the shadow.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class Simple2DShadow : MonoBehaviour
{
    [Header("2D 阴影设置")]
    [Tooltip("影子相对于建筑的偏移位置 (向右下角偏移)")]
    public Vector3 shadowOffset = new Vector3(0.4f, -0.1f, 0.1f);
    
    [Tooltip("影子的颜色和透明度")]
    public Color shadowColor = new Color(0f, 0f, 0f, 0.4f);
    
    [Tooltip("影子的缩放 (比如把 Y 轴调小可以形成压扁的透视感)")]
    public Vector3 shadowScale = new Vector3(1f, 0.5f, 0.5f);
    
    [Tooltip("层级偏移，-1 代表永远垫在建筑下面")]
    public int sortingOrderOffset = -1;

    private GameObject shadowObject;
    private SpriteRenderer shadowSprite;
    private SpriteRenderer mainSprite;

    void Start()
    {
        mainSprite = GetComponent<SpriteRenderer>();
        
        // 纯粹创建，不加载任何外部图片！直接使用主图！
        shadowObject = new GameObject("SimpleShadow");
        // Parenting comes first, so the local offset, scale and rotation below are relative to
        // this object and the shadow follows it as it moves.
        shadowObject.transform.SetParent(transform);
        shadowObject.transform.localPosition = shadowOffset;
        shadowObject.transform.localScale = shadowScale;
        shadowObject.transform.localRotation = Quaternion.identity; // 2D平铺，保持不旋转

        shadowSprite = shadowObject.AddComponent<SpriteRenderer>();
        // The sprite is copied only here; LateUpdate updates color alone.
        shadowSprite.sprite = mainSprite.sprite; // 把主贴图原封不动地拿过来
        shadowSprite.color = shadowColor; // 变成黑影

        // 拷贝图层排序
        shadowSprite.sortingLayerID = mainSprite.sortingLayerID;
        // Main order 5 with offset -1 gives 4, so the shadow draws under the main sprite on the
        // same layer.
        shadowSprite.sortingOrder = mainSprite.sortingOrder + sortingOrderOffset;
    }

    void LateUpdate()
    {
        // 同步主图片的透明度变化（例如玩家靠近时透视变淡）
        if (mainSprite != null && shadowSprite != null)
        {
            // Main alpha 0.5 with shadow alpha 0.4 gives 0.2; a fully opaque main sprite keeps the
            // configured 0.4.
            float fadeAlpha = mainSprite.color.a * shadowColor.a;
            shadowSprite.color = new Color(shadowColor.r, shadowColor.g, shadowColor.b, fadeAlpha);
        }
    }
}
