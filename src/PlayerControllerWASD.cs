using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// 玩家移动与交互：WASD 或虚拟摇杆在 XZ 平面上移动（写入 Rigidbody 速度），
/// 并负责交互物的进出提示与 E 键/手机交互按钮的触发。
/// </summary>
public class PlayerControllerWASD : MonoBehaviour
{
    [Header("移动速度")]
    public float baseMoveSpeed = 5f;
    public float moveSpeed = 5f;          // 由 PlayerStats 按装备加成算出
    public float tempSpeedBonus = 0f;     // 道具带来的临时加速

    [Header("手机摇杆 (可选)")]
    public Joystick joystick;

    [Header("脚步声")]
    public AudioClip footstepClip;        // 骑车时由 VehicleController 置空
    public float footstepInterval = 0.35f;

    [HideInInspector] public Vector3 movement; // 本帧输入方向 (XZ)

    private Rigidbody rb;
    private PlayerStats stats;
    private PlayerSpineController spine;
    private float footstepTimer = 0f;

    // 当前站在其触发范围内的交互物
    private List<InteractableBase> interactablesInRange = new List<InteractableBase>();

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        stats = GetComponent<PlayerStats>();
        spine = GetComponent<PlayerSpineController>();
    }

    void Update()
    {
        // 死亡、眩晕、娱乐中、战斗中或暂停时不能移动也不能交互
        if (stats.isDead || stats.isStunned || stats.isEntertaining || stats.isInCombat || Time.timeScale == 0f)
        {
            // Only the body is stopped here; the animation is left alone so combat attack clips
            // are not cut off every frame.
            movement = Vector3.zero;
            rb.linearVelocity = Vector3.zero;
            return;
        }

        HandleInteractInput();

        movement = ReadMoveInput();
        float speed = moveSpeed + tempSpeedBonus;
        bool isDriving = spine != null && spine.isDriving;

        if (movement.magnitude > 0.1f)
        {
            rb.linearVelocity = movement * speed;
        }
        else if (isDriving && InventoryManager.Instance != null && InventoryManager.Instance.equippedVehicle != null)
        {
            // 松开方向键后载具惯性滑行，brakeSlideForce 越大滑得越远（车头上扬由 VehicleController 表现）
            float slide = InventoryManager.Instance.equippedVehicle.itemData.brakeSlideForce;
            rb.linearVelocity = Vector3.Lerp(rb.linearVelocity, Vector3.zero, Time.deltaTime / slide);
        }
        else
        {
            rb.linearVelocity = Vector3.zero;
        }

        // 骑车时朝向与动画交给 VehicleController
        if (spine != null && !isDriving)
        {
            if (movement.magnitude > 0.1f)
            {
                spine.SetAnimation(spine.moveAnim, true);
                spine.SetFacing(movement.x);
            }
            else
            {
                spine.SetAnimation(spine.idleAnim, true);
            }
        }

        UpdateFootsteps();
    }

    private Vector3 ReadMoveInput()
    {
        float h = 0f, v = 0f;
        Keyboard kb = Keyboard.current;
        if (kb != null)
        {
            if (kb.aKey.isPressed) h -= 1f;
            if (kb.dKey.isPressed) h += 1f;
            if (kb.sKey.isPressed) v -= 1f;
            if (kb.wKey.isPressed) v += 1f;
        }

        // 摇杆有输入时优先使用摇杆
        if (joystick != null && (joystick.Horizontal != 0f || joystick.Vertical != 0f))
        {
            h = joystick.Horizontal;
            v = joystick.Vertical;
        }

        // Normalized so diagonal keys are not faster than a single key.
        Vector3 input = new Vector3(h, 0f, v);
        return input.magnitude > 1f ? input.normalized : input;
    }

    private void UpdateFootsteps()
    {
        if (footstepClip == null || movement.magnitude <= 0.1f)
        {
            footstepTimer = 0f;
            return;
        }

        footstepTimer -= Time.deltaTime;
        if (footstepTimer <= 0f)
        {
            if (AudioManager.Instance != null) AudioManager.Instance.PlaySFX(footstepClip, 1f);
            footstepTimer = footstepInterval;
        }
    }

    // 清除残留速度并回到待机（战斗、演出、进入建筑前调用）
    public void HaltMovement()
    {
        movement = Vector3.zero;
        rb.linearVelocity = Vector3.zero;
        if (spine != null && !spine.isDriving) spine.SetAnimation(spine.idleAnim, true);
    }

    // ==========================================
    // 交互：进出触发区提示，E 键 / 手机按钮触发
    // ==========================================
    private void HandleInteractInput()
    {
        bool pressed = (Keyboard.current != null && Keyboard.current.eKey.wasPressedThisFrame) || MobileInteractButton.WasPressedThisFrame;
        if (!pressed) return;

        // 范围内同时有多个交互物时，优先级最高的生效（NPC 优先于建筑）
        InteractableBase best = null;
        foreach (InteractableBase target in interactablesInRange)
        {
            if (target == null || !target.enabled || !target.gameObject.activeInHierarchy) continue;
            if (best == null || target.interactPriority > best.interactPriority) best = target;
        }

        if (best != null) best.ExecuteInteract();
    }

    private void OnTriggerEnter(Collider other)
    {
        InteractableBase target = other.GetComponent<InteractableBase>();
        if (target == null || !target.enabled || interactablesInRange.Contains(target)) return;

        interactablesInRange.Add(target);
        if (UIManager.Instance != null && UIManager.Instance.hudController != null)
            UIManager.Instance.hudController.TriggerInteractPrompt();
    }

    private void OnTriggerExit(Collider other)
    {
        InteractableBase target = other.GetComponent<InteractableBase>();
        if (target == null || !interactablesInRange.Remove(target)) return;

        // Destroyed entries compare equal to null and are dropped, so they never hold the prompt.
        interactablesInRange.RemoveAll(t => t == null);
        if (interactablesInRange.Count == 0 && UIManager.Instance != null && UIManager.Instance.hudController != null)
            UIManager.Instance.hudController.ForceHidePrompt();
    }
}
