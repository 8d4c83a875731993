/*
 * Runs the StoreBuilding start-up, then lifts the merchant to y 0.5 when it sits at or below 0.1,
 * and lays the first SpriteRenderer found on it or its children flat.
 */
using UnityEngine;

public class MerchantNPC : StoreBuilding
{
  // 只覆盖 Start，确保不要去覆盖父类 StoreBuilding 的逻辑
    protected override void Start()
    {
        base.Start(); // 先跑父类保证摄像机剔除等正常
        
        // 防止商人掉下地，防沉降
        if (transform.position.y <= 0.1f)
        {
            transform.position = new Vector3(transform.position.x, 0.5f, transform.position.z);
        }
        
        SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
        if (sr != null)
        {
            sr.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        }
    }
}
