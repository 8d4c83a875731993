using UnityEngine;

public class BulletProjectile : MonoBehaviour
{
    public float speed = 40f;
    private Transform target;
    private float damage;

    public void Setup(Transform enemyTarget, float bulletDamage)
    {
        target = enemyTarget;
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
        Vector3 dirToAim = (aimPos - transform.position).normalized;
        // Zeroing y after normalising keeps flight flat, so horizontal speed drops when the target
        // is far above or below.
        dirToAim.y = 0f;

        // 子弹在水平面上追踪目标
        transform.Translate(dirToAim * speed * Time.deltaTime, Space.World);

        // Distance includes the height difference, so a target more than 0.5 units higher or lower
        // is never reached and only the 3 s lifetime ends the bullet.
        if (Vector3.Distance(transform.position, aimPos) < 0.5f)
        {
            // 到达目标后销毁，伤害不在此处结算
            Destroy(gameObject);
        }
    }
}
