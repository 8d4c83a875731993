/*
 * Serializable description of one entertainment project: its coin cost, time cost, sanity reward,
 * and the mini-game type with the scores that count as a pass and a perfect result.
 */
using UnityEngine;

[System.Serializable]
public class EntertainmentProject
{
    public string projectName;   // 项目名 (如: "幻影坦克第7话")
    public Sprite icon;          // 项目图标
    public long cost;            // 消耗金币
    public float timeCost;       // 消耗时间
    public float sanityReward;   // 理智恢复量
    public string description;   // 简介

    [Header("小游戏 (QTE) 配置")]
    public MiniGameType gameType;
    [Tooltip("及格线分数（达到该分数获得 100% 奖励，不达标无加成或减半）")]
    public int passScore = 15;
    [Tooltip("完美线分数（达到该分数获得 200% 双倍奖励！）")]
    public int perfectScore = 35;
}
