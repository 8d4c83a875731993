/*
 * Keeps the two volume sliders in step with the saved PlayerPrefs values. Start loads them and
 * binds handlers that save each change and pass it to AudioManager when one exists. The back
 * button closes settings through MainMenuController or, if none is found, hides this object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 文件总结：设置菜单独立控制器。
/// 负责音量滑动条初始化并绑定 PlayerPrefs 和 AudioManager，不混淆其他无关逻辑。
/// </summary>
public class SettingsMenuController : MonoBehaviour
{
    [Header("滑动条引用")]
    public Slider musicSlider;
    public Slider sfxSlider;

    [Header("返回按钮")]
    public Button backButton;

    private void Start()
    {
        if (musicSlider != null)
        {
            // Assigned before the listener is added, so loading the stored value does not write it
            // back.
            musicSlider.value = PlayerPrefs.GetFloat("MusicVolume", 0.5f);
            musicSlider.onValueChanged.AddListener(SetMusicVolumeLocal);
        }

        if (sfxSlider != null)
        {
            sfxSlider.value = PlayerPrefs.GetFloat("SFXVolume", 0.5f);
            sfxSlider.onValueChanged.AddListener(SetSFXVolumeLocal);
        }

        if (backButton != null)
        {
            backButton.onClick.AddListener(() => {
                // Looked up at click time rather than cached, so it finds whichever menu
                // controller is in the current scene.
                MainMenuController menuController = FindObjectOfType<MainMenuController>();
                if (menuController != null)
                {
                    menuController.CloseSettings();
                }
                else
                {
                    gameObject.SetActive(false);
                }
            });
        }
    }

    public void SetMusicVolumeLocal(float value)
    {
        PlayerPrefs.SetFloat("MusicVolume", value);
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetMusicVolume(value);
        }
    }

    public void SetSFXVolumeLocal(float value)
    {
        PlayerPrefs.SetFloat("SFXVolume", value);
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.SetSFXVolume(value);
        }
    }
}
