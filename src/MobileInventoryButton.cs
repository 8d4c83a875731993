/*
 * OnPointerDown arms a single pulse, which the next Update publishes through the static
 * WasPressedThisFrame and the Update after that clears. Keeping the pointer held does not repeat
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 文件总结：手机/触屏端背包菜单弹出按钮触发脚本。
/// 独立挂载在背包按钮上，将按下输入转化为持续一帧的 WasPressedThisFrame 状态，
/// 供其他脚本读取以切换背包 UI 面板。
/// </summary>
public class MobileInventoryButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private bool isPressed = false;
    private bool consumed = false;

    /// <summary>
    /// Static, so it is shared by every instance and read without a reference to the button.
    /// </summary>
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
