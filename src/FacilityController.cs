/*
 * Shows the entertainment choice screen for one project. ShowEntertainmentUI hides the HUD pause
 * button, picks the player portrait from the current skin, sets the NPC portrait, builds the cost
 * and sanity text, and binds the accept and refuse buttons. Either button closes the screen,
 * restores the pause button and reports through the stored callback: the project on accept, or
 * null on refuse. Each call overwrites the stored callback and project, so only the latest showing
 * answers.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

/// <summary>
/// 娱乐设施交互控制器
/// 负责管理娱乐设施的选择界面逻辑。
/// </summary>
public class FacilityController : MonoBehaviour
{
    [Header("娱乐交互界面")]
    public GameObject interactionScreen;
    public Image portraitImage;
    public TextMeshProUGUI bubbleText;
    public Image playerPortraitImage;      // 玩家头像框
    public Spine.Unity.SkeletonGraphic playerSpineGraphic; // 玩家 Spine 动画
    
    [Header("玩家皮肤立绘 (拖入对应 Sprite)")]
    public Sprite portrait_Default;  // 默认
    public Sprite portrait_TongYi;   // 痛衣
    public Sprite portrait_Kobe;     // 科比
    public Sprite portrait_BeiDaiKu; // 背带裤
    
    [Header("按钮交互")]
    public Button acceptButton;
    public Button refuseButton;

    // 内部状态变量
    private Action<EntertainmentProject> onEntertainmentSelected; 
    private EntertainmentProject currentProject; 

    void Start()
    {
        interactionScreen.SetActive(false);
    }

    /// <summary>
    /// 显示娱乐选择UI，填充项目信息，并设置回调函数。
    /// </summary>
    /// <param name="project">娱乐项目数据。</param>
    /// <param name="portrait">NPC 立绘图像。</param>
    /// <param name="callback">玩家做出选择后的回调函数。</param>
    public void ShowEntertainmentUI(EntertainmentProject project, Sprite portrait, Action<EntertainmentProject> callback)
    {
        // 0. 隐藏右上角暂停按钮，进入纯净沉浸交互
        if (UIManager.Instance != null && UIManager.Instance.hudController != null && UIManager.Instance.hudController.pauseButton != null)
            UIManager.Instance.hudController.pauseButton.SetActive(false);

        // 1. 初始化：显示界面
        interactionScreen.SetActive(true); 
        
        // 1.1 玩家立绘同步 (自动获取当前皮肤)
        if (UIManager.Instance != null && UIManager.Instance.hudController != null) {
            // Uses the same skin-to-sprite choice as the dialogue panel: the first matching name
            // wins and unassigned sprites fall back to portrait_Default. This step is skipped when
            // UIManager, the HUD or the stats are missing.
            PlayerStats stats = UIManager.Instance.hudController.playerStats;
            if (stats != null) {
                // 娱乐界面强制使用静态立绘，确保完美对齐
                if (playerSpineGraphic != null) playerSpineGraphic.gameObject.SetActive(false); 
                
                if (playerPortraitImage != null) {
                    playerPortraitImage.gameObject.SetActive(true);
                    string currentSkin = stats.GetCurrentSkinName();
                    Sprite selectedSprite = portrait_Default; 
                    
                    if (currentSkin.Contains("痛衣") && portrait_TongYi != null) selectedSprite = portrait_TongYi;
                    else if (currentSkin.Contains("科比") && portrait_Kobe != null) selectedSprite = portrait_Kobe;
                    else if (currentSkin.Contains("背带裤") && portrait_BeiDaiKu != null) selectedSprite = portrait_BeiDaiKu;
                    else if (currentSkin.Contains("海洋之心") && portrait_BeiDaiKu != null) selectedSprite = portrait_Default; // 特例：海洋之心也用默认
                    
                    playerPortraitImage.sprite = selectedSprite;
                }
            }
        }
        
        // A null portrait leaves the previously shown sprite in place.
        if (portrait != null) 
        {
            portraitImage.sprite = portrait;
        }
        
        // 2. 回调绑定
        onEntertainmentSelected = callback; 
        currentProject = project;
        
        // 3. 动态计算效果展示文字 (含项目说明)
        string effectType = (project.sanityReward >= 0) ? "恢复" : "消耗";
        float effectAmount = Mathf.Abs(project.sanityReward);
        
        // The placeholders {0} to {4} take the name, cost, effect word, amount and time, and the
        // bold and colour tags are TextMeshPro rich text.
        string baseInfo = string.Format("<b>{0}</b>\n需支付 <color=yellow>${1}</color> 元\n并{2} <color=red>{3}</color> 点精神值 (耗时 {4} 秒)",
                                       project.projectName, project.cost, effectType, effectAmount, project.timeCost);
                                       
        // The description becomes a separate paragraph only when it is non-empty.
        string descText = !string.IsNullOrEmpty(project.description) ? "\n\n" + project.description : "";
        bubbleText.text = baseInfo + descText + "\n\n<color=red>蜗牛不会停下！</color>\n你要现在开始吗？";
        
        // 4. 按钮监听
        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(OnAccept);

        refuseButton.onClick.RemoveAllListeners();
        refuseButton.onClick.AddListener(OnRefuse);
    }

    private void OnAccept()
    {
        // The screen is hidden and the pause button restored before the callback runs.
        interactionScreen.SetActive(false); 
        if (UIManager.Instance != null && UIManager.Instance.hudController != null && UIManager.Instance.hudController.pauseButton != null)
            UIManager.Instance.hudController.pauseButton.SetActive(true);
        onEntertainmentSelected?.Invoke(currentProject); 
    }

    private void OnRefuse()
    {
        interactionScreen.SetActive(false); 
        if (UIManager.Instance != null && UIManager.Instance.hudController != null && UIManager.Instance.hudController.pauseButton != null)
            UIManager.Instance.hudController.pauseButton.SetActive(true);
        // 拒绝时传入 null，表示玩家选择离开或不参与娱乐
        onEntertainmentSelected?.Invoke(null);
    }
}
