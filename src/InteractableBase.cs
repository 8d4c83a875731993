/*
 * Base class for objects the player can interact with. Trigger enter and exit events from the
 * Player toggle an in-range flag and an exclamation prompt. ExecuteInteract runs the subclass's
 * OnInteract only while time is not paused. TriggerKnockAway turns off the collider, the prompt
 * and this component, then a coroutine flings, spins and shrinks the object for four seconds
 * before deactivating it.
 */
using System.Collections;
using UnityEngine;

/// 交互物基类 
public abstract class InteractableBase : MonoBehaviour
{
    [Header("视觉提示")]
    public SpriteRenderer exclamationSprite;

    [Header("交互设置")]
    [Tooltip("交互优先级（数字越大越优先，建议 NPC 设为 100，建筑设为 0）")]
    public int interactPriority = 0;

    /// <summary>
    /// Changed only by the trigger callbacks, and left for subclasses to read.
    /// </summary>
    protected bool isPlayerInRange = false;

    // 💡 留给具体的 NPC 或建筑去实现的专属逻辑
    protected abstract void OnInteract();

    protected virtual void Start()
    {
        if (exclamationSprite != null) exclamationSprite.gameObject.SetActive(false);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            isPlayerInRange = true;
            if (exclamationSprite != null) exclamationSprite.gameObject.SetActive(true);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            isPlayerInRange = false;
            if (exclamationSprite != null) exclamationSprite.gameObject.SetActive(false);
        }
    }

    // 统一的交互调用入口
    public void ExecuteInteract()
    {
        // A time scale of 0 blocks every interaction.
        if (Time.timeScale > 0) OnInteract();
    }

    // ==========================================
    // 💡 碾压炸飞动画逻辑 (4秒炸飞 + 缩小)
    // ==========================================
    public void TriggerKnockAway(Vector3 hitDirection)
    {
        Collider col = GetComponent<Collider>();
        if (col != null) col.enabled = false; // 关碰撞，无视物理

        if (exclamationSprite != null) exclamationSprite.gameObject.SetActive(false);

        // 直接在此处禁用组件！
        // 因为这段代码是建筑实例里的代码，禁用它不会影响游戏里其他的建筑！
        this.enabled = false; 

        // The coroutine keeps running even though the component was just disabled; in Unity,
        // disabling a component does not stop its coroutines.
        StartCoroutine(KnockAwayRoutine(hitDirection));
    }

    private IEnumerator KnockAwayRoutine(Vector3 hitDirection)
    {
        float duration = 4f;
        float elapsed = 0f;
        Vector3 startPos = transform.position;
        Vector3 startScale = transform.localScale;

        Vector3 randomOffset = new Vector3(Random.Range(-3f, 3f), 0, Random.Range(-3f, 3f));
        // Each X and Z offset falls between −3 and 3. Normalizing keeps the horizontal travel at
        // 20 units however strong the hit was.
        Vector3 finalDir = (hitDirection + randomOffset).normalized;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float progress = elapsed / duration;

            // At 2 seconds, progress is 0.5, so the object is 10 units out, 20 units up at the top
            // of the sine arc, and at half scale. It also spins 1080 degrees per second around
            // world Z.
            Vector3 newPos = startPos + (finalDir * 20f * progress);
            newPos.y += Mathf.Sin(progress * Mathf.PI) * 20f;

            transform.position = newPos;
            transform.Rotate(0, 0, 1080 * Time.deltaTime, Space.World);
            // The last frame can push progress slightly past 1. Lerp clamps there, so the scale
            // ends at exactly zero.
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, progress);

            yield return null;
        }

        // The object is deactivated rather than destroyed.
        gameObject.SetActive(false);
    }
}
