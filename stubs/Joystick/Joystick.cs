// Stand-in for the on-screen joystick asset's base classes: not the real package; only what the game calls.
// Written for a screen-space-overlay canvas: a rect's world position is its pivot (its centre) in pixels.
// Both axes are always read: AxisOptions lives in the game's assembly, which this one cannot see.
using UnityEngine;
using UnityEngine.EventSystems;

public class Joystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public float Horizontal => input.x;
    public float Vertical => input.y;
    public Vector2 Direction => new Vector2(Horizontal, Vertical);

    [SerializeField] private float handleRange = 1f;
    [SerializeField] private float deadZone = 0f;
    [SerializeField] protected RectTransform background = null;
    [SerializeField] protected RectTransform handle = null;

    private RectTransform baseRect;
    private Camera cam;   // null: overlay canvas
    private Vector2 input = Vector2.zero;

    protected virtual void Start()
    {
        baseRect = transform as RectTransform;
        Vector2 center = new Vector2(0.5f, 0.5f);
        if (background != null) background.pivot = center;
        if (handle != null) { handle.anchorMin = handle.anchorMax = handle.pivot = center; handle.anchoredPosition = Vector2.zero; }
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    // input is the pointer's offset from the background's centre over its radius.
    public virtual void OnDrag(PointerEventData eventData)
    {
        if (background == null) return;
        Vector2 centre = background.position;
        Vector2 radius = background.sizeDelta / 2f;
        Vector2 offset = eventData.position - centre;
        input = new Vector2(radius.x != 0f ? offset.x / radius.x : 0f, radius.y != 0f ? offset.y / radius.y : 0f);
        HandleInput(input.magnitude, input.normalized, radius, cam);
        if (handle != null) handle.anchoredPosition = new Vector2(input.x * radius.x, input.y * radius.y) * handleRange;
    }

    // Inside the dead zone the input is zero; past the rim it is cut to length 1.
    protected virtual void HandleInput(float magnitude, Vector2 normalised, Vector2 radius, Camera cam)
    {
        if (magnitude > deadZone)
        {
            if (magnitude > 1f) input = normalised;
        }
        else
            input = Vector2.zero;
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        input = Vector2.zero;
        if (handle != null) handle.anchoredPosition = Vector2.zero;
    }

    // A screen point as the background's anchoredPosition under this joystick's rect.
    protected Vector2 ScreenPointToAnchoredPosition(Vector2 screenPosition)
    {
        Vector2 localPoint;
        if (baseRect == null || !RectTransformUtility.ScreenPointToLocalPointInRectangle(baseRect, screenPosition, cam, out localPoint))
            return Vector2.zero;
        return localPoint - background.anchorMax * baseRect.sizeDelta + baseRect.pivot * baseRect.sizeDelta;
    }
}

public class VariableJoystick : Joystick { }
