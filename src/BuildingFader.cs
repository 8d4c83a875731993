/*
 * Fades a building sprite, and the Spine skeletons and sprites of characters whose colliders enter
 * its trigger, and restores them when they leave, go inactive or are destroyed. Fade counts per
 * renderer live in static dictionaries shared by all instances. A character inside overlapping
 * buildings therefore stays faded until the last building releases it, and its original color is
 * captured only on the first fade. Each instance keeps its own sets of held renderers and a
 * character counter that drives the building alpha. Update polls for stale renderers, OnDisable
 * releases everything, and the static boss method releases all instances and sets a flag that
 * makes enter and Update do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class BuildingFader : MonoBehaviour
{
    [HeaderAttribute("剧情控制")]
    public static bool allowSnailFade = false;
    
    // 全局开关：Boss战时全图禁用半透，并清空所有半透状态
    public static bool isBossFightActive = false;

    // 用于引用计数的全局字典 (应对多个重叠的Trigger)
    private static Dictionary<SkeletonAnimation, Color> globalSpineColors = new Dictionary<SkeletonAnimation, Color>();
    /// <summary>
    /// The count is how many faders currently hold the renderer. The stored color is what the
    /// renderer had before the first of them faded it.
    /// </summary>
    private static Dictionary<SkeletonAnimation, int> globalSpineFadeCount = new Dictionary<SkeletonAnimation, int>();
    private static Dictionary<SpriteRenderer, Color> globalSpriteColors = new Dictionary<SpriteRenderer, Color>();
    private static Dictionary<SpriteRenderer, int> globalSpriteFadeCount = new Dictionary<SpriteRenderer, int>();

    // 当前建筑物内真正的角色
    private HashSet<SkeletonAnimation> localSpinesInside = new HashSet<SkeletonAnimation>();
    private HashSet<SpriteRenderer> localSpritesInside = new HashSet<SpriteRenderer>();
    
    [HeaderAttribute("视觉设置")]
    public SpriteRenderer buildingSprite; // 建筑物的 SpriteRenderer
    /// <summary>
    /// These are private, so they are fixed in code rather than set in the Inspector.
    /// </summary>
    private float buildingFadeAlpha = 0.7f; // 建筑物淡化的透明度
    private float characterFadeAlpha = 0.5f; // 角色被遮挡时的半透明度
    
    /// <summary>
    /// Read once in Start; every restore writes back only this alpha and keeps the sprite's current
    /// RGB.
    /// </summary>
    private float buildingOriginalAlpha;
    /// <summary>
    /// Incremented once per enter that claimed at least one new renderer, not once per renderer.
    /// </summary>
    private int charactersInThisBuilding = 0;
    private Collider triggerCollider;

    void Start()
    {
        // Falls back to a SpriteRenderer on this object. With neither, FadeBuilding does nothing.
        if (buildingSprite == null) buildingSprite = GetComponent<SpriteRenderer>();
        if (buildingSprite != null) buildingOriginalAlpha = buildingSprite.color.a;
        // Stale renderers are polled only when this object has a Collider.
        triggerCollider = GetComponent<Collider>();
    }

    private bool IsSnail(Component comp)
    {
        // Checking the root tag means child colliders under a Snail-tagged root also count as
        // snails.
        return comp.CompareTag("Snail") || comp.transform.root.CompareTag("Snail");
    }

    void Update()
    {
        // Polling stops during the boss fight; DisableCharacterFadesForBoss has already emptied
        // the sets.
        if (isBossFightActive) return;

        // 在 Update 中持续轮询剔除已失效对象
        if (localSpinesInside.Count > 0 || localSpritesInside.Count > 0)
        {
            if (triggerCollider != null)
            {
                List<SkeletonAnimation> invalidSpines = null;
                // Stale entries are gathered first and released after the loop, because removing
                // from a HashSet while enumerating it throws.
                foreach (var spine in localSpinesInside)
                {
                    // 检查对象是否被销毁，或所在物体是否已被停用
                    if (spine == null || !spine.gameObject.activeInHierarchy)
                    {
                        if (invalidSpines == null) invalidSpines = new List<SkeletonAnimation>();
                        invalidSpines.Add(spine);
                    }
                }
                
                if (invalidSpines != null)
                {
                    foreach (var spine in invalidSpines)
                    {
                        // The building count is lowered once after both loops, so several stale
                        // renderers from one character do not empty it early.
                        ReleaseSpine(spine);
                    }
                }

                List<SpriteRenderer> invalidSprites = null;
                foreach (var spr in localSpritesInside)
                {
                    if (spr == null || !spr.gameObject.activeInHierarchy)
                    {
                        if (invalidSprites == null) invalidSprites = new List<SpriteRenderer>();
                        invalidSprites.Add(spr);
                    }
                }

                if (invalidSprites != null)
                {
                    foreach (var spr in invalidSprites)
                    {
                        ReleaseSprite(spr);
                    }
                }

                // 同一帧失效的渲染器只算一次离开
                if (invalidSpines != null || invalidSprites != null) UpdateBuildingAlpha();
            }
        }
    }

    void OnTriggerEnter(Collider collision)
    {
        if (isBossFightActive) return;
        
        bool isSnail = IsSnail(collision);
        // A snail that enters before allowSnailFade is set stays opaque until it enters again.
        if (isSnail && !allowSnailFade) return;

        // 只要是角色、敌人、NPC、或满足蜗牛条件的物体，就触发半透明
        if (collision.CompareTag("Player") || collision.CompareTag("Enemy") || 
            collision.CompareTag("NPC") || isSnail)
        {
            bool affectedSomething = false;

            // 1. 处理 Spine 骨骼动画 (玩家和骨骼化的NPC)
            var spines = collision.GetComponentsInChildren<SkeletonAnimation>();
            foreach (var spine in spines)
            {
                if (localSpinesInside.Add(spine)) // HashSet防止重复计算
                {
                    // The first fader to claim a skeleton stores its color and fades it, and later
                    // faders only bump the count. For example, in overlapping buildings A and B, A
                    // stores the color and sets 0.5 with count 1, and B raises the count to 2.
                    // Leaving A drops it to 1, so the skeleton stays faded.
                    if (!globalSpineFadeCount.ContainsKey(spine))
                    {
                        Color startColor = new Color(spine.skeleton.R, spine.skeleton.G, spine.skeleton.B, spine.skeleton.A);
                        globalSpineColors[spine] = startColor;
                        globalSpineFadeCount[spine] = 1;
                        
                        // 优先使用 RenderTexture 屏蔽淡出，有 fader 时不直接调 skeleton.A
                        var fader = spine.GetComponentInParent<PlayerRenderTextureFader>();
                        if (fader != null)
                        {
                            fader.SetAlpha(characterFadeAlpha);
                        }
                        else
                        {
                            spine.skeleton.A = characterFadeAlpha;
                        }
                    }
                    else
                    {
                        globalSpineFadeCount[spine]++;
                    }
                    affectedSomething = true;
                }
            }

            // 2. 处理 Sprite 图片 (纯图片NPC、GreenSnail等)
            var sprites = collision.GetComponentsInChildren<SpriteRenderer>();
            foreach (var spr in sprites)
            {
                // Renderers whose object name contains Shadow are left untouched.
                if (spr.gameObject.name.Contains("Shadow")) continue;

                if (localSpritesInside.Add(spr))
                {
                    if (!globalSpriteFadeCount.ContainsKey(spr))
                    {
                        // Stored before the alpha is changed, so release restores the unfaded
                        // color.
                        globalSpriteColors[spr] = spr.color;
                        globalSpriteFadeCount[spr] = 1;
                        var fadedColor = spr.color;
                        fadedColor.a = characterFadeAlpha;
                        spr.color = fadedColor;
                    }
                    else
                    {
                        globalSpriteFadeCount[spr]++;
                    }
                    affectedSomething = true;
                }
            }
            
            // 如果真的命中了透明化，更新计数并触发建筑物淡化
            if (affectedSomething)
            {
                // If every renderer was already held here, affectedSomething stays false and the
                // counter is not raised.
                charactersInThisBuilding++;
                // Only the change from 0 to 1 fades the building; later arrivals leave it as it
                // is.
                if (charactersInThisBuilding == 1)
                {
                    FadeBuilding(buildingFadeAlpha);
                }
            }
        }
    }
    
    void OnTriggerExit(Collider collision)
    {
        // Exit is not blocked by the boss flag or allowSnailFade; only renderers this instance
        // holds are released.
        bool isSnail = IsSnail(collision);
        
        if (collision.CompareTag("Player") || collision.CompareTag("Enemy") || 
            collision.CompareTag("NPC") || isSnail)
        {
            bool releasedSomething = false;
            var spines = collision.GetComponentsInChildren<SkeletonAnimation>();
            foreach (var spine in spines)
            {
                if (localSpinesInside.Remove(spine))
                {
                    ForceReleaseSpine(spine);
                    releasedSomething = true;
                }
            }

            var sprites = collision.GetComponentsInChildren<SpriteRenderer>();
            foreach (var spr in sprites)
            {
                if (localSpritesInside.Remove(spr))
                {
                    ForceReleaseSprite(spr);
                    releasedSomething = true;
                }
            }

            if (releasedSomething)
            {
                // One decrement per exit that released anything, matching the one increment per
                // effective enter.
                UpdateBuildingAlpha();
            }
        }
    }

    // GameObject 被禁用时，强制清空！防止脚本跨场景存留引用
    void OnDisable()
    {
        // Destroyed renderers are skipped; only live ones are restored.
        foreach (var spine in localSpinesInside)
        {
            if (spine != null) ForceReleaseSpine(spine);
        }
        localSpinesInside.Clear();

        foreach (var spr in localSpritesInside)
        {
            if (spr != null) ForceReleaseSprite(spr);
        }
        localSpritesInside.Clear();

        // Reset straight to 0 rather than decremented, so the building alpha is restored once
        // however many characters were inside.
        if (charactersInThisBuilding > 0)
        {
            charactersInThisBuilding = 0;
            FadeBuilding(buildingOriginalAlpha);
        }
    }

    /// <summary>
    /// Releases only renderers this instance holds, so it never lowers the global count for a
    /// renderer this building did not add.
    /// </summary>
    private void ReleaseSpine(SkeletonAnimation spine)
    {
        if (localSpinesInside.Remove(spine))
        {
            ForceReleaseSpine(spine);
        }
    }

    /// <summary>
    /// Renderers missing from the dictionary are ignored. At 0 the count and the stored color are
    /// both dropped, so the next fade stores a fresh color; a destroyed renderer is not restored.
    /// </summary>
    private void ForceReleaseSpine(SkeletonAnimation spine)
    {
        if (globalSpineFadeCount.ContainsKey(spine))
        {
            globalSpineFadeCount[spine]--;
            if (globalSpineFadeCount[spine] <= 0)
            {
                // 恢复不透明度
                var fader = spine != null ? spine.GetComponentInParent<PlayerRenderTextureFader>() : null;
                if (fader != null)
                {
                    fader.SetAlpha(1f);
                }
                else
                {
                    // 使用 SetColor 恢复原始颜色
                    spine.skeleton.SetColor(globalSpineColors[spine]);
                }
                globalSpineFadeCount.Remove(spine);
                globalSpineColors.Remove(spine);
            }
        }
    }

    private void ReleaseSprite(SpriteRenderer spr)
    {
        if (localSpritesInside.Remove(spr))
        {
            ForceReleaseSprite(spr);
        }
    }

    /// <summary>
    /// Uses the same counting as ForceReleaseSpine. A destroyed sprite skips the color write, but
    /// its dictionary entries are still removed.
    /// </summary>
    private void ForceReleaseSprite(SpriteRenderer spr)
    {
        if (globalSpriteFadeCount.ContainsKey(spr))
        {
            globalSpriteFadeCount[spr]--;
            if (globalSpriteFadeCount[spr] <= 0)
            {
                // 恢复不透明度
                if (spr != null) spr.color = globalSpriteColors[spr];
                globalSpriteFadeCount.Remove(spr);
                globalSpriteColors.Remove(spr);
            }
        }
    }

    private void UpdateBuildingAlpha()
    {
        // For example, two characters enter and the count is 2. When one leaves it drops to 1 and
        // the building stays faded; when the second leaves it reaches 0 and the alpha is restored.
        charactersInThisBuilding--;
        // Clamped so that extra releases cannot leave a negative count, which would stop the next
        // enter from fading the building. Once no renderer is left inside, the count is dropped
        // too, so characters that went stale in the same frame cannot keep it faded.
        if (charactersInThisBuilding <= 0 || (localSpinesInside.Count == 0 && localSpritesInside.Count == 0))
        {
            charactersInThisBuilding = 0;
            FadeBuilding(buildingOriginalAlpha);
        }
    }

    /// <summary>
    /// Changes only the alpha, keeping the sprite's current RGB.
    /// </summary>
    private void FadeBuilding(float targetAlpha)
    {
        if (buildingSprite != null)
        {
            Color color = buildingSprite.color;
            color.a = targetAlpha;
            buildingSprite.color = color;
        }
    }

    // 供外部调用，强制清空所有 BuildingFader 实例的残留状态
    public static void DisableCharacterFadesForBoss()
    {
        // The flag is set first, so OnTriggerEnter and Update stop reacting once this sweep has
        // run.
        isBossFightActive = true;
        // FindObjectsInactive.Include also visits faders on inactive objects.
        var allFaders = Object.FindObjectsByType<BuildingFader>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var fader in allFaders)
        {
            // 立即释放这个 BuildingFader 里所有人的半透状态
            foreach (var spine in fader.localSpinesInside)
            {
                if (spine != null) fader.ForceReleaseSpine(spine);
            }
            fader.localSpinesInside.Clear();

            foreach (var spr in fader.localSpritesInside)
            {
                if (spr != null) fader.ForceReleaseSprite(spr);
            }
            fader.localSpritesInside.Clear();

            // The counter is left unchanged, so the building keeps 0.15 until OnDisable restores
            // its original alpha. Exits no longer change it, because the sets are now empty.
            if (fader.charactersInThisBuilding > 0)
            {
                fader.FadeBuilding(0.15f); // 给建筑物一个极端半透明
            }
        }
    }
}
