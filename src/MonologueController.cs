/*
 * Shows an array of lines one at a time on a panel. ShowMonologue stores the lines and callback,
 * hides the HUD pause button and shows the first line at once. Each continue click moves on one
 * line, and the click after the last line closes the panel and runs the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

/// <summary>
/// 文件总结：独白系统控制器。
/// 管理黑屏独白的逐行显示。
/// </summary>
public class MonologueController : MonoBehaviour
{
    [Header("独白 UI 引用")]
    public GameObject monologuePanel;
    public TextMeshProUGUI monologueText;
    public Button continueButton;

    private string[] currentLines;
    private int currentIndex;
    private Action onCompleteCallback;

    private void Start()
    {
        // 初始化面板引用与绑定事件
        if (monologuePanel != null)
        {
            monologuePanel.SetActive(false);
        }

        if (continueButton != null)
        {
            // RemoveAllListeners clears the listeners added from code, so ShowNextLine is bound
            // from code only once here.
            continueButton.onClick.RemoveAllListeners();
            continueButton.onClick.AddListener(ShowNextLine);
        }
    }

    /// <summary>
    /// 启动独白系统。
    /// </summary>
    public void ShowMonologue(string[] lines, Action onComplete)
    {
        currentLines = lines;
        currentIndex = 0;
        onCompleteCallback = onComplete;

        // 隐藏 HUD 上的暂停按钮，确保独白期间无法手动暂停或退出
        if (UIManager.Instance?.hudController?.pauseButton != null)
        {
            UIManager.Instance.hudController.pauseButton.SetActive(false);
        }

        monologuePanel.SetActive(true);
        
        ShowNextLine();
    }

    private void ShowNextLine()
    {
        if (currentLines != null && currentIndex < currentLines.Length)
        {
            if (monologueText != null)
            {
                monologueText.text = currentLines[currentIndex];
            }
            currentIndex++;
        }
        else
        {
            // Also reached at once when lines is null or empty, so the callback still runs.
            monologuePanel.SetActive(false);
            onCompleteCallback?.Invoke();
        }
    }
}
