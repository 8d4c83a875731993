/*
 * Runtime object for an item that has been thrown or placed; Initialize must be called after
 * spawning. A thrown item is raised to height 0.5, aimed horizontally at the target, flies at 15
 * units per second, and destroys itself after 3 seconds. A placed item rests at 0.1 and stays. On
 * trigger contact, the item's effect type decides what happens and whether it is destroyed.
 */
using UnityEngine;

public class ItemEntity : MonoBehaviour
{
    private ItemData myData;
    private float flySpeed = 15f;
    private bool isFlying = false;
    private Vector3 targetDir;

    // 用 ItemData 进行初始化
    public void Initialize(ItemData data, bool thrown, Vector3 targetWorldPos)
    {
        myData = data;

        if (thrown)
        {
            // Setting both heights to 0.5 keeps the flight direction flat. A target exactly on the
            // item's position gives a zero direction, so the item stays where it is until it is
            // destroyed.
            targetWorldPos.y = 0.5f; 
            transform.position = new Vector3(transform.position.x, 0.5f, transform.position.z);

            targetDir = (targetWorldPos - transform.position).normalized;
            isFlying = true;
            
            Destroy(gameObject, 3f); // 飞行物安全回收
        }
        else
        {
            // 放置物留给场景清理
            transform.position = new Vector3(transform.position.x, 0.1f, transform.position.z);
        }
    }

    void Update()
    {
        if (isFlying)
        {
            transform.Translate(targetDir * flySpeed * Time.deltaTime, Space.World);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Before Initialize runs, myData is null and every contact is ignored.
        if (myData == null) return;

        // 1. 粘建筑：到建筑就销毁
        if (other.CompareTag("Building"))
        {
            Destroy(gameObject);
        }
        // 2. 减速蜗牛
        else if (other.CompareTag("Snail") && myData.effectType == ItemData.EffectType.SlowSnail)
        {
            // Slowing passes 0.5 where stunning passes 0. The item is destroyed even if no
            // SnailController is found.
            other.GetComponent<SnailController>()?.ApplyStatus(0.5f, myData.effectDuration);
            Destroy(gameObject);
        }
        // 3. 定身蜗牛
        else if (other.CompareTag("Snail") && myData.effectType == ItemData.EffectType.StunSnail)
        {
            other.GetComponent<SnailController>()?.ApplyStatus(0f, myData.effectDuration);
            Destroy(gameObject);
        }
        // 4. 伤害敌人
        else if (other.CompareTag("Enemy") && myData.effectType == ItemData.EffectType.DamageEnemy)
        {
            // A Snail or Enemy touched by an item with a different effect type matches no branch,
            // so the item survives.
            other.GetComponent<EnemyAI>()?.TakeDamage(myData.effectValue);
            Destroy(gameObject);
        }
    }
}
