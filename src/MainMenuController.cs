/*
 * Sets up the main menu at scene start: shows the main panel, hides settings, binds three buttons
 * and plays the menu music with the audio manager's automatic switching turned off. Starting a new
 * game clears static progress and loads the game scene. The other public handlers, which Start
 * does not bind, either flag an existing save for loading or delete it before loading the same
 * scene. The settings handlers only swap which of the two panels is active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour
{
    [Header("面板引用")]
    public GameObject mainMenuPanel;
    public GameObject settingsPanel;

    [Header("主菜单按钮")]
    public UnityEngine.UI.Button startButton;
    public UnityEngine.UI.Button settingsButton;
    public UnityEngine.UI.Button quitButton;

    [Header("音乐配置")]
    public AudioClip mainMenuBGM; // 👈 拖入你的主菜单背景音乐

    void Start()
    {
        // 确保界面初始化正确
        if (mainMenuPanel != null) mainMenuPanel.SetActive(true);
        if (settingsPanel != null) settingsPanel.SetActive(false);

        // 绑定按钮事件
        if (startButton != null) startButton.onClick.AddListener(StartGame);
        if (settingsButton != null) settingsButton.onClick.AddListener(OpenSettings);
        if (quitButton != null) quitButton.onClick.AddListener(QuitGame);

        // 播放主菜单音乐
        if (AudioManager.Instance != null && mainMenuBGM != null)
        {
            // The flag is turned off here and is not turned back on anywhere in this class.
            AudioManager.Instance.autoBGMEnabled = false; // 临时关闭无缝自动切换场景
            AudioManager.Instance.PlayBGM(mainMenuBGM, true, true); // 平滑转换为播放状态
        }
    }

    // 开始游戏按钮方法
    public void StartGame()
    {
        SaveManager.ResetAllStatics(); // 新游戏不继承上一局的任务进度
        // 👈 确保你的游戏场景名字匹配（通常是 GameScene）
        SceneManager.LoadScene("GameScene");

        // 离开主菜单，停止主菜单音乐
        if (AudioManager.Instance != null)
        {
            // LoadScene completes on the next frame, so this stop still runs while the menu is
            // loaded.
            AudioManager.Instance.StopBGM();
        }
    }

    // 打开设置按钮方法
    public void OpenSettings()
    {
        mainMenuPanel.SetActive(false);
        settingsPanel.SetActive(true);
    }

    // 返回主菜单按钮方法
    public void CloseSettings()
    {
        settingsPanel.SetActive(false);
        mainMenuPanel.SetActive(true);
    }

    // 退出游戏按钮方法
    public void QuitGame()
    {
        Application.Quit();
    }

    // 进入游戏按钮事件
    public void OnStartGameClicked()
    {
        bool hasSave = SaveManager.HasSave();
        if (hasSave)
        {
            // 🎯 布旗：标记 NeedLoadSave = true
            SaveManager.NeedLoadSave = true;
            Debug.Log("检测到存档，已标记 NeedLoadSave = true");
        }

        SceneManager.LoadScene("GameScene");
    }

    // 重开按钮逻辑
    public void OnRestartGameClicked()
    {
        // The save is deleted before loading, so the new scene finds no save.
        SaveManager.DeleteSave(); // 洗干净老存档
        SceneManager.LoadScene("GameScene");
    }
}
