/*
 * Shows the end-of-game result. ShowResult activates this object, shows either the victory or the
 * defeat panel with the reason text, and starts a coroutine that fades and slides that panel in.
 * Both return buttons lead to FinalExitToMenu, which resets static state, deletes the save,
 * restores the time scale and loads the main menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro; 
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// 胜利与失败结算控制器 (双风格)
/// 负责显示结算面板、播放动画并提供退出返回主菜单的功能。
/// </summary>
public class GameOverController : MonoBehaviour
{
    [Header("全局控制")]
    public CanvasGroup canvasGroup; 

    [Header("【胜利面板 - 鲜艳样式】")]
    public GameObject victoryPanel;
    public TextMeshProUGUI victoryMainText;
    public Button victoryReturnButton;

    [Header("【失败面板 - 暗淡样式】")]
    public GameObject defeatPanel;
    public TextMeshProUGUI defeatReasonText;
    public Button defeatReturnButton;

    void Start()
    {
        if (victoryReturnButton != null)
            victoryReturnButton.onClick.AddListener(FinalExitToMenu);
        
        if (defeatReturnButton != null)
            defeatReturnButton.onClick.AddListener(FinalExitToMenu);
    }

    /// <summary>
    /// 统一调用入口，通过布尔值切换显示胜利或失败两套不同的 UI 样式
    /// </summary>
    public void ShowResult(bool isVictory, string reason)
    {
        // Activated first because a coroutine cannot start on an inactive object.
        gameObject.SetActive(true);

        // 二选一激活对应的 UI 样式
        if (victoryPanel != null) victoryPanel.SetActive(isVictory);
        if (defeatPanel != null) defeatPanel.SetActive(!isVictory);

        // 设置具体文本
        if (isVictory)
        {
            if (victoryMainText != null) victoryMainText.text = reason;
        }
        else
        {
            if (defeatReasonText != null) defeatReasonText.text = reason;
        }

        StartCoroutine(AnimateIn()); 
    }

    private IEnumerator AnimateIn()
    {
        canvasGroup.alpha = 0;
        
        // 确定当前激活的是哪个面板进行动画
        RectTransform activePanel = victoryPanel.activeSelf ? victoryPanel.GetComponent<RectTransform>() : defeatPanel.GetComponent<RectTransform>();

        Vector3 startPos = new Vector3(0, -50, 0);
        activePanel.localPosition = startPos;

        float duration = 0.6f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            // Unscaled time keeps the animation running while Time.timeScale is 0.
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / duration;
            // Quadratic ease-out. At t = 0.5 the panel has covered 0.75 of its 50-unit rise to the
            // origin, while alpha rises linearly to 0.5.
            float easeOut = 1 - Mathf.Pow(1 - t, 2);

            canvasGroup.alpha = t;
            activePanel.localPosition = Vector3.Lerp(startPos, Vector3.zero, easeOut);
            yield return null;
        }

        // The last step can overshoot t past 1, so alpha and position are set exactly at the end.
        canvasGroup.alpha = 1;
        activePanel.localPosition = Vector3.zero;
    }

    public void FinalExitToMenu()
    {
        // 重置静态管理器
        SaveManager.ResetAllStatics();
        // 删除存档
        SaveManager.DeleteSave();
        
        // 恢复时间缩放并返回主菜单
        Time.timeScale = 1f;
        // Time.timeScale persists across scene loads, so it is reset to 1 before the menu loads.
        SceneManager.LoadScene("MainMenu");
    }
}
