/*
 * Makes a UI slot both draggable and a drop target for item icons. A drag that starts on a slot
 * with a visible icon records that slot in the static draggingSlot and shows one shared ghost
 * image that follows the pointer. Dropping on another slot passes the source and target to
 * InventoryManager.HandleDragDrop. Ending the drag hides the ghost, restores the source icon and
 * asks InventoryManager to refresh. The static fields are shared by every slot, so only one drag
 * is tracked at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DragDropSlot : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    // 把所有格子归类到不同类型
    public enum SlotType
    {
        Inventory = 0,
        Weapon = 1,
        Skin = 2,
        Vehicle = 3,
        Merchant = 4,
    }

    [Header("拖拽配置")]
    public SlotType type;
    public int slotIndex; // 存储物品的索引下标
    /// <summary>
    /// Static so the drop target can tell which slot started the drag; it is cleared in OnEndDrag.
    /// </summary>
    public static DragDropSlot draggingSlot;
    private static GameObject ghostObj;
    private static Image ghostImage;

    // 缓存自身图标
    private Image myIcon;
    private void Start()
    {
        // 优先查找名为 Icon 的子节点图标
        Transform iconTrans = transform.Find("Icon");
        if (iconTrans != null) 
        {
            myIcon = iconTrans.GetComponent<Image>();
        } 
        else 
        {
            myIcon = GetComponent<Image>(); // 后备逻辑：兼容老结构图片直接挂载在按钮上
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // 只有格子本身有图标时才允许拖拽
        if (myIcon == null || myIcon.sprite == null || myIcon.color.a < 0.1f) return;

        draggingSlot = this;

        // 创建拖拽幽灵图标
        if (ghostObj == null)
        {
            ghostObj = new GameObject("DragGhost");
            // The ghost is created once, on the first drag, under that slot's canvas and drawn
            // last so it renders above its siblings. Turning raycastTarget off lets the pointer
            // raycast reach the slot underneath, so OnDrop fires there.
            ghostObj.transform.SetParent(GetComponentInParent<Canvas>().transform, false);
            ghostObj.transform.SetAsLastSibling();
            ghostImage = ghostObj.AddComponent<Image>();
            ghostImage.raycastTarget = false;
        }

        ghostObj.SetActive(true);
        ghostImage.sprite = myIcon.sprite;
        ghostImage.SetNativeSize(); // 强制拉伸原生图标比例大小

        // 限制幽灵图最大尺寸不超过 80
        if (ghostImage.rectTransform.sizeDelta.x > 80f)
        {
            ghostImage.rectTransform.sizeDelta = new Vector2(80f, 80f);
        }

        UpdateGhostPosition(eventData);
        myIcon.color = new Color(1, 1, 1, 0.5f); // 原坑位显示半透明
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (draggingSlot == this && ghostObj != null)
        {
            UpdateGhostPosition(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (draggingSlot == this)
        {
            draggingSlot = null;
            if (ghostObj != null) ghostObj.SetActive(false);
            if (myIcon != null && myIcon.sprite != null) myIcon.color = Color.white; // 复位不透明度
            
            // 拖空无目标释放则刷新复原界面
            if (InventoryManager.Instance != null) InventoryManager.Instance.RefreshUI();
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Ignores drops when no drag is active and drops back onto the starting slot.
        if (draggingSlot == null || draggingSlot == this) return;
        InventoryManager.Instance.HandleDragDrop(draggingSlot, this);
    }

    private void UpdateGhostPosition(PointerEventData eventData)
    {
        Vector2 localPoint;
        // Converts the screen point into the ghost's parent canvas space. pressEventCamera is null
        // for overlay canvases.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(ghostObj.transform.parent as RectTransform, eventData.position, eventData.pressEventCamera, out localPoint);
        ghostObj.transform.localPosition = localPoint;
    }
}
