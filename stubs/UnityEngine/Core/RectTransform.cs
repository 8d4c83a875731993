// Stand-in for UnityEngine.RectTransform: not the engine; only what the game calls.
namespace UnityEngine
{
    // localPosition holds the place; anchoredPosition is it seen from the anchor reference point in
    // the parent's rect, and the size follows the anchors' spread plus sizeDelta, as in Unity.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                // A root screen-space canvas covers the screen, as in Unity.
                if (parentT == null && go != null && go.GetComponent<Canvas>() is Canvas cv && cv.renderMode != RenderMode.WorldSpace)
                    size = new Vector2(Screen.width, Screen.height) / (cv.scaleFactor > 0f ? cv.scaleFactor : 1f);
                else if (parentT is RectTransform p)
                {
                    Rect pr = p.rect;
                    size += new Vector2(pr.width * (anchorMax.x - anchorMin.x), pr.height * (anchorMax.y - anchorMin.y));
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 AnchorReference
        {
            get
            {
                if (!(parentT is RectTransform p)) return Vector2.zero;
                Rect pr = p.rect;
                Vector2 min = new Vector2(pr.x + pr.width * anchorMin.x, pr.y + pr.height * anchorMin.y);
                Vector2 max = new Vector2(pr.x + pr.width * anchorMax.x, pr.y + pr.height * anchorMax.y);
                return min + (max - min) * pivot;
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 r = AnchorReference; return new Vector2(lp.x - r.x, lp.y - r.y); }
            set { Vector2 r = AnchorReference; lp = new Vector3(r.x + value.x, r.y + value.y, lp.z); }
        }

        internal void CopyRect(RectTransform from)
        {
            anchorMin = from.anchorMin; anchorMax = from.anchorMax; pivot = from.pivot; sizeDelta = from.sizeDelta;
        }
    }
}
