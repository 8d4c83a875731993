/*
 * A world NPC that runs one task chain from NPCEventData, getting its data either from an outside
 * Initialize call or from presetData in Start. Interacting freezes time, looks up the NPC's stage
 * in NPCProgressionManager and opens either the stage dialog or the final reward dialog through
 * UIManager. The callback passed to the UI pays costs or hands out items, updates progress and
 * restores time. A static list of enabled instances lets those callbacks hide every copy of the
 * same NPC, or every other NPC, at once.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

public class NormalNPC : InteractableBase
{
    [Header("手动摆放配置")]
    [Tooltip("如果是通过MapManager生成的，这里留空。如果策划想在地图里死磕一个固定NPC，把剧本拖到这里！")]
    public NPCEventData presetData; 

    private NPCEventData myData; // 运行时实际读取的数据
    private int currentStageIndex = 0;

    // --- 全局引用列表（用于秒杀同名的NPC实例） ---
    static List<NormalNPC> activeNPCInstances = new List<NormalNPC>();


     void OnEnable()
    {
        // Enabled instances register here and OnDisable removes them, so the vanish helpers only
        // see active NPCs.
        activeNPCInstances.Add(this);

        // 如果NPC的任务推进到全完成/彻底消失：第(4)阶段
        if (myData != null && NPCProgressionManager.IsNPCCompleted(myData.uniqueID)) 
        {
            // Before Initialize has run myData is null and the check is skipped, so this only
            // hides an instance enabled after its data was set and its chain was completed.
            gameObject.SetActive(false);
        }
    }   

    void OnDisable()
    {
        activeNPCInstances.Remove(this);
    }

    
    protected override void Start()
    {
        base.Start(); // 必须调用，它会隐藏感叹号提示

        // A preset only applies when Initialize has not already supplied data, so data passed in
        // from outside wins.
        if (myData == null && presetData != null)
        {
            Initialize(presetData);
        }
        

        if(transform.position.y <= 0.1f )
        {
            // 强制给它补齐 0.5f 的高度，让它稳稳站在带碰撞的平台上！
            transform.position = new Vector3(transform.position.x, 0.5f, transform.position.z);
            Debug.Log($"<color=yellow>NPC {gameObject.name} 坐标太低，已自动拔高防隐身！</color>");
        }
    }



// 接收预设参数
public void Initialize(NPCEventData data)
{
    myData = data;

    // 读档瞬间判断
    if (NPCProgressionManager.IsNPCCompleted(myData.uniqueID)) 
    {
        // Completed chains never show again: the instance is disabled before any Spine or sprite
        // set-up.
        gameObject.SetActive(false); 
        return;
    }

    // 处理 Spine 大地图模型数据配置
    SkeletonAnimation spine = GetComponentInChildren<SkeletonAnimation>();
    if (spine != null && myData.skeletonDataAsset != null)
    {
        spine.skeletonDataAsset = myData.skeletonDataAsset;
        // Rebuilds the skeleton from the asset just assigned; the skin lookup below needs that new
        // skeleton data.
        spine.Initialize(true, false);
        
        // 加载数据里面配置的默认出生皮肤
        Spine.Skin targetSkin = spine.Skeleton.Data.FindSkin(myData.initialSkin);
        if (targetSkin != null)
        {
            spine.Skeleton.SetSkin(targetSkin);
        }
        else
        {
            Debug.LogWarning($"<color=red>警告：NPC的Spine资源中找不到名为 {myData.initialSkin} 的皮肤！</color>");
        }
        
        // 让大地图上的蜗牛大小也受策划配置影响
        spine.transform.localScale = Vector3.one * myData.mapSpineScale;
        
        // After the skin change the slots return to setup pose and the current animation state is
        // reapplied, so the new skin's attachments show at once.
        spine.Skeleton.SetSlotsToSetupPose();
        spine.AnimationState.Apply(spine.Skeleton);
    }

    // 处理 SpriteRenderer 空对象或精灵动图
    SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>(); // 注释：这里用 GetComponentInChildren 可以自动查孙子级
    if (sr != null && myData != null && myData.npcPortrait != null)
    {
        sr.sprite = myData.npcPortrait;
        sr.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
    }
}
    // 玩家按下 E 后的交互触发
    protected override void OnInteract()
    {
        if (myData == null) return;
        // Time stays frozen until one of the result callbacks sets timeScale back to 1.
        Time.timeScale = 0f; // 世界静音等待剧情

        // 获取当前NPC所处的剧情阶段
        currentStageIndex = NPCProgressionManager.GetNPCStage(myData.uniqueID);

        // 判断是否在前三次对话中 (0, 1, 2)
        if (currentStageIndex < myData.stages.Length)
        {
            // The index is kept in currentStageIndex so OnPlayerMakeChoice, called later by the
            // UI, reads the same stage.
            NPCEventStage currentStage = myData.stages[currentStageIndex];
            
            // 先检查玩家是否具备完成任务的条件
            bool conditionMet = CheckIfConditionMet(currentStage);

            // 调用剧情对话UI，把两个按钮绑定到回调里！
            UIManager.Instance.ShowNPCDialogue(myData, currentStage, conditionMet, OnPlayerMakeChoice);
        }
        else if(currentStageIndex == myData.stages.Length)
        {
            // 【第四阶段：一站式领奖】直接显示长对话和最终高额奖励
            UIManager.Instance.ShowRewardDialogue(myData, OnClaimFinalReward);
        }
    }

    // --- 条件判断引擎 ---
    private bool CheckIfConditionMet(NPCEventStage stage)
    {
        PlayerStats stats = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerStats>();

        switch (stage.taskType)
        {
            case NPCTaskType.PayMoney:
                // Example: requiredAmount 1000 with money 999 gives false, and the dialog opens
                // with the condition unmet.
                return stats.money >= stage.requiredAmount; // 身上的钱够不够
                
            case NPCTaskType.SubmitItem:
                // 检查背包里有没有足够数量的该种道具 (使用 InventoryManager)
                return InventoryManager.Instance.HasItem(stage.requiredItem, (int)stage.requiredAmount);

            case NPCTaskType.KillEnemies:
                return stats.questKills >= stage.requiredAmount; // 击杀数够不够

            case NPCTaskType.VisitGym:
                return stats.questGymVisits >= stage.requiredAmount; // 健身次数够不够
        }
        // Any task type not handled above counts as met here.
        return true;
    }
// 玩家在对话框内按下“接受/支付”或者“拒绝/离开”后的回调处理
    private void OnPlayerMakeChoice(bool accepted)
    {
        // AdvanceNPCStage only runs inside the accept callback below, so the stored index still
        // points at the stage that was shown.
        NPCEventStage currentStage = myData.stages[currentStageIndex];
        PlayerStats stats = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerStats>();

        if (accepted)
        {
            // 玩家点击了接受支付：先弹出接受后的回应长对话，然后扣款/扣道具
            UIManager.Instance.ShowResultText(currentStage.successText, () =>
            {
                // 扣除钱款
                if (currentStage.taskType == NPCTaskType.PayMoney)
                    stats.ModifyMoney(-currentStage.requiredAmount);

                // 离开时扣除道具
                if (currentStage.taskType == NPCTaskType.SubmitItem)
                    InventoryManager.Instance.ConsumeSpecificItem(currentStage.requiredItem, (int)currentStage.requiredAmount);

                // Progress moves on only after payment, which also starts the cooldown and, on
                // reaching stage 1, sets the active chain; the kill and gym counters are then
                // zeroed so the next stage counts from zero.
                NPCProgressionManager.AdvanceNPCStage(myData.uniqueID);
                // 阶段完成后清空计数，防止进入下一个阶段后直接满足条件
                stats.questKills = 0;
                stats.questGymVisits = 0;
                // Time resumes first; hiding the same-ID copies and then every other NPC leaves no
                // registered NPC with data active.
                Time.timeScale = 1f;
                VanishAllSameNPCs(myData.uniqueID); // 恢复游戏时间，NPC原地消失
                VanishOtherNPCs(myData.uniqueID);
            });
        }
        else
        {
            // 玩家拒绝：弹出拒绝对话，什么都不扣，只发放补偿道具
            UIManager.Instance.ShowResultText(currentStage.refuseText, () =>
            {
                // 离开后发放补偿道具 (示例：发放一个任务纪念信)
                if (currentStage.refuseRewardItem != null)
                    InventoryManager.Instance.TryAddItem(currentStage.refuseRewardItem);
                // Refusing does not advance the stage, so the same stage is offered again on a
                // later interaction.
                NPCProgressionManager.UpdateInteractionTime(myData.uniqueID); // 拒绝后开启90秒冷却
                VanishAllSameNPCs(myData.uniqueID);
                Time.timeScale = 1f; // 恢复游戏时间，NPC离开
                
            });
        }
    }
    // 辅助方法：让所有同名NPC立刻消失
        private static void VanishAllSameNPCs(string npcID)
        {
            // Walks a copy because SetActive(false) fires OnDisable, which removes the instance
            // from the list being walked.
            foreach (var npc in activeNPCInstances.ToArray())
            {
                if (npc != null && npc.myData != null && npc.myData.uniqueID == npcID)
                {
                    npc.gameObject.SetActive(false);
                }
            }
        }

        private static void VanishOtherNPCs(string lockedNpcID)
        {
            // 我们必须知道刚才被锁住的那个NPC是谁！
            foreach (var npc in activeNPCInstances.ToArray())
            {
                if (npc != null && npc.myData != null)
                {
                    // 只要当前池子里的 NPC 的 uniqueID 不等于刚才放行的那个 ID，统统挖走隐藏！
                    if (npc.myData.uniqueID != lockedNpcID)
                    {
                        npc.gameObject.SetActive(false);
                        
                    }
                }
            }
        }

    // 第四次最终独白点击“领取当前任务奖励”后的终极结账
private void OnClaimFinalReward()
{
    // 1. 派发最终领取物品
    if (myData.finalRewardItems != null)
    {
        // Each item goes through TryAddItem; its result is not checked here.
        foreach (ItemData rewardItem in myData.finalRewardItems)
        {

            InventoryManager.Instance.TryAddItem(rewardItem);
            // Set inside the loop, so for uniqueID "1" the player's flag is only set when the
            // reward list has at least one item.
            if(myData.uniqueID == "1")
            {
                  PlayerStats stats = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerStats>();
                    stats.hasLobsterEffect = true; // 👈 瞬间吃大龙虾！
            }
        }
    }
        // MarkNPCCompleted also clears activeNPCChainID; from now on OnEnable and Initialize hide
        // this NPC.
        NPCProgressionManager.MarkNPCCompleted(myData.uniqueID);
        NPCProgressionManager.UpdateInteractionTime(myData.uniqueID); // 领奖后大概率会死7-10分钟，90秒冷却无所谓

        

    // 3. 合作愉快，弹出单字“再会”作为结束语
    UIManager.Instance.ShowResultText("合作愉快，再会！", () => {
        // Time stays frozen through the closing line and resumes only when it is dismissed.
        Time.timeScale = 1f; // 所有打扫赛场的代码都写完了，此时才真的恢复时间！
        VanishAllSameNPCs(myData.uniqueID);
    });
}
}
