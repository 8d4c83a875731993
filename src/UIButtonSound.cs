/*
 * Plays the shared UI click sound at full volume when the attached button is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 这是一个纯净的 UI 按钮音效组件。
/// 挂在任何 UI 按钮上，提供统一的按钮点击音效。
/// </summary>
[RequireComponent(typeof(Button))]
public class UIButtonSound : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Disabled buttons stay silent, and nothing plays while no AudioManager instance exists.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // 如果按钮可交互 (没变灰)，且全局音频管理器存在
        if (gameObject.GetComponent<Button>().interactable && AudioManager.Instance != null)
        {
            AudioManager.Instance.PlaySFX(AudioManager.Instance.sfxUIClick, 1f);
        }
    }
}
