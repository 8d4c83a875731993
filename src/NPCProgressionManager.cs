/*
 * Static, session-wide record of NPC task chains keyed by uniqueID: the stage each NPC has
 * reached, when it was last dealt with, which chains are finished and which chain is active.
 * NormalNPC advances stages, starts cooldowns and marks completion here, while save code reads the
 * collections out and hands them back through RestoreProgress.
 */
using System.Collections.Generic;
using UnityEngine;

public static class NPCProgressionManager
{
    // 记录每个NPC当前进行到了第几个对话阶段 (默认为0)
    private static Dictionary<string, int> npcProgress = new Dictionary<string, int>();
    
    // 记录每个NPC上次交互的时间，用来计算1分半(90秒)强制冷却
    private static Dictionary<string, float> lastInteractionTimes = new Dictionary<string, float>();
    
    // 记录哪些NPC已经走完了三次对话和最终阶段（彻底消失）
    private static HashSet<string> completedNPCs = new HashSet<string>();
    /// <summary>
    /// Set when an NPC reaches stage 1 in AdvanceNPCStage and cleared to empty by MarkNPCCompleted.
    /// </summary>
    public static string activeNPCChainID = ""; // 记录当前哪怕是玩家正在应对任务的蜗牛ID

    // --- 状态查询接口 ---
    public static int GetNPCStage(string npcID)
    {
        if (npcProgress.ContainsKey(npcID)) return npcProgress[npcID];
        return 0; // 默认在第0阶段
    }

    // 推进NPC剧情
    public static void AdvanceNPCStage(string npcID)
    {
        if (!npcProgress.ContainsKey(npcID)) npcProgress[npcID] = 1;
        else npcProgress[npcID]++;

        UpdateInteractionTime(npcID); // 动作一做完，立刻启动90秒冷却
        if (GetNPCStage(npcID) == 1) 
        {
            activeNPCChainID = npcID; // 标记：只有玩家开始接取了第一个任务，才锁全局！
        }
    }

    // 更新交互冷却
    public static void UpdateInteractionTime(string npcID)
    {
        lastInteractionTimes[npcID] = Time.time;
    }

    // 标记该NPC任务链已彻底完成
    public static void MarkNPCCompleted(string npcID)
    {
        if (!completedNPCs.Contains(npcID)) completedNPCs.Add(npcID);
        activeNPCChainID = ""; // 任务彻底做完，解除全局锁定
    }

    // 检查是否处于冷却状态 (传入策划决定的冷却时间，例如 90f秒)
    public static bool IsInCooldown(string npcID, float cooldownDuration)
    {
        if (!lastInteractionTimes.ContainsKey(npcID)) return false;
        // Uses Time.time, which follows Time.timeScale, so paused time does not count; e.g. a last
        // interaction at 100 with a 90 second duration stays in cooldown until 190.
        return (Time.time - lastInteractionTimes[npcID]) < cooldownDuration;
    }

    // 检查该NPC是否已经彻底消失
    public static bool IsNPCCompleted(string npcID)
    {
        return completedNPCs.Contains(npcID);
    }
     public static Dictionary<string, int> GetAllProgress()
    {
        // Returns the stored dictionary itself, so a caller's changes alter the live progress.
        return npcProgress;
    }

    public static List<string> GetAllCompleted()
    {
        return new List<string>(completedNPCs);
    }

    // --- 读档时调用的还原方法 ---
    
    public static void RestoreProgress(Dictionary<string, int> savedProgress, List<string> savedCompleted)
    {
        // Keeps the passed dictionary by reference; interaction times and activeNPCChainID are not
        // restored and keep their current values.
        npcProgress = savedProgress ?? new Dictionary<string, int>();
        completedNPCs = savedCompleted != null ? new HashSet<string>(savedCompleted) : new HashSet<string>();
    }
}
