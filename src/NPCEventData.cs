/*
 * Serializable data that scripts one NPC's task chain: each stage holds alternating dialog lines,
 * a task condition with its amount, an optional refuse reward and the texts for accepting or
 * refusing, and the asset adds the final reward dialogue, reward items and display tuning.
 * NormalNPC reads the stage at the index NPCProgressionManager keeps under uniqueID, and treats an
 * index equal to the stages length as the final reward step.
 */
using System;
using UnityEngine;

[Serializable]
public class NPCDialogLine
{
    public bool isPlayerSpeaking; // true:主角说(黄色) | false:NPC说(白色)
    [TextArea(2, 4)] public string text;
}

[Serializable]
public class NPCEventStage
{
    [Header("对话内容 (交替对话)")]
    public NPCDialogLine[] dialogLines;

    [Header("任务条件配置")]
    public NPCTaskType taskType;
    [Tooltip("如果是提交道具任务，把需要的道具数据拖到这里")]
    public ItemData requiredItem; 
    [Tooltip("金钱花费数量 / 击杀所需数量 / 健身房所需次数")]
    public long requiredAmount = 1000L;

    [Header("拒绝时的补偿奖励 (选填)")]
    public ItemData refuseRewardItem;

    [Header("选项文本")]
    public string acceptOptionText = "接受/支付";
    public string refuseOptionText = "离开/拒绝";

    [Header("结果文本 (玩家开口说)")]
    [TextArea(2, 3)] public string successText = "钱多，那我就试试吧！";
    [TextArea(2, 3)] public string refuseText = "谁知道你是不是在骗我，走了。";    
}

[CreateAssetMenu(fileName = "NewNPCEvent", menuName = "百亿蜗牛/NPC事件数据")]
public class NPCEventData : ScriptableObject
{
    public string npcName;
    public Sprite npcPortrait;
    /// <summary>
    /// Key for every NPCProgressionManager lookup, so assets sharing a uniqueID share progress and
    /// their NPC instances are hidden together.
    /// </summary>
    public string uniqueID;    // 唯一标识符！比如 "Merchant_A"，"DoctorLee"

    [Header("Spine 立绘配置 (可选)")]
    public Spine.Unity.SkeletonDataAsset skeletonDataAsset;

    [Header("三次前置事件配置")]
    [Header("前置事件配置 (数量不限)")]
    public NPCEventStage[] stages;

    [Header("最终领奖阶段d")]
    public NPCDialogLine[] finalRewardDialogue; // 最终长对话
    public ItemData[] finalRewardItems;  // 最终发给玩家的高价值物品

    public string initialSkin = "default";

    public string claimRewardButtonText = "收下礼物"; // 最终成功直接领取

    // 让策划有权限去微调这个 NPC 的大小和位置坐标
    [Header("UI 立绘排版微调")]
    public float portraitScale = 1f;
    
    public Vector2 portraitOffset = Vector2.zero;
    [Header("大地图模型微调")]
    public float mapSpineScale = 1f;  // 👈 设置出生后地图上的 Spine 大小
}
