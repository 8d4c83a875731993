/*
 * Player-side combat: plays attack animations with delayed hit effects and bullets, runs the
 * aim-and-click throw of an inventory item, and keeps the queue of enemies engaged with the
 * player. Both attack triggers take the equipped weapon from InventoryManager, start the Spine
 * attack animation and run a coroutine that spawns effects after 40% of the attack interval.
 * PrepareThrow arms aiming, Update turns the next press into ExecuteThrow, and CancelThrow
 * disarms. When the last enemy leaves the queue, RestoreWorld resets camera zoom, movement and the
 * combat flag, except during boss combat.
 */
using Unity.Cinemachine;
using UnityEngine;
using System.Collections;
using UnityEngine.InputSystem;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using Spine.Unity;
public class PlayerCombat : MonoBehaviour
{
    [Header("基础战斗属性")]
    public float baseDamage = 5f;
    public float baseAttackRate = 1f;
    [Header("当前战斗属性")]
    public float currentDamage;
    public float currentAttackRate;
    /// <summary>
    /// Cleared to zero so the first attack is available straight away; the duel loops in EnemyAI
    /// and SnailController advance it.
    /// </summary>
    [HideInInspector] public float nextAvailableAttackTime = 0f;

    [Header("投掷系统状态")]
    public bool isAimingThrow = false;
    /// <summary>
    /// Slot chosen in PrepareThrow; ExecuteThrow spawns its item and consumes it.
    /// </summary>
    private InventorySlotData pendingThrowItem;
    /// <summary>
    /// Counts down in Update; presses are ignored until it reaches zero.
    /// </summary>
    private float throwCooldown = 0f;

    [Header("空手战斗配置 (当没有装备武器时)")]
    public GameObject vfxPunch;
    public AudioClip defaultPunchSFX;

    public Vector3 offsetPunch = new Vector3(0.6f, 0f, 0f);
    public float combatZoomSize = 3.5f;
    public List<EnemyAI> combatQueue = new List<EnemyAI>();
    [Header("战斗调度配置")]
    public CinemachineCamera vcam;
    /// <summary>
    /// Captured from the camera lens in Start and put back by RestoreWorld.
    /// </summary>
    private float originalZoomSize;
    [Header("实时队列状态 (Debug用)")]
    public EnemyAI currentTarget;
    [HideInInspector] public bool isBossCombat = false;

    void Start()
    {
        currentDamage = baseDamage;
        currentAttackRate = baseAttackRate;
        if (vcam != null) originalZoomSize = vcam.Lens.OrthographicSize;
    }

    void Update()
    {
        // Pointer.current covers mouse, pen or touch, so any primary press can throw, while the
        // right-click cancel only checks the mouse.
        if (isAimingThrow && Pointer.current != null)
        {
            if (throwCooldown > 0)
            {
                // Uses scaled deltaTime, so the countdown stops while Time.timeScale is 0.
                throwCooldown -= Time.deltaTime;
                return;
            }

            if (Pointer.current.press.wasPressedThisFrame)
            {
                // A press over a UI element cancels aiming instead of throwing.
                if (UnityEngine.EventSystems.EventSystem.current != null &&
                    UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                {
                    CancelThrow(); // 点在 UI 上，自动取消瞄准状态
                    return;
                }

                ExecuteThrow(Pointer.current.position.ReadValue());
            }
            else if (Mouse.current != null && Mouse.current.rightButton.wasPressedThisFrame)
            {
                CancelThrow();
            }
        }
    }

    public void TriggerAttackVisuals(EnemyAI target)
    {
        // Example: an attack rate of 2 gives a 0.5 second interval; the animation gets that length
        // and effects spawn after 0.2 seconds.
        float attackInterval = 1f / currentAttackRate;
        // 🔥 1. 准备动作名称和武器数据
        string actionName = "拳击"; // 默认空手
        ItemData weapon = null;

        if (InventoryManager.Instance != null && InventoryManager.Instance.equippedWeapon != null &&
            InventoryManager.Instance.equippedWeapon.itemData != null)
        {
            weapon = InventoryManager.Instance.equippedWeapon.itemData;
            // The weapon's item name is passed on as the animation name; with no weapon the
            // default bare-hand name is used.
            actionName = weapon.itemName; // ✨ 直接使用武器名称（如“火麒麟”）作为动作
        }

        // 🔥 2. 播动作：调用主角身上的 PlayerSpineController
        PlayerSpineController psc = GetComponent<PlayerSpineController>();
        if (psc != null)
        {
            psc.PlayAttackAnimation(actionName, attackInterval);
        }

        // 🔥 3. 直接启动协程，把武器数据和攻击间隔传进去！
        StartCoroutine(VFXRoutine(weapon, target, attackInterval * 0.4f, psc));
    }

    private IEnumerator VFXRoutine(ItemData weapon, EnemyAI target, float delay, PlayerSpineController psc)
    {

        // WaitForSeconds follows Time.timeScale, so the hit waits through pauses.
        yield return new WaitForSeconds(delay);
        // The sound plays before the target check, so it is heard even if the target died during
        // the delay; every weapon branch plays fireSFX at volume 1, bare hands the punch clip at
        // 2.
        if (weapon != null)
        {
            if (weapon.itemName == "火麒麟")
            {
                AudioManager.Instance.PlaySFX(weapon.fireSFX, 1.0f);
            }
            else if (weapon.itemName == "沙漠之鹰")
            {
                // 主要是用雷吼之声替换空气波
                AudioManager.Instance.PlaySFX(weapon.fireSFX, 1.0f);
            }
            else
            {
                AudioManager.Instance.PlaySFX(weapon.fireSFX, 1.0f);
            }
        }
        else
        {
            // 就算是没枪，尝试发出泥泞的拳击声
            AudioManager.Instance.PlaySFX(defaultPunchSFX, 2.0f);
        }


        // ================== 🔥 终极防线：拳头落下前检查生命 ==================
        if (target == null || !target.gameObject.activeSelf || target.IsDead())
        {
            // Checked after the delay because the enemy may have been destroyed, disabled or
            // killed meanwhile; nothing is spawned then.
            yield break; // 敌人已死，直接中止资源生成
        }

        // 1. 基础信息提取
        int facingDirection = psc != null ? psc.FacingDirection : 1;
        Vector3 waistPos = transform.position + new Vector3(0f, 0.5f, 0f);

        GameObject finalPrefab = vfxPunch;
        GameObject bulletPrefab = null;
        Vector3 currentOffset = offsetPunch;

        // 2. 货币替换军火商检查
        if (weapon != null)
        {
            // A weapon without an effect prefab keeps the punch effect but still uses its own
            // offset and bullet.
            if (weapon.weaponVfxPrefab != null) finalPrefab = weapon.weaponVfxPrefab;
            bulletPrefab = weapon.bulletPrefab;
            currentOffset = weapon.vfxOffset;
        }

        // 3. 计算左右翻转偏移 (防止枪口总指向右边)
        Vector3 appliedOffset = new Vector3(currentOffset.x * facingDirection, currentOffset.y, currentOffset.z);

        Vector3 firePosition = waistPos + appliedOffset;
        // Effects and bullets are rotated 90 degrees about X so they lie flat.
        Quaternion flatRot = Quaternion.Euler(90f, 0f, 0f);

        // 4. 实例生成赛场资源
        if (finalPrefab != null)
        {
            GameObject effect = Instantiate(finalPrefab, firePosition, flatRot);
            // The sign of the x scale follows the facing, mirroring the effect when facing left.
            effect.transform.localScale = new Vector3(
                facingDirection * Mathf.Abs(effect.transform.localScale.x),
                effect.transform.localScale.y, effect.transform.localScale.z);
        }

        if (bulletPrefab != null)
        {
            GameObject bulletObj = Instantiate(bulletPrefab, firePosition, flatRot);
            BulletProjectile bullet = bulletObj.GetComponent<BulletProjectile>();
            if (bullet != null)
            {
                // The bullet carries currentDamage as read at spawn time, after the delay.
                bullet.Setup(target.transform, currentDamage);
            }
        }
    }
    /// <summary>
    /// Boss variant takes a Transform and a dead flag captured by the caller at call time instead
    /// of an EnemyAI.
    /// </summary>
    public void TriggerAttackVisualsBoss(Transform targetTransform, bool isTargetDead)
    {
        float attackInterval = 1f / currentAttackRate;

        // 🔥 1. 准备动作名称和武器数据
        string actionName = "拳击"; // 默认空手
        ItemData weapon = null;

        if (InventoryManager.Instance != null && InventoryManager.Instance.equippedWeapon != null &&
            InventoryManager.Instance.equippedWeapon.itemData != null)
        {
            weapon = InventoryManager.Instance.equippedWeapon.itemData;
            actionName = weapon.itemName; // ✨ 直接使用武器名称（如“火麒麟”）作为动作
        }

        // 🔥 2. 播动作（这个动作是随着上一击（动画/攻击）结束而结束时进行后续的攻击动作的）：调用主角身上的 PlayerSpineController
        PlayerSpineController psc = GetComponent<PlayerSpineController>();
        if (psc != null)
        {
            psc.PlayAttackAnimation(actionName, attackInterval);
        }

        StartCoroutine(VFXRoutineCore(weapon, targetTransform, attackInterval * 0.4f, psc, isTargetDead));
    }

    private IEnumerator VFXRoutineCore(ItemData weapon, Transform targetTransform, float delay, PlayerSpineController psc, bool isTargetDead)
    {

        yield return new WaitForSeconds(delay);

        // The dead flag is not re-read after the delay; a boss killed during it is only skipped if
        // its object was destroyed or deactivated.
        if (targetTransform == null || !targetTransform.gameObject.activeSelf || isTargetDead) yield break;

        int facingDirection = psc != null ? psc.FacingDirection : 1;
        Vector3 waistPos = transform.position + new Vector3(0f, 0.5f, 0f);

        GameObject finalPrefab = vfxPunch;
        GameObject bulletPrefab = null;
        Vector3 currentOffset = offsetPunch;

        if (weapon != null)
        {
            if (weapon.weaponVfxPrefab != null) finalPrefab = weapon.weaponVfxPrefab;
            bulletPrefab = weapon.bulletPrefab;
            currentOffset = weapon.vfxOffset;
        }

        Vector3 appliedOffset = new Vector3(currentOffset.x * facingDirection, currentOffset.y, currentOffset.z);
        Vector3 firePosition = waistPos + appliedOffset;
        Quaternion flatRot = Quaternion.Euler(90f, 0f, 0f);


        if (finalPrefab != null)
        {
            GameObject effect = Instantiate(finalPrefab, firePosition, flatRot);
            effect.transform.localScale = new Vector3(
                facingDirection * Mathf.Abs(effect.transform.localScale.x),
                effect.transform.localScale.y, effect.transform.localScale.z);
        }

        if (bulletPrefab != null)
        {
            GameObject bulletObj = Instantiate(bulletPrefab, firePosition, flatRot);
            BulletProjectile bullet = bulletObj.GetComponent<BulletProjectile>();
            if (bullet != null)
            {
                bullet.Setup(targetTransform, currentDamage);
            }
        }
    }

    // --- 投掷系统 ---
    public void PrepareThrow(InventorySlotData slot)
    {
        isAimingThrow = true;
        pendingThrowItem = slot;
        // Blocks presses for 0.2 seconds of scaled time after aiming starts.
        throwCooldown = 0.2f;
        if (slot.itemData.cursorIcon != null)
        {
            // The cursor hotspot is the icon's centre, e.g. a 64 by 64 icon gives (32, 32).
            Vector2 hotspot = new Vector2(slot.itemData.cursorIcon.width / 2f, slot.itemData.cursorIcon.height / 2f);
            Cursor.SetCursor(slot.itemData.cursorIcon, hotspot, CursorMode.Auto);
        }
        // 调用标准化的 ShowFloatingText，参数为 (文本, 颜色, 世界坐标)
        if (UIManager.Instance != null && UIManager.Instance.hudController != null)
        {
            UIManager.Instance.hudController.ShowFloatingText("点击投掷！", Color.yellow, transform.position);
        }
    }

    private void ExecuteThrow(Vector2 screenPos)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        // Horizontal plane at the player's height, onto which the pressed screen point is
        // projected.
        Plane groundPlane = new Plane(Vector3.up, new Vector3(0, transform.position.y, 0));
        // Raycast is false when the ray is parallel to the plane or meets it behind the camera;
        // then nothing is spawned or consumed, but aiming still ends.
        if (groundPlane.Raycast(ray, out float distance))
        {
            Vector3 targetPoint = ray.GetPoint(distance);
            // The item spawns at the player and receives the projected point as its target.
            GameObject itemGO = Instantiate(pendingThrowItem.itemData.entityPrefab, transform.position, Quaternion.identity);
            ItemEntity entity = itemGO.GetComponent<ItemEntity>();
            if (entity != null)
            {
                entity.Initialize(pendingThrowItem.itemData, true, targetPoint); // true 表示开过光
            }
            if (InventoryManager.Instance != null)
            {
                InventoryManager.Instance.ConsumeItem(pendingThrowItem);
            }

        }
        // Reached after every press that gets here, so a miss also ends aiming.
        CancelThrow();
    }

    public void CancelThrow()
    {
        isAimingThrow = false;
        pendingThrowItem = null;
        // A null texture puts back the default cursor.
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }

    // ================== 核心战斗队列 ==================

    public void RequestJoinCombat(EnemyAI enemy)
    {
        // 不要被名字骗了：你没有接入才需要进气泡
        if (!combatQueue.Contains(enemy))
        {
            // The Contains check keeps an enemy from being queued twice.
            combatQueue.Add(enemy);
            Debug.Log($"<color=yellow>[队列] 敌人 {enemy.name} 加入排队，当前人数: {combatQueue.Count}</color>");
        }
    }

    public void RemoveFromCombatQueue(EnemyAI enemy)
    {
        // 你没死才需要出列
        if (combatQueue.Contains(enemy)) combatQueue.Remove(enemy);
        // Clearing the target stops a removed enemy staying the current target.
        if (currentTarget == enemy) currentTarget = null;

        if (combatQueue.Count == 0)
        {
            // The world is only restored when the queue is empty; otherwise the combat lock stays.
            RestoreWorld();
        }
        else
        {
            Debug.Log($"<color=orange>[系统] 击杀一个敌人，队列中还有 {combatQueue.Count} 人，保持战斗锁定！</color>");
        }
    }

    public void RestoreWorld()
    {
        // During boss combat nothing is reset here, currentTarget included.
        if (isBossCombat) return;

        if (vcam != null) vcam.Lens.OrthographicSize = originalZoomSize;

        PlayerControllerWASD controller = GetComponent<PlayerControllerWASD>();
        if (controller != null) controller.enabled = true;

        PlayerStats stats = GetComponent<PlayerStats>();
        if (stats != null) stats.isInCombat = false;

        currentTarget = null;
        Debug.Log("<color=white>[系统] 战斗结束，镜头恢复，玩家控制权归还。</color>");
    }

}
