/*
 * Start loads the saved volumes into the sliders, hides the pause panel and binds the buttons.
 * TogglePauseMenu opens or closes the panel and freezes or resumes time. Both toggling and
 * returning home are refused while the PlayerStats found in the scene is dead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// 文件总结：游戏暂停菜单独立控制器。
/// 挂载在暂停界面面板上以集中管理暂停菜单的显示、继续、返回主菜单，以及音量滑动条控制这些解耦的逻辑。
/// </summary>
public class PauseMenuController : MonoBehaviour
{
    [Header("UI 引用")]
    public GameObject pauseMenuPanel;
    public Button resumeButton;
    public Button returnMenuButton;

    [Header("音量控制")]
    public Slider musicSlider;
    public Slider sfxSlider;

    private void Start()
    {
        if (musicSlider != null)
        {
            // The value is set before the listener is added, so loading the saved volume does not
            // call AudioManager.
            musicSlider.value = PlayerPrefs.GetFloat("MusicVolume", 0.5f);
            musicSlider.onValueChanged.AddListener(AudioManager.Instance.SetMusicVolume);
        }

        if (sfxSlider != null)
        {
            sfxSlider.value = PlayerPrefs.GetFloat("SFXVolume", 0.5f);
            sfxSlider.onValueChanged.AddListener(AudioManager.Instance.SetSFXVolume);
        }

        if (pauseMenuPanel != null)
        {
            pauseMenuPanel.SetActive(false);
        }

        if (resumeButton != null)
        {
            resumeButton.onClick.RemoveAllListeners();
            resumeButton.onClick.AddListener(ResumeGame);
        }

        if (returnMenuButton != null)
        {
            returnMenuButton.onClick.RemoveAllListeners();
            returnMenuButton.onClick.AddListener(OnBackToHomeClicked);
        }
    }

    /// <summary>
    /// 开关暂停菜单，主角处于死亡结算时禁止开启。
    /// </summary>
    public void TogglePauseMenu()
    {
        if (pauseMenuPanel == null) return;

        // 主角死亡结算期间禁止呼出
        PlayerStats player = FindFirstObjectByType<PlayerStats>();
        if (player != null && player.isDead)
        {
            Debug.LogWarning("[系统] 游戏正在结算中，禁止呼出暂停菜单！");
            return;
        }

        bool newState = !pauseMenuPanel.activeSelf;
        pauseMenuPanel.SetActive(newState);
        // A timeScale of 0 stops scaled deltaTime and WaitForSeconds, so it also freezes the
        // mini-game timer and countdown.
        Time.timeScale = newState ? 0f : 1f;
    }

    public void ResumeGame()
    {
        if (pauseMenuPanel != null)
        {
            pauseMenuPanel.SetActive(false);
        }
        Time.timeScale = 1f;
    }

    public void OnBackToHomeClicked()
    {
        PlayerStats player = FindFirstObjectByType<PlayerStats>();
        if (player != null && player.isDead) return;

        SaveManager.SaveGame();
        // timeScale is global and survives a scene load, so it is reset before leaving; otherwise
        // the main menu would start frozen.
        Time.timeScale = 1f;
        SceneManager.LoadScene("MainMenu");
    }
}
