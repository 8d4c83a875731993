/*
 * Turns a press on this UI element into a one-frame pulse. OnPointerDown arms it, the next Update
 * raises WasPressedThisFrame and marks it consumed, and the following Update clears it, so a held
 * press gives only one pulse.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 文件总结：专为手机端触屏 or 鼠标点击设计的动作按钮。
/// 挂载在画布上的一个独立按钮上（如右下角的“动作”按钮）。
/// 当按钮被按下时，静态属性 WasPressedThisFrame 在一帧内为 true，
/// 供其他脚本读取以响应交互。
/// </summary>
public class MobileInteractButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private bool isPressed = false;
    /// <summary>
    /// Set after the pulse fires, so holding does not fire again; the next pointer down clears it.
    /// </summary>
    private bool consumed = false;

    public static bool WasPressedThisFrame { get; private set; }

    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
        consumed = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
    }

    private void Update()
    {
        if (isPressed && !consumed)
        {
            WasPressedThisFrame = true;
            consumed = true;
        }
        else
        {
            WasPressedThisFrame = false;
        }
    }
}
