/*
 * Drives the NPC dialogue panel. A public Show call sets up the NPC and player visuals, stores the
 * lines to play and the callback, wires the continue buttons, and then steps through the lines one
 * click at a time. Each line goes either to the player thought bubble or to the NPC text area, and
 * the side that is not speaking is dimmed. Once the lines run out, accept and refuse buttons
 * replace the continue buttons, and ShowResultText can then reuse the thought bubble for an
 * outcome message whose button closes the panel. The Show methods share currentDialogLines,
 * currentLineIndex and currentNPCData, so a new Show call restarts the sequence.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Spine.Unity;
using System;

/// <summary>
/// 控制 NPC 对话流程的 UI 表现层
/// 负责展示对话、处理玩家响应，并应用自定义的视觉样式。
/// </summary>
public class DialogueController : MonoBehaviour
{
    [Header("NPC 对话区域 (右侧)")]
    public GameObject dialoguePanel;       // 整个对话框的父节点
    public TextMeshProUGUI npcNameText;    // 活动负责人名称文本
    public Image npcPortraitImage;         // 活动负责人头像 (无Spine时的备用)
    public TextMeshProUGUI dialogueText;   // NPC 对话内容
    public Button continueButton;          // 对话推进按钮

    [Header("玩家思考区域 (左侧)")]
    public GameObject playerThoughtBubble; // 玩家思考气泡的父节点
    public TextMeshProUGUI playerThoughtText; // 玩家内心独白
    public Image playerPortraitImage;      // 玩家头像 (无Spine时的备用)
    public SkeletonGraphic playerSpineGraphic; // 玩家 Spine 动画
    public Button playerContinueButton;    // 玩家内心戏推进按钮

    [Header("Spine 视觉组件")]
    public SkeletonGraphic npcSpineGraphic; // 活动负责人 Spine 动画 UI

    [Header("对话选项")]
    public Button acceptButton;            // 接受选项按钮
    public TextMeshProUGUI acceptButtonText;// 接受选项文本
    public Button refuseButton;            // 拒绝选项按钮
    public TextMeshProUGUI refuseButtonText;// 拒绝选项文本

    [Header("玩家皮肤立绘 (拖入对应 Sprite)")]
    public Sprite portrait_Default;  // 默认
    public Sprite portrait_TongYi;   // 痛衣
    public Sprite portrait_Kobe;     // 科比
    public Sprite portrait_BeiDaiKu; // 背带裤

    // 内部状态变量
    private int currentLineIndex;
    /// <summary>
    /// Set only by ShowNPCDialogue. The accept and refuse listeners read this field when clicked,
    /// so they report true or false to whichever callback was stored last.
    /// </summary>
    private Action<bool> onDialogueChoice;
    /// <summary>
    /// Read by DisplayNextDialogLine. ShowRewardDialogue points it at the same array as
    /// currentNPCData.finalRewardDialogue, and that reference equality later decides whether the
    /// refuse button is shown.
    /// </summary>
    private NPCDialogLine[] currentDialogLines;
    /// <summary>
    /// Both Show methods set this before any line is displayed, because ToggleSpeaker and the
    /// end-of-lines branch read it.
    /// </summary>
    private NPCEventData currentNPCData;

    void Start()
    {
        // The panel starts hidden and only appears when a Show call activates it.
        dialoguePanel.SetActive(false);
    }

    /// <summary>
    /// 初始化 NPC 与玩家的视觉表现 (Spine 与 Sprite 自动切换)
    /// </summary>
    private void InitVisuals(NPCEventData data)
    {
        // 1. 活动负责人视觉 (优先使用 Spine)
        if (data.skeletonDataAsset != null && npcSpineGraphic != null)
        {
            // Spine branch: the static portrait is hidden so only one NPC visual is visible.
            npcPortraitImage.gameObject.SetActive(false);
            npcSpineGraphic.gameObject.SetActive(true);
            // Falls back to the skin named "default" when the data has none, since initialSkinName
            // is applied by the Initialize call below.
            npcSpineGraphic.initialSkinName = string.IsNullOrEmpty(data.initialSkin) ? "default" : data.initialSkin;
            npcSpineGraphic.skeletonDataAsset = data.skeletonDataAsset;
            // Initialize(true) rebuilds the skeleton from the asset just assigned, and the skin,
            // scale and pose steps after it act on that rebuilt skeleton.
            npcSpineGraphic.Initialize(true);
            
            // 强制初始皮肤生效
            Spine.Skin targetSkin = npcSpineGraphic.Skeleton.Data.FindSkin(data.initialSkin);
            if (targetSkin != null) npcSpineGraphic.Skeleton.SetSkin(targetSkin);
            
            // 修正镜像问题
            float finalScaleX = (data.uniqueID == "1") ? -data.portraitScale : data.portraitScale;
            npcSpineGraphic.rectTransform.localScale = new Vector3(finalScaleX, data.portraitScale, data.portraitScale);
            npcSpineGraphic.transform.eulerAngles = new Vector3(0, 180, 0);
            npcSpineGraphic.rectTransform.anchoredPosition = data.portraitOffset;
            npcSpineGraphic.rectTransform.anchoredPosition = data.portraitOffset;

            // Resetting the slots and calling Update(0) applies the new skin and pose at once
            // without advancing animation time.
            npcSpineGraphic.Skeleton.SetSlotsToSetupPose();
            npcSpineGraphic.Update(0);
        }
        else
        {
            // Sprite branch, used when the NPC data has no skeleton asset or no Spine graphic is
            // assigned.
            if (npcSpineGraphic != null) npcSpineGraphic.gameObject.SetActive(false);
            npcPortraitImage.gameObject.SetActive(true);
            npcPortraitImage.sprite = data.npcPortrait;
        }

        // 2. 玩家视觉
        if (UIManager.Instance != null && UIManager.Instance.hudController != null)
        {
            // The player portrait is left untouched when UIManager, its HUD controller or the
            // player stats are unavailable.
            PlayerStats stats = UIManager.Instance.hudController.playerStats;
            if (stats != null)
            {
                // 在右侧界面强制使用静态立绘，确保完美对齐
                if (playerSpineGraphic != null) playerSpineGraphic.gameObject.SetActive(false); 
                
                if (playerPortraitImage != null) {
                    playerPortraitImage.gameObject.SetActive(true);
                    string currentSkin = stats.GetCurrentSkinName();
                    // The checks run in order and the first match wins. A skin name that contains
                    // none of these texts, or whose sprite is unassigned, keeps portrait_Default.
                    Sprite selectedSprite = portrait_Default; 
                    
                    if (currentSkin.Contains("痛衣") && portrait_TongYi != null) selectedSprite = portrait_TongYi;
                    else if (currentSkin.Contains("科比") && portrait_Kobe != null) selectedSprite = portrait_Kobe;
                    else if (currentSkin.Contains("背带裤") && portrait_BeiDaiKu != null) selectedSprite = portrait_BeiDaiKu;
                    else if (currentSkin.Contains("海洋之心") && portrait_BeiDaiKu != null) selectedSprite = portrait_Default; // 特例：海洋之心也用默认
                    
                    playerPortraitImage.sprite = selectedSprite;
                }
            }
        }
    }

    /// <summary>
    /// 显示一段对话，并等待玩家选择
    /// </summary>
    public void ShowNPCDialogue(NPCEventData data, NPCEventStage stage, bool isConditionMet, System.Action<bool> callback)
    {
        // Stored first because InitVisuals and every later ToggleSpeaker call read it.
        currentNPCData = data;
        // The pause button stays hidden while the panel is open and only comes back through the
        // close listener set in ShowResultText.
        if (UIManager.Instance?.hudController?.pauseButton != null) UIManager.Instance.hudController.pauseButton.SetActive(false);
        dialoguePanel.SetActive(true);
        InitVisuals(data);

        currentDialogLines = stage.dialogLines;
        currentLineIndex = 0;
        onDialogueChoice = callback;
        
        acceptButtonText.text = stage.acceptOptionText;
        refuseButtonText.text = stage.refuseOptionText;

        // When the condition is not met, accept still appears with the options but cannot be
        // clicked.
        acceptButton.interactable = isConditionMet; 
        acceptButton.gameObject.SetActive(false); 
        refuseButton.gameObject.SetActive(false); 

        if (continueButton != null)
        {
            // Clearing the listeners before adding one keeps repeated Show calls from stacking
            // handlers, so one click advances exactly one line.
            continueButton.onClick.RemoveAllListeners();
            continueButton.onClick.AddListener(DisplayNextDialogLine);
        }
        
        // 绑定玩家按钮
        if (playerContinueButton != null)
        {
            playerContinueButton.onClick.RemoveAllListeners();
            playerContinueButton.onClick.AddListener(DisplayNextDialogLine);
        }

        acceptButton.onClick.RemoveAllListeners();
        // The lambda reads onDialogueChoice when clicked rather than capturing the callback
        // argument.
        acceptButton.onClick.AddListener(() => onDialogueChoice?.Invoke(true));

        refuseButton.onClick.RemoveAllListeners();
        refuseButton.onClick.AddListener(() => onDialogueChoice?.Invoke(false));

        // Shows the first line immediately. With a null or empty line array, the call goes
        // straight to the choice view.
        DisplayNextDialogLine();
    }

    /// <summary>
    /// Reward variant: plays finalRewardDialogue and then shows only the accept button, labelled
    /// with claimRewardButtonText, which calls onClaimReward. No true or false result is reported.
    /// </summary>
    public void ShowRewardDialogue(NPCEventData data, System.Action onClaimReward)
    {
        currentNPCData = data;
        if (UIManager.Instance?.hudController?.pauseButton != null) UIManager.Instance.hudController.pauseButton.SetActive(false);
        dialoguePanel.SetActive(true);
        InitVisuals(data);

        currentDialogLines = data.finalRewardDialogue;
        currentLineIndex = 0;

        acceptButtonText.text = data.claimRewardButtonText;
        // Always clickable, unlike ShowNPCDialogue, where this depends on isConditionMet.
        acceptButton.interactable = true; 
        acceptButton.gameObject.SetActive(false); 
        refuseButton.gameObject.SetActive(false); 

        if (continueButton != null)
        {
            continueButton.onClick.RemoveAllListeners();
            continueButton.onClick.AddListener(DisplayNextDialogLine);
        }
        
        // 绑定玩家按钮
        if (playerContinueButton != null)
        {
            playerContinueButton.onClick.RemoveAllListeners();
            playerContinueButton.onClick.AddListener(DisplayNextDialogLine);
        }
        
        acceptButton.onClick.RemoveAllListeners();
        // Replaces any choice listener left from ShowNPCDialogue, so a claim click never reaches
        // onDialogueChoice.
        acceptButton.onClick.AddListener(() => onClaimReward?.Invoke());

        DisplayNextDialogLine();
    }

    private void DisplayNextDialogLine()
    {
        if (currentDialogLines != null && currentLineIndex < currentDialogLines.Length)
        {
            NPCDialogLine line = currentDialogLines[currentLineIndex];
            
            if (line.isPlayerSpeaking)
            {
                // 玩家说话：显示思考气泡，隐藏 NPC 文本
                if (playerThoughtBubble != null) playerThoughtBubble.SetActive(true);
                if (playerThoughtText != null) playerThoughtText.text = line.text;
                // Player lines are advanced by the button inside the thought bubble and NPC lines
                // by continueButton, and only the button for the current speaker is active.
                if (playerContinueButton != null) playerContinueButton.gameObject.SetActive(true); // 替代 Update 按键监听
                
                // 暂时隐藏 NPC 文本区，避免干扰
                if (dialogueText != null && dialogueText.transform.parent != null) 
                    dialogueText.transform.parent.gameObject.SetActive(false);
                
                // 隐藏全局点击按钮
                if (continueButton != null) continueButton.gameObject.SetActive(false);
            }
            else
            {
                // NPC 说话：显示对话框，隐藏玩家文本
                if (playerThoughtBubble != null) playerThoughtBubble.SetActive(false);
                if (playerContinueButton != null) playerContinueButton.gameObject.SetActive(false); // 替代 Update 按键监听
                
                if (dialogueText != null && dialogueText.transform.parent != null) 
                    dialogueText.transform.parent.gameObject.SetActive(true);
                
                if (dialogueText != null) dialogueText.text = line.text;
                
                // 确保全局点击按钮可用
                if (continueButton != null) continueButton.gameObject.SetActive(true);
            }

            ToggleSpeaker(line.isPlayerSpeaking);
            // Incremented after display so the next click reads the following line.
            currentLineIndex++;
            
            // The choice buttons stay hidden while lines remain.
            acceptButton.gameObject.SetActive(false);
            refuseButton.gameObject.SetActive(false);
        }
        else
        {
            // 对话结束，显示选项
            // 彻底封死按钮交互
            if (continueButton != null) continueButton.gameObject.SetActive(false);
            if (playerContinueButton != null) playerContinueButton.gameObject.SetActive(false);
            
            if (playerThoughtBubble != null) playerThoughtBubble.SetActive(true);
            if (playerThoughtText != null) playerThoughtText.text = "你的选择是？";
            
            if (dialogueText != null && dialogueText.transform.parent != null) 
                dialogueText.transform.parent.gameObject.SetActive(false);

            acceptButton.gameObject.SetActive(true);
            // 如果是结局对话，拒绝按钮由于逻辑不需要，显示空或者隐藏
            refuseButton.gameObject.SetActive(currentDialogLines != currentNPCData?.finalRewardDialogue);
            
            ToggleSpeaker(true); // 回归玩家视角作为总结陈词
        }
    }

    /// <summary>
    /// Puts outcome text in the thought bubble and rebinds the player button to close the panel,
    /// restore the pause button and then call onCloseCallback. It does not activate the panel
    /// itself, and it reaches currentNPCData through ToggleSpeaker, so it relies on an earlier Show
    /// call.
    /// </summary>
    public void ShowResultText(string resultText, Action onCloseCallback)
    {
        if (playerThoughtBubble != null) playerThoughtBubble.SetActive(true);
        if (playerThoughtText != null) playerThoughtText.text = resultText;
        
        if (dialogueText != null && dialogueText.transform.parent != null)
            dialogueText.transform.parent.gameObject.SetActive(false);

        ToggleSpeaker(true);

        acceptButton.gameObject.SetActive(false);
        refuseButton.gameObject.SetActive(false);
        
        if (continueButton != null) continueButton.gameObject.SetActive(false);
        if (playerContinueButton != null) {
            playerContinueButton.gameObject.SetActive(true);
            playerContinueButton.onClick.RemoveAllListeners();
            // The next Show call clears this close listener and binds the button back to
            // DisplayNextDialogLine.
            playerContinueButton.onClick.AddListener(() => {
                dialoguePanel.SetActive(false);
                if (UIManager.Instance?.hudController?.pauseButton != null) 
                    UIManager.Instance.hudController.pauseButton.SetActive(true);
                onCloseCallback?.Invoke();
            });
        }
    }

    /// <summary>
    /// Draws the speaking side in white and tints the other at half brightness (RGB 0.5, full
    /// alpha). Only the player's static image and the NPC Spine graphic are tinted; the NPC
    /// fallback sprite is not.
    /// </summary>
    private void ToggleSpeaker(bool isPlayer)
    {
        // The name is rewritten on every call from the stored NPC data.
        npcNameText.text = currentNPCData.npcName;
        if (playerPortraitImage != null) playerPortraitImage.color = isPlayer ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
        if (npcSpineGraphic != null) npcSpineGraphic.color = !isPlayer ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
    }
}
