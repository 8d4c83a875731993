/*
 * Serves as one scene-wide entry point that forwards UI requests to sub-controllers assigned in
 * the Inspector. Other code reaches it through the static Instance set in Awake, so calls made
 * before Awake runs find it unset. Dialogue, facility and merchant calls are forwarded directly,
 * while the pause, game-over and debug calls check their controller first. The merchant flow has
 * two steps: ShowMerchantUI opens the panel, and OnPurchaseSuccess must be called after the
 * purchase logic finishes so the panel shows the new stock.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// [UI指挥部] 统管游戏内所有的 UI 表现层逻辑。
/// 负责控制 HUD、对话框和全屏界面(商人/设施)的开关与数值刷新。
/// </summary>
public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so with more than one UIManager the last one to wake holds it.
    /// </summary>
    public static UIManager Instance;
    
    [Header("子控制器引用 (需手动拖拽)")]
    public HUDController hudController;
    public DialogueController dialogueController;
    public FacilityController facilityController;
    public MerchantController merchantController;
    public PauseMenuController pauseMenuController;
    public GameOverController gameOverController;
    public MiniGameController miniGameController;
    public MonologueController monologueController;
    public DebugPanelController debugPanelController;

    void Awake()
    {
        Instance = this;
        
        // 强制关闭垂直同步，并锁定高刷新率
        QualitySettings.vSyncCount = 0;
        // With vSync off, targetFrameRate takes effect, capping rendering at 120 frames per
        // second.
        Application.targetFrameRate = 120;
    }

    // ==========================================
    // 对话表现控制 (委托给 DialogueController)
    // ==========================================

    public void ShowNPCDialogue(NPCEventData data, NPCEventStage stage, bool isConditionMet, System.Action<bool> callback)
    {
        dialogueController.ShowNPCDialogue(data, stage, isConditionMet, callback);
    }

    public void ShowRewardDialogue(NPCEventData data, System.Action onClaimReward)
    {
        dialogueController.ShowRewardDialogue(data, onClaimReward);
    }

    public void ShowResultText(string resultText, System.Action onCloseCallback)
    {
        dialogueController.ShowResultText(resultText, onCloseCallback);
    }

    // ==========================================
    // 全屏界面表现控制 (设施 & 商人 & 暂停菜单)
    // ==========================================

    public void ShowEntertainmentUI(EntertainmentProject project, Sprite portrait, System.Action<EntertainmentProject> callback)
    {
        facilityController.ShowEntertainmentUI(project, portrait, callback);
    }

    /// <summary>
    /// 呼出并刷新商人面板
    /// </summary>
    public void ShowMerchantUI(List<ItemData> merchantStock, System.Action<ItemData> onConfirmBuyCallback)
    {
        merchantController.ShowMerchantUI(merchantStock, onConfirmBuyCallback);
    }

    /// <summary>
    /// 当底层逻辑（给钱、增减物品）走完后，必须呼叫此方法来刷新商人面板
    /// </summary>
    public void OnPurchaseSuccess(List<ItemData> updatedStoreStock)
    {
        merchantController.OnPurchaseSuccess(updatedStoreStock);
    }

    // ==========================================
    // 暂停菜单表现控制 (委托给 PauseMenuController)
    // ==========================================

    public void TogglePauseMenu()
    {
        // With no pause controller assigned, the toggle does nothing.
        if (pauseMenuController != null)
        {
            pauseMenuController.TogglePauseMenu();
        }
    }

    // ==========================================
    // 结算面板呼叫
    // ==========================================
    public void ShowGameOver(bool isVictory, string reason, float time, int lv, long cash)
    {
        if (gameOverController != null)
        {
            gameOverController.ShowResult(isVictory, reason);
        }
        else
        {
            // With no controller assigned, the result screen is not shown and only this error is
            // logged.
            Debug.LogError("<color=red>【严重错误】无法显示结算界面！因为你没有在 UIManager 面板中把 GameOverController 拖进去赋值！请检查 Inspector！</color>");
        }
    }

    // ==========================================
    // 调试面板控制
    // ==========================================
    public void ToggleDebugPanel()
    {
        // With no debug panel controller assigned, the toggle does nothing.
        if (debugPanelController != null)
        {
            debugPanelController.TogglePanel();
        }
    }
}
