using UnityEngine;

public class BulletProjectile : MonoBehaviour
{
    public float speed = 40f;
    private Transform target;
    private float damage;

    public void Setup(Transform targetTransform, float bulletDamage)
    {
        target = targetTransform;
        damage = bulletDamage;

        // Aims half a unit above the target's pivot, the same offset Update tracks.
        Vector3 dir = (target.position + new Vector3(0, 0.5f, 0) - transform.position).normalized;
        float yaw = Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg;

        // X 轴旋转 90 度，让子弹模型朝向目标方向
        transform.rotation = Quaternion.Euler(90f, -yaw, 0f);

        // A lifetime cap removes the bullet even if it never reaches its target.
        Destroy(gameObject, 3f);
    }

    void Update()
    {
        if (target == null || !target.gameObject.activeSelf)
        {
            Destroy(gameObject);
            return;
        }

        Vector3 aimPos = target.position + new Vector3(0, 0.5f, 0);
        Vector3 dirToAim = aimPos - transform.position;
        // Zeroing y before normalising keeps flight flat at full speed when the target is above or
        // below.
        dirToAim.y = 0f;
        dirToAim = dirToAim.normalized;

        // 子弹在水平面上追踪目标
        transform.Translate(dirToAim * speed * Time.deltaTime, Space.World);

        // Measured on the ground plane like the flight, so a target higher or lower than the bullet
        // is still reached.
        if (Vector3.Distance(transform.position, new Vector3(aimPos.x, transform.position.y, aimPos.z)) < 0.5f)
        {
            // 到达目标后销毁，伤害不在此处结算
            Destroy(gameObject);
        }
    }
}
