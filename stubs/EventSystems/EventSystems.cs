// Stand-in for UnityEngine.EventSystems: not the real package; only what the game calls.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position;
        public InputButton button;
        // Null on a screen-space-overlay canvas, as in Unity.
        public Camera pressEventCamera;
    }

    public class EventSystem : MonoBehaviour
    {
        private static EventSystem active;
        // The enabled EventSystem in the scene; without one, one is made so callers always find it.
        public static EventSystem current
        {
            get { if (active == null) active = new GameObject("EventSystem").AddComponent<EventSystem>(); return active; }
            set { active = value; }
        }
        private void OnEnable() { active = this; }
        private void OnDisable() { if (active == this) active = null; }
        // The host says whether the pointer is over UI (Host.PointerOverUI).
        public bool IsPointerOverGameObject() { return Host.PointerOverUI; }
    }
}

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        // Screen-space-overlay: a rect's world position is its pivot in screen pixels.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            if (rect == null) { localPoint = Vector2.zero; return false; }
            Vector3 p = rect.position;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            return true;
        }
    }
}
