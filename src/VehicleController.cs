/*
 * Puts the player on a vehicle prefab and drives its visuals. SwitchVehicle destroys any previous
 * vehicle, spawns the new one under the container, caches its seat and wheel transforms, then
 * mounts. Mounting widens the player's box collider from the item data, mutes footsteps and flags
 * the Spine controller as driving. Each Update checks combat state and, on a change, temporarily
 * dismounts by hiding the vehicle and restoring the on-foot setup, or remounts. While mounted it
 * seats the skeleton, flips both by X velocity, and picks a driving, sliding or stopped state with
 * wheel spin, body motion and engine clip.
 */
using UnityEngine;
using Spine.Unity;

public class VehicleController : MonoBehaviour
{
    [Header("引用设置")]
    public Transform vehicleContainer; // 载具的容器 (一般是放身体的父物体)
    /// <summary>
    /// Sibling components fetched from this GameObject in Awake.
    /// </summary>
    private PlayerControllerWASD moveScript;
    private PlayerSpineController spineController;
    private BoxCollider playerCollider;
    private Rigidbody rb;
    private PlayerCombat playerCombat; // 战斗状态监听

    [Header("载具音效")]
    public AudioClip engineMoveClip;
    public AudioClip engineIdleClip;
    private AudioSource vehicleAudio;
    /// <summary>
    /// Captured in Awake; mounting sets the footstep clip to null, and both dismount paths put this
    /// one back.
    /// </summary>
    private AudioClip originalFootstep;

    [Header("实时状态")]
    private ItemData currentVehicleData;
    private GameObject currentVehicleObj;
    
    // 动态缓存皮肤参数
    private Transform seatingPoint;
    /// <summary>
    /// Filled by SwitchVehicle with every transform under the vehicle whose name contains "Wheel".
    /// </summary>
    private Transform[] wheels;
    private Vector3 originalColliderSize;
    private Vector3 originalColliderCenter;
    /// <summary>
    /// Rest rotation of the spawned vehicle; the pitch lerps in Update return toward it.
    /// </summary>
    private Quaternion originalVehicleRot;
    /// <summary>
    /// Keeps growing while driving and serves as the phase of the body shake sine.
    /// </summary>
    private float shakeTimer;
    
    // 战斗下车状态
    private bool isTemporarilyDismounted = false;
    /// <summary>
    /// Fallback used until the first MountVehicle records the skeleton's real local z; the flag
    /// keeps later mounts from overwriting it, so it stays the on-foot value.
    /// </summary>
    private float originalSpineZ = -5.32f;
    private bool hasSavedSpineZ = false;

    void Awake()
    {
        moveScript = GetComponent<PlayerControllerWASD>();
        spineController = GetComponent<PlayerSpineController>();
        playerCollider = GetComponent<BoxCollider>();
        rb = GetComponent<Rigidbody>();
        playerCombat = GetComponent<PlayerCombat>();
        
        // 记录人形态原始碰撞体大小
        if (playerCollider != null)
        {
            // Recorded before any mount changes the collider, so RestoreOriginalCollider returns
            // to the on-foot shape.
            originalColliderSize = playerCollider.size;
            originalColliderCenter = playerCollider.center;
        }

        // Created at runtime; a spatial blend of 0 plays the engine as 2D sound, so volume does
        // not depend on the listener's position.
        vehicleAudio = gameObject.AddComponent<AudioSource>();
        vehicleAudio.loop = true;
        vehicleAudio.playOnAwake = false;
        vehicleAudio.spatialBlend = 0f;

        if (moveScript != null)
        {
            originalFootstep = moveScript.footstepClip;
        }
    }

    // 载具切换/上下车核心
    public void SwitchVehicle(ItemData data)
    {
        // 1. 销毁上一辆车
        if (currentVehicleObj != null)
        {
            // 角色模型位置复位
            if (spineController != null && spineController.skeletonAnimation != null)
            {
                // Update moved the skeleton onto the old vehicle's seat, so it is put back before
                // the vehicle goes.
                spineController.skeletonAnimation.transform.localPosition = new Vector3(0, 0, originalSpineZ);
            }
            Destroy(currentVehicleObj);
        }

        // 2. 若 data 为空，说明要在原地下车（下回人形态）
        if (data == null || data.vehiclePrefab == null)
        {
            currentVehicleData = null;
            isTemporarilyDismounted = false;
            if (spineController != null) spineController.isDriving = false;
            RestoreOriginalCollider();
            if (moveScript != null) moveScript.footstepClip = originalFootstep;
            if (vehicleAudio != null) vehicleAudio.Stop();
            return;
        }

        // 3. 生成新载具
        currentVehicleData = data;
        currentVehicleObj = Instantiate(data.vehiclePrefab, vehicleContainer);
        
        // 复位载具位置到原点
        currentVehicleObj.transform.localPosition = Vector3.zero;
        // Stored after spawning, so it is the prefab's own local rotation.
        originalVehicleRot = currentVehicleObj.transform.localRotation;
        
        // 抓取载具上的特制挂点
        seatingPoint = currentVehicleObj.transform.Find("SeatingPoint");
        
        // 收集车轮
        Transform[] allChildren = currentVehicleObj.GetComponentsInChildren<Transform>();
        System.Collections.Generic.List<Transform> wheelList = new System.Collections.Generic.List<Transform>();
        foreach (Transform child in allChildren)
        {
            if (child.name.Contains("Wheel"))
            {
                wheelList.Add(child);
            }
        }
        wheels = wheelList.ToArray();

        // 立即上车
        MountVehicle();
    }

    void Update()
    {
        // Nothing runs until SwitchVehicle has produced a vehicle.
        if (currentVehicleData == null || currentVehicleObj == null) return;

        // ================= 0. 战斗下车判定 =================
        bool needsInCombat = false;
        if (playerCombat != null)
        {
            if (playerCombat.isBossCombat)
            {
                needsInCombat = true;
            }
            else if (playerCombat.currentTarget != null)
            {
                needsInCombat = true;
            }
            else if (isTemporarilyDismounted && playerCombat.combatQueue.Count > 0)
            {
                needsInCombat = true;
            }
        }

        // Transitions fire only when the combat state differs from the current mount state.
        if (needsInCombat && !isTemporarilyDismounted)
        {
            DismountVehicleForCombat();
        }
        else if (!needsInCombat && isTemporarilyDismounted)
        {
            MountVehicle();
        }

        if (isTemporarilyDismounted) return;

        // ================= 1. 对齐坐骨 =================
        if (spineController != null && spineController.skeletonAnimation != null && seatingPoint != null)
        {
             // Set in world space every frame, so the skeleton follows the seat through shake,
             // slide offset and pitch.
             spineController.skeletonAnimation.transform.position = seatingPoint.position;
        }

        // ================= 2. 实时获取移动状态与朝向 =================
        float moveMag = moveScript.movement.magnitude;
        // Ground-plane speed; a fall or slope does not count as driving.
        float horizVel = new Vector3(rb.linearVelocity.x, 0f, rb.linearVelocity.z).magnitude;
        float velX = rb.linearVelocity.x;

        // 同步车辆机身翻转
        if (velX > 0.01f)
        {
            currentVehicleObj.transform.localScale = new Vector3(Mathf.Abs(currentVehicleObj.transform.localScale.x), currentVehicleObj.transform.localScale.y, currentVehicleObj.transform.localScale.z);
            if (spineController != null && spineController.skeletonAnimation != null)
                spineController.skeletonAnimation.Skeleton.ScaleX = 1f;
        }
        else if (velX < -0.01f)
        {
            currentVehicleObj.transform.localScale = new Vector3(-Mathf.Abs(currentVehicleObj.transform.localScale.x), currentVehicleObj.transform.localScale.y, currentVehicleObj.transform.localScale.z);
            if (spineController != null && spineController.skeletonAnimation != null)
                spineController.skeletonAnimation.Skeleton.ScaleX = -1f;
        }
        
        // 刹车车头上扬角度
        float brakePitch = currentVehicleObj.transform.localScale.x > 0 ? -8f : 8f;

        // ================= 3. 多状态切换与物理动画 =================
        if (moveMag > 0.1f)
        {
            // 【状态：正在骑行】
            spineController.SetAnimation("开车", true);
            // Degrees per second: a ground speed of 4 gives 200, which RotateWheels scales by
            // frame time.
            RotateWheels(horizVel * 50f);
            // Overwrites the local position each frame, which also clears any slide offset.
            ApplyBodyShake();
            // Quaternion.Lerp clamps its factor to 1, so a long frame snaps straight to the rest
            // rotation.
            currentVehicleObj.transform.localRotation = Quaternion.Lerp(currentVehicleObj.transform.localRotation, originalVehicleRot, Time.deltaTime * 10f);
            PlayVehicleAudio(engineMoveClip);
        }
        else if (horizVel > 0.5f)
        {
            // 【状态：漂移/刹车滑行中 — 保留减速滑行手感并维持“开车不动”骨骼动画】
            spineController.SetAnimation("开车不动", true);
            RotateWheels(0f);
            Quaternion targetPitch = originalVehicleRot * Quaternion.Euler(0, 0, brakePitch);
            currentVehicleObj.transform.localRotation = Quaternion.Lerp(currentVehicleObj.transform.localRotation, targetPitch, Time.deltaTime * 15f);
            // Shifts the body to a local z of -0.5 while sliding; the stopped branch eases it back
            // to zero.
            currentVehicleObj.transform.localPosition = Vector3.Lerp(currentVehicleObj.transform.localPosition, new Vector3(0, 0, -0.5f), Time.deltaTime * 15f);
            PlayVehicleAudio(engineMoveClip);
        }
        else
        {
            // 【状态：彻底停止】
            spineController.SetAnimation("开车不动", true);
            RotateWheels(0f);
            currentVehicleObj.transform.localRotation = Quaternion.Lerp(currentVehicleObj.transform.localRotation, originalVehicleRot, Time.deltaTime * 8f);
            currentVehicleObj.transform.localPosition = Vector3.Lerp(currentVehicleObj.transform.localPosition, Vector3.zero, Time.deltaTime * 8f);
            PlayVehicleAudio(engineIdleClip);
        }
    }

    private void PlayVehicleAudio(AudioClip clip)
    {
        // A null clip leaves whatever is already playing untouched.
        if (clip == null) return;
        // Restarts only on a clip change or after a Stop, so calling this every frame keeps the loop
        // going without restarting it.
        if (vehicleAudio.clip != clip || !vehicleAudio.isPlaying)
        {
            vehicleAudio.clip = clip;
            vehicleAudio.Play();
        }
    }

    // ================= 内部逻辑操作 =================
    private void MountVehicle()
    {
        // Callers reach this only with a spawned vehicle and its data set.
        isTemporarilyDismounted = false;
        currentVehicleObj.SetActive(true);
        
        if (moveScript != null) moveScript.footstepClip = null;
        
        if (spineController != null && spineController.skeletonAnimation != null)
        {
            spineController.isDriving = true;
            if (!hasSavedSpineZ) 
            {
                originalSpineZ = spineController.skeletonAnimation.transform.localPosition.z;
                hasSavedSpineZ = true;
            }
        }

        if (playerCollider != null)
        {
            // Only X and Z come from the item data; the height stays the collider's current Y.
            playerCollider.size = new Vector3(
                currentVehicleData.vehicleColliderSize.x, 
                playerCollider.size.y, 
                currentVehicleData.vehicleColliderSize.z
            );
            playerCollider.center = new Vector3(
                currentVehicleData.vehicleColliderOffset.x, 
                playerCollider.center.y, 
                currentVehicleData.vehicleColliderOffset.z
            );
        }
    }

    private void DismountVehicleForCombat()
    {
        isTemporarilyDismounted = true;
        // Hidden rather than destroyed, so remounting reuses the same vehicle instance.
        currentVehicleObj.SetActive(false);

        if (moveScript != null) moveScript.footstepClip = originalFootstep;
        if (vehicleAudio != null) vehicleAudio.Stop();

        if (spineController != null && spineController.skeletonAnimation != null)
        {
            spineController.isDriving = false;
            spineController.skeletonAnimation.transform.localPosition = new Vector3(0, 0, originalSpineZ);
            spineController.SetAnimation(spineController.idleAnim, true);
        }

        RestoreOriginalCollider();
    }

    private void RestoreOriginalCollider()
    {
        if (playerCollider != null)
        {
            playerCollider.size = originalColliderSize;
            playerCollider.center = originalColliderCenter;
        }
    }

    private void RotateWheels(float speed)
    {
        foreach (Transform wheel in wheels)
        {
            wheel.Rotate(0, 0, -speed * Time.deltaTime);
        }
    }

    private void ApplyBodyShake()
    {
        // The phase advances 25 radians per second, a shake period of about 0.25 s with a 0.18
        // amplitude on local Z; X and Y are held at zero.
        shakeTimer += Time.deltaTime * 25f;
        float shakeOffsetZ = Mathf.Sin(shakeTimer) * 0.18f;
        currentVehicleObj.transform.localPosition = new Vector3(0, 0, shakeOffsetZ);
    }
}
